/*
 * Loads a DES-encrypted XML parameter-set file, compares its values with the parameters already
 * read from one device, and writes the rows the user selects to that device over a shared serial
 * port. InitializeDialog picks the file, either the remembered one or one chosen in a dialog, and
 * DeserializeFromFile reads it. PrepareImport then merges device and file entries by address into
 * parImport and fills the DataTable behind the grid. Hidden columns in that table carry
 * permissions, default-import flags, comparison state and group-header markers, which the checkbox
 * handlers and ManageGroupCheckSet use to keep each group header in step with its rows. The import
 * button starts a 50 ms timer whose state machine writes one row at a time through
 * TransferFileParametersToDevice and WriteToDevice, then polls for the device's reply, which
 * ComManager pushes into rxQueue.
 */
namespace CYBERA {
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Data;
    using System.Drawing;
    using System.Globalization;
    using System.IO;
    using System.IO.Ports;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.Windows.Forms;
    using System.Xml.Serialization;
    using App;
    using Localization;

    public class Form_ParameterSetImport : Form {
        private string deviceType;
        /// <summary>
        /// The constructor replaces this array with the caller's array. PrepareImport stops at the
        /// first null slot, while WriteToDevice searches only the first parDataItemCount entries.
        /// </summary>
        private Parameter[] parDataArray = new Parameter[500];
        private List<string> EnumStrings = new List<string>();
        private string port;
        private byte busAdr;
        private TalmeroProtocol medip;
        private string openFilename;
        private int parDataItemCount;
        private string iniFileSection;
        /// <summary>
        /// Holds the deserialized file contents. PrepareImport replaces it on each load, and
        /// WriteToDevice reads it again to get the raw enum value for an address.
        /// </summary>
        private XmlParamData XmlParamData = new XmlParamData();
        /// <summary>
        /// Backs dataGridView one-to-one, so a row index in dt is also the grid row index. The
        /// styling code relies on this when it addresses dataGridView.Rows[dt.Rows.Count - 1] right
        /// after each Add.
        /// </summary>
        private DataTable dt = new DataTable();
        private const string c_Write = "Write";
        private const string c_Address = "Address";
        private const string c_Name = "Name";
        private const string c_File_Value = "File Value";
        private const string c_Device_Value = "Device Value";
        private const string c_Group = "Group";
        private const string c_Status = "Status";
        private const string c_Permissions = "Permissions";
        private const string c_DefImport = "DefImport";
        private const string c_CompState = "CompState";
        private const string c_GrpHeader = "GrpHeader";

        /// <summary>
        /// Counts writes the device confirmed (reply code 1). It is reported as the number of
        /// parameters sent when the import finishes.
        /// </summary>
        private int deviceDataItemCount;       
        private int loadMode;           // 0: default parameters only, 1: selectable parameter set
        /// <summary>
        /// Incremented only when the device answers a write with an error (reply code -1).
        /// </summary>
        private int errorDataItemCount;
        private int unchangedDataItemCount;
        /// <summary>
        /// Cursor into dt shared by TransferFileParametersToDevice and the Writing state. The reply
        /// handling marks the status cell of this row, so the cursor must not move while a reply is
        /// still pending.
        /// </summary>
        private int iDataGrid_EntryNo;
        /// <summary>
        /// Re-entrancy flag for Timer_Tick. A tick that arrives while an earlier one is still
        /// running, for example while a modal message box pumps messages, returns at once instead
        /// of running the state machine a second time.
        /// </summary>
        private bool iInit;
        private List<uint> serNbr = new List<uint>();
        private bool snMatches;
        /// <summary>
        /// Serial number read from the device's address-48 parameter during PrepareImport.
        /// </summary>
        private uint serialNumber;
        /// <summary>
        /// Merged view of device and file parameters, keyed by device parameter index. Because the
        /// list is sorted by key, the grid rows come out in index order no matter what order the
        /// file lists them in.
        /// </summary>
        private SortedList<int, ParameterImport> parImport = new SortedList<int, ParameterImport>();
        /// <summary>
        /// Set once an import sequence has started. Form_FormClosed then reports DialogResult.OK to
        /// the caller.
        /// </summary>
        private bool loadData;
        /// <summary>
        /// Counts timer ticks since the last write was issued. The NextRow state resets it, and the
        /// Writing state gives up once it passes 4.
        /// </summary>
        private uint pingID;
        private DataGridViewCellStyle DGV_CellStyleError = new DataGridViewCellStyle();
        private DataGridViewCellStyle DGV_CellStyleLimitsError = new DataGridViewCellStyle();
        private DataGridViewCellStyle DGV_CellStyleOk = new DataGridViewCellStyle();
        private DataGridViewCellStyle DGV_CellStyleMismatch = new DataGridViewCellStyle();
        private DataGridViewCellStyle DGV_CellStyleHeadline = new DataGridViewCellStyle();
        private DataGridViewCellStyle DGV_CellStyleReadonly = new DataGridViewCellStyle();
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Filled by ParameterSetImportRxHandler and drained by CommPopPackage when
        /// WriteParaValueResponse asks for the next received package.
        /// </summary>
        private Queue<MsgData> rxQueue = new Queue<MsgData>();
        private ComManager comManager;
        private enum ImportState { Idle = 0, Start, NextRow, Writing, Finished };
        /// <summary>
        /// Current step of the import state machine driven by Timer_Tick. It starts as Idle, and
        /// Button_start_Click moves it to Start.
        /// </summary>
        private ImportState state;

        private IContainer components;
        private DataGridView dataGridView;
        private Button button_unselect_all;
        private Button button_select_all;
        private Button button_ok;
        private System.Windows.Forms.Timer timer;
        private Button button_cancel;
        private Label label_filename;
        private Button button_start;
        private Button button_toggle_selection;
        private TableLayoutPanel tableLayoutPanel;
        private ProgressBar progressBar1;
        private CheckBox rememberCheckBox;

        /// <summary>
        /// Stores the connection and parameter data shared by the rest of the dialog, connects the
        /// port, builds the grid's table and styles, and hides the selection buttons. Those buttons
        /// stay hidden until a file has been loaded.
        /// </summary>
        public Form_ParameterSetImport(string device, TalmeroProtocol MainInterface, string comPort, byte busAdr, ref Parameter[] ParamArray, ref List<string> EStrings, int ParamCount) {
            InitializeComponent();
            label_filename.Text = StringTable.StringSlot016();
            deviceType = device;
            medip = MainInterface;
            port = comPort;
            this.busAdr = busAdr;
            parDataArray = ParamArray;
            EnumStrings = EStrings;
            parDataItemCount = ParamCount;
            // Settings key made from port, bus address and device type joined by StringSlot133.
            // Each port, address and device combination therefore remembers its own last file and
            // remember flag.
            iniFileSection = string.Join(StringTable.StringSlot133(), new string[] { port, this.busAdr.ToString(), deviceType });

            comManager = ComManager.Instance;
            // Registers ParameterSetImportRxHandler for received packages on this port.
            // Form_FormClosed releases the same port and handler, so the two calls must stay
            // paired.
            comManager.ConnectPort(port, PROTOCOL.TALMERO, ParameterSetImportRxHandler, 0, Parity.None);
            Logger2.Info(string.Format(Customize.ImportParametersStarted, port, this.busAdr));

            // create table for data grid view
            DGV_CellStyleError.BackColor             = Color.Red;            // error
            DGV_CellStyleError.ForeColor             = Color.White;
            DGV_CellStyleLimitsError.BackColor       = Color.Orange;         // error
            DGV_CellStyleLimitsError.ForeColor       = Color.White;
            DGV_CellStyleOk.BackColor                = Color.Green;          // OK
            DGV_CellStyleOk.ForeColor                = Color.White;
            DGV_CellStyleMismatch.BackColor          = Color.Orange;         // different values
            DGV_CellStyleMismatch.ForeColor          = Color.White;
            DGV_CellStyleHeadline.Font               = new Font(StringTable.StringSlot004(), 9f, System.Drawing.FontStyle.Bold);
            // The read-only style gives the same colour to foreground and background, so a
            // checkbox in such a cell blends into the silver cell. That marks the row as not
            // selectable.
            DGV_CellStyleReadonly.BackColor          = Color.Silver;
            DGV_CellStyleReadonly.ForeColor          = Color.Silver;
            DGV_CellStyleReadonly.SelectionBackColor = Color.Silver;
            DGV_CellStyleReadonly.SelectionForeColor = Color.Silver;
       
            // The Write column holds a CheckState rather than a bool, so group header rows can
            // show Indeterminate when only part of their group is selected.
            dt.Columns.Add(c_Write, typeof(CheckState));
            dt.Columns.Add(c_Address, typeof(string));
            dt.Columns.Add(c_Name, typeof(string));
            dt.Columns.Add(c_File_Value, typeof(string));
            dt.Columns.Add(c_Device_Value, typeof(string));
            dt.Columns.Add(c_Group, typeof(string));
            dt.Columns.Add(c_Status, typeof(string));
            // Permissions, DefImport, CompState and GrpHeader are bookkeeping columns. They are
            // hidden below but read by every selection handler and by the transfer loop.
            dt.Columns.Add(c_Permissions, typeof(ushort));
            dt.Columns.Add(c_DefImport, typeof(bool));
            dt.Columns.Add(c_CompState, typeof(ParImpCompare));
            dt.Columns.Add(c_GrpHeader, typeof(bool));

            // Binding generates one grid column per DataTable column, in the same order. Column 0
            // is therefore Write, which DataGridView_CellMouseUp relies on.
            dataGridView.DataSource = dt;
            foreach (DataGridViewColumn dataGridViewColumn in dataGridView.Columns) {
                // Every column is read-only. The Write checkbox is only changed by code in
                // DataGridView_CellMouseUp, which can enforce the permission and comparison-state
                // rules.
                dataGridViewColumn.ReadOnly = true;
                dataGridViewColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            dataGridView.Columns[c_Group].Visible = false;
            dataGridView.Columns[c_Permissions].Visible = false;
            dataGridView.Columns[c_DefImport].Visible = false;
            dataGridView.Columns[c_CompState].Visible = false;
            dataGridView.Columns[c_GrpHeader].Visible = false;

            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.RowHeadersVisible = false;                 // entfernt ersten Spalte (hier ohne Inhalt)
            dataGridView.AllowUserToAddRows = false;                // // entfernt letzte Zeile (zum Löschen der Zeile)

            //focus management - otherwise mouse wheel does not work
            this.dataGridView.MouseHover += delegate (object sender, EventArgs e) {
                ((DataGridView)sender).Focus();
            };
            // remove default blue frame on DGV cell focus
            this.dataGridView.DefaultCellStyle.SelectionBackColor = this.dataGridView.DefaultCellStyle.BackColor;
            this.dataGridView.DefaultCellStyle.SelectionForeColor = this.dataGridView.DefaultCellStyle.ForeColor;

            // Shows the stored remember flag for this port, address and device section. Toggling
            // the box writes it back through RememberCheckBox_CheckedChanged.
            rememberCheckBox.Checked = Settings.ParameterImportRemember(iniFileSection);

            // The selection buttons and the import button stay unavailable until PrepareImport has
            // filled the table and found a matching serial number.
            button_select_all.Visible = false;
            button_unselect_all.Visible = false;
            button_toggle_selection.Visible = false;
            button_ok.Enabled = false;

            // The tooltip on the filename label carries the file details set in PrepareImport. The
            // delays let it appear at once and stay for ten seconds.
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 0;
            toolTip.ReshowDelay = 0;
            toolTip.ShowAlways = true;
        }

        //
        // User clicked the file selection button
        //
        private void Button_select_all_Click(object sender, EventArgs e) {
            Logger2.Info(Customize.ImportParametersSelectAll);
            // Stores only the directory of the current file as the last filename. InitializeDialog
            // then finds no existing file under that path, clears the remember flag and always
            // opens the file dialog, starting in that directory.
            Settings.ParameterFile(iniFileSection, string.IsNullOrEmpty(openFilename) ? string.Empty : Path.GetDirectoryName(openFilename));
            InitializeDialog();
        }

        //
        // User clicked 'mark all'
        //
        private void Button_mark_all_Click(object sender, EventArgs e) {
            // Only non-header rows the user may write and whose comparison state is OK are
            // changed. Rows with mismatched serial number, data type or missing partner keep their
            // Unchecked state.
            Logger2.Info(Customize.ImportParametersMarkAll);
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            // Pumps pending messages so the wait cursor is actually shown before the loop blocks
            // the UI thread.
            Application.DoEvents();
            foreach (DataRow dataRow in dt.Rows) {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)dataRow[c_Permissions])
                 && (ParImpCompare)dataRow[c_CompState] == ParImpCompare.OK
                 && (bool)dataRow[c_GrpHeader] == false) {
                    dataRow[c_Write] = CheckState.Checked;
                }
            }
            // A second pass is needed because a header's state depends on all rows of its group,
            // and those are only final after the first loop.
            foreach (DataRow dataRow in dt.Rows) {
                if ((bool)dataRow[c_GrpHeader]) {
                    ManageGroupCheckSet((string)dataRow[c_Group]);
                }
            }
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        //
        // User clicked 'unmark all'
        //
        private void Button_unmark_all_Click(object sender, EventArgs e) {
            Logger2.Info(Customize.ImportParametersMarkNone);
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Application.DoEvents();
            foreach (DataRow dataRow in dt.Rows) {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)dataRow[c_Permissions])
                 && (ParImpCompare)dataRow[c_CompState] == ParImpCompare.OK
                 && (bool)dataRow[c_GrpHeader] == false) {
                    dataRow[c_Write] = CheckState.Unchecked;
                }
            }
            foreach (DataRow dataRow in dt.Rows) {
                if ((bool)dataRow[c_GrpHeader]) {
                    ManageGroupCheckSet((string)dataRow[c_Group]);
                }
            }
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        //
        // User clicked 'default selection'
        //
        private void Button_toggle_selection_Click(object sender, EventArgs e) {
            // Restores each eligible row to the default-import flag read from the file, using the
            // same eligibility rules as mark all and unmark all.
            Logger2.Info(Customize.ImportParametersRevert);
            Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;
            Application.DoEvents();
            foreach (DataRow dataRow in dt.Rows) {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)dataRow[c_Permissions])
                 && (ParImpCompare)dataRow[c_CompState] == ParImpCompare.OK
                 && (bool)dataRow[c_GrpHeader] == false) {
                    dataRow[c_Write] =
                        (bool)dataRow[c_DefImport] ? CheckState.Checked : CheckState.Unchecked;
                }
            }
            foreach (DataRow dataRow in dt.Rows) {
                if ((bool)dataRow[c_GrpHeader]) {
                    ManageGroupCheckSet((string)dataRow[c_Group]);
                }
            }
            Cursor.Current = System.Windows.Forms.Cursors.Default;
        }

        private void Button_cancel_Click(object sender, EventArgs e) {
            Close();
        }

        //
        // manage DataGridView (mouse)
        // when clicking on the row in the first column, the check state of the row is toggled
        //
        private void DataGridView_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e) {
            // A row index of -1 means the click hit the column header, which has no data row to
            // read.
            if (e.RowIndex == -1) {
                return;
            }
            CheckState checkState = (CheckState)dt.Rows[e.RowIndex][c_Write];
            string group = (string)dt.Rows[e.RowIndex][c_Group];
            string address = (string)dt.Rows[e.RowIndex][c_Address];
            ushort permissions = (ushort)dt.Rows[e.RowIndex][c_Permissions];
            bool grpHeader = (bool)dt.Rows[e.RowIndex][c_GrpHeader];
            ParImpCompare compState = (ParImpCompare)dt.Rows[e.RowIndex][c_CompState];

            // Selection is only editable in load mode 1 and only in the Write column. In load mode
            // 0 the defaults from the file apply unchanged.
            if (e.ColumnIndex == 0 && loadMode == 1) {
                // Group headers can always be toggled. A parameter row needs both write permission
                // and an OK comparison state.
                if ((Form_ApplicationSetting.UserLevelWritePermission(permissions)
                  && compState == ParImpCompare.OK)
                ||   grpHeader) {
                    // Any state other than Unchecked becomes Unchecked. For example, an
                    // Indeterminate header that is clicked clears every eligible row of its group,
                    // while an Unchecked header checks them all.
                    checkState = checkState == CheckState.Unchecked ? CheckState.Checked : CheckState.Unchecked;
                    dt.Rows[e.RowIndex][c_Write] = checkState;
                    if (grpHeader) {
                        // The header's new state is copied to every permitted, OK row of the same
                        // group. Rows with a non-OK comparison state keep their state.
                        foreach (DataRow dataRow in dt.Rows) {
                            if ((string)dataRow[c_Group] == group
                             && Form_ApplicationSetting.UserLevelWritePermission((ushort)dataRow[c_Permissions])
                             && (ParImpCompare)dataRow[c_CompState] == ParImpCompare.OK
                            ) {
                                dataRow[c_Write] = checkState;
                            }
                        }
                    }
                    // Recomputes the header from its rows. After a header click this can differ
                    // from the toggled value, for example when some rows were not eligible.
                    ManageGroupCheckSet(group);
                }
            }
        }
        //
        // manage group check set
        //
        private void ManageGroupCheckSet(string groupName) {
            // Sets the group's header to Checked if every counted row is checked, Indeterminate if
            // only some are, and Unchecked if none are. Only non-header rows of the group with
            // write permission are counted, and only in load mode 1; with no counted rows chkA
            // stays true and the header becomes Checked. Rows whose comparison state is not OK are
            // counted too, and they are always Unchecked, so such a group never shows Checked.
            bool chkA = true;
            bool chkS = false;
            foreach (DataRow dataRow in dt.Rows) {
                if ((string)dataRow[c_Group] == groupName && (bool)dataRow[c_GrpHeader] == false
                 && Form_ApplicationSetting.UserLevelWritePermission((ushort)dataRow[c_Permissions])
                 && loadMode == 1
                 ) {
                    // chkA tracks whether all counted rows are checked, chkS whether any of them
                    // is. For example, rows Checked, Unchecked, Checked give chkA false and chkS
                    // true, so the header becomes Indeterminate.
                    chkA &= (CheckState)dataRow[c_Write] == CheckState.Checked;
                    chkS |= (CheckState)dataRow[c_Write] == CheckState.Checked;
                }
            }
            // Only the first header row carrying this group name is updated, then the method
            // returns.
            foreach (DataRow dataRow in dt.Rows) {
                if ((string)dataRow[c_Group] == groupName && (bool)dataRow[c_GrpHeader]) {
                    if (chkA) {
                        dataRow[c_Write] = CheckState.Checked;
                        return;
                    }
                    if (chkS) {
                        dataRow[c_Write] = CheckState.Indeterminate;
                        return;
                    }
                    dataRow[c_Write] = CheckState.Unchecked;
                    return;
                }
            }
        }
        private void Form_Shown(object sender, EventArgs e) {
            // Runs the file selection once the form is visible, so the open-file dialog appears
            // over the shown form.
            InitializeDialog();
        }

        //
        // open the parameter file
        private void InitializeDialog() {
            // Resets the result so a later close without an import does not carry a result from an
            // earlier file.
            DialogResult = DialogResult.None;
            string startFolder = Settings.ParameterPath;

            // starting folder from INI settings
            string lastFilename = Settings.ParameterFile(iniFileSection);
            bool LoadLast = Settings.ParameterImportRemember(iniFileSection);
            openFilename = string.Empty;
            // The remembered path can be a file path or, after the select-file button, just a
            // directory. A path without an extension is taken as the folder itself.
            if (!string.IsNullOrEmpty(lastFilename)) {
                string folder = lastFilename;
                if (Path.HasExtension(folder)) {
                    folder = Path.GetDirectoryName(folder);
                }
                if (Directory.Exists(folder)) {
                    startFolder = folder;
                }
                // valid filename?
                if (File.Exists(lastFilename)) {
                    // The remembered file is reused without a dialog only if it still exists and
                    // the remember flag is set.
                    if (LoadLast) {
                        openFilename = lastFilename;
                    }
                } else {
                    // A remembered path that is not an existing file clears the remember flag,
                    // both on the checkbox and in the settings.
                    rememberCheckBox.Checked = false;
                    Settings.ParameterImportRemember(iniFileSection, false);
                }
            }

            // if no last file was found open named dialog
            if (string.IsNullOrEmpty(openFilename)) {
                // Shown when nothing was remembered or the remembered file was not used. If the
                // user cancels, openFilename stays empty and the current table is left as it is.
                OpenFileDialog open = new OpenFileDialog {
                    Filter = Customize.ImportParametersFilter,
                    Title = Customize.ImportParametersTitle,
                    InitialDirectory = startFolder,
                };

                if (open.ShowDialog() == DialogResult.OK) {
                    openFilename = open.FileName;
                }
            }

            if (!string.IsNullOrEmpty(openFilename)) {
                // The chosen file is stored before it is parsed, so it is offered again next time
                // even if parsing fails.
                Settings.ParameterFile(iniFileSection, openFilename);

                // show filename
                label_filename.Text = Path.GetFileName(openFilename);

                // A null result means decryption or XML parsing failed. The error is already
                // logged inside DeserializeFromFile, so the user is told and the dialog closes.
                XmlParamData = DeserializeFromFile<XmlParamData>(openFilename, Customize.IniKeyGeneral);
                if (XmlParamData == null) {
                    TalmeroMessageBox.Show(Customize.ErrorFileWrongFormat, 
                        Customize.ImportParametersTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Close();
                    return;
                }
                PrepareImport();
            }
        }

        // Deserializes an xml file into an object list
        // and password decryption
        private T DeserializeFromFile<T>(string filename, string password) {
            try {
                // The key comes from Customize.IniImportCryptKey and the IV from the password
                // argument, both as ASCII bytes. The file is decrypted while it is being read,
                // without a plaintext copy on disk.
                ICryptoTransform desEncryption = new DESCryptoServiceProvider().CreateDecryptor(Encoding.ASCII.GetBytes(Customize.IniImportCryptKey), Encoding.ASCII.GetBytes(password));
                using (FileStream fs = File.Open(filename, FileMode.Open, FileAccess.Read, FileShare.Read)) {
                    using (CryptoStream cs = new CryptoStream(fs, desEncryption, CryptoStreamMode.Read)) {
                        XmlSerializer serializer = new XmlSerializer(typeof(T));
                        // The XmlSerializer reads straight from the decrypting stream. Both
                        // streams are disposed by the using blocks even when deserialization
                        // throws.
                        return (T)serializer.Deserialize(cs);
                    }
                }
            }
            catch (Exception ex) {
                Logger2.Error(Customize.ErrorFileReading + ex.Message);
            }
            return default(T);
        }

        private void PrepareImport() {
            // Name of a group header that has been seen but not yet added. It is added only in
            // front of the first parameter of its group that passes the permission filter, so a
            // group with no visible parameters gets no header.
            string grpName = null;
            string statusOk = StringTable.StringSlot016();
            ParameterImport parImportEntry = new ParameterImport();

            // Reset first because every early return below leaves the dialog with the selection
            // and import buttons unavailable.
            button_select_all.Visible = false;
            button_unselect_all.Visible = false;
            button_toggle_selection.Visible = false;
            button_ok.Enabled = false;

            // A file made for a different device type is rejected before anything is merged, and
            // the previous table is kept.
            if (!Customize.DeviceMatches(XmlParamData.device, deviceType)) {
                TalmeroMessageBox.Show(Customize.ErrorDifferentDeviceType, Customize.ImportParametersTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // Any loadMode value in the file other than 1 is treated as 0, which shows only
            // default parameters.
            loadMode = 0;
            if (XmlParamData.loadMode == 1) {
                loadMode = 1;
            }
            if (!XmlParamData.CheckFormat()) {
                TalmeroMessageBox.Show(Customize.DeviceFormatError, Customize.ErrorTitle, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            // The tooltip is built with detailed content when the user level is 6 or higher.
            string toolTip = XmlParamData.ToolTip(Customize.ApplShortName, (int)Settings.UserLevel >= 6);
            this.toolTip.SetToolTip(label_filename, openFilename + StringTable.StringSlot141() + toolTip);

            // An empty serial number list in the file accepts any device. Otherwise the device's
            // serial number must appear in the list.
            serNbr = XmlParamData.SerialNumbers();
            dt.Rows.Clear();
            parImport.Clear();

            // add device data
            foreach (Parameter parameter in parDataArray) {
                // The array is sized for 500 entries and filled from the start, so the first null
                // slot marks the end of the device parameters.
                if (parameter == null) {
                    break;
                }
                // The header is only remembered in parImportEntry here. It is copied into
                // parImport when the first visible parameter of its group follows.
                if (parameter.parData.DataType == DType.GroupHeadline) {
                    parImportEntry.devGrpHeader = true;
                    parImportEntry.devParIdx = parameter.parData.ParIdx;
                    parImportEntry.devParAdr = parameter.parData.ParAddr;
                    parImportEntry.devParName = parameter.parData.Name;
                    parImportEntry.devDataType = DType.GroupHeadline;
                    parImportEntry.devAccessRights = parameter.parData.AccessRights;
                    parImportEntry.parImpCompState = ParImpCompare.OK;
                    grpName = parameter.parData.Name;
                } else {
                    // add parameter defined by user permission or if parameter is readable by every user and group
                    if (Form_ApplicationSetting.UserLevelWritePermission(parameter.parData.AccessRights)
                     || parameter.parData.ParAddr == 16
                     || parameter.parData.ParAddr == 48
                    ) {
                        if (grpName != null) {
                            ParameterImport parImpGrp = new ParameterImport {
                                devGrpHeader = parImportEntry.devGrpHeader,
                                devParIdx = parImportEntry.devParIdx,
                                devParAdr = parImportEntry.devParAdr,
                                devParName = parImportEntry.devParName,
                                devDataType = parImportEntry.devDataType,
                                devAccessRights = parImportEntry.devAccessRights,
                                parImpCompState = parImportEntry.parImpCompState
                            };
                            // Adding a header under a key that is already in the list throws. The
                            // error is logged and the header is skipped instead of aborting the
                            // load.
                            try {
                                parImport.Add(parImpGrp.devParIdx, parImpGrp);
                            }
                            catch (Exception ex) {
                                Logger2.Error(Customize.ErrorFileReading + ex.Message);
                            }
                            grpName = null;
                        }
                        // Every device parameter starts as ONLY_DEVICE and becomes OK only when a
                        // file entry with the same address is merged in below.
                        ParameterImport par = new ParameterImport {
                            devGrpHeader = false,
                            devParIdx = parImportEntry.devParIdx,
                            devParAdr = parameter.parData.ParAddr,
                            devParName = parameter.parData.Name,
                            devDataType = parameter.parData.DataType,
                            devAccessRights = parameter.parData.AccessRights,
                            devDefaultImport = parameter.parData.DefaultImport,
                            parImpCompState = ParImpCompare.ONLY_DEVICE
                        };
                        par.devParValue = NumberFormatter.FormatParameter(parameter, EnumStrings, out _);
                        // Serial number check: snMatches is only set in this branch, so without an
                        // address-48 parameter it keeps its value from before and the import
                        // button stays as that value allows.
                        if (parameter.parData.ParAddr == 48) {
                            snMatches = true;
                            serialNumber = parameter.parData.ValueU32;
                            if (serNbr.Count() > 0) {
                                // On a serial mismatch the user is warned and loading stops here.
                                // The table is not filled and the import button stays disabled.
                                if (!serNbr.Contains(serialNumber)) {
                                    snMatches = false;
                                    par.parImpCompState = ParImpCompare.SN_MISMATCH;
                                    TalmeroMessageBox.Show(Customize.ErrPleaseReadDeviceWarn, Customize.ImportParametersTitle, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                                    return;
                                }
                            }
                        }
                        parImport.Add(parameter.parData.ParIdx, par);
                    }
                }
            }

            // add import data
            foreach (ParSet parSet in XmlParamData.parSet) {
                // add parameter defined by user permission or if parameter is readable by every user and group
                if (parSet.DataType == DType.GroupHeadline || Form_ApplicationSetting.UserLevelWritePermission(parSet.AccessRights)
                 || parSet.ParAddr == 16
                 || parSet.ParAddr == 48
                ) {
                    ParameterImport parImpGrp = new ParameterImport {
                        impGrpHeader        = parSet.DataType == DType.GroupHeadline,
                        impParIdx           = parSet.ParIdx,
                        impParAdr           = parSet.ParAddr,
                        impParName          = parSet.Name,
                        impDataType         = parSet.DataType,
                        impAccessRights     = parSet.AccessRights,
                        impDefaultImport    = parSet.DefaultImport
                    };
                    // The file value is formatted with the same enum strings as the device value,
                    // so equal settings produce equal text for the comparison in the table fill.
                    parImpGrp.impParValue = NumberFormatter.FormatParameterSet(parSet, EnumStrings, out _);

                    // merge the file parameter into the device parameter with the same address
                    var kp1 = parImport.FirstOrDefault(kp => kp.Value.devParAdr == parImpGrp.impParAdr);
                    // A file entry without a device entry at the same address is not added, so the
                    // grid lists only parameters the device has.
                    if (kp1.Value != null) {
                        int index = kp1.Key;
                        parImport[index].impGrpHeader = parImpGrp.impGrpHeader;
                        parImport[index].impParAdr = parImpGrp.impParAdr;
                        parImport[index].impParName = parImpGrp.devParName;
                        parImport[index].impDataType = parImpGrp.impDataType;
                        parImport[index].impParValue = parImpGrp.impParValue;
                        parImport[index].impAccessRights = parImpGrp.impAccessRights;
                        parImport[index].impDefaultImport = parImpGrp.impDefaultImport;
                        
                        // Datentypen vom Speicher- und Ist-Wert vergleichen
                        if (parImport[index].impDataType != parImport[index].devDataType) {
                            switch (parImport[index].impDataType) {         // value in file
                                case DType.U32:
                                case DType.Hex32:
                                case DType.Bin32:
                                case DType.Enum:
                                case DType.String:
                                    switch (parImport[index].devDataType) { // value in device
                                        case DType.U32:
                                        case DType.Hex32:
                                        case DType.Bin32:
                                        case DType.Enum:
                                        case DType.String:
                                            // Only an ONLY_DEVICE state is promoted here, so a
                                            // SN_MISMATCH or DATATYPE_ERR state set earlier is
                                            // kept.
                                            if (parImport[index].parImpCompState == ParImpCompare.ONLY_DEVICE) {
                                                parImport[index].parImpCompState = ParImpCompare.OK;
                                            }

                                            break;
                                        default:
                                            Logger2.Debug(Customize.DifferentDataType + index.ToString(Customize.DecFormat));
                                            parImport[index].parImpCompState = ParImpCompare.DATATYPE_ERR;
                                            break;
                                    }

                                    break;
                                default:
                                    Logger2.Debug(Customize.DifferentDataType + index.ToString(Customize.DecFormat));
                                    parImport[index].parImpCompState = ParImpCompare.DATATYPE_ERR;
                                    break;
                            }
                        }
                        // Geräteparamter gefunden?
                        else if (parImport[index].parImpCompState == ParImpCompare.ONLY_DEVICE) {
                            parImport[index].parImpCompState = ParImpCompare.OK;
                        }
                    }
                }
            }

            // remove not default parameters in user mode
            if (loadMode == 0) {
                List<int> DeleteKeys = new List<int>();
                foreach (KeyValuePair<int, ParameterImport> kp in parImport) {
                    if (kp.Value.devDataType != DType.GroupHeadline && kp.Value.impDefaultImport == false) {
                        DeleteKeys.Add(kp.Key);
                    }
                }
                foreach (int index in DeleteKeys) {
                    Logger2.Debug(string.Format(Customize.RemovedParameter, index));
                    parImport.Remove(index);
                }
                DeleteKeys.Clear();
                // remove double group headers
                DType dataTypeTemp = DType.UNDEFINED;
                int removeGrpHeader = 0;
                foreach (KeyValuePair<int, ParameterImport> kp in parImport) {
                    if (kp.Value.devDataType == DType.GroupHeadline) {
                        if (dataTypeTemp == DType.GroupHeadline) {
                            DeleteKeys.Add(removeGrpHeader);
                        }
                    }
                    dataTypeTemp = kp.Value.devDataType;
                    removeGrpHeader = kp.Key;
                }

                if (dataTypeTemp == DType.GroupHeadline) {
                    DeleteKeys.Add(removeGrpHeader);
                }
                foreach (int index in DeleteKeys) {
                    Logger2.Debug(string.Format(Customize.RemovedGroupHeader, index));
                    parImport.Remove(index);
                }
            }

            // fill table
            grpName = StringTable.StringSlot016();
            foreach (KeyValuePair<int, ParameterImport> kp in parImport) {
                if (kp.Value.devDataType == DType.GroupHeadline) {
                    ManageGroupCheckSet(grpName);
                    grpName = kp.Value.devParName;
                    // Header rows start Checked with an empty-looking value layout. Their name
                    // also fills the Group column, which is how ManageGroupCheckSet and the click
                    // handler find their rows.
                    dt.Rows.Add(new object[] {
                        CheckState.Checked,
                        StringTable.StringSlot016(), grpName, StringTable.StringSlot016(), StringTable.StringSlot016(), grpName,
                        statusOk, kp.Value.devAccessRights, kp.Value.impDefaultImport, kp.Value.parImpCompState, true
                    });
                    // set grid color
                    dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Name].Style = DGV_CellStyleHeadline;
                    if (loadMode == 0) {
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Write].Style = DGV_CellStyleReadonly;
                    }
                }
                else {
                    // Values are shown if the user may view either the device or the file side.
                    // Otherwise name and both values are masked with the no-authorization text,
                    // but the row is still added.
                    if (Form_ApplicationSetting.UserLevelViewPermission(kp.Value.devAccessRights)
                     || Form_ApplicationSetting.UserLevelViewPermission(kp.Value.impAccessRights)
                    ) {
                        // The Write column starts from the file's default-import flag. The name
                        // comes from the file only for ONLY_IMPORT entries.
                        dt.Rows.Add(new object[] {
                            kp.Value.impDefaultImport,
                            kp.Value.devParAdr.ToString(Customize.DecFormat),
                            kp.Value.parImpCompState == ParImpCompare.ONLY_IMPORT ? kp.Value.impParName : kp.Value.devParName,
                            kp.Value.impParValue,
                            kp.Value.devParValue,
                            grpName, statusOk, kp.Value.devAccessRights, kp.Value.impDefaultImport, kp.Value.parImpCompState, false
                        });
                    }
                    else {
                        dt.Rows.Add(new object[] {
                            kp.Value.impDefaultImport,
                            kp.Value.devParAdr.ToString(Customize.DecFormat),
                            Customize.Noauthorization,
                            Customize.Noauthorization,
                            Customize.Noauthorization,
                            grpName, statusOk, kp.Value.devAccessRights, kp.Value.impDefaultImport, kp.Value.parImpCompState, false
                        });
                    }

                    // set grid color
                    if (!Form_ApplicationSetting.UserLevelWritePermission(kp.Value.devAccessRights) || loadMode == 0) {
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Write].Style = DGV_CellStyleReadonly;
                    }

                    // comparison state not OK
                    if (kp.Value.parImpCompState != ParImpCompare.OK) {
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Write].Value = CheckState.Unchecked;
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Write].Style = DGV_CellStyleReadonly;
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Style = DGV_CellStyleLimitsError;
                        switch (kp.Value.parImpCompState) {
                            case ParImpCompare.ONLY_DEVICE:
                                dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Value = Customize.ParameterImpCompNOly;
                                break;
                            case ParImpCompare.ONLY_IMPORT:
                                dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Value = Customize.ParameterImpCompoOn;
                                break;
                            case ParImpCompare.DATATYPE_ERR:
                                dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Value = Customize.ParameterImpCompToro;
                                break;
                            case ParImpCompare.SN_MISMATCH:
                                dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Style = DGV_CellStyleError;
                                dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Status].Value = Customize.ParameterImpMismatch;
                                break;
                        }
                        continue;
                    }

                    // Werte vom Speicher- und Ist-Wert gleich?
                    if (!string.Equals(kp.Value.impParValue, kp.Value.devParValue)) {
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_File_Value].Style = DGV_CellStyleMismatch;
                        dataGridView.Rows[dt.Rows.Count - 1].Cells[c_Device_Value].Style = DGV_CellStyleMismatch;
                    }
                }
            }
            // Settles the header of the last group, which has no following header to trigger this.
            ManageGroupCheckSet(grpName);
            // adjust Width
            int tableWidth = setGridWidth();
            ClientSize = new Size(tableWidth + 40, ClientSize.Height);

            // The selection buttons appear only in load mode 1. The import button needs a matched
            // serial number and at least one row.
            if (dt.Rows.Count > 0) {
                button_select_all.Visible = loadMode == 1;
                button_unselect_all.Visible = loadMode == 1;
                button_toggle_selection.Visible = loadMode == 1;
                button_ok.Enabled = snMatches;
            }
            return;
        }

        //
        // User clicked 'start'
        private void Button_start_Click(object sender, EventArgs e) {
            // Starts the state machine. Timer_Tick does the rest on the UI thread, so grid updates
            // need no cross-thread calls.
            button_ok.Enabled = false;                  // disable button while import data 
            state = ImportState.Start;                  // first state of the sequence
            timer.Interval = 50;                        // sequence controller is called every 50ms
            timer.Enabled = true;                       // start sequence
        }

        //
        // sequence controller is called every 50ms
        private void Timer_Tick(object sender, EventArgs e) {
            // finite state machine
            if (iInit) {
                return;
            }
            // The flag is set for the whole tick and cleared at its end, so a nested tick returns
            // early.
            iInit = true;
            // Counted on every tick. NextRow resets it, so in the Writing state it counts ticks
            // spent waiting for one reply.
            pingID++;

            switch (state) {
                case ImportState.Start: {
                        // Resets every status cell to the marker text that
                        // TransferFileParametersToDevice treats as not yet processed, and clears
                        // the counters for the report.
                        OnlyInitializeDataGridView();
                        loadData = true;
                        iDataGrid_EntryNo = 0;
                        unchangedDataItemCount = deviceDataItemCount = errorDataItemCount = 0;
                        progressBar1.Maximum = dt.Rows.Count;
                        progressBar1.Minimum = 0;
                        progressBar1.Step = 1;
                        progressBar1.Value = 0;
                        progressBar1.Visible = true;

                        button_select_all.Enabled = false;
                        button_unselect_all.Enabled = false;
                        button_toggle_selection.Enabled = false;
                        button_cancel.Enabled = false;
                        // All buttons that could change the table or start another run are
                        // disabled until the Finished state enables them again.
                        button_start.Enabled = false;

                        state = ImportState.NextRow;
                        break;
                    }
                case ImportState.NextRow: {
                        // Either writes the next selected row and moves to Writing, skips to
                        // NextRow for identical or failed rows, or moves to Finished when no rows
                        // remain.
                        state = TransferFileParametersToDevice();
                        pingID = 0;
                        break;
                    }
                case ImportState.Writing: {
                        byte status;
                        int adr;
                        DType dataType;
                        byte[] value;
                        int MiscellaneousActions;
                        string ErrText;

                        // Polls for the reply to the last write, pulling received packages through
                        // CommPopPackage. The code handles 1 as success, -1 as an error reply and
                        // 0 as no complete reply yet.
                        int returnValue = medip.WriteParaValueResponse(port, busAdr, out status, out adr, out dataType, out value, out MiscellaneousActions, CommPopPackage);
                        switch (returnValue) {
                            case 1: {
                                    // The status cell no longer holds the marker text, so the next
                                    // scan, which starts at this same index, passes over this row.
                                    dt.Rows[iDataGrid_EntryNo][c_Status] = Customize.ParameterOK;
                                    deviceDataItemCount++;
                                    state = ImportState.NextRow;
                                    break;
                                }
                            case -1: {
                                    dataGridView.Rows[iDataGrid_EntryNo].Cells[c_Status].Style = DGV_CellStyleError;
                                    ErrText = medip.GetLastRxError().ToString();
                                    dt.Rows[iDataGrid_EntryNo][c_Status] = ErrText;
                                    errorDataItemCount++;
                                    state = ImportState.NextRow;
                                    break;
                                }
                            case 0: {
                                    // No reply yet: the tick that raises pingID to 5 ends the
                                    // whole import. With the 50 ms interval that is about five
                                    // ticks, roughly 250 ms, after the write.
                                    if (pingID > 4) {
                                        dataGridView.Rows[iDataGrid_EntryNo].Cells[c_Status].Style = DGV_CellStyleError;
                                        dt.Rows[iDataGrid_EntryNo][c_Status] = Customize.NoAnswerFromDevice;
                                        state = ImportState.Finished;
                                    }

                                    break;
                                }
                        }

                        break;
                    }
                case ImportState.Finished: {
                        // import done or aborted without response
                        timer.Enabled = false;
                        // Restores the buttons, then summarizes sent, unchanged and, if any,
                        // error-reply counts. Rows rejected before sending are shown only in their
                        // status cells.
                        button_ok.Enabled = true;
                        button_select_all.Enabled = true;
                        button_unselect_all.Enabled = true;
                        button_toggle_selection.Enabled = true;
                        button_cancel.Enabled = true;
                        button_start.Enabled = true;

                        string report = string.Format(Customize.ParameterSent, deviceDataItemCount) + Environment.NewLine
                            + string.Format(Customize.ParameterUnchanged, unchangedDataItemCount) + Environment.NewLine;

                        if (errorDataItemCount > 0) {
                            report += Environment.NewLine + string.Format(Customize.ParameterError, errorDataItemCount) + Environment.NewLine;
                        }

                        TalmeroMessageBox.Show(report, Customize.ImportParametersTitle, MessageBoxButtons.OK, MessageBoxIcon.Information);
                        progressBar1.Visible = false;
                        state = ImportState.Idle;
                        break;
                    }
                case ImportState.Idle: {
                        // nothing to do
                        break;
                    }
                default: {
                        // wrong initial state, then escape here
                        state = ImportState.Idle;
                        break;
                    }
            }

            iInit = false;
        }

        //
        // Set the initial values
        private void OnlyInitializeDataGridView() {
            // Writing the marker text into every status cell is what makes each row eligible for
            // the transfer scan again.
            for (int i = 0; i < dt.Rows.Count; i++) {
                dt.Rows[i][c_Status] = StringTable.StringSlot016();
            }
        }

        // Scroll the DataGridView
        private void ScrollDataGridView(int position) {
            // Keeps two rows below the current one in view. For example, with 30 rows, 8 displayed
            // and position 10, the target becomes 12 and the first displayed row 4, so rows 4 to
            // 11 are shown.
            position = position + 2;    // arbitrarily increment signal by 2 so that the signal appears higher in the datagridview
            if (position > dataGridView.RowCount) {
                position = dataGridView.RowCount;
            }

            if (position > dataGridView.DisplayedRowCount(false)) {
                dataGridView.FirstDisplayedScrollingRowIndex = position - dataGridView.DisplayedRowCount(false);
                return;
            }

            dataGridView.FirstDisplayedScrollingRowIndex = 0;
        }

        // Transfer parameters to the device
        private ImportState TransferFileParametersToDevice() {
            ImportState nextState = ImportState.Finished;

            string fileValue = StringTable.StringSlot016();
            string deviceValue = StringTable.StringSlot016();
            string adr = StringTable.StringSlot016();
            string statusRawValue = StringTable.StringSlot016();
            string rawValue;
            bool found = false;

            // Scans forward from the cursor for the first checked row with a real address whose
            // status still holds the marker text. The cursor stays on that row so the reply
            // handling can mark it.
            while (iDataGrid_EntryNo < dt.Rows.Count) {
                CheckState Check = (CheckState)dt.Rows[iDataGrid_EntryNo][c_Write];
                adr = (string)dt.Rows[iDataGrid_EntryNo][c_Address];
                fileValue = (string)dt.Rows[iDataGrid_EntryNo][c_File_Value];
                deviceValue = (string)dt.Rows[iDataGrid_EntryNo][c_Device_Value];
                statusRawValue = (string)dt.Rows[iDataGrid_EntryNo][c_Status];
                progressBar1.Value = iDataGrid_EntryNo;
                // Header rows are excluded because their Address cell holds the StringSlot016
                // text. Rows handled earlier are excluded because their status has changed.
                if (Check == CheckState.Checked && adr != StringTable.StringSlot016() && statusRawValue == StringTable.StringSlot016()) {
                    found = true;
                    break;
                }
                iDataGrid_EntryNo++;
            }

            if (found) {
                ScrollDataGridView(iDataGrid_EntryNo);

                // do not write if identical
                if (string.Compare(fileValue, deviceValue) == 0) {
                    dataGridView.Rows[iDataGrid_EntryNo].Cells[c_Status].Style = DGV_CellStyleOk;
                    dt.Rows[iDataGrid_EntryNo][c_Status] = Customize.ParameterIdentical;
                    unchangedDataItemCount++;
                    nextState = ImportState.NextRow;
                    return nextState;
                }

                // write to device
                rawValue = WriteToDevice(adr, fileValue);
                if (rawValue == Customize.ParameterOK) {
                    dataGridView.Rows[iDataGrid_EntryNo].Cells[c_Status].Style = DGV_CellStyleOk;
                    dt.Rows[iDataGrid_EntryNo][c_Status] = Customize.ParameterSuccessfullySent;
                    nextState = ImportState.Writing;
                } else {
                    // A local rejection (bad address, unparsable value, unknown type) is recorded
                    // in the status cell. The sequence moves on without waiting for a reply.
                    dataGridView.Rows[iDataGrid_EntryNo].Cells[c_Status].Style = DGV_CellStyleError;
                    dt.Rows[iDataGrid_EntryNo][c_Status] = rawValue;
                    nextState = ImportState.NextRow;
                }
            } else {
                Logger2.Debug(Customize.ParameterImportDone);
                nextState = ImportState.Finished; 
            }
            return nextState;
        }

        // Write Values To Device
        private string WriteToDevice(string adr, string fileValue) {
            // Converts the grid's address text and file value into a typed write to the device. It
            // returns Customize.ParameterOK when a write was issued, or the error text to show in
            // the status cell.
            int adrNbr = 0;
            int i = 0;
            bool found = false;
            uint u32 = 0;
            int i32 = 0;
            float float32 = 0;
            bool b1 = false;
            string rawValue = StringTable.StringSlot016();
            try {
                // The address is parsed as decimal into a ushort. A non-numeric or out-of-range
                // address throws and is reported as an address error.
                adrNbr = Convert.ToUInt16(adr, 10);
                // search for the parameter address
                for (i = 0; i < parDataItemCount; i++) {
                    if (parDataArray[i].parData.ParAddr == adrNbr) {
                        found = true;
                        break;
                    }
                }
            }
            catch {
                return Customize.ParameterAdrError;
            }


            // parameter address found?
            if (found) {
                rawValue = Customize.ParameterOK;
                switch (parDataArray[i].parData.DataType) {
                    case DType.U32:
                        try {
                            // Numeric values are parsed with the invariant culture after every
                            // StringSlot069 in the text is replaced by StringSlot133, then
                            // rounded. For example, 12.6 gives 13, and Math.Round rounds halves to
                            // even, so 2.5 gives 2.
                            float32 = Convert.ToSingle(fileValue.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()), CultureInfo.InvariantCulture);
                            u32 = (uint)Math.Round(float32);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_U32(port, busAdr, false, i, u32);
                        break;
                    case DType.Hex32:
                        try {
                            float32 = Convert.ToSingle(fileValue.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()), CultureInfo.InvariantCulture);
                            u32 = (uint)Math.Round(float32);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_HEX(port, busAdr, false, i, u32);
                        break;
                    case DType.Bin32:
                        try {
                            float32 = Convert.ToSingle(fileValue.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()), CultureInfo.InvariantCulture);
                            u32 = (uint)Math.Round(float32);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_BIN(port, busAdr, false, i, u32);
                        break;
                    case DType.I32:
                        try {
                            float32 = Convert.ToSingle(fileValue.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()), CultureInfo.InvariantCulture);
                            i32 = (int)Math.Round(float32);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_I32(port, busAdr, false, i, i32);
                        break;
                    case DType.F32:
                        // Float values are sent as parsed, without rounding.
                        try {
                            float32 = Convert.ToSingle(fileValue.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()), CultureInfo.InvariantCulture);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_F32(port, busAdr, false, i, float32);
                        break;
                    case DType.String:
                        // Strings are sent as they appear in the File Value cell, without any
                        // conversion.
                        medip.WriteParaValue_String(port, busAdr, false, i, fileValue);
                        break;
                    case DType.Bool:
                        try {
                            // Convert.ToBoolean accepts only the texts True and False, in any
                            // letter case. Anything else is reported as a write error.
                            b1 = Convert.ToBoolean(fileValue);
                        }
                        catch {
                            return Customize.ParameterWriteErr;
                        }

                        medip.WriteParaValue_Bool(port, busAdr, false, i, b1);
                        break;
                    case DType.Enum:
                        // Enums are not parsed from the displayed text. The raw ValueEnum of the
                        // first file entry with this address is sent instead.
                        foreach (ParSet Ptmp in XmlParamData.parSet) {
                            if (Ptmp.ParAddr == adrNbr) {
                                medip.WriteParaValue_Enum(port, busAdr, false, i, Ptmp.ValueEnum);
                                break;
                            }
                        }

                        break;
                    default:
                        // Types with no branch here, such as group headlines, are reported as
                        // unknown and nothing is sent.
                        rawValue = Customize.ParameterWriteErrUnknown;
                        break;
                }
            } else {
                rawValue = Customize.ParameterAdrError;
            }

            return rawValue;
        }

        // adjust width of datagridview due to column autosize not correctly
        // return: table width
        private int setGridWidth() {
            // Starts at 1 and adds only visible columns, so the hidden bookkeeping columns do not
            // widen the grid. The grid gets 20 more pixels on top of the sum.
            int tableWidth = 1;
            for (int i = 0; i < dataGridView.Columns.Count; i++) {
                if (dataGridView.Columns[i].Visible) {
                    tableWidth += dataGridView.Columns[i].Width;
                }
            }

            dataGridView.Width = tableWidth + 20;
            return tableWidth;
        }

        public void ParameterSetImportRxHandler(string comPort, MsgData msgData) {
            // Called by ComManager for each received package on this port. Packages wait here
            // until CommPopPackage hands them to the protocol layer.
            rxQueue.Enqueue(msgData);
        }

        private MsgData CommPopPackage() {
            // Returns null when the queue is empty, which leaves WriteParaValueResponse with
            // nothing to read on this tick.
            if (rxQueue.Count > 0) {
                return rxQueue.Dequeue();
            }
            return null;
        }

        private void RememberCheckBox_CheckedChanged(object sender, EventArgs e) {
            // Stores the flag under this dialog's settings section at once, so it applies to the
            // next InitializeDialog even without an import.
            Settings.ParameterImportRemember(iniFileSection, rememberCheckBox.Checked);
        }

        private void Form_FormClosed(object sender, FormClosedEventArgs e) {
            Logger2.Info(Customize.ImportParametersClosed);
            // Releases the port and handler registered in the constructor, and drops any packages
            // still queued.
            comManager.ReleasePort(port, ParameterSetImportRxHandler);
            rxQueue.Clear();

            // The caller gets OK once an import sequence has started, even if every row failed or
            // the user only cancelled afterwards.
            if (loadData) {
                DialogResult = DialogResult.OK;
            }
        }

        protected override void Dispose(bool disposing) {
            // Disposing components also disposes the timer created with it.
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates and lays out the controls in a six-column table. The import button (button_ok)
        /// is wired to Button_start_Click and the file button (button_start) to
        /// Button_select_all_Click, so the handler names do not match the button names.
        /// </summary>
        private void InitializeComponent() {
            components = new Container();
            dataGridView = new DataGridView();
            button_unselect_all = new Button();
            button_select_all = new Button();
            button_ok = new Button();
            timer = new System.Windows.Forms.Timer(components);
            button_cancel = new Button();
            label_filename = new Label();
            button_start = new Button();
            button_toggle_selection = new Button();
            tableLayoutPanel = new TableLayoutPanel();
            progressBar1 = new ProgressBar();
            rememberCheckBox = new CheckBox();
            ((ISupportInitialize)dataGridView).BeginInit();
            tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // dataGridView
            // 
            // Mono's DataGridView fails to size a bound column while the new-row line is there.
            dataGridView.AllowUserToAddRows = false;
            dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            tableLayoutPanel.SetColumnSpan(dataGridView, 6);
            dataGridView.Location = new Point(3, 48);
            dataGridView.MultiSelect = false;
            dataGridView.Name = "dataGridView";
            dataGridView.Size = new Size(658, 350);
            dataGridView.TabIndex = 0;
            dataGridView.CellMouseUp += new DataGridViewCellMouseEventHandler(DataGridView_CellMouseUp);
            // 
            // button_unselect_all
            // 
            button_unselect_all.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button_unselect_all.Location = new Point(113, 404);
            button_unselect_all.Name = "button_unselect_all";
            button_unselect_all.Size = new Size(104, 34);
            button_unselect_all.TabIndex = 6;
            button_unselect_all.Text = Customize.ButtonUnmarkAll;
            button_unselect_all.UseVisualStyleBackColor = true;
            button_unselect_all.Click += new EventHandler(Button_unmark_all_Click);
            // 
            // button_select_all
            // 
            button_select_all.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button_select_all.Location = new Point(3, 404);
            button_select_all.Name = "button_select_all";
            button_select_all.Size = new Size(104, 34);
            button_select_all.TabIndex = 5;
            button_select_all.Text = Customize.ButtonMarkAll;
            button_select_all.UseVisualStyleBackColor = true;
            button_select_all.Click += new EventHandler(Button_mark_all_Click);
            // 
            // button_ok
            // 
            button_ok.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button_ok.Location = new Point(449, 404);
            button_ok.Name = "button_ok";
            button_ok.Size = new Size(98, 34);
            button_ok.TabIndex = 4;
            button_ok.Text = Customize.ButtonStartImport;
            button_ok.TextImageRelation = TextImageRelation.TextBeforeImage;
            button_ok.UseVisualStyleBackColor = true;
            button_ok.Click += new EventHandler(Button_start_Click);
            // 
            // timer
            // 
            timer.Interval = 50;
            timer.Tick += new EventHandler(Timer_Tick);
            // 
            // button_cancel
            // 
            button_cancel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button_cancel.Location = new Point(553, 404);
            button_cancel.Name = "button_cancel";
            button_cancel.Size = new Size(108, 34);
            button_cancel.TabIndex = 7;
            button_cancel.Text = StringTable.StringSlot162();
            button_cancel.UseVisualStyleBackColor = true;
            button_cancel.Click += new EventHandler(Button_cancel_Click);
            // 
            // label_filename
            // 
            label_filename.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.SetColumnSpan(label_filename, 2);
            label_filename.Location = new Point(223, 3);
            label_filename.Margin = new Padding(3);
            label_filename.Name = "label_filename";
            label_filename.Size = new Size(220, 39);
            label_filename.TabIndex = 8;
            label_filename.Text = Customize.NoFileSelected;
            label_filename.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // button_start
            // 
            button_start.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.SetColumnSpan(button_start, 2);
            button_start.Location = new Point(3, 3);
            button_start.Name = "button_start";
            button_start.Size = new Size(214, 39);
            button_start.TabIndex = 9;
            button_start.Text = Customize.ButtonSelectFile;
            button_start.UseVisualStyleBackColor = true;
            button_start.Click += new EventHandler(Button_select_all_Click);
            // 
            // button_toggle_selection
            // 
            button_toggle_selection.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            button_toggle_selection.Location = new Point(223, 404);
            button_toggle_selection.Name = "button_toggle_selection";
            button_toggle_selection.Size = new Size(104, 34);
            button_toggle_selection.TabIndex = 6;
            button_toggle_selection.Text = Customize.ButtonDefaultSelection;
            button_toggle_selection.UseVisualStyleBackColor = true;
            button_toggle_selection.Click += new EventHandler(Button_toggle_selection_Click);
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.ColumnCount = 6;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 17.46988f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15.66265f));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667f));
            tableLayoutPanel.Controls.Add(button_start, 0, 0);
            tableLayoutPanel.Controls.Add(button_ok, 4, 2);
            tableLayoutPanel.Controls.Add(button_cancel, 5, 2);
            tableLayoutPanel.Controls.Add(button_toggle_selection, 2, 2);
            tableLayoutPanel.Controls.Add(button_unselect_all, 1, 2);
            tableLayoutPanel.Controls.Add(button_select_all, 0, 2);
            tableLayoutPanel.Controls.Add(label_filename, 2, 0);
            tableLayoutPanel.Controls.Add(dataGridView, 0, 1);
            tableLayoutPanel.Controls.Add(progressBar1, 5, 0);
            tableLayoutPanel.Controls.Add(rememberCheckBox, 4, 0);
            tableLayoutPanel.Location = new Point(0, 0);
            tableLayoutPanel.MinimumSize = new Size(664, 441);
            tableLayoutPanel.Name = StringTable.StringSlot003();
            tableLayoutPanel.RowCount = 3;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 10.26895f));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 80.92909f));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 9.046454f));
            tableLayoutPanel.Size = new Size(664, 441);
            tableLayoutPanel.TabIndex = 10;
            // 
            // progressBar1
            // 
            progressBar1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            progressBar1.Location = new Point(553, 11);
            progressBar1.Name = "progressBar1";
            progressBar1.Size = new Size(108, 23);
            progressBar1.Style = ProgressBarStyle.Continuous;
            progressBar1.TabIndex = 10;
            progressBar1.Visible = false;
            // 
            // rememberCheckBox
            // 
            rememberCheckBox.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            rememberCheckBox.AutoSize = true;
            rememberCheckBox.Location = new Point(449, 14);
            rememberCheckBox.Name = "rememberCheckBox";
            rememberCheckBox.Size = new Size(98, 17);
            rememberCheckBox.TabIndex = 11;
            rememberCheckBox.Text = Customize.RememberFile;
            rememberCheckBox.TextAlign = ContentAlignment.MiddleCenter;
            rememberCheckBox.UseVisualStyleBackColor = true;
            rememberCheckBox.CheckedChanged += new EventHandler(RememberCheckBox_CheckedChanged);
            // 
            // Form_ParameterSetImport
            // 
            AutoScaleDimensions = new SizeF(6f, 13f);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(664, 441);
            Controls.Add(tableLayoutPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Form_ParameterSetImport";
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = Customize.ImportParametersTitle;
            FormClosed += new FormClosedEventHandler(Form_FormClosed);
            Shown += new EventHandler(Form_Shown);
            ((ISupportInitialize)dataGridView).EndInit();
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }
    }
}
