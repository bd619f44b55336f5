/*
 * Lists the information McgFileReader gathers in MCG_INFO mode in a read-only list. The list is
 * filled once in the constructor, so its content only changes when a new form is opened.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    public class Form_McgInfo : Form
    {
        public string windowName;
        public Form_McgInfo()
        {
            InitializeComponent();

            Logger2.Info("FW内のmcgファイル確認");

            listBox_mcgInfo.Items.Clear();

            McgFileReader pd_mcg = new McgFileReader(McgFileReader.MCG_MODE.MCG_INFO);
            List<string> liststr;
            pd_mcg.GetMcgInfo(out liststr);
            foreach (string str in liststr)
            {
                listBox_mcgInfo.Items.Add(str);
                // Setting TopIndex after every added line keeps the last line in view, so the list
                // ends scrolled to the bottom.
                listBox_mcgInfo.TopIndex = listBox_mcgInfo.Items.Count - 1;
            }
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListBox listBox_mcgInfo;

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
            this.button1 = new System.Windows.Forms.Button();
            this.listBox_mcgInfo = new System.Windows.Forms.ListBox();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.Name = StringTable.StringSlot701();
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            // 
            // listBox_mcgInfo
            // 
            this.listBox_mcgInfo.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listBox_mcgInfo.Font = new System.Drawing.Font(StringTable.StringSlot702(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.listBox_mcgInfo.FormattingEnabled = true;
            this.listBox_mcgInfo.ItemHeight = 14;
            this.listBox_mcgInfo.Location = new System.Drawing.Point(12, 19);
            this.listBox_mcgInfo.Margin = new System.Windows.Forms.Padding(2);
            this.listBox_mcgInfo.Name = StringTable.StringSlot703();
            this.listBox_mcgInfo.SelectionMode = System.Windows.Forms.SelectionMode.None;
            this.listBox_mcgInfo.Size = new System.Drawing.Size(610, 312);
            this.listBox_mcgInfo.TabIndex = 21;
            // 
            // Form_McgInfo
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(634, 336);
            this.Controls.Add(this.listBox_mcgInfo);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(650, 375);
            this.MinimumSize = new System.Drawing.Size(650, 375);
            this.Name = StringTable.StringSlot1166();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot277();
            this.ResumeLayout(false);
        }
    }
}
