/*
 * Shows and edits the parameters of one device at one bus address on a serial port. A parameter
 * description file (AkfReader) supplies the layout: grouped parameter tables plus a watch tab and
 * an error tab. A background thread uses Invoke to run DevicePanelMainStateMachine on the UI
 * thread every 10 ms. That state machine loads the description, queues a read for every parameter
 * and collects the replies. It then walks cycList, reading one entry at a time and first sending
 * any pending write held in txData. Replies arrive through DevicePanelRxHandler into
 * rxMsgDataQueue, which lockRxQueue guards. The bit masks in each CycList entry decide which
 * parameters are polled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Globalization;
using System.IO.Ports;
using App;
using Localization;

namespace CYBERA
{
    public class Form_DevicePanel_PD16 : Form_DevicePanel_Base
	{
        /// <summary>
        /// Header control that owns this panel; the function buttons and the language chooser are
        /// added to it.
        /// </summary>
        private Form_DevicePanel_Header ctrlHeader;

        private Devices Pds;
        private String port;
        private byte adr;
        private String deviceName;
        private PD16Protocol pd16Prot;
        /// <summary>
        /// Message for the Timeout state: errTextTo after a write confirmation times out, errTextRj
        /// after the read retries run out; only the first one leads to a message box.
        /// </summary>
        private String errText    = StringTable.StringSlot016();
        private readonly String errTextTo = StringTable.StringSlot2096();
        private readonly String errTextRj = StringTable.StringSlot2097();
        private String deviceErrMsg;
        /// <summary>
        /// Reported through GetStatus; set to CLOSE or TIMEOUT when the state machine ends in
        /// Closed.
        /// </summary>
        private DeviceState devState;

        private AkfReader akfFile;
        private int language;
        private String windowKey;
		private int savedGroup;
        /// <summary>
        /// Counts consecutive timeouts of the current cyclic read; a good reply resets it, and
        /// reaching MAX_RETRY moves the panel to Timeout.
        /// </summary>
        private int retryCnt;
        /// <summary>
        /// Counts advances of cycListPos since the last wrap to the start of cycList;
        /// cyclePrepareListForNextCycle uses it to decide whether the address-1 fallback entry may
        /// be switched off.
        /// </summary>
        private int cycListRunCnt;
		/// <summary>
		/// Result of the latest ParsePD16Response call; it is read right after each parse.
		/// </summary>
		private PD16Data rxDataPD16;
		/// <summary>
		/// Address and mode of the read in flight; after a high-word reply during polling, its
		/// address is incremented once the low-word read is sent.
		/// </summary>
		private PD16Data rdData = new PD16Data();
		/// <summary>
		/// Pending write: a non-zero parAdr means a write waits to be sent or confirmed;
		/// setParameterDigitsAndWrite fills it, and CyclicPolling sets parAdr back to 0 once the
		/// final reply matches.
		/// </summary>
		private PD16Data txData = new PD16Data();

		/// <summary>
		/// One entry per akfMap entry, headlines included, indexed by the entry's position in
		/// akfMap (ParIdx); the GUI control arrays below use the same index.
		/// </summary>
		private Parameter[] param = new Parameter[MAX_PARAM_COUNT];
		/// <summary>
		/// Stays 0 while loading and is set in ReadComplete, so loops bounded by it (SelectGroup,
		/// RxDataHandler) do nothing until the tables are complete.
		/// </summary>
		private int paramCnt;
		/// <summary>
		/// Enum value lists keyed by parameter address, built in OpenAkf; addParameter expects an
		/// entry here for every Enum parameter.
		/// </summary>
		private Dictionary<int, List<PD16EnumEntry>> paramEnums = new Dictionary<int, List<PD16EnumEntry>>();

		/// <summary>
		/// Replies for this port and bus address, filled by DevicePanelRxHandler and drained by the
		/// protocol parser through getRxMsgData; lockRxQueue guards enqueue, dequeue and clear.
		/// </summary>
		private Queue<MsgData> rxMsgDataQueue = new Queue<MsgData>();
		private readonly object lockRxQueue = new object();

		private ComManager comManager = ComManager.Instance;

		/// <summary>
		/// Both lists are keyed by the parameter's position in the description; they are the source
		/// rows of the watch and error tabs and are refreshed once per polling pass.
		/// </summary>
		private SortedList<int,Parameter> watchList = new SortedList<int,Parameter>();
		private SortedList<int,Parameter> errList   = new SortedList<int,Parameter>();

		public const int GROUP_HEADLINE_ID_FACTOR = 10000;
		/// <summary>
		/// Used both as the sleep of the tick thread and as the delay before the next cyclic read.
		/// </summary>
		public const int MAIN_TIMER_INTERVAL_INIT = 10;
		public const int CYCLICUPDATE_INTERVAL    = 10;
		public const int CYCLIC_TIMEOUT_CNT_MAX   = 3;
		public const int MAX_PARAM_TABLES_COUNT   = 50;
		public const int MAX_PARAM_COUNT          = 500;

		private int parCnt;
		private int groupCnt;
		/// <summary>
		/// Maximum UTF-8 byte length of text typed into an editable box, enforced by
		/// ctrlText_TextChanged.
		/// </summary>
		private const int labelLength = 25;

		/// <summary>
		/// Description entries sorted by position: key 0 is the device headline, group keys are
		/// headlines and parameter keys are their positions. This order gives the row order and the
		/// param indices; SortedList.Add throws on a repeated key, so keys must be unique.
		/// </summary>
		private SortedList<int, AkfList> akfMap = new SortedList<int, AkfList>();
		private AkfList akfList = new AkfList();
		/// <summary>
		/// Outstanding initial reads: address to param index and word half. A 32-bit parameter has
		/// two keys, its address and address plus one; entries leave as replies arrive, and an
		/// empty list ends CollectResponses.
		/// </summary>
		private SortedList<int, Adr2IdxList> adr2Idx = new SortedList<int, Adr2IdxList>();

		/// <summary>
		/// t1 times the whole load for a debug log; t2 times the gap since the last parsed reply
		/// during loading (limit 1500 ms) and is restarted at every full polling pass.
		/// </summary>
		Stopwatch t1 = new Stopwatch();
		Stopwatch t2 = new Stopwatch();

		/// <summary>
		/// Used as parIdx of the address-1 fallback poll entry; replies for that entry are not
		/// stored in param.
		/// </summary>
		private const int MAX_PAR_ADR = 999999;
		/// <summary>
		/// Reasons for polling an entry: MAXINDICATION while its parameter is in the shown group
		/// (or for the fallback entry), CYCLICREAD while it is checked in the watch tab, WATCHREAD
		/// for the error tab. setMsk holds the allowed reasons, cycMsk the active ones.
		/// </summary>
		private const UInt32 MAXINDICATION = 1 << 0;
		private const UInt32 CYCLICREAD    = 1 << 1;
		private const UInt32 WATCHREAD     = 1 << 2;
		private const int MAX_RETRY = 3;
		/// <summary>
		/// Poll schedule; cycListPos is the index of the entry being read or about to be read.
		/// </summary>
		private List<CycList> cycList = new List<CycList>();
		private int cycListPos;
		/// <summary>
		/// False pauses new cyclic reads while a dialog uses the device; pending writes in txData
		/// are still sent.
		/// </summary>
		private bool visible;
		/// <summary>
		/// Static, so one data recorder window is shared by every instance of this class; a second
		/// request focuses the open one.
		/// </summary>
		private static Form_DataRec dataRecorder;
		private TableLayoutPanel[] groupPar = new TableLayoutPanel[MAX_PARAM_TABLES_COUNT];
		private Label[] guiParAdr = new Label[MAX_PARAM_COUNT];
		private Label[] guiParName = new Label[MAX_PARAM_COUNT];
		private Label[] guiParUnit = new Label[MAX_PARAM_COUNT];
		private TextBox[] guiParText = new TextBox[MAX_PARAM_COUNT];
		private ComboBox[] guiParCombo = new ComboBox[MAX_PARAM_COUNT];
		private ToolTip[] guiParToolTip = new ToolTip[MAX_PARAM_COUNT];
		private ComboBox cmbLanguage;
		private Thread rxThread;
		/// <summary>
		/// Loop flag of rxThread; FormClosing clears it.
		/// </summary>
		private bool ThreadActive = false;
		/// <summary>
		/// Milliseconds to wait for the reply to a cyclic read or for a write confirmation.
		/// </summary>
		private const int ERROR_TIMEOUT = 500;
		/// <summary>
		/// t_read delays the next cyclic read, t_write runs while a cyclic read reply is awaited,
		/// t_cyclic runs while a write confirmation is awaited; the CyclicPolling code arms them
		/// one at a time.
		/// </summary>
		private TimeoutClass t_read = new TimeoutClass();
		private TimeoutClass t_cyclic = new TimeoutClass();
		private TimeoutClass t_write = new TimeoutClass();
		/// <summary>
		/// Suppresses watchListToolTip_Popup while the watch table is built and while its tooltip
		/// text is being replaced.
		/// </summary>
		private bool toolTipIsShowing;
		/// <summary>
		/// Set during select-all and deselect-all so watchCheckBox_CheckedChanged does not move
		/// entries itself.
		/// </summary>
		private bool stateCheckBoxChanged;

		/// <summary>
		/// Normal path: Idle, OpenAkf, ReadParams, CollectResponses, ReadComplete, InitCyclic, then
		/// CyclicPolling; errors end in Closed. WaitTxQueue behaves like Idle, and Restart only
		/// resets parCnt and stays.
		/// </summary>
		private enum UpdateState : int
		{
			Idle = 0,
			OpenAkf,
			WaitTxQueue,
			ReadParams,
			CollectResponses,
			ReadComplete,
			InitCyclic,
			CyclicPolling,
			Timeout,
			Closed,
			Restart,
		};
        private UpdateState pstate;

		/// <summary>
		/// Re-entry guard for toolTip_Popup and errorToolTip_Popup while they replace a tooltip's
		/// text.
		/// </summary>
		private bool toolTipModified;
		/// <summary>
		/// Error tab rows keyed by parameter position.
		/// </summary>
		private SortedList<int, ErrorEntry> errorEntries = new SortedList<int, ErrorEntry>();

		/// <summary>
		/// When set, the next tick saves the watch selection, clears the watch rows and restarts
		/// from Idle, which rebuilds the panel even from Closed.
		/// </summary>
		private bool reinit;
        private List<String> procParFlags = new List<string>();
        /// <summary>
        /// Added to the watchEntries key of unchecked rows so they sort after the checked ones; key
        /// % ADR_OFFSET_WATCH gives the position back. Example: position 12 unchecked is stored
        /// under 100000012.
        /// </summary>
        private const int ADR_OFFSET_WATCH = 100000000; 
		/// <summary>
		/// Watch tab rows: key is the position for checked rows and position plus ADR_OFFSET_WATCH
		/// for unchecked rows.
		/// </summary>
		private SortedList<int, WatchEntry> watchEntries = new SortedList<int, WatchEntry>();
        private TableLayoutPanel tblLayErrorList = new TableLayoutPanel();
        private TableLayoutPanel tblLayWatchList = new TableLayoutPanel();
        private TabControl TabCtrl;
        private TabPage tabWatch;
        private TabPage tabError;
        private IContainer components;
        private ListBox LstBoxParGrp;
        private TableLayoutPanel tbLayMain;
        private Panel guiPara;
        
        public Form_DevicePanel_PD16(Form_DevicePanel_Header parent, DeviceData dd)
        {
            InitializeComponent();
			ctrlHeader = parent;
            Owner = ctrlHeader.Owner;
            port = dd.comPort;
			adr = dd.adr;
            deviceName = dd.name;
			pd16Prot = new PD16Protocol();
			Pds = Devices.Instance;
			// Registering DevicePanelRxHandler here makes replies queue up at once; the handler
			// drops messages for other ports or bus addresses.
			comManager.ConnectPort(port, Pds.GetDeviceInfo(port,adr).protocolType, DevicePanelRxHandler, 0, Parity.None);
			// windowKey keys the saved bounds, group, language and watch list of this device, and
			// it names the thread.
			windowKey = string.Join(StringTable.StringSlot133(), new string[] { port, adr.ToString(), deviceName });
            Settings.Bounds(WndType.Device, windowKey, DesktopBounds, WindowState);
			// Read before loading, because addParameterGroup and SelectGroup overwrite the stored
			// group while tables are built.
			savedGroup = Settings.ParGroup(windowKey);
            pstate = UpdateState.Idle;
            this.Text = StringTable.StringSlot537() + port + StringTable.StringSlot172() + adr.ToString() + StringTable.StringSlot188() + deviceName;
			Logger2.Info(StringTable.StringSlot2180() + this.Text);
			tbLayMain.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, 200);
			// The thread is created here but started from the Shown event, since Control.Invoke
			// needs the window handle to exist.
			ThreadActive = true;
			rxThread = new Thread(DevicePanelThreadHandler);
			rxThread.Name = StringTable.StringSlot2099() + windowKey;
			rxThread.IsBackground = true;
		}

		private void DevicePanel_PD16_Load(object sender, EventArgs e)
		{
			// Wired to Shown in InitializeComponent; starting here lets the tick thread's Invoke
			// reach a created window.
			rxThread.Start();
		}

        public override String GetWindowName()
		{
			return windowKey;
		}

		/// <summary>
		/// In front, polling for the selected tab's category is switched on and the other is
		/// switched off; in the background both watch and error polling stop. MAXINDICATION is left
		/// alone, so the shown group keeps being read.
		/// </summary>
		public override void SetForeground(bool mode)
		{
			Logger2.Debug(string.Format(StringTable.StringSlot2100(), windowKey, mode));
			if (mode)
			{
				// The tab's Tag string is parsed as an integer; 0 selects the watch tab and 1 the
				// error tab. int.Parse throws on a non-numeric tag.
				switch(int.Parse((string)TabCtrl.SelectedTab.Tag))
				{
				case 0:   // Watch
					tableParameterStateChange(true);
					tableErrorStateChange(false);
					break;
				case 1:   // Error
					tableParameterStateChange(false);
					tableErrorStateChange(true);
					break;
				}
			}
			else
			{
				tableParameterStateChange(false);
				tableErrorStateChange(false);
			}
		}

		public override DeviceState GetStatus()
		{
			return devState;
		}

		/// <summary>
		/// Each loop runs one state machine tick on the UI thread; Invoke blocks until the tick
		/// returns, so ticks never overlap. Any exception from Invoke or the tick is dropped, so
		/// the state stays unchanged and runs again 10 ms later.
		/// </summary>
		private void DevicePanelThreadHandler()
		{
			Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
			while (ThreadActive)
			{
				try
				{
					Invoke(new MethodInvoker(StateMachineTick));
				}
				catch
				{
				}
				Thread.Sleep(MAIN_TIMER_INTERVAL_INIT);
			}
			Logger2.Verbose(string.Format(StringTable.StringSlot2181(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
		}

		/// <summary>
		/// Adds the header controls after each load: the scope button, the language chooser (first
		/// time only and only with more than one language), parameter file export and, for user
		/// level above 0, import. Then it enables the header controls.
		/// </summary>
		private void LanguageFunctionButtonAdd()
		{
			Button b = new Button();
			b.Text = StringTable.StringSlot994();
			b.Tag = FCT_MODE.SCOPE;
			b.Click += RxDataDialogStartHandler;
			ctrlHeader.AddFctControl(FCT_MODE.SCOPE, b);
			if (cmbLanguage == null)
			{
				if (akfFile.GetLanguages().Count > 1)
				{
					cmbLanguage = new ComboBox();
					cmbLanguage.DataSource = akfFile.GetLanguages();
					ctrlHeader.AddFctControl(FCT_MODE.LANGUAGE, cmbLanguage);
					// A saved language index beyond the list falls back to the first language.
					cmbLanguage.SelectedIndex = (language < akfFile.GetLanguages().Count) ? language : 0;
					cmbLanguage.SelectionChangeCommitted += LanguageChangedHandler;
				}
			}
			b = new Button();
			b.Text = StringTable.StringSlot2162();
			b.Tag = FCT_MODE.PARAMETER_EXPORT;
			b.Click += DataExportParameterFile;
			ctrlHeader.AddFctControl(FCT_MODE.PARAMETER_EXPORT, b);
			if ((int)Settings.UserLevel > 0)
			{
				b = new Button();
				b.Text = StringTable.StringSlot1524();
				b.Tag = FCT_MODE.PARAMETER_IMPORT;
				b.Click += DataImportHandler;
				ctrlHeader.AddFctControl(FCT_MODE.PARAMETER_IMPORT, b);
			}
			ctrlHeader.ModifyFctButton(FCT_MODE.ALL_CTRLS, true, StringTable.StringSlot016());
		}

		/// <summary>
		/// Disposes the group tables and parameter controls and empties the bookkeeping lists.
		/// Clearing cycList matters because addParameter appends to it, so a reload starts a fresh
		/// poll schedule. The arrays keep disposed references until they are overwritten.
		/// </summary>
		private void DestroyDeviceLayout()
		{
			for (int i = 0; i < MAX_PARAM_TABLES_COUNT; i++)
			{
				if (groupPar[i] != null) { groupPar[i].Dispose(); }
			}
			for (int i = 0; i < MAX_PARAM_COUNT; i++)
			{
				if (guiParAdr[i] != null) { guiParAdr[i].Dispose(); }
				if (guiParName[i] != null) { guiParName[i].Dispose(); }
				if (guiParUnit[i] != null) { guiParUnit[i].Dispose(); }
				if (guiParText[i] != null) { guiParText[i].Dispose(); }
				if (guiParCombo[i] != null) { guiParCombo[i].Dispose(); }
				if (guiParToolTip[i] != null) { guiParToolTip[i].Dispose(); }
			}
			paramCnt = 0;
			paramEnums.Clear();
			watchList.Clear();
			errList.Clear();
			cycList.Clear();
			LstBoxParGrp.Items.Clear();
		}

		/// <summary>
		/// Runs once per tick on the UI thread; each case does one step and sets pstate for the
		/// next tick, except ReadParams, which queues all reads in one tick.
		/// </summary>
		private void DevicePanelMainStateMachine()
		{
			int response;
			// Checked before the switch so an import or language change restarts from Idle from
			// any state, Closed included.
			if (reinit)
			{
				reinit = false;
				DataImport();
				WatchWindowClear();
				pstate = UpdateState.Idle;
			}
			switch (pstate)
			{
			case UpdateState.Idle:
			case UpdateState.WaitTxQueue:
			default:
				// Tears down the previous layout and hides it; OpenAkf follows on the next tick.
				DestroyDeviceLayout();
				tableVisibilityChange(false);
				parCnt = 0;
				groupCnt = -1;
				LstBoxParGrp.Enabled = false;
				pstate = UpdateState.OpenAkf;
				break;

			case UpdateState.OpenAkf:

				// Language comes from the settings, so a change made in LanguageChangedHandler
				// takes effect here on reload.
				language = Settings.AkfLanguage(windowKey);
				akfFile = new AkfReader(Pds.GetDeviceInfo(port,adr).akf);
				// A file that fails to open or has no parameters shows a message and stops the
				// panel in Closed.
				if (akfFile.Open(language) && (akfFile.ParameterCount() > 0))
				{
					akfMap.Clear();
					// Key 0 holds the device name as the first headline, so it becomes group 0 in
					// ReadParams.
					akfMap.Add(0, new AkfList(0, Customize.DeviceSubstitution(akfFile.DeviceName), DType.GroupHeadline));
					foreach (KeyValuePair<int,string> entry in akfFile.GetGroupList())
					{
						akfMap.Add(entry.Key, new AkfList(0, entry.Value, DType.GroupHeadline));
					}
					foreach (KeyValuePair<int,AkfReader.AkfParSet> entry in akfFile.GetParameterSet())
					{
						// Parameters are keyed by position, which puts each one after the headline
						// whose key precedes it.
						akfMap.Add(entry.Value.position, new AkfList(entry.Key, entry.Value.name, entry.Value.dataType));
					}

					paramEnums.Clear();
					foreach (KeyValuePair<int,AkfReader.AkfParSet> entry in akfFile.GetParameterSet())
					{
						// Only parameters with enum entries get a list; their key is the parameter
						// address.
						if (entry.Value.enumList.Count() > 0)
						{
							List<PD16EnumEntry> enumList = new List<PD16EnumEntry>();
							foreach (KeyValuePair<int,string> enumEntry in entry.Value.enumList)
							{
								enumList.Add( new PD16EnumEntry(enumEntry.Key,enumEntry.Value));
							}
							paramEnums.Add(entry.Key, enumList);
						}
					}

					paramCnt = 0;
					groupCnt = -1;
					parCnt = 0;    // akf entries
					t1.Start();
					pstate = UpdateState.ReadParams;
				}
				else
				{
					deviceErrMsg = string.Format(StringTable.StringSlot2182(), akfFile.deviceID);
					Logger2.Warn(deviceErrMsg);
					TalmeroMessageBox.Show( StringTable.StringSlot2108() + deviceErrMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					devState = DeviceState.CLOSE;
					pstate = UpdateState.Closed;
				}
				break;

			case UpdateState.ReadParams:
				Logger2.Debug(StringTable.StringSlot2183());
				adr2Idx.Clear();
				parCnt = 0;
				// Spins until the port's transmit queue is empty; the iteration count is only
				// logged.
				while (!comManager.IsTxQueueEmpty(port))
				{
					parCnt++;
				}
				if (parCnt > 0)
				{
					Logger2.Debug(string.Format(StringTable.StringSlot2184(),parCnt));
				}
				// Retries apply to the initial reads only; CollectResponses sets them back to 0.
				comManager.SetTxQueueRetries(MAX_RETRY);
				parCnt = 0;

				// parCnt is both the index into akfMap.Values and the param index, so ParIdx
				// matches row order and akfMap order.
				while( parCnt < akfMap.Values.Count())
				{
					akfList = akfMap.Values[parCnt];
					// groupCnt starts at -1, so the device headline at key 0 becomes group 0 and
					// each parameter is assigned to the latest group.
					if (akfList.dataType == DType.GroupHeadline)
					{
						Logger2.Debug(StringTable.StringSlot2185() + akfList.name);
						groupCnt++;
						param[parCnt] = new Parameter();
						param[parCnt].parData.ParIdx = parCnt;
						param[parCnt].parData.DataType = DType.GroupHeadline;
						param[parCnt].viewPermission = true;
						param[parCnt].writePermission = false;
						param[parCnt].parData.Name = akfList.name;
						addParameterGroup(groupCnt, param[parCnt].parData.Name);
					}
					else
					{
						AkfReader.AkfParSet akfParameterSet = akfFile.GetParameter(akfList.parAdr);
						param[parCnt] = new Parameter();
						param[parCnt].grpSelectionIdx = groupCnt;
						param[parCnt].parData.ParIdx = parCnt;
						param[parCnt].parData.Name = akfList.name;
						param[parCnt].parData.ParAddr = akfList.parAdr;
						param[parCnt].parData.Unit = akfParameterSet.unit;
						param[parCnt].parPD16_32.help = akfParameterSet.help;
						param[parCnt].parPD16_32.position = akfParameterSet.position;
						// Property bit 8 of the description marks a 32-bit parameter, read as a
						// high word then a low word.
						param[parCnt].parPD16_32.mode = akfFile.GetProperties(akfList.parAdr,8) ? PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT;
						param[parCnt].parPD16_32.paramFlags = akfParameterSet.flags;
						param[parCnt].viewPermission = true;
						param[parCnt].parData.DataType = akfParameterSet.dataType;
						addParameter(param[parCnt]);

						// adr2Idx.Add throws if the same address comes twice.
						adr2Idx.Add(akfList.parAdr, new Adr2IdxList(parCnt, param[parCnt].parPD16_32.mode));
						rdData.parAdr = (UInt16)akfList.parAdr;
						rdData.mode = param[parCnt].parPD16_32.mode;
						pd16Prot.SendReadParaValue(port, adr, rdData.mode, rdData.parAdr, 300);
						// A second read in low-word mode is queued; its reply is looked up in
						// adr2Idx under the address plus one.
						if (rdData.mode == PD16Protocol.PD16.MODE_32BIT_HI)
						{
							adr2Idx.Add(akfList.parAdr + 1, new Adr2IdxList(parCnt, PD16Protocol.PD16.MODE_32BIT_LO));
							rdData.mode = PD16Protocol.PD16.MODE_32BIT_LO;
							pd16Prot.SendReadParaValue(port, adr, rdData.mode, rdData.parAdr, 300);
						}
					}
					parCnt++;
				}
				Logger2.Debug(string.Format(StringTable.StringSlot2186(), adr2Idx.Count));
				// The 1500 ms reply limit counts from when the last request was queued.
				t2.Restart();
				pstate = UpdateState.CollectResponses;
				break;

			case UpdateState.CollectResponses:
				// Drains every queued reply in one tick; a parsed reply also restarts the 1500 ms
				// limit.
				while (rxMsgDataQueue.Count > 0)
				{
					response = pd16Prot.ParsePD16Response(port, adr, out rxDataPD16, DevicePanelRxMsgHandler);
					if (response == 1)
					{
						t2.Restart();
						if(adr2Idx.ContainsKey(rxDataPD16.parAdr))
						{
							Adr2IdxList adr2IdxEntry = adr2Idx[rxDataPD16.parAdr];
							// The high word must arrive before the low word, since it overwrites
							// digits. Example: high 0x0001, low 0x0002 gives 0x00010002 = 65538,
							// shown on the low-word reply.
							if (adr2IdxEntry.mode == PD16Protocol.PD16.MODE_32BIT_HI)
							{
								param[adr2IdxEntry.idx].parPD16_32.digits = rxDataPD16.parValue << 16;
							}
							else if (adr2IdxEntry.mode == PD16Protocol.PD16.MODE_32BIT_LO)
							{
								param[adr2IdxEntry.idx].parPD16_32.digits += rxDataPD16.parValue;
								showParameterValue(param[adr2IdxEntry.idx]);
							}
							else if (adr2IdxEntry.mode == PD16Protocol.PD16.MODE_16BIT)
							{
								param[adr2IdxEntry.idx].parPD16_32.digits = rxDataPD16.parValue;
								showParameterValue(param[adr2IdxEntry.idx]);
							}
							// Removing the answered key is how progress is counted; an empty
							// adr2Idx means loading is done.
							adr2Idx.Remove(rxDataPD16.parAdr);
						}
						else
						{
							// A reply for an address not awaited is logged and otherwise ignored.
							deviceErrMsg = string.Format(StringTable.StringSlot2187(), rxDataPD16.parAdr);
							Logger2.Info(deviceErrMsg);
						}
					}
				}

				// More than 1500 ms without a parsed reply closes the panel with a message naming
				// how many reads are still open.
				if (t2.IsRunning && (t2.ElapsedMilliseconds > 1500))
				{
					deviceErrMsg = string.Format(StringTable.StringSlot2188(), adr2Idx.Count);
					Logger2.Info(deviceErrMsg);
					TalmeroMessageBox.Show(StringTable.StringSlot2108() + deviceErrMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					devState = DeviceState.CLOSE;
					pstate = UpdateState.Closed;
				}
				// Still waiting: stay in this state and parse again on the next tick.
				if (0 != adr2Idx.Count)
				{
					break;
				}
				comManager.SetTxQueueRetries(0);
				pstate = UpdateState.ReadComplete;
				break;

			case UpdateState.ReadComplete:
				// paramCnt now equals the number of akfMap entries, which enables SelectGroup and
				// RxDataHandler.
				paramCnt = parCnt;
				tableVisibilityChange(true);
				// A saved group index beyond the current list falls back to the first group.
				if (savedGroup >= LstBoxParGrp.Items.Count)
				{
					savedGroup = 0;
				}
				// Setting SelectedIndex raises SelectedIndexChanged, and SelectGroup now switches
				// MAXINDICATION on for the watch parameters of this group.
				LstBoxParGrp.SelectedIndex = savedGroup;
				LstBoxParGrp.Enabled = true;

				LanguageFunctionButtonAdd();
				// Hooks the editing handlers now that every control exists.
				RxDataHandler();
				if (t1.IsRunning)
				{
					Logger2.Debug(string.Format(StringTable.StringSlot2189(), t1.ElapsedMilliseconds, akfMap.Count()));
					t1.Stop();
				}
				pstate = UpdateState.InitCyclic;
				break;

			case UpdateState.InitCyclic:
				// -1 makes the first search in cyclePrepareListForNextCycle start at index 0.
				cycListPos = -1;
				cyclePrepareListForNextCycle();
				visible = true;
				// The first cyclic read is issued 10 ms later; the other two timers are off.
				t_read.Set(MAIN_TIMER_INTERVAL_INIT);
				t_cyclic.Disable();
				t_write.Disable();
				pstate = UpdateState.CyclicPolling;
				break;

			case UpdateState.CyclicPolling:
				// Waiting for a write confirmation; a write has priority over reading.
				if (t_cyclic.IsRunning())
				{
					response = pd16Prot.ParsePD16Response(port, adr, out rxDataPD16, DevicePanelRxMsgHandler);
					// A parse result of -1 closes the panel at once without a message.
					if (response == -1)
					{
						devState = DeviceState.CLOSE;
						pstate = UpdateState.Closed;
						break;
					}
					if (response == 1)
					{
						// Only a reply for the address being written counts; txData.parIdx points
						// to the parameter.
						if (txData.parAdr == rxDataPD16.parAdr)
						{
							// High-word reply: keep the high part, send the low-word write, then
							// move the expected address to address plus one for that reply and
							// restart the confirmation timer.
							if (rxDataPD16.mode == PD16Protocol.PD16.MODE_32BIT_HI)
							{
								Logger2.Debug(string.Format(StringTable.StringSlot2190(), rxDataPD16.parAdr, rxDataPD16.parValue));
								param[txData.parIdx].parPD16_32.digits = rxDataPD16.parValue << 16;
								txData.mode = PD16Protocol.PD16.MODE_32BIT_LO;
								pd16Prot.SendWriteParaValue(port, adr, txData.mode, txData.parAdr, txData.parValue);
								txData.parAdr++;
								watchdogWriteReset();
								break;
							}
							// The low word is added to the stored high word; a 16-bit reply
							// replaces digits outright.
							if (rxDataPD16.mode == PD16Protocol.PD16.MODE_32BIT_LO)
							{
								param[txData.parIdx].parPD16_32.digits += rxDataPD16.parValue;
							}
							else
							{
								param[txData.parIdx].parPD16_32.digits = rxDataPD16.parValue;
							}
							showParameterValue(param[txData.parIdx]);
							// Clearing parAdr ends the write, so the pending-write branch below
							// does not resend it.
							txData.parAdr = 0;

							// Reading resumes 10 ms later with the same cycListPos.
							watchdogCyclicReset();
						}
						else
						{
							// A reply for another address is only logged; the wait goes on until
							// t_cyclic expires.
							Logger2.Debug(string.Format(StringTable.StringSlot2191(), txData.parAdr, rxDataPD16.parAdr));
						}
						break;
					}
					// Only a parse result of 0 with an expired confirmation timer leads to
					// Timeout; otherwise keep waiting.
					if ((response != 0) || !t_cyclic.TimeOver(true))
					{
						break;
					}
					errText = errTextTo;
					pstate = UpdateState.Timeout;
					break;
				}
				// Waiting for the reply to a cyclic read; results other than -1, 0 and 1 are
				// ignored.
				if (t_write.IsRunning())
				{
					response = pd16Prot.ParsePD16Response(port, adr, out rxDataPD16, DevicePanelRxMsgHandler);
					if ((response != -1) && (response != 0))
					{
						if (response != 1)
						{
							break;
						}
						// High-word reply: store it in tmpHighWord, request the low word and
						// re-arm the 500 ms wait for it.
						if (rxDataPD16.mode == PD16Protocol.PD16.MODE_32BIT_HI)
						{
							param[cycList[cycListPos].parIdx].parPD16_32.tmpHighWord = rxDataPD16.parValue << 16;
							rdData.mode = PD16Protocol.PD16.MODE_32BIT_LO;
							pd16Prot.SendReadParaValue(port, adr, rdData.mode, rdData.parAdr, 300);
							rdData.parAdr++;
							t_write.Set(ERROR_TIMEOUT);
							break;
						}
						// The address-1 fallback entry carries MAX_PAR_ADR as index, so its value
						// is only used as a sign of life and not stored.
						if (cycList[cycListPos].parIdx != MAX_PAR_ADR)
						{
							if (rxDataPD16.mode == PD16Protocol.PD16.MODE_32BIT_LO)
							{
								// Example: tmpHighWord 0x00030000 plus low 0x0010 gives 0x00030010
								// = 196624.
								param[cycList[cycListPos].parIdx].parPD16_32.digits = param[cycList[cycListPos].parIdx].parPD16_32.tmpHighWord + rxDataPD16.parValue;
							}
							else
							{
								param[cycList[cycListPos].parIdx].parPD16_32.digits = rxDataPD16.parValue;
							}
							// A control the user is editing keeps its text; the value is still
							// stored and passed on to the watch and error lists.
							if (param[cycList[cycListPos].parIdx].ControlIsFocused == FocusState.False)
							{
								showParameterValue(param[cycList[cycListPos].parIdx]);
							}
							addParameterGUI(param[cycList[cycListPos].parIdx]);
						}
						// A good reply clears the retry count and moves to the next watched entry;
						// the next read starts 10 ms later.
						retryCnt = 0;
						cyclePrepareListForNextCycle();
						t_write.Disable();
						t_read.Set(MAIN_TIMER_INTERVAL_INIT);
						break;
					}
					// Before the timeout, or while the port is busy, nothing is done this tick.
					if (!t_write.TimeOver(false) || !comManager.IsPortFree(port))
					{
						break;
					}
					Logger2.Info(string.Format(StringTable.StringSlot2192(), adr, t_write.GetTime()));
					t_write.Disable();
					// cycListPos is not advanced, so the same entry is read again after 10 ms; the
					// third timeout in a row moves to Timeout without a message box.
					retryCnt++;
					if (retryCnt >= MAX_RETRY)
					{
						errText = errTextRj;
						pstate = UpdateState.Timeout;
						break;
					}
					t_read.Set(MAIN_TIMER_INTERVAL_INIT);
					break;
				}
				// A write set by an edit is sent before any read, even while visible is false;
				// stale replies are dropped first.
				if (txData.parAdr != 0)
				{
					Logger2.Debug(string.Format(StringTable.StringSlot2193(), txData.parAdr));
					lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
					pd16Prot.SendWriteParaValue(port, adr, txData.mode, txData.parAdr, txData.parValue);
					watchdogWriteReset();
					break;
				}
				// No new read while paused by a dialog or before t_read expires.
				if (!visible || !t_read.TimeOver(true))
				{
					break;
				}
				t_read.Disable();
				// Dropping queued messages ensures the next parsed reply belongs to this read.
				lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
				rdData.mode = cycList[cycListPos].parMode;
				rdData.parAdr = (UInt16)cycList[cycListPos].parAdr;
				pd16Prot.SendReadParaValue(port, adr, rdData.mode, rdData.parAdr, 300);
				t_write.Set(ERROR_TIMEOUT);
				break;

			case UpdateState.Timeout:
				// Only the write-confirmation timeout shows a message; the read-retry timeout
				// closes silently.
				if (errText.CompareTo(errTextRj) != 0)
				{
					TalmeroMessageBox.Show( StringTable.StringSlot2115() + errText, Text + StringTable.StringSlot2116(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				}
				devState = DeviceState.TIMEOUT;
				pstate = UpdateState.Closed;
				break;

			case UpdateState.Restart:
				parCnt = 0;
				break;

			// Closed does nothing; only reinit leaves it.
			case UpdateState.Closed:
				break;
			}
		}

		/// <summary>
		/// Moves cycListPos to the next entry with watch set, wrapping to the start. Example:
		/// watched entries at 2 and 5 with cycListPos 5: the search from 6 fails, the position
		/// wraps to 2, and the watch and error tables refresh. Refreshing and restarting t2 happen
		/// once per full pass.
		/// </summary>
		private void cyclePrepareListForNextCycle()
		{
			// The address-1 fallback entry is added once. Its mask sits only in setMsk, so it is
			// not watched until no other entry is.
			if (!cycList.Any(i => i.parAdr == 1))
			{
				cycList.Add(new CycList(1, MAX_PAR_ADR, PD16Protocol.PD16.MODE_16BIT, MAXINDICATION));
			}
			// FindIndex starting at the end of the list returns -1, which leads to the wrap below.
			cycListPos = cycList.FindIndex(cycListPos + 1, i => i.watch);
			cycListRunCnt++;
			if (cycListPos < 0)
			{
				cycListPos = cycList.FindIndex(i => i.watch);
				if (cycListPos < 0)
				{
					// With nothing watched, the fallback entry is switched on, so polling always
					// has an entry to read.
					cycList.Find(i => i.parAdr == 1).watch = true;
					cycListPos = cycList.FindIndex(i => i.watch);
				}
				else if (cycListRunCnt > 1)
				{
					if (cycList.Find(i => i.parAdr == 1).watch)
					{
						cycList.Find(i => i.parAdr == 1).watch = false;
					}
				}
				t2.Restart();
				cycListRunCnt = 0;
				refreshTables();
			}
		}

		/// <summary>
		/// Switches watch-tab polling for one address on or off. The bit goes into setMsk too, so
		/// tableParameterStateChange can restore it when the watch tab returns to front. An address
		/// without a cycList entry is ignored.
		/// </summary>
		public void WatchChangedHandler(int parAdr, bool state)
		{
			Logger2.Debug(string.Format(StringTable.StringSlot2194(), parAdr, state));
			int n = cycList.FindIndex((i) => (i.parAdr == parAdr));
			if (n >= 0)
			{
				if (state)
				{
					cycList[n].setMsk |= CYCLICREAD;
					cycList[n].cycMsk |= CYCLICREAD;
				}
				else
				{
					cycList[n].setMsk &= ~CYCLICREAD;
					cycList[n].cycMsk &= ~CYCLICREAD;
				}
				// watch is true when any reason bit is active, so clearing CYCLICREAD keeps an
				// entry polled if MAXINDICATION or WATCHREAD remains.
				cycList[n].watch = ((cycList[n].cycMsk > 0) ? true : false);
			}
		}

		private void tableVisibilityChange(bool state)
		{
			// Showing the tables starts on the watch tab, with error polling off.
			if (state)
			{
				tableParameterStateChange(true);
				tableErrorStateChange(false);
				if (errList.Count() == 0)
				{
					// The error tab is removed when the description marks no error parameters.
					TabCtrl.TabPages.Remove(tabError);
				}
			}
			guiPara.Visible = state;
			TabCtrl.Visible = state;
		}

		/// <summary>
		///  TabPage.Tag
		///  0 = TabWatch
		///  1 = TabError
		/// </summary>
		private void tabControl_Selected(Object o, TabControlEventArgs t)
		{
			switch(int.Parse((string)TabCtrl.SelectedTab.Tag))
			{
			case 0:   // Watch
				tableErrorStateChange(false);
				tableParameterStateChange(true);
				break;
			case 1:   // Error
				tableParameterStateChange(false);
				tableErrorStateChange(true);
				break;
			}
		}

		/// <summary>
		/// Switching on restores CYCLICREAD only where setMsk allows it, so unchecked watch rows
		/// stay off; switching off clears it everywhere.
		/// </summary>
		private void tableParameterStateChange(bool state)
		{
			Logger2.Debug(string.Format(StringTable.StringSlot2195(), state));
			for (int j = 0; j < cycList.Count; j++)
			{
				if (state)
				{
					if ((cycList[j].setMsk & CYCLICREAD) == CYCLICREAD)
					{
						cycList[j].cycMsk |= CYCLICREAD;
					}
				}
				else
				{
					cycList[j].cycMsk &= ~CYCLICREAD;
				}
				cycList[j].watch = ((cycList[j].cycMsk > 0) ? true : false);
			}
			debugCycList();
		}

		/// <summary>
		/// Same scheme as tableParameterStateChange for the error-tab bit WATCHREAD.
		/// </summary>
		private void tableErrorStateChange(bool state)
		{
			Logger2.Debug(string.Format(StringTable.StringSlot2196(), state));
			for (int j = 0; j < cycList.Count; j++)
			{
				if (state)
				{
					if ((cycList[j].setMsk & WATCHREAD) == WATCHREAD)
					{
						cycList[j].cycMsk |= WATCHREAD;
					}
				}
				else
				{
					cycList[j].cycMsk &= ~WATCHREAD;
				}
				cycList[j].watch = ((cycList[j].cycMsk > 0) ? true : false);
			}
			debugCycList();
		}

		/// <summary>
		/// Logs the address, watch flag and both masks of every poll entry.
		/// </summary>
		private void debugCycList()
		{
			Logger2.Debug(StringTable.StringSlot2197());
			foreach (CycList cl in cycList)
			{
				Logger2.Debug(string.Format(StringTable.StringSlot2198(), cl.parAdr, cl.watch, cl.setMsk, cl.cycMsk));
			}
			Logger2.Debug(StringTable.StringSlot2199());
		}

		/// <summary>
		/// After a write is sent, only the confirmation timer runs, so no read interleaves with the
		/// write.
		/// </summary>
		private void watchdogWriteReset()
		{
			t_read.Disable();
			t_write.Disable();
			t_cyclic.Set(ERROR_TIMEOUT);
		}

		/// <summary>
		/// After a write is confirmed, the next cyclic read follows after 10 ms.
		/// </summary>
		private void watchdogCyclicReset()
		{
			t_cyclic.Disable();
			t_write.Disable();
			t_read.Set(MAIN_TIMER_INTERVAL_INIT);
		}
		
		/// <summary>
		/// Prepare grouping.
		/// </summary>
		/// <param name="idx">Index</param>
		/// <param name="name">Group headline text.</param>
		private void addParameterGroup(int idx, string name)
		{
			// idx comes from groupCnt and must stay below MAX_PARAM_TABLES_COUNT; the four columns
			// hold address, name, value and unit.
			groupPar[idx] = new TableLayoutPanel();
			guiPara.Controls.Add(groupPar[idx]);
			groupPar[idx].Dock = DockStyle.Fill;
			groupPar[idx].AutoScroll = true;
			groupPar[idx].RowCount = 1;
			groupPar[idx].ColumnCount = 4;
			groupPar[idx].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40f));
			groupPar[idx].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
			groupPar[idx].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
			groupPar[idx].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 53f));
			groupPar[idx].Padding = new Padding(0, 4, 4, 0);

			LstBoxParGrp.Items.Add(name);
			// Selecting the new item raises SelectGroup, so the newest group is shown while
			// loading and the stored group setting is overwritten; the constructor read savedGroup
			// for that reason.
			LstBoxParGrp.SelectedIndex = idx;
		}
		/// <summary>
		/// Switch between group tables.
		/// </summary>
		/// <param name="idx">group o be showed</param>
		private void SelectGroup(int idx)
		{
			// Only one group table is visible at a time; all tables share the guiPara area.
			for (int j = 0; j < MAX_PARAM_TABLES_COUNT; j++)
			{
				if (groupPar[j] != null)
				{
					groupPar[j].Visible = false;
				}
			}
			groupPar[idx].Visible = true;
			// The chosen group is saved per windowKey and restored on the next load.
			Settings.ParGroup(windowKey, idx);
			// MAXINDICATION is set only for watch parameters of the shown group that are viewable,
			// so leaving a group stops polling them for this reason. The loop is bounded by
			// paramCnt and does nothing during loading.
			for (int j = 0; j < paramCnt; j++)
			{
				if ((param[j] != null) && param[j].CyclicUpdate)
				{
					int n = cycList.FindIndex((e) => (e.parAdr == param[j].parData.ParAddr));
					if (n >= 0)
					{
						if ((param[j].grpSelectionIdx == idx) && param[j].viewPermission)
						{
							cycList[n].cycMsk |= MAXINDICATION;
						}
						else
						{
							cycList[n].cycMsk &= ~MAXINDICATION;
						}
						cycList[n].watch = ((cycList[n].cycMsk > 0) ? true : false);
					}
				}
			}
		}
		private void guiParaGroupChanged(object sender, EventArgs e)
		{
			// Raised whenever SelectedIndex changes, including the programmatic changes made while
			// loading.
			SelectGroup(LstBoxParGrp.SelectedIndex);
		}

		private void addParameter(Parameter par)
		{
            Control ctrl = null;
            String guiHelp = StringTable.StringSlot016();
			bool guiParaIsTextbox = false;
			// The row for the new control: a table starts with RowCount 1 and gains one row per
			// added parameter.
			int g = groupPar[par.grpSelectionIdx].RowCount - 1;

            // Flag 0x200 marks parameters for the parameter file; flag 0x0001 marks read-only.
            // User level 0 makes everything read-only.
            par.parPD16_32.saveToParamFile          = ((par.parPD16_32.paramFlags & 0x200) != 0) ? true : false;
            if ((int)Settings.UserLevel == 0)
			{	
                par.writePermission = false;
			}
			else
			{
	            par.writePermission                     = ((par.parPD16_32.paramFlags & 0x0001) == 0) ? true : false;
			}
			// Flag 0x0400: error parameter, hidden from the group table, listed in the error tab
			// and polled for WATCHREAD; flag 0x0008 selects the 32-bit mode.
			if ((par.parPD16_32.paramFlags & 0x0400) != 0)
			{
				par.viewPermission = false;
				errList.Add( par.parPD16_32.position, par );
				cycList.Add( new CycList(par.parData.ParAddr, par.parData.ParIdx, ((par.parPD16_32.paramFlags & 0x0008) == 0) ? PD16Protocol.PD16.MODE_16BIT :  PD16Protocol.PD16.MODE_32BIT_HI, WATCHREAD ) );
				Logger2.Debug(string.Format(StringTable.StringSlot2200(), par.parData.ParAddr));
			}
            else if ((par.parPD16_32.paramFlags & 0x0100) != 0)
            {
                // Flag 0x0100: watch parameter. It appears in the group table only when writable,
                // e.g. flags 0x0101 make it read-only and leave it out.
                par.CyclicUpdate = true;
				par.viewPermission = par.writePermission;
				watchList.Add(par.parPD16_32.position, par);
				cycList.Add( new CycList(par.parData.ParAddr, par.parData.ParIdx, ((par.parPD16_32.paramFlags & 0x0008) == 0) ? PD16Protocol.PD16.MODE_16BIT :  PD16Protocol.PD16.MODE_32BIT_HI, MAXINDICATION ) );
				Logger2.Debug(string.Format(StringTable.StringSlot2201(), par.parData.ParAddr));
			}

			if (par.parData.DataType == DType.Enum)
			{
				// The indexer throws when the description gave this Enum parameter no entries.
				par.parPD16_32.pd16Enums = paramEnums[par.parData.ParAddr];
                // Writable enums get a drop-down, other writable types a text box, and read-only
                // parameters a Label.
                par.parData.ControlElement = (par.writePermission) ? CElement.DropDownList : CElement.Label;
			}
            else
            {
                par.parData.ControlElement = (par.writePermission) ? CElement.TextBox : CElement.Label;
            }
            
		    Logger2.Debug(string.Format(StringTable.StringSlot245(), par.parData.Name, par.parData.DataType));

            // Hidden parameters get no controls; their ControlElement becomes UNDEFINED below, so
            // showParameterValue skips the GUI for them.
            if (par.viewPermission)
            {
				guiParAdr[par.parData.ParIdx] = new Label();
				guiParAdr[par.parData.ParIdx].Text = par.parData.ParAddr.ToString(StringTable.StringSlot1563());
				guiParAdr[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
				guiParAdr[par.parData.ParIdx].Dock = DockStyle.Fill;

				guiParName[par.parData.ParIdx] = new Label();
				guiParName[par.parData.ParIdx].Text = par.parData.Name;
				guiParName[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
				guiParName[par.parData.ParIdx].Dock = DockStyle.Fill;

				guiParUnit[par.parData.ParIdx] = new Label();
				guiParUnit[par.parData.ParIdx].Text = par.parData.Unit;
				guiParUnit[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
				guiParUnit[par.parData.ParIdx].Dock = DockStyle.Fill;

				if (par.CyclicUpdate)
				{
					guiParName[par.parData.ParIdx].ForeColor = Color.Blue;
					guiParAdr [par.parData.ParIdx].ForeColor = Color.Blue;
				}

				AkfReader.AkfParSet akfParameterSet;
				switch (par.parData.ControlElement)
				{
				case CElement.Label:
					// A Label is shown as a read-only TextBox in guiParText, so showParameterValue
					// updates it through the same array as editable boxes.
					guiParText[par.parData.ParIdx] = new TextBox();
					guiParText[par.parData.ParIdx].Dock = DockStyle.Fill;
					guiParText[par.parData.ParIdx].ReadOnly = true;
					ctrl = guiParText[par.parData.ParIdx];
                    switch(par.parData.DataType)
                    {
					case DType.U32:
					case DType.I32:
					case DType.F32:
                        guiParText[par.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
                        break;
                    default:
                        guiParText[par.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
                        break;
                    }
                    break;

				case CElement.TextBox:
					guiParText[par.parData.ParIdx] = new TextBox();
					// Starts disabled; RxDataHandler enables it after loading. Tag holds ParIdx so
					// the event handlers find the parameter.
					guiParText[par.parData.ParIdx].Enabled = false;
					guiParText[par.parData.ParIdx].Dock = DockStyle.Fill;
					guiParText[par.parData.ParIdx].Tag = par.parData.ParIdx;
					ctrl = guiParText[par.parData.ParIdx];
					guiParaIsTextbox = true;
					switch(par.parData.DataType)
					{
					case DType.U32:
					case DType.I32:
					case DType.F32:
						guiParText[par.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
						break;
					default:
						guiParText[par.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
						break;
					}
                    break;

				case CElement.DropDownList:
                    guiParCombo[par.parData.ParIdx] = new ComboBox();
                    guiParCombo[par.parData.ParIdx].Enabled = true;
                    guiParCombo[par.parData.ParIdx].Dock = DockStyle.Fill;
                    guiParCombo[par.parData.ParIdx].DropDownStyle = ComboBoxStyle.DropDownList;
                    guiParCombo[par.parData.ParIdx].DrawMode = DrawMode.OwnerDrawFixed;
                    guiParCombo[par.parData.ParIdx].FlatStyle = FlatStyle.Standard;

					// A separate BindingContext gives each combo its own currency manager, so
					// combos bound to the same list would not move together.
					guiParCombo[par.parData.ParIdx].BindingContext = new BindingContext();
					guiParCombo[par.parData.ParIdx].DataSource = par.parPD16_32.pd16Enums;
                    guiParCombo[par.parData.ParIdx].DisplayMember = StringTable.StringSlot2118();
                    guiParCombo[par.parData.ParIdx].ValueMember = StringTable.StringSlot2119();

                    // Index 0 shows until the first reply arrives; this requires a non-empty enum
                    // list.
                    guiParCombo[par.parData.ParIdx].SelectedIndex = 0;
                    guiParCombo[par.parData.ParIdx].Tag = par.parData.ParIdx;

                    ctrl = guiParCombo[par.parData.ParIdx];
                    break;

                default:
                    TalmeroMessageBox.Show(StringTable.StringSlot2202(), StringTable.StringSlot2203(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    break;
                }

                guiHelp = StringTable.StringSlot016();
                // Help text, data type, range for editable numbers, offset and factor when they
                // are not neutral, and properties come before the last line.
                if(par.parPD16_32.help.Length > 0)
                {
                    guiHelp += par.parPD16_32.help + Environment.NewLine;
                }

                akfParameterSet = akfFile.GetParameter(par.parData.ParAddr);
                switch(par.parData.DataType)
                {
				case DType.U32:
				case DType.I32:
				case DType.F32:
					guiHelp += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
					if (guiParaIsTextbox)
					{
						guiHelp += StringTable.StringSlot2123() + akfParameterSet.minValue.ToString() + Environment.NewLine;
						guiHelp += StringTable.StringSlot2124() + akfParameterSet.maxValue.ToString() + Environment.NewLine;
					}
					break;
				case DType.Enum:
					guiHelp += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
					break;
				default:
					TalmeroMessageBox.Show( StringTable.StringSlot2131(), StringTable.StringSlot491(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					break;
				}

				if (akfParameterSet.offset != 0)
				{
					guiHelp += StringTable.StringSlot2204() + akfParameterSet.offset.ToString() + Environment.NewLine;
				}
                if (akfParameterSet.factor != 1)
				{
					guiHelp += StringTable.StringSlot2205() + akfParameterSet.factor.ToString(StringTable.StringSlot2206(),CultureInfo.GetCultureInfo(StringTable.StringSlot594())) + Environment.NewLine;
				}

				guiHelp += StringTable.StringSlot2207() + akfFile.GetPropertyString(par.parData.ParAddr) + Environment.NewLine;
                // The last line holds the raw digits at build time; toolTip_Popup replaces it with
                // the live value on each popup.
                guiHelp += StringTable.StringSlot2208() + par.parPD16_32.digits.ToString() + Environment.NewLine;

                guiParToolTip[par.parData.ParIdx] = new ToolTip();
                guiParToolTip[par.parData.ParIdx].AutoPopDelay = 5000;
                guiParToolTip[par.parData.ParIdx].InitialDelay = 0;
                guiParToolTip[par.parData.ParIdx].ReshowDelay = 0;
                guiParToolTip[par.parData.ParIdx].ShowAlways = true;
                guiParToolTip[par.parData.ParIdx].Tag = par.parData.ParIdx;
                guiParToolTip[par.parData.ParIdx].SetToolTip(guiParAdr[par.parData.ParIdx], guiHelp);
                guiParToolTip[par.parData.ParIdx].SetToolTip(guiParName[par.parData.ParIdx], guiHelp);
                guiParToolTip[par.parData.ParIdx].Popup += toolTip_Popup;

				// The controls go into row g of the parameter's group table, and a new fixed
				// 28-pixel row is added after them.
				groupPar[par.grpSelectionIdx].Controls.Add(guiParAdr[par.parData.ParIdx], 0, g);
                groupPar[par.grpSelectionIdx].Controls.Add(guiParName[par.parData.ParIdx], 1, g);
				groupPar[par.grpSelectionIdx].Controls.Add(ctrl, 2, g);
				groupPar[par.grpSelectionIdx].Controls.Add(guiParUnit[par.parData.ParIdx], 3, g);
				groupPar[par.grpSelectionIdx].RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
				groupPar[par.grpSelectionIdx].RowCount++;
            }
			else
			{
				par.parData.ControlElement = CElement.UNDEFINED;
			}
		}

		/// <summary>
		/// Keeps the tooltip text up to and including the last occurrence of the separator from
		/// StringSlot351, then appends the current raw value. The toolTipModified flag stops
		/// SetToolTip from triggering this handler again while the text is replaced.
		/// </summary>
		private void toolTip_Popup(Object o, PopupEventArgs e)
		{
			if (toolTipModified)
			{
				return;
			}
			int index = (int)((ToolTip)o).Tag;
			long ttValue = 0;
			string ttString = ((ToolTip)o).GetToolTip(e.AssociatedControl);
			ttString = ttString.Substring(0, ttString.LastIndexOf(StringTable.StringSlot351())+1);
			// Flag 0x10 means signed and 0x8 means 32-bit. Example: digits 0xFFFF with 0x10 set
			// and 0x8 clear gives -1; without 0x10 it gives 65535.
			if ((param[index].parPD16_32.paramFlags & 0x10) != 0)
			{
				if ((param[index].parPD16_32.paramFlags & 0x8) != 0)
				{
					ttValue = (Int32)param[index].parPD16_32.digits;
				}
				else
				{
					ttValue = (Int16)param[index].parPD16_32.digits;
				}
			}
			else
			{
				ttValue = param[index].parPD16_32.digits;
			}
			ttString += StringTable.StringSlot398() + ttValue.ToString();
			toolTipModified = true;
			((ToolTip)o).SetToolTip(e.AssociatedControl, ttString);
			toolTipModified = false;
		}

		/// <summary>
		/// Runs once per load at ReadComplete: writable text boxes and combos get their editing
		/// handlers and are enabled, while read-only ones stay disabled.
		/// </summary>
		private void RxDataHandler()
        {
            for (int k = 0; k < paramCnt; k++)
            {
                if (param[k].viewPermission)
                {
                    switch (param[k].parData.ControlElement)
                    {
					case CElement.Label: break;
                    case CElement.TextBox:
                        if (!param[k].writePermission)
                        {
                            guiParText[k].Enabled = false;
                            break;
                        }
						guiParText[k].Enter              += ctrltxt_Enter;
						guiParText[k].MouseUp            += ctrlText_MouseUp;
						guiParText[k].Leave              += ctrlText_Leave;
						guiParText[k].KeyDown            += ctrlText_KeyDown;
						guiParText[k].TextChanged        += ctrlText_TextChanged;
						guiParText[k].Enabled = true;
                        break;
                    case CElement.DropDownList:
						if (!param[k].writePermission)
						{
							guiParCombo[k].Enabled = false;
							break;
                        }
						guiParCombo[k].DropDown            += ctrlCbo_Enter;
                        guiParCombo[k].MouseWheel          += ctrlCbo_MouseWheel;
                        guiParCombo[k].SelectionChangeCommitted += ctrlCbo_SelectionChangeCommitted;
                        guiParCombo[k].DrawItem            += ctrlCbo_DrawItem;
						guiParCombo[k].Enabled = true;
						break;

					default:
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Turns the edited value into raw digits and places it in txData. On the next
        /// CyclicPolling tick the non-zero txData.parAdr causes the write to be sent. String and
        /// headline types leave txData unchanged.
        /// </summary>
        private void setParameterDigitsAndWrite(ref Parameter par)
        {
            UInt32 value = 0;
            switch( par.parData.DataType )
            {
            case DType.U32:
                // Value2Digits applies the description's scaling to the display value and returns
                // the raw digits.
                akfFile.Value2Digits(par.parData.ParAddr, par.parData.ValueU32.ToString(), out value);
                txData.parIdx = par.parData.ParIdx;
                txData.parAdr = (UInt16)par.parData.ParAddr;
				txData.parValue = value;
				// Mode is chosen by property bit 8, like the initial read; 32-bit writes go out as
				// high word then low word.
				txData.mode = akfFile.GetProperties(txData.parAdr,8) ? PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT;
                break;
            case DType.I32:
                akfFile.Value2Digits(par.parData.ParAddr, par.parData.ValueI32.ToString(), out value);
                txData.parIdx = par.parData.ParIdx;
                txData.parAdr = (UInt16)par.parData.ParAddr;
				txData.parValue = value;
				txData.mode = akfFile.GetProperties(txData.parAdr,8) ? PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT;
                break;
            case DType.F32:
                akfFile.Value2Digits(par.parData.ParAddr, par.parData.ValueF32.ToString(), out value);
                txData.parIdx = par.parData.ParIdx;
                txData.parAdr = (UInt16)par.parData.ParAddr;
				txData.parValue = value;
				txData.mode = akfFile.GetProperties(txData.parAdr, 8) ? PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT;
                break;
            case DType.Enum:
                txData.parIdx = par.parData.ParIdx;
                txData.parAdr = (UInt16)par.parData.ParAddr;
				txData.parValue = par.parData.ValueEnum;
				txData.mode = akfFile.GetProperties(txData.parAdr, 8) ? PD16Protocol.PD16.MODE_32BIT_HI : PD16Protocol.PD16.MODE_16BIT;
                break;
            case DType.String:
                break;
            case DType.GroupHeadline:
                break;
            }
            // Address 1 is checked as a device ID; a rejected value clears parAdr so nothing is
            // sent, and the box shows the description's device ID again.
            if (1 == txData.parAdr)
            {
                BtlDeviceProperties bdp = new BtlDeviceProperties();
                if (false == bdp.CheckDeviceId(akfFile.deviceID, (int)txData.parValue))
                {
                    txData.parAdr = 0;
                    Logger2.Debug(string.Format(StringTable.StringSlot2209(), txData.parValue));
                    TalmeroMessageBox.Show(string.Format(StringTable.StringSlot2210(), txData.parValue), StringTable.StringSlot2211(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					guiParText[par.parData.ParIdx].Text = akfFile.deviceID.ToString();
                }
                else
                {
                    Logger2.Debug(string.Format(StringTable.StringSlot2212(), txData.parValue));
                }
            }
        }

		/// <summary>
		/// Converts raw digits to display text and shows it in the parameter's control; hidden
		/// parameters only get their stored value updated.
		/// </summary>
		private void showParameterValue(Parameter par)
		{
			double value;
			switch (par.parData.DataType)
			{
			case DType.U32:
			case DType.I32:
			case DType.F32:
				// Digits2Value applies the description's scaling and formatting to the raw digits.
				akfFile.Digits2Value(par.parData.ParAddr, par.parPD16_32.digits, out value, out par.parData.ValueString);
				break;
			case DType.Enum:
				par.parData.ValueEnum = par.parPD16_32.digits;
				try
				{
					// An enum value with no matching entry makes FindIndex return -1, so the list
					// indexer throws; the catch logs this and builds a fallback text.
					par.parData.ValueString = par.parPD16_32.pd16Enums[par.parPD16_32.pd16Enums.FindIndex(e => e.enumIdx == par.parData.ValueEnum)].enumStr;
				}
				catch (Exception ex)
				{
					Logger2.Error(StringTable.StringSlot2213() + ex.Message);
					Logger2.Error(string.Format(StringTable.StringSlot2214(), par.parData.ParAddr, par.parPD16_32.digits));
					par.parData.ValueString = string.Format(StringTable.StringSlot2215(), par.parData.ValueEnum);
				}
				break;
			default:
				TalmeroMessageBox.Show(StringTable.StringSlot2131(), StringTable.StringSlot2216(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				break;
			}
			switch (par.parData.ControlElement)
			{
			case CElement.Label:
			case CElement.TextBox:
				guiParText[par.parData.ParIdx].Text = par.parData.ValueString;
				break;
			case CElement.DropDownList:
				// An unknown enum value gives index -1, which clears the combo's selection.
				guiParCombo[par.parData.ParIdx].SelectedIndex = par.parPD16_32.pd16Enums.FindIndex(e => e.enumIdx == par.parData.ValueEnum);
				break;
			case CElement.UNDEFINED:
				break;
			default:
				TalmeroMessageBox.Show(StringTable.StringSlot2202(), StringTable.StringSlot2216(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				break;
			}
		}

		/// <summary>
		/// While a control is focused, cyclic replies do not overwrite its text.
		/// </summary>
		private void ctrltxt_Enter(object sender, EventArgs e)
		{
			int k = (int)((TextBox)sender).Tag;
			param[k].ControlIsFocused = FocusState.True;
		}

		/// <summary>
		/// The first click after entering selects all text, unless the user already dragged a
		/// selection; later clicks only place the caret.
		/// </summary>
		private void ctrlText_MouseUp(object sender, MouseEventArgs e)
		{
			int k = (int)((TextBox)sender).Tag;
			if (param[k].ControlIsFocused != FocusState.True_DoNotSelectAll && guiParText[k].SelectionLength == 0)
			{
				guiParText[k].SelectAll();
			}
			param[k].ControlIsFocused = FocusState.True_DoNotSelectAll;
		}

		/// <summary>
		/// Leaving resets the focus state, so cyclic updates show again, and removes the orange
		/// edit marking.
		/// </summary>
		private void ctrlText_Leave(object sender, EventArgs e)
		{
			int k = (int)((TextBox)sender).Tag;
			param[k].ControlIsFocused = FocusState.False;
			guiParText[k].BackColor = SystemColors.Window;
			guiParText[k].Select(0, 0);
		}

		private void ctrlText_KeyDown(object sender, KeyEventArgs e)
		{
			int k = (int)((TextBox)sender).Tag;
			switch (e.KeyCode)
			{
			case Keys.Return:
				// One separator string is replaced by another before parsing with the invariant
				// culture.
				string text = guiParText[k].Text.Replace(StringTable.StringSlot133(), StringTable.StringSlot069());
				switch (param[k].parData.DataType)
				{
				case DType.U32:
					uint valueU32;
					try
					{
						// A failed parse keeps the previous value, which
						// setParameterDigitsAndWrite then writes again.
						if (uint.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out valueU32))
						{
							param[k].parData.ValueU32 = valueU32;
						}
					}
					catch
					{
					}
					break;
				case DType.I32:
					int valueI32;
					try
					{
						if (int.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out valueI32))
						{
							param[k].parData.ValueI32 = valueI32;
						}
					}
					catch
					{
					}
					break;
				case DType.F32:
					float valueF32;
					try
					{
						if (float.TryParse(text, NumberStyles.Any, CultureInfo.InvariantCulture, out valueF32))
						{
							param[k].parData.ValueF32 = valueF32;
						}
					}
					catch
					{
					}
					break;
				}
				setParameterDigitsAndWrite(ref param[k]);
				// Clearing ActiveControl moves focus away, which raises Leave and lets cyclic
				// updates show the confirmed value.
				ActiveControl = null;
				e.Handled = e.SuppressKeyPress = true;
				break;
			case Keys.Escape:
				ActiveControl = null;
				e.Handled = e.SuppressKeyPress = true;
				break;
			default:
				// Any other key marks the box orange until Leave, showing an edit that has not
				// been sent.
				guiParText[k].BackColor = Color.Orange;
				break;
			}
		}

		/// <summary>
		/// Rejects text longer than labelLength UTF-8 bytes by restoring the last accepted text;
		/// multi-byte characters count more than once, e.g. "ä" counts 2 bytes.
		/// </summary>
		private void ctrlText_TextChanged(object sender, EventArgs e)
		{
			int k = (int)((TextBox)sender).Tag;
			if (getUtf8Bytes(guiParText[k].Text).Length > labelLength)
			{
				int pos = guiParText[k].SelectionStart;
				guiParText[k].Text = param[k].LastText;
				guiParText[k].Select(pos - 1, 0);
			}
			param[k].LastText = guiParText[k].Text;
		}

		/// <summary>
		/// Opening the drop-down marks it as focused so cyclic replies do not move the selection
		/// during a choice.
		/// </summary>
		private void ctrlCbo_Enter(object sender, EventArgs e)
		{
			int k = (int)((ComboBox)sender).Tag;
			param[k].ControlIsFocused = FocusState.True;
		}

		private void ctrlCbo_MouseWheel(object sender, MouseEventArgs e)
		{
			// The wheel is blocked while the list is closed, so scrolling over the panel does not
			// change or write a value.
			if (!((ComboBox)sender).DroppedDown)
			{
				((HandledMouseEventArgs)e).Handled = true;
			}
		}

		private void ctrlCbo_SelectionChangeCommitted(object sender, EventArgs e)
		{
			int k = (int)((ComboBox)sender).Tag;
			// The selected index maps to the enum entry's value, which is written at once; setting
			// digits lets the tooltip show the new value before confirmation.
			param[k].parData.ValueEnum = (uint)param[k].parPD16_32.pd16Enums[guiParCombo[k].SelectedIndex].enumIdx;
			param[k].parPD16_32.digits = param[k].parData.ValueEnum;
			setParameterDigitsAndWrite(ref param[k]);
			param[k].ControlIsFocused = FocusState.False;
			Logger2.Debug(StringTable.StringSlot2217());
		}

		/// <summary>
		/// Owner drawing is needed because DrawMode is OwnerDrawFixed; the focused item keeps its
		/// highlight and is drawn in black.
		/// </summary>
		private void ctrlCbo_DrawItem(object sender, DrawItemEventArgs e)
		{
			ComboBox cbo = (ComboBox)sender;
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
			int index = e.Index;
			// Index -1 (no selection) gets only the background and focus rectangle.
			if (index < 0 || index >= cbo.Items.Count)
			{
				return;
			}
			object item = cbo.Items[index];
			string text = (item == null) ? StringTable.StringSlot2132() : ((PD16EnumEntry)item).enumStr;
			using (SolidBrush brush = new SolidBrush(foreColor))
			{
				e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
				e.Graphics.DrawString(text, e.Font, brush, e.Bounds);
			}
		}

		/// <summary>
		/// Formats raw digits for tooltips with the same signed rules as toolTip_Popup. Example:
		/// digits 0xFFFFFFFE with flags 0x18 gives -2.
		/// </summary>
		private string txt(UInt32 digits, ushort akfFlags)
		{
			long value = 0;
			if ((akfFlags & 0x10) != 0)
			{
				if ((akfFlags & 0x8) != 0)
				{
					value = (Int32)digits;
				}
				else
				{
					value = (Int16)digits;
				}
			}
			else
			{
				value = digits;
			}
			return value.ToString();
		}

		private byte[] getUtf8Bytes(string text)
		{
			return new UTF8Encoding().GetBytes(text);
		}

		/// <summary>
		/// Puts the updated parameter back into the watch and error lists under its position; a
		/// position in neither list is ignored.
		/// </summary>
		private void addParameterGUI(Parameter par)
		{
			int index = (par.parPD16_32.position);
			if (watchList.ContainsKey(index))
			{
				watchList[index] = par;
			}
			if (errList.ContainsKey(index))
			{
				errList[index] = par;
			}
		}

		/// <summary>
		/// Called once per full polling pass from cyclePrepareListForNextCycle.
		/// </summary>
		private void refreshTables()
		{
			RefreshWatchValues(ref watchList);
			RefreshErrorValues(ref errList);
		}

		/// <summary>
		/// visible false pauses cyclic reads of this panel while the recorder runs; it receives the
		/// param array and description.
		/// </summary>
		private void RxDataDialogStartHandler(object sender, EventArgs e)
		{
            Logger2.Info(StringTable.StringSlot2173());
            if (dataRecorder != null)
			{
				dataRecorder.Focus();
				return;
			}
			visible = false;
			dataRecorder = new Form_DataRec(port, adr, deviceName, param, akfFile, null);
			dataRecorder.FormClosed += RxDataDialogEndHandler;
			dataRecorder.Show();
		}

		/// <summary>
		/// Stale replies are dropped before cyclic reads resume.
		/// </summary>
		private void RxDataDialogEndHandler(object sender, EventArgs e)
		{
            Logger2.Info(StringTable.StringSlot2174());
            dataRecorder = null;
            lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
			visible = true;
		}

		/// <summary>
		/// Cyclic reads pause while the export dialog is shown; the dialog opens only when the
		/// button text equals StringSlot2160.
		/// </summary>
		private void DataExportHandler(object sender, EventArgs e)
		{
            Logger2.Info(StringTable.StringSlot2175());
            Button b = (Button)sender;
            visible = false;
			Form_ParameterPdfExport frmParamExcelExport = new Form_ParameterPdfExport(deviceName, ref param, ref procParFlags, paramCnt);
            if (b.Text.Equals(StringTable.StringSlot2160()))
            {
                frmParamExcelExport.ShowDialog();
            }
            lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
			visible = true;
		}

		/// <summary>
		/// Saves a parameter file while cyclic reads are paused, then drops the replies the export
		/// produced.
		/// </summary>
		private void DataExportParameterFile(object sender, EventArgs e)
		{
			visible = false;
			Form_ParameterSetExport_PD16 frmParamSetExport = new Form_ParameterSetExport_PD16(windowKey, deviceName, pd16Prot, port, adr, ref param, paramCnt,akfFile);
			frmParamSetExport.SaveParameterFile();
			lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
			visible = true;
		}

		/// <summary>
		/// Cancel resumes polling at once; after OK, visible stays false until InitCyclic of the
		/// reload sets it again.
		/// </summary>
		private void DataImportHandler(object sender, EventArgs e)
		{
			visible = false;
			Form_ParameterSetImport_PD16 frmParamSetImport = new Form_ParameterSetImport_PD16(deviceName, pd16Prot, port, adr, ref param, paramCnt,akfFile);
			switch (frmParamSetImport.ShowDialog())
			{
			case DialogResult.Cancel:
				visible = true;
				break;
			case DialogResult.OK:
				// After a successful import, reinit makes the next tick reload everything. The
				// flag belongs to this panel only.
				reinit = true;
				break;
			}
			lock (lockRxQueue) { rxMsgDataQueue.Clear(); }
		}

		/// <summary>
		/// A different language is saved, the header controls are disabled, and the watch rows are
		/// cleared, so the next tick reloads the description in that language.
		/// </summary>
		private void LanguageChangedHandler(object sender, EventArgs e)
		{
			Logger2.Debug(string.Format(StringTable.StringSlot2218(), cmbLanguage.SelectedIndex));
			if (language != cmbLanguage.SelectedIndex)
			{
				Settings.AkfLanguage(windowKey, cmbLanguage.SelectedIndex);
				ctrlHeader.ModifyFctButton(FCT_MODE.ALL_CTRLS, false, StringTable.StringSlot016());
	            watchEntries.Clear();
				reinit = true;
			}
		}

		/// <summary>
		/// Saves the addresses of the checked watch rows (keys below ADR_OFFSET_WATCH) for this
		/// windowKey; rebuildWatchTable reads the list back.
		/// </summary>
		private void DataImport()
		{
            List<int> idcs = new List<int>();
            foreach (KeyValuePair<int,WatchEntry> watchEntry in watchEntries)
            {
                if (watchEntry.Key < ADR_OFFSET_WATCH)
                {
                    idcs.Add(watchEntry.Value.parAdr);
                }
            }
            Settings.WatchList(windowKey, idcs);
		}

		/// <summary>
		/// Stops the tick loop, removes the controls, unregisters the receive handler and saves the
		/// watch selection.
		/// </summary>
		private void DevicePanel_PD16_FormClosing(Object o, FormClosingEventArgs ev)
		{
			Logger2.Info(StringTable.StringSlot2219() + Text);
			if (dataRecorder != null)
			{
				dataRecorder.Close();
			}
			ThreadActive = false;
			DestroyDeviceLayout();
			comManager.ReleasePort(port, DevicePanelRxHandler);
			DataImport();
		}

		/// <summary>
		/// Keeps only messages for this panel's port and bus address; it takes lockRxQueue because
		/// the state machine clears and drains the same queue.
		/// </summary>
		public void DevicePanelRxHandler(string comPort, MsgData msgData)
		{
			lock (lockRxQueue)
			{
				if ((comPort == port) && (msgData.pd16.busAdr == adr))
				{
					rxMsgDataQueue.Enqueue(msgData);
				}
			}
		}
		/// <summary>
		/// Passed to ParsePD16Response as its message source.
		/// </summary>
		private MsgData DevicePanelRxMsgHandler(string port)
		{
			return getRxMsgData();
		}
		/// <summary>
		/// Returns null when the queue is empty.
		/// </summary>
		private MsgData getRxMsgData()
		{
			lock (lockRxQueue)
			{
				if (rxMsgDataQueue.Count > 0)
				{
					return rxMsgDataQueue.Dequeue();
				}
				return null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if ((disposing && (components != null)))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds the fixed frame: group list on the left, parameter area in the middle, watch and
		/// error tabs on the right.
		/// </summary>
		private void InitializeComponent()
		{
			this.LstBoxParGrp = new System.Windows.Forms.ListBox();
			this.tbLayMain = new System.Windows.Forms.TableLayoutPanel();
			this.TabCtrl = new System.Windows.Forms.TabControl();
			this.tabWatch = new System.Windows.Forms.TabPage();
			this.tabError = new System.Windows.Forms.TabPage();
			this.guiPara = new System.Windows.Forms.Panel();
			this.tbLayMain.SuspendLayout();
			this.TabCtrl.SuspendLayout();
			this.SuspendLayout();
			//
			// LstBoxParGrp
			//
			this.LstBoxParGrp.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.LstBoxParGrp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.LstBoxParGrp.FormattingEnabled = true;
			this.LstBoxParGrp.Location = new System.Drawing.Point(3, 3);
			this.LstBoxParGrp.Name = StringTable.StringSlot2137();
			this.LstBoxParGrp.Size = new System.Drawing.Size(194, 568);
			this.LstBoxParGrp.TabIndex = 1;
			this.LstBoxParGrp.SelectedIndexChanged += new System.EventHandler(this.guiParaGroupChanged);
			//
			// tbLayMain
			//
			this.tbLayMain.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
			this.tbLayMain.BackColor = System.Drawing.SystemColors.Control;
			this.tbLayMain.ColumnCount = 3;
			this.tbLayMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
			this.tbLayMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tbLayMain.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
			this.tbLayMain.Controls.Add(this.LstBoxParGrp, 0, 0);
			this.tbLayMain.Controls.Add(this.TabCtrl, 2, 0);
			this.tbLayMain.Controls.Add(this.guiPara, 1, 0);
			this.tbLayMain.Location = new System.Drawing.Point(3, 3);
			this.tbLayMain.Name = StringTable.StringSlot1087();
			this.tbLayMain.RowCount = 1;
			this.tbLayMain.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tbLayMain.Size = new System.Drawing.Size(1054, 574);
			this.tbLayMain.TabIndex = 2;
			this.tbLayMain.TabStop = true;
			//
			// TabCtrl
			//
			this.TabCtrl.Controls.Add(this.tabWatch);
			this.TabCtrl.Controls.Add(this.tabError);
			this.TabCtrl.Dock = DockStyle.Fill;
			this.TabCtrl.Location = new System.Drawing.Point(630, 3);
			this.TabCtrl.Name = StringTable.StringSlot2138();
			this.TabCtrl.SelectedIndex = 0;
			this.TabCtrl.Size = new System.Drawing.Size(421, 568);
			this.TabCtrl.TabIndex = 2;
			this.TabCtrl.Tag = StringTable.StringSlot016();
			this.TabCtrl.Selected += new System.Windows.Forms.TabControlEventHandler(this.tabControl_Selected);
			//
			// tabWatch
			//
			this.tabWatch.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
			this.tabWatch.Location = new System.Drawing.Point(4, 22);
			this.tabWatch.Name = StringTable.StringSlot2220();
			this.tabWatch.Padding = new System.Windows.Forms.Padding(3);
			this.tabWatch.Size = new System.Drawing.Size(413, 542);
			this.tabWatch.TabIndex = 0;
			this.tabWatch.Tag = StringTable.StringSlot174();
			this.tabWatch.Text = StringTable.StringSlot2221();
			//
			// tabError
			//
			this.tabError.BackColor = System.Drawing.Color.LightCoral;
			this.tabError.Location = new System.Drawing.Point(4, 22);
			this.tabError.Name = StringTable.StringSlot2222();
			this.tabError.Padding = new System.Windows.Forms.Padding(3);
			this.tabError.Size = new System.Drawing.Size(413, 542);
			this.tabError.TabIndex = 1;
			this.tabError.Tag = StringTable.StringSlot336();
			this.tabError.Text = StringTable.StringSlot2223();
			//
			// guiPara
			//
			this.guiPara.Dock = System.Windows.Forms.DockStyle.Fill;
			this.guiPara.Location = new System.Drawing.Point(203, 3);
			this.guiPara.Name = StringTable.StringSlot2224();
			this.guiPara.Size = new System.Drawing.Size(421, 568);
			this.guiPara.TabIndex = 3;
			//
			// DevicePanel_PD16
			//
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1061, 579);
			this.Controls.Add(this.tbLayMain);
			this.MaximizeBox = false;
			this.Name = StringTable.StringSlot2225();
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.Text = StringTable.StringSlot1413();
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.DevicePanel_PD16_FormClosing);
			this.Shown += DevicePanel_PD16_Load;
			this.tbLayMain.ResumeLayout(false);
			this.TabCtrl.ResumeLayout(false);
			this.ResumeLayout(false);
		}

        /// <summary>
        /// Rebuilds the error table when its row count differs from errList, e.g. on the first pass
        /// with errorEntries empty, then copies values; the return value is always -1.
        /// </summary>
        public int RefreshErrorValues(ref SortedList<int, Parameter> errList)
        {
            int status = -1;
            if (errorEntries.Count != errList.Count)
            {
                rebuildErrorTable(errList);
                updateErrorTable(errList);
            }
            else
            {
                updateErrorTable(errList);
            }
            return status;
        }

        /// <summary>
        /// Creates one ErrorEntry per error parameter, keyed by position, with a tooltip carrying
        /// help, position, type and raw value; errorUpdatePanel then lays out the rows.
        /// </summary>
        private void rebuildErrorTable(SortedList<int, Parameter> errList)
        {
            tabError.Controls.Clear();
            String guiHelp = StringTable.StringSlot016();

            // Create tbl layout and cell styles
            tblLayErrorList = new TableLayoutPanel();
            tabError.Controls.Add(tblLayErrorList);
            tblLayErrorList.Dock = DockStyle.Fill;
            tblLayErrorList.AllowDrop = true;
            tblLayErrorList.AutoScroll = true;
            tblLayErrorList.RowCount = 1;
            tblLayErrorList.ColumnCount = 4;
            tblLayErrorList.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 40f));
            tblLayErrorList.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
            tblLayErrorList.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            tblLayErrorList.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 53f));
            tblLayErrorList.Padding = new Padding(0, 4, 4, 0);

            foreach (KeyValuePair<int, Parameter> entry in errList)
            {
                ErrorEntry errorEntry = new ErrorEntry();
                int n = entry.Value.parPD16_32.position;

                errorEntry.adrLabel.Text = entry.Value.parData.ParAddr.ToString(StringTable.StringSlot1603());
                errorEntry.adrLabel.TextAlign = ContentAlignment.MiddleRight;
                errorEntry.adrLabel.Tag = n;
                errorEntry.adrLabel.Dock = DockStyle.Fill;

                errorEntry.nameLabel.Text = entry.Value.parData.Name;
                errorEntry.nameLabel.TextAlign = ContentAlignment.MiddleLeft;
                errorEntry.nameLabel.Dock = DockStyle.Fill;

                errorEntry.unitLabel.Text = entry.Value.parData.Unit;
                errorEntry.unitLabel.TextAlign = ContentAlignment.MiddleLeft;
                errorEntry.unitLabel.Dock = DockStyle.Fill;

                errorEntry.valueTextBox.Dock = DockStyle.Fill;
                errorEntry.valueTextBox.ReadOnly = true;
                errorEntry.valueTextBox.TextAlign = HorizontalAlignment.Right;
                errorEntry.akfFlags = entry.Value.parPD16_32.paramFlags;
                errorEntry.digits = entry.Value.parPD16_32.digits;
                errorEntry.parAdr = entry.Value.parData.ParAddr;

                guiHelp = StringTable.StringSlot016();
                if(entry.Value.parPD16_32.help.Length > 0)
                {
                    guiHelp += entry.Value.parPD16_32.help + Environment.NewLine;
                }
                guiHelp += StringTable.StringSlot951() + n.ToString() + Environment.NewLine;
                guiHelp += StringTable.StringSlot2121() + entry.Value.parData.DataType.ToString() + Environment.NewLine;
                guiHelp += StringTable.StringSlot2208() + txt(errorEntry.digits,errorEntry.akfFlags) + Environment.NewLine;
                errorEntry.toolTip.AutoPopDelay = 5000;
                errorEntry.toolTip.InitialDelay = 0;
                errorEntry.toolTip.ReshowDelay = 0;
                errorEntry.toolTip.ShowAlways = true;
                errorEntry.toolTip.Tag = n;
                errorEntry.toolTip.SetToolTip(errorEntry.adrLabel, guiHelp);
                errorEntry.toolTip.SetToolTip(errorEntry.nameLabel, guiHelp);
                errorEntry.toolTip.Popup += errorToolTip_Popup;

                // errorEntries.Add throws if the position is already present.
                errorEntries.Add(n, errorEntry);
            }
            errorUpdatePanel();
        }

        /// <summary>
        /// Rows follow the ascending key order of errorEntries.
        /// </summary>
        private void errorUpdatePanel()
        {
            tblLayErrorList.Controls.Clear();
            tblLayErrorList.RowCount = 1;

            foreach (KeyValuePair<int, ErrorEntry> entry in errorEntries)
            {
                int r = tblLayErrorList.RowCount-1;
                tblLayErrorList.Controls.Add(entry.Value.adrLabel, 0, r);
                tblLayErrorList.Controls.Add(entry.Value.nameLabel, 1, r);
                tblLayErrorList.Controls.Add(entry.Value.valueTextBox, 2, r);
                tblLayErrorList.Controls.Add(entry.Value.unitLabel, 3, r);
                tblLayErrorList.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
                tblLayErrorList.RowCount++;
            }
        }

        /// <summary>
        /// Only the text and digits change; rows without an entry are skipped.
        /// </summary>
        private void updateErrorTable(SortedList<int, Parameter> errList)
        {
            foreach (KeyValuePair<int, Parameter> entry in errList)
            {
                if (errorEntries.ContainsKey(entry.Value.parPD16_32.position))
                {
                    errorEntries[entry.Value.parPD16_32.position].valueTextBox.Text = entry.Value.parData.ValueString;
                    errorEntries[entry.Value.parPD16_32.position].digits = entry.Value.parPD16_32.digits;
                }
            }
        }

        /// <summary>
        /// Same tooltip replacement as toolTip_Popup, with the value taken from the error row's
        /// last copied digits.
        /// </summary>
        private void errorToolTip_Popup(Object o, PopupEventArgs e)
        {
            if (toolTipModified)
            {
                return;
            }
            ToolTip toolTip = (ToolTip)o;
            int key = (int)toolTip.Tag;
            if (errorEntries.ContainsKey(key))
            {
                String tooltipText;
                tooltipText = toolTip.GetToolTip(e.AssociatedControl);
                tooltipText = tooltipText.Substring(0, tooltipText.LastIndexOf(StringTable.StringSlot351())+1);
				tooltipText += StringTable.StringSlot398() + txt(errorEntries[key].digits, errorEntries[key].akfFlags);
                toolTipModified = true;
                toolTip.SetToolTip(e.AssociatedControl, tooltipText);
            }
            toolTipModified = false;
        }

        /// <summary>
        /// A count mismatch, e.g. after WatchWindowClear, rebuilds and lays out the table;
        /// otherwise only values are copied. The return value is always -1.
        /// </summary>
        public int RefreshWatchValues(ref SortedList<int, Parameter> watchList)
        {
            int status = -1;
            if (watchEntries.Count != watchList.Count)
            {
                rebuildWatchTable(watchList);
                updateWatchTable(watchList);
                watchUpdatePanel();
            }
            else
            {
                updateWatchTable(watchList);
            }
            return status;
        }

        /// <summary>
        /// Emptying watchEntries forces a rebuild at the next refresh.
        /// </summary>
        public void WatchWindowClear()
        {
            watchEntries.Clear();
        }
        private void rebuildWatchTable(SortedList<int, Parameter> watchList)
        {
            // Blocks the popup handler while tooltips are set up.
            toolTipIsShowing = true;
            // load settings
            List<Int32> savedAdrs = Settings.WatchList(windowKey);
            // cleanup
            tabWatch.Controls.Clear();
            String guiHelp = StringTable.StringSlot016();

            // Create tbl layout and cell styles
            tblLayWatchList = new TableLayoutPanel();
            tabWatch.Controls.Add(tblLayWatchList);
            tblLayWatchList.Dock = DockStyle.Fill;
            tblLayWatchList.AutoScroll = true;
            tblLayWatchList.RowCount = 1;
            tblLayWatchList.ColumnCount = 4;
            tblLayWatchList.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 60f));
            tblLayWatchList.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 60f));
            tblLayWatchList.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40f));
            tblLayWatchList.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 53f));
            tblLayWatchList.Padding = new Padding(0, 4, 4, 0);

            foreach (KeyValuePair<int, Parameter> entry in watchList)
            {
                WatchEntry watchEntry = new WatchEntry();
                // Activation status
                bool state;
                // With no saved list every row starts checked; otherwise only saved addresses are
                // checked.
                if (savedAdrs.Count == 0)
                {
                    state = true;
                }
                else
                {
                    state = savedAdrs.Contains( entry.Value.parData.ParAddr );
                }
                int n = entry.Value.parPD16_32.position;

                watchEntry.chkBox.Text = entry.Value.parData.ParAddr.ToString(StringTable.StringSlot1603());
                watchEntry.chkBox.Tag = n;
                watchEntry.chkBox.Dock = DockStyle.Fill;
                watchEntry.chkBox.Checked = false;

                watchEntry.nameLabel.Text = entry.Value.parData.Name;
                watchEntry.nameLabel.TextAlign = ContentAlignment.MiddleLeft;
                watchEntry.nameLabel.Dock = DockStyle.Fill;

                //CheckBox Context Menu
                ContextMenuStrip tst = new ContextMenuStrip();
                tst.ShowCheckMargin = false;
                tst.ShowImageMargin = false;
                // Both menu items use one handler; Tag true selects all rows and false deselects
                // them.
                tst.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, new System.EventHandler(watchList_SelectAllDeleteAll))
                            { Tag = true });
                tst.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, new System.EventHandler(watchList_SelectAllDeleteAll))
                            { Tag = false });
                watchEntry.chkBox.ContextMenuStrip = tst;
                watchEntry.nameLabel.ContextMenuStrip = tst;
                //Content
                watchEntry.unitLabel.Text = entry.Value.parData.Unit;
                watchEntry.unitLabel.TextAlign = ContentAlignment.MiddleLeft;
                watchEntry.unitLabel.Dock = DockStyle.Fill;

                watchEntry.valueTextBox.Dock = DockStyle.Fill;
                watchEntry.valueTextBox.ReadOnly = true;
                watchEntry.valueTextBox.TextAlign = HorizontalAlignment.Right;
                watchEntry.akfFlags = entry.Value.parPD16_32.paramFlags;
                watchEntry.digits = entry.Value.parPD16_32.digits;
                watchEntry.parAdr = entry.Value.parData.ParAddr;

                guiHelp = StringTable.StringSlot016();
                if(entry.Value.parPD16_32.help.Length > 0)
                {
                    guiHelp += entry.Value.parPD16_32.help + Environment.NewLine;
                }
                guiHelp += StringTable.StringSlot951() + n.ToString() + Environment.NewLine;
                guiHelp += StringTable.StringSlot2121() + entry.Value.parData.DataType.ToString() + Environment.NewLine;
                guiHelp += StringTable.StringSlot2208() + txt(watchEntry.digits, watchEntry.akfFlags) + Environment.NewLine;
                watchEntry.toolTip.AutoPopDelay = 5000;
                watchEntry.toolTip.InitialDelay = 0;
                watchEntry.toolTip.ReshowDelay = 0;
                watchEntry.toolTip.ShowAlways = true;
                watchEntry.toolTip.Tag = n;
                watchEntry.toolTip.SetToolTip(watchEntry.chkBox, guiHelp);
                watchEntry.toolTip.SetToolTip(watchEntry.nameLabel, guiHelp);
                watchEntry.toolTip.Popup += watchListToolTip_Popup;

                // Sets the initial check state before CheckedChanged is attached, so building does
                // not move entries.
                watchListStateChange(ref watchEntry, state);

                watchEntry.chkBox.CheckedChanged += watchCheckBox_CheckedChanged;
                
                // Brings polling in line with the initial check state.
                WatchChangedHandler(entry.Value.parData.ParAddr, state);

                // Unchecked rows get the offset key so they sort after the checked ones.
                n += (state) ? 0 : ADR_OFFSET_WATCH;

                watchEntries.Add(n, watchEntry);
            }
            toolTipIsShowing = false;
        }

        /// <summary>
        /// Re-adds rows in key order, checked rows first; the table is hidden while rows are
        /// re-added.
        /// </summary>
        private void watchUpdatePanel()
        {
            tblLayWatchList.Hide();
            tblLayWatchList.Controls.Clear();
            tblLayWatchList.RowCount = 1;

            foreach (KeyValuePair<int, WatchEntry> entry in watchEntries)
            {
                int r = tblLayWatchList.RowCount-1;
                tblLayWatchList.Controls.Add(entry.Value.chkBox, 0, r);
                tblLayWatchList.Controls.Add(entry.Value.nameLabel, 1, r);
                tblLayWatchList.Controls.Add(entry.Value.valueTextBox, 2, r);
                tblLayWatchList.Controls.Add(entry.Value.unitLabel, 3, r);
                tblLayWatchList.RowStyles.Add(new RowStyle(SizeType.Absolute, 28f));
                tblLayWatchList.RowCount++;
            }
            tblLayWatchList.Show();
        }

        /// <summary>
        /// Only checked rows are updated, since unchecked rows sit under offset keys and
        /// ContainsKey misses them.
        /// </summary>
        private void updateWatchTable(SortedList<int, Parameter> watchList)
        {
            foreach (KeyValuePair<int, Parameter> entry in watchList)
            {
                if (watchEntries.ContainsKey(entry.Value.parPD16_32.position))
                {
                    if (watchEntries[entry.Value.parPD16_32.position].chkBox.Checked)
                    {
                        watchEntries[entry.Value.parPD16_32.position].valueTextBox.Text = entry.Value.parData.ValueString;
                        watchEntries[entry.Value.parPD16_32.position].digits = entry.Value.parPD16_32.digits;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the row between the checked and unchecked key ranges, lays the table out again and
        /// updates polling.
        /// </summary>
        private void watchCheckBox_CheckedChanged(Object o, EventArgs e)
        {
            if (stateCheckBoxChanged)
            {
                return;
            }
            CheckBox chkBox = (CheckBox)o;
            int key = (int)chkBox.Tag;
            WatchEntry watchEntry;
            if (chkBox.Checked)
            {
                // A newly checked row is found under its offset key and re-added under its plain
                // position.
                watchEntry = watchEntries[(key + ADR_OFFSET_WATCH)];
                watchListStateChange(ref watchEntry, true);
                watchEntries.Add(key, watchEntry);
                watchEntries.Remove(key + ADR_OFFSET_WATCH);
                watchUpdatePanel();
                WatchChangedHandler(watchEntry.parAdr,true);
            }
            else
            {
                watchEntry = watchEntries[key];
                watchListStateChange(ref watchEntry, false);
                watchEntries.Add((key + ADR_OFFSET_WATCH), watchEntry);
                watchEntries.Remove(key);
                watchUpdatePanel();
                WatchChangedHandler(watchEntry.parAdr,false);
            }
        }

        /// <summary>
        /// Same tooltip replacement as toolTip_Popup, using the watch row's last copied digits.
        /// </summary>
        private void watchListToolTip_Popup(Object o, PopupEventArgs e)
        {
            if (toolTipIsShowing)
            {
                return;
            }
            ToolTip toolTip = (ToolTip)o;
            int key = (int)toolTip.Tag;
            if (watchEntries.ContainsKey(key))
            {
                String tooltipText;
                tooltipText = toolTip.GetToolTip(e.AssociatedControl);
                tooltipText = tooltipText.Substring(0, tooltipText.LastIndexOf(StringTable.StringSlot351())+1);
				tooltipText += StringTable.StringSlot398() + txt(watchEntries[key].digits, watchEntries[key].akfFlags);
                toolTipIsShowing = true;
                toolTip.SetToolTip(e.AssociatedControl, tooltipText);
            }
            toolTipIsShowing = false;
        }

        /// <summary>
        /// Re-keys every row for the new state. The copy is needed because entries cannot be
        /// re-keyed while the list itself is enumerated.
        /// </summary>
        private void watchList_SelectAllDeleteAll(object sender, EventArgs e)
        {
            bool val = (bool)((ToolStripMenuItem)sender).Tag;

            SortedList<int, WatchEntry>  newWatchEntries = new SortedList<int, WatchEntry>((IDictionary<int ,WatchEntry>)watchEntries);
            watchEntries.Clear();
            stateCheckBoxChanged = true;
            Logger2.Debug((val ? StringTable.StringSlot2151() : StringTable.StringSlot2226()));
            foreach (KeyValuePair<int, WatchEntry> entry in newWatchEntries)
            {
                WatchEntry chk = entry.Value;
                watchListStateChange(ref chk, val);
                // The modulo strips any offset. Example: key 100000012 with val true becomes 12;
                // key 12 with val false becomes 100000012.
                int key = entry.Key % ADR_OFFSET_WATCH;
                key += (val) ? 0:ADR_OFFSET_WATCH; 
                watchEntries.Add(key, chk);
                WatchChangedHandler(chk.parAdr, val);
            }
            watchUpdatePanel();
            stateCheckBoxChanged = false;
        }

        /// <summary>
        /// Checks or unchecks the row and greys out its texts when disabled.
        /// </summary>
        private void watchListStateChange(ref WatchEntry watchEntry, bool enableVal)
        {
            watchEntry.chkBox.Checked = enableVal;
            watchEntry.chkBox.ForeColor = (enableVal == true) ? SystemColors.ControlText : SystemColors.GrayText;
            watchEntry.nameLabel.ForeColor = (enableVal == true) ? SystemColors.ControlText : SystemColors.GrayText;
            watchEntry.valueTextBox.Enabled = enableVal;
            watchEntry.unitLabel.ForeColor = (enableVal == true) ? SystemColors.ControlText : SystemColors.GrayText;
        }

		/// <summary>
		/// Wrapper with the signature MethodInvoker needs for Invoke.
		/// </summary>
		private void StateMachineTick()
		{
			DevicePanelMainStateMachine();
		}

		/// <summary>
		/// One akfMap entry: parameter address (0 for headlines), display name and data type.
		/// </summary>
		public class AkfList
		{
			public string name = StringTable.StringSlot016();
			public int parAdr;
			public DType dataType;
			public AkfList() { }
			public AkfList( int p, string n, DType dt)
			{
				parAdr = p;
				name = n;
				dataType = dt;
			}
		}
		/// <summary>
		/// Value of adr2Idx: param index and which word the awaited reply carries.
		/// </summary>
		public class Adr2IdxList
		{
			public int idx;
			public PD16Protocol.PD16 mode;
			public Adr2IdxList( int i, PD16Protocol.PD16 m)
			{
				idx = i;
				mode = m;
			}
		}
		
		public class CycList
		{
			public bool watch = false;
			public UInt32 setMsk = 0;
			public UInt32 cycMsk = 0;
			public int parMod;
			public int parAdr;
			public int parIdx;
			public PD16Protocol.PD16 parMode;
			/// <summary>
			/// c becomes setMsk; cycMsk starts at 0, so the entry is not polled until a reason is
			/// activated.
			/// </summary>
			public CycList(int a, int i, PD16Protocol.PD16 m, UInt32 c)
			{
				parAdr = a;
				parIdx = i;
				parMode = m;
				setMsk = c;
			}
		}
		
		/// <summary>
		/// One error tab row; digits and akfFlags are kept for the tooltip value.
		/// </summary>
		public class ErrorEntry
		{
			public Label adrLabel = new Label();
			public Label nameLabel = new Label();
			public TextBox valueTextBox = new TextBox();
			public Label unitLabel = new Label();
			public ToolTip toolTip = new ToolTip();
            public int parAdr = 0;
            public UInt32 digits = 0;
            public ushort akfFlags = 0;
		}

		/// <summary>
		/// One watch tab row; its check box Tag holds the parameter position.
		/// </summary>
		public class WatchEntry
		{
			public CheckBox chkBox = new CheckBox();
            public Label nameLabel = new Label();
			public TextBox valueTextBox = new TextBox();
			public Label unitLabel = new Label();
			public ToolTip toolTip = new ToolTip();
            public int parAdr = 0;
            public UInt32 digits = 0;
            public ushort akfFlags = 0;
		}
	}
}
