/*
 * Lets a user import a saved PD32 parameter set into the device reached through one COM port and
 * bus address. It parses a parameter file and merges it with the parameter definitions held by the
 * McgFileReader and the values already read from the device. The result is shown as a checkable
 * grid, grouped under header rows. FillImportList builds a SortedList of ParameterImport_PD32
 * entries, prunes it and copies it into importTable, which backs dataGridView. The Write column of
 * that table is the only selection state, and UpdateGroupHeaderCheckState keeps each group header
 * in line with its rows. Writing runs on a timer: timer_Tick steps through ImportState,
 * WriteNextParameter sends one checked row at a time through mainInterface, and replies reach
 * rxQueue through ComManager, from which ReceiveParameter pulls them via GetRxMessage; the port is
 * connected in the constructor and released when the form closes.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// The caller can read DialogResult, which btnCancel_Click sets to OK only after an import has
    /// been started.
    /// </summary>
    public class Form_ParameterSetImport_PD32 : Form
    {
        //DataGridView column header identifier
        private const string ColWrite = "Write";
        private const string ColAddress = "Address";
        private const string ColName = "Name";
        private const string ColFileValue = "File Value";
        private const string ColDeviceValue = "Device Value";
        private const string ColGroup = "Group";
        private const string ColStatus = "Status";
        private const string ColPermissions = "Permissions";
        private const string ColDefImport = "DefImport";
        private const string ColCompState = "CompState";
        private const string ColGrpHeader = "GrpHeader";

        private string deviceName;
        private string portName;
        private byte busAddress;
        private PD32Protocol mainInterface;
        private string parameterFileName;
        /// <summary>
        /// Settings key built from port, bus address and device name, so the remembered file and
        /// the remember flag are stored per device connection.
        /// </summary>
        private string settingsKey;
        /// <summary>
        /// Device values supplied by the caller; FillImportList reads this array only up to its
        /// first null entry.
        /// </summary>
        private Parameter[] deviceParameters;
        /// <summary>
        /// Index into importTable of the row being written; WriteNextParameter scans forward from
        /// it and timer_Tick uses it to report the reply for that row.
        /// </summary>
        private int currentRow;
        private Devices devices;
        private ParameterFile3 parameterFile;
        private McgFileReader mcgReader;
        /// <summary>
        /// Guards timer_Tick against running again while a tick is still in progress.
        /// </summary>
        private bool timerBusy;
        /// <summary>
        /// 1 lets the user change the Write column, 0 makes the selection read-only; FillImportList
        /// sets it from the user level.
        /// </summary>
        private int writeAccess;
        /// <summary>
        /// Set on the first Starting step and never cleared; it makes the Cancel button return
        /// DialogResult.OK.
        /// </summary>
        private bool importStarted;
        /// <summary>
        /// Rows whose write was issued and rows skipped because file and device value already
        /// matched; both counts are reported in the ShowResult step.
        /// </summary>
        private int writtenCount;
        private int unchangedCount;
        /// <summary>
        /// The importList entry resolved by the latest SendParameter call, or null when the lookup
        /// failed.
        /// </summary>
        private ParameterImport_PD32 importParameter;
        private ImportState importState;
        /// <summary>
        /// Ticks since the current row was sent; reset on each NextRow step and compared against 4
        /// while a reply is awaited.
        /// </summary>
        private uint timeoutCounter;

        private IContainer components;
        private DataGridView dataGridView;
        private Button btnNoneWrite;
        private Button btnAllWrite;
        private Button btnStart;
        private System.Windows.Forms.Timer timer;
        private Button btnCancel;
        private Label lblFileName;
        private Button btnOpenFile;
        private Button btnDefaultSelection;
        private TableLayoutPanel tableLayoutPanel;
        private ProgressBar progressBar;
        private CheckBox chkRemember;

        private ParamFileHeader fileHeader = new ParamFileHeader();
        private DataTable importTable = new DataTable();
        /// <summary>
        /// Key order of this sorted list becomes the row order of the table, so a header precedes
        /// the parameters whose keys follow it up to the next header.
        /// </summary>
        private SortedList<int, ParameterImport_PD32> importList = new SortedList<int, ParameterImport_PD32>();
        private DataGridViewCellStyle styleError = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleWarning = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleOk = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleDifferent = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleGroupHeader = new DataGridViewCellStyle();
        private DataGridViewCellStyle styleDisabled = new DataGridViewCellStyle();
        private ToolTip toolTip = new ToolTip();
        /// <summary>
        /// Messages handed over by ComManager through ParameterSetImportRxHandler and taken out one
        /// at a time by DequeueRxMessage.
        /// </summary>
        private Queue<MsgData> rxQueue = new Queue<MsgData>();
        private ComManager comManager = ComManager.Instance;
        /// <summary>
        /// Passed by reference to ReceiveParameter on every tick that waits for a reply.
        /// </summary>
        private PD32Protocol.ParaStruct paraStruct = new PD32Protocol.ParaStruct();

        /// <summary>
        /// Stores the connection and device data, registers ParameterSetImportRxHandler with the
        /// shared ComManager for this port, and prepares cell styles, the backing DataTable and the
        /// grid. ParamArray is kept by reference in deviceParameters; no file is loaded until the
        /// form is shown.
        /// </summary>
        public Form_ParameterSetImport_PD32(string device, PD32Protocol MainInterface, string comPort, byte busAdr, ref Parameter[] ParamArray, int ParamCount, McgFileReader mcg)
        {
            InitializeComponent();
            lblFileName.Text = StringTable.StringSlot016();
            devices = Devices.Instance;
            deviceName = device;
            mainInterface = MainInterface;
            portName = comPort;
            busAddress = busAdr;
            deviceParameters = ParamArray;
            mcgReader = mcg;
            // Starts writable; FillImportList lowers it to 0 for users below Service level.
            writeAccess = 1;

            settingsKey = string.Join(StringTable.StringSlot133(), new string[] { portName, busAddress.ToString(), deviceName });

            // Replies to writes reach rxQueue only after this registration; ReleasePort in the
            // closed handler undoes it.
            comManager.ConnectPort(portName, devices.GetDeviceInfo(portName, busAddress).protocolType, ParameterSetImportRxHandler, 0, Parity.None);

            Logger2.Info(string.Format(StringTable.StringSlot1621(), portName, busAddress));

            // DataGridView - Zellenformatierung
            styleError.BackColor = Color.Red;
            styleError.ForeColor = Color.White;

            styleWarning.BackColor = Color.Orange;
            styleWarning.ForeColor = Color.White;

            styleOk.BackColor = Color.Green;
            styleOk.ForeColor = Color.White;

            styleDifferent.BackColor = Color.Orange;
            styleDifferent.ForeColor = Color.White;

            styleGroupHeader.Font = new Font(StringTable.StringSlot004(), 9, FontStyle.Bold);

            // Text and selection colours equal the background, so a disabled Write checkbox is
            // drawn as a plain grey block.
            styleDisabled.BackColor = Color.Silver;
            styleDisabled.ForeColor = Color.Silver;
            styleDisabled.SelectionBackColor = Color.Silver;
            styleDisabled.SelectionForeColor = Color.Silver;


            // Datatable
            importTable.Columns.Add(StringTable.StringSlot1565(), typeof(CheckState));
            importTable.Columns.Add(StringTable.StringSlot1525(), typeof(string));
            importTable.Columns.Add(StringTable.StringSlot711(), typeof(string));
            importTable.Columns.Add(StringTable.StringSlot1566(), typeof(string));
            importTable.Columns.Add(StringTable.StringSlot1567(), typeof(string));
            importTable.Columns.Add(StringTable.StringSlot1527(), typeof(string));
            importTable.Columns.Add(StringTable.StringSlot1568(), typeof(string));
            // Permissions is ushort, CompState holds a ParImpCompare and GrpHeader marks header
            // rows; the click and selection handlers cast these cells directly, so the column
            // types must stay as declared here.
            importTable.Columns.Add(StringTable.StringSlot1569(), typeof(ushort));
            importTable.Columns.Add(StringTable.StringSlot1570(), typeof(bool));
            importTable.Columns.Add(StringTable.StringSlot1571(), typeof(ParImpCompare));
            importTable.Columns.Add(StringTable.StringSlot1572(), typeof(bool));



            // DataGridView 
            dataGridView.DataSource = importTable;
            // Every column is read-only, so the grid never edits a cell itself; the Write value
            // changes only in dataGridView_CellMouseUp and the selection handlers. Sorting is off
            // because the row order carries the group structure and grid rows must match table
            // rows by index.
            foreach (DataGridViewColumn column in dataGridView.Columns)
            {
                column.ReadOnly = true;
                column.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            dataGridView.Columns[StringTable.StringSlot1527()].Visible = false;   // Group
            dataGridView.Columns[StringTable.StringSlot1569()].Visible = false;   // Permissions
            dataGridView.Columns[StringTable.StringSlot1570()].Visible = false;   // Default import
            dataGridView.Columns[StringTable.StringSlot1571()].Visible = false;   // Compare state
            dataGridView.Columns[StringTable.StringSlot1572()].Visible = false;   // Group Header

            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;

            dataGridView.RowHeadersVisible = false;
            dataGridView.AllowUserToAddRows = false;

            dataGridView.MouseHover += dataGridView_MouseHover;
            // Selection colours equal the normal colours, so a selected row is not highlighted and
            // the status styles stay visible.
            dataGridView.DefaultCellStyle.SelectionBackColor = dataGridView.DefaultCellStyle.BackColor;
            dataGridView.DefaultCellStyle.SelectionForeColor = dataGridView.DefaultCellStyle.ForeColor;
            chkRemember.Checked = Settings.ParameterImportRemember(settingsKey);

            // Selection and Start controls stay hidden or disabled until FillImportList has
            // produced rows.
            btnNoneWrite.Visible = false;
            btnAllWrite.Visible = false;
            btnDefaultSelection.Visible = false;
            btnStart.Enabled = false;

            // Tool tips appear at once and stay for 10 seconds.
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 0;
            toolTip.ReshowDelay = 0;
            toolTip.ShowAlways = true;
        }

        #region Events
        ///<summary>Event Handler for "Open file" button</summary>
        private void btnOpenFile_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1573());
            // Overwrites the stored file entry with just its directory. LoadParameterFile then
            // normally finds no file at that path, switches remember off and opens the file dialog
            // in that directory, so this button prompts for a file.
            Settings.ParameterFile(settingsKey, System.IO.Path.GetDirectoryName(parameterFileName));
            LoadParameterFile();
        }

        ///<summary>Event Handler for "All write" button</summary>
        private void btnAllWrite_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1535());
            SetAllWrite();
        }

        /// <summary>
        /// Checks Write on every non-header row that the user may write and whose compare state is
        /// OK; rows in any other state keep their value. A second pass recomputes each header,
        /// because a header's state depends on every row of its group. FillImportList calls this
        /// after filling, so every writable OK row starts selected.
        /// </summary>
        private void SetAllWrite()
        {
            Cursor.Current = Cursors.WaitCursor;
            // DoEvents lets the wait cursor appear before the loop runs.
            Application.DoEvents();
            foreach (DataRow row in importTable.Rows)
            {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)row[StringTable.StringSlot1569()]) && (ParImpCompare)row[StringTable.StringSlot1571()] == ParImpCompare.OK && !(bool)row[StringTable.StringSlot1572()])
                {
                    row[StringTable.StringSlot1565()] = CheckState.Checked;
                }
            }

            foreach (DataRow row in importTable.Rows)
            {
                if ((bool)row[StringTable.StringSlot1572()])
                {
                    UpdateGroupHeaderCheckState((string)row[StringTable.StringSlot1527()]);
                }
            }

            Cursor.Current = Cursors.Default;
        }

        ///<summary>Event Handler for "None write" button. Uncheck all check boxes</summary>
        private void btnNoneWrite_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1536());
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            // Same row filter as SetAllWrite, but each matching row becomes Unchecked; the headers
            // are recomputed afterwards.
            foreach (DataRow row in importTable.Rows)
            {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)row[StringTable.StringSlot1569()]) && (ParImpCompare)row[StringTable.StringSlot1571()] == ParImpCompare.OK && !(bool)row[StringTable.StringSlot1572()])
                {
                    row[StringTable.StringSlot1565()] = CheckState.Unchecked;
                }
            }

            foreach (DataRow row in importTable.Rows)
            {
                if ((bool)row[StringTable.StringSlot1572()])
                {
                    UpdateGroupHeaderCheckState((string)row[StringTable.StringSlot1527()]);
                }
            }
            Cursor.Current = Cursors.Default;
        }

        ///<summary>Event Handler for "Restore default selection" button. Restore default check boxes</summary>
        private void btnDefaultSelection_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1537());
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            foreach (DataRow row in importTable.Rows)
            {
                if (Form_ApplicationSetting.UserLevelWritePermission((ushort)row[StringTable.StringSlot1569()]) && (ParImpCompare)row[StringTable.StringSlot1571()] == ParImpCompare.OK && !(bool)row[StringTable.StringSlot1572()])
                {
                    // Each matching row takes its DefImport value, which is true where the file
                    // entry's 0x100 flag bit was clear.
                    row[StringTable.StringSlot1565()] = (bool)row[StringTable.StringSlot1570()] ? CheckState.Checked : CheckState.Unchecked;
                }
            }

            foreach (DataRow row in importTable.Rows)
            {
                if ((bool)row[StringTable.StringSlot1572()])
                {
                    UpdateGroupHeaderCheckState((string)row[StringTable.StringSlot1527()]);
                }
            }
            Cursor.Current = Cursors.Default;
        }

        ///<summary>Event Handler for "Cancel" button</summary>
        private void btnCancel_Click(object sender, EventArgs e)
        {
            // OK tells the caller that writes were attempted; without a started import the form
            // closes with its current DialogResult.
            if (importStarted)
            {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        /// <summary>
        /// Gives the grid focus whenever the pointer rests over it.
        /// </summary>
        private void dataGridView_MouseHover(object sender, EventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            grid.Focus();
        }

        ///<summary>Event Handler for mouse click</summary>
        private void dataGridView_CellMouseUp(object sender, DataGridViewCellMouseEventArgs e)
        {
            //click on header
            if (e.RowIndex == -1)
            {
                return;
            }
            // Reads the clicked row's state; the casts rely on the column types declared in the
            // constructor.
            CheckState ParameterToWrite = (CheckState)importTable.Rows[e.RowIndex][StringTable.StringSlot1565()];
            string GroupName = (string)importTable.Rows[e.RowIndex][StringTable.StringSlot1527()];
            ushort UserLevelWritePermission = (ushort)importTable.Rows[e.RowIndex][StringTable.StringSlot1569()];
            bool GroupHeader = (bool)importTable.Rows[e.RowIndex][StringTable.StringSlot1572()];
            ParImpCompare Status = (ParImpCompare)importTable.Rows[e.RowIndex][StringTable.StringSlot1571()];

            // Only the Write column, which is column 0, reacts, and only while the user has write
            // access.
            if ((e.ColumnIndex == 0) && (writeAccess == 1))
            {
                // A parameter row toggles only when the user may write it and its compare state is
                // OK; a header row toggles in any case.
                if ((Form_ApplicationSetting.UserLevelWritePermission(UserLevelWritePermission) && (Status == ParImpCompare.OK)) || GroupHeader)
                {
                    // Checked and Indeterminate both become Unchecked, and Unchecked becomes
                    // Checked, so clicking a partly selected header clears the group.
                    ParameterToWrite = (ParameterToWrite != CheckState.Unchecked) ? CheckState.Unchecked : CheckState.Checked;
                    importTable.Rows[e.RowIndex][StringTable.StringSlot1565()] = ParameterToWrite;
                    if (GroupHeader)
                    {
                        // Pushes the header's new state to every row of the group that passes the
                        // same permission and OK test; the header row can match as well and is set
                        // again by the call below.
                        foreach (DataRow row in importTable.Rows)
                        {
                            if ((string)row[StringTable.StringSlot1527()] == GroupName && Form_ApplicationSetting.UserLevelWritePermission((ushort)row[StringTable.StringSlot1569()]) && (ParImpCompare)row[StringTable.StringSlot1571()] == ParImpCompare.OK)
                            {
                                row[StringTable.StringSlot1565()] = ParameterToWrite;
                            }
                        }
                    }
                    // Recomputes the header so that a single-row toggle is reflected in it too.
                    UpdateGroupHeaderCheckState(GroupName);
                }
            }
        }

        ///<summary>Set check boxes of group header in dependency of selection in parameter list</summary>
        private void UpdateGroupHeaderCheckState(string groupName)
        {
            // nr counts every non-header row of the group, writable or not, while check counts
            // only writable rows that are Checked. Example: 4 rows of which 3 are writable and all
            // 3 checked gives 3 < 4, so the header shows Indeterminate; a group with no member
            // rows gives 0 >= 0 and shows Checked.
            int nr = 0;
            int check = 0;
            foreach (DataRow row in importTable.Rows)
            {
                if ((string)row[StringTable.StringSlot1527()] == groupName && !(bool)row[StringTable.StringSlot1572()])
                {
                    nr++;
                    if (Form_ApplicationSetting.UserLevelWritePermission((ushort)row[StringTable.StringSlot1569()]))
                    {
                        if ((CheckState)row[StringTable.StringSlot1565()] == CheckState.Checked)
                        {
                            check++;
                        }
                    }
                }
            }
            foreach (DataRow row in importTable.Rows)
            {
                if ((string)row[StringTable.StringSlot1527()] == groupName && (bool)row[StringTable.StringSlot1572()])
                {
                    if (check >= nr)
                    {
                        row[StringTable.StringSlot1565()] = CheckState.Checked;
                    }
                    else if (check > 0)
                    {
                        row[StringTable.StringSlot1565()] = CheckState.Indeterminate;
                    }
                    else
                    {
                        row[StringTable.StringSlot1565()] = CheckState.Unchecked;
                    }
                    // Only the first header row carrying this group name is updated.
                    return;
                }
            }
        }


        ///<summary>Event Handler for import of parameter settings from file </summary>
        private void Form_ParameterSetImport_PD32_Shown(object sender, EventArgs e)
        {
            // Loading runs on Shown, so the file dialog and any error box appear over the visible
            // form.
            LoadParameterFile();
        }

        ///<summary>
        ///Open file dialog, read parameter file and display dialog for parameter selection
        ///</summary>
        private void LoadParameterFile()
        {
            DialogResult = DialogResult.None;
            // Starts from the global parameter path; a stored per-device entry below can replace
            // it with its own directory.
            string LastDirectory = Settings.ParameterPath;
            string SavedFilename = Settings.ParameterFile(settingsKey);
            bool remember = Settings.ParameterImportRemember(settingsKey);

            parameterFileName = string.Empty;
            // The stored entry may be a full file name or, after btnOpenFile_Click, a directory;
            // HasExtension tells the two apart, so the dialog opens in the matching folder either
            // way.
            if (!String.IsNullOrEmpty(SavedFilename))
            {
                string dir = SavedFilename;
                if (System.IO.Path.HasExtension(dir))
                {
                    dir = System.IO.Path.GetDirectoryName(dir);
                }
                if (System.IO.Directory.Exists(dir))
                {
                    LastDirectory = dir;
                }
                if (System.IO.File.Exists(SavedFilename))
                {
                    // With remember on and the file still present, the dialog is skipped and that
                    // file loads directly.
                    if (remember)
                    {
                        parameterFileName = SavedFilename;
                    }
                }
                else
                {
                    // A stored path that is not an existing file switches remember off, both in
                    // the checkbox and in the settings.
                    chkRemember.Checked = false;
                    Settings.ParameterImportRemember(settingsKey, false);
                }
            }

            // OpenFileDialog
            if (string.IsNullOrEmpty(parameterFileName))
            {
                OpenFileDialog openFileDialog1 = new OpenFileDialog
                {
                    Filter = StringTable.StringSlot1622(),
                    Title = StringTable.StringSlot1425(),
                    InitialDirectory = LastDirectory
                };
                // Cancelling the dialog leaves parameterFileName empty, so nothing below runs and
                // the current table stays as it is.
                if (openFileDialog1.ShowDialog() == DialogResult.OK)
                {
                    parameterFileName = openFileDialog1.FileName;
                }
            }

            if (!string.IsNullOrEmpty(parameterFileName))
            {
                // The chosen file is stored before parsing, so the next load starts from it even
                // when parsing fails.
                Settings.ParameterFile(settingsKey, parameterFileName);
                lblFileName.Text = System.IO.Path.GetFileName(parameterFileName);

                parameterFile = new ParameterFile3(parameterFileName);

                // On success the merged list is built; on failure the error is shown and the form
                // closes.
                if (parameterFile.ParseSelectedFile(out string ErrMsg))
                {
                    Logger2.Debug(StringTable.StringSlot1623() + ErrMsg);
                    FillImportList();
                }
                else
                {
                    Logger2.Debug(StringTable.StringSlot1600() + ErrMsg);
                    TalmeroMessageBox.Show(StringTable.StringSlot1601() + ErrMsg, StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    Close();
                }
            }
        }

        /// <summary>
        /// Builds importList from group headers, parameter definitions, device values and file
        /// values, all keyed by group key or parameter id, then prunes it. The result is written
        /// into importTable with per-cell styles. Ends by selecting all writable OK rows, resizing
        /// the form and exposing the selection and Start controls when rows exist.
        /// </summary>
        private void FillImportList()
        {
            string LastGroupName = null;
            string ParamSetName = StringTable.StringSlot016();

            // Controls are hidden first, so a load that stops early, such as on a device-name
            // mismatch, leaves Start disabled.
            btnNoneWrite.Visible = false;
            btnAllWrite.Visible = false;
            btnDefaultSelection.Visible = false;
            btnStart.Enabled = false;

            // On a mismatch the table is not cleared, so rows from an earlier load stay visible
            // but Start stays disabled until another file loads.
            if (!mainInterface.CheckMatchingMcgDeviceName(deviceName, parameterFile.deviceName))
            {
                TalmeroMessageBox.Show(StringTable.StringSlot1428(), StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }

            fileHeader.paramType = ParamType.PT_PD32;
            fileHeader.parCfgFileName = mcgReader.McgFile;
            fileHeader.parSetFileName = parameterFileName;
            fileHeader.parSetInfoText = parameterFile.infoText;
            // The second argument adds service-level detail to the file tool tip.
            string ParFileToolTip = fileHeader.ToolTip(Customize.ApplShortName, Settings.UserLevel >= UserLevel.Service);

            // Users below Service level get a read-only view; writeAccess 0 also greys every Write
            // checkbox below.
            if (Settings.UserLevel < UserLevel.Service)
            {
                writeAccess = 0;
                ParFileToolTip += StringTable.StringSlot1624();
            }
            else
            {
                writeAccess = 1;
                ParFileToolTip += StringTable.StringSlot1625();
            }
            toolTip.SetToolTip(lblFileName, ParFileToolTip);

            importTable.Rows.Clear();
            importList.Clear();

            // add group header and parameter RECILEVEL to import list
            ParameterImport_PD32 ImportParameter = new ParameterImport_PD32
            {
                devGrpHeader = true,
                devParId = -10000,
                devParMod = -10,
                devParAdr = 0,
                devParName = parameterFile.deviceName,
                devDataType = DType.GroupHeadline,
                devAccessRights = mcgReader.ConvertMcgPermissions(McgFileReader.MCG_PERMISSION.READ),
                parImpCompState = ParImpCompare.OK,
                impDefaultImport = false
            };
            // Key -10 puts this device-name header ahead of any entry with a larger key. Its
            // compare state OK lets it survive the UNDEFINED pruning, so the list still has an
            // entry when the empty-group pass calls Last().
            importList.Add(-10, ImportParameter);

            // create import list for .ori file
            foreach (KeyValuePair<int, string> group in mcgReader.groupList)
            {
                // Each group becomes a header row keyed by its group key. SortedList.Add throws
                // ArgumentException when a key is already present, so group keys and parameter ids
                // must not collide.
                ImportParameter = new ParameterImport_PD32
                {
                    devGrpHeader = true,
                    devParId = group.Key,
                    devParMod = group.Key,
                    devParAdr = 0,
                    devParName = group.Value,
                    devDataType = DType.GroupHeadline,
                    devAccessRights = mcgReader.ConvertMcgPermissions(McgFileReader.MCG_PERMISSION.READ),
                    parImpCompState = ParImpCompare.OK,
                    impDefaultImport = false
                };
                importList.Add(ImportParameter.devParId, ImportParameter);
            }
            foreach (KeyValuePair<int, McgFileReader.McgParSet> set in mcgReader.parSet)
            {
                // Only definitions with flag bit 0x200 set, plus ids 0 and 1, take part; the
                // others are logged and left out. They stay UNDEFINED until a device or file value
                // is found for them.
                if ((set.Value.flags & 0x200) != 0 || set.Value.parId == 0 || set.Value.parId == 1)
                {
                    ImportParameter = new ParameterImport_PD32
                    {
                        devGrpHeader = false,
                        devParId = set.Value.parId,
                        devParMod = set.Value.parMod,
                        devParAdr = set.Value.parAdr,
                        devParName = set.Value.name,
                        devDataType = set.Value.dataType,
                        devAccessRights = mcgReader.ConvertMcgPermissions(set.Value.permission),
                        parImpCompState = ParImpCompare.UNDEFINED,
                        impDefaultImport = false
                    };
                    importList.Add(ImportParameter.devParId, ImportParameter);
                }
                else
                {
                    Logger2.Debug(string.Format(StringTable.StringSlot1626(), set.Value.parId));
                }
            }

            // add values from device to list
            foreach (Parameter parameter in deviceParameters)
            {
                // deviceParameters may be longer than its filled part; the first null ends the
                // scan.
                if (parameter == null)
                {
                    break;
                }

                int key = parameter.parPD16_32.id;
                Logger2.Debug(string.Format(StringTable.StringSlot1627(), parameter.parPD16_32.parMod, parameter.parData.ParAddr, key));
                // Device entries without a matching definition in importList are ignored.
                if (importList.ContainsKey(key))
                {
                    importList[key].devParDigits = (int)parameter.parPD16_32.digits;
                    // Digits2Value converts the raw digits for this id into the string stored in
                    // devParValue, which becomes the Device Value cell.
                    mcgReader.Digits2Value(key, (uint)importList[key].devParDigits, out double f64, out importList[key].devParValue);
                    importList[key].devDefaultImport = parameter.parPD16_32.saveToParamFile;
                    importList[key].parImpCompState = ParImpCompare.ONLY_DEVICE;
                    // Ids 0 and 1 are forced to read-only rights, and their device-side default
                    // import is cleared.
                    if (key == 0 || key == 1)
                    {
                        importList[key].devDefaultImport = false;
                        importList[key].devAccessRights = mcgReader.ConvertMcgPermissions(McgFileReader.MCG_PERMISSION.READ);
                    }
                }

            }

            // add values from file to list
            foreach (KeyValuePair<int, ParameterFile3.ParamInfo> var in parameterFile.paramInfos)
            {
                // File entries without a definition in importList are dropped.
                if (importList.ContainsKey(var.Key))
                {
                    importList[var.Key].impParMod = (int)var.Value.Group;
                    importList[var.Key].impParAdr = (int)var.Value.Index;
                    importList[var.Key].impParDigits = (int)var.Value.Digits;
                    mcgReader.Digits2Value(var.Key, (uint)importList[var.Key].impParDigits, out double f64, out importList[var.Key].impParValue);
                    // impDefaultImport is true when flag bit 0x100 is clear; it sets the initial
                    // DefImport value that the default-selection handler restores.
                    importList[var.Key].impDefaultImport = (var.Value.Flags & 0x100) == 0;
                    // A match in the file overrides ONLY_DEVICE. A parameter found only in the
                    // file is marked ONLY_IMPORT, so its UNDEFINED state does not become OK.
                    importList[var.Key].parImpCompState = importList[var.Key].parImpCompState == ParImpCompare.UNDEFINED ? ParImpCompare.ONLY_IMPORT : ParImpCompare.OK;
                }
            }

            // remove keys from list, that are not on device and no parameter from masterfile (only recilevel etc.)
            List<int> deleteKeyIdList = new List<int>();
            // Entries still UNDEFINED were found neither on the device nor in the file. Their keys
            // are collected first and removed afterwards, because a SortedList cannot be changed
            // while it is enumerated.
            foreach (KeyValuePair<int, ParameterImport_PD32> param in importList)
            {
                if (param.Value.parImpCompState == ParImpCompare.UNDEFINED)
                {
                    deleteKeyIdList.Add(param.Key);
                }
            }

            foreach (int keyId in deleteKeyIdList)
            {
                _ = importList.Remove(keyId);
            }

            // delete empty groups
            deleteKeyIdList.Clear();
            // A header followed directly by another header has no parameters left, so the first of
            // the pair is dropped, and a header in last place is dropped too. Example: keys -10
            // (header), 3 (header), 3005 (parameter) remove -10 and keep 3. Removal happens after
            // the scan, so a run of three headers loses its first two.
            for (int i = 1; i < importList.Count; i++)
            {
                if (importList.Values[i - 1].devDataType == DType.GroupHeadline && importList.Values[i].devDataType == DType.GroupHeadline)
                {
                    deleteKeyIdList.Add(importList.Keys[i - 1]);
                }
            }
            if (importList.Last().Value.devDataType == DType.GroupHeadline)
            {
                deleteKeyIdList.Add(importList.Last().Key);
            }
            foreach (int index in deleteKeyIdList)
            {
                _ = importList.Remove(index);
            }

            // write list to datatable
            LastGroupName = StringTable.StringSlot016();
            foreach (KeyValuePair<int, ParameterImport_PD32> param in importList)
            {
                if (param.Value.devDataType == DType.GroupHeadline)
                {
                    // When a new header starts, the previous group is complete, so its header is
                    // settled here; the last group is handled after the loop.
                    UpdateGroupHeaderCheckState(LastGroupName);
                    LastGroupName = param.Value.devParName;
                    // Header rows carry the group name in both Name and Group, start Checked and
                    // have GrpHeader true; their Address holds the StringSlot016 value, which
                    // WriteNextParameter uses to skip them.
                    importTable.Rows.Add(
                        CheckState.Checked,             //Write
                        StringTable.StringSlot016(),    //Address
                        LastGroupName,                  //Name
                        StringTable.StringSlot016(),    //File Value
                        StringTable.StringSlot016(),    //Device Value
                        LastGroupName,                  //Group
                        ParamSetName,                   //Status
                        param.Value.devAccessRights,    //Permissions
                        param.Value.impDefaultImport,   //DefImport
                        param.Value.parImpCompState,    //CompState
                        true);                          //GrpHeader
                    // The grid row index equals the table row index because the grid is bound to
                    // importTable and sorting is off.
                    dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot711()].Style = styleGroupHeader;
                    //checkbox groupheader write changed as grey, but checked
                    if (writeAccess == 0)
                    {
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1565()].Style = styleDisabled;
                    }
                }
                else
                {
                    // special params with READ and ADMIN permission shall be readable
                    if (param.Value.devParMod == 0 || Form_ApplicationSetting.UserLevelViewPermission(param.Value.devAccessRights) || Form_ApplicationSetting.UserLevelViewPermission(param.Value.impAccessRights))
                    {
                        // Parameters in module 0, and those the user may view under either the
                        // device or the file rights, show their name and values.
                        importTable.Rows.Add(
                            param.Value.impDefaultImport,                               //Write
                            param.Value.devParMod.ToString(StringTable.StringSlot1603()) + StringTable.StringSlot557() + param.Value.devParAdr.ToString(StringTable.StringSlot1603()),    //Address
                            param.Value.devParName,                                     //Name
                            param.Value.impParValue,                                    //File Value
                            param.Value.devParValue,                                    //Device Value
                            LastGroupName,                                              //Group
                            ParamSetName,                                               //Status
                            param.Value.devAccessRights,                                //Permissions
                            param.Value.impDefaultImport,                               //DefImport
                            param.Value.parImpCompState,                                //CompState
                            false);                                                     //GrpHeader
                    }
                    else
                    {
                        // Otherwise the name and both values are replaced by the StringSlot653
                        // text. Both value cells then hold the same text, so WriteNextParameter
                        // counts such a row as unchanged and sends nothing for it.
                        importTable.Rows.Add(
                            param.Value.impDefaultImport,                               //Write
                            param.Value.devParMod.ToString(StringTable.StringSlot1603()) + StringTable.StringSlot557() + param.Value.devParAdr.ToString(StringTable.StringSlot1603()),    //Address
                            StringTable.StringSlot653(),                                //Name
                            StringTable.StringSlot653(),                                //File Value
                            StringTable.StringSlot653(),                                //Device Value
                            LastGroupName,                                              //Group
                            ParamSetName,                                               //Status
                            param.Value.devAccessRights,                                //Permissions
                            param.Value.impDefaultImport,                               //DefImport
                            param.Value.parImpCompState,                                //CompState
                            false);                                                     //GrpHeader
                    }
                    //checkbox write on parameter without change as grey and unchecked
                    if (!Form_ApplicationSetting.UserLevelWritePermission(param.Value.devAccessRights) || writeAccess == 0)
                    {
                        // Greys the Write cell when the user lacks write permission for the device
                        // rights or has no write access; the style only changes the look, and the
                        // click handler applies the permission test itself.
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1565()].Style = styleDisabled;
                    }

                    // check all with ok results, checkbox unchecked and grey
                    if (param.Value.parImpCompState != ParImpCompare.OK)
                    {
                        // Rows that are not OK are unchecked, greyed and given a warning-coloured
                        // status naming the reason; these grid cell writes pass through the
                        // binding into importTable. The continue skips the default and difference
                        // marking below.
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1565()].Value = CheckState.Unchecked;
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1565()].Style = styleDisabled;
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Style = styleWarning;
                        switch (param.Value.parImpCompState)
                        {
                            case ParImpCompare.ONLY_DEVICE: dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Value = StringTable.StringSlot1578(); break;
                            case ParImpCompare.ONLY_IMPORT: dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Value = StringTable.StringSlot1579(); break;
                            case ParImpCompare.DATATYPE_ERR: dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Value = StringTable.StringSlot1580(); break;
                            case ParImpCompare.SN_MISMATCH:
                                // A serial-number mismatch is shown in the error style instead of
                                // the warning style.
                                dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Style = styleError;
                                dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1568()].Value = StringTable.StringSlot1581(); break;
                        }
                        continue;
                    }

                    // set default import and check boxes
                    if (param.Value.impDefaultImport)
                    {
                        // Marks the row as a default import and checks it.
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1570()].Value = true;
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1565()].Value = CheckState.Checked;
                    }
                    // mark differing file and device values
                    if (!string.Equals(param.Value.impParValue, param.Value.devParValue))
                    {
                        // Differing value strings colour both value cells orange; string.Equals
                        // compares ordinally, so a difference in formatting alone also counts as a
                        // difference.
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1566()].Style = styleDifferent;
                        dataGridView.Rows[importTable.Rows.Count - 1].Cells[StringTable.StringSlot1567()].Style = styleDifferent;
                    }
                }
            }
            // Settles the header of the last group, which the loop leaves open.
            UpdateGroupHeaderCheckState(LastGroupName);

            // Selects every writable OK row, overriding the DefImport-based checks set above; the
            // default-selection handler brings those back.
            SetAllWrite();

            // The form width follows the summed visible column widths plus a 40-pixel margin; the
            // height is kept.
            int width = AdjustGridWidth();
            ClientSize = new System.Drawing.Size(width + 40, ClientSize.Height);

            // The selection buttons appear only with write access, while Start is enabled whenever
            // rows exist.
            if (importTable.Rows.Count > 0)
            {
                btnNoneWrite.Visible = (writeAccess == 1);
                btnAllWrite.Visible = (writeAccess == 1);
                btnStart.Enabled = true;
            }
        }

        ///<summary>Event Handler for start of parameter import</summary>
        private void btnStart_Click(object sender, EventArgs e)
        {
            // Disabling Start first prevents a second run; the timer's next tick performs the
            // Starting step.
            btnStart.Enabled = false;
            importState = ImportState.Starting;
            timer.Interval = 50;
            timer.Enabled = true;
        }

        /// <summary>
        /// Performs one step of the import per tick: Starting, then NextRow, then AwaitingReply and
        /// back to NextRow for each sent row, then ShowResult and Finished. NextRow leads straight
        /// to another NextRow when a row needed no write or could not be sent, and to ShowResult
        /// when no eligible row remains.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            //re-entrable prohibit 
            if (timerBusy)
            {
                return;
            }
            timerBusy = true;
            // Counts every tick, including the sending tick, which then resets it to 0.
            timeoutCounter++; // read timeout counter

            switch (importState)
            {
                // Clears all Status cells so every row is eligible again, resets the counters and
                // the progress bar, and disables all buttons, including Cancel and Open File,
                // until ShowResult.
                case ImportState.Starting: ResetStatus(); importStarted = true; currentRow = 0; unchangedCount = writtenCount = 0; progressBar.Maximum = importTable.Rows.Count; progressBar.Minimum = 0; progressBar.Step = 1; progressBar.Value = 0; progressBar.Visible = true; btnNoneWrite.Enabled = false; btnAllWrite.Enabled = false; btnDefaultSelection.Enabled = false; btnCancel.Enabled = false; btnOpenFile.Enabled = false; importState = ImportState.NextRow; break;
                // WriteNextParameter decides the next state; timeoutCounter restarts so the wait
                // below is measured from this send.
                case ImportState.NextRow: importState = WriteNextParameter(); timeoutCounter = 0; break;
                case ImportState.AwaitingReply:
                    // ReceiveParameter pulls messages through GetRxMessage; 1 is handled as a
                    // successful reply, -1 as a failure and 0 as no answer yet.
                    switch (mainInterface.ReceiveParameter(portName, busAddress, ref paraStruct, GetRxMessage))
                    {
                        case 1:
                            importTable.Rows[currentRow][StringTable.StringSlot1568()] = StringTable.StringSlot444();
                            importState = ImportState.NextRow;
                            break;
                        case -1:
                            dataGridView.Rows[currentRow].Cells[StringTable.StringSlot1568()].Style = styleError;
                            importTable.Rows[currentRow][StringTable.StringSlot1568()] = StringTable.StringSlot1612();
                            // A reported failure ends the whole import at this row.
                            importState = ImportState.ShowResult;
                            break;
                        case 0:
                            // After the sending tick resets the counter, the fifth following tick
                            // without a reply sees 5 > 4 and ends the import with a timeout, which
                            // is about 250 ms at the 50 ms interval.
                            if (timeoutCounter > 4)
                            {
                                dataGridView.Rows[currentRow].Cells[StringTable.StringSlot1568()].Style = styleError;
                                importTable.Rows[currentRow][StringTable.StringSlot1568()] = StringTable.StringSlot1582();
                                importState = ImportState.ShowResult;
                            }
                            break;
                    }
                    break;

                case ImportState.ShowResult:
                    // The timer stops before the message box opens, so no further tick runs while
                    // it is shown.
                    timer.Enabled = false;
                    btnStart.Enabled = true;
                    btnNoneWrite.Enabled = true;
                    btnAllWrite.Enabled = true;
                    btnDefaultSelection.Enabled = true;
                    btnCancel.Enabled = true;
                    btnOpenFile.Enabled = true;

                    _ = TalmeroMessageBox.Show(String.Format(StringTable.StringSlot1616(), writtenCount) + Environment.NewLine + string.Format(StringTable.StringSlot1617(), unchangedCount) + Environment.NewLine, StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    progressBar.Visible = false;
                    importState = ImportState.Finished;
                    break;

                // Nothing more to do; the timer is already off and Start can begin a new run.
                case ImportState.Finished:
                    break;
            }
            //end re-entrable prohibit
            timerBusy = false;
        }

        ///<summary>Event Handler for settings "Remember selected ..."</summary>
        private void chkRemember_CheckedChanged(object sender, EventArgs e)
        {
            Settings.ParameterImportRemember(settingsKey, chkRemember.Checked);
        }

        /// <summary>
        /// Handler for form closing event while active or open
        /// </summary>
        private void Form_ParameterSetImport_PD32_FormClosed(object sender, FormClosedEventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1629());

            // Unregisters the receive handler from ComManager and drops pending replies, pairing
            // with ConnectPort in the constructor.
            comManager.ReleasePort(portName, ParameterSetImportRxHandler);
            rxQueue.Clear();
        }
        #endregion Events

        ///<summary>Empty status text</summary>
        private void ResetStatus()
        {
            // Writes the StringSlot016 value into every Status cell; WriteNextParameter treats
            // only rows that hold exactly that value as not yet processed.
            int len = importTable.Rows.Count;
            for (int i = 0; i < len; i++)
            {
                importTable.Rows[i][StringTable.StringSlot1568()] = StringTable.StringSlot016();
            }
        }

        private void ScrollToRow(int startRow)
        {
            // Aims to show the target row with two rows below it, capped at RowCount. Example: row
            // 10 with 8 rows displayed gives 12 > 8, so the first displayed row becomes 4; when
            // the target lies within the first screen, the grid scrolls to the top.
            startRow = startRow + 2;
            if (startRow > dataGridView.RowCount)
            {
                startRow = dataGridView.RowCount;
            }
            if (startRow > dataGridView.DisplayedRowCount(false))
            {
                dataGridView.FirstDisplayedScrollingRowIndex = startRow - dataGridView.DisplayedRowCount(false);
            }
            else
            {
                dataGridView.FirstDisplayedScrollingRowIndex = 0;
            }
        }

        /// <summary>
        /// Finds the next row at or after currentRow that is Checked, is not a header (its Address
        /// differs from the StringSlot016 value) and has an untouched Status, then handles it.
        /// Equal file and device strings are marked unchanged without sending; otherwise
        /// SendParameter is called, and on success the import waits for the reply.
        /// </summary>
        private ImportState WriteNextParameter()
        {
            ImportState uartState = ImportState.ShowResult;
            string Address = StringTable.StringSlot016();
            string FileValue = StringTable.StringSlot016();
            string DeviceValue = StringTable.StringSlot016();
            string OldStatus = StringTable.StringSlot016();
            bool ParameterWriteFlag = false;
            while (currentRow < importTable.Rows.Count)
            {
                CheckState ParameterToWrite = (CheckState)importTable.Rows[currentRow][StringTable.StringSlot1565()];
                Address = (string)importTable.Rows[currentRow][StringTable.StringSlot1525()];
                FileValue = (string)importTable.Rows[currentRow][StringTable.StringSlot1566()];
                DeviceValue = (string)importTable.Rows[currentRow][StringTable.StringSlot1567()];
                OldStatus = (string)importTable.Rows[currentRow][StringTable.StringSlot1568()];

                progressBar.Value = currentRow;
                if (ParameterToWrite == CheckState.Checked && Address != StringTable.StringSlot016() && OldStatus == StringTable.StringSlot016())
                {
                    ParameterWriteFlag = true;
                    break;
                }
                currentRow++;
            }

            if (ParameterWriteFlag)
            {
                ScrollToRow(currentRow);
                if (string.Compare(FileValue, DeviceValue) == 0)
                {
                    dataGridView.Rows[currentRow].Cells[StringTable.StringSlot1568()].Style = styleOk;
                    importTable.Rows[currentRow][StringTable.StringSlot1568()] = StringTable.StringSlot1586();
                    unchangedCount++;
                    // currentRow is not advanced; the next scan starts on this row again and moves
                    // past it only because its Status cell has been rewritten.
                    uartState = ImportState.NextRow;
                }
                else
                {
                    OldStatus = SendParameter(Address, FileValue);
                    if (OldStatus == StringTable.StringSlot444())
                    {
                        dataGridView.Rows[currentRow].Cells[StringTable.StringSlot1568()].Style = styleOk;
                        importTable.Rows[currentRow][StringTable.StringSlot1568()] = StringTable.StringSlot1587();
                        // writtenCount counts writes that were issued, before any reply arrives; a
                        // later failed or missing reply does not lower it.
                        writtenCount++;
                        uartState = ImportState.AwaitingReply;
                    }
                    else
                    {
                        // A write that could not be issued marks only this row as failed, and the
                        // import moves on.
                        dataGridView.Rows[currentRow].Cells[StringTable.StringSlot1568()].Style = styleError;
                        importTable.Rows[currentRow][StringTable.StringSlot1568()] = OldStatus;
                        uartState = ImportState.NextRow;
                    }
                }
            }
            else
            {
                Logger2.Debug(StringTable.StringSlot1446());
                uartState = ImportState.ShowResult;
            }
            return uartState;
        }

        //send write single parameter uart command
        private string SendParameter(string address, string value)
        {
            // Resolves the row's Address back to an importList entry and issues a write with the
            // file's group, index and digits; the displayed value string is not sent. Returns the
            // StringSlot444 text on success and another status text otherwise.
            string ParameterError = StringTable.StringSlot016();
            importParameter = null;
            try
            {
                string[] parts = address.Split(new char[1] { '/' });
                // The address is split on '/' and combined as first * 1000 + second, so "3/25"
                // gives 3025, which must be an importList key. ToUInt16 throws for negative,
                // oversized or non-numeric parts, and a missing second part throws as well; all of
                // these are caught below.
                int key = System.Convert.ToUInt16(parts[0], 10) * 1000 + System.Convert.ToUInt16(parts[1], 10);
                if (importList.ContainsKey(key))
                {
                    importParameter = importList[key];
                }
                else
                {
                    return StringTable.StringSlot1628();
                }
            }
            catch
            {
                // Any parse failure returns the same status as a missing key.
                return StringTable.StringSlot1628();
            }
            if (importParameter != null)
            {
                ParameterError = StringTable.StringSlot444();
                switch (importParameter.devDataType)
                {
                    // Header entries send nothing and still report the StringSlot444 result.
                    case DType.GroupHeadline:
                        break;

                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                    case DType.Enum:
                        // Only these four data types are written, each as a raw 32-bit digit
                        // value.
                        mainInterface.SendWriteParaValue(portName, busAddress, (ushort)importParameter.impParMod, (ushort)importParameter.impParAdr, (uint)importParameter.impParDigits);
                        break;

                    default:
                        // Any other data type produces the StringSlot1447 status and sends
                        // nothing.
                        ParameterError = StringTable.StringSlot1447();
                        break;
                }
            }
            else
            {
                ParameterError = StringTable.StringSlot1588();
            }
            return ParameterError;
        }

        ///<summary>Change the width of the dialog to fit to content</summary>
        private int AdjustGridWidth()
        {
            // Sums the widths of the visible columns starting from 1; the grid gets 20 extra
            // pixels and the caller adds 40 to the form. Example: visible widths 60, 80, 200, 90,
            // 90 and 120 give 641, a grid width of 661 and a client width of 681.
            int w = 1;
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                if (dataGridView.Columns[i].Visible)
                {
                    w += dataGridView.Columns[i].Width;
                }
            }
            dataGridView.Width = w + 20; //scrollbar spare + RowHeader
            return w;
        }

        #region RxHandler
        /// <summary>
        /// Callback registered with ComManager; it only queues the message, and the timer tick
        /// consumes it later.
        /// </summary>
        public void ParameterSetImportRxHandler(string comPort, MsgData msgData)
        {
            rxQueue.Enqueue(msgData);
        }

        /// <summary>
        /// Passed to ReceiveParameter as its message source; the port argument plays no part,
        /// because the queue holds the messages of the one registered port.
        /// </summary>
        private MsgData GetRxMessage(string MyComPort)
        {
            return DequeueRxMessage();
        }

        private MsgData DequeueRxMessage()
        {
            // Returns null when the queue is empty.
            if (rxQueue.Count > 0)
            {
                MsgData msgData = rxQueue.Dequeue();
                return msgData;
            }
            return null;
        }
        ///<summary>Dispose form and components.</summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion RxHandler

        /// <summary>
        /// Creates the controls and lays them out in a table of 6 columns and 3 rows. The top row
        /// holds the file button, file name label, remember checkbox and progress bar, the middle
        /// row holds the grid across all columns, and the bottom row holds the selection, Start and
        /// Cancel buttons. The timer is created inside components, so Dispose releases it.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            dataGridView = new DataGridView();
            btnNoneWrite = new Button();
            btnAllWrite = new Button();
            btnStart = new Button();
            timer = new System.Windows.Forms.Timer(components);
            btnCancel = new Button();
            lblFileName = new Label();
            btnOpenFile = new Button();
            btnDefaultSelection = new Button();
            tableLayoutPanel = new TableLayoutPanel();
            progressBar = new ProgressBar();
            chkRemember = new CheckBox();
            ((ISupportInitialize)dataGridView).BeginInit();
            tableLayoutPanel.SuspendLayout();
            SuspendLayout();
            // 
            // dataGridView
            // 
            dataGridView.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Without the empty new row already here, Mono's grid sizes the bound columns over
            // that row's missing cells and throws.
            dataGridView.AllowUserToAddRows = false;
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.DisplayedCells;
            dataGridView.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            tableLayoutPanel.SetColumnSpan(dataGridView, 6);
            dataGridView.Location = new Point(3, 48);
            dataGridView.MultiSelect = false;
            dataGridView.Name = StringTable.StringSlot1591();
            dataGridView.Size = new Size(685, 350);
            dataGridView.TabIndex = 0;
            dataGridView.CellMouseUp += dataGridView_CellMouseUp;
            // 
            // btnNoneWrite
            // 
            btnNoneWrite.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnNoneWrite.Location = new Point(118, 404);
            btnNoneWrite.Name = StringTable.StringSlot1543();
            btnNoneWrite.Size = new Size(109, 34);
            btnNoneWrite.TabIndex = 6;
            btnNoneWrite.Text = StringTable.StringSlot1544();
            btnNoneWrite.UseVisualStyleBackColor = true;
            btnNoneWrite.Click += btnNoneWrite_Click;
            // 
            // btnAllWrite
            // 
            btnAllWrite.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnAllWrite.Location = new Point(3, 404);
            btnAllWrite.Name = StringTable.StringSlot1541();
            btnAllWrite.Size = new Size(109, 34);
            btnAllWrite.TabIndex = 5;
            btnAllWrite.Text = StringTable.StringSlot1542();
            btnAllWrite.UseVisualStyleBackColor = true;
            btnAllWrite.Click += btnAllWrite_Click;
            // 
            // btnStart
            // 
            btnStart.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnStart.Location = new Point(463, 404);
            btnStart.Name = StringTable.StringSlot1464();
            btnStart.Size = new Size(109, 34);
            btnStart.TabIndex = 4;
            btnStart.Text = StringTable.StringSlot1465();
            btnStart.TextImageRelation = TextImageRelation.TextBeforeImage;
            btnStart.UseVisualStyleBackColor = true;
            btnStart.Click += btnStart_Click;
            // 
            // timer
            // 
            timer.Interval = 50;
            timer.Tick += timer_Tick;
            // 
            // btnCancel
            // 
            btnCancel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnCancel.Location = new Point(578, 404);
            btnCancel.Name = StringTable.StringSlot1592();
            btnCancel.Size = new Size(110, 34);
            btnCancel.TabIndex = 7;
            btnCancel.Text = StringTable.StringSlot162();
            btnCancel.UseVisualStyleBackColor = true;
            btnCancel.Click += btnCancel_Click;
            // 
            // lblFileName
            // 
            lblFileName.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.SetColumnSpan(lblFileName, 2);
            lblFileName.Location = new Point(233, 3);
            lblFileName.Margin = new Padding(3);
            lblFileName.Name = StringTable.StringSlot1466();
            lblFileName.Size = new Size(224, 39);
            lblFileName.TabIndex = 8;
            lblFileName.Text = StringTable.StringSlot1467();
            lblFileName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // btnOpenFile
            // 
            btnOpenFile.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            tableLayoutPanel.SetColumnSpan(btnOpenFile, 2);
            btnOpenFile.Location = new Point(3, 3);
            btnOpenFile.Name = StringTable.StringSlot1468();
            btnOpenFile.Size = new Size(224, 39);
            btnOpenFile.TabIndex = 9;
            btnOpenFile.Text = StringTable.StringSlot1469();
            btnOpenFile.UseVisualStyleBackColor = true;
            btnOpenFile.Click += btnOpenFile_Click;
            // 
            // btnDefaultSelection
            // 
            btnDefaultSelection.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            btnDefaultSelection.Location = new Point(233, 404);
            btnDefaultSelection.Name = StringTable.StringSlot1545();
            btnDefaultSelection.Size = new Size(109, 34);
            btnDefaultSelection.TabIndex = 6;
            btnDefaultSelection.Text = StringTable.StringSlot1546();
            btnDefaultSelection.UseVisualStyleBackColor = true;
            btnDefaultSelection.Click += btnDefaultSelection_Click;
            // 
            // tableLayoutPanel
            // 
            tableLayoutPanel.ColumnCount = 6;
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 16.66667F));
            tableLayoutPanel.Controls.Add(btnOpenFile, 0, 0);
            tableLayoutPanel.Controls.Add(btnStart, 4, 2);
            tableLayoutPanel.Controls.Add(btnCancel, 5, 2);
            tableLayoutPanel.Controls.Add(btnDefaultSelection, 2, 2);
            tableLayoutPanel.Controls.Add(btnNoneWrite, 1, 2);
            tableLayoutPanel.Controls.Add(btnAllWrite, 0, 2);
            tableLayoutPanel.Controls.Add(lblFileName, 2, 0);
            tableLayoutPanel.Controls.Add(dataGridView, 0, 1);
            tableLayoutPanel.Controls.Add(progressBar, 5, 0);
            tableLayoutPanel.Controls.Add(chkRemember, 4, 0);
            tableLayoutPanel.Location = new Point(0, 0);
            tableLayoutPanel.MinimumSize = new Size(664, 441);
            tableLayoutPanel.Name = StringTable.StringSlot003();
            tableLayoutPanel.RowCount = 3;
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 10.26895F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 80.92909F));
            tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 9.046454F));
            tableLayoutPanel.Size = new Size(691, 441);
            tableLayoutPanel.TabIndex = 10;
            // 
            // progressBar
            // 
            progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            progressBar.Location = new Point(578, 11);
            progressBar.Name = StringTable.StringSlot1475();
            progressBar.Size = new Size(110, 23);
            progressBar.Style = ProgressBarStyle.Continuous;
            progressBar.TabIndex = 10;
            progressBar.Visible = false;
            // 
            // chkRemember
            // 
            chkRemember.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            chkRemember.AutoSize = true;
            chkRemember.Location = new Point(463, 14);
            chkRemember.Name = StringTable.StringSlot1593();
            chkRemember.Size = new Size(109, 17);
            chkRemember.TabIndex = 11;
            chkRemember.Text = StringTable.StringSlot1594();
            chkRemember.TextAlign = ContentAlignment.MiddleCenter;
            chkRemember.UseVisualStyleBackColor = true;
            chkRemember.CheckedChanged += chkRemember_CheckedChanged;
            // 
            // Form_ParameterSetImport_PD32
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            AutoSizeMode = AutoSizeMode.GrowAndShrink;
            ClientSize = new Size(691, 441);
            Controls.Add(tableLayoutPanel);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = StringTable.StringSlot1630();
            ShowIcon = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = StringTable.StringSlot1425();
            FormClosed += Form_ParameterSetImport_PD32_FormClosed;
            Shown += Form_ParameterSetImport_PD32_Shown;
            ((ISupportInitialize)dataGridView).EndInit();
            tableLayoutPanel.ResumeLayout(false);
            tableLayoutPanel.PerformLayout();
            ResumeLayout(false);
        }

        /// <summary>
        /// States of an import run, stepped by timer_Tick; Finished is 0, so it is also the value
        /// importState holds before the first run.
        /// </summary>
        private enum ImportState
        {
            Finished = 0,
            Starting = 1,
            NextRow = 2,
            AwaitingReply = 3,
            ShowResult = 4,
        }
    }
}
