/*
 * Loads two parameter files of one kind into a left and a right side and shows them row by row in
 * a grid, each row with a compare state. The kind is an encrypted XML set, an AKF/CFG file or an
 * MCG file. The first file's extension fixes importType, which then limits the file dialog and the
 * parser used for the other side until both sides are reset. Each load fills xmlParamData or
 * importList, then updateCompareSet rebuilds that side's half of compareList, matching entries by
 * address, and updateVisibleCompareSet works out each row's state and refills compareTable through
 * four check box filters. A static counter offsets each new window and lets the last window to
 * close store its bounds.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using App;
using Localization;

namespace CYBERA
{
    public partial class Form_ParameterCompare : Form_DevicePanel_Base
    {
        /// <summary>
        /// Side indexes into parameterLoaded, startFiles and every entry's parData array, and the
        /// side value passed to the load, reset and rebuild methods.
        /// </summary>
        public const int PAR_LEFT = 0;
        public const int PAR_RIGHT = 1;

        private const string WindowTitle = "Compare Parameter Set";
        /// <summary>
        /// Stored bounds are shifted by instanceCount times these offsets, so the first window
        /// opens 10 px right and 30 px lower than stored, and the third 30 px right and 90 px
        /// lower.
        /// </summary>
        private const int OffsetX = 10;
        private const int OffsetY = 30;
        /// <summary>
        /// Shared by all open compare windows: the constructor increments it and FormClosing
        /// decrements it, so it counts the open windows.
        /// </summary>
        private static int instanceCount = 0;
        private const string ColumnAddress = "Address";

        private const string ColumnNameLeft = "Name Left";
        private const string ColumnValueLeft = "Value Left";
        private const string ColumnCompareState = "Compare State";
        private const string ColumnNameRight = "Name Right";
        private const string ColumnValueRight = "Value Right";

        private List<string> fileList = new List<string>();
        /// <summary>
        /// Holds the last XML set loaded on either side; createCompareSetfromConfigured reads it,
        /// and ResetParameterImportFile sets it to null, which makes that method return early.
        /// </summary>
        private XmlParamData xmlParamData = new XmlParamData();
        private ParameterFile2 akfParameterFile;
        private AkfReader akfReader;
        private ParameterFile3 mcgParameterFile;
        private McgFileReader mcgReader;

        /// <summary>
        /// Access mask given to every row built from an AKF or MCG list, because list rows carry no
        /// rights of their own.
        /// </summary>
        private const ushort ListAccessRights = 0xAAAA;
        
        /// <summary>
        /// Rows of the last AKF or MCG file, sorted by key; createCompareSetfromList uses each key
        /// as the compareList key, so key order becomes display order.
        /// </summary>
        private SortedList<int, CompareRow> importList  = new SortedList<int, CompareRow>();
        private DataTable compareTable = new DataTable();
        private ToolTip toolTipLeft = new ToolTip();
        private ToolTip toolTipRight = new ToolTip();
        /// <summary>
        /// Compare states are only worked out in updateVisibleCompareSet when both flags are true.
        /// </summary>
        private bool[] parameterLoaded = new bool[2];

        /// <summary>
        /// One row read from an AKF or MCG file: headlines carry address 0, value Customize.NA and
        /// DType.GroupHeadline, while parameters carry DType.U32 and the value text from
        /// Digits2Value.
        /// </summary>
        private class CompareRow
        {
            public int Address;
            public string Name = Customize.NA;
            public string Value = Customize.NA;
            public DType DataType;

            public CompareRow() { }
            public CompareRow(int u, string n, string v, DType ud)
            {
                Address = u;
                Name = n;
                Value = v;
                DataType = ud;
            }
        }

        /// <summary>
        /// Zero until a file is loaded, then set from that file's extension; it goes back to Zero
        /// only once both sides are unloaded, so both sides always hold the same kind.
        /// </summary>
        private SlotIndex importType;
        /// <summary>
        /// Filled from the constructor arguments and loaded only in Form_ParameterCompare_Shown.
        /// </summary>
        private string[] startFiles = new string[] { Customize.NA, Customize.NA };

        /// <summary>
        /// Key order is row order in the grid; each entry holds left and right data in parData, the
        /// address it matches on in parCompAddr, and its computed state.
        /// </summary>
        private SortedList<int, ParameterCompareData> compareList = new SortedList<int, ParameterCompareData>();

        /// <summary>
        /// styleError, styleWarning and styleOk color the compare state cell of a row;
        /// styleGroupHeader is put on the address and name cells of headline rows.
        /// </summary>
        private DataGridViewCellStyle styleError = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleWarning = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleOk = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleGroupHeader = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleRowHeader = new DataGridViewCellStyle();

        /// <summary>
        /// Set only through checkedListBox_ItemCheck, whose item index order matches the order of
        /// the list box items.
        /// </summary>
        private CheckState showDiffName; // compare option check box 0
        private CheckState showDiffValue; // compare option check box 1
        private CheckState showOk; // compare option check box 2
        private CheckState showAllAccess; // compare option check box 3

        /// <summary>
        /// Every state that updateVisibleCompareSet writes must have a key here, because the
        /// dictionary indexer throws KeyNotFoundException for a missing key.
        /// </summary>
        private Dictionary<ParImpCompare, string> compareStateText = new Dictionary<ParImpCompare, string> {
            {ParImpCompare.UNDEFINED, Customize.NA},
            {ParImpCompare.OK, SettingsParameter.CompareStateOK},
            {ParImpCompare.ONLY_DEVICE, SettingsParameter.CompareStateOnlyLeft},
            {ParImpCompare.ONLY_IMPORT, SettingsParameter.CompareStateOnlyRight},
            {ParImpCompare.DATATYPE_ERR, SettingsParameter.CompareStateNok},
            {ParImpCompare.DIFF_NAME, SettingsParameter.CompareStateDiffName},
            {ParImpCompare.DIFF_VALUE, SettingsParameter.CompareStateDiffValue},
            {ParImpCompare.NO_COMPARE, SettingsParameter.CompareStateNoComp}
        };

        // behavior
        //
        public Form_ParameterCompare(string fileLeft = "", string fileRight = "")
        {
            // InitializeComponent has to run first, since everything below configures the controls
            // it creates.
            InitializeComponent();

            //
            instanceCount++;
            // Logs with the already incremented count, so the first window logs 1.
            Logger2.Info(string.Format(Wndn.Load, instanceCount, this.Text));

            this.Text = SettingsParameter.ParameterCompareCaption;

            // position window depending on opening sequence
            FormWindowState firstState;
            // An empty rectangle means no bounds are stored for this caption, and the designer's
            // CenterParent start position stays.
            Rectangle bounds = Settings.Bounds(WndType.Custom, SettingsParameter.ParameterCompareCaption, out firstState);
            if (bounds != Rectangle.Empty)
            {
                // With stored bounds at X 100, Y 100, the second open window (count 2) starts at X
                // 120, Y 160.
                bounds.X += (instanceCount * OffsetX);
                bounds.Y += (instanceCount * OffsetY);
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = bounds;
            }

            // DataGridView color settings
            styleError.BackColor = Color.Red;
            styleError.ForeColor = Color.White;
            styleWarning.BackColor = Color.Orange;
            styleWarning.ForeColor = Color.White;
            styleOk.BackColor = Color.Green;
            styleOk.ForeColor = Color.White;
            styleGroupHeader.Font = new Font(SettingsParameter.FNGs, 9, FontStyle.Bold);

            // fill view elements
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader1, typeof(string));
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader2, typeof(string));
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader3, typeof(string));
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader4, typeof(string));
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader5, typeof(string));
            compareTable.Columns.Add(SettingsParameter.ParameterCompareHeader6, typeof(string));
            // Binding the table means rows are added through compareTable, and the grid row index
            // equals the table row index, which the styling code uses for the last added row.
            dataGridView.DataSource = compareTable;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.RowHeadersVisible = false;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AllowUserToOrderColumns = false;
            // Selection colors equal the normal colors, so a selected cell looks unselected and
            // the compare state colors stay visible.
            dataGridView.DefaultCellStyle.SelectionBackColor = dataGridView.DefaultCellStyle.BackColor;
            dataGridView.DefaultCellStyle.SelectionForeColor = dataGridView.DefaultCellStyle.ForeColor;
            // remove sorting ability for all columns
            foreach (DataGridViewTextBoxColumn c in dataGridView.Columns)
                c.SortMode = DataGridViewColumnSortMode.NotSortable;

            // compare options settings
            for (int i = 0; i < checkedListBox.Items.Count; i++)
                checkedListBox.SetItemChecked(i, true);

            // initial state
            parameterLoaded[PAR_LEFT] = false;
            // By this point the loop above has fired checkedListBox_ItemCheck once per item,
            // setting all four show options to Checked and refreshing the still empty grid four
            // times.
            parameterLoaded[PAR_RIGHT] = false;
            importType = SlotIndex.Zero;
            labelPathLeft.Text = Customize.NA;
            labelPathRight.Text = Customize.NA;
            labelDeviceLeft.Text = Customize.NA;
            labelDeviceRight.Text = Customize.NA;
            // The files are only stored here; Form_ParameterCompare_Shown loads them once the
            // window is visible.
            startFiles[PAR_LEFT] = fileLeft;
            startFiles[PAR_RIGHT] = fileRight;
        }
        
        /// <summary>
        /// Loads only when both start files are given; with one name empty, nothing loads. The left
        /// file loads first, so its extension fixes importType for the right one.
        /// </summary>
        private void Form_ParameterCompare_Shown(object sender, EventArgs e)
        {
            if (!string.IsNullOrEmpty(startFiles[PAR_LEFT]) && !string.IsNullOrEmpty(startFiles[PAR_RIGHT]))
            {
                LoadParameterImportFile(PAR_LEFT, startFiles[PAR_LEFT]);
                LoadParameterImportFile(PAR_RIGHT, startFiles[PAR_RIGHT]);
            }
        }

        /// <summary>
        /// Gives the grid focus as soon as the pointer enters it, without a click.
        /// </summary>
        private void dataGridView_MouseEnter(object sender, EventArgs e)
        {
            // Set the focus
            ((DataGridView)sender).Focus();
        }
        
        //*******************************************************************
        // Load button button clicked
        //
        private void LoadParameterImportFile(int side)
        {
            // Keeps the form's DialogResult at None, because any other value closes a form shown
            // modally.
            DialogResult = DialogResult.None;
            OpenFileDialog openFileDialog = new OpenFileDialog
            {
                Title = SettingsParameter.ParameterImportDialog,
                InitialDirectory = Settings.ParameterPath
            };
            // set import file filter according to protocol
            switch (importType)
            {
                // Once a kind is fixed, the dialog offers only that kind's filter, so the second
                // side cannot pick a different format.
                case SlotIndex.One:
                    openFileDialog.Filter = SettingsParameter.ParameterImportTypeConfigured;
                    break;
                case SlotIndex.Two:
                    openFileDialog.Filter = SettingsParameter.ParameterImportTypeAKF;
                    break;
                case SlotIndex.Three:
                    openFileDialog.Filter = SettingsParameter.ParameterImportTypeMCG;
                    break;
                default:
                    // With no kind fixed, the filter starts with All, adds XML, AKF and MCG only
                    // when their protocol exists in the preset and is visible, and always adds
                    // Configured.
                    string filter = SettingsParameter.ParameterImportTypeAll;
                    Dictionary<PROTOCOL, ProtocolSettings> protocolList = Settings.ProtocolPreset();
                    if (protocolList.ContainsKey(PROTOCOL.TALMERO) && protocolList[PROTOCOL.TALMERO].visible)
                        filter += SettingsParameter.ParameterImportTypeXML;
                    if (protocolList.ContainsKey(PROTOCOL.PD16) && protocolList[PROTOCOL.PD16].visible)
                        filter += SettingsParameter.ParameterImportTypeAKF;
                    filter += SettingsParameter.ParameterImportTypeConfigured;
                    if (protocolList.ContainsKey(PROTOCOL.PD32) && protocolList[PROTOCOL.PD32].visible)
                        filter += SettingsParameter.ParameterImportTypeMCG;
                    // Removes the trailing ';' that the last added fragment leaves.
                    openFileDialog.Filter = filter.TrimEnd( new char[] { ';' });
                    break;
            }

            switch (openFileDialog.ShowDialog())
            {
                case DialogResult.OK:
                    // Remembers the chosen folder as the start folder for the next dialog.
                    Settings.ParameterPath = Path.GetDirectoryName(openFileDialog.FileName);
                    LoadParameterImportFile(side, openFileDialog.FileName);
                    break;
                case DialogResult.Cancel:
                    // Cancel clears this side even if it already held a file.
                    ResetParameterImportFile(side);
                    break;
            }
        }
        
        /// <summary>
        /// Clears the shared xmlParamData and importList whatever the side, marks every compare
        /// state UNDEFINED, and clears only this side's labels, tooltip and loaded flag.
        /// </summary>
        private void ResetParameterImportFile(int side)
        {
            xmlParamData = null;
            importList.Clear();
            foreach(ParameterCompareData par in compareList.Values)
                par.parImpCompState = ParImpCompare.UNDEFINED;

            switch (side)
            {
                case PAR_LEFT:
                    labelPathLeft.Text = Customize.NA;
                    labelDeviceLeft.Text = Customize.NA;
                    toolTipLeft.SetToolTip(labelPathLeft, Customize.NA);
                    parameterLoaded[PAR_LEFT] = false;
                    break;
                case PAR_RIGHT:
                    labelPathRight.Text = Customize.NA;
                    labelDeviceRight.Text = Customize.NA;
                    toolTipRight.SetToolTip(labelPathRight, Customize.NA);
                    parameterLoaded[PAR_RIGHT] = false;
                    break;
            }
            // Because the sources were just cleared, the rebuild finds nothing to add, so this
            // side's half of every entry stays empty and entries empty on both sides are removed.
            updateCompareSet(side);
            // Only when both sides are empty can the next file choose another kind; after an XML
            // file on the left, an AKF file can be loaded only after the left is reset too.
            if (!parameterLoaded[PAR_LEFT] && !parameterLoaded[PAR_RIGHT])
                importType = SlotIndex.Zero;
        }

        /// <summary>
        /// The extension from Path.GetExtension includes the dot and is compared with ==, so case
        /// must match exactly. If no descriptor matches, importType stays Zero, no parser runs, and
        /// only the file name label and the device check below still apply.
        /// </summary>
        private void LoadParameterImportFile(int side, string filePath)
        {
            string err;
            // check for parameter descriptor type
            if (importType == SlotIndex.Zero)
            {
                  string parSetType = Path.GetExtension(filePath);
                    if (parSetType == SettingsParameter.ParIdFileDescriptorXML)
                    {
                        importType = SlotIndex.One;
}
                    else if (parSetType == SettingsParameter.ParIdFileDescriptorAKF || parSetType == SettingsParameter.ParIdFileDescriptorCFG)
                    {
                        importType = SlotIndex.Two;
}
                    else if (parSetType == SettingsParameter.ParIdFileDescriptorMCG)
                    {
                        importType = SlotIndex.Three;
}
            }
            
            switch (side)
            {
                case PAR_LEFT:
                    // The label shows the file name only; the details go into the tooltip.
                    labelPathLeft.Text = Path.GetFileName(filePath);
                    break;
                case PAR_RIGHT:
                    labelPathRight.Text = Path.GetFileName(filePath);
                    break;
            }

            string toolTip;
            switch (importType)
            {
                case SlotIndex.One:
                    // data transformation and classification of def_file loaded
                    try
                    {
                        // A failure to decrypt or deserialize shows its message and resets this
                        // side; the return skips the device check and the rebuild.
                        xmlParamData = DecryptXmlFileToClass<XmlParamData>(filePath, SettingsFunction.Password);
                    }
                    catch (Exception ex)
                    {
                        TalmeroMessageBox.Show(ex.Message, Customize.CaptionApplName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        ResetParameterImportFile(side);
                        return;
                    }

                    // prepare tooltip for filter status line
                    toolTip = xmlParamData.ToolTip(Customize.ApplShortName, Settings.UserLevel >= UserLevel.Expert);
                    switch (side)
                    {
                        case PAR_LEFT:
                            toolTipLeft.SetToolTip(labelPathLeft, toolTip);
                            labelDeviceLeft.Text = Customize.DeviceSubstitution(xmlParamData.device);
                            parameterLoaded[PAR_LEFT] = true;
                            break;
                        case PAR_RIGHT:
                            toolTipRight.SetToolTip(labelPathRight, toolTip);
                            labelDeviceRight.Text = Customize.DeviceSubstitution(xmlParamData.device);
                            parameterLoaded[PAR_RIGHT] = true;
                            break;
                    }
                    break;

                case SlotIndex.Two:
                    // AKF/CFG path: the file is loaded first, and its device id and third value
                    // select the descriptor the reader opens.
                    akfParameterFile = new ParameterFile2(filePath);
                    if (akfParameterFile.TryLoadCurrentFile(out err))
                    {
                        // The reader key is DeviceId times 1,000,000 plus ParamValues[2].Digits
                        // times 100; DeviceId 7 with Digits 4 gives 7,000,400.
                        uint tReg = (uint)(akfParameterFile.DeviceId * 1000000);
                        tReg += (uint)(akfParameterFile.ParamValues[2].Digits * 100);
                        akfReader = new AkfReader(tReg);
                        // The reader must open and report at least one parameter; otherwise a
                        // message with the reader's Result is shown and this side stays unloaded.
                        if (akfReader.Open(0) && akfReader.ParameterCount() > 0)
                        {
                            // add akf parameter entries to list
                            importList.Clear();

                            // add device name header and file path
                            importList.Add(0, new CompareRow(0, akfReader.DeviceName, Customize.NA, DType.GroupHeadline));
                            // Key 0 holds the device name headline and the group keys follow.
                            // SortedList.Add throws ArgumentException on a key that already
                            // exists, so group keys and parameter positions must differ from 0 and
                            // from one another.
                            foreach (KeyValuePair<int, string> group in akfReader.GetGroupList())
                                importList.Add(group.Key, new CompareRow(0, group.Value, Customize.NA, DType.GroupHeadline));

                            foreach (KeyValuePair<int, ParameterFile2.ParamValue> prm in akfParameterFile.ParamValues)
                            {
                                // File values the reader does not know (GetParameter returns null)
                                // are left out of the list.
                                AkfReader.AkfParSet par = akfReader.GetParameter(prm.Key);
                                if (par != null)
                                {
                                    // Only the value text is kept; the numeric value is discarded.
                                    // The row is keyed by par.position, so rows follow the
                                    // reader's position order, not the address.
                                    akfReader.Digits2Value(prm.Key, (uint)prm.Value.Digits, out double _, out string vs);
                                    importList.Add(par.position, new CompareRow(prm.Key, par.name, vs, DType.U32));
                                }
                            }

                            // prepare tooltip for filter status line
                            toolTip = akfParameterFile.BuildFileInfoText(Settings.UserLevel >= UserLevel.Expert);
                            // Appends a hint and the reader's file path, with SubPath replaced by
                            // Customize.NA, to the tooltip text.
                            toolTip += SettingsPD16.FileHint + akfReader.AkfFile.Replace(SettingsExec.SubPath, Customize.NA) + Environment.NewLine;
                            switch (side)
                            {
                                case PAR_LEFT:
                                    toolTipLeft.SetToolTip(labelPathLeft, toolTip);
                                    labelDeviceLeft.Text = akfReader.DeviceName;
                                    parameterLoaded[PAR_LEFT] = true;
                                    break;
                                case PAR_RIGHT:
                                    toolTipRight.SetToolTip(labelPathRight, toolTip);
                                    labelDeviceRight.Text = akfReader.DeviceName;
                                    parameterLoaded[PAR_RIGHT] = true;
                                    break;
                            }                        }
                        else
                        {
                            TalmeroMessageBox.Show(SettingsParameter.ParameterCompareErrAKFLoad + akfReader.Result, Customize.CaptionApplName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        // Reached when the file itself cannot be loaded; err comes from
                        // TryLoadCurrentFile.
                        TalmeroMessageBox.Show(SettingsParameter.ParameterCompareErrAKFOpen + err, Customize.CaptionApplName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;

                case SlotIndex.Three:
                    // MCG path: parameter infos 0 and 1 must both exist, because their Digits
                    // select the descriptor the reader opens.
                    mcgParameterFile = new ParameterFile3(filePath);
                    if (mcgParameterFile.ParseSelectedFile(out err) && mcgParameterFile.paramInfos.ContainsKey(0) && mcgParameterFile.paramInfos.ContainsKey(1))
                    {
                        // Example: Digits 5 and 12 give 5 × 1,000,000 + 12 × 100 = 5,001,200.
                        uint tReg = (mcgParameterFile.paramInfos[0].Digits * 1000000) + (mcgParameterFile.paramInfos[1].Digits * 100);
                        mcgReader = new McgFileReader(tReg);
                        if (mcgReader.Open(0, out string result) && mcgReader.ParameterCount() > 0)
                        {
                            // add mcg parameter entries
                            importList.Clear();

                            // add group names
                            foreach (var smg in mcgReader.groupList)
                                importList.Add(smg.Key, new CompareRow(0, smg.Value, Customize.NA, DType.GroupHeadline));

                            // Parameters are keyed by their own key, next to the group keys from
                            // groupList in the same sorted list; a key that already exists makes
                            // Add throw.
                            foreach (KeyValuePair<int, ParameterFile3.ParamInfo> prm in mcgParameterFile.paramInfos)
                            {
                                McgFileReader.McgParSet par = mcgReader.GetParameter(prm.Key);
                                if (par != null)
                                {
                                    mcgReader.Digits2Value(prm.Key, prm.Value.Digits, out double _, out string vs);
                                    importList.Add(prm.Key, new CompareRow(prm.Key, par.name, vs, DType.U32));
                                }
                            }

                            // prepare tooltip for filter status line
                            switch (side)
                            {
                                case PAR_LEFT:
                                    // For MCG the tooltip holds only the reader's McgFile text.
                                    toolTipLeft.SetToolTip(labelPathLeft, mcgReader.McgFile);
                                    labelDeviceLeft.Text = mcgReader.DeviceName;
                                    parameterLoaded[PAR_LEFT] = true;
                                    break;
                                case PAR_RIGHT:
                                    toolTipRight.SetToolTip(labelPathRight, mcgReader.McgFile);
                                    labelDeviceRight.Text = mcgReader.DeviceName;
                                    parameterLoaded[PAR_RIGHT] = true;
                                    break;
                            }
                        }
                        else
                        {
                            TalmeroMessageBox.Show(SettingsParameter.ParameterCompareErrMCGLoad + err, Customize.CaptionApplName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                    }
                    else
                    {
                        TalmeroMessageBox.Show(SettingsParameter.ParameterCompareErrMCGLoad + err, Customize.CaptionApplName, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    break;
            }

            // check for same device type on side by side load
            if (!string.IsNullOrEmpty(labelDeviceLeft.Text) && !string.IsNullOrEmpty(labelDeviceRight.Text) &&
                !labelDeviceLeft.Text.Equals(labelDeviceRight.Text))
            {
                // Runs after any load branch, including a failed one, and only when both device
                // labels are non-empty and differ. With device A on the left and B loaded on the
                // right, the message shows and the right side is reset while the left stays;
                // otherwise this side is rebuilt.
                TalmeroMessageBox.Show(SettingsParameter.ParameterCompareErrDevice + labelDeviceLeft.Text + SettingsParameter.ParameterCompareErrDeviceAnd + labelDeviceRight.Text,
                                    SettingsParameter.ParameterCompareCaption, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ResetParameterImportFile(side);
            }
            else
                updateCompareSet(side);
        }

        /// <summary>
        /// Decrypts the file with DES while it is read, the UTF-8 bytes of PasswordDES as key and
        /// those of password as IV, and deserializes the plain XML into T. DES needs an 8-byte key
        /// and an 8-byte IV, or CreateDecryptor throws. Every exception reaches the caller, which
        /// catches it.
        /// </summary>
        private T DecryptXmlFileToClass<T>(string filePath, string password)
        {
            // Create a crypto service provider
            ICryptoTransform encryptor = new DESCryptoServiceProvider().CreateDecryptor(
                Encoding.UTF8.GetBytes(SettingsFunction.PasswordDES), 
                Encoding.UTF8.GetBytes(password)
            );
            // And include it in a crypto stream
            using (FileStream file = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (CryptoStream crypto = new CryptoStream(file, encryptor, CryptoStreamMode.Read))
            {
                // Deserialize XML from a crypto stream
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                // The serializer reads the decrypted stream; the using blocks close the crypto
                // stream and the file even if this throws.
                T parsedClass = (T)xmlSerializer.Deserialize(crypto);
                return parsedClass;
            }
        }
        
        //*******************************************************************
        // Rebuild compare set of one side
        //
        private void updateCompareSet(int rank)
        {
            // Keys to drop are collected first, because a SortedList cannot be changed while it is
            // being enumerated.
            List<int> removeParameter = new List<int>();

            // rank is the side (PAR_LEFT or PAR_RIGHT) whose half is replaced.
            Logger2.Debug(string.Format(LogMsg.ParameterCompareCreateCompList, rank));
            // reset side compare list for all
            foreach(KeyValuePair<int, ParameterCompareData> parPair in compareList)
            {
                // Every entry loses this side's data; an entry that held only this side now reads
                // Undefined on both sides and is removed below, and the create methods add it
                // again if the new file still has it.
                parPair.Value.parData[rank] = new ParameterImportData();
                // mark empty entry lines for removal
                if (parPair.Value.parData[PAR_LEFT].dataType == DType.Undefined &&
                        parPair.Value.parData[PAR_RIGHT].dataType == DType.Undefined)
                    removeParameter.Add(parPair.Key);
            }
            foreach (int r in removeParameter)
                compareList.Remove(r);

            // create data set dependent on import protocol type
            switch (importType)
            {
                // With importType Zero no set is created, but the grid is still refreshed below.
                case SlotIndex.One:
                    createCompareSetfromConfigured(rank);
                    break;
                case SlotIndex.Two:
                    createCompareSetfromList(rank);
                    break;
                case SlotIndex.Three:
                    createCompareSetfromList(rank);
                    break;
            }
            updateVisibleCompareSet();
        }

        /// <summary>
        /// Adds the visible part of the XML set into this side of compareList, matching existing
        /// entries by address.
        /// </summary>
        private void createCompareSetfromConfigured(int rank)
        {
            // check for active parameter data
            if (xmlParamData == null)
                return;

            // A headline sets firstGroup from its own view permission, and parameters are added
            // only while their group and they themselves are visible. Since firstGroup starts
            // false, parameters before the first headline are never added; a hidden group hides
            // all its members until the next headline.
            bool firstGroup = false;
            foreach (ParSet iParSet in xmlParamData.parSet)
            {
                ParameterImportData lPar = new ParameterImportData()
                {
                    grpHeader = iParSet.DataType == DType.GroupHeadline,
                    address = iParSet.ParAddr,
                    name = iParSet.Name,
                    dataType = iParSet.DataType,
                    accessRights = iParSet.AccessRights,
                    defaultImport = iParSet.DefaultImport
                };

                if (lPar.grpHeader)
                    firstGroup = Form_ApplicationSetting.UserLevelViewPermission(lPar.accessRights);

                if (firstGroup && Form_ApplicationSetting.UserLevelViewPermission(lPar.accessRights))
                {
                    bool useNewEntry = false;
                    KeyValuePair<int, ParameterCompareData> par;
                    int key = -1;
                    // search parameter by address
                    try
                    {
                        // First throws InvalidOperationException when no entry has this address,
                        // and the catch turns that into a new entry. Only the lowest matching key
                        // is used, and headlines are matched by address as well.
                        par = compareList.First(P => P.Value.parCompAddr == lPar.address);
                        key = par.Key;
                    }
                    catch
                    {
                        useNewEntry = true;
                    }

                    if (useNewEntry)
                    {
                        // Before adding a new entry, we make sure that
                        // the compare sets are appended at the end with increasing index.
                        Logger2.Debug(string.Format(LogMsg.ParameterCompareNotFound, lPar.address));
                        // New entries go after the current last key: with keys 1, 2 and 5, the
                        // next is 6; an empty list starts at 1. Rows found only in the second file
                        // therefore appear after all rows of the first.
                        if (compareList.Count == 0)
                            key = 1;
                        else
                            key = compareList.Last().Key + 1;
                        compareList.Add(key, new ParameterCompareData());
                        compareList[key].parCompAddr = lPar.address;
                        compareList[key].parData[0] = new ParameterImportData();
                        compareList[key].parData[1] = new ParameterImportData();
                    }

                    // A found entry takes the address of the current parameter, while a headline
                    // leaves the stored address as it is.
                    if (!lPar.grpHeader)
                        compareList[key].parCompAddr = lPar.address; // we use the last address entry from file

                    // Formats the value text and fills enumIdx, which updateVisibleCompareSet
                    // compares for Enum values whose texts differ.
                    lPar.value = NumberFormatter.FormatParameterSet(iParSet, xmlParamData.EnumStrings, out lPar.enumIdx);
                    compareList[key].parData[rank] = lPar;
                    Logger2.Debug(string.Format(LogMsg.ParameterCompareImoprtData, rank, key, lPar.address));
                }
            }
        }

        /// <summary>
        /// Adds importList into this side of compareList, giving every row ListAccessRights and
        /// defaultImport true.
        /// </summary>
        private void createCompareSetfromList(int rank)
        {
            foreach (KeyValuePair<int, CompareRow> iParSet in importList)
            {
                ParameterImportData lPar = new ParameterImportData()
                {
                    grpHeader = iParSet.Value.DataType == DType.GroupHeadline,
                    address = iParSet.Value.Address,
                    name = iParSet.Value.Name,
                    value = iParSet.Value.Value,
                    dataType = iParSet.Value.DataType,
                    accessRights = ListAccessRights,
                    defaultImport = true
                };

                bool useNewEntry = false;

                // No check of user permission, because group rights are missing

                if (lPar.grpHeader)
                {
                    // search parameter by index
                    useNewEntry = !compareList.ContainsKey(iParSet.Key);
                }
                else
                {
                    // search parameter by address
                    try
                    {
                        // Only whether some entry has this address matters; the match is discarded
                        // and the data is still stored under the import key.
                        _ = compareList.First(P => P.Value.parCompAddr == lPar.address);
                    }
                    catch
                    {
                        useNewEntry = true;
                    }
                }

                if (useNewEntry)
                {
                    Logger2.Debug(string.Format(LogMsg.ParameterCompareNotFound, lPar.address));
                    // A new entry is created under the import key; SortedList.Add throws
                    // ArgumentException if that key already exists.
                    compareList.Add(iParSet.Key, new ParameterCompareData());
                    compareList[iParSet.Key].parData[0] = new ParameterImportData();
                    compareList[iParSet.Key].parData[1] = new ParameterImportData();
                }

                if (!lPar.grpHeader)
                    compareList[iParSet.Key].parCompAddr = lPar.address; // we use the last address entry from file

                // This side's data is written under the import key, replacing whatever this side
                // held there.
                compareList[iParSet.Key].parData[rank] = lPar;
                Logger2.Debug(string.Format(LogMsg.ParameterCompareImoprtData, rank, iParSet.Key, lPar.address));
            }
        }

        /// <summary>
        /// Works out each entry's state and refills compareTable from compareList, then adjusts
        /// column widths and the form's width limits.
        /// </summary>
        private void updateVisibleCompareSet()
        {
            // sorting of key is automatically done
            bool groupHeaderHold = false;

            // reset size information
            int[] ColumnsOldWidth = new int[dataGridView.Columns.Count];
            // The widths are saved before the table is cleared, so the columns can be set back if
            // the refill narrows them.
            int ColumnsDisplayedWidth = dataGridView.Columns.GetColumnsWidth(DataGridViewElementStates.Displayed);
            for (int i = 0; i < dataGridView.Columns.Count; i++)
                ColumnsOldWidth[i] = dataGridView.Columns[i].Width;
            compareTable.Rows.Clear();
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;

            KeyValuePair<int, ParameterCompareData> pHeadline = new KeyValuePair<int, ParameterCompareData>();
            foreach (KeyValuePair<int, ParameterCompareData> pSet in compareList)
            {
                // States are worked out only with both sides loaded; otherwise each entry keeps
                // its state, which is UNDEFINED after a reset.
                if (parameterLoaded[PAR_LEFT] && parameterLoaded[PAR_RIGHT])
                {
                    // The checks run in this order: a type mismatch first (NO_COMPARE if one side
                    // is missing, else DATATYPE_ERR), then headlines, then value, then name. Left
                    // U32 against a missing right gives NO_COMPARE; U32 against Enum gives
                    // DATATYPE_ERR.
                    if (pSet.Value.parData[PAR_LEFT].dataType != pSet.Value.parData[PAR_RIGHT].dataType)
                    {
                        if (pSet.Value.parData[PAR_LEFT].dataType == DType.Undefined ||
                            pSet.Value.parData[PAR_RIGHT].dataType == DType.Undefined)
                            pSet.Value.parImpCompState = ParImpCompare.NO_COMPARE;
                        else
                            pSet.Value.parImpCompState = ParImpCompare.DATATYPE_ERR;
                    }
                    else if (pSet.Value.parData[PAR_LEFT].grpHeader)
                        pSet.Value.parImpCompState = ParImpCompare.UNDEFINED;
                    else if (pSet.Value.parData[PAR_LEFT].value != pSet.Value.parData[PAR_RIGHT].value)
                    {
                        // Enum values whose texts differ but share an index count as OK; a
                        // different index gives DIFF_VALUE. A differing value outranks a differing
                        // name, so both differing gives DIFF_VALUE.
                        if (pSet.Value.parData[PAR_LEFT].dataType == DType.Enum)
                        {
                            if (pSet.Value.parData[PAR_LEFT].enumIdx != pSet.Value.parData[PAR_RIGHT].enumIdx)
                                pSet.Value.parImpCompState = ParImpCompare.DIFF_VALUE;
                            else
                                pSet.Value.parImpCompState = ParImpCompare.OK;
                        }
                        else
                            pSet.Value.parImpCompState = ParImpCompare.DIFF_VALUE;
                    }
                    else if (pSet.Value.parData[PAR_LEFT].name != pSet.Value.parData[PAR_RIGHT].name)
                        pSet.Value.parImpCompState = ParImpCompare.DIFF_NAME;
                    else
                        pSet.Value.parImpCompState = ParImpCompare.OK;
                }

                // remember group header for unfold
                if (pSet.Value.parData[PAR_LEFT].grpHeader || pSet.Value.parData[PAR_RIGHT].grpHeader)
                {
                    // A headline is not added at once but held until a visible entry follows it; a
                    // group whose entries are all filtered out shows no headline, and a later
                    // headline replaces an unused one.
                    pHeadline = pSet;
                    groupHeaderHold = true;
                }

                // show compare entry
                else if (showOk == CheckState.Checked || pSet.Value.parImpCompState != ParImpCompare.OK)
                {
                    // Each check box hides only rows in its own state; NO_COMPARE, DATATYPE_ERR
                    // and UNDEFINED pass the first three filters.
                    if (showDiffName == CheckState.Checked || pSet.Value.parImpCompState != ParImpCompare.DIFF_NAME)
                    {
                        if (showDiffValue == CheckState.Checked || pSet.Value.parImpCompState != ParImpCompare.DIFF_VALUE)
                        {
                            // With showAllAccess unchecked, a row stays only if either side grants
                            // the current user level some write permission.
                            if (showAllAccess == CheckState.Checked || Form_ApplicationSetting.UserLevelAnyWritePermission(pSet.Value.parData[PAR_RIGHT].accessRights) || Form_ApplicationSetting.UserLevelAnyWritePermission(pSet.Value.parData[PAR_LEFT].accessRights))
                            {
                                // stateItem becomes the first cell of the row.
                                string stateItem = SettingsNumber.NA;
                                // insert compare group headline conditionally once
                                if (groupHeaderHold)
                                {
                                    // Address cell of the held headline: the XML kind formats
                                    // parCompAddr, AKF shows the key, and MCG splits key+1, so key
                                    // 20004 becomes 20005, shown as "2", the separator, then "5".
                                    switch (importType)
                                    {
                                        case SlotIndex.One:
                                            stateItem = pHeadline.Value.parCompAddr.ToString(SettingsTextProcessing.CmdFormat);
                                            break;
                                        case SlotIndex.Two:
                                            stateItem = pHeadline.Key.ToString(SettingsPD32.GroupIdxFormat);
                                            break;
                                        case SlotIndex.Three:
                                            stateItem = ((pHeadline.Key + 1) / 10000).ToString(SettingsPD32.GroupIdxFormat) + StringTable.StringSlot351() + ((pHeadline.Key + 1) % 10000).ToString(SettingsPD32.GroupIdxFormat);
                                            break;
                                    }
                                    // The held headline is added just before its first visible
                                    // entry.
                                    compareTable.Rows.Add(new object[] {
                                        stateItem,
                                        pHeadline.Value.parData[PAR_LEFT].name,
                                        pHeadline.Value.parData[PAR_LEFT].value,
                                        compareStateText[pHeadline.Value.parImpCompState],
                                        pHeadline.Value.parData[PAR_RIGHT].name,
                                        pHeadline.Value.parData[PAR_RIGHT].value
                                    });
                                    // apply initial group header color for left columns
                                    if (pHeadline.Value.parData[PAR_LEFT].dataType == DType.GroupHeadline)
                                    {
                                        // Left headline: the address and left name cells are
                                        // styled.
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader1].Style = styleGroupHeader;
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader2].Style = styleGroupHeader;
                                    }
                                    // apply initial group header color for right columns
                                    if (pHeadline.Value.parData[PAR_RIGHT].dataType == DType.GroupHeadline)
                                    {
                                        // Right headline: the address and right name cells are
                                        // styled.
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader1].Style = styleGroupHeader;
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader5].Style = styleGroupHeader;
                                    }
                                    // Cleared so each headline is added at most once.
                                    groupHeaderHold = false;
                                }
                                switch (importType)
                                {
                                    case SlotIndex.One:
                                        stateItem = pSet.Value.parCompAddr.ToString(SettingsTextProcessing.CmdFormat);
                                        break;
                                    case SlotIndex.Two:
                                        // AKF rows show the address in decimal; MCG rows split the
                                        // key itself, so 30012 shows as "3", the separator, "12".
                                        stateItem = pSet.Value.parCompAddr.ToString(SettingsPD32.GroupIdxFormat);
                                        break;
                                    case SlotIndex.Three:
                                        stateItem = (pSet.Key / 10000).ToString(SettingsPD32.GroupIdxFormat) + StringTable.StringSlot351() + (pSet.Key % 10000).ToString(SettingsPD32.GroupIdxFormat);
                                        break;
                                }
                                compareTable.Rows.Add(new object[] {
                                    stateItem,
                                    pSet.Value.parData[PAR_LEFT].name,
                                    pSet.Value.parData[PAR_LEFT].value,
                                    compareStateText[pSet.Value.parImpCompState],
                                    pSet.Value.parData[PAR_RIGHT].name,
                                    pSet.Value.parData[PAR_RIGHT].value
                                });
                                // Colors only the compare state cell; UNDEFINED rows, which
                                // include every row before both sides are loaded, keep the default
                                // style.
                                switch (pSet.Value.parImpCompState)
                                {
                                    case ParImpCompare.DIFF_NAME:
                                    case ParImpCompare.DIFF_VALUE:
                                    case ParImpCompare.NO_COMPARE:
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader4].Style = styleWarning;
                                        break;
                                    case ParImpCompare.DATATYPE_ERR:
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader4].Style = styleError;
                                        break;
                                    case ParImpCompare.OK:
                                        dataGridView.Rows[compareTable.Rows.Count - 1].Cells[SettingsParameter.ParameterCompareHeader4].Style = styleOk;
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            // create log output
            Logger2.Debug(string.Format(LogMsg.ParameterCompareCompTable, compareTable.Rows.Count));

            // test for needed width modification
            int ColumnsNewWidth = 0;
            for (int i = 0; i < dataGridView.Columns.Count; i++)
                ColumnsNewWidth += dataGridView.Columns[i].Width;
            // If auto sizing made the displayed columns narrower than before the refill, the old
            // widths come back and auto sizing is switched off; at 700 px before and 500 px after
            // a filter, all columns return to their old widths.
            if (ColumnsDisplayedWidth > dataGridView.Columns.GetColumnsWidth(DataGridViewElementStates.Displayed))
            {
                // restore width when display size was too small
                Logger2.Debug(LogMsg.ParameterCompareResetWidth);
                dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.None;
                for (int i = 0; i < dataGridView.Columns.Count; i++)
                    dataGridView.Columns[i].Width = ColumnsOldWidth[i];
            }

            // adapt form width
            int additionalWidth = dataGridView.Columns.GetColumnsWidth(DataGridViewElementStates.Displayed) - dataGridView.Size.Width;
            // Columns wider than the grid widen the form limits: 800 px of columns in a 718 px
            // grid gives 82 + 20 = 102, so MaximumSize grows from 750 to 852 and MinimumSize takes
            // the same width, which fixes the width.
            if (additionalWidth > 0)
            {
                // add space for vertical scroll
                additionalWidth += 20;
                MaximumSize = new Size(MaximumSize.Width + additionalWidth, MaximumSize.Height);
                MinimumSize = new Size(MaximumSize.Width, MinimumSize.Height);
            }
        }

        /// <summary>
        /// Scrolls so that the given row plus an offset of 2 sits at the bottom of the visible
        /// area: row 40 becomes 42, and with 50 rows and 20 shown the first shown index is 22; rows
        /// within the first screen scroll to the top.
        /// </summary>
        private void scrollDataGridView(int row)
        {
            row += 2;       // add one action entry to row number
            if (row > dataGridView.RowCount)
                row = dataGridView.RowCount;

            if (row > dataGridView.DisplayedRowCount(false))
                dataGridView.FirstDisplayedScrollingRowIndex = row - dataGridView.DisplayedRowCount(false);
            else
                dataGridView.FirstDisplayedScrollingRowIndex = 0;
        }
        
        private void buttonLoadLeft_Click(object sender, EventArgs e)
        {
            // Opens the file dialog for the left side.
            LoadParameterImportFile(PAR_LEFT);
        }

        private void buttonLoadRight_Click(object sender, EventArgs e)
        {
            // Opens the file dialog for the right side.
            LoadParameterImportFile(PAR_RIGHT);
        }
        
        /// <summary>
        /// ItemCheck fires before the checked state changes, so the new state is taken from
        /// e.NewValue. Indexes 0 to 3 follow the list box item order.
        /// </summary>
        private void checkedListBox_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            Logger2.Debug(string.Format(LogMsg.ParameterComparActCheckItem, e.Index, e.NewValue));
            switch (e.Index)
            {
                case 0:
                    showDiffName = e.NewValue;
                    break;
                case 1:
                    showDiffValue = e.NewValue;
                    break;
                case 2:
                    showOk = e.NewValue;
                    break;
                case 3:
                    showAllAccess = e.NewValue;
                    break;
            }
            // Refilters the existing compare data without reloading any file.
            updateVisibleCompareSet();
        }
        
        private void Form_ParameterCompare_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Only the last window to close stores its bounds; with two open, closing one leaves
            // the count at 1 and saves nothing.
            if (instanceCount > 0)
                instanceCount--;
            if (instanceCount == 0)
                Settings.Bounds(WndType.Custom, SettingsParameter.ParameterCompareCaption, DesktopBounds, WindowState);
            Logger2.Info(LogMsg.ParameterCompareUnload);
        }

        #region Properties

        /// <summary>
        /// Returns the shared count, so every open compare window reports the same number, for
        /// example 2 while two are open.
        /// </summary>
        public int WindowId => instanceCount;

        #endregion
    }

    /// <summary>
    /// Texts of the parameter compare; the file descriptors are the extensions the parameter files use.
    /// </summary>
    public static class SettingsParameter
    {
        /// <summary>
        /// Each text property here returns its own member name.
        /// </summary>
        public static string CompareStateOK => nameof(CompareStateOK);
        public static string CompareStateOnlyLeft => nameof(CompareStateOnlyLeft);
        public static string CompareStateOnlyRight => nameof(CompareStateOnlyRight);
        public static string CompareStateNok => nameof(CompareStateNok);
        public static string CompareStateDiffName => nameof(CompareStateDiffName);
        public static string CompareStateDiffValue => nameof(CompareStateDiffValue);
        public static string CompareStateNoComp => nameof(CompareStateNoComp);
        public static string ParameterCompareCaption => nameof(ParameterCompareCaption);
        public static string ParameterCompareHeader1 => nameof(ParameterCompareHeader1);
        public static string ParameterCompareHeader2 => nameof(ParameterCompareHeader2);
        public static string ParameterCompareHeader3 => nameof(ParameterCompareHeader3);
        public static string ParameterCompareHeader4 => nameof(ParameterCompareHeader4);
        public static string ParameterCompareHeader5 => nameof(ParameterCompareHeader5);
        public static string ParameterCompareHeader6 => nameof(ParameterCompareHeader6);
        public static string ParameterImportDialog => nameof(ParameterImportDialog);
        // Filter fragments: LoadParameterImportFile joins All + XML + AKF + Configured (+ MCG when
        // PD32 is shown), and a filter needs an even number of '|'-separated parts. With All 2 bars,
        // XML/AKF/Configured 1 each and MCG none (a pattern fragment), the joined filter, and
        // Configured or AKF alone, are valid; MCG alone (the second load after a PD32 file) is not.
        public static string ParameterImportTypeAll => nameof(ParameterImportTypeAll) + "|*.*|";
        public static string ParameterImportTypeXML => nameof(ParameterImportTypeXML) + "|*.*;";
        public static string ParameterImportTypeAKF => nameof(ParameterImportTypeAKF) + "|*.*;";
        public static string ParameterImportTypeConfigured => nameof(ParameterImportTypeConfigured) + "|*.*;";
        public static string ParameterImportTypeMCG => nameof(ParameterImportTypeMCG) + ";";
        /// <summary>
        /// These descriptors are compared with Path.GetExtension results, which include the leading
        /// dot, so a match needs the same dot and case.
        /// </summary>
        public static string ParIdFileDescriptorXML => StringTable.StringSlot208();
        public static string ParIdFileDescriptorAKF => StringTable.StringSlot207();
        public static string ParIdFileDescriptorCFG => StringTable.Fo();
        public static string ParIdFileDescriptorMCG => StringTable.StringSlot209();
        public static string ParameterCompareErrAKFLoad => nameof(ParameterCompareErrAKFLoad);
        public static string ParameterCompareErrAKFOpen => nameof(ParameterCompareErrAKFOpen);
        public static string ParameterCompareErrMCGLoad => nameof(ParameterCompareErrMCGLoad);
        public static string ParameterCompareErrDevice => nameof(ParameterCompareErrDevice);
        public static string ParameterCompareErrDeviceAnd => nameof(ParameterCompareErrDeviceAnd);
        /// <summary>
        /// Font family used for the headline style.
        /// </summary>
        public static string FNGs => nameof(FNGs);
    }

    public static class SettingsFunction
    {
        /// <summary>
        /// DecryptXmlFileToClass takes the UTF-8 bytes of Password as the IV and those of
        /// PasswordDES as the key; each must come to 8 bytes for DES.
        /// </summary>
        public static string Password => StringTable.StringSlot1167();
        public static string PasswordDES => StringTable.StringSlot1181();
    }

    public static class SettingsExec
    {
        /// <summary>
        /// Text removed, through a replace with Customize.NA, from the AKF file path shown in the
        /// tooltip.
        /// </summary>
        public static string SubPath => nameof(SubPath);
    }

    public static class SettingsPD16
    {
        public static string FileHint => nameof(FileHint);
    }

    public static class SettingsPD32
    {
        /// <summary>
        /// Standard decimal format without padding: 5 gives "5", 12 gives "12".
        /// </summary>
        public static string GroupIdxFormat => "D";
    }

    public static class SettingsTextProcessing
    {
        /// <summary>
        /// Custom numeric format that prints the whole number without group separators: 1234 gives
        /// "1234".
        /// </summary>
        public static string CmdFormat => "0";
    }

    public static class SettingsNumber
    {
        /// <summary>
        /// Start value of the first cell, kept when importType matches no case.
        /// </summary>
        public static string NA => "";
    }

    public static class LogMsg
    {
        /// <summary>
        /// Each message is passed to string.Format or logged as it stands, and returns its own
        /// member name.
        /// </summary>
        public static string ParameterCompareCreateCompList => nameof(ParameterCompareCreateCompList);
        public static string ParameterCompareNotFound => nameof(ParameterCompareNotFound);
        public static string ParameterCompareImoprtData => nameof(ParameterCompareImoprtData);
        public static string ParameterCompareCompTable => nameof(ParameterCompareCompTable);
        public static string ParameterCompareResetWidth => nameof(ParameterCompareResetWidth);
        public static string ParameterComparActCheckItem => nameof(ParameterComparActCheckItem);
        public static string ParameterCompareUnload => nameof(ParameterCompareUnload);
    }

    public static class Wndn
    {
        /// <summary>
        /// Format text for the constructor log, given the instance count and the caption.
        /// </summary>
        public static string Load => nameof(Load);
    }
}
