/*
 * Shows and edits the parameters of one Modbus device on a COM port. A background thread calls
 * StateMachine on the UI thread roughly every CYCLICUPDATE_INTERVAL milliseconds. StateMachine
 * reads each parameter's properties one at a time, then each value, and builds one
 * TableLayoutPanel per group, chosen from a list box; after that it polls the cyclic parameters in
 * address blocks. Replies reach DevicePanelRxHandler, which queues frames for this port and bus
 * address, and ParseModBusFrame pulls them back out through MobusWaitReply. Control edits go
 * through HandleValueChange, which sends a write and arms an acknowledge timeout that Monitoring
 * checks before any cyclic traffic. ParameterArray, mbusParSet and every per-parameter control
 * array share one index: the parameter's position in the property sequence read from the device.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using static ModbusProtocol;


namespace CYBERA
{
  /// <summary>
  /// All UI work and every StateMachine step run on the UI thread through Invoke. Only
  /// DevicePanelRxHandler may run elsewhere, and it touches nothing but the message queue, under
  /// thisLock.
  /// </summary>
  public class Form_DevicePanel_MBUS : Form_DevicePanel_Base
  {
    //----- general variables
    Form_DevicePanel_Header         parentForm = null;
    /// <summary>
    /// Text for the TimedOut state. Monitoring sets it to the acknowledge or the cyclic timeout
    /// text before switching, and TimedOut compares it with the cyclic text to decide whether to
    /// show a box.
    /// </summary>
    string                          timeoutMessage = StringTable.StringSlot016();

    // set during contructor
    string                          comPort;
    byte                            busAdr;
    ModbusProtocol                  mb;
    string                          deviceName;
    DeviceData                      ddata;
    DeviceState                     ObjectState;

    /// <summary>
    /// Last reason the start-up sequence gave up. It is logged and shown in a message box before
    /// the state moves to Closed.
    /// </summary>
    string                          exitMsg = "";


    string                          windowName;
    /// <summary>
    /// Selected group, which is both a list box index and a Parameter_Table index. It is restored
    /// from Settings per window name in the constructor and in Idle, and reset to 0 in ShowGroups
    /// if it points past the last group.
    /// </summary>
    int                             activeGroup;
    /// <summary>
    /// Counts consecutive cyclic-read timeouts. A valid cyclic reply resets it to 0, and the panel
    /// times out once it exceeds CYCLIC_TIMEOUT_CNT_MAX.
    /// </summary>
    int                             timeoutCounter;

    readonly string ackTimeoutMessage = StringTable.StringSlot2096();
    readonly string cyclicTimeoutMessage = StringTable.StringSlot2097();

    // ModBus Data
    private ModbusData modbusData = new ModbusData();

    // Parameter Set and State
    List<MbusParSet> mbusParSet = new List<MbusParSet>();
    /// <summary>
    /// Round-robin list of cyclic read blocks. It is built once, when the last property reply
    /// arrives, and used by Monitoring to choose each cyclic request.
    /// </summary>
    CycList cycList;
    /// <summary>
    /// Index of the parameter being requested or read. It runs from 0 upward through the property
    /// phase, restarts at 0 for the value phase, and ends equal to the parameter count.
    /// </summary>
    int watchCounter;
    /// <summary>
    /// Index of the most recently created group table. It starts at
    /// GROUP_HEADLINE_MANDATORY_RANGE_END_IDX (-1) and is incremented before each new headline, so
    /// the first group is table 0.
    /// </summary>
    int headlineSelectionIdx;

    // Parameter GUI 
    #region Prameter_GUI_Elements
    public const int                MAX_PARAM_TABLES_COUNT = 50;
    public const int                MAX_PARAM_COUNT = 500;
    /// <summary>
    /// Number of parameters read from the device, set in ShowGroups. AddEventHandler walks
    /// ParameterArray only up to this count.
    /// </summary>
    int                             ParCnt;
    const int                       MAX_STRING_PARAMETER = 25;

    /// <summary>
    /// One table per group, indexed like the list box items, because AddParameterHeadLine adds both
    /// together. At most MAX_PARAM_TABLES_COUNT groups fit.
    /// </summary>
    TableLayoutPanel[]              Parameter_Table         = new TableLayoutPanel[MAX_PARAM_TABLES_COUNT];
    /// <summary>
    /// Per-parameter controls indexed by ParIdx. Only parameters that are added to a table get
    /// entries, and of the value controls only the one matching the parameter's control element is
    /// created.
    /// </summary>
    Label[]                         ParLabel_ParAddr        = new Label[MAX_PARAM_COUNT];
    Label[]                         ParLabel_ParName        = new Label[MAX_PARAM_COUNT];
    Label[]                         ParLabel_ParUnit        = new Label[MAX_PARAM_COUNT];

    TextBox[]                       ParTextBox              = new TextBox[MAX_PARAM_COUNT];
    ComboBox[]                      ParComboBox             = new ComboBox[MAX_PARAM_COUNT];
    CheckBox[]                      ParCheckBox             = new CheckBox[MAX_PARAM_COUNT];
    Button[]                        ParButton               = new Button[MAX_PARAM_COUNT];
    ToolTip[]                       ParTooltip              = new ToolTip[MAX_PARAM_COUNT];

    /// <summary>
    /// Parameter models indexed by ParIdx. Slots at or beyond ParCnt stay null until the device
    /// reports that many parameters, so at most MAX_PARAM_COUNT parameters fit.
    /// </summary>
    Parameter[]                     ParameterArray          = new Parameter[MAX_PARAM_COUNT];
    /// <summary>
    /// False after a group headline the user may not view. While it is false, every following
    /// parameter is marked not viewable, until the next viewable headline sets it true again.
    /// </summary>
    bool                            viewAccessGranted       = true;
    #endregion

    // communication
    Boolean                         watchUpdateActive       = false;
    /// <summary>
    /// Static, so one flag is shared by every panel of this class. When true, the next StateMachine
    /// tick clears it and restarts the whole read sequence from Idle.
    /// </summary>
    static Boolean                  resetCommunication      = false;
    private Thread                  WatchUpdateThread;
    bool                            mainThreadIsRunning = false;
    ComManager                      comMgr = ComManager.Instance;
    /// <summary>
    /// Cyclic, viewable parameters keyed by address; this is the source for the watch tabs.
    /// AddParameter fills it, and the first parameter added for an address keeps the slot.
    /// </summary>
    SortedList<int, Parameter>      watchList = new SortedList<int, Parameter>();
    /// <summary>
    /// Guards mbMsgQueue between the receive callback and the dequeue and clear calls made from
    /// StateMachine and the diagnostic handler.
    /// </summary>
    readonly Object                 thisLock = new Object();
    /// <summary>
    /// Frames received for this port and bus address, waiting to be parsed. They are cleared before
    /// each value request and after the diagnostic dialog so that older replies are not matched.
    /// </summary>
    Queue<MsgData>                  mbMsgQueue = new Queue<MsgData>();
    Stopwatch                       sw = new Stopwatch();

    // Step Enum and StateMachine
    enum PollState { Idle, RequestProperties, AwaitProperties, ReadParameterValues, AwaitParameterValue, ShowGroups, Editing, Monitoring, TimedOut, Closed };
    /// <summary>
    /// Current step of StateMachine. Closed has no case, so once reached the machine does nothing
    /// further until resetCommunication restarts it.
    /// </summary>
    PollState switchStep;

    // Timeout related t   
    public const int MAIN_TIMER_INTERVAL_INIT       = 10;
    public const int CYCLICUPDATE_INTERVAL          = 10;
    /// <summary>
    /// A cyclic request may time out this many times in a row. The next timeout, the fourth with
    /// the value 3, ends the session.
    /// </summary>
    public const int CYCLIC_TIMEOUT_CNT_MAX         = 3;
    const int COOLANT_TIMEOUT_DEFAULT_SIT0   = 300;

    /// <summary>
    /// Three timers drive Monitoring. sendParameterTimeout waits for a read reply, mainTimeout
    /// spaces cyclic requests, and ackParameterTimeout waits for a write reply; Monitoring checks
    /// them in the order ack, send, main.
    /// </summary>
    TimeoutClass                   sendParameterTimeout = new TimeoutClass();
    TimeoutClass                   mainTimeout          = new TimeoutClass();
    TimeoutClass                   ackParameterTimeout  = new TimeoutClass();

    // custom "Watch Window"
    TableLayoutPanel[]   watchWindowPanel = new TableLayoutPanel[TAB_COUNT_WATCH_WINDOW];
    ContextMenuStrip[]   watchWindowCMenu = new ContextMenuStrip[TAB_COUNT_WATCH_WINDOW];
    const int            TAB_COUNT_WATCH_WINDOW = 3;
    const int            ADR_INF_NAME_GOTFOCUS_SIZE = 40;
    const int            VALUE_SIZE = 60;
    const int            WRITE_SIZE = 40;
    const int            UNIT_SIZE = 53;
    const int            PADDINGTOP = 4;
    const int            PADDINGLEFT = 0;
    const int            PADDINGRIGHT = 4;
    const int            PADDINGBOTTOM = 0;
    const int            CON_HEIGHT = 28;
    const int            LIST_WIDTH = 200;

    /// <summary>
    /// Per watch tab, the rows built for that tab, keyed by parameter address. Update_WatchWindow
    /// allocates them and CreateWindowTable_WatchWindow fills them.
    /// </summary>
    SortedList<int, WatchEntry>[] watchEntry = new SortedList<int, WatchEntry>[TAB_COUNT_WATCH_WINDOW];
    /// <summary>
    /// Saved address lists for the watch tabs. It is null until Update_WatchWindow loads it from
    /// Settings, and Clear_WatchWindow sets it back to null so that it is reloaded.
    /// </summary>
    WatchTabPages watchWindow;
    /// <summary>
    /// Set whenever the watch tabs must be rebuilt from the saved lists. Update_WatchWindow
    /// rebuilds the tables and clears it.
    /// </summary>
    bool doWatchUpdateUsingWatchWindowTabSettings = false;
    /// <summary>
    /// WatchEntry information
    /// </summary>
    public class WatchEntry
    {
      /// <summary>
      /// One row of a watch tab. parIdx fixes the row order, pageIdx the tab it belongs to, and the
      /// controls are created empty here and filled by CreateWindowTable_WatchWindow.
      /// </summary>
      public int parIdx;
      public int parAdr;
      public int pageIdx;
      public Label         adrLabel = new Label();
      public Label         nameLabel = new Label();
      public Control       valueControl = new Control();
      public Label         unitLabel = new Label();
      public ToolTip       toolTip = new System.Windows.Forms.ToolTip();
    }

    private IContainer components;
    ListBox listbox;
    TableLayoutPanel tlpanel;
    TabControl tabControl;
    TabPage tabPage;
    TabPage tabPage1;
    TabPage tabPage2;

    /// <summary>
    /// A group index of -1 means no headline has been seen yet. A viewable parameter arriving in
    /// that state gets a default group created for it.
    /// </summary>
    const int GROUP_HEADLINE_MANDATORY_RANGE_END_IDX = -1;
    const int GROUP_HEADLINE_MANDATORY_RANGE_START_IDX = 0;
    public const int GROUP_HEADLINE_ID_FACTOR = 10000;

    // Constructor**************************************************************
    public Form_DevicePanel_MBUS(Form_DevicePanel_Header parent, DeviceData dd)
    {
      InitializeComponent();
      parentForm = parent;
      Owner        = parentForm.Owner;
      ddata        = dd;
      comPort      = dd.comPort;
      busAdr       = dd.adr;
      deviceName   = dd.name;

      mb           = new ModbusProtocol();
      // Registers DevicePanelRxHandler with the shared port manager so that incoming frames start
      // queuing at once. OnFormClosing releases the port with the same handler.
      comMgr.ConnectPort(comPort, dd.protocolType, new Action<string, MsgData>(DevicePanelRxHandler), 0, Parity.None);
      // The window name joins port, bus address and device name. It is the key for saved bounds,
      // the selected group and the watch-tab lists in Settings.
      windowName = string.Join(StringTable.StringSlot133(), comPort, busAdr.ToString(), deviceName);
      Settings.Bounds(WndType.Device, windowName, DesktopBounds, WindowState);
      activeGroup = Settings.ParGroup(windowName);
      Text = StringTable.StringSlot537() + comPort + StringTable.StringSlot172() + busAdr.ToString() + StringTable.StringSlot188() + deviceName;

      Logger2.Info(StringTable.StringSlot2098() + Text);
      tlpanel.ColumnStyles[0] = new ColumnStyle(SizeType.Absolute, LIST_WIDTH);
      // The polling thread is only created here. It is started from the Shown event, so
      // StateMachine never runs before the form is first displayed.
      mainThreadIsRunning = true;
      WatchUpdateThread = new Thread(this.WatchUpdateThreadRun);
      WatchUpdateThread.Name = StringTable.StringSlot2099() + windowName; 
      WatchUpdateThread.IsBackground = true;
    }

    /// <summary>
    /// Handler for the Shown event, wired in InitializeComponent. Shown is raised only the first
    /// time the form is displayed, so Start is called once.
    /// </summary>
    private void WatchUpdateThreadRun(object sender, EventArgs e)
    {
        WatchUpdateThread.Start();
    }

    public override string GetWindowName()
    {
      return windowName;
    }

    public override void SetForeground(bool mode)
    {
      Logger2.Debug(string.Format(StringTable.StringSlot2100(), windowName, mode));
    }

    public override DeviceState GetStatus()
    {
      return ObjectState;
    }


    // Thread Function/Main loop *************************************************

    private void WatchUpdateThreadRun()
    {
      
      Logger2.Verbose(string.Format(StringTable.StringSlot363(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
      // Runs until OnFormClosing clears mainThreadIsRunning. Each pass runs one StateMachine step
      // and then sleeps, so a state that only waits re-checks its reply or timeout about every
      // CYCLICUPDATE_INTERVAL milliseconds.
      while (mainThreadIsRunning == true)
      {
        // Nothing is invoked until the layout panel's window handle exists, because Invoke needs a
        // handle to marshal onto.
        if (tlpanel.IsHandleCreated)
        {
          try
          {
            // Invoke is synchronous. The thread waits for the step to finish, and any exception
            // the step throws comes back here and is swallowed, so only that one tick is lost.
            this.Invoke((MethodInvoker)(() =>
            {
              StateMachine();
            }));
          }
          catch { };
        }
        // The sleep paces the polling loop. CYCLICUPDATE_INTERVAL is also the value Monitoring
        // passes to mainTimeout.Set.
        Thread.Sleep(CYCLICUPDATE_INTERVAL);
      }
      Logger2.Verbose(string.Format(StringTable.StringSlot2101(), Thread.CurrentThread.Name, Thread.CurrentThread.ManagedThreadId));
      return;
    }

    /// <summary>
    /// Adds the MODBUS diagnostic button and enables the FCT controls
    /// </summary>     
    private void AdaptFctControls()
    {
      Button tool = new Button();
      // The diagnostic button is added only for user levels above the default. Every level gets
      // the function buttons enabled in the next call.
      if (Settings.UserLevel > UserLevel.USER_LEVEL_DEFAULT)
      {
        tool = new Button { Text = StringTable.StringSlot2102(), Tag = FCT_MODE.MODBUS_DIAG };
        tool.Click += new EventHandler(Fct_MB_Diag_Click);
        parentForm.AddFctControl(FCT_MODE.MODBUS_DIAG, tool);
      }

      // Enables all function controls of the header form. Clear_Device_Tab disables them again
      // with the same call and false.
      parentForm.ModifyFctButton(FCT_MODE.ALL_CTRLS, true, StringTable.StringSlot016());
    }

    /// <summary>
    /// Disposes every group table and per-parameter control and empties the parameter list, the
    /// watch list, the group list box and the watch tabs. It runs at the start of each read
    /// sequence and when the form closes.
    /// </summary>
    private void Clear_Device_Tab()
    {
      int i;
      for (i = 0; i < MAX_PARAM_TABLES_COUNT; i++)
      {
        if (Parameter_Table[i] != null)
          Parameter_Table[i].Dispose();
      }
      for (i = 0; i < MAX_PARAM_COUNT; i++)
      {
        if (ParLabel_ParAddr[i] != null)
          ParLabel_ParAddr[i].Dispose();
        if (ParLabel_ParName[i] != null)
          ParLabel_ParName[i].Dispose();
        if (ParLabel_ParUnit[i] != null)
          ParLabel_ParUnit[i].Dispose();
        if (ParTextBox[i] != null)
          ParTextBox[i].Dispose();
        if (ParComboBox[i] != null)
          ParComboBox[i].Dispose();
        if (ParCheckBox[i] != null)
          ParCheckBox[i].Dispose();
        if (ParButton[i] != null)
          ParButton[i].Dispose();
        if (ParTooltip[i] != null)
          ParTooltip[i].Dispose();
      }
      // ParCnt goes back to 0 so that AddEventHandler ignores stale entries until ShowGroups sets
      // the new count.
      ParCnt = 0;
      mbusParSet.Clear();
      watchList.Clear();
      listbox.Items.Clear();
      Clear_WatchWindow();
      parentForm.ModifyFctButton(FCT_MODE.ALL_CTRLS, false, StringTable.StringSlot016());
    }

    /// <summary>
    /// One step of the device session, called once per polling tick. The path is Idle, then
    /// RequestProperties and AwaitProperties for each parameter, then ReadParameterValues and
    /// AwaitParameterValue for each value, then ShowGroups, Editing and Monitoring; failures end in
    /// Closed, directly or through TimedOut.
    /// </summary>
    private void StateMachine()
    {
      // A pending reset overrides whatever step was running.
      if (resetCommunication)
      {
        resetCommunication = false;
        switchStep = PollState.Idle;
      }
      switch (switchStep)
      {
        // Idle resets the UI and counters and disables group selection until ShowGroups has built
        // every table.
        case PollState.Idle:
          Clear_Device_Tab();
          activeGroup = Settings.ParGroup(windowName);
          // The property phase starts at parameter index 0, and no group exists yet (-1).
          watchCounter = GROUP_HEADLINE_MANDATORY_RANGE_START_IDX;
          headlineSelectionIdx = GROUP_HEADLINE_MANDATORY_RANGE_END_IDX;
          listbox.Enabled = false;
          switchStep = PollState.RequestProperties;
          break;

        case PollState.RequestProperties:
          // Asks the device for the properties of parameter watchCounter. The device answers one
          // parameter per request and signals with moreFollows whether another exists.
          mb.SendReadParProperties(comPort, busAdr, watchCounter, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          // Arms the reply timeout that the no-reply branch of AwaitProperties checks.
          sendParameterTimeout.Set(MAX_PARAM_COUNT);
          switchStep = PollState.AwaitProperties;
          break;

        case PollState.AwaitProperties:
          int mbStatus;
          // ParseModBusFrame returns 0 for no reply, 1 for a valid reply and -1 for an exception
          // reply, as the case labels below show. It takes frames from the queue through
          // MobusWaitReply.
          mbStatus = mb.ParseModBusFrame(comPort, busAdr, out modbusData, MobusWaitReply);
          switch (mbStatus)
          {
            case 0:  //no reply
              // The session gives up only when the timeout has run out and the port manager
              // reports the port free. Until then, each tick simply waits again.
              if ((sendParameterTimeout.TimeOver(false)) && (comMgr.IsPortFree(comPort)))
              {
                sendParameterTimeout.Disable();
                exitMsg = StringTable.StringSlot2109();
                Logger2.Info(exitMsg);
                TalmeroMessageBox.Show(StringTable.StringSlot2108() + exitMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ObjectState = DeviceState.CLOSE;
                switchStep = PollState.Closed;
              }
              break;

            case 1:  //valid Reply
              // Only a properties reply for the requested index is accepted. Anything else is
              // dropped, and the state keeps waiting under the same timeout.
              if ((modbusData.fc == MB_FC.CYBERA_PARA_PROPERTIES)
                && (modbusData.fc100 != null)
                &&(modbusData.fc100.parIdx==watchCounter))
              {
                Logger2.Debug(string.Format(StringTable.StringSlot2103(), watchCounter, modbusData.fc100.mbusParSet.ParameterAddress));
                // mbusParSet was cleared in Idle and grows by one per accepted reply, so
                // mbusParSet[watchCounter] is always the entry just added.
                mbusParSet.Add(modbusData.fc100.mbusParSet);
                ParameterArray[watchCounter] = new Parameter();
                ParameterArray[watchCounter].parData.ParIdx = watchCounter;
                ParameterArray[watchCounter].parData.ParAddr = mbusParSet[watchCounter].ParameterAddress;
                ParameterArray[watchCounter].parData.Name = mbusParSet[watchCounter].name;
                ParameterArray[watchCounter].parData.Unit = mbusParSet[watchCounter].unit;

                ParameterArray[watchCounter].parData.DataType = mbusParSet[watchCounter].dataType;
                ParameterArray[watchCounter].parData.AccessRights = (UInt16)mbusParSet[watchCounter].accessRights;
                ParameterArray[watchCounter].parData.ControlElement = mbusParSet[watchCounter].ctrlElement;

                // Bit 0 of modeBits marks a parameter for cyclic polling. CycList uses the same
                // bit to build its read blocks.
                ParameterArray[watchCounter].CyclicUpdate = Convert.ToBoolean(mbusParSet[watchCounter].modeBits & 0x0001) ? true : false;

                // Default, min and max are copied in the representation the data type uses. Bool
                // keeps only a default and Enum only a raw default; other types log an error and
                // keep no limits.
                switch (ParameterArray[watchCounter].parData.DataType)
                {
                  case DType.U32:
                  case DType.Hex32:
                  case DType.Bin32:
                    ParameterArray[watchCounter].parData.DefaultValueU32 = (UInt32)(mbusParSet[watchCounter].defaultValue);
                    ParameterArray[watchCounter].parData.MinValueU32 = (UInt32)(mbusParSet[watchCounter].minValue);
                    ParameterArray[watchCounter].parData.MaxValueU32 = (UInt32)(mbusParSet[watchCounter].maxValue);
                    break;

                  case DType.I32:
                    ParameterArray[watchCounter].parData.DefaultValueI32 = Convert.ToInt32(mbusParSet[watchCounter].defaultValue);
                    ParameterArray[watchCounter].parData.MinValueI32 = Convert.ToInt32(mbusParSet[watchCounter].minValue);
                    ParameterArray[watchCounter].parData.MaxValueI32 = Convert.ToInt32(mbusParSet[watchCounter].maxValue);
                    break;

                  case DType.Bool:
                    ParameterArray[watchCounter].parData.DefaultValueBool = Convert.ToBoolean(mbusParSet[watchCounter].defaultValue);
                    break;

                  case DType.Enum:
                    ParameterArray[watchCounter].parData.DefaultValueEnum = mbusParSet[watchCounter].defaultValue;
                    break;

                  default:
                    Logger2.Error(string.Format(StringTable.StringSlot2104(), modbusData.fc100.mbusParSet.ParameterAddress));
                    break;
                }

                // Enum texts are copied only when keys and values pair up one to one. With 3 keys
                // and 2 values, the list stays empty.
                if ((mbusParSet[watchCounter].enumKey.Count > 0)
                  && (mbusParSet[watchCounter].enumKey.Count == mbusParSet[watchCounter].enumValue.Count))
                {
                  ParameterArray[watchCounter].parPD16_32.pd16Enums.Clear();
                  for (int i = 0; i < mbusParSet[watchCounter].enumKey.Count; i++)
                    ParameterArray[watchCounter].parPD16_32.pd16Enums.Add(new PD16EnumEntry(mbusParSet[watchCounter].enumKey[i], mbusParSet[watchCounter].enumValue[i]));
                }

                // The parameter is tagged with the current group before the headline and
                // visibility checks below, which may create a default group and change it.
                ParameterArray[watchCounter].grpSelectionIdx = headlineSelectionIdx;
                ParameterArray[watchCounter].tag = ParameterArray[watchCounter].parData.ParAddr;
                ParameterArray[watchCounter].viewPermission = Form_ApplicationSetting.UserLevelViewPermission(ParameterArray[watchCounter].parData.AccessRights);
                ParameterArray[watchCounter].writePermission = Form_ApplicationSetting.UserLevelWritePermission(ParameterArray[watchCounter].parData.AccessRights);

                // A headline adds a new group only if the user may view it. Otherwise it hides all
                // following parameters up to the next viewable headline.
                if (ParameterArray[watchCounter].parData.DataType == DType.GroupHeadline)
                {
                  if (ParameterArray[watchCounter].viewPermission)
                  {
                    headlineSelectionIdx++;
                    AddParameterHeadLine(headlineSelectionIdx, ParameterArray[watchCounter].parData.Name);
                    viewAccessGranted = true;      
                  }
                  else
                  {
                    Logger2.Debug(StringTable.StringSlot2105() + ParameterArray[watchCounter].parData.Name);
                    viewAccessGranted = false;
                  }
                }
                else
                {
                  if (viewAccessGranted)
                  {
                    if (ParameterArray[watchCounter].viewPermission)
                    {
                      // Example: a viewable parameter arrives before any headline.
                      // headlineSelectionIdx goes from -1 to 0, a default group table 0 is
                      // created, and the parameter joins it; a later headline then becomes group
                      // 1.
                      if (ParameterArray[watchCounter].grpSelectionIdx == GROUP_HEADLINE_MANDATORY_RANGE_END_IDX)//group 0 headline
                      {
                        headlineSelectionIdx++;
                        AddParameterHeadLine(headlineSelectionIdx, StringTable.StringSlot2106());
                        ParameterArray[watchCounter].grpSelectionIdx = headlineSelectionIdx;
                      }
                      AddParameter(ParameterArray[watchCounter]);
                    }
                  }
                  else
                    ParameterArray[watchCounter].viewPermission = false;
                }

                // moreFollows decides between requesting the next index and ending the property
                // phase.
                if (modbusData.fc100.moreFollows)
                {
                  watchCounter++;
                  switchStep = PollState.RequestProperties;
                }
                else
                {
                  // The last property has arrived. The value phase restarts at index 0, and the
                  // cyclic read blocks are built from every parameter's mode bits.
                  watchCounter = 0;
                  cycList = new CycList(mbusParSet);
                  switchStep = PollState.ReadParameterValues;
                }
              }
              break;

            // An exception reply to a property request ends the session at once, with the function
            // code and exception code in the message.
            case -1: //exception valid
              exitMsg = string.Format(StringTable.StringSlot2107(), modbusData.fc, modbusData.exc);
              Logger2.Info(exitMsg);
              TalmeroMessageBox.Show(StringTable.StringSlot2108() + exitMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
              ObjectState = DeviceState.CLOSE;
              switchStep = PollState.Closed;
              break;

            default:
              break;
          }
          break;

        case PollState.ReadParameterValues:
          // Skips group headlines, which carry no value. The inner break leaves the loop with
          // watchCounter still on the parameter just requested, so the check below does not
          // advance the state.
          while (watchCounter < mbusParSet.Count())
          {
            if (mbusParSet[watchCounter].dataType != DType.GroupHeadline)
            {
              FC_DATA requestInfo = new FC_DATA();
              requestInfo.rdStartAdr = mbusParSet[watchCounter].ParameterAddress;
              requestInfo.dataType = mbusParSet[watchCounter].dataType;
              requestInfo.rdQuantity = 1;
              Logger2.Debug(string.Format(StringTable.StringSlot2110(), requestInfo.rdStartAdr));
              // Queued frames are dropped before the request so that a late reply to an earlier
              // request cannot be taken for this value.
              lock (thisLock) { mbMsgQueue.Clear(); }
              mb.SendReadParaValue(comPort, busAdr, requestInfo, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
              sendParameterTimeout.Set(100);
              switchStep = PollState.AwaitParameterValue;
              break;
            }
            watchCounter++;
          }

          // True only after the last parameter has been handled: every remaining entry was a
          // headline, or the last reply has been stored.
          if (watchCounter >= mbusParSet.Count())
          {
            switchStep = PollState.ShowGroups;
          }
          break;

        case PollState.AwaitParameterValue:
          mbStatus = mb.ParseModBusFrame(comPort, busAdr, out modbusData, MobusWaitReply);
          // Here an exception reply is treated like silence. Only the timeout, together with a
          // free port, ends the session.
          if ((mbStatus == 0) || (mbStatus == -1))
          {
            if ((sendParameterTimeout.TimeOver(false)) && (comMgr.IsPortFree(comPort)))
            {
              sendParameterTimeout.Disable();
              exitMsg = StringTable.StringSlot2109();
              Logger2.Info(exitMsg);
              TalmeroMessageBox.Show(StringTable.StringSlot2108() + exitMsg, Text, MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
              ObjectState = DeviceState.CLOSE;
              switchStep = PollState.Closed;
            }
          }
          else if ((mbStatus == 1)
              && ((modbusData.fc == MB_FC.READ_HOLD_REGISTERS)||(modbusData.fc== MB_FC.CYBERA_STRING_PARAMETER))
              && (modbusData.fcData != null))
          {
            // The first register of the reply is stored in the field for the data type; String
            // replies use strValue instead. watchCounter still indexes the parameter that was
            // requested.
            switch (ParameterArray[watchCounter].parData.DataType)
            {
              case DType.U32:
              case DType.Hex32:
              case DType.Bin32:
                ParameterArray[watchCounter].parData.ValueU32 = modbusData.fcData.rdValues[0];
                break;

              case DType.I32:
                ParameterArray[watchCounter].parData.ValueI32 = modbusData.fcData.rdValues[0];
                break;

              case DType.Bool:
                ParameterArray[watchCounter].parData.ValueBool = (Convert.ToBoolean(modbusData.fcData.rdValues[0]));
                break;

              case DType.Enum:
                ParameterArray[watchCounter].parData.ValueEnum = modbusData.fcData.rdValues[0];
                break;

              case DType.String:
                ParameterArray[watchCounter].parData.ValueString = modbusData.fcData.strValue;
                break;

              default:
                Logger2.Debug(StringTable.StringSlot413());
                break;
            }
            // Controls exist only for viewable parameters, so only those are refreshed.
            if (ParameterArray[watchCounter].viewPermission)
              UpdateParameter(ParameterArray[watchCounter]);
            watchCounter++;
            switchStep = PollState.ReadParameterValues;
          }
          break;

        case PollState.ShowGroups:
          ParCnt = watchCounter;
          // A saved group index past the current list, for example 4 when the device now reports 3
          // groups, falls back to the first group.
          if (activeGroup >= listbox.Items.Count)
            activeGroup = 0;
          listbox.SelectedIndex = activeGroup;
          GroupSelection_ShowParameter(listbox.SelectedIndex);
          listbox.Enabled = true;
          // Edit handlers are attached only now, after every control holds its initial value, so
          // loading values does not trigger writes.
          AddEventHandler();
          AdaptFctControls();
            switchStep = PollState.Editing;
          break;

        case PollState.Editing:
          // Enables cyclic polling and arms the first cyclic delay. No read or write reply is
          // outstanding at this point.
          watchUpdateActive = true;
          mainTimeout.Set(CYCLICUPDATE_INTERVAL);
          ackParameterTimeout.Disable();
          sendParameterTimeout.Disable();
          listbox.Focus();
          switchStep = PollState.Monitoring;
          break;
        case PollState.Monitoring:
          // A write waiting for its acknowledgement takes priority. Cyclic replies are not parsed
          // while it is pending.
          if (ackParameterTimeout.IsRunning())
          {
            mbStatus = mb.ParseModBusFrame(comPort, busAdr, out modbusData, MobusWaitReply);
            switch (mbStatus)
            {
              case 1:  //valid
                // Accepts the reply to a read/write-multiple request that carries data, or a
                // string-parameter reply. The echoed start address identifies the parameter.
                if (((modbusData.fc == MB_FC.RD_WR_MULTI_REGISTERS) && (modbusData.fcData.rdValues.Count > 0))
                    || (modbusData.fc == MB_FC.CYBERA_STRING_PARAMETER))
                {
                  Logger2.Debug(string.Format(StringTable.StringSlot2111(), modbusData.fcData.rdStartAdr));
                  // Finds the parameter by address rather than by index, because the reply carries
                  // only the register address.
                  int parameterTableID = ParameterArray.FirstOrDefault(d => (d.parData.ParAddr == modbusData.fcData.rdStartAdr)).parData.ParIdx;

                  switch (ParameterArray[parameterTableID].parData.DataType)
                  {
                    case DType.U32:
                    case DType.Time:
                    case DType.Hex32:
                    case DType.Bin32:
                      ParameterArray[parameterTableID].parData.ValueU32 = modbusData.fcData.rdValues[0];
                      break;

                    case DType.I32:
                      ParameterArray[parameterTableID].parData.ValueI32 = modbusData.fcData.rdValues[0];
                      break;

                    case DType.Bool:
                      ParameterArray[parameterTableID].parData.ValueBool = (Convert.ToBoolean(modbusData.fcData.rdValues[0]));
                      break;

                    case DType.Enum:
                      ParameterArray[parameterTableID].parData.ValueEnum = modbusData.fcData.rdValues[0];
                      break;

                    case DType.String:
                      ParameterArray[parameterTableID].parData.ValueString = modbusData.fcData.strValue;
                      break;

                    default:
                      break;
                  }
                  UpdateParameter(ParameterArray[parameterTableID]);
                  ackParameterTimeout.Disable();
                  mainTimeout.Set(CYCLICUPDATE_INTERVAL);
                }
                break;

              // An exception reply to a write shows the device's description and ends the session
              // with TIMEOUT status.
              case -1: //exception valid
                TalmeroMessageBox.Show(modbusData.excDesc, StringTable.StringSlot2112(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                ObjectState = DeviceState.TIMEOUT;
                switchStep = PollState.Closed;
                break;

              case 0:  //no reply
                // Without an acknowledgement in time, the session ends through TimedOut, which
                // shows the acknowledge timeout text.
                if (ackParameterTimeout.TimeOver(true))
                {
                  timeoutMessage = ackTimeoutMessage;
                  switchStep = PollState.TimedOut;
                }
                break;

              default:
                break;
            }
          }
          else if (sendParameterTimeout.IsRunning())
          {
            // A cyclic read is outstanding. Its reply covers a block of consecutive registers.
            mbStatus = mb.ParseModBusFrame(comPort, busAdr, out modbusData, MobusWaitReply);
            switch (mbStatus)
            {
              case 1:  //valid
                // Each value belongs to the next address. Example: a block starting at 10 with
                // three values updates the parameters at 10, 11 and 12.
                foreach (UInt16 data in modbusData.fcData.rdValues)
                {
                  int parameterTableID = ParameterArray.FirstOrDefault(d => (d.parData.ParAddr == modbusData.fcData.rdStartAdr)).parData.ParIdx;

                  switch (ParameterArray[parameterTableID].parData.DataType)
                  {
                    case DType.U32:
                    case DType.Time:
                    case DType.Hex32:
                    case DType.Bin32:
                      ParameterArray[parameterTableID].parData.ValueU32 = data;
                      break;

                    case DType.I32:
                      ParameterArray[parameterTableID].parData.ValueI32 = data;
                      break;

                    case DType.Bool:
                      ParameterArray[parameterTableID].parData.ValueBool = (Convert.ToBoolean(data));
                      break;

                    case DType.Enum:
                      ParameterArray[parameterTableID].parData.ValueEnum = data;
                      break;

                    default:
                      break;
                  }

                  // The displayed value is left alone while the user is editing the control, so
                  // typing is not overwritten. Hidden and non-cyclic parameters still have their
                  // stored values updated.
                  if (ParameterArray[parameterTableID].viewPermission)
                  {
                    if ((ParameterArray[parameterTableID].CyclicUpdate)
                      && (ParameterArray[parameterTableID].ControlIsFocused == FocusState.False))
                    {
                      UpdateParameter(ParameterArray[parameterTableID]);
                      UpdateWatchWindow(ParameterArray[parameterTableID]);
                    }
                  }
                  // Advances the start address in the reply itself, so the lookup for the next
                  // value finds the following register.
                  modbusData.fcData.rdStartAdr++;
                }

                // After a valid block the watch tabs are refreshed, the timeout count resets, and
                // the next cyclic request is scheduled.
                BuildWatchList();
                timeoutCounter = 0;
                sendParameterTimeout.Disable();
                mainTimeout.Set((CYCLICUPDATE_INTERVAL));
                ackParameterTimeout.Disable();
                break;

              case -1: //exception valid
                ObjectState = DeviceState.CLOSE;
                switchStep = PollState.Closed;
                break;

              case 0:  //no reply
                if (sendParameterTimeout.TimeOver(true))
                {
                  // Counts consecutive misses. With CYCLIC_TIMEOUT_CNT_MAX = 3, misses 1 to 3 only
                  // log and re-arm the delay, and the fourth ends the session.
                  timeoutCounter++;
                  if (timeoutCounter > CYCLIC_TIMEOUT_CNT_MAX)
                  {
                    Logger2.Warn(string.Format(StringTable.StringSlot2113(), comPort, busAdr));
                    timeoutMessage = cyclicTimeoutMessage;
                    switchStep = PollState.TimedOut;
                  }
                  else
                  {
                    Logger2.Warn(string.Format(StringTable.StringSlot2114(), comPort, busAdr, timeoutCounter));
                    mainTimeout.Set(CYCLICUPDATE_INTERVAL);
                  }
                }
                break;

              default:
                break;
            }
          }
          else if (watchUpdateActive)
          {
            // No reply is outstanding. When the delay runs out, the next block from CycList is
            // requested; with no cyclic parameters nothing is ever sent.
            if (mainTimeout.TimeOver(true))
            {
              mainTimeout.Disable();
              FC_DATA requestInfo = new FC_DATA();
              // requestInfo's read fields are filled directly by the out arguments, so the request
              // carries the block's start address and register count.
              if (cycList.GetNextCyclicRequest(out requestInfo.rdStartAdr, out requestInfo.rdQuantity))
              {
                mb.SendReadParaValue(comPort, busAdr, requestInfo, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
                sendParameterTimeout.Set((MAX_PARAM_COUNT));
              }
            }
          }
          break;

        case PollState.TimedOut:
          // A cyclic timeout closes silently after its log warning. Other timeouts show their text
          // in a message box.
          if (timeoutMessage.CompareTo(cyclicTimeoutMessage) != 0)
            TalmeroMessageBox.Show(StringTable.StringSlot2115() + timeoutMessage, Text + StringTable.StringSlot2116(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          ObjectState = DeviceState.TIMEOUT;
          switchStep = PollState.Closed;
          break;

        default:
          break;
      }
    }

    /// <summary>
    /// Stops both reply timeouts and schedules the next cyclic request after
    /// MAIN_TIMER_INTERVAL_INIT, which returns Monitoring to plain polling.
    /// </summary>
    private void PostWriteParameterAction()
    {
      ackParameterTimeout.Disable();
      sendParameterTimeout.Disable();
      mainTimeout.Set(MAIN_TIMER_INTERVAL_INIT);
    }

    /// <summary>
    /// Called right after a write is sent. It stops cyclic polling and arms the acknowledgement
    /// timeout, so Monitoring parses the write reply before any cyclic traffic.
    /// </summary>
    private void PreWriteParameterAction()
    {
      mainTimeout.Disable();
      sendParameterTimeout.Disable();
      ackParameterTimeout.Set(MAX_PARAM_COUNT);
    }

    /// <summary>
    /// Creates the table for a new group and adds its name to the list box. Because both are added
    /// together, list box index and Parameter_Table index stay equal.
    /// </summary>
    private void AddParameterHeadLine(int selectionIdx, string parName)
    {
      
      Parameter_Table[selectionIdx] = new TableLayoutPanel();
      // Every group table shares cell (1,0) of the layout. Only the table made visible by
      // GroupSelection_ShowParameter shows.
      tlpanel.Controls.Add(Parameter_Table[selectionIdx], 1, 0);
      Parameter_Table[selectionIdx].Dock = DockStyle.Fill;
      Parameter_Table[selectionIdx].AutoScroll = true;
      Parameter_Table[selectionIdx].RowCount = 1;
      Parameter_Table[selectionIdx].ColumnCount = 4;

      Parameter_Table[selectionIdx].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ADR_INF_NAME_GOTFOCUS_SIZE));
      Parameter_Table[selectionIdx].ColumnStyles.Add(new ColumnStyle(SizeType.Percent   , 60F));
      Parameter_Table[selectionIdx].ColumnStyles.Add(new ColumnStyle(SizeType.Percent   , 40F));
      Parameter_Table[selectionIdx].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute , UNIT_SIZE));
      Parameter_Table[selectionIdx].Padding = new Padding(PADDINGLEFT, PADDINGTOP, PADDINGRIGHT, PADDINGBOTTOM);

      listbox.Items.Add(parName);
      // Selecting the new item raises SelectedIndexChanged, which shows this table and saves its
      // index as the group.
      listbox.SelectedIndex = selectionIdx;
    }

    /// <summary>
    /// Hides every existing table, shows the selected one and saves the index in Settings under the
    /// window name, so the next Idle restores it.
    /// </summary>
    private void GroupSelection_ShowParameter(Int32 selectionTableIdx)
    {
      for (Int32 tableID = 0; tableID < MAX_PARAM_TABLES_COUNT; tableID++)
      {
        if (Parameter_Table[tableID] != null)
          Parameter_Table[tableID].Visible = false;
      }

      Parameter_Table[selectionTableIdx].Visible = true;
      Settings.ParGroup(windowName, selectionTableIdx);
    }

    /// <summary>
    /// Ignores the -1 index that a ListBox reports while it has no selection, for example after its
    /// items are cleared.
    /// </summary>
    private void SelectedIndexChanged(object sender, EventArgs e)
    {
      if (listbox.SelectedIndex >= 0)
        GroupSelection_ShowParameter(listbox.SelectedIndex);
    }

    // Functions for Cylic Request -----------------------------------------------------------------

    public class CycList
    {
      /// <summary>
      /// Read blocks keyed by start address, with the register count as value. SortedList keeps
      /// them in address order.
      /// </summary>
      SortedList<int, int> requestList = new SortedList<int, int>();
      int currIdx = -1;

      /// <summary>
      /// Merges cyclic parameters whose addresses follow one another in list order into single
      /// blocks. Example: cyclic parameters at 5, 6, 7 and 12 give the blocks {5:3, 12:1}.
      /// </summary>
      public CycList(List<MbusParSet> mbusParameter)
      {
        int startAdr = 0;
        int quantity = 0;
        requestList.Clear();
        foreach (MbusParSet par in mbusParameter)
        {
          if (Convert.ToBoolean(par.modeBits & 0x0001))
          {
            // The address extends the current block only if it is exactly one past the block's
            // end. Starting from startAdr 0 and quantity 0, a first parameter at address 0 also
            // counts as the start of a block.
            if (par.ParameterAddress == startAdr + quantity)
              quantity++;
            else
            {
              if (quantity > 0)
                requestList.Add(startAdr, quantity);
              startAdr = par.ParameterAddress;
              quantity = 1;
            }
          }
        }
        // Stores the last open block, which the loop itself never closes.
        if (quantity > 0)
          requestList.Add(startAdr, quantity);

        currIdx = -1;
      }

      /// <summary>
      /// Returns the blocks in turn and wraps around. With two blocks, currIdx goes -1, 0, 1, 0, 1
      /// and so on. It returns false, with both outputs 0, only when there are no cyclic
      /// parameters.
      /// </summary>
      public bool GetNextCyclicRequest(out Int32 startAdr, out Int32 quantity)
      {
        startAdr = 0;
        quantity = 0;
        if (requestList.Count > 0)
        {
          // currIdx starts at -1, so the first call yields block 0.
          if (++currIdx >= requestList.Count)
          {
            currIdx = 0;
          }
          startAdr = requestList.Keys[currIdx];
          quantity = requestList.Values[currIdx];
          return true;
        }
        return false;
      }
    }

    //// AddParameter *************************************************
    private void AddParameter(Parameter par)
    {
      Control   parameterControl = null;
      string    TooltipText = StringTable.StringSlot016();
      bool      IsTextbox = false;
      // Each table starts with RowCount 1, and RowCount grows by one per added parameter. The
      // first parameter therefore goes into row 0, the second into row 1, and so on.
      Int32     firstEmptyRow = Parameter_Table[par.grpSelectionIdx].RowCount - 1;
      CElement  ctlElem = par.parData.ControlElement;

      // Without write permission, edit controls are turned into labels. This changes the
      // parameter's ControlElement, which AddEventHandler and UpdateParameter then see.
      switch (ctlElem)
      {
        case CElement.TextBox:
          if (!par.writePermission)
            par.parData.ControlElement = CElement.Label;
          break;

        case CElement.DropDownList:
          if (!par.writePermission)
            par.parData.ControlElement = CElement.Label;
          break;

        default:

          break;
      }

      ParLabel_ParAddr[par.parData.ParIdx] = new Label();
      ParLabel_ParAddr[par.parData.ParIdx].Text = par.parData.ParAddr.ToString(StringTable.StringSlot1563());
      ParLabel_ParAddr[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
      ParLabel_ParAddr[par.parData.ParIdx].Dock = DockStyle.Fill;
      ParLabel_ParAddr[par.parData.ParIdx].Margin = new Padding(0);
      ParLabel_ParAddr[par.parData.ParIdx].Tag = par.parData.ParAddr;

      ParLabel_ParName[par.parData.ParIdx] = new Label();
      ParLabel_ParName[par.parData.ParIdx].Text = par.parData.Name;
      ParLabel_ParName[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
      ParLabel_ParName[par.parData.ParIdx].Dock = DockStyle.Fill;
      ParLabel_ParName[par.parData.ParIdx].Tag = par.parData.ParAddr;

      ParLabel_ParUnit[par.parData.ParIdx] = new Label();
      ParLabel_ParUnit[par.parData.ParIdx].Text = par.parData.Unit;
      ParLabel_ParUnit[par.parData.ParIdx].TextAlign = ContentAlignment.MiddleLeft;
      ParLabel_ParUnit[par.parData.ParIdx].Dock = DockStyle.Fill;

      // Cyclic parameters are drawn in blue and get a context menu for pinning them to one of the
      // watch tabs.
      if (par.CyclicUpdate)
      {
        ParLabel_ParName[par.parData.ParIdx].ForeColor = Color.Blue;
        ParLabel_ParAddr[par.parData.ParIdx].ForeColor = Color.Blue;
        ContextMenuStrip cms = new ContextMenuStrip();
        cms.ShowCheckMargin = false;
        cms.ShowImageMargin = false;
        // The menu carries the parameter index and each item carries its tab index.
        // ContextMenu_AddParameter reads both.
        cms.Tag = par.parData.ParIdx;
        for (int i = 0; i < TAB_COUNT_WATCH_WINDOW; i++)
        {
          cms.Items.Add(new ToolStripMenuItem(string.Format(StringTable.StringSlot2117(), i + 1), null, this.ContextMenu_AddParameter) { Tag = i });
        }
        ParLabel_ParName[par.parData.ParIdx].ContextMenuStrip = cms;
        // add to dictionary list for the "watch window"
        if (!watchList.ContainsKey(par.parData.ParAddr))
        {
          // Only the first parameter with a given address enters the watch list.
          watchList.Add(par.parData.ParAddr, par);
        }
      }

      // Re-read after the possible demotion above, so the control built matches the effective
      // element.
      ctlElem = par.parData.ControlElement;
      switch (ctlElem)
      {
        // Labels and colour indicators use a read-only TextBox. It has no Tag, because no handler
        // needs to find its parameter.
        case CElement.Label:
        case CElement.ColorIndicator:
          ParTextBox[par.parData.ParIdx] = new TextBox();
          ParTextBox[par.parData.ParIdx].Dock = DockStyle.Fill;
          ParTextBox[par.parData.ParIdx].ReadOnly = true;
          parameterControl = ParTextBox[par.parData.ParIdx];

          switch (par.parData.DataType)
          {
            case DType.U32:
            case DType.I32:
            case DType.F32:
            case DType.Time:
            case DType.Hex32:
            case DType.Bin32:
              ParTextBox[par.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
              break;

            default:
              ParTextBox[par.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
              break;
          }
          break;

        // Editable controls are created disabled and tagged with ParIdx. AddEventHandler enables
        // them and the handlers use the tag to find the parameter.
        case CElement.TextBox:
          ParTextBox[par.parData.ParIdx] = new TextBox();
          ParTextBox[par.parData.ParIdx].Enabled = false;
          ParTextBox[par.parData.ParIdx].Dock = DockStyle.Fill;
          ParTextBox[par.parData.ParIdx].Tag = par.parData.ParIdx;
          parameterControl = ParTextBox[par.parData.ParIdx];

          IsTextbox = true;
          switch (par.parData.DataType)
          {
            case DType.U32:
            case DType.I32:
            case DType.F32:
            case DType.Time:
            case DType.Hex32:
            case DType.Bin32:
              ParTextBox[par.parData.ParIdx].TextAlign = HorizontalAlignment.Right;
              break;

            default:
              ParTextBox[par.parData.ParIdx].TextAlign = HorizontalAlignment.Left;
              break;
          }
          break;

        case CElement.DropDownList:
          ParComboBox[par.parData.ParIdx] = new ComboBox();
          ParComboBox[par.parData.ParIdx].Enabled = false;
          ParComboBox[par.parData.ParIdx].Dock = DockStyle.Fill;
          ParComboBox[par.parData.ParIdx].DropDownStyle = ComboBoxStyle.DropDownList;
          ParComboBox[par.parData.ParIdx].DrawMode = DrawMode.OwnerDrawFixed;
          ParComboBox[par.parData.ParIdx].FlatStyle = FlatStyle.Standard;
          // Each combo box gets its own BindingContext, so boxes that bind the same kind of list
          // do not share a selection position.
          ParComboBox[par.parData.ParIdx].BindingContext = new BindingContext();
          ParComboBox[par.parData.ParIdx].DataSource = par.parPD16_32.pd16Enums;
          ParComboBox[par.parData.ParIdx].DisplayMember = StringTable.StringSlot2118();
          ParComboBox[par.parData.ParIdx].ValueMember = StringTable.StringSlot2119();
          ParComboBox[par.parData.ParIdx].Tag = par.parData.ParIdx;
          parameterControl = ParComboBox[par.parData.ParIdx];
          break;

        case CElement.CheckBox:
          ParCheckBox[par.parData.ParIdx] = new CheckBox();
          ParCheckBox[par.parData.ParIdx].Enabled = false;
          ParCheckBox[par.parData.ParIdx].Dock = DockStyle.None;
          ParCheckBox[par.parData.ParIdx].Anchor = AnchorStyles.Left;
          ParCheckBox[par.parData.ParIdx].Tag = par.parData.ParIdx;
          ParCheckBox[par.parData.ParIdx].Appearance = Appearance.Normal;
          ParCheckBox[par.parData.ParIdx].FlatStyle = FlatStyle.Flat;
          ParCheckBox[par.parData.ParIdx].FlatAppearance.MouseOverBackColor = SystemColors.Control;
          ParCheckBox[par.parData.ParIdx].FlatAppearance.MouseDownBackColor = SystemColors.Control;
          ParCheckBox[par.parData.ParIdx].FlatAppearance.CheckedBackColor = SystemColors.Control;
          ParCheckBox[par.parData.ParIdx].AutoSize = true;
          ParCheckBox[par.parData.ParIdx].BackColor = SystemColors.Control;
          parameterControl = ParCheckBox[par.parData.ParIdx];
          break;

        case CElement.Button:
          ParButton[par.parData.ParIdx] = new Button();
          ParButton[par.parData.ParIdx].Enabled = false;
          ParButton[par.parData.ParIdx].Dock = DockStyle.Fill;
          ParButton[par.parData.ParIdx].Text = par.parData.Name;
          ParButton[par.parData.ParIdx].Tag = par.parData.ParIdx;
          ParButton[par.parData.ParIdx].BackColor = System.Drawing.Color.White;
          ParButton[par.parData.ParIdx].FlatStyle = FlatStyle.Standard;
          parameterControl = ParButton[par.parData.ParIdx];
          break;

        default:
          break;
      }

      // The tooltip starts with the parameter index and adds type, limits and storage information
      // per data type. Limits appear only for editable text boxes.
      TooltipText = StringTable.StringSlot2120() + par.parData.ParIdx.ToString() + Environment.NewLine;

      switch (par.parData.DataType)
      {
        case DType.U32:
        case DType.Time:
        case DType.Hex32:
        case DType.Bin32:
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          if (IsTextbox)
          {
            TooltipText += StringTable.StringSlot2122() + par.parData.DefaultValueU32.ToString() + Environment.NewLine;
            TooltipText += StringTable.StringSlot2123() + par.parData.MinValueU32.ToString() + Environment.NewLine;
            TooltipText += StringTable.StringSlot2124() + par.parData.MaxValueU32.ToString() + Environment.NewLine;
          }

          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());
          break;

        case DType.I32:
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          if (IsTextbox)
          {
            TooltipText += StringTable.StringSlot2122() + par.parData.DefaultValueI32.ToString() + Environment.NewLine;
            TooltipText += StringTable.StringSlot2123() + par.parData.MinValueI32.ToString() + Environment.NewLine;
            TooltipText += StringTable.StringSlot2124() + par.parData.MaxValueI32.ToString() + Environment.NewLine;
          }

          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());
         
          break;

        case DType.F32:
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          if (IsTextbox)
          {
            TooltipText += StringTable.StringSlot2122() + NumberFormatter.FormatSingle(par.parData.DefaultValueF32) + Environment.NewLine;
            TooltipText += StringTable.StringSlot2123() + NumberFormatter.FormatSingle(par.parData.MinValueF32) + Environment.NewLine;
            TooltipText += StringTable.StringSlot2124() + NumberFormatter.FormatSingle(par.parData.MaxValueF32) + Environment.NewLine;
          }

          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());

          break;

        case DType.Bool:
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          TooltipText += StringTable.StringSlot2122() + par.parData.DefaultValueBool.ToString() + Environment.NewLine;
          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());
          break;

        case DType.Enum:
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          // The enum tooltip shows the value held when the control is built. The tooltip text is
          // not refreshed later.
          TooltipText += StringTable.StringSlot2128() + par.parData.ValueEnum.ToString() + Environment.NewLine;
          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());
          break;

        case DType.String: //--> Texte
          TooltipText += StringTable.StringSlot2121() + par.parData.DataType.ToString() + Environment.NewLine;
          if (IsTextbox)
          {
            TooltipText += StringTable.StringSlot2129() + MAX_STRING_PARAMETER.ToString() + StringTable.StringSlot2130() + Environment.NewLine;
          }

          TooltipText += StringTable.StringSlot2125() + (par.parData.SaveToNVM ? StringTable.StringSlot2127() : StringTable.StringSlot2126());
          break;

        // A data type without a tooltip layout raises a message box for each such parameter.
        default:
          TalmeroMessageBox.Show(StringTable.StringSlot2131(), StringTable.StringSlot491(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
          break;
      }

      ParTooltip[par.parData.ParIdx] = new ToolTip();
      ParTooltip[par.parData.ParIdx].AutoPopDelay = 5000;
      ParTooltip[par.parData.ParIdx].InitialDelay = 0;
      ParTooltip[par.parData.ParIdx].ReshowDelay = 0;
      ParTooltip[par.parData.ParIdx].ShowAlways = true;
      ParTooltip[par.parData.ParIdx].SetToolTip(ParLabel_ParAddr[par.parData.ParIdx], TooltipText);
      ParTooltip[par.parData.ParIdx].SetToolTip(ParLabel_ParName[par.parData.ParIdx], TooltipText);

      // Fills the new control with the current value before it is placed in the table.
      UpdateParameter(par);

      // The table stays hidden while rows are added. ShowGroups or a later selection makes the
      // chosen group visible.
      Parameter_Table[par.grpSelectionIdx].Visible = false;
      Parameter_Table[par.grpSelectionIdx].Controls.Add(ParLabel_ParAddr[par.parData.ParIdx], 0, firstEmptyRow);
      Parameter_Table[par.grpSelectionIdx].Controls.Add(ParLabel_ParName[par.parData.ParIdx], 1, firstEmptyRow);
      Parameter_Table[par.grpSelectionIdx].Controls.Add(parameterControl, 2, firstEmptyRow);
      Parameter_Table[par.grpSelectionIdx].Controls.Add(ParLabel_ParUnit[par.parData.ParIdx], 3, firstEmptyRow);
      // Every row gets a fixed height of CON_HEIGHT, and RowCount moves one past the row just
      // filled.
      Parameter_Table[par.grpSelectionIdx].RowStyles.Add(new RowStyle(SizeType.Absolute, CON_HEIGHT));
      Parameter_Table[par.grpSelectionIdx].RowCount += 1;
    }

    //----------------------------------------------------------------------------------------
    private void AddEventHandler()
    {
      // Walks every parameter read. Only viewable ones have controls, and of those only writable
      // ones get handlers and are enabled.
      for (int i = 0; i < ParCnt; i++)
      {
        if (ParameterArray[i].viewPermission)
        {
          switch (ParameterArray[i].parData.ControlElement)
          {
            case CElement.Label:
              //does not need any EvtHandler.
              break;

            case CElement.TextBox:
              // Write permission is checked again here, so a control that is not writable stays
              // disabled even if it was not demoted.
              if (!ParameterArray[i].writePermission)
              {
                ParTextBox[i].Enabled = false;
                break;
              }
              ParTextBox[i].Enter += new EventHandler(Box_Enter);
              ParTextBox[i].MouseUp += new MouseEventHandler(Box_MouseUp);
              ParTextBox[i].Leave += new EventHandler(Box_Leave);
              ParTextBox[i].KeyDown += new KeyEventHandler(Box_KeyDown);
              ParTextBox[i].TextChanged += new EventHandler(Box_TextChanged);
              ParTextBox[i].Enabled = true;
              break;

            case CElement.DropDownList:
              if (!ParameterArray[i].writePermission)
              {
                ParComboBox[i].Enabled = false;
                break;
              }
              ParComboBox[i].DropDown += new EventHandler(Box_DropDown);
              ParComboBox[i].MouseWheel += new MouseEventHandler(Box_MouseWheel);
              ParComboBox[i].SelectionChangeCommitted += new EventHandler(DropDownList_SelectionChangeCommitted);
              ParComboBox[i].DrawItem += new DrawItemEventHandler(ComboBox_DrawItem);
              ParComboBox[i].Enabled = true;
              break;

            case CElement.CheckBox:
              if (!ParameterArray[i].writePermission)
              {
                ParCheckBox[i].Enabled = false;
                break;
              }
              ParCheckBox[i].MouseClick += new MouseEventHandler(Checkbox_Click);
              ParCheckBox[i].Enabled = true;
              break;

            case CElement.Button:
              if (!ParameterArray[i].writePermission)
              {
                ParButton[i].Enabled = false;
                break;
              }
              ParButton[i].MouseClick += new MouseEventHandler(Button_Click);
              ParButton[i].Enabled = true;
              break;

            default:
              break;
          }
        }
      }
    }

    //----------------------------------------------------------------------------------------------------------------------------
    //Write to device
    private void HandleValueChange(ref Parameter par)
    {
      // One register at the parameter's address is both written and read back, so the reply
      // identifies the parameter by address.
      FC_DATA request = new FC_DATA();
      request.wrStartAdr = par.parData.ParAddr;
      request.rdStartAdr = par.parData.ParAddr;
      request.rdQuantity = 1;

      switch (par.parData.DataType)
      {
        case DType.U32:
          // Out-of-range values are clamped to the device-reported limits before sending. With min
          // 10 and max 100, an entry of 150 is sent as 100 and shown as 100.
          if (par.parData.ValueU32 > par.parData.MaxValueU32)
            par.parData.ValueU32 = par.parData.MaxValueU32;
          else if (par.parData.ValueU32 < par.parData.MinValueU32)
            par.parData.ValueU32 = par.parData.MinValueU32;
          // The cast keeps only the low 16 bits of the value. For example, 0x12345 goes out as
          // 0x2345.
          request.wrValues.Add((UInt16)par.parData.ValueU32);
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.Hex32:
          if (par.parData.ValueU32 > par.parData.MaxValueU32)
            par.parData.ValueU32 = par.parData.MaxValueU32;
          else if (par.parData.ValueU32 < par.parData.MinValueU32)
            par.parData.ValueU32 = par.parData.MinValueU32;
          request.wrValues.Add((UInt16)par.parData.ValueU32);
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.Bin32:
          if (par.parData.ValueU32 > par.parData.MaxValueU32)
            par.parData.ValueU32 = par.parData.MaxValueU32;
          else if (par.parData.ValueU32 < par.parData.MinValueU32)
            par.parData.ValueU32 = par.parData.MinValueU32;
          request.wrValues.Add((UInt16)par.parData.ValueU32);
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.I32:
          if (par.parData.ValueI32 > par.parData.MaxValueI32)
            par.parData.ValueI32 = par.parData.MaxValueI32;
          else if (par.parData.ValueI32 < par.parData.MinValueI32)
            par.parData.ValueI32 = par.parData.MinValueI32;
          // A negative value is sent as its 16-bit two's complement: -1 becomes 0xFFFF.
          request.wrValues.Add((UInt16)par.parData.ValueI32);
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.Bool:
          request.wrValues.Add(Convert.ToUInt16(par.parData.ValueBool));
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.Enum:
          request.wrValues.Add((UInt16)par.parData.ValueEnum);
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        case DType.String: //--> Texte
          request.dataType = DType.String;
          // For strings, strMode 1 selects setting the value of the given parameter, as the inline
          // note says, and the text travels in strValue instead of wrValues.
          request.strMode = 1; //Set value for specified parameter
          request.strValue = par.parData.ValueString;
          mb.WriteParaValue(comPort, busAdr, request, (int)COOLANT_TIMEOUT_DEFAULT_SIT0);
          PreWriteParameterAction();
          break;

        // Types without a case here, such as F32 and Time, send nothing and do not arm the
        // acknowledgement timeout. The control is still refreshed below.
        default:
          break;
      }
      // Shows the clamped value at once; the acknowledgement overwrites it with the device's
      // answer.
      UpdateParameter(par);
    }

    //----------------------------------------------------------------------------------------------------------------------------
    private void UpdateParameter(Parameter par)
    {
      // Formats the parameter's current value and puts it into whichever control was built for it.
      // Label and TextBox get the formatted text, and the other elements use the raw field
      // directly.
      UpdateEvt ue = new UpdateEvt();
      ue.par = par;
      String str = StringTable.StringSlot016();

      uint rawData;
      str = NumberFormatter.FormatParameter(ue.par, null, out rawData);
      switch (ue.par.parData.ControlElement)
      {
        case CElement.Label:
          ParTextBox[ue.par.parData.ParIdx].Text = str;
          break;

        case CElement.TextBox:
          ParTextBox[ue.par.parData.ParIdx].Text = str;
          break;

        case CElement.DropDownList:
          // FindIndex returns -1 when the value has no matching enum entry. Setting SelectedIndex
          // to -1 leaves the combo box without a selection.
          ParComboBox[ue.par.parData.ParIdx].SelectedIndex = ue.par.parPD16_32.pd16Enums.FindIndex(d => (d.enumIdx == ue.par.parData.ValueEnum));
          break;

        case CElement.CheckBox:
          ParCheckBox[ue.par.parData.ParIdx].Checked = ue.par.parData.ValueBool;
          break;

        case CElement.ColorIndicator:
          // The value is read as 0x00BBGGRR. Example: 0x123456 gives red 0x56, green 0x34 and blue
          // 0x12.
          int red = (int)ue.par.parData.ValueU32 & 0xFF;
          int green = ((int)ue.par.parData.ValueU32 & 0xFF00) >> 8;
          int blue = ((int)ue.par.parData.ValueU32 & 0xFF0000) >> 16;
          ParTextBox[ue.par.parData.ParIdx].BackColor = Color.FromArgb(red, green, blue);
          break;

        case CElement.Button:
          break;

        default:
          break;
      }
    }

    //----------------------------------------------------------------------------------------------------------------------------
    private void Box_Enter(object sender, EventArgs e)
    {
      // Marks the parameter as being edited, so cyclic updates stop overwriting its text.
      int parameterTableID = (int)((TextBox)sender).Tag;
      ParameterArray[parameterTableID].ControlIsFocused = FocusState.True;
    }
    private void Box_MouseUp(object sender, MouseEventArgs e)
    {
      int parameterTableID = (int)((TextBox)sender).Tag;

      // On the first click after focus, the whole text is selected unless the user already dragged
      // a selection. Later clicks only place the caret, because the state becomes
      // True_DoNotSelectAll.
      if ((ParameterArray[parameterTableID].ControlIsFocused != FocusState.True_DoNotSelectAll) &&
        (ParTextBox[parameterTableID].SelectionLength == 0))
      {
        ParTextBox[parameterTableID].SelectAll();
      }
      ParameterArray[parameterTableID].ControlIsFocused = FocusState.True_DoNotSelectAll;
    }
    /// <summary>
    /// On leaving, unconfirmed text is replaced by the stored value, the orange edit marker is
    /// cleared, and cyclic updates resume.
    /// </summary>
    private void Box_Leave(object sender, EventArgs e)
    {
      int parameterTableID = (int)((TextBox)sender).Tag;

      ParameterArray[parameterTableID].ControlIsFocused = FocusState.False;
      UpdateParameter(ParameterArray[parameterTableID]);
      ParTextBox[parameterTableID].BackColor = SystemColors.Window;
      ParTextBox[parameterTableID].Select(0, 0);
    }
    /// <summary>
    /// Enter parses and writes the text, Escape drops focus (which through Box_Leave restores the
    /// value), and any other key marks the box orange as modified.
    /// </summary>
    private void Box_KeyDown(object sender, KeyEventArgs e)
    {
      int parameterTableID = (int)((TextBox)sender).Tag;
      string passText;
      switch (e.KeyCode)
      {
        case Keys.Enter:
          // Swaps one separator text for another before parsing with the invariant culture.
          passText = ParTextBox[parameterTableID].Text.Replace(StringTable.StringSlot133(), StringTable.StringSlot069());
          switch (ParameterArray[parameterTableID].parData.DataType)
          {
            case DType.U32:
              try
              {
                UInt32 newUval32;
                // If parsing fails, the old value stays, and HandleValueChange below still sends
                // that old value.
                if (UInt32.TryParse(passText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newUval32))
                  ParameterArray[parameterTableID].parData.ValueU32 = newUval32;
              }
              catch { };
              break;
            case DType.I32:
              try
              {
                Int32 newIval32;
                if (Int32.TryParse(passText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newIval32))
                  ParameterArray[parameterTableID].parData.ValueI32 = newIval32;
              }
              catch { };
              break;
            case DType.F32:
              try
              {
                Single newSval32;
                if (Single.TryParse(passText, System.Globalization.NumberStyles.Any, System.Globalization.CultureInfo.InvariantCulture, out newSval32))
                  ParameterArray[parameterTableID].parData.ValueF32 = newSval32;
              }
              catch { };
              break;
            case DType.String: //--> Texte
              ParameterArray[parameterTableID].parData.ValueString = ParTextBox[parameterTableID].Text;
              break;
            default:
              break;
          }
          // Clearing ActiveControl triggers Box_Leave, which redraws the value and resumes cyclic
          // updates. SuppressKeyPress keeps the Enter key from reaching the TextBox.
          HandleValueChange(ref ParameterArray[parameterTableID]);
          this.ActiveControl = null;
          e.Handled = e.SuppressKeyPress = true;
          break;

        case Keys.Escape:
          this.ActiveControl = null;
          e.Handled = e.SuppressKeyPress = true;
          break;

        default:
          ParTextBox[parameterTableID].BackColor = Color.Orange;
          break;
      }
    }

    /// <summary>
    /// Limits string parameters to MAX_STRING_PARAMETER UTF-8 bytes. A change that would exceed 25
    /// bytes is undone by restoring the last accepted text.
    /// </summary>
    private void Box_TextChanged(object sender, EventArgs e)
    {
      int parameterTableID = (int)((TextBox)sender).Tag;
      byte[] StringData = StringToOEM857String(ParTextBox[parameterTableID].Text);

      // Bytes are counted, not characters, so a character such as 'ä' uses two of the 25.
      if ((ParameterArray[parameterTableID].parData.DataType == DType.String) &&
          (StringData.Length > MAX_STRING_PARAMETER))
      {
        int selPos;
        selPos = ParTextBox[parameterTableID].SelectionStart;
        ParTextBox[parameterTableID].Text = ParameterArray[parameterTableID].LastText;
        // Puts the caret one position back, where it was before the rejected character was typed.
        ParTextBox[parameterTableID].Select(selPos - 1, 0);
      }
      ParameterArray[parameterTableID].LastText = ParTextBox[parameterTableID].Text;
    }

    //----------------------------------------------------------------------------------------------------------------------------
    private void Box_DropDown(object sender, EventArgs e)
    {
      // Opening the list counts as editing, so cyclic updates do not change the selection while it
      // is open.
      int parameterTableID = (int)((ComboBox)sender).Tag;
      ParameterArray[parameterTableID].ControlIsFocused = FocusState.True;

    }

    /// <summary>
    /// Ignores the mouse wheel while the list is closed, so scrolling the panel cannot change a
    /// parameter value.
    /// </summary>
    private void Box_MouseWheel(object sender, MouseEventArgs e)
    {
      if (((ComboBox)sender).DroppedDown == false)
        ((HandledMouseEventArgs)e).Handled = true;
    }

    private void DropDownList_SelectionChangeCommitted(object sender, EventArgs e)
    {
      int parameterTableID = (int)((ComboBox)sender).Tag;
      // Maps the selected list position to its enum key, because the device expects the key rather
      // than the position.
      ParameterArray[parameterTableID].parData.ValueEnum = (uint)ParameterArray[parameterTableID].parPD16_32.pd16Enums[ParComboBox[parameterTableID].SelectedIndex].enumIdx;
      HandleValueChange(ref ParameterArray[parameterTableID]);
      // Editing ends with the commit, so cyclic updates resume for this combo box.
      ParameterArray[parameterTableID].ControlIsFocused = FocusState.False;
    }

    private void ComboBox_DrawItem(object sender, DrawItemEventArgs e)
    {
      ComboBox comboBox = (ComboBox)sender;
      // Owner-draws each entry with its enum text. The focused item keeps its background and is
      // drawn in black, while other items first get their default background.
      System.Drawing.Color forecolor = e.ForeColor;

      // Draw the background of the item.
      if ((e.State & DrawItemState.Focus) != DrawItemState.Focus)
      {
        e.DrawBackground();
      }
      else
      {
        forecolor = System.Drawing.Color.Black;
      }

      e.DrawFocusRectangle();

      int index = e.Index;

      // DrawItem can be raised with index -1, for example with no selection; then only background
      // and focus rectangle are drawn.
      if (index < 0 || index >= comboBox.Items.Count)
        return;

      var item = comboBox.Items[index];
      // A null item shows a fixed placeholder text instead of an enum text.
      string strItem = (item == null) ? StringTable.StringSlot2132() : ((PD16EnumEntry)item).enumStr;

      using (SolidBrush foreBrush = new SolidBrush(forecolor))
      {
        e.Graphics.TextRenderingHint = System.Drawing.Text.TextRenderingHint.ClearTypeGridFit;
        e.Graphics.DrawString(strItem, e.Font, foreBrush, e.Bounds);
      }
    }

    //----------------------------------------------------------------------------------------------------------------------------
    private void Checkbox_Click(object sender, MouseEventArgs e)
    {
      // The MouseClick handler runs after the box has toggled, so Checked already holds the new
      // value to send.
      int parameterTableID = (int)((CheckBox)sender).Tag;
      ParameterArray[parameterTableID].parData.ValueBool = ParCheckBox[parameterTableID].Checked;
      HandleValueChange(ref ParameterArray[parameterTableID]);
    }
    private void Button_Click(object sender, MouseEventArgs e)
    {
      int parameterTableID = (int)((Button)sender).Tag;
      // A button always sends "pressed". The write takes the field matching the data type, so a
      // Bool-typed button sends 1.
      ParameterArray[parameterTableID].parData.ValueBool = true;
      HandleValueChange(ref ParameterArray[parameterTableID]);
      // After sending, the U32 field is reset to 0, so the stored value does not keep the press.
      ParameterArray[parameterTableID].parData.ValueU32 = 0;
    }

    /// <summary>
    /// Draws a 16x16 box, white when enabled and control-coloured when disabled, with a check glyph
    /// in the given font when checked, then a black border.
    /// </summary>
    private void Checkbox_Paint(object sender, PaintEventArgs e)
    {
      CheckBox cb = (CheckBox)sender;
      Point paintPoint = new Point(cb.ClientRectangle.Left, cb.ClientRectangle.Top);
      Rectangle rec = new Rectangle(paintPoint, new Size(16, 16));
      Brush disableBrush = new SolidBrush(SystemColors.Control);
      e.Graphics.FillRectangle(cb.Enabled ? Brushes.White : disableBrush, rec);

      if (cb.Checked)
      {
        using (Font f = new Font(StringTable.StringSlot2133(), 11))
        {
          e.Graphics.DrawString(StringTable.StringSlot2134(), f, Brushes.Black, rec);
        }
      }

      e.Graphics.DrawRectangle(Pens.Black, rec);
    }


    //----------------------------------------------------------------------------------------------------------------------------
    //STRING VALUE CONVERSION FUNCTIONS
    private byte[] StringToOEM857String(string utf8String)
    {
      // Returns the UTF-8 bytes of the text. Box_TextChanged uses their count for the string
      // length limit.
      return new UTF8Encoding().GetBytes(utf8String);
    }

    //----------------------------------------------------------------------------------------------------------------------------
    private void ContextMenu_AddParameter(object sender, EventArgs e)
    {
      // The clicked item's Tag is the watch tab index. The owning menu's Tag, set in AddParameter,
      // is the parameter index.
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      int watchPageIdx = (int)item.Tag;
      int parameterTableID = (int)item.GetCurrentParent().Tag;

      Watchwindow_AddParameter(ParameterArray[parameterTableID].parData.ParAddr, watchPageIdx);
    }


    /// <summary>
    /// Only replaces parameters already in the watch list. It never adds new ones.
    /// </summary>
    private void UpdateWatchWindow(Parameter par)
    {
      if (watchList.ContainsKey(par.parData.ParAddr))
      {
        watchList[par.parData.ParAddr] = par;
      }
    }

    /// <summary>
    /// Refreshes the watch tabs after each valid cyclic reply, rebuilding them first if an entry
    /// was added or removed.
    /// </summary>
    private void BuildWatchList()
    {
      Update_WatchWindow(ref watchList);
    }

    #region Diagnostic modbus ------------------------------------------------------------------

    /// <summary>
    /// Shows Modbus Diagnostics FCT-Mode dialog. Cyclic watch updates are paused during the dialog.
    /// </summary>
    private void Fct_MB_Diag_Click(object sender, EventArgs e)
    {
      Logger2.Info(StringTable.StringSlot2135());
      // Stops new cyclic requests while the diagnostic dialog uses the same protocol object and
      // port.
      watchUpdateActive = false;
      Form_ModbusDiagnostic diag = new Form_ModbusDiagnostic(deviceName, mb, comPort, busAdr);
      DialogResult dlgRes = diag.ShowDialog();
      // Polling resumes only when the dialog ends with OK or Cancel. Any other result leaves it
      // stopped.
      if (dlgRes == DialogResult.OK || dlgRes == DialogResult.Cancel)
      {
        watchUpdateActive = true;
      }
      // Drops frames queued during the dialog, so Monitoring does not take them as replies to its
      // own requests.
      lock (thisLock) { mbMsgQueue.Clear(); }
    }
    #endregion

    /// <summary>
    /// Stops the polling loop, saves the watch-tab lists, disposes the parameter controls and
    /// releases the port.
    /// </summary>
    private void OnFormClosing(object sender, FormClosingEventArgs e)
    {
      Logger2.Info(StringTable.StringSlot2136() + Text);
      // The polling thread sees the cleared flag only after its current sleep, so it can still run
      // one more tick.
      mainThreadIsRunning = false;
      if (watchWindow != null)
        Settings.WatchPages(watchWindow);
      // Clear_Device_Tab also drops the watch-tab state, which is why the lists are saved before
      // it.
      Clear_Device_Tab();
      comMgr.ReleasePort(comPort, new Action<string, MsgData>(DevicePanelRxHandler));
    }

    // callback entry point for communication port call back  *************************************************
    /// <summary>
    /// Callback for the communication-manager. Queues received messages addressed to this device.
    /// </summary>
    /// <param name="comPort"></param>
    /// <param name="msgData"></param>
    public void DevicePanelRxHandler(string comPort, MsgData msgData)
    {
      // The lock keeps the queue consistent with Dequeue and with the clears made from
      // StateMachine and the diagnostic handler.
      lock (thisLock)
      {
        // Shared port callback: frames for another port or another bus address are ignored.
        if ((comPort == this.comPort) &&
            (msgData.modbus.busAdr == busAdr))
        {
          mbMsgQueue.Enqueue(msgData);
        }
      }
    }

    /// <summary>
    /// Reply source handed to ParseModBusFrame. It returns the oldest queued frame, or null when
    /// the queue is empty.
    /// </summary>
    private MsgData MobusWaitReply(string arg)
    {
      return Dequeue();
    }

    /// <summary>
    /// Takes one frame under the lock, or returns null when nothing is queued.
    /// </summary>
    private MsgData Dequeue()
    {
      lock (thisLock)
      {
        if (mbMsgQueue.Count > 0)
        {
          return mbMsgQueue.Dequeue();
        }
        else
          return null;
      }
    }
    #region Windows Designer generated code
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
        components.Dispose();
      base.Dispose(disposing);
    }

    /// <summary>
    /// Designer layout. The list box takes column 0, the watch tabs column 2, and column 1 is left
    /// for the group tables. Shown starts the polling thread, and FormClosing shuts it down.
    /// </summary>
    private void InitializeComponent()
    {
      this.listbox = new System.Windows.Forms.ListBox();
      this.tlpanel = new System.Windows.Forms.TableLayoutPanel();
      this.tabControl = new System.Windows.Forms.TabControl();
      this.tabPage = new System.Windows.Forms.TabPage();
      this.tabPage1 = new System.Windows.Forms.TabPage();
      this.tabPage2 = new System.Windows.Forms.TabPage();
      this.tlpanel.SuspendLayout();
      this.tabControl.SuspendLayout();
      this.SuspendLayout();
      // 
      // listbox
      // 
      this.listbox.Dock = System.Windows.Forms.DockStyle.Fill;
      this.listbox.FormattingEnabled = true;
      this.listbox.Location = new System.Drawing.Point(3, 3);
      this.listbox.Name = StringTable.StringSlot2137();
      this.listbox.Size = new System.Drawing.Size(194, 532);
      this.listbox.TabIndex = 1;
      this.listbox.SelectedIndexChanged += new System.EventHandler(this.SelectedIndexChanged);
      // 
      // tlpanel
      // 
      this.tlpanel.ColumnCount = 3;
      this.tlpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F));
      this.tlpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tlpanel.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 50F));
      this.tlpanel.Controls.Add(this.listbox, 0, 0);
      this.tlpanel.Controls.Add(this.tabControl, 2, 0);
      this.tlpanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tlpanel.Location = new System.Drawing.Point(0, 0);
      this.tlpanel.Name = StringTable.StringSlot1087();
      this.tlpanel.RowCount = 1;
      this.tlpanel.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
      this.tlpanel.Size = new System.Drawing.Size(1080, 538);
      this.tlpanel.TabIndex = 2;
      this.tlpanel.TabStop = true;
      // 
      // tabControl
      // 
      this.tabControl.Controls.Add(this.tabPage);
      this.tabControl.Controls.Add(this.tabPage1);
      this.tabControl.Controls.Add(this.tabPage2);
      this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
      this.tabControl.Location = new System.Drawing.Point(643, 3);
      this.tabControl.Name = StringTable.StringSlot2138();
      this.tabControl.SelectedIndex = 0;
      this.tabControl.Size = new System.Drawing.Size(434, 532);
      this.tabControl.TabIndex = 4;
      this.tabControl.TabStop = false;
      this.tabControl.Tag = StringTable.StringSlot016();
      // 
      // tabPage
      // 
      this.tabPage.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      this.tabPage.Location = new System.Drawing.Point(4, 22);
      this.tabPage.Name = StringTable.StringSlot2139();
      this.tabPage.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage.Size = new System.Drawing.Size(426, 506);
      this.tabPage.TabIndex = 0;
      this.tabPage.Tag = StringTable.StringSlot174();
      this.tabPage.Text = StringTable.StringSlot2140();
      // 
      // tabPage1
      // 
      this.tabPage1.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      this.tabPage1.Location = new System.Drawing.Point(4, 22);
      this.tabPage1.Name = StringTable.StringSlot2141();
      this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage1.Size = new System.Drawing.Size(426, 506);
      this.tabPage1.TabIndex = 1;
      this.tabPage1.Text = StringTable.StringSlot2142();
      // 
      // tabPage2
      // 
      this.tabPage2.BackColor = System.Drawing.SystemColors.GradientInactiveCaption;
      this.tabPage2.Location = new System.Drawing.Point(4, 22);
      this.tabPage2.Name = StringTable.StringSlot2143();
      this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
      this.tabPage2.Size = new System.Drawing.Size(426, 506);
      this.tabPage2.TabIndex = 2;
      this.tabPage2.Text = StringTable.StringSlot2144();
      // 
      // Form_DevicePanel_MBUS
      // 
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.ClientSize = new System.Drawing.Size(1080, 538);
      this.Controls.Add(this.tlpanel);
      this.MaximizeBox = false;
      this.Name = StringTable.StringSlot2145();
      this.ShowIcon = false;
      this.ShowInTaskbar = false;
      this.Text = StringTable.StringSlot1413();
      this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
      this.Shown += new System.EventHandler(this.WatchUpdateThreadRun);
      this.tlpanel.ResumeLayout(false);
      this.tabControl.ResumeLayout(false);
      this.ResumeLayout(false);

    }

    #endregion
    /*++++++++++++++++++++++++++Watch Window ------------------------------------*/
    #region Watch Window
    /// <summary>
    /// Remove all entries from window and destroy Watch Window tab pages
    /// </summary>
    public void Clear_WatchWindow()
    {
      // Dropping the loaded lists makes the next Update_WatchWindow reload them from Settings and
      // rebuild every tab.
      watchWindow = null;
      tabPage.Controls.Clear();
      tabPage1.Controls.Clear();
      tabPage2.Controls.Clear();
    }

    /// <summary>
    /// Update Watch Window
    /// </summary>
    /// <param name="watchList">List of entries in watch window</param>
    public void Update_WatchWindow(ref SortedList<int, Parameter> watchList)
    {
      // On the first update after a clear, allocates empty row lists per tab, loads the saved
      // address lists and requests a full rebuild.
      if (watchWindow == null)
      {
        for (var windowPage = 0; windowPage < TAB_COUNT_WATCH_WINDOW; windowPage++)
        {
          watchEntry[windowPage] = new SortedList<int, WatchEntry>();
        }
        watchWindow = Settings.WatchPages(windowName);
        doWatchUpdateUsingWatchWindowTabSettings = true;
      }

      // Tables are rebuilt only after a load or a change to the tab lists. The values below are
      // refreshed on every call.
      if (doWatchUpdateUsingWatchWindowTabSettings)
      {
        CreateWindowTable_WatchWindow(watchList);
        DisplayWindowTable_WatchWindow();
        doWatchUpdateUsingWatchWindowTabSettings = false;
      }
      UpdateWindowTable_WatchWindow(watchList);
    }

    /// <summary>
    /// Creates a Table panel for each tab in Watch Window
    /// </summary>
    /// <param name="watchList"></param>
    private void CreateWindowTable_WatchWindow(SortedList<int, Parameter> watchList)
    {
      //Panel for PAGE 0
      tabPage.Controls.Clear();
      watchWindowPanel[0] = new TableLayoutPanel();
      watchWindowCMenu[0] = new ContextMenuStrip();
      watchWindowCMenu[0].ShowCheckMargin = false;
      watchWindowCMenu[0].ShowImageMargin = false;
      watchWindowCMenu[0].Tag = 0;
      // Page-wide menu: Tag 0 clears the tab and Tag -1 fills it with every watched parameter. The
      // menu's own Tag holds the tab index read by WatchwindowTabPage_RemoveEntry.
      watchWindowCMenu[0].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, WatchwindowTabPage_RemoveEntry) { Tag = 0 });
      watchWindowCMenu[0].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, WatchwindowTabPage_RemoveEntry) { Tag = -1 });
      watchWindowPanel[0].ContextMenuStrip = watchWindowCMenu[0];
      tabPage.Controls.Add(watchWindowPanel[0]);

      //Panel for PAGE 1
      tabPage1.Controls.Clear();
      watchWindowPanel[1] = new TableLayoutPanel();
      watchWindowCMenu[1] = new ContextMenuStrip();
      watchWindowCMenu[1].ShowCheckMargin = false;
      watchWindowCMenu[1].ShowImageMargin = false;
      watchWindowCMenu[1].Tag = 1;
      watchWindowCMenu[1].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, WatchwindowTabPage_RemoveEntry) { Tag = 0 });
      watchWindowCMenu[1].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, WatchwindowTabPage_RemoveEntry) { Tag = -1 });
      watchWindowPanel[1].ContextMenuStrip = watchWindowCMenu[1];
      tabPage1.Controls.Add(watchWindowPanel[1]);

      //Panel for PAGE 2
      tabPage2.Controls.Clear();
      watchWindowPanel[2] = new TableLayoutPanel();
      watchWindowPanel[2] = new TableLayoutPanel();
      watchWindowCMenu[2] = new ContextMenuStrip();
      watchWindowCMenu[2].ShowCheckMargin = false;
      watchWindowCMenu[2].ShowImageMargin = false;
      watchWindowCMenu[2].Tag = 2;
      watchWindowCMenu[2].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, WatchwindowTabPage_RemoveEntry) { Tag = 0 });
      watchWindowCMenu[2].Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, WatchwindowTabPage_RemoveEntry) { Tag = -1 });
      watchWindowPanel[2].ContextMenuStrip = watchWindowCMenu[2];
      tabPage2.Controls.Add(watchWindowPanel[2]);

      for (int windowPage = 0; windowPage < TAB_COUNT_WATCH_WINDOW; windowPage++)
      {
        watchWindowPanel[windowPage].Dock = DockStyle.Fill;
        watchWindowPanel[windowPage].AutoScroll = true;
        watchWindowPanel[windowPage].RowCount = 1;
        watchWindowPanel[windowPage].ColumnCount = 4;
        watchWindowPanel[windowPage].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, ADR_INF_NAME_GOTFOCUS_SIZE));
        watchWindowPanel[windowPage].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, VALUE_SIZE));
        watchWindowPanel[windowPage].ColumnStyles.Add(new ColumnStyle(SizeType.Percent, WRITE_SIZE));
        watchWindowPanel[windowPage].ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, UNIT_SIZE));
        watchWindowPanel[windowPage].Padding = new Padding(PADDINGLEFT, PADDINGTOP, PADDINGRIGHT, PADDINGBOTTOM);

        // singel entry for watch window
        foreach (var item in watchList)
        {
          // A row is built only for parameters that are in the saved list of this tab and also in
          // the current watch list. Saved addresses the device no longer reports are skipped.
          if (watchWindow.watchPage[windowPage].Contains(item.Value.parData.ParAddr))
          {
            int parAdr = item.Value.parData.ParAddr;

            WatchEntry page = new WatchEntry();
            page.pageIdx = windowPage;
            page.parIdx = item.Value.parData.ParIdx;
            page.adrLabel.Text = item.Value.parData.ParAddr.ToString(StringTable.StringSlot1603());
            page.adrLabel.Tag = parAdr;
            page.adrLabel.Dock = DockStyle.Fill;
            page.adrLabel.TextAlign = ContentAlignment.MiddleLeft;

            page.nameLabel.Text = item.Value.parData.Name;
            page.nameLabel.Tag = parAdr;
            page.nameLabel.TextAlign = ContentAlignment.MiddleLeft;
            page.nameLabel.Dock = DockStyle.Fill;

            ContextMenuStrip cm1 = new ContextMenuStrip();
            cm1.ShowCheckMargin = false;
            cm1.ShowImageMargin = false;
            cm1.Tag = windowPage;
            // The row menu adds a third item whose Tag is the parameter address; it removes just
            // this entry.
            cm1.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2148(), null, WatchwindowTabPage_RemoveEntry) { Tag = parAdr });
            cm1.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2146(), null, WatchwindowTabPage_RemoveEntry) { Tag = 0 });
            cm1.Items.Add(new ToolStripMenuItem(StringTable.StringSlot2147(), null, WatchwindowTabPage_RemoveEntry) { Tag = -1 });

            page.adrLabel.ContextMenuStrip = cm1;
            page.nameLabel.ContextMenuStrip = cm1;

            page.unitLabel.Text = item.Value.parData.Unit;
            page.unitLabel.TextAlign = ContentAlignment.MiddleLeft;
            page.unitLabel.Dock = DockStyle.Fill;

            // Watch rows are read-only or disabled copies. Other control elements, such as Button,
            // keep the plain Control from WatchEntry.
            switch (item.Value.parData.ControlElement)
            {
              case CElement.Label:
              case CElement.TextBox:
              case CElement.ColorIndicator:
                System.Windows.Forms.TextBox textbox = new System.Windows.Forms.TextBox();
                textbox.Dock = DockStyle.Fill;
                textbox.ReadOnly = true;
                textbox.Tag = parAdr;

                switch (item.Value.parData.DataType)
                {
                  case DType.U32:
                  case DType.I32:
                  case DType.F32:
                  case DType.Time:
                  case DType.Hex32:
                  case DType.Bin32:
                    textbox.TextAlign = HorizontalAlignment.Right;
                    break;

                  default:
                    textbox.TextAlign = HorizontalAlignment.Left;
                    break;
                }
                page.valueControl = textbox;
                break;

              case CElement.DropDownList:
                System.Windows.Forms.ComboBox combobox = new System.Windows.Forms.ComboBox();
                combobox.Enabled = false;
                combobox.Dock = DockStyle.Fill;
                combobox.DropDownStyle = ComboBoxStyle.DropDownList;
                combobox.Tag = parAdr;
                combobox.BindingContext = new BindingContext();
                combobox.DataSource = item.Value.parPD16_32.pd16Enums;
                combobox.DisplayMember = StringTable.StringSlot2118();
                combobox.ValueMember = StringTable.StringSlot2119();

                page.valueControl = combobox;
                break;

              case CElement.CheckBox:
                System.Windows.Forms.CheckBox checkboxes = new System.Windows.Forms.CheckBox();
                checkboxes.Enabled = false;
                checkboxes.Dock = DockStyle.Fill;
                checkboxes.Tag = parAdr;

                page.valueControl = checkboxes;
                break;

              default:
                break;
            }
            // Keeps the first row built for an address on this tab.
            if (!watchEntry[windowPage].ContainsKey(parAdr))
            {
              watchEntry[windowPage].Add(parAdr, page);
            }
          }
        }
      }
    }

    /// <summary>
    /// Sort watch window reference list
    /// </summary>
    /// <param name="entry">List of entries</param>
    /// <returns></returns>
    private SortedList<int, WatchEntry>[] SortWindowTable_WatchWindow(SortedList<int, WatchEntry>[] entry)
    {
      // Re-keys each tab's rows by ParIdx, so rows appear in the device's parameter order rather
      // than in address order.
      SortedList<int, WatchEntry>[] keyValues = new SortedList<int, WatchEntry>[3];

      for (var windowPage = 0; windowPage < TAB_COUNT_WATCH_WINDOW; windowPage++)
      {
        keyValues[windowPage] = new SortedList<int, WatchEntry>();
        foreach (var item in entry[windowPage])
        {
          // Keeps only rows that belong to this tab, and the first row for each parameter index.
          if (item.Value.pageIdx == windowPage && !keyValues[windowPage].ContainsKey(item.Value.parIdx))
          {
            keyValues[windowPage].Add(item.Value.parIdx, item.Value);
          }
        }
      }
      return keyValues;
    }

    /// <summary>
    /// Sort and add entry to main Watch Window
    /// </summary>
    private void DisplayWindowTable_WatchWindow()
    {
      for (var tabIdx = 0; tabIdx < TAB_COUNT_WATCH_WINDOW; tabIdx++)
      {
        // hide panel first
        watchWindowPanel[tabIdx].Hide();
        // Each tab is emptied and refilled from scratch, so removed entries disappear and new ones
        // take their sorted place.
        watchWindowPanel[tabIdx].Controls.Clear();
        watchWindowPanel[tabIdx].RowCount = 1;

        //sorted cross reference list
        SortedList<int, WatchEntry> sum = SortWindowTable_WatchWindow(watchEntry)[tabIdx];
        // add to panel and sort by row idx
        foreach (KeyValuePair<int, WatchEntry> entry in sum)
        {
          // Rows are appended one per parameter, each in the next empty table row, with the same
          // four columns as the group tables.
          if (entry.Value.pageIdx == tabIdx)
          {
            int rows = watchWindowPanel[tabIdx].RowCount - 1;
            watchWindowPanel[tabIdx].Controls.Add(entry.Value.adrLabel, 0, rows);
            watchWindowPanel[tabIdx].Controls.Add(entry.Value.nameLabel, 1, rows);
            watchWindowPanel[tabIdx].Controls.Add(entry.Value.valueControl, 2, rows);
            watchWindowPanel[tabIdx].Controls.Add(entry.Value.unitLabel, 3, rows);
            watchWindowPanel[tabIdx].RowStyles.Add(new RowStyle(SizeType.Absolute, CON_HEIGHT));
            watchWindowPanel[tabIdx].RowCount += 1;
          }
        }

        watchWindowPanel[tabIdx].Show();
      }
    }

    /// <summary>
    /// Updates data for each entries
    /// </summary>
    /// <param name="watchList"></param>
    private void UpdateWindowTable_WatchWindow(SortedList<int, Parameter> watchList)
    {
      string label = StringTable.StringSlot016();
      foreach (var item in watchList)
      {
        for (int tabPageIdx = 0; tabPageIdx < TAB_COUNT_WATCH_WINDOW; tabPageIdx++)
        {
          // A parameter can appear on several tabs. Each copy is updated from the same formatted
          // value.
          if (watchEntry[tabPageIdx].ContainsKey(item.Key))
          {
            uint rawData;
            label = NumberFormatter.FormatParameter(item.Value, null, out rawData);
            switch (item.Value.parData.ControlElement)
            {
              case CElement.Label:
              case CElement.TextBox:
                watchEntry[tabPageIdx][item.Key].valueControl.Text = label;
                break;

              case CElement.DropDownList:
                ((ComboBox)watchEntry[tabPageIdx][item.Key].valueControl).SelectedIndex = item.Value.parPD16_32.pd16Enums.FindIndex(d => (d.enumIdx == item.Value.parData.ValueEnum));
                break;

              case CElement.CheckBox:
                ((CheckBox)watchEntry[tabPageIdx][item.Key].valueControl).Checked = item.Value.parData.ValueBool;
                break;

              case CElement.ColorIndicator:
                // Same 0x00BBGGRR decoding as UpdateParameter, applied to the watch row's
                // background.
                int red = (int)item.Value.parData.ValueU32 & 0xFF;
                int green = ((int)item.Value.parData.ValueU32 & 0xFF00) >> 8;
                int blue = ((int)item.Value.parData.ValueU32 & 0xFF0000) >> 16;
                watchEntry[tabPageIdx][item.Key].valueControl.BackColor = Color.FromArgb(red, green, blue);
                break;

              default:
                break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Add entry to watch window
    /// </summary>
    /// <param name="parAdr">Parameter address</param>
    /// <param name="watchPageIdx">Watch window tab index</param>
    private void Watchwindow_AddParameter(int parAdr, int watchPageIdx = 0)
    {
      Logger2.Debug(string.Format(StringTable.StringSlot2149(), parAdr, watchPageIdx));
      // Ignores tab indexes past the last tab and addresses already on the tab. This needs
      // watchWindow loaded, which Update_WatchWindow does after the first cyclic reply.
      if ((watchPageIdx < TAB_COUNT_WATCH_WINDOW) &&
          !watchWindow.watchPage[watchPageIdx].Contains(parAdr))
      {
        watchWindow.watchPage[watchPageIdx].Add(parAdr);
        // The new row appears at the next rebuild, which happens with the next valid cyclic reply.
        doWatchUpdateUsingWatchWindowTabSettings = true;
      }
    }

    /// <summary>
    /// Watch wondow context menu
    /// </summary>
    private void WatchwindowTabPage_RemoveEntry(object sender, EventArgs e)
    {
      ToolStripMenuItem item = (ToolStripMenuItem)sender;
      int parAdr = (int)item.Tag;
      int tabPage = (int)item.GetCurrentParent().Tag;

      // The tab's rows are discarded first. The rebuild triggered below recreates them from the
      // changed address list.
      watchEntry[tabPage].Clear(); 
      switch (parAdr) 
      {
        // Tag -1 replaces the tab's list with every address in the watch list. Tag 0 empties it,
        // and any other value is an address to remove.
        case -1:
          Logger2.Debug(StringTable.StringSlot2151());
          watchWindow.watchPage[tabPage].Clear();
          foreach (var item1 in watchList)
          {
            watchWindow.watchPage[tabPage].Add(item1.Value.parData.ParAddr);
          }
          break;

        case 0:
          Logger2.Debug(StringTable.StringSlot2150());
          watchWindow.watchPage[tabPage].Clear();
          break;

        default:
          Logger2.Debug(StringTable.StringSlot2148());
          watchWindow.watchPage[tabPage].Remove(parAdr);
          break;
      }
      // The changed list takes effect at the next Update_WatchWindow, after the next valid cyclic
      // reply.
      doWatchUpdateUsingWatchWindowTabSettings = true;
    }
    #endregion     
  }
}
