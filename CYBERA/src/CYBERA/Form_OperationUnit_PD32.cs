/*
 * Runs a window that talks to one PD32 operation unit, chosen by port and bus address, over a
 * shared serial port. The constructor connects the port with OpUnitRxHandler, which files matching
 * frames into RxMsgQueue under syncLock. A background thread calls UpdateThreadData on the UI
 * thread every 10 ms; there the protocol parser drains the queue through GetMessageFromQueue,
 * fills OpUnitData and updates the controls. A UI timer runs TimerFunction, a state machine that
 * detects the unit type and then polls it, sharing timeoutCycl, OperationUnitDetected and
 * unsuccessfulCycReqCount with UpdateThreadData. Control handlers build command bytes from Tag and
 * combo values and send them at once.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
using Localization;

namespace CYBERA
{
	public class Form_OperationUnit_PD32 : Form
	{
		/// <summary>
		/// States of TimerFunction: Idle only delays one tick, Idle_1 sends the type request,
		/// WaitRespKindOfOU waits for an answer or the 500 ms timeout, InCyclicRequests polls, and
		/// CyclicRequestsTimeout returns to Idle_1.
		/// </summary>
		private enum CyclicState
		{
			Idle,
			Idle_1,
			WaitRespKindOfOU,
			InCyclicRequests,
			CyclicRequestsTimeout
		}

		// Light Switch Mode
		public class LightSwitchMode
		{
			/// <summary>
			/// Pairs display text with the light switch mode bits of the command byte; the values
			/// used are 0x00 to 0x20 in steps of 0x08, which is bits 3 to 5.
			/// </summary>
			private string name;
			private byte value;

			public string Name
			{
				get => this.name;
				set => this.name = value;
			}

			public byte Value
			{
				get => this.value;
				set => this.value = value;
			}

			public LightSwitchMode(string n, byte v)
			{
				this.Name = n;
				this.Value = v;
			}
		}

		// Light Switch On/Off Color
		public class LightSwitchColor
		{
			/// <summary>
			/// Pairs display text with the color bits of the light switch command; the values used
			/// are 0x00 and 0x40, both inside the 0xC0 mask.
			/// </summary>
			private string name;
			private byte value;

			public string Name
			{
				get => this.name;
				set => this.name = value;
			}

			public byte Value
			{
				get => this.value;
				set => this.value = value;
			}

			public LightSwitchColor(string n, byte v)
			{
				this.Name = n;
				this.Value = v;
			}
		}

		// Key LED Mode
		public class KeyLedMode
		{
			/// <summary>
			/// Pairs display text with a key LED mode; the values used are 0x00 to 0x40 in steps of
			/// 0x10, above the LED number carried in the Tag.
			/// </summary>
			private string name;
			private byte value;

			public string Name
			{
				get => this.name;
				set => this.name = value;
			}

			public byte Value
			{
				get => this.value;
				set => this.value = value;
			}

			public KeyLedMode(string n, byte v)
			{
				this.Name = n;
				this.Value = v;
			}
		}

		// Serial/Port variables
		public string windowName;
		/// <summary>
		/// OpUnitRxHandler fills this queue on the receive path and GetMessageFromQueue drains it
		/// on the UI thread. Both sides hold syncLock while they touch it.
		/// </summary>
		Queue<MsgData> RxMsgQueue = new Queue<MsgData>();
		/// <summary>
		/// One shared port manager for every window. ConnectPort and ReleasePort are called with
		/// this window's handler, so the registration stays tied to this window.
		/// </summary>
		private ComManager pCom = ComManager.Instance;
		private string comPort;
		/// <summary>
		/// Every request goes to this address, and incoming frames carrying any other address are
		/// dropped in OpUnitRxHandler.
		/// </summary>
		private byte busAddress;
		private string deviceName;
		// Thread variables
		private readonly object syncLock = new object();
		/// <summary>
		/// One protocol object per window. It builds every request and parses every response for
		/// this unit.
		/// </summary>
		private PD32Protocol PD32Prot;
		/// <summary>
		/// Response buffer passed by ref to OU_ParseResponse. Button_ReadTypePlate_Click replaces
		/// it with a new instance before each type plate read.
		/// </summary>
		private PD32Protocol.P32OpUnitData OpUnitData = new PD32Protocol.P32OpUnitData();
		// Message/responses/packet count variables
		private int receivedCount = 0;
		/// <summary>
		/// Each default list is shared as DataSource by several combos. The combos stay independent
		/// because each one gets its own BindingContext in windowOnShown.
		/// </summary>
		private List<LightSwitchMode> listLsmDataSourceDefault = new List<LightSwitchMode>();
		private List<LightSwitchColor> listLscDataSourceDefault = new List<LightSwitchColor>();
		private List<KeyLedMode> listKlmDataSourceDefault = new List<KeyLedMode>();
		// Button variables
		private bool clickedSetLightSwitch = false;
		/// <summary>
		/// Re-entry guard for Control_SetDigOut. While the tag-0 box mirrors its state to the
		/// others, the CheckStateChanged events it raises return early, so one click sends one
		/// command.
		/// </summary>
		private bool clickedSetDigOut = false;
		// Thread variables
		private Thread CommThread;
		/// <summary>
		/// Loop condition of CommThreadFunction. The constructor sets it to true and
		/// windowOnClosing clears it.
		/// </summary>
		private bool CommThreadRunning;
		/// <summary>
		/// Text of the repeat checkbox: START while unchecked, STOP while checked, set by
		/// checkBox_CyclecReqRepeat_CheckedChanged.
		/// </summary>
		private const string CYCLIC_REQUESTS_START = "Start Cyclic Requests";
		private const string CYCLIC_REQUESTS_STOP = "Stop Cyclic Requests";
		// State Machine Variables
		private CyclicState eIdml;
		/// <summary>
		/// Response timeout shared by the state machine and UpdateThreadData. A request sets it to
		/// 500 ms, a parsed response disables it, and TimerFunction treats a running timeout as a
		/// request still waiting for its answer.
		/// </summary>
		private TimeoutClass timeoutCycl = new TimeoutClass();
		/// <summary>
		/// OUT_NONE means no unit type is known. UpdateThreadData sets the type on a valid type
		/// response, and TimerFunction clears it before each new detection.
		/// </summary>
		private PD32Protocol.OperationUnitType OperationUnitDetected = PD32Protocol.OperationUnitType.OUT_NONE;
		/// <summary>
		/// Counts missed cyclic responses in a row; any parsed response sets it back to 0. On the
		/// fourth miss the count is 4, which is more than 3, so polling moves to the timeout state.
		/// </summary>
		private int unsuccessfulCycReqCount = 0;
		/// <summary>
		/// The port is connected before the polling thread exists. The thread is only started in
		/// windowOnShown, after the combos it reads are bound.
		/// </summary>
		public Form_OperationUnit_PD32(string comPort, byte Address, string devName, Action<int, bool> watchChangedHandler = null, PROTOCOL prot = PROTOCOL.PD16)
		{
			// Must run first, because everything below and the handlers wired in it use the
			// designer's controls.
			InitializeComponent();

			this.comPort = comPort;
			this.busAddress = Address;
			this.deviceName = devName;
			// Joins port, address and device name with a separator from the string table. The
			// result also names the thread and is the key for the saved window bounds.
			windowName = string.Join(StringTable.StringSlot133(), this.comPort, this.busAddress, this.deviceName, StringTable.StringSlot1219()); //for logging

			PD32Prot = new PD32Protocol();

			//
			// Serial-Port-Settings
			//
			pCom.ConnectPort(this.comPort, PROTOCOL.PD32, OpUnitRxHandler);
			// Set before the thread object exists, so the loop condition already holds when
			// windowOnShown calls Start.
			CommThreadRunning = true;
			// Background thread, so it cannot keep the process alive if closing does not stop it.
			CommThread = new Thread(CommThreadFunction)
			{
				Name = windowName,
				IsBackground = true
			};

		}

		/// <summary>
		/// Runs once, when the form is first shown. It restores the saved bounds, sets the title,
		/// binds every combo and wires the command handlers. Only after that does it start the
		/// thread, so no response or command touches an unbound combo.
		/// </summary>
		private void windowOnShown(object sender, EventArgs e)
		{
			FormWindowState returnedWindowState;
			// Rectangle.Empty means no bounds were saved for this windowName, so the designer's
			// CenterParent start position stays in force.
			Rectangle r = Settings.Bounds(WndType.Device, windowName, out returnedWindowState);
			if (r != Rectangle.Empty)
			{
				StartPosition = FormStartPosition.Manual;
				DesktopBounds = r;
			}
			// The title is the port, address and device name, joined by fixed texts from the
			// string table.
			Text = StringTable.StringSlot537() + this.comPort
				+ StringTable.StringSlot172() + this.busAddress.ToString()
				+ StringTable.StringSlot188() + this.deviceName + StringTable.StringSlot1220();
			App.Logger2.Info(StringTable.StringSlot1221() + Text);

			// Fill value labels with default text
			Label_OpUnitTypeResponse.Text = StringTable.StringSlot624();
			Label_SerialNumberResponse.Text = StringTable.StringSlot624();
			Label_HardwareVersionResponse.Text = StringTable.StringSlot624();
			Label_FirmwareVersionResponse.Text = StringTable.StringSlot624();
			Label_BootloaderVersionResponse.Text = StringTable.StringSlot624();
			Label_DateCheckResponse.Text = StringTable.StringSlot624();
			Label_TimeCheckResponse.Text = StringTable.StringSlot624();

			// Light Switch
			listLsmDataSourceDefault.Add(new LightSwitchMode(StringTable.StringSlot1222(), 0x00));
			// List order fixes the index-to-value mapping: index 0 is 0x00, index 2 is 0x10. So
			// SelectedIndex = 0 below selects the zero mode.
			listLsmDataSourceDefault.Add(new LightSwitchMode(StringTable.StringSlot1223(), 0x08));
			listLsmDataSourceDefault.Add(new LightSwitchMode(StringTable.StringSlot1224(), 0x10));
			listLsmDataSourceDefault.Add(new LightSwitchMode(StringTable.StringSlot1225(), 0x18));
			listLsmDataSourceDefault.Add(new LightSwitchMode(StringTable.StringSlot1226(), 0x20));
			// Colors: index 0 is 0x00 and index 1 is 0x40.
			listLscDataSourceDefault.Add(new LightSwitchColor(StringTable.StringSlot1227(), 0x00));
			listLscDataSourceDefault.Add(new LightSwitchColor(StringTable.StringSlot1228(), 0x40));

			// Light Switch on
			comboBox_LSM_LsOn.BindingContext = new BindingContext();
			// Without its own BindingContext, every combo sharing this list would share one
			// CurrencyManager, and selecting in one combo would move all of them.
			comboBox_LSM_LsOn.DataSource = this.listLsmDataSourceDefault;
			comboBox_LSM_LsOn.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LsOn.ValueMember = StringTable.StringSlot712();
			// The Tag is set before the handler is attached, and the handler is attached after
			// SelectedIndex = 0, so filling the combos sends no commands.
			comboBox_LSM_LsOn.Tag = (byte)0x01;
			comboBox_LSM_LsOn.SelectedIndex = 0;
			comboBox_LSM_LsOn.SelectedIndexChanged += Control_SetLightSwitch;
			// Light Off Color
			comboBox_LSM_LOC.BindingContext = new BindingContext();
			comboBox_LSM_LOC.DataSource = listLscDataSourceDefault;
			comboBox_LSM_LOC.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LOC.ValueMember = StringTable.StringSlot712();
			// Same Tag 0x01 as comboBox_LSM_LsOn. A change in either combo builds the COB command
			// from both.
			comboBox_LSM_LOC.Tag = (byte)0x01;
			comboBox_LSM_LOC.SelectedIndex = 0;
			comboBox_LSM_LOC.SelectedIndexChanged += Control_SetLightSwitch;
			// Light Switch mode of the ECOB page
			comboBox_ECOB_LsMode.BindingContext = new BindingContext();
			comboBox_ECOB_LsMode.DataSource = listLsmDataSourceDefault;
			comboBox_ECOB_LsMode.DisplayMember = StringTable.StringSlot711();
			comboBox_ECOB_LsMode.ValueMember = StringTable.StringSlot712();
			// Tag 0x02 marks the ECOB pair. Control_SetLightSwitch reads comboBox_ECOB_LsMode and
			// comboBox_ECOB_LsColor for it.
			comboBox_ECOB_LsMode.Tag = (byte)0x02;
			comboBox_ECOB_LsMode.SelectedIndex = 0;
			comboBox_ECOB_LsMode.SelectedIndexChanged += Control_SetLightSwitch;
			// Light Switch color of the ECOB page
			comboBox_ECOB_LsColor.BindingContext = new BindingContext();
			comboBox_ECOB_LsColor.DataSource = listLscDataSourceDefault;
			comboBox_ECOB_LsColor.DisplayMember = StringTable.StringSlot711();
			comboBox_ECOB_LsColor.ValueMember = StringTable.StringSlot712();
			comboBox_ECOB_LsColor.Tag = (byte)0x02;
			comboBox_ECOB_LsColor.SelectedIndex = 0;
			comboBox_ECOB_LsColor.SelectedIndexChanged += Control_SetLightSwitch;
			// Light Switch Power OnOff
			comboBox_CYC_LightSwMPwrOn.BindingContext = new BindingContext();
			comboBox_CYC_LightSwMPwrOn.DataSource = listLsmDataSourceDefault;
			comboBox_CYC_LightSwMPwrOn.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LightSwMPwrOn.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LightSwMPwrOn.Tag = (byte)0x02;
			// No command handler is attached here. The designer wires this combo's
			// SelectedIndexChanged to Button_GetOutCyclicData_Click, so changing it only resets
			// the write-status label.
			comboBox_CYC_LightSwMPwrOn.SelectedIndex = 0;
			// Light Switch Power On Color
			comboBox_CYC_LigthSwPwrOnCol.BindingContext = new BindingContext();
			comboBox_CYC_LigthSwPwrOnCol.DataSource = listLscDataSourceDefault;
			comboBox_CYC_LigthSwPwrOnCol.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthSwPwrOnCol.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthSwPwrOnCol.Tag = (byte)0x02;
			// The power-on color combo is likewise wired only to the label reset in the designer.
			comboBox_CYC_LigthSwPwrOnCol.SelectedIndex = 0;

			// Key LED mode
			listKlmDataSourceDefault.Add(new KeyLedMode(StringTable.StringSlot1222(), 0x00));
			// Key LED modes: index n holds n × 0x10, so index 4 is 0x40.
			listKlmDataSourceDefault.Add(new KeyLedMode(StringTable.StringSlot1223(), 0x10));
			listKlmDataSourceDefault.Add(new KeyLedMode(StringTable.StringSlot1224(), 0x20));
			listKlmDataSourceDefault.Add(new KeyLedMode(StringTable.StringSlot1225(), 0x30));
			listKlmDataSourceDefault.Add(new KeyLedMode(StringTable.StringSlot1226(), 0x40));
			comboBox_LSM_LEDAll.BindingContext = new BindingContext();
			comboBox_LSM_LEDAll.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDAll.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDAll.ValueMember = StringTable.StringSlot712();
			// The all-LEDs combo gets its handler only after SelectedIndex = 0, so filling it
			// sends no command.
			comboBox_LSM_LEDAll.SelectedIndex = 0;
			comboBox_LSM_LEDAll.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedPwrOn.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedPwrOn.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedPwrOn.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedPwrOn.ValueMember = StringTable.StringSlot712();
			// The power-on key LED combo gets no Control_SetRingLed handler. It feeds
			// button_SetPowerOnValue_Click, and its designer handler only resets the write-status
			// label.
			comboBox_CYC_LigthLedPwrOn.SelectedIndex = 0;
			comboBox_LSM_LEDL.BindingContext = new BindingContext();
			comboBox_LSM_LEDL.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDL.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDL.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LEDL.SelectedIndex = 0;
			// Per-LED combos follow the same order: bind, select index 0, then attach
			// Control_SetRingLed.
			comboBox_LSM_LEDL.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedL.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedL.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedL.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedL.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLedL.SelectedIndex = 0;
			// The CYC column is also wired to Control_SetRingLed, so a change there sends a key
			// LED command with that combo's own Tag.
			comboBox_CYC_LigthLedL.SelectedIndexChanged += Control_SetRingLed;
			comboBox_LSM_LEDU.BindingContext = new BindingContext();
			comboBox_LSM_LEDU.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDU.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDU.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LEDU.SelectedIndex = 0;
			comboBox_LSM_LEDU.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedU.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedU.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedU.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedU.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLedU.SelectedIndex = 0;
			comboBox_CYC_LigthLedU.SelectedIndexChanged += Control_SetRingLed;
			comboBox_LSM_LEDR.BindingContext = new BindingContext();
			comboBox_LSM_LEDR.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDR.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDR.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LEDR.SelectedIndex = 0;
			comboBox_LSM_LEDR.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedR.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedR.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedR.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedR.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLedR.SelectedIndex = 0;
			comboBox_CYC_LigthLedR.SelectedIndexChanged += Control_SetRingLed;
			comboBox_LSM_LEDM.BindingContext = new BindingContext();
			comboBox_LSM_LEDM.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDM.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDM.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LEDM.SelectedIndex = 0;
			comboBox_LSM_LEDM.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedM.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedM.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedM.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedM.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLedM.SelectedIndex = 0;
			comboBox_CYC_LigthLedM.SelectedIndexChanged += Control_SetRingLed;
			comboBox_LSM_LEDO.BindingContext = new BindingContext();
			comboBox_LSM_LEDO.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LEDO.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LEDO.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LEDO.SelectedIndex = 0;
			comboBox_LSM_LEDO.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLedO.BindingContext = new BindingContext();
			comboBox_CYC_LigthLedO.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLedO.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLedO.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLedO.SelectedIndex = 0;
			comboBox_CYC_LigthLedO.SelectedIndexChanged += Control_SetRingLed;
			comboBox_LSM_LED6.BindingContext = new BindingContext();
			comboBox_LSM_LED6.DataSource = listKlmDataSourceDefault;
			comboBox_LSM_LED6.DisplayMember = StringTable.StringSlot711();
			comboBox_LSM_LED6.ValueMember = StringTable.StringSlot712();
			comboBox_LSM_LED6.SelectedIndex = 0;
			comboBox_LSM_LED6.SelectedIndexChanged += Control_SetRingLed;
			comboBox_CYC_LigthLed6.BindingContext = new BindingContext();
			comboBox_CYC_LigthLed6.DataSource = listKlmDataSourceDefault;
			comboBox_CYC_LigthLed6.DisplayMember = StringTable.StringSlot711();
			comboBox_CYC_LigthLed6.ValueMember = StringTable.StringSlot712();
			comboBox_CYC_LigthLed6.SelectedIndex = 0;
			// That completes six LED pairs, all mirrored by the all-LEDs combo in
			// Control_SetRingLed.
			comboBox_CYC_LigthLed6.SelectedIndexChanged += Control_SetRingLed;

			// Hook Up eventhandler for CheckStateChanged of digital outputs
			checkBox_SetDigOut1.CheckStateChanged += Control_SetDigOut;
			// The boxes start unchecked and are wired only now, so showing the form sends no
			// digital output command.
			checkBox_SetDigOut4.CheckStateChanged += Control_SetDigOut;
			checkBox_SetDigOut3.CheckStateChanged += Control_SetDigOut;
			checkBox_SetDigOut2.CheckStateChanged += Control_SetDigOut;
			checkBox_CYC_DO4.CheckStateChanged += Control_SetDigOut;

			// Timer
			timerCycl.Enabled = true;
			// The timer interval follows the numeric control (20 to 2000 ms, default 100).
			// DataUpdateInterval keeps it in sync on changes.
			timerCycl.Interval = (int)numericUpDown_CyclReqInterval.Value;
			// Hide some controls if UserLevel is lower than High
			Btn_CLcdOUSetDefaultValues.Visible = Settings.UserLevel >= Settings.UserLevels.High;
			// Both buttons stay in the layout but are hidden below user level High. Their clicks
			// send the time and the date.
			Btn_StartStopCyclicRequests.Visible = Settings.UserLevel >= Settings.UserLevels.High;
			// Checkbox repeating OU Request
			checkBox_CyclecReqRepeat.Text = CYCLIC_REQUESTS_START;
			// Setting Checked to true fires checkBox_CyclecReqRepeat_CheckedChanged, which
			// replaces the START text just assigned with STOP. So polling starts enabled, and the
			// button offers to stop it.
			checkBox_CyclecReqRepeat.Checked = true;
			checkBox_CyclecReqRepeat.Visible = Settings.UserLevel >= Settings.UserLevels.High;
			// label_CycleTimeoutCounter is a Button. Its click sends a manual type request through
			// Button_GetOuTypeClick.
			label_CycleTimeoutCounter.Visible = Settings.UserLevel >= Settings.UserLevels.High;

			// Runs before the thread starts so the power-on page shows defaults on first display.
			SetDefaultParaPowerOnMode();
			// Start Rs232 thread
			CommThread.Start();
		}
		//#####################################################################################
		public string WindowName()
		{
			return windowName;
		}

		private void windowOnClosing(object sender, FormClosingEventArgs e)
		{
			// Clearing the flag ends the polling loop within about 10 ms. The port is released
			// under this window's handler, so other windows on the same port keep theirs.
			CommThreadRunning = false;
			// ReleasePort is given the same handler delegate as ConnectPort, so the manager can
			// drop this window's registration.
			pCom.ReleasePort(this.comPort, OpUnitRxHandler);
			//
			Settings.Bounds(WndType.Device, windowName, DesktopBounds, WindowState);
			App.Logger2.Info(StringTable.StringSlot1230() + Text);
		}

		/// <summary>
		/// Loads the PowerOnMode defaults into the power-on page controls. Each FindIndex returns
		/// -1 when a default value is not in its list, and a SelectedIndex of -1 clears the
		/// selection.
		/// </summary>
		private void SetDefaultParaPowerOnMode()
		{
			PD32Protocol.PowerOnMode powMode = new PD32Protocol.PowerOnMode();
			// SetDefault fills the fields that the combos, checkbox and text boxes below are
			// matched against.
			powMode.SetDefault();
			// Light Switch
			this.comboBox_CYC_LightSwMPwrOn.SelectedIndex = this.listLsmDataSourceDefault.FindIndex(i => i.Value == (powMode.lightSwitchMode & 0x38)); // Mask bit 5,4,3
			// Example: a lightSwitchMode of 0x50 gives 0x50 & 0x38 = 0x10, so the mode combo
			// selects index 2, and 0x50 & 0xC0 = 0x40, so the color combo selects index 1.
			this.comboBox_CYC_LigthSwPwrOnCol.SelectedIndex = this.listLscDataSourceDefault.FindIndex(i => i.Value == (powMode.lightSwitchMode & 0xC0)); // Mask bit 7,6
			// Key LEDs
			this.comboBox_CYC_LigthLedPwrOn.SelectedIndex = this.listKlmDataSourceDefault.FindIndex(i => i.Value == powMode.keyLedMode);
			// Lcd backlight
			this.checkBox_CPM_TurnOnLightNow.Checked = (powMode.lcdBacklight != 0);
			// Display Text
			this.textBox_CPM_Line1.Text = powMode.lcdLine1;
			this.textBox_CPM_Line2.Text = powMode.lcdLine2;
			// Setting the combos and text boxes above fires their change handlers, which reset
			// this label too. The label is set last so it ends with the defaults text.
			this.label_IsEpromWrited.Text = StringTable.StringSlot016();
		}

		/// <summary>
		/// Timer-driven state machine: detect the unit type, then poll it cyclically. Idle waits
		/// one extra tick before the first detection request.
		/// </summary>
		private void TimerFunction(object sender, EventArgs e)
		{
			// Runs on the UI thread at timerCycl.Interval, so the state advances at most once per
			// tick. At the default 100 ms, the 500 ms timeout spans about five ticks.
			switch (eIdml)
			{
				case CyclicState.Idle:
					eIdml = CyclicState.Idle_1;
					break;

				case CyclicState.Idle_1:
					// Clears the detected type before asking again, so a stale type from an
					// earlier unit is never shown while waiting.
					OperationUnitDetected = PD32Protocol.OperationUnitType.OUT_NONE;
					// Shows the OUT_NONE text while the new answer is pending.
					Label_OpUnitType.Text = this.PD32Prot.OpUnitType2String[this.OperationUnitDetected];
					// Request for kind of operation unit
					this.PD32Prot.OU_RequestOpUnitType(this.comPort, this.busAddress);
					// Both the type request and each cyclic request allow 500 ms for an answer,
					// independent of the timer interval.
					timeoutCycl.Set(500);
					eIdml = CyclicState.WaitRespKindOfOU;
					break;

				case CyclicState.WaitRespKindOfOU:
					// Response/Timeout for kind of operation unit request
					if (this.OperationUnitDetected != PD32Protocol.OperationUnitType.OUT_NONE)
					{
						// Only an ECOB detection sends the default LCD text. It is sent again each
						// time detection restarts and finds an ECOB.
						if (this.OperationUnitDetected == PD32Protocol.OperationUnitType.OUT_ECOB)
						{
							// Request Default values for LCD Display
							this.SetDefaultParaLcd();
						}
						eIdml = CyclicState.InCyclicRequests;
					}
					// This check runs after the detection branch in the same tick. If the timeout
					// reports over here, CyclicRequestsTimeout replaces InCyclicRequests.
					if (timeoutCycl.TimeOver(true))
					{
						// The next tick goes to Idle_1, which clears the type and sends a new type
						// request.
						eIdml = CyclicState.CyclicRequestsTimeout;
					}
					break;

				case CyclicState.InCyclicRequests:
					// Goes back to waiting without sending a new type request. The timeout set by
					// the last request still decides when detection restarts.
					if (this.OperationUnitDetected == PD32Protocol.OperationUnitType.OUT_NONE)
					{
						// Start waiting for opu-type response
						eIdml = CyclicState.WaitRespKindOfOU;
					}
					else
					{
						// Wait for cyclic response
						if (timeoutCycl.IsRunning())
						{
							if (timeoutCycl.TimeOver(true))
							{
								// Logs each missed cyclic response. Misses 1 to 3 stay in this
								// state, and only a parsed response in UpdateThreadData sets the
								// count back to zero.
								App.Logger2.Info(StringTable.StringSlot1231());
								// if (there are three unsuccessful requests after the other)
								if (++unsuccessfulCycReqCount > 3)
								{
									// if yes, skip to timeout state.
									eIdml = CyclicState.CyclicRequestsTimeout;
								}
							}
						}
						else
						{
							// With repeat unchecked no request is sent and the timeout stays
							// stopped, so polling pauses without counting misses.
							if (checkBox_CyclecReqRepeat.Checked)
							{
								// Each cyclic request gets its own 500 ms window. A response
								// within it disables the timeout, so the next tick sends the next
								// request.
								this.PD32Prot.OU_CyclicRequest(this.comPort, this.busAddress);
								timeoutCycl.Set(500);
							}
						}
					}
					break;

				case CyclicState.CyclicRequestsTimeout:
					// A timeout always restarts from type detection, which also resets the shown
					// unit type.
					eIdml = CyclicState.Idle_1;
					break;
			}

		}

		/// <summary>
		/// COB removes the ECOB page and ECOB removes the COB page. Any other type removes nothing.
		/// </summary>
		private void HideOpUnitTabPages(PD32Protocol.OperationUnitType type)
		{
			switch (type)
			{
				case PD32Protocol.OperationUnitType.OUT_COB:
					this.tabControl_Main.TabPages.Remove(tabPage_ECOB);
					break;

				case PD32Protocol.OperationUnitType.OUT_ECOB:
					this.tabControl_Main.TabPages.Remove(tabPage_COB);
					break;
			}
		}

		/// <summary>
		/// Key status byte: bit0 On/Off, bit1 ESC, bit2 Enter, bits 4-5 lights state, bit6 dialog
		/// lock. For example 0x25 lights On/Off, Enter and the 0x20 lights state.
		/// </summary>
		private void ProcessKeyStatus(byte status)
		{
			this.Btn_OnOff.BackColor = (status & 1) == 1 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_ESC.BackColor = (status & 2) == 2 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_Enter.BackColor = (status & 4) == 4 ? Color.LimeGreen : SystemColors.Control;
			// Bits 4 and 5 form one two-bit field. 0x00 is the default case, 0x30 means both bits
			// set.
			switch (status & 0x30)
			{
				case 0x20:
					this.Btn_Lights.BackColor = Color.LimeGreen;
					this.label_Lights.Text = StringTable.StringSlot1233();
					break;

				case 0x10:
					this.Btn_Lights.BackColor = Color.GreenYellow;
					this.label_Lights.Text = StringTable.StringSlot1234();
					break;

				case 0x30:
					this.Btn_Lights.BackColor = Color.Red;
					this.label_Lights.Text = StringTable.StringSlot1232();
					break;

				default:
					this.Btn_Lights.BackColor = SystemColors.Control;
					this.label_Lights.Text = StringTable.StringSlot1235();
					break;
			}
			// Bits 3 and 7 drive no indicator. Every button is rewritten on each call, so a
			// cleared bit restores SystemColors.Control.
			this.Btn_DiaLock.BackColor = (status & 0x40) == 0x40 ? Color.LimeGreen : SystemColors.Control;
		}

		/// <summary>
		/// Each of the lowest 22 bits drives one indicator. For example 0x00000081 lights DIM1 and
		/// the clock indicator.
		/// </summary>
		private void ProcessDigInStatus(uint status)
		{
			// Each line masks one bit and compares it with the same mask, giving LimeGreen when
			// the bit is set.
			this.Btn_DIM1.BackColor = (status & 0x00000001) == 0x00000001 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM2.BackColor = (status & 0x00000002) == 0x00000002 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM3.BackColor = (status & 0x00000004) == 0x00000004 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM4.BackColor = (status & 0x00000008) == 0x00000008 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM5.BackColor = (status & 0x00000010) == 0x00000010 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM6.BackColor = (status & 0x00000020) == 0x00000020 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_DIM7.BackColor = (status & 0x00000040) == 0x00000040 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_EcobIndClock.BackColor = (status & 0x00000080) == 0x00000080 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_EcobIndCourt.BackColor = (status & 0x00000100) == 0x00000100 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_EcobIndCoin.BackColor = (status & 0x00000200) == 0x00000200 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_CLI4.BackColor = (status & 0x00000400) == 0x00000400 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_CLI3.BackColor = (status & 0x00000800) == 0x00000800 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_CLI2.BackColor = (status & 0x00001000) == 0x00001000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_CLI1.BackColor = (status & 0x00002000) == 0x00002000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_CLI0.BackColor = (status & 0x00004000) == 0x00004000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_COI3.BackColor = (status & 0x00008000) == 0x00008000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_COI2.BackColor = (status & 0x00010000) == 0x00010000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_COI1.BackColor = (status & 0x00020000) == 0x00020000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_COI0.BackColor = (status & 0x00040000) == 0x00040000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_StartNew.BackColor = (status & 0x00080000) == 0x00080000 ? Color.LimeGreen : SystemColors.Control;
			this.Btn_StartSys.BackColor = (status & 0x00100000) == 0x00100000 ? Color.LimeGreen : SystemColors.Control;
			// 0x00200000 is bit 21, the highest bit tested. Higher bits of the status are ignored.
			this.Btn_PowOn.BackColor = (status & 0x00200000) == 0x00200000 ? Color.LimeGreen : SystemColors.Control;
		}

		private void CommThreadFunction()
		{
			// Logs the thread start with its name, which is windowName, and its managed id.
			App.Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
			while (CommThreadRunning == true)
			{
				try
				{
					// Runs UpdateThreadData on the UI thread every 10 ms, so all response handling
					// and control updates happen there. Exceptions, including those thrown when
					// the form handle is gone during closing, are swallowed so the loop keeps
					// polling until CommThreadRunning is cleared.
					this.Invoke(new MethodInvoker(this.UpdateThreadData));
				}
				catch { }
				// Invoke is synchronous, so each pass waits until UpdateThreadData has finished on
				// the UI thread and then sleeps 10 ms.
				Thread.Sleep(10);
			}
			// Logs the exit once CommThreadRunning has been cleared.
			App.Logger2.Verbose(string.Format(StringTable.StringSlot1236(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
		}

		private void UpdateThreadData()
		{
			// The parser pulls queued messages through the GetMessageFromQueue(string) adapter and
			// writes the parsed fields into OpUnitData by ref.
			int ret = this.PD32Prot.OU_ParseResponse(this.comPort, this.busAddress, ref this.OpUnitData, GetMessageFromQueue);
			// Only a return of 1 counts as a parsed response. Any other value leaves the retry
			// counter and the pending timeout untouched.
			if (ret == 1)
			{
				// Any parsed response, of whatever type, resets the missed-response count used by
				// the cyclic state machine.
				unsuccessfulCycReqCount = 0;
				// requestType tells which request the parsed response answers, and so which
				// controls to update.
				switch (this.OpUnitData.requestType)
				{
					case PD32Protocol.RequestType.RT_KindOfOperationUnit:
						// Unknown unit codes are ignored, so OperationUnitDetected stays OUT_NONE
						// and the state machine keeps retrying detection.
						if (this.PD32Prot.OpUnitType2String.ContainsKey(this.OpUnitData.opUnit))
						{
							// Found a valid OperationUnitType
							this.OperationUnitDetected = this.OpUnitData.opUnit;
							this.Label_OpUnitType.Text = this.PD32Prot.OpUnitType2String[this.OperationUnitDetected];
							// Removes the tab page of the other unit kind. Removal is permanent
							// for this window, so a later detection of the other kind cannot
							// restore it.
							this.HideOpUnitTabPages(this.OperationUnitDetected);
						}
						break;

					case PD32Protocol.RequestType.RT_CyclicRequest:
						switch (this.OpUnitData.opUnit)
						{
							case PD32Protocol.OperationUnitType.OUT_COB:
								// The designer sets no bounds on this progress bar, so its range
								// is 0 to 100. A potiValue outside that range throws, and the rest
								// of this call, including timeoutCycl.Disable, is skipped inside
								// the thread's catch.
								this.ProgressBar_CyclicCOB_DataValue.Value = this.OpUnitData.cycCob.potiValue;
								this.Label_CyclicCOB_DataPoti.Text = string.Format(StringTable.StringSlot1237(), this.OpUnitData.cycCob.potiValue);
								this.ProcessKeyStatus(this.OpUnitData.cycCob.keyCode);
								break;

							case PD32Protocol.OperationUnitType.OUT_ECOB:
								// For ECOB, the cyclic keyCode is the 32-bit digital input status.
								this.ProcessDigInStatus(this.OpUnitData.cycEcob.keyCode);
								break;
						}
						break;

					case PD32Protocol.RequestType.RT_ReadDigitalTypePlate:
						// DTPF_All fills every label. A single-field response fills only its own
						// label, reading a fixed index of dtpfData (1 to 7).
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_ComponentType)
						{
							// dtpfData[1] is cast to the unit type enum. Known values show their
							// dictionary text; any other value shows a fixed prefix and the raw
							// number.
							if (this.PD32Prot.OpUnitType2String.ContainsKey((PD32Protocol.OperationUnitType)this.OpUnitData.dtpfData[1]))
							{
								this.Label_OpUnitTypeResponse.Text = this.PD32Prot.OpUnitType2String[(PD32Protocol.OperationUnitType)this.OpUnitData.dtpfData[1]];
							}
							else
							{
								// Unknown OU
								this.Label_OpUnitTypeResponse.Text = StringTable.StringSlot1238() + this.OpUnitData.dtpfData[1].ToString();
							}
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_ComponentSerial)
						{
							this.Label_SerialNumberResponse.Text = this.OpUnitData.dtpfData[2].ToString();
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_HardwareVersion)
						{
							this.Label_HardwareVersionResponse.Text = this.OpUnitData.dtpfData[3].ToString();
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_FirmwareVersion)
						{
							this.Label_FirmwareVersionResponse.Text = this.OpUnitData.dtpfData[4].ToString();
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_BootloaderVersion)
						{
							this.Label_BootloaderVersionResponse.Text = this.OpUnitData.dtpfData[5].ToString();
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_CheckDate)
						{
							this.Label_DateCheckResponse.Text = this.OpUnitData.dtpfData[6].ToString();
						}
						if (this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_All || this.OpUnitData.dtpfTypeResponse == PD32Protocol.DigitalTypePlateField.DTPF_CheckTime)
						{
							this.Label_TimeCheckResponse.Text = this.OpUnitData.dtpfData[7].ToString();
						}
						break;

					case PD32Protocol.RequestType.RT_SetPowerOnData:
						App.Logger2.Debug(StringTable.StringSlot1239());
						// The label shows a fixed prefix plus one of two texts, chosen by the
						// unit's setValid flag.
						label_IsEpromWrited.Text = StringTable.StringSlot1240() + (this.OpUnitData.powerOnMode.setValid ? StringTable.StringSlot1242() : StringTable.StringSlot1241());
						break;
				}
				// Disabling the timeout marks the outstanding request as answered, so the next
				// InCyclicRequests tick sends a new cyclic request instead of counting a miss.
				this.timeoutCycl.Disable();
			}
		}
		//######################################################################################################
		public void OpUnitRxHandler(string comPort, MsgData msgData)
		{
			// Runs on the port manager's receive path, so the queue is shared with
			// GetMessageFromQueue and both sides take syncLock.
			lock (syncLock)
			{
				// Frames for any other port name are dropped before the address and service test.
				// In that test, service 0x3A passes because 0x3A & 0x0F = 0x0A, while 0x3B does
				// not.
				if (comPort == this.comPort)
				{
					// Only frames for this window's bus address whose low service nibble is 0x0A
					// are queued. Everything else on the shared port is dropped here.
					if (msgData.pd32.busAdr == this.busAddress && (msgData.pd32.service & 0x0F) == 0x0A)
					{
						// Put message into receive Queue
						RxMsgQueue.Enqueue(msgData);
					}
				}
			}
		}

		/// <summary>
		/// Adapter matching the parser's delegate. The port argument is not used, because the queue
		/// already holds only this window's port.
		/// </summary>
		private MsgData GetMessageFromQueue(string port)
		{
			return GetMessageFromQueue();
		}

		/// <summary>
		/// Called from the protocol parser on the UI thread. It returns null when the queue is
		/// empty, and receivedCount counts only the messages taken.
		/// </summary>
		private MsgData GetMessageFromQueue()
		{
			lock (syncLock)
			{
				if (this.RxMsgQueue.Count > 0)
				{
					receivedCount++;
					return RxMsgQueue.Dequeue();
				}
				return null;
			}
		}

		private void Button_ReadTypePlate_Click(object sender, EventArgs e)
		{
			Button senderBtn = (Button)sender;
			//
			Label_OpUnitTypeResponse.Text = StringTable.StringSlot624();
			Label_SerialNumberResponse.Text = StringTable.StringSlot624();
			Label_HardwareVersionResponse.Text = StringTable.StringSlot624();
			Label_FirmwareVersionResponse.Text = StringTable.StringSlot624();
			Label_BootloaderVersionResponse.Text = StringTable.StringSlot624();
			Label_DateCheckResponse.Text = StringTable.StringSlot624();
			Label_TimeCheckResponse.Text = StringTable.StringSlot624();
			// The response buffer is replaced before the request, so fields left from an earlier
			// reply are not shown for this one.
			this.OpUnitData = new PD32Protocol.P32OpUnitData();
			// Each type plate button's Tag is converted to int and cast to DigitalTypePlateField,
			// so the Tag alone picks which field is requested.
			this.PD32Prot.OU_RequestDigTypePlateField(this.comPort, this.busAddress, (PD32Protocol.DigitalTypePlateField)Convert.ToInt32(senderBtn.Tag));
		}

		/// <summary>
		/// Tag picks the command target: 0x01 for the COB pair, 0x02 for the ECOB pair. The low
		/// bits stay as the target and the mode and color bits are ORed in. For example 0x01 | 0x10
		/// | 0x40 = 0x51.
		/// </summary>
		private void Control_SetLightSwitch(Object sender, EventArgs e)
		{
			ComboBox senderBtn = (ComboBox)sender;
			byte tag = Convert.ToByte(senderBtn.Tag);
			//
			switch (tag)
			{
				case 0x01: // Bit usage for command: bit 5, 4, 3 is set by comboBox_LSM_LsOn.SelectedIndex and bit 7, 6 set by comboBox_LSM_LOC.SelectedIndex
					// Both combos of the pair are read, whichever one fired, so the command always
					// carries the current mode and color together.
					tag |= (byte)this.comboBox_LSM_LsOn.SelectedValue;
					tag |= (byte)this.comboBox_LSM_LOC.SelectedValue;
					break;

				case 0x02: // Bit usage for command: bit 5, 4, 3 is set by comboBox_ECOB_LsMode.SelectedIndex and bit 7, 6 is set by comboBox_ECOB_LsColor.SelectedIndex
					tag |= (byte)this.comboBox_ECOB_LsMode.SelectedValue;
					tag |= (byte)this.comboBox_ECOB_LsColor.SelectedValue;
					break;

				default:
					// The power-on combos also carry tag 0x02 but are not wired to this handler.
					// Any other tag sends nothing.
					return;
			}
			// The byte sent holds the target from the Tag together with the mode and color bits.
			this.PD32Prot.OU_SetLightSwitch(this.comPort, this.busAddress, tag);
		}

		private void DataUpdateInterval(Object sender, EventArgs e)
		{
			// Timer.Interval must be greater than zero. The numeric control's minimum of 20
			// guarantees that.
			timerCycl.Interval = (int)numericUpDown_CyclReqInterval.Value;
		}

		/// <summary>
		/// Formats the current time with a format string from the string table and sends it as one
		/// decimal number. Convert.ToUInt32 throws if the formatted text is not all digits.
		/// </summary>
		private void Button_SetTimeClick(Object sender, EventArgs e)
		{
			// Data[0] Hour, Data[1] Minute, Data[2] Seconds;
			string time = DateTime.Now.ToString(StringTable.StringSlot1243());
			// Wired to Btn_CLcdOUSetDefaultValues in the designer. The date handler makes the same
			// call with 0x07 in place of 0x06.
			this.PD32Prot.SendWriteParaValue(this.comPort, this.busAddress, (byte)0x0A, (byte)0x06, Convert.ToUInt32(time));
		}


		/// <summary>
		/// Wired to Btn_StartStopCyclicRequests in the designer. As with the time, Convert.ToUInt32
		/// throws unless the formatted date is made only of digits.
		/// </summary>
		private void Button_SetDateClick(Object sender, EventArgs e)
		{
			// Data[0] is Year, Data[1] is Month, Data[2] is Day;
			string date = DateTime.Now.ToString(StringTable.StringSlot1244());
			this.PD32Prot.SendWriteParaValue(this.comPort, this.busAddress, (byte)0x0A, (byte)0x07, Convert.ToUInt32(date));
		}

		/// <summary>
		/// Per-LED combos carry their LED number in Tag, and the all-LEDs combo uses tag 0. The
		/// mode values 0x00 to 0x40 sit in the upper bits above the LED number.
		/// </summary>
		private void Control_SetRingLed(Object sender, EventArgs e)
		{
			ComboBox senderBtn = (ComboBox)sender;
			byte tag = Convert.ToByte(senderBtn.Tag);
			//
			if (clickedSetLightSwitch) return;

			// Fill in the other comboBoxes
			if (tag == 0x00)
			{
				// Setting the flag before mirroring makes the twelve SelectedIndexChanged events
				// raised below return at the guard. Only the one command of the all-LEDs combo
				// goes out.
				clickedSetLightSwitch = true;
				comboBox_LSM_LEDL.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLedL.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_LSM_LEDU.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLedU.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_LSM_LEDR.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLedR.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_LSM_LEDM.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLedM.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_LSM_LEDO.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLedO.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_LSM_LED6.SelectedIndex = senderBtn.SelectedIndex;
				comboBox_CYC_LigthLed6.SelectedIndex = senderBtn.SelectedIndex;
			}
			// Example: a per-LED Tag of 3 with mode 0x20 gives 0x23. Tag 0 with mode 0x40 gives
			// 0x40.
			tag |= (byte)senderBtn.SelectedValue;

			this.PD32Prot.OU_SetKeyLed(this.comPort, this.busAddress, tag);
			// The flag is cleared only after the send. An exception in the send would leave it set
			// and block every later LED change.
			clickedSetLightSwitch = false;
		}

		/// <summary>
		/// Same pattern as the key LEDs: tag 0 mirrors the state to the other outputs under the
		/// re-entry flag, then one command goes out. Bit 4 (0x10) carries on/off.
		/// </summary>
		private void Control_SetDigOut(Object sender, EventArgs e)
		{
			CheckBox senderBtn = (CheckBox)sender;
			byte tag = Convert.ToByte(senderBtn.Tag);
			if (clickedSetDigOut) return;

			if (tag == 0x00)
			{
				// Mirrors the state to four other boxes. Their CheckStateChanged events hit the
				// guard and return, so only this box sends.
				clickedSetDigOut = true;
				checkBox_SetDigOut4.Checked = senderBtn.Checked;
				checkBox_SetDigOut3.Checked = senderBtn.Checked;
				checkBox_SetDigOut2.Checked = senderBtn.Checked;
				checkBox_CYC_DO4.Checked = senderBtn.Checked;
			}
			// Example: Tag 2 checked gives 0x12, unchecked 0x02.
			tag |= (byte)(senderBtn.Checked == true ? 0x10 : 0x00);
			App.Logger2.Debug(StringTable.StringSlot1245());
			this.PD32Prot.OU_SetDigOut(this.comPort, this.busAddress, tag);
			clickedSetDigOut = false;
		}

		/// <summary>
		/// Fills the LCD text boxes with default text and sends both lines. Line value 2 | 4 = 6
		/// selects the cursor line and sets the exit-idle bit.
		/// </summary>
		private void SetDefaultParaLcd()
		{
			byte line = 2; // cursor on first line
			string text1 = null;
			string text2 = null;
			// Default LCD Text
			this.textBox_SetLcdText1.Text = StringTable.StringSlot1246();
			this.textBox_SetLcdText2.Text = StringTable.StringSlot1247();
			// Default Cursor line
			line |= 4; // restore current backlight time and intensity, if display was idle
					   // Adopt default text to textBox
			text1 = this.textBox_SetLcdText1.Text.PadRight(16);
			// PadRight(16) pads each line to the 16 characters the LCD text boxes allow.
			text2 = this.textBox_SetLcdText2.Text.PadRight(16);
			// Sets the Checkbox ExitIdle to true
			this.checkBoxSetLcdIdle.Checked = true;

			this.PD32Prot.OU_SetLcd(this.comPort, this.busAddress, line, text1, text2);
		}

		private void Control_SetLcd(Object sender, EventArgs e)
		{
			Button senderBtn = (Button)sender;
			// The button Tag selects which line or lines are written. Bit 2 (value 4) is added to
			// leave idle mode.
			byte line = Convert.ToByte(senderBtn.Tag);
			string text1 = string.Empty;
			string text2 = string.Empty;
			// Check checkbox cursor
			if (this.checkBoxSetLcdIdle.Checked) line |= 4; // Exit Idle

			// Adopt content of textBox
			text1 = this.textBox_SetLcdText1.Text.PadRight(16);
			text2 = this.textBox_SetLcdText2.Text.PadRight(16);
			// Both padded lines are sent whatever the Tag.
			this.PD32Prot.OU_SetLcd(this.comPort, this.busAddress, line, text1, text2);
		}

		/// <summary>
		/// Sends with line 0, so the text is passed along but no line is chosen by a button. Bit 4
		/// reflects the idle checkbox.
		/// </summary>
		private void Control_SetLcdIdle(Object sender, EventArgs e)
		{
			byte line = 0;
			string text1 = string.Empty;
			string text2 = string.Empty;
			// Check checkbox clear display
			if (this.checkBoxSetLcdIdle.Checked) line |= 4; // Exit Idle

			// Adopt content of textBox
			text1 = this.textBox_SetLcdText1.Text.PadRight(16);
			text2 = this.textBox_SetLcdText2.Text.PadRight(16);
			this.PD32Prot.OU_SetLcd(this.comPort, this.busAddress, line, text1, text2);
		}

		private void Button_GetOuTypeClick(Object sender, EventArgs e)
		{
			this.PD32Prot.OU_RequestOpUnitType(this.comPort, this.busAddress);
			// Arms the shared timeout, so the state machine treats this request as outstanding
			// until a response disables it or the time runs out.
			timeoutCycl.Set(500);
		}

		private void Button_StartOUCyclicRequestClick(object sender, EventArgs e)
		{
			// Sends one cyclic request without arming timeoutCycl.
			this.PD32Prot.OU_CyclicRequest(this.comPort, this.busAddress);
		}

		private void checkBox_CyclecReqRepeat_CheckedChanged(object sender, EventArgs e)
		{
			if (checkBox_CyclecReqRepeat.Checked) checkBox_CyclecReqRepeat.Text = CYCLIC_REQUESTS_STOP;
			else checkBox_CyclecReqRepeat.Text = CYCLIC_REQUESTS_START;
		}

		/// <summary>
		/// Builds the power-on record from the fresh PowerOnMode, ORing mode and color into
		/// lightSwitchMode. The lcdBacklight flag is 0x04 when checked.
		/// </summary>
		private void button_SetPowerOnValue_Click(object sender, EventArgs e)
		{
			// SetDefault is not called here, unlike in SetDefaultParaPowerOnMode. The ORs below
			// start from the value the constructor leaves in lightSwitchMode.
			PD32Protocol.PowerOnMode powMode = new PD32Protocol.PowerOnMode();
			// Setting Light Switch and Light On Color
			powMode.lightSwitchMode |= (byte)comboBox_CYC_LightSwMPwrOn.SelectedValue;
			// Example: mode 0x18 OR color 0x40 gives 0x58.
			powMode.lightSwitchMode |= (byte)comboBox_CYC_LigthSwPwrOnCol.SelectedValue;
			// Setting Key led
			powMode.keyLedMode = (byte)comboBox_CYC_LigthLedPwrOn.SelectedValue;
			// Turn on light now
			powMode.lcdBacklight = this.checkBox_CPM_TurnOnLightNow.Checked ? (byte)0x04 : (byte)0x00;
			// Lcd text
			powMode.lcdLine1 = textBox_CPM_Line1.Text.PadRight(16);
			powMode.lcdLine2 = textBox_CPM_Line2.Text.PadRight(16);
			//
			App.Logger2.Debug(StringTable.StringSlot1249());
			// Shows a pending state. The RT_SetPowerOnData response later replaces it with the
			// valid or invalid result.
			this.label_IsEpromWrited.Text = StringTable.StringSlot1250();
			// The reply arrives later as RT_SetPowerOnData in UpdateThreadData.
			this.PD32Prot.OU_SetPowerOnData(this.comPort, this.busAddress, powMode);
		}

		/// <summary>
		/// Wired to every power-on control change, so any edit resets the write-status label to its
		/// neutral text.
		/// </summary>
		private void Button_GetOutCyclicData_Click(object sender, EventArgs e)
		{
			this.label_IsEpromWrited.Text = StringTable.StringSlot016();
		}

		/// <summary>
		/// Wired to the defaults button, it reloads the default values into the power-on page.
		/// Unsent edits are discarded.
		/// </summary>
		private void Form_OperationUnit_Activated(object sender, EventArgs e)
		{
			this.SetDefaultParaPowerOnMode();
		}

		protected override void Dispose(bool disposing)
		{
			// components holds timerCycl, so disposing it also disposes the timer and stops its
			// ticks.
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Builds and lays out every control and wires the handlers that windowOnShown does not
		/// attach: type plate, LCD, power-on, interval, repeat and timer events.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			this.tableLayoutPanel_Main = new TableLayoutPanel();
			this.tabControl_Main = new TabControl();
			this.tabPage_COB = new TabPage();
			this.tableLayoutPanel_COB = new TableLayoutPanel();
			this.Btn_OnOff = new Button();
			this.ProgressBar_CyclicCOB_DataValue = new ProgressBar();
			this.Btn_Enter = new Button();
			this.Btn_ESC = new Button();
			this.Btn_Lights = new Button();
			this.Btn_DiaLock = new Button();
			this.comboBox_LSM_LsOn = new ComboBox();
			this.comboBox_LSM_LOC = new ComboBox();
			this.Label_CyclicCOB_DataPoti = new Label();
			this.label_LsMode = new Label();
			this.label_LsColor = new Label();
			this.label_Lights = new Label();
			this.tabPage_ECOB = new TabPage();
			this.tableLayoutPanel_ECOB = new TableLayoutPanel();
			this.Btn_DIM7 = new Button();
			this.comboBox_ECOB_LsColor = new ComboBox();
			this.label_ECOB_LsColor = new Label();
			this.comboBox_ECOB_LsMode = new ComboBox();
			this.label_ECOB_LsMode = new Label();
			this.Btn_DIM1 = new Button();
			this.Btn_EcobIndClock = new Button();
			this.Btn_DIM2 = new Button();
			this.Btn_DIM3 = new Button();
			this.Btn_DIM4 = new Button();
			this.Btn_DIM5 = new Button();
			this.Btn_DIM6 = new Button();
			this.Btn_EcobIndCourt = new Button();
			this.Btn_CLI4 = new Button();
			this.Btn_CLI2 = new Button();
			this.Btn_CLI0 = new Button();
			this.Btn_COI2 = new Button();
			this.Btn_COI1 = new Button();
			this.Btn_COI3 = new Button();
			this.Btn_CLI1 = new Button();
			this.Btn_CLI3 = new Button();
			this.Btn_EcobIndCoin = new Button();
			this.Btn_StartNew = new Button();
			this.Btn_COI0 = new Button();
			this.Btn_StartSys = new Button();
			this.Btn_PowOn = new Button();
			this.comboBox_LSM_LEDL = new ComboBox();
			this.comboBox_CYC_LigthLedL = new ComboBox();
			this.comboBox_LSM_LEDU = new ComboBox();
			this.comboBox_LSM_LEDR = new ComboBox();
			this.comboBox_LSM_LEDM = new ComboBox();
			this.comboBox_LSM_LEDO = new ComboBox();
			this.comboBox_LSM_LED6 = new ComboBox();
			this.comboBox_CYC_LigthLed6 = new ComboBox();
			this.comboBox_CYC_LigthLedO = new ComboBox();
			this.comboBox_CYC_LigthLedM = new ComboBox();
			this.comboBox_CYC_LigthLedR = new ComboBox();
			this.comboBox_CYC_LigthLedU = new ComboBox();
			this.checkBox_SetDigOut3 = new CheckBox();
			this.checkBox_SetDigOut4 = new CheckBox();
			this.checkBox_SetDigOut2 = new CheckBox();
			this.checkBox_CYC_DO4 = new CheckBox();
			this.label_KeyLedAll = new Label();
			this.comboBox_LSM_LEDAll = new ComboBox();
			this.checkBox_SetDigOut1 = new CheckBox();
			this.groupBox_Lcd = new GroupBox();
			this.tableLayoutPanel_Lcd = new TableLayoutPanel();
			this.Btn_SetLcdLine1 = new Button();
			this.Btn_SetLcdLine2 = new Button();
			this.Btn_SetLcdBoth = new Button();
			this.checkBoxSetLcdIdle = new CheckBox();
			this.textBox_SetLcdText1 = new TextBox();
			this.textBox_SetLcdText2 = new TextBox();
			this.tabPage_TypePlate = new TabPage();
			this.tableLayoutPanel_TypePlate = new TableLayoutPanel();
			this.Btn_ReadTypePlateAll = new Button();
			this.Label_OpUnitTypeResponse = new Label();
			this.Label_SerialNumberResponse = new Label();
			this.Label_HardwareVersionResponse = new Label();
			this.Label_FirmwareVersionResponse = new Label();
			this.Label_BootloaderVersionResponse = new Label();
			this.Label_DateCheckResponse = new Label();
			this.Label_TimeCheckResponse = new Label();
			this.Btn_ReadComponentType = new Button();
			this.Btn_ReadComponentSerial = new Button();
			this.Btn_ReadHardwareVersion = new Button();
			this.Btn_ReadFirmwareVersion = new Button();
			this.Btn_ReadBootloaderVersion = new Button();
			this.Btn_ReadCheckDate = new Button();
			this.Btn_ReadCheckTime = new Button();
			this.Btn_CLcdOUSetDefaultValues = new Button();
			this.Btn_StartStopCyclicRequests = new Button();
			this.tabPage_PowerOn = new TabPage();
			this.tableLayoutPanel_PowerOn = new TableLayoutPanel();
			this.comboBox_CYC_LigthSwPwrOnCol = new ComboBox();
			this.label_PwrOnLsColor = new Label();
			this.comboBox_CYC_LightSwMPwrOn = new ComboBox();
			this.label_PwrOnLsMode = new Label();
			this.label_PwrOnKeyLed = new Label();
			this.comboBox_CYC_LigthLedPwrOn = new ComboBox();
			this.groupBox_PowerOnLcd = new GroupBox();
			this.tableLayoutPanel_PowerOnLcd = new TableLayoutPanel();
			this.checkBox_CPM_TurnOnLightNow = new CheckBox();
			this.textBox_CPM_Line1 = new TextBox();
			this.textBox_CPM_Line2 = new TextBox();
			this.button_SetPowerOnValue = new Button();
			this.label_IsEpromWrited = new Label();
			this.button_GetPowerOnDefaults = new Button();
			this.groupBox_OpUnit = new GroupBox();
			this.tableLayoutPanel_OpUnit = new TableLayoutPanel();
			this.Label_OpUnitType = new Label();
			this.numericUpDown_CyclReqInterval = new NumericUpDown();
			this.label_CyclReqInterval = new Label();
			this.label_CycleTimeoutCounter = new Button();
			this.checkBox_CyclecReqRepeat = new CheckBox();
			this.timerCycl = new System.Windows.Forms.Timer(this.components);
			this.tableLayoutPanel_Main.SuspendLayout();
			this.tabControl_Main.SuspendLayout();
			this.tabPage_COB.SuspendLayout();
			this.tableLayoutPanel_COB.SuspendLayout();
			this.tabPage_ECOB.SuspendLayout();
			this.tableLayoutPanel_ECOB.SuspendLayout();
			this.groupBox_Lcd.SuspendLayout();
			this.tableLayoutPanel_Lcd.SuspendLayout();
			this.tabPage_TypePlate.SuspendLayout();
			this.tableLayoutPanel_TypePlate.SuspendLayout();
			this.tabPage_PowerOn.SuspendLayout();
			this.tableLayoutPanel_PowerOn.SuspendLayout();
			this.groupBox_PowerOnLcd.SuspendLayout();
			this.tableLayoutPanel_PowerOnLcd.SuspendLayout();
			this.groupBox_OpUnit.SuspendLayout();
			this.tableLayoutPanel_OpUnit.SuspendLayout();
			((ISupportInitialize)this.numericUpDown_CyclReqInterval).BeginInit();
			this.SuspendLayout();
			//
			// tableLayoutPanel_Main
			//
			this.tableLayoutPanel_Main.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tableLayoutPanel_Main.ColumnCount = 1;
			this.tableLayoutPanel_Main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
			this.tableLayoutPanel_Main.Controls.Add(this.tabControl_Main, 0, 1);
			this.tableLayoutPanel_Main.Controls.Add(this.groupBox_OpUnit, 0, 0);
			this.tableLayoutPanel_Main.Location = new Point(0, -1);
			this.tableLayoutPanel_Main.Name = StringTable.StringSlot1251();
			this.tableLayoutPanel_Main.RowCount = 2;
			this.tableLayoutPanel_Main.RowStyles.Add(new RowStyle(SizeType.Percent, 15.75985F));
			this.tableLayoutPanel_Main.RowStyles.Add(new RowStyle(SizeType.Percent, 84.24015F));
			this.tableLayoutPanel_Main.Size = new Size(384, 565);
			this.tableLayoutPanel_Main.TabIndex = 2;
			this.tableLayoutPanel_Main.TabStop = true;
			//
			// tabControl_Main
			//
			this.tabControl_Main.Controls.Add(this.tabPage_COB);
			this.tabControl_Main.Controls.Add(this.tabPage_ECOB);
			this.tabControl_Main.Controls.Add(this.tabPage_TypePlate);
			this.tabControl_Main.Controls.Add(this.tabPage_PowerOn);
			this.tabControl_Main.Dock = DockStyle.Fill;
			this.tabControl_Main.Location = new Point(3, 92);
			this.tabControl_Main.Name = StringTable.StringSlot1252();
			this.tabControl_Main.SelectedIndex = 0;
			this.tabControl_Main.Size = new Size(378, 470);
			this.tabControl_Main.TabIndex = 0;
			//
			// tabPage_COB
			//
			this.tabPage_COB.Controls.Add(this.tableLayoutPanel_COB);
			this.tabPage_COB.Location = new Point(4, 22);
			this.tabPage_COB.Name = StringTable.StringSlot1253();
			this.tabPage_COB.Padding = new Padding(3);
			this.tabPage_COB.Size = new Size(370, 444);
			this.tabPage_COB.TabIndex = 1;
			this.tabPage_COB.Text = StringTable.StringSlot570();
			this.tabPage_COB.UseVisualStyleBackColor = true;
			//
			// tableLayoutPanel_COB
			//
			this.tableLayoutPanel_COB.BackColor = SystemColors.Control;
			this.tableLayoutPanel_COB.ColumnCount = 3;
			this.tableLayoutPanel_COB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
			this.tableLayoutPanel_COB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
			this.tableLayoutPanel_COB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33333F));
			this.tableLayoutPanel_COB.Controls.Add(this.Btn_OnOff, 0, 1);
			this.tableLayoutPanel_COB.Controls.Add(this.ProgressBar_CyclicCOB_DataValue, 0, 2);
			this.tableLayoutPanel_COB.Controls.Add(this.Btn_Enter, 0, 3);
			this.tableLayoutPanel_COB.Controls.Add(this.Btn_ESC, 0, 4);
			this.tableLayoutPanel_COB.Controls.Add(this.Btn_Lights, 0, 5);
			this.tableLayoutPanel_COB.Controls.Add(this.Btn_DiaLock, 0, 6);
			this.tableLayoutPanel_COB.Controls.Add(this.comboBox_LSM_LsOn, 1, 1);
			this.tableLayoutPanel_COB.Controls.Add(this.comboBox_LSM_LOC, 2, 1);
			this.tableLayoutPanel_COB.Controls.Add(this.Label_CyclicCOB_DataPoti, 1, 2);
			this.tableLayoutPanel_COB.Controls.Add(this.label_LsMode, 1, 0);
			this.tableLayoutPanel_COB.Controls.Add(this.label_LsColor, 2, 0);
			this.tableLayoutPanel_COB.Controls.Add(this.label_Lights, 1, 5);
			this.tableLayoutPanel_COB.Dock = DockStyle.Fill;
			this.tableLayoutPanel_COB.Location = new Point(3, 3);
			this.tableLayoutPanel_COB.Name = StringTable.StringSlot1254();
			this.tableLayoutPanel_COB.RowCount = 8;
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_COB.Size = new Size(364, 438);
			this.tableLayoutPanel_COB.TabIndex = 0;
			//
			// Btn_OnOff
			//
			this.Btn_OnOff.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.Btn_OnOff.Enabled = false;
			this.Btn_OnOff.FlatStyle = FlatStyle.Popup;
			this.Btn_OnOff.Location = new Point(23, 57);
			this.Btn_OnOff.Name = StringTable.StringSlot1255();
			this.Btn_OnOff.Size = new Size(75, 48);
			this.Btn_OnOff.TabIndex = 0;
			this.Btn_OnOff.Text = StringTable.StringSlot1256();
			this.Btn_OnOff.UseVisualStyleBackColor = true;
			//
			// ProgressBar_CyclicCOB_DataValue
			//
			this.ProgressBar_CyclicCOB_DataValue.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.ProgressBar_CyclicCOB_DataValue.Location = new Point(3, 125);
			this.ProgressBar_CyclicCOB_DataValue.Name = StringTable.StringSlot1257();
			this.ProgressBar_CyclicCOB_DataValue.Size = new Size(115, 20);
			this.ProgressBar_CyclicCOB_DataValue.Step = 1;
			this.ProgressBar_CyclicCOB_DataValue.TabIndex = 1;
			this.ProgressBar_CyclicCOB_DataValue.Value = 50;
			//
			// Btn_Enter
			//
			this.Btn_Enter.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.Btn_Enter.Enabled = false;
			this.Btn_Enter.FlatStyle = FlatStyle.Popup;
			this.Btn_Enter.Location = new Point(23, 165);
			this.Btn_Enter.Name = StringTable.StringSlot1258();
			this.Btn_Enter.Size = new Size(75, 48);
			this.Btn_Enter.TabIndex = 0;
			this.Btn_Enter.Text = StringTable.StringSlot1259();
			this.Btn_Enter.UseVisualStyleBackColor = true;
			//
			// Btn_ESC
			//
			this.Btn_ESC.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.Btn_ESC.Enabled = false;
			this.Btn_ESC.FlatStyle = FlatStyle.Popup;
			this.Btn_ESC.Location = new Point(23, 219);
			this.Btn_ESC.Name = StringTable.StringSlot1260();
			this.Btn_ESC.Size = new Size(75, 48);
			this.Btn_ESC.TabIndex = 0;
			this.Btn_ESC.Text = StringTable.StringSlot1261();
			this.Btn_ESC.UseVisualStyleBackColor = true;
			//
			// Btn_Lights
			//
			this.Btn_Lights.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.Btn_Lights.Enabled = false;
			this.Btn_Lights.FlatStyle = FlatStyle.Popup;
			this.Btn_Lights.Location = new Point(23, 273);
			this.Btn_Lights.Name = StringTable.StringSlot1262();
			this.Btn_Lights.Size = new Size(75, 48);
			this.Btn_Lights.TabIndex = 0;
			this.Btn_Lights.Text = StringTable.StringSlot1263();
			this.Btn_Lights.UseVisualStyleBackColor = true;
			//
			// Btn_DiaLock
			//
			this.Btn_DiaLock.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.Btn_DiaLock.Enabled = false;
			this.Btn_DiaLock.FlatStyle = FlatStyle.Popup;
			this.Btn_DiaLock.Location = new Point(23, 327);
			this.Btn_DiaLock.Name = StringTable.StringSlot1264();
			this.Btn_DiaLock.Size = new Size(75, 48);
			this.Btn_DiaLock.TabIndex = 0;
			this.Btn_DiaLock.Text = StringTable.StringSlot1265();
			this.Btn_DiaLock.UseVisualStyleBackColor = true;
			//
			// comboBox_LSM_LsOn
			//
			this.comboBox_LSM_LsOn.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LsOn.FormattingEnabled = true;
			this.comboBox_LSM_LsOn.Location = new Point(124, 70);
			this.comboBox_LSM_LsOn.Name = StringTable.StringSlot1266();
			this.comboBox_LSM_LsOn.Size = new Size(115, 21);
			this.comboBox_LSM_LsOn.TabIndex = 2;
			//
			// comboBox_LSM_LOC
			//
			this.comboBox_LSM_LOC.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LOC.FormattingEnabled = true;
			this.comboBox_LSM_LOC.Location = new Point(245, 70);
			this.comboBox_LSM_LOC.Name = StringTable.StringSlot1267();
			this.comboBox_LSM_LOC.Size = new Size(116, 21);
			this.comboBox_LSM_LOC.TabIndex = 2;
			//
			// Label_CyclicCOB_DataPoti
			//
			this.Label_CyclicCOB_DataPoti.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Label_CyclicCOB_DataPoti.AutoSize = true;
			this.Label_CyclicCOB_DataPoti.Location = new Point(124, 128);
			this.Label_CyclicCOB_DataPoti.Name = StringTable.StringSlot1268();
			this.Label_CyclicCOB_DataPoti.Size = new Size(115, 13);
			this.Label_CyclicCOB_DataPoti.TabIndex = 3;
			this.Label_CyclicCOB_DataPoti.Text = StringTable.StringSlot1269();
			//
			// label_LsMode
			//
			this.label_LsMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_LsMode.AutoSize = true;
			this.label_LsMode.Location = new Point(124, 20);
			this.label_LsMode.Name = StringTable.StringSlot1270();
			this.label_LsMode.Size = new Size(115, 13);
			this.label_LsMode.TabIndex = 3;
			this.label_LsMode.Text = StringTable.StringSlot1271();
			//
			// label_LsColor
			//
			this.label_LsColor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_LsColor.AutoSize = true;
			this.label_LsColor.Location = new Point(245, 20);
			this.label_LsColor.Name = StringTable.StringSlot1272();
			this.label_LsColor.Size = new Size(116, 13);
			this.label_LsColor.TabIndex = 3;
			this.label_LsColor.Text = StringTable.StringSlot1273();
			//
			// label_Lights
			//
			this.label_Lights.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_Lights.AutoSize = true;
			this.label_Lights.Location = new Point(124, 290);
			this.label_Lights.Name = StringTable.StringSlot1274();
			this.label_Lights.Size = new Size(115, 13);
			this.label_Lights.TabIndex = 4;
			this.label_Lights.Text = StringTable.StringSlot1275();
			//
			// tabPage_ECOB
			//
			this.tabPage_ECOB.Controls.Add(this.tableLayoutPanel_ECOB);
			this.tabPage_ECOB.Location = new Point(4, 22);
			this.tabPage_ECOB.Name = StringTable.StringSlot1276();
			this.tabPage_ECOB.Padding = new Padding(3);
			this.tabPage_ECOB.Size = new Size(370, 444);
			this.tabPage_ECOB.TabIndex = 2;
			this.tabPage_ECOB.Text = StringTable.StringSlot571();
			this.tabPage_ECOB.UseVisualStyleBackColor = true;
			//
			// tableLayoutPanel_ECOB
			//
			this.tableLayoutPanel_ECOB.BackColor = SystemColors.Control;
			this.tableLayoutPanel_ECOB.ColumnCount = 5;
			this.tableLayoutPanel_ECOB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12F));
			this.tableLayoutPanel_ECOB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12F));
			this.tableLayoutPanel_ECOB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 11.81319F));
			this.tableLayoutPanel_ECOB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 31.86813F));
			this.tableLayoutPanel_ECOB.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32F));
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM7, 0, 3);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_ECOB_LsColor, 4, 1);
			this.tableLayoutPanel_ECOB.Controls.Add(this.label_ECOB_LsColor, 4, 0);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_ECOB_LsMode, 3, 1);
			this.tableLayoutPanel_ECOB.Controls.Add(this.label_ECOB_LsMode, 3, 0);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM1, 1, 1);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_EcobIndClock, 2, 3);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM2, 1, 5);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM3, 0, 6);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM4, 1, 6);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM5, 2, 6);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_DIM6, 1, 7);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_EcobIndCourt, 0, 8);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_CLI4, 0, 9);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_CLI2, 0, 10);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_CLI0, 0, 11);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_COI2, 0, 12);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_COI1, 2, 12);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_COI3, 2, 11);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_CLI1, 2, 10);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_CLI3, 2, 9);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_EcobIndCoin, 2, 8);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_StartNew, 0, 14);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_COI0, 0, 13);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_StartSys, 2, 14);
			this.tableLayoutPanel_ECOB.Controls.Add(this.Btn_PowOn, 2, 13);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDL, 3, 3);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLedL, 4, 3);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDU, 3, 8);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDR, 3, 9);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDM, 3, 10);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDO, 3, 11);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LED6, 3, 12);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLed6, 4, 12);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLedO, 4, 11);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLedM, 4, 10);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLedR, 4, 9);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_CYC_LigthLedU, 4, 8);
			this.tableLayoutPanel_ECOB.Controls.Add(this.checkBox_SetDigOut3, 4, 13);
			this.tableLayoutPanel_ECOB.Controls.Add(this.checkBox_SetDigOut4, 4, 14);
			this.tableLayoutPanel_ECOB.Controls.Add(this.checkBox_SetDigOut2, 3, 13);
			this.tableLayoutPanel_ECOB.Controls.Add(this.checkBox_CYC_DO4, 3, 14);
			this.tableLayoutPanel_ECOB.Controls.Add(this.label_KeyLedAll, 3, 2);
			this.tableLayoutPanel_ECOB.Controls.Add(this.comboBox_LSM_LEDAll, 4, 2);
			this.tableLayoutPanel_ECOB.Controls.Add(this.checkBox_SetDigOut1, 4, 6);
			this.tableLayoutPanel_ECOB.Controls.Add(this.groupBox_Lcd, 0, 4);
			this.tableLayoutPanel_ECOB.Dock = DockStyle.Fill;
			this.tableLayoutPanel_ECOB.Location = new Point(3, 3);
			this.tableLayoutPanel_ECOB.Name = StringTable.StringSlot1277();
			this.tableLayoutPanel_ECOB.RowCount = 15;
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 19.26441F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.RowStyles.Add(new RowStyle(SizeType.Percent, 5.766828F));
			this.tableLayoutPanel_ECOB.Size = new Size(364, 438);
			this.tableLayoutPanel_ECOB.TabIndex = 1;
			//
			// Btn_DIM7
			//
			this.Btn_DIM7.Dock = DockStyle.Fill;
			this.Btn_DIM7.Enabled = false;
			this.Btn_DIM7.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM7.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM7.Location = new Point(3, 78);
			this.Btn_DIM7.Name = StringTable.StringSlot1278();
			this.Btn_DIM7.Size = new Size(37, 19);
			this.Btn_DIM7.TabIndex = 0;
			this.Btn_DIM7.Text = StringTable.StringSlot1256();
			this.Btn_DIM7.UseVisualStyleBackColor = true;
			//
			// comboBox_ECOB_LsColor
			//
			this.comboBox_ECOB_LsColor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_ECOB_LsColor.FormattingEnabled = true;
			this.comboBox_ECOB_LsColor.Location = new Point(248, 28);
			this.comboBox_ECOB_LsColor.Name = StringTable.StringSlot1279();
			this.comboBox_ECOB_LsColor.Size = new Size(113, 21);
			this.comboBox_ECOB_LsColor.TabIndex = 2;
			//
			// label_ECOB_LsColor
			//
			this.label_ECOB_LsColor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_ECOB_LsColor.AutoSize = true;
			this.label_ECOB_LsColor.Location = new Point(248, 6);
			this.label_ECOB_LsColor.Name = StringTable.StringSlot818();
			this.label_ECOB_LsColor.Size = new Size(113, 13);
			this.label_ECOB_LsColor.TabIndex = 3;
			this.label_ECOB_LsColor.Text = StringTable.StringSlot1273();
			//
			// comboBox_ECOB_LsMode
			//
			this.comboBox_ECOB_LsMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_ECOB_LsMode.FormattingEnabled = true;
			this.comboBox_ECOB_LsMode.Location = new Point(132, 28);
			this.comboBox_ECOB_LsMode.Name = StringTable.StringSlot1280();
			this.comboBox_ECOB_LsMode.Size = new Size(110, 21);
			this.comboBox_ECOB_LsMode.TabIndex = 2;
			//
			// label_ECOB_LsMode
			//
			this.label_ECOB_LsMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_ECOB_LsMode.AutoSize = true;
			this.label_ECOB_LsMode.Location = new Point(132, 6);
			this.label_ECOB_LsMode.Name = StringTable.StringSlot788();
			this.label_ECOB_LsMode.Size = new Size(110, 13);
			this.label_ECOB_LsMode.TabIndex = 3;
			this.label_ECOB_LsMode.Text = StringTable.StringSlot1271();
			//
			// Btn_DIM1
			//
			this.Btn_DIM1.Dock = DockStyle.Fill;
			this.Btn_DIM1.Enabled = false;
			this.Btn_DIM1.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM1.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM1.Location = new Point(46, 28);
			this.Btn_DIM1.Name = StringTable.StringSlot1281();
			this.Btn_DIM1.Size = new Size(37, 19);
			this.Btn_DIM1.TabIndex = 0;
			this.Btn_DIM1.Text = StringTable.StringSlot1282();
			this.Btn_DIM1.UseVisualStyleBackColor = true;
			//
			// Btn_EcobIndClock
			//
			this.Btn_EcobIndClock.Dock = DockStyle.Fill;
			this.Btn_EcobIndClock.Enabled = false;
			this.Btn_EcobIndClock.FlatStyle = FlatStyle.Popup;
			this.Btn_EcobIndClock.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_EcobIndClock.Location = new Point(89, 78);
			this.Btn_EcobIndClock.Name = StringTable.StringSlot1283();
			this.Btn_EcobIndClock.Size = new Size(37, 19);
			this.Btn_EcobIndClock.TabIndex = 0;
			this.Btn_EcobIndClock.Text = StringTable.StringSlot1259();
			this.Btn_EcobIndClock.UseVisualStyleBackColor = true;
			//
			// Btn_DIM2
			//
			this.Btn_DIM2.Dock = DockStyle.Fill;
			this.Btn_DIM2.Enabled = false;
			this.Btn_DIM2.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM2.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM2.Location = new Point(46, 187);
			this.Btn_DIM2.Name = StringTable.StringSlot1284();
			this.Btn_DIM2.Size = new Size(37, 19);
			this.Btn_DIM2.TabIndex = 0;
			this.Btn_DIM2.Text = StringTable.StringSlot1285();
			this.Btn_DIM2.UseVisualStyleBackColor = true;
			//
			// Btn_DIM3
			//
			this.Btn_DIM3.Dock = DockStyle.Fill;
			this.Btn_DIM3.Enabled = false;
			this.Btn_DIM3.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM3.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM3.Location = new Point(3, 212);
			this.Btn_DIM3.Name = StringTable.StringSlot1286();
			this.Btn_DIM3.Size = new Size(37, 19);
			this.Btn_DIM3.TabIndex = 0;
			this.Btn_DIM3.Text = StringTable.StringSlot1287();
			this.Btn_DIM3.UseVisualStyleBackColor = true;
			//
			// Btn_DIM4
			//
			this.Btn_DIM4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.Btn_DIM4.Enabled = false;
			this.Btn_DIM4.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM4.Font = new Font(StringTable.StringSlot004(), 6F, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
			this.Btn_DIM4.Location = new Point(46, 212);
			this.Btn_DIM4.Name = StringTable.StringSlot1288();
			this.Btn_DIM4.Size = new Size(37, 19);
			this.Btn_DIM4.TabIndex = 0;
			this.Btn_DIM4.Text = StringTable.StringSlot1289();
			this.Btn_DIM4.UseVisualStyleBackColor = true;
			//
			// Btn_DIM5
			//
			this.Btn_DIM5.Dock = DockStyle.Fill;
			this.Btn_DIM5.Enabled = false;
			this.Btn_DIM5.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM5.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM5.Location = new Point(89, 212);
			this.Btn_DIM5.Name = StringTable.StringSlot1290();
			this.Btn_DIM5.Size = new Size(37, 19);
			this.Btn_DIM5.TabIndex = 0;
			this.Btn_DIM5.Text = StringTable.StringSlot1291();
			this.Btn_DIM5.UseVisualStyleBackColor = true;
			//
			// Btn_DIM6
			//
			this.Btn_DIM6.Dock = DockStyle.Fill;
			this.Btn_DIM6.Enabled = false;
			this.Btn_DIM6.FlatStyle = FlatStyle.Popup;
			this.Btn_DIM6.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_DIM6.Location = new Point(46, 237);
			this.Btn_DIM6.Name = StringTable.StringSlot1292();
			this.Btn_DIM6.Size = new Size(37, 19);
			this.Btn_DIM6.TabIndex = 0;
			this.Btn_DIM6.Text = StringTable.StringSlot1293();
			this.Btn_DIM6.UseVisualStyleBackColor = true;
			//
			// Btn_EcobIndCourt
			//
			this.Btn_EcobIndCourt.Dock = DockStyle.Fill;
			this.Btn_EcobIndCourt.Enabled = false;
			this.Btn_EcobIndCourt.FlatStyle = FlatStyle.Popup;
			this.Btn_EcobIndCourt.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_EcobIndCourt.Location = new Point(3, 262);
			this.Btn_EcobIndCourt.Name = StringTable.StringSlot1294();
			this.Btn_EcobIndCourt.Size = new Size(37, 19);
			this.Btn_EcobIndCourt.TabIndex = 0;
			this.Btn_EcobIndCourt.Text = StringTable.StringSlot1261();
			this.Btn_EcobIndCourt.UseVisualStyleBackColor = true;
			//
			// Btn_CLI4
			//
			this.Btn_CLI4.Dock = DockStyle.Fill;
			this.Btn_CLI4.Enabled = false;
			this.Btn_CLI4.FlatStyle = FlatStyle.Popup;
			this.Btn_CLI4.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_CLI4.Location = new Point(3, 287);
			this.Btn_CLI4.Name = StringTable.StringSlot1295();
			this.Btn_CLI4.Size = new Size(37, 19);
			this.Btn_CLI4.TabIndex = 0;
			this.Btn_CLI4.Text = StringTable.StringSlot1265();
			this.Btn_CLI4.UseVisualStyleBackColor = true;
			//
			// Btn_CLI2
			//
			this.Btn_CLI2.Dock = DockStyle.Fill;
			this.Btn_CLI2.Enabled = false;
			this.Btn_CLI2.FlatStyle = FlatStyle.Popup;
			this.Btn_CLI2.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_CLI2.Location = new Point(3, 312);
			this.Btn_CLI2.Name = StringTable.StringSlot1296();
			this.Btn_CLI2.Size = new Size(37, 19);
			this.Btn_CLI2.TabIndex = 0;
			this.Btn_CLI2.Text = StringTable.StringSlot1297();
			this.Btn_CLI2.UseVisualStyleBackColor = true;
			//
			// Btn_CLI0
			//
			this.Btn_CLI0.Dock = DockStyle.Fill;
			this.Btn_CLI0.Enabled = false;
			this.Btn_CLI0.FlatStyle = FlatStyle.Popup;
			this.Btn_CLI0.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_CLI0.Location = new Point(3, 337);
			this.Btn_CLI0.Name = StringTable.StringSlot1298();
			this.Btn_CLI0.Size = new Size(37, 19);
			this.Btn_CLI0.TabIndex = 0;
			this.Btn_CLI0.Text = StringTable.StringSlot1299();
			this.Btn_CLI0.UseVisualStyleBackColor = true;
			//
			// Btn_COI2
			//
			this.Btn_COI2.Dock = DockStyle.Fill;
			this.Btn_COI2.Enabled = false;
			this.Btn_COI2.FlatStyle = FlatStyle.Popup;
			this.Btn_COI2.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_COI2.Location = new Point(3, 362);
			this.Btn_COI2.Name = StringTable.StringSlot1300();
			this.Btn_COI2.Size = new Size(37, 19);
			this.Btn_COI2.TabIndex = 0;
			this.Btn_COI2.Text = StringTable.StringSlot1301();
			this.Btn_COI2.UseVisualStyleBackColor = true;
			//
			// Btn_COI1
			//
			this.Btn_COI1.Dock = DockStyle.Fill;
			this.Btn_COI1.Enabled = false;
			this.Btn_COI1.FlatStyle = FlatStyle.Popup;
			this.Btn_COI1.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_COI1.Location = new Point(89, 362);
			this.Btn_COI1.Name = StringTable.StringSlot1302();
			this.Btn_COI1.Size = new Size(37, 19);
			this.Btn_COI1.TabIndex = 0;
			this.Btn_COI1.Text = StringTable.StringSlot1303();
			this.Btn_COI1.UseVisualStyleBackColor = true;
			//
			// Btn_COI3
			//
			this.Btn_COI3.Dock = DockStyle.Fill;
			this.Btn_COI3.Enabled = false;
			this.Btn_COI3.FlatStyle = FlatStyle.Popup;
			this.Btn_COI3.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_COI3.Location = new Point(89, 337);
			this.Btn_COI3.Name = StringTable.StringSlot1304();
			this.Btn_COI3.Size = new Size(37, 19);
			this.Btn_COI3.TabIndex = 0;
			this.Btn_COI3.Text = StringTable.StringSlot1305();
			this.Btn_COI3.UseVisualStyleBackColor = true;
			//
			// Btn_CLI1
			//
			this.Btn_CLI1.Dock = DockStyle.Fill;
			this.Btn_CLI1.Enabled = false;
			this.Btn_CLI1.FlatStyle = FlatStyle.Popup;
			this.Btn_CLI1.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_CLI1.Location = new Point(89, 312);
			this.Btn_CLI1.Name = StringTable.StringSlot1306();
			this.Btn_CLI1.Size = new Size(37, 19);
			this.Btn_CLI1.TabIndex = 0;
			this.Btn_CLI1.Text = StringTable.StringSlot1307();
			this.Btn_CLI1.UseVisualStyleBackColor = true;
			//
			// Btn_CLI3
			//
			this.Btn_CLI3.Dock = DockStyle.Fill;
			this.Btn_CLI3.Enabled = false;
			this.Btn_CLI3.FlatStyle = FlatStyle.Popup;
			this.Btn_CLI3.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_CLI3.Location = new Point(89, 287);
			this.Btn_CLI3.Name = StringTable.StringSlot1308();
			this.Btn_CLI3.Size = new Size(37, 19);
			this.Btn_CLI3.TabIndex = 0;
			this.Btn_CLI3.Text = StringTable.StringSlot1309();
			this.Btn_CLI3.UseVisualStyleBackColor = true;
			//
			// Btn_EcobIndCoin
			//
			this.Btn_EcobIndCoin.Dock = DockStyle.Fill;
			this.Btn_EcobIndCoin.Enabled = false;
			this.Btn_EcobIndCoin.FlatStyle = FlatStyle.Popup;
			this.Btn_EcobIndCoin.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_EcobIndCoin.Location = new Point(89, 262);
			this.Btn_EcobIndCoin.Name = StringTable.StringSlot1310();
			this.Btn_EcobIndCoin.Size = new Size(37, 19);
			this.Btn_EcobIndCoin.TabIndex = 0;
			this.Btn_EcobIndCoin.Text = StringTable.StringSlot1263();
			this.Btn_EcobIndCoin.UseVisualStyleBackColor = true;
			//
			// Btn_StartNew
			//
			this.Btn_StartNew.Dock = DockStyle.Fill;
			this.Btn_StartNew.Enabled = false;
			this.Btn_StartNew.FlatStyle = FlatStyle.Popup;
			this.Btn_StartNew.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_StartNew.Location = new Point(3, 412);
			this.Btn_StartNew.Name = StringTable.StringSlot1311();
			this.Btn_StartNew.Size = new Size(37, 23);
			this.Btn_StartNew.TabIndex = 0;
			this.Btn_StartNew.Text = StringTable.StringSlot1312();
			this.Btn_StartNew.UseVisualStyleBackColor = true;
			//
			// Btn_COI0
			//
			this.Btn_COI0.Dock = DockStyle.Fill;
			this.Btn_COI0.Enabled = false;
			this.Btn_COI0.FlatStyle = FlatStyle.Popup;
			this.Btn_COI0.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_COI0.Location = new Point(3, 387);
			this.Btn_COI0.Name = StringTable.StringSlot1313();
			this.Btn_COI0.Size = new Size(37, 19);
			this.Btn_COI0.TabIndex = 0;
			this.Btn_COI0.Text = StringTable.StringSlot1314();
			this.Btn_COI0.UseVisualStyleBackColor = true;
			//
			// Btn_StartSys
			//
			this.Btn_StartSys.Dock = DockStyle.Fill;
			this.Btn_StartSys.Enabled = false;
			this.Btn_StartSys.FlatStyle = FlatStyle.Popup;
			this.Btn_StartSys.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_StartSys.Location = new Point(89, 412);
			this.Btn_StartSys.Name = StringTable.StringSlot1315();
			this.Btn_StartSys.Size = new Size(37, 23);
			this.Btn_StartSys.TabIndex = 0;
			this.Btn_StartSys.Text = StringTable.StringSlot1316();
			this.Btn_StartSys.UseVisualStyleBackColor = true;
			//
			// Btn_PowOn
			//
			this.Btn_PowOn.Dock = DockStyle.Fill;
			this.Btn_PowOn.Enabled = false;
			this.Btn_PowOn.FlatStyle = FlatStyle.Popup;
			this.Btn_PowOn.Font = new Font(StringTable.StringSlot004(), 6F);
			this.Btn_PowOn.Location = new Point(89, 387);
			this.Btn_PowOn.Name = StringTable.StringSlot1317();
			this.Btn_PowOn.Size = new Size(37, 19);
			this.Btn_PowOn.TabIndex = 0;
			this.Btn_PowOn.Text = StringTable.StringSlot1318();
			this.Btn_PowOn.UseVisualStyleBackColor = true;
			//
			// comboBox_LSM_LEDL
			//
			this.comboBox_LSM_LEDL.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDL.FormattingEnabled = true;
			this.comboBox_LSM_LEDL.Location = new Point(132, 78);
			this.comboBox_LSM_LEDL.Name = StringTable.StringSlot1319();
			this.comboBox_LSM_LEDL.Size = new Size(110, 21);
			this.comboBox_LSM_LEDL.TabIndex = 2;
			this.comboBox_LSM_LEDL.Tag = StringTable.StringSlot336();
			//
			// comboBox_CYC_LigthLedL
			//
			this.comboBox_CYC_LigthLedL.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedL.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedL.Location = new Point(248, 78);
			this.comboBox_CYC_LigthLedL.Name = StringTable.StringSlot1320();
			this.comboBox_CYC_LigthLedL.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedL.TabIndex = 2;
			this.comboBox_CYC_LigthLedL.Tag = StringTable.StringSlot869();
			//
			// comboBox_LSM_LEDU
			//
			this.comboBox_LSM_LEDU.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDU.FormattingEnabled = true;
			this.comboBox_LSM_LEDU.Location = new Point(132, 262);
			this.comboBox_LSM_LEDU.Name = StringTable.StringSlot1321();
			this.comboBox_LSM_LEDU.Size = new Size(110, 21);
			this.comboBox_LSM_LEDU.TabIndex = 2;
			this.comboBox_LSM_LEDU.Tag = StringTable.StringSlot875();
			//
			// comboBox_LSM_LEDR
			//
			this.comboBox_LSM_LEDR.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDR.FormattingEnabled = true;
			this.comboBox_LSM_LEDR.Location = new Point(132, 287);
			this.comboBox_LSM_LEDR.Name = StringTable.StringSlot1322();
			this.comboBox_LSM_LEDR.Size = new Size(110, 21);
			this.comboBox_LSM_LEDR.TabIndex = 2;
			this.comboBox_LSM_LEDR.Tag = StringTable.StringSlot908();
			//
			// comboBox_LSM_LEDM
			//
			this.comboBox_LSM_LEDM.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDM.FormattingEnabled = true;
			this.comboBox_LSM_LEDM.Location = new Point(132, 312);
			this.comboBox_LSM_LEDM.Name = StringTable.StringSlot1323();
			this.comboBox_LSM_LEDM.Size = new Size(110, 21);
			this.comboBox_LSM_LEDM.TabIndex = 2;
			this.comboBox_LSM_LEDM.Tag = StringTable.StringSlot860();
			//
			// comboBox_LSM_LEDO
			//
			this.comboBox_LSM_LEDO.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDO.FormattingEnabled = true;
			this.comboBox_LSM_LEDO.Location = new Point(132, 337);
			this.comboBox_LSM_LEDO.Name = StringTable.StringSlot1324();
			this.comboBox_LSM_LEDO.Size = new Size(110, 21);
			this.comboBox_LSM_LEDO.TabIndex = 2;
			this.comboBox_LSM_LEDO.Tag = StringTable.StringSlot1325();
			//
			// comboBox_LSM_LED6
			//
			this.comboBox_LSM_LED6.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LED6.FormattingEnabled = true;
			this.comboBox_LSM_LED6.Location = new Point(132, 362);
			this.comboBox_LSM_LED6.Name = StringTable.StringSlot1326();
			this.comboBox_LSM_LED6.Size = new Size(110, 21);
			this.comboBox_LSM_LED6.TabIndex = 2;
			this.comboBox_LSM_LED6.Tag = StringTable.StringSlot1327();
			//
			// comboBox_CYC_LigthLed6
			//
			this.comboBox_CYC_LigthLed6.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLed6.FormattingEnabled = true;
			this.comboBox_CYC_LigthLed6.Location = new Point(248, 362);
			this.comboBox_CYC_LigthLed6.Name = StringTable.StringSlot1328();
			this.comboBox_CYC_LigthLed6.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLed6.TabIndex = 2;
			this.comboBox_CYC_LigthLed6.Tag = StringTable.StringSlot1329();
			//
			// comboBox_CYC_LigthLedO
			//
			this.comboBox_CYC_LigthLedO.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedO.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedO.Location = new Point(248, 337);
			this.comboBox_CYC_LigthLedO.Name = StringTable.StringSlot1330();
			this.comboBox_CYC_LigthLedO.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedO.TabIndex = 2;
			this.comboBox_CYC_LigthLedO.Tag = StringTable.StringSlot909();
			//
			// comboBox_CYC_LigthLedM
			//
			this.comboBox_CYC_LigthLedM.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedM.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedM.Location = new Point(248, 312);
			this.comboBox_CYC_LigthLedM.Name = StringTable.StringSlot1331();
			this.comboBox_CYC_LigthLedM.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedM.TabIndex = 2;
			this.comboBox_CYC_LigthLedM.Tag = StringTable.StringSlot1332();
			//
			// comboBox_CYC_LigthLedR
			//
			this.comboBox_CYC_LigthLedR.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedR.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedR.Location = new Point(248, 287);
			this.comboBox_CYC_LigthLedR.Name = StringTable.StringSlot1333();
			this.comboBox_CYC_LigthLedR.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedR.TabIndex = 2;
			this.comboBox_CYC_LigthLedR.Tag = StringTable.StringSlot867();
			//
			// comboBox_CYC_LigthLedU
			//
			this.comboBox_CYC_LigthLedU.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedU.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedU.Location = new Point(248, 262);
			this.comboBox_CYC_LigthLedU.Name = StringTable.StringSlot1334();
			this.comboBox_CYC_LigthLedU.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedU.TabIndex = 2;
			this.comboBox_CYC_LigthLedU.Tag = StringTable.StringSlot1335();
			//
			// checkBox_SetDigOut3
			//
			this.checkBox_SetDigOut3.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_SetDigOut3.AutoSize = true;
			this.checkBox_SetDigOut3.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut3.Location = new Point(272, 387);
			this.checkBox_SetDigOut3.Name = StringTable.StringSlot1336();
			this.checkBox_SetDigOut3.Size = new Size(65, 19);
			this.checkBox_SetDigOut3.TabIndex = 6;
			this.checkBox_SetDigOut3.Tag = StringTable.StringSlot869();
			this.checkBox_SetDigOut3.Text = StringTable.StringSlot1337();
			this.checkBox_SetDigOut3.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut3.UseVisualStyleBackColor = true;
			//
			// checkBox_SetDigOut4
			//
			this.checkBox_SetDigOut4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_SetDigOut4.AutoSize = true;
			this.checkBox_SetDigOut4.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut4.Location = new Point(272, 412);
			this.checkBox_SetDigOut4.Name = StringTable.StringSlot1338();
			this.checkBox_SetDigOut4.Size = new Size(65, 23);
			this.checkBox_SetDigOut4.TabIndex = 6;
			this.checkBox_SetDigOut4.Tag = StringTable.StringSlot336();
			this.checkBox_SetDigOut4.Text = StringTable.StringSlot1339();
			this.checkBox_SetDigOut4.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut4.UseVisualStyleBackColor = true;
			//
			// checkBox_SetDigOut2
			//
			this.checkBox_SetDigOut2.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_SetDigOut2.AutoSize = true;
			this.checkBox_SetDigOut2.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut2.Location = new Point(154, 387);
			this.checkBox_SetDigOut2.Name = StringTable.StringSlot1340();
			this.checkBox_SetDigOut2.Size = new Size(65, 19);
			this.checkBox_SetDigOut2.TabIndex = 6;
			this.checkBox_SetDigOut2.Tag = StringTable.StringSlot875();
			this.checkBox_SetDigOut2.Text = StringTable.StringSlot1341();
			this.checkBox_SetDigOut2.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut2.UseVisualStyleBackColor = true;
			//
			// checkBox_CYC_DO4
			//
			this.checkBox_CYC_DO4.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_CYC_DO4.AutoSize = true;
			this.checkBox_CYC_DO4.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_CYC_DO4.Location = new Point(154, 412);
			this.checkBox_CYC_DO4.Name = StringTable.StringSlot1342();
			this.checkBox_CYC_DO4.Size = new Size(65, 23);
			this.checkBox_CYC_DO4.TabIndex = 6;
			this.checkBox_CYC_DO4.Tag = StringTable.StringSlot1335();
			this.checkBox_CYC_DO4.Text = StringTable.StringSlot1343();
			this.checkBox_CYC_DO4.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_CYC_DO4.UseVisualStyleBackColor = true;
			//
			// label_KeyLedAll
			//
			this.label_KeyLedAll.Anchor = AnchorStyles.Right;
			this.label_KeyLedAll.AutoSize = true;
			this.label_KeyLedAll.Location = new Point(171, 56);
			this.label_KeyLedAll.Name = StringTable.StringSlot785();
			this.label_KeyLedAll.Size = new Size(71, 13);
			this.label_KeyLedAll.TabIndex = 5;
			this.label_KeyLedAll.Text = StringTable.StringSlot1344();
			this.label_KeyLedAll.TextAlign = ContentAlignment.MiddleRight;
			//
			// comboBox_LSM_LEDAll
			//
			this.comboBox_LSM_LEDAll.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_LSM_LEDAll.FormattingEnabled = true;
			this.comboBox_LSM_LEDAll.Location = new Point(248, 53);
			this.comboBox_LSM_LEDAll.Name = StringTable.StringSlot1345();
			this.comboBox_LSM_LEDAll.Size = new Size(113, 21);
			this.comboBox_LSM_LEDAll.TabIndex = 2;
			this.comboBox_LSM_LEDAll.Tag = StringTable.StringSlot174();
			//
			// checkBox_SetDigOut1
			//
			this.checkBox_SetDigOut1.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_SetDigOut1.AutoSize = true;
			this.checkBox_SetDigOut1.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut1.Location = new Point(269, 212);
			this.checkBox_SetDigOut1.Name = StringTable.StringSlot1346();
			this.checkBox_SetDigOut1.Size = new Size(71, 19);
			this.checkBox_SetDigOut1.TabIndex = 6;
			this.checkBox_SetDigOut1.Tag = StringTable.StringSlot174();
			this.checkBox_SetDigOut1.Text = StringTable.StringSlot1347();
			this.checkBox_SetDigOut1.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_SetDigOut1.UseVisualStyleBackColor = true;
			//
			// groupBox_Lcd
			//
			this.groupBox_Lcd.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tableLayoutPanel_ECOB.SetColumnSpan(this.groupBox_Lcd, 5);
			this.groupBox_Lcd.Controls.Add(this.tableLayoutPanel_Lcd);
			this.groupBox_Lcd.Location = new Point(2, 102);
			this.groupBox_Lcd.Margin = new Padding(2);
			this.groupBox_Lcd.Name = StringTable.StringSlot783();
			this.groupBox_Lcd.Padding = new Padding(1, 1, 1, 2);
			this.groupBox_Lcd.Size = new Size(360, 80);
			this.groupBox_Lcd.TabIndex = 8;
			this.groupBox_Lcd.TabStop = false;
			this.groupBox_Lcd.Text = StringTable.StringSlot1348();
			//
			// tableLayoutPanel_Lcd
			//
			this.tableLayoutPanel_Lcd.ColumnCount = 3;
			this.tableLayoutPanel_Lcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35.55556F));
			this.tableLayoutPanel_Lcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.22222F));
			this.tableLayoutPanel_Lcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.22222F));
			this.tableLayoutPanel_Lcd.Controls.Add(this.Btn_SetLcdLine1, 1, 0);
			this.tableLayoutPanel_Lcd.Controls.Add(this.Btn_SetLcdLine2, 0, 1);
			this.tableLayoutPanel_Lcd.Controls.Add(this.Btn_SetLcdBoth, 2, 0);
			this.tableLayoutPanel_Lcd.Controls.Add(this.checkBoxSetLcdIdle, 2, 1);
			this.tableLayoutPanel_Lcd.Controls.Add(this.textBox_SetLcdText1, 0, 0);
			this.tableLayoutPanel_Lcd.Controls.Add(this.textBox_SetLcdText2, 0, 1);
			this.tableLayoutPanel_Lcd.Dock = DockStyle.Fill;
			this.tableLayoutPanel_Lcd.Location = new Point(1, 14);
			this.tableLayoutPanel_Lcd.Name = StringTable.StringSlot781();
			this.tableLayoutPanel_Lcd.RowCount = 2;
			this.tableLayoutPanel_Lcd.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_Lcd.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_Lcd.Size = new Size(358, 64);
			this.tableLayoutPanel_Lcd.TabIndex = 0;
			//
			// Btn_SetLcdLine1
			//
			this.Btn_SetLcdLine1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Btn_SetLcdLine1.Location = new Point(130, 6);
			this.Btn_SetLcdLine1.Name = StringTable.StringSlot1349();
			this.Btn_SetLcdLine1.Size = new Size(109, 20);
			this.Btn_SetLcdLine1.TabIndex = 7;
			this.Btn_SetLcdLine1.Tag = StringTable.StringSlot174();
			this.Btn_SetLcdLine1.Text = StringTable.StringSlot1350();
			this.Btn_SetLcdLine1.UseVisualStyleBackColor = true;
			this.Btn_SetLcdLine1.Click += new EventHandler(this.Control_SetLcd);
			//
			// Btn_SetLcdLine2
			//
			this.Btn_SetLcdLine2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Btn_SetLcdLine2.Location = new Point(130, 38);
			this.Btn_SetLcdLine2.Name = StringTable.StringSlot1351();
			this.Btn_SetLcdLine2.Size = new Size(109, 20);
			this.Btn_SetLcdLine2.TabIndex = 8;
			this.Btn_SetLcdLine2.Tag = StringTable.StringSlot336();
			this.Btn_SetLcdLine2.Text = StringTable.StringSlot1352();
			this.Btn_SetLcdLine2.UseVisualStyleBackColor = true;
			this.Btn_SetLcdLine2.Click += new EventHandler(this.Control_SetLcd);
			//
			// Btn_SetLcdBoth
			//
			this.Btn_SetLcdBoth.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Btn_SetLcdBoth.Location = new Point(245, 6);
			this.Btn_SetLcdBoth.Name = StringTable.StringSlot1353();
			this.Btn_SetLcdBoth.Size = new Size(110, 20);
			this.Btn_SetLcdBoth.TabIndex = 7;
			this.Btn_SetLcdBoth.Tag = StringTable.StringSlot869();
			this.Btn_SetLcdBoth.Text = StringTable.StringSlot1354();
			this.Btn_SetLcdBoth.UseVisualStyleBackColor = true;
			this.Btn_SetLcdBoth.Click += new EventHandler(this.Control_SetLcd);
			//
			// checkBoxSetLcdIdle
			//
			this.checkBoxSetLcdIdle.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBoxSetLcdIdle.AutoSize = true;
			this.checkBoxSetLcdIdle.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBoxSetLcdIdle.Location = new Point(253, 35);
			this.checkBoxSetLcdIdle.Name = StringTable.StringSlot1355();
			this.checkBoxSetLcdIdle.Size = new Size(94, 26);
			this.checkBoxSetLcdIdle.TabIndex = 6;
			this.checkBoxSetLcdIdle.Tag = StringTable.StringSlot016();
			this.checkBoxSetLcdIdle.Text = StringTable.StringSlot1356();
			this.checkBoxSetLcdIdle.TextAlign = ContentAlignment.MiddleRight;
			this.checkBoxSetLcdIdle.UseVisualStyleBackColor = true;
			this.checkBoxSetLcdIdle.CheckedChanged += new EventHandler(this.Control_SetLcdIdle);
			//
			// textBox_SetLcdText1
			//
			this.textBox_SetLcdText1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_SetLcdText1.Font = new Font(StringTable.StringSlot702(), 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.textBox_SetLcdText1.Location = new Point(3, 6);
			this.textBox_SetLcdText1.MaxLength = 16;
			this.textBox_SetLcdText1.Name = StringTable.StringSlot1357();
			this.textBox_SetLcdText1.Size = new Size(121, 20);
			this.textBox_SetLcdText1.TabIndex = 4;
			//
			// textBox_SetLcdText2
			//
			this.textBox_SetLcdText2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_SetLcdText2.Font = new Font(StringTable.StringSlot702(), 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.textBox_SetLcdText2.Location = new Point(3, 38);
			this.textBox_SetLcdText2.MaxLength = 16;
			this.textBox_SetLcdText2.Name = StringTable.StringSlot1358();
			this.textBox_SetLcdText2.Size = new Size(121, 20);
			this.textBox_SetLcdText2.TabIndex = 4;
			//
			// tabPage_TypePlate
			//
			this.tabPage_TypePlate.Controls.Add(this.tableLayoutPanel_TypePlate);
			this.tabPage_TypePlate.Location = new Point(4, 22);
			this.tabPage_TypePlate.Name = StringTable.StringSlot1359();
			this.tabPage_TypePlate.Padding = new Padding(3);
			this.tabPage_TypePlate.Size = new Size(370, 444);
			this.tabPage_TypePlate.TabIndex = 0;
			this.tabPage_TypePlate.Text = StringTable.StringSlot1360();
			this.tabPage_TypePlate.UseVisualStyleBackColor = true;
			//
			// tableLayoutPanel_TypePlate
			//
			this.tableLayoutPanel_TypePlate.BackColor = SystemColors.Control;
			this.tableLayoutPanel_TypePlate.ColumnCount = 3;
			this.tableLayoutPanel_TypePlate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 45F));
			this.tableLayoutPanel_TypePlate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 40F));
			this.tableLayoutPanel_TypePlate.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 15F));
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadTypePlateAll, 0, 0);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_OpUnitTypeResponse, 1, 1);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_SerialNumberResponse, 1, 2);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_HardwareVersionResponse, 1, 3);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_FirmwareVersionResponse, 1, 4);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_BootloaderVersionResponse, 1, 5);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_DateCheckResponse, 1, 6);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Label_TimeCheckResponse, 1, 7);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadComponentType, 0, 1);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadComponentSerial, 0, 2);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadHardwareVersion, 0, 3);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadFirmwareVersion, 0, 4);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadBootloaderVersion, 0, 5);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadCheckDate, 0, 6);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_ReadCheckTime, 0, 7);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_CLcdOUSetDefaultValues, 2, 6);
			this.tableLayoutPanel_TypePlate.Controls.Add(this.Btn_StartStopCyclicRequests, 2, 7);
			this.tableLayoutPanel_TypePlate.Dock = DockStyle.Fill;
			this.tableLayoutPanel_TypePlate.Location = new Point(3, 3);
			this.tableLayoutPanel_TypePlate.Name = StringTable.StringSlot1361();
			this.tableLayoutPanel_TypePlate.Padding = new Padding(4);
			this.tableLayoutPanel_TypePlate.RowCount = 8;
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.RowStyles.Add(new RowStyle(SizeType.Percent, 12.5F));
			this.tableLayoutPanel_TypePlate.Size = new Size(364, 438);
			this.tableLayoutPanel_TypePlate.TabIndex = 0;
			//
			// Btn_ReadTypePlateAll
			//
			this.Btn_ReadTypePlateAll.Dock = DockStyle.Fill;
			this.Btn_ReadTypePlateAll.Location = new Point(7, 7);
			this.Btn_ReadTypePlateAll.Name = StringTable.StringSlot1362();
			this.Btn_ReadTypePlateAll.Size = new Size(154, 47);
			this.Btn_ReadTypePlateAll.TabIndex = 0;
			this.Btn_ReadTypePlateAll.Tag = StringTable.StringSlot174();
			this.Btn_ReadTypePlateAll.Text = StringTable.StringSlot1363();
			this.Btn_ReadTypePlateAll.UseVisualStyleBackColor = true;
			this.Btn_ReadTypePlateAll.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Label_OpUnitTypeResponse
			//
			this.Label_OpUnitTypeResponse.AutoSize = true;
			this.Label_OpUnitTypeResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_OpUnitTypeResponse.Dock = DockStyle.Fill;
			this.Label_OpUnitTypeResponse.Location = new Point(168, 61);
			this.Label_OpUnitTypeResponse.Margin = new Padding(4);
			this.Label_OpUnitTypeResponse.Name = StringTable.StringSlot1364();
			this.Label_OpUnitTypeResponse.Size = new Size(134, 45);
			this.Label_OpUnitTypeResponse.TabIndex = 1;
			this.Label_OpUnitTypeResponse.Text = StringTable.StringSlot785();
			this.Label_OpUnitTypeResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_SerialNumberResponse
			//
			this.Label_SerialNumberResponse.AutoSize = true;
			this.Label_SerialNumberResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_SerialNumberResponse.Dock = DockStyle.Fill;
			this.Label_SerialNumberResponse.Location = new Point(168, 114);
			this.Label_SerialNumberResponse.Margin = new Padding(4);
			this.Label_SerialNumberResponse.Name = StringTable.StringSlot1365();
			this.Label_SerialNumberResponse.Size = new Size(134, 45);
			this.Label_SerialNumberResponse.TabIndex = 1;
			this.Label_SerialNumberResponse.Text = StringTable.StringSlot785();
			this.Label_SerialNumberResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_HardwareVersionResponse
			//
			this.Label_HardwareVersionResponse.AutoSize = true;
			this.Label_HardwareVersionResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_HardwareVersionResponse.Dock = DockStyle.Fill;
			this.Label_HardwareVersionResponse.Location = new Point(168, 167);
			this.Label_HardwareVersionResponse.Margin = new Padding(4);
			this.Label_HardwareVersionResponse.Name = StringTable.StringSlot1366();
			this.Label_HardwareVersionResponse.Size = new Size(134, 45);
			this.Label_HardwareVersionResponse.TabIndex = 1;
			this.Label_HardwareVersionResponse.Text = StringTable.StringSlot785();
			this.Label_HardwareVersionResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_FirmwareVersionResponse
			//
			this.Label_FirmwareVersionResponse.AutoSize = true;
			this.Label_FirmwareVersionResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_FirmwareVersionResponse.Dock = DockStyle.Fill;
			this.Label_FirmwareVersionResponse.Location = new Point(168, 220);
			this.Label_FirmwareVersionResponse.Margin = new Padding(4);
			this.Label_FirmwareVersionResponse.Name = StringTable.StringSlot1367();
			this.Label_FirmwareVersionResponse.Size = new Size(134, 45);
			this.Label_FirmwareVersionResponse.TabIndex = 1;
			this.Label_FirmwareVersionResponse.Text = StringTable.StringSlot785();
			this.Label_FirmwareVersionResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_BootloaderVersionResponse
			//
			this.Label_BootloaderVersionResponse.AutoSize = true;
			this.Label_BootloaderVersionResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_BootloaderVersionResponse.Dock = DockStyle.Fill;
			this.Label_BootloaderVersionResponse.Location = new Point(168, 273);
			this.Label_BootloaderVersionResponse.Margin = new Padding(4);
			this.Label_BootloaderVersionResponse.Name = StringTable.StringSlot1368();
			this.Label_BootloaderVersionResponse.Size = new Size(134, 45);
			this.Label_BootloaderVersionResponse.TabIndex = 1;
			this.Label_BootloaderVersionResponse.Text = StringTable.StringSlot785();
			this.Label_BootloaderVersionResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_DateCheckResponse
			//
			this.Label_DateCheckResponse.AutoSize = true;
			this.Label_DateCheckResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_DateCheckResponse.Dock = DockStyle.Fill;
			this.Label_DateCheckResponse.Location = new Point(168, 326);
			this.Label_DateCheckResponse.Margin = new Padding(4);
			this.Label_DateCheckResponse.Name = StringTable.StringSlot1369();
			this.Label_DateCheckResponse.Size = new Size(134, 45);
			this.Label_DateCheckResponse.TabIndex = 1;
			this.Label_DateCheckResponse.Text = StringTable.StringSlot785();
			this.Label_DateCheckResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Label_TimeCheckResponse
			//
			this.Label_TimeCheckResponse.AutoSize = true;
			this.Label_TimeCheckResponse.BorderStyle = BorderStyle.FixedSingle;
			this.Label_TimeCheckResponse.Dock = DockStyle.Fill;
			this.Label_TimeCheckResponse.Location = new Point(168, 379);
			this.Label_TimeCheckResponse.Margin = new Padding(4);
			this.Label_TimeCheckResponse.Name = StringTable.StringSlot1370();
			this.Label_TimeCheckResponse.Size = new Size(134, 51);
			this.Label_TimeCheckResponse.TabIndex = 1;
			this.Label_TimeCheckResponse.Text = StringTable.StringSlot785();
			this.Label_TimeCheckResponse.TextAlign = ContentAlignment.MiddleRight;
			//
			// Btn_ReadComponentType
			//
			this.Btn_ReadComponentType.Dock = DockStyle.Fill;
			this.Btn_ReadComponentType.Location = new Point(7, 60);
			this.Btn_ReadComponentType.Name = StringTable.StringSlot1371();
			this.Btn_ReadComponentType.Size = new Size(154, 47);
			this.Btn_ReadComponentType.TabIndex = 0;
			this.Btn_ReadComponentType.Tag = StringTable.StringSlot336();
			this.Btn_ReadComponentType.Text = StringTable.StringSlot1372();
			this.Btn_ReadComponentType.UseVisualStyleBackColor = true;
			this.Btn_ReadComponentType.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadComponentSerial
			//
			this.Btn_ReadComponentSerial.Dock = DockStyle.Fill;
			this.Btn_ReadComponentSerial.Location = new Point(7, 113);
			this.Btn_ReadComponentSerial.Name = StringTable.StringSlot1373();
			this.Btn_ReadComponentSerial.Size = new Size(154, 47);
			this.Btn_ReadComponentSerial.TabIndex = 0;
			this.Btn_ReadComponentSerial.Tag = StringTable.StringSlot869();
			this.Btn_ReadComponentSerial.Text = StringTable.StringSlot1374();
			this.Btn_ReadComponentSerial.UseVisualStyleBackColor = true;
			this.Btn_ReadComponentSerial.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadHardwareVersion
			//
			this.Btn_ReadHardwareVersion.Dock = DockStyle.Fill;
			this.Btn_ReadHardwareVersion.Location = new Point(7, 166);
			this.Btn_ReadHardwareVersion.Name = StringTable.StringSlot1375();
			this.Btn_ReadHardwareVersion.Size = new Size(154, 47);
			this.Btn_ReadHardwareVersion.TabIndex = 0;
			this.Btn_ReadHardwareVersion.Tag = StringTable.StringSlot875();
			this.Btn_ReadHardwareVersion.Text = StringTable.StringSlot1376();
			this.Btn_ReadHardwareVersion.UseVisualStyleBackColor = true;
			this.Btn_ReadHardwareVersion.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadFirmwareVersion
			//
			this.Btn_ReadFirmwareVersion.Dock = DockStyle.Fill;
			this.Btn_ReadFirmwareVersion.Location = new Point(7, 219);
			this.Btn_ReadFirmwareVersion.Name = StringTable.StringSlot1377();
			this.Btn_ReadFirmwareVersion.Size = new Size(154, 47);
			this.Btn_ReadFirmwareVersion.TabIndex = 0;
			this.Btn_ReadFirmwareVersion.Tag = StringTable.StringSlot1335();
			this.Btn_ReadFirmwareVersion.Text = StringTable.StringSlot1378();
			this.Btn_ReadFirmwareVersion.UseVisualStyleBackColor = true;
			this.Btn_ReadFirmwareVersion.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadBootloaderVersion
			//
			this.Btn_ReadBootloaderVersion.Dock = DockStyle.Fill;
			this.Btn_ReadBootloaderVersion.Location = new Point(7, 272);
			this.Btn_ReadBootloaderVersion.Name = StringTable.StringSlot1379();
			this.Btn_ReadBootloaderVersion.Size = new Size(154, 47);
			this.Btn_ReadBootloaderVersion.TabIndex = 0;
			this.Btn_ReadBootloaderVersion.Tag = StringTable.StringSlot908();
			this.Btn_ReadBootloaderVersion.Text = StringTable.StringSlot1380();
			this.Btn_ReadBootloaderVersion.UseVisualStyleBackColor = true;
			this.Btn_ReadBootloaderVersion.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadCheckDate
			//
			this.Btn_ReadCheckDate.Dock = DockStyle.Fill;
			this.Btn_ReadCheckDate.Location = new Point(7, 325);
			this.Btn_ReadCheckDate.Name = StringTable.StringSlot1381();
			this.Btn_ReadCheckDate.Size = new Size(154, 47);
			this.Btn_ReadCheckDate.TabIndex = 0;
			this.Btn_ReadCheckDate.Tag = StringTable.StringSlot867();
			this.Btn_ReadCheckDate.Text = StringTable.StringSlot1382();
			this.Btn_ReadCheckDate.UseVisualStyleBackColor = true;
			this.Btn_ReadCheckDate.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_ReadCheckTime
			//
			this.Btn_ReadCheckTime.Dock = DockStyle.Fill;
			this.Btn_ReadCheckTime.Location = new Point(7, 378);
			this.Btn_ReadCheckTime.Name = StringTable.StringSlot1383();
			this.Btn_ReadCheckTime.Size = new Size(154, 53);
			this.Btn_ReadCheckTime.TabIndex = 0;
			this.Btn_ReadCheckTime.Tag = StringTable.StringSlot860();
			this.Btn_ReadCheckTime.Text = StringTable.StringSlot1384();
			this.Btn_ReadCheckTime.UseVisualStyleBackColor = true;
			this.Btn_ReadCheckTime.Click += new EventHandler(this.Button_ReadTypePlate_Click);
			//
			// Btn_CLcdOUSetDefaultValues
			//
			this.Btn_CLcdOUSetDefaultValues.Dock = DockStyle.Fill;
			this.Btn_CLcdOUSetDefaultValues.Location = new Point(309, 325);
			this.Btn_CLcdOUSetDefaultValues.Name = StringTable.StringSlot1385();
			this.Btn_CLcdOUSetDefaultValues.Size = new Size(48, 47);
			this.Btn_CLcdOUSetDefaultValues.TabIndex = 2;
			this.Btn_CLcdOUSetDefaultValues.Text = StringTable.StringSlot1386();
			this.Btn_CLcdOUSetDefaultValues.UseVisualStyleBackColor = true;
			this.Btn_CLcdOUSetDefaultValues.Click += new EventHandler(this.Button_SetTimeClick);
			//
			// Btn_StartStopCyclicRequests
			//
			this.Btn_StartStopCyclicRequests.Dock = DockStyle.Fill;
			this.Btn_StartStopCyclicRequests.Location = new Point(309, 378);
			this.Btn_StartStopCyclicRequests.Name = StringTable.StringSlot1387();
			this.Btn_StartStopCyclicRequests.Size = new Size(48, 53);
			this.Btn_StartStopCyclicRequests.TabIndex = 2;
			this.Btn_StartStopCyclicRequests.Text = StringTable.StringSlot1386();
			this.Btn_StartStopCyclicRequests.UseVisualStyleBackColor = true;
			this.Btn_StartStopCyclicRequests.Click += new EventHandler(this.Button_SetDateClick);
			//
			// tabPage_PowerOn
			//
			this.tabPage_PowerOn.Controls.Add(this.tableLayoutPanel_PowerOn);
			this.tabPage_PowerOn.Location = new Point(4, 22);
			this.tabPage_PowerOn.Name = StringTable.StringSlot1388();
			this.tabPage_PowerOn.Padding = new Padding(3);
			this.tabPage_PowerOn.Size = new Size(370, 444);
			this.tabPage_PowerOn.TabIndex = 3;
			this.tabPage_PowerOn.Text = StringTable.StringSlot1389();
			this.tabPage_PowerOn.UseVisualStyleBackColor = true;
			//
			// tableLayoutPanel_PowerOn
			//
			this.tableLayoutPanel_PowerOn.BackColor = SystemColors.Control;
			this.tableLayoutPanel_PowerOn.ColumnCount = 5;
			this.tableLayoutPanel_PowerOn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.03836F));
			this.tableLayoutPanel_PowerOn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 12.03836F));
			this.tableLayoutPanel_PowerOn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 11.85096F));
			this.tableLayoutPanel_PowerOn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 31.97001F));
			this.tableLayoutPanel_PowerOn.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.10231F));
			this.tableLayoutPanel_PowerOn.Controls.Add(this.comboBox_CYC_LigthSwPwrOnCol, 4, 1);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.label_PwrOnLsColor, 4, 0);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.comboBox_CYC_LightSwMPwrOn, 3, 1);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.label_PwrOnLsMode, 3, 0);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.label_PwrOnKeyLed, 3, 2);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.comboBox_CYC_LigthLedPwrOn, 4, 2);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.groupBox_PowerOnLcd, 0, 3);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.button_SetPowerOnValue, 0, 4);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.label_IsEpromWrited, 3, 4);
			this.tableLayoutPanel_PowerOn.Controls.Add(this.button_GetPowerOnDefaults, 0, 0);
			this.tableLayoutPanel_PowerOn.Dock = DockStyle.Fill;
			this.tableLayoutPanel_PowerOn.Location = new Point(3, 3);
			this.tableLayoutPanel_PowerOn.Name = StringTable.StringSlot1390();
			this.tableLayoutPanel_PowerOn.RowCount = 6;
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 9.541023F));
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 9.541023F));
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 9.541023F));
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 21.98221F));
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 9.541023F));
			this.tableLayoutPanel_PowerOn.RowStyles.Add(new RowStyle(SizeType.Percent, 39.8537F));
			this.tableLayoutPanel_PowerOn.Size = new Size(364, 438);
			this.tableLayoutPanel_PowerOn.TabIndex = 2;
			//
			// comboBox_CYC_LigthSwPwrOnCol
			//
			this.comboBox_CYC_LigthSwPwrOnCol.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthSwPwrOnCol.FormattingEnabled = true;
			this.comboBox_CYC_LigthSwPwrOnCol.Location = new Point(248, 51);
			this.comboBox_CYC_LigthSwPwrOnCol.Name = StringTable.StringSlot1391();
			this.comboBox_CYC_LigthSwPwrOnCol.Size = new Size(113, 21);
			this.comboBox_CYC_LigthSwPwrOnCol.TabIndex = 2;
			this.comboBox_CYC_LigthSwPwrOnCol.SelectedIndexChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// label_PwrOnLsColor
			//
			this.label_PwrOnLsColor.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_PwrOnLsColor.AutoSize = true;
			this.label_PwrOnLsColor.Location = new Point(248, 14);
			this.label_PwrOnLsColor.Name = StringTable.StringSlot820();
			this.label_PwrOnLsColor.Size = new Size(113, 13);
			this.label_PwrOnLsColor.TabIndex = 3;
			this.label_PwrOnLsColor.Text = StringTable.StringSlot1273();
			//
			// comboBox_CYC_LightSwMPwrOn
			//
			this.comboBox_CYC_LightSwMPwrOn.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LightSwMPwrOn.FormattingEnabled = true;
			this.comboBox_CYC_LightSwMPwrOn.Location = new Point(132, 51);
			this.comboBox_CYC_LightSwMPwrOn.Name = StringTable.StringSlot1392();
			this.comboBox_CYC_LightSwMPwrOn.Size = new Size(110, 21);
			this.comboBox_CYC_LightSwMPwrOn.TabIndex = 2;
			this.comboBox_CYC_LightSwMPwrOn.SelectedIndexChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// label_PwrOnLsMode
			//
			this.label_PwrOnLsMode.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_PwrOnLsMode.AutoSize = true;
			this.label_PwrOnLsMode.Location = new Point(132, 14);
			this.label_PwrOnLsMode.Name = StringTable.StringSlot834();
			this.label_PwrOnLsMode.Size = new Size(110, 13);
			this.label_PwrOnLsMode.TabIndex = 3;
			this.label_PwrOnLsMode.Text = StringTable.StringSlot1271();
			//
			// label_PwrOnKeyLed
			//
			this.label_PwrOnKeyLed.Anchor = AnchorStyles.Right;
			this.label_PwrOnKeyLed.AutoSize = true;
			this.label_PwrOnKeyLed.Location = new Point(171, 96);
			this.label_PwrOnKeyLed.Name = StringTable.StringSlot836();
			this.label_PwrOnKeyLed.Size = new Size(71, 13);
			this.label_PwrOnKeyLed.TabIndex = 5;
			this.label_PwrOnKeyLed.Text = StringTable.StringSlot1344();
			this.label_PwrOnKeyLed.TextAlign = ContentAlignment.MiddleRight;
			//
			// comboBox_CYC_LigthLedPwrOn
			//
			this.comboBox_CYC_LigthLedPwrOn.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.comboBox_CYC_LigthLedPwrOn.FormattingEnabled = true;
			this.comboBox_CYC_LigthLedPwrOn.Location = new Point(248, 92);
			this.comboBox_CYC_LigthLedPwrOn.Name = StringTable.StringSlot1393();
			this.comboBox_CYC_LigthLedPwrOn.Size = new Size(113, 21);
			this.comboBox_CYC_LigthLedPwrOn.TabIndex = 2;
			this.comboBox_CYC_LigthLedPwrOn.Tag = StringTable.StringSlot174();
			this.comboBox_CYC_LigthLedPwrOn.SelectedIndexChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// groupBox_PowerOnLcd
			//
			this.groupBox_PowerOnLcd.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.tableLayoutPanel_PowerOn.SetColumnSpan(this.groupBox_PowerOnLcd, 5);
			this.groupBox_PowerOnLcd.Controls.Add(this.tableLayoutPanel_PowerOnLcd);
			this.groupBox_PowerOnLcd.Location = new Point(2, 125);
			this.groupBox_PowerOnLcd.Margin = new Padding(2);
			this.groupBox_PowerOnLcd.Name = StringTable.StringSlot801();
			this.groupBox_PowerOnLcd.Padding = new Padding(1, 1, 1, 2);
			this.groupBox_PowerOnLcd.Size = new Size(360, 92);
			this.groupBox_PowerOnLcd.TabIndex = 8;
			this.groupBox_PowerOnLcd.TabStop = false;
			this.groupBox_PowerOnLcd.Text = StringTable.StringSlot1348();
			//
			// tableLayoutPanel_PowerOnLcd
			//
			this.tableLayoutPanel_PowerOnLcd.ColumnCount = 3;
			this.tableLayoutPanel_PowerOnLcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 35.55556F));
			this.tableLayoutPanel_PowerOnLcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.22222F));
			this.tableLayoutPanel_PowerOnLcd.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 32.22222F));
			this.tableLayoutPanel_PowerOnLcd.Controls.Add(this.checkBox_CPM_TurnOnLightNow, 2, 1);
			this.tableLayoutPanel_PowerOnLcd.Controls.Add(this.textBox_CPM_Line1, 0, 0);
			this.tableLayoutPanel_PowerOnLcd.Controls.Add(this.textBox_CPM_Line2, 0, 1);
			this.tableLayoutPanel_PowerOnLcd.Dock = DockStyle.Fill;
			this.tableLayoutPanel_PowerOnLcd.Location = new Point(1, 14);
			this.tableLayoutPanel_PowerOnLcd.Name = StringTable.StringSlot784();
			this.tableLayoutPanel_PowerOnLcd.RowCount = 2;
			this.tableLayoutPanel_PowerOnLcd.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_PowerOnLcd.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_PowerOnLcd.Size = new Size(358, 76);
			this.tableLayoutPanel_PowerOnLcd.TabIndex = 0;
			//
			// checkBox_CPM_TurnOnLightNow
			//
			this.checkBox_CPM_TurnOnLightNow.Anchor = AnchorStyles.Top | AnchorStyles.Bottom;
			this.checkBox_CPM_TurnOnLightNow.AutoSize = true;
			this.checkBox_CPM_TurnOnLightNow.CheckAlign = ContentAlignment.MiddleRight;
			this.checkBox_CPM_TurnOnLightNow.Location = new Point(253, 41);
			this.checkBox_CPM_TurnOnLightNow.Name = StringTable.StringSlot1394();
			this.checkBox_CPM_TurnOnLightNow.Size = new Size(94, 32);
			this.checkBox_CPM_TurnOnLightNow.TabIndex = 6;
			this.checkBox_CPM_TurnOnLightNow.Tag = StringTable.StringSlot016();
			this.checkBox_CPM_TurnOnLightNow.Text = StringTable.StringSlot1356();
			this.checkBox_CPM_TurnOnLightNow.TextAlign = ContentAlignment.MiddleRight;
			this.checkBox_CPM_TurnOnLightNow.UseVisualStyleBackColor = true;
			this.checkBox_CPM_TurnOnLightNow.CheckedChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// textBox_CPM_Line1
			//
			this.textBox_CPM_Line1.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_CPM_Line1.Font = new Font(StringTable.StringSlot702(), 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.textBox_CPM_Line1.Location = new Point(3, 9);
			this.textBox_CPM_Line1.MaxLength = 16;
			this.textBox_CPM_Line1.Name = StringTable.StringSlot1395();
			this.textBox_CPM_Line1.Size = new Size(121, 20);
			this.textBox_CPM_Line1.TabIndex = 4;
			this.textBox_CPM_Line1.TextChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// textBox_CPM_Line2
			//
			this.textBox_CPM_Line2.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.textBox_CPM_Line2.Font = new Font(StringTable.StringSlot702(), 8.25F, FontStyle.Bold, GraphicsUnit.Point, (byte)0);
			this.textBox_CPM_Line2.Location = new Point(3, 47);
			this.textBox_CPM_Line2.MaxLength = 16;
			this.textBox_CPM_Line2.Name = StringTable.StringSlot1396();
			this.textBox_CPM_Line2.Size = new Size(121, 20);
			this.textBox_CPM_Line2.TabIndex = 4;
			this.textBox_CPM_Line2.TextChanged += new EventHandler(this.Button_GetOutCyclicData_Click);
			//
			// button_SetPowerOnValue
			//
			this.tableLayoutPanel_PowerOn.SetColumnSpan(this.button_SetPowerOnValue, 3);
			this.button_SetPowerOnValue.Location = new Point(3, 222);
			this.button_SetPowerOnValue.Name = StringTable.StringSlot1397();
			this.button_SetPowerOnValue.Size = new Size(123, 33);
			this.button_SetPowerOnValue.TabIndex = 9;
			this.button_SetPowerOnValue.Text = StringTable.StringSlot1398();
			this.button_SetPowerOnValue.UseVisualStyleBackColor = true;
			this.button_SetPowerOnValue.Click += new EventHandler(this.button_SetPowerOnValue_Click);
			//
			// label_IsEpromWrited
			//
			this.label_IsEpromWrited.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_IsEpromWrited.AutoSize = true;
			this.tableLayoutPanel_PowerOn.SetColumnSpan(this.label_IsEpromWrited, 2);
			this.label_IsEpromWrited.Location = new Point(132, 233);
			this.label_IsEpromWrited.Name = StringTable.StringSlot1399();
			this.label_IsEpromWrited.Size = new Size(229, 13);
			this.label_IsEpromWrited.TabIndex = 10;
			this.label_IsEpromWrited.Text = StringTable.StringSlot1400();
			//
			// button_GetPowerOnDefaults
			//
			this.tableLayoutPanel_PowerOn.SetColumnSpan(this.button_GetPowerOnDefaults, 3);
			this.button_GetPowerOnDefaults.Dock = DockStyle.Fill;
			this.button_GetPowerOnDefaults.Location = new Point(3, 3);
			this.button_GetPowerOnDefaults.Name = StringTable.StringSlot1401();
			this.button_GetPowerOnDefaults.Size = new Size(123, 35);
			this.button_GetPowerOnDefaults.TabIndex = 11;
			this.button_GetPowerOnDefaults.Text = StringTable.StringSlot1402();
			this.button_GetPowerOnDefaults.UseVisualStyleBackColor = true;
			this.button_GetPowerOnDefaults.Click += new EventHandler(this.Form_OperationUnit_Activated);
			//
			// groupBox_OpUnit
			//
			this.groupBox_OpUnit.Controls.Add(this.tableLayoutPanel_OpUnit);
			this.groupBox_OpUnit.Dock = DockStyle.Fill;
			this.groupBox_OpUnit.Location = new Point(3, 3);
			this.groupBox_OpUnit.Name = StringTable.StringSlot793();
			this.groupBox_OpUnit.Padding = new Padding(4, 0, 4, 8);
			this.groupBox_OpUnit.Size = new Size(378, 83);
			this.groupBox_OpUnit.TabIndex = 3;
			this.groupBox_OpUnit.TabStop = false;
			//
			// tableLayoutPanel_OpUnit
			//
			this.tableLayoutPanel_OpUnit.ColumnCount = 3;
			this.tableLayoutPanel_OpUnit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 43.36043F));
			this.tableLayoutPanel_OpUnit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 36.58537F));
			this.tableLayoutPanel_OpUnit.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 20.0542F));
			this.tableLayoutPanel_OpUnit.Controls.Add(this.Label_OpUnitType, 0, 0);
			this.tableLayoutPanel_OpUnit.Controls.Add(this.numericUpDown_CyclReqInterval, 2, 0);
			this.tableLayoutPanel_OpUnit.Controls.Add(this.label_CyclReqInterval, 1, 0);
			this.tableLayoutPanel_OpUnit.Controls.Add(this.label_CycleTimeoutCounter, 0, 1);
			this.tableLayoutPanel_OpUnit.Controls.Add(this.checkBox_CyclecReqRepeat, 1, 1);
			this.tableLayoutPanel_OpUnit.Dock = DockStyle.Fill;
			this.tableLayoutPanel_OpUnit.Location = new Point(4, 13);
			this.tableLayoutPanel_OpUnit.Margin = new Padding(0);
			this.tableLayoutPanel_OpUnit.Name = StringTable.StringSlot1403();
			this.tableLayoutPanel_OpUnit.RowCount = 2;
			this.tableLayoutPanel_OpUnit.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_OpUnit.RowStyles.Add(new RowStyle(SizeType.Percent, 50F));
			this.tableLayoutPanel_OpUnit.Size = new Size(370, 62);
			this.tableLayoutPanel_OpUnit.TabIndex = 5;
			//
			// Label_OpUnitType
			//
			this.Label_OpUnitType.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.Label_OpUnitType.AutoSize = true;
			this.Label_OpUnitType.Location = new Point(3, 9);
			this.Label_OpUnitType.Name = StringTable.StringSlot1404();
			this.Label_OpUnitType.Size = new Size(154, 13);
			this.Label_OpUnitType.TabIndex = 0;
			this.Label_OpUnitType.Text = StringTable.StringSlot624();
			//
			// numericUpDown_CyclReqInterval
			//
			this.numericUpDown_CyclReqInterval.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.numericUpDown_CyclReqInterval.Increment = new decimal(new int[] { 20, 0, 0, 0 });
			this.numericUpDown_CyclReqInterval.Location = new Point(298, 5);
			this.numericUpDown_CyclReqInterval.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
			this.numericUpDown_CyclReqInterval.Minimum = new decimal(new int[] { 20, 0, 0, 0 });
			this.numericUpDown_CyclReqInterval.Name = StringTable.StringSlot1405();
			this.numericUpDown_CyclReqInterval.Size = new Size(69, 20);
			this.numericUpDown_CyclReqInterval.TabIndex = 1;
			this.numericUpDown_CyclReqInterval.TextAlign = HorizontalAlignment.Right;
			this.numericUpDown_CyclReqInterval.Value = new decimal(new int[] { 100, 0, 0, 0 });
			this.numericUpDown_CyclReqInterval.ValueChanged += new EventHandler(this.DataUpdateInterval);
			//
			// label_CyclReqInterval
			//
			this.label_CyclReqInterval.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_CyclReqInterval.AutoSize = true;
			this.label_CyclReqInterval.Location = new Point(163, 9);
			this.label_CyclReqInterval.Name = StringTable.StringSlot1406();
			this.label_CyclReqInterval.Size = new Size(129, 13);
			this.label_CyclReqInterval.TabIndex = 2;
			this.label_CyclReqInterval.Text = StringTable.StringSlot1407();
			this.label_CyclReqInterval.TextAlign = ContentAlignment.MiddleRight;
			//
			// label_CycleTimeoutCounter
			//
			this.label_CycleTimeoutCounter.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.label_CycleTimeoutCounter.Location = new Point(3, 35);
			this.label_CycleTimeoutCounter.Name = StringTable.StringSlot1408();
			this.label_CycleTimeoutCounter.Size = new Size(154, 23);
			this.label_CycleTimeoutCounter.TabIndex = 3;
			this.label_CycleTimeoutCounter.Text = StringTable.StringSlot1409();
			this.label_CycleTimeoutCounter.UseVisualStyleBackColor = true;
			this.label_CycleTimeoutCounter.Click += new EventHandler(this.Button_GetOuTypeClick);
			//
			// checkBox_CyclecReqRepeat
			//
			this.checkBox_CyclecReqRepeat.Anchor = AnchorStyles.Left | AnchorStyles.Right;
			this.checkBox_CyclecReqRepeat.Appearance = Appearance.Button;
			this.checkBox_CyclecReqRepeat.AutoSize = true;
			this.tableLayoutPanel_OpUnit.SetColumnSpan(this.checkBox_CyclecReqRepeat, 2);
			this.checkBox_CyclecReqRepeat.Location = new Point(163, 35);
			this.checkBox_CyclecReqRepeat.Name = StringTable.StringSlot1410();
			this.checkBox_CyclecReqRepeat.Size = new Size(204, 23);
			this.checkBox_CyclecReqRepeat.TabIndex = 4;
			this.checkBox_CyclecReqRepeat.Text = StringTable.StringSlot1411();
			this.checkBox_CyclecReqRepeat.TextAlign = ContentAlignment.MiddleCenter;
			this.checkBox_CyclecReqRepeat.UseVisualStyleBackColor = true;
			this.checkBox_CyclecReqRepeat.CheckedChanged += new EventHandler(this.checkBox_CyclecReqRepeat_CheckedChanged);
			//
			// timerCycl
			//
			this.timerCycl.Tick += new EventHandler(this.TimerFunction);
			//
			// Form_OperationUnit_PD32
			//
			this.AutoScaleDimensions = new SizeF(6F, 13F);
			this.AutoScaleMode = AutoScaleMode.Font;
			this.ClientSize = new Size(384, 561);
			this.Controls.Add(this.tableLayoutPanel_Main);
			this.DoubleBuffered = true;
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.MaximizeBox = false;
			this.MaximumSize = new Size(400, 600);
			this.MinimumSize = new Size(400, 600);
			this.Name = StringTable.StringSlot1412();
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = StringTable.StringSlot1413();
			this.FormClosing += new FormClosingEventHandler(this.windowOnClosing);
			this.Shown += new EventHandler(this.windowOnShown);
			this.tableLayoutPanel_Main.ResumeLayout(false);
			this.tabControl_Main.ResumeLayout(false);
			this.tabPage_COB.ResumeLayout(false);
			this.tableLayoutPanel_COB.ResumeLayout(false);
			this.tableLayoutPanel_COB.PerformLayout();
			this.tabPage_ECOB.ResumeLayout(false);
			this.tableLayoutPanel_ECOB.ResumeLayout(false);
			this.tableLayoutPanel_ECOB.PerformLayout();
			this.groupBox_Lcd.ResumeLayout(false);
			this.tableLayoutPanel_Lcd.ResumeLayout(false);
			this.tableLayoutPanel_Lcd.PerformLayout();
			this.tabPage_TypePlate.ResumeLayout(false);
			this.tableLayoutPanel_TypePlate.ResumeLayout(false);
			this.tableLayoutPanel_TypePlate.PerformLayout();
			this.tabPage_PowerOn.ResumeLayout(false);
			this.tableLayoutPanel_PowerOn.ResumeLayout(false);
			this.tableLayoutPanel_PowerOn.PerformLayout();
			this.groupBox_PowerOnLcd.ResumeLayout(false);
			this.tableLayoutPanel_PowerOnLcd.ResumeLayout(false);
			this.tableLayoutPanel_PowerOnLcd.PerformLayout();
			this.groupBox_OpUnit.ResumeLayout(false);
			this.tableLayoutPanel_OpUnit.ResumeLayout(false);
			this.tableLayoutPanel_OpUnit.PerformLayout();
			((ISupportInitialize)this.numericUpDown_CyclReqInterval).EndInit();
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Container that owns timerCycl and is disposed in Dispose.
		/// </summary>
		private IContainer components;
		private TableLayoutPanel tableLayoutPanel_Main;
		private GroupBox groupBox_OpUnit;
		private TableLayoutPanel tableLayoutPanel_OpUnit;
		/// <summary>
		/// Raises TimerFunction on the UI thread. Its Interval follows
		/// numericUpDown_CyclReqInterval.
		/// </summary>
		private System.Windows.Forms.Timer timerCycl;
		/// <summary>
		/// HideOpUnitTabPages removes either the COB or the ECOB page from this control after a
		/// detection.
		/// </summary>
		private TabControl tabControl_Main;
		private TabPage tabPage_TypePlate;
		private TableLayoutPanel tableLayoutPanel_TypePlate;
		private Button Btn_ReadTypePlateAll;
		/// <summary>
		/// Type plate labels are set to a placeholder before each read and filled field by field by
		/// UpdateThreadData.
		/// </summary>
		private Label Label_OpUnitTypeResponse;
		private Label Label_SerialNumberResponse;
		private Label Label_HardwareVersionResponse;
		private Label Label_FirmwareVersionResponse;
		private Label Label_BootloaderVersionResponse;
		private Label Label_DateCheckResponse;
		private Label Label_TimeCheckResponse;
		private Button Btn_ReadComponentType;
		private Button Btn_ReadComponentSerial;
		private Button Btn_ReadHardwareVersion;
		private Button Btn_ReadFirmwareVersion;
		private Button Btn_ReadBootloaderVersion;
		private Button Btn_ReadCheckDate;
		private Button Btn_ReadCheckTime;
		private TabPage tabPage_COB;
		private TableLayoutPanel tableLayoutPanel_COB;
		private Button Btn_OnOff;
		/// <summary>
		/// Shows the COB poti value from cyclic responses, in the default 0 to 100 range.
		/// </summary>
		private ProgressBar ProgressBar_CyclicCOB_DataValue;
		private Button Btn_Enter;
		private Button Btn_ESC;
		private Button Btn_Lights;
		private Button Btn_DiaLock;
		private ComboBox comboBox_LSM_LsOn;
		private ComboBox comboBox_LSM_LOC;
		/// <summary>
		/// Shows the text of the detected unit type, or the OUT_NONE text while detection runs.
		/// </summary>
		private Label Label_OpUnitType;
		/// <summary>
		/// Range 20 to 2000 in steps of 20, default 100. It sets the timer interval in
		/// milliseconds.
		/// </summary>
		private NumericUpDown numericUpDown_CyclReqInterval;
		private Label label_CyclReqInterval;
		private Label Label_CyclicCOB_DataPoti;
		private Label label_LsMode;
		private Label label_LsColor;
		private Label label_Lights;
		/// <summary>
		/// Hidden below user level High. Its click sends the current time.
		/// </summary>
		private Button Btn_CLcdOUSetDefaultValues;
		/// <summary>
		/// Hidden below user level High. Its click sends the current date.
		/// </summary>
		private Button Btn_StartStopCyclicRequests;
		private TabPage tabPage_ECOB;
		private TableLayoutPanel tableLayoutPanel_ECOB;
		private Button Btn_DIM1;
		private Button Btn_DIM7;
		private Button Btn_DIM2;
		private ComboBox comboBox_ECOB_LsColor;
		private Label label_ECOB_LsColor;
		private ComboBox comboBox_ECOB_LsMode;
		private Label label_ECOB_LsMode;
		private Button Btn_EcobIndClock;
		private Button Btn_DIM3;
		private Button Btn_DIM4;
		private Button Btn_DIM5;
		private Button Btn_DIM6;
		private Button Btn_EcobIndCourt;
		private Button Btn_CLI4;
		private Button Btn_CLI2;
		private Button Btn_CLI0;
		private Button Btn_COI2;
		private Button Btn_COI1;
		private Button Btn_COI3;
		private Button Btn_CLI1;
		private Button Btn_CLI3;
		private Button Btn_EcobIndCoin;
		private Button Btn_COI0;
		private Button Btn_StartSys;
		private Button Btn_StartNew;
		private Button Btn_PowOn;
		/// <summary>
		/// The LCD text boxes allow 16 characters and are padded to 16 before sending.
		/// </summary>
		private TextBox textBox_SetLcdText1;
		private TextBox textBox_SetLcdText2;
		private ComboBox comboBox_LSM_LEDL;
		private ComboBox comboBox_CYC_LigthLedL;
		/// <summary>
		/// The all-LEDs combo. A change mirrors its index to the twelve per-LED combos and sends
		/// one command.
		/// </summary>
		private ComboBox comboBox_LSM_LEDAll;
		private Label label_KeyLedAll;
		private ComboBox comboBox_LSM_LEDU;
		private ComboBox comboBox_LSM_LEDR;
		private ComboBox comboBox_LSM_LEDM;
		private ComboBox comboBox_LSM_LEDO;
		private ComboBox comboBox_LSM_LED6;
		private ComboBox comboBox_CYC_LigthLed6;
		private ComboBox comboBox_CYC_LigthLedO;
		private ComboBox comboBox_CYC_LigthLedM;
		private ComboBox comboBox_CYC_LigthLedR;
		private ComboBox comboBox_CYC_LigthLedU;
		private CheckBox checkBox_SetDigOut3;
		private CheckBox checkBox_SetDigOut4;
		private CheckBox checkBox_SetDigOut2;
		private CheckBox checkBox_CYC_DO4;
		private CheckBox checkBox_SetDigOut1;
		/// <summary>
		/// Its CheckedChanged sends an LCD command through Control_SetLcdIdle, and Control_SetLcd
		/// reads it to add the value 4.
		/// </summary>
		private CheckBox checkBoxSetLcdIdle;
		private Button Btn_SetLcdLine1;
		private Button Btn_SetLcdBoth;
		private GroupBox groupBox_Lcd;
		private TableLayoutPanel tableLayoutPanel_Lcd;
		private Button Btn_SetLcdLine2;
		/// <summary>
		/// Declared as a Button despite its name. Its click sends a type request.
		/// </summary>
		private Button label_CycleTimeoutCounter;
		/// <summary>
		/// Shown as a toggle button. While checked, the InCyclicRequests state sends a new request
		/// whenever none is pending.
		/// </summary>
		private CheckBox checkBox_CyclecReqRepeat;
		private TabPage tabPage_PowerOn;
		private TableLayoutPanel tableLayoutPanel_PowerOn;
		private ComboBox comboBox_CYC_LigthSwPwrOnCol;
		private Label label_PwrOnLsColor;
		private ComboBox comboBox_CYC_LightSwMPwrOn;
		private Label label_PwrOnLsMode;
		private Label label_PwrOnKeyLed;
		private ComboBox comboBox_CYC_LigthLedPwrOn;
		private GroupBox groupBox_PowerOnLcd;
		private TableLayoutPanel tableLayoutPanel_PowerOnLcd;
		private CheckBox checkBox_CPM_TurnOnLightNow;
		/// <summary>
		/// The power-on text lines allow 16 characters and are padded to 16 in
		/// button_SetPowerOnValue_Click.
		/// </summary>
		private TextBox textBox_CPM_Line1;
		private TextBox textBox_CPM_Line2;
		private Button button_SetPowerOnValue;
		/// <summary>
		/// Shows the power-on write status: neutral after edits, pending after sending, then the
		/// result from the unit.
		/// </summary>
		private Label label_IsEpromWrited;
		/// <summary>
		/// Its click reloads the power-on defaults through Form_OperationUnit_Activated.
		/// </summary>
		private Button button_GetPowerOnDefaults;
	}
}
