using System.Windows.Forms;

namespace CYBERA
{
    partial class Form_ParameterCompare
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.checkedListBox = new System.Windows.Forms.CheckedListBox();
            this.labelPathLeft = new System.Windows.Forms.Label();
            this.buttonLoadLeft = new System.Windows.Forms.Button();
            this.buttonLoadRight = new System.Windows.Forms.Button();
            this.labelPathRight = new System.Windows.Forms.Label();
            this.labelDeviceLeft = new System.Windows.Forms.Label();
            this.labelDeviceRight = new System.Windows.Forms.Label();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.tableLayoutPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.SuspendLayout();
            // 
            // tableLayoutPanel
            // 
            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 20F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 40F));
            this.tableLayoutPanel.Controls.Add(this.checkedListBox, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.labelPathLeft, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.buttonLoadLeft, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonLoadRight, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.labelPathRight, 2, 1);
            this.tableLayoutPanel.Controls.Add(this.labelDeviceLeft, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.labelDeviceRight, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.dataGridView, 0, 3);
            this.tableLayoutPanel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel.Location = new System.Drawing.Point(5, 5);
            this.tableLayoutPanel.Name = "tableLayoutPanel";
            this.tableLayoutPanel.RowCount = 5;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 45F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 25F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle());
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 90F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(724, 401);
            this.tableLayoutPanel.TabIndex = 10;
            // 
            // checkedListBox
            // 
            this.checkedListBox.BackColor = System.Drawing.SystemColors.Control;
            this.checkedListBox.CheckOnClick = true;
            this.checkedListBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.checkedListBox.FormattingEnabled = true;
            this.checkedListBox.Items.AddRange(new object[] {
            nameof(showDiffName),
            nameof(showDiffValue),
            nameof(showOk),
            nameof(showAllAccess)});
            this.checkedListBox.Location = new System.Drawing.Point(292, 3);
            this.checkedListBox.Name = "checkedListBox";
            this.tableLayoutPanel.SetRowSpan(this.checkedListBox, 2);
            this.checkedListBox.Size = new System.Drawing.Size(138, 69);
            this.checkedListBox.TabIndex = 22;
            this.checkedListBox.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.checkedListBox_ItemCheck);
            // 
            // labelPathLeft
            // 
            this.labelPathLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPathLeft.AutoSize = true;
            this.labelPathLeft.Location = new System.Drawing.Point(2, 53);
            this.labelPathLeft.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPathLeft.Name = "labelPathLeft";
            this.labelPathLeft.Size = new System.Drawing.Size(285, 13);
            this.labelPathLeft.TabIndex = 13;
            this.labelPathLeft.Text = "";
            // 
            // buttonLoadLeft
            // 
            this.buttonLoadLeft.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLoadLeft.FlatAppearance.BorderSize = 3;
            this.buttonLoadLeft.Location = new System.Drawing.Point(3, 3);
            this.buttonLoadLeft.Name = "buttonLoadLeft";
            this.buttonLoadLeft.Size = new System.Drawing.Size(283, 39);
            this.buttonLoadLeft.TabIndex = 10;
            this.buttonLoadLeft.Text = "";
            this.buttonLoadLeft.UseVisualStyleBackColor = true;
            this.buttonLoadLeft.Click += new System.EventHandler(this.buttonLoadLeft_Click);
            // 
            // buttonLoadRight
            // 
            this.buttonLoadRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.buttonLoadRight.Location = new System.Drawing.Point(436, 3);
            this.buttonLoadRight.Name = "buttonLoadRight";
            this.buttonLoadRight.Size = new System.Drawing.Size(285, 39);
            this.buttonLoadRight.TabIndex = 12;
            this.buttonLoadRight.Text = "";
            this.buttonLoadRight.UseVisualStyleBackColor = true;
            this.buttonLoadRight.Click += new System.EventHandler(this.buttonLoadRight_Click);
            // 
            // labelPathRight
            // 
            this.labelPathRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelPathRight.AutoSize = true;
            this.labelPathRight.Location = new System.Drawing.Point(435, 53);
            this.labelPathRight.Margin = new System.Windows.Forms.Padding(2, 0, 2, 0);
            this.labelPathRight.Name = "labelPathRight";
            this.labelPathRight.Size = new System.Drawing.Size(287, 13);
            this.labelPathRight.TabIndex = 11;
            this.labelPathRight.Text = "";
            // 
            // labelDeviceLeft
            // 
            this.labelDeviceLeft.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeviceLeft.AutoSize = true;
            this.labelDeviceLeft.Location = new System.Drawing.Point(3, 81);
            this.labelDeviceLeft.Name = "labelDeviceLeft";
            this.labelDeviceLeft.Size = new System.Drawing.Size(283, 13);
            this.labelDeviceLeft.TabIndex = 18;
            this.labelDeviceLeft.Text = "";
            // 
            // labelDeviceRight
            // 
            this.labelDeviceRight.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.labelDeviceRight.AutoSize = true;
            this.labelDeviceRight.Location = new System.Drawing.Point(436, 81);
            this.labelDeviceRight.Name = "labelDeviceRight";
            this.labelDeviceRight.Size = new System.Drawing.Size(285, 13);
            this.labelDeviceRight.TabIndex = 19;
            this.labelDeviceRight.Text = "";
            // 
            // dataGridView
            // 
            this.dataGridView.AllowUserToResizeColumns = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel.SetColumnSpan(this.dataGridView, 3);
            this.dataGridView.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dataGridView.Location = new System.Drawing.Point(3, 103);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = "dataGridView";
            this.dataGridView.Size = new System.Drawing.Size(718, 295);
            this.dataGridView.TabIndex = 16;
            // 
            // Form_ParameterCompare
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(734, 411);
            this.Controls.Add(this.tableLayoutPanel);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(750, 1000);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(750, 450);
            this.Name = "Form_ParameterCompare";
            this.Padding = new System.Windows.Forms.Padding(5);
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = SettingsParameter.ParameterCompareCaption;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_ParameterCompare_FormClosing);
            this.Shown += new System.EventHandler(this.Form_ParameterCompare_Shown);
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
        private System.Windows.Forms.Label labelPathLeft;
        private System.Windows.Forms.Button buttonLoadLeft;
        private System.Windows.Forms.Button buttonLoadRight;
        private System.Windows.Forms.Label labelPathRight;
        private System.Windows.Forms.DataGridView dataGridView;
        private System.Windows.Forms.Label labelDeviceLeft;
        private System.Windows.Forms.Label labelDeviceRight;
        private System.Windows.Forms.CheckedListBox checkedListBox;
        private System.Windows.Forms.Timer timer;
    }
}
