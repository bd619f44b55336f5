/*
 * Drives a firmware update of one serial device from a WinForms panel. A 10 ms timer calls
 * PollStateMachine, which moves m_step one stage per tick: it identifies the device through its
 * application, falls back to its boot loader, then pings it until a button request arrives. A
 * download request then locks the UI, puts the device into its boot loader, verifies and checks
 * the target, erases, writes the file block by block, completes the image and waits for the
 * application to restart. The nested BootloaderSession hides the protocol differences behind
 * matching Send/Receive pairs. Replies arrive in a locked queue filled by the port callback, and
 * the Receive methods return integer codes that the state machine branches on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Text;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    // forms for device bootloader operation
    public class Form_Bootloader : Form_DevicePanel_Base
    {
        /// <summary>
        /// SendFlashWrite puts the 4-byte block number in these leading bytes and the block data
        /// after them, so a PD16 write frame is always 4 bytes longer than the firmware block it
        /// carries.
        /// </summary>
        private const int BTL_WRITE_DATA_OFFSET = 4;    // offset in bytes for data in the PD16 flash write command
        /// <summary>
        /// InitializeComponent gives this value to timer_poll, and PollStateMachine adds
        /// timer_poll.Interval to m_elapsedTime on every tick. The PD16 wait counters in
        /// BootloaderSession count more than 10 polls, so their delay scales with this value.
        /// </summary>
        private const int POLLING_INTERVAL = 10;        // milliseconds between calls to state routine

        private const string BTLM_FILE_INFO = "File-Info: ";
        private const string BTLM_DEVICE_INFO = "Device-Info: ";

        /// <summary>
        /// Used as the wait for a boot loader ping reply, as the pause between ActivateBtl and
        /// WaitBtlReady, as the one-second PD32 erase progress tick and as the tooltip's initial
        /// delay.
        /// </summary>
        private const int TIMEOUT_CONNECT_TO_DEVICE = 1000;
        private const int TIMEOUT_AWAIT_RESPONSE = 500;
        /// <summary>
        /// Used for three waits: the restart into the boot loader after the start command, the
        /// acknowledgement of each written block, and the restart of the application after
        /// FinishUpdate.
        /// </summary>
        private const int TIMEOUT_DEV_RECOVER_AFTER_BTL = 5000;
        private const int TIMEOUT_START_BTL_RECOVERY = 500;

        private Form_DevicePanel_Header m_formDevPanel;             // access ot methods in parentForm
        /// <summary>
        /// Built in the constructor from the COM port, the address and a table string; it is public
        /// so the hosting panel can read it.
        /// </summary>
        public string windowName;
        /// <summary>
        /// GetStatus hands this to the parent panel. BTL_ACTIVE is set only in ActivateBtl and
        /// makes FormClosing cancel. Connected, Failed and WaitAppStart set it back to CONNECTED.
        /// </summary>
        private DeviceState m_state;
        /// <summary>
        /// Static, so all instances of the form share it and each constructor overwrites it.
        /// BootloaderSession.ReadDeviceInfo reads deviceBtlInfo.btlState from it when it looks up
        /// PD16 device properties.
        /// </summary>
        private static DeviceData g_deviceData;
        private string m_comPort;
        private string m_deviceName;
        private byte m_guiProtAdr;                                  // address used for the device in application mode
        private byte m_currntDevAdr;                                // address used for the device in bootloader mode
        /// <summary>
        /// Filled by ReadDeviceInfo and ReceiveBtlResponseText and passed on to ShowDeviceInfo,
        /// which parses it as "key=value;" pairs.
        /// </summary>
        private string m_respString = "";
        /// <summary>
        /// Set only by SetError and logged by the Failed step. The unknown-protocol branch of
        /// CheckProtocol enters Failed directly and leaves the previous text here.
        /// </summary>
        private string m_errorMessage;
        /// <summary>
        /// Result byte of boot loader commands. 0 means success, and any other value is used as an
        /// index into TalmeroProtocol.BtlRet2String for the error text.
        /// </summary>
        private byte m_btlRet = 0;
        /// <summary>
        /// Status flags from the last identification reply. ShowDeviceInfo decodes them bitwise for
        /// TALMERO devices.
        /// </summary>
        private byte m_btlState = 0;
        /// <summary>
        /// Total number of erase progress steps reported by the device, or -1 until the first
        /// progress reply in WaitPrepare.
        /// </summary>
        private int m_prepareSteps;
        /// <summary>
        /// Defaults to TargetNone. Primary means the application answered and Secondary means the
        /// boot loader answered. The value picks the ping type in DetectDevice and whether
        /// WaitBtlReady must first send the boot loader start command.
        /// </summary>
        private TargetImage m_target;
        private FirmwareFile m_fwFile;
        /// <summary>
        /// Set to true only by the download button. The erase and complete buttons clear it, so
        /// WriteFlash returns to pinging instead of writing, and FinishUpdate reports success only
        /// when it is true.
        /// </summary>
        private bool m_download;
        /// <summary>
        /// Set once WriteFlash starts a real write. FormClosing then asks the parent panel to
        /// refresh its device list and clears the flag.
        /// </summary>
        private bool m_devicesChanged;
        /// <summary>
        /// Set only for PD32, to the firmware file length. Only the PD32 branch of SendFlashErase
        /// uses the size.
        /// </summary>
        private uint m_eraseSize;
        /// <summary>
        /// Owns the serial connection for this form. It is created in the constructor, and
        /// FormClosing releases the port through it.
        /// </summary>
        private BootloaderSession m_session;
        private PROTOCOL m_guiProtType;                             // Protocol type received from GUI
        private PROTOCOL m_optProt;                                 // Protocol option for particular device
        private string m_fwFilePath;

        /// <summary>
        /// Current stage of PollStateMachine. Its default value, Finished, is what
        /// Form_Bootloader_Shown tests to start the sequence.
        /// </summary>
        private BootStep m_step;
        /// <summary>
        /// Used only to log each stage change once, at the tick where the change is first seen.
        /// </summary>
        private BootStep m_lastStep;
        /// <summary>
        /// Written by the button handlers and read only in the DetectDevice stage, which moves to
        /// the requested stage and resets this to Finished.
        /// </summary>
        private BootStep m_requestedStep;
        /// <summary>
        /// Sub-state of the keep-alive ping that runs while m_step is DetectDevice.
        /// </summary>
        private EraseStep m_pingStep;
        /// <summary>
        /// Number of missed keep-alive replies in a row; a reply resets it to 0.
        /// </summary>
        private int m_pingFailCount;
        private byte m_pingAdr;
        private int m_elapsedTime;
        /// <summary>
        /// Index of the next block to write. After the last acknowledged block it equals the number
        /// of blocks written, and CompleteFlash sends that number.
        /// </summary>
        private uint m_packageNumber;

        /// <summary>
        /// Holds the poll timer, so Dispose stops the ticks together with the other components.
        /// </summary>
        private IContainer components;
        private Button btn_downloadFile;
        private Button btn_fileSearch;
        private System.Windows.Forms.Timer timer_poll;
        private Button button_spare;
        private Label label_DevInfo;
        private Label label_DevState;
        private Label label_FileInfo;
        private ProgressBar progressBar;
        private Button btn_eraseFlash;
        private Button btn_completeFlash;
        private Label label_filePath;
        /// <summary>
        /// Status log for the user. SendToInfoList appends lines and ReplaceLastInfoLine overwrites
        /// the last one for counters and progress.
        /// </summary>
        private ListBox InfoListBox;
        private TableLayoutPanel tableLayoutPanel_main;
        private TableLayoutPanel tableLayoutPanel_info;

        private ToolTip m_cyberaInfoToolTip = new ToolTip();
        private ToolTip m_fileInfoToolTip = new ToolTip();
        /// <summary>
        /// Filled by ShowDeviceInfo from the device reply and read by CheckDownloadEnable to match
        /// the loaded firmware against the device.
        /// </summary>
        private Dictionary<string, string> m_devProperties = new Dictionary<string, string>();  // device properties

        /// <summary>
        /// Times the reply window of the current stage. Each stage that sends a request arms it and
        /// checks it in the matching wait stage.
        /// </summary>
        private TimeoutClass m_timeout = new TimeoutClass();
        /// <summary>
        /// Used only in WaitPrepare, to advance the PD32 progress bar once per second while the
        /// erase reply is outstanding.
        /// </summary>
        private TimeoutClass m_timeout_secondry = new TimeoutClass();
        /// <summary>
        /// Times the keep-alive pause and the ping reply window in DetectDevice. It is disabled
        /// when a button request is taken.
        /// </summary>
        private TimeoutClass m_timeout_cmd = new TimeoutClass();

        /// <summary>
        /// Constructor maps the device's bus protocol and address onto two addresses: m_guiProtAdr
        /// reaches the running application and m_currntDevAdr reaches the boot loader. It then
        /// opens a session on the COM port and evaluates whether the download button may be
        /// enabled.
        /// </summary>
        public Form_Bootloader(Form_DevicePanel_Header parent, DeviceData dd)
        {
            // Creates the controls and the enabled poll timer. WinForms timer ticks run on the UI
            // thread, so no tick can run PollStateMachine before this constructor has finished.
            InitializeComponent();
            m_formDevPanel = parent;
            // The bootloader form takes the owner of the parent panel, not the panel itself.
            Owner = m_formDevPanel.Owner;
            
            g_deviceData = dd;
            m_comPort = dd.comPort;
            m_deviceName = dd.name;
            
            Logger2.Info(string.Format(StringTable.StringSlot1983(), 
                                        dd.comPort, dd.adr, dd.name, dd.protocolType, dd.deviceBtlInfo.btlState));
            
            // The name joins port, address and a fixed table string with a separator from the
            // string table.
            windowName = String.Join(StringTable.StringSlot133(), new[] { dd.comPort, dd.adr.ToString(), StringTable.StringSlot392() });
            // Protocol types outside these cases leave m_guiProtType at its default value, and
            // CheckProtocol then ends in Failed.
            switch (dd.protocolType)
            {
                case PROTOCOL.TALMERO:
                    m_guiProtType = PROTOCOL.TALMERO;
                    // Addresses 0xE0 and above are used directly as boot loader address and leave
                    // no application address; 1..0xDF are application addresses, and the boot
                    // loader address is resolved later by a ping to 0xE0.
                    if (dd.adr >= 0xE0) {
                        // address is extended
                        m_currntDevAdr = dd.adr;
                        m_guiProtAdr = 0;
                    }else if(dd.adr > 0){
                        // address is 1-15
                        m_currntDevAdr = 0;
                        m_guiProtAdr = dd.adr;
                    }else{
                        // With address 0, neither address is known. CheckProtocol then reports
                        // this and finishes without contacting the device.
                        m_currntDevAdr = 0;
                        m_guiProtAdr = 0;
                    }

                    break;
                // All PD16 variants are treated as plain PD16 for the session, and the boot loader
                // is always reached at address 1.
                case PROTOCOL.PD16:
                case PROTOCOL.PD16_232:
                case PROTOCOL.PD16_485:
                case PROTOCOL.PD16_BTL:
                    m_guiProtType = PROTOCOL.PD16;
                    m_optProt = dd.protocolType;                                // save ptorocol option
                    m_guiProtAdr = dd.adr;
                    m_currntDevAdr = 1;                                         // Dev always =1 for PD16
                    break;
                case PROTOCOL.PD32:
                    m_guiProtType = PROTOCOL.PD32;
                    // Only the listed PD32 addresses are mapped; any other address leaves both
                    // addresses at 0.
                    switch (dd.adr) {
                        case 30:
                        case 35:
                        case 41:
                        case 77:
                        case 80:
                        case 83:
                        case 85:
                            m_guiProtAdr = dd.adr;
                            m_currntDevAdr = dd.adr;
                            break;
                        // These two application addresses are served by the boot loader at address
                        // 85.
                        case 25:
                        case 86:
                            m_guiProtAdr = dd.adr;
                            m_currntDevAdr = 85;
                            break;
                    }
                    break;
                case PROTOCOL.MODBUS:
                    m_guiProtType = PROTOCOL.MODBUS;
                    m_optProt = dd.protocolType;
                    m_guiProtAdr = dd.adr;
                    // Modbus devices are handled by the TALMERO boot loader protocol (see
                    // BootloaderSession), which starts at 0xE0.
                    m_currntDevAdr = 0xE0;
                    break;
            }

            // The title shows the GUI protocol, not the device's own protocol option.
            // ShowDeviceInfo may later replace the title for TALMERO devices.
            Text = string.Format(StringTable.StringSlot1984(), m_comPort, dd.adr, m_deviceName, m_guiProtType);

            // The session connects the port immediately, so it must be created after the protocol
            // type is resolved.
            m_session = new BootloaderSession(m_comPort, m_guiProtType);
            // Despite their names, the session's DeviceAdr receives the application address and
            // its ApplAdr receives the boot loader address. The PD16 and PD32 boot loader commands
            // in the session address ApplAdr.
            m_session.DeviceAdr = m_guiProtAdr;
            m_session.ApplAdr = m_currntDevAdr;
            // An empty FirmwareFile reports not loaded, so download stays impossible until a file
            // is chosen.
            m_fwFile = new FirmwareFile();
            // m_target is still TargetNone here, so this only disables the download button.
            CheckDownloadEnable();
        }

        /// <summary>
        /// Buttons are enabled if their gui parameter is true.
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        private void Form_Bootloader_Shown(object d, EventArgs e)
        {
            // BootStep.Finished is the default value of m_step, so showing the form starts the
            // state machine only once; later Shown events leave a running sequence alone.
            if (m_step == BootStep.Finished)
            {
                m_step = BootStep.CheckProtocol;    // start bootloader operation
            }

            // The erase and complete buttons stay hidden unless the development setting contains
            // the marker string.
            if (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot1985()))
            { 
                btn_eraseFlash.Visible = true;
                btn_completeFlash.Visible = true; 
            }

            // Restores the parent's parameter/bootloader toggle button each time the form is
            // shown.
            m_formDevPanel.ModifyFctButton(FCT_MODE.TGL_PARA_BTL, true, StringTable.StringSlot016());
        }

        /// <summary>
        /// Returns state of devicefrom <see cref="Form_Bootloader"/> to <see cref="Form_DevicePanel_Header"/>
        /// </summary>
        public override DeviceState GetStatus()
        {
            // Before the first Connected stage this is the enum's default value.
            return m_state;
        }

        /// <summary>
        /// Sets this Bootloader intem in front, in case of no task is in foreground.
        /// </summary>
        /// <param name="mode">Called by <see cref="Form_DevicePanel_Header"/></param>
        public override void SetForeground(bool mode)
        {
            // do nothing when bootloader is active
        }

        #region Initialisations
        /// <summary>
        /// The device info tooltip shows immediately and stays for 10 s; its initial delay reuses
        /// the connect timeout value of 1000 ms.
        /// </summary>
        private void Form_Bootloader_Load(object d, EventArgs e)
        {
            m_cyberaInfoToolTip.AutoPopDelay = 10000;
            m_cyberaInfoToolTip.InitialDelay = TIMEOUT_CONNECT_TO_DEVICE;
            m_cyberaInfoToolTip.ReshowDelay = 0;
            // ShowDeviceInfo switches ShowAlways on for users at level 6 and above once device
            // data is shown.
            m_cyberaInfoToolTip.ShowAlways = false;
        }

        /// <summary>
        /// Opens a file dialog filtered per protocol, loads the chosen firmware and shows its
        /// header data. The download button is re-evaluated at the end even if the dialog was
        /// cancelled.
        /// </summary>
        private void button_fileSearch_Click(object d, EventArgs e)
        {
            // The dialog starts in the directory last used for firmware, which is stored in
            // Settings.
            OpenFileDialog fileSearchDialog = new OpenFileDialog
            {
                Title = StringTable.StringSlot1986(),
                InitialDirectory = Settings.MfwPath
            };

            // The file filter depends on the GUI protocol: TALMERO and PD32 have their own
            // filters, and PD16 and Modbus share the default one.
            switch (m_guiProtType)
            {
                case PROTOCOL.TALMERO:
                    fileSearchDialog.Filter = StringTable.StringSlot1987();
                    break;
                case PROTOCOL.PD32:
                    fileSearchDialog.Filter = StringTable.StringSlot1988();
                    break;
                default:
                    fileSearchDialog.Filter = StringTable.StringSlot1989();
                    break;
            }

            if (fileSearchDialog.ShowDialog() == DialogResult.OK)
            {
                // Stores the chosen directory, so the next dialog, also in later sessions if
                // Settings is saved, opens there.
                Settings.MfwPath = System.IO.Path.GetDirectoryName(fileSearchDialog.FileName);
                m_fwFilePath = fileSearchDialog.FileName;
                label_filePath.Text = StringTable.StringSlot1751() + System.IO.Path.GetFileName(m_fwFilePath);

                // A new FirmwareFile replaces the old one before loading, so a failed load leaves
                // no stale file marked as loaded.
                m_fwFile = new FirmwareFile();
                // LoadFile returns a status text that is logged whether or not loading succeeded.
                // IsLoaded is checked afterwards.
                string fileCheckResponse = m_fwFile.LoadFile(m_fwFilePath);
                SendToInfoList(fileCheckResponse);

                // The path tooltip is set even when loading failed, so the user can see which file
                // was tried.
                string toolTipText = m_fwFilePath + StringTable.StringSlot141();
                // Creation and modification times are only shown to user level 6 and above.
                if ((int)Settings.UserLevel >= 6) {
                    toolTipText += StringTable.StringSlot1990() + m_fwFile.GetCreationTime() + StringTable.StringSlot141();
                    toolTipText += StringTable.StringSlot1991() + m_fwFile.GetModifiedTime() + StringTable.StringSlot141();
                }
                m_fileInfoToolTip.SetToolTip(label_filePath, toolTipText);
                m_fileInfoToolTip.ShowAlways = true;

                // Labels are filled only for a loaded file. Otherwise label_FileInfo keeps its
                // previous text.
                if (m_fwFile.IsLoaded())
                {
                    label_FileInfo.Text = StringTable.StringSlot1992();

                    if (m_guiProtType == PROTOCOL.PD32) {
                        // PD32 files expose a header dictionary; the two keys read here must exist
                        // or the indexer throws.
                        label_FileInfo.Text += StringTable.StringSlot1993() + m_fwFile.HeaderFields[StringTable.StringSlot119()] + StringTable.StringSlot1994();
                        label_FileInfo.Text += StringTable.StringSlot1995() + m_fwFile.HeaderFields[StringTable.StringSlot1996()];
                        // The PD32 tooltip lists every header field as key, separator and value,
                        // one per line.
                        string kvpToolTipText = StringTable.StringSlot016();
                        foreach (KeyValuePair<string, string> kvpEntry in m_fwFile.HeaderFields) {
                            kvpToolTipText += kvpEntry.Key + StringTable.StringSlot373() + kvpEntry.Value + StringTable.StringSlot141();
                        }
                        m_fileInfoToolTip.SetToolTip(label_FileInfo, kvpToolTipText);
                        m_fileInfoToolTip.ShowAlways = true;
                        
                    } else {
                        // Non-PD32 files show their declared name; the decoded text and declared
                        // length are added only for user level 6 and above.
                        if (!string.IsNullOrEmpty(m_fwFile.DeclaredName()))
                        {
                            label_FileInfo.Text += m_fwFile.DeclaredName();
                        }

                        if ((int)Settings.UserLevel >= 6)
                        {
                            if (!string.IsNullOrEmpty(m_fwFile.DecodedText()))
                            {
                                label_FileInfo.Text += StringTable.StringSlot1994() + m_fwFile.DecodedText();
                            }
                            // A declared length of 0 is not shown. The same value selects the
                            // match rule in CheckDownloadEnable.
                            if (m_fwFile.DeclaredLength() != 0)
                            {
                                label_FileInfo.Text += StringTable.StringSlot1997() + m_fwFile.DeclaredLength().ToString(StringTable.StringSlot559());
                            }
                        }
                    }
                    // If nothing was appended after the prefix, the label is cleared instead of
                    // showing a bare prefix.
                    if (label_FileInfo.Text.Equals(StringTable.StringSlot1992()))
                    {
                        label_FileInfo.Text = string.Empty;
                    }
                }
            }
            // Before the device is identified, m_target is TargetNone, so this only disables the
            // download button.
            CheckDownloadEnable();
        }
        #endregion Initialisations

        #region Button-Events
        /// <summary>
        /// To download a valid file the user has to trigger this button manually.
        /// </summary>
        private void btn_downloadFile_Click(object d, EventArgs e)
        {
            // The request waits until the DetectDevice stage takes it, which happens on the first
            // tick with no ping reply pending.
            m_download = true;
            m_requestedStep = BootStep.ActivateBtl;
        }

        /// <summary>
        /// Requests erasing without a download; m_download = false makes WriteFlash go back to
        /// device detection instead of writing.
        /// </summary>
        private void btn_eraseFlash_Click(object d, EventArgs e)
        {
            SendToInfoList(StringTable.StringSlot1998());
            // The erase request also passes through ActivateBtl's checks only if it is taken in
            // DetectDevice. It starts at EraseFlash directly and so skips the file check and UI
            // lock.
            m_download = false;
            m_requestedStep = BootStep.EraseFlash;
        }

        /// <summary>
        /// Requests only the final complete/verify command; m_packageNumber is sent as the block
        /// count.
        /// </summary>
        private void btn_completeFlash_Click(object d, EventArgs e)
        {
            // m_packageNumber still holds the count from the last write, or 0 after WriteFlash or
            // if no write ran.
            SendToInfoList(StringTable.StringSlot1999());
            m_download = false;
            m_requestedStep = BootStep.CompleteFlash;
        }

        /// <summary>
        /// Closing is refused while the flash sequence is active, so the port is never released in
        /// the middle of writing.
        /// </summary>
        private void Form_Bootloader_FormClosing(object d, FormClosingEventArgs e)
        {
            // Cancelling keeps the form and its timer alive, so the running sequence continues.
            if (m_state == DeviceState.BTL_ACTIVE)
            {
                e.Cancel = true;
                return;
            }
            // Releases this form's receive handler on the port before the form goes away.
            m_session.ReleaseComPort();
            // The device list is refreshed only if a write sequence was started, because the
            // device identity may have changed.
            if (m_devicesChanged)
            {
                m_formDevPanel.RefreshDevices();
                m_devicesChanged = false;
            }
            // Logs the closing together with the window title, which identifies port, address and
            // device.
            Logger2.Info(StringTable.StringSlot2000() + Text);
        }

        /// <summary>
        /// The primary bootload function, triggered by a timer in manner of a polling cycle.
        /// </summary>
        private void PollStateMachine(object d, EventArgs e)
        {
            // m_elapsedTime counts nominal ticks times interval, not wall time, because timer
            // ticks can be delayed.
            m_elapsedTime += timer_poll.Interval;
            // Each stage change is logged once, as old and new stage, on the tick where it is
            // first seen.
            if (m_lastStep != m_step)
            {
                Logger2.Debug(string.Format(StringTable.StringSlot2001(), m_comPort, m_deviceName, m_lastStep, m_step));
                m_lastStep = m_step;
            }

            // These locals serve only as out arguments for the session calls in the different
            // stages.
            byte btlAdr;
            byte pingReply;
            string protocolMessage;
            byte comVer;
            byte protAdr;
            byte[] block;

            // Every case returns, so each tick runs at most one stage and a stage change takes
            // effect on the next tick.
            switch (m_step)
            {
                // Entered after identification; enables the download button if the file matches
                // and then stays in DetectDevice.
                case BootStep.Connected:
                    // Reaching Connected marks the device as identified, whether through its
                    // application or its boot loader.
                    m_state = DeviceState.CONNECTED;
                    // When a file is loaded but does not match, CheckDownloadEnable shows a
                    // warning box, so this can raise a dialog each time the sequence returns to
                    // Connected.
                    CheckDownloadEnable();
                    m_step = BootStep.DetectDevice;
                    return;

                // While idle, pings the device every 500 ms to check that it is still present, and
                // takes over a button request when no ping is outstanding.
                case BootStep.DetectDevice:
                    // With TargetNone no ping is sent. The request switch below still runs, so
                    // button requests are still taken.
                    if (m_target == TargetImage.TargetPrimary || m_target == TargetImage.TargetSecondary)
                    {
                        switch (m_pingStep)
                        {
                            // TargetNone or StepIdle disables the ping timeout, so nothing is
                            // sent.
                            case EraseStep.StepIdle:
                                m_timeout_cmd.Disable();
                                break;
                            case EraseStep.StepStart:
                                // StepStart only moves on to StepRestart, so the first pause
                                // starts one tick later.
                                m_pingStep = EraseStep.StepRestart;
                                break;
                            case EraseStep.StepRestart:
                                // Waits 500 ms between the reply of one ping and the next ping.
                                m_timeout_cmd.Set(500);
                                m_pingStep = EraseStep.StepWait;
                                break;
                            // After the 500 ms pause a primary target gets an application ping and
                            // a secondary target gets a boot loader ping. The erase and complete
                            // buttons are enabled to match.
                            case EraseStep.StepWait:
                                if (m_timeout_cmd.TimeOver(true))
                                {
                                    if (m_target == TargetImage.TargetPrimary)
                                    {
                                        Logger2.Debug(string.Format(StringTable.StringSlot2002(), m_guiProtAdr));
                                        btn_completeFlash.Enabled = false;
                                        btn_eraseFlash.Enabled = true;
                                        m_session.SendDetectPing(m_guiProtAdr);
                                        m_pingAdr = m_guiProtAdr;
                                    }
                                    else if (m_target == TargetImage.TargetSecondary)
                                    {
                                        Logger2.Debug(string.Format(StringTable.StringSlot2003(), m_currntDevAdr));
                                        btn_completeFlash.Enabled = true;
                                        btn_eraseFlash.Enabled = false;
                                        m_session.SendBtlPing(m_currntDevAdr);
                                        m_pingAdr = m_currntDevAdr;
                                    }
                                    // The same timer now limits the wait for the ping reply to 500
                                    // ms.
                                    m_timeout_cmd.Set(500);
                                    m_pingStep = EraseStep.StepDone;
                                }
                                break;
                            // A reply resets the counter; if earlier pings failed, the recovery is
                            // reported once.
                            case EraseStep.StepDone:
                                // Only the receive call that matches the target is made, because
                                // of short-circuit evaluation. The reply byte itself is not used.
                                if ((m_target == TargetImage.TargetPrimary && m_session.TryReceiveAddressPing(m_guiProtAdr, out pingReply)) ||
                                    (m_target == TargetImage.TargetSecondary && m_session.TryReceiveBtlPing(out pingReply)))
                                {
                                    if (m_pingFailCount > 0)
                                    {
                                        SendToInfoList(StringTable.StringSlot2004());
                                    }
                                    m_pingFailCount = 0;
                                    m_pingStep = EraseStep.StepRestart;
                                }
                                else if (m_timeout_cmd.TimeOver(true))
                                {
                                    // The loss message appears from the third missed reply on and
                                    // repeats on every further miss until a reply comes.
                                    if (m_pingFailCount >= 2)
                                    {
                                        SendToInfoList(StringTable.StringSlot2005());
                                        Logger2.Debug(StringTable.StringSlot2005());
                                    }
                                    m_pingFailCount++;
                                    m_pingStep = EraseStep.StepRestart;
                                }
                                break;
                        }
                    }

                    // A request is not taken while a ping reply is pending, so the reply cannot be
                    // read by the next step.
                    if (m_pingStep == EraseStep.StepDone)
                    {
                        return;
                    }
                    // Requests for other stages are ignored. They stay in m_requestedStep but
                    // never match here.
                    switch (m_requestedStep)
                    {
                        // Taking a request stops pinging and consumes it by setting
                        // m_requestedStep back to Finished, which is not one of the handled
                        // values.
                        case BootStep.ActivateBtl:
                        case BootStep.EraseFlash:
                        case BootStep.CompleteFlash:
                            m_timeout_cmd.Disable();
                            m_pingStep = EraseStep.StepIdle;
                            m_step = m_requestedStep;
                            m_requestedStep = BootStep.Finished;
                            return;
                    }
                    return;

                // Chooses the first step from the resolved addresses. An extended TALMERO address
                // goes straight to the boot loader, and address 0 ends without connecting.
                case BootStep.CheckProtocol:
                    // Logs both resolved addresses before a path is chosen.
                    Logger2.Debug(string.Format(StringTable.StringSlot2006(), m_guiProtAdr, m_currntDevAdr));
                    switch (m_guiProtType)
                    {
                        case PROTOCOL.TALMERO:
                            if (m_currntDevAdr >= 0xE0)
                            {
                                m_step = BootStep.StartBtl;
                                return;
                            }
                            if (m_guiProtAdr > 0)
                            {
                                m_step = BootStep.PingDevice;
                                return;
                            }
                            // Both addresses are 0, so there is nothing to contact.
                            SendToInfoList(StringTable.StringSlot2007());
                            m_step = BootStep.Finished;
                            return;
                        case PROTOCOL.PD16:
                        case PROTOCOL.PD32:
                        case PROTOCOL.MODBUS:
                            // These protocols always start with an application-mode read of the
                            // device info.
                            m_step = BootStep.PingDevice;
                            return;
                        default:
                            // Failed is entered directly here without SetError, so the logged
                            // error text is whatever m_errorMessage already holds.
                            SendToInfoList(StringTable.StringSlot2008());
                            m_step = BootStep.Failed;
                            return;
                    }

                case BootStep.PingDevice:
                    // Mode 2 is passed through to the protocol. The session clears the receive
                    // queue first so old frames are not parsed as the reply.
                    m_session.SendReadDeviceInfo(m_guiProtAdr, 2);
                    // 500 ms is the reply window for the device info request.
                    m_timeout.Set(500);
                    m_step = BootStep.WaitPingReply;
                    return;

                // Reply codes: 1 done, 0 nothing yet, -1 error, 3 send again, 4 follow-up sent.
                case BootStep.WaitPingReply:
                    switch (m_session.ReadDeviceInfo(m_guiProtAdr, out m_btlState, out m_respString))
                    {
                        // 3 asks for the request to be sent again; 4 means a follow-up query went
                        // out (PD16 reads device info in several exchanges), so the timeout
                        // restarts.
                        case 3:
                            m_step = BootStep.PingDevice;
                            return;
                        // The application answered, so the target is the running firmware and
                        // keep-alive pings go to the application address.
                        case 1:
                            ShowDeviceInfo(m_guiProtAdr, m_respString, m_btlState);
                            SendToInfoList(StringTable.StringSlot2009());
                            m_target = TargetImage.TargetPrimary;
                            m_pingStep = EraseStep.StepStart;
                            m_step = BootStep.Connected;
                            return;
                        // SetError makes the next tick run Failed, which ends the sequence unless
                        // a Freescale link still answers.
                        case -1:
                            SetError(StringTable.StringSlot2010());
                            return;
                        case 4:
                            m_timeout.Set(500);
                            return;
                        // No application reply in 500 ms means the device may already be in its
                        // boot loader, so it is contacted there.
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            SendToInfoList(StringTable.StringSlot2011());
                            m_step = BootStep.StartBtl;
                            return;
                        // Other codes, for example 2, are ignored. The stage waits without
                        // checking the timeout.
                        default:
                            return;
                    }

                // Modbus has no case here, so a Modbus device that did not answer in application
                // mode ends in Failed.
                case BootStep.StartBtl:
                    switch (m_guiProtType)
                    {
                        // With no known boot loader address, TALMERO pings the broadcast-style
                        // address 0xE0 and takes the answering address.
                        case PROTOCOL.TALMERO:
                            if (m_currntDevAdr == 0)
                            {
                                m_session.SendBtlPing(0xE0);
                                m_timeout.Set(TIMEOUT_CONNECT_TO_DEVICE);
                                m_step = BootStep.WaitBtlStart;
                                return;
                            }
                            // A known extended TALMERO address needs no ping, so the boot loader
                            // info is read at once.
                            m_step = BootStep.ReadBtlInfo;
                            return;
                        case PROTOCOL.PD16:
                            // PD16 switches the port to the boot loader baud rate before the ping.
                            m_session.SetRunMode(RUN_MODE.MODE_BTL);
                            // For PD16 the session sends this ping to its ApplAdr, which is 1, and
                            // ignores the 0xE0 passed here.
                            m_session.SendBtlPing(0xE0);
                            m_timeout.Set(TIMEOUT_CONNECT_TO_DEVICE);
                            m_step = BootStep.WaitBtlStart;
                            return;
                        case PROTOCOL.PD32:
                            // PD32 expects the boot loader at the application's own bus address.
                            m_session.SendBtlPing(m_guiProtAdr);
                            m_timeout.Set(TIMEOUT_CONNECT_TO_DEVICE);
                            m_step = BootStep.WaitBtlStart;
                            return;
                        default:
                            SetError(StringTable.StringSlot2012());
                            return;
                    }

                case BootStep.WaitBtlStart:
                    // The reply is read only after the full connect timeout; there is no early
                    // exit on a fast reply.
                    if (!m_timeout.TimeOver(true))
                    {
                        return;
                    }
                    // TALMERO returns the answering address and PD32 its bus address. PD16 returns
                    // 0, so m_currntDevAdr becomes 0, while the session's PD16 commands keep using
                    // ApplAdr.
                    if (m_session.TryReceiveBtlPing(out btlAdr))
                    {
                        m_currntDevAdr = btlAdr;
                        Logger2.Debug(string.Format(StringTable.StringSlot2013(), m_currntDevAdr));
                        m_step = BootStep.ReadBtlInfo;
                        return;
                    }
                    // No boot loader answered within 1000 ms either, so the device counts as
                    // unreachable.
                    SetError(StringTable.StringSlot2014());
                    return;

                case BootStep.ReadBtlInfo:
                    // Reads the boot loader's identification, using the protocol the session
                    // currently considers active.
                    m_session.PrepareReadBack(m_currntDevAdr, 2);
                    m_timeout.Set(500);
                    m_step = BootStep.WaitBtlInfo;
                    return;

                case BootStep.WaitBtlInfo:
                    switch (m_session.ReceiveBtlResponseText(m_currntDevAdr, out m_btlState, out m_respString))
                    {
                        case 3:
                            m_step = BootStep.ReadBtlInfo;
                            return;
                        // Only the boot loader answered, so pings go to the boot loader address
                        // and WaitBtlReady will not send a start command.
                        case 1:
                            ShowDeviceInfo(m_currntDevAdr, m_respString, m_btlState);
                            SendToInfoList(StringTable.StringSlot2015());
                            m_target = TargetImage.TargetSecondary;
                            m_pingStep = EraseStep.StepStart;
                            m_step = BootStep.Connected;
                            return;
                        // A reply the protocol layer rejected ends the sequence through SetError.
                        case -1:
                            SetError(StringTable.StringSlot2016());
                            return;
                        // The boot loader did not answer either. The target is cleared so neither
                        // pinging nor downloading is possible, but the sequence still returns to
                        // Connected.
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            SendToInfoList(StringTable.StringSlot2017());
                            m_target = TargetImage.TargetNone;
                            m_pingStep = EraseStep.StepIdle;
                            m_step = BootStep.Connected;
                            return;
                        default:
                            return;
                    }

                // Locks the UI and tab and closes other receive handlers on the port before
                // flashing. From here closing the form is refused until Failed or WaitAppStart
                // resets m_state.
                case BootStep.ActivateBtl:
                    // Without a loaded file the request is dropped with a message and the stage
                    // returns to Connected.
                    if (m_fwFile.IsLoaded())
                    {
                        m_state = DeviceState.BTL_ACTIVE;
                        m_formDevPanel.ModifyFctButton(FCT_MODE.ALL_CTRLS, false, StringTable.StringSlot016());
                        // The cast requires the parent to have stored an int in Tag; any other
                        // value makes it throw.
                        m_formDevPanel.TabClosingEnabled((int)this.Tag, false);
                        // The parent panel closes its other receive handlers for this port and
                        // address, so boot loader replies are not consumed elsewhere.
                        m_formDevPanel.CloseBtlRxHandlers(m_comPort, m_guiProtAdr, m_guiProtType);
                        btn_fileSearch.Enabled = false;
                        btn_downloadFile.Enabled = false;
                        // Gives the device 1000 ms before the next stage decides how to start the
                        // boot loader.
                        m_timeout.Set(TIMEOUT_CONNECT_TO_DEVICE);
                        m_step = BootStep.WaitBtlReady;
                        return;
                    }
                    SendToInfoList(StringTable.StringSlot2018());
                    m_step = BootStep.Connected;
                    return;

                // A device running its application first gets the boot loader start command
                // (EraseFlash). One already in its boot loader is verified directly, except PD16
                // Freescale, which writes at once.
                case BootStep.WaitBtlReady:
                    if (!m_timeout.TimeOver(true))
                    {
                        return;
                    }
                    // The bar restarts from 0. Its maximum is set once the block count is known.
                    progressBar.Value = 0;
                    if (m_target == TargetImage.TargetPrimary)
                    {
                        m_step = BootStep.EraseFlash;
                        return;
                    }
                    // A device already in a PD16 Freescale boot loader is written without verify
                    // and check.
                    if (m_session.ActiveProtocol == PROTOCOL.PD16_FREESCALE)
                    {
                        m_step = BootStep.WriteFlash;
                        return;
                    }
                    m_step = BootStep.VerifyBtl;
                    return;

                case BootStep.EraseFlash:
                    // Asks the application to restart into its boot loader. The 500 ms value is
                    // shown as the starting countdown.
                    m_session.SendBtlStart(m_guiProtAdr);
                    m_timeout.Set(500);
                    // The format shows the 500 ms reply window as the start of a countdown.
                    SendToInfoList(string.Format(StringTable.StringSlot2019(), 500));
                    m_step = BootStep.WaitErase;
                    return;

                case BootStep.WaitErase:
                    // Codes: 1 the boot loader address is known, 4 a wait poll continues, -1
                    // error, 0 nothing yet.
                    switch (m_session.ReceiveBtlStart(m_guiProtAdr, out btlAdr))
                    {
                        // After the boot loader reports its address, the device gets
                        // TIMEOUT_DEV_RECOVER_AFTER_BTL (5000 ms) to restart before it is
                        // addressed.
                        case 1:
                            m_currntDevAdr = btlAdr;
                            m_timeout.Set(TIMEOUT_DEV_RECOVER_AFTER_BTL);
                            m_step = BootStep.WaitEraseDelay;
                            return;
                        case -1:
                            SetError(StringTable.StringSlot2020());
                            return;
                        // Code 4 restarts the 500 ms window, so PD16's counted wait cannot time
                        // out while it is still counting.
                        case 4:
                            m_timeout.Set(500);
                            return;
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // No confirmation that the boot loader started arrived within 500 ms.
                            SetError(StringTable.StringSlot2021());
                            return;
                        default:
                            return;
                    }

                case BootStep.WaitEraseDelay:
                    // The countdown is rounded down to whole 100 ms, e.g. 4370 ms shows as 4300.
                    ReplaceLastInfoLine(string.Format(StringTable.StringSlot2019(), m_timeout.GetRemainingTime() / 100 * 100));
                    // SetRunMode returns true at once when the mode is already set, so only the
                    // first tick reconnects the port at the boot loader settings.
                    if (!m_session.SetRunMode(RUN_MODE.MODE_BTL))
                    {
                        SetError(StringTable.StringSlot2022());
                        return;
                    }
                    if (!m_timeout.TimeOver(true))
                    {
                        return;
                    }
                    // Overwrites the countdown line with the final text before verification
                    // starts.
                    ReplaceLastInfoLine(StringTable.StringSlot2023());
                    m_step = BootStep.VerifyBtl;
                    return;

                case BootStep.VerifyBtl:
                    // PD16 Freescale at 9600 baud cannot be read back, so verification is skipped
                    // and writing starts.
                    if (m_session.PrepareReadBack(m_currntDevAdr, 2))
                    {
                        m_timeout.Set(500);
                        m_step = BootStep.WaitVerify;
                        return;
                    }
                    // Reports that the boot loader cannot be read back, then goes straight to
                    // writing.
                    SendToInfoList(StringTable.StringSlot2024());
                    m_step = BootStep.WriteFlash;
                    return;

                case BootStep.WaitVerify:
                    switch (m_session.ReceiveBtlResponseText(m_currntDevAdr, out m_btlState, out m_respString))
                    {
                        // The protocol asked for the read-back to be sent again.
                        case 3:
                            m_step = BootStep.VerifyBtl;
                            return;
                        case 1:
                            ShowDeviceInfo(m_currntDevAdr, m_respString, m_btlState);
                            // The next step depends on the protocol the boot loader actually
                            // speaks, which ActiveProtocol may have changed from the GUI protocol
                            // during identification.
                            switch (m_session.ActiveProtocol)
                            {
                                // Only TALMERO exchanges a protocol version before the target
                                // check.
                                case PROTOCOL.TALMERO:
                                    m_step = BootStep.ReadProtocolVersion;
                                    return;
                                case PROTOCOL.PD16:
                                    m_step = BootStep.CheckTarget;
                                    return;
                                case PROTOCOL.PD16_FREESCALE:
                                    SendToInfoList(StringTable.StringSlot2024());
                                    m_step = BootStep.WriteFlash;
                                    return;
                                case PROTOCOL.PD32:
                                    m_step = BootStep.CheckTarget;
                                    return;
                                default:
                                    SetError(StringTable.StringSlot2025());
                                    return;
                            }
                        // The boot loader reply was rejected by the protocol layer.
                        case -1:
                            SetError(StringTable.StringSlot2026());
                            return;
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // No boot loader reply arrived within 500 ms.
                            SetError(StringTable.StringSlot2027());
                            return;
                        default:
                            return;
                    }

                // Only TALMERO sessions reach this stage, because WaitVerify routes only the
                // TALMERO protocol here.
                case BootStep.ReadProtocolVersion:
                    m_session.ExchangeVersion(m_currntDevAdr);
                    m_timeout.Set(500);
                    m_step = BootStep.WaitProtocolVersion;
                    return;

                case BootStep.WaitProtocolVersion:
                    // comVer and protAdr are the device's version values and are only logged, not
                    // checked.
                    switch (m_session.ReceiveProtocolVersion(m_currntDevAdr, out protocolMessage, out comVer, out protAdr))
                    {
                        case 1:
                            // The two byte constants appear as this tool's own values next to the
                            // device's reply.
                            SendToInfoList(string.Format(StringTable.StringSlot2028(), comVer, protAdr, (byte)3, (byte)1));
                            m_step = BootStep.CheckTarget;
                            return;
                        case -1:
                            SetError(StringTable.StringSlot2029());
                            return;
                        case 0:
                            // A missing version reply is not an error. Once the timeout is over
                            // and the port is free, the step continues without a version.
                            if (!m_timeout.TimeOver(false) || !m_session.IsPortFree())
                            {
                                return;
                            }
                            // Disabling the timeout keeps this wait from being counted again.
                            m_timeout.Disable();
                            SendToInfoList(StringTable.StringSlot2030());
                            m_step = BootStep.CheckTarget;
                            return;
                        default:
                            return;
                    }

                case BootStep.CheckTarget:
                    // With no file loaded, the device stays in its boot loader and is pinged
                    // there. Freescale targets are not pinged.
                    if (m_fwFile.IsLoaded())
                    {
                        // The file's decoded text is sent as the device identifier the boot loader
                        // must accept.
                        m_session.SendBtlCheckDevice(m_currntDevAdr, m_fwFile.DecodedText());
                        m_timeout.Set(500);
                        m_step = BootStep.WaitCheckTarget;
                        return;
                    }
                    m_target = TargetImage.TargetSecondary;
                    m_pingStep = m_session.ActiveProtocol == PROTOCOL.PD16_FREESCALE ? EraseStep.StepIdle : EraseStep.StepStart;
                    m_step = BootStep.DetectDevice;
                    return;

                case BootStep.WaitCheckTarget:
                    // btlRet is 128 while no reply has been parsed, which is not treated as
                    // success.
                    switch (m_session.ReceiveBtlCheckDevice(m_currntDevAdr, out m_btlRet))
                    {
                        case 1:
                            // m_btlRet 0 means the boot loader accepts this firmware for the
                            // device; any other value is looked up in BtlRet2String, so it must be
                            // a valid index there.
                            if (m_btlRet == 0)
                            {
                                SendToInfoList(StringTable.StringSlot2031());
                                m_step = BootStep.WriteFlash;
                                return;
                            }
                            SetError(StringTable.StringSlot2032() + TalmeroProtocol.BtlRet2String[m_btlRet]);
                            return;
                        // The check reply was rejected by the protocol layer.
                        case -1:
                            SetError(StringTable.StringSlot2033());
                            return;
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // The boot loader did not answer the check within 500 ms.
                            SetError(StringTable.StringSlot2034());
                            return;
                        default:
                            return;
                    }

                // From here the device is treated as being in its boot loader, even when only
                // erase was requested. Without m_download it returns to pinging.
                case BootStep.WriteFlash:
                    m_target = TargetImage.TargetSecondary;
                    // The block counter restarts at 0, so the completion count covers only this
                    // write.
                    m_packageNumber = 0;
                    if (m_download)
                    {
                        switch (m_session.ActiveProtocol)
                        {
                            case PROTOCOL.TALMERO:
                            case PROTOCOL.PD16:
                                // The device may change identity after writing, so FormClosing
                                // will refresh the device list.
                                m_devicesChanged = true;
                                m_step = BootStep.PrepareWrite;
                                return;
                            case PROTOCOL.PD16_FREESCALE:
                                m_devicesChanged = true;
                                // Freescale has no erase step, so the progress bar holds the
                                // blocks plus 5 extra steps.
                                progressBar.Maximum = m_fwFile.Count() + 5;
                                progressBar.Step = 1;
                                SendToInfoList(string.Format(StringTable.StringSlot2035(), m_packageNumber, m_fwFile.Count()));
                                // Freescale starts writing blocks at once, without PrepareWrite or
                                // any erase reply.
                                m_step = BootStep.WriteBlock;
                                return;
                            case PROTOCOL.PD32:
                                // PD32 erases as many bytes as the firmware file holds, starting
                                // at the boot loader's application start address.
                                m_eraseSize = (uint)m_fwFile.FileBytes.Length;
                                m_devicesChanged = true;
                                m_step = BootStep.PrepareWrite;
                                return;
                            default:
                                // An active protocol with no write path ends the sequence.
                                SetError(StringTable.StringSlot2036());
                                return;
                        }
                    }
                    // An erase-only or complete-only request ends here and goes back to pinging
                    // the boot loader.
                    m_pingStep = EraseStep.StepStart;
                    m_step = BootStep.DetectDevice;
                    return;

                case BootStep.PrepareWrite:
                    // Erasing can take long, so the limit is 20 s. The secondary timer advances
                    // the PD32 progress bar once per second while no reply arrives.
                    m_session.SendFlashErase(m_currntDevAdr, m_eraseSize);
                    // Erasing may take long, so the reply window is 20000 ms instead of the usual
                    // 500.
                    m_timeout.Set(20000);
                    m_timeout_secondry.Set(TIMEOUT_CONNECT_TO_DEVICE);
                    m_step = BootStep.WaitPrepare;
                    // -1 marks that the first progress reply has not come yet.
                    m_prepareSteps = -1;
                    SendToInfoList(StringTable.StringSlot2037());
                    // Blocks plus 10 is a first estimate. The first progress reply replaces it
                    // with the reported erase steps plus the blocks plus 5.
                    progressBar.Maximum = m_fwFile.Count() + 10;
                    progressBar.Step = 1;
                    return;

                case BootStep.WaitPrepare:
                    switch (m_session.ReceiveFlashErase(m_currntDevAdr, out m_btlRet))
                    {
                        // A final erase reply with btlRet 0 means erased. Writing starts, and the
                        // block counter line follows the erase text.
                        case 1:
                            if (m_btlRet == 0)
                            {
                                progressBar.PerformStep();
                                ReplaceLastInfoLine(StringTable.StringSlot2038());
                                SendToInfoList(string.Format(StringTable.StringSlot2035(), m_packageNumber, m_fwFile.Count()));
                                m_step = BootStep.WriteBlock;
                                return;
                            }
                            // A non-zero result selects the error text from BtlRet2String.
                            SetError(StringTable.StringSlot1600() + TalmeroProtocol.BtlRet2String[m_btlRet]);
                            return;
                        // Progress reply: btlRet counts the remaining erase steps. The first one
                        // sets the total, e.g. btlRet 9 gives 10 steps, and later ones show
                        // done/total as 10 - btlRet.
                        case 2:
                            // Example: a first reply with btlRet 9 gives m_prepareSteps 10 and a
                            // maximum of 10 + blocks + 5. A later reply with btlRet 7 then shows 3
                            // of 10.
                            if (m_prepareSteps == -1)
                            {
                                m_prepareSteps = m_btlRet + 1;
                                progressBar.Maximum = m_prepareSteps + m_fwFile.Count() + 5;
                                progressBar.Step = 1;
                                ReplaceLastInfoLine(string.Format(StringTable.StringSlot2039(), m_prepareSteps));
                            }
                            else
                            {
                                ReplaceLastInfoLine(string.Format(StringTable.StringSlot2040(), m_prepareSteps - m_btlRet, m_prepareSteps));
                            }
                            // Each progress reply advances the bar by one. PerformStep never goes
                            // past Maximum.
                            progressBar.PerformStep();
                            return;
                        case -1:
                            SetError(StringTable.StringSlot2041());
                            return;
                        case 0:
                            // For PD32 the bar moves once per second of silence, so a long erase
                            // still shows activity.
                            if (m_session.ActiveProtocol == PROTOCOL.PD32 && m_timeout_secondry.TimeOver(true))
                            {
                                progressBar.PerformStep();
                                m_timeout_secondry.Set(TIMEOUT_CONNECT_TO_DEVICE);
                            }
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // No final erase reply arrived within 20000 ms.
                            SetError(StringTable.StringSlot2042());
                            return;
                        default:
                            return;
                    }

                case BootStep.WriteBlock:
                    // ReadBlock fails once m_packageNumber is past the last block, and that ends
                    // the write loop.
                    if (m_fwFile.ReadBlock(m_packageNumber, out block))
                    {
                        // The block goes out under its index; the protocol branch decides how the
                        // index is encoded.
                        m_session.SendFlashWrite(m_currntDevAdr, m_packageNumber, block);
                        // Each block gets 5000 ms for its acknowledgement.
                        m_timeout.Set(TIMEOUT_DEV_RECOVER_AFTER_BTL);
                        m_step = BootStep.WaitWrite;
                        return;
                    }
                    // Replaces the last progress line with the finished text once all blocks are
                    // acknowledged.
                    ReplaceLastInfoLine(StringTable.StringSlot2043());
                    m_step = BootStep.CompleteFlash;
                    return;

                case BootStep.WaitWrite:
                    switch (m_session.ReceiveFlashWrite(m_currntDevAdr, out m_btlRet))
                    {
                        case 1:
                            // btlRet 1 and 2 are intermediate replies; the step keeps waiting
                            // under the same timeout. 0 and 3 acknowledge the block.
                            switch (m_btlRet)
                            {
                                case 1:
                                case 2:
                                    return;
                                case 0:
                                case 3:
                                    // The counter moves only on an acknowledgement. Example: with
                                    // 3 blocks, blocks 0, 1 and 2 are acknowledged, the counter
                                    // reaches 3, ReadBlock(3) fails and CompleteFlash sends 3.
                                    m_packageNumber++;
                                    progressBar.PerformStep();
                                    ReplaceLastInfoLine(string.Format(StringTable.StringSlot2035(), m_packageNumber, m_fwFile.Count()));
                                    m_step = BootStep.WriteBlock;
                                    return;
                                // Any other result is an error code and ends the write.
                                default:
                                    SetError(StringTable.StringSlot1600() + TalmeroProtocol.BtlRet2String[m_btlRet]);
                                    return;
                            }
                        case -1:
                            // The write reply was rejected by the protocol layer.
                            SetError(StringTable.StringSlot2044());
                            return;
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // No acknowledgement arrived within 5000 ms for the current block.
                            SetError(StringTable.StringSlot2045());
                            return;
                        default:
                            return;
                    }

                case BootStep.CompleteFlash:
                    // The number of blocks written is sent so the boot loader can check
                    // completeness.
                    m_session.SendFlashComplete(m_currntDevAdr, m_packageNumber);
                    // 500 ms is the window for the completion reply. PD16 Freescale sends nothing
                    // here and answers success at once.
                    m_timeout.Set(500);
                    m_step = BootStep.WaitComplete;
                    return;

                case BootStep.WaitComplete:
                    switch (m_session.ReceiveFlashComplete(m_currntDevAdr, out m_btlRet))
                    {
                        // Only btlRet 0 accepts the image; other values end in Failed with their
                        // table text.
                        case 1:
                            if (m_btlRet == 0)
                            {
                                m_step = BootStep.FinishUpdate;
                                return;
                            }
                            SetError(StringTable.StringSlot1600() + TalmeroProtocol.BtlRet2String[m_btlRet]);
                            return;
                        case -1:
                            SetError(StringTable.StringSlot2046());
                            return;
                        case 0:
                            if (!m_timeout.TimeOver(true))
                            {
                                return;
                            }
                            // No completion reply arrived within 500 ms.
                            SetError(StringTable.StringSlot2047());
                            return;
                        default:
                            return;
                    }

                // Re-enables file selection and clears the device info, then gives the application
                // TIMEOUT_DEV_RECOVER_AFTER_BTL to start.
                case BootStep.FinishUpdate:
                    // A success line appears only for a real download. Erase-only and
                    // complete-only runs skip it.
                    if (m_download)
                    {
                        SendToInfoList(StringTable.StringSlot2048());
                        // Fills the bar, since the stage count may not have reached Maximum
                        // exactly.
                        progressBar.Value = progressBar.Maximum;
                    }
                    SendToInfoList(StringTable.StringSlot2049());
                    // Clears the download flag so a later erase or complete request cannot
                    // continue into writing.
                    m_download = false;
                    btn_fileSearch.Enabled = true;
                    btn_downloadFile.Enabled = true;
                    // Passes address 0 and flags 0 with the table text, which also clears
                    // m_devProperties before it is parsed.
                    ShowDeviceInfo(0, StringTable.StringSlot016(), 0);
                    m_timeout.Set(TIMEOUT_DEV_RECOVER_AFTER_BTL);
                    m_step = BootStep.WaitAppStart;
                    return;

                case BootStep.WaitAppStart:
                    // Shows the remaining restart time in 100 ms steps, e.g. 2950 ms as 2900.
                    ReplaceLastInfoLine(string.Format(StringTable.StringSlot2050(), m_timeout.GetRemainingTime() / 100 * 100));
                    // Switches the port back to application settings once, then waits out the
                    // countdown before reading the device again.
                    if (!m_session.SetRunMode(RUN_MODE.MODE_APP))
                    {
                        SetError(StringTable.StringSlot2022());
                        return;
                    }
                    if (!m_timeout.TimeOver(true))
                    {
                        return;
                    }
                    // The tab and function buttons are released before re-identifying the device,
                    // so the form can be closed again.
                    m_state = DeviceState.CONNECTED;
                    m_formDevPanel.TabClosingEnabled((int)this.Tag, true);
                    m_formDevPanel.ModifyFctButton(FCT_MODE.TGL_PARA_BTL, true, StringTable.StringSlot016());
                    switch (m_guiProtType)
                    {
                        // A TALMERO device with only an extended boot loader address has no
                        // application address, so it is not read again.
                        case PROTOCOL.TALMERO:
                            if (m_guiProtAdr > 0)
                            {
                                ReplaceLastInfoLine(StringTable.StringSlot2051());
                                m_step = BootStep.PingDevice;
                                return;
                            }
                            SendToInfoList(StringTable.StringSlot2052());
                            m_step = BootStep.Finished;
                            return;
                        // These protocols read the device again in application mode to confirm the
                        // new firmware.
                        case PROTOCOL.PD16:
                        case PROTOCOL.PD32:
                        case PROTOCOL.MODBUS:
                            ReplaceLastInfoLine(StringTable.StringSlot2051());
                            m_step = BootStep.PingDevice;
                            return;
                        default:
                            // A protocol without a re-identification path ends in Failed.
                            SetError(StringTable.StringSlot2053());
                            return;
                    }

                // Any error ends here: the error is logged and the tab unlocked. If a Freescale
                // link still answers, the file is discarded and the device stays reachable for a
                // new try. Otherwise the sequence stops.
                case BootStep.Failed:
                    // The error is logged once here; SetError has already shown it in the list.
                    Logger2.Error(StringTable.StringSlot2054() + m_errorMessage + StringTable.StringSlot2055());
                    SendToInfoList(StringTable.StringSlot2056());
                    // Failed is the only stage that releases the tab lock after an error, so every
                    // error path passes through here.
                    m_state = DeviceState.CONNECTED;
                    m_formDevPanel.TabClosingEnabled((int)this.Tag, true);
                    if (m_session.HasFreescaleLink())
                    {
                        btn_fileSearch.Enabled = true;
                        btn_downloadFile.Enabled = false;
                        // The file is dropped, so the user must choose and load it again before a
                        // new download.
                        m_fwFile = new FirmwareFile();
                        m_step = BootStep.DetectDevice;
                        return;
                    }
                    // Without a link the device is treated as gone, and both file and download
                    // buttons stay off.
                    m_target = TargetImage.TargetNone;
                    btn_fileSearch.Enabled = false;
                    btn_downloadFile.Enabled = false;
                    m_step = BootStep.Finished;
                    return;

                // Nothing happens in Finished. Only the Shown handler moves the machine on, by
                // setting CheckProtocol.
                case BootStep.Finished:
                    return;
            }
            // Any step not handled above falls back to Connected.
            m_step = BootStep.Connected;
        }
        #endregion Button-Events

        /// <summary>
        /// Records the message and routes the next tick to BootStep.Failed.
        /// </summary>
        private void SetError(string message)
        {
            // Every error goes to the info list before the stage changes.
            m_errorMessage = message;
            SendToInfoList(m_errorMessage);
            // Failed runs on the next tick, so the current stage finishes its return first.
            m_step = BootStep.Failed;
        }

        /// <summary>
        /// Parses "key=value;key=value" text into m_devProperties and fills the labels from it. An
        /// entry without '=' or a duplicate key throws here, before the try block, and escapes the
        /// timer handler.
        /// </summary>
        private void ShowDeviceInfo(byte adr, string info, byte flags)
        {
            // Old properties are dropped first, so each call shows only the current reply.
            m_devProperties.Clear();
            // The device text passes through the customization substitution before it is parsed.
            info = Customize.DeviceSubstitution(info);
            // Empty entries, for example after a trailing ';', are skipped.
            foreach (string entry in info.Split(new char[] { ';' }))
            {
                if (entry.Length > 0)
                {
                    // Only the first two parts are used, so a value containing '=' is cut.
                    // Example: "a=b=c" gives key "a" and value "b".
                    string[] kvp = entry.Split(new char[] { '=' });
                    m_devProperties.Add(kvp[0], kvp[1]);
                }
            }
            try
            {
                // The label starts with a fixed prefix; the chosen properties are joined after it.
                label_DevInfo.Text = StringTable.StringSlot2057();
                List<string> infoParts = new List<string>();
                // Below user level 6 the listed properties are removed, so neither labels nor the
                // match in CheckDownloadEnable can use them.
                if ((int)Settings.UserLevel < 6)
                {
                    m_devProperties.Remove(StringTable.StringSlot374());
                    m_devProperties.Remove(StringTable.StringSlot375());
                    m_devProperties.Remove(StringTable.StringSlot376());
                    m_devProperties.Remove(StringTable.StringSlot377());
                    m_devProperties.Remove(StringTable.StringSlot378());
                    m_devProperties.Remove(StringTable.StringSlot379());
                    m_devProperties.Remove(StringTable.StringSlot380());
                    m_devProperties.Remove(StringTable.StringSlot381());
                    m_devProperties.Remove(StringTable.StringSlot382());
                    m_devProperties.Remove(StringTable.StringSlot383());
                    m_devProperties.Remove(StringTable.StringSlot384());
                    m_devProperties.Remove(StringTable.StringSlot385());
                    m_devProperties.Remove(StringTable.StringSlot386());
                    m_devProperties.Remove(StringTable.StringSlot387());
                }
                else if (m_devProperties.ContainsKey(StringTable.StringSlot147()))
                {
                    infoParts.Add(m_devProperties[StringTable.StringSlot147()]);
                }
                if (m_devProperties.ContainsKey(StringTable.StringSlot2058()))
                {
                    infoParts.Add(m_devProperties[StringTable.StringSlot2058()]);
                }
                else if (m_devProperties.ContainsKey(StringTable.StringSlot2059()))
                {
                    m_devProperties.Add(StringTable.StringSlot2058(), m_devProperties[StringTable.StringSlot2059()]);
                    infoParts.Add(m_devProperties[StringTable.StringSlot2058()]);
                }
                if (m_devProperties.ContainsKey(StringTable.StringSlot376()))
                {
                    infoParts.Add(m_devProperties[StringTable.StringSlot376()]);
                }
                // Only one of the two related keys is shown, and the first one wins when both are
                // present.
                if (m_devProperties.ContainsKey(StringTable.StringSlot1523()))
                {
                    infoParts.Add(m_devProperties[StringTable.StringSlot1523()]);
                }
                else if (m_devProperties.ContainsKey(StringTable.StringSlot2060()))
                {
                    infoParts.Add(m_devProperties[StringTable.StringSlot2060()]);
                }
                // The collected parts are joined with the table separator in the order they were
                // added.
                label_DevInfo.Text += string.Join(StringTable.StringSlot1994(), infoParts.ToArray());
                // A placeholder in the device text is replaced by the customized short application
                // name.
                label_DevInfo.Text = label_DevInfo.Text.Replace(StringTable.StringSlot339(), Customize.ApplShortName);

                // The flags byte is decoded bitwise: bits 0, 1 and 2 each pick one of two texts,
                // and bit 7 adds a text only when set.
                if (m_guiProtType == PROTOCOL.TALMERO && m_devProperties.ContainsKey(StringTable.StringSlot2060()))
                {
                    label_DevState.Text = StringTable.StringSlot2061();
                    label_DevState.Text += (flags & 1) == 0 ? StringTable.StringSlot2063() : StringTable.StringSlot2062();
                    label_DevState.Text += (flags & 2) == 0 ? StringTable.StringSlot2065() : StringTable.StringSlot2064();
                    label_DevState.Text += (flags & 4) == 0 ? StringTable.StringSlot2067() : StringTable.StringSlot2066();
                    label_DevState.Text += (flags & 128) == 0 ? StringTable.StringSlot016() : StringTable.StringSlot2068();
                }
                else
                {
                    label_DevState.Text = StringTable.StringSlot016();
                }

                // For TALMERO devices with the name key, the window title is rebuilt from port,
                // address, device name and protocol.
                if (m_guiProtType == PROTOCOL.TALMERO && m_devProperties.ContainsKey(StringTable.StringSlot2058()))
                {
                    this.Text = StringTable.StringSlot537() + m_comPort + StringTable.StringSlot172() + adr.ToString() + StringTable.StringSlot188() +
                                m_devProperties[StringTable.StringSlot2058()] + StringTable.StringSlot132() + m_guiProtType.ToString() + StringTable.StringSlot1127();
                }

                // The tooltip lists every property that remains after the level-based removals.
                if ((int)Settings.UserLevel >= 6)
                {
                    string toolTipText = string.Empty;
                    foreach (KeyValuePair<string, string> kvpEntry in m_devProperties)
                    {
                        toolTipText += kvpEntry.Key + StringTable.StringSlot388() + kvpEntry.Value + StringTable.StringSlot141();
                    }
                    m_cyberaInfoToolTip.SetToolTip(label_DevInfo, toolTipText);
                    m_cyberaInfoToolTip.ShowAlways = true;
                }
            }
            catch
            {
                // Any failure while building the labels shows a fallback text and empties the
                // tooltip and state label.
                label_DevInfo.Text = StringTable.StringSlot2069();
                m_cyberaInfoToolTip.SetToolTip(label_DevInfo, StringTable.StringSlot016());
                m_cyberaInfoToolTip.ShowAlways = true;
                label_DevState.Text = StringTable.StringSlot016();
            }
        }

        /// <summary>
        /// Enables the download button when the loaded file matches the connected device.
        /// </summary>
        private void CheckDownloadEnable()
        {
            // The button is disabled first, so every path that finds no match leaves it off.
            btn_downloadFile.Enabled = false;
            // Without a target or a loaded file, nothing is checked and no warning is shown.
            if (m_target != TargetImage.TargetNone && m_fwFile.IsLoaded())
            {
                // With no device properties the button stays off and the mismatch warning appears.
                if (m_devProperties.Count > 0)
                {
                    // The file's declared length selects the match rule: 1 compares decoded text,
                    // 2 compares name or decoded text, 100 uses the customized matcher, 101
                    // compares a numeric header field, and any other value is accepted only for a
                    // PD16 device whose property holds the marker value.
                    switch (m_fwFile.DeclaredLength())
                    {
                        case 1:
                            // The dictionary indexer throws if the key is missing, for example
                            // after the level-based removals.
                            if (m_fwFile.DecodedText() == m_devProperties[StringTable.StringSlot2058()])
                            {
                                btn_downloadFile.Enabled = true;
                            }
                            break;
                        case 2:
                            if (m_fwFile.DeclaredName() == m_devProperties[StringTable.StringSlot147()] ||
                                m_fwFile.DecodedText() == m_devProperties[StringTable.StringSlot2058()])
                            {
                                btn_downloadFile.Enabled = true;
                            }
                            break;
                        case 100:
                            if (Customize.DeviceMatches(m_fwFile.DecodedText(), m_devProperties[StringTable.StringSlot2058()]))
                            {
                                btn_downloadFile.Enabled = true;
                            }
                            break;
                        case 101:
                            // Both values must parse as unsigned integers; Convert.ToUInt32 throws
                            // on text that is not a number.
                            if (Convert.ToUInt32(m_fwFile.HeaderFields[StringTable.StringSlot119()]) == Convert.ToUInt32(m_devProperties[StringTable.StringSlot119()]))
                            {
                                btn_downloadFile.Enabled = true;
                            }
                            break;
                        default:
                            if (m_guiProtType == PROTOCOL.PD16 && m_devProperties.ContainsKey(StringTable.StringSlot376()) && m_devProperties[StringTable.StringSlot376()] == StringTable.StringSlot392())
                            {
                                // This case enables the download only after the user has seen the
                                // warning box.
                                SendToInfoList(StringTable.StringSlot2070());
                                TalmeroMessageBox.Show(StringTable.StringSlot2071(), StringTable.StringSlot2072(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                btn_downloadFile.Enabled = true;
                            }
                            break;
                    }
                }
                // Every mismatch shows a warning box as well as a list line, also when this runs
                // from the Connected stage.
                if (!btn_downloadFile.Enabled)
                {
                    SendToInfoList(StringTable.StringSlot2073());
                    TalmeroMessageBox.Show(StringTable.StringSlot2074(), StringTable.StringSlot2072(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    btn_downloadFile.Enabled = false;
                }
            }
        }

        /// <summary>
        /// Drops the oldest lines until the new one fits in the visible height, so the list never
        /// scrolls, then shows the last line.
        /// </summary>
        private void SendToInfoList(string text)
        {
            // Removes lines from the top until one more line fits. Example: with ItemHeight 13 and
            // Height 349, the loop stops at 25 lines, so the list holds at most 26.
            while (InfoListBox.Items.Count > 0 && InfoListBox.ItemHeight * (InfoListBox.Items.Count + 1) > InfoListBox.Height)
            {
                try
                {
                    InfoListBox.Items.RemoveAt(0);
                }
                catch
                {
                }
            }
            InfoListBox.Items.Add(text);
            // Scrolls to the newest line, which is always the last one.
            InfoListBox.TopIndex = InfoListBox.Items.Count - 1;
        }

        /// <summary>
        /// Overwrites the last line for progress and countdown output. The list must not be empty
        /// here.
        /// </summary>
        private void ReplaceLastInfoLine(string text)
        {
            // Replaces the text in place, so a counter or progress line updates without adding
            // lines.
            InfoListBox.Items[InfoListBox.Items.Count - 1] = text;
        }

        protected override void Dispose(bool disposing)
        {
            // components owns the poll timer, so disposing it also stops the ticks.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the layout: file and download buttons in a fixed 180-pixel left column, an info
        /// table on the right with file, device and state labels plus the hidden erase and complete
        /// buttons, then a progress bar and the log list. It also creates the poll timer enabled at
        /// POLLING_INTERVAL and wires the Load, Shown and FormClosing events.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.btn_downloadFile = new Button();
            this.btn_fileSearch = new Button();
            this.timer_poll = new System.Windows.Forms.Timer(this.components);
            this.button_spare = new Button();
            this.label_DevInfo = new Label();
            this.label_DevState = new Label();
            this.label_FileInfo = new Label();
            this.progressBar = new ProgressBar();
            this.btn_eraseFlash = new Button();
            this.btn_completeFlash = new Button();
            this.label_filePath = new Label();
            this.InfoListBox = new ListBox();
            this.tableLayoutPanel_main = new TableLayoutPanel();
            this.tableLayoutPanel_info = new TableLayoutPanel();
            this.tableLayoutPanel_main.SuspendLayout();
            this.tableLayoutPanel_info.SuspendLayout();
            this.SuspendLayout();
            // 
            // btn_downloadFile
            // 
            this.btn_downloadFile.Dock = DockStyle.Fill;
            this.btn_downloadFile.Font = new Font(StringTable.StringSlot004(), 9.75f, FontStyle.Bold);
            this.btn_downloadFile.Location = new Point(3, 43);
            this.btn_downloadFile.Name = StringTable.StringSlot2075();
            this.btn_downloadFile.Size = new Size(174, 74);
            this.btn_downloadFile.TabIndex = 5;
            this.btn_downloadFile.Text = StringTable.StringSlot2076();
            this.btn_downloadFile.UseVisualStyleBackColor = true;
            this.btn_downloadFile.Click += new EventHandler(this.btn_downloadFile_Click);
            // 
            // btn_fileSearch
            // 
            this.btn_fileSearch.Dock = DockStyle.Fill;
            this.btn_fileSearch.Location = new Point(3, 3);
            this.btn_fileSearch.Name = StringTable.StringSlot2077();
            this.btn_fileSearch.Size = new Size(174, 34);
            this.btn_fileSearch.TabIndex = 8;
            this.btn_fileSearch.Text = StringTable.StringSlot1986();
            this.btn_fileSearch.UseVisualStyleBackColor = true;
            this.btn_fileSearch.Click += new EventHandler(this.button_fileSearch_Click);
            // 
            // timer_poll
            // 
            this.timer_poll.Enabled = true;
            this.timer_poll.Interval = POLLING_INTERVAL;
            this.timer_poll.Tick += new EventHandler(this.PollStateMachine);
            // 
            // button_spare
            // 
            this.button_spare.Location = new Point(0, 0);
            this.button_spare.Name = StringTable.StringSlot701();
            this.button_spare.Size = new Size(75, 23);
            this.button_spare.TabIndex = 0;
            // 
            // label_DevInfo
            // 
            this.label_DevInfo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label_DevInfo.Location = new Point(3, 61);
            this.label_DevInfo.Name = StringTable.StringSlot2078();
            this.label_DevInfo.Size = new Size(311, 17);
            this.label_DevInfo.TabIndex = 15;
            this.label_DevInfo.Text = StringTable.StringSlot2079();
            // 
            // label_DevState
            // 
            this.label_DevState.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label_DevState.Location = new Point(3, 90);
            this.label_DevState.Name = StringTable.StringSlot2080();
            this.label_DevState.Size = new Size(311, 17);
            this.label_DevState.TabIndex = 15;
            this.label_DevState.Text = StringTable.StringSlot2081();
            // 
            // label_FileInfo
            // 
            this.label_FileInfo.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label_FileInfo.Location = new Point(3, 33);
            this.label_FileInfo.Name = StringTable.StringSlot2082();
            this.label_FileInfo.Size = new Size(311, 17);
            this.label_FileInfo.TabIndex = 16;
            // 
            // progressBar
            // 
            this.progressBar.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.tableLayoutPanel_main.SetColumnSpan(this.progressBar, 2);
            this.progressBar.Location = new Point(2, 122);
            this.progressBar.Margin = new Padding(2);
            this.progressBar.Name = StringTable.StringSlot2083();
            this.progressBar.Size = new Size(628, 16);
            this.progressBar.TabIndex = 17;
            // 
            // btn_eraseFlash
            // 
            this.btn_eraseFlash.Dock = DockStyle.Fill;
            this.btn_eraseFlash.Font = new Font(StringTable.StringSlot004(), 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.btn_eraseFlash.Location = new Point(319, 58);
            this.btn_eraseFlash.Margin = new Padding(2);
            this.btn_eraseFlash.Name = StringTable.StringSlot2084();
            this.btn_eraseFlash.Size = new Size(125, 24);
            this.btn_eraseFlash.TabIndex = 20;
            this.btn_eraseFlash.Text = StringTable.StringSlot2085();
            this.btn_eraseFlash.UseVisualStyleBackColor = true;
            this.btn_eraseFlash.Visible = false;
            this.btn_eraseFlash.Click += new EventHandler(this.btn_eraseFlash_Click);
            // 
            // btn_completeFlash
            // 
            this.btn_completeFlash.Dock = DockStyle.Fill;
            this.btn_completeFlash.Font = new Font(StringTable.StringSlot004(), 8f, FontStyle.Regular, GraphicsUnit.Point, (byte)0);
            this.btn_completeFlash.Location = new Point(319, 86);
            this.btn_completeFlash.Margin = new Padding(2);
            this.btn_completeFlash.Name = StringTable.StringSlot2086();
            this.btn_completeFlash.Size = new Size(125, 26);
            this.btn_completeFlash.TabIndex = 20;
            this.btn_completeFlash.Text = StringTable.StringSlot2087();
            this.btn_completeFlash.UseVisualStyleBackColor = true;
            this.btn_completeFlash.Visible = false;
            this.btn_completeFlash.Click += new EventHandler(this.btn_completeFlash_Click);
            // 
            // label_filePath
            // 
            this.label_filePath.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            this.label_filePath.Location = new Point(3, 5);
            this.label_filePath.Name = StringTable.StringSlot2088();
            this.label_filePath.Size = new Size(311, 17);
            this.label_filePath.TabIndex = 16;
            this.label_filePath.Text = StringTable.StringSlot2089();
            // 
            // InfoListBox
            // 
            this.tableLayoutPanel_main.SetColumnSpan(this.InfoListBox, 2);
            this.InfoListBox.Dock = DockStyle.Fill;
            this.InfoListBox.FormattingEnabled = true;
            this.InfoListBox.Location = new Point(2, 142);
            this.InfoListBox.Margin = new Padding(2);
            this.InfoListBox.Name = StringTable.StringSlot703();
            this.InfoListBox.SelectionMode = SelectionMode.None;
            this.InfoListBox.Size = new Size(628, 349);
            this.InfoListBox.TabIndex = 21;
            // 
            // tableLayoutPanel_main
            // 
            this.tableLayoutPanel_main.ColumnCount = 2;
            this.tableLayoutPanel_main.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute, 180f));
            this.tableLayoutPanel_main.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel_main.Controls.Add(this.btn_fileSearch, 0, 0);
            this.tableLayoutPanel_main.Controls.Add(this.btn_downloadFile, 0, 1);
            this.tableLayoutPanel_main.Controls.Add(this.InfoListBox, 0, 3);
            this.tableLayoutPanel_main.Controls.Add(this.progressBar, 0, 2);
            this.tableLayoutPanel_main.Controls.Add(this.tableLayoutPanel_info, 1, 0);
            this.tableLayoutPanel_main.Dock = DockStyle.Fill;
            this.tableLayoutPanel_main.Location = new Point(0, 0);
            this.tableLayoutPanel_main.Name = StringTable.StringSlot2090();
            this.tableLayoutPanel_main.RowCount = 4;
            this.tableLayoutPanel_main.RowStyles.Add(new RowStyle(SizeType.Absolute, 40f));
            this.tableLayoutPanel_main.RowStyles.Add(new RowStyle(SizeType.Absolute, 80f));
            this.tableLayoutPanel_main.RowStyles.Add(new RowStyle(SizeType.Absolute, 20f));
            this.tableLayoutPanel_main.RowStyles.Add(new RowStyle(SizeType.Percent, 100f));
            this.tableLayoutPanel_main.Size = new Size(632, 493);
            this.tableLayoutPanel_main.TabIndex = 23;
            // 
            // tableLayoutPanel_info
            // 
            this.tableLayoutPanel_info.ColumnCount = 2;
            this.tableLayoutPanel_info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 71.2963f));
            this.tableLayoutPanel_info.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 28.7037f));
            this.tableLayoutPanel_info.Controls.Add(this.label_DevState, 0, 3);
            this.tableLayoutPanel_info.Controls.Add(this.label_DevInfo, 0, 2);
            this.tableLayoutPanel_info.Controls.Add(this.btn_eraseFlash, 1, 2);
            this.tableLayoutPanel_info.Controls.Add(this.btn_completeFlash, 1, 3);
            this.tableLayoutPanel_info.Controls.Add(this.label_FileInfo, 0, 1);
            this.tableLayoutPanel_info.Controls.Add(this.label_filePath, 0, 0);
            this.tableLayoutPanel_info.Dock = DockStyle.Fill;
            this.tableLayoutPanel_info.Location = new Point(183, 3);
            this.tableLayoutPanel_info.Name = StringTable.StringSlot2091();
            this.tableLayoutPanel_info.RowCount = 4;
            this.tableLayoutPanel_main.SetRowSpan(this.tableLayoutPanel_info, 2);
            this.tableLayoutPanel_info.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.tableLayoutPanel_info.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.tableLayoutPanel_info.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.tableLayoutPanel_info.RowStyles.Add(new RowStyle(SizeType.Percent, 25f));
            this.tableLayoutPanel_info.Size = new Size(446, 114);
            this.tableLayoutPanel_info.TabIndex = 22;
            // 
            // Form_Bootloader
            // 
            this.AutoScaleDimensions = new SizeF(6f, 13f);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(632, 493);
            this.Controls.Add(this.tableLayoutPanel_main);
            this.MaximizeBox = false;
            this.Name = StringTable.StringSlot2092();
            this.ShowIcon = false;
            this.Text = StringTable.StringSlot2092();
            this.FormClosing += new FormClosingEventHandler(this.Form_Bootloader_FormClosing);
            this.Load += new EventHandler(this.Form_Bootloader_Load);
            this.Shown += new EventHandler(this.Form_Bootloader_Shown);
            this.tableLayoutPanel_main.ResumeLayout(false);
            this.tableLayoutPanel_info.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Communication with one device in application and bootloader mode over the selected protocol.
        /// </summary>
        private class BootloaderSession
        {
            private TalmeroProtocol m_talmeroProt;
            private PD16Protocol m_pd16Prot;
            private PD32Protocol m_pd32Prot;
            private ModbusProtocol m_modbusProt;
            private PROTOCOL m_protocol;                                // protocol of the port connection
            private PROTOCOL m_activeProt;                              // protocol used for bootloader commands
            /// <summary>
            /// Only the PD16 constructor branch sets this; other protocols start with the enum
            /// default, so their first SetRunMode call always reconnects or updates.
            /// </summary>
            private RUN_MODE m_runMode;
            private string m_port;                                      // name of COM port
            /// <summary>
            /// The PD16 device id read from parameter 1. It selects the entry in the boot loader
            /// device table.
            /// </summary>
            private int m_pd16_device_id;
            /// <summary>
            /// The current PD16 port rate. The Freescale branch of SetRunMode compares against it
            /// to avoid reopening the port.
            /// </summary>
            private int m_baudrate;
            /// <summary>
            /// Set only when a PD16 device id is read. The Freescale paths read its baud rate and
            /// start parameter from here.
            /// </summary>
            private BtlDeviceProperties.BtlDeviceProp m_btlProp;
            /// <summary>
            /// Counts every frame taken from the queue; nothing in this class reads it.
            /// </summary>
            public int dequeuedCount;
            /// <summary>
            /// Sub-step of the PD16 multi-request exchanges in ReadDeviceInfo and ReceiveBtlStart.
            /// </summary>
            private CommandStep m_cmdStep;
            /// <summary>
            /// Counts polls in the PD16 waits that read no reply until more than 10 calls have
            /// passed.
            /// </summary>
            private int m_waitCounter;
            private byte m_deviceAdr;
            private byte m_applAdr;
            /// <summary>
            /// Receives PD16 reply texts whose content is not used afterwards.
            /// </summary>
            private string m_lastResponse;
            /// <summary>
            /// Scratch target for state bytes that the callers do not need.
            /// </summary>
            private byte m_btlState;

            private const string IMPORT_ERROR_MSG = "Waiting for S-record file";
            private const string IMPORT_READY_MSG = "Download Complete";
            private const string ERROR_MSG = "Error: ";
            private const ushort BTL_FLAG_1 = 1;
            private const ushort BTL_FLAG_2 = 2;
            private const ushort BTL_FLAG_4 = 4;
            private const ushort BTL_FLAG_8 = 8;
            private const ushort BTL_FLAG_16 = 16;
            private const ushort BTL_FLAG_32 = 32;
            private const ushort BTL_FLAG_64 = 64;

            /// <summary>
            /// Holds the application address given by the form.
            /// </summary>
            public byte DeviceAdr
            {
                get { return m_deviceAdr; }
                set { m_deviceAdr = value; }
            }

            /// <summary>
            /// Holds the boot loader address set by the form, not the application address. PD16 and
            /// PD32 boot loader commands send to it.
            /// </summary>
            public byte ApplAdr
            {
                get { return m_applAdr; }
                set { m_applAdr = value; }
            }

            /// <summary>
            /// Starts equal to the connection protocol. It becomes TALMERO for Modbus and
            /// PD16_FREESCALE once a PD16 device is found to use that boot loader.
            /// </summary>
            public PROTOCOL ActiveProtocol
            {
                get { return m_activeProt; }
            }

            /// <summary>
            /// ComManager is a shared singleton; every session reaches ports through it.
            /// </summary>
            private ComManager m_comManager = ComManager.Instance;
            /// <summary>
            /// Name and identification text of the boot loader, built up by the PD16 identification
            /// steps.
            /// </summary>
            private string m_btlName = StringTable.StringSlot2363();
            private string m_btlIdText = StringTable.StringSlot016();
            private string m_respText = StringTable.StringSlot016();
            /// <summary>
            /// Last parsed PD32 reply. Several send methods replace it with a fresh object before a
            /// new request.
            /// </summary>
            private PD32Protocol.P32DeviceData m_pd32Data = new PD32Protocol.P32DeviceData();
            private Queue<MsgData> m_dataQueue = new Queue<MsgData>();    // holds received device data used for com protocol class

            /// <summary>
            /// Connects the port immediately with EnqueueMessage as the receive callback.
            /// </summary>
            public BootloaderSession(string port, PROTOCOL protocol)
            {
                m_port = port;
                m_protocol = protocol;
                m_activeProt = protocol;
                // Other protocol values connect no port and create no protocol object.
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt = new TalmeroProtocol();
                        // A baud rate of 0 is passed for every protocol except PD16, which starts
                        // at 9600 in application mode.
                        m_comManager.ConnectPort(m_port, PROTOCOL.TALMERO, new Action<string, MsgData>(EnqueueMessage), 0, Parity.None);
                        break;
                    case PROTOCOL.PD16:
                        m_pd16Prot = new PD16Protocol();
                        m_comManager.ConnectPort(m_port, PROTOCOL.PD16, new Action<string, MsgData>(EnqueueMessage), 9600, Parity.None);
                        // Records the 9600 baud the port was opened with, for later rate
                        // comparisons.
                        m_baudrate = 9600;
                        // PD16 starts in application mode, so the first SetRunMode(MODE_BTL)
                        // reconnects the port.
                        m_runMode = RUN_MODE.MODE_APP;
                        break;
                    case PROTOCOL.PD32:
                        m_pd32Prot = new PD32Protocol();
                        m_comManager.ConnectPort(m_port, PROTOCOL.PD32, new Action<string, MsgData>(EnqueueMessage), 0, Parity.None);
                        break;
                    case PROTOCOL.MODBUS:
                        // Modbus devices use TALMERO commands for the boot loader, so a TALMERO
                        // protocol object is also created.
                        m_activeProt = PROTOCOL.TALMERO;
                        m_modbusProt = new ModbusProtocol();
                        m_talmeroProt = new TalmeroProtocol();
                        m_comManager.ConnectPort(m_port, PROTOCOL.MODBUS, new Action<string, MsgData>(EnqueueMessage), 0, Parity.None);
                        break;
                }
            }

            /// <summary>
            /// Prefixes each debug line with the port name.
            /// </summary>
            private void Log(string text)
            {
                Logger2.Debug(StringTable.StringSlot2364() + m_port + StringTable.StringSlot2365() + text);
            }

            /// <summary>
            /// Returns true without action when the mode is already set. Otherwise the port is
            /// reconnected with the settings for the new mode; false means the reconnect failed and
            /// the mode is unchanged.
            /// </summary>
            public bool SetRunMode(RUN_MODE mode)
            {
                // Stays false on any path that neither matches nor reconnects successfully.
                bool result = false;
                if (m_runMode != mode)
                {
                    int baudrate;
                    switch (m_protocol)
                    {
                        // TALMERO and PD32 use the same port settings in both modes, so only the
                        // mode is recorded.
                        case PROTOCOL.TALMERO:
                        case PROTOCOL.PD32:
                            m_runMode = mode;
                            result = true;
                            break;
                        case PROTOCOL.PD16:
                            switch (m_activeProt)
                            {
                                case PROTOCOL.PD16:
                                    // PD16 boot loader runs at 115200 baud and the application at
                                    // 9600. The port must be released before it can be reconnected
                                    // at the other rate.
                                    baudrate = mode == RUN_MODE.MODE_APP ? 9600 : 115200;
                                    m_comManager.ReleasePort(m_port, new Action<string, MsgData>(EnqueueMessage));
                                    if (m_comManager.ConnectPort(m_port, PROTOCOL.PD16, new Action<string, MsgData>(EnqueueMessage), baudrate, Parity.None))
                                    {
                                        Log(string.Format(StringTable.StringSlot2366(), baudrate));
                                        m_runMode = mode;
                                        if (m_runMode == RUN_MODE.MODE_APP)
                                        {
                                            // After returning to the application rate, an ASCII
                                            // command with a 300 ms timeout is sent to address 0.
                                            m_pd16Prot.SendAsciiCmd(m_port, 0, StringTable.StringSlot392(), StringTable.StringSlot2367(), 300);
                                        }
                                        result = true;
                                    }
                                    break;
                                case PROTOCOL.PD16_FREESCALE:
                                    // The Freescale boot loader rate comes from the device table.
                                    // The port is reopened only if the rate changes.
                                    baudrate = mode == RUN_MODE.MODE_APP ? 9600 : m_btlProp.baudrate;
                                    Log(string.Format(StringTable.StringSlot2368(), m_baudrate, baudrate));
                                    // The port is reopened only when the required rate differs
                                    // from the current one.
                                    if (baudrate != m_baudrate)
                                    {
                                        m_comManager.ReleasePort(m_port, new Action<string, MsgData>(EnqueueMessage));
                                        if (m_comManager.ConnectPort(m_port, PROTOCOL.PD16, new Action<string, MsgData>(EnqueueMessage), baudrate, Parity.None))
                                        {
                                            Log(string.Format(StringTable.StringSlot2369(), baudrate));
                                            m_runMode = mode;
                                            m_baudrate = baudrate;
                                            result = true;
                                        }
                                    }
                                    else
                                    {
                                        Log(string.Format(StringTable.StringSlot2370(), baudrate));
                                        m_runMode = mode;
                                        m_baudrate = baudrate;
                                        result = true;
                                    }
                                    break;
                            }
                            break;
                        case PROTOCOL.MODBUS:
                            // Modbus has no separate baud rates. The port is closed and reopened
                            // with the Modbus protocol for the application or TALMERO for the boot
                            // loader.
                            if (mode == RUN_MODE.MODE_APP)
                            {
                                m_comManager.ClosePort(m_port);
                                if (m_comManager.ConnectPort(m_port, PROTOCOL.MODBUS, new Action<string, MsgData>(EnqueueMessage), 0, Parity.None))
                                {
                                    Log(StringTable.StringSlot2372());
                                    m_runMode = mode;
                                    result = true;
                                }
                            }
                            else if (mode == RUN_MODE.MODE_BTL)
                            {
                                m_comManager.ClosePort(m_port);
                                if (m_comManager.ConnectPort(m_port, PROTOCOL.TALMERO, new Action<string, MsgData>(EnqueueMessage), 0, Parity.None))
                                {
                                    Log(StringTable.StringSlot2371());
                                    m_runMode = mode;
                                    result = true;
                                }
                            }
                            break;
                    }
                }
                else
                {
                    // The mode is already set, so nothing is done and success is reported.
                    result = true;
                }
                return result;
            }

            /// <summary>
            /// Tries to read a pending Freescale reply; true only if its text contains the marker
            /// string.
            /// </summary>
            public bool HasFreescaleLink()
            {
                bool linked = false;
                if (m_activeProt == PROTOCOL.PD16_FREESCALE)
                {
                    // Reads at most one Freescale reply into m_respText; its state byte is
                    // discarded into m_btlState.
                    ReceiveFlashWrite(0, out m_btlState);
                    // m_respText is tested after the call whether or not a new reply arrived.
                    if (m_respText.Contains(StringTable.StringSlot2373()))
                    {
                        linked = true;
                    }
                }
                return linked;
            }

            /// <summary>
            /// Removes this session's receive callback from the port.
            /// </summary>
            public void ReleaseComPort()
            {
                m_comManager.ReleasePort(m_port, new Action<string, MsgData>(EnqueueMessage));
            }

            /// <summary>
            /// The form asks this before it gives up on a missing TALMERO version reply.
            /// </summary>
            public bool IsPortFree()
            {
                return m_comManager.IsPortFree(m_port);
            }

            /// <summary>
            /// Sends the keep-alive ping to the application, one request per protocol.
            /// </summary>
            public void SendDetectPing(byte adr)
            {
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendAddressPing(m_port, adr, 500);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 ignores adr and reads parameter 1 from DeviceAdr with a 300 ms
                        // timeout.
                        m_pd16Prot.SendReadParaValue(m_port, DeviceAdr, PD16Protocol.PD16.MODE_16BIT, 1, 300);
                        break;
                    case PROTOCOL.PD32:
                        // A fresh PD32 reply object is created, so the next parse starts from
                        // empty data.
                        m_pd32Data = new PD32Protocol.P32DeviceData();
                        m_pd32Prot.SendDetectDevice(m_port, adr, 500);
                        break;
                    case PROTOCOL.MODBUS:
                        // Modbus asks for device info with mode 1 and a 300 ms timeout.
                        m_modbusProt.SendReadDeviceInfo(m_port, adr, 1, 300);
                        break;
                }
            }

            /// <summary>
            /// Returns true once the matching ping reply has been parsed; reply is filled only by
            /// TALMERO.
            /// </summary>
            public bool TryReceiveAddressPing(byte adr, out byte reply)
            {
                reply = 0;
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        return m_talmeroProt.RecvAdressPing(m_port, out reply, new Func<string, MsgData>(Receive));
                    case PROTOCOL.PD16:
                        PD16Data pd16Data;
                        // PD16 uses DeviceAdr in SendDetectPing, so this parses for that address.
                        return m_pd16Prot.ParsePD16Response(m_port, adr, out pd16Data, new Func<string, MsgData>(Receive)) == 1;
                    case PROTOCOL.PD32:
                        // PD32 passes reply, which is 0 at this point, as the address argument.
                        return m_pd32Prot.ParseConfigResponse(m_port, reply, ref m_pd32Data, new Func<string, MsgData>(Receive)) == 1;
                    case PROTOCOL.MODBUS:
                        ModbusData modbusData;
                        return m_modbusProt.ParseModBusFrame(m_port, adr, out modbusData, new Func<string, MsgData>(Receive)) == 1;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Sends the ping addressed to a boot loader. Modbus has no case, so nothing is sent
            /// for it.
            /// </summary>
            public void SendBtlPing(byte adr)
            {
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlPing(m_port, adr);
                        break;
                    case PROTOCOL.PD16:
                        byte[] noData = new byte[0];
                        // PD16 boot loader command 1 with no data is sent to ApplAdr, with a 300
                        // ms timeout.
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 1, noData, 300);
                        break;
                    case PROTOCOL.PD32:
                        m_pd32Data = new PD32Protocol.P32DeviceData();
                        m_pd32Prot.SendCheckDevice(m_port, adr);
                        break;
                }
            }

            /// <summary>
            /// Returns true with the boot loader's address once a boot loader reply has been
            /// parsed.
            /// </summary>
            public bool TryReceiveBtlPing(out byte btlAdr)
            {
                btlAdr = 0;
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        return m_talmeroProt.RecvBtlPing(m_port, out btlAdr, new Func<string, MsgData>(Receive));
                    case PROTOCOL.PD16:
                        // PD16 reports no address; btlAdr stays 0.
                        return m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref m_lastResponse, new Func<string, MsgData>(Receive)) == 1;
                    case PROTOCOL.PD32:
                        int parseResult = m_pd32Prot.ParseConfigResponse(m_port, ApplAdr, ref m_pd32Data, new Func<string, MsgData>(Receive));
                        // A device counts as being in its boot loader when no config command is
                        // pending and service bit 0x02 is set. Its bus address is then taken over.
                        if (parseResult == 1 && m_pd32Data.cfgCmd == PD32Protocol.CFG_CMD.CFG_NO_CMD && (m_pd32Data.services & 0x02) == 0x02)
                        {
                            btlAdr = m_pd32Data.busAdr;
                            return true;
                        }
                        return false;
                    default:
                        return false;
                }
            }

            /// <summary>
            /// Clears queued frames, sets the PD16 sub-step and sends the first identification
            /// request.
            /// </summary>
            public void SendReadDeviceInfo(byte adr, byte mode)
            {
                ClearQueue();
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendReadDeviceInfo(m_port, adr, mode);
                        break;
                    case PROTOCOL.PD16:
                        // Resets the PD16 identification chain, so ReadDeviceInfo starts at the
                        // device id.
                        m_cmdStep = CommandStep.ReadDeviceId;
                        m_pd16Prot.SendReadParaValue(m_port, adr, PD16Protocol.PD16.MODE_16BIT, 1, 300);
                        break;
                    case PROTOCOL.PD32:
                        m_pd32Data = new PD32Protocol.P32DeviceData();
                        m_pd32Prot.SendDetectDevice(m_port, adr, 500);
                        break;
                    case PROTOCOL.MODBUS:
                        m_modbusProt.SendReadDeviceInfo(m_port, adr, 2, 300);
                        break;
                }
            }

            /// <summary>
            /// Polled once per tick; returns with the codes used by PollStateMachine. For PD16 it
            /// walks through several requests (m_cmdStep) and returns 4 after each sent follow-up,
            /// and 1 with the collected text at the end.
            /// </summary>
            public int ReadDeviceInfo(byte adr, out byte state, out string info)
            {
                int result = 0;
                state = 0;
                // info starts as the table default, so the caller gets that text on every result
                // other than 1.
                info = StringTable.StringSlot016();
                PD16Data pd16Data;
                PD16Protocol.MBTL01Ascii asciiData;
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.ReadDeviceInfo(m_port, adr, out state, out info, new Func<string, MsgData>(Receive));
                        break;
                    case PROTOCOL.PD16:
                        switch (m_cmdStep)
                        {
                            case CommandStep.ReadDeviceId:
                                if (m_pd16Prot.ParsePD16Response(m_port, adr, out pd16Data, new Func<string, MsgData>(Receive)) == 1)
                                {
                                    // The device id read from parameter 1 selects the boot loader
                                    // entry in the table lookup.
                                    m_pd16_device_id = (int)pd16Data.parValue;
                                    // The lookup also uses btlState from the static device data of
                                    // the most recently constructed form.
                                    m_btlProp = new BtlDeviceProperties().GetDeviceInfo(m_pd16_device_id, Form_Bootloader.g_deviceData.deviceBtlInfo.btlState);
                                    Log(StringTable.StringSlot2374() + m_btlProp.deviceName + StringTable.StringSlot2375() + m_btlProp.hexFileBaseName);
                                    // Whether the device table's file base name contains the
                                    // marker decides between the ASCII boot loader and the
                                    // Freescale path. The Freescale path changes m_activeProt for
                                    // all later commands.
                                    if (m_btlProp.hexFileBaseName.Contains(StringTable.StringSlot017()))
                                    {
                                        // The ASCII path asks ApplAdr for the boot loader name;
                                        // its reply is read in ReadAsciiName.
                                        m_pd16Prot.SendAsciiCmd(m_port, ApplAdr, StringTable.StringSlot111(), StringTable.StringSlot112(), 300);
                                        m_cmdStep = CommandStep.ReadAsciiName;
                                        result = 4;
                                    }
                                    else
                                    {
                                        Log(StringTable.StringSlot2376());
                                        m_activeProt = PROTOCOL.PD16_FREESCALE;
                                        m_btlName = m_btlProp.deviceName;
                                        m_btlIdText = StringTable.StringSlot494() + m_btlProp.hexFileBaseName + StringTable.StringSlot326();
                                        m_btlIdText += string.Format(StringTable.StringSlot2377(), m_pd16_device_id);
                                        m_btlIdText += StringTable.StringSlot2378();
                                        // The Freescale path reads parameter 2 and then 3; their
                                        // values are appended to the identification text.
                                        m_pd16Prot.SendReadParaValue(m_port, DeviceAdr, PD16Protocol.PD16.MODE_16BIT, 2, 300);
                                        m_cmdStep = CommandStep.ReadPara2;
                                        result = 4;
                                    }
                                }
                                break;
                            case CommandStep.ReadAsciiName:
                                if (m_pd16Prot.RecvAsciiResponse(m_port, out asciiData, new Func<string, MsgData>(Receive)) == 1)
                                {
                                    // The ASCII answer becomes the boot loader name that
                                    // ReceiveBtlResponseText reuses later.
                                    m_btlName = asciiData.answer;
                                    m_btlIdText = StringTable.StringSlot494() + asciiData.answer + StringTable.StringSlot326();
                                    m_btlIdText += StringTable.StringSlot2378();
                                    // A second ASCII request asks for the version;
                                    // ReadAsciiVersion completes the chain with result 1.
                                    m_pd16Prot.SendAsciiCmd(m_port, ApplAdr, StringTable.StringSlot111(), StringTable.StringSlot113(), 300);
                                    m_cmdStep = CommandStep.ReadAsciiVersion;
                                    result = 4;
                                }
                                break;
                            case CommandStep.ReadAsciiVersion:
                                if (m_pd16Prot.RecvAsciiResponse(m_port, out asciiData, new Func<string, MsgData>(Receive)) == 1)
                                {
                                    m_btlIdText = m_btlIdText + StringTable.StringSlot2379() + asciiData.answer + StringTable.StringSlot326();
                                    info = m_btlIdText;
                                    m_cmdStep = CommandStep.Done;
                                    result = 1;
                                }
                                break;
                            case CommandStep.ReadPara2:
                                if (m_pd16Prot.ParsePD16Response(m_port, adr, out pd16Data, new Func<string, MsgData>(Receive)) == 1)
                                {
                                    // Appends parameter 2 to the Freescale identification text and
                                    // asks for parameter 3.
                                    m_btlIdText += string.Format(StringTable.StringSlot2380(), pd16Data.parValue);
                                    m_pd16Prot.SendReadParaValue(m_port, DeviceAdr, PD16Protocol.PD16.MODE_16BIT, 3, 300);
                                    m_cmdStep = CommandStep.ReadPara3;
                                    result = 4;
                                }
                                break;
                            case CommandStep.ReadPara3:
                                if (m_pd16Prot.ParsePD16Response(m_port, adr, out pd16Data, new Func<string, MsgData>(Receive)) == 1)
                                {
                                    // Parameter 3 completes the Freescale text, which is returned
                                    // as info with result 1.
                                    m_btlIdText += string.Format(StringTable.StringSlot2381(), pd16Data.parValue);
                                    info = m_btlIdText;
                                    m_cmdStep = CommandStep.Done;
                                    result = 1;
                                }
                                break;
                        }
                        break;
                    case PROTOCOL.PD32:
                        // PD32 identification may take two exchanges: a detect reply first, then
                        // the image header.
                        int parseResult = m_pd32Prot.ParseConfigResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive));
                        if (parseResult == 1)
                        {
                            switch (m_pd32Data.cfgCmd)
                            {
                                case PD32Protocol.CFG_CMD.CFG_NO_CMD:
                                    // PD32 service bit 0x02 means the device is in its boot
                                    // loader, so 0 is returned and the caller treats it as no
                                    // application answer.
                                    if ((m_pd32Data.services & 0x02) == 0x02)
                                    {
                                        result = 0;
                                    }
                                    else
                                    {
                                        // Identification data of the detected device is stored
                                        // under two header keys, then the info text is built from
                                        // them.
                                        PD32Protocol.PD32DeviceData detected = m_pd32Prot.GetDetectionListDeviceData(adr, PD32Protocol.DEVICE_TYPE.DEV_TYPE_MSCB);
                                        m_pd32Data.imgHeaderDict.Add(StringTable.StringSlot119(), detected.mcgId.ToString());
                                        m_pd32Data.imgHeaderDict.Add(StringTable.StringSlot175(), detected.id.ToString());
                                        info = StringTable.StringSlot2378();
                                        info = info + StringTable.StringSlot2382();
                                        info = info + StringTable.StringSlot2383() + m_pd32Data.imgHeaderDict[StringTable.StringSlot119()] + StringTable.StringSlot326();
                                        info = info + StringTable.StringSlot2384() + m_pd32Data.imgHeaderDict[StringTable.StringSlot175()] + StringTable.StringSlot326();
                                        result = 1;
                                    }
                                    break;
                                // A detect reply from an application leads to an image header
                                // request, and code 4 restarts the caller's timeout.
                                case PD32Protocol.CFG_CMD.CFG_DETECT_REPLY:
                                    if ((m_pd32Data.services & 0x02) == 0x02)
                                    {
                                        result = 0;
                                    }
                                    else
                                    {
                                        m_pd32Prot.SendGetImgHeader(m_port, adr);
                                        result = 4;
                                    }
                                    break;
                                case PD32Protocol.CFG_CMD.CFG_IMG_HEADER:
                                    info = StringTable.StringSlot2378();
                                    // int.Parse throws if either header key is missing or not
                                    // numeric.
                                    string moduleName = m_pd32Prot.GetDetectionListDeviceName(
                                                                int.Parse(m_pd32Data.imgHeaderDict[StringTable.StringSlot119()]), int.Parse(m_pd32Data.imgHeaderDict[StringTable.StringSlot175()]));
                                    if (moduleName != null)
                                    {
                                        info = info + StringTable.StringSlot494() + moduleName + StringTable.StringSlot326();
                                    }
                                    info = info + StringTable.StringSlot2379() + m_pd32Data.imgHeaderDict[StringTable.StringSlot1996()] + StringTable.StringSlot326();
                                    info = info + m_pd32Data.imgHeader.Replace(StringTable.StringSlot414(), StringTable.StringSlot326());
                                    info = info.Replace(StringTable.StringSlot351(), StringTable.StringSlot016());
                                    result = 1;
                                    break;
                            }
                        }
                        break;
                    // Modbus returns the parser's code as it is; the info text is filled whenever
                    // device info was parsed.
                    case PROTOCOL.MODBUS:
                        ModbusData modbusData = new ModbusData();
                        result = m_modbusProt.ParseModBusFrame(m_port, adr, out modbusData, new Func<string, MsgData>(Receive));
                        if (modbusData.devInfo != null)
                        {
                            info = m_modbusProt.DeviceId2KvpHeader(modbusData);
                        }
                        break;
                    default:
                        // A session with an unknown protocol reports error -1.
                        return -1;
                }
                return result;
            }

            /// <summary>
            /// Asks the running application to restart into its boot loader.
            /// </summary>
            public void SendBtlStart(byte adr)
            {
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlStart(m_port, adr);
                        break;
                    case PROTOCOL.PD16:
                        switch (m_activeProt)
                        {
                            case PROTOCOL.PD16:
                                // Timeout 0 is passed: the PD16 application answers nothing while
                                // restarting into its boot loader.
                                m_pd16Prot.SendAsciiCmd(m_port, 0, StringTable.StringSlot392(), StringTable.StringSlot2385(), 0);
                                m_waitCounter = 0;
                                m_cmdStep = CommandStep.WaitBtlStart;
                                break;
                            case PROTOCOL.PD16_FREESCALE:
                                // Freescale writes 1 to the start parameter number from the device
                                // table.
                                m_pd16Prot.SendWriteParaValue(m_port, DeviceAdr, PD16Protocol.PD16.MODE_16BIT, (ushort)m_btlProp.btlStartParNr, 1u);
                                if (m_btlProp.baudrate == 9600)
                                {
                                    Log(StringTable.StringSlot2386());
                                    m_pd16Prot.SendFreescale(m_port, StringTable.StringSlot016());
                                }
                                break;
                        }
                        break;
                    case PROTOCOL.PD32:
                        m_pd32Prot.SendBtlStart(m_port, adr);
                        break;
                    case PROTOCOL.MODBUS:
                        m_modbusProt.SendBtlStart(m_port, adr);
                        break;
                }
            }

            /// <summary>
            /// Codes: 1 started, with btlAdr set where known, 4 still waiting, 0 nothing yet.
            /// </summary>
            public int ReceiveBtlStart(byte adr, out byte btlAdr)
            {
                int result = 0;
                btlAdr = 0;
                switch (m_protocol)
                {
                    case PROTOCOL.TALMERO:
                        // TALMERO reads frames through Dequeue directly instead of the Receive
                        // adapter.
                        result = m_talmeroProt.RecvBtlStart(m_port, adr, out btlAdr, new Func<MsgData>(Dequeue));
                        break;
                    case PROTOCOL.PD16:
                        switch (m_activeProt)
                        {
                            case PROTOCOL.PD16:
                                // Outside the WaitBtlStart sub-step this returns 0, so the form
                                // times out after 500 ms.
                                if (m_cmdStep == CommandStep.WaitBtlStart)
                                {
                                    m_waitCounter++;
                                    // No reply is read; after more than 10 polls (about 110 ms at
                                    // 10 ms per tick) the second command is sent and the start is
                                    // reported done.
                                    if (m_waitCounter > 10)
                                    {
                                        m_pd16Prot.SendAsciiCmd(m_port, ApplAdr, StringTable.StringSlot392(), StringTable.StringSlot995(), 0);
                                        result = 1;
                                    }
                                    else
                                    {
                                        result = 4;
                                    }
                                }
                                break;
                            case PROTOCOL.PD16_FREESCALE:
                                // Freescale reports success at once with btlAdr 0, so the form's
                                // boot loader address becomes 0.
                                result = 1;
                                break;
                        }
                        break;
                    case PROTOCOL.PD32:
                    case PROTOCOL.MODBUS:
                        // PD32 and Modbus need no reply; the boot loader keeps the
                        // application-side address.
                        btlAdr = ApplAdr;
                        result = 1;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Returns false only for Freescale at a rate other than 115200, which offers no
            /// read-back.
            /// </summary>
            public bool PrepareReadBack(byte adr, byte mode)
            {
                bool sent = true;
                ClearQueue();
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendReadDeviceInfo(m_port, adr, mode);
                        break;
                    case PROTOCOL.PD16:
                        byte[] noData = new byte[0];
                        // PD16 asks the boot loader with command 1 at ApplAdr.
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 1, noData, 300);
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        // Resets the counter that ReceiveBtlResponseText uses to delay reading the
                        // Freescale reply.
                        m_waitCounter = 0;
                        if (m_btlProp.baudrate == 115200)
                        {
                            m_pd16Prot.SendFreescale(m_port, StringTable.StringSlot2387());
                            Logger2.Verbose(StringTable.StringSlot2388());
                        }
                        else
                        {
                            Logger2.Verbose(StringTable.StringSlot2389());
                            sent = false;
                        }
                        break;
                    case PROTOCOL.PD32:
                        // PD32 reads the boot loader's image header, which ReceiveBtlResponseText
                        // turns into text.
                        m_pd32Prot.SendGetImgHeader(m_port, adr);
                        break;
                }
                return sent;
            }

            /// <summary>
            /// Returns the boot loader's identification text; codes follow the same meaning as
            /// ReadDeviceInfo.
            /// </summary>
            public int ReceiveBtlResponseText(byte adr, out byte state, out string text)
            {
                int result = 0;
                state = 0;
                text = StringTable.StringSlot016();
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.ReadDeviceInfo(m_port, adr, out state, out text, new Func<string, MsgData>(Receive));
                        break;
                    case PROTOCOL.PD16:
                        result = m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref text, new Func<string, MsgData>(Receive));
                        if (result == 1)
                        {
                            m_btlIdText = StringTable.StringSlot494() + m_btlName + StringTable.StringSlot326();
                            m_btlIdText += StringTable.StringSlot2390();
                            // Keeps the reply text before the first '('. For example "V1.2 (x)"
                            // gives "V1.2 ".
                            m_btlIdText = m_btlIdText + StringTable.StringSlot495() + text.Split(new char[] { '(' })[0] + StringTable.StringSlot326();
                            text = m_btlIdText;
                        }
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        m_waitCounter++;
                        // Freescale replies are read only after more than 10 polls, and only a
                        // state of 1 counts as done.
                        if (m_waitCounter > 10 &&
                            m_pd16Prot.RecvBtlResponse(m_port, out state, ref text, new Func<string, MsgData>(Receive)) == 1 &&
                            state == 1)
                        {
                            // Line breaks become the replacement text and another marker is
                            // removed before the reply is split on spaces.
                            text = text.Replace(StringTable.StringSlot141(), StringTable.StringSlot398());
                            text = text.Replace(StringTable.StringSlot1677(), string.Empty);
                            string[] split = text.Split(new char[] { ' ' });
                            // The identifying word is the first field at 115200 and the second at
                            // 9600.
                            if (m_btlProp.baudrate == 115200)
                            {
                                m_btlIdText = StringTable.StringSlot494() + split[0] + StringTable.StringSlot326();
                                m_btlIdText += StringTable.StringSlot2390();
                                m_btlIdText += string.Format(StringTable.StringSlot2391(), 115200);
                                text = m_btlIdText;
                            }
                            else
                            {
                                // At 9600 the second word is used, so the reply must contain at
                                // least two words.
                                m_btlIdText = StringTable.StringSlot494() + split[1] + StringTable.StringSlot326();
                                m_btlIdText += StringTable.StringSlot2390();
                                m_btlIdText += string.Format(StringTable.StringSlot2391(), 9600);
                                text = m_btlIdText;
                            }
                            result = 1;
                        }
                        break;
                    case PROTOCOL.PD32:
                        {
                            // PD32 builds its text from the detection-list name, the header
                            // version if present and the raw header text.
                            int parseResult = m_pd32Prot.ParseConfigResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive));
                            if (parseResult == 1)
                            {
                                text = StringTable.StringSlot2390();
                                string moduleName = m_pd32Prot.GetDetectionListDeviceName(
                                                            int.Parse(m_pd32Data.imgHeaderDict[StringTable.StringSlot119()]), int.Parse(m_pd32Data.imgHeaderDict[StringTable.StringSlot175()]));
                                if (moduleName != null)
                                {
                                    text = text + StringTable.StringSlot494() + moduleName + StringTable.StringSlot326();
                                }
                                if (m_pd32Data.imgHeaderDict.ContainsKey(StringTable.StringSlot1996()))
                                {
                                    text = text + StringTable.StringSlot2379() + m_pd32Data.imgHeaderDict[StringTable.StringSlot1996()] + StringTable.StringSlot326();
                                }
                                text = text + m_pd32Data.imgHeader.Replace(StringTable.StringSlot414(), StringTable.StringSlot326());
                                text = text.Replace(StringTable.StringSlot351(), StringTable.StringSlot016());
                                result = 1;
                            }
                            break;
                        }
                    default:
                        return -1;
                }
                return result;
            }

            /// <summary>
            /// Uses the TALMERO protocol object whatever the session protocol; only TALMERO and
            /// Modbus sessions create it.
            /// </summary>
            public void ExchangeVersion(byte adr)
            {
                m_talmeroProt.ExchangeProtocolVersion(m_port, adr);
            }

            public int ReceiveProtocolVersion(byte adr, out string protocolMessage, out byte comVer, out byte protAdr)
            {
                return m_talmeroProt.RecvProtocolVersion(m_port, adr, out protocolMessage, out comVer, out protAdr, new Func<MsgData>(Dequeue));
            }

            /// <summary>
            /// Asks the boot loader whether the firmware's device identifier fits this device.
            /// </summary>
            public void SendBtlCheckDevice(byte adr, string deviceId)
            {
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlCheckDevice(m_port, adr, deviceId);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 sends command 2 with the identifier as ASCII bytes.
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 2, Encoding.ASCII.GetBytes(deviceId), 300);
                        break;
                    case PROTOCOL.PD32:
                        // PD32 reads the boot loader info instead; its reply fills m_pd32Data,
                        // whose btlInfo.applStartAdr the erase and write commands read.
                        m_pd32Prot.SendReadBtlInfo(m_port, ApplAdr);
                        break;
                }
            }

            public int ReceiveBtlCheckDevice(byte adr, out byte btlRet)
            {
                int result = 0;
                // 128 is the value while no reply has been parsed.
                btlRet = 128;
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.RecvBtlCheckDevice(m_port, adr, out btlRet, new Func<MsgData>(Dequeue));
                        break;
                    case PROTOCOL.PD16:
                        result = m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref m_respText, new Func<string, MsgData>(Receive));
                        if (result == 1)
                        {
                            if (m_respText.Contains(StringTable.StringSlot444()))
                            {
                                btlRet = 0;
                            }
                            else
                            {
                                // A reply without the OK marker carries its error code as the
                                // second space-separated field.
                                btlRet = Convert.ToByte(m_respText.Split(new char[] { ' ' })[1]);
                            }
                        }
                        break;
                    case PROTOCOL.PD32:
                        int parseResult = m_pd32Prot.ParseBtlResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive));
                        if (parseResult == 1)
                        {
                            btlRet = 0;
                            result = 1;
                        }
                        break;
                    default:
                        result = -1;
                        break;
                }
                return result;
            }

            public void Reset()
            {
            }

            /// <summary>
            /// Starts the erase. Only PD32 uses the start address and size; PD16_FREESCALE has no
            /// case and sends nothing.
            /// </summary>
            public void SendFlashErase(byte adr, uint size)
            {
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlFlashErase(m_port, adr);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 sends command 3 with no data to ApplAdr.
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 3, new byte[0], 300);
                        break;
                    case PROTOCOL.PD32:
                        // PD32 erases from the boot loader's application start address over size
                        // bytes.
                        m_pd32Prot.SendBtlEraseFlash(m_port, ApplAdr, m_pd32Data.btlInfo.applStartAdr, size);
                        break;
                }
            }

            /// <summary>
            /// PD16_FREESCALE has no case and would return -1, but the form never erases for
            /// Freescale.
            /// </summary>
            public int ReceiveFlashErase(byte adr, out byte btlRet)
            {
                int result = 0;
                btlRet = 128;
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.RecvBtlFlashErase(m_port, adr, out btlRet, new Func<MsgData>(Dequeue));
                        break;
                    case PROTOCOL.PD16:
                        result = m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref m_respText, new Func<string, MsgData>(Receive));
                        if (result == 1)
                        {
                            if (m_respText.Contains(StringTable.StringSlot444()))
                            {
                                btlRet = 0;
                            }
                            else
                            {
                                // A PD16 reply without the success marker carries its code as the
                                // second space-separated field.
                                btlRet = Convert.ToByte(m_respText.Split(new char[] { ' ' })[1]);
                            }
                        }
                        break;
                    case PROTOCOL.PD32:
                        int parseResult = m_pd32Prot.ParseBtlResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive));
                        if (parseResult == 1)
                        {
                            // Any parsed PD32 erase reply counts as success.
                            btlRet = 0;
                            result = 1;
                        }
                        break;
                    default:
                        result = -1;
                        break;
                }
                return result;
            }

            public void SendFlashWrite(byte adr, uint packageNumber, byte[] data)
            {
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlFlashWrite(m_port, adr, packageNumber, data);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 write frame: the block number as 4 bytes in host byte order
                        // (little-endian on Windows), then the data. For example, block 3 gives 03
                        // 00 00 00 first.
                        byte[] reqBytes = new byte[BTL_WRITE_DATA_OFFSET + data.Length];
                        Array.Copy(BitConverter.GetBytes(packageNumber), 0, reqBytes, 0, BTL_WRITE_DATA_OFFSET);
                        Array.Copy(data, 0, reqBytes, BTL_WRITE_DATA_OFFSET, data.Length);
                        // A PD16 write gets a 2000 ms timeout, longer than the 300 ms of other
                        // commands.
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 4, reqBytes, 2000);
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        // Clears the last Freescale text, so ReceiveFlashWrite sees only the reply
                        // to this block.
                        m_respText = StringTable.StringSlot016();
                        m_pd16Prot.SendFreescale(m_port, data);
                        break;
                    case PROTOCOL.PD32:
                        // PD32 blocks are placed at 512-byte steps from the application start,
                        // e.g. block 2 at start + 1024. Each block must therefore be 512 bytes.
                        uint startAdr = m_pd32Data.btlInfo.applStartAdr + packageNumber * 512u;
                        m_pd32Prot.SendBtlWriteFlash(m_port, ApplAdr, startAdr, data);
                        break;
                }
            }

            /// <summary>
            /// Result codes for a written block: btlRet 0 and 3 acknowledge, 1 and 2 mean keep
            /// waiting, and other values are errors.
            /// </summary>
            public int ReceiveFlashWrite(byte adr, out byte btlRet)
            {
                int result = 0;
                btlRet = 128;
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.RecvBtlFlashWrite(m_port, adr, out btlRet, new Func<MsgData>(Dequeue));
                        break;
                    case PROTOCOL.PD16:
                        result = m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref m_respText, new Func<string, MsgData>(Receive));
                        if (result == 1)
                        {
                            if (m_respText.Contains(StringTable.StringSlot444()))
                            {
                                btlRet = 0;
                            }
                            else
                            {
                                btlRet = Convert.ToByte(m_respText.Split(new char[] { ' ' })[1]);
                            }
                        }
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        // Freescale fills btlRet from the reply state first; an error text below
                        // overwrites it.
                        result = m_pd16Prot.RecvBtlResponse(m_port, out btlRet, ref m_respText, new Func<string, MsgData>(Receive));
                        // The Freescale status text holds 4 hex digits after the marker. Only the
                        // low byte counts, and the first set bit in the order 0x01, 0x02, 0x04,
                        // 0x10 picks the error code.
                        if (m_respText.Length > 0 &&
                            !m_respText.Contains(StringTable.StringSlot2392()) &&
                            m_respText.Contains(StringTable.StringSlot433()))
                        {
                            int startpos = m_respText.IndexOf(StringTable.StringSlot433());
                            // Example: digits "0012" give 0x12; its low byte has bit 0x02 set and
                            // bit 0x01 clear, so btlRet is 0x3d. Substring throws if fewer than 4
                            // characters follow the marker.
                            ushort event_flags = Convert.ToUInt16(m_respText.Substring(startpos + StringTable.StringSlot433().Length, 4), 16);
                            event_flags = (ushort)(event_flags & 0x00FF);
                            if ((event_flags & 0x0001) == 0x0001)
                            {
                                btlRet = 0x3c;
                            }
                            else if ((event_flags & 0x0002) == 0x0002)
                            {
                                btlRet = 0x3d;
                            }
                            else if ((event_flags & 0x0004) == 0x0004)
                            {
                                btlRet = 0x3e;
                            }
                            else if ((event_flags & 0x0010) == 0x0010)
                            {
                                btlRet = 0x2C;
                            }
                            else
                            {
                                btlRet = 0x3f;
                            }
                        }
                        break;
                    case PROTOCOL.PD32:
                        switch (m_pd32Prot.ParseBtlResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive)))
                        {
                            case 1:
                                // A parsed PD32 write reply acknowledges the block with btlRet 0.
                                btlRet = 0;
                                result = 1;
                                break;
                            case -1:
                                // PD32 boot loader errors are shifted by 70 into the shared code
                                // space that BtlRet2String maps.
                                btlRet = (byte)((int)m_pd32Data.btlError + 70);
                                result = 1;
                                break;
                        }
                        break;
                    default:
                        result = -1;
                        break;
                }
                return result;
            }

            /// <summary>
            /// Tells the boot loader that writing is complete; PD16_FREESCALE sends nothing.
            /// </summary>
            public void SendFlashComplete(byte adr, uint packageCount)
            {
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        m_talmeroProt.SendBtlFlashComplete(m_port, adr, packageCount);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 sends command 5 with the block count as 4 bytes in host byte order.
                        byte[] countBytes = BitConverter.GetBytes(packageCount);
                        m_pd16Prot.SendBtlCmd(m_port, ApplAdr, 5, countBytes, 300);
                        break;
                    case PROTOCOL.PD32:
                        // PD32 asks for verification first; ReceiveFlashComplete then starts the
                        // application.
                        m_pd32Prot.SendBtlVerifyFlash(m_port, adr);
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        break;
                }
            }

            public int ReceiveFlashComplete(byte adr, out byte btlRet)
            {
                int result = 0;
                btlRet = 128;
                switch (m_activeProt)
                {
                    case PROTOCOL.TALMERO:
                        result = m_talmeroProt.RecvBtlFlashComplete(m_port, adr, out btlRet, new Func<MsgData>(Dequeue));
                        break;
                    case PROTOCOL.PD16:
                        // Any parsed PD16 reply counts as completion; its text is not checked.
                        if (m_pd16Prot.RecvBtlResponse(m_port, out m_btlState, ref m_lastResponse, new Func<string, MsgData>(Receive)) == 1)
                        {
                            btlRet = 0;
                            result = 1;
                        }
                        break;
                    case PROTOCOL.PD16_FREESCALE:
                        // Freescale has no completion exchange, so success is reported at once.
                        btlRet = 0;
                        result = 1;
                        break;
                    case PROTOCOL.PD32:
                        switch (m_pd32Prot.ParseBtlResponse(m_port, adr, ref m_pd32Data, new Func<string, MsgData>(Receive)))
                        {
                            case 1:
                                // After the verify reply the application start is sent; only its
                                // reply ends the step with 1.
                                switch (m_pd32Data.btlCmd)
                                {
                                    case PD32Protocol.BL_CMD.BL_VERIFY:
                                        m_pd32Prot.SendBtlStartApplication(m_port, adr);
                                        break;
                                    case PD32Protocol.BL_CMD.BL_START_APP:
                                        btlRet = 0;
                                        result = 1;
                                        break;
                                }
                                break;
                            case -1:
                                btlRet = (byte)((int)m_pd32Data.btlError + 70);
                                result = 1;
                                break;
                        }
                        break;
                }
                return result;
            }

            /// <summary>
            /// Called by ComManager for each received frame.
            /// </summary>
            public void EnqueueMessage(string comPort, MsgData rxMessage)
            {
                // All queue access takes the same lock, so frames added by the port callback and
                // removed in the poll cycle do not overlap.
                lock (m_dataQueue) m_dataQueue.Enqueue(rxMessage);
            }

            /// <summary>
            /// Adapter for parsers that take a Func&lt;string, MsgData&gt;; the port argument is
            /// ignored.
            /// </summary>
            private MsgData Receive(string dummy)
            {
                return Dequeue();
            }

            /// <summary>
            /// Returns the oldest frame, or null when the queue is empty.
            /// </summary>
            private MsgData Dequeue()
            {
                lock (m_dataQueue)
                {
                    if (m_dataQueue.Count > 0)
                    {
                        MsgData data = m_dataQueue.Dequeue();
                        dequeuedCount++;
                        return data;
                    }
                }
                return null;
            }

            /// <summary>
            /// Called only before the device info and read-back requests; other sends keep older
            /// frames.
            /// </summary>
            private void ClearQueue()
            {
                lock (m_dataQueue) m_dataQueue.Clear();
            }

            /// <summary>
            /// Sub-steps of the PD16 request chains. ReadDeviceId leads to ReadAsciiName and
            /// ReadAsciiVersion, or to ReadPara2 and ReadPara3, and WaitBtlStart serves the counted
            /// start wait.
            /// </summary>
            private enum CommandStep
            {
                Done = 0,
                ReadDeviceId = 1,
                ReadPara2 = 2,
                ReadPara3 = 3,
                ReadAsciiName = 4,
                ReadAsciiVersion = 5,
                WaitBtlStart = 6,
                Spare7 = 7,
                Spare8 = 8,
                Spare9 = 9,
                Spare10 = 10,
                Spare11 = 11,
            }
        }

        /// <summary>
        /// Stages of PollStateMachine. Finished is 0, so a new form starts there. A full download
        /// runs ActivateBtl, WaitBtlReady, EraseFlash to WaitEraseDelay, VerifyBtl to
        /// WaitCheckTarget, WriteFlash to WaitComplete, FinishUpdate and WaitAppStart.
        /// </summary>
        private enum BootStep
        {
            Finished = 0,
            Connected = 1,
            DetectDevice = 2,
            CheckProtocol = 3,
            PingDevice = 4,
            WaitPingReply = 5,
            StartBtl = 6,
            WaitBtlStart = 7,
            ReadProtocolVersion = 8,
            WaitProtocolVersion = 9,
            ReadBtlInfo = 10,
            WaitBtlInfo = 11,
            ActivateBtl = 12,
            WaitBtlReady = 13,
            EraseFlash = 14,
            WaitErase = 15,
            WaitEraseDelay = 16,
            VerifyBtl = 17,
            WaitVerify = 18,
            CheckTarget = 19,
            WaitCheckTarget = 20,
            WriteFlash = 21,
            PrepareWrite = 22,
            WaitPrepare = 23,
            WriteBlock = 24,
            WaitWrite = 25,
            CompleteFlash = 26,
            WaitComplete = 27,
            FinishUpdate = 28,
            WaitAppStart = 29,
            Failed = 30,
        }

        /// <summary>
        /// Which firmware answered: none, the application (Primary) or the boot loader (Secondary).
        /// </summary>
        private enum TargetImage
        {
            TargetNone = 0,
            TargetPrimary = 1,
            TargetSecondary = 2,
        }

        /// <summary>
        /// Sub-states of the keep-alive ping in DetectDevice: StepIdle sends nothing, StepStart
        /// leads to StepRestart, StepRestart arms the 500 ms pause, StepWait sends the ping and
        /// StepDone waits for its reply.
        /// </summary>
        private enum EraseStep
        {
            StepIdle = 0,
            StepStart = 1,
            StepRestart = 2,
            StepWait = 3,
            StepDone = 4,
        }
    }
}
