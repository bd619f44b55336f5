/*
 * Shows one device's parameters in a three-column window: a list of groups, the table of the
 * selected group, and a watch tab. A background thread runs PD32Stack on the UI thread through
 * Invoke about every 10 ms. PD32Stack is a state machine over ReadPhase. It reads a two-part
 * configuration number from the device and opens the matching McgFileReader archive. It then
 * fetches every parameter block, builds one TableLayoutPanel per group and enters a loop. The loop
 * sends any write the user asked for, with retries, and otherwise reads the parameters in cycList
 * one at a time. Replies arrive on the ComManager side in DevicePanelRxHandler, are queued under
 * rxPd32Lock, and are polled back out by Step3RxHandler; setting mcgChk restarts the whole
 * sequence from Idle.
 */
namespace CYBERA
{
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
    using App;
    using Localization;

    public class Form_DevicePanel_PD32 : Form_DevicePanel_Base
    {
        /// <summary>
        /// One entry of the sorted description list built from the archive. Group headlines use
        /// their group key as parMod and 0 as parAdr. Parameter entries carry the module, address,
        /// data type, permission and the archive's cyclic-watch flag in watch.
        /// </summary>
        public class McgList
        {
            public int parId;   //parMod * 1000 + parAdr
            public int parMod;  //parameter module
            public int parAdr;  //parameter address
            public DType dataType;  //corresponding parameter data type
            public McgFileReader.MCG_PERMISSION permission;   //parameter access permission
            public bool watch;      //watch flag
            public string name = StringTable.StringSlot016();   //corresponding parameter name

            public McgList()
            {

            }

            public McgList(int m, int p, string n, DType dt, McgFileReader.MCG_PERMISSION perm, bool w)
            {
                parMod = m;                 //parameter module
                parAdr = p;                 //parameter address
                name = n;                   //parameter name
                dataType = dt;              //data type
                // Example: module 2, address 15 gives 2015. The identifier stays unique only while
                // parAdr is below 1000.
                parId = parMod * 1000 + parAdr;     //calculated parameter identifier
                permission = perm;          //parameter access permission
                watch = w;                  //watch flag
            }
        }

        /// <summary>
        /// One entry of the round-robin read list used by the cyclic loop. The loop polls an entry
        /// only while watch is true, and callers always recompute watch as cycMsk != 0. REC in
        /// cycMsk comes from the displayed group and WAT from the watch tab.
        /// </summary>
        public class CycList
        {
            public bool watch;  // true...the corresponding parameter is included in the watch list
            public uint setMsk; //watch bit mask: 1 = group watch, 2 = separate watch
            public uint cycMsk; //watch bit mask: 1 = group watch current, 2 = separate watch current
            public int parMod;  //parameter module
            public int parAdr;  //parameter address
            public int parId;   //identifier = mod * 1000 + adr
            public int parIdx;  //visual index

            /// <summary>
            /// The constructor fills only setMsk, so cycMsk stays 0 and watch stays false. The
            /// entry is not polled until EnableGroupSelection or WatchChangedHandler sets a bit in
            /// cycMsk, or until RefreshWatchList forces the parameter 0 entry on.
            /// </summary>
            public CycList(int m, int a, int i, uint c)
            {
                parMod = m;             //parameter module
                parAdr = a;             //parameter address
                parIdx = i;             //visual list index
                setMsk = c;             //watch status: 1 = watch (via group), 2 = watch (via single sel.)
                parId = parMod * 1000 + parAdr; //calculated parameter id
            }
        }

        /// <summary>
        /// One row of the watch tab, which owns its four controls and its tooltip. digits and
        /// mcgFlags are cached copies so SetWatchToolTip can format the raw value through
        /// ConvertValue without touching parPD16.
        /// </summary>
        public class WatchEntry
        {
            public int parId;
            public int parMod;
            public int parAdr;
            public uint digits;
            public ushort mcgFlags;
            public CheckBox chkBox = new CheckBox();
            public Label nameLabel = new Label();
            public TextBox valueTextBox = new TextBox();
            public Label unitLabel = new Label();
            public ToolTip toolTip = new ToolTip();
        }

        #region Attribute

        /// <summary>
        /// Each case of PD32Stack handles one phase and sets the next one. Closed has no successor,
        /// so the panel stays idle there until the form closes.
        /// </summary>
        private enum ReadPhase : int
        {
            Idle,                   //SET VARS
            SendReadValue,          //REQUEST AKF CONFIGURATION STORED
            ReceiveReadValue,       //EVALUATE AKF CONFIGURATION STORED
            SendReadValueHigh,      //REQUEST AKF CONFIGURATION STORED BIG BASE
            ReceiveReadValueHigh,   //EVALUATE AKF CONFIGURATION STORED BIG BASE
            LoadMcg,                //LOAD PARAMETER DESCRIPTION FILE
            SendReadBlock,          //REQUEST PARAMETER BLOCK
            ReceiveReadBlock,       //RECEIVE PARAMETER BLOCK
            BuildControls,          //VALIDATE PARAMETERS AND BUILD LIST
            FinishLoad,             //SHOW PARAMETER TABLE
            StartCyclic,            //START CYCLIC PARAMETER UPDATE
            CyclicLoop,             //CYCLIC PARAMETER UPDATE LOOP
            ErrorState,             //ERROR EXIT
            Closed                  //EXIT
        }

        #region Form_DevicePanel ATTRIBUTE

        /// <summary>
        /// The header window that hosts the function buttons added by AddControls and supplies
        /// Owner; ModifyFctButton enables or disables all of them at once.
        /// </summary>
        private Form_DevicePanel_Header hooper;   //instance of device device management tag page window
        private Devices dvGrp;              //database of device groups
        private Device dvInfo;              //device information data

        private string comPort = "";        //communication port
        private byte busAdr;                //bus address
        private string devName;             //device description
        private PD32Protocol pd32;          //protocol instance
        private string dlgState;            //tag page title = "comPort busAdr devName"
        private DeviceState devState;       //device status
        /// <summary>
        /// The block index passed to SendReadParaBlock. It is reset to 0 before the first block,
        /// and PD32Stack increments it each time ReceiveParaBlock reports RX_BLOCK_NEXT.
        /// </summary>
        private byte globReq;               //index of requested parameter block
        /// <summary>
        /// Created anew in LoadMcg from dvInfo.akf and then used for value/digit conversion,
        /// tooltips, enum lists and languages. AddControls and UpdateParameterTable need it, so
        /// they only work after LoadMcg has run.
        /// </summary>
        private McgFileReader devArchive = null; //archive with accompanying data
        private int akfLanguage = 0;        //current language
        private string mcgFileName = "";
        private string lastMsg;             //last message shown to the user
        private string lastErrorEvent = StringTable.StringSlot016();
        private readonly string errorParamWrite = StringTable.StringSlot2096();
        private readonly string errorCyclicTimeout = StringTable.StringSlot2097();
        /// <summary>
        /// Reset to 0 in Idle and BuildControls; BuildParamList copies it into the ParIdx of each
        /// headline entry.
        /// </summary>
        private int parIdx;
        private int globIdx;                //index of current parameter group
        private int currParGroup;           //selected parameter group
        private int cycTimeoutCount;        //number of successive cyclic update timeouts
        private bool watchTableReady;       //watch table has been built
        /// <summary>
        /// When false, the cyclic loop issues no new read requests, although pending replies are
        /// still evaluated. It is cleared while scope, recorder, export and import windows use the
        /// port, and StartCyclic sets it again after a reload.
        /// </summary>
        private bool cyclicPauseFuse;       //cyclic update allowed
        /// <summary>
        /// Set by a successful import or a language change. PD32Stack checks it on its next pass,
        /// saves the watch selection, empties the watch tab and starts over at Idle, which rebuilds
        /// every table.
        /// </summary>
        private bool mcgChk;                //reload of parameter configuration requested
        /// <summary>
        /// The parIdx used for the parameter 0 entry that RefreshWatchList adds to cycList. That
        /// entry has no table row, so a reply for it updates no control.
        /// </summary>
        private const int endOfTable = 999999;
        /// <summary>
        /// Bit in CycList masks set while the parameter's group is the one shown.
        /// </summary>
        private const uint REC = 0x0001;
        /// <summary>
        /// Bit in CycList masks set while the parameter is checked in the watch tab.
        /// </summary>
        private const uint WAT = 0x0002;
        /// <summary>
        /// Starts at -1 so that the first FindIndex in RefreshWatchList searches from index 0.
        /// </summary>
        private int currCycIdx = -1;        //current index of cyclic update list
        /// <summary>
        /// Counts RefreshWatchList calls since the last wrap of currCycIdx. A value above 1 at a
        /// wrap means at least one other entry was polled in that round.
        /// </summary>
        private int currCycCount = 0;       //number of cyclic update sequences before the next cyclic update list index change

        public const int GROUP_HEADLINE_ID_FACTOR = 10000;
        public const int MAIN_TIMER_INTERVAL_INIT = 10;     //millisec
        public const int CYCLICUPDATE_INTERVAL = 100;   //millisec
        public const int CYCLIC_TIMEOUT_CNT_MAX = 3;        //maximum number of timeouts - afterwards leave loop

        public const int MAX_PARAM_TABLES_COUNT = 50;   //there must be space for all defined parameter groups in archive file
        public const int MAX_PARAM_COUNT = 500;         //500 x 6 = 3.000 parameters
        private int allParsCounterMax = 0;  //number of parameters and headlines in all tables
        private const int MAX_CHAR_NUMBER_EDIT = 26;        //maximum number of bytes of an edit field
        /// <summary>
        /// Added to the parId key of unchecked watch entries. Example: parameter 2015 unchecked is
        /// stored under 100002015, so all checked entries (keys below 100000000) sort ahead of
        /// unchecked ones in the watch table.
        /// </summary>
        private const int JUMP_WATCHNOTSET = 100000000;     //key offset of unselected watch entries

        /// <summary>
        /// Result codes compared with the values returned by the PD32Protocol receive calls; 0
        /// means no complete answer yet.
        /// </summary>
        private const int RX_ERROR = -1;
        private const int RX_PENDING = 0;
        private const int RX_OK = 1;
        private const int RX_BLOCK_NEXT = 3;

        /// <summary>
        /// Bits in the archive's parameter flags: signed interpretation for ConvertValue, cyclic
        /// watching, and inclusion in parameter files.
        /// </summary>
        private const ushort MCG_FLAG_SIGNED = 0x0010;
        private const ushort MCG_FLAG_CYCLIC_WATCH = 0x0100;
        private const ushort MCG_FLAG_SAVE_TO_PARAM_FILE = 0x0200;

        /// <summary>
        /// Bits of dvInfo.state that AddControls tests before offering the recorder and
        /// operation-unit buttons.
        /// </summary>
        private const int STATE_HAS_RECORDER = 0x0080;
        private const int STATE_OPERATION_UNIT = 0x0400;
        #endregion

        #region Table layout constants

        private const int LAY_SEL_WDTH = 200;   //width of parameter selection
        private const int LAY_PAR_TAB_COL0 = 70;
        private const int LAY_PAR_TAB_COL3 = 53;
        private const int LAY_PAR_TAB_ROHE = 28;

        #endregion

        #region Data

        /// <summary>
        /// Enum choices per archive parameter key, rebuilt in LoadMcg and cleared by
        /// DeleteControlTable.
        /// </summary>
        private Dictionary<int, List<PD16EnumEntry>> pd16ParEnums = new Dictionary<int, List<PD16EnumEntry>>();  //list of parameter enums
        /// <summary>
        /// Received values keyed by parId, filled across all blocks by ReceiveParaBlock.
        /// BuildParamList reads rxPd32Paras[parId].value for every parameter entry, so
        /// ValidateMcgList_to_rxParameters must remove the entries without a value first.
        /// </summary>
        private SortedList<int, PD32Protocol.ParaStruct> rxPd32Paras = new SortedList<int, PD32Protocol.ParaStruct>();
        /// <summary>
        /// Sorted by key. checkMcgList and BuildParamList assign every parameter to the nearest
        /// headline before it in key order. The device headline at key -10 comes first.
        /// </summary>
        private SortedList<int, McgList> mcgList = new SortedList<int, McgList>();
        /// <summary>
        /// The order of this list is the polling order. Entries are added by
        /// SetParameterSelectionControl, plus the parameter 0 entry appended by RefreshWatchList.
        /// </summary>
        private List<CycList> cycList = new List<CycList>();

        /// <summary>
        /// Holds the module and address of the current cyclic read request.
        /// </summary>
        private PD32Protocol.PD32Data REC_pd32 = new PD32Protocol.PD32Data();
        /// <summary>
        /// The pending write: target row index, address, value in digits, retry count, and the
        /// request flag that the cyclic loop acts on.
        /// </summary>
        private PD32Protocol.PD32Data SET_pd32 = new PD32Protocol.PD32Data();
        /// <summary>
        /// Reused as the target of every single-parameter reception, including the configuration
        /// reads and write echoes.
        /// </summary>
        private PD32Protocol.ParaStruct rxParameter = new PD32Protocol.ParaStruct();
        #endregion

        #region Form elements

        /// <summary>
        /// Static, so one scope window is shared by all panel instances; a second click on any
        /// panel only focuses the open one.
        /// </summary>
        private static Form_DataRec frmScope;
        private Button NEWbtnRECR, NEWbtnOUNI, NEWbtnLDAT, NEWbtnSDAT;
        private ComboBox selLANG;
        private Thread cycTask;
        private bool dlgThreadRun;
        private ReadPhase pd32State;
        private bool InitTooltip1;
        private bool InitTooltip2;
        private bool watchingMode;
        /// <summary>
        /// Indexed by the position of the entry in mcgList (j in BuildParamList). The control
        /// arrays below use the same index, and headlines occupy slots too.
        /// </summary>
        private Parameter[] parPD16 = new Parameter[MAX_PARAM_COUNT];
        /// <summary>
        /// Indexed by the group selection index, which matches the item index in lbGrpCtrl.
        /// </summary>
        private TableLayoutPanel[] grpTable = new TableLayoutPanel[MAX_PARAM_TABLES_COUNT]; //for each group a parameter list
        private Label[] lblParId = new Label[MAX_PARAM_COUNT];    //constant modul number . address
        private Label[] lblParName = new Label[MAX_PARAM_COUNT];  //constant parameter name
        private Label[] lblParUnit = new Label[MAX_PARAM_COUNT];  //constant parameter unit
        private TextBox[] edtPara = new TextBox[MAX_PARAM_COUNT]; //dynamic parameter value element (editable or constant 
        private ComboBox[] selPara = new ComboBox[MAX_PARAM_COUNT]; //dynamic parameter value element (selection)
        private ToolTip[] tooltip = new ToolTip[MAX_PARAM_COUNT];      //tooltip of each parameter with help information

        private IContainer components = null;
        private ListBox lbGrpCtrl;
        private TableLayoutPanel tlpMain;
        private TabControl tbcWatch;
        private TabPage tabTable;
        private Panel tlpParTable;

        private TableLayoutPanel watchTLP = new TableLayoutPanel();
        /// <summary>
        /// Keys are the parId for checked rows and parId + JUMP_WATCHNOTSET for unchecked ones. The
        /// sort order therefore equals the display order, with checked rows first.
        /// </summary>
        private SortedList<int, WatchEntry> watchIdxList = new SortedList<int, WatchEntry>();

        #endregion

        #region communication

        private ComManager comManager;
        /// <summary>
        /// Filled by DevicePanelRxHandler and drained by Step3RxHandler, both under rxPd32Lock. It
        /// is cleared before every request, so a late reply to an earlier request is not taken as
        /// the answer.
        /// </summary>
        private Queue<MsgData> devicePanelMsgQ = new Queue<MsgData>();

        /// <summary>
        /// Parameters flagged for cyclic watching, keyed by parameter id; the watch tab is built
        /// from this list.
        /// </summary>
        private SortedList<int, Parameter> watchList = new SortedList<int, Parameter>();
        private readonly object rxPd32Lock = new object();

        #region timer
        private Stopwatch stpTimReception = new Stopwatch();
        private Stopwatch stpTimCycl_dat = new Stopwatch();
        /// <summary>
        /// Guards the configuration and block reads during loading. It is re-armed for every
        /// request, so the limit applies per request and not to the whole load.
        /// </summary>
        private TimeoutClass loadTimeout = new TimeoutClass();
        /// <summary>
        /// The pause between the end of one cyclic read and the start of the next,
        /// CYCLICUPDATE_INTERVAL ms.
        /// </summary>
        private TimeoutClass cyclicUpdateTimeout = new TimeoutClass();
        /// <summary>
        /// Running only while a cyclic read reply is awaited. Its IsRunning state, together with
        /// that of setParaValueTimeout, picks the branch of the cyclic loop.
        /// </summary>
        private TimeoutClass getParaValueTimeout = new TimeoutClass();
        /// <summary>
        /// Running only while a write echo is awaited. That branch takes priority over all others
        /// in the cyclic loop.
        /// </summary>
        private TimeoutClass setParaValueTimeout = new TimeoutClass();

        #endregion timer
        #endregion communication

        #endregion ATTRIBUTE

        #region interface

        #region Constructor

        /// <summary>
        /// Connects the port with DevicePanelRxHandler as receiver and restores the saved window
        /// bounds and group. It creates the polling thread without starting it; the Shown handler
        /// starts it, so PD32Stack first runs once the form is visible.
        /// </summary>
        public Form_DevicePanel_PD32(Form_DevicePanel_Header parent, DeviceData dd)
        {
            InitializeComponent();

            hooper = parent;
            Owner = hooper.Owner;
            comPort = dd.comPort;
            busAdr = dd.adr;
            devName = dd.name;
            pd32 = new PD32Protocol();

            dvGrp = Devices.Instance;
            dvInfo = dvGrp.GetDeviceInfo(comPort, busAdr);

            comManager = ComManager.Instance;
            comManager.ConnectPort(comPort, dvInfo.protocolType, DevicePanelRxHandler, 0, Parity.None);

            // This key names the Settings entries for bounds, group, language and watch list. Two
            // panels with the same port, address and name therefore share saved settings.
            dlgState = string.Join(StringTable.StringSlot133(), new string[] { comPort, busAdr.ToString(), devName });

            Settings.Bounds(WndType.Device, dlgState, DesktopBounds, WindowState);
            // A saved group index that no longer exists is reset to 0 in FinishLoad.
            currParGroup = Settings.ParGroup(dlgState);

            pd32State = ReadPhase.Idle;
            Text = StringTable.StringSlot537() + comPort + StringTable.StringSlot172() + busAdr.ToString() + StringTable.StringSlot188() + devName;
            Logger2.Info(StringTable.StringSlot2227() + Text);
            /* INITIALISATION */
            tlpMain.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, LAY_SEL_WDTH);
            // The polling loop in DlgTask runs while this is true; FormClosing clears it.
            dlgThreadRun = true;

            // A background thread, so it does not keep the process alive after the form is gone.
            cycTask = new Thread(DlgTask)
            {
                Name = StringTable.StringSlot2099() + dlgState,
                IsBackground = true
            };

        }

        #endregion

        /// <summary>
        /// Subscribed to Shown in InitializeComponent; this is where the polling thread starts.
        /// </summary>
        private void DlgTask(object i, EventArgs j)
        {
            cycTask.Start();
        }

        public override string GetWindowName()
        {
            return dlgState;
        }

        public override void SetForeground(bool mode)
        {
            Logger2.Debug(string.Format(StringTable.StringSlot2100(), dlgState, mode));
        }

        public override DeviceState GetStatus()
        {
            return devState;
        }

        #endregion

        #region CYCLIC TASK

        /// <summary>
        /// Invoke marshals PD32Stack onto the UI thread, so the state machine and the control event
        /// handlers never run at the same time. An exception from PD32Stack or from Invoke, such as
        /// one thrown once the window handle is gone, is discarded and the loop continues after the
        /// sleep.
        /// </summary>
        private void DlgTask()
        {
            Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
            while (dlgThreadRun)
            {
                try
                {
                    Invoke((MethodInvoker)PD32Stack);            //handle parameter request and update
                }
                catch
                {
                    //IGNORE
                }
                Thread.Sleep(MAIN_TIMER_INTERVAL_INIT);
            }
            Logger2.Verbose(string.Format(StringTable.StringSlot1236(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
        }

        #endregion CYCLIC TASK

        #region form initialisation

        /// <summary>
        /// Adds the function buttons to the header once loading has finished. Scope is always
        /// added. Recorder and operation unit need both a device state bit and user level UL_C or
        /// higher. The language box needs more than one archive language. Export and import need a
        /// loaded archive, and import also needs UL_C.
        /// </summary>
        private void AddControls()
        {
            Button btnSCOPE = new Button() { Text = StringTable.StringSlot994(), Tag = FCT_MODE.SCOPE };
            btnSCOPE.Click += NEWevtBtnSCOPE_Click;
            hooper.AddFctControl(FCT_MODE.SCOPE, btnSCOPE);

            if ((NEWbtnRECR == null) && ((dvInfo.state & STATE_HAS_RECORDER) == STATE_HAS_RECORDER) && ((int)Settings.UserLevel >= (int)UserLevel2.UL_C))
            {
                NEWbtnRECR = new Button() { Text = StringTable.StringSlot2228(), Tag = FCT_MODE.RECORDER };
                NEWbtnRECR.Click += NEWevtBtnRECR_Click;
                hooper.AddFctControl(FCT_MODE.RECORDER, NEWbtnRECR);
            }

            if ((NEWbtnOUNI == null) && ((dvInfo.state & STATE_OPERATION_UNIT) == STATE_OPERATION_UNIT) && ((int)Settings.UserLevel >= (int)UserLevel2.UL_C))
            {
                NEWbtnOUNI = new Button() { Text = StringTable.StringSlot2229(), Tag = FCT_MODE.OP_UNIT };
                NEWbtnOUNI.Click += NEWevtBtnOUNI_Click;
                hooper.AddFctControl(FCT_MODE.OP_UNIT, NEWbtnOUNI);
            }

            // Uses devArchive, which LoadMcg always sets before FinishLoad calls this method.
            long iLC = devArchive.GetLanguages().Count;

            if ((selLANG == null) && (iLC > 1))
            {
                selLANG = new ComboBox
                {
                    DataSource = devArchive.GetLanguages()
                };
                hooper.AddFctControl(FCT_MODE.LANGUAGE, selLANG);
                // Falls back to the first language when the stored index is out of range; for
                // example, a stored 3 with two languages selects 0.
                selLANG.SelectedIndex = (akfLanguage < iLC) ? akfLanguage : 0;
                selLANG.SelectionChangeCommitted += new EventHandler(NEWevtSEL_ABOUT_ChgLanguage);
            }

            // 0xFFFFFFFF marks that no archive is in use; ReceiveReadValue or LoadMcg set it.
            if (dvInfo.akf != 0xFFFFFFFF)
            {
                NEWbtnLDAT = new Button() { Text = StringTable.StringSlot2162(), Tag = FCT_MODE.PARAMETER_EXPORT };
                NEWbtnLDAT.Click += new EventHandler(NEWevtBtnLDAT_Click);
                hooper.AddFctControl(FCT_MODE.PARAMETER_EXPORT, NEWbtnLDAT);

                if ((int)Settings.UserLevel >= (int)UserLevel2.UL_C)
                {
                    NEWbtnSDAT = new Button() { Text = StringTable.StringSlot1524(), Tag = FCT_MODE.PARAMETER_IMPORT };
                    NEWbtnSDAT.Click += new EventHandler(NEWevtBtnSDAT_Click);
                    hooper.AddFctControl(FCT_MODE.PARAMETER_IMPORT, NEWbtnSDAT);
                }
            }

            // Re-enables all header buttons, which a language change disabled.
            hooper.ModifyFctButton(FCT_MODE.ALL_CTRLS, true, StringTable.StringSlot016());
        }

        /// <summary>
        /// Disposes every dynamically created table and row control and clears the enum, watch and
        /// cyclic lists, so a reload builds everything from scratch. The selection handler is
        /// detached before the items are cleared, so clearing cannot call EnableGroupSelection
        /// against disposed tables.
        /// </summary>
        private void DeleteControlTable()
        {
            Logger2.Debug(StringTable.StringSlot2230());

            for (int i = 0; i < MAX_PARAM_TABLES_COUNT; i++) //delete tables
            {
                if (grpTable[i] != null)
                {
                    grpTable[i].Dispose();
                }
            }

            for (int i = 0; i < MAX_PARAM_COUNT; i++) //delete labels
            {
                if (lblParId[i] != null)
                {
                    lblParId[i].Dispose();
                }

                if (lblParName[i] != null)
                {
                    lblParName[i].Dispose();
                }

                if (lblParUnit[i] != null)
                {
                    lblParUnit[i].Dispose();
                }

                if (edtPara[i] != null)
                {
                    edtPara[i].Dispose();
                }

                if (selPara[i] != null)
                {
                    selPara[i].Dispose();
                }

                if (tooltip[i] != null)
                {
                    tooltip[i].Dispose();
                }
            }
            // Zero rows means SetControlActivity and EnableGroupSelection visit no parPD16 slots
            // until BuildParamList runs again.
            allParsCounterMax = 0;

            //delete enums
            pd16ParEnums.Clear();

            //delete watched parameters
            watchList.Clear();

            //delete cyclic update list
            cycList.Clear();

            //delete list box
            lbGrpCtrl.SelectedIndexChanged -= new System.EventHandler(ParameterSelectionHndl);
            lbGrpCtrl.Items.Clear();
        }


        #endregion

        #region PROTOCOL HANDLER

        //PD32STACK handles all relevant PD32 communication: 
        //[1] reads the stored AKF configuration and loads the matching parameter description file
        //[2] reads all available parameters block by block and builds the parameter tables
        //[3] cyclically refreshes the watched parameter values
        //[4] writes parameter values requested by the user
        //timing is realized by timeout classes
        private void PD32Stack()
        {
            // Handles a reload request before the switch. The watch selection is saved while
            // watchIdxList still holds it, and the tab is then emptied so RefreshWatchValues sees
            // a count mismatch and rebuilds it.
            if (mcgChk)
            {
                mcgChk = false;
                UpdatePowerDownWatchList();
                WatchWindowClear();
                pd32State = ReadPhase.Idle;
            }

            switch (pd32State)
            {
                #region [0] SET VARS

                // Clears everything and hides the tables and the watch tab; the group list stays
                // disabled until FinishLoad.
                case ReadPhase.Idle:

                    DeleteControlTable();
                    watchTableReady = false;
                    RefreshGroupSelection(false);

                    parIdx = 0;
                    globIdx = -1;
                    lbGrpCtrl.Enabled = false;
                    // Measures the load time that FinishLoad logs.
                    stpTimReception.Start();

                    pd32State = ReadPhase.SendReadValue;
                    break;
                #endregion

                #region [1] FIND OUT AKF CONFIGURATION STORED

                case ReadPhase.SendReadValue:
                    Logger2.Debug(string.Format(StringTable.StringSlot2231(), comPort, busAdr));
                    // Reads parameter 0.000, the high part of the configuration number.
                    pd32.SendReadParaValue(comPort, busAdr, 0, 0);

                    loadTimeout.Set(1000);

                    pd32State = ReadPhase.ReceiveReadValue;
                    break;
                #endregion

                #region [2] EVALUATE AKF CONFIGURATION STORED

                case ReadPhase.ReceiveReadValue:

                    // dataType here holds a receive status (RX_*), not a data type.
                    int dataType = pd32.ReceiveParameter(comPort, busAdr, ref rxParameter, Step3RxHandler);

                    if (dataType == RX_OK)
                    {
                        // Otherwise the value becomes the high part: value * 1000000. For example,
                        // 12 gives 12000000 before the second read adds the low part.
                        if (rxParameter.value == 0xBADEAFFE)   //no AKF configuration stored
                        {
                            dvInfo.akf = 0xFFFFFFFF;
                            pd32State = ReadPhase.LoadMcg;
                        }
                        else
                        {
                            dvInfo.akf = rxParameter.value * 1000000;
                            pd32State = ReadPhase.SendReadValueHigh;
                        }
                    }

                    // The timeout is only acted on once the shared port is free. The message box
                    // is modal, so this pass of PD32Stack waits for the user.
                    if (loadTimeout.TimeOver(false) && comManager.IsPortFree(comPort))  //exceptional case
                    {
                        loadTimeout.Disable();
                        lastMsg = StringTable.StringSlot2232();
                        Logger2.Info(lastMsg);
                        //show error message and wait for shutdown
                        TalmeroMessageBox.Show(StringTable.StringSlot2108() + lastMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        devState = DeviceState.TIMEOUT;
                        pd32State = ReadPhase.Closed;
                    }
                    break;
                #endregion

                #region [3] FIND OUT AKF CONFIGURATION STORED BIG BASE

                case ReadPhase.SendReadValueHigh:
                    Logger2.Debug(string.Format(StringTable.StringSlot2233(), comPort, busAdr));
                    // Reads parameter 0.001, the low part of the configuration number.
                    pd32.SendReadParaValue(comPort, busAdr, 0, 1);

                    loadTimeout.Set(500);

                    pd32State = ReadPhase.ReceiveReadValueHigh;
                    break;
                #endregion

                #region [4] EVALUATE AKF CONFIGURATION STORED BIG BASE

                case ReadPhase.ReceiveReadValueHigh:

                    dataType = pd32.ReceiveParameter(comPort, busAdr, ref rxParameter, Step3RxHandler);

                    if (dataType == RX_OK)
                    {
                        // Adds the low part scaled by 100. Example: 12 and then 345 give 12000000
                        // + 34500 = 12034500.
                        dvInfo.akf += rxParameter.value * 100;
                        loadTimeout.Disable();
                        pd32State = ReadPhase.LoadMcg;
                    }

                    if (loadTimeout.TimeOver(false) && comManager.IsPortFree(comPort))  //exceptional case
                    {
                        loadTimeout.Disable();
                        lastMsg = StringTable.StringSlot2232();
                        Logger2.Info(lastMsg);
                        //show error message and wait for shutdown
                        TalmeroMessageBox.Show(StringTable.StringSlot2108() + lastMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        devState = DeviceState.TIMEOUT;
                        pd32State = ReadPhase.Closed;
                    }
                    break;
                #endregion

                #region [5] LOAD PARAMETER DESCRIPTION FILE

                case ReadPhase.LoadMcg:
                    // Created even for the sentinel; in that case no archive is opened and
                    // BuildControls later fills mcgList through CreateDummyParameter.
                    devArchive = new McgFileReader(dvInfo.akf);
                    if (dvInfo.akf == 0xFFFFFFFF)
                    {
                        globReq = 0;
                        rxPd32Paras.Clear();
                        pd32State = ReadPhase.SendReadBlock;
                        break;
                    }
                    akfLanguage = Settings.AkfLanguage(dlgState);
                    // Opens the archive in the stored language. The archive is accepted only if it
                    // lists at least one parameter; otherwise the else branch handles it.
                    if ((devArchive.Open(akfLanguage, out mcgFileName)) && (devArchive.ParameterCount() > 0))
                    {
                        mcgList.Clear();
                        // Key -10 sorts ahead of any non-negative group key, so the device-name
                        // headline becomes the first group.
                        mcgList.Add(-10, new McgList(-10, 0, devArchive.DeviceName, DType.GroupHeadline, McgFileReader.MCG_PERMISSION.READ, false));
                        foreach (var element in devArchive.GetGroupList())
                        {
                            // Adds one headline per archive group, keyed by its group key.
                            mcgList.Add(element.Key, new McgList(element.Key, 0, element.Value, DType.GroupHeadline, McgFileReader.MCG_PERMISSION.READ, false));
                        }

                        foreach (var element in devArchive.GetParameterSet())
                        {
                            // parameters 0.000 and 0.001 are always listed, all others only with access permission
                            if (((element.Value.parMod == 0) && (element.Value.parAdr == 0 || element.Value.parAdr == 1))
                                || (element.Value.permission != McgFileReader.MCG_PERMISSION.NONE))
                            {
                                // Parameters are keyed by their archive key. The cyclic-watch flag
                                // becomes McgList.watch, which checkMcgList does not count as
                                // group content.
                                mcgList.Add(element.Key, new McgList(element.Value.parMod, element.Value.parAdr,
                                    element.Value.name, element.Value.dataType, element.Value.permission,
                                    (element.Value.flags & MCG_FLAG_CYCLIC_WATCH) == MCG_FLAG_CYCLIC_WATCH));
                            }
                        }
                        // Removes groups that would show no rows before any table is built.
                        checkMcgList();

                        pd16ParEnums.Clear();

                        // Copies enum choices keyed by archive key. SetParameterSelectionControl
                        // looks them up by parPD16_32.id, so a choice list only reaches its
                        // control when the archive key equals the parameter id.
                        foreach (var element in devArchive.GetParameterSet())
                        {
                            if (element.Value.enumList.Count() > 0)
                            {
                                List<PD16EnumEntry> lstPD16Enum = new List<PD16EnumEntry>();
                                foreach (var enm in element.Value.enumList)
                                {
                                    lstPD16Enum.Add(new PD16EnumEntry(enm.Key, enm.Value));
                                }

                                pd16ParEnums.Add(element.Key, lstPD16Enum);
                            }
                        }

                        globReq = 0;
                        rxPd32Paras.Clear();
                        pd32State = ReadPhase.SendReadBlock;
                    }
                    else
                    {
                        // Only UL_D may continue without an archive: Yes switches to the sentinel
                        // and goes on to the block read. A No answer, or any other user level,
                        // closes the panel with CLOSE.
                        if (Settings.UserLevel == UserLevel2.UL_D)
                        {
                            //ignore error handling and load configuration without any parameter names
                            lastMsg = string.Format(StringTable.StringSlot2234(), dvInfo.akf);
                            Logger2.Warn(lastMsg);
                            if (DialogResult.Yes == TalmeroMessageBox.Show(StringTable.StringSlot2108() + lastMsg, Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
                            {
                                dvInfo.akf = 0xFFFFFFFF;

                                rxPd32Paras.Clear();
                                globReq = 0;
                                pd32State = ReadPhase.SendReadBlock;
                                break;
                            }
                        }
                        else
                        {
                            lastMsg = string.Format(StringTable.StringSlot2235(), dvInfo.akf);
                            Logger2.Warn(lastMsg);
                            TalmeroMessageBox.Show(StringTable.StringSlot2108() + lastMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        }
                        devState = DeviceState.CLOSE;  //akf file couldn't be loaded
                        pd32State = ReadPhase.Closed;
                    }

                    break;
                #endregion

                #region [6] LOAD PARAMETERS

                case ReadPhase.SendReadBlock:
                    Logger2.Debug(string.Format(StringTable.StringSlot2236(), globReq));
                    // Clears stale messages so only the answer to this block request is consumed.
                    lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
                    pd32.SendReadParaBlock(comPort, busAdr, globReq);
                    loadTimeout.Set(1000);

                    pd32State = ReadPhase.ReceiveReadBlock;
                    break;
                #endregion

                #region [7] REQUEST PARAMETER VALUES

                case ReadPhase.ReceiveReadBlock:
                    // ReceiveParaBlock adds the received parameters to rxPd32Paras. RX_BLOCK_NEXT
                    // means more blocks follow, so the next request uses globReq + 1; RX_OK means
                    // all blocks have arrived.
                    dataType = pd32.ReceiveParaBlock(comPort, busAdr, ref rxPd32Paras, Step3RxHandler);

                    switch (dataType)
                    {
                        case RX_BLOCK_NEXT:
                            globReq++;
                            pd32State = ReadPhase.SendReadBlock;
                            break;

                        case RX_OK:
                            Logger2.Debug(string.Format(StringTable.StringSlot2237(), rxPd32Paras.Count));
                            pd32State = ReadPhase.BuildControls;
                            break;

                        case RX_ERROR:
                        case RX_PENDING:
                            break;
                    }

                    // Unlike the configuration reads, a block timeout closes the panel without a
                    // message box.
                    if (loadTimeout.TimeOver(false) && comManager.IsPortFree(comPort))  //exceptional case
                    {
                        loadTimeout.Disable();
                        lastMsg = StringTable.StringSlot2232();
                        Logger2.Info(lastMsg);
                        devState = DeviceState.TIMEOUT;
                        pd32State = ReadPhase.Closed;
                    }
                    break;
                #endregion

                #region [8] VALIDATE PARAMETERS AND BUILD LIST

                case ReadPhase.BuildControls:

                    // Resets the counters that BuildParamList rebuilds.
                    allParsCounterMax = 0;
                    globIdx = -1;
                    parIdx = 0;

                    if (dvInfo.akf == 0xFFFFFFFF)
                    {
                        // Without an archive, the received parameters themselves provide the list
                        // entries.
                        devArchive.CreateDummyParameter(ref mcgList, rxPd32Paras);
                    }
                    else
                    {
                        // Keeps only parameters present both in the archive and in the device
                        // reply.
                        ValidateMcgList_to_rxParameters(rxPd32Paras);
                    }

                    // Creates the tables and rows; selecting a group takes place in FinishLoad.
                    BuildParamList();
                    pd32State = ReadPhase.FinishLoad;
                    break;
                #endregion

                #region [9] SHOW PARAMETER TABLE

                case ReadPhase.FinishLoad:
                    Logger2.Debug(string.Format(StringTable.StringSlot2238(), stpTimReception.ElapsedMilliseconds));

                    // Re-applies saved watch bits from setMsk and shows the tables and the watch
                    // tab.
                    RefreshGroupSelection(true);

                    // Example: saved group 7 with five groups listed falls back to group 0.
                    if (currParGroup >= lbGrpCtrl.Items.Count)
                    {
                        currParGroup = 0;
                    }

                    // Setting SelectedIndex fires ParameterSelectionHndl, which was attached in
                    // BuildParamList. It shows this table, saves the group and sets REC for its
                    // cyclic parameters.
                    lbGrpCtrl.SelectedIndex = currParGroup;
                    lbGrpCtrl.Enabled = true;

                    AddControls();
                    // Wires input events now that every control exists.
                    SetControlActivity();
                    pd32State = ReadPhase.StartCyclic;
                    break;
                #endregion

                #region [A] START CYCLIC PARAMETER UPDATE

                case ReadPhase.StartCyclic:

                    // -1 makes the first RefreshWatchList search start at the first entry.
                    currCycIdx = -1;

                    // Adds the parameter 0 entry if it is missing and chooses the first entry to
                    // poll.
                    RefreshWatchList();

                    cyclicPauseFuse = true;
                    cyclicUpdateTimeout.Set(CYCLICUPDATE_INTERVAL);
                    setParaValueTimeout.Disable();
                    getParaValueTimeout.Disable();

                    pd32State = ReadPhase.CyclicLoop;
                    break;
                #endregion

                #region [B] CYCLIC PARAMETER UPDATE

                // Only one request is outstanding at a time. The branches are checked in this
                // order: write echo, read reply, new write, new read. A user write therefore waits
                // only for a running read, not for the next polling slot.
                case ReadPhase.CyclicLoop:
                    //WRITE RESPONSE
                    if (setParaValueTimeout.IsRunning())
                    {

                        dataType = pd32.ReceiveParameter(comPort, busAdr, ref rxParameter, Step3RxHandler);

                        switch (dataType)
                        {
                            case RX_OK: //successful reception while wait for parameter update
                                // The device's echo of the written parameter becomes the row's
                                // digits, so the table shows what the device accepted.
                                parPD16[SET_pd32.parIdx].parPD16_32.digits = rxParameter.value;
                                UpdateParameterTable(parPD16[SET_pd32.parIdx]);
                                SET_pd32.request = false;
                                ParaSetFinish();
                                break;

                            case RX_ERROR:
                                devState = DeviceState.CLOSE;
                                pd32State = ReadPhase.Closed;
                                break;

                            case RX_PENDING:

                                // Each expiry resends the write until retryCount reaches
                                // CYCLIC_TIMEOUT_CNT_MAX. With 3, expiries 1 and 2 resend, and the
                                // third expiry goes to ErrorState, giving three sends in all.
                                if (setParaValueTimeout.TimeOver(true))
                                {
                                    if ((++SET_pd32.retryCount) < CYCLIC_TIMEOUT_CNT_MAX)
                                    {
                                        Logger2.Debug(string.Format(StringTable.StringSlot2239(), SET_pd32.parMod
                                            , SET_pd32.parAdr, SET_pd32.parValue));

                                        lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
                                        pd32.SendWriteParaValue(comPort, busAdr, SET_pd32.parMod, SET_pd32.parAdr, SET_pd32.parValue);

                                        // Re-arms the write-echo timeout for the resent request.
                                        ParaGetStart();
                                    }
                                    else
                                    {
                                        Logger2.Debug(StringTable.StringSlot2240());
                                        lastErrorEvent = errorParamWrite;
                                        pd32State = ReadPhase.ErrorState;
                                    }
                                }
                                break;
                        }
                    }

                    //VALUE RECEPTION
                    else if (getParaValueTimeout.IsRunning())
                    {
                        dataType = pd32.ReceiveParameter(comPort, busAdr, ref rxParameter, Step3RxHandler);

                        switch (dataType)
                        {
                            case RX_OK:

                                // The parameter 0 entry has no row; its reply only advances the
                                // round.
                                if (cycList[currCycIdx].parIdx != endOfTable)
                                {
                                    parPD16[cycList[currCycIdx].parIdx].parPD16_32.digits = rxParameter.value;
                                    // A focused control is not overwritten, so a value being typed
                                    // is not replaced by the polled one.
                                    if (parPD16[cycList[currCycIdx].parIdx].ControlIsFocused == FocusState.False)
                                    {
                                        UpdateParameterTable(parPD16[cycList[currCycIdx].parIdx]);
                                    }

                                    fetchDeviceParameter(parPD16[cycList[currCycIdx].parIdx]);
                                }

                                // A successful read resets the consecutive-timeout count, moves to
                                // the next watched entry and waits one interval before the next
                                // request.
                                cycTimeoutCount = 0;
                                RefreshWatchList();
                                getParaValueTimeout.Disable();
                                cyclicUpdateTimeout.Set(CYCLICUPDATE_INTERVAL);
                                break;

                            case RX_ERROR:
                            case RX_PENDING:
                                // Counts consecutive failed reads. On the third in a row the loop
                                // ends with the cyclic-timeout event, which ErrorState reports
                                // without a message box.
                                if (getParaValueTimeout.TimeOver(false) && comManager.IsPortFree(comPort))
                                {
                                    Logger2.Info(string.Format(StringTable.StringSlot2241(), busAdr, getParaValueTimeout.GetTime()));
                                    getParaValueTimeout.Disable();

                                    if (++cycTimeoutCount >= CYCLIC_TIMEOUT_CNT_MAX)
                                    {
                                        lastErrorEvent = errorCyclicTimeout;
                                        pd32State = ReadPhase.ErrorState;
                                        break;
                                    }

                                    cyclicUpdateTimeout.Set(CYCLICUPDATE_INTERVAL);
                                }
                                break;
                        }
                    }

                    //SHOULD A PARAMETER BE WRITTEN IN THIS INTERVAL
                    else if (SET_pd32.request == true)
                    {
                        Logger2.Debug(string.Format(StringTable.StringSlot2242(), SET_pd32.parMod, SET_pd32.parAdr, SET_pd32.parValue));

                        lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
                        pd32.SendWriteParaValue(comPort, busAdr, SET_pd32.parMod, SET_pd32.parAdr, SET_pd32.parValue);

                        ParaGetStart();
                    }

                    //NEW CYCLIC REQUEST
                    else if (cyclicPauseFuse && cyclicUpdateTimeout.TimeOver(true))
                    {
                        cyclicUpdateTimeout.Disable();

                        lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }

                        REC_pd32.parMod = (ushort)cycList[currCycIdx].parMod;
                        REC_pd32.parAdr = (ushort)cycList[currCycIdx].parAdr;

                        pd32.SendReadParaValue(comPort, busAdr, REC_pd32.parMod, REC_pd32.parAdr);

                        // The reply is evaluated in the read branch above on later passes.
                        getParaValueTimeout.Set(500);
                    }

                    break;
                #endregion

                #region [C] ERROR EXIT

                // Every error shows a message box except the cyclic timeout. Both end with TIMEOUT
                // and Closed.
                case ReadPhase.ErrorState:
                    if (lastErrorEvent.CompareTo(errorCyclicTimeout) != 0)
                    {
                        TalmeroMessageBox.Show(StringTable.StringSlot2115() + lastErrorEvent, Text + StringTable.StringSlot2116(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                    devState = DeviceState.TIMEOUT;
                    pd32State = ReadPhase.Closed;

                    break;
                #endregion

                #region [D] EXIT

                // Nothing runs here, but the polling thread keeps invoking PD32Stack until the
                // form closes.
                case ReadPhase.Closed:
                    break;
                    #endregion
            }
        }

        #endregion


        #region Parameter File Checking

        /// <summary>
        /// Walks mcgList in key order and, for each headline, counts the non-watch parameters up to
        /// the next headline. A headline with a count of 0 is removed. mcgMain &gt; 0 leaves out
        /// the device headline at -10. Watch-flagged parameters of a removed group stay in the list
        /// and are built under the previous headline's table.
        /// </summary>
        private void checkMcgList()
        {
            int mcgMain = 0;
            int mcgCnt = 0;
            List<int> mcgEmptyGroupsRemoveIndexList = new List<int>();

            foreach (var element in mcgList)
            {
                if (element.Value.dataType == DType.GroupHeadline)
                {
                    if ((mcgMain > 0) && (mcgCnt == 0))
                    {
                        Logger2.Debug(string.Format(StringTable.StringSlot1577(), mcgMain));
                        mcgEmptyGroupsRemoveIndexList.Add(mcgMain);
                    }

                    mcgMain = element.Key;
                    mcgCnt = 0;
                    continue;
                }

                if (!element.Value.watch)
                {
                    mcgCnt++;
                }
            }

            // Handles the last group, which no later headline closes.
            if ((mcgMain > 0) && (mcgCnt == 0))
            {
                Logger2.Debug(string.Format(StringTable.StringSlot1577(), mcgMain));
                mcgEmptyGroupsRemoveIndexList.Add(mcgMain);
            }

            foreach (var delGroup in mcgEmptyGroupsRemoveIndexList)
            {
                mcgList.Remove(delGroup);
            }
        }

        /// <summary>
        /// Runs two passes. Received parameters without an archive entry are removed from
        /// rxPd32Paras. Archive parameters with positive keys but no received value are then
        /// removed from mcgList. Afterwards every remaining parameter entry has a value, which
        /// BuildParamList requires.
        /// </summary>
        private void ValidateMcgList_to_rxParameters(SortedList<int, PD32Protocol.ParaStruct> parameters)
        {
            List<int> mcgRemoveIndexList = new List<int>();

            #region identify unarchived parameters
            for (int i = 0; i < parameters.Count; i++)
            {
                bool found = false;
                for (int x = 0; x < mcgList.Count; x++)
                {
                    if (mcgList.Values[x].parId == parameters.Values[i].parId)
                    {
                        found = true;
                        break;
                    }
                }
                if (!found)
                {
                    Logger2.Error(StringTable.StringSlot2243() + parameters.Values[i].description + StringTable.StringSlot2244());
                    mcgRemoveIndexList.Add(parameters.Values[i].parId);
                }
            }

            // The passed list is rxPd32Paras itself here, so removing from the field also shortens
            // parameters.
            foreach (int index in mcgRemoveIndexList)
            {
                rxPd32Paras.Remove(index);
            }
            mcgRemoveIndexList.Clear();

            for (int i = 0; i < mcgList.Count; i++)
            {
                // Keys of 0 or below, such as the device headline at -10, are never removed here.
                if (mcgList.Keys[i] > 0)
                {
                    if ((mcgList.Values[i].dataType != DType.GroupHeadline) &&
                        (!parameters.ContainsKey(mcgList.Values[i].parId)))
                    {
                        Logger2.Error(StringTable.StringSlot2243() + mcgList.Values[i].name + StringTable.StringSlot2244());
                        mcgRemoveIndexList.Add(mcgList.Keys[i]);
                    }
                }
            }

            foreach (int index in mcgRemoveIndexList)
            {
                mcgList.Remove(index);
            }

            #endregion identify unarchived parameters
        }

        #endregion Parameter File Checking

        #region Parameter Selection
        /// <summary>
        /// Creates one parPD16 slot per mcgList entry, headlines included. Each headline increases
        /// globIdx and creates its table and list item. Each following parameter gets its row in
        /// table globIdx, so the first entry must be a headline for grpTable[globIdx] to exist. A
        /// parameter missing from the archive keeps a default Parameter in its slot.
        /// </summary>
        private void BuildParamList()
        {
            globIdx = -1;
            int j = 0;
            foreach (var element in mcgList)
            {
                parPD16[j] = new Parameter();
                if (element.Value.dataType == DType.GroupHeadline)
                {
                    globIdx++;
                    parPD16[j].parData.ParIdx = parIdx;
                    parPD16[j].parData.DataType = DType.GroupHeadline;
                    parPD16[j].viewPermission = true;
                    parPD16[j].writePermission = false;
                    parPD16[j].parData.Name = element.Value.name;
                    parPD16[j].parPD16_32.parMod = element.Value.parMod;
                    parPD16[j].parPD16_32.id = element.Key;
                    AddParameterSelectionLine(globIdx, parPD16[j].parData.Name);
                    j++;
                    continue;
                }
                // Looks the entry up in the archive again by parId for unit, help, flags,
                // permission and data type.
                McgFileReader.McgParSet parameterTemp = devArchive.GetParameter(element.Value.parId);
                if (parameterTemp != null)
                {
                    parPD16[j] = new Parameter();
                    parPD16[j].grpSelectionIdx = globIdx;
                    parPD16[j].parData.ParIdx = j;
                    parPD16[j].parData.Name = element.Value.name;
                    parPD16[j].parData.ParAddr = parameterTemp.parAdr;
                    parPD16[j].parData.Unit = parameterTemp.unit;
                    parPD16[j].parPD16_32.help = parameterTemp.help;
                    // Takes the raw value read during loading.
                    parPD16[j].parPD16_32.digits = rxPd32Paras[element.Value.parId].value;
                    parPD16[j].parPD16_32.paramFlags = parameterTemp.flags;
                    parPD16[j].parPD16_32.parMod = parameterTemp.parMod;
                    parPD16[j].parPD16_32.id = parameterTemp.parId;
                    parPD16[j].viewPermission = (parameterTemp.permission != McgFileReader.MCG_PERMISSION.NONE);
                    parPD16[j].writePermission = (parameterTemp.permission == McgFileReader.MCG_PERMISSION.WRITE);
                    parPD16[j].parData.DataType = parameterTemp.dataType;
                    // Builds the row's controls and may add the parameter to watchList and
                    // cycList.
                    SetParameterSelectionControl(ref parPD16[j]);
                }
                else
                {
                    Logger2.Debug(string.Format(StringTable.StringSlot2245(), element.Value.parId));
                }
                j++;
            }

            // SetControlActivity and EnableGroupSelection loop up to this count.
            allParsCounterMax = j; //number of valid parameters + headlines

            // Attached only after all tables exist, so the SelectedIndex changes made while adding
            // list items do not show tables early.
            lbGrpCtrl.SelectedIndexChanged += new System.EventHandler(ParameterSelectionHndl);
        }

        #endregion Parameter Selection

        #region Cyclic Update List

        /// <summary>
        /// Moves currCycIdx to the next watched entry after the current one. At the end of the list
        /// it wraps to the first watched entry, or forces the parameter 0 entry on if nothing is
        /// watched. The parameter 0 entry is switched off again at a wrap where currCycCount
        /// exceeds 1, so it is polled only while nothing else is. Every wrap refreshes the watch
        /// tab once.
        /// </summary>
        private void RefreshWatchList()
        {
            if (!cycList.Any(element => element.parId == 0))
            {
                // Appended at the end of the list, so it is polled after all table parameters.
                cycList.Add(new CycList(0, 0, endOfTable, REC));    //CPU PARAMETER
            }

            // FindIndex accepts a start index equal to Count and then returns -1, which triggers
            // the wrap below.
            currCycIdx = cycList.FindIndex(currCycIdx + 1, element => element.watch);
            currCycCount++;
            if (currCycIdx < 0)
            {
                // Example: entries A and B watched at indexes 1 and 2. Polling goes 1, 2, and then
                // this search wraps back to 1.
                currCycIdx = cycList.FindIndex(element => element.watch);
                if (currCycIdx < 0)
                {
                    // Nothing is watched, so parameter 0 keeps the loop alive.
                    cycList.Find(element => element.parId == 0).watch = true;
                    currCycIdx = cycList.FindIndex(element => element.watch);
                }
                else if (currCycCount > 1)
                {
                    if (cycList.Find(element => element.parId == 0).watch)  //disable
                    {                                                       // cpu only
                        cycList.Find(element => element.parId == 0).watch = false;
                    }
                }

                stpTimCycl_dat.Restart();
                currCycCount = 0;
                // Runs once per round, when the round wraps.
                RefreshWatch();
            }
        }

        /// <summary>
        /// Sets or clears WAT in both masks of the entry with this id and recomputes watch. Without
        /// a matching entry nothing changes. An unchecked parameter stays polled while REC from its
        /// displayed group remains.
        /// </summary>
        public void WatchChangedHandler(int parId, bool state)
        {
            Logger2.Debug(string.Format(StringTable.StringSlot2194(), parId, state));

            if (state)
            {
                int mitm = cycList.FindIndex(element => element.parId == parId);

                if (mitm >= 0)
                {
                    cycList[mitm].setMsk |= WAT;
                    cycList[mitm].cycMsk |= WAT;
                    cycList[mitm].watch = (cycList[mitm].cycMsk != 0);
                }
            }
            else
            {
                int mitm = cycList.FindIndex(element => element.parId == parId);

                if (mitm >= 0)
                {
                    cycList[mitm].setMsk &= ~WAT;
                    cycList[mitm].cycMsk &= ~WAT;
                    cycList[mitm].watch = (cycList[mitm].cycMsk != 0);
                }
            }

        }
        public void WatchTableCompleted()
        {
            watchTableReady = true;
        }
        /// <summary>
        /// On true, saved watch bits are re-applied before the tables and the watch tab become
        /// visible.
        /// </summary>
        private void RefreshGroupSelection(bool state)
        {
            if (state)
            {
                CheckGroupSelectionStatus(true);
            }

            tlpParTable.Visible = state;
            tbcWatch.Visible = state;
        }

        /// <summary>
        /// With watchOnly true, WAT is copied from setMsk into cycMsk; with false, WAT is removed
        /// from cycMsk. In both cases watch is recomputed afterwards.
        /// </summary>
        private void CheckGroupSelectionStatus(bool watchOnly)
        {
            Logger2.Debug(string.Format(StringTable.StringSlot2195(), watchOnly));

            for (int i = 0; i < cycList.Count; i++)
            {
                //check recSet parameter
                if (watchOnly)
                {
                    if ((cycList[i].setMsk & WAT) == WAT)
                    {
                        cycList[i].cycMsk |= WAT;
                    }
                }
                else
                {
                    cycList[i].cycMsk &= ~WAT;
                }
                cycList[i].watch = (cycList[i].cycMsk != 0);
            }

            WatchSetTraceInit();
        }

        /// <summary>
        /// Logs the mask state of every cycList entry.
        /// </summary>
        private void WatchSetTraceInit()
        {
            Logger2.Debug(StringTable.StringSlot2197());
            foreach (CycList i in cycList)
            {
                Logger2.Debug(string.Format(StringTable.StringSlot2246(), i.parMod, i.parAdr, i.watch, i.setMsk, i.cycMsk));
            }
            Logger2.Debug(StringTable.StringSlot2199());
        }

        #endregion Cyclic Update List

        #region parameter set and save sub functions

        /// <summary>
        /// Switches the cyclic loop into its write-echo branch: polling and read waits stop, and
        /// only the 500 ms write timeout runs.
        /// </summary>
        private void ParaGetStart()
        {
            cyclicUpdateTimeout.Disable();
            getParaValueTimeout.Disable();

            setParaValueTimeout.Set(500);
        }

        /// <summary>
        /// Returns to polling, with the next read after one interval.
        /// </summary>
        private void ParaSetFinish()
        {
            setParaValueTimeout.Disable();
            getParaValueTimeout.Disable();

            cyclicUpdateTimeout.Set(CYCLICUPDATE_INTERVAL);
        }
        #endregion

        #region Parameter Selection Control

        /// <summary>
        /// Creates table i with four columns (id, name 60%, value 40%, unit) and adds list item i.
        /// i must equal the current item count so that table and list indexes stay aligned. All
        /// tables fill the same panel, and EnableGroupSelection makes one of them visible.
        /// </summary>
        private void AddParameterSelectionLine(int i, string j)
        {
            grpTable[i] = new TableLayoutPanel();
            tlpParTable.Controls.Add(grpTable[i]);

            grpTable[i].Dock = DockStyle.Fill;
            grpTable[i].AutoScroll = true;
            grpTable[i].RowCount = 1;
            grpTable[i].ColumnCount = 4;
            grpTable[i].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LAY_PAR_TAB_COL0));
            grpTable[i].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            grpTable[i].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            grpTable[i].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LAY_PAR_TAB_COL3));
            grpTable[i].Padding = new Padding(0, 4, 4, 0);

            lbGrpCtrl.Items.Add(j);
            lbGrpCtrl.SelectedIndex = i;
        }

        /// <summary>
        /// Shows only table i and saves it as the group for this device. For every cyclic parameter
        /// it sets REC when the row belongs to group i and clears REC otherwise, so group
        /// parameters are polled only while their group is shown unless WAT keeps them on.
        /// </summary>
        private void EnableGroupSelection(int i)
        {
            for (int x = 0; x < MAX_PARAM_TABLES_COUNT; x++)  //make ALL tables  i n v i s i b l e
            {
                if (grpTable[x] != null)
                {
                    grpTable[x].Visible = false;
                }
            }

            grpTable[i].Visible = true;

            Settings.ParGroup(dlgState, i);

            for (int j = 0; j < allParsCounterMax; j++)
            {
                if ((parPD16[j] != null) && (parPD16[j].CyclicUpdate))
                {
                    int index = cycList.FindIndex(element => element.parId == parPD16[j].parPD16_32.id);

                    if (index >= 0)
                    {
                        if (parPD16[j].grpSelectionIdx == i)
                        {
                            cycList[index].cycMsk |= REC;
                        }
                        else
                        {
                            cycList[index].cycMsk &= ~REC;
                        }
                        cycList[index].watch = cycList[index].cycMsk != 0;
                    }
                }
            }
        }
        /// <summary>
        /// Driven by lbGrpCtrl; also fires when FinishLoad sets SelectedIndex.
        /// </summary>
        private void ParameterSelectionHndl(object sender, EventArgs e)
        {
            EnableGroupSelection(lbGrpCtrl.SelectedIndex);
        }

        #endregion Parameter Selection Control

        #region Parameter Manager

        /// <summary>
        /// Decides how one parameter row looks and behaves. It settles the write permission,
        /// registers cyclic parameters, chooses the value control, builds the tooltip and appends
        /// the row. picker is the index of the table's last, empty row; the table starts with
        /// RowCount 1, so the third row added goes to row 2.
        /// </summary>
        private void SetParameterSelectionControl(ref Parameter param)
        {
            Control ctrl = null;
            string helpText = StringTable.StringSlot016();
            bool isInput = false;

            int picker = grpTable[param.grpSelectionIdx].RowCount - 1;

            param.parPD16_32.saveToParamFile = (param.parPD16_32.paramFlags & MCG_FLAG_SAVE_TO_PARAM_FILE) != 0;


            // Without an archive only UL_D may write; UL_A never may. Other levels keep the
            // archive permission.
            if (dvInfo.akf == 0xFFFFFFFF)
            {
                param.writePermission = (Settings.UserLevel == UserLevel2.UL_D);
            }
            else if ((int)Settings.UserLevel == (int)UserLevel2.UL_A)
            {
                param.writePermission = false;
            }

            // Cyclic parameters are shown in the table only when writable (viewPermission =
            // writePermission). Read-only ones appear only in the watch tab. Their cycList entry
            // starts with REC in setMsk.
            if ((param.parPD16_32.paramFlags & MCG_FLAG_CYCLIC_WATCH) != 0)
            {
                param.CyclicUpdate = true;
                param.viewPermission = param.writePermission;
                watchList.Add(param.parPD16_32.id, param);
                cycList.Add(new CycList(param.parPD16_32.parMod, param.parData.ParAddr, param.parData.ParIdx, REC));

                Logger2.Debug(string.Format(StringTable.StringSlot2247(), param.parPD16_32.parMod, param.parData.ParAddr));
            }

            // An enum without a choice list is shown and edited as a plain U32 number.
            if (param.parData.DataType == DType.Enum)
            {
                if (pd16ParEnums.ContainsKey(param.parPD16_32.id))
                {
                    param.parPD16_32.pd16Enums = pd16ParEnums[param.parPD16_32.id];
                    param.parData.ControlElement = param.writePermission ? CElement.DropDownList : CElement.Label;
                }
                else
                {
                    param.parData.DataType = DType.U32;
                    param.parData.ControlElement = param.writePermission ? CElement.TextBox : CElement.Label;
                }
            }
            else
            {
                param.parData.ControlElement = param.writePermission ? CElement.TextBox : CElement.Label;
            }

            if (param.viewPermission)
            {
                lblParId[param.parData.ParIdx] = new Label();
                // Builds the "module separator address" text with the string-table number format.
                lblParId[param.parData.ParIdx].Text =
                    param.parPD16_32.parMod.ToString(StringTable.StringSlot1563()) + StringTable.StringSlot557() + param.parData.ParAddr.ToString(StringTable.StringSlot1563());
                lblParId[param.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                lblParId[param.parData.ParIdx].Dock = DockStyle.Fill;

                lblParName[param.parData.ParIdx] = new Label();
                lblParName[param.parData.ParIdx].Text = param.parData.Name;
                lblParName[param.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                lblParName[param.parData.ParIdx].Dock = DockStyle.Fill;

                lblParUnit[param.parData.ParIdx] = new Label();
                lblParUnit[param.parData.ParIdx].Text = param.parData.Unit;
                lblParUnit[param.parData.ParIdx].TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                lblParUnit[param.parData.ParIdx].Dock = DockStyle.Fill;

                if (param.CyclicUpdate)
                {
                    lblParName[param.parData.ParIdx].ForeColor = Color.Blue;
                    lblParId[param.parData.ParIdx].ForeColor = Color.Blue;
                }

                switch (param.parData.ControlElement)
                {
                    // The read-only element is a TextBox stored in edtPara, so
                    // UpdateParameterTable writes it through the same array as editable fields.
                    case CElement.Label:
                        edtPara[param.parData.ParIdx] = new TextBox();
                        edtPara[param.parData.ParIdx].Dock = DockStyle.Fill;
                        edtPara[param.parData.ParIdx].ReadOnly = true;
                        ctrl = edtPara[param.parData.ParIdx];
                        switch (param.parData.DataType)
                        {
                            case DType.U32:
                            case DType.I32:
                            case DType.F32:
                                edtPara[param.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
                                break;

                            default:
                                edtPara[param.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
                                break;
                        }
                        break;

                    // Created disabled; SetControlActivity enables it and attaches handlers once
                    // all rows exist.
                    case CElement.TextBox:
                        edtPara[param.parData.ParIdx] = new TextBox();
                        edtPara[param.parData.ParIdx].Enabled = false;
                        edtPara[param.parData.ParIdx].Dock = DockStyle.Fill;
                        edtPara[param.parData.ParIdx].Tag = param.parData.ParIdx;
                        ctrl = edtPara[param.parData.ParIdx];
                        isInput = true;
                        switch (param.parData.DataType)
                        {
                            case DType.U32:
                            case DType.I32:
                            case DType.F32:
                                edtPara[param.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
                                break;

                            default:
                                edtPara[param.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
                                break;
                        }
                        break;

                    case CElement.DropDownList:
                        selPara[param.parData.ParIdx] = new ComboBox();
                        selPara[param.parData.ParIdx].Enabled = true;
                        selPara[param.parData.ParIdx].Dock = DockStyle.Fill;
                        selPara[param.parData.ParIdx].DropDownStyle = ComboBoxStyle.DropDownList;
                        selPara[param.parData.ParIdx].DrawMode = DrawMode.OwnerDrawFixed;
                        selPara[param.parData.ParIdx].FlatStyle = FlatStyle.Standard;
                        // A separate BindingContext gives each combo its own currency manager over
                        // its choice list.
                        selPara[param.parData.ParIdx].BindingContext = new BindingContext();
                        selPara[param.parData.ParIdx].DataSource = param.parPD16_32.pd16Enums;
                        selPara[param.parData.ParIdx].DisplayMember = StringTable.StringSlot2118();
                        selPara[param.parData.ParIdx].ValueMember = StringTable.StringSlot2119();
                        selPara[param.parData.ParIdx].SelectedIndex = 0;

                        selPara[param.parData.ParIdx].Tag = param.parData.ParIdx;
                        ctrl = selPara[param.parData.ParIdx];
                        break;

                    default:
                        TalmeroMessageBox.Show(StringTable.StringSlot2202(), StringTable.StringSlot2203(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        break;
                }

                #region tooltip
                // Lines are added in this order: help, type, limits (editable numbers only),
                // offset, factor, property and raw value. The raw value must stay last, because
                // SetControlToolTip replaces everything after the last separator.
                helpText = StringTable.StringSlot016();

                if (param.parPD16_32.help.Length > 0)
                {
                    helpText = helpText + param.parPD16_32.help + Environment.NewLine;
                }

                var element = devArchive.GetParameter(param.parPD16_32.id);


                switch (param.parData.DataType)
                {
                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                        helpText = helpText + StringTable.StringSlot2121() + param.parData.DataType.ToString() + Environment.NewLine;
                        if (isInput)
                        {
                            // element comes from the archive lookup above.
                            helpText = helpText + StringTable.StringSlot2123() + element.minValue.ToString() + Environment.NewLine;
                            helpText = helpText + StringTable.StringSlot2124() + element.maxValue.ToString() + Environment.NewLine;
                        }
                        break;

                    case DType.Enum:
                        helpText = helpText + StringTable.StringSlot2121() + param.parData.DataType.ToString() + Environment.NewLine;
                        break;

                    default:
                        TalmeroMessageBox.Show(StringTable.StringSlot2131(), StringTable.StringSlot491(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        break;
                }

                //offset can be combined with floating point values
                //floating point values can be combined with offset and factor
                if (element.offset != 0)
                {
                    helpText = helpText + StringTable.StringSlot2204() + element.offset.ToString() + Environment.NewLine;
                }

                if (element.factor != 1)
                {

                    helpText = helpText + StringTable.StringSlot2205() +
                        element.factor.ToString(StringTable.StringSlot2206(), CultureInfo.GetCultureInfo(StringTable.StringSlot594())) + Environment.NewLine;
                }

                helpText = helpText + StringTable.StringSlot2207() + devArchive.GetPropertyString(param.parPD16_32.id) + Environment.NewLine;

                // show digits of parameter set
                if (dvInfo.akf == 0xFFFFFFFF)
                {
                    // Without an archive the raw value is shown in the string-table number format;
                    // otherwise in decimal.
                    helpText = helpText + StringTable.StringSlot2248() + param.parPD16_32.digits.ToString(StringTable.StringSlot626()) + Environment.NewLine;
                }
                else
                {
                    helpText = helpText + StringTable.StringSlot2208() + param.parPD16_32.digits.ToString() + Environment.NewLine;
                }

                tooltip[param.parData.ParIdx] = new ToolTip();
                tooltip[param.parData.ParIdx].AutoPopDelay = 5000;
                tooltip[param.parData.ParIdx].InitialDelay = 0;
                tooltip[param.parData.ParIdx].ReshowDelay = 0;
                tooltip[param.parData.ParIdx].ShowAlways = true;
                // The row index lets SetControlToolTip find the current digits.
                tooltip[param.parData.ParIdx].Tag = param.parData.ParIdx;
                tooltip[param.parData.ParIdx].SetToolTip(lblParId[param.parData.ParIdx], helpText);
                tooltip[param.parData.ParIdx].SetToolTip(lblParName[param.parData.ParIdx], helpText);
                tooltip[param.parData.ParIdx].Popup += new PopupEventHandler(SetControlToolTip);

                #endregion

                // Fills the value before the row becomes visible.
                UpdateParameterTable(param);
                grpTable[param.grpSelectionIdx].Controls.Add(lblParId[param.parData.ParIdx], 0, picker);
                grpTable[param.grpSelectionIdx].Controls.Add(lblParName[param.parData.ParIdx], 1, picker);
                grpTable[param.grpSelectionIdx].Controls.Add(ctrl, 2, picker);
                grpTable[param.grpSelectionIdx].Controls.Add(lblParUnit[param.parData.ParIdx], 3, picker);
                grpTable[param.grpSelectionIdx].RowStyles.Add(new RowStyle(SizeType.Absolute, LAY_PAR_TAB_ROHE));
                grpTable[param.grpSelectionIdx].RowCount++;
            }
            else
            {
                // UNDEFINED makes UpdateParameterTable skip control updates for hidden rows.
                param.parData.ControlElement = CElement.UNDEFINED;
            }
        }

        /// <summary>
        /// When a row tooltip pops up, the text after its last separator is replaced with the row's
        /// current digits. InitTooltip2 makes any Popup raised by the SetToolTip call return at
        /// once.
        /// </summary>
        private void SetControlToolTip(object s, PopupEventArgs e)
        {
            if (InitTooltip2)
            {
                return;
            }

            ToolTip currPar = (ToolTip)s;
            string toBeReplaced = currPar.GetToolTip(e.AssociatedControl);

            // Keeps everything up to and including the last separator. If none is found,
            // LastIndexOf gives -1, +1 gives 0 and the prefix is empty.
            toBeReplaced = toBeReplaced.Substring(0, toBeReplaced.LastIndexOf(StringTable.StringSlot351()) + 1);

            if (dvInfo.akf == 0xFFFFFFFF)
            {
                toBeReplaced = toBeReplaced + StringTable.StringSlot2249() + parPD16[(int)currPar.Tag].parPD16_32.digits.ToString(StringTable.StringSlot626());
            }
            else
            {
                toBeReplaced = toBeReplaced + StringTable.StringSlot398() + parPD16[(int)currPar.Tag].parPD16_32.digits.ToString();
            }

            InitTooltip2 = true;

            currPar.SetToolTip(e.AssociatedControl, toBeReplaced);

            InitTooltip2 = false;
        }

        /// <summary>
        /// Runs once per load after all rows exist. It wires the edit and selection events of
        /// writable visible rows and disables the others; read-only elements and hidden rows get no
        /// handlers.
        /// </summary>
        private void SetControlActivity()
        {
            for (int i = 0; i < allParsCounterMax; i++)
            {
                if (!parPD16[i].viewPermission)
                {
                    continue;
                }

                switch (parPD16[i].parData.ControlElement)
                {
                    case CElement.Label:
                        //no activity during label control
                        break;

                    case CElement.TextBox:
                        if (parPD16[i].writePermission == false)
                        {
                            edtPara[i].Enabled = false;
                        }
                        else
                        {
                            edtPara[i].Enter += new System.EventHandler(NEWevtTXT_PARA_GOTFOCUS);
                            edtPara[i].MouseUp += new MouseEventHandler(NEWevtTXT_PARA_MouseUp);
                            edtPara[i].Leave += new System.EventHandler(NEWevtTXT_PARA_LOSEFOCUS);
                            edtPara[i].KeyDown += new KeyEventHandler(NEWevtTXT_PARA_KeyDown);
                            edtPara[i].TextChanged += new System.EventHandler(NEWevtTXT_PARA_Chg);
                            edtPara[i].Enabled = true;
                        }
                        break;

                    case CElement.DropDownList:
                        if (parPD16[i].writePermission == false)
                        {
                            selPara[i].Enabled = false;
                        }
                        else
                        {
                            selPara[i].DropDown += new System.EventHandler(NEWevtSEL_PARA_GotFocus);
                            selPara[i].MouseWheel += new System.Windows.Forms.MouseEventHandler(NEWevtSEL_PARA_MouseWheel);
                            selPara[i].SelectionChangeCommitted += new System.EventHandler(SelectionChg);
                            selPara[i].DrawItem += new DrawItemEventHandler(SelectionDraw);
                            selPara[i].Enabled = true;
                        }
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Turns the parameter's typed value into device digits through the archive by parameter
        /// id; an enum is sent as its index. It stores the write in SET_pd32 for the cyclic loop,
        /// and a second call before the loop sends replaces the pending write. The display is then
        /// refreshed from digits, which change only when the echo arrives.
        /// </summary>
        private void wantToSetParameter(ref Parameter param)
        {
            uint digits = 0;
            bool request = true;

            switch (param.parData.DataType)
            {
                case DType.U32:
                    devArchive.Value2Digits(param.parPD16_32.id, param.parData.ValueU32.ToString(), out digits);
                    break;

                case DType.I32:
                    devArchive.Value2Digits(param.parPD16_32.id, param.parData.ValueI32.ToString(), out digits);
                    break;

                case DType.F32:
                    devArchive.Value2Digits(param.parPD16_32.id, param.parData.ValueF32.ToString(), out digits);
                    break;

                case DType.Enum:
                    digits = param.parData.ValueEnum;
                    break;

                default:
                    request = false;
                    break;
            }

            if (request)
            {
                SET_pd32.parIdx = param.parData.ParIdx;
                SET_pd32.parMod = (ushort)param.parPD16_32.parMod;
                SET_pd32.parAdr = (ushort)param.parData.ParAddr;
                SET_pd32.parValue = digits;
                SET_pd32.retryCount = 0;
                SET_pd32.request = true;
            }

            UpdateParameterTable(param);
        }

        /// <summary>
        /// Formats digits into ValueString through the archive and writes it into the row's
        /// control. For enums it looks for the entry whose enumIdx equals digits. An unknown value
        /// makes FindIndex return -1, the indexer throws, and the fallback text shows the raw
        /// index; a drop-down then gets SelectedIndex -1.
        /// </summary>
        private void UpdateParameterTable(Parameter param)
        {
            switch (param.parData.DataType)
            {
                case DType.U32:
                case DType.I32:
                case DType.F32:
                    devArchive.Digits2Value(param.parPD16_32.id, param.parPD16_32.digits, out double valF32, out param.parData.ValueString);
                    break;

                case DType.Enum:
                    param.parData.ValueEnum = param.parPD16_32.digits;
                    try
                    {
                        param.parData.ValueString = param.parPD16_32.pd16Enums[
                            param.parPD16_32.pd16Enums.FindIndex(element => element.enumIdx == (long)param.parData.ValueEnum)].enumStr;
                    }
                    catch (Exception e)
                    {
                        Logger2.Error(StringTable.StringSlot2213() + e.Message);
                        param.parData.ValueString = string.Format(StringTable.StringSlot2250(), param.parData.ValueEnum);
                    }
                    break;

                default:
                    TalmeroMessageBox.Show(StringTable.StringSlot2131(), StringTable.StringSlot2216(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    break;
            }

            switch (param.parData.ControlElement)
            {
                case CElement.TextBox:
                case CElement.Label:
                    edtPara[param.parData.ParIdx].Text = param.parData.ValueString;
                    break;

                case CElement.DropDownList:
                    selPara[param.parData.ParIdx].SelectedIndex = param.parPD16_32.pd16Enums.FindIndex(element => element.enumIdx == (long)param.parData.ValueEnum);
                    break;

                case CElement.UNDEFINED:
                    break;

                default:
                    TalmeroMessageBox.Show(StringTable.StringSlot2202(), StringTable.StringSlot2216(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    break;
            }
        }

        #region TextBox
        //##############################################################################
        //######################## text control interface ##############################
        //##############################################################################
        private void NEWevtTXT_PARA_GOTFOCUS(object sender, EventArgs e)
        {
            // The Tag set in SetParameterSelectionControl holds the row index.
            int x = (int)((TextBox)sender).Tag;     //retrieve index
            parPD16[x].ControlIsFocused = FocusState.True;
        }

        /// <summary>
        /// The first click after focus selects all text unless the user already selected part of
        /// it. Later clicks just place the caret, because the state becomes True_DoNotSelectAll.
        /// </summary>
        private void NEWevtTXT_PARA_MouseUp(object sender, MouseEventArgs e)
        {
            int x = (int)((TextBox)sender).Tag;     //retrieve index
            if ((parPD16[x].ControlIsFocused != FocusState.True_DoNotSelectAll) && (edtPara[x].SelectionLength == 0))
            {
                edtPara[x].SelectAll();
            }

            parPD16[x].ControlIsFocused = FocusState.True_DoNotSelectAll;
        }

        /// <summary>
        /// Leaving the field redraws the value from digits, which discards any unsent edit, and
        /// removes the orange edit colour.
        /// </summary>
        private void NEWevtTXT_PARA_LOSEFOCUS(object sender, EventArgs e)
        {
            int x = (int)((TextBox)sender).Tag;     //retrieve index

            parPD16[x].ControlIsFocused = FocusState.False;
            UpdateParameterTable(parPD16[x]);
            edtPara[x].BackColor = SystemColors.Window;
            edtPara[x].Select(0, 0);
        }

        /// <summary>
        /// Enter parses the text by data type, queues the write and drops focus. Escape only drops
        /// focus, which restores the value through the Leave handler. Any other key turns the field
        /// orange to mark an unsent edit.
        /// </summary>
        private void NEWevtTXT_PARA_KeyDown(object sender, KeyEventArgs e)
        {
            int x = (int)((TextBox)sender).Tag;     //retrieve index

            switch (e.KeyCode)
            {
                case Keys.Enter:
                    // Swaps one string-table character for another before parsing with the
                    // invariant culture.
                    var valueString = edtPara[x].Text.Replace(StringTable.StringSlot133(), StringTable.StringSlot069());

                    switch (parPD16[x].parData.DataType)
                    {
                        case DType.U32:
                            try
                            {
                                // Text with this prefix is read as base 16. Text with the next
                                // prefix is read as base 2 after removing its first two
                                // characters. Anything else is parsed as decimal.
                                if (valueString.StartsWith(StringTable.StringSlot635()))
                                {
                                    parPD16[x].parData.ValueU32 = Convert.ToUInt32(valueString, 16);
                                }
                                else if (valueString.StartsWith(StringTable.StringSlot639()))
                                {
                                    parPD16[x].parData.ValueU32 = Convert.ToUInt32(valueString.Remove(0, 2), 2);
                                }
                                else if (uint.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out uint valU))
                                {
                                    parPD16[x].parData.ValueU32 = valU;
                                }
                            }
                            catch { }

                            // When parsing fails, the previous ValueU32 is kept and still queued.
                            // The I32 and F32 cases behave the same way.
                            goto default;

                        case DType.I32:
                            try
                            {
                                if (int.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out int val32))
                                {
                                    parPD16[x].parData.ValueI32 = val32;
                                }
                            }
                            catch { }

                            goto default;

                        case DType.F32:
                            try
                            {
                                if (Single.TryParse(valueString, NumberStyles.Any, CultureInfo.InvariantCulture, out float valF))
                                {
                                    parPD16[x].parData.ValueF32 = valF;
                                }
                            }
                            catch { }

                            goto default;


                        case DType.GroupHeadline:

                        default:

                            wantToSetParameter(ref parPD16[x]);

                            // Clearing ActiveControl raises Leave, which shows the device value
                            // again until the echo updates it.
                            ActiveControl = null;
                            e.Handled = e.SuppressKeyPress = true;  //suppress Control Sound Beeps
                            break;
                    }
                    break;


                case Keys.Escape:
                    ActiveControl = null;

                    e.Handled = e.SuppressKeyPress = true; //suppress Security Sound Beeps
                    break;

                default:
                    edtPara[x].BackColor = Color.Orange;
                    break;
            }
        }

        /// <summary>
        /// Limits the text to MAX_CHAR_NUMBER_EDIT UTF-8 bytes. Input that goes over restores the
        /// last accepted text and puts the caret one place left of where it was.
        /// </summary>
        private void NEWevtTXT_PARA_Chg(object sender, EventArgs e)
        {
            int x = (int)((TextBox)sender).Tag;     //retrieve index

            if (stringToBytes(edtPara[x].Text).Length > MAX_CHAR_NUMBER_EDIT)
            {
                int p = edtPara[x].SelectionStart;
                edtPara[x].Text = parPD16[x].LastText;
                edtPara[x].Select(p - 1, 0);
            }

            parPD16[x].LastText = edtPara[x].Text;
        }
        #endregion TextBox

        #region ComboBox

        /// <summary>
        /// Unlike the text path, digits take the selected value at once and then the write is
        /// queued.
        /// </summary>
        private void SelectionChg(object sender, EventArgs e)
        {
            int x = (int)((ComboBox)sender).Tag;    //retrieve index

            parPD16[x].parData.ValueEnum = (uint)(parPD16[x].parPD16_32.pd16Enums[selPara[x].SelectedIndex].enumIdx);
            parPD16[x].parPD16_32.digits = parPD16[x].parData.ValueEnum;

            wantToSetParameter(ref parPD16[x]);

            parPD16[x].ControlIsFocused = FocusState.False;

            Logger2.Debug(StringTable.StringSlot2217());

        }

        /// <summary>
        /// Owner-draws each PD16EnumEntry using its enumStr. Unfocused items get the normal
        /// background; the focused item is drawn in black over the focus colours.
        /// </summary>
        private void SelectionDraw(object s, DrawItemEventArgs e)
        {
            ComboBox combo = (ComboBox)s;
            Color textColor = e.ForeColor;

            if ((e.State & DrawItemState.Focus) != DrawItemState.Focus)
            {
                e.DrawBackground();
            }
            else
            {
                textColor = Color.Black;
            }

            e.DrawFocusRectangle();
            int index = e.Index;

            if ((index < 0) || (index > combo.Items.Count - 1))
            {
                return;
            }

            object enm = combo.Items[index];
            string text = enm == null ? StringTable.StringSlot2132() : ((PD16EnumEntry)enm).enumStr;

            using (SolidBrush brush = new SolidBrush(textColor))
            {
                e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
                e.Graphics.DrawString(text, e.Font, brush, e.Bounds);
            }
        }

        private void NEWevtSEL_PARA_GotFocus(object sender, EventArgs e)
        {
            int x = (int)((ComboBox)sender).Tag;    //retrieve index
            parPD16[x].ControlIsFocused = FocusState.True;
        }

        /// <summary>
        /// The wheel changes the selection only while the list is dropped down.
        /// </summary>
        private void NEWevtSEL_PARA_MouseWheel(object sender, EventArgs e)
        {
            if (!((ComboBox)sender).DroppedDown)
            {
                ((HandledMouseEventArgs)e).Handled = true;
            }
        }

        #endregion

        #endregion

        #region Parameter Conversion / Manipulation

        /// <summary>
        /// Formats raw digits for the watch tab. With the signed flag, 0xFFFFFFFE becomes -2;
        /// without it, the same digits give 4294967294.
        /// </summary>
        private string ConvertValue(uint digits, ushort flags)
        {
            long myLong = 0;

            if ((flags & MCG_FLAG_SIGNED) != 0)
            {
                myLong = (int)digits;
            }
            else
            {
                myLong = digits;
            }

            return myLong.ToString();
        }

        #endregion

        #region Methods

        /// <summary>
        /// RefreshWatch's caller in NEWevtTXT_PARA_Chg measures input length in UTF-8 bytes through
        /// this.
        /// </summary>
        private byte[] stringToBytes(string s)
        {
            UTF8Encoding encoding = new System.Text.UTF8Encoding();

            return encoding.GetBytes(s);
        }

        #endregion

        #region Value Fetching / Watchlist

        /// <summary>
        /// Replaces the watchList entry with this parameter when its id is watched; other ids are
        /// ignored.
        /// </summary>
        private void fetchDeviceParameter(Parameter param)
        {
            if (watchList.ContainsKey(param.parPD16_32.id))
            {
                watchList[param.parPD16_32.id] = param;
            }
        }

        /// <summary>
        /// Invokes the next update cycle of the watchlist - values.
        /// </summary>
        private void RefreshWatch()
        {
            // Called once per polling round from RefreshWatchList.
            RefreshWatchValues(ref watchList);
        }

        #endregion

        #region CONTROL PROGRAM FUNCTIONALITY

        #region ProgramFunction 1/9 SCOPE

        /// <summary>
        /// Opens the shared scope window with polling paused; the close handler resumes polling. If
        /// a scope is already open, it is only focused.
        /// </summary>
        private void NEWevtBtnSCOPE_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot2173());

            if (frmScope != null)
            {
                frmScope.Focus();
            }
            else
            {
                cyclicPauseFuse = false;
                frmScope = new Form_DataRec(comPort, busAdr, devName, parPD16, null, devArchive);
                frmScope.FormClosed += NEWevtBtnSCOPE_Close;
                frmScope.Show();
            }

        }

        /// <summary>
        /// Drops messages that arrived while the scope used the port, then lets polling continue.
        /// </summary>
        private void NEWevtBtnSCOPE_Close(object sender, FormClosedEventArgs e)
        {
            Logger2.Info(StringTable.StringSlot2174());
            frmScope = null;
            lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
            cyclicPauseFuse = true;
        }

        #endregion ProgramFunction 1/9 SCOPE

        #region ProgramFunction 4/9 OPERATION UNIT

        private void NEWevtBtnOUNI_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot2251());
            cyclicPauseFuse = false;
            new Form_OperationUnit_PD32(comPort, busAdr, devName, null, PROTOCOL.PD16) { Owner = this }.Show();
            cyclicPauseFuse = true;
            lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
        }

        /// <summary>
        /// ShowDialog blocks, so polling stays paused for as long as the recorder dialog is open.
        /// </summary>
        private void NEWevtBtnRECR_Click(object sender, EventArgs e)
        {
            Logger2.Info(StringTable.StringSlot2252());
            cyclicPauseFuse = false;
            Form_SonixsRecorder nr = new Form_SonixsRecorder(comPort, busAdr, devName, null, PROTOCOL.PD16);
            nr.ShowDialog();
            cyclicPauseFuse = true;
            lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
        }

        #endregion


        #region ProgramFunction 6/9 LOAD PARAMETER SET

        /// <summary>
        /// Exports the current parameter set while polling is paused, and clears queued messages
        /// before polling resumes.
        /// </summary>
        private void NEWevtBtnLDAT_Click(object sender, EventArgs e)
        {
            cyclicPauseFuse = false;

            Form_ParameterSetExport_PD32 newForm = new Form_ParameterSetExport_PD32(dlgState, devName, pd32, comPort, busAdr, ref parPD16, allParsCounterMax, devArchive);
            newForm.SaveParameterFile();
            lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
            cyclicPauseFuse = true;
        }

        #endregion ProgramFunction 6/9 LOAD PARAMETER SET

        #region ProgramFunction 7/9 SAVE PARAMETER SET

        /// <summary>
        /// OK requests a full reload through mcgChk; StartCyclic turns polling back on afterwards.
        /// Cancel resumes polling at once.
        /// </summary>
        private void NEWevtBtnSDAT_Click(object sender, EventArgs e)
        {
            cyclicPauseFuse = false;
            Form_ParameterSetImport_PD32 newForm = new Form_ParameterSetImport_PD32(devName, pd32, comPort, busAdr, ref parPD16, allParsCounterMax, devArchive);
            switch (newForm.ShowDialog())
            {
                case DialogResult.OK:
                    mcgChk = true;
                    break;

                case DialogResult.Cancel:
                    cyclicPauseFuse = true;
                    break;
            }
            lock (rxPd32Lock) { devicePanelMsgQ.Clear(); }
        }

        /// <summary>
        /// A different language is saved, the header buttons are disabled until AddControls
        /// re-enables them, and a reload is requested. The watch tab is emptied first, so the
        /// reload does not save the current selection.
        /// </summary>
        private void NEWevtSEL_ABOUT_ChgLanguage(object sender, EventArgs e)
        {
            Logger2.Debug(string.Format(StringTable.StringSlot2218(), selLANG.SelectedIndex));

            if (akfLanguage != selLANG.SelectedIndex)
            {
                Settings.AkfLanguage(dlgState, selLANG.SelectedIndex);

                hooper.ModifyFctButton(FCT_MODE.ALL_CTRLS, false, StringTable.StringSlot016());
                watchIdxList.Clear();
                mcgChk = true;
            }
        }

        #endregion ProgramFunction 7/9 SAVE PARAMETER SET

        #region Before close functions
        /// <summary>
        /// Saves the ids of the checked watch rows, those with keys below JUMP_WATCHNOTSET. Before
        /// the watch table exists, nothing is written and the saved list stays unchanged.
        /// </summary>
        private void UpdatePowerDownWatchList()
        {
            if (watchTableReady)
            {
                List<int> watchIdx = new List<int>();

                foreach (var element in watchIdxList)
                {
                    if (element.Key < JUMP_WATCHNOTSET)
                    {
                        watchIdx.Add(element.Value.parId);
                    }
                }

                Settings.WatchList(dlgState, watchIdx);
                Logger2.Debug(string.Format(StringTable.StringSlot2253(), watchIdx.Count));
            }
            else
            {
                Logger2.Debug(StringTable.StringSlot2254());
            }
        }
        #endregion

        #region Closing Event

        /// <summary>
        /// Stops the polling loop, saves the watch selection, disposes the rows and releases the
        /// port along with this receiver.
        /// </summary>
        private void PlatForm_1_FormClosing(object sender, FormClosingEventArgs e)
        {
            Logger2.Info(StringTable.StringSlot2255() + Text);

            dlgThreadRun = false;

            UpdatePowerDownWatchList();

            DeleteControlTable();

            comManager.ReleasePort(comPort, DevicePanelRxHandler);
        }

        /// <summary>
        /// Called by ComManager; the lock keeps it apart from Step3RxHandler. Only messages for
        /// this port and bus address whose service low nibble is 2 are queued; for example 0x12
        /// passes and 0x13 does not.
        /// </summary>
        public void DevicePanelRxHandler(string comPort, MsgData msgData)
        {
            lock (rxPd32Lock)
            {
                if (comPort == this.comPort)
                {
                    if (msgData.pd32.busAdr == busAdr)
                    {
                        if ((msgData.pd32.service & 0x0f) == 2)
                        {
                            // only parameter messages are of interest
                            devicePanelMsgQ.Enqueue(msgData);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The port argument is ignored because the queue holds only messages for this panel's
        /// port.
        /// </summary>
        private MsgData Step3RxHandler(string comPort)
        {
            return Step3RxHandler();
        }

        /// <summary>
        /// Hands the oldest queued message to the PD32Protocol receive calls, or null when none is
        /// waiting.
        /// </summary>
        private MsgData Step3RxHandler()
        {
            lock (rxPd32Lock)
            {
                if (devicePanelMsgQ.Count > 0)
                {
                    return devicePanelMsgQ.Dequeue();
                }
                return null;
            }
        }

        #endregion

        #endregion

        #region Initialisation

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out three columns: group list, parameter panel, watch tab. The fixed width of the
        /// first column is reset in the constructor. Shown starts the polling thread and
        /// FormClosing stops it.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbGrpCtrl = new System.Windows.Forms.ListBox();
            this.tlpMain = new System.Windows.Forms.TableLayoutPanel();
            this.tbcWatch = new System.Windows.Forms.TabControl();
            this.tabTable = new System.Windows.Forms.TabPage();
            this.tlpParTable = new System.Windows.Forms.Panel();
            this.tlpMain.SuspendLayout();
            this.tbcWatch.SuspendLayout();
            this.SuspendLayout();
            // 
            // lbGrpCtrl
            // 
            this.lbGrpCtrl.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lbGrpCtrl.FormattingEnabled = true;
            this.lbGrpCtrl.Location = new System.Drawing.Point(3, 3);
            this.lbGrpCtrl.Name = StringTable.StringSlot2137();
            this.lbGrpCtrl.Size = new System.Drawing.Size(194, 456);
            this.lbGrpCtrl.TabIndex = 1;
            // 
            // tlpMain
            // 
            this.tlpMain.ColumnCount = 3;
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tlpMain.Controls.Add(this.lbGrpCtrl, 0, 0);
            this.tlpMain.Controls.Add(this.tlpParTable, 1, 0);
            this.tlpMain.Controls.Add(this.tbcWatch, 2, 0);
            this.tlpMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpMain.Location = new System.Drawing.Point(0, 0);
            this.tlpMain.Name = StringTable.StringSlot1087();
            this.tlpMain.RowCount = 1;
            this.tlpMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tlpMain.Size = new System.Drawing.Size(967, 462);
            this.tlpMain.TabIndex = 2;
            this.tlpMain.TabStop = true;
            // 
            // tbcWatch
            // 
            this.tbcWatch.Controls.Add(this.tabTable);
            this.tbcWatch.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tbcWatch.Location = new System.Drawing.Point(586, 3);
            this.tbcWatch.Name = StringTable.StringSlot2138();
            this.tbcWatch.SelectedIndex = 0;
            this.tbcWatch.Size = new System.Drawing.Size(378, 456);
            this.tbcWatch.TabIndex = 3;
            this.tbcWatch.Tag = StringTable.StringSlot016();
            // 
            // tabTable
            // 
            this.tabTable.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
            this.tabTable.Location = new System.Drawing.Point(4, 22);
            this.tabTable.Name = StringTable.StringSlot2220();
            this.tabTable.Padding = new System.Windows.Forms.Padding(3);
            this.tabTable.Size = new System.Drawing.Size(370, 430);
            this.tabTable.TabIndex = 0;
            this.tabTable.Tag = StringTable.StringSlot174();
            this.tabTable.Text = StringTable.StringSlot2221();
            // 
            // tlpParTable
            // 
            this.tlpParTable.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tlpParTable.Location = new System.Drawing.Point(203, 3);
            this.tlpParTable.Name = StringTable.StringSlot2224();
            this.tlpParTable.Size = new System.Drawing.Size(377, 456);
            this.tlpParTable.TabIndex = 4;
            // 
            // Form_DevicePanel_PD32
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(967, 462);
            this.Controls.Add(this.tlpMain);
            this.MaximizeBox = false;
            this.Name = StringTable.StringSlot2256();
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.Text = StringTable.StringSlot1413();
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.PlatForm_1_FormClosing);
            this.Shown += new System.EventHandler(this.DlgTask);
            this.tlpMain.ResumeLayout(false);
            this.tbcWatch.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        #region watch list timer compatibility functions

        /// <summary>
        /// Rebuilds the watch tab when its row count differs from watchList, which happens the
        /// first time and after WatchWindowClear; otherwise it only refreshes values. Always
        /// returns -1.
        /// </summary>
        public int RefreshWatchValues(ref SortedList<int, Parameter> watchList)
        {
            int mitm = -1;

            if (watchIdxList.Count != watchList.Count)
            {

                CreateWatchList(watchList);
                ConvertWatchList(watchList);
                UpdateWatchList();
                return mitm;
            }

            ConvertWatchList(watchList);

            return mitm;
        }

        public void WatchWindowClear()
        {
            watchIdxList.Clear();
        }

        /// <summary>
        /// Builds one row per watchList entry, checked as stored in Settings, and registers each
        /// row's WAT state through WatchChangedHandler. watchingMode keeps SetWatchToolTip idle
        /// during the build. The checkbox handler is attached after the initial Checked value is
        /// set, so building fires no change events.
        /// </summary>
        private void CreateWatchList(SortedList<int, Parameter> watchList)
        {
            watchingMode = true;

            List<int> selectedWatchListParameterIds = Settings.WatchList(dlgState);
            tabTable.Controls.Clear();

            string helpText = StringTable.StringSlot016();

            watchTLP = new TableLayoutPanel();
            tabTable.Controls.Add(watchTLP);

            watchTLP.Dock = DockStyle.Fill;
            watchTLP.AutoScroll = true;
            watchTLP.RowCount = 1;
            watchTLP.ColumnCount = 4;
            watchTLP.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 90));
            watchTLP.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60));
            watchTLP.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40));
            watchTLP.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, LAY_PAR_TAB_COL3));
            watchTLP.Padding = new Padding(0, 4, 4, 0);

            foreach (var watchParameter in watchList)
            {
                WatchEntry watchEntry = new WatchEntry();
                bool selected = selectedWatchListParameterIds.Contains(watchParameter.Value.parPD16_32.id) ? true : false;

                int key = watchParameter.Value.parPD16_32.id;

                // Uses the string-table format 1563 for the module and 1603 for the address.
                watchEntry.chkBox.Text = watchParameter.Value.parPD16_32.parMod.ToString(StringTable.StringSlot1563()) + StringTable.StringSlot557() + watchParameter.Value.parData.ParAddr.ToString(StringTable.StringSlot1603());
                watchEntry.chkBox.Tag = key;
                watchEntry.chkBox.Dock = DockStyle.Fill;
                watchEntry.chkBox.Checked = false;
                watchEntry.nameLabel.Text = watchParameter.Value.parData.Name;
                watchEntry.nameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                watchEntry.nameLabel.Dock = DockStyle.Fill;
                ContextMenuStrip setContextMenu = new ContextMenuStrip();
                setContextMenu.ShowCheckMargin = false;
                setContextMenu.ShowImageMargin = false;
                setContextMenu.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, NEWevtWatch_AddDelAll) { Tag = true });
                setContextMenu.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, NEWevtWatch_AddDelAll) { Tag = false });
                watchEntry.chkBox.ContextMenuStrip = setContextMenu;
                watchEntry.nameLabel.ContextMenuStrip = setContextMenu;
                watchEntry.unitLabel.Text = watchParameter.Value.parData.Unit;
                watchEntry.unitLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
                watchEntry.unitLabel.Dock = DockStyle.Fill;
                watchEntry.valueTextBox.Dock = DockStyle.Fill;
                watchEntry.valueTextBox.ReadOnly = true;
                watchEntry.valueTextBox.TextAlign = HorizontalAlignment.Right;
                watchEntry.mcgFlags = watchParameter.Value.parPD16_32.paramFlags;
                watchEntry.digits = watchParameter.Value.parPD16_32.digits;
                watchEntry.parAdr = watchParameter.Value.parData.ParAddr;
                watchEntry.parMod = watchParameter.Value.parPD16_32.parMod;
                watchEntry.parId = watchParameter.Value.parPD16_32.id;

                helpText = StringTable.StringSlot016();

                if (watchParameter.Value.parPD16_32.help.Length > 0)
                {
                    helpText = helpText + watchParameter.Value.parPD16_32.help + Environment.NewLine;
                }

                helpText = helpText + StringTable.StringSlot951() + key.ToString() + Environment.NewLine;
                helpText = helpText + StringTable.StringSlot2121() + watchParameter.Value.parData.DataType.ToString() + Environment.NewLine;
                helpText = helpText + StringTable.StringSlot2208() + ConvertValue(watchEntry.digits, watchEntry.mcgFlags) + Environment.NewLine;

                watchEntry.toolTip.AutoPopDelay = 5000;
                watchEntry.toolTip.InitialDelay = 0;
                watchEntry.toolTip.ReshowDelay = 0;
                watchEntry.toolTip.ShowAlways = true;
                watchEntry.toolTip.Tag = key;
                watchEntry.toolTip.SetToolTip(watchEntry.chkBox, helpText);
                watchEntry.toolTip.SetToolTip(watchEntry.nameLabel, helpText);
                watchEntry.toolTip.Popup += new PopupEventHandler(SetWatchToolTip);
                UpdateWatchParameter(ref watchEntry, selected);

                watchEntry.chkBox.CheckedChanged += new System.EventHandler(chkW_Valid_CheckedChanged);     //tag allready set

                WatchChangedHandler(watchParameter.Value.parPD16_32.id, selected);

                // Example: unchecked parameter 2015 is stored under 100002015, checked it stays
                // under 2015.
                key += selected ? 0 : JUMP_WATCHNOTSET;

                watchIdxList.Add(key, watchEntry);
            }

            // From now on UpdatePowerDownWatchList saves the selection.
            WatchTableCompleted();
            watchingMode = false;
        }

        /// <summary>
        /// Re-adds all rows in key order, checked first, with the table hidden while the rows are
        /// added.
        /// </summary>
        private void UpdateWatchList()
        {
            watchTLP.Hide();
            watchTLP.Controls.Clear();
            watchTLP.RowCount = 1;
            foreach (var watchEntry in watchIdxList)
            {
                var lastRow = watchTLP.RowCount - 1;
                watchTLP.Controls.Add(watchEntry.Value.chkBox, 0, lastRow);
                watchTLP.Controls.Add(watchEntry.Value.nameLabel, 1, lastRow);
                watchTLP.Controls.Add(watchEntry.Value.valueTextBox, 2, lastRow);
                watchTLP.Controls.Add(watchEntry.Value.unitLabel, 3, lastRow);
                watchTLP.RowStyles.Add(new RowStyle(SizeType.Absolute, LAY_PAR_TAB_ROHE));
                watchTLP.RowCount++;
            }

            watchTLP.Show();
        }

        /// <summary>
        /// Copies the text and digits of each watched parameter into its row. Lookup uses the plain
        /// id, so only checked rows are found; unchecked rows keep their last value.
        /// </summary>
        private void ConvertWatchList(SortedList<int, Parameter> watchList)
        {
            int collectedExistCounter = 0;
            foreach (var watchParameter in watchList)
            {
                if ((watchIdxList.ContainsKey(watchParameter.Value.parPD16_32.id)))
                {
                    if (watchIdxList[watchParameter.Value.parPD16_32.id].chkBox.Checked)
                    {
                        watchIdxList[watchParameter.Value.parPD16_32.id].valueTextBox.Text = watchParameter.Value.parData.ValueString;
                        watchIdxList[watchParameter.Value.parPD16_32.id].digits = watchParameter.Value.parPD16_32.digits;
                        collectedExistCounter++;
                    }
                }
            }
            Logger2.Debug(string.Format(StringTable.StringSlot2257(), watchList.Count, collectedExistCounter));
        }

        #region Watch Selection Interface

        /// <summary>
        /// Moves the row between key and key + JUMP_WATCHNOTSET and re-lays the table before
        /// updating the cycList masks. InitTooltip1 makes it return during bulk changes.
        /// </summary>
        private void chkW_Valid_CheckedChanged(object sender, EventArgs e)
        {
            if (InitTooltip1) { return; }

            var checker = (CheckBox)sender;
            var key = (int)((CheckBox)sender).Tag;
            WatchEntry watchValidD;
            WatchEntry watchValidE;

            if (checker.Checked)
            {
                // The row was unchecked, so it is still stored under the offset key.
                watchValidD = watchIdxList[key + JUMP_WATCHNOTSET];
                UpdateWatchParameter(ref watchValidD, true);
                watchIdxList.Add(key, watchValidD);
                watchIdxList.Remove(key + JUMP_WATCHNOTSET);
                UpdateWatchList();
                WatchChangedHandler(watchValidD.parId, true);
            }
            else
            {
                watchValidE = watchIdxList[key];
                UpdateWatchParameter(ref watchValidE, false);

                watchIdxList.Add(key + JUMP_WATCHNOTSET, watchValidE);
                watchIdxList.Remove(key);
                UpdateWatchList();
                WatchChangedHandler(watchValidE.parId, false);
            }
        }

        /// <summary>
        /// Checks or unchecks every row according to the menu item's Tag and rebuilds the keys. key
        /// % JUMP_WATCHNOTSET recovers the id, e.g. 100002015 % 100000000 = 2015, which requires
        /// ids below JUMP_WATCHNOTSET. InitTooltip1 blocks the CheckedChanged events raised
        /// meanwhile.
        /// </summary>
        private void NEWevtWatch_AddDelAll(object sender, EventArgs e)
        {
            bool mode = (bool)((ToolStripMenuItem)sender).Tag;

            SortedList<int, WatchEntry> watchCopy = new SortedList<int, WatchEntry>(watchIdxList);
            watchIdxList.Clear();

            InitTooltip1 = true;

            Logger2.Debug(mode ? StringTable.StringSlot2151() : StringTable.StringSlot2226());
            foreach (var i in watchCopy)
            {
                var watchIn = i.Value;
                UpdateWatchParameter(ref watchIn, mode);

                int key = i.Key % JUMP_WATCHNOTSET;
                key += mode ? 0 : JUMP_WATCHNOTSET;

                watchIdxList.Add(key, watchIn);
                WatchChangedHandler(watchIn.parId, mode);
            }

            UpdateWatchList();

            InitTooltip1 = false;
        }

        /// <summary>
        /// Setting Checked here raises CheckedChanged once the handler is attached; callers that
        /// must not react set InitTooltip1 first.
        /// </summary>
        private void UpdateWatchParameter(ref WatchEntry input, bool value)
        {
            input.chkBox.Checked = value;
            input.chkBox.ForeColor = value ? SystemColors.ControlText : SystemColors.GrayText;
            input.nameLabel.ForeColor = value ? SystemColors.ControlText : SystemColors.GrayText;
            input.valueTextBox.Enabled = value;
            input.unitLabel.ForeColor = value ? SystemColors.ControlText : SystemColors.GrayText;
        }

        /// <summary>
        /// For checked rows, replaces the last tooltip line with the current raw value. Unchecked
        /// rows are stored under an offset key, are not found, and keep their text. watchingMode
        /// blocks the Popup raised by SetToolTip itself.
        /// </summary>
        private void SetWatchToolTip(object s, PopupEventArgs e)
        {
            if (watchingMode) { return; }

            ToolTip currPar = (ToolTip)s;
            int key = (int)currPar.Tag;

            if (watchIdxList.ContainsKey(key))
            {
                string toBeReplaced = currPar.GetToolTip(e.AssociatedControl);

                toBeReplaced = toBeReplaced.Substring(0, toBeReplaced.LastIndexOf(StringTable.StringSlot351()) + 1);
                toBeReplaced = toBeReplaced + StringTable.StringSlot398() + ConvertValue(watchIdxList[key].digits, watchIdxList[key].mcgFlags);

                watchingMode = true;
                currPar.SetToolTip(e.AssociatedControl, toBeReplaced);
            }

            watchingMode = false;
        }

        #endregion Watch Selection Interface

        #endregion
    }
}
