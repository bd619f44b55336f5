/*
 * Drives one device panel over a serial link. A background thread runs CallRx on the UI thread
 * every few milliseconds. CallRx walks a PollState machine that asks the device for its protocol
 * version, name, parameter and enum counts, string length, enum texts and parameter properties,
 * and builds one table per parameter group as the properties arrive. After that the same method
 * polls cyclic values, handles write replies, and pushes values into the group tables and into the
 * watch pages kept by Update_WatchWindow. Replies are queued under q_LockThis by
 * DevicePanelRxHandler and pulled by the rxNextData readers handed to every protocol call. User
 * edits flow from control handlers into parData and out through WriteParaValue, which pauses
 * cyclic reads until the write reply arrives, and setting do_State_message makes the next tick
 * dispose everything and read the whole list again from Idle.
 */
using App;
using QuestPDF.Fluent;
using QuestPDF.Helpers;
using QuestPDF.Infrastructure;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace CYBERA
{
    public partial class Form_DevicePanel_TALMERO : Form_DevicePanel_Base
    {
        /// <summary>
        /// Header form that holds the function buttons: AddFormControls adds buttons to it,
        /// ModifyFctButton enables or disables them all, and its Owner becomes this panel's Owner
        /// in the constructor.
        /// </summary>
        private Form_DevicePanel_Header parentHeader;

        // Port
        private string comPort;
        /// <summary>
        /// Device address on the port. It goes with comPort into every protocol call and is part of
        /// windowName, so two panels on one port are told apart only by it and by name.
        /// </summary>
        private byte adr;

        // Device Info
        private string name;

        // Protocol
        private TalmeroProtocol protocol;
        /// <summary>
        /// Error text chosen by the state that gave up. The Failed state shows it unless it equals
        /// errCyclicUpdate, so it must be assigned before taskRx is switched to PollState.Failed.
        /// </summary>
        private string sRetVal;
        private DeviceData deviceData = null;
        /// <summary>
        /// Reported by GetStatus. In this class it is assigned only CLOSE (app or device closing,
        /// or an incompatible protocol) and TIMEOUT (the Failed state); until then it keeps its
        /// default value.
        /// </summary>
        private DeviceState deviceState;

        // Window name
        private string windowName;

        // Cyclic update errors
        private int cyclicErrorCounter;

        // Protool
        private int protoVer;

        // Device status
        private byte deviceStatus;

        // Group selection
        private int GroupSelectionIndex;

        // Nr of parameters
        private int nrOfParameters;

        // Nr of enums
        private int nrOfEnums;

        // Max para string length
        private int maxParaStringLength;

        /// <summary>
        /// Gate for sending a new cyclic read request in Polling. The export and import handlers
        /// clear it while their dialogs run, and the Started state sets it again after each list
        /// read.
        /// </summary>
        private bool do_cyclicUpdate;
        /// <summary>
        /// Request for a full reload. CallRx checks it before anything else on each tick and sends
        /// the machine back to Idle. A refresh-mode 0x01 reply and a successful import set it.
        /// </summary>
        private bool do_State_message;

        // Main timer
        private Thread mainTimerThread;
        /// <summary>
        /// Loop condition of MAIN_TIMER. FormClosing clears it, so the thread leaves its loop after
        /// its current sleep.
        /// </summary>
        private bool do_MAIN_TIMER_TICK;

        // Rx  
        private PollState taskRx;
        /// <summary>
        /// Index of the last group table created during the property read. It is -1 while no group
        /// exists, and each visible headline or the implicit General group increments it before it
        /// is used as an index into TableLayoutPanel_Control, so it must stay below 50.
        /// </summary>
        private int GroupBoxIndex;

        #region CONSTANTS
        /// <summary>
        /// Sleep between CallRx invocations in MAIN_TIMER, in milliseconds as Thread.Sleep takes
        /// it. Each state step costs at least one such tick, so one request and its reply take at
        /// least two ticks.
        /// </summary>
        public const int MAIN_TIMER_INTERVAL_INIT = 10;
        /// <summary>
        /// Delay armed on taskCyclicUpdate when Polling starts. Later re-arms in Polling pass the
        /// literal 200, so changing this constant alone changes only the first delay after a list
        /// read.
        /// </summary>
        public const int CYCLICUPDATE_INTERVAL = 200;
        #endregion

        /// <summary>
        /// States of the CallRx machine. Each Request state sends one request, arms taskTimeout and
        /// moves to its Await state on the same tick. Each Await state advances on a reply, ends in
        /// Finished on -1, and goes to Failed once its timeout is over. Ready builds the UI,
        /// Started arms the cyclic timer, and Polling runs until a failure or a reload. Idle has
        /// the value 0, so a new form starts there.
        /// </summary>
        private enum PollState : int
        {
            Idle = 0,
            RequestVersion,
            AwaitVersion,
            RequestDeviceName,
            AwaitDeviceName,
            RequestParaCount,
            AwaitParaCount,
            RequestEnumCount,
            AwaitEnumCount,
            RequestStringLength,
            AwaitStringLength,
            RequestEnumStrings,
            AwaitEnumStrings,
            RequestParaProperties,
            AwaitParaProperties,
            Ready,
            Started,
            Polling,
            Failed,
            Finished
        }

        // outsourced UI controls
        private Form_DataRec formDataRec_Ref = null;
        /// <summary>
        /// Remembers across a reload whether the data recorder form was open. CloseOtherForms sets
        /// it when it closes the form at Idle, and ReopenOtherForms reopens the form at Ready when
        /// it is set.
        /// </summary>
        private bool reopenDataRec;

        // Error messages
        private readonly string errProtocolVersion = RM.GetString(RES_MIR.err_1);
        private readonly string errDeviceInfo = RM.GetString(RES_MIR.err_2);
        private readonly string errParaCount = RM.GetString(RES_MIR.err_3);
        private readonly string errEnumCount = RM.GetString(RES_MIR.err_4);
        private readonly string errMaxParaStringLength = RM.GetString(RES_MIR.err_5);
        private readonly string errEnumString = RM.GetString(RES_MIR.err_6);
        private readonly string errParaProperties = RM.GetString(RES_MIR.err_7);
        private readonly string errWriteParaValue = RM.GetString(RES_MIR.err_12);
        private readonly string errCyclicUpdate = RM.GetString(RES_MIR.err_15);

        #region Member Variablen
        /// <summary>
        /// All enum texts of the device in the order they were received. A parameter's EnumValues
        /// hold indices into this list. ClearAllControlMained swaps in a new list, and the enum
        /// read clears and refills it from index 0.
        /// </summary>
        private List<string> enumList = new List<string> { };
        /// <summary>
        /// Running index, first of the next enum text to request and then, reset to 0, of the next
        /// parameter to request. Ready resets it again once the list is complete.
        /// </summary>
        private int rxEnumIndex = 0;
        // Rx Message Queue
        private Queue<MsgData> MsgDataQueue = new Queue<MsgData>();
        /// <summary>
        /// Shared port manager. The constructor registers DevicePanelRxHandler with it, and
        /// FormClosing releases the same handler.
        /// </summary>
        private ComManager cm = ComManager.Instance;
        /// <summary>
        /// Cyclic parameters keyed by ParAddr, filled as their controls are created. The watch
        /// pages look values up here, and UpdateWatchList replaces an existing entry after each
        /// cyclic read.
        /// </summary>
        private SortedList<int, Parameter> watchList = new SortedList<int, Parameter>();

        #endregion

        #region MyRegion

        // UI Controls for TALMERO
        private TableLayoutPanel[] TableLayoutPanel_Control = new TableLayoutPanel[50];

        // to change text we need a array of references to the label. No need to dispose this memory until form is closed.
        private Label[] Label_ControlAdr = new Label[500];
        private Label[] Label_ControlName = new Label[500];
        private Label[] Label_ValueUnit = new Label[500];
        // to change text we need a array of references to the textbox. No need to dispose this memory until form is closed.
        private TextBox[] TextBox_Control = new TextBox[500];
        // to change list index we need a array of references to the dropdown. No need to dispose this memory until form is closed.
        private ComboBox[] ComboBox_Control = new ComboBox[500];
        // to change CheckBox we need a array of references to the dropdown. No need to dispose this memory until form is closed.
        private CheckBox[] CheckBox_Control = new CheckBox[500];
        // to change text in button we need a array of references to the dropdown. No need to dispose this memory until form is closed.
        private Button[] Button_Control = new Button[500];
        // Array for Tool Tip
        private ToolTip[] Button_ToolTip = new ToolTip[500];

        /// <summary>
        /// Parameter records in the order the device delivered them; the position equals
        /// rxEnumIndex at read time. Control Tags hold ParIdx, and the handlers use it to index
        /// both this array and the control arrays, so those paths rely on ParIdx matching the
        /// position. The capacity of 500 bounds both.
        /// </summary>
        private Parameter[] parData = new Parameter[500];

        #endregion

        /// <summary>
        /// Guards MsgDataQueue. It is taken when DevicePanelRxHandler enqueues, when rxNextData
        /// dequeues, and when the export and import handlers clear the queue.
        /// </summary>
        private readonly object q_LockThis = new object();

        /// <summary>
        /// Whether the most recent headline was visible. While it is false, each following
        /// parameter loses viewPermission, so it gets no control and is skipped by cyclic updates
        /// and AddEvents_for_Controls.
        /// </summary>
        private bool enableParaHeadline = true;
        /// <summary>
        /// Times the list read. It is started in Idle and again before the enum texts, and its
        /// Elapsed value is logged after the enums and at Ready.
        /// </summary>
        private Stopwatch listReadingTime = new Stopwatch();
        /// <summary>
        /// Delay before the next cyclic read request in Polling. It is disabled while a read or a
        /// write is outstanding.
        /// </summary>
        private TimeoutClass taskCyclicUpdate = new TimeoutClass();
        /// <summary>
        /// Reply limit for whichever request is outstanding. Every Request state sets it, and
        /// cyclic reads set it too. In Polling, a running value means a cyclic reply is being
        /// awaited.
        /// </summary>
        private TimeoutClass taskTimeout = new TimeoutClass();
        /// <summary>
        /// Armed by wait4nextTransmit while a write reply is awaited. While it runs it takes
        /// priority over all cyclic traffic in Polling.
        /// </summary>
        private TimeoutClass taskWritePara = new TimeoutClass();

        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="parent">Parent</param>
        /// <param name="dd">Device data</param>
        public Form_DevicePanel_TALMERO(Form_DevicePanel_Header parent, DeviceData dd)
        {
            // The designer controls are created first, because every later step here uses
            // tableLayoutPanel1 or listBox_Selection_Group.
            InitializeComponent();

            parentHeader = parent;
            Owner = parentHeader.Owner;

            // Port
            deviceData = dd;
            comPort = dd.comPort;
            adr = dd.adr;

            // Device Info
            name = dd.name;

            // Protocol
            protocol = new TalmeroProtocol();
            // Opens or joins the port and registers DevicePanelRxHandler, so replies can queue in
            // MsgDataQueue even before the thread runs. Only rxNextData drains that queue.
            cm.ConnectPort(comPort, dd.protocolType, DevicePanelRxHandler, 0, Parity.None);

            // Key for the stored bounds, group and watch pages and part of the thread name. The
            // three parts are joined with no separator, so COM3, 5 and Pump give COM35Pump.
            this.windowName = string.Join("", new string[] { comPort, adr.ToString(), name });
            Settings.Bounds(WndType.Device, this.windowName, this.DesktopBounds, this.WindowState);

            // Group Selection
            GroupSelectionIndex = Settings.ParGroup(this.windowName);

            // The title also prefixes the caption of the Failed message box and is logged on open
            // and close.
            this.Text = RM.GetString("WindowHead_Model_D") + comPort + RM.GetString("WindowHead_Model_ADR") + adr.ToString() + RM.GetString("WindowHead_Model_Name") + name;
            Logger2.Info(RM.GetString("K_14") + this.Text);

            // Reasserts the fixed 200-wide first column that holds the group list.
            this.tableLayoutPanel1.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, 200);

            // The thread is only created here. The form's Shown event starts it through
            // MAIN_TIMER_TICK, so polling begins once the window exists. IsBackground lets the
            // process end even while the loop still runs.
            do_MAIN_TIMER_TICK = true;
            mainTimerThread = new Thread(MAIN_TIMER)
            {
                Name = RM.GetString("Thread_Device") + this.windowName,
                IsBackground = true
            };
        }

        /// <summary>
        /// Shown handler. Shown is raised once per form, which keeps Thread.Start from being called
        /// a second time on the same thread.
        /// </summary>
        private void MAIN_TIMER_TICK(object sender, EventArgs e)
        {
            mainTimerThread.Start();
        }

        /// <summary>
        /// Returns the settings key built in the constructor.
        /// </summary>
        public override string GetWindowName()
        {
            return this.windowName;
        }

        /// <summary>
        /// Only logs the request and the mode; it changes nothing in the panel.
        /// </summary>
        public override void SetForeground(bool mode)
        {
            Logger2.Debug(string.Format(RM.GetString("K_17"), this.windowName, mode));
        }

        /// <summary>
        /// Returns CLOSE or TIMEOUT once the poll machine has ended, otherwise the field's default.
        /// </summary>
        public override DeviceState GetStatus()
        {
            return deviceState;
        }

        /// <summary>
        /// Background loop that marshals CallRx onto the UI thread with a blocking Invoke. Because
        /// of this, every state step and every control access runs on the UI thread, and steps
        /// never overlap. Ticks are skipped until the table's handle exists. Any exception from
        /// Invoke, including one thrown inside CallRx, is swallowed so the loop keeps ticking, with
        /// MAIN_TIMER_INTERVAL_INIT between ticks.
        /// </summary>
        private void MAIN_TIMER()
        {
            Logger2.Verbose(string.Format(RM.GetString("K_15"), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));

            while (do_MAIN_TIMER_TICK == true)
            {
                if (tableLayoutPanel1.IsHandleCreated == true)
                {
                    try
                    {
                        this.Invoke(new MethodInvoker(CallRx));
                    }
                    catch { }
                }
                Thread.Sleep(MAIN_TIMER_INTERVAL_INIT);
            }
            // Logged once the loop ends after FormClosing cleared do_MAIN_TIMER_TICK.
            Logger2.Verbose(string.Format(RM.GetString("K_43"), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Adds the function buttons to the header after each completed list read. Bit 0x08 of
        /// deviceData.state gates the scope button. Admins also get the PDF export and the
        /// export-with-dialog buttons. The export buttons share handlers and are told apart by
        /// their text. Finally all function buttons are enabled again, after ClearAllControlMained
        /// disabled them at Idle.
        /// </summary>
        private void AddFormControls()
        {
            if ((deviceData.state & 0x08) > 0)
            {
                Button panelButton1 = new Button() { Text = RM.GetString("Scope_title"), Tag = FCT_MODE.SCOPE };
                // The scope button's Click takes the EventHandler overload of rxNextData, which
                // opens or focuses the data recorder rather than reading the queue.
                panelButton1.Click += rxNextData;
                parentHeader.AddFctControl(FCT_MODE.SCOPE, panelButton1);
            }

            if (Settings.UserLevel >= UserLevels.Admin)
            {
                Button panelButtonPdfExportForAllDevices = new Button() { Text = RM.GetString("Param_Set_Export_All_Def_for_PDF"), Tag = FCT_MODE.PARAMETER_PDF_EXPORT, UseVisualStyleBackColor = true };
                panelButtonPdfExportForAllDevices.Click += OpenParametersPdfExport;
                parentHeader.AddFctControl(FCT_MODE.PARAMETER_PDF_EXPORT, panelButtonPdfExportForAllDevices);

                // The variable is reused for the second admin button. This one shares
                // OpenAllParametersExport with the plain export button, and that handler tells
                // them apart by their text.
                panelButtonPdfExportForAllDevices = new Button() { Text = RM.GetString("Param_Set_Export_All_Def"), Tag = FCT_MODE.PARAMETER_DEV_EXPORT, UseVisualStyleBackColor = true };
                panelButtonPdfExportForAllDevices.Click += OpenAllParametersExport;
                parentHeader.AddFctControl(FCT_MODE.PARAMETER_DEV_EXPORT, panelButtonPdfExportForAllDevices);
            }

            Button panelButton4Export = new Button() { Text = RM.GetString("Param_Set_Export"), Tag = FCT_MODE.PARAMETER_EXPORT };
            panelButton4Export.Click += OpenAllParametersExport;
            parentHeader.AddFctControl(FCT_MODE.PARAMETER_EXPORT, panelButton4Export);

            Button panelButton6Import = new Button() { Text = RM.GetString("Param_Set_Import"), Tag = FCT_MODE.PARAMETER_IMPORT };
            panelButton6Import.Click += OpenParametersImport;
            parentHeader.AddFctControl(FCT_MODE.PARAMETER_IMPORT, panelButton6Import);

            parentHeader.ModifyFctButton(FCT_MODE.ALL_CTRLS, true, RM.GetString("para_func_ation_standard"));
        }

        /// <summary>
        /// Tears down everything the list read built. It disposes every control and tooltip in the
        /// arrays, zeroes the counts, swaps in a fresh enumList and empties the group list. It also
        /// closes the data recorder and remembers to reopen it, drops the watch pages and disables
        /// the header buttons. It runs at Idle before each read and from FormClosing.
        /// </summary>
        private void ClearAllControlMained()
        {
            for (int i = 0; i < this.TableLayoutPanel_Control.Length; i++)
            {
                if (this.TableLayoutPanel_Control[i] != null)
                    this.TableLayoutPanel_Control[i].Dispose();
            }

            for (int i = 0; i < this.Label_ControlAdr.Length; i++)
            {
                if (this.Label_ControlAdr[i] != null)
                    this.Label_ControlAdr[i].Dispose();
            }

            for (int i = 0; i < this.Label_ControlName.Length; i++)
            {
                if (this.Label_ControlName[i] != null)
                    this.Label_ControlName[i].Dispose();
            }

            for (int i = 0; i < this.Label_ValueUnit.Length; i++)
            {
                if (this.Label_ValueUnit[i] != null)
                    this.Label_ValueUnit[i].Dispose();
            }

            for (int i = 0; i < this.TextBox_Control.Length; i++)
            {
                if (this.TextBox_Control[i] != null)
                    this.TextBox_Control[i].Dispose();
            }

            for (int i = 0; i < this.ComboBox_Control.Length; i++)
            {
                if (this.ComboBox_Control[i] != null)
                    this.ComboBox_Control[i].Dispose();
            }

            for (int i = 0; i < this.CheckBox_Control.Length; i++)
            {
                if (this.CheckBox_Control[i] != null)
                    this.CheckBox_Control[i].Dispose();
            }

            for (int i = 0; i < this.Button_Control.Length; i++)
            {
                if (this.Button_Control[i] != null)
                    this.Button_Control[i].Dispose();
            }

            for (int i = 0; i < this.Button_ToolTip.Length; i++)
            {
                if (this.Button_ToolTip[i] != null)
                    this.Button_ToolTip[i].Dispose();
            }

            // With the counts at zero, the loops over nrOfParameters see no parameters until the
            // next read sets them again.
            this.nrOfParameters = 0;
            this.nrOfEnums = 0;
            this.enumList = new List<String>();
            this.maxParaStringLength = 0;
            this.listBox_Selection_Group.Items.Clear();

            // Closing the recorder here sets reopenDataRec, which ReopenOtherForms uses at Ready
            // to bring it back.
            CloseOtherForms();
            // Clear_WatchWindow sets watchWindow to null, so the next Update_WatchWindow reloads
            // the pages from Settings and rebuilds every page from the new parameters.
            Clear_WatchWindow();

            parentHeader.ModifyFctButton(FCT_MODE.ALL_CTRLS, false, RM.GetString("para_func_ation_disable"));
        }

        /// <summary>
        /// One step of the poll machine, run on the UI thread each tick. Each call handles only the
        /// current taskRx state. An Await state whose receive call has nothing yet simply returns
        /// and tries again on the next tick.
        /// </summary>
        private void CallRx()
        {
            string m_s_Name;
            string descrip;
            int m_i_numberOfParam = 0;
            byte transmitObjVersion;
            byte transmitObjSubVersion;

            // A pending reload wins over whatever state is current, even Polling in the middle of
            // a write or read; the half-finished exchange is abandoned.
            if (do_State_message == true)
            {
                do_State_message = false;
                taskRx = PollState.Idle;
            }

            switch (taskRx)
            {
                case PollState.Idle:
                    {
                        // The previous UI is disposed before GroupBoxIndex goes back to -1, so the
                        // new group tables reuse slots from 0. GroupSelectionIndex is read here,
                        // before any group exists, because each headline created later selects its
                        // own list entry. That selection calls UpdateVisibleControls, which
                        // overwrites the stored group in Settings, so Ready restores from this
                        // saved copy.
                        ClearAllControlMained();

                        // refresh group selection
                        GroupSelectionIndex = Settings.ParGroup(this.windowName);
                        rxEnumIndex = 0;

                        GroupBoxIndex = -1;
                        // The list stays disabled while groups are being added; Ready enables it
                        // again after the selected group is shown.
                        listBox_Selection_Group.Enabled = false;
                        listReadingTime.Start();

                        taskRx = PollState.RequestVersion;
                        break;
                    }
                // Every Request state follows the same pattern: send, arm taskTimeout, and move to
                // the Await state on the same tick without waiting.
                case PollState.RequestVersion:
                    {
                        this.protocol.SendProtocolVersion(comPort, adr);
                        taskTimeout.Set(500);
                        taskRx = PollState.AwaitVersion;
                        break;
                    }
                case PollState.AwaitVersion:
                    {
                        // The receive calls return 1 for a complete reply, 0 while nothing usable
                        // has arrived yet, and -1 when the app or device is closing. rxNextData is
                        // passed in so they can pull queued messages.
                        switch (this.protocol.RecvProtocolVersion(comPort, adr, out descrip, out transmitObjVersion, out transmitObjSubVersion, rxNextData))
                        {
                            case 1:
                                // Major and minor combine into one number: 2.5 gives 205 and 3.1
                                // gives 301. A 4.0 device gives 400, which passes the first limit
                                // but fails the major check.
                                protoVer = transmitObjVersion * 100 + transmitObjSubVersion;

                                // Only accepts a device that names itself TALMERO with a protocol
                                // from 2.00 up to major version 3. Anything else ends the panel in
                                // CLOSE without retrying.
                                if ((descrip == "TALMERO") && (protoVer >= 200) && (transmitObjVersion <= 3))
                                {
                                    Logger2.Info(string.Format(RM.GetString("K_24"), this.protoVer));
                                    taskRx = PollState.RequestDeviceName;
                                }
                                else
                                {
                                    // The panel ends as CLOSE rather than TIMEOUT, so GetStatus
                                    // reports an incompatible device as closed, not as a
                                    // communication failure.
                                    TalmeroMessageBox.Show(RM.GetString("K_98") + string.Format(RM.GetString("K_INCOMPAT"), "TALMERO", 3, 1) + descrip + " " + transmitObjVersion + "." + transmitObjSubVersion, RM.GetString("Alert_J"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                                    this.deviceState = DeviceState.CLOSE;
                                    taskRx = PollState.Finished;
                                }
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                // TimeOver(true) is polled on each tick. Until it reports true,
                                // the state stays put and the receive call is tried again.
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errProtocolVersion;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestDeviceName:
                    {
                        this.protocol.SendReadDeviceInfo_Name(comPort, adr);
                        taskTimeout.Set(500);
                        taskRx = PollState.AwaitDeviceName;
                        break;
                    }
                case PollState.AwaitDeviceName:
                    {
                        switch (this.protocol.ReadDeviceInfo(comPort, adr, out deviceStatus, out m_s_Name, rxNextData))
                        {
                            case 1:
                                // The name and status byte are only logged. Nothing later in the
                                // machine depends on them.
                                Logger2.Info(string.Format(RM.GetString("K_313"), this.comPort, this.adr, m_s_Name, deviceStatus.ToString()));
                                taskRx = PollState.RequestParaCount;
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errDeviceInfo;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestParaCount:
                    {
                        this.protocol.SendReadParaCount(comPort, adr);
                        taskTimeout.Set(500);
                        taskRx = PollState.AwaitParaCount;
                        break;
                    }
                case PollState.AwaitParaCount:
                    {
                        switch (this.protocol.ReadParaCount(comPort, adr, out m_i_numberOfParam, rxNextData))
                        {
                            case 1:
                                // A count of 0 leaves the state unchanged, so the next tick calls
                                // ReadParaCount again in AwaitParaCount instead of building an
                                // empty list.
                                if (m_i_numberOfParam == 0)
                                    break;
                                this.nrOfParameters = m_i_numberOfParam;
                                taskRx = PollState.RequestEnumCount;
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errParaCount;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestEnumCount:
                    {
                        this.protocol.SendReadEnumCount(comPort, adr);
                        taskTimeout.Set(500);
                        taskRx = PollState.AwaitEnumCount;
                        break;
                    }
                case PollState.AwaitEnumCount:
                    {
                        // Writes straight into nrOfEnums. A count of 0 keeps waiting in this
                        // state, just like a parameter count of 0.
                        switch (this.protocol.ReadEnumCount(comPort, adr, out this.nrOfEnums, rxNextData))
                        {
                            case 1:
                                if (this.nrOfEnums == 0)
                                    break;
                                taskRx = PollState.RequestStringLength;
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errEnumCount;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestStringLength:
                    {
                        this.protocol.SendReadMaxParaStringLength(comPort, adr);
                        taskTimeout.Set(500);
                        taskRx = PollState.AwaitStringLength;
                        break;
                    }
                case PollState.AwaitStringLength:
                    {
                        switch (this.protocol.ReadMaxParaStringLength(comPort, adr, out this.maxParaStringLength, rxNextData))
                        {
                            case 1:
                                // Logged once all three sizes are known, before the enum texts are
                                // requested.
                                Logger2.Info(string.Format(RM.GetString("K_89"), nrOfParameters, nrOfEnums, maxParaStringLength));

                                if (this.nrOfEnums == 0)
                                    break;

                                // Enum texts are fetched one per request. The index and the list
                                // restart from empty so the list is refilled from index 0, which
                                // the EnumValues indices rely on.
                                this.rxEnumIndex = 0;
                                this.enumList.Clear();
                                taskRx = PollState.RequestEnumStrings;
                                this.listReadingTime.Start();
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errMaxParaStringLength;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestEnumStrings:
                    {
                        // protoVer goes along with the index. These text requests get a limit of
                        // 1000 instead of the 500 used for the size requests.
                        this.protocol.SendReadEnumString(comPort, adr, this.rxEnumIndex, this.protoVer);
                        taskTimeout.Set(1000);
                        taskRx = PollState.AwaitEnumStrings;
                        break;
                    }
                case PollState.AwaitEnumStrings:
                    {
                        switch (this.protocol.ReadEnumString(comPort, adr, ref this.rxEnumIndex, ref this.enumList, rxNextData))
                        {
                            case 1:
                                // Moves to the next text. With nrOfEnums 3, requests go out for 0,
                                // 1 and 2, and the third reply switches to the parameter read.
                                this.rxEnumIndex += 1;

                                if (this.rxEnumIndex < this.nrOfEnums)
                                    taskRx = PollState.RequestEnumStrings;
                                else
                                {
                                    // rxEnumIndex is reused as the index of the next parameter.
                                    // watchList is emptied so the parameter read refills it from
                                    // scratch.
                                    this.rxEnumIndex = 0;
                                    watchList.Clear();
                                    taskRx = PollState.RequestParaProperties;
                                    Logger2.Info(RM.GetString("K_84") + this.listReadingTime.Elapsed.ToString());
                                }
                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errEnumString;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.RequestParaProperties:
                    {
                        // Requests properties starting at rxEnumIndex; one reply may carry several
                        // parameters.
                        this.protocol.SendReadParaProperties(comPort, adr, this.rxEnumIndex, this.protoVer);
                        taskTimeout.Set(1000);
                        taskRx = PollState.AwaitParaProperties;
                        break;
                    }
                case PollState.AwaitParaProperties:
                    {
                        // ReadParaProperties fills parData from rxEnumIndex onward and reports in
                        // m_i_numberOfParam how many it stored. The loop below post-processes each
                        // one and advances rxEnumIndex, so the next request starts after the last
                        // stored parameter. With 10 parameters and replies of 4, 4 and 2, requests
                        // start at 0, 4 and 8, and the third reply leads to Ready.
                        switch (this.protocol.ReadParaProperties(comPort, adr, this.rxEnumIndex, ref this.parData, out m_i_numberOfParam, rxNextData))
                        {
                            case 1:
                                for (int m_i_dataIndex = 0; m_i_dataIndex < m_i_numberOfParam; m_i_dataIndex++)
                                {
                                    // Each record first takes the current group. For a headline
                                    // this is the previous group, which has no effect because
                                    // headlines get no row.
                                    parData[rxEnumIndex].grpSelectionIdx = GroupBoxIndex;
                                    parData[this.rxEnumIndex].tag = parData[this.rxEnumIndex].parData.ParAddr;

                                    // Read and write rights come from the current user level
                                    // applied to AccessRights. viewPermission decides whether a
                                    // row is built and whether cyclic updates and event wiring
                                    // touch the parameter.
                                    parData[this.rxEnumIndex].viewPermission = Form_ApplicationSetting.UserLevelViewPermission(parData[this.rxEnumIndex].parData.AccessRights);
                                    parData[this.rxEnumIndex].writePermission = Form_ApplicationSetting.UserLevelWritePermission(parData[this.rxEnumIndex].parData.AccessRights);

                                    // Trace: visible headline A makes group 0 and parameter p1
                                    // joins it. Hidden headline B switches enableParaHeadline off,
                                    // so p2 loses viewPermission. Visible headline C makes group 1
                                    // and switches it back on.
                                    if (parData[this.rxEnumIndex].parData.DataType == DType.GroupHeadline)
                                    {
                                        if (parData[this.rxEnumIndex].viewPermission == true)
                                        {
                                            // Only visible headlines and the General group consume
                                            // an index, and each adds one list entry, so group
                                            // indices and list positions stay equal.
                                            GroupBoxIndex++;
                                            this.UI_Create_Para_GroupHeadline(GroupBoxIndex, parData[rxEnumIndex].parData.Name);
                                            enableParaHeadline = true;
                                        }
                                        else
                                        {
                                            Logger2.Debug(RM.GetString("para_group_hide_Info") + parData[this.rxEnumIndex].parData.Name);
                                            enableParaHeadline = false;
                                        }
                                    }
                                    else
                                    {
                                        if (enableParaHeadline == true)
                                        {
                                            if (parData[rxEnumIndex].viewPermission == true)
                                            {
                                                // no group headline is available so we initial a dummy, e.g. at the beginning of devices param setting
                                                if (parData[this.rxEnumIndex].grpSelectionIdx == -1)
                                                {
                                                    // Created at most once per read: afterwards
                                                    // GroupBoxIndex is 0 or more, so later parameters no
                                                    // longer start at -1.
                                                    GroupBoxIndex++;
                                                    this.UI_Create_Para_GroupHeadline(GroupBoxIndex, RM.GetString("General"));
                                                    parData[this.rxEnumIndex].grpSelectionIdx = GroupBoxIndex;
                                                }

                                                // Builds the row only for a visible parameter under
                                                // a visible headline; its controls are stored at
                                                // ParIdx.
                                                this.UI_Create_Para_Control(parData[this.rxEnumIndex]);
                                            }
                                        }
                                        else
                                        {
                                            // Clearing viewPermission makes every later pass over
                                            // parData, such as cyclic updates and
                                            // AddEvents_for_Controls, skip this parameter.
                                            parData[rxEnumIndex].viewPermission = false;
                                        }
                                    }

                                    rxEnumIndex++;
                                }

                                if (this.rxEnumIndex < this.nrOfParameters)
                                    taskRx = PollState.RequestParaProperties;
                                else
                                    taskRx = PollState.Ready;

                                break;
                            case -1:
                                // App or device is closing
                                this.deviceState = DeviceState.CLOSE;
                                taskRx = PollState.Finished;
                                break;
                            case 0:
                                if (taskTimeout.TimeOver(true) == true)
                                {
                                    sRetVal = errParaProperties;
                                    taskRx = PollState.Failed;
                                }
                                break;
                        }
                        break;
                    }
                case PollState.Ready:
                    // Ready turns the finished list into the visible state. It restores the saved
                    // group, enables the list, wires the edit handlers, adds the header buttons
                    // and reopens the data recorder, then moves on to Started.
                    this.rxEnumIndex = 0;
                    Logger2.Info(RM.GetString("K_332") + this.listReadingTime.Elapsed.ToString());

                    // Clamps a saved group that no longer exists; a saved 5 with only three groups
                    // shows group 0.
                    if (GroupSelectionIndex >= listBox_Selection_Group.Items.Count)
                        GroupSelectionIndex = 0;

                    // Setting SelectedIndex raises SelectedIndexChanged only when the index
                    // changes. The last headline already selected the last entry, so the explicit
                    // UpdateVisibleControls call below covers the case where the saved group is
                    // that same entry.
                    this.listBox_Selection_Group.SelectedIndex = GroupSelectionIndex;
                    UpdateVisibleControls(this.listBox_Selection_Group.SelectedIndex);

                    this.listBox_Selection_Group.Enabled = true;

                    // Add event for each control if the user has write permission
                    AddEvents_for_Controls();

                    // Runs on every reload; the header buttons that ClearAllControlMained disabled
                    // are enabled again at the end of AddFormControls.
                    AddFormControls();

                    ReopenOtherForms();

                    taskRx = PollState.Started;
                    break;
                case PollState.Started:
                    {
                        // Cyclic reads start only after a full list read. From here on, Polling
                        // chooses each tick between a pending write reply, a pending cyclic reply
                        // and a due new cyclic request, in that order.
                        do_cyclicUpdate = true;
                        taskCyclicUpdate.Set(CYCLICUPDATE_INTERVAL);
                        taskWritePara.Disable();
                        taskTimeout.Disable();

                        this.listBox_Selection_Group.Focus();
                        this.taskRx = PollState.Polling;
                        break;
                    }
                case PollState.Polling:
                    {
                        // A write reply has priority. wait4nextTransmit disabled both cyclic
                        // timers, so while taskWritePara runs no cyclic request is sent and no
                        // cyclic reply is awaited.
                        if (taskWritePara.IsRunning() == true)
                        {
                            byte rw;
                            int parAdr_RObj;
                            DType dt_RObj;
                            byte[] dArr;
                            int size;

                            switch (this.protocol.WriteParaValueResponse(comPort, adr, out rw, out parAdr_RObj, out dt_RObj, out dArr, out size, rxNextData))
                            {
                                case 1:
                                    Logger2.Debug("WriteParaValueResponse");

                                    // When bit 0 of rw is set, the returned value is matched
                                    // against each ParAddr and replaced by the position of the
                                    // match. Otherwise it is used as the position in parData
                                    // directly.
                                    if ((rw & 0x01) == 1)
                                    {
                                        for (int i = 0; i < this.nrOfParameters; ++i)
                                        {
                                            if (parData[i].parData.ParAddr == parAdr_RObj)
                                            {
                                                parAdr_RObj = i;
                                                break;
                                            }
                                        }
                                    }

                                    // Decodes the returned bytes by type with BitConverter, which
                                    // uses the machine's byte order. An enum reads only two bytes,
                                    // and a string takes size bytes as UTF-8.
                                    switch (dt_RObj)
                                    {
                                        case DType.U32:
                                        case DType.Time:
                                        case DType.Hex32:
                                        case DType.Bin32:
                                            parData[parAdr_RObj].parData.ValueU32 = BitConverter.ToUInt32(dArr, 0);
                                            break;
                                        case DType.I32:
                                            parData[parAdr_RObj].parData.ValueI32 = BitConverter.ToInt32(dArr, 0);
                                            break;
                                        case DType.F32:
                                            parData[parAdr_RObj].parData.ValueF32 = BitConverter.ToSingle(dArr, 0);
                                            break;
                                        case DType.Bool:
                                            parData[parAdr_RObj].parData.ValueBool = BitConverter.ToBoolean(dArr, 0);
                                            break;
                                        case DType.Enum:
                                            parData[parAdr_RObj].parData.ValueEnum = BitConverter.ToUInt16(dArr, 0);
                                            break;
                                        case DType.String:
                                            parData[parAdr_RObj].parData.ValueString = this.protocol.ArrayToUTF8String(dArr, 0, size);
                                            break;
                                    }

                                    // Shows the value the device confirmed, which may differ from
                                    // what was typed. The write wait then ends and cyclic reads
                                    // resume after 200.
                                    UpdateControlByType(parData[parAdr_RObj]);

                                    taskWritePara.Disable();
                                    taskCyclicUpdate.Set(200);
                                    break;
                                case -1:
                                    this.deviceState = DeviceState.CLOSE;
                                    taskRx = PollState.Finished;
                                    break;
                                case 0:
                                    // A write reply that never comes fails the whole panel, unlike
                                    // cyclic timeouts, which get retries.
                                    if (taskWritePara.TimeOver(true) == true)
                                    {
                                        sRetVal = errWriteParaValue;
                                        taskRx = PollState.Failed;
                                    }
                                    break;
                            }
                        }
                        else if (taskTimeout.IsRunning() == true)
                        {
                            int retStatus;        // 1 = response received; 0 = waiting/no response; -1 = busy/abort;
                            int returnValue;
                            int ref_numberOfReadBytes;
                            TalmeroProtocol.REFRESH_MODE refreshMode;

                            // Reads the cyclic values straight into parData for all nrOfParameters
                            // entries. returnValue feeds the follow-up request when the status is
                            // 3.
                            retStatus = this.protocol.ReadCyclicUpdatedParameters(comPort, adr, ref this.parData, nrOfParameters, 0, out returnValue, out ref_numberOfReadBytes, rxNextData);

                            switch (retStatus)
                            {
                                case 1:
                                    for (int i = 0; i < nrOfParameters; i++)
                                    {
                                        // Skips hidden parameters, non-cyclic ones and any control
                                        // the user is editing (ControlIsFocused not False), so
                                        // typed text or an open dropdown is not overwritten.
                                        if ((parData[i].viewPermission == true) && (parData[i].CyclicUpdate == true) && (parData[i].ControlIsFocused == FocusState.False))
                                        {
                                            this.UpdateControlByType(this.parData[i]);
                                            this.UpdateWatchList(this.parData[i]);
                                        }
                                    }

                                    // Update watch list
                                    this.UpdateWatchWindow();

                                    // A good reply resets the count of consecutive timeouts and
                                    // schedules the next cyclic read after 200.
                                    this.cyclicErrorCounter = 0;
                                    taskTimeout.Disable();
                                    taskCyclicUpdate.Set(200);
                                    break;
                                case 3:
                                    // Status 3 sends a follow-up cyclic request carrying
                                    // returnValue and re-arms the timeout. It stays in the cyclic
                                    // reply wait without counting as success.
                                    this.protocol.SendReadCyclicParameterUpdate(comPort, adr, returnValue, 0);
                                    taskTimeout.Set(500);
                                    break;
                                case 5:
                                    // Status 5 carries a refresh mode. Mode 0x01 asks for a full
                                    // reload through do_State_message, and every other mode is
                                    // ignored. In all cases the cycle then continues as after a
                                    // good reply.
                                    this.protocol.GetRefreshRequestMode(out refreshMode);
                                    {
                                        switch (refreshMode.refreshMode)
                                        {
                                            case 0x01:
                                                do_State_message = true;
                                                break;
                                            case 0x02:
                                            case 0x03:
                                            default:

                                                break;
                                        }
                                    }
                                    this.cyclicErrorCounter = 0;
                                    taskTimeout.Disable();
                                    taskCyclicUpdate.Set(200);
                                    break;
                                case -1:
                                    // App or device is closing
                                    this.deviceState = DeviceState.CLOSE;
                                    taskRx = PollState.Finished;
                                    break;
                                case 0:
                                    if (taskTimeout.TimeOver(true) == true)
                                    {
                                        // Counts consecutive timeouts. The first three only warn
                                        // and re-arm the cyclic timer. The fourth makes the
                                        // counter 4, which is above 3, and ends in Failed without
                                        // a message box.
                                        this.cyclicErrorCounter++;

                                        if (this.cyclicErrorCounter > 3)
                                        {
                                            Logger2.Warn(string.Format(RM.GetString("cyclic_error"), this.comPort, this.adr));
                                            sRetVal = errCyclicUpdate;
                                            taskRx = PollState.Failed;
                                            break;
                                        }
                                        else
                                        {
                                            Logger2.Warn(string.Format(RM.GetString("K_62"), this.comPort, this.adr, this.cyclicErrorCounter));
                                            taskCyclicUpdate.Set(200);
                                        }
                                    }
                                    break;
                            }
                        }
                        else if ((do_cyclicUpdate == true) && (taskCyclicUpdate.TimeOver(true) == true))
                        {
                            taskCyclicUpdate.Disable();
                            this.protocol.SendReadCyclicParameterUpdate(comPort, adr, 0, 0);
                            taskTimeout.Set(500);
                        }
                        break;
                    }
                case PollState.Failed:
                    // Cyclic failures were already logged by Warn and show no box; every other
                    // failure shows its sRetVal.
                    if (sRetVal != errCyclicUpdate)       // Show error message if not failed on cyclic update
                        TalmeroMessageBox.Show(RM.GetString("K_92") + sRetVal, this.Text + RM.GetString("K_93"), MessageBoxButtons.OK, MessageBoxIcon.Warning);

                    // Finished does nothing, so the panel stays inactive until do_State_message
                    // forces a reload.
                    this.deviceState = DeviceState.TIMEOUT;
                    this.taskRx = PollState.Finished;
                    break;
                case PollState.Finished:
                    break;
            }
        }

        /// <summary>
        /// Switches Polling into the write-reply wait. It stops both cyclic timers so no read
        /// request overlaps the write, and arms taskWritePara with 500 for the reply.
        /// </summary>
        private void wait4nextTransmit()
        {
            this.taskCyclicUpdate.Disable();
            this.taskTimeout.Disable();
            this.taskWritePara.Set(500);
        }

        /// <summary>
        /// Creates the table for one group and its list entry. Every group table goes into the same
        /// cell (column 1, row 0) of tableLayoutPanel1, and only one is visible at a time. The four
        /// columns match the watch pages: address, name, value control and unit. Selecting the new
        /// entry raises SelectedIndexChanged, so each new group is shown briefly and written to
        /// Settings as the current group.
        /// </summary>
        private void UI_Create_Para_GroupHeadline(int index, string text)
        {
            this.TableLayoutPanel_Control[index] = new TableLayoutPanel();
            this.tableLayoutPanel1.Controls.Add(this.TableLayoutPanel_Control[index], 1, 0);

            this.TableLayoutPanel_Control[index].Dock = DockStyle.Fill;
            this.TableLayoutPanel_Control[index].AutoScroll = true;

            // INIT Contents and Properties *
            this.TableLayoutPanel_Control[index].RowCount = 1;
            this.TableLayoutPanel_Control[index].ColumnCount = 4;

            this.TableLayoutPanel_Control[index].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40F));
            this.TableLayoutPanel_Control[index].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60F));
            this.TableLayoutPanel_Control[index].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
            this.TableLayoutPanel_Control[index].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 53f));

            this.TableLayoutPanel_Control[index].Padding = new Padding(0, 4, 4, 0);

            // Adding the entry before selecting it keeps list position and group index equal,
            // which UpdateVisibleControls relies on when it indexes the tables.
            this.listBox_Selection_Group.Items.Add(text);
            this.listBox_Selection_Group.SelectedIndex = index;
        }

        /// <summary>
        /// Update display of one group to ensure only one group is visible.
        /// </summary>
        /// <param name="i">Index of groupbox which shall be visible</param>
        private void UpdateVisibleControls(int i)
        {
            // Hide all groupBoxes
            for (int idx = 0; idx < TableLayoutPanel_Control.Length; idx++)
            {
                // Hides every group table that exists; slots beyond the last created group are
                // null and skipped.
                if (this.TableLayoutPanel_Control[idx] != null)
                    this.TableLayoutPanel_Control[idx].Visible = false;
            }

            // Show only groupbox
            TableLayoutPanel_Control[i].Visible = true;
            // Mono's table layout gives a shared cell to the first control in the list only.
            this.tableLayoutPanel1.Controls.SetChildIndex(TableLayoutPanel_Control[i], 0);
            // Stores the shown group per window, so the next reload or the next start of the
            // application opens it again.
            Settings.ParGroup(this.windowName, i);
            Logger2.Debug(string.Format(RM.GetString("K_335"), i));

            // Search parameter of group
            for (int idx = 0; idx < nrOfParameters; idx++)
            {
                if (parData[idx] != null)
                    if (parData[idx].grpSelectionIdx == i)
                        break;
            }
        }

        /// <summary>
        /// Wired to the list's SelectedIndexChanged. It runs both for user clicks and for
        /// SelectedIndex changes made in code.
        /// </summary>
        private void OnSelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateVisibleControls(this.listBox_Selection_Group.SelectedIndex);
        }

        /// <summary>
        /// Builds one row in the parameter's group table: address label, name label, a value
        /// control chosen by ControlElement, and unit label, all stored in the arrays at ParIdx.
        /// Write-protected TextBox and DropDownList parameters are downgraded to Label, so they
        /// become read-only text boxes that AddEvents_for_Controls leaves unwired. Cyclic
        /// parameters get blue labels, a watch context menu and an entry in watchList.
        /// </summary>
        private void UI_Create_Para_Control(Parameter p)
        {
            Control control = null;
            string toolString = null;
            bool textbox_enable = false;
            // The row index is RowCount - 1, because RowCount starts at 1 and is bumped after each
            // row. The third row of a group goes to index 2 and leaves RowCount at 4.
            int idx = this.TableLayoutPanel_Control[p.grpSelectionIdx].RowCount - 1;

            switch (p.parData.ControlElement)
            {
                case CElement.TextBox:
                    // Changing ControlElement on the Parameter itself also changes how
                    // UpdateControlByType, AddEvents_for_Controls and the watch pages treat it
                    // later.
                    if (p.writePermission == false)
                        p.parData.ControlElement = CElement.Label;
                    break;
                case CElement.DropDownList:
                    if (p.writePermission == false)
                        p.parData.ControlElement = CElement.Label;
                    break;
            }

            Label_ControlAdr[p.parData.ParIdx] = new Label();
            Label_ControlAdr[p.parData.ParIdx].Text = p.parData.ParAddr.ToString("D");
            Label_ControlAdr[p.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Label_ControlAdr[p.parData.ParIdx].Dock = DockStyle.Fill;
            Label_ControlAdr[p.parData.ParIdx].Margin = new Padding(0);
            Label_ControlAdr[p.parData.ParIdx].Tag = p.parData.ParAddr;

            Label_ControlName[p.parData.ParIdx] = new Label();
            Label_ControlName[p.parData.ParIdx].Text = p.parData.Name;
            Label_ControlName[p.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Label_ControlName[p.parData.ParIdx].Dock = DockStyle.Fill;
            Label_ControlName[p.parData.ParIdx].Tag = p.parData.ParAddr;

            Label_ValueUnit[p.parData.ParIdx] = new Label();
            Label_ValueUnit[p.parData.ParIdx].Text = p.parData.Unit;
            Label_ValueUnit[p.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            Label_ValueUnit[p.parData.ParIdx].Dock = DockStyle.Fill;

            if (p.CyclicUpdate == true)
            {
                Label_ControlName[p.parData.ParIdx].ForeColor = Color.Blue;
                Label_ControlAdr[p.parData.ParIdx].ForeColor = Color.Blue;

                System.Windows.Forms.ContextMenuStrip cms = new System.Windows.Forms.ContextMenuStrip();
                cms.ShowCheckMargin = false;
                cms.ShowImageMargin = false;
                // The strip's Tag is ParIdx and each item's Tag is watch page 0, 1 or 2;
                // AddNewWatchEntry(object, EventArgs) reads both back.
                cms.Tag = p.parData.ParIdx;

                for (int i = 0; i < 3; i++)
                    cms.Items.Add(new System.Windows.Forms.ToolStripMenuItem(String.Format(RM.GetString("para_context_watch"), i + 1), null, AddNewWatchEntry) { Tag = i });

                Label_ControlName[p.parData.ParIdx].ContextMenuStrip = cms;

                // Only the first Parameter for an address is kept. watchList was emptied before
                // the property read, so duplicates can only come from within one read.
                if (watchList.ContainsKey(p.parData.ParAddr) == false)
                    watchList.Add(p.parData.ParAddr, p);
            }

            switch (p.parData.ControlElement)
            {
                // Label and ColorIndicator share a read-only text box without a Tag, so no edit
                // handler ever looks them up.
                case CElement.Label:
                case CElement.ColorIndicator:
                    TextBox_Control[p.parData.ParIdx] = new TextBox();
                    TextBox_Control[p.parData.ParIdx].Dock = DockStyle.Fill;
                    TextBox_Control[p.parData.ParIdx].ReadOnly = true;
                    control = TextBox_Control[p.parData.ParIdx];

                    // Numeric types are right-aligned and all other types left-aligned, both here
                    // and in the watch pages.
                    switch (p.parData.DataType)
                    {
                        case DType.U32:
                        case DType.I32:
                        case DType.F32:
                        case DType.Time:
                        case DType.Hex32:
                        case DType.Bin32:
                            TextBox_Control[p.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
                            break;
                        default:
                            TextBox_Control[p.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
                            break;
                    }
                    break;
                case CElement.TextBox:
                    TextBox_Control[p.parData.ParIdx] = new TextBox();
                    // Editable text boxes start disabled and carry ParIdx in Tag.
                    // AddEvents_for_Controls enables them and attaches the edit handlers at Ready.
                    TextBox_Control[p.parData.ParIdx].Enabled = false;
                    TextBox_Control[p.parData.ParIdx].Dock = DockStyle.Fill;
                    TextBox_Control[p.parData.ParIdx].Tag = p.parData.ParIdx;
                    control = TextBox_Control[p.parData.ParIdx];
                    textbox_enable = true;

                    switch (p.parData.DataType)
                    {
                        case DType.U32:
                        case DType.I32:
                        case DType.F32:
                        case DType.Time:
                        case DType.Hex32:
                        case DType.Bin32:
                            TextBox_Control[p.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
                            break;
                        default:
                            TextBox_Control[p.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
                            break;
                    }
                    break;
                case CElement.DropDownList:
                    ComboBox_Control[p.parData.ParIdx] = new ComboBox();
                    ComboBox_Control[p.parData.ParIdx].Enabled = false;
                    ComboBox_Control[p.parData.ParIdx].Dock = DockStyle.Fill;
                    ComboBox_Control[p.parData.ParIdx].DropDownStyle = ComboBoxStyle.DropDownList;
                    // Owner-draw mode hands item painting to TALMERO_DrawItemEvent, which
                    // AddEvents_for_Controls attaches.
                    ComboBox_Control[p.parData.ParIdx].DrawMode = DrawMode.OwnerDrawFixed;
                    ComboBox_Control[p.parData.ParIdx].FlatStyle = FlatStyle.Standard;

                    // EnumValues holds indices into enumList, so the items are exactly the texts
                    // this parameter allows, in its own order. EnumValues 4, 7 and 9 give three
                    // items showing enumList[4], [7] and [9].
                    foreach (uint enumVal in p.parData.EnumValues)
                    {
                        int index = (int)enumVal;
                        ComboBox_Control[p.parData.ParIdx].Items.Add(this.enumList[index]);
                    }
                    ComboBox_Control[p.parData.ParIdx].Tag = p.parData.ParIdx;
                    control = ComboBox_Control[p.parData.ParIdx];
                    break;
                case CElement.CheckBox:
                    CheckBox_Control[p.parData.ParIdx] = new CheckBox();
                    CheckBox_Control[p.parData.ParIdx].Enabled = false;
                    CheckBox_Control[p.parData.ParIdx].Dock = DockStyle.None;
                    CheckBox_Control[p.parData.ParIdx].Anchor = AnchorStyles.Left;
                    CheckBox_Control[p.parData.ParIdx].Tag = p.parData.ParIdx;
                    CheckBox_Control[p.parData.ParIdx].Appearance = Appearance.Normal;
                    // Flat style with every back color set to Control keeps the box from changing
                    // color on hover or press.
                    CheckBox_Control[p.parData.ParIdx].FlatStyle = FlatStyle.Flat;
                    CheckBox_Control[p.parData.ParIdx].FlatAppearance.MouseOverBackColor = SystemColors.Control;
                    CheckBox_Control[p.parData.ParIdx].FlatAppearance.MouseDownBackColor = SystemColors.Control;
                    CheckBox_Control[p.parData.ParIdx].FlatAppearance.CheckedBackColor = SystemColors.Control;
                    CheckBox_Control[p.parData.ParIdx].AutoSize = true;
                    CheckBox_Control[p.parData.ParIdx].BackColor = SystemColors.Control;

                    control = CheckBox_Control[p.parData.ParIdx];
                    break;
                // The button shows the parameter name. A click writes true through
                // TALMERO_MouseClick_Button_ControlEvent once AddEvents_for_Controls has enabled
                // it.
                case CElement.Button:
                    Button_Control[p.parData.ParIdx] = new Button();
                    Button_Control[p.parData.ParIdx].Enabled = false;
                    Button_Control[p.parData.ParIdx].Dock = DockStyle.Fill;
                    Button_Control[p.parData.ParIdx].Text = p.parData.Name;
                    Button_Control[p.parData.ParIdx].Tag = p.parData.ParIdx;
                    Button_Control[p.parData.ParIdx].BackColor = Color.White;
                    Button_Control[p.parData.ParIdx].FlatStyle = FlatStyle.Standard;

                    control = Button_Control[p.parData.ParIdx];
                    break;
            }

            // The tooltip lists index, type and NVM flag, plus the limits for editable text boxes.
            // Defaults appear only when protoVer is 300 or more, that is, protocol 3.0 and later.
            toolString = "ControlIndex: " + p.parData.ParIdx.ToString() + Environment.NewLine;
            switch (p.parData.DataType)
            {
                case DType.U32:
                case DType.Time:
                case DType.Hex32:
                case DType.Bin32:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    if (textbox_enable)
                    {
                        if (this.protoVer >= 300)
                        {
                            toolString += RM.GetString("TALMERO_CE_4") + p.parData.DefaultValueU32.ToString() + Environment.NewLine;
                        }
                        toolString += RM.GetString("TALMERO_CE_5") + p.parData.MinValueU32.ToString() + Environment.NewLine;
                        toolString += RM.GetString("TALMERO_CE_6") + p.parData.MaxValueU32.ToString() + Environment.NewLine;
                    }
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                case DType.I32:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    if (textbox_enable)
                    {
                        if (this.protoVer >= 300)
                        {
                            toolString += RM.GetString("TALMERO_CE_4") + p.parData.DefaultValueI32.ToString() + Environment.NewLine;
                        }
                        toolString += RM.GetString("TALMERO_CE_5") + p.parData.MinValueI32.ToString() + Environment.NewLine;
                        toolString += RM.GetString("TALMERO_CE_6") + p.parData.MaxValueI32.ToString() + Environment.NewLine;
                    }
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                case DType.F32:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    if (textbox_enable)
                    {
                        if (this.protoVer >= 300)
                        {
                            toolString += RM.GetString("TALMERO_CE_4") + NumberFormatter.FormatSingle(p.parData.DefaultValueF32) + Environment.NewLine;
                        }
                        toolString += RM.GetString("TALMERO_CE_5") + NumberFormatter.FormatSingle(p.parData.MinValueF32) + Environment.NewLine;
                        toolString += RM.GetString("TALMERO_CE_6") + NumberFormatter.FormatSingle(p.parData.MaxValueF32) + Environment.NewLine;
                    }
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                case DType.Bool:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    if (this.protoVer >= 300)
                    {
                        toolString += RM.GetString("TALMERO_CE_4") + p.parData.DefaultValueBool.ToString() + Environment.NewLine;
                    }
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                case DType.Enum:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    // The enum default is shown as its text from enumList, and only to users with
                    // write permission.
                    if ((this.protoVer >= 300) && (p.writePermission == true))
                    {
                        toolString += RM.GetString("TALMERO_CE_4") + this.enumList[(int)p.parData.DefaultValueEnum] + Environment.NewLine;
                    }
                    toolString += RM.GetString("TALMERO_CE_7") + p.parData.ValueEnum.ToString() + Environment.NewLine;
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                case DType.String:
                    toolString += "DataType: " + p.parData.DataType.ToString() + Environment.NewLine;
                    if (textbox_enable)
                    {
                        // For strings the limit is maxParaStringLength, which
                        // TALMERO_OnTextChanged_TextBoxEvent enforces in UTF-8 bytes.
                        toolString += RM.GetString("TALMERO_CE_6") + this.maxParaStringLength.ToString() + RM.GetString("TALMERO_CE_8") + Environment.NewLine;
                    }
                    toolString += "NVM-Access: " + (p.parData.SaveToNVM == true ? RM.GetString("TALMERO_CE_1") : RM.GetString("TALMERO_CE_2"));
                    break;
                default:
                    // Any other data type shows a warning box during the list read, but the row is
                    // still built.
                    TalmeroMessageBox.Show(RM.GetString("TALMERO_CE_10"), RM.GetString("Error"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    break;
            }

            // The tooltip appears at once, stays up for 5000 ms and is attached to both the
            // address and the name label.
            Button_ToolTip[p.parData.ParIdx] = new ToolTip();
            Button_ToolTip[p.parData.ParIdx].AutoPopDelay = 5000;
            Button_ToolTip[p.parData.ParIdx].InitialDelay = 0;
            Button_ToolTip[p.parData.ParIdx].ReshowDelay = 0;
            Button_ToolTip[p.parData.ParIdx].ShowAlways = true;
            Button_ToolTip[p.parData.ParIdx].SetToolTip(Label_ControlAdr[p.parData.ParIdx], toolString);
            Button_ToolTip[p.parData.ParIdx].SetToolTip(Label_ControlName[p.parData.ParIdx], toolString);

            // Shows the current value before the row is attached to the table.
            UpdateControlByType(p);

            // The group table is hidden while rows are added; UpdateVisibleControls later shows
            // the selected group.
            this.TableLayoutPanel_Control[p.grpSelectionIdx].Visible = false;
            this.TableLayoutPanel_Control[p.grpSelectionIdx].Controls.Add(Label_ControlAdr[p.parData.ParIdx], 0, idx);
            this.TableLayoutPanel_Control[p.grpSelectionIdx].Controls.Add(Label_ControlName[p.parData.ParIdx], 1, idx);
            this.TableLayoutPanel_Control[p.grpSelectionIdx].Controls.Add(control, 2, idx);
            this.TableLayoutPanel_Control[p.grpSelectionIdx].Controls.Add(Label_ValueUnit[p.parData.ParIdx], 3, idx);

            this.TableLayoutPanel_Control[p.grpSelectionIdx].RowStyles.Add(new RowStyle(SizeType.Absolute, 28F));
            this.TableLayoutPanel_Control[p.grpSelectionIdx].RowCount++;
        }

        /// <summary>
        /// Attaches edit handlers once per list read, after all controls exist. Controls are
        /// recreated on each reload, so handlers never pile up on one control. The loop uses the
        /// parData position idx to index control arrays that were filled at ParIdx, which works
        /// while ParIdx equals the position. Writable controls get their handlers and are enabled,
        /// and the others stay disabled.
        /// </summary>
        private void AddEvents_for_Controls()
        {
            for (int idx = 0; idx < this.nrOfParameters; idx++)
            {
                if (this.parData[idx].viewPermission == false)
                    continue;

                switch (this.parData[idx].parData.ControlElement)
                {
                    case CElement.Label:
                        break;
                    case CElement.TextBox:
                        if (this.parData[idx].writePermission == false)
                        {
                            this.TextBox_Control[idx].Enabled = false;
                        }
                        else
                        {
                            this.TextBox_Control[idx].Enter += new System.EventHandler(TALMERO_OnEnter_TextBoxEvent);
                            this.TextBox_Control[idx].MouseUp += new MouseEventHandler(TALMERO_OnMouseUp_TextBoxEvent);
                            this.TextBox_Control[idx].Leave += new System.EventHandler(TALMERO_OnLeave_TextBoxEvent);
                            this.TextBox_Control[idx].KeyDown += new System.Windows.Forms.KeyEventHandler(TALMERO_OnKeyDown_TextBoxEvent);
                            this.TextBox_Control[idx].TextChanged += new EventHandler(TALMERO_OnTextChanged_TextBoxEvent);
                            this.TextBox_Control[idx].Enabled = true;
                        }
                        break;
                    case CElement.DropDownList:
                        if (this.parData[idx].writePermission == false)
                        {
                            this.ComboBox_Control[idx].Enabled = false;
                        }
                        else
                        {
                            this.ComboBox_Control[idx].DropDown += new System.EventHandler(TALMERO_OnDropDown_DropDownListEvent);
                            this.ComboBox_Control[idx].MouseWheel += new System.Windows.Forms.MouseEventHandler(TALMERO_MouseWheel_DropDownListEvent);
                            this.ComboBox_Control[idx].SelectionChangeCommitted += new System.EventHandler(TALMERO_SelectionChangeCommitted_DropDownListEvent);
                            this.ComboBox_Control[idx].DrawItem += new System.Windows.Forms.DrawItemEventHandler(TALMERO_DrawItemEvent);
                            this.ComboBox_Control[idx].Enabled = true;
                        }
                        break;
                    case CElement.CheckBox:
                        if (this.parData[idx].writePermission == false)
                        {
                            this.CheckBox_Control[idx].Enabled = false;
                        }
                        else
                        {
                            this.CheckBox_Control[idx].MouseClick += new MouseEventHandler(TALMERO_MouseClickCheckBox_ControlEvent);
                            this.CheckBox_Control[idx].Enabled = true;
                        }
                        break;
                    case CElement.Button:
                        if (this.parData[idx].writePermission == false)
                        {
                            this.Button_Control[idx].Enabled = false;
                        }
                        else
                        {
                            this.Button_Control[idx].MouseClick += new MouseEventHandler(TALMERO_MouseClick_Button_ControlEvent);
                            this.Button_Control[idx].Enabled = true;
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Clamps numeric values to the parameter's limits, sends the write for its type, and
        /// switches Polling to wait for the reply. An I32 with limits -10 and 10 and a typed -25 is
        /// stored and sent as -10. Bool, Enum and String values are sent unchecked. The control
        /// shows the clamped value at once, and the device's reply later overwrites it in Polling.
        /// </summary>
        private void WriteParaValue(ref Parameter p)
        {
            switch (p.parData.DataType)
            {
                case DType.U32:
                    if (p.parData.ValueU32 > p.parData.MaxValueU32)
                        p.parData.ValueU32 = p.parData.MaxValueU32;
                    else if (p.parData.ValueU32 < p.parData.MinValueU32)
                        p.parData.ValueU32 = p.parData.MinValueU32;

                    this.protocol.WriteParaValue_U32(comPort, adr, false, p.parData.ParIdx, p.parData.ValueU32);

                    wait4nextTransmit();
                    break;
                case DType.Hex32:
                    if (p.parData.ValueU32 > p.parData.MaxValueU32)
                        p.parData.ValueU32 = p.parData.MaxValueU32;
                    else if (p.parData.ValueU32 < p.parData.MinValueU32)
                        p.parData.ValueU32 = p.parData.MinValueU32;

                    this.protocol.WriteParaValue_HEX(comPort, adr, false, p.parData.ParIdx, p.parData.ValueU32);

                    wait4nextTransmit();
                    break;
                case DType.Bin32:
                    if (p.parData.ValueU32 > p.parData.MaxValueU32)
                        p.parData.ValueU32 = p.parData.MaxValueU32;
                    else if (p.parData.ValueU32 < p.parData.MinValueU32)
                        p.parData.ValueU32 = p.parData.MinValueU32;

                    this.protocol.WriteParaValue_BIN(comPort, adr, false, p.parData.ParIdx, p.parData.ValueU32);

                    wait4nextTransmit();
                    break;
                case DType.I32:
                    if (p.parData.ValueI32 > p.parData.MaxValueI32)
                        p.parData.ValueI32 = p.parData.MaxValueI32;
                    else if (p.parData.ValueI32 < p.parData.MinValueI32)
                        p.parData.ValueI32 = p.parData.MinValueI32;

                    this.protocol.WriteParaValue_I32(comPort, adr, false, p.parData.ParIdx, p.parData.ValueI32);

                    wait4nextTransmit();
                    break;
                case DType.F32:
                    if (p.parData.ValueF32 > p.parData.MaxValueF32)
                        p.parData.ValueF32 = p.parData.MaxValueF32;
                    else if (p.parData.ValueF32 < p.parData.MinValueF32)
                        p.parData.ValueF32 = p.parData.MinValueF32;

                    this.protocol.WriteParaValue_F32(comPort, adr, false, p.parData.ParIdx, p.parData.ValueF32);

                    wait4nextTransmit();
                    break;
                case DType.Bool:
                    this.protocol.WriteParaValue_Bool(comPort, adr, false, p.parData.ParIdx, p.parData.ValueBool);

                    wait4nextTransmit();
                    break;
                case DType.Enum:
                    this.protocol.WriteParaValue_Enum(comPort, adr, false, p.parData.ParIdx, p.parData.ValueEnum);

                    wait4nextTransmit();
                    break;
                case DType.String:
                    this.protocol.WriteParaValue_String(comPort, adr, false, p.parData.ParIdx, p.parData.ValueString);

                    wait4nextTransmit();
                    break;
            }

            UpdateControlByType(p);
        }

        /// <summary>
        /// Pushes a parameter's value into its control. NumberFormatter produces the text for
        /// labels and text boxes. Dropdowns select the position of ValueEnum within EnumValues:
        /// with 4, 7 and 9 and ValueEnum 7, item 1 is selected, and a value not in the list gives
        /// -1, which clears the selection.
        /// </summary>
        private void UpdateControlByType(Parameter p)
        {
            string valStr = null;
            uint enumIndex = 0;

            valStr = NumberFormatter.FormatParameter(p, this.enumList, out enumIndex);

            switch (p.parData.ControlElement)
            {
                case CElement.Label:
                    this.TextBox_Control[p.parData.ParIdx].Text = valStr;
                    break;
                case CElement.TextBox:
                    this.TextBox_Control[p.parData.ParIdx].Text = valStr;
                    break;
                case CElement.DropDownList:
                    this.ComboBox_Control[p.parData.ParIdx].SelectedIndex = p.parData.EnumValues.IndexOf(p.parData.ValueEnum);
                    break;
                case CElement.CheckBox:
                    this.CheckBox_Control[p.parData.ParIdx].Checked = p.parData.ValueBool;
                    break;
                case CElement.ColorIndicator:
                    // Red is the lowest byte, green the next and blue the third; the top byte is
                    // ignored. 0x00336699 gives red 153, green 102 and blue 51.
                    int r = ((int)p.parData.ValueU32) & (int)0x000000FF;
                    int g = ((int)p.parData.ValueU32 & (int)0x0000FF00) >> 8;
                    int b = ((int)p.parData.ValueU32 & (int)0x00FF0000) >> 16;
                    this.TextBox_Control[p.parData.ParIdx].BackColor = System.Drawing.Color.FromArgb(r, g, b);
                    break;
                case CElement.Button:
                    break;
            }
        }

        /// <summary>
        /// Marks the box as being edited, so cyclic updates in Polling leave its text alone.
        /// </summary>
        private void TALMERO_OnEnter_TextBoxEvent(Object sender, EventArgs e)
        {
            int logicalIndex = (int)((TextBox)sender).Tag;
            this.parData[logicalIndex].ControlIsFocused = FocusState.True;
        }

        /// <summary>
        /// The first mouse-up after entering selects the whole text if nothing is selected yet, so
        /// a click readies the box for overwriting. The state then becomes True_DoNotSelectAll, so
        /// later clicks in the same edit only move the caret.
        /// </summary>
        private void TALMERO_OnMouseUp_TextBoxEvent(Object sender, MouseEventArgs e)
        {
            int tag = (int)((TextBox)sender).Tag;

            if (this.parData[tag].ControlIsFocused != FocusState.True_DoNotSelectAll)
            {
                if (TextBox_Control[tag].SelectionLength == 0)
                    TextBox_Control[tag].SelectAll();
            }

            this.parData[tag].ControlIsFocused = FocusState.True_DoNotSelectAll;
        }

        /// <summary>
        /// Ends editing. Cyclic updates resume for this control, the text goes back to the stored
        /// value (anything not committed with Enter is dropped), the orange marker is removed and
        /// the selection collapses.
        /// </summary>
        private void TALMERO_OnLeave_TextBoxEvent(Object sender, EventArgs e)
        {
            int tag = (int)((TextBox)sender).Tag;

            this.parData[tag].ControlIsFocused = FocusState.False;

            // Restore value after LostFocus event
            UpdateControlByType(this.parData[tag]);

            TextBox_Control[tag].BackColor = System.Drawing.SystemColors.Window;
            TextBox_Control[tag].Select(0, 0);
        }

        /// <summary>
        /// Enter parses the text by data type into parData and writes it. Escape only drops focus,
        /// and the Leave handler then restores the stored value. Any other key marks the box orange
        /// as edited.
        /// </summary>
        private void TALMERO_OnKeyDown_TextBoxEvent(Object sender, System.Windows.Forms.KeyEventArgs e)
        {
            int tag = (int)((TextBox)sender).Tag;
            string strVal;

            switch (e.KeyCode)
            {
                case Keys.Enter:
                    // Commas become dots before parsing, so 1,5 and 1.5 both give 1.5 for an F32.
                    strVal = TextBox_Control[tag].Text.Replace(",", ".");   // ignore system and use only Dot as seperator

                    switch (this.parData[tag].parData.DataType)
                    {
                        case DType.U32:
                            try
                            {
                                // U32 also accepts prefixed text: 0x1F gives 31 and 0b101 gives 5.
                                // Convert.ToUInt32 with base 16 accepts the 0x prefix itself,
                                // while the 0b prefix has to be stripped before base 2.
                                if (strVal.StartsWith("0x"))
                                {
                                    parData[tag].parData.ValueU32 = Convert.ToUInt32(strVal, 16);
                                }
                                else if (strVal.StartsWith("0b"))
                                {
                                    parData[tag].parData.ValueU32 = Convert.ToUInt32(strVal.Remove(0, 2), 2);
                                }
                                else
                                {
                                    if (UInt32.TryParse(strVal, NumberStyles.Any, CultureInfo.InvariantCulture, out uint val))
                                    {
                                        parData[tag].parData.ValueU32 = val;
                                    }
                                }
                            }
                            catch { }
                            break;
                        case DType.Hex32:
                            try
                            {
                                parData[tag].parData.ValueU32 = Convert.ToUInt32(strVal, 16);
                            }
                            catch { }
                            break;
                        case DType.Bin32:
                            try
                            {
                                parData[tag].parData.ValueU32 = Convert.ToUInt32(strVal, 2);
                            }
                            catch { }
                            break;
                        case DType.I32:
                            try
                            {
                                if (Int32.TryParse(strVal, NumberStyles.Any, CultureInfo.InvariantCulture, out int val))
                                {
                                    parData[tag].parData.ValueI32 = val;
                                }
                            }
                            catch { }
                            break;
                        case DType.F32:
                            try
                            {
                                if (float.TryParse(strVal, NumberStyles.Any, CultureInfo.InvariantCulture, out float val))
                                {
                                    parData[tag].parData.ValueF32 = val;
                                }
                            }
                            catch { }
                            break;
                        case DType.String:
                            // Strings take the raw text, without the comma replacement.
                            parData[tag].parData.ValueString = TextBox_Control[tag].Text;
                            break;
                    }

                    // Writes the stored value, which is the parsed one or, after a failed parse,
                    // the unchanged previous one. Clearing ActiveControl then raises Leave, which
                    // shows the stored value.
                    this.WriteParaValue(ref parData[tag]);

                    this.ActiveControl = null;
                    e.Handled = e.SuppressKeyPress = true;  // finished (no error beep)
                    break;
                case Keys.Escape:
                    this.ActiveControl = null;
                    e.Handled = e.SuppressKeyPress = true;  // finished (no error beep)
                    break;
                default:
                    // Orange marks uncommitted text until Enter or Leave resets the color.
                    TextBox_Control[tag].BackColor = Color.Orange;
                    break;
            }
        }

        /// <summary>
        /// Limits string parameters by UTF-8 bytes, not characters. With a limit of 8, seven ASCII
        /// letters plus one two-byte letter make 9 bytes and are rejected. A rejected change
        /// restores LastText and puts the caret one position back, where it stood before the typed
        /// character. Every accepted change, including those made by UpdateControlByType, becomes
        /// the new LastText.
        /// </summary>
        private void TALMERO_OnTextChanged_TextBoxEvent(Object sender, EventArgs e)
        {
            int tag = (int)((TextBox)sender).Tag;
            byte[] byteBuffer = this.StringToUtf8ByteBuffer(this.TextBox_Control[tag].Text);

            if ((this.parData[tag].parData.DataType == DType.String) && (byteBuffer.Length > this.maxParaStringLength))
            {
                int caretPos = TextBox_Control[tag].SelectionStart;
                TextBox_Control[tag].Text = this.parData[tag].LastText;
                TextBox_Control[tag].Select((caretPos - 1), 0);
            }

            this.parData[tag].LastText = TextBox_Control[tag].Text;
        }

        /// <summary>
        /// An open list counts as being edited, so cyclic updates do not change its selection until
        /// the choice is committed.
        /// </summary>
        private void TALMERO_OnDropDown_DropDownListEvent(Object sender, EventArgs e)
        {
            int logicalIndex = (int)((ComboBox)sender).Tag;

            this.parData[logicalIndex].ControlIsFocused = FocusState.True;
        }

        /// <summary>
        /// Blocks the wheel on a closed list so that scrolling over the panel does not change the
        /// selection; an open list still scrolls.
        /// </summary>
        private void TALMERO_MouseWheel_DropDownListEvent(object sender, MouseEventArgs e)
        {
            if (!((ComboBox)sender).DroppedDown)
                ((HandledMouseEventArgs)e).Handled = true;
        }

        /// <summary>
        /// Maps the chosen item position back through EnumValues: item 2 of 4, 7 and 9 stores
        /// ValueEnum 9. It then writes the value and clears the focus flag so cyclic updates
        /// resume.
        /// </summary>
        private void TALMERO_SelectionChangeCommitted_DropDownListEvent(object sender, EventArgs e)
        {
            int tag = (int)((ComboBox)sender).Tag;

            this.parData[tag].parData.ValueEnum = this.parData[tag].parData.EnumValues[ComboBox_Control[tag].SelectedIndex];
            this.WriteParaValue(ref parData[tag]);

            this.parData[tag].ControlIsFocused = FocusState.False;
        }

        /// <summary>
        /// Paints each item of an owner-drawn list. Items without focus get the normal background
        /// and their own text color, and the focused item is drawn in black. e.Index is -1 when
        /// there is no item, which returns after the focus rectangle is drawn.
        /// </summary>
        private void TALMERO_DrawItemEvent(object sender, DrawItemEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;
            Color foreColor = e.ForeColor;

            if ((e.State & DrawItemState.Focus) != DrawItemState.Focus)
            {
                e.DrawBackground();
            }
            else
            {
                foreColor = Color.Black;
            }

            e.DrawFocusRectangle();

            // Retrieve the index.
            int index = e.Index;

            // Exit if index is not within valid range. This case should not happen normally.
            if (index < 0 || index >= combo.Items.Count)
                return;

            // Retrieve the item to draw
            object item = combo.Items[index];
            // A null item is drawn as the literal text null instead of throwing.
            string text = item == null ? "null" : item.ToString();

            // Adjust color
            using (SolidBrush backgroundBrush = new SolidBrush(foreColor))
            {
                // Adjust rendering
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;

                e.Graphics.DrawString(
                    text,                   // string
                    e.Font,                 // font
                    backgroundBrush,        // brush
                    e.Bounds                // layout
                );
            }
        }

        /// <summary>
        /// MouseClick comes after the click has toggled Checked, so the new state is written.
        /// Toggling with the keyboard raises no MouseClick and writes nothing.
        /// </summary>
        private void TALMERO_MouseClickCheckBox_ControlEvent(Object sender, MouseEventArgs e)
        {
            int tag = (int)((CheckBox)sender).Tag;

            this.parData[tag].parData.ValueBool = CheckBox_Control[tag].Checked;
            this.WriteParaValue(ref parData[tag]);
        }

        /// <summary>
        /// Writes true as the command value, then sets ValueU32 to 0 locally; the write reply in
        /// Polling updates the record again.
        /// </summary>
        private void TALMERO_MouseClick_Button_ControlEvent(Object sender, MouseEventArgs e)
        {
            int tag = (int)((Button)sender).Tag;

            this.parData[tag].parData.ValueBool = true;
            this.WriteParaValue(ref parData[tag]);
            this.parData[tag].parData.ValueU32 = 0;
        }


        private void TALMERO_OnPaintEvent(Object sender, PaintEventArgs e)
        {
            // draw a checkbox
            CheckBox ctrl = (CheckBox)sender;

            System.Drawing.Point lefttop = new System.Drawing.Point(ctrl.ClientRectangle.Left, ctrl.ClientRectangle.Top);
            Rectangle myBoundRectangle = new Rectangle(lefttop, new Size(16, 16));

            Brush myBackgroundBrush = new SolidBrush(SystemColors.Control);
            e.Graphics.FillRectangle(ctrl.Enabled ? Brushes.White : myBackgroundBrush, myBoundRectangle);
            if (ctrl.Checked == true)
            {
                using (Font myFont = new Font("Wingdings", (float)11))
                {
                    e.Graphics.DrawString("\u00fc", myFont, Brushes.Black, myBoundRectangle);
                }
            }

            // Draw chcekbox frame
            e.Graphics.DrawRectangle(Pens.Black, myBoundRectangle);
        }

        /// <summary>
        /// Gives the byte count the string length check compares against maxParaStringLength.
        /// </summary>
        private byte[] StringToUtf8ByteBuffer(string s)
        {
            UTF8Encoding utf8Class = new UTF8Encoding();
            return utf8Class.GetBytes(s);
        }

        #region watch

        /// <summary>
        /// Add new watch entry.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void AddNewWatchEntry(Object sender, EventArgs e)
        {
            // Handles a watch menu item from UI_Create_Para_Control. The item Tag is the page and
            // the strip Tag is ParIdx, which is turned into the parameter address for the
            // page-based overload. The new watch appears once the next good cyclic reply rebuilds
            // the watch pages.
            ToolStripMenuItem currentMenu = (ToolStripMenuItem)sender;
            int pageIdx = (int)currentMenu.Tag;
            int logicalIndex = (int)currentMenu.GetCurrentParent().Tag;
            AddNewWatchEntry(this.parData[logicalIndex].parData.ParAddr, pageIdx);
        }

        /// <summary>
        /// Only addresses already in watchList are updated; non-cyclic parameters never enter it.
        /// </summary>
        private void UpdateWatchList(Parameter p)
        {
            if (this.watchList.ContainsKey(p.parData.ParAddr))
                this.watchList[p.parData.ParAddr] = p;
        }

        /// <summary>
        /// Called after each good cyclic reply. Update_WatchWindow loads the pages from Settings on
        /// first use, rebuilds them when an add or remove set update_in_progress, then writes the
        /// current values.
        /// </summary>
        private void UpdateWatchWindow()
        {
            this.Update_WatchWindow(ref watchList);
        }

        /// <summary>
        /// Click handler of the scope button. It only logs and opens or focuses the data recorder.
        /// </summary>
        private void rxNextData(Object sender, EventArgs e)
        {
            Logger2.Info(RM.GetString("K_409"));
            T_Rx_reading_OnTimeoutEvent();
        }

        /// <summary>
        /// Called at Ready: reopens the data recorder only if CloseOtherForms closed it during the
        /// reload.
        /// </summary>
        private void ReopenOtherForms()
        {
            if (reopenDataRec == true)
                T_Rx_reading_OnTimeoutEvent();
        }

        /// <summary>
        /// Opens the data recorder for this port, address and parameter array, or brings the
        /// existing one forward. formDataRec_Ref stays set until the FormClosed handler clears it,
        /// so one panel has at most one open recorder.
        /// </summary>
        private void T_Rx_reading_OnTimeoutEvent()
        {
            if (formDataRec_Ref != null)
            {
                formDataRec_Ref.Focus();
                return;
            }

            formDataRec_Ref = new Form_DataRec(this.comPort, this.adr, this.name, this.parData, null, null);
            formDataRec_Ref.FormClosed += new FormClosedEventHandler(CloseOtherForms_Event);
            formDataRec_Ref.Show();
        }

        /// <summary>
        /// Closing an open recorder sets reopenDataRec; with no recorder open the flag is cleared,
        /// so a later reload does not reopen one.
        /// </summary>
        private void CloseOtherForms()
        {
            if (formDataRec_Ref != null)
            {
                reopenDataRec = true;
                formDataRec_Ref.Close();
                return;
            }

            reopenDataRec = false;
        }

        /// <summary>
        /// Clears the reference so the next open creates a new form instead of focusing a closed
        /// one.
        /// </summary>
        private void CloseOtherForms_Event(Object sender, EventArgs e)
        {
            Logger2.Info("data rec closed");
            formDataRec_Ref = null;
        }

        #endregion setvalue


        #region FormHandler
        /// <summary>
        /// Receive callback registered with ComManager. It only queues the message; CallRx consumes
        /// it later on the UI thread through rxNextData.
        /// </summary>
        public void DevicePanelRxHandler(string comPort, MsgData msgData)
        {
            lock (q_LockThis)
            {
                MsgDataQueue.Enqueue(msgData);
            }
        }


        /// <summary>
        /// Opens the PDF exporter for all parameters
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenParametersPdfExport(object sender, EventArgs e)
        {
            // Stops new cyclic requests and shows the PDF export only for the admin button,
            // matched by its text. ShowDialog keeps the UI message loop running, so CallRx still
            // ticks. Clearing the queue afterwards drops replies that arrived meanwhile, before
            // cyclic reads resume.
            Logger2.Info(RM.GetString("K_365"));
            Button senderExport = (Button)sender;
            // lock parameter write and read will not work!
            do_cyclicUpdate = false;
            Form_ParameterPdfExport param_pdf_exp = new Form_ParameterPdfExport(name, ref parData, ref enumList, nrOfParameters);

            if (senderExport.Text.Equals(RM.GetString("Param_Set_Export_All_Def_for_PDF")))
            {
                param_pdf_exp.ShowDialog();
            }

            lock (q_LockThis) { MsgDataQueue.Clear(); }
            do_cyclicUpdate = true;
        }

        /// <summary>
        /// Opens a parameter exporter or saves the parameter file directly
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OpenAllParametersExport(object sender, EventArgs e)
        {
            // Shared by the admin export button, which opens the export dialog, and the plain
            // export button, which saves the parameter file directly without a dialog.
            Logger2.Info(RM.GetString("K_365"));
            Button senderExport = (Button)sender;
            // lock parameter write and read will not work!
            do_cyclicUpdate = false;
            Form_ParameterSetExport fExp = new Form_ParameterSetExport(this.windowName, name, ref parData, ref enumList, nrOfParameters, deviceData);

            if (senderExport.Text.Equals(RM.GetString("Param_Set_Export_All_Def")))
            {
                fExp.ShowDialog();
            }
            else
            {
                fExp.SaveParameterFile();
            }
            lock (q_LockThis) { MsgDataQueue.Clear(); }
            do_cyclicUpdate = true;
        }

        private void OpenParametersImport(object sender, EventArgs e)
        {
            // Import works through this panel's protocol and parData. OK triggers a full reload
            // through do_State_message, and Started turns cyclic reads back on. Cancel resumes
            // cyclic reads at once. The queue is cleared after the dialog either way.
            Logger2.Info(RM.GetString("K_363"));
            do_cyclicUpdate = false;
            Form_ParameterSetImport fImp;
            fImp = new Form_ParameterSetImport(name, protocol, comPort, adr, ref parData, ref enumList, nrOfParameters);

            switch (fImp.ShowDialog())
            {
                case DialogResult.OK:
                    // When everything worked just take a refresh.
                    do_State_message = true;
                    break;
                case DialogResult.Cancel:
                    do_cyclicUpdate = true;
                    break;
                default:
                    break;
            }

            lock (q_LockThis) { MsgDataQueue.Clear(); }
        }

        private void Form_DevicePanel_TALMERO_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Stops the tick loop, saves the watch pages to Settings if they were ever loaded,
            // disposes the panel's controls and unregisters the receive handler from the port.
            Logger2.Info(RM.GetString("K_215") + this.Text);
            do_MAIN_TIMER_TICK = false;

            // watch window
            if (this.watchWindow != null)
            {
                Settings.WatchPages(this.watchWindow);
            }

            ClearAllControlMained();
            cm.ReleasePort(comPort, DevicePanelRxHandler);
        }


        /// <summary>
        /// Queue readers handed to the protocol calls. Both return the oldest queued message, or
        /// null when the queue is empty; the string argument is ignored.
        /// </summary>
        private MsgData rxNextData(string s)
        {
            return rxNextData();
        }
        private MsgData rxNextData()
        {
            lock (q_LockThis)
            {
                if (MsgDataQueue.Count > 0)
                {
                    return MsgDataQueue.Dequeue();
                }
            }
            return null;
        }


        /// <summary>
        /// Disposes the designer's component container, then lets the base form release its own
        /// resources.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Release used objects
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            // Call the method of the base class.
            base.Dispose(disposing);
        }

        #endregion FormHandler
    }

    /// <summary>
    /// The TALMERO panel's texts by key; no resource table holds them, so each is its key.
    /// </summary>
    public static class RM
    {
        /// <summary>
        /// The returned text equals the key, so comparisons such as the export handlers'
        /// button-text checks hold as long as both sides use the same key.
        /// </summary>
        public static string GetString(string key)
        {
            return key;
        }
    }

    /// <summary>
    /// Keys for the error texts read into the err fields at construction. Each constant's value is
    /// its own name.
    /// </summary>
    public static class RES_MIR
    {
        public const string err_1 = "err_1";
        public const string err_2 = "err_2";
        public const string err_3 = "err_3";
        public const string err_4 = "err_4";
        public const string err_5 = "err_5";
        public const string err_6 = "err_6";
        public const string err_7 = "err_7";
        public const string err_12 = "err_12";
        public const string err_15 = "err_15";
    }
}
