/*
 * Builds a list of parameter entries for one chosen user level and exports it either as a PDF
 * through ReportGenerator or as a delimited text file. The constructor fills the combo box with
 * the unlocked user levels. CreatePDFContent turns the shared parameter array into a fresh PdfData
 * when the form is first shown and on each selection change. Both export buttons only read that
 * PdfData, so they write whatever the last rebuild produced. Access rights decide for each entry
 * whether its limits are filled in or whether it is dropped, and group headlines with no entries
 * beneath them are pruned afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Dialog around one shared piece of state, the pdfData field, which the rebuild step writes
    /// and the two export handlers read.
    /// </summary>
    public class Form_ParameterPdfExport : Form
    {
        /// <summary>
        /// Device name that is copied into PdfData and used in both export file names.
        /// </summary>
        private string device;
        /// <summary>
        /// Array supplied by the caller. Only its first ParamCount elements are read, so ParamCount
        /// must not exceed its length.
        /// </summary>
        private Parameter[] ParamArray;
        /// <summary>
        /// Lookup table for enum text. Enum values from the parameters index straight into it.
        /// </summary>
        private List<string> EnumStrings;
        private int ParamCount;
        /// <summary>
        /// Unlocked user levels, kept in the same order as the combo box items so that
        /// SelectedIndex picks the matching entry.
        /// </summary>
        private List<UserLevelEntry> userLevelList;
        /// <summary>
        /// Replaced by a new instance on every rebuild, so nothing from an earlier selection
        /// carries over.
        /// </summary>
        private PdfData pdfData = new PdfData();

        private IContainer components = null;
        private Button BtnPdfCreate;
        private GroupBox gb_UserLevel;
        private TableLayoutPanel tableLayoutPanelMain;
        private TableLayoutPanel tableLayoutPanelButtons;
        private TableLayoutPanel tableLayoutPanelTop;
        private ComboBox cb_UserLevel;
        private ListBox LbLog;
        private Button BtnCsv;

        /// <summary>
        /// The ref parameters are never reassigned here, so the form just keeps references to the
        /// caller's array and list. Later changes to their elements are seen on the next rebuild.
        /// </summary>
        public Form_ParameterPdfExport(string device, ref Parameter[] ParamArray, ref List<string> EStrings, int ParamCount)
        {
            InitializeComponent();

            // The form title is read here, so this call must stay after InitializeComponent, which
            // sets Text.
            Logger2.Info(StringTable.StringSlot1493() + this.Text);

            this.device = device;
            this.ParamArray = ParamArray;
            this.EnumStrings = EStrings;
            this.ParamCount = ParamCount;
            userLevelList = new List<UserLevelEntry>();
            // Only unlocked user levels are offered. The combo box indexes into this list, so the
            // list and the box items stay in the same order.
            foreach (var item in Form_ApplicationSetting.userDesc)
            {
                if (item.Value.State == Form_ApplicationSetting.UL_STATE.UNLOCKED)
                {
                    userLevelList.Add(new UserLevelEntry(item.Value.Description, item.Key));
                }
            }
            // Binding the list fills the box. The next two lines set, from the string table, the
            // member names used for the shown text and for the value.
            cb_UserLevel.DataSource = userLevelList;
            cb_UserLevel.DisplayMember = StringTable.StringSlot711();
            cb_UserLevel.ValueMember = StringTable.StringSlot712();
            // The handler is attached after DataSource is set, so binding does not rebuild the
            // content before the form is shown. Shown does the first build.
            cb_UserLevel.SelectedIndexChanged += CbUserLevelList_SelectedIndexChanged;
        }


        /// <summary>
        /// Runs the first build once the form is visible. Until then pdfData is the empty instance
        /// created with the field.
        /// </summary>
        private void Form_ParameterPdfExport_Shown(object sender, EventArgs e)
        {
            CreatePDFContent();
        }
        /// <summary>
        /// Rebuilds pdfData from scratch for the selected user level. It runs on Shown and on every
        /// level change, so both exports always reflect the current selection. SelectedIndex must
        /// be valid, which needs at least one unlocked level.
        /// </summary>
        private void CreatePDFContent()
        {
            pdfData = new PdfData();
            pdfData.device = device;
            // The level name is stored for the report. The Value of the same selected entry drives
            // the permission checks below.
            pdfData.userLevel = userLevelList[cb_UserLevel.SelectedIndex].Name;
            for (int i = 0; i < ParamCount; i++)
            {
                ParSet value = new ParSet();
                value = ParamArray[i].parData;
                // Only the listed data types are exported. Any other type skips the rest of the
                // loop, so it never reaches the list.
                switch (value.DataType)
                {
                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                    case DType.Bool:
                    case DType.Enum:
                    case DType.String:
                    case DType.GroupHeadline:
                    case DType.Time:
                    case DType.Hex32:
                    case DType.Bin32:
                        break;
                    default:
                        continue;
                }

                PdfParamContentEntry pce = new PdfParamContentEntry();

                pce.dType = value.DataType;
                // The address text is a prefix followed by the address, formatted with a format
                // string from the string table.
                pce.adr = StringTable.StringSlot635() + value.ParAddr.ToString(StringTable.StringSlot637());
                pce.name = value.Name;

                // Group headlines keep only address and name. Type, unit, rights and limits stay
                // unset for them.
                if (value.DataType != DType.GroupHeadline)
                {
                    pce.dataType = value.DataType.ToString();
                    pce.unit = value.Unit;

                    // Write permission is checked first, so a level that may write gets the write
                    // text even if it may also view. A level with neither permission gets the
                    // no-access text, which later keeps the entry out of the list.
                    if (Form_ApplicationSetting.UserLevelWritePermission((ushort)(value.AccessRights), userLevelList[cb_UserLevel.SelectedIndex].Value) == true)
                    {
                        pce.rdwr = StringTable.StringSlot1494();
                    }
                    else if (Form_ApplicationSetting.UserLevelViewPermission((ushort)(value.AccessRights), userLevelList[cb_UserLevel.SelectedIndex].Value) == true)
                    {
                        pce.rdwr = StringTable.StringSlot334();
                    }
                    else
                    {
                        pce.rdwr = StringTable.StringSlot437();
                    }


                    switch (value.DataType)
                    {
                        case DType.U32:
                            // Limits and default are only filled in when the chosen level may
                            // write the parameter. Read-only rows leave them empty in both the PDF
                            // and the CSV.
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                pce.min = value.MinValueU32.ToString();
                                pce.max = value.MaxValueU32.ToString();
                                pce.defaultValue = value.DefaultValueU32.ToString();
                            }
                            break;
                        case DType.Hex32:
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                // The hex digit count is derived from the maximum: the number of
                                // hex digits it needs. Example: MaxValueU32 = 0xFFFF gives 4, so
                                // values print with four digits. Any maximum yields a whole count
                                // inside the format string.
                                int hexDigits = Convert.ToString((long)value.MaxValueU32, 16).Length;
                                pce.min = StringTable.StringSlot635() + value.MinValueU32.ToString(StringTable.StringSlot437() + hexDigits);
                                pce.max = StringTable.StringSlot635() + value.MaxValueU32.ToString(StringTable.StringSlot437() + hexDigits);
                                pce.defaultValue = StringTable.StringSlot635() + value.DefaultValueU32.ToString(StringTable.StringSlot437() + hexDigits);
                            }
                            break;
                        case DType.Bin32:
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                // The bit width is log2(max+1) and is truncated to an int for
                                // padding. Example: max 255 gives 8, so the value 5 prints as
                                // 00000101.
                                double sizeInBits = Math.Log(value.MaxValueU32 + 1UL, 2);
                                pce.min = Convert.ToString((int)value.MinValueU32, 2).PadLeft((int)sizeInBits, '0'); ;
                                pce.max = Convert.ToString((int)value.MaxValueU32, 2).PadLeft((int)sizeInBits, '0'); ;
                                pce.defaultValue = Convert.ToString((int)value.DefaultValueU32, 2).PadLeft((int)sizeInBits, '0');
                            }
                            break;
                        case DType.I32:
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                pce.min = value.MinValueI32.ToString();
                                pce.max = value.MaxValueI32.ToString();
                                pce.defaultValue = value.DefaultValueI32.ToString();
                            }
                            break;
                        case DType.F32:
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                pce.min = NumberFormatter.FormatSingle(value.MinValueF32);
                                pce.max = NumberFormatter.FormatSingle(value.MaxValueF32);
                                pce.defaultValue = NumberFormatter.FormatSingle(value.DefaultValueF32);
                            }
                            break;
                        case DType.Bool:
                            if (pce.rdwr == StringTable.StringSlot1494())
                            {
                                pce.min = StringTable.StringSlot1495();
                                pce.max = StringTable.StringSlot1496();
                                // The default is the bool's own ToString text, while min and max
                                // come from the string table.
                                pce.defaultValue = value.DefaultValueBool.ToString();
                            }
                            break;
                        case DType.Enum:
                            // Enum defaults and options are listed whatever the access rights are.
                            // Each value is used directly as an index into EnumStrings, so every
                            // value must fall within that list.
                            pce.defaultValue = EnumStrings[(int)value.DefaultValueEnum];
                            // An empty EnumValues list leaves enumStr empty, so the CSV export
                            // adds no options column for that row.
                            foreach (var item in value.EnumValues)
                            {
                                int enumValue = (int)(item);
                                // Each option is formatted from its number and its text. The CSV
                                // export later splits each of these strings on ':'.
                                pce.enumStr.Add(String.Format(StringTable.StringSlot1497(), enumValue, EnumStrings[enumValue]));
                            }
                            break;
                        case DType.String:
                            // The string parameter at address 0x10 supplies the firmware text that
                            // goes into the export file names.
                            if (value.ParAddr == 0x10)
                            {
                                // This runs before the access filter, so the value is captured
                                // even when the entry itself is then dropped. If no string
                                // parameter has this address, fwVersion keeps whatever a new
                                // PdfData holds.
                                pdfData.fwVersion = value.ValueString;
                            }
                            break;
                        default:
                            break;
                    }
                }
                // Entries whose rights text equals the no-access value are left out of the list.
                // Group headlines never have rdwr set, so they always pass this check and are
                // pruned afterwards.
                if (pce.rdwr != StringTable.StringSlot437())
                {
                    pdfData.paramList.Add(pce);
                }
            }


            // Collapses runs of adjacent group headlines so that only the last headline before
            // real entries survives. After RemoveAt the index steps back one so the new neighbour
            // at i is compared again. Example: [H1, H2, P] becomes [H2, P].
            for (int i = 0; i < pdfData.paramList.Count - 1; i++)
            {
                if (pdfData.paramList[i].dType == DType.GroupHeadline && pdfData.paramList[i + 1].dType == DType.GroupHeadline)
                {
                    pdfData.paramList.RemoveAt(i);
                    i--;
                }
            }
            // A headline left at the very end has no entries under it, so it is dropped. The Count
            // check keeps Last() from throwing on an empty list.
            if (pdfData.paramList.Count > 0 && pdfData.paramList.Last().dType == DType.GroupHeadline)
            {
                pdfData.paramList.RemoveAt(pdfData.paramList.Count - 1);
            }

            // Logs the entry count after pruning, together with the level name.
            AddLogEntry(String.Format(StringTable.StringSlot1498(), pdfData.paramList.Count, userLevelList[cb_UserLevel.SelectedIndex].Name));
        }

        /// <summary>
        /// Offers a save dialog on the Desktop with a file name made of the device, the firmware
        /// text and the current time, then hands the current pdfData to ReportGenerator. Cancelling
        /// the dialog does nothing.
        /// </summary>
        private void BtnPdfCreate_Click(object sender, EventArgs e)
        {
            DateTime date = DateTime.Now;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = StringTable.StringSlot1499(),
                Title = StringTable.StringSlot1500(),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = StringTable.StringSlot1501() + pdfData.device + StringTable.StringSlot1502() + pdfData.fwVersion + StringTable.StringSlot1503() + date.ToString(StringTable.StringSlot1504()) + StringTable.StringSlot1505()
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                // The chosen path goes into pdfData, which is how the generator learns where to
                // write. It stays set until the next rebuild replaces pdfData.
                pdfData.fileName = saveFileDialog.FileName;
                ReportGenerator qPdfReport = new ReportGenerator();
                // A log entry is written only when the report generator reports success. A failure
                // leaves the log unchanged.
                var sucess = qPdfReport.GeneratePdf(pdfData);

                // The result only decides whether a log line is added. No message is shown here in
                // either case.
                if (sucess == true)
                {
                    AddLogEntry(StringTable.StringSlot1506() + pdfData.fileName);
                }
            }
        }

        /// <summary>
        /// Writes the current pdfData as text. A header line comes first, then one line per entry
        /// with address, name, type, rights, default, min, max and unit, plus an options column for
        /// enum rows. Nothing is written if the dialog is cancelled.
        /// </summary>
        private void BtnCsv_Click(object sender, EventArgs e)
        {
            List<string> sl = new List<string>();

            // The time is read once, so the suggested file name uses a single moment.
            DateTime date = DateTime.Now;

            SaveFileDialog saveFileDialog = new SaveFileDialog
            {
                Filter = StringTable.StringSlot1507(),
                Title = StringTable.StringSlot1508(),
                InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Desktop),
                FileName = StringTable.StringSlot1501() + pdfData.device + StringTable.StringSlot1502() + pdfData.fwVersion + StringTable.StringSlot1503() + date.ToString(StringTable.StringSlot1504()) + StringTable.StringSlot977()
            };

            if (saveFileDialog.ShowDialog() == DialogResult.OK)
            {
                Logger2.Debug(StringTable.StringSlot1509());

                string filePath = saveFileDialog.FileName;
                // Encoding.Default writes in the system ANSI code page. Fields are joined without
                // quoting, so a value that contains the separator shifts the columns.
                StreamWriter sw = new StreamWriter(filePath, false, Encoding.Default);
                // The header line comes from the string table and is written before any entry.
                string line = StringTable.StringSlot1510();
                sw.WriteLine(line);

                foreach (PdfParamContentEntry pce in pdfData.paramList)
                {
                    // The same field list is reused for every row, so it is emptied first.
                    sl.Clear();
                    sl.Add(pce.adr);
                    sl.Add(pce.name);
                    sl.Add(pce.dataType);
                    sl.Add(pce.rdwr);
                    sl.Add(pce.defaultValue);
                    sl.Add(pce.min);
                    sl.Add(pce.max);
                    sl.Add(pce.unit);
                    // Only enum rows get the extra options column. Each option splits on ':' and
                    // keeps the text after it, and options whose text contains another ':' are
                    // skipped. The trailing separator is then trimmed.
                    if (pce.enumStr.Count > 0)
                    {
                        // line still holds the header or the previous row, so it is reset before
                        // the options are collected.
                        line = string.Empty;
                        foreach (var item in pce.enumStr)
                        {
                            string[] opt = item.Split(new char[] { ':' });
                            if (opt.Length == 2)
                            {
                                line += opt[1].Trim() + StringTable.StringSlot133();
                            }
                        }
                        sl.Add(line.TrimEnd(new char[] { ',' }));
                    }
                    // Fields are joined with the separator from the string table. Enum rows end up
                    // one column wider than the others.
                    line = string.Join(StringTable.StringSlot326(), sl.ToArray());
                    sw.WriteLine(line);
                }
                // Closing the writer flushes the buffered lines to the file before the success
                // entry is logged.
                sw.Close();

                AddLogEntry(StringTable.StringSlot1511() + filePath);
            }
        }

        /// <summary>
        /// Rebuilds the content whenever another level is picked, so both exports follow the new
        /// choice.
        /// </summary>
        private void CbUserLevelList_SelectedIndexChanged(object sender, EventArgs e)
        {
            CreatePDFContent();
        }

        /// <summary>
        /// Appends a line to the log list shown on the form.
        /// </summary>
        private void AddLogEntry(string str)
        {
            LbLog.Items.Add(str);
            // Scrolls the list so that the newest entry stays visible.
            LbLog.TopIndex = LbLog.Items.Count - 1;
        }

        /// <summary>
        /// Disposes the designer component container along with the form.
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
        /// Lays the form out as one column of three rows: a fixed top row with the user level box,
        /// a stretching log list, and a fixed bottom row whose last two columns hold the CSV and
        /// PDF buttons. It also wires the button clicks and the Shown event. Layout is suspended
        /// while controls are added and resumed at the end.
        /// </summary>
        private void InitializeComponent()
        {
            this.BtnPdfCreate = new System.Windows.Forms.Button();
            this.gb_UserLevel = new System.Windows.Forms.GroupBox();
            this.cb_UserLevel = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanelMain = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
            this.BtnCsv = new System.Windows.Forms.Button();
            this.tableLayoutPanelTop = new System.Windows.Forms.TableLayoutPanel();
            this.LbLog = new System.Windows.Forms.ListBox();
            this.gb_UserLevel.SuspendLayout();
            this.tableLayoutPanelMain.SuspendLayout();
            this.tableLayoutPanelButtons.SuspendLayout();
            this.tableLayoutPanelTop.SuspendLayout();
            this.SuspendLayout();
            // 
            // BtnPdfCreate
            // 
            this.BtnPdfCreate.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtnPdfCreate.Location = new System.Drawing.Point(304, 3);
            this.BtnPdfCreate.Name = StringTable.StringSlot1512();
            this.BtnPdfCreate.Size = new System.Drawing.Size(131, 38);
            this.BtnPdfCreate.TabIndex = 8;
            this.BtnPdfCreate.Text = StringTable.StringSlot1513();
            this.BtnPdfCreate.UseVisualStyleBackColor = true;
            this.BtnPdfCreate.Click += new System.EventHandler(this.BtnPdfCreate_Click);
            // 
            // gb_UserLevel
            // 
            this.gb_UserLevel.Controls.Add(this.cb_UserLevel);
            this.gb_UserLevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gb_UserLevel.Location = new System.Drawing.Point(3, 3);
            this.gb_UserLevel.Name = StringTable.StringSlot1514();
            this.gb_UserLevel.Size = new System.Drawing.Size(136, 48);
            this.gb_UserLevel.TabIndex = 6;
            this.gb_UserLevel.TabStop = false;
            this.gb_UserLevel.Text = StringTable.StringSlot1515();
            // 
            // cb_UserLevel
            // 
            this.cb_UserLevel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cb_UserLevel.FormattingEnabled = true;
            this.cb_UserLevel.Location = new System.Drawing.Point(3, 16);
            this.cb_UserLevel.Name = StringTable.StringSlot1516();
            this.cb_UserLevel.Size = new System.Drawing.Size(130, 21);
            this.cb_UserLevel.TabIndex = 0;
            // 
            // tableLayoutPanelMain
            // 
            this.tableLayoutPanelMain.ColumnCount = 1;
            this.tableLayoutPanelMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelButtons, 0, 2);
            this.tableLayoutPanelMain.Controls.Add(this.tableLayoutPanelTop, 0, 0);
            this.tableLayoutPanelMain.Controls.Add(this.LbLog, 0, 1);
            this.tableLayoutPanelMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelMain.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanelMain.Name = StringTable.StringSlot316();
            this.tableLayoutPanelMain.RowCount = 3;
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 60F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 50F));
            this.tableLayoutPanelMain.Size = new System.Drawing.Size(444, 212);
            this.tableLayoutPanelMain.TabIndex = 9;
            // 
            // tableLayoutPanelButtons
            // 
            this.tableLayoutPanelButtons.ColumnCount = 5;
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33332F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33334F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 133F));
            this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 136F));
            this.tableLayoutPanelButtons.Controls.Add(this.BtnPdfCreate, 4, 0);
            this.tableLayoutPanelButtons.Controls.Add(this.BtnCsv, 3, 0);
            this.tableLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelButtons.Location = new System.Drawing.Point(3, 165);
            this.tableLayoutPanelButtons.Name = StringTable.StringSlot1403();
            this.tableLayoutPanelButtons.RowCount = 1;
            this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelButtons.Size = new System.Drawing.Size(438, 44);
            this.tableLayoutPanelButtons.TabIndex = 14;
            // 
            // BtnCsv
            // 
            this.BtnCsv.Dock = System.Windows.Forms.DockStyle.Fill;
            this.BtnCsv.Location = new System.Drawing.Point(171, 3);
            this.BtnCsv.Name = StringTable.StringSlot1517();
            this.BtnCsv.Size = new System.Drawing.Size(127, 38);
            this.BtnCsv.TabIndex = 9;
            this.BtnCsv.Text = StringTable.StringSlot1518();
            this.BtnCsv.UseVisualStyleBackColor = true;
            this.BtnCsv.Click += new System.EventHandler(this.BtnCsv_Click);
            // 
            // tableLayoutPanelTop
            // 
            this.tableLayoutPanelTop.ColumnCount = 2;
            this.tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 32.48811F));
            this.tableLayoutPanelTop.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 67.51189F));
            this.tableLayoutPanelTop.Controls.Add(this.gb_UserLevel, 0, 0);
            this.tableLayoutPanelTop.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanelTop.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanelTop.Name = StringTable.StringSlot1519();
            this.tableLayoutPanelTop.RowCount = 1;
            this.tableLayoutPanelTop.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanelTop.Size = new System.Drawing.Size(438, 54);
            this.tableLayoutPanelTop.TabIndex = 15;
            // 
            // LbLog
            // 
            this.LbLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LbLog.FormattingEnabled = true;
            this.LbLog.Location = new System.Drawing.Point(3, 63);
            this.LbLog.Name = StringTable.StringSlot703();
            this.LbLog.Size = new System.Drawing.Size(438, 96);
            this.LbLog.TabIndex = 16;
            // 
            // Form_ParameterPdfExport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(444, 212);
            this.Controls.Add(this.tableLayoutPanelMain);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.StringSlot1520();
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1521();
            this.Shown += new System.EventHandler(this.Form_ParameterPdfExport_Shown);
            this.gb_UserLevel.ResumeLayout(false);
            this.tableLayoutPanelMain.ResumeLayout(false);
            this.tableLayoutPanelButtons.ResumeLayout(false);
            this.tableLayoutPanelTop.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Pairs the display name with the user level, and the combo box binds to these two
        /// properties.
        /// </summary>
        public class UserLevelEntry
        {
            private string nameV;
            private UserLevel2 valueV;
            public string Name { get { return nameV; } set { nameV = value; } }
            public UserLevel2 Value { get { return valueV; } set { valueV = value; } }

            /// <summary>
            /// Stores the given name and level unchanged.
            /// </summary>
            public UserLevelEntry(string n, UserLevel2 v)
            {
                Name = n;
                Value = v;
            }
        }
    }
}
