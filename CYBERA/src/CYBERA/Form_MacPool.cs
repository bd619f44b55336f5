/*
 * Shows and maintains a pool of MAC addresses through one MacAddressPoolManager created when the
 * form opens. If the pool file check fails, the error appears in a warning box, all three action
 * buttons are disabled and the list stays empty; otherwise the list shows the pool summary. The
 * buttons list a report for a typed count, export the list through ExportPcbList, or reload the
 * summary.
 */
using System;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    public class Form_MacPool : Form
    {
        public Form_MacPool()
        {
            InitializeComponent();

            formLoad();
        }

        /// <summary>
        /// This is set in formLoad before any button can be clicked, and every handler uses this
        /// one instance.
        /// </summary>
        MacAddressPoolManager mac;

        private void formLoad()
        {
            string err_str;
            Logger2.Info("MACプール");
            mac = new MacAddressPoolManager();

            if (mac.CheckPoolFile(out err_str) == false)
            {
                TalmeroMessageBox.Show(err_str, "エラー", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                button_AddMacPoolFile.Enabled     = false;
                button_UpdateMacPoolFile.Enabled  = false;
                button_rewriteMacPoolFile.Enabled = false;
                return;
            }
            Init_ListBox();
        }

        private void Init_ListBox()
        {
            listBox_Mac.Items.Clear();

            var list = mac.GetPoolSummary();
            foreach (string str in list)
            {
                listBox_Mac.Items.Add(str);
            }
        }

        private void button_AddMacPoolFile_Click(object sender, EventArgs e)
        {
            // The list is cleared first, so after a bad entry it holds only the error line.
            listBox_Mac.Items.Clear();

            // 入力チェック
            ulong addNum = 0;
            // Only a whole number in the ulong range passes: "12" gives 12, while "-3", "1.5",
            // "abc" or an empty box fail.
            bool bret = ulong.TryParse(textBox_AddMac.Text, out addNum);

            // 入力エラー
            if (bret == false)
            {
                listBox_Mac.Items.Add("不正なデータ入力エラーエラー");
                return;
            }

            // 入力OK
            Logger2.Debug(string.Format("{0}データ数を指定", addNum));

            // 追加
            var list = mac.GetPcbReport(addNum);
            foreach (string str in list)
            {
                listBox_Mac.Items.Add(str);
            }
        }

        private void button_CyberaMacPoolFile_Click(object sender, EventArgs e)
        {
            Init_ListBox();
        }

        private void button_OutputMacPoolFile_Click(object sender, EventArgs e)
        {
            mac.ExportPcbList();
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListBox listBox_Mac;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.TextBox textBox_AddMac;
        private System.Windows.Forms.Button button_AddMacPoolFile;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button button_UpdateMacPoolFile;
        private System.Windows.Forms.Button button_rewriteMacPoolFile;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// button_UpdateMacPoolFile is wired to the export handler and button_rewriteMacPoolFile to
        /// the summary reload. The list spans all three columns of the table's bottom row and
        /// allows no selection.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.listBox_Mac = new System.Windows.Forms.ListBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.textBox_AddMac = new System.Windows.Forms.TextBox();
            this.button_AddMacPoolFile = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.button_UpdateMacPoolFile = new System.Windows.Forms.Button();
            this.button_rewriteMacPoolFile = new System.Windows.Forms.Button();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.Name = StringTable.StringSlot701();
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            // 
            // listBox_Mac
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.listBox_Mac, 3);
            this.listBox_Mac.Dock = System.Windows.Forms.DockStyle.Fill;
            this.listBox_Mac.Font = new System.Drawing.Font(StringTable.StringSlot702(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.listBox_Mac.FormattingEnabled = true;
            this.listBox_Mac.ItemHeight = 14;
            this.listBox_Mac.Location = new System.Drawing.Point(2, 68);
            this.listBox_Mac.Margin = new System.Windows.Forms.Padding(2);
            this.listBox_Mac.Name = StringTable.StringSlot703();
            this.listBox_Mac.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.listBox_Mac.Size = new System.Drawing.Size(630, 266);
            this.listBox_Mac.TabIndex = 21;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 3;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel1.Controls.Add(this.listBox_Mac, 0, 2);
            this.tableLayoutPanel1.Controls.Add(this.textBox_AddMac, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_AddMacPoolFile, 2, 0);
            this.tableLayoutPanel1.Controls.Add(this.label1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_UpdateMacPoolFile, 2, 1);
            this.tableLayoutPanel1.Controls.Add(this.button_rewriteMacPoolFile, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = StringTable.StringSlot781();
            this.tableLayoutPanel1.RowCount = 3;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(634, 336);
            this.tableLayoutPanel1.TabIndex = 23;
            // 
            // textBox_AddMac
            // 
            this.textBox_AddMac.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.textBox_AddMac.Location = new System.Drawing.Point(214, 6);
            this.textBox_AddMac.Name = StringTable.StringSlot1155();
            this.textBox_AddMac.Size = new System.Drawing.Size(205, 20);
            this.textBox_AddMac.TabIndex = 22;
            this.textBox_AddMac.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            // 
            // button_AddMacPoolFile
            // 
            this.button_AddMacPoolFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_AddMacPoolFile.Location = new System.Drawing.Point(425, 3);
            this.button_AddMacPoolFile.Name = StringTable.StringSlot1156();
            this.button_AddMacPoolFile.Size = new System.Drawing.Size(206, 27);
            this.button_AddMacPoolFile.TabIndex = 23;
            this.button_AddMacPoolFile.Text = StringTable.StringSlot1157();
            this.button_AddMacPoolFile.UseVisualStyleBackColor = true;
            this.button_AddMacPoolFile.Click += new System.EventHandler(this.button_AddMacPoolFile_Click);
            // 
            // label1
            // 
            this.label1.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 10);
            this.label1.Name = StringTable.StringSlot785();
            this.label1.Size = new System.Drawing.Size(205, 13);
            this.label1.TabIndex = 24;
            this.label1.Text = StringTable.StringSlot1158();
            // 
            // button_UpdateMacPoolFile
            // 
            this.button_UpdateMacPoolFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_UpdateMacPoolFile.Location = new System.Drawing.Point(425, 36);
            this.button_UpdateMacPoolFile.Name = StringTable.StringSlot1159();
            this.button_UpdateMacPoolFile.Size = new System.Drawing.Size(206, 27);
            this.button_UpdateMacPoolFile.TabIndex = 25;
            this.button_UpdateMacPoolFile.Text = StringTable.StringSlot1160();
            this.button_UpdateMacPoolFile.UseVisualStyleBackColor = true;
            this.button_UpdateMacPoolFile.Click += new System.EventHandler(this.button_OutputMacPoolFile_Click);
            // 
            // button_rewriteMacPoolFile
            // 
            this.button_rewriteMacPoolFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_rewriteMacPoolFile.Location = new System.Drawing.Point(3, 36);
            this.button_rewriteMacPoolFile.Name = StringTable.StringSlot1161();
            this.button_rewriteMacPoolFile.Size = new System.Drawing.Size(205, 27);
            this.button_rewriteMacPoolFile.TabIndex = 26;
            this.button_rewriteMacPoolFile.Text = StringTable.StringSlot1162();
            this.button_rewriteMacPoolFile.UseVisualStyleBackColor = true;
            this.button_rewriteMacPoolFile.Click += new System.EventHandler(this.button_CyberaMacPoolFile_Click);
            // 
            // Form_MacPool
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 336);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(650, 375);
            this.MinimumSize = new System.Drawing.Size(650, 375);
            this.Name = StringTable.StringSlot1163();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1164();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
