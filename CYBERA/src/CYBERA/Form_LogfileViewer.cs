/*
 * Decrypts an encrypted log line by line and either colours it in a rich text box or writes the
 * plain text to a side file. Form_CheckShow decides from the user level and the development marker
 * whether the form is shown at all. When it is shown, the Shown event calls open_file, which asks
 * for a path if none was given. textBox_Normal_ShowLog then decrypts everything after the log
 * prefix on each line and hands the line to Normal_RichTextBox for colouring. textBox_dev_ShowLog
 * uses the same decryption but writes a copy, and m_FilePath carries the path between these steps.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Shows an encrypted log file decrypted and colour-coded by category, or for debugger-level
    /// users writes a decrypted copy to disk.
    /// </summary>
    public class Form_LogfileViewer : Form
    {
        /// <summary>
        /// An empty arg makes open_file ask for a file when the form is shown.
        /// </summary>
        public Form_LogfileViewer(string arg = "")
        {
            // InitializeComponent has to run first because the lines below set Text and
            // button_Develop, which it creates.
            InitializeComponent();
            Logger2.Info(StringTable.StringSlot1117());

            this.Text = StringTable.StringSlot1118();

            // The path is only stored here; no file is read until the Shown event fires.
            m_FilePath = arg;
            // Same marker test as in Form_CheckShow, so the test-log button appears only in the
            // configuration that opens this viewer for debugger-level users.
            button_Develop.Visible = (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot1119()));
        }
        const string WINDOW_NAME = "Logfile Viewer";

        Stopwatch stopwatch = new Stopwatch();
        string m_FilePath = "";
        /// <summary>
        /// Returns true only when the caller should show this form; every other path has already
        /// done its work or reported an error and returns false.
        /// </summary>
        public bool Form_CheckShow()
        {
            // Relies on the ordering of eUSER_LEVEL: DEBUGGER and every level above it take this
            // branch.
            if (Settings.UserLevel >= eUSER_LEVEL.DEBUGGER)
            {
                if (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot1119()))
                {
                    return true;
                }
                else
                {
                    // Debugger level without the development marker writes a decrypted copy
                    // instead of opening the viewer.
                    textBox_dev_ShowLog(m_FilePath);
                    return false;
                }
            }

            // Lower user levels get the log through ReportWriter; any exception there falls
            // through to the error box below.
            try
            {
                // The path is handed to ElfSet before ElfShowWindow is called with two table
                // strings for the window.
                ReportWriter nkt = new ReportWriter();
                nkt.ElfSet(m_FilePath);
                nkt.ElfShowWindow(StringTable.StringSlot1120(), StringTable.StringSlot1121());
                return false;
            }
            catch { }
            // Reached only when the ReportWriter path threw; the exception itself is discarded and
            // a fixed message is shown.
            TalmeroMessageBox.Show(StringTable.StringSlot1122(), StringTable.StringSlot1123(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            return false;
        }

        private void Form_LogfileViewer_Shown(object sender, EventArgs e)
        {
            // Loading in Shown rather than the constructor lets the file dialog open over a
            // visible viewer.
            open_file(m_FilePath);
        }

        private void open_file(string path)
        {
            // Cancelling the dialog leaves m_FilePath unchanged, so the previous file is reloaded.
            if (string.IsNullOrEmpty(path))
            {
                // The dialog starts in the application's log folder and offers only the filter
                // from the string table.
                OpenFileDialog ofd = new OpenFileDialog();
                ofd.Title = "Logfile_Viewer";
                ofd.InitialDirectory = Settings.GetLogPath();
                ofd.Filter = StringTable.StringSlot1125();
                if (ofd.ShowDialog() == DialogResult.OK)
                {
                    m_FilePath = ofd.FileName;
                }
            }
            else
            {
                m_FilePath = path;
            }

            // If the path is still empty or the file does not exist, nothing is read and the box
            // keeps its earlier text, but the title and label are still updated with that path.
            textBox_Normal_ShowLog(m_FilePath);

            this.Text = StringTable.StringSlot1126() + m_FilePath + StringTable.StringSlot1127();
            label_FilePath.Text = m_FilePath;
        }

        private void textBox_dev_ShowLog(string path)
        {
            try
            {
                // ファイルの存在チェック
                if (System.IO.File.Exists(path) == true)
                {
                    // ストップウォッチ開始
                    stopwatch.Restart();

                    // Output path is the input path with a suffix appended; an existing file at
                    // that path is overwritten.
                    string output_file = path + StringTable.StringSlot1128();

                    // FileShare.ReadWrite lets the log be read while the logger still has it open
                    // for writing.
                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(fs);
                    StreamWriter sw = new StreamWriter(output_file);
                    richTextBox1.Clear();

                    // EndOfStream is checked before each ReadLine, so line_str is never null
                    // inside the loop.
                    while (sr.EndOfStream != true)
                    {
                        string line_str;
                        line_str = sr.ReadLine();
                        int pos;
                        // The prefix comes from Logger2, the same source both reading methods use,
                        // so lines without it pass through unchanged.
                        pos = line_str.IndexOf(Logger2.GetLogPrefix());
                        // pos > 0 rather than >= 0: a prefix at column 0 is not decrypted. Only
                        // the text after the prefix is decrypted; the prefix itself is kept.
                        if (pos > 0)
                        {
                            // Example: with a 3-character prefix at position 10 of a 40-character
                            // line, characters 0..12 are kept and the 27 characters from 13 are
                            // decrypted.
                            line_str = line_str.Substring(0, pos + Logger2.GetLogPrefix().Length)
                                     + Logger2.Decrypt(line_str.Substring(pos + Logger2.GetLogPrefix().Length,
                                                                  line_str.Length - pos - Logger2.GetLogPrefix().Length));
                        }

                        sw.WriteLine(line_str);
                    }

                    fs.Dispose();
                    sr.Dispose();
                    sw.Dispose();
                    // Reports the full output path so the user can find the decrypted copy beside
                    // the original.
                    TalmeroMessageBox.Show(StringTable.StringSlot1129() + output_file + StringTable.StringSlot398(), StringTable.StringSlot1123(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                // Any open, read, decrypt or write failure ends here and is shown with its own
                // message.
                TalmeroMessageBox.Show(ex.Message, StringTable.StringSlot1130(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void textBox_Normal_ShowLog(string path)
        {
            try
            {
                // ファイルの存在チェック
                if (System.IO.File.Exists(path) == true)
                {
                    // ストップウォッチ開始
                    stopwatch.Restart();

                    // Same shared-read open as the developer path, but nothing is written to disk.
                    FileStream fs = new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                    StreamReader sr = new StreamReader(fs);
                    richTextBox1.Clear();

                    while (sr.EndOfStream != true)
                    {
                        string line_str;
                        line_str = sr.ReadLine();
                        int pos;
                        pos = line_str.IndexOf(Logger2.GetLogPrefix());
                        if (pos > 0)
                        {
                            line_str = line_str.Substring(0, pos + Logger2.GetLogPrefix().Length)
                                     + Logger2.Decrypt(line_str.Substring(pos + Logger2.GetLogPrefix().Length,
                                                                  line_str.Length - pos - Logger2.GetLogPrefix().Length));
                        }

                        // The newline is appended before colouring, so it ends up in the last
                        // Split field, which is written in the default colour.
                        Normal_RichTextBox(richTextBox1, line_str + System.Environment.NewLine);
                    }

                    //　ファイル閉じる
                    fs.Dispose();
                    sr.Dispose();

                    // The elapsed time since Restart covers the read, decrypt and colouring of the
                    // whole file.
                    Logger2.Debug(string.Format(StringTable.StringSlot1131(), stopwatch.ElapsedMilliseconds));
                }
            }
            catch (Exception ex)
            {
                TalmeroMessageBox.Show(ex.Message, StringTable.StringSlot1130(), MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This handler is wired to button_OpenFile in InitializeComponent.
        /// </summary>
        private void button_OpenFile_Click(object sender, EventArgs e)
        {
            // Passes an empty or configured string so that open_file shows the file dialog rather
            // than reusing the current path.
            open_file(StringTable.StringSlot016());
        }

        // テスト用
        private void button_Develop_Click(object sender, EventArgs e)
        {
            // Writes one entry at each of six levels, so the current log gains a line for every
            // category Normal_RichTextBox colours.
            Logger2.Info(StringTable.StringSlot1132());
            Logger2.Warn(StringTable.StringSlot1133());
            Logger2.Error(StringTable.StringSlot1134());
            Logger2.Fatal(StringTable.StringSlot1135());
            Logger2.Debug(StringTable.StringSlot1136());
            Logger2.Verbose(StringTable.StringSlot1137());
        }

        /// <summary>
        /// Expects at least three ';'-separated fields; fewer throw IndexOutOfRange, which the
        /// caller catches and shows as an error. Text after the second ';' stays in the third field.
        /// </summary>
        private void Normal_RichTextBox(RichTextBox rtb, string str)
        {
            // The count of 3 limits the split: "t;c;m;n" gives "t", "c" and "m;n", so semicolons
            // in the message survive.
            string[] fff = str.Split(new char[] { ';' }, 3);

            // Collapsing the selection to the end makes SelectionColor apply to the text appended
            // next.
            rtb.SelectionStart = rtb.TextLength;
            rtb.SelectionLength = 0;
            // The category is matched against table strings, and two of them share red.
            string category = fff[1];
            if (category == StringTable.StringSlot1138())
            {
                rtb.SelectionColor = Color.Orange;
            }
            else if (category == StringTable.StringSlot1139() || category == StringTable.StringSlot1140())
            {
                rtb.SelectionColor = Color.Red;
            }
            else if (category == StringTable.StringSlot1141())
            {
                rtb.SelectionColor = Color.Green;
            }
            else if (category == StringTable.StringSlot1142())
            {
                rtb.SelectionColor = Color.Blue;
            }
            else
            {
                // Any category not listed falls back to the box's own foreground colour.
                rtb.SelectionColor = rtb.ForeColor;
            }

            // The first two fields are drawn in the category colour; the colour is then reset so
            // the message body uses the default foreground.
            rtb.AppendText(fff[0] + ";" + fff[1] + ";");
            rtb.SelectionStart = rtb.TextLength;
            rtb.SelectionLength = 0;
            rtb.SelectionColor = rtb.ForeColor;

            // This last field carries the newline the caller appended, so the next line starts on
            // a new row.
            rtb.AppendText(fff[2]);
        }

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
        private System.Windows.Forms.Button button_OpenFile;
        private System.Windows.Forms.Label label_FilePath;
        private System.Windows.Forms.Button button_Develop;
        private System.Windows.Forms.RichTextBox richTextBox1;

        /// <summary>
        /// Disposes the designer component container before the base form releases its controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds a four-column, two-row table: the open button, path label and test button sit in
        /// row 0, and the rich text box spans all four columns in row 1.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.button_OpenFile = new System.Windows.Forms.Button();
            this.label_FilePath = new System.Windows.Forms.Label();
            this.button_Develop = new System.Windows.Forms.Button();
            this.richTextBox1 = new System.Windows.Forms.RichTextBox();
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
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 4;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.28039F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50.28249F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 14.91525F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 18.87006F));
            this.tableLayoutPanel1.Controls.Add(this.button_OpenFile, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.label_FilePath, 1, 0);
            this.tableLayoutPanel1.Controls.Add(this.button_Develop, 3, 0);
            this.tableLayoutPanel1.Controls.Add(this.richTextBox1, 0, 1);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = StringTable.StringSlot781();
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 7.758621F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 92.24138F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 20F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(885, 464);
            this.tableLayoutPanel1.TabIndex = 22;
            // 
            // button_OpenFile
            // 
            this.button_OpenFile.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_OpenFile.Location = new System.Drawing.Point(3, 3);
            this.button_OpenFile.Name = StringTable.StringSlot1144();
            this.button_OpenFile.Size = new System.Drawing.Size(137, 30);
            this.button_OpenFile.TabIndex = 22;
            this.button_OpenFile.Text = StringTable.StringSlot1145();
            this.button_OpenFile.UseVisualStyleBackColor = true;
            this.button_OpenFile.Click += new System.EventHandler(this.button_OpenFile_Click);
            // 
            // label_FilePath
            // 
            this.label_FilePath.Anchor = System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.label_FilePath.AutoSize = true;
            this.label_FilePath.Location = new System.Drawing.Point(146, 11);
            this.label_FilePath.Name = StringTable.StringSlot1146();
            this.label_FilePath.Size = new System.Drawing.Size(437, 13);
            this.label_FilePath.TabIndex = 23;
            this.label_FilePath.Text = StringTable.StringSlot1146();
            // 
            // button_Develop
            // 
            this.button_Develop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.button_Develop.Location = new System.Drawing.Point(720, 3);
            this.button_Develop.Name = StringTable.StringSlot1147();
            this.button_Develop.Size = new System.Drawing.Size(162, 30);
            this.button_Develop.TabIndex = 24;
            this.button_Develop.Text = StringTable.StringSlot1148();
            this.button_Develop.UseVisualStyleBackColor = true;
            this.button_Develop.Click += new System.EventHandler(this.button_Develop_Click);
            // 
            // richTextBox1
            // 
            this.tableLayoutPanel1.SetColumnSpan(this.richTextBox1, 4);
            this.richTextBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.richTextBox1.Font = new System.Drawing.Font(StringTable.StringSlot702(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, 0);
            this.richTextBox1.Location = new System.Drawing.Point(3, 39);
            this.richTextBox1.Name = StringTable.StringSlot1149();
            this.richTextBox1.Size = new System.Drawing.Size(879, 422);
            this.richTextBox1.TabIndex = 25;
            this.richTextBox1.Text = StringTable.StringSlot016();
            // 
            // Form_LogfileViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(885, 464);
            this.Controls.Add(this.tableLayoutPanel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.MinimumSize = new System.Drawing.Size(16, 375);
            this.Name = StringTable.StringSlot1150();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1118();
            this.Shown += new System.EventHandler(this.Form_LogfileViewer_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.tableLayoutPanel1.PerformLayout();
            this.ResumeLayout(false);
        }

    }
}
