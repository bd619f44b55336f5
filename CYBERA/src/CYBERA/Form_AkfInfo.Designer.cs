using App;
using Localization;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace CYBERA
{
    public class Form_AkfInfo : Form
    {
        public string windowName;
        private System.ComponentModel.IContainer components;
        private Button button1;
        private ListBox listBox1; //Trace Window

        public Form_AkfInfo()
        {
            InitializeComponent();

            Logger2.Info(StringTable.gM());

            listBox1.Items.Clear();

            AkfReader akf = new AkfReader(AkfReader.AKF_MODE.AKF_INFO);
            akf.GetAkfInfo(out List<string> l);

            foreach (string item in l)
            {
                listBox1.Items.Add(item);
                listBox1.TopIndex = listBox1.Items.Count - 1;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new System.Windows.Forms.Button();
            listBox1 = new System.Windows.Forms.ListBox();
            SuspendLayout();
            // 
            // Button
            // 
            button1.Location = new System.Drawing.Point(0, 0);
            button1.Name = StringTable.gm();
            button1.Size = new System.Drawing.Size(75, 23);
            button1.TabIndex = 0;
            // 
            // listBox1
            // 
            listBox1.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            listBox1.Font = new System.Drawing.Font(StringTable.gN(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            listBox1.FormattingEnabled = true;
            listBox1.ItemHeight = 14;
            listBox1.Location = new System.Drawing.Point(12, 19);
            listBox1.Margin = new System.Windows.Forms.Padding(2);
            listBox1.Name = StringTable.gn();
            listBox1.SelectionMode = System.Windows.Forms.SelectionMode.None;
            listBox1.Size = new System.Drawing.Size(610, 312);
            listBox1.TabIndex = 21;
            // 
            // Form_AkfInfo
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(634, 336);
            Controls.Add(listBox1);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            KeyPreview = true;
            MaximizeBox = false;
            MaximumSize = new System.Drawing.Size(650, 375);
            MinimumSize = new System.Drawing.Size(650, 375);
            Name = StringTable.gO();
            ShowIcon = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = StringTable.StringSlot275();
            ResumeLayout(false);
        }
        #endregion
    }
}
