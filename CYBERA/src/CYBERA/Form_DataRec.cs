/*
 * A scope-style recorder window that reads device parameter values over a serial port and draws up
 * to eight traces on a chart, with page browsing and CSV export. The constructor builds the list
 * of plottable parameters, connects the port through the shared ComManager and starts two
 * background threads. The communication thread runs a request/reply cycle (config, polls, pings)
 * and appends RecDataSample entries to dataList. The scope thread turns the chartUpdate and csvRec
 * request values into Invoke calls that redraw the chart or write to the CSV file. UI handlers
 * change settings and call DataRecRunning, which fills the DataRecConfig struct and sets
 * sv.waitSendRecCfg so that the communication thread applies it. A 10 ms UI timer shows the state
 * shared in sv and closes the form once the communication thread has ended; dataList is guarded by
 * dataListLock and the incoming message queue by queueLockObj.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// Holds all recorder state for one port, address and device. Settings are restored from, and
    /// saved to, a ScopePreset keyed by the title that the constructor builds, so each device
    /// window remembers its own channels, scales and trigger.
    /// </summary>
    public class Form_DataRec : Form
    {
        /// <summary>
        /// Configuration frame for TALMERO devices. DataRecRunning fills it and ScopeSendConfig
        /// marshals it, so the field order and types set the byte layout sent to the device. The
        /// polled protocols never send it, but they read its sampleRate, trigger and pre/post
        /// sample fields locally.
        /// </summary>
        public struct DataRecConfig
        {
            /// <summary>
            /// Zeroed in the Shown handler together with src, ftype and crcDmy; nothing else in
            /// this form writes these four fields.
            /// </summary>
            public Byte dst;
            public Byte src;
            public Byte ftype;
            /// <summary>
            /// DataRecRunning writes the selected mode byte here on start and 0 on stop, so a stop
            /// is also sent to the device as a config.
            /// </summary>
            public Byte recMode;
            /// <summary>
            /// Value of the chosen sampleRateDef entry. For PD16 and PD32 it is also divided by the
            /// number of recorded parameters to pace the polls.
            /// </summary>
            public UInt16 sampleRate;
            /// <summary>
            /// The fixed array size makes the marshalled struct carry 8 inline channel indices
            /// instead of a reference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public UInt16[] chParIndex;
            /// <summary>
            /// Holds the parameter index for TALMERO and the parameter id for the polled protocols.
            /// UpdateDataRecording compares it with the id that a polled reply is recorded under.
            /// </summary>
            public UInt16 triggerChannel;
            /// <summary>
            /// Parsed from the trigger slope entry: +1 is tested as a rising crossing and -1 as a
            /// falling one. Any other value never triggers in the local edge test.
            /// </summary>
            public Int16 triggerEdge;
            /// <summary>
            /// This field and postTriggerSamples come from the window split in
            /// GetHorizontalGridUnits. Their sum is the block size that UpdateDataRecording divides
            /// by, so they must not both be 0.
            /// </summary>
            public UInt16 preTriggerSamples;
            public UInt16 postTriggerSamples;
            public UInt16 fillWord;
            /// <summary>
            /// Parsed from the trigger level text box. The local edge test compares it against
            /// scaled values, not raw digits.
            /// </summary>
            public float triggerLevel;
            /// <summary>
            /// Set to 0 in the Shown handler and not changed afterwards.
            /// </summary>
            public UInt16 crcDmy;
        }

        /// <summary>
        /// The byte count handed to SendDataRecConfig as the config frame length.
        /// </summary>
        public const int DATA_REC_CFG_LENGTH = 36;

        /// <summary>
        /// Passed as the argument of SendAddressPing when the idle TALMERO link is pinged.
        /// </summary>
        private const Int32 PING_SENSE = 500;        // Detectable
        private const Int32 PING_PAUSE = 1000;
        /// <summary>
        /// Also used as a "no mode" value when cast to DATA_REC_MODE.
        /// </summary>
        private const Int32 PING_NONE = 255;         // No response awaited

        private const int PING_PERIOD = 100;         // ms
        private const int PING_CNT_MAX = 10;

        // Vertical offset
        private const int VERT_OFS_CENTER = 4;
        /// <summary>
        /// Limits for the per-channel offset in whole grid divisions. Stored offsets outside this
        /// range are reset to 0, and the offset scroll bars use these limits as their range.
        /// </summary>
        private const int VERT_OFS_MIN = -4;
        private const int VERT_OFS_MAX = 4;

        // Chart scaling
        private const double Y_AXIS_MAX = 800000d;
        /// <summary>
        /// One Y grid division. Y_AXIS_MAX / Y_AXIS_DIV gives 4 divisions on each side of zero,
        /// which the vertical scaling and label bands depend on.
        /// </summary>
        private const double Y_AXIS_DIV = 200000d;
        /// <summary>
        /// Number of horizontal divisions across the screen; it multiplies the time-per-division
        /// value when the sample window is sized.
        /// </summary>
        private const int X_DIV_CNT = 10;

        // Chart update requests
        private const int CHART_CLEAR = 1;
        /// <summary>
        /// Request codes written to chartUpdate from either thread and served by ProcessChartUpdate
        /// on the UI thread. Only the latest value is kept, so a newer request replaces one not yet
        /// served.
        /// </summary>
        private const int CHART_NEW_DATA = 2;
        private const int CHART_SCALE = 3;
        private const int CHART_REDRAW = 4;
        private const int CHART_PAGE = 5;
        private const int CHART_TRACK = 6;

        // Chart screen status
        private const int SCREEN_CLEAR = 1;
        /// <summary>
        /// State codes for ChartScreenStatus, which decides what the tracking group and its scroll
        /// bars show.
        /// </summary>
        private const int SCREEN_ACTIVE = 2;
        private const int SCREEN_TRACK = 3;
        private const int SCREEN_RESET = 4;

        // Sample time word
        private const uint TIME_MASK = 0x7fffffffu;
        /// <summary>
        /// Set in the time word of samples recorded after the trigger.
        /// </summary>
        private const uint TRIGGER_FLAG = 0x80000000u;

        // Control names
        private const string CHK_NAME = "chkBox_CH";
        /// <summary>
        /// Name prefixes combined with the channel number for the generated controls, so that
        /// handlers and loops can find a channel's controls with Controls.Find.
        /// </summary>
        private const string CB_NAME = "comboBox_CH";
        private const string LBL_VDIV_NAME = "Label_VertDiv_";
        private const string VS_VDIV_NAME = "VScroll_VertDiv_";
        private const string BTN_VOFS_NAME = "Button_VertOfs_";
        private const string VS_VOFS_NAME = "VScroll_VertOfs_";

        /// <summary>
        /// Display thread that serves chart and CSV requests every 20 ms.
        /// </summary>
        private Thread scopeThread;
        /// <summary>
        /// Thread that exchanges frames with the device and records samples. The UI timer closes
        /// the form once it is no longer alive.
        /// </summary>
        private Thread comThread;
        /// <summary>
        /// The loop flags are static, so they are shared by every open instance of this form. Each
        /// is cleared in OnFormClosing, and comThreadRun is also cleared on a TALMERO timeout.
        /// </summary>
        private static volatile bool scopeThreadRun;
        private static volatile bool comThreadRun;
        private string comPort;
        private byte address;
        private string devName;
        /// <summary>
        /// Combines port, address and device name. It is the window text and the key for the saved
        /// window bounds.
        /// </summary>
        private string scopeTrendName;
        /// <summary>
        /// scopeTrendName plus the user level. It is the preset key, so each user level keeps
        /// separate scope settings for the same device.
        /// </summary>
        private string scopeTrendTitle;
        /// <summary>
        /// Chosen once in the constructor. It selects the communication branch, the channel count,
        /// the sample-rate list and several UI limits.
        /// </summary>
        private PROTOCOL prot;
        /// <summary>
        /// Position in chRecParams of the parameter polled last. It is set to -1 on each new
        /// config, so the first poll reads entry 0.
        /// </summary>
        private int pollCommParamIdx;    // Polling parameter
        /// <summary>
        /// Minimum milliseconds between two polls, computed from the sample rate and the number of
        /// recorded parameters, with a floor of 40.
        /// </summary>
        private int pollCommCnt;

        /// <summary>
        /// Scaling source for PD16 values; PD16Read passes the parameter address to its
        /// Digits2Value.
        /// </summary>
        private AkfReader akfData;
        private PD16Data pdData;
        /// <summary>
        /// Scaling source for PD32 values; PD32Read passes the parameter id to its Digits2Value.
        /// </summary>
        private McgFileReader mcgData;
        private ScopePreset preset;
        private TalmeroProtocol cyberaPro;
        private PD16Protocol pd16Pro;
        private PD32Protocol pd32Pro;
        /// <summary>
        /// Created on the first flash by AddNotificationArea and reused for every later flash.
        /// </summary>
        private System.Timers.Timer sigClearWaitMs;

        // DataRecording
        private DATA_REC_MODE deviceScopeMode;
        /// <summary>
        /// Number of samples across the full screen width, computed in GetHorizontalGridUnits from
        /// the division and sample-rate settings.
        /// </summary>
        private double chartHorizontalDiv;
        /// <summary>
        /// Points drawn per screen, one more than chartHorizontalDiv so that both edge grid lines
        /// carry a sample.
        /// </summary>
        private int chartWindow;
        private int chartPreTrgSampleCount;
        private int chartPostTrgSampleCount;
        /// <summary>
        /// Holds one of the CHART_ codes, or 0 for no pending request. The scope thread resets it
        /// to 0 after each served request.
        /// </summary>
        private int chartUpdate;
        /// <summary>
        /// In AUTO, NORMAL and SINGLE this is the dataList index where the next page starts. In
        /// ROLL it is one past the last drawn sample. CHART_REDRAW uses it to find the last window.
        /// </summary>
        private int chartWrStart;
        /// <summary>
        /// hDiv index derived from the inverted hScrollBar1 value; both the window formula and the
        /// axis labels read it.
        /// </summary>
        private int hDivIx;
        /// <summary>
        /// CSV request, written by the UI and communication threads and reset to 0 by the scope
        /// thread after it is served. A later value replaces one not yet served.
        /// </summary>
        private int csvRec;
        /// <summary>
        /// Index of the next dataList entry for the automatic CSV file; ClearScope rewinds it to 0
        /// whenever dataList is emptied.
        /// </summary>
        private int csvWrPtr;
        private DataRecConfig scc;

        /// <summary>
        /// Line drawing by default; the constructor switches to points for some device variants.
        /// </summary>
        private SeriesChartType ScopeSeriesChartType = SeriesChartType.FastLine;
        private Color traceGreyColor = Color.Olive;
        private Brush traceGreyBrush = Brushes.Olive;
        /// <summary>
        /// The first four traces are opaque; channels 5..8 reuse the same hues at reduced alpha.
        /// </summary>
        private Color[] traceColors = { Color.FromArgb(255, 255, 255, 0), Color.FromArgb(255, 0, 255, 0), Color.FromArgb(255, 70, 70, 255), Color.FromArgb(255, 255, 0, 0),
                                        Color.FromArgb(100, 255, 255, 0), Color.FromArgb(100, 0, 255, 0), Color.FromArgb(100, 70, 70, 255), Color.FromArgb(100, 255, 0, 0)};
        /// <summary>
        /// Filled from traceColors in the constructor. The channel table's cell-paint handler uses
        /// them to fill the cells in each channel's colour.
        /// </summary>
        private Brush[] traceBrushes = new Brush[8];
        /// <summary>
        /// Number of channel rows that get vertical controls: 8 for TALMERO and 4 for PD16 and
        /// PD32.
        /// </summary>
        private int channelCount = 8;

        /// <summary>
        /// Parameters offered for plotting. Entry 0 is the no-parameter item with id 0 and is also
        /// the fallback of GetChParamIdx. The eight channel boxes and the trigger source all use
        /// this list as their data source.
        /// </summary>
        private List<ChParam> chParams = new List<ChParam>();
        /// <summary>
        /// Parameters recorded by PD16 and PD32, keyed by parameter id (the address for PD16, the
        /// protocol id for PD32). It is rebuilt on every start and read by the communication
        /// thread.
        /// </summary>
        private Dictionary<int, ChParam> chRecParams = new Dictionary<int, ChParam>();     // Key = Parameter, Value = Parameter
        /// <summary>
        /// Latest scaled value of each of the four polled channels. Every new sample copies all
        /// four, so a channel that was not just read repeats its previous value.
        /// </summary>
        private double[] scaleFactorChx = new double[4];

        /// <summary>
        /// Holds address and mode of the current PD16 read, so that the second half of a 32-bit
        /// value can be requested with the same data.
        /// </summary>
        private PD16Data pollPD16DataRdRsp = new PD16Data();
        /// <summary>
        /// Filled by ReceiveParameter with the id and value of the latest PD32 reply.
        /// </summary>
        private PD32Protocol.ParaStruct pollPD32DataRdRsp = new PD32Protocol.ParaStruct();

        // Messages to be processed
        private Queue<MsgData> tsRxMsgQ = new Queue<MsgData>();
        private ComManager cm = ComManager.Instance;

        private readonly object queueLockObj = new object();
        // Guards dataList, which the communication thread fills and the UI thread reads and clears.
        private readonly object dataListLock = new object();
        /// <summary>
        /// State shared by the UI thread and the communication thread: run and mode flags, trigger
        /// state, pending response type, buffer sizes, error text, and the newData flag that tells
        /// the UI timer to refresh.
        /// </summary>
        private SharedData sv = new SharedData();

        /// <summary>
        /// Time since the last request, or since the last idle restart. It paces polls and pings
        /// and measures the 500 ms reply timeouts.
        /// </summary>
        private System.Diagnostics.Stopwatch swComTime = new System.Diagnostics.Stopwatch();
        private System.Diagnostics.Stopwatch swScopeTime = new System.Diagnostics.Stopwatch();
        /// <summary>
        /// Time base of polled samples; it is restarted each time a new config is applied, so times
        /// start near 0 for each recording.
        /// </summary>
        private System.Diagnostics.Stopwatch swSamplingTime = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Horizontal scale label and bars created in code and placed into tplScopeControl by the
        /// Load handler.
        /// </summary>
        private Label lblHdiv = new Label();
        private HScrollBar hScrollBar1 = new HScrollBar();
        private Button butTriggerDefPos = new Button();
        private HScrollBar hScrollBarTriggerPos = new HScrollBar();

        /// <summary>
        /// Sample-rate choices. val becomes scc.sampleRate and divides the window size. For
        /// non-TALMERO ports the first five entries are removed at load, so a preset index refers
        /// to the shortened list.
        /// </summary>
        private List<DropDownEntry> sampleRateDef = new List<DropDownEntry>()
            {new DropDownEntry(){val =    1, desc=StringTable.StringSlot893()},
             new DropDownEntry(){val =    2, desc=StringTable.StringSlot894()},
             new DropDownEntry(){val =    5, desc=StringTable.StringSlot895()},
             new DropDownEntry(){val =   10, desc=StringTable.StringSlot896()},
             new DropDownEntry(){val =   20, desc=StringTable.StringSlot897()},
             new DropDownEntry(){val =   50, desc=StringTable.StringSlot898()},
             new DropDownEntry(){val =  100, desc=StringTable.StringSlot899()},
             new DropDownEntry(){val =  200, desc=StringTable.StringSlot900()},
             new DropDownEntry(){val =  500, desc=StringTable.StringSlot901()},
             new DropDownEntry(){val = 1000, desc=StringTable.StringSlot902()},
             new DropDownEntry(){val = 2000, desc=StringTable.StringSlot903()},
             new DropDownEntry(){val = 5000, desc=StringTable.StringSlot904()},
             new DropDownEntry(){val =10000, desc=StringTable.StringSlot905()}
            };
        /// <summary>
        /// Slope choices whose val, +1 or -1, is parsed into scc.triggerEdge.
        /// </summary>
        private List<DropDownEntry> triggerSlope = new List<DropDownEntry>(){ new DropDownEntry(){val =  1, desc=StringTable.StringSlot906() },
                                                                               new DropDownEntry(){val = -1, desc=StringTable.StringSlot907()}
                                                                              };
        /// <summary>
        /// Vertical scale steps in a 1-2-5 sequence over several decades. div is the value per grid
        /// division, and each channel's scroll bar value indexes this list. The unit text is joined
        /// with the parameter unit in the channel label.
        /// </summary>
        private List<VerticalDivEntry> vDiv = new List<VerticalDivEntry>() 
                                               { new VerticalDivEntry() {div =  0.001, desc=StringTable.StringSlot336(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =  0.002, desc=StringTable.StringSlot869(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =  0.005, desc=StringTable.StringSlot908(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =   0.01, desc=StringTable.StringSlot909(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =   0.02, desc=StringTable.StringSlot910(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =   0.05, desc=StringTable.StringSlot911(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =    0.1, desc=StringTable.StringSlot912(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =    0.2, desc=StringTable.StringSlot913(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =    0.5, desc=StringTable.StringSlot914(), unit=StringTable.StringSlot532()} ,
                                                 new VerticalDivEntry() {div =      1, desc=StringTable.StringSlot336(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =      2, desc=StringTable.StringSlot869(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =      5, desc=StringTable.StringSlot908(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =     10, desc=StringTable.StringSlot909(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =     20, desc=StringTable.StringSlot910(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =     50, desc=StringTable.StringSlot911(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =    100, desc=StringTable.StringSlot912(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =    200, desc=StringTable.StringSlot913(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =    500, desc=StringTable.StringSlot914(), unit=StringTable.StringSlot016()} ,
                                                 new VerticalDivEntry() {div =   1000, desc=StringTable.StringSlot336(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div =   2000, desc=StringTable.StringSlot869(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div =   5000, desc=StringTable.StringSlot908(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div =  10000, desc=StringTable.StringSlot909(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div =  20000, desc=StringTable.StringSlot910(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div =  50000, desc=StringTable.StringSlot911(), unit=StringTable.StringSlot915()} ,
                                                 new VerticalDivEntry() {div = 100000, desc=StringTable.StringSlot912(), unit=StringTable.StringSlot915()}
                                               };
        /// <summary>
        /// Unit of the parameter currently selected on each channel, refreshed by
        /// VerticalDivSelectChanged.
        /// </summary>
        private string[] vDivUnits = Enumerable.Repeat(StringTable.StringSlot016(), 8).ToArray();
        /// <summary>
        /// Time-per-division choices. val feeds the window formula, while xDiv and unit build the
        /// axis labels. Index 0 is the finest division and is reached at the maximum of the
        /// inverted scroll bar.
        /// </summary>
        private List<DropDownEntry> hDiv = new List<DropDownEntry>()
                                                   { new DropDownEntry(){val =1, desc=StringTable.StringSlot916(), xDiv =   1, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =2, desc=StringTable.StringSlot917(), xDiv =   2, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =5, desc=StringTable.StringSlot918(), xDiv =   5, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =10, desc=StringTable.StringSlot919(), xDiv =  10, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =20, desc=StringTable.StringSlot920(), xDiv =  20, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =50, desc=StringTable.StringSlot921(), xDiv =  50, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =100, desc=StringTable.StringSlot922(), xDiv = 100, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =200, desc=StringTable.StringSlot923(), xDiv = 200, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =500, desc=StringTable.StringSlot924(), xDiv = 500, unit=StringTable.StringSlot592()},
                                                     new DropDownEntry(){val =1000, desc=StringTable.StringSlot925(), xDiv =    1, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =2000, desc=StringTable.StringSlot927(), xDiv =  2, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =5000, desc=StringTable.StringSlot928(), xDiv =  5, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =10000, desc=StringTable.StringSlot929(), xDiv = 10, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =20000, desc=StringTable.StringSlot930(), xDiv = 20, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =50000, desc=StringTable.StringSlot931(), xDiv = 50, unit=StringTable.StringSlot926()},
                                                     new DropDownEntry(){val =100000, desc=StringTable.StringSlot932(), xDiv = 100, unit=StringTable.StringSlot926()}
                                                    };
        /// <summary>
        /// All recorded samples in arrival order. The communication thread appends to it, the UI
        /// thread draws and exports it, ClearScope empties it, and all of these take dataListLock.
        /// </summary>
        private List<RecDataSample> dataList = new List<RecDataSample>();
        /// <summary>
        /// Gets two UInt32 columns, one bool column and one double column per channel at load;
        /// ClearScope clears its rows.
        /// </summary>
        private DataTable csvWrDatatable = new DataTable();
        /// <summary>
        /// Start index and length of each window drawn in AUTO, NORMAL and SINGLE, for browsing
        /// with hScrollBarChannelPage.
        /// </summary>
        private List<ScopePage> pages = new List<ScopePage>();
        /// <summary>
        /// vDiv index per channel, mirrored from the channel's scale scroll bar.
        /// </summary>
        private int[] vDivList = new int[8];
        /// <summary>
        /// Offset per channel in grid divisions, the negated value of the channel's offset scroll
        /// bar.
        /// </summary>
        private int[] vOfsList = new int[8];
        /// <summary>
        /// Check box and combo box of each channel, filled in the Load handler and used by the run
        /// logic and the drawing loop.
        /// </summary>
        private ChannelSelection[] chSel = new ChannelSelection[8];
        /// <summary>
        /// Used by both the automatic CSV recording and the manual export, so a manual export while
        /// auto export has a file open goes through the same object.
        /// </summary>
        private RecordFile csvFileHandler = new RecordFile();

        /// <summary>
        /// Prepares everything that does not need controls: names, protocol objects, port
        /// connection, parameter list, restored preset and worker threads. The Load handler builds
        /// the controls later from the preset and chParams prepared here.
        /// </summary>
        public Form_DataRec(string comPort, byte Address, string devName, Parameter[] parameterAry, AkfReader _akfData = null, McgFileReader _mcgData = null)
        {
            InitializeComponent();

            this.comPort = comPort;
            address = Address;
            this.devName = devName;
            // The window name is built from fixed text pieces with the port, address and device
            // name in between.
            scopeTrendName = StringTable.StringSlot537() + this.comPort + StringTable.StringSlot172() + address.ToString() + StringTable.StringSlot188() + this.devName + StringTable.StringSlot933();
            scopeTrendTitle = scopeTrendName + StringTable.StringSlot934() + Settings.UserLevel.ToString();
            this.Text = scopeTrendName;

            Logger2.Info(StringTable.StringSlot935() + scopeTrendName);

            cyberaPro = new TalmeroProtocol();
            pd16Pro = new PD16Protocol();
            pd32Pro = new PD32Protocol();
            akfData = _akfData;
            mcgData = _mcgData;

            // The port's protocol is taken from ComManager, which already knows it for this port.
            prot = cm.GetProtocol(this.comPort);
            switch (prot)
            {
                // ScopeComRxHandler becomes the receive callback; it only queues messages for the
                // communication thread.
                case PROTOCOL.TALMERO: cm.ConnectPort(this.comPort, prot, ScopeComRxHandler, 0, Parity.None); break;
                case PROTOCOL.PD16:
                // The polled protocols support only four channels; controls for channels 5..8 are
                // hidden.
                case PROTOCOL.PD32: cm.ConnectPort(this.comPort, prot, ScopeComRxHandler, 0, Parity.None); channelCount = 4; break;
                // An unknown protocol asks the form to close; the constructor itself still runs to
                // its end.
                default: Close(); break;
            }

            // Some device variants are drawn as points instead of lines.
            if (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot936())) ScopeSeriesChartType = SeriesChartType.FastPoint;

            // The preset is looked up by the user-level-specific title and tagged with that title
            // as its window name.
            preset = Settings.ScopePresets(scopeTrendTitle);
            preset.wndName = scopeTrendTitle;
            // A preset without a device name counts as new and gets default sample-rate, time and
            // vertical division indices.
            if (preset.device == null)
            {
                // Sample-rate index 3 selects 10 for TALMERO, or 500 once the first five entries
                // are removed. Bar position 7 inverts to hDiv index 8 (value 500), and vDiv index
                // 12 is 10 per division.
                preset.sampleRate = 3;
                preset.hDiv = 7;
                for (int i = 0; i < 8; i++)
                {
                    preset.vDiv[i] = 12;
                }
            }

            // A stored list is only used when it has one entry per channel. Otherwise the defaults
            // stay, and they are clamped later.
            if (preset.vDiv.Length == 8) vDivList = preset.vDiv;
            if (preset.vOfs.Length == 8) vOfsList = preset.vOfs;

            // Older or short presets are widened to 8 entries, so that every channel control can
            // index them.
            if (preset.channelEnable.Length < 8)
                preset.channelEnable = new bool[8];
            if (preset.channelSelection.Length < 8)
                preset.channelSelection = new int[8];

            // The preset stores the mode as a byte and it is cast back unchanged; it is not
            // checked against the enum.
            sv.dataRecMode = (DATA_REC_MODE)(byte)(preset.mode);
            // deviceScopeMode starts equal to the restored mode, so a redraw before the first
            // start uses the preset's mode.
            deviceScopeMode = sv.dataRecMode;

            // Stays false until the first group headline, so cyclic parameters listed before any
            // headline are not offered.
            bool doAddParAsScopeOption = false;
            // Erstelle chParams aus der parameterAry
            chParams.Add(new ChParam(0, StringTable.StringSlot653(), new ParSet(), new ParPD16_32()));
            foreach (Parameter p in parameterAry)
            {
                // A null entry ends the parameter list; nothing after it is read.
                if (p == null) break;

                // Group headlines only switch whether the following parameters are offered; they
                // are never plottable themselves.
                if (p.parData.DataType == DType.GroupHeadline)
                {
                    switch (prot)
                    {
                        // A group headline decides whether the cyclic parameters that follow it
                        // are offered, based on the user's view rights. Headlines themselves are
                        // never added.
                        case PROTOCOL.TALMERO: doAddParAsScopeOption = Form_ApplicationSetting.UserLevelViewPermission(p.parData.AccessRights); continue;
                        case PROTOCOL.PD16:
                        case PROTOCOL.PD32:
                        default: doAddParAsScopeOption = true; continue;
                    }
                }

                // Only parameters marked for cyclic update are offered, and only inside an allowed
                // group.
                if (p.CyclicUpdate && doAddParAsScopeOption)
                {
                    switch (prot)
                    {
                        case PROTOCOL.TALMERO:
                            if (Form_ApplicationSetting.UserLevelViewPermission(p.parData.AccessRights) &&
                                p.parData.DataType != DType.String &&
                                p.parData.DataType != DType.Time)
                            {
                                // Strings and times cannot be plotted, so they are left out.
                                chParams.Add(new ChParam((ushort)p.parData.ParAddr, p.parData.Name, p.parData, p.parPD16_32));
                            }
                            break;
                        case PROTOCOL.PD16:
                            // PD16 parameters are keyed by their address, which is also the key
                            // PD16Read uses to find the reply's entry.
                            chParams.Add(new ChParam((ushort)p.parData.ParAddr, p.parData.Name, p.parData, p.parPD16_32));
                            break;
                        case PROTOCOL.PD32:
                            // PD32 parameters are keyed by their protocol id, not by their
                            // address.
                            chParams.Add(new ChParam((ushort)p.parPD16_32.id, p.parData.Name, p.parData, p.parPD16_32));
                            break;
                    }
                }
            }

            // One solid brush per trace colour, kept for the lifetime of the form and used when
            // channel table cells are painted.
            for (int i = 0; i < traceColors.Count(); i++)
            {
                traceBrushes[i] = new System.Drawing.SolidBrush(traceColors[i]);
            }

            // This array must exist with 8 entries before the first config is marshalled.
            scc.chParIndex = new UInt16[8];   // Initialisieren

            Logger2.Verbose(string.Format(StringTable.StringSlot937(), Thread.CurrentThread.ManagedThreadId));
            // Thread
            scopeThreadRun = true;
            comThreadRun = true;
            // Background threads do not keep the process alive if the form is gone.
            scopeThread = new Thread(ScopeThreadHandler) { Name = StringTable.StringSlot938(), IsBackground = true };
            scopeThread.Start();
            comThread = new Thread(ComThreadHandler) { Name = StringTable.StringSlot939(), IsBackground = true };
            comThread.Start();
        }

        /// <summary>
        /// Scope-Setting initialisieren
        /// </summary>
        private void ScopeSettingInit(object sender, EventArgs e)
        {
            // Runs as the Load handler. It builds the channel, trigger and scale controls from the
            // preset, then calls DataRecRunning with the stored mode, which also sizes the first
            // window and queues an initial stop config.
            lblFileName.Text = devName;

            lblCommentExport.Text = StringTable.StringSlot016();
            lblNoOfSamples.Text = StringTable.StringSlot016();
            lblPagePosition.Text = StringTable.StringSlot016();
            lblScopeFillQueueMessage.Text = StringTable.StringSlot016();

            tplOptions.Controls.Clear();
            tplOptions.RowCount = 8;
            tplOptions.ColumnCount = 2;
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5f));
            // Add controls to the TableLayoutPanel 
            for (int i = 0; i < 8; i++)
            {
                CheckBox chk = new CheckBox();
                chk.Name = CHK_NAME + i.ToString();
                chk.Text = StringTable.StringSlot941() + (i + 1).ToString();
                // The Tag carries the channel number, so the shared handlers know which channel
                // raised an event.
                chk.Tag = i;             // Channel
                chk.BackColor = SystemColors.Control;
                chk.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
                chk.Dock = DockStyle.Fill;
                chk.Margin = new Padding(2, 2, 2, 2);
                chk.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                chk.Size = new System.Drawing.Size(63, 20);
                chk.UseVisualStyleBackColor = false;
                chk.BackColor = traceColors[i];
                chk.Checked = preset.channelEnable[i];
                // The handler is attached after Checked is restored, so restoring does not call
                // VerticalDivSelectChanged before the channel table exists.
                chk.CheckedChanged += new EventHandler(ChkOnCheckedHandler);
                tplOptions.Controls.Add(chk, 0, i);

                ComboBox cb = new ComboBox();
                cb.Name = CB_NAME + i.ToString();
                cb.Tag = i;             // Channel
                cb.Dock = DockStyle.Fill;
                cb.DropDownStyle = ComboBoxStyle.DropDownList;
                cb.FormattingEnabled = true;
                cb.Margin = new Padding(2, 2, 2, 2);
                // Each box gets its own BindingContext because boxes bound to the same list
                // through one context would share a current item and select in step.
                cb.BindingContext = new BindingContext();
                cb.DataSource = chParams;
                cb.DisplayMember = StringTable.StringSlot943();
                cb.ValueMember = StringTable.StringSlot944();
                // The preset stores parameter ids, so the id is turned back into a list index; an
                // id that is no longer offered selects the no-parameter entry.
                cb.SelectedIndex = GetChParamIdx(preset.channelSelection[i]);
                // As with the check box, the handler is attached only after the index is restored.
                cb.SelectedIndexChanged += new EventHandler(CbOnSelectedIndexChangedHandler);
                tplOptions.Controls.Add(cb, 1, i);

                // Channels 5..8 exist but stay hidden for the polled protocols, so all 8-channel
                // loops still find their controls.
                if((prot != PROTOCOL.TALMERO) && (i > 3))
                {
                    chk.Visible = false;
                    cb.Visible = false;
                }

                // chSel keeps direct references, so the run logic can reach a channel's controls
                // without searching by name.
                chSel[i] = new ChannelSelection();
                chSel[i].chk = chk;
                chSel[i].cb = cb;
            }

            // Trigger source gets its own BindingContext too, or it would follow the channel
            // boxes' selection.
            cbTriggerSource.BindingContext = new BindingContext();
            cbTriggerSource.DataSource = chParams;
            cbTriggerSource.DisplayMember = StringTable.StringSlot943();
            cbTriggerSource.ValueMember = StringTable.StringSlot944();
            cbTriggerSlope.DataSource = triggerSlope;
            cbTriggerSlope.DisplayMember = StringTable.StringSlot945();
            cbTriggerSlope.ValueMember = StringTable.StringSlot946();

            // The first five sample-rate entries are TALMERO only. Preset indices for the other
            // protocols refer to the shortened list.
            if (prot != PROTOCOL.TALMERO) sampleRateDef.RemoveRange(0, 5);
            cbSampleRate.DataSource = sampleRateDef;
            cbSampleRate.DisplayMember = StringTable.StringSlot945();
            cbSampleRate.ValueMember = StringTable.StringSlot946();

            // The trigger source is restored by parameter id, with the same fallback to the
            // no-parameter entry.
            cbTriggerSource.SelectedIndex = GetChParamIdx(preset.triggerSource);
            // Out-of-range preset indices fall back to the first entry instead of throwing.
            cbTriggerSlope.SelectedIndex = preset.triggerSlope >= cbTriggerSlope.Items.Count ? 0 : preset.triggerSlope;
            tbTriggerLevel.Text = NumberFormatter.FormatSingleDigits(preset.triggerLevel, 3);     // 3 digits
            cbSampleRate.SelectedIndex = preset.sampleRate >= cbSampleRate.Items.Count ? 0 : preset.sampleRate;
            // Attached after the restore, so the rate check and window recalculation only run on
            // user changes.
            cbSampleRate.SelectedValueChanged += new EventHandler(CbSampleRateOnSelectedValueChangedHandler);

            // The Y axis spans ±800000 with labels every 200000, giving four divisions per side.
            // Every trace is scaled into this fixed range rather than rescaling the axis.
            chrtScopeScreen.ChartAreas[0].AxisY.Maximum = Y_AXIS_MAX;
            chrtScopeScreen.ChartAreas[0].AxisY.Minimum = -Y_AXIS_MAX;
            chrtScopeScreen.ChartAreas[0].AxisY.Interval = Y_AXIS_DIV;
            // Major grid lines every 800000 fall on the two edges and on zero.
            chrtScopeScreen.ChartAreas[0].AxisY.MajorGrid.Interval = Y_AXIS_MAX;
            chrtScopeScreen.ChartAreas[0].AxisY.MajorGrid.LineColor = Color.LightGray;
            chrtScopeScreen.ChartAreas[0].AxisY.MajorGrid.LineDashStyle = ChartDashStyle.Dash;

            // Minor grid lines mark every division.
            chrtScopeScreen.ChartAreas[0].AxisY.MinorGrid.Interval = chrtScopeScreen.ChartAreas[0].AxisY.Interval;
            chrtScopeScreen.ChartAreas[0].AxisY.MinorGrid.LineColor = Color.DimGray;
            chrtScopeScreen.ChartAreas[0].AxisY.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
            chrtScopeScreen.ChartAreas[0].AxisY.MinorGrid.Enabled = true;

            chrtScopeScreen.ChartAreas[0].AxisY.LabelStyle.Enabled = true;

            tplScopeControl.Controls.Clear();
            tplScopeControl.ColumnCount = 2;
            tplScopeControl.RowCount = 2;

            lblHdiv.Name = StringTable.StringSlot947();
            lblHdiv.AutoSize = true;
            lblHdiv.Dock = DockStyle.Fill;
            lblHdiv.Margin = new System.Windows.Forms.Padding(2);
            lblHdiv.Font = new System.Drawing.Font(StringTable.StringSlot004(), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            lblHdiv.Text = StringTable.StringSlot919();
            lblHdiv.BackColor = traceGreyColor;
            lblHdiv.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;

            hScrollBar1.Name = StringTable.StringSlot948();
            hScrollBar1.AutoSize = true;
            hScrollBar1.Dock = DockStyle.Fill;
            hScrollBar1.Padding = new Padding(2);
            hScrollBar1.Margin = new Padding(0, 4, 4, 2);
            hScrollBar1.LargeChange = 1;
            // The bar range covers every hDiv entry: 0..15 for sixteen entries.
            hScrollBar1.Maximum = hDiv.Count - 1;
            hScrollBar1.Minimum = 0;
            // A stored index outside the bar range falls back to the middle position.
            if (preset.hDiv >= hScrollBar1.Minimum && preset.hDiv <= hScrollBar1.Maximum)
                hScrollBar1.Value = preset.hDiv;    // Restore "last" setting
            else
                hScrollBar1.Value = hScrollBar1.Maximum / 2;
            // Attached after the restored value is set, so only later moves recompute the window.
            hScrollBar1.ValueChanged += new EventHandler(Hscroll1OnValueChangedHandler);

            butTriggerDefPos.Name = StringTable.StringSlot949();
            butTriggerDefPos.BackColor = Control.DefaultBackColor;
            butTriggerDefPos.Dock = DockStyle.Fill;
            butTriggerDefPos.Margin = new Padding(2);
            butTriggerDefPos.Font = new System.Drawing.Font(StringTable.StringSlot004(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            butTriggerDefPos.TextAlign = ContentAlignment.MiddleCenter;
            butTriggerDefPos.Click += new EventHandler(TriggerDefPosClickHandler);

            hScrollBarTriggerPos.Name = StringTable.StringSlot950();
            hScrollBarTriggerPos.AutoSize = true;
            hScrollBarTriggerPos.Dock = DockStyle.Fill;
            hScrollBarTriggerPos.Padding = new Padding(2);
            hScrollBarTriggerPos.Margin = new Padding(0, 2, 4, 4);
            hScrollBarTriggerPos.LargeChange = 1;
            // Trigger position in divisions relative to the centre, from -5 to +5;
            // GetHorizontalGridUnits adds 5 to turn it into a division count from the left edge.
            hScrollBarTriggerPos.Maximum = 5;
            hScrollBarTriggerPos.Minimum = -5;
            hScrollBarTriggerPos.Value = preset.triggerPos;
            hScrollBarTriggerPos.ValueChanged += new EventHandler(hScrollBarTriggerPosOnValueChangedHandler);
            // Button text shows the current trigger position; clicking it recentres the trigger.
            butTriggerDefPos.Text = StringTable.StringSlot951() + hScrollBarTriggerPos.Value.ToString();

            tplScopeControl.Controls.Add(this.lblHdiv, 0, 0);
            tplScopeControl.Controls.Add(this.hScrollBar1, 1, 0);
            tplScopeControl.Controls.Add(this.butTriggerDefPos, 0, 1);
            tplScopeControl.Controls.Add(this.hScrollBarTriggerPos, 1, 1);

            // The channel table is rebuilt in code with four columns: scale label, scale bar,
            // offset button and offset bar.
            tplChannel.Controls.Clear();
            tplChannel.RowCount = 8;
            tplChannel.ColumnCount = 4;
            tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 10F));
            tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));

            // Only channelCount rows get scale and offset controls, so for PD16 and PD32 rows 5..8
            // have none.
            for (int i = 0; i < channelCount; i++)
            {
                // Invalid stored indices fall back to the middle division. Invalid offsets fall
                // back to 0.
                if (vDivList[i] < 0 || vDivList[i] > vDiv.Count - 1) vDivList[i] = (vDiv.Count - 1) / 2;
                if (vOfsList[i] < VERT_OFS_MIN || vOfsList[i] > VERT_OFS_MAX) vOfsList[i] = 0;

                Label lbl = new Label();
                lbl.Name = LBL_VDIV_NAME + i.ToString();
                // Label, bars and button all carry the channel in Tag, like the option controls.
                lbl.Tag = i;            // Channel
                lbl.Dock = DockStyle.Fill;
                lbl.Padding = new Padding(0);
                lbl.Margin = new Padding(0, 1, 0, 1);
                lbl.TextAlign = ContentAlignment.MiddleLeft;
                lbl.Font = new System.Drawing.Font(StringTable.StringSlot004(), 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                lbl.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
                lbl.BackColor = traceColors[i];
                tplChannel.Controls.Add(lbl, 0, i);  // Descriptions

                VScrollBar vs = new VScrollBar();
                vs.Name = VS_VDIV_NAME + i.ToString();
                vs.Tag = i;            // Channel
                vs.Padding = new Padding(2);
                vs.Margin = new Padding(0, 2, 2, 2);
                vs.Anchor = AnchorStyles.Top;
                vs.LargeChange = 1;
                // Scale bar positions map one to one onto the vDiv entries.
                vs.Maximum = vDiv.Count - 1;
                vs.Minimum = 0;
                vs.Value = vDivList[i];
                // Attached after the value is set, so the restore itself does not fire the
                // handler.
                vs.ValueChanged += new EventHandler(VdivValueChangedHandler);
                tplChannel.Controls.Add(vs, 1, i);

                Button button = new Button();
                button.Name = BTN_VOFS_NAME + i.ToString();
                button.Tag = i;             // Channel
                button.Dock = DockStyle.Fill;
                button.TextAlign = ContentAlignment.MiddleLeft;
                button.Font = new System.Drawing.Font(StringTable.StringSlot004(), 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
                button.TextAlign = ContentAlignment.MiddleCenter;
                // The offset button resets its channel's offset to 0 through
                // VofButtonClickHandler.
                button.Click += new EventHandler(VofButtonClickHandler);
                tplChannel.Controls.Add(button, 2, i);   // Button

                VScrollBar vsBar = new VScrollBar();
                vsBar.Name = VS_VOFS_NAME + i.ToString();
                vsBar.Tag = i;
                vsBar.Anchor = AnchorStyles.Top;
                vsBar.LargeChange = 1;
                vsBar.Tag = i;
                // The offset bar uses the same ±4 range as vOfsList, negated when stored.
                vsBar.Maximum = VERT_OFS_MAX;
                vsBar.Minimum = VERT_OFS_MIN;
                // The vertical scroll bar grows downward, so its value is negated: moving up
                // raises the trace.
                vsBar.Value = vOfsList[i] * -1;
                vsBar.ValueChanged += new EventHandler(VOfsOnValueChangedHandler);
                tplChannel.Controls.Add(vsBar, 3, i);

                // Refreshes the label, the offset text and the axis labels from the restored
                // state.
                VerticalDivSelectChanged(i);
            }

            // Legends and titles are removed; colours and the Y axis labels identify the channels
            // instead.
            chrtScopeScreen.Legends.Clear();
            chrtScopeScreen.Titles.Clear();
            // Series are styled for all eight channels; series index equals channel index in the
            // drawing code.
            for (int i = 0; i < 8; i++)
            {
                chrtScopeScreen.Series[i].Color = traceColors[i];
                chrtScopeScreen.Series[i].LabelForeColor = traceColors[i];
                chrtScopeScreen.Series[i].ChartType = ScopeSeriesChartType;
                chrtScopeScreen.Series[i].BorderWidth = 1;
                chrtScopeScreen.Series[i].IsValueShownAsLabel = false;
            }

            // Applies the restored mode without starting. The mode case clears dataList and
            // recomputes the window, and the stop path queues a config with mode 0.
            DataRecRunning(false, sv.dataRecMode);
            // Called again here so the window is sized even when the restored mode matches none of
            // the four mode cases.
            GetHorizontalGridUnits(sv.dataRecMode);

            // The column set is built once per form; it is not rebuilt when channels change.
            csvWrDatatable.Columns.Add(StringTable.StringSlot956(), typeof(UInt32));
            csvWrDatatable.Columns.Add(StringTable.StringSlot957(), typeof(UInt32));
            csvWrDatatable.Columns.Add(StringTable.StringSlot958(), typeof(bool));
            for (int i = 0; i < 8; i++)
            {
                csvWrDatatable.Columns.Add(StringTable.StringSlot941() + (i + 1).ToString(), typeof(double));
            }
        }

        /// <summary>
        /// Runs once the form is visible. It allows the communication thread to send, starts the UI
        /// timer, restores the window bounds and requests a chart clear.
        /// </summary>
        private void SendDataRecCfgOnShownHandler(object sender, EventArgs e)
        {
            // Marks no reply as pending, so the config queued during Load can be sent on the next
            // communication pass.
            sv.waitFtypeResponse = PING_NONE;
            // A 10 ms UI refresh picks up the state flags set by the worker threads.
            timer2.Interval = 10;
            timer2.Enabled = true;

            // Resets tracking before any data exists.
            ChartScreenStatus(SCREEN_CLEAR);
            // The config header fields are zero here; DataRecRunning fills the remaining fields.
            scc.src = 0;
            scc.dst = 0;
            scc.ftype = 0;
            scc.crcDmy = 0;

            FormWindowState FWS;
            // Saved bounds and window state are looked up by the window name, which is not tied to
            // the user level.
            Rectangle rect = Settings.Bounds(WndType.Scope, scopeTrendName, out FWS);
            // A saved rectangle that overlaps no current screen's working area is ignored, so the
            // window cannot open off-screen.
            if (rect != Rectangle.Empty && IsOnScreen(rect))
            {
                this.StartPosition = FormStartPosition.Manual;
                this.DesktopBounds = rect;
                this.WindowState = FWS;
                Logger2.Info(string.Format(StringTable.StringSlot959(), rect.X, rect.Y, rect.Width, rect.Height));
            }
            else
            {
                Logger2.Debug(StringTable.StringSlot960());
                this.StartPosition = FormStartPosition.WindowsDefaultLocation;
                // Without usable saved bounds, Windows chooses the position and the window opens
                // at 1200 by 700.
                this.Size = new Size(1200, 700);
                Logger2.Info(string.Format(StringTable.StringSlot961(), this.Size.Width, this.Size.Height));
            }
            // Clears the chart once the form has been shown and the chart handle exists.
            chartUpdate = CHART_CLEAR;
        }

        /// <summary>
        /// Returns true as soon as any screen's working area overlaps the rectangle; a partial
        /// overlap is enough.
        /// </summary>
        private bool IsOnScreen(Rectangle windowPosition)
        {
            foreach (Screen screen in Screen.AllScreens) 
            {
                if (screen.WorkingArea.IntersectsWith(windowPosition))
                {
                    Logger2.Debug(StringTable.StringSlot215() + screen.DeviceName);
                    Logger2.Debug(string.Format(StringTable.StringSlot216(), screen.Primary));
                    return true;
                }
            }
            return false;
        }

        private void ResizeWindow(object sender, EventArgs e)
        {
            // Only logs the chart and plot area sizes; a resize changes no scope state.
            Logger2.Debug(StringTable.StringSlot962() + chrtScopeScreen.Size.ToString());
            Logger2.Debug(StringTable.StringSlot963() + chrtScopeScreen.ChartAreas[0].Position.Size.ToString());
            Logger2.Debug(StringTable.StringSlot964() + chrtScopeScreen.ChartAreas[0].InnerPlotPosition.Size.ToString());
        }

        /// <summary>
        /// Form close handler
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // All eight channels are saved, including the hidden ones of the polled protocols, so
            // their stored values carry over.
            for (int i = 0; i < 8; i++)
            {
                String idxRead = CB_NAME + i.ToString();
                // The parameter id is stored rather than the list index, so the selection survives
                // a change in the parameter list.
                ChParam param = chParams[((ComboBox)tplOptions.Controls.Find(idxRead, true)[0]).SelectedIndex];
                preset.channelSelection[i] = param.parId;
                idxRead = CHK_NAME + i.ToString();
                // The check box is found from the form's own control tree, the same boxes that sit
                // in tplOptions.
                preset.channelEnable[i] = ((CheckBox)(this.Controls.Find(idxRead, true)[0])).Checked;
            }
            // Trigger source and slope are saved as id and list index, matching how the Load
            // handler restores them.
            preset.triggerSource = chParams[cbTriggerSource.SelectedIndex].parId;
            preset.triggerSlope = cbTriggerSlope.SelectedIndex;
            // The decimal separator is normalised before Convert, which parses with the current
            // culture.
            preset.triggerLevel = Convert.ToSingle(tbTriggerLevel.Text.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()));
            // The trigger position is stored as shown on its bar, in divisions relative to the
            // centre.
            preset.triggerPos = hScrollBarTriggerPos.Value;
            preset.sampleRate = cbSampleRate.SelectedIndex;
            preset.device = devName;
            // The mode is saved as a byte, the form the constructor casts back to DATA_REC_MODE.
            preset.mode = (byte)sv.dataRecMode;
            preset.vDiv = vDivList;
            preset.hDiv = hScrollBar1.Value;
            // Written before the threads stop, so the preset is saved even if ending the threads
            // fails.
            Settings.ScopePresets(scopeTrendTitle, preset);

            // Window bounds are saved under the window name, separately from the preset.
            Settings.Bounds(WndType.Scope, scopeTrendName, this.DesktopBounds, this.WindowState);

            // End threads and release port
            scopeThreadRun = false;
            comThreadRun = false;

            // The same callback that was registered is passed back, so the port manager can remove
            // this form's receiver.
            cm.ReleasePort(comPort, ScopeComRxHandler);
            Logger2.Info(StringTable.StringSlot965() + this.Text);
        }

        private int GetChParamIdx(int id)
        {
            // Linear search by id. Example: ids 0, 17 and 42 with id 42 give index 2.
            for (int i = 0; i < chParams.Count; i++)
                if (chParams[i].parId == id) return i;
            // Unknown or removed ids select the "no parameter" entry instead of failing.
            return 0;   // Return "No Par" instead
        }

        /// <summary>
        /// Button "Start/Stop" clicked
        /// </summary>
        private void ButtonRecStartStopOnClickHandler(object sender, EventArgs e)
        {
            // PING_NONE matches no mode case, so only the run state toggles and the mode buttons
            // stay as they are.
            DataRecRunning(!sv.dataRecRun, (DATA_REC_MODE)(byte)PING_NONE);
        }

        /// <summary>
        /// Button "Auto" clicked
        /// </summary>
        private void ButtonRecAutoOnClickHandler(object sender, EventArgs e)
        {
            // Keeps the run state as it is. The mode case clears the data and, while running, a
            // fresh config with the new mode is queued.
            DataRecRunning(sv.dataRecRun, DATA_REC_MODE.AUTO);
        }

        /// <summary>
        /// Button "Normal" clicked
        /// </summary>
        private void ButtonRecNormalOnClickHandler(object sender, EventArgs e)
        {
            // NORMAL waits for a trigger per block and keeps collecting blocks after each capture.
            DataRecRunning(sv.dataRecRun, DATA_REC_MODE.NORMAL);
        }

        /// <summary>
        /// Button "Single" clicked
        /// </summary>
        private void ButtonRecSingleOnClickHandler(object sender, EventArgs e)
        {
            // SINGLE stops recording after the first complete triggered block.
            DataRecRunning(sv.dataRecRun, DATA_REC_MODE.SINGLE);
        }

        /// <summary>
        /// Button "Roll" clicked
        /// </summary>
        private void ButtonRecRollOnClickHandler(object sender, EventArgs e)
        {
            // ROLL draws the newest window continuously instead of page by page.
            DataRecRunning(sv.dataRecRun, DATA_REC_MODE.ROLL);
        }

        /// <summary>
        /// Horizontal Scale Trackbar Event
        /// </summary>
        private void Hscroll1OnValueChangedHandler(object sender, EventArgs ev)
        {
            // GetHorizontalGridUnits may step this bar itself when a division is too fine, which
            // re-enters this handler.
            Logger2.Debug(StringTable.StringSlot966() + hScrollBar1.Value.ToString());
            GetHorizontalGridUnits(sv.dataRecMode);
        }

        /// <summary>
        /// VertDiv ScrollBar Event
        /// </summary>
        private void VdivValueChangedHandler(object sender, EventArgs e)
        {
            // The scroll bar's Tag gives the channel whose label and scale are refreshed.
            VerticalDivSelectChanged((int)((VScrollBar)sender).Tag);
        }

        /// <summary>
        /// Button vertical offset clicked: reset offset
        /// </summary>
        private void VofButtonClickHandler(object sender, EventArgs e)
        {
            Button btn = (Button)sender;

            // Setting the offset bar to 0 raises its ValueChanged handler when the value actually
            // changes, which stores the offset and requests a redraw.
            VScrollBar vsbar = (VScrollBar)tplChannel.Controls.Find(VS_VOFS_NAME + btn.Tag.ToString(), true)[0];
            vsbar.Value = 0;
        }

        /// <summary>
        /// ScrollBar "VertOffset" changed
        /// </summary>
        private void VOfsOnValueChangedHandler(object sender, EventArgs e)
        {
            VScrollBar vs = (VScrollBar)sender;
            // The bar value is negated back, so vOfsList counts upward divisions as positive.
            vOfsList[(int)vs.Tag] = vs.Value * -1;

            VerticalDivSelectChanged((int)vs.Tag);
        }

        /// <summary>
        /// Check "Channel"-Checkbox Button event
        /// </summary>
        private void ChkOnCheckedHandler(object sender, EventArgs e)
        {
            int ch = (int)((CheckBox)sender).Tag;
            // Enabling or disabling a channel changes which channels appear in the Y axis labels
            // and traces.
            VerticalDivSelectChanged(ch);
        }

        /// <summary>
        /// "Channel"-Select Parameter event
        /// </summary>
        private void CbOnSelectedIndexChangedHandler(object sender, EventArgs e)
        {
            int ch = (int)((ComboBox)sender).Tag;
            // A new parameter brings a new unit for the channel label.
            VerticalDivSelectChanged(ch);
        }

        /// <summary>
        /// Refreshes one channel after any change to its box, parameter, scale or offset. It
        /// records the channel on the selected ChParam, rebuilds the scale label and offset text,
        /// recalculates the Y labels and requests a redraw. It reads the channel's controls by
        /// name, so all of them must already exist.
        /// </summary>
        private void VerticalDivSelectChanged(int ch)
        {
            String idxRead = CB_NAME + ch.ToString();
            String desIdx = LBL_VDIV_NAME + ch.ToString();
            String sclIdx = VS_VDIV_NAME + ch.ToString();
            String bttIdx = BTN_VOFS_NAME + ch.ToString();
            int cmb = ((ComboBox)tplOptions.Controls.Find(idxRead, true)[0]).SelectedIndex;
            // ChParam entries are shared objects, so when two channels select the same parameter
            // the later update decides its channel.
            chParams[cmb].channel = ch;
            vDivUnits[ch] = chParams[cmb].parUnit;

            int value = ((VScrollBar)tplChannel.Controls.Find(sclIdx, true)[0]).Value;
            // The scroll bar is the source of truth; vDivList mirrors it for drawing and for the
            // preset.
            vDivList[ch] = value;
            string lbl;
            // With a parameter unit the label joins the step text, the step's prefix unit and the
            // parameter unit. Without one it shows the bare division value.
            if (vDivUnits[ch].Length > 0)
            {
                lbl = vDiv[vDivList[ch]].desc + StringTable.StringSlot141() + vDiv[vDivList[ch]].unit + vDivUnits[ch] + StringTable.StringSlot967();
            }
            else
            {
                lbl = vDiv[vDivList[ch]].div.ToString() + StringTable.StringSlot968();
            }

            ((Label)tplChannel.Controls.Find(desIdx, true)[0]).Text = lbl;
            ((Button)tplChannel.Controls.Find(bttIdx, true)[0]).Text = StringTable.StringSlot969() + vOfsList[ch].ToString();
            CalcVerticalCustomLabels();
            // A redraw only has an effect while stopped; during a run the next data update
            // redraws.
            chartUpdate = CHART_REDRAW;
        }

        /// <summary>
        /// Paint channel colors into the channel table
        /// </summary>
        private void TplChannelCellPaintHandler(object sender, TableLayoutCellPaintEventArgs e)
        {
            // Column 0 holds the coloured scale label; the other columns get the trace colour
            // painted behind their controls.
            if (e.Column >= 1)
            {
                // Rows 5..8 stay unpainted for the polled protocols, matching their hidden
                // controls.
                if (prot != PROTOCOL.TALMERO && e.Row >= 4) return;
                // Shrinks the cell by one pixel at top and bottom, so neighbouring rows stay
                // visibly apart.
                Rectangle rect = e.CellBounds;
                rect.Height -= 2;
                rect.Y += 1;
                e.Graphics.FillRectangle(traceBrushes[e.Row], rect);
            }
        }

        /// <summary>
        /// Paint background of the horizontal control table
        /// </summary>
        private void TplScopeControlCellPaintHandler(object sender, TableLayoutCellPaintEventArgs e)
        {
            // The whole horizontal control table gets the grey trace colour.
            e.Graphics.FillRectangle(traceGreyBrush, e.CellBounds);
        }

        private void TriggerDefPosClickHandler(object sender, EventArgs e)
        {
            // Setting 0 fires the bar's ValueChanged handler when the value changes, which
            // recomputes the window with the trigger in the centre.
            hScrollBarTriggerPos.Value = 0;
        }

        private void hScrollBarTriggerPosOnValueChangedHandler(object sender, EventArgs e)
        {
            // Moving the trigger changes the pre/post split and the marker, so the whole
            // horizontal layout is recomputed.
            GetHorizontalGridUnits(sv.dataRecMode);
        }

        /// <summary>
        /// Scope GetScopeScreenshot clicked
        /// </summary>
        private void GetScopeScreenshotClickHandler(object sender, EventArgs e)
        {
            // The chart is rendered at its current size into a bitmap, saved under a timestamped
            // name in the screenshot folder, and the path is shown to the user.
            Bitmap img = new Bitmap(chrtScopeScreen.Width, chrtScopeScreen.Height);
            chrtScopeScreen.DrawToBitmap(img, new Rectangle(Point.Empty, img.Size));
            string fileName = Path.Combine(Settings.ScopePngPath, devName + DateTime.Now.ToString(StringTable.StringSlot970()) + StringTable.StringSlot971());
            img.Save(fileName);
            TalmeroMessageBox.Show(fileName + StringTable.StringSlot972(), StringTable.StringSlot973(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// Track checkbox changed
        /// </summary>
        private void ChkTrackOnCheckedChangedHandler(object sender, EventArgs e)
        {
            // Tracking is switched on or off through ChartScreenStatus, which reads the box state.
            ChartScreenStatus(SCREEN_TRACK);
        }

        /// <summary>
        /// hScrollBar TrackChannel changed
        /// </summary>
        private void hScrollBarTrackChannelOnValueChangedHandler(object sender, EventArgs ev)
        {
            Logger2.Debug(string.Format(StringTable.StringSlot974(), hScrollBarTrackChannel.Value, hScrollBarTrackChannel.Maximum));
            // The chart shows a window starting at the bar position.
            chartUpdate = CHART_TRACK;
        }

        /// <summary>
        /// hScrollBar ChannelPage changed event
        /// </summary>
        private void HScrollBarChannelPageOnValueChangedHandler(object sender, EventArgs e)
        {
            // Page text counts from 1, and the chart then shows the stored page at the bar index.
            lblTrackPage.Text = StringTable.StringSlot975() + (hScrollBarChannelPage.Value + 1).ToString() + StringTable.StringSlot976() + pages.Count.ToString();
            chartUpdate = CHART_PAGE;
        }

        /// <summary>
        /// CSV File Export
        /// </summary>
        private void BtnCSVExportClickHandler(object sender, EventArgs e)
        {
            // File name is the device name plus a timestamp, placed in the CSV folder.
            string fileName = Path.Combine(Settings.ScopeCsvPath, devName + DateTime.Now.ToString(StringTable.StringSlot970()) + StringTable.StringSlot977());
            string[] chParName = new string[8];
            int[] chParDec = new int[8];
            for (int i = 0; i < 8; i++)
            {
                ChParam param = chParams[((ComboBox)tplOptions.Controls.Find(CB_NAME + i.ToString(), true)[0]).SelectedIndex];
                chParName[i] = param.parName;
                chParDec[i] = prot != PROTOCOL.TALMERO ? 3 : param.parDecDigits;      
            }
            // BeginFile returns the text shown under the comment box.
            lblCommentExport.Text = csvFileHandler.BeginFile(fileName, tbCommentExport.Text, chParName, chParDec);

            // The manual export writes the samples recorded up to the click in one pass and opens
            // and closes its own file: a copy of them, as the communication thread keeps adding.
            List<RecDataSample> recorded;
            lock (dataListLock) { recorded = dataList.GetRange(0, dataList.Count); }
            foreach (RecDataSample rec in recorded)
            {
                csvFileHandler.WriteSample(rec);
            }
            // The manual export closes its file at once; the automatic export keeps its own file
            // open until stop.
            csvFileHandler.EndFile();        // Close
            TalmeroMessageBox.Show(fileName + StringTable.StringSlot972(), StringTable.StringSlot978(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// CSV Import
        /// </summary>
        private void BtnCSVImportClickHandler(object sender, EventArgs e)
        {
            RecordFile fileHandler = new RecordFile();
            string comment;
            string[] chParName;

            // An import replaces dataList in place. The chart is not redrawn here.
            int ret = fileHandler.ReadFile(Settings.ParameterPath, ref dataList, out comment, out chParName);
            Logger2.Debug(string.Format(StringTable.StringSlot979(), ret));
        }

        /// <summary>
        /// Communication thread handler
        /// </summary>
        private void ComThreadHandler()
        {
            // Every 10 ms the loop processes received messages and advances a request state held
            // in sv.waitFtypeResponse, with separate branches for TALMERO, PD16 and PD32. It ends
            // when comThreadRun is cleared, either by OnFormClosing or by a TALMERO timeout.
            Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));

            while (comThreadRun)
            {
                Thread.Sleep(10);

                switch (prot)
                {
                    // ======================= PROT = TALMERO =======================
                    case PROTOCOL.TALMERO:
                        // One queued message is handled per pass, before a new request is
                        // considered.
                        ScopeRxHandler(GetTsRxMsg());
                        // waitFtypeResponse holds the frame type being awaited: 0 after a ping, 64
                        // after a config, 65 after a poll, and PING_NONE when nothing is pending.
                        // A new request is only issued once the previous one has been answered or
                        // has timed out.
                        switch (sv.waitFtypeResponse)
                        {
                            case PING_NONE:
                                // A pending config takes priority over polling and pinging.
                                if (sv.waitSendRecCfg)
                                {
                                    // ScopeSendConfig sets the pending type to 64, so no poll or
                                    // ping follows until the device acknowledges or the 500 ms
                                    // timeout ends the thread.
                                    ScopeSendConfig();
                                    sv.waitSendRecCfg = false;
                                }
                                else if (sv.dataRecRun)
                                {
                                    // When another user holds the port, the poll is retried on a
                                    // later pass.
                                    if (cm.IsPortFree(comPort))
                                    {
                                        Logger2.Debug(string.Format(StringTable.StringSlot980(), swComTime.ElapsedMilliseconds));
                                        // The stopwatch restarts at each poll, so the timeout
                                        // below counts from the request.
                                        swComTime.Restart();
                                        cyberaPro.SendDataRecPoll(comPort, address);
                                        // Marks the poll as outstanding, so no further poll is
                                        // sent until the reply clears this value.
                                        sv.waitFtypeResponse = 65;
                                    }
                                }
                                else
                                {
                                    // Makes sure the idle interval is measured even before the
                                    // first request.
                                    if (!swComTime.IsRunning) swComTime.Restart();
                                    // While idle, a ping every 500 ms keeps link loss detectable.
                                    if (swComTime.ElapsedMilliseconds > 500)
                                    {
                                        swComTime.Restart();
                                        cyberaPro.SendAddressPing(comPort, address, PING_SENSE);
                                        // Awaits the ping answer, frame type 0.
                                        sv.waitFtypeResponse = 0;
                                    }
                                }
                                break;
                            case 0:     // Ping sent
                            case 64:    // dataRecConfig sent
                            case 65:    // dataRecPoll sent
                                // Ping, config and poll share the same 500 ms limit, measured from
                                // the request.
                                if (swComTime.ElapsedMilliseconds > 500)
                                {
                                    Logger2.Debug(string.Format(StringTable.StringSlot980(), swComTime.ElapsedMilliseconds));
                                    // Stopping this thread is how a TALMERO timeout ends the
                                    // window: the UI timer sees the dead thread and closes the
                                    // form.
                                    comThreadRun = false;
                                }
                                break;
                        }
                        break;
                    // ============================= PROT = PD16 =============================
                    case PROTOCOL.PD16:
                        // A reply is parsed before the state switch, so a completed read frees the
                        // state for the next poll in the same pass.
                        PD16Read();
                        // PD16 = poll parameter value
                        switch (sv.waitFtypeResponse)
                        {
                            case PING_NONE:
                                if (sv.waitSendRecCfg)
                                {
                                    Logger2.Debug(StringTable.StringSlot981());
                                    // -1 makes the first poll after this config read entry 0.
                                    pollCommParamIdx = -1;
                                    // PD16 has no device-side config. The requested mode is taken
                                    // as the device mode locally, and the software trigger state
                                    // is reset here.
                                    sv.dataRecDeviceMode = sv.dataRecMode;
                                    switch (sv.dataRecMode)
                                    {
                                        case DATA_REC_MODE.AUTO:
                                        case DATA_REC_MODE.ROLL:
                                            // AUTO and ROLL record every reply without waiting for
                                            // a trigger.
                                            sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_AUTO;
                                            break;
                                        case DATA_REC_MODE.NORMAL:
                                        case DATA_REC_MODE.SINGLE:
                                            // NORMAL and SINGLE start by filling the pre-trigger
                                            // part before arming.
                                            sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_WAIT_REARM;
                                            break;
                                    }
                                    swComTime.Restart();
                                    // Sample times restart from 0 with each applied config.
                                    swSamplingTime.Restart();

                                    if (chRecParams.Count > 0)
                                    {
                                        // Sets the poll interval per parameter so that each
                                        // channel is read about once per sample period, minus 10
                                        // ms for overhead. Example: 500 with 4 channels gives
                                        // 500/4-10 = 115 ms between reads.
                                        pollCommCnt = (scc.sampleRate / chRecParams.Count) - 10;
                                    }
                                    // A floor of 40 ms prevents a zero or negative interval when
                                    // the rate is small, the channel count is large, or no channel
                                    // is selected.
                                    if (pollCommCnt < 40) pollCommCnt = 40;     // prevents 0

                                    // Wakes the UI refresh so the new mode and trigger state are
                                    // shown.
                                    sv.newData = true;
                                    sv.waitSendRecCfg = false;
                                }
                                else if (sv.dataRecRun)
                                {
                                    // Poll value cyclically from configured Scope Sample-Rate
                                    // Except the communication interface isn't free
                                    if (cm.IsPortFree(comPort) && swComTime.ElapsedMilliseconds >= pollCommCnt)
                                    {
                                        // Polls rotate through the recorded parameters. Example:
                                        // with three entries the index runs 0, 1, 2, 0 and so on.
                                        pollCommParamIdx++;
                                        if (pollCommParamIdx >= chRecParams.Count) pollCommParamIdx = 0;
                                        pollPD16DataRdRsp.parAdr = (ushort)chRecParams.ElementAt(pollCommParamIdx).Value.parSet.ParAddr;
                                        pollPD16DataRdRsp.mode = chRecParams.ElementAt(pollCommParamIdx).Value.parPD16_32.mode;
                                        Logger2.Debug(string.Format(StringTable.StringSlot982(),
                                            swComTime.ElapsedMilliseconds, pollCommParamIdx, pollPD16DataRdRsp.mode, pollPD16DataRdRsp.parAdr));

                                        // Replies still queued from the previous request are
                                        // discarded first, so the parser only sees the answer to
                                        // the read sent next.
                                        lock (queueLockObj)
                                        {
                                            tsRxMsgQ.Clear();
                                        }
                                        pd16Pro.SendReadParaValue(comPort, address, pollPD16DataRdRsp.mode, pollPD16DataRdRsp.parAdr, 300);

                                        // Restarted at the request, so the spacing and the timeout
                                        // both count from here.
                                        swComTime.Restart();
                                        // Marks a read as outstanding until PD16Read completes a
                                        // value.
                                        sv.waitFtypeResponse = 65;
                                    }
                                }
                                else
                                {
                                    // PD16 sends no idle ping; while stopped the stopwatch is only
                                    // restarted every 500 ms.
                                    if (!swComTime.IsRunning) swComTime.Restart();
                                    if (swComTime.ElapsedMilliseconds > 500) 
                                    {
                                        swComTime.Restart();
                                    }
                                }
                                break;
                            case 65:
                                // A read that is not completed within 500 ms stops recording and
                                // shows the error text.
                                if (swComTime.ElapsedMilliseconds > 500)
                                {
                                    // A reply that does not come stops recording with an error,
                                    // as for PD32.
                                    sv.errorMessage = StringTable.StringSlot983();
                                    // PING_NONE makes the branch idle again, so a later start can
                                    // send a new config.
                                    sv.waitFtypeResponse = PING_NONE;
                                    sv.dataRecRun = false;
                                    sv.newData = true;
                                }
                                break;
                        }
                        break;
                    // ============================= PROT = PD32 =============================
                    case PROTOCOL.PD32:
                        // PD32 replies are parsed first, as for PD16.
                        PD32Read();
                        // PD32 = poll parameter value
                        switch (sv.waitFtypeResponse)
                        {
                            case PING_NONE:
                                if (sv.waitSendRecCfg)
                                {
                                    Logger2.Debug(StringTable.StringSlot981());
                                    pollCommParamIdx = -1;
                                    // As for PD16, the requested mode is used directly and the
                                    // trigger state is reset locally.
                                    sv.dataRecDeviceMode = sv.dataRecMode;
                                    switch (sv.dataRecMode)
                                    {
                                        case DATA_REC_MODE.AUTO:
                                        case DATA_REC_MODE.ROLL:
                                            sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_AUTO;
                                            break;
                                        case DATA_REC_MODE.NORMAL:
                                        case DATA_REC_MODE.SINGLE:
                                            sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_WAIT_REARM;
                                            break;
                                    }
                                    swComTime.Restart();
                                    swSamplingTime.Restart();

                                    if (chRecParams.Count > 0)
                                    {
                                        // Same pacing formula as for PD16: sample rate divided by
                                        // the number of recorded parameters, minus 10.
                                        pollCommCnt = (scc.sampleRate / chRecParams.Count) - 10;
                                    }
                                    if (pollCommCnt < 40) pollCommCnt = 40;     // Prevents 0

                                    sv.newData = true;
                                    sv.waitSendRecCfg = false;
                                }
                                else if (sv.dataRecRun)
                                {
                                    // Poll value cyclically from configured Scope Sample-Rate
                                    // Except the communication interface isn't free
                                    if (cm.IsPortFree(comPort) && swComTime.ElapsedMilliseconds >= pollCommCnt)
                                    {
                                        pollCommParamIdx++;
                                        if (pollCommParamIdx >= chRecParams.Count) pollCommParamIdx = 0;
                                        // PD32 parameter ids encode bank and index as bank*1000 +
                                        // index. Example: id 2034 gives bank 2 and index 34.
                                        UInt16 bank = (UInt16)(chRecParams.ElementAt(pollCommParamIdx).Value.parId / 1000);
                                        UInt16 index = (UInt16)(chRecParams.ElementAt(pollCommParamIdx).Value.parId % 1000);
                                        Logger2.Debug(string.Format(StringTable.StringSlot982(),
                                            swComTime.ElapsedMilliseconds, pollCommParamIdx, bank, index));

                                        // Old replies are dropped, so the parser only sees the
                                        // answer to this read.
                                        lock (queueLockObj)
                                        {
                                            tsRxMsgQ.Clear();
                                        }
                                        // PD32 reads are addressed by bank and index rather than
                                        // by a single address.
                                        pd32Pro.SendReadParaValue(comPort, address, bank, index);

                                        swComTime.Restart();
                                        // Marks a read as outstanding until PD32Read acknowledges
                                        // a reply.
                                        sv.waitFtypeResponse = 65;
                                    }
                                }
                                else
                                {
                                    if (!swComTime.IsRunning) swComTime.Restart();
                                    if (swComTime.ElapsedMilliseconds > 500)
                                    {
                                        swComTime.Restart();
                                    }
                                }
                                break;
                            case 0:
                            case 64:
                            case 65:
                                if (swComTime.ElapsedMilliseconds > 500)
                                {
                                    sv.errorMessage = StringTable.StringSlot983();
                                    // On a PD32 timeout, recording stops and an error is shown
                                    // instead of closing the window.
                                    sv.waitFtypeResponse = PING_NONE;
                                    // Recording stops; UpdateStatusDisplay shows the error on its
                                    // next tick.
                                    sv.dataRecRun = false;
                                    sv.newData = true;
                                }
                                break;
                        }
                        break;
                }
            }
            // Logged when the loop exits, whether by closing or by timeout.
            Logger2.Verbose(string.Format(StringTable.StringSlot984(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
        }

        /// <summary>
        /// Parses at most one PD16 reply, assembles the raw value, scales it and records it under
        /// dataListLock. The pending state is cleared only after a complete value; the high half of
        /// a 32-bit value sends the follow-up read and returns.
        /// </summary>
        private void PD16Read()
        {
            // TsRxMsgHandler lets the parser pull messages from this form's queue.
            int pd16 = pd16Pro.ParsePD16Response(comPort, address, out pdData, TsRxMsgHandler);
            if (pd16 == 1)
            {
                // The PD16 parser returns 1 only for a complete reply matching this port and
                // address.
                if (pdData.mode == PD16Protocol.PD16.MODE_32BIT_HI)
                {
                    // A 32-bit PD16 value is read in two steps: the high word first, then the low
                    // word from the next address. The address is advanced so that the follow-up
                    // read targets address+1. The method returns without storing a sample until
                    // both halves have arrived.
                    chRecParams[(int)pdData.parAdr].parPD16_32.tmpHighWord = pdData.parValue << 16;
                    pollPD16DataRdRsp.mode = PD16Protocol.PD16.MODE_32BIT_LO;
                    pd16Pro.SendReadParaValue(comPort, address, pollPD16DataRdRsp.mode, pollPD16DataRdRsp.parAdr, 300);
                    pollPD16DataRdRsp.parAdr++;
                    // The pending state stays at 65 and swComTime is not restarted, so the single
                    // 500 ms timeout covers both halves of a 32-bit value.
                    return;
                }
                else if (pdData.mode == PD16Protocol.PD16.MODE_32BIT_LO)
                {
                    // The low-word reply comes from address+1, so the address is stepped back to
                    // reach the dictionary entry that holds the stored high word.
                    pdData.parAdr--;
                    // Example: a high reply of 1, stored as 65536, and a low reply of 2 give
                    // digits 65538.
                    chRecParams[(int)pdData.parAdr].parPD16_32.digits = chRecParams[(int)pdData.parAdr].parPD16_32.tmpHighWord + pdData.parValue;
                }
                else
                {
                    // 16-bit values are used as returned, without combining.
                    chRecParams[(int)pdData.parAdr].parPD16_32.digits = pdData.parValue;
                }

                // scl stays 0 for types that cannot be scaled, which is the value stored for them.
                double scl = 0;
                switch (chRecParams[(int)pdData.parAdr].parSet.DataType)
                {
                    case DType.Bool:
                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                        // Bool, U32, I32 and F32 are scaled through the AKF data by parameter
                        // address, which also writes the parameter's value string.
                        akfData.Digits2Value(chRecParams[(int)pdData.parAdr].parSet.ParAddr,
                                                chRecParams[(int)pdData.parAdr].parPD16_32.digits,
                                                out scl,
                                                out chRecParams[(int)pdData.parAdr].parSet.ValueString);
                        break;
                    case DType.Enum:
                        // Enum values are plotted as raw digits without scaling.
                        scl = chRecParams[(int)pdData.parAdr].parPD16_32.digits;
                        break;
                    // Unsupported types report an error, which stops recording on the next UI
                    // tick. The sample is still stored with value 0.
                    default:
                        sv.errorMessage = StringTable.StringSlot985();
                        break;
                }
                Logger2.Debug(string.Format(StringTable.StringSlot986(),
                    pdData.parAdr, chRecParams[(int)pdData.parAdr].channel,
                    chRecParams[(int)pdData.parAdr].parPD16_32.digits, scl));
                // A reply is only plotted after a complete value has been assembled and scaled.
                // Both the enum path and the scaled path pass through here.
                lock (dataListLock) { UpdateDataRecording(chRecParams[(int)pdData.parAdr].channel, (int)pdData.parAdr, scl); }

                // Read successful - wait for new cyclic query
                sv.waitFtypeResponse = PING_NONE;
            }
        }

        /// <summary>
        /// Handles PD32 replies like PD16Read: ReceiveParameter fills pollPD32DataRdRsp, the value
        /// is scaled through mcgData by parameter id, and the sample is recorded under that id's
        /// channel.
        /// </summary>
        private void PD32Read()
        {
            int pd32 = pd32Pro.ReceiveParameter(comPort, address, ref pollPD32DataRdRsp, TsRxMsgHandler);
            if (pd32 == 1)
            {
                // Replies for ids that are not recorded are still acknowledged below, so polling
                // continues.
                if (chRecParams.ContainsKey(pollPD32DataRdRsp.parId))
                {
                    // PD32 delivers the full value in one reply, so no two-step assembly is
                    // needed.
                    chRecParams[pollPD32DataRdRsp.parId].parPD16_32.digits = pollPD32DataRdRsp.value;
                    double scl = 0;
                    string dig;
                    switch (chRecParams[pollPD32DataRdRsp.parId].parDtype)
                    {
                        case DType.Bool:
                        case DType.U32:
                        case DType.I32:
                        case DType.F32:
                            // Scaling uses the parameter id; the value string is not stored for
                            // PD32.
                            mcgData.Digits2Value(pollPD32DataRdRsp.parId,
                                                 chRecParams[pollPD32DataRdRsp.parId].parPD16_32.digits,
                                                 out scl,
                                                 out dig);
                            break;
                        case DType.Enum:
                            // Enum values are plotted as raw digits without scaling.
                            scl = chRecParams[pollPD32DataRdRsp.parId].parPD16_32.digits;
                            break;
                        default:
                            // Unsupported types set an error message, and the sample is stored
                            // with value 0.
                            sv.errorMessage = StringTable.StringSlot987();
                            break;
                    }
                    Logger2.Debug(string.Format(StringTable.StringSlot988(),
                        pollPD32DataRdRsp.parId, chRecParams[pollPD32DataRdRsp.parId].channel,
                        chRecParams[pollPD32DataRdRsp.parId].parPD16_32.digits, scl));
                    lock (dataListLock) { UpdateDataRecording(chRecParams[pollPD32DataRdRsp.parId].channel, pollPD32DataRdRsp.parId, scl); }
                }

                // Read successful - wait for new cyclic query
                sv.waitFtypeResponse = PING_NONE;
            }
        }

        /// <summary>
        /// Auto Update zugeordneten Channel speichern
        /// </summary>
        private void UpdateDataRecording(int ch, int parId, double scl)
        {
            // Called by the polled protocols with dataListLock held. In AUTO and ROLL every reply
            // adds a sample. In NORMAL and SINGLE a software trigger fills dataList in blocks of
            // preTriggerSamples + postTriggerSamples. Other modes record nothing.
            switch (sv.dataRecMode)
            {
                default:
                    return;
                case DATA_REC_MODE.AUTO:
                case DATA_REC_MODE.ROLL:
                    // Keeps the displayed trigger state at auto while recording untriggered.
                    sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_AUTO;
                    scaleFactorChx[ch] = scl;
                    // Adds the sample right away; no trigger state or block size is involved.
                    UpdateDataRecordingData(ch, false, scaleFactorChx);
                    break;
                case DATA_REC_MODE.NORMAL:
                case DATA_REC_MODE.SINGLE:
                    // The edge test compares the new value with the channel's previous value,
                    // which is still in scaleFactorChx. It must run before the store on the next
                    // line, or a crossing can never be seen. Only an armed trigger is tested.
                    if (parId == scc.triggerChannel && sv.deviceTriggerState == TRIGGER_STATE.TRG_STATE_ARMED)
                    {// Trigger channel, check the edge against the trigger level
                        // Example: rising edge, level 2.0, previous value 1.5 and new value 2.1.
                        // Then 2.1 ≥ 2.0 and 1.5 < 2.0, so the trigger fires.
                        if ((scc.triggerEdge == 1 && scl >= scc.triggerLevel && scaleFactorChx[ch] < scc.triggerLevel) ||
                            (scc.triggerEdge == -1 && scl <= scc.triggerLevel && scaleFactorChx[ch] > scc.triggerLevel))
                            sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_TRIGGERED;
                    }
                    scaleFactorChx[ch] = scl;
                    // A block holds pre-trigger plus post-trigger samples, and dataList is a
                    // sequence of such blocks. The block size must be non-zero for the division
                    // and the modulo below.
                    int size = scc.preTriggerSamples + scc.postTriggerSamples;
                    // Number of complete blocks already stored; the current block starts at
                    // foundSampCnt * size. Example: size 101 and 250 samples give 2 blocks, with
                    // the current block starting at 202.
                    int foundSampCnt = dataList.Count / size;
                    switch (sv.deviceTriggerState)
                    {
                        default:
                            break;
                        case TRIGGER_STATE.TRG_STATE_WAIT_REARM:
                            // Samples before arming are stored untriggered and fill the
                            // pre-trigger part.
                            UpdateDataRecordingData(ch, false, scaleFactorChx);
                            // The remainder is the fill level of the current block. Arming waits
                            // until the pre-trigger part is full.
                            if (dataList.Count % size >= scc.preTriggerSamples)
                            {// Enough pre-trigger samples stored
                                sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_ARMED;
                            }
                            break;
                        case TRIGGER_STATE.TRG_STATE_ARMED:
                            // While armed, the oldest sample of the current block is removed
                            // before the new one is appended. This keeps the pre-trigger history a
                            // sliding window of fixed length.
                            dataList.RemoveRange(foundSampCnt * size, 1);
                            UpdateDataRecordingData(ch, false, scaleFactorChx);
                            break;
                        case TRIGGER_STATE.TRG_STATE_TRIGGERED:
                            // Samples after the trigger are flagged. ProcessChartUpdate uses the
                            // flags to find where a block's trigger starts.
                            UpdateDataRecordingData(ch, true, scaleFactorChx);
                            // The block is complete when the length is a whole multiple of the
                            // block size. SINGLE then stops; NORMAL starts collecting the next
                            // block.
                            if (dataList.Count % size == 0)
                            {
                                if (sv.dataRecMode == DATA_REC_MODE.SINGLE)
                                {
                                    sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_STOP;
                                    // stopSamplingByDevice lets the UI notice the stop; in SINGLE
                                    // it shows no message.
                                    sv.stopSamplingByDevice = true;
                                    sv.dataRecRun = false;
                                    break;      // "SINGLE" finished
                                }
                                else
                                {
                                    // NORMAL starts filling the pre-trigger part of the next
                                    // block.
                                    sv.deviceTriggerState = TRIGGER_STATE.TRG_STATE_WAIT_REARM;
                                }
                            }
                            break;
                        case TRIGGER_STATE.TRG_STATE_STOP: // Stays here until stopped
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Auto Update zugeordneten Channel speichern
        /// </summary>
        private void UpdateDataRecordingData(int ch, bool TG, double[] scalePacket)
        {
            // Appends one sample holding all four current channel values. It is stamped with the
            // time since the config and flagged as triggered or not, then a chart update, a CSV
            // append and a UI refresh are requested. Callers hold dataListLock.
            RecDataSample recDataSample = new RecDataSample();

            // Milliseconds since the config was applied, truncated to 32 bits.
            recDataSample.time = (uint)swSamplingTime.ElapsedMilliseconds;
            recDataSample.trigger = TG;
            // Packs the mode and the channel into one number, with the low digit as the mode and
            // the tens digit as channel+1. Example: mode 2 on channel 1 gives 2 + 20 = 22.
            // ChartScreenStatus recovers the mode with % 10.
            recDataSample.mode = (byte)sv.dataRecMode + ((ch + 1) * 10);   // Low digit = mode, tens = channel

            // Only four channel slots are copied because the polled protocols record at most four
            // channels.
            recDataSample.channels[0] = scalePacket[0];
            recDataSample.channels[1] = scalePacket[1];
            recDataSample.channels[2] = scalePacket[2];
            recDataSample.channels[3] = scalePacket[3];
            // Appended while the caller holds dataListLock, so drawing and export never see a
            // half-updated list.
            dataList.Add(recDataSample);

            // In AUTO, NORMAL and SINGLE a page is only drawn once a full window exists; ROLL
            // redraws on every sample.
            chartUpdate = CHART_NEW_DATA;
            // Appends to the CSV file only if auto export is checked.
            csvRec = 2;
            // Polled recording adds one sample per reply.
            sv.sampleCount = 1;
            sv.newData = true;
        }

        /// <summary>
        /// COM-Thread message handler
        /// </summary>
        private void ScopeRxHandler(MsgData rsp)
        {
            // Handles one TALMERO reply by frame type: 64 acknowledges a config, 65 carries polled
            // data and 0 answers a ping. Each of these clears the pending state; any other type
            // leaves it unchanged, so the timeout still applies.
            switch (rsp.talmero.ftype)
            {
                case 64:   // "dataRecConfig"
                    // The config acknowledgement carries the device mode in byte 0 and the 16-bit
                    // buffer size in bytes 1..2. Shorter replies still clear the wait state.
                    if (rsp.talmero.payload != null && rsp.talmero.payloadLength >= 3)
                    {
                        sv.dataRecDeviceMode = (DATA_REC_MODE)rsp.talmero.payload[0];
                        sv.sampleBufMaxSize = BitConverter.ToUInt16(rsp.talmero.payload, 1);
                        // A fresh config starts with an empty device buffer, so the free size
                        // equals the maximum.
                        sv.sampleBufFreeSize = sv.sampleBufMaxSize;
                        sv.newData = true;
                        Logger2.Debug(string.Format(StringTable.StringSlot980(), sv.dataRecDeviceMode));
                    }
                    // Cleared even for a short acknowledgement, so polling can start.
                    sv.waitFtypeResponse = PING_NONE;
                    break;
                case 65:  // "dataRecPollResponse"
                    // Data polled while a new config is pending belongs to the old settings and is
                    // discarded.
                    if (!sv.waitSendRecCfg) CyberaReceiveNewData(rsp.talmero.payload, (int)rsp.talmero.payloadLength);
                    // The poll is answered either way, so the next poll may be sent.
                    sv.waitFtypeResponse = PING_NONE;
                    break;
                case 0:
                    // A ping answer only frees the state; the idle ping continues every 500 ms.
                    sv.waitFtypeResponse = PING_NONE;
                    break;
            }
        }

        /// <summary>
        /// Read Buffer & Count
        /// </summary>
        private void CyberaReceiveNewData(Byte[] pl, int cnt)
        {
            // The shorter of the reported count and the real array length is used, so a wrong
            // count cannot read past the array.
            int len = pl == null ? 0 : Math.Min(cnt, pl.Length);
            // The payload header is 13 bytes: mode at byte 0, trigger state at byte 1, channel
            // throughput at byte 3, free buffer size at byte 5, sample count at byte 7 and the
            // 32-bit type word at byte 9. Byte 2 is not read. Shorter or null payloads are dropped
            // without touching any state.
            if (len < 13) return;

            // The device reports its own mode and trigger state, which the UI shows on its next
            // refresh.
            sv.dataRecDeviceMode = (DATA_REC_MODE)pl[0];
            sv.deviceTriggerState = (TRIGGER_STATE)pl[1];
            // Number of channel values sent with each sample.
            UInt16 thput = BitConverter.ToUInt16(pl, 3);
            sv.sampleBufFreeSize = BitConverter.ToUInt16(pl, 5);
            UInt16 sampCnt = BitConverter.ToUInt16(pl, 7);
            // Type word with one 4-bit type per channel slot, read by ReadDataRecType and the type
            // switch below.
            UInt32 parType = BitConverter.ToUInt32(pl, 9);
            int arrayIdx = 13;

            Logger2.Debug(string.Format(StringTable.StringSlot989(),
                cnt, sv.dataRecDeviceMode, sv.sampleBufFreeSize, thput, sampCnt, sv.deviceTriggerState));

            int type = 0;
            // Samples are read one after another from byte 13.
            for (int sIx = 0; sIx < sampCnt; sIx++)
            {
                // A sample needs at least its 4-byte time word. A truncated payload ends parsing
                // instead of reading past len.
                if (arrayIdx + 4 > len) break;

                RecDataSample recDataSample = new RecDataSample();

                UInt32 temp_time = BitConverter.ToUInt32(pl, arrayIdx);
                // Bit 31 of the time word is the trigger flag and bits 0..30 are the timestamp.
                // Masking keeps a triggered sample's time value from reading as 2^31 or more.
                recDataSample.time = temp_time & TIME_MASK;
                recDataSample.trigger = (temp_time & TRIGGER_FLAG) != 0;
                // TALMERO samples store the plain mode, while polled samples add a channel digit.
                // ChartScreenStatus reads mode % 10, which recovers both as long as the mode value
                // is a single digit.
                recDataSample.mode = (byte)sv.dataRecMode;

                // The time word is consumed before the channel values.
                arrayIdx += 4;

                // Channel values follow the time word back to back, one 4-byte word per channel
                // and thput words per sample. The outer counter sIx also advances once per channel
                // value, so sampCnt is consumed by channel words as well as by time words. The
                // loop stops early when fewer than 4 bytes remain in the payload.
                for (int ch = 0; ch < thput && arrayIdx + 4 <= len; arrayIdx += 4, sIx++, ch++)
                {
                    // Turns the ch-th value sent into its channel slot, skipping slots whose type
                    // nibble is 0.
                    type = ReadDataRecType(ch, parType);

                    // Each sample header carries a 32-bit type word with one 4-bit data type per
                    // channel slot: slot n sits in bits 4n..4n+3. The shift of 4 * type picks that
                    // slot's nibble. For example, with a type word of 0x00000302, slot 0 yields
                    // type 2, slot 1 is empty (0) and slot 2 yields type 3.
                    switch ((DType)((int)(parType >> 4 * type) & 0xF))
                    {
                        // String slots keep their default value; the 4 bytes are still skipped by
                        // the loop step.
                        case DType.String: break;
                        case DType.U32:
                        case DType.Time:
                        case DType.Hex32:
                        case DType.Bin32:
                            // Unsigned types are stored as their numeric value.
                            recDataSample.channels[type] = BitConverter.ToUInt32(pl, arrayIdx);
                            break;
                        case DType.I32: recDataSample.channels[type] = BitConverter.ToInt32(pl, arrayIdx); break;
                        case DType.F32: recDataSample.channels[type] = BitConverter.ToSingle(pl, arrayIdx); break;
                        // Boolean channels are drawn as 0 or 1000, so they remain visible at the
                        // volt-range vertical divisions. Any non-zero raw word counts as true.
                        case DType.Bool: recDataSample.channels[type] = (BitConverter.ToUInt32(pl, arrayIdx) == 0 ? 0 : 1000); break;
                        case DType.Enum: recDataSample.channels[type] = BitConverter.ToUInt32(pl, arrayIdx); break;
                        default: sv.errorMessage = StringTable.StringSlot990(); break;
                    }
                }
                // One sample is added per outer pass, after all of its channel values have been
                // read.
                lock (dataListLock) { dataList.Add(recDataSample); }
            }

            // Only a poll that returns samples schedules a redraw and a CSV append. An empty poll
            // is treated as "device stopped" only when the device itself reports STOP mode.
            if (sampCnt > 0)
            {
                // Only a poll with samples asks for a redraw and a CSV append.
                chartUpdate = CHART_NEW_DATA;
                csvRec = 2;
            }
            else if (sv.dataRecDeviceMode == DATA_REC_MODE.STOP)
            {
                Logger2.Debug(StringTable.StringSlot991());
                sv.dataRecRun = false;
                sv.stopSamplingByDevice = true;
            }

            // Sample count of this poll; the UI refresh reads it.
            sv.sampleCount = sampCnt;
            sv.newData = true;
        }

        /// <summary>
        /// Start new scope recording
        /// </summary>
        private void ScopeSendConfig()
        {
            // Logs the mode being configured.
            Logger2.Debug(string.Format(StringTable.StringSlot980(), (DATA_REC_MODE)scc.recMode));
            // The config is serialised from the struct's marshalled layout. chParIndex must hold
            // exactly 8 entries to match SizeConst, or StructureToPtr throws.
            int size = System.Runtime.InteropServices.Marshal.SizeOf(scc);
            Byte[] byt = new byte[size];
            IntPtr ptr = Marshal.AllocHGlobal(size);
            Marshal.StructureToPtr(scc, ptr, true);
            Marshal.Copy(ptr, byt, 0, size);
            // The unmanaged buffer is released as soon as its bytes have been copied into the
            // array.
            Marshal.FreeHGlobal(ptr);
            // The 500 ms timeout for the acknowledgement counts from here.
            swComTime.Restart();

            // The frame sent to the device uses the fixed protocol length DATA_REC_CFG_LENGTH,
            // independent of the marshalled size.
            cyberaPro.SendDataRecConfig(comPort, address, byt, DATA_REC_CFG_LENGTH);
            // Awaits frame type 64; ScopeRxHandler clears it when the acknowledgement arrives.
            sv.waitFtypeResponse = 64;
        }

        private MsgData TsRxMsgHandler(string cp)
        {
            // Matches the callback shape the protocol parsers expect. The port name is not used,
            // because this form owns a single queue.
            return GetTsRxMsg();
        }

        /// <summary>
        /// Get new message from port thread
        /// </summary>
        private MsgData GetTsRxMsg()
        {
            // Returns the oldest queued message, or a new empty MsgData when the queue is empty,
            // so callers always receive an object.
            lock (queueLockObj)
            {
                if (tsRxMsgQ.Count > 0)
                    return tsRxMsgQ.Dequeue();
                else
                    return new MsgData();
            }
        }

        /// <summary>
        /// UI Timer
        /// </summary>
        private void TimerOnTickHandler(object sender, EventArgs e)
        {
            // Runs every 10 ms on the UI thread once the Shown handler has started the timer.
            UpdateStatusDisplay();
            // The form closes itself once the communication thread has ended, for example after a
            // link timeout.
            if (!comThread.IsAlive) this.Close();
        }

        private void UpdateStatusDisplay()
        {
            // Acts only when a worker set sv.newData. The flag is cleared first, so a new set
            // during this call triggers another pass on the next tick.
            if (sv.newData)
            {
                sv.newData = false;

                if (!string.IsNullOrEmpty(sv.errorMessage))
                {
                    // Stops recording without changing the selected mode.
                    DataRecRunning(false, (DATA_REC_MODE)(byte)PING_NONE);
                    TalmeroMessageBox.Show(sv.errorMessage, StringTable.StringSlot992(), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    // Cleared after the message box closes, so the same error is shown once.
                    sv.errorMessage = string.Empty;
                }
                // In SINGLE the stop is expected, so the UI keeps the captured data without a stop
                // message.
                if (sv.stopSamplingByDevice)
                {
                    sv.stopSamplingByDevice = false;
                    // A completed SINGLE capture stops normally; any other device stop is reported
                    // to the user.
                    if (sv.dataRecMode != DATA_REC_MODE.SINGLE)
                    {
                        DataRecRunning(false, (DATA_REC_MODE)(byte)PING_NONE);
                        TalmeroMessageBox.Show(StringTable.StringSlot993(), StringTable.StringSlot994(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    }
                }
                if (sv.dataRecRun)
                {
                    // The mode label follows what the device reports, not the mode button.
                    switch (sv.dataRecDeviceMode)
                    {
                        case DATA_REC_MODE.STOP: lblScopeMode.Text = StringTable.StringSlot995(); break;
                        case DATA_REC_MODE.AUTO: 
                        case DATA_REC_MODE.ROLL:
                            lblScopeMode.Text = StringTable.StringSlot996();
                            break;
                        case DATA_REC_MODE.NORMAL:
                        case DATA_REC_MODE.SINGLE:
                            switch (sv.deviceTriggerState)
                            {
                                case TRIGGER_STATE.TRG_STATE_ARMED: lblScopeMode.Text = StringTable.StringSlot997(); break;
                                case TRIGGER_STATE.TRG_STATE_TRIGGERED: lblScopeMode.Text = StringTable.StringSlot998(); break;
                                case TRIGGER_STATE.TRG_STATE_WAIT_REARM: lblScopeMode.Text = StringTable.StringSlot999(); break;
                                default: lblScopeMode.Text = StringTable.StringSlot996(); break;
                            }
                            break;
                    }
                }

                // The buffer fill text is only shown at user level UL_D; the progress bar is
                // updated for every user level.
                if (Settings.UserLevel == UserLevel2.UL_D)
                {
                    lblScopeFillQueueMessage.Text = StringTable.StringSlot1000() + sv.sampleBufFreeSize.ToString() + StringTable.StringSlot976() + sv.sampleBufMaxSize.ToString();
                }
                // The bar maximum is never below the current value, because ProgressBar throws if
                // Value exceeds Maximum.
                prlScope.Maximum = (int)(sv.sampleBufFreeSize > sv.sampleBufMaxSize ? sv.sampleBufFreeSize : sv.sampleBufMaxSize);
                prlScope.Value = (int)sv.sampleBufFreeSize;
                // Shows the total number of recorded samples.
                lblNoOfSamples.Text = dataList.Count.ToString();
            }
        }

        /// <summary>
        /// Central start/stop and mode switch, called from the buttons, the Load handler and the
        /// status display. A known mode highlights its button, clears the recording and applies its
        /// trigger controls and window. The run flag then locks or unlocks the channel controls,
        /// rebuilding chRecParams for polled protocols on start. Finally scc is refilled from the
        /// controls and waitSendRecCfg is set for the communication thread.
        /// </summary>
        private void DataRecRunning(bool run, DATA_REC_MODE mode)
        {
            // Working copy of the run request; the same value is stored in sv.dataRecRun at the
            // end.
            bool runTmp = run;

            switch (mode)
            {
                // Each mode case highlights its own button and resets the other three to the
                // normal colour.
                case DATA_REC_MODE.AUTO:
                    btnModeAuto.BackColor = SystemColors.ActiveCaption;
                    btnModeNormal.BackColor = SystemColors.Control;
                    btnModeSingle.BackColor = SystemColors.Control;
                    btnModeScroll.BackColor = SystemColors.Control;
                    // Changing mode empties dataList, pages and CSV position before the new mode
                    // takes effect.
                    ClearScope();
                    // Enables or disables the trigger position controls and recomputes the window.
                    EnableAutoTriggerMode(mode);
                    sv.dataRecMode = mode;
                    break;
                case DATA_REC_MODE.NORMAL:
                    btnModeAuto.BackColor = SystemColors.Control;
                    btnModeNormal.BackColor = SystemColors.ActiveCaption;
                    btnModeSingle.BackColor = SystemColors.Control;
                    btnModeScroll.BackColor = SystemColors.Control;
                    ClearScope();
                    EnableAutoTriggerMode(mode);
                    sv.dataRecMode = mode;
                    break;
                case DATA_REC_MODE.SINGLE:
                    btnModeAuto.BackColor = SystemColors.Control;
                    btnModeNormal.BackColor = SystemColors.Control;
                    btnModeSingle.BackColor = SystemColors.ActiveCaption;
                    btnModeScroll.BackColor = SystemColors.Control;
                    ClearScope();
                    EnableAutoTriggerMode(mode);
                    sv.dataRecMode = mode;
                    break;
                case DATA_REC_MODE.ROLL:
                    btnModeAuto.BackColor = SystemColors.Control;
                    btnModeNormal.BackColor = SystemColors.Control;
                    btnModeSingle.BackColor = SystemColors.Control;
                    btnModeScroll.BackColor = SystemColors.ActiveCaption;
                    ClearScope();
                    EnableAutoTriggerMode(mode);
                    sv.dataRecMode = mode;
                    break;
            }

            if (runTmp)     // "Start-Button" clicked
            {
                Logger2.Debug(StringTable.StringSlot1001());
                // Green marks a running recording; AddNotificationArea flashes it orange while
                // running.
                lblScopeMode.BackColor = Color.LimeGreen;
                // Each mode case above has already cleared the data when a mode was chosen. This
                // clears again for a plain restart, except in SINGLE.
                if (sv.dataRecMode != DATA_REC_MODE.SINGLE) ClearScope();
                // Requests a chart clear before the first page is drawn.
                chartUpdate = CHART_CLEAR;
                // Opens a new CSV file if auto export is checked.
                csvRec = 1;

                for (int i = 0; i < 8; i++)
                {
                    // Enabled boxes stay enabled only when checked. No channel can be added while
                    // running, but a checked one can be hidden.
                    chSel[i].chk.Enabled = chSel[i].chk.Checked ? true : false;
                    // The parameter selection stays fixed during a run, because chRecParams and
                    // scc are built from it.
                    chSel[i].cb.Enabled = false;
                }

                if (prot != PROTOCOL.TALMERO)
                {
                    // The polled protocols record the checked channels 0..3, keyed by parameter
                    // id. A parameter selected in two channels is recorded in the last of them.
                    chRecParams.Clear();
                    for (int i = 0; i < 4; i++)
                    {
                        if (chSel[i].chk.Checked)
                        {
                            String idxRead = CB_NAME + i.ToString();
                            ChParam val = chParams[((ComboBox)tplOptions.Controls.Find(idxRead, true)[0]).SelectedIndex];
                            val.channel = i;
                            // Keyed by parameter id, the same key the PD16 and PD32 readers look
                            // up.
                            chRecParams[(int)val.parId] = val;
                        }
                    }
                }

                // Trigger settings are locked during a run; they only reach the device with the
                // next config.
                gbTrigger.Enabled = false;
                // Tracking is reset on start.
                ChartScreenStatus(SCREEN_CLEAR);
            }
            else                // "Stop-Button" clicked
            {
                Logger2.Debug(StringTable.StringSlot996());
                // Red and the stopped text mark the idle state.
                lblScopeMode.BackColor = Color.Red;
                lblScopeMode.Text = StringTable.StringSlot995();

                // Writes the remaining samples and closes the auto-export file.
                csvRec = 3;
                for (int i = 0; i < 8; i++)
                {
                    chSel[i].chk.Enabled = true;
                    chSel[i].cb.Enabled = true;
                }

                gbTrigger.Enabled = true;
                // Offers tracking if data was recorded.
                ChartScreenStatus(SCREEN_ACTIVE);
            }
            if (runTmp)
            {
                // deviceScopeMode only follows the selected mode on start, so drawing after a stop
                // keeps the mode of the last run.
                deviceScopeMode = sv.dataRecMode;
                scc.recMode = (Byte)sv.dataRecMode;
            }
            else
            {
                // A stop still sends a config frame, with mode 0.
                scc.recMode = 0;      // Scope is for sure "OFF"
            }
            // Parsed from the selected sample-rate entry's value.
            scc.sampleRate = UInt16.Parse(cbSampleRate.SelectedValue.ToString());
            for (int i = 0; i < 8; i++)
            {
                // Unchecked channels send index 0.
                scc.chParIndex[i] = (chSel[i].chk.Checked ? (ushort)chParams[(ushort)chSel[i].cb.SelectedIndex].parSet.ParIdx : (ushort)0);
            }
            // The device takes the parameter index; the polled protocols compare the id they record under.
            scc.triggerChannel = (UInt16)((prot == PROTOCOL.TALMERO) ? chParams[cbTriggerSource.SelectedIndex].parSet.ParIdx : chParams[cbTriggerSource.SelectedIndex].parId);
            // Parsed from the selected slope entry, +1 or -1.
            scc.triggerEdge = Int16.Parse(cbTriggerSlope.SelectedValue.ToString());
            // Window split as computed by the last GetHorizontalGridUnits call.
            scc.preTriggerSamples = (UInt16)(chartPreTrgSampleCount);
            scc.postTriggerSamples = (UInt16)(chartPostTrgSampleCount);
            scc.triggerLevel = Convert.ToSingle(tbTriggerLevel.Text.Replace(StringTable.StringSlot069(), StringTable.StringSlot133()));

            Logger2.Debug(string.Format(StringTable.StringSlot1002(), runTmp, chartPreTrgSampleCount, chartPostTrgSampleCount));

            // The config is sent by the communication thread, not here.
            sv.waitSendRecCfg = true;
            // Set after waitSendRecCfg, and the communication thread checks the config flag first,
            // so a new config is applied before the first poll.
            sv.dataRecRun = runTmp;
        }

        private void EnableAutoTriggerMode(DATA_REC_MODE mode)
        { // No Trigger when "AUTO" is selected
            // AUTO and ROLL disable the trigger position controls, while NORMAL and SINGLE enable
            // them. Both recompute the window, because the mode decides whether the trigger marker
            // is drawn. Any other mode changes nothing.
            switch (mode)
            {
                default: return;
                case DATA_REC_MODE.AUTO:
                case DATA_REC_MODE.ROLL:
                    butTriggerDefPos.Enabled = false;
                    hScrollBarTriggerPos.Enabled = false;
                    GetHorizontalGridUnits(mode);
                    break;
                case DATA_REC_MODE.NORMAL:
                case DATA_REC_MODE.SINGLE:
                    butTriggerDefPos.Enabled = true;
                    hScrollBarTriggerPos.Enabled = true;
                    GetHorizontalGridUnits(mode);
                    break;
            }
        }

        /// <summary>
        /// Highlight Scope Mode Indicator
        /// </summary>
        private void AddNotificationArea()
        {
            // Orange marks a freshly drawn page.
            lblScopeMode.BackColor = Color.Orange;
            if (sigClearWaitMs == null)
            {
                sigClearWaitMs = new System.Timers.Timer();
                // A single shot of 200 ms flashes the mode indicator orange once per drawn page.
                sigClearWaitMs.AutoReset = false;  // only once
                sigClearWaitMs.Interval = 200;
                sigClearWaitMs.Elapsed += new ElapsedEventHandler(SingClearClearOnClickElapsedHandler);
            }
            // Starting again restarts the 200 ms interval, so pages drawn in quick succession keep
            // the indicator orange.
            sigClearWaitMs.Start();
        }

        private void SingClearClearOnClickElapsedHandler(Object s, ElapsedEventArgs e)
        {
            // Restores green or red according to the run state when the flash ends.
            lblScopeMode.BackColor = sv.dataRecRun ? Color.LimeGreen : Color.Red;
        }

        /// <summary>
        /// Maps the idx-th transmitted channel value to its channel slot by counting only the slots
        /// whose type nibble is non-zero. Example: with type word 0x00000302, idx 0 returns slot 0
        /// and idx 1 returns slot 2, because slot 1 is empty and is not sent. An idx beyond the
        /// last used slot falls back to slot 0.
        /// </summary>
        private int ReadDataRecType(int idx, UInt32 type)
        {
            // tp counts the non-empty slots seen so far.
            int tp = 0;
            for (int i = 0; i < 8; i++)
            {
                if (((type >> (4 * i)) & 0xF) != 0)
                {
                    if (idx == tp) return i;
                    tp++;
                }
            }
            return 0;
        }

        /// <summary>
        /// Communication Port receiver event handler
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="msgData"></param>
        public void ScopeComRxHandler(string comPort, MsgData msgData)
        {
            // Called on the port's receive thread. The lock guards the queue shared with the
            // communication thread.
            lock (queueLockObj)
            {
                tsRxMsgQ.Enqueue(msgData);
            }
        }

        /// <summary>
        /// Display thread handler
        /// </summary>
        private void ScopeThreadHandler()
        {
            // Every 20 ms the display thread serves the pending chart request, then the pending
            // CSV request.
            Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
            while (scopeThreadRun)
            {
                // The chart is only touched on the UI thread, through Invoke. The request value is
                // cleared after the call, so a request set while the call ran is lost rather than
                // repeated.
                if (chartUpdate > 0)        // Macht die Daten sichtbar in der View
                {
                    // Without a chart handle the request is dropped; the Shown handler issues
                    // CHART_CLEAR again at its end.
                    if(chrtScopeScreen.IsHandleCreated)
                    {
                        try
                        {
                            // Invoke can throw while the form is closing; that is swallowed so the
                            // loop can exit on the stop flag.
                            this.Invoke(new MethodInvoker(() => { lock (dataListLock) { ProcessChartUpdate(); } }));
                        }catch{ }
                    }
                    // Reset whether or not the request was served.
                    chartUpdate = 0;
                }

                // csvRec holds 1 to open a file, 2 to append new samples, or 3 to append and
                // close.
                if (csvRec > 0)     // Macht die Daten in der CSV-Datei permanent
                {
                    try
                    {
                        // The CSV work runs on the UI thread, under dataListLock, so it reads the
                        // same consistent list as drawing does.
                        this.Invoke(new MethodInvoker(() => { lock (dataListLock) { ProcessCsvRecord(); } }));
                    }
                    catch{ }
                    // A request set while the write ran is overwritten here.
                    csvRec = 0;
                }
                // Limits chart and CSV work to about 50 requests per second.
                Thread.Sleep(20);
            }
            Logger2.Verbose(string.Format(StringTable.StringSlot984(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
        }

        private void ProcessChartUpdate()
        {
            // Runs on the UI thread with dataListLock held. The request picks a range [UIstart,
            // UIstop) of dataList. When a range is chosen, all series are cleared and refilled
            // with one point per index, and x counts from 0.
            bool newData = false;
            int UIstart = 0;
            int UIstop = 0;
            switch (chartUpdate)
            {
                // Clears every trace and leaves one NaN point in the first series.
                case CHART_CLEAR:
                    foreach (Series srs in chrtScopeScreen.Series)
                    {
                        srs.Points.Clear();
                    }
                    chrtScopeScreen.Series[0].Points.AddXY(0, double.NaN);      // Unused channel set to NaN
                    break;
                case CHART_NEW_DATA:
                    switch (deviceScopeMode)
                    {
                        // STOP draws nothing new, though samples may still have been appended.
                        case DATA_REC_MODE.STOP:
                            break;
                        case DATA_REC_MODE.AUTO:
                        // STOP draws nothing new, though samples may still have been appended.
                        case DATA_REC_MODE.NORMAL:
                        case DATA_REC_MODE.SINGLE:
                            // In triggered and auto modes a page is drawn only once a whole window
                            // of new samples exists. Each drawn window is stored as a page for
                            // later paging.
                            if (dataList.Count >= chartWrStart + chartWindow)
                            {
                                // Update once a whole window is filled
                                UIstart = chartWrStart;
                                UIstop = UIstart + chartWindow;
                                chartWrStart = UIstop;
                                AddNotificationArea();
                                // Each drawn page is stored, so it can be browsed after the run.
                                AddChartDataPageToCvs(UIstart, chartWindow);
                                newData = true;
                            }
                            break;
                        case DATA_REC_MODE.ROLL:
                            // Im Roll-Betrieb immer das letzte Fenster anzeigen
                            if (dataList.Count <= chartWindow)
                            {
                                UIstart = 0;
                                UIstop = dataList.Count;    // Count = END-WRITE-POINTER
                                chartWrStart = UIstop;
                            }
                            else
                            {
                                UIstart = dataList.Count - chartWindow;
                                UIstop = dataList.Count;
                                chartWrStart = UIstop;
                            }
                            newData = true;
                            break;
                    }
                    break;
                case CHART_REDRAW:
                    // Redraw after a scale change only applies to a stopped recording. While
                    // running, the next data update redraws.
                    if (!sv.dataRecRun && dataList.Count > 0)
                    {
                        switch (deviceScopeMode)
                        {
                            case DATA_REC_MODE.AUTO:
                            case DATA_REC_MODE.ROLL:
                                // Redraws the window that ended at chartWrStart, or the part that
                                // exists if fewer samples were written.
                                if (chartWrStart < chartWindow)
                                {
                                    UIstart = 0;
                                    UIstop = chartWrStart;
                                }
                                else
                                {
                                    UIstart = chartWrStart - chartWindow;
                                    UIstop = chartWrStart;
                                }
                                newData = true;
                                break;
                            case DATA_REC_MODE.NORMAL:
                            case DATA_REC_MODE.SINGLE:
                                int trgPtr = 0;
                                // Walks back from the last written sample through the run of
                                // trigger-flagged samples to find where the trigger block starts.
                                // The pre-trigger count then places the window before it.
                                trgPtr = chartWrStart - 1;     // Letzter Schrieb
                                for (; trgPtr > 0; trgPtr--)
                                {
                                    if (dataList[trgPtr].trigger == false)
                                    {
                                        trgPtr++;
                                        break;
                                    }
                                }
                                // UIstart may become negative; those points are drawn as NaN gaps.
                                UIstart = trgPtr - chartPreTrgSampleCount;
                                UIstop = UIstart + chartWindow;
                                newData = true;
                                break;
                        }
                    }
                    break;
                case CHART_PAGE:
                    // Page indices come from the scroll bar, whose maximum tracks pages.Count - 1.
                    UIstart = pages[hScrollBarChannelPage.Value].startIdx;
                    UIstop = UIstart + pages[hScrollBarChannelPage.Value].noOfPoints;
                    newData = true;
                    break;
                case CHART_TRACK:
                    // Tracking shows one window from the bar position.
                    UIstart = hScrollBarTrackChannel.Value;
                    UIstop = UIstart + chartWindow;
                    newData = true;
                    break;
            }
            if (newData)
            {
                // Restarted for each drawing.
                swScopeTime.Restart();
                foreach (Series srs in chrtScopeScreen.Series)
                {
                    srs.Points.Clear();
                }
                // Shows the first and last index of the drawn range.
                lblPagePosition.Text = UIstart.ToString() + StringTable.StringSlot1003() + (UIstop - 1).ToString();

                double yVal;
                double yOfs;
                int plt = 0;
                // plt counts the x position from 0 for each drawn window.
                for (int sIdx = UIstart; sIdx < UIstop; sIdx++, plt++)
                {
                    // Indices outside the recorded data still advance the x position. A NaN
                    // placeholder keeps pre-trigger space that has no data empty instead of
                    // shifting the trace left.
                    if (sIdx < 0 || sIdx >= dataList.Count)
                    {
                        chrtScopeScreen.Series[0].Points.AddXY(plt, double.NaN);      // Unused channel set to NaN
                    }
                    else
                    {
                        // drawChannel
                        for (int ch = 0; ch < 8; ch++)
                        {
                            // Unchecked channels get no points, so their series stay empty.
                            if (chSel[ch].chk.Checked)
                            {
                                // Four divisions fill the half-axis of 800000 units, so one
                                // division equals Y_AXIS_DIV (200000). Example: with 0.5 per
                                // division, a value of 1 maps to 800000 * 1 / 2 = 400000, which is
                                // two grid divisions above centre.
                                yVal = Y_AXIS_MAX * dataList[sIdx].channels[ch] / (vDiv[vDivList[ch]].div * 4);
                                // The offset is counted in whole grid divisions, from -4 to +4,
                                // and is added after scaling. A trace therefore moves by full
                                // divisions regardless of its own vertical scale.
                                yOfs = Y_AXIS_DIV * vOfsList[ch];
                                yVal += yOfs;
                                // Each channel is drawn into the series of the same index.
                                chrtScopeScreen.Series[ch].Points.AddXY(plt, yVal);
                            }
                        }
                    }
                }
            }
        }

        private void ClearScope()
        {
            // Clearing also rewinds the chart and CSV write positions and drops stored pages, so
            // indices into dataList stay valid.
            lock (dataListLock) { dataList.Clear(); }
            // Clears the rows of the unused CSV table along with the data.
            csvWrDatatable.Rows.Clear();
            chartWrStart = 0;
            csvWrPtr = 0;
            ClearScopePage();
            // Hides the tracking and page controls.
            ChartScreenStatus(SCREEN_RESET);
        }

        private void ProcessCsvRecord()
        {
            // Does nothing unless auto export is checked; requests made while it is unchecked are
            // dropped.
            if (chkCsvExport.Checked)
            {
                switch (csvRec)
                {
                    // Opens the file with the current parameter names as column headings.
                    case 1:
                        string[] chParName = new string[8];
                        int[] chParDec = new int[8];
                        for (int i = 0; i < 8; i++)
                        {
                            ChParam param = chParams[((ComboBox)tplOptions.Controls.Find(CB_NAME + i.ToString(), true)[0]).SelectedIndex];
                            chParName[i] = param.parName;
                            // Auto-export uses each parameter's own decimal count, while the
                            // manual export fixes 3 decimals for the polled protocols.
                            chParDec[i] = param.parDecDigits;
                        }
                        string fn = Path.Combine(Settings.ScopeCsvPath, devName + DateTime.Now.ToString(StringTable.StringSlot970()) + StringTable.StringSlot977());
                        lblCommentExport.Text = csvFileHandler.BeginFile(fn, tbCommentExport.Text, chParName, chParDec);
                        break;
                    default:
                        // Writes every sample added since the last append.
                        while (csvWrPtr < dataList.Count)
                        {
                            csvFileHandler.WriteSample(dataList[csvWrPtr]);
                            csvWrPtr++;
                        }
                        if (csvRec == 3)
                        {
                            csvFileHandler.EndFile();        // Close
                            // The status text changes once the file is closed.
                            lblCommentExport.Text = StringTable.StringSlot1004();
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Erstellt Gitternetzlinien neu weil sich H-Div geändert hat
        /// der Mode entscheidet wie die Anzeige auf den Points geschoben wird
        /// </summary>
        private void GetHorizontalGridUnits(DATA_REC_MODE mode)
        {
            // A bar value outside the hDiv range is reset to 0.
            if (hScrollBar1.Value < 0 || hScrollBar1.Value >= hDiv.Count) hScrollBar1.Value = 0;
            // The scroll bar is inverted: its maximum selects hDiv index 0, the finest time
            // division.
            hDivIx = ((hScrollBar1.Maximum - hScrollBar1.Value));   // invert value
            // Sets the number of samples spanning the screen as 10 divisions times the
            // time-per-division value divided by the sample-rate value. Example: an hDiv value of
            // 100 with a sample-rate value of 10 gives 100 samples across the screen.
            chartHorizontalDiv = X_DIV_CNT * hDiv[hDivIx].val / int.Parse(cbSampleRate.SelectedValue.ToString());
            // Fewer than 10 samples on screen would make each grid step under one sample. In that
            // case the scroll bar is stepped one position down, which selects a coarser division
            // because the bar is inverted. That change re-enters this method through ValueChanged,
            // so this call returns without redrawing.
            if (chartHorizontalDiv < 10) 
            { 
                // hScrollBar1 is at least 0 here, because the coarsest division always gives 10 or
                // more samples for every listed rate.
                hScrollBar1.Value--; 
                return; 
            }
            // A new time scale invalidates the drawn traces, so all series are cleared.
            foreach (Series srs in chrtScopeScreen.Series)
            {
                srs.Points.Clear();
            }
            chrtScopeScreen.Series[0].Points.AddXY(0, double.NaN);      // Unused channel set
            // The number of pre-trigger samples is the trigger position shifted into 0..10, times
            // the samples per division. Example: a window of 100 samples with the trigger position
            // at 0 gives (0+5)*10 = 50 pre-trigger samples. The window then holds 101 points and
            // 51 post-trigger samples.
            chartPreTrgSampleCount = (UInt16)((hScrollBarTriggerPos.Value + 5) * (UInt16)(chartHorizontalDiv / 10));
            // One extra point is added so that both the first and the last grid line carry a
            // sample.
            chartWindow = (int)chartHorizontalDiv + 1;
            chartPostTrgSampleCount = chartWindow - chartPreTrgSampleCount;
            lblHdiv.Text = hDiv[hDivIx].desc;

            chrtScopeScreen.ChartAreas[0].AxisX.Minimum = 0;
            // The axis ends at chartHorizontalDiv, the x of the last of the chartWindow points,
            // because x counts from 0.
            chrtScopeScreen.ChartAreas[0].AxisX.Maximum = chartHorizontalDiv;
            // One axis interval per division.
            chrtScopeScreen.ChartAreas[0].AxisX.Interval = (chartHorizontalDiv / 10);
            // Major grid lines are half a screen apart.
            chrtScopeScreen.ChartAreas[0].AxisX.MajorGrid.Interval = (chartHorizontalDiv / 2);
            chrtScopeScreen.ChartAreas[0].AxisX.MajorGrid.LineColor = Color.LightGray;
            chrtScopeScreen.ChartAreas[0].AxisX.MajorGrid.LineDashStyle = ChartDashStyle.Dash;
            chrtScopeScreen.ChartAreas[0].AxisX.MajorGrid.Enabled = true;

            // Minor grid lines mark each of the 10 divisions. Major lines mark each half of the
            // screen.
            chrtScopeScreen.ChartAreas[0].AxisX.MinorGrid.Interval = (chartHorizontalDiv / 10);
            chrtScopeScreen.ChartAreas[0].AxisX.MinorGrid.LineColor = Color.DimGray;
            chrtScopeScreen.ChartAreas[0].AxisX.MinorGrid.LineDashStyle = ChartDashStyle.Dot;
            chrtScopeScreen.ChartAreas[0].AxisX.MinorGrid.Enabled = true;

            // Rebuilds the time labels for the new division and mode.
            CalcHorizontalCustomLabels(mode);
            Logger2.Debug(string.Format(StringTable.StringSlot1005(), chartHorizontalDiv, chrtScopeScreen.ChartAreas[0].AxisX.Interval, chartPreTrgSampleCount));
            // A stopped recording is redrawn with the new window.
            chartUpdate = CHART_REDRAW;
        }

        public void CalcHorizontalCustomLabels(DATA_REC_MODE mode)
        {
            // Places the labels as bands one division wide, centred on each of the 11 minor grid
            // lines.
            double devInterval = chrtScopeScreen.ChartAreas[0].AxisX.MinorGrid.Interval;
            double desc1 = -devInterval / 2;
            double desc2 = +devInterval / 2;
            string unit = hDiv[hDivIx].unit;
            // Axis labels start at -5 divisions, so the centre grid line reads 0 and the trigger
            // default lies in the middle of the screen.
            double xPreTrgTime = -(5 * hDiv[hDivIx].xDiv);

            chrtScopeScreen.ChartAreas[0].AxisX.CustomLabels.Clear();
            // Eleven labels, one for each grid line from the left edge to the right edge.
            for (int i = 0; i <= 10; i++)       // Max. 10 Divs
            {
                var customLabel = new CustomLabel(desc1, desc2, xPreTrgTime.ToString() + unit, 0, LabelMarkStyle.None, GridTickTypes.TickMark);
                chrtScopeScreen.ChartAreas[0].AxisX.CustomLabels.Add(customLabel);
                desc1 += devInterval;
                desc2 += devInterval;
                xPreTrgTime += hDiv[hDivIx].xDiv;
            }

            switch (mode)
            {
                default:
                case DATA_REC_MODE.STOP:
                case DATA_REC_MODE.AUTO:
                case DATA_REC_MODE.ROLL:
                    break;
                case DATA_REC_MODE.NORMAL:
                case DATA_REC_MODE.SINGLE:
                    // The trigger marker is centred on the trigger's grid line. It uses the same
                    // +5 shift as the pre-trigger sample count, so the marker and the data stay
                    // aligned.
                    double trgStart = (hScrollBarTriggerPos.Value + 5 - 0.5) * devInterval;
                    // Row 1 puts the trigger marker below the time labels.
                    CustomLabel customLabel1 = new CustomLabel(trgStart, trgStart + devInterval, StringTable.StringSlot1006(), 1, LabelMarkStyle.None);
                    customLabel1.ForeColor = Color.White;
                    chrtScopeScreen.ChartAreas[0].AxisX.CustomLabels.Add(customLabel1);
                    // Button text shows the new trigger position.
                    butTriggerDefPos.Text = StringTable.StringSlot1007() + hScrollBarTriggerPos.Value.ToString();
                    break;
            }
        }

        public void CalcVerticalCustomLabels()
        {
            // Nine label rows cover offsets -4..+4.
            int devVCnt = 9;    // Per Div. max labels
            string[] chNum = new string[devVCnt];
            int chOfsNum;
            chrtScopeScreen.ChartAreas[0].AxisY.CustomLabels.Clear();
            for (int ch = 0; ch < 8; ch++)
            {
                // Only checked channels get a label.
                CheckBox chk = tplOptions.Controls.Find(CHK_NAME + ch.ToString(), true)[0] as CheckBox;
                if (chk.Checked)
                {
                    // Shifts offsets of -4..+4 to label rows 0..8, so row 4 is the centre line.
                    // Channels that share an offset share one label row.
                    chOfsNum = vOfsList[ch] + VERT_OFS_CENTER;     // +4 (0=-4), +3 (1=-3)...
                    // Example: channels 1 and 3 both at offset 0 fall into row 4, whose text
                    // becomes 1, the separator and 3.
                    if (chNum[chOfsNum] == null) chNum[chOfsNum] = StringTable.StringSlot016();
                    if (chNum[chOfsNum].Length > 0) chNum[chOfsNum] += StringTable.StringSlot133();        // Separator when multiple items
                    chNum[chOfsNum] += (ch + 1).ToString();
                }
            }

            for (int i = 0; i < devVCnt; i++)
            {
                if (chNum[i] != null)
                {
                    // Each label band is one division high and centred on its grid line. Example:
                    // row 4 spans -100000..+100000 around zero.
                    double desc1 = -Y_AXIS_MAX + i * Y_AXIS_DIV - 100000d;
                    var customLabel = new CustomLabel(desc1, desc1 + Y_AXIS_DIV, StringTable.StringSlot1008() + chNum[i], 0, LabelMarkStyle.SideMark);
                    // A single-character entry means exactly one channel sits on this row, so that
                    // digit selects its trace colour. Rows shared by several channels get a white
                    // label.
                    if (chNum[i].Length == 1)
                        customLabel.ForeColor = traceColors[int.Parse(chNum[i]) - 1];
                    else
                        customLabel.ForeColor = Color.White;

                    chrtScopeScreen.ChartAreas[0].AxisY.CustomLabels.Add(customLabel);
                }
            }
        }

        private void ChartScreenStatus(int sts)
        {
            // Sets the tracking group and its scroll bars for a screen state; SCREEN_CLEAR and
            // SCREEN_TRACK also change whether the mode buttons are enabled.
            switch (sts)
            {
                default:
                    return;
                case SCREEN_CLEAR:                      // Clear Screen
                    // Unchecking tracking triggers its own CheckedChanged handler as well. The
                    // direct SCREEN_TRACK call below then restores the non-tracking layout.
                    chkTrack.Checked = false;
                    gbTrack.Enabled = false;
                    ChartScreenStatus(SCREEN_TRACK);
                    return;
                case SCREEN_ACTIVE:                     // Active Screen
                    // Tracking is only offered once there is data to browse.
                    if (dataList.Count() > 0)
                    {
                        // After a stop with data, tracking may be switched on.
                        gbTrack.Enabled = true;
                        return;
                    }
                    gbTrack.Enabled = false;
                    break;
                case SCREEN_RESET:                      // Clear Text Screen
                    lblPagePosition.Text = StringTable.StringSlot016();
                    lblTrackChannel.Visible = false;
                    hScrollBarTrackChannel.Visible = false;
                    lblTrackPage.Visible = false;
                    hScrollBarChannelPage.Visible = false;
                    return;
                case SCREEN_TRACK:                      // Tracking
                    // Tracking tints the chart and the check box, so browsing is visibly different
                    // from the live view.
                    if (chkTrack.Checked)
                    {
                        chkTrack.BackColor = SystemColors.ActiveCaption;
                        chrtScopeScreen.BackColor = SystemColors.ActiveCaption;
                        // The recording mode is taken from the first sample's low digit. This runs
                        // only with the track box checked, so dataList must not be empty here.
                        DATA_REC_MODE recMode = (DATA_REC_MODE)(byte)(dataList[0].mode % 10);
                        switch (recMode)
                        {
                            case DATA_REC_MODE.AUTO:
                            case DATA_REC_MODE.NORMAL:
                            case DATA_REC_MODE.SINGLE:
                                lblTrackPage.Visible = true;
                                // Page browsing needs at least one stored page.
                                hScrollBarChannelPage.Visible = pages.Count > 0;
                                break;
                            case DATA_REC_MODE.ROLL:
                                // ROLL tracking steps 10 samples per large change.
                                hScrollBarTrackChannel.LargeChange = 10;
                                hScrollBarTrackChannel.Minimum = 0;
                                if (dataList.Count() < chartWindow)
                                {
                                    lblTrackChannel.Visible = false;
                                    hScrollBarTrackChannel.Visible = false;
                                    // With less than one window of data there is nothing to
                                    // scroll.
                                    hScrollBarTrackChannel.Value = 0;
                                }
                                else
                                {
                                    lblTrackChannel.Visible = true;
                                    hScrollBarTrackChannel.Visible = true;
                                    // A scroll bar can only reach Maximum - LargeChange + 1, so
                                    // LargeChange is added for the last full window to be
                                    // reachable.
                                    hScrollBarTrackChannel.Maximum = dataList.Count() - chartWindow + hScrollBarTrackChannel.LargeChange;
                                    // Starts tracking at the newest window.
                                    hScrollBarTrackChannel.Value = dataList.Count() - chartWindow;
                                }
                                lblTrackPage.Visible = false;
                                hScrollBarChannelPage.Visible = false;
                                break;
                        }
                        // While tracking, the mode buttons are disabled, so a mode change, which
                        // clears dataList, cannot happen during browsing.
                        btnModeAuto.Enabled = false;
                        btnModeNormal.Enabled = false;
                        btnModeSingle.Enabled = false;
                        btnModeScroll.Enabled = false;
                        return;
                    }
                    // Tracking off restores the live view colours and enables the mode buttons.
                    chkTrack.BackColor = SystemColors.Control;
                    chrtScopeScreen.BackColor = Color.Gray;
                    lblTrackChannel.Visible = false;
                    hScrollBarTrackChannel.Visible = false;
                    btnModeAuto.Enabled = true;
                    btnModeNormal.Enabled = true;
                    btnModeSingle.Enabled = true;
                    btnModeScroll.Enabled = true;
                    break;
            }
        }

        // Stores a recorded chart page for later traversal
        private void AddChartDataPageToCvs(int start, int count)
        {
            // Each page keeps its dataList start and length for redrawing.
            pages.Add(new ScopePage(start, count));

            hScrollBarChannelPage.LargeChange = 1;
            hScrollBarChannelPage.Minimum = 0;
            // Same reachable-maximum rule as the track bar. With LargeChange 1 this equals
            // pages.Count - 1.
            hScrollBarChannelPage.Maximum = pages.Count - 1 + hScrollBarChannelPage.LargeChange - 1;
            // Selects the newest page.
            hScrollBarChannelPage.Value = hScrollBarChannelPage.Maximum;

            lblTrackPage.Visible = true;
            // Page text counts from 1.
            lblTrackPage.Text = StringTable.StringSlot975() + (hScrollBarChannelPage.Value + 1).ToString() + StringTable.StringSlot976() + pages.Count.ToString();
        }

        private void TrackSample_KeyDown(object sender, KeyEventArgs e)
        {
            // The level is checked only when Enter is pressed.
            if (e.KeyCode == Keys.Return)    // "Enter" key pressed
            {
                float h;
                string hIn = tbTriggerLevel.Text.Replace(StringTable.StringSlot133(), StringTable.StringSlot069());
                // The level is parsed with a fixed culture after the separator has been swapped.
                // When parsing fails, h stays 0 and the field is reset to it.
                if (!float.TryParse(hIn, NumberStyles.Any, CultureInfo.GetCultureInfo(StringTable.StringSlot594()), out h))
                {
                    TalmeroMessageBox.Show(StringTable.StringSlot1009(), StringTable.StringSlot994(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
                // The field is rewritten with three digits, the form the later conversions read.
                hIn = NumberFormatter.FormatSingleDigits(h, 3);  // 3 digits
                tbTriggerLevel.Text = hIn;
            }
        }

        private void CbSampleRateOnSelectedValueChangedHandler(object sender, EventArgs e)
        {
            // Walks toward coarser divisions until at least 10 samples fit on screen for the newly
            // chosen rate. hDivIx is advanced together with the inverted scroll bar so that the
            // loop condition sees the new division.
            while (X_DIV_CNT * hDiv[hDivIx].val / int.Parse(cbSampleRate.SelectedValue.ToString()) < 10)
            {
                // Example: rate value 10 with hDivIx 0 (val 1) gives 10 * 1 / 10 = 1, so the loop
                // steps three times, to index 3 (val 10), where 10 * 10 / 10 = 10.
                hScrollBar1.Value--;
                hDivIx++;
            }
            // Recomputes the window for the new rate.
            GetHorizontalGridUnits(sv.dataRecMode);
        }

        private void ClearScopePage()
        {
            // The page bar is reset to a single position and hidden.
            pages.Clear();
            hScrollBarChannelPage.Minimum = 0;
            hScrollBarChannelPage.Maximum = 0;
            hScrollBarChannelPage.Value = 0;
            hScrollBarChannelPage.Visible = false;
            lblTrackPage.Text = StringTable.StringSlot016();
        }

        private void ChkTopMostOnCheckedChangedHandler(object sender, EventArgs e)
        {
            // Keeps the window above other windows while checked.
            TopMost = chkTopMost.Checked;
        }

        protected override void Dispose(bool disposing)
        {
            // Disposes the designer container's components.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Designer

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// UI refresh timer; the Shown handler sets its interval and starts it.
        /// </summary>
        private System.Windows.Forms.Timer timer2;
        private Button button1;
        private TableLayoutPanel tplMain;
        private GroupBox gbOptions;
        private TableLayoutPanel tplOptions;
        private TableLayoutPanel tplSettings;
        private GroupBox gbTrigger;
        private GroupBox gbDevice;
        private TableLayoutPanel tplDevice;
        private TableLayoutPanel tplTrigger;
        private ComboBox cbTriggerSlope;
        private ComboBox cbTriggerSource;
        private Label lblTriggerSource;
        private Label lblTriggerLevel;
        private Label lblTriggerSlope;
        private TextBox tbTriggerLevel;
        private GroupBox gbTrack;
        private TableLayoutPanel tplTrack;
        private ComboBox cbSampleRate;
        private Label lblSampleRate;
        private ProgressBar prlScope;
        private TableLayoutPanel tplControl;
        private GroupBox gbMode;
        private TableLayoutPanel tplMode;
        private Button btnModeSingle;
        /// <summary>
        /// A button used both as the run-state indicator and as the start/stop control.
        /// </summary>
        private Button lblScopeMode;
        private Button btnModeAuto;
        private Button btnModeNormal;
        private GroupBox gbHorizontal;
        private TableLayoutPanel tplScopeControl;
        private GroupBox gbChannel;
        private TableLayoutPanel tplChannel;
        private GroupBox gbExport;
        private TableLayoutPanel tplExport;
        private Button btnScreenshot;
        private Button btnModeScroll;
        private Label lblSamplesTitle;
        private Label lblPositionTitle;
        private CheckBox chkCsvExport;
        private RichTextBox tbCommentExport;
        private Label lblCommentExport;
        private Label lblTrackChannel;
        private HScrollBar hScrollBarTrackChannel;
        private CheckBox chkTrack;
        private HScrollBar hScrollBarChannelPage;
        private Label lblTrackPage;
        private Button btnCsvExport;
        private Label lblFileName;
        private TableLayoutPanel tplChart;
        /// <summary>
        /// Eight series, one per channel and indexed by channel number in the drawing code.
        /// </summary>
        private Chart chrtScopeScreen;
        private Label lblComment;
        private Label lblSpare;
        private Label lblPagePosition;
        private Label lblNoOfSamples;
        private Label lblScopeFillQueueMessage;
        private TableLayoutPanel tplStatus;
        private GroupBox gbWindow;
        private TableLayoutPanel tplWindow;
        private CheckBox chkTopMost;

        /// <summary>
        /// Designer layout: creates the controls and a chart with eight series, and wires the
        /// form's Load, Shown, FormClosing and Resize events to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            ChartArea chartArea1 = new ChartArea();
            Series series1 = new Series();
            Series series2 = new Series();
            Series series3 = new Series();
            Series series4 = new Series();
            Series series5 = new Series();
            Series series6 = new Series();
            Series series7 = new Series();
            Series series8 = new Series();
            this.timer2 = new System.Windows.Forms.Timer(this.components);
            this.button1 = new Button();
            this.tplMain = new TableLayoutPanel();
            this.tplSettings = new TableLayoutPanel();
            this.gbOptions = new GroupBox();
            this.tplOptions = new TableLayoutPanel();
            this.gbTrigger = new GroupBox();
            this.tplTrigger = new TableLayoutPanel();
            this.cbSampleRate = new ComboBox();
            this.cbTriggerSlope = new ComboBox();
            this.lblSampleRate = new Label();
            this.cbTriggerSource = new ComboBox();
            this.lblTriggerSource = new Label();
            this.lblTriggerLevel = new Label();
            this.lblTriggerSlope = new Label();
            this.tbTriggerLevel = new TextBox();
            this.gbTrack = new GroupBox();
            this.tplTrack = new TableLayoutPanel();
            this.chkTrack = new CheckBox();
            this.lblSamplesTitle = new Label();
            this.lblPositionTitle = new Label();
            this.lblPagePosition = new Label();
            this.lblTrackChannel = new Label();
            this.hScrollBarTrackChannel = new HScrollBar();
            this.lblTrackPage = new Label();
            this.hScrollBarChannelPage = new HScrollBar();
            this.lblNoOfSamples = new Label();
            this.gbExport = new GroupBox();
            this.tplExport = new TableLayoutPanel();
            this.btnScreenshot = new Button();
            this.btnCsvExport = new Button();
            this.chkCsvExport = new CheckBox();
            this.lblComment = new Label();
            this.tbCommentExport = new RichTextBox();
            this.lblCommentExport = new Label();
            this.tplControl = new TableLayoutPanel();
            this.gbMode = new GroupBox();
            this.tplMode = new TableLayoutPanel();
            this.btnModeNormal = new Button();
            this.lblScopeMode = new Button();
            this.btnModeAuto = new Button();
            this.btnModeScroll = new Button();
            this.btnModeSingle = new Button();
            this.gbHorizontal = new GroupBox();
            this.tplScopeControl = new TableLayoutPanel();
            this.gbChannel = new GroupBox();
            this.tplChannel = new TableLayoutPanel();
            this.tplChart = new TableLayoutPanel();
            this.chrtScopeScreen = new Chart();
            this.tplStatus = new TableLayoutPanel();
            this.gbDevice = new GroupBox();
            this.tplDevice = new TableLayoutPanel();
            this.lblFileName = new Label();
            this.prlScope = new ProgressBar();
            this.lblScopeFillQueueMessage = new Label();
            this.gbWindow = new GroupBox();
            this.tplWindow = new TableLayoutPanel();
            this.chkTopMost = new CheckBox();
            this.lblSpare = new Label();
            this.tplMain.SuspendLayout();
            this.tplSettings.SuspendLayout();
            this.gbOptions.SuspendLayout();
            this.gbTrigger.SuspendLayout();
            this.tplTrigger.SuspendLayout();
            this.gbTrack.SuspendLayout();
            this.tplTrack.SuspendLayout();
            this.gbExport.SuspendLayout();
            this.tplExport.SuspendLayout();
            this.tplControl.SuspendLayout();
            this.gbMode.SuspendLayout();
            this.tplMode.SuspendLayout();
            this.gbHorizontal.SuspendLayout();
            this.gbChannel.SuspendLayout();
            this.tplChart.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chrtScopeScreen)).BeginInit();
            this.tplStatus.SuspendLayout();
            this.gbDevice.SuspendLayout();
            this.tplDevice.SuspendLayout();
            this.gbWindow.SuspendLayout();
            this.tplWindow.SuspendLayout();
            this.SuspendLayout();
            // 
            // timer2
            // 
            this.timer2.Tick += new EventHandler(this.TimerOnTickHandler);
            // 
            // button1
            // 
            this.button1.Location = new Point(0, 0);
            this.button1.Name = StringTable.StringSlot701();
            this.button1.Size = new Size(75, 23);
            this.button1.TabIndex = 0;
            // 
            // tplMain
            // 
            this.tplMain.AutoScroll = true;
            this.tplMain.ColumnCount = 2;
            this.tplMain.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tplMain.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 200F));
            this.tplMain.Controls.Add(this.tplSettings, 0, 1);
            this.tplMain.Controls.Add(this.tplControl, 1, 0);
            this.tplMain.Controls.Add(this.tplChart, 0, 0);
            this.tplMain.Controls.Add(this.tplStatus, 1, 1);
            this.tplMain.Dock = DockStyle.Fill;
            this.tplMain.Location = new Point(0, 0);
            this.tplMain.Margin = new Padding(2);
            this.tplMain.Name = StringTable.StringSlot781();
            this.tplMain.RowCount = 2;
            this.tplMain.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tplMain.RowStyles.Add(new RowStyle(SizeType.Absolute, 181F));
            this.tplMain.Size = new Size(1068, 689);
            this.tplMain.TabIndex = 0;
            // 
            // tplSettings
            // 
            this.tplSettings.ColumnCount = 4;
            this.tplSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.tplSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.tplSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.tplSettings.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 25F));
            this.tplSettings.Controls.Add(this.gbOptions, 0, 0);
            this.tplSettings.Controls.Add(this.gbTrigger, 1, 0);
            this.tplSettings.Controls.Add(this.gbTrack, 2, 0);
            this.tplSettings.Controls.Add(this.gbExport, 3, 0);
            this.tplSettings.Dock = DockStyle.Fill;
            this.tplSettings.Location = new Point(2, 510);
            this.tplSettings.Margin = new Padding(2, 2, 0, 2);
            this.tplSettings.Name = StringTable.StringSlot1010();
            this.tplSettings.RowCount = 1;
            this.tplSettings.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tplSettings.Size = new Size(866, 177);
            this.tplSettings.TabIndex = 3;
            // 
            // gbOptions
            // 
            this.gbOptions.Controls.Add(this.tplOptions);
            this.gbOptions.Dock = DockStyle.Fill;
            this.gbOptions.Location = new Point(2, 2);
            this.gbOptions.Margin = new Padding(2);
            this.gbOptions.Name = StringTable.StringSlot1011();
            this.gbOptions.Padding = new Padding(2);
            this.gbOptions.Size = new Size(212, 173);
            this.gbOptions.TabIndex = 1;
            this.gbOptions.TabStop = false;
            this.gbOptions.Text = StringTable.StringSlot1012();
            // 
            // tplOptions
            // 
            this.tplOptions.ColumnCount = 2;
            this.tplOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 52F));
            this.tplOptions.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 156F));
            this.tplOptions.Dock = DockStyle.Fill;
            this.tplOptions.Location = new Point(2, 15);
            this.tplOptions.Margin = new Padding(2);
            this.tplOptions.Name = StringTable.StringSlot1013();
            this.tplOptions.RowCount = 8;
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplOptions.Size = new Size(208, 156);
            this.tplOptions.TabIndex = 0;
            // 
            // gbTrigger
            // 
            this.gbTrigger.Controls.Add(this.tplTrigger);
            this.gbTrigger.Dock = DockStyle.Fill;
            this.gbTrigger.Location = new Point(218, 2);
            this.gbTrigger.Margin = new Padding(2);
            this.gbTrigger.Name = StringTable.StringSlot1014();
            this.gbTrigger.Padding = new Padding(2);
            this.gbTrigger.Size = new Size(212, 173);
            this.gbTrigger.TabIndex = 2;
            this.gbTrigger.TabStop = false;
            this.gbTrigger.Text = StringTable.StringSlot958();
            // 
            // tplTrigger
            // 
            this.tplTrigger.ColumnCount = 2;
            this.tplTrigger.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 85F));
            this.tplTrigger.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 124F));
            this.tplTrigger.Controls.Add(this.cbSampleRate, 1, 3);
            this.tplTrigger.Controls.Add(this.cbTriggerSlope, 1, 2);
            this.tplTrigger.Controls.Add(this.lblSampleRate, 0, 3);
            this.tplTrigger.Controls.Add(this.cbTriggerSource, 1, 0);
            this.tplTrigger.Controls.Add(this.lblTriggerSource, 0, 0);
            this.tplTrigger.Controls.Add(this.lblTriggerLevel, 0, 1);
            this.tplTrigger.Controls.Add(this.lblTriggerSlope, 0, 2);
            this.tplTrigger.Controls.Add(this.tbTriggerLevel, 1, 1);
            this.tplTrigger.Dock = DockStyle.Fill;
            this.tplTrigger.Location = new Point(2, 15);
            this.tplTrigger.Margin = new Padding(0);
            this.tplTrigger.Name = StringTable.StringSlot1015();
            this.tplTrigger.RowCount = 6;
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrigger.Size = new Size(208, 156);
            this.tplTrigger.TabIndex = 0;
            // 
            // cbSampleRate
            // 
            this.cbSampleRate.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cbSampleRate.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbSampleRate.FormattingEnabled = true;
            this.cbSampleRate.Location = new Point(87, 77);
            this.cbSampleRate.Margin = new Padding(2);
            this.cbSampleRate.Name = StringTable.StringSlot1016();
            this.cbSampleRate.Size = new Size(120, 21);
            this.cbSampleRate.TabIndex = 8;
            // 
            // cbTriggerSlope
            // 
            this.cbTriggerSlope.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cbTriggerSlope.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTriggerSlope.FormattingEnabled = true;
            this.cbTriggerSlope.Location = new Point(87, 52);
            this.cbTriggerSlope.Margin = new Padding(2);
            this.cbTriggerSlope.Name = StringTable.StringSlot1017();
            this.cbTriggerSlope.Size = new Size(120, 21);
            this.cbTriggerSlope.TabIndex = 11;
            // 
            // lblSampleRate
            // 
            this.lblSampleRate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.lblSampleRate.Location = new Point(2, 77);
            this.lblSampleRate.Margin = new Padding(2);
            this.lblSampleRate.Name = StringTable.StringSlot785();
            this.lblSampleRate.Size = new Size(81, 21);
            this.lblSampleRate.TabIndex = 5;
            this.lblSampleRate.Text = StringTable.StringSlot1018();
            this.lblSampleRate.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // cbTriggerSource
            // 
            this.cbTriggerSource.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.cbTriggerSource.DropDownStyle = ComboBoxStyle.DropDownList;
            this.cbTriggerSource.FormattingEnabled = true;
            this.cbTriggerSource.Location = new Point(87, 2);
            this.cbTriggerSource.Margin = new Padding(2);
            this.cbTriggerSource.Name = StringTable.StringSlot1019();
            this.cbTriggerSource.Size = new Size(120, 21);
            this.cbTriggerSource.TabIndex = 8;
            // 
            // lblTriggerSource
            // 
            this.lblTriggerSource.Anchor = AnchorStyles.Left;
            this.lblTriggerSource.AutoSize = true;
            this.lblTriggerSource.Location = new Point(3, 6);
            this.lblTriggerSource.Name = StringTable.StringSlot736();
            this.lblTriggerSource.Size = new Size(44, 13);
            this.lblTriggerSource.TabIndex = 0;
            this.lblTriggerSource.Text = StringTable.StringSlot1020();
            this.lblTriggerSource.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblTriggerLevel
            // 
            this.lblTriggerLevel.Anchor = AnchorStyles.Left;
            this.lblTriggerLevel.AutoSize = true;
            this.lblTriggerLevel.Location = new Point(3, 31);
            this.lblTriggerLevel.Name = StringTable.StringSlot766();
            this.lblTriggerLevel.Size = new Size(36, 13);
            this.lblTriggerLevel.TabIndex = 1;
            this.lblTriggerLevel.Text = StringTable.StringSlot1021();
            this.lblTriggerLevel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblTriggerSlope
            // 
            this.lblTriggerSlope.Anchor = AnchorStyles.Left;
            this.lblTriggerSlope.AutoSize = true;
            this.lblTriggerSlope.Location = new Point(3, 56);
            this.lblTriggerSlope.Name = StringTable.StringSlot768();
            this.lblTriggerSlope.Size = new Size(37, 13);
            this.lblTriggerSlope.TabIndex = 2;
            this.lblTriggerSlope.Text = StringTable.StringSlot1022();
            this.lblTriggerSlope.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tbTriggerLevel
            // 
            this.tbTriggerLevel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tbTriggerLevel.Location = new Point(87, 27);
            this.tbTriggerLevel.Margin = new Padding(2);
            this.tbTriggerLevel.Name = StringTable.StringSlot1023();
            this.tbTriggerLevel.Size = new Size(120, 20);
            this.tbTriggerLevel.TabIndex = 12;
            this.tbTriggerLevel.Text = StringTable.StringSlot1024();
            this.tbTriggerLevel.TextAlign = HorizontalAlignment.Right;
            this.tbTriggerLevel.KeyDown += new KeyEventHandler(this.TrackSample_KeyDown);
            // 
            // gbTrack
            // 
            this.gbTrack.Controls.Add(this.tplTrack);
            this.gbTrack.Dock = DockStyle.Fill;
            this.gbTrack.Location = new Point(434, 2);
            this.gbTrack.Margin = new Padding(2);
            this.gbTrack.Name = StringTable.StringSlot1025();
            this.gbTrack.Padding = new Padding(2);
            this.gbTrack.Size = new Size(212, 173);
            this.gbTrack.TabIndex = 3;
            this.gbTrack.TabStop = false;
            this.gbTrack.Text = StringTable.StringSlot1026();
            // 
            // tplTrack
            // 
            this.tplTrack.AutoSize = true;
            this.tplTrack.ColumnCount = 2;
            this.tplTrack.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 55.76923F));
            this.tplTrack.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 44.23077F));
            this.tplTrack.Controls.Add(this.chkTrack, 0, 0);
            this.tplTrack.Controls.Add(this.lblSamplesTitle, 0, 1);
            this.tplTrack.Controls.Add(this.lblPositionTitle, 0, 2);
            this.tplTrack.Controls.Add(this.lblPagePosition, 1, 2);
            this.tplTrack.Controls.Add(this.lblTrackChannel, 0, 3);
            this.tplTrack.Controls.Add(this.hScrollBarTrackChannel, 1, 3);
            this.tplTrack.Controls.Add(this.lblTrackPage, 0, 4);
            this.tplTrack.Controls.Add(this.hScrollBarChannelPage, 1, 4);
            this.tplTrack.Controls.Add(this.lblNoOfSamples, 1, 1);
            this.tplTrack.Dock = DockStyle.Fill;
            this.tplTrack.Location = new Point(2, 15);
            this.tplTrack.Margin = new Padding(0);
            this.tplTrack.Name = StringTable.StringSlot1027();
            this.tplTrack.RowCount = 6;
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplTrack.Size = new Size(208, 156);
            this.tplTrack.TabIndex = 0;
            // 
            // chkTrack
            // 
            this.chkTrack.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.chkTrack.Appearance = Appearance.Button;
            this.chkTrack.AutoSize = true;
            this.tplTrack.SetColumnSpan(this.chkTrack, 2);
            this.chkTrack.FlatStyle = FlatStyle.Popup;
            this.chkTrack.Location = new Point(2, 2);
            this.chkTrack.Margin = new Padding(2);
            this.chkTrack.Name = StringTable.StringSlot1028();
            this.chkTrack.Size = new Size(204, 21);
            this.chkTrack.TabIndex = 20;
            this.chkTrack.Text = StringTable.StringSlot1029();
            this.chkTrack.TextAlign = ContentAlignment.MiddleCenter;
            this.chkTrack.UseVisualStyleBackColor = true;
            this.chkTrack.CheckedChanged += new EventHandler(this.ChkTrackOnCheckedChangedHandler);
            // 
            // lblSamplesTitle
            // 
            this.lblSamplesTitle.Anchor = AnchorStyles.Left;
            this.lblSamplesTitle.AutoSize = true;
            this.lblSamplesTitle.Location = new Point(3, 31);
            this.lblSamplesTitle.Name = StringTable.StringSlot1030();
            this.lblSamplesTitle.Size = new Size(83, 13);
            this.lblSamplesTitle.TabIndex = 18;
            this.lblSamplesTitle.Text = StringTable.StringSlot1031();
            this.lblSamplesTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblPositionTitle
            // 
            this.lblPositionTitle.Anchor = AnchorStyles.Left;
            this.lblPositionTitle.AutoSize = true;
            this.lblPositionTitle.Location = new Point(3, 56);
            this.lblPositionTitle.Name = StringTable.StringSlot1032();
            this.lblPositionTitle.Size = new Size(82, 13);
            this.lblPositionTitle.TabIndex = 18;
            this.lblPositionTitle.Text = StringTable.StringSlot1033();
            this.lblPositionTitle.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // lblPagePosition
            // 
            this.lblPagePosition.Anchor = AnchorStyles.Left;
            this.lblPagePosition.AutoSize = true;
            this.lblPagePosition.Location = new Point(119, 56);
            this.lblPagePosition.Name = StringTable.StringSlot1034();
            this.lblPagePosition.Size = new Size(37, 13);
            this.lblPagePosition.TabIndex = 23;
            this.lblPagePosition.Text = StringTable.StringSlot1035();
            // 
            // lblTrackChannel
            // 
            this.lblTrackChannel.Anchor = AnchorStyles.Left;
            this.lblTrackChannel.AutoSize = true;
            this.lblTrackChannel.Location = new Point(3, 81);
            this.lblTrackChannel.Name = StringTable.StringSlot1036();
            this.lblTrackChannel.Size = new Size(63, 13);
            this.lblTrackChannel.TabIndex = 9;
            this.lblTrackChannel.Text = StringTable.StringSlot1037();
            this.lblTrackChannel.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // hScrollBarTrackChannel
            // 
            this.hScrollBarTrackChannel.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.hScrollBarTrackChannel.Location = new Point(120, 79);
            this.hScrollBarTrackChannel.Margin = new Padding(4);
            this.hScrollBarTrackChannel.Name = StringTable.StringSlot1038();
            this.hScrollBarTrackChannel.Size = new Size(84, 17);
            this.hScrollBarTrackChannel.TabIndex = 10;
            this.hScrollBarTrackChannel.ValueChanged += new EventHandler(this.hScrollBarTrackChannelOnValueChangedHandler);
            // 
            // lblTrackPage
            // 
            this.lblTrackPage.Anchor = AnchorStyles.Left;
            this.lblTrackPage.AutoSize = true;
            this.lblTrackPage.Location = new Point(2, 106);
            this.lblTrackPage.Margin = new Padding(2, 0, 2, 0);
            this.lblTrackPage.Name = StringTable.StringSlot1039();
            this.lblTrackPage.Size = new Size(97, 13);
            this.lblTrackPage.TabIndex = 22;
            this.lblTrackPage.Text = StringTable.StringSlot1040();
            this.lblTrackPage.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // hScrollBarChannelPage
            // 
            this.hScrollBarChannelPage.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.hScrollBarChannelPage.Location = new Point(120, 104);
            this.hScrollBarChannelPage.Margin = new Padding(4);
            this.hScrollBarChannelPage.Name = StringTable.StringSlot1041();
            this.hScrollBarChannelPage.Size = new Size(84, 17);
            this.hScrollBarChannelPage.TabIndex = 21;
            this.hScrollBarChannelPage.ValueChanged += new EventHandler(this.HScrollBarChannelPageOnValueChangedHandler);
            // 
            // lblNoOfSamples
            // 
            this.lblNoOfSamples.Anchor = AnchorStyles.Left;
            this.lblNoOfSamples.AutoSize = true;
            this.lblNoOfSamples.Location = new Point(119, 31);
            this.lblNoOfSamples.Name = StringTable.StringSlot1042();
            this.lblNoOfSamples.Size = new Size(37, 13);
            this.lblNoOfSamples.TabIndex = 18;
            this.lblNoOfSamples.Text = StringTable.StringSlot1035();
            this.lblNoOfSamples.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // gbExport
            // 
            this.gbExport.Controls.Add(this.tplExport);
            this.gbExport.Dock = DockStyle.Fill;
            this.gbExport.Location = new Point(650, 2);
            this.gbExport.Margin = new Padding(2);
            this.gbExport.Name = StringTable.StringSlot1043();
            this.gbExport.Size = new Size(214, 173);
            this.gbExport.TabIndex = 4;
            this.gbExport.TabStop = false;
            this.gbExport.Text = StringTable.StringSlot1044();
            // 
            // tplExport
            // 
            this.tplExport.ColumnCount = 2;
            this.tplExport.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 41.26213F));
            this.tplExport.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 58.73787F));
            this.tplExport.Controls.Add(this.btnScreenshot, 0, 0);
            this.tplExport.Controls.Add(this.btnCsvExport, 0, 1);
            this.tplExport.Controls.Add(this.chkCsvExport, 0, 2);
            this.tplExport.Controls.Add(this.lblComment, 0, 3);
            this.tplExport.Controls.Add(this.tbCommentExport, 1, 3);
            this.tplExport.Controls.Add(this.lblCommentExport, 0, 4);
            this.tplExport.Dock = DockStyle.Fill;
            this.tplExport.Location = new Point(3, 16);
            this.tplExport.Margin = new Padding(0);
            this.tplExport.Name = StringTable.StringSlot1045();
            this.tplExport.RowCount = 6;
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.RowStyles.Add(new RowStyle(SizeType.Percent, 16.66667F));
            this.tplExport.Size = new Size(208, 154);
            this.tplExport.TabIndex = 0;
            // 
            // btnScreenshot
            // 
            this.tplExport.SetColumnSpan(this.btnScreenshot, 2);
            this.btnScreenshot.Dock = DockStyle.Fill;
            this.btnScreenshot.Location = new Point(3, 3);
            this.btnScreenshot.Name = StringTable.StringSlot1046();
            this.btnScreenshot.Size = new Size(202, 19);
            this.btnScreenshot.TabIndex = 0;
            this.btnScreenshot.Text = StringTable.StringSlot973();
            this.btnScreenshot.UseVisualStyleBackColor = true;
            this.btnScreenshot.Click += new EventHandler(this.GetScopeScreenshotClickHandler);
            // 
            // btnCsvExport
            // 
            this.tplExport.SetColumnSpan(this.btnCsvExport, 2);
            this.btnCsvExport.Dock = DockStyle.Fill;
            this.btnCsvExport.Location = new Point(2, 27);
            this.btnCsvExport.Margin = new Padding(2);
            this.btnCsvExport.Name = StringTable.StringSlot1047();
            this.btnCsvExport.Size = new Size(204, 21);
            this.btnCsvExport.TabIndex = 4;
            this.btnCsvExport.Text = StringTable.StringSlot978();
            this.btnCsvExport.UseVisualStyleBackColor = true;
            this.btnCsvExport.Click += new EventHandler(this.BtnCSVExportClickHandler);
            // 
            // chkCsvExport
            // 
            this.chkCsvExport.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left;
            this.chkCsvExport.AutoSize = true;
            this.tplExport.SetColumnSpan(this.chkCsvExport, 2);
            this.chkCsvExport.Location = new Point(3, 53);
            this.chkCsvExport.Name = StringTable.StringSlot1048();
            this.chkCsvExport.Size = new Size(146, 19);
            this.chkCsvExport.TabIndex = 1;
            this.chkCsvExport.Text = StringTable.StringSlot1049();
            this.chkCsvExport.UseVisualStyleBackColor = true;
            // 
            // lblComment
            // 
            this.lblComment.Anchor = AnchorStyles.Left;
            this.lblComment.AutoSize = true;
            this.lblComment.Location = new Point(3, 81);
            this.lblComment.Name = StringTable.StringSlot1050();
            this.lblComment.Size = new Size(73, 13);
            this.lblComment.TabIndex = 6;
            this.lblComment.Text = StringTable.StringSlot1051();
            // 
            // tbCommentExport
            // 
            this.tbCommentExport.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.tbCommentExport.Location = new Point(88, 78);
            this.tbCommentExport.Name = StringTable.StringSlot1052();
            this.tbCommentExport.Size = new Size(117, 19);
            this.tbCommentExport.TabIndex = 2;
            this.tbCommentExport.Text = StringTable.StringSlot016();
            // 
            // lblCommentExport
            // 
            this.lblCommentExport.Anchor = AnchorStyles.Left;
            this.lblCommentExport.AutoSize = true;
            this.tplExport.SetColumnSpan(this.lblCommentExport, 2);
            this.lblCommentExport.Location = new Point(3, 106);
            this.lblCommentExport.Name = StringTable.StringSlot1053();
            this.lblCommentExport.Size = new Size(69, 13);
            this.lblCommentExport.TabIndex = 3;
            this.lblCommentExport.Text = StringTable.StringSlot1054();
            this.lblCommentExport.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // tplControl
            // 
            this.tplControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tplControl.ColumnCount = 1;
            this.tplControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tplControl.Controls.Add(this.gbMode, 0, 0);
            this.tplControl.Controls.Add(this.gbHorizontal, 0, 1);
            this.tplControl.Controls.Add(this.gbChannel, 0, 2);
            this.tplControl.Location = new Point(870, 3);
            this.tplControl.Margin = new Padding(2, 3, 3, 3);
            this.tplControl.Name = StringTable.StringSlot1055();
            this.tplControl.RowCount = 4;
            this.tplControl.RowStyles.Add(new RowStyle(SizeType.Absolute, 115F));
            this.tplControl.RowStyles.Add(new RowStyle(SizeType.Absolute, 69F));
            this.tplControl.RowStyles.Add(new RowStyle(SizeType.Absolute, 269F));
            this.tplControl.RowStyles.Add(new RowStyle());
            this.tplControl.Size = new Size(195, 502);
            this.tplControl.TabIndex = 6;
            // 
            // gbMode
            // 
            this.gbMode.Controls.Add(this.tplMode);
            this.gbMode.Dock = DockStyle.Top;
            this.gbMode.Location = new Point(2, 2);
            this.gbMode.Margin = new Padding(2);
            this.gbMode.Name = StringTable.StringSlot1056();
            this.gbMode.Padding = new Padding(2);
            this.gbMode.Size = new Size(191, 111);
            this.gbMode.TabIndex = 1;
            this.gbMode.TabStop = false;
            this.gbMode.Text = StringTable.StringSlot391();
            // 
            // tplMode
            // 
            this.tplMode.Anchor = AnchorStyles.Top;
            this.tplMode.ColumnCount = 2;
            this.tplMode.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplMode.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplMode.Controls.Add(this.btnModeNormal, 0, 2);
            this.tplMode.Controls.Add(this.lblScopeMode, 0, 0);
            this.tplMode.Controls.Add(this.btnModeAuto, 0, 1);
            this.tplMode.Controls.Add(this.btnModeScroll, 1, 1);
            this.tplMode.Controls.Add(this.btnModeSingle, 1, 2);
            this.tplMode.Location = new Point(2, 15);
            this.tplMode.Margin = new Padding(2);
            this.tplMode.Name = StringTable.StringSlot1057();
            this.tplMode.RowCount = 3;
            this.tplMode.RowStyles.Add(new RowStyle(SizeType.Absolute, 32F));
            this.tplMode.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tplMode.RowStyles.Add(new RowStyle(SizeType.Absolute, 30F));
            this.tplMode.Size = new Size(186, 94);
            this.tplMode.TabIndex = 0;
            // 
            // btnModeNormal
            // 
            this.btnModeNormal.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnModeNormal.AutoSize = true;
            this.btnModeNormal.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnModeNormal.FlatStyle = FlatStyle.Popup;
            this.btnModeNormal.Location = new Point(2, 64);
            this.btnModeNormal.Margin = new Padding(2);
            this.btnModeNormal.Name = StringTable.StringSlot1058();
            this.btnModeNormal.Size = new Size(89, 28);
            this.btnModeNormal.TabIndex = 1;
            this.btnModeNormal.Text = StringTable.StringSlot1059();
            this.btnModeNormal.UseVisualStyleBackColor = true;
            this.btnModeNormal.Click += new EventHandler(this.ButtonRecNormalOnClickHandler);
            // 
            // lblScopeMode
            // 
            this.lblScopeMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblScopeMode.AutoSize = true;
            this.lblScopeMode.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tplMode.SetColumnSpan(this.lblScopeMode, 2);
            this.lblScopeMode.FlatStyle = FlatStyle.Popup;
            this.lblScopeMode.Font = new Font(StringTable.StringSlot004(), 8.25F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblScopeMode.Location = new Point(2, 4);
            this.lblScopeMode.Margin = new Padding(2);
            this.lblScopeMode.Name = StringTable.StringSlot1060();
            this.lblScopeMode.Size = new Size(182, 23);
            this.lblScopeMode.TabIndex = 11;
            this.lblScopeMode.Text = StringTable.StringSlot995();
            this.lblScopeMode.UseVisualStyleBackColor = true;
            this.lblScopeMode.Click += new EventHandler(this.ButtonRecStartStopOnClickHandler);
            // 
            // btnModeAuto
            // 
            this.btnModeAuto.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnModeAuto.AutoSize = true;
            this.btnModeAuto.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnModeAuto.BackColor = SystemColors.ActiveCaption;
            this.btnModeAuto.FlatStyle = FlatStyle.Popup;
            this.btnModeAuto.Location = new Point(2, 34);
            this.btnModeAuto.Margin = new Padding(2);
            this.btnModeAuto.Name = StringTable.StringSlot1061();
            this.btnModeAuto.Size = new Size(89, 26);
            this.btnModeAuto.TabIndex = 8;
            this.btnModeAuto.Text = StringTable.StringSlot1062();
            this.btnModeAuto.UseVisualStyleBackColor = false;
            this.btnModeAuto.Click += new EventHandler(this.ButtonRecAutoOnClickHandler);
            // 
            // btnModeScroll
            // 
            this.btnModeScroll.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnModeScroll.AutoSize = true;
            this.btnModeScroll.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnModeScroll.FlatStyle = FlatStyle.Popup;
            this.btnModeScroll.Location = new Point(95, 34);
            this.btnModeScroll.Margin = new Padding(2);
            this.btnModeScroll.Name = StringTable.StringSlot1063();
            this.btnModeScroll.Size = new Size(89, 26);
            this.btnModeScroll.TabIndex = 13;
            this.btnModeScroll.Text = StringTable.StringSlot1064();
            this.btnModeScroll.UseVisualStyleBackColor = true;
            this.btnModeScroll.Click += new EventHandler(this.ButtonRecRollOnClickHandler);
            // 
            // btnModeSingle
            // 
            this.btnModeSingle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.btnModeSingle.AutoSize = true;
            this.btnModeSingle.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.btnModeSingle.FlatStyle = FlatStyle.Popup;
            this.btnModeSingle.Location = new Point(95, 64);
            this.btnModeSingle.Margin = new Padding(2);
            this.btnModeSingle.Name = StringTable.StringSlot1065();
            this.btnModeSingle.Size = new Size(89, 28);
            this.btnModeSingle.TabIndex = 12;
            this.btnModeSingle.Text = StringTable.StringSlot1066();
            this.btnModeSingle.UseVisualStyleBackColor = true;
            this.btnModeSingle.Click += new EventHandler(this.ButtonRecSingleOnClickHandler);
            // 
            // gbHorizontal
            // 
            this.gbHorizontal.AutoSize = true;
            this.gbHorizontal.Controls.Add(this.tplScopeControl);
            this.gbHorizontal.Dock = DockStyle.Fill;
            this.gbHorizontal.Location = new Point(2, 117);
            this.gbHorizontal.Margin = new Padding(2);
            this.gbHorizontal.Name = StringTable.StringSlot1067();
            this.gbHorizontal.Padding = new Padding(2);
            this.gbHorizontal.Size = new Size(191, 65);
            this.gbHorizontal.TabIndex = 15;
            this.gbHorizontal.TabStop = false;
            this.gbHorizontal.Text = StringTable.StringSlot1068();
            // 
            // tplScopeControl
            // 
            this.tplScopeControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.tplScopeControl.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.tplScopeControl.BackColor = Color.Olive;
            this.tplScopeControl.ColumnCount = 2;
            this.tplScopeControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplScopeControl.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplScopeControl.Location = new Point(2, 15);
            this.tplScopeControl.Margin = new Padding(2);
            this.tplScopeControl.Name = StringTable.StringSlot1069();
            this.tplScopeControl.RowCount = 2;
            this.tplScopeControl.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tplScopeControl.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tplScopeControl.Size = new Size(187, 50);
            this.tplScopeControl.TabIndex = 0;
            this.tplScopeControl.CellPaint += new TableLayoutCellPaintEventHandler(this.TplScopeControlCellPaintHandler);
            // 
            // gbChannel
            // 
            this.gbChannel.AutoSize = true;
            this.gbChannel.Controls.Add(this.tplChannel);
            this.gbChannel.Dock = DockStyle.Fill;
            this.gbChannel.Location = new Point(2, 186);
            this.gbChannel.Margin = new Padding(2);
            this.gbChannel.Name = StringTable.StringSlot1070();
            this.gbChannel.Padding = new Padding(2);
            this.gbChannel.Size = new Size(191, 265);
            this.gbChannel.TabIndex = 16;
            this.gbChannel.TabStop = false;
            this.gbChannel.Text = StringTable.StringSlot1071();
            // 
            // tplChannel
            // 
            this.tplChannel.ColumnCount = 4;
            this.tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            this.tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 30F));
            this.tplChannel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20F));
            this.tplChannel.Location = new Point(2, 18);
            this.tplChannel.Name = StringTable.StringSlot1072();
            this.tplChannel.RowCount = 8;
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
            this.tplChannel.Size = new Size(186, 240);
            this.tplChannel.TabIndex = 0;
            this.tplChannel.CellPaint += new TableLayoutCellPaintEventHandler(this.TplChannelCellPaintHandler);
            // 
            // tplChart
            // 
            this.tplChart.ColumnCount = 1;
            this.tplChart.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplChart.Controls.Add(this.chrtScopeScreen, 0, 0);
            this.tplChart.Dock = DockStyle.Fill;
            this.tplChart.Location = new Point(3, 3);
            this.tplChart.Name = StringTable.StringSlot1073();
            this.tplChart.RowCount = 1;
            this.tplChart.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tplChart.Size = new Size(862, 502);
            this.tplChart.TabIndex = 7;
            // 
            // chrtScopeScreen
            // 
            this.chrtScopeScreen.BackColor = Color.Gray;
            chartArea1.AxisX.IsLabelAutoFit = false;
            chartArea1.AxisX.LabelStyle.Interval = 0D;
            chartArea1.AxisX.LabelStyle.IntervalType = DateTimeIntervalType.Auto;
            chartArea1.AxisX.MajorGrid.LineColor = Color.LightGray;
            chartArea1.AxisY.MajorGrid.LineColor = Color.LightGray;
            chartArea1.BackColor = Color.Black;
            chartArea1.InnerPlotPosition.Auto = false;
            chartArea1.InnerPlotPosition.Height = 91.67554F;
            chartArea1.InnerPlotPosition.Width = 92.22444F;
            chartArea1.InnerPlotPosition.X = 6.65854F;
            chartArea1.InnerPlotPosition.Y = 2.23404F;
            chartArea1.Name = StringTable.StringSlot1074();
            chartArea1.Position.Auto = false;
            chartArea1.Position.Height = 94F;
            chartArea1.Position.Width = 94F;
            chartArea1.Position.X = 3F;
            chartArea1.Position.Y = 3F;
            chartArea1.ShadowColor = SystemColors.ActiveCaption;
            this.chrtScopeScreen.ChartAreas.Add(chartArea1);
            this.chrtScopeScreen.Dock = DockStyle.Fill;
            this.chrtScopeScreen.Location = new Point(2, 2);
            this.chrtScopeScreen.Margin = new Padding(2);
            this.chrtScopeScreen.Name = StringTable.StringSlot1075();
            series1.ChartArea = StringTable.StringSlot1074();
            series1.ChartType = SeriesChartType.FastLine;
            series1.Color = Color.Yellow;
            series1.LabelForeColor = Color.Yellow;
            series1.Name = StringTable.StringSlot1076();
            series2.BackImageTransparentColor = Color.Transparent;
            series2.BorderColor = Color.Transparent;
            series2.BorderWidth = 2;
            series2.ChartArea = StringTable.StringSlot1074();
            series2.ChartType = SeriesChartType.FastLine;
            series2.Color = Color.Red;
            series2.Name = StringTable.StringSlot1077();
            series3.BorderWidth = 2;
            series3.ChartArea = StringTable.StringSlot1074();
            series3.ChartType = SeriesChartType.FastLine;
            series3.Color = Color.Blue;
            series3.Name = StringTable.StringSlot1078();
            series4.BorderWidth = 2;
            series4.ChartArea = StringTable.StringSlot1074();
            series4.ChartType = SeriesChartType.FastLine;
            series4.Color = Color.Green;
            series4.Name = StringTable.StringSlot1079();
            series5.ChartArea = StringTable.StringSlot1074();
            series5.ChartType = SeriesChartType.FastLine;
            series5.Name = StringTable.StringSlot1080();
            series6.ChartArea = StringTable.StringSlot1074();
            series6.ChartType = SeriesChartType.FastLine;
            series6.Name = StringTable.StringSlot1081();
            series7.ChartArea = StringTable.StringSlot1074();
            series7.ChartType = SeriesChartType.FastLine;
            series7.Name = StringTable.StringSlot1082();
            series8.ChartArea = StringTable.StringSlot1074();
            series8.ChartType = SeriesChartType.FastLine;
            series8.Name = StringTable.StringSlot1083();
            this.chrtScopeScreen.Series.Add(series1);
            this.chrtScopeScreen.Series.Add(series2);
            this.chrtScopeScreen.Series.Add(series3);
            this.chrtScopeScreen.Series.Add(series4);
            this.chrtScopeScreen.Series.Add(series5);
            this.chrtScopeScreen.Series.Add(series6);
            this.chrtScopeScreen.Series.Add(series7);
            this.chrtScopeScreen.Series.Add(series8);
            this.chrtScopeScreen.Size = new Size(858, 498);
            this.chrtScopeScreen.TabIndex = 5;
            this.chrtScopeScreen.TabStop = false;
            this.chrtScopeScreen.Text = StringTable.StringSlot1075();
            // 
            // tplStatus
            // 
            this.tplStatus.ColumnCount = 1;
            this.tplStatus.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tplStatus.Controls.Add(this.gbDevice, 0, 0);
            this.tplStatus.Controls.Add(this.gbWindow, 0, 1);
            this.tplStatus.Dock = DockStyle.Fill;
            this.tplStatus.Location = new Point(868, 510);
            this.tplStatus.Margin = new Padding(0, 2, 2, 2);
            this.tplStatus.Name = StringTable.StringSlot1084();
            this.tplStatus.RowCount = 2;
            this.tplStatus.RowStyles.Add(new RowStyle(SizeType.Percent, 65F));
            this.tplStatus.RowStyles.Add(new RowStyle(SizeType.Percent, 35F));
            this.tplStatus.Size = new Size(198, 177);
            this.tplStatus.TabIndex = 8;
            // 
            // gbDevice
            // 
            this.gbDevice.Controls.Add(this.tplDevice);
            this.gbDevice.Dock = DockStyle.Fill;
            this.gbDevice.Location = new Point(2, 2);
            this.gbDevice.Margin = new Padding(2);
            this.gbDevice.Name = StringTable.StringSlot1085();
            this.gbDevice.Size = new Size(194, 111);
            this.gbDevice.TabIndex = 4;
            this.gbDevice.TabStop = false;
            this.gbDevice.Text = StringTable.StringSlot1086();
            // 
            // tplDevice
            // 
            this.tplDevice.ColumnCount = 1;
            this.tplDevice.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            this.tplDevice.Controls.Add(this.lblFileName, 0, 0);
            this.tplDevice.Controls.Add(this.prlScope, 0, 1);
            this.tplDevice.Controls.Add(this.lblScopeFillQueueMessage, 0, 2);
            this.tplDevice.Dock = DockStyle.Fill;
            this.tplDevice.Location = new Point(3, 16);
            this.tplDevice.Margin = new Padding(0);
            this.tplDevice.Name = StringTable.StringSlot1087();
            this.tplDevice.RowCount = 3;
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Percent, 57.37704F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Percent, 42.62296F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tplDevice.RowStyles.Add(new RowStyle(SizeType.Absolute, 20F));
            this.tplDevice.Size = new Size(188, 92);
            this.tplDevice.TabIndex = 0;
            // 
            // lblFileName
            // 
            this.lblFileName.Anchor = AnchorStyles.Left;
            this.lblFileName.AutoSize = true;
            this.lblFileName.Font = new Font(StringTable.StringSlot004(), 9.75F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblFileName.Location = new Point(3, 12);
            this.lblFileName.Name = StringTable.StringSlot1088();
            this.lblFileName.Size = new Size(56, 16);
            this.lblFileName.TabIndex = 4;
            this.lblFileName.Text = StringTable.StringSlot1086();
            this.lblFileName.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // prlScope
            // 
            this.prlScope.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.prlScope.Location = new Point(3, 44);
            this.prlScope.Name = StringTable.StringSlot1089();
            this.prlScope.Size = new Size(182, 24);
            this.prlScope.TabIndex = 3;
            // 
            // lblScopeFillQueueMessage
            // 
            this.lblScopeFillQueueMessage.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.lblScopeFillQueueMessage.AutoSize = true;
            this.lblScopeFillQueueMessage.Location = new Point(3, 75);
            this.lblScopeFillQueueMessage.Name = StringTable.StringSlot1090();
            this.lblScopeFillQueueMessage.Size = new Size(182, 13);
            this.lblScopeFillQueueMessage.TabIndex = 5;
            this.lblScopeFillQueueMessage.Text = StringTable.StringSlot1091();
            // 
            // gbWindow
            // 
            this.gbWindow.Controls.Add(this.tplWindow);
            this.gbWindow.Dock = DockStyle.Fill;
            this.gbWindow.Location = new Point(2, 117);
            this.gbWindow.Margin = new Padding(2);
            this.gbWindow.Name = StringTable.StringSlot1092();
            this.gbWindow.Size = new Size(194, 58);
            this.gbWindow.TabIndex = 5;
            this.gbWindow.TabStop = false;
            this.gbWindow.Text = StringTable.StringSlot1093();
            // 
            // tplWindow
            // 
            this.tplWindow.ColumnCount = 1;
            this.tplWindow.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 50F));
            this.tplWindow.Controls.Add(this.chkTopMost, 0, 0);
            this.tplWindow.Dock = DockStyle.Fill;
            this.tplWindow.Location = new Point(3, 16);
            this.tplWindow.Margin = new Padding(0);
            this.tplWindow.Name = StringTable.StringSlot747();
            this.tplWindow.RowCount = 1;
            this.tplWindow.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
            this.tplWindow.Size = new Size(188, 39);
            this.tplWindow.TabIndex = 0;
            // 
            // chkTopMost
            // 
            this.chkTopMost.Anchor = AnchorStyles.Left;
            this.chkTopMost.AutoSize = true;
            this.chkTopMost.Location = new Point(3, 11);
            this.chkTopMost.Name = StringTable.StringSlot1094();
            this.chkTopMost.Size = new Size(125, 17);
            this.chkTopMost.TabIndex = 0;
            this.chkTopMost.Text = StringTable.StringSlot1095();
            this.chkTopMost.UseVisualStyleBackColor = true;
            this.chkTopMost.CheckedChanged += new EventHandler(this.ChkTopMostOnCheckedChangedHandler);
            // 
            // lblSpare
            // 
            this.lblSpare.Anchor = AnchorStyles.Left;
            this.lblSpare.AutoSize = true;
            this.lblSpare.Location = new Point(119, 31);
            this.lblSpare.Name = StringTable.StringSlot1096();
            this.lblSpare.Size = new Size(0, 13);
            this.lblSpare.TabIndex = 18;
            this.lblSpare.TextAlign = ContentAlignment.MiddleLeft;
            // 
            // Form_DataRec
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1068, 689);
            this.Controls.Add(this.tplMain);
            this.Name = StringTable.StringSlot1097();
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1098();
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.Load += new EventHandler(this.ScopeSettingInit);
            this.Shown += new EventHandler(this.SendDataRecCfgOnShownHandler);
            this.Resize += new EventHandler(this.ResizeWindow);
            this.tplMain.ResumeLayout(false);
            this.tplSettings.ResumeLayout(false);
            this.gbOptions.ResumeLayout(false);
            this.gbTrigger.ResumeLayout(false);
            this.tplTrigger.ResumeLayout(false);
            this.tplTrigger.PerformLayout();
            this.gbTrack.ResumeLayout(false);
            this.gbTrack.PerformLayout();
            this.tplTrack.ResumeLayout(false);
            this.tplTrack.PerformLayout();
            this.gbExport.ResumeLayout(false);
            this.tplExport.ResumeLayout(false);
            this.tplExport.PerformLayout();
            this.tplControl.ResumeLayout(false);
            this.tplControl.PerformLayout();
            this.gbMode.ResumeLayout(false);
            this.tplMode.ResumeLayout(false);
            this.tplMode.PerformLayout();
            this.gbHorizontal.ResumeLayout(false);
            this.gbChannel.ResumeLayout(false);
            this.tplChart.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chrtScopeScreen)).EndInit();
            this.tplStatus.ResumeLayout(false);
            this.gbDevice.ResumeLayout(false);
            this.tplDevice.ResumeLayout(false);
            this.tplDevice.PerformLayout();
            this.gbWindow.ResumeLayout(false);
            this.tplWindow.ResumeLayout(false);
            this.tplWindow.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion
    }
}
