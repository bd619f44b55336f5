/*
 * Lists a device's exported parameters next to the values from a saved parameter file, and lets
 * the user pick which ones to write back to the device over the serial bus. When the form is
 * shown, SelectParameterFile loads the file and LoadParameterList builds importList: device
 * parameters first, then file values merged in by address. importList then fills paramTable, the
 * grid's DataSource, with hidden columns that hold each row's group, rights, comparison state and
 * digit difference. Pressing Import starts a 50 ms timer state machine: it reads addresses 1 to 3,
 * then GetNextState and WriteParameter send one checked row at a time. Each write waits for an
 * ACK, NACK or timeout before moving on, until Summarize reports the counts or the errors.
 * Received frames are only queued by the Rx handler and taken out through the Tx handler callback
 * inside ParsePD16Response, so all shared state (state, currentRow, request, elapsedMs, rxQueue)
 * is touched only from the UI thread's tick.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Drawing;
using System.ComponentModel;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Dialog that compares a saved parameter file with the connected device's parameters and
    /// writes the selected values over the serial bus, driven by a timer-based state machine.
    /// </summary>
    public class Form_ParameterSetImport_PD16 : Form
    {
        // Table Column names

        const string ColWrite = "Write";
        /// <summary>
        /// ColAddress holds the parameter address as display text; GetNextState and WriteParameter
        /// read it back from the grid to find the file entry to write.
        /// </summary>
        const string ColAddress = "Address";
        const string ColName = "Name";
        const string ColFileValue = "File Value";
        const string ColDeviceValue = "Device Value";
        /// <summary>
        /// This column and the five after it are hidden in the constructor. They carry per-row
        /// state that the click handlers, UpdateGroupState and GetNextState cast and read back, so
        /// the casts must match the column types declared in the constructor.
        /// </summary>
        const string ColGroup = "Group";
        const string ColStatus = "Status";
        const string ColPermissions = "Permissions";
        const string ColDefImport = "DefImport";
        const string ColCompState = "CompState";
        const string ColGrpHeader = "GrpHeader";
        const string ColDiffDigits = "DiffDigits";

        /// <summary>
        /// Bit tested in a device parameter's paramFlags: it decides whether a parameter above
        /// address 3 appears in the list at all, and whether it is marked for import by default.
        /// </summary>
        const int ParamFlagExported = 0x0200;
        /// <summary>
        /// Flag passed to akfReader.GetProperties for a file address; when that call returns true,
        /// the parameter is written as a HI frame followed by a LO frame.
        /// </summary>
        const int ParamFlag32Bit = 0x0008;


        // import file and device identification string
        string deviceName = null;
        /// <summary>
        /// portName and busAddress together identify the device for the Devices lookups, the
        /// ComManager registration and every send and parse call of the state machine.
        /// </summary>
        string portName = null;
        /// <summary>
        /// Device bus address
        /// </summary>
        byte busAddress = 0;
        /// <summary>
        /// Connected PD16 Device
        /// </summary>
        PD16Protocol mainInterface;
        /// <summary>
        /// Selected parameter file name with path
        /// </summary>
        string parameterFileName = null;
        /// <summary>
        /// Built once in the constructor and used as the key for the remembered file path and the
        /// remember flag in Settings.
        /// </summary>
        string settingsKey = null;
        /// <summary>
        /// When true, GetNextState writes each checked row that qualifies, even if file and device
        /// digits are equal; otherwise only rows marked in ColDiffDigits are sent.
        /// </summary>
        bool restoreAll = false;
        /// <summary>
        /// array of all device parameters
        /// </summary>
        Parameter[] parameters = null;
        /// <summary>
        /// number of parameters in parameters
        /// </summary>
        int parameterCount;
        /// <summary>
        /// Bound to dataGridView; sorting is disabled and users cannot add rows, so a row index in
        /// paramTable.Rows is also the index of the same row in dataGridView.Rows, and the code
        /// relies on this throughout.
        /// </summary>
        DataTable paramTable = new DataTable();
        /// <summary>
        /// Row the state machine is working on; GetNextState moves it forward, and the ACK, NACK
        /// and timeout branches write their status into this row.
        /// </summary>
        int currentRow;
        Devices devices;
        /// <summary>
        /// Rights value given to every listed parameter except addresses 1 to 3, and to those only
        /// through the file's UseCount rule; UserLevelWritePermission then decides whether the
        /// current level may check the row.
        /// </summary>
        const UInt16 FullAccessRights = 0xAAAA;
        /// <summary>
        /// import file parameter list
        /// </summary>
        ParameterFile2 importFile;
        /// <summary>
        /// Parameter list from AKF file
        /// </summary>
        AkfReader akfReader;
        /// <summary>
        /// Headers and parameters are both keyed by device ParIdx. Because the list is sorted,
        /// iterating it gives grid order, and each parameter lands under the last header with a
        /// lower key when the rows are output.
        /// </summary>
        SortedList<int, ParameterImport_PD16> importList = new SortedList<int, ParameterImport_PD16>();
        /// <summary>
        /// Styles are assigned to single grid cells, not to rows, so a cell keeps a style until it
        /// is set again; ClearStatus resets only the status text.
        /// </summary>
        DataGridViewCellStyle styleError = new DataGridViewCellStyle();
        DataGridViewCellStyle styleWarning = new DataGridViewCellStyle();
        DataGridViewCellStyle styleOk = new DataGridViewCellStyle();
        DataGridViewCellStyle styleDiff = new DataGridViewCellStyle();
        DataGridViewCellStyle styleGroupHeader = new DataGridViewCellStyle();
        /// <summary>
        /// Fore, back and selection colours are all the same silver, which hides the checkbox glyph
        /// in the write column for rows the user may not toggle.
        /// </summary>
        DataGridViewCellStyle styleDisabled = new DataGridViewCellStyle();
        /// <summary>
        /// Shows the text from importFile.BuildFileInfoText over the file name label.
        /// </summary>
        ToolTip toolTip = new ToolTip();
        /// <summary>
        /// parameter list user level
        /// 0=Only Show
        /// 1=with checkbox
        /// </summary>
        int userLevelMode;
        /// <summary>
        /// Filled only by ParameterSetImportRxHandler and emptied by DequeueMessage, by Starting
        /// and on close.
        /// </summary>
        Queue<MsgData> rxQueue = new Queue<MsgData>();
        /// <summary>
        /// number of written parameters
        /// </summary>
        int importedCount;
        /// <summary>
        /// number of skipped parameters
        /// </summary>
        int skippedCount = 0;
        /// <summary>
        /// Written by ParsePD16Response through its out parameter; the write branch reads its mode
        /// to tell a HI acknowledgement from the final one.
        /// </summary>
        PD16Data response = null;
        /// <summary>
        /// Addresses still to be read before writing starts; the head entry is the one in flight,
        /// and it is removed only on ACK.
        /// </summary>
        List<int> pendingReads = new List<int>();
        /// <summary>
        /// Current step of the timer state machine; Idle does nothing on a tick, and only Summarize
        /// disables the timer.
        /// </summary>
        ImportState state;
        /// <summary>
        /// Normal flow is Starting, then SendingRead and AwaitingRead alternating until
        /// pendingReads is empty, then NextRow and AwaitingWrite alternating until no row
        /// qualifies, then Summarize and Idle.
        /// </summary>
        private enum ImportState : int {
            Idle = 0,
            Starting = 1,
            SendingRead = 2,
            AwaitingRead = 3,
            NextRow = 4,
            AwaitingWrite = 5,
            Summarize = 6
        }
        /// <summary>
        /// Set for the duration of one tick so that a nested tick returns at once instead of
        /// running the switch a second time.
        /// </summary>
        bool timerBusy = false;
        /// <summary>
        /// Set in Starting and not cleared by any shown code, so once an import has run, closing
        /// always returns OK.
        /// </summary>
        bool importStarted = false;
        /// <summary>
        /// State Machine elapsed time in milliseconds
        /// </summary>
        int elapsedMs = 0;
        /// <summary>
        /// Shared port manager: the constructor registers this form's receive handler with it, and
        /// FormClosed releases that registration.
        /// </summary>
        ComManager comManager = ComManager.Instance;
        /// <summary>
        /// Holds address, value, mode and retry count of the frame in flight; resends and the LO
        /// frame reuse these fields, so they must stay unchanged until that frame is acknowledged.
        /// </summary>
        PD16Data request = new PD16Data();
        /// <summary>
        /// Any entry here makes Summarize show the error lines instead of the imported and skipped
        /// counts.
        /// </summary>
        List<string> errorMessages = new List<string>();
        IContainer components;
        DataGridView dataGridView;
        Button buttonSelectNone;
        Button buttonSelectAll;
        Button buttonImport;
        Timer timerImport;
        Button buttonClose;
        Label labelFileName;
        Button buttonSelectFile;
        Button buttonListDefault;
        TableLayoutPanel tableLayoutPanel;
        ProgressBar progressBar;
        CheckBox checkBoxRememberFile;

        /// <summary>
        /// ParamArray is kept as the device parameter array; LoadParameterList walks it until the
        /// first null entry.
        /// </summary>
        public Form_ParameterSetImport_PD16(String device,
                                         PD16Protocol MainInterface,
                                         String comPort, byte busAdr,
                                         ref Parameter[] ParamArray,
                                         int ParamCount,
                                         AkfReader akf)
        {
            // Must run first, because every following line uses controls that InitializeComponent
            // creates.
            InitializeComponent();
            // initialize standard design variables here
            labelFileName.Text = StringTable.StringSlot016();

            // Devices singleton; it supplies the protocol type here and the device's nameOrigin
            // that LoadParameterList compares with the file.
            devices = Devices.Instance;
            deviceName = device;
            mainInterface = MainInterface;
            portName = comPort;
            busAddress = busAdr;
            parameters = ParamArray;
            parameterCount = ParamCount;
            akfReader = akf;

            // set user level
            userLevelMode = 1;

            // The settings key joins port, bus address and device name, so remembered files are
            // kept apart for each device on each port.
            settingsKey = string.Join(StringTable.StringSlot133(), portName, busAddress, deviceName);
            // The port is claimed with this form's receive handler for the form's whole lifetime
            // and released in FormClosed.
            comManager.ConnectPort(portName, devices.GetDeviceInfo(portName, busAddress).protocolType, ParameterSetImportRxHandler, 0, Parity.None);

            // Logs the port and bus address this dialog serves.
            Logger2.Info(String.Format(StringTable.StringSlot1596(), portName, busAddress));

            // initialize table color styles
            styleError.BackColor = Color.Red;
            styleError.ForeColor = Color.White;
            styleWarning.BackColor = Color.Orange;
            styleWarning.ForeColor = Color.White;
            styleOk.BackColor = Color.Green;
            styleOk.ForeColor = Color.White;
            styleDiff.BackColor = Color.Orange;
            styleDiff.ForeColor = Color.White;
            // Header rows get a bold 9 pt font on their name cell; the font family comes from the
            // string table.
            styleGroupHeader.Font = new Font(StringTable.StringSlot004(), 9F, FontStyle.Bold);
            styleDisabled.BackColor = Color.Silver;
            styleDisabled.ForeColor = Color.Silver;
            styleDisabled.SelectionBackColor = Color.Silver;
            styleDisabled.SelectionForeColor = Color.Silver;

            // The object arrays passed to Rows.Add in LoadParameterList follow this column order.
            // ColWrite is typed CheckState so that header rows can also hold Indeterminate.
            paramTable.Columns.Add(ColWrite, typeof(CheckState));
            paramTable.Columns.Add(ColAddress, typeof(String));
            paramTable.Columns.Add(ColName, typeof(String));
            paramTable.Columns.Add(ColFileValue, typeof(String));
            paramTable.Columns.Add(ColDeviceValue, typeof(String));
            paramTable.Columns.Add(ColGroup, typeof(String));
            paramTable.Columns.Add(ColStatus, typeof(String));
            paramTable.Columns.Add(ColPermissions, typeof(ushort));
            paramTable.Columns.Add(ColDefImport, typeof(bool));
            paramTable.Columns.Add(ColCompState, typeof(ParImpCompare));
            paramTable.Columns.Add(ColGrpHeader, typeof(bool));
            paramTable.Columns.Add(ColDiffDigits, typeof(bool));
            // Binding creates one grid column per table column with the same name, which is why
            // the grid columns can be found by these names right after this line.
            dataGridView.DataSource = paramTable;

            // Every column is read-only, so the checkbox state changes only through CellMouseUp
            // and the select buttons; disabling sorting keeps grid and table row indexes equal.
            foreach (DataGridViewColumn col in dataGridView.Columns)
            {
                col.ReadOnly = true;
                col.SortMode = DataGridViewColumnSortMode.NotSortable;
            }
            dataGridView.Columns[ColGroup].Visible = false;
            dataGridView.Columns[ColPermissions].Visible = false;
            dataGridView.Columns[ColDefImport].Visible = false;
            dataGridView.Columns[ColCompState].Visible = false;
            dataGridView.Columns[ColGrpHeader].Visible = false;
            dataGridView.Columns[ColDiffDigits].Visible = false;

            // AllCells sizing must be in place before LoadParameterList calls AdjustGridWidth,
            // which sums the resulting column widths.
            dataGridView.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.AllCells;
            dataGridView.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            dataGridView.RowHeadersVisible = false;
            dataGridView.AllowUserToAddRows = false;
            dataGridView.MouseHover += DataGridView_MouseHover;
            // Selection colours equal the normal colours, so a clicked row shows no highlight and
            // the status and diff colours stay visible.
            dataGridView.DefaultCellStyle.SelectionBackColor = dataGridView.DefaultCellStyle.BackColor;
            dataGridView.DefaultCellStyle.SelectionForeColor = dataGridView.DefaultCellStyle.ForeColor;

            // When the stored flag is true, this assignment raises CheckedChanged, which writes
            // the same flag back to Settings.
            checkBoxRememberFile.Checked = Settings.ParameterImportRemember(settingsKey);

            // These controls stay hidden or disabled until LoadParameterList has built a list with
            // at least one row.
            buttonSelectNone.Visible = false;
            buttonSelectAll.Visible = false;
            buttonListDefault.Visible = false;
            buttonImport.Enabled = false;

            // The tooltip appears at once when hovered and stays for 10 s.
            toolTip.AutoPopDelay = 10000;
            toolTip.InitialDelay = 0;
            toolTip.ReshowDelay = 0;
            toolTip.ShowAlways = true;
        }

        /// <summary>
        /// Storing the folder in place of the file makes File.Exists fail in SelectParameterFile,
        /// so the dialog opens instead of reloading the same file silently. That branch also
        /// unchecks the remember box and clears the remember flag.
        /// </summary>
        private void buttonSelectFile_Click(Object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1573());

            if (!String.IsNullOrEmpty(parameterFileName))
            {
                Settings.ParameterFile(settingsKey, Path.GetDirectoryName(parameterFileName));
            }

            SelectParameterFile();
        }

        private void buttonSelectAll_Click(Object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1535());

            SelectAll();
        }

        /// <summary>
        /// Works in two passes: first it sets the rows, then it recomputes each header, so every
        /// header count sees the final row states.
        /// </summary>
        void SelectAll()
        {
            // DoEvents lets the wait cursor appear before the loop, which can be long for large
            // lists.
            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();


            foreach (DataRow row in paramTable.Rows)
            {
                // Only rows the user level may write and whose comparison is OK are changed;
                // header tri-states are worked out again afterwards from their rows.
                if ((Form_ApplicationSetting.UserLevelWritePermission((UInt16)row[ColPermissions])) &&
                    ((ParImpCompare)row[ColCompState] == ParImpCompare.OK) &&
                    ((bool)row[ColGrpHeader] == false))
                {
                    row[ColWrite] = CheckState.Checked;
                }
            }
            // Each header row triggers a full scan of the table in UpdateGroupState.
            foreach (DataRow row in paramTable.Rows)
            {
                if ((bool)row[ColGrpHeader] == true)
                {
                    UpdateGroupState((string)row[ColGroup]);
                }
            }
            Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Mirrors SelectAll: only writable, OK, non-header rows are cleared, and the headers are
        /// then recomputed from their rows.
        /// </summary>
        private void buttonSelectNone_Click(Object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1536());

            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            foreach (DataRow row in paramTable.Rows)
            {
                if ((Form_ApplicationSetting.UserLevelWritePermission((UInt16)row[ColPermissions])) &&
                    ((ParImpCompare)row[ColCompState] == ParImpCompare.OK) &&
                    ((bool)row[ColGrpHeader] == false))
                {
                    row[ColWrite] = CheckState.Unchecked;
                }
            }
            foreach (DataRow row in paramTable.Rows)
            {
                if ((bool)row[ColGrpHeader] == true)
                {
                    UpdateGroupState((string)row[ColGroup]);
                }
            }
            Cursor.Current = Cursors.Default;

        }

        /// <summary>
        /// Resets the selection to what the file marks for import, as recorded in ColDefImport when
        /// the list was built.
        /// </summary>
        private void buttonListDefault_Click(Object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1537());

            Cursor.Current = Cursors.WaitCursor;
            Application.DoEvents();
            foreach (DataRow row in paramTable.Rows)
            {
                if ((Form_ApplicationSetting.UserLevelWritePermission((UInt16)row[ColPermissions])) &&
                        ((ParImpCompare)row[ColCompState] == ParImpCompare.OK) &&
                        ((bool)row[ColGrpHeader] == false))
                {
                    // Restores each writable row to the import default taken from the file,
                    // unchecked if the file does not mark it.
                    row[ColWrite] = (bool)row[ColDefImport] ? CheckState.Checked : CheckState.Unchecked;
                }
            }
            foreach (DataRow row in paramTable.Rows)
            {
                if ((bool)row[ColGrpHeader] == true)
                {
                    UpdateGroupState((string)row[ColGroup]);
                }
            }
            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Without OK, the dialog result stays as SelectParameterFile last set it.
        /// </summary>
        private void buttonClose_Click(Object sender, EventArgs e)
        {
            // OK is returned only once an import has started, even if it ended in errors, so the
            // caller can reload device values.
            if (importStarted)
            {
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        /// <summary>
        /// Focusing on hover lets the grid take mouse-wheel scrolling without a click first.
        /// </summary>
        private void DataGridView_MouseHover(Object sender, EventArgs e)
        {
            ((DataGridView)sender).Focus();
        }

        /// <summary>
        /// Toggles the write checkbox of the clicked row, and for a group header of its whole
        /// group, then recomputes the group header.
        /// </summary>
        private void dataGridView_CellMouseUp(Object sender, DataGridViewCellMouseEventArgs e)
        {
            // Clicks on the header row give index -1 and would fail when used as a row index.
            if (e.RowIndex == -1) { return; }

            // Reads all the row state first; the new check state is worked out from the value
            // before the click.
            CheckState checkState = (CheckState)paramTable.Rows[e.RowIndex][ColWrite];
            string group = (string)paramTable.Rows[e.RowIndex][ColGroup];
            UInt16 rights = (UInt16)paramTable.Rows[e.RowIndex][ColPermissions];
            bool groupHeader = (bool)paramTable.Rows[e.RowIndex][ColGrpHeader];
            ParImpCompare compState = (ParImpCompare)paramTable.Rows[e.RowIndex][ColCompState];
            // Column 0 is ColWrite, the first column added to the table; in view-only mode
            // (userLevelMode 0) clicks anywhere do nothing.
            if (((e.ColumnIndex == 0) && (userLevelMode == 1)))
            {
                // A group header can always be toggled; its new state is then pushed to every
                // writable OK row of the same group.
                if (groupHeader || (Form_ApplicationSetting.UserLevelWritePermission(rights) && (compState == ParImpCompare.OK)))
                {
                    // Indeterminate counts as set, so clicking a partly checked header clears the
                    // whole group.
                    checkState = checkState != CheckState.Unchecked ? CheckState.Unchecked :
                                                                            CheckState.Checked;
                    paramTable.Rows[e.RowIndex][ColWrite] = checkState;
                    if (groupHeader)
                    {
                        foreach (DataRow row in paramTable.Rows)
                        {
                            if (((string)row[ColGroup] == group) &&
                                (Form_ApplicationSetting.UserLevelWritePermission((UInt16)row[ColPermissions])) &&
                                ((ParImpCompare)row[ColCompState] == ParImpCompare.OK))
                            {
                                row[ColWrite] = checkState;
                            }
                        }
                    }

                    // For a header click, the header's own toggled value is then replaced by the
                    // count. Example: an Indeterminate header becomes Unchecked, every writable OK
                    // row is cleared, and the recount gives 0 checked, so Unchecked unless the
                    // group has no rows.
                    UpdateGroupState(group);
                }
            }
        }

        /// <summary>
        /// Sets a group header to Checked, Indeterminate or Unchecked from how many of its rows are
        /// writable and checked. An empty group gets Checked, since 0 &gt;= 0.
        /// </summary>
        void UpdateGroupState(string grpItem)
        {
            // Example: a group of 4 rows with 2 checked and writable gives Indeterminate, 4 gives
            // Checked and 0 gives Unchecked.
            int numWriteable = 0;
            int numChecked = 0;
            foreach (DataRow row in paramTable.Rows)
            {
                if (((string)row[ColGroup] == grpItem) &&
                                ((bool)row[ColGrpHeader] == false))
                {
                    // Every non-header row in the group counts as writable, including rows without
                    // rights or with a mismatch, so such a group cannot reach Checked through its
                    // rows.
                    numWriteable++;
                    if ((Form_ApplicationSetting.UserLevelWritePermission((UInt16)row[ColPermissions]) &&
                        ((CheckState)row[ColWrite] == CheckState.Checked)))
                    {
                        numChecked++;
                    }
                }
            }
            // Only the first header with this group name is updated, because each branch breaks;
            // two groups with the same name share one count.
            foreach (DataRow row in paramTable.Rows)
            {
                if (((string)row[ColGroup] == grpItem) &&
                    ((bool)row[ColGrpHeader] == true))
                {
                    if (numChecked >= numWriteable)
                    {
                        row[ColWrite] = CheckState.Checked;
                        break;
                    }
                    else
                    {
                        if (numChecked > 0)
                        {
                            row[ColWrite] = CheckState.Indeterminate;
                            break;
                        }
                        else
                        {
                            row[ColWrite] = CheckState.Unchecked;
                            break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// File selection waits for Shown, so the file dialog and any message box open over the
        /// visible form.
        /// </summary>
        private void Form_ParameterSetImport_Shown(Object sender, EventArgs e)
        {
            SelectParameterFile();
        }

        /// <summary>
        /// Select File Button Handler and File Selection
        /// </summary>
        void SelectParameterFile()
        {
            // Reset so that closing after a failed load does not return an earlier result.
            DialogResult = DialogResult.None;

            // get initial file path
            string filePath = Settings.ParameterPath;
            // May hold a full file path or only a folder, depending on whether it was last stored
            // by a load or by buttonSelectFile.
            string fileSpec = Settings.ParameterFile(settingsKey);
            bool rememberFile = Settings.ParameterImportRemember(settingsKey);

            // determine trustworthy for silent import without user selection
            parameterFileName = String.Empty;
            // A remembered path opens without a dialog only when the file still exists and
            // remember is on; if the file is gone the remember flag is cleared.
            if (!String.IsNullOrEmpty(fileSpec))
            {
                string filePath2 = fileSpec;
                // A path with an extension is taken as a file, so its folder becomes the dialog's
                // start folder.
                if (Path.HasExtension(filePath2))
                {
                    filePath2 = Path.GetDirectoryName(filePath2);
                }
                if (Directory.Exists(filePath2))
                {
                    filePath = filePath2;
                }
                if (File.Exists(fileSpec))
                {
                    if (rememberFile)
                    {
                        parameterFileName = fileSpec;
                    }
                }
                else
                {
                    checkBoxRememberFile.Checked = false;
                    Settings.ParameterImportRemember(settingsKey, false);
                }
            }

            // If the user cancels, parameterFileName stays empty and nothing below runs, so the
            // current table and importFile are kept.
            if (string.IsNullOrEmpty(parameterFileName))
            {
                OpenFileDialog openFileDialog = new OpenFileDialog
                {
                    Filter = StringTable.StringSlot1598(),
                    Title = StringTable.StringSlot1425(),
                    InitialDirectory = filePath
                };

                // open FileDialogBox
                if (openFileDialog.ShowDialog() == DialogResult.OK)
                {
                    parameterFileName = openFileDialog.FileName;
                }
            }
            if (!String.IsNullOrEmpty(parameterFileName))
            {
                // The full path is stored, so next time HasExtension is true and the dialog, if
                // shown, starts in the file's folder.
                Settings.ParameterFile(settingsKey, parameterFileName);
                labelFileName.Text = Path.GetFileName(parameterFileName);

                Logger2.Debug(StringTable.StringSlot1599() + parameterFileName);
                // Each load replaces importFile; LoadParameterList below reads only this new
                // object.
                importFile = new ParameterFile2(parameterFileName);
                string errMessage;
                // The message is logged on success too.
                if (importFile.TryLoadCurrentFile(out errMessage))
                {
                    Logger2.Debug(errMessage);

                    // run initialization
                    LoadParameterList();
                }
                else
                {
                    Logger2.Debug(StringTable.StringSlot1600() + errMessage);
                    TalmeroMessageBox.Show(StringTable.StringSlot1601() + errMessage, StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    // Closes with the result that was reset at the top of this method.
                    Close();
                }
            }
        }

        /// <summary>
        /// Rebuilds importList and paramTable in three passes: device parameters, then file values
        /// merged in by address, then one grid row per list entry. It needs importFile to be loaded
        /// first.
        /// </summary>
        void LoadParameterList()
        {
            // currGrp holds a header that has been seen but not yet added; newPar is reused to
            // keep that header's fields until it is added.
            string currGrp = null;
            string statusText = StringTable.StringSlot016();
            ParameterImport_PD16 newPar = new ParameterImport_PD16();

            //enable/disable handlers
            buttonSelectNone.Visible = false;
            // Controls are locked while the list is rebuilt; on a device name mismatch the method
            // returns before clearing, so the old rows stay shown with Import disabled.
            buttonSelectAll.Visible = false;
            buttonListDefault.Visible = false;
            buttonImport.Enabled = false;

            //check device name in file with current connected device
            if (!Devices.Instance.GetDeviceInfo(portName, busAddress).nameOrigin.Equals(importFile.DeviceName))
            {
                // Nothing is merged when the file belongs to another device type.
                TalmeroMessageBox.Show(StringTable.StringSlot1428(),
                        StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // set user level
            if ((int)Settings.UserLevel < 6)
            {
                // only informative import
                userLevelMode = 0;
            }
            else
            {
                // import with check selection
                userLevelMode = 1;
            }

            // The file info text is built in its detailed form only at user level 6 or above.
            String fileInfo = importFile.BuildFileInfoText((int)Settings.UserLevel >= 6 ? true : false);
            toolTip.SetToolTip(labelFileName, fileInfo);
            // Both collections are cleared so that a second file does not mix with the rows of the
            // first.
            paramTable.Rows.Clear();
            importList.Clear();

            foreach (Parameter dataSetPar in parameters)
            {
                // The parameter array is treated as null-terminated; ParamCount is not used as the
                // bound.
                if (dataSetPar == null) { break; }

                // The header's fields are only remembered here; the header is added later, in
                // front of the first exported parameter after it.
                if (dataSetPar.parData.DataType == DType.GroupHeadline)
                {
                    newPar.devGrpHeader = true;
                    newPar.devParIdx = dataSetPar.parData.ParIdx;
                    newPar.devParAdr = dataSetPar.parData.ParAddr;
                    newPar.devParName = dataSetPar.parData.Name;
                    newPar.devDataType = DType.GroupHeadline;
                    newPar.devAccessRights = dataSetPar.parData.AccessRights;
                    newPar.parImpCompState = ParImpCompare.OK;
                    newPar.impDefaultImport = false;

                    currGrp = dataSetPar.parData.Name;
                }
                else
                {
                    // Skip parameters that are not marked for export
                    if (dataSetPar.parData.ParAddr > 3 && (dataSetPar.parPD16_32.paramFlags & ParamFlagExported) == 0)
                    {
                        // Addresses 0 to 3 pass even without the export flag. Example: address 2
                        // with the flag clear is kept, while address 10 with the flag clear never
                        // reaches importList, so a file value for it is later only logged as
                        // unknown.
                        continue;
                    }

                    // A group header is added to the list only just before the first exported
                    // parameter after it, so a group with no exported parameters gets no row.
                    if (currGrp != null)
                    {
                        // Insert a first GroupHeader
                        var grpPar = new ParameterImport_PD16
                        {
                            devGrpHeader = newPar.devGrpHeader,
                            devParIdx = newPar.devParIdx,
                            devParAdr = newPar.devParAdr,
                            devParName = newPar.devParName,
                            devDataType = newPar.devDataType,
                            devAccessRights = newPar.devAccessRights,
                            parImpCompState = newPar.parImpCompState
                        };
                        // A copy is added so that newPar can take the fields of the next header
                        // without changing this entry.
                        try
                        {
                            // Group headers share the key space with parameters; a duplicate index
                            // throws, and only the log entry records it.
                            importList.Add(grpPar.devParIdx, grpPar);
                        }
                        catch (Exception ex)
                        {
                            Logger2.Error(StringTable.StringSlot1427() + ex.Message);
                        }
                        currGrp = null;
                    }
                    // Assign default values
                    var parImpData = new ParameterImport_PD16
                    {
                        devGrpHeader = false,
                        devParAdr = dataSetPar.parData.ParAddr,
                        devParIdx = dataSetPar.grpSelectionIdx,
                        devParName = dataSetPar.parData.Name,
                        devDataType = dataSetPar.parData.DataType,
                        devDefaultImport = ((dataSetPar.parPD16_32.paramFlags & ParamFlagExported) != 0),
                        devEnums = dataSetPar.parPD16_32.pd16Enums,
                        devParDigits = (int)dataSetPar.parPD16_32.digits,
                        parImpCompState = ParImpCompare.ONLY_DEVICE
                    };
                    // Addresses 1 to 3 get no access rights, so the user cannot select them unless
                    // the file section below grants rights.
                    switch (parImpData.devParAdr)
                    {
                        case 0x0001: // Old AKF Protocol Version
                        case 0x0002: // AKF Protocol Version
                        case 0x0003: // Revision number
                            parImpData.devDefaultImport = false;
                            parImpData.devAccessRights = 0x0000;
                            break;
                        default:
                            parImpData.devAccessRights = FullAccessRights;
                            break;
                    }
                    // The device's display text fills the Device Value column.
                    parImpData.devParValue = dataSetPar.parData.ValueString;
                    // Keyed by ParIdx even though devParIdx holds grpSelectionIdx. Unlike the
                    // header insert, this Add has no try block, so a ParIdx already in the list
                    // throws out of LoadParameterList.
                    importList.Add(dataSetPar.parData.ParIdx, parImpData);
                }
            }


            // Add Import Data
            foreach (KeyValuePair<int, ParameterFile2.ParamValue> item in importFile.ParamValues)
            {
                // Temporary holder only: its fields are copied into the matching list entries, and
                // it is never added itself.
                var parImpData = new ParameterImport_PD16
                {
                    impGrpHeader = false,
                    impParAdr = item.Key,
                    impParDigits = item.Value.Digits
                };

                switch (parImpData.impParAdr)
                {
                    case 0x0001: // Old AKF Protocol Version
                    case 0x0002: // AKF Protocol Version
                    case 0x0003: // Revision number
                        // For addresses 1 to 3, write rights are granted only when the file value
                        // has a UseCount above 1; otherwise they stay read-only.
                        if (item.Value.UseCount > 1)
                        {
                            // assign Factory Default as default
                            parImpData.impAccessRights = FullAccessRights;
                        }
                        break;
                    default:
                        parImpData.impAccessRights = FullAccessRights;
                        // assign Import File as default
                        parImpData.impDefaultImport = true;
                        break;
                }

                bool parFound = false;
                // The scan does not stop at the first hit; every list entry with the same device
                // address is merged with this file value.
                for (int i = 0; i < importList.Count; i++)
                {
                    // Matching is by address, not by key, so one pass over the whole list is made
                    // for each file value.
                    ParameterImport_PD16 dsPar = importList.Values[i];
                    if (dsPar.devParAdr == parImpData.impParAdr)
                    {
                        dsPar.impGrpHeader = parImpData.impGrpHeader;
                        dsPar.impParAdr = parImpData.impParAdr;
                        dsPar.impParDigits = parImpData.impParDigits;
                        // The write mode comes from the AKF 32-bit flag for the address, not from
                        // the data type; 16-bit parameters use a single frame.
                        dsPar.pd16Mode = (akfReader.GetProperties(parImpData.impParAdr, ParamFlag32Bit) ?
            PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT);
                        dsPar.impDataType = dsPar.devDataType;
                        dsPar.impAccessRights = parImpData.impAccessRights;
                        // Turns the raw file digits into display text for the File Value column;
                        // the first out value is discarded.
                        akfReader.Digits2Value(dsPar.impParAdr, (uint)dsPar.impParDigits, out _, out dsPar.impParValue);

                        switch (parImpData.impParAdr)
                        {
                            case 0x0001: // Old AKF Protocol Version
                            case 0x0002: // AKF Protocol Version
                            case 0x0003: // Revision number
                                // For addresses 1 to 3 the device rights take the file rights, so
                                // whether the row can be checked depends on the UseCount test
                                // above.
                                dsPar.devAccessRights = dsPar.impAccessRights;
                                break;
                            default:
                                break;
                        }
                        // Only ONLY_DEVICE entries are promoted to OK; any other mismatch state
                        // stays as it is.
                        if (dsPar.parImpCompState == ParImpCompare.ONLY_DEVICE)
                        {
                            dsPar.parImpCompState = ParImpCompare.OK;
                        }
                        parFound = true;
                    }
                }
                // A file address with no device counterpart is only logged and gets no row.
                if (parFound == false)
                {
                    //Import File contains Parameter, which is unknown to the device
                    Logger2.Debug(string.Format(StringTable.StringSlot1602(), item.Key));
                }
            }


            // Output List
            string groupName = StringTable.StringSlot016();
            // Key order decides grid order; groupName carries the name of the last header into
            // each following parameter row.
            foreach (KeyValuePair<int, ParameterImport_PD16> item in importList)
            {
                if (item.Value.devDataType == DType.GroupHeadline)
                {
                    // Each header finalizes the tri-state of the previous group before its own
                    // rows are added; the first call runs on the initial group name, and the call
                    // after the loop handles the last group.
                    UpdateGroupState(groupName);
                    groupName = item.Value.devParName;
                    // The address cell gets the StringSlot016 text, the same text GetNextState
                    // compares against, so header rows are never written.
                    paramTable.Rows.Add(new object[] {
                                CheckState.Checked,
                                StringTable.StringSlot016(),
                                groupName,
                                StringTable.StringSlot016(),
                                StringTable.StringSlot016(),
                                groupName,
                                statusText,
                                item.Value.devAccessRights,
                                item.Value.impDefaultImport,
                                item.Value.parImpCompState,
                                true});
                    // The grid row for the new table row has the same index, so its cells are
                    // styled right after Add.
                    dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColName].Style = styleGroupHeader;
                    // The value arrays hold 11 values for 12 columns, so ColDiffDigits starts
                    // empty and must be set here before any code casts it to bool.
                    dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColDiffDigits].Value = false;
                    if (userLevelMode == 0)
                    {
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColWrite].Style = styleDisabled;
                    }
                }
                else
                {
                    // The write cell starts from the file's default import flag; SelectAll after
                    // this loop can still change it.
                    paramTable.Rows.Add(new object[] {
                                item.Value.impDefaultImport,
                                item.Value.devParAdr.ToString(StringTable.StringSlot1603()),
                                (item.Value.parImpCompState==ParImpCompare.ONLY_IMPORT)?item.Value.impParName:item.Value.devParName,
                                item.Value.impParValue,
                                item.Value.devParValue,
                                groupName,
                                statusText,
                                item.Value.devAccessRights,
                                item.Value.impDefaultImport,
                                item.Value.parImpCompState,
                                false});
                    dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColDiffDigits].Value = false;
                    // A greyed cell is only painted; the click handlers enforce the same rights
                    // test.
                    if ((Form_ApplicationSetting.UserLevelWritePermission(item.Value.devAccessRights) == false) ||
                        (userLevelMode == 0))
                    {
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColWrite].Style = styleDisabled;
                    }
                    // Rows that are not OK are forced unchecked and greyed; the click and select
                    // handlers also refuse them because they test compState.
                    if (item.Value.parImpCompState != ParImpCompare.OK)
                    {
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColWrite].Value = CheckState.Unchecked;
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColWrite].Style = styleDisabled;
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Style = styleWarning;

                        switch (item.Value.parImpCompState)
                        {
                            case ParImpCompare.ONLY_DEVICE:
                                dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Value = StringTable.StringSlot1578();
                                break;
                            case ParImpCompare.ONLY_IMPORT:
                                dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Value = StringTable.StringSlot1579();
                                break;
                            case ParImpCompare.DATATYPE_ERR:
                                dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Value = StringTable.StringSlot1580();
                                break;
                            case ParImpCompare.SN_MISMATCH:
                                dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Style = styleError;
                                dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColStatus].Value = StringTable.StringSlot1581();
                                break;
                        }
                        // Skipping the rest leaves ColDiffDigits false for rows that are not OK,
                        // so they are never marked for writing.
                        continue;
                    }
                    else if (item.Value.impDefaultImport == true)
                    {
                        // Default-import rows are checked and flagged in ColDefImport for the
                        // list-default button.
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColDefImport].Value = true;
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColWrite].Value = CheckState.Checked;
                    }

                    // Rows whose file digits differ from device digits are marked in orange;
                    // ColDiffDigits marks the rows that GetNextState will actually write.
                    if (Equals(item.Value.impParDigits, item.Value.devParDigits) == false)
                    {
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColDiffDigits].Value = true;
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColFileValue].Style = styleDiff;
                        dataGridView.Rows[paramTable.Rows.Count - 1].Cells[ColDeviceValue].Style = styleDiff;
                    }
                }
            }

            // Completes the tri-state of the last group, which no later header would handle.
            UpdateGroupState(groupName);
            // SelectAll runs after the defaults are set, so every writable OK row ends up checked,
            // not just the default-import rows.
            SelectAll();

            // The form is widened to fit all visible columns; see AdjustGridWidth for the sum.
            int newWidth = AdjustGridWidth();
            ClientSize = new Size(newWidth + 40, ClientSize.Height);
            
            // Import is enabled even in view-only mode once rows exist; in that mode only default
            // and SelectAll choices decide what gets written.
            if (paramTable.Rows.Count > 0)
            {
                buttonSelectNone.Visible = (userLevelMode == 1);
                buttonSelectAll.Visible = (userLevelMode == 1);
                buttonImport.Enabled = true;
            }
        }

        /// <summary>
        /// Disabling Import at once keeps a second click from restarting the machine mid-run; the
        /// first tick, 50 ms later, runs Starting.
        /// </summary>
        private void buttonImport_Click(Object sender, EventArgs e)
        {
            buttonImport.Enabled = false;
            state = ImportState.Starting;
            timerImport.Interval = 50;
            timerImport.Enabled = true;
        }
        private void timerImport_Tick(Object sender, EventArgs e)
        {
            // Guards against re-entry: a message box or DoEvents inside a tick can let the timer
            // fire again before this tick finishes.
            if (timerBusy == true)
            {
                return;
            }
            timerBusy = true;
            // elapsedMs is a coarse timeout counter that advances by the timer interval per tick,
            // not measured time; each send resets it, so 300 means about six 50 ms ticks.
            elapsedMs += timerImport.Interval;

            // Each tick handles one step, so a send and its answer are always at least one tick
            // apart.
            switch (state)
            {
                case ImportState.Idle:
                    break;

                // Resets the counters and clears every status, so rows written in an earlier run
                // qualify again.
                case ImportState.Starting:
                    ClearStatus();
                    rxQueue.Clear();
                    importStarted = true;
                    currentRow = 0;
                    skippedCount = 0;
                    importedCount = 0;
                    // The maximum includes header rows, because GetNextState sets Value to the raw
                    // row index.
                    progressBar.Maximum = paramTable.Rows.Count;
                    progressBar.Minimum = 0;
                    progressBar.Step = 1;
                    progressBar.Value = 0;
                    progressBar.Visible = true;
                    buttonSelectNone.Enabled = false;
                    buttonSelectAll.Enabled = false;
                    buttonListDefault.Enabled = false;
                    // Close and file selection are locked so the form cannot close or reload while
                    // frames are in flight; Summarize unlocks them.
                    buttonClose.Enabled = false;
                    buttonSelectFile.Enabled = false;

                    // Addresses 1 to 3 are read from the device before any write; a NACK or five
                    // timeouts on any of them ends the import before a single parameter is
                    // written.
                    pendingReads.AddRange(new int[] { 0x0001, 0x0002, 0x0003 }); // read non-erasable parameters
                    // The retry counter is set once here for all three reads.
                    request.retryCounter = 0;
                    errorMessages.Clear();
                    state = ImportState.SendingRead;
                    break;

                // Sends the head address as a 16-bit read and waits for the answer in
                // AwaitingRead; once no reads are left, the writes start.
                case ImportState.SendingRead:
                    if (pendingReads.Count > 0)
                    {
                        // The address is narrowed to a byte for the read request.
                        request.parAdr = (byte)pendingReads[0];
                        request.mode = PD16Protocol.PD16.MODE_16BIT;
                        elapsedMs = 0;
                        mainInterface.SendReadParaValue(portName, busAddress, request.mode, request.parAdr, 300);
                        state = ImportState.AwaitingRead;
                    }
                    else
                    {
                        state = ImportState.NextRow;
                    }
                    break;
                case ImportState.AwaitingRead:
                    {
                        // ParsePD16Response pulls queued frames through the Tx handler; the cases
                        // below treat 1 as ACK, -1 as NACK and 0 as no answer yet.
                        int errCode = mainInterface.ParsePD16Response(portName, busAddress, out response, ParameterSetImportTxHandler);
                        switch (errCode)
                        {
                            case 1: // ACK
                                // Read values are only logged; they are not compared with the
                                // file.
                                Logger2.Debug(string.Format(StringTable.StringSlot1604(), response.parAdr, response.parValue));
                                // Only an ACK removes the head, so a timeout resends the same
                                // address.
                                pendingReads.RemoveAt(0); 
                                state = ImportState.SendingRead;
                                break;

                            // A NACK during the initial reads stops the import at once with no
                            // retry.
                            case -1: // NACK
                                errorMessages.Add(StringTable.StringSlot1605());
                                errorMessages.Add(StringTable.StringSlot1606());
                                state = ImportState.Summarize;
                                break;
                            case 0:
                                // Read timeout: after about 300 ms without a response the same
                                // address is sent again; the fifth timeout aborts the import with
                                // an error.
                                if (elapsedMs > 300)
                                {
                                    request.retryCounter++;
                                    // The counter is not reset between the three addresses, so
                                    // timeouts add up across them. Example: two on address 1 and
                                    // three on address 3 also make five and abort.
                                    if (request.retryCounter < 5)
                                    {
                                        Logger2.Debug(String.Format(StringTable.StringSlot1607(), request.parAdr));
                                        elapsedMs = 0;
                                        state = ImportState.SendingRead;
                                    }
                                    else
                                    {
                                        Logger2.Debug(String.Format(StringTable.StringSlot1608(), request.parAdr));
                                        errorMessages.Add(StringTable.StringSlot1605());
                                        errorMessages.Add(StringTable.StringSlot1609());
                                        state = ImportState.Summarize;

                                    }
                                }
                                break;
                        }
                    }
                    break;

                // elapsedMs is reset here; after a send in GetNextState, the write timeout counts
                // from this tick.
                case ImportState.NextRow:
                    state = GetNextState();
                    elapsedMs = 0;
                    break;

                case ImportState.AwaitingWrite:
                    {
                        int errCode = mainInterface.ParsePD16Response(portName, busAddress, out response, ParameterSetImportTxHandler);
                        switch (errCode)
                        {
                            // response.mode is set by the parser from the received frame, so the
                            // HI and LO branches follow what the device acknowledged.
                            case 1: // ACK
                                // A 32-bit value goes out in two frames: an ACK in MODE_32BIT_HI
                                // triggers the LO frame with the same address and value, and only
                                // the ACK of the second frame completes the row.
                                if (response.mode == PD16Protocol.PD16.MODE_32BIT_HI)
                                {
                                    Logger2.Debug(StringTable.StringSlot1610());
                                    request.mode = PD16Protocol.PD16.MODE_32BIT_LO;
                                    mainInterface.SendWriteParaValue(portName, busAddress, request.mode, request.parAdr, request.parValue);
                                    elapsedMs = 0;
                                }
                                else
                                {
                                    Logger2.Debug(string.Format(StringTable.StringSlot1611(), response.parAdr, response.parValue));
                                    // Replaces the sending status that GetNextState set, marking
                                    // the row as done.
                                    paramTable.Rows[currentRow][ColStatus] = StringTable.StringSlot444();
                                    state = ImportState.NextRow;
                                }
                                break;

                            // A NACK on any write ends the whole import; the remaining rows stay
                            // unwritten and keep an empty status.
                            case -1: // NACK
                                // The grid cell gets the error style, while the text goes into the
                                // table row with the same index.
                                dataGridView.Rows[currentRow].Cells[ColStatus].Style = styleError;
                                paramTable.Rows[currentRow][ColStatus] = StringTable.StringSlot1612();
                                errorMessages.Add(StringTable.StringSlot1613());
                                errorMessages.Add(StringTable.StringSlot1606());
                                state = ImportState.Summarize;
                                break;

                            case 0:
                                // Write timeout: the frame is resent on the first two timeouts,
                                // and the third aborts the whole import, not just this row.
                                if (elapsedMs > 300)
                                {
                                    // GetNextState resets the counter before the HI frame, but not
                                    // before the LO frame.
                                    request.retryCounter++;
                                    // retryCounter is shared across both frames of a 32-bit write,
                                    // so timeouts on HI and LO add up toward the limit of 3.
                                    if (request.retryCounter < 3)
                                    {
                                        Logger2.Debug(String.Format(StringTable.StringSlot1614(), request.parAdr));
                                        mainInterface.SendWriteParaValue(portName, busAddress, request.mode, request.parAdr, request.parValue);
                                        elapsedMs = 0;
                                    }
                                    else
                                    {
                                        Logger2.Debug(String.Format(StringTable.StringSlot1615(), request.parAdr));
                                        dataGridView.Rows[currentRow].Cells[ColStatus].Style = styleError;
                                        paramTable.Rows[currentRow][ColStatus] = StringTable.StringSlot1582();
                                        errorMessages.Add(StringTable.StringSlot1613());
                                        errorMessages.Add(StringTable.StringSlot1609());
                                        state = ImportState.Summarize;
                                    }
                                }
                                break;
                        }
                    }
                    break;

                // Stops the timer first, so no further tick runs while the result box is open,
                // then unlocks the controls for a new run.
                case ImportState.Summarize:
                    timerImport.Enabled = false;
                    buttonImport.Enabled = true;
                    buttonSelectNone.Enabled = true;
                    buttonSelectAll.Enabled = true;
                    buttonListDefault.Enabled = true;
                    buttonClose.Enabled = true;
                    buttonSelectFile.Enabled = true;

                    //show result message
                    if (errorMessages.Count == 0)
                    {
                        // importedCount counts sent rows and skippedCount counts checked rows with
                        // equal digits.
                        TalmeroMessageBox.Show(String.Format(StringTable.StringSlot1616(), importedCount) + Environment.NewLine +
                                            String.Format(StringTable.StringSlot1617(), skippedCount) + Environment.NewLine,
                            StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Information);
                    }
                    else
                    {
                        // Error lines are joined after the StringSlot016 text, one per line, in
                        // the order they were added.
                        string msgStr = StringTable.StringSlot016();
                        foreach (string txt in errorMessages)
                        {
                            msgStr += txt + Environment.NewLine;
                        }
                        TalmeroMessageBox.Show(msgStr, StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    }
                    progressBar.Visible = false;
                    // Idle keeps the state machine at rest until Import sets Starting again.
                    state = ImportState.Idle;
                    break;

                default:
                    // Any state outside the enum falls back to Idle.
                    state = ImportState.Idle;
                    break;
            }
            timerBusy = false;
        }

        /// <summary>
        /// Makes every row eligible again for GetNextState, which picks only rows whose status
        /// equals this text.
        /// </summary>
        void ClearStatus()
        {
            //clear all state column cells
            for (int i = 0; i < paramTable.Rows.Count; i++)
            {
                paramTable.Rows[i][ColStatus] = StringTable.StringSlot016();
            }
        }

        /// <summary>
        /// Scans from currentRow without moving past a handled row. The next call finds that row's
        /// status set and steps on. Example: for rows A (checked, digits differ), B (checked,
        /// digits equal) and C (unchecked), the first call sends A and returns AwaitingWrite. After
        /// the ACK, the next call marks B skipped. The one after that finds nothing left and
        /// returns Summarize.
        /// </summary>
        ImportState GetNextState()
        {
            // Summarize is the result when no remaining row qualifies.
            ImportState result = ImportState.Summarize;

            string checkActive = StringTable.StringSlot016();
            string fileValue = StringTable.StringSlot016();
            string checkState = StringTable.StringSlot016();
            bool restore = false;
            bool found = false;


            while (currentRow < paramTable.Rows.Count)
            {
                CheckState columnCheck = (CheckState)paramTable.Rows[currentRow][ColWrite];
                checkActive = (string)paramTable.Rows[currentRow][ColAddress];
                fileValue = (string)paramTable.Rows[currentRow][ColFileValue];
                checkState = (string)paramTable.Rows[currentRow][ColStatus];
                if (restoreAll)
                {
                    restore = true;
                }
                else
                {
                    // Unless restoreAll is set, a checked row is written only when file digits
                    // differ from device digits; checked rows with equal digits are counted as
                    // skipped and never sent.
                    restore = (bool)paramTable.Rows[currentRow][ColDiffDigits];
                }
                // Progress follows the scan, so it moves over header and unchecked rows as well.
                progressBar.Value = currentRow;
                // A row qualifies only if it is checked, has an address (group headers have an
                // empty one) and an empty status; ClearStatus at start makes every row eligible
                // once, and rows given a status are never picked again in this run.
                if ((columnCheck == CheckState.Checked) &&
                    (checkActive != StringTable.StringSlot016()) &&
                    (checkState == StringTable.StringSlot016()))
                {
                    // parameter should be checked, is available for writing, should be written
                    found = true;
                    break;
                }
                currentRow++;
            }
            if (found)
            {
                // The grid is scrolled before the send, so the row being written is shown.
                ScrollToRow(currentRow);
                if (restore)
                {
                    request.retryCounter = 0;
                    // Each row starts with a fresh retry count.
                    checkState = WriteParameter(checkActive, fileValue);
                    if (checkState == StringTable.StringSlot444())
                    {
                        dataGridView.Rows[currentRow].Cells[ColStatus].Style = styleOk;
                        paramTable.Rows[currentRow][ColStatus] = StringTable.StringSlot1587();
                        // importedCount grows when the write request is sent, not when it is
                        // acknowledged, so a write that later fails with NACK or timeout is still
                        // counted.
                        importedCount++;
                        result = ImportState.AwaitingWrite;
                    }
                    else
                    {
                        // An error here, a missing entry or an unsupported type, marks only this
                        // row and the run continues with the next one; a NACK or timeout on a send
                        // stops the whole run.
                        dataGridView.Rows[currentRow].Cells[ColStatus].Style = styleError;
                        paramTable.Rows[currentRow][ColStatus] = checkState;
                        result = ImportState.NextRow;
                    }
                }
                else
                {
                    // A skipped row gets the OK style and counts toward skippedCount, not toward
                    // importedCount.
                    dataGridView.Rows[currentRow].Cells[ColStatus].Style = styleOk;
                    paramTable.Rows[currentRow][ColStatus] = StringTable.StringSlot1586();
                    skippedCount++;
                    result = ImportState.NextRow;
                }
            }
            else
            {
                // Logged once when the scan runs past the last row.
                Logger2.Debug(StringTable.StringSlot1446());
                result = ImportState.Summarize;
            }
            return result;
        }

        /// <summary>
        /// Scrolls so that index plus 2, capped at RowCount, is the end of the displayed rows.
        /// Example: 50 rows, 10 fully displayed and row 20 give index 22, so the first displayed
        /// row becomes 12; for rows near the top the grid goes back to row 0.
        /// </summary>
        void ScrollToRow(int nextSM_idx)
        {
            // Keeps two rows below the current row visible; the index is clamped to RowCount
            // before the scroll offset is computed.
            nextSM_idx += 2;

            if (nextSM_idx > dataGridView.RowCount)
            {
                nextSM_idx = dataGridView.RowCount;
            }
            // DisplayedRowCount(false) counts only fully visible rows, which is the window size
            // used for the offset.
            if (nextSM_idx > dataGridView.DisplayedRowCount(false))
            {
                dataGridView.FirstDisplayedScrollingRowIndex = nextSM_idx - dataGridView.DisplayedRowCount(false);
            }
            else
            {
                dataGridView.FirstDisplayedScrollingRowIndex = 0;
            }
        }

        /// <summary>
        /// Looks up the row's address among the file entries and sends a single write frame. The
        /// returned text equals StringSlot444 when a frame was sent; any other text is an error
        /// status for the row.
        /// </summary>
        string WriteParameter(string par, string val)
        {
            // adr keeps 0 if the parse throws.
            int adr=0;
            string rsp = StringTable.StringSlot016();
            ParameterImport_PD16 dsPar = null;
            {
                // Clears the previous answer before a new frame is sent.
                response = null;
                try
                {
                    // The grid shows the address in the format given by StringSlot1603, but it is
                    // parsed here as decimal; text that cannot be parsed as decimal returns the
                    // error status.
                    adr = Convert.ToUInt16(par, 10);
                    // Takes the first entry in key order whose file address matches; entries whose
                    // impParAdr was never set in the merge do not match a listed address.
                    foreach (KeyValuePair<int, ParameterImport_PD16> item in importList)
                    {
                        if (item.Value.impParAdr == adr)
                        {
                            dsPar = item.Value;
                            break;
                        }
                    }
                }
                catch
                {
                    // A parse failure returns the same text as an address not found among the file
                    // entries.
                    return StringTable.StringSlot1588();
                }

                if (dsPar != null)
                {
                    rsp = StringTable.StringSlot444();
                    // Only U32, I32, F32 and Enum values are sent; any other data type returns
                    // StringSlot1447 without sending, and GetNextState shows it as the row's
                    // error.
                    switch (dsPar.devDataType)
                    {
                        // A header reached this way returns success without sending anything.
                        case DType.GroupHeadline:
                            break;

                        case DType.U32:
                        case DType.I32:
                        case DType.F32:
                        case DType.Enum:
                            request.parAdr = (UInt16)dsPar.impParAdr;
                            // The raw file digits are sent, not the converted display value.
                            request.parValue = (UInt32)dsPar.impParDigits;
                            // The mode was chosen during the merge from the AKF flag; a HI mode
                            // here makes AwaitingWrite send the LO frame after the first ACK.
                            request.mode = dsPar.pd16Mode;
                            Logger2.Debug(string.Format(StringTable.StringSlot1618(), request.parAdr, request.parValue));
                            mainInterface.SendWriteParaValue(portName, busAddress, request.mode, request.parAdr, request.parValue);
                            break;

                        default:
                            rsp = StringTable.StringSlot1447();
                            break;

                    }
                }
                else
                {
                    rsp = StringTable.StringSlot1588();
                }
            }
            return rsp;
        }

        /// <summary>
        /// Adds the widths of the visible columns to 1, sets the grid 20 wider, and returns the
        /// sum. Example: visible widths 40, 60, 200, 80, 80 and 100 give 561, a grid of 581 and a
        /// client width of 601.
        /// </summary>
        int AdjustGridWidth()
        {
            int newWidth = 1;
            for (int i = 0; i < dataGridView.Columns.Count; i++)
            {
                if (dataGridView.Columns[i].Visible == true)
                {
                    newWidth += dataGridView.Columns[i].Width;
                }
            }

            dataGridView.Width = newWidth + 20;
            return newWidth;
        }

        /// <summary>
        /// Received frames are only queued here; ParsePD16Response takes them from the queue
        /// through the Tx handler during the timer ticks.
        /// </summary>
        public void ParameterSetImportRxHandler(String comPort, MsgData msgData)
        {
            // Only queues the frame; all parsing happens later in the timer tick through the Tx
            // handler.
            rxQueue.Enqueue(msgData);
        }

        /// <summary>
        /// Given to ParsePD16Response as its frame source; null means no frame is waiting, which
        /// the parser reports as 0.
        /// </summary>
        MsgData ParameterSetImportTxHandler(String comPort)
        {
            return DequeueMessage();
        }

        MsgData DequeueMessage()
        {
            // Returns frames in the order they were received.
            if (rxQueue.Count > 0)
            {
                return rxQueue.Dequeue();
            }
            return null;
        }

        /// <summary>
        /// Saves the flag right away under the device's settings key; SelectParameterFile reads it
        /// on the next load.
        /// </summary>
        private void checkBoxRememberFile_CheckedChanged(Object sender, EventArgs e)
        {
            Settings.ParameterImportRemember(settingsKey, checkBoxRememberFile.Checked);
        }

        /// <summary>
        /// Also runs when the form closes after a failed file load, so the port taken in the
        /// constructor is released on every close.
        /// </summary>
        private void Form_ParameterSetImport_PD16_FormClosed(Object sender, FormClosedEventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1619());
            // Releases the port registration taken in the constructor so the handler stops
            // receiving frames.
            comManager.ReleasePort(portName, ParameterSetImportRxHandler);
            // Drops any frames still queued so they are not kept after the form closes.
            rxQueue.Clear();
        }

        //-----------------------------------------------------------------------------
        //  Form Basics
        //-----------------------------------------------------------------------------

        protected override void Dispose(Boolean disposing)
        {
            // Disposes the component container, which owns timerImport, and then the form itself.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Creates the controls, lays them out in a six-column, three-row table, and attaches the
        /// handlers for the grid, buttons, timer, checkbox, Shown and FormClosed. The grid's
        /// DisplayedCells sizing set here is replaced by AllCells in the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.dataGridView = new System.Windows.Forms.DataGridView();
            this.buttonSelectNone = new System.Windows.Forms.Button();
            this.buttonSelectAll = new System.Windows.Forms.Button();
            this.buttonImport = new System.Windows.Forms.Button();
            this.timerImport = new System.Windows.Forms.Timer(this.components);
            this.buttonClose = new System.Windows.Forms.Button();
            this.labelFileName = new System.Windows.Forms.Label();
            this.buttonSelectFile = new System.Windows.Forms.Button();
            this.buttonListDefault = new System.Windows.Forms.Button();
            this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.checkBoxRememberFile = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).BeginInit();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            this.dataGridView.AllowUserToAddRows = false;
            this.dataGridView.AllowUserToDeleteRows = false;
            this.dataGridView.AllowUserToResizeRows = false;
            this.dataGridView.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.dataGridView.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.DisplayedCells;
            this.dataGridView.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.tableLayoutPanel.SetColumnSpan(this.dataGridView, 6);
            this.dataGridView.Location = new System.Drawing.Point(3, 48);
            this.dataGridView.MultiSelect = false;
            this.dataGridView.Name = StringTable.StringSlot1591();
            this.dataGridView.Size = new System.Drawing.Size(658, 350);
            this.dataGridView.TabIndex = 0;
            this.dataGridView.CellMouseUp += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dataGridView_CellMouseUp);
            this.buttonSelectNone.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectNone.Location = new System.Drawing.Point(113, 404);
            this.buttonSelectNone.Name = StringTable.StringSlot1543();
            this.buttonSelectNone.Size = new System.Drawing.Size(104, 34);
            this.buttonSelectNone.TabIndex = 6;
            this.buttonSelectNone.Text = StringTable.StringSlot1544();
            this.buttonSelectNone.UseVisualStyleBackColor = true;
            this.buttonSelectNone.Click += new System.EventHandler(this.buttonSelectNone_Click);
            this.buttonSelectAll.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonSelectAll.Location = new System.Drawing.Point(3, 404);
            this.buttonSelectAll.Name = StringTable.StringSlot1541();
            this.buttonSelectAll.Size = new System.Drawing.Size(104, 34);
            this.buttonSelectAll.TabIndex = 5;
            this.buttonSelectAll.Text = StringTable.StringSlot1542();
            this.buttonSelectAll.UseVisualStyleBackColor = true;
            this.buttonSelectAll.Click += new System.EventHandler(this.buttonSelectAll_Click);
            this.buttonImport.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonImport.Location = new System.Drawing.Point(443, 404);
            this.buttonImport.Name = StringTable.StringSlot1464();
            this.buttonImport.Size = new System.Drawing.Size(104, 34);
            this.buttonImport.TabIndex = 4;
            this.buttonImport.Text = StringTable.StringSlot1465();
            this.buttonImport.TextImageRelation = System.Windows.Forms.TextImageRelation.TextBeforeImage;
            this.buttonImport.UseVisualStyleBackColor = true;
            this.buttonImport.Click += new System.EventHandler(this.buttonImport_Click);
            this.timerImport.Interval = 50;
            this.timerImport.Tick += new System.EventHandler(this.timerImport_Tick);
            this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonClose.Location = new System.Drawing.Point(553, 404);
            this.buttonClose.Name = StringTable.StringSlot1592();
            this.buttonClose.Size = new System.Drawing.Size(108, 34);
            this.buttonClose.TabIndex = 7;
            this.buttonClose.Text = StringTable.StringSlot162();
            this.buttonClose.UseVisualStyleBackColor = true;
            this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
            this.labelFileName.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.SetColumnSpan(this.labelFileName, 2);
            this.labelFileName.Location = new System.Drawing.Point(223, 3);
            this.labelFileName.Margin = new System.Windows.Forms.Padding(3);
            this.labelFileName.Name = StringTable.StringSlot1466();
            this.labelFileName.Size = new System.Drawing.Size(214, 39);
            this.labelFileName.TabIndex = 8;
            this.labelFileName.Text = StringTable.StringSlot1467();
            this.labelFileName.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            this.buttonSelectFile.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tableLayoutPanel.SetColumnSpan(this.buttonSelectFile, 2);
            this.buttonSelectFile.Location = new System.Drawing.Point(3, 3);
            this.buttonSelectFile.Name = StringTable.StringSlot1468();
            this.buttonSelectFile.Size = new System.Drawing.Size(214, 39);
            this.buttonSelectFile.TabIndex = 9;
            this.buttonSelectFile.Text = StringTable.StringSlot1469();
            this.buttonSelectFile.UseVisualStyleBackColor = true;
            this.buttonSelectFile.Click += new System.EventHandler(this.buttonSelectFile_Click);
            this.buttonListDefault.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.buttonListDefault.Location = new System.Drawing.Point(223, 404);
            this.buttonListDefault.Name = StringTable.StringSlot1545();
            this.buttonListDefault.Size = new System.Drawing.Size(104, 34);
            this.buttonListDefault.TabIndex = 6;
            this.buttonListDefault.Text = StringTable.StringSlot1546();
            this.buttonListDefault.UseVisualStyleBackColor = true;
            this.buttonListDefault.Click += new System.EventHandler(this.buttonListDefault_Click);
            this.tableLayoutPanel.ColumnCount = 6;
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel.Controls.Add(this.buttonSelectFile, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.buttonImport, 4, 2);
            this.tableLayoutPanel.Controls.Add(this.buttonClose, 5, 2);
            this.tableLayoutPanel.Controls.Add(this.buttonListDefault, 2, 2);
            this.tableLayoutPanel.Controls.Add(this.buttonSelectNone, 1, 2);
            this.tableLayoutPanel.Controls.Add(this.buttonSelectAll, 0, 2);
            this.tableLayoutPanel.Controls.Add(this.labelFileName, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.dataGridView, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.progressBar, 5, 0);
            this.tableLayoutPanel.Controls.Add(this.checkBoxRememberFile, 4, 0);
            this.tableLayoutPanel.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel.MinimumSize = new System.Drawing.Size(664, 441);
            this.tableLayoutPanel.Name = StringTable.StringSlot003();
            this.tableLayoutPanel.RowCount = 3;
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 10.26895F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 80.92909F));
            this.tableLayoutPanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 9.046454F));
            this.tableLayoutPanel.Size = new System.Drawing.Size(664, 441);
            this.tableLayoutPanel.TabIndex = 10;
            this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.progressBar.Location = new System.Drawing.Point(553, 11);
            this.progressBar.Name = StringTable.StringSlot1475();
            this.progressBar.Size = new System.Drawing.Size(108, 23);
            this.progressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
            this.progressBar.TabIndex = 10;
            this.progressBar.Visible = false;
            this.checkBoxRememberFile.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right)));
            this.checkBoxRememberFile.AutoSize = true;
            this.checkBoxRememberFile.Location = new System.Drawing.Point(443, 14);
            this.checkBoxRememberFile.Name = StringTable.StringSlot1593();
            this.checkBoxRememberFile.Size = new System.Drawing.Size(104, 17);
            this.checkBoxRememberFile.TabIndex = 11;
            this.checkBoxRememberFile.Text = StringTable.StringSlot1594();
            this.checkBoxRememberFile.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.checkBoxRememberFile.UseVisualStyleBackColor = true;
            this.checkBoxRememberFile.CheckedChanged += new System.EventHandler(this.checkBoxRememberFile_CheckedChanged);
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            this.ClientSize = new System.Drawing.Size(664, 441);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = StringTable.StringSlot1620();
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1425();
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Form_ParameterSetImport_PD16_FormClosed);
            this.Shown += new System.EventHandler(this.Form_ParameterSetImport_Shown);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView)).EndInit();
            this.tableLayoutPanel.ResumeLayout(false);
            this.tableLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
