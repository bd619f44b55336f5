/*
 * Lets the user pick a folder, prefilled from Settings.MfwPath, then walks it and its subfolders
 * depth first, listing each file that matches the fileKind pattern with a preview string from
 * FirmwareFile. button_Sarch_Click resets the two counters, runs recursive_search from the typed
 * path and writes a totals line at the end. recursive_search adds to those counters and writes
 * every result through add_message_box, which both shows and logs it.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    public class Form_ElfSFileChecker :Form
    {
        public string windowName;

        public Form_ElfSFileChecker()
        {
            InitializeComponent();
            Logger2.Info("Elf/S File Checker");

            this.textBox_Path.Text = Settings.MfwPath;
            this.listBox.Items.Clear();
        }

        /// <summary>
        /// These counters are shared by one search: dtaCnt holds the matching files found and
        /// dtaFldrCnt the folders entered. button_Sarch_Click sets both to zero before each run.
        /// </summary>
        int dtaCnt      = 0;
        int dtaFldrCnt  = 0;
        string fileKind = StringTable.StringSlot1107();

        private void button_browse_Click(object sender, EventArgs e)
        {
            FolderBrowserDialog fbd = new FolderBrowserDialog();

            fbd.SelectedPath = textBox_Path.Text;
            SendKeys.Send("{TAB}");
            if (fbd.ShowDialog() == DialogResult.OK)
            {
                this.textBox_Path.Text = fbd.SelectedPath;
            }
        }

        private void button_Sarch_Click(object sender, EventArgs e)
        {
            // The button stays disabled while the search runs, so no second search starts inside it.
            button_Sarch.Enabled = false;
            listBox.Items.Clear();
            dtaCnt = 0;
            dtaFldrCnt = 0;

            add_message_box("Log Ausgabe");
            recursive_search(textBox_Path.Text);

            add_message_box(string.Format(StringTable.StringSlot1110(), dtaCnt, dtaFldrCnt));
            button_Sarch.Enabled = true;
        }

        private void add_message_box(string str)
        {
            listBox.Items.Add(str);

            // Selecting the newest line scrolls the list so the latest message stays in view.
            listBox.SelectedIndex = listBox.Items.Count - 1;
            Logger2.Debug(str);

        }

        private bool recursive_search(string path)
        {
            // Lets the window repaint and handle input between folders.
            Application.DoEvents();
            // The folder is counted before its files are read, so a folder whose listing fails
            // still adds one. A root with two subfolders, one of them named Archive, gives a
            // folder count of 2.
            dtaFldrCnt++;
            // サブフォルダを分ける前にターゲットがあるか探す
            string[] getDtaFilePath;
            // A folder that is missing or may not be read is listed with its error and left out.
            try { getDtaFilePath = Directory.GetFiles(path, fileKind); }
            catch (Exception ex) { add_message_box(ex.Message); return false; }
            if (getDtaFilePath.Count() > 0)
            {
                dtaCnt += getDtaFilePath.Count();
                // Files within one folder are listed in string.Compare order. Subfolders are
                // visited in the order GetDirectories returns them.
                Array.Sort(getDtaFilePath, string.Compare);
                foreach (string file_path in getDtaFilePath)
                {
                    FirmwareFile ver = new FirmwareFile();
                    add_message_box(ver.GetPreview(file_path).PadRight(10) + " : " + file_path);
                }
            }

            // サブフォルダがあるかどうか
            string[] getSubFolderPath = Directory.GetDirectories(path);
            foreach (string sub_path in getSubFolderPath)
            {
                // Contains tests the full path, so if the start path itself contains "Archive",
                // none of its subfolders are searched.
                if (sub_path.Contains("Archive")) continue;
                if (recursive_search(sub_path) == true)
                {
                    return true;
                }
            }
            return false;
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListBox listBox;
        private System.Windows.Forms.TextBox textBox_Path;
        private System.Windows.Forms.Button button_browse;
        private System.Windows.Forms.Button button_Sarch;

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
            this.listBox = new System.Windows.Forms.ListBox();
            this.textBox_Path = new System.Windows.Forms.TextBox();
            this.button_browse = new System.Windows.Forms.Button();
            this.button_Sarch = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Location = new System.Drawing.Point(0, 0);
            this.button1.Name = StringTable.StringSlot701();
            this.button1.Size = new System.Drawing.Size(75, 23);
            this.button1.TabIndex = 0;
            // 
            // listBox
            // 
            this.listBox.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.listBox.Font = new System.Drawing.Font(StringTable.StringSlot702(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.listBox.FormattingEnabled = true;
            this.listBox.ItemHeight = 14;
            this.listBox.Location = new System.Drawing.Point(12, 47);
            this.listBox.Margin = new System.Windows.Forms.Padding(2);
            this.listBox.Name = StringTable.StringSlot703();
            this.listBox.Size = new System.Drawing.Size(960, 284);
            this.listBox.TabIndex = 21;
            // 
            // textBox_Path
            // 
            this.textBox_Path.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.textBox_Path.Location = new System.Drawing.Point(126, 13);
            this.textBox_Path.Name = StringTable.StringSlot1111();
            this.textBox_Path.Size = new System.Drawing.Size(381, 20);
            this.textBox_Path.TabIndex = 23;
            // 
            // button_browse
            // 
            this.button_browse.Location = new System.Drawing.Point(13, 13);
            this.button_browse.Name = StringTable.StringSlot1112();
            this.button_browse.Size = new System.Drawing.Size(107, 23);
            this.button_browse.TabIndex = 24;
            this.button_browse.Text = StringTable.StringSlot1113();
            this.button_browse.UseVisualStyleBackColor = true;
            this.button_browse.Click += new System.EventHandler(this.button_browse_Click);
            // 
            // button_Sarch
            // 
            this.button_Sarch.Location = new System.Drawing.Point(546, 13);
            this.button_Sarch.Name = StringTable.StringSlot1114();
            this.button_Sarch.Size = new System.Drawing.Size(75, 23);
            this.button_Sarch.TabIndex = 25;
            this.button_Sarch.Text = StringTable.StringSlot1115();
            this.button_Sarch.UseVisualStyleBackColor = true;
            this.button_Sarch.Click += new System.EventHandler(this.button_Sarch_Click);
            // 
            // Form_ElfSFileChecker
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(984, 336);
            this.Controls.Add(this.button_Sarch);
            this.Controls.Add(this.button_browse);
            this.Controls.Add(this.textBox_Path);
            this.Controls.Add(this.listBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(1000, 375);
            this.MinimumSize = new System.Drawing.Size(1000, 375);
            this.Name = StringTable.StringSlot1116();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot279();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
