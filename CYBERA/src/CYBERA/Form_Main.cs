/*
 * Finds devices on the communication ports and hosts a tab for each opened device. RefreshDevices
 * runs ScanDevices on a background thread, which connects each port for each active protocol with
 * ScanRxHandler and pings an address range. Replies go into scanQueue, and the protocol parsers
 * take them back out through GetScanMsg inside Await. The results return to the UI thread in
 * ShowDevices, which merges them with the devices whose tab is open and gives each new device a
 * tabId. Each tab holds a Form_DevicePanel_Header. Tab ids in lockedTabs keep their tab, and the
 * whole window, from closing.
 */
using App;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// The main window: the menu that opens the program's tools, the list of the devices the scan
    /// found, and one closable tab per opened device panel (Form_DevicePanel_Header), keyed by
    /// DeviceData.tabId.
    /// </summary>
    public class Form_Main : Form
    {
        /// <summary>
        /// What the scan learned about a device's bootloader.
        /// </summary>
        public class DeviceInfo
        {
            /// <summary>
            /// AddDevice always sets this; only the PD16 scan passes a bootloader mode, so every
            /// other device keeps MODE_BTL_UNKNOWN.
            /// </summary>
            public PD16Protocol.PD16 btlState = PD16Protocol.PD16.MODE_BTL_UNKNOWN;
        }

        public enum DeviceFormState { CLOSED, OPEN }

        private const string WINDOW_NAME = "Form_Main";
        /// <summary>
        /// Passed to each ping and request the scan sends. Await has its own limit of 3000 ms.
        /// </summary>
        private const int SCAN_TIMEOUT_MS = 150;

        private readonly MenuStrip menu = new MenuStrip();
        private readonly FlowLayoutPanel deviceList = new FlowLayoutPanel();
        private readonly TabControl tabs = new TabControl();
        private readonly ToolStripStatusLabel statusLabel = new ToolStripStatusLabel();
        private readonly System.Windows.Forms.Timer statusTimer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The devices in the side list: the last scan's results plus the older entries kept
        /// because their tab is open.
        /// </summary>
        private readonly List<DeviceData> devices = new List<DeviceData>();
        /// <summary>
        /// Ids of tabs that CloseTab refuses to close. While the set is not empty, the main window
        /// refuses to close too.
        /// </summary>
        private readonly HashSet<int> lockedTabs = new HashSet<int>();
        /// <summary>
        /// Replies that ScanRxHandler receives during a scan. It is emptied before each port is
        /// scanned, so a late reply from the previous port is not parsed.
        /// </summary>
        private readonly ConcurrentQueue<MsgData> scanQueue = new ConcurrentQueue<MsgData>();
        private readonly string[] startArgs;
        /// <summary>
        /// While this thread is alive, RefreshDevices starts no second scan.
        /// </summary>
        private Thread scanThread;
        /// <summary>
        /// Starts at 1 and is raised for each newly listed device, so ids are not reused while the
        /// program runs. A device kept for its open tab keeps its old id.
        /// </summary>
        private int nextTabId = 1;

        public Form_Main(string[] args)
        {
            // A null argument array becomes empty, so OpenFiles can read Length without a check.
            startArgs = args ?? new string[0];
            Name = WINDOW_NAME;
            Text = Customize.ApplName;
            Icon = Customize.Icon;
            Size = new Size(1100, 700);

            // Every protocol class gets ComManager.Instance.Write as its write handler. The
            // instances created here are not kept.
            Action<string, byte[], int, int, PROTOCOL> write = ComManager.Instance.Write;
            new TalmeroProtocol().SetComWriteHandler(write);
            new PD16Protocol().SetComWriteHandler(write);
            new PD32Protocol().SetComWriteHandler(write);
            new ModbusProtocol().SetComWriteHandler(write);
            new RawProtocol().SetComWriteHandler(write);

            BuildMenu();
            deviceList.Dock = DockStyle.Left;
            deviceList.Width = 260;
            deviceList.FlowDirection = FlowDirection.TopDown;
            deviceList.WrapContents = false;
            deviceList.AutoScroll = true;
            deviceList.BorderStyle = BorderStyle.FixedSingle;
            tabs.Dock = DockStyle.Fill;
            // After a tab switch, each open panel learns whether it is the one in front.
            tabs.SelectedIndexChanged += (s, e) => SetForegroundTab();
            ContextMenuStrip tabMenu = new ContextMenuStrip();
            // Acts on the selected tab, which is not necessarily the tab that was right-clicked.
            tabMenu.Items.Add("Close", null, (s, e) => CloseTab(tabs.SelectedTab));
            tabs.ContextMenuStrip = tabMenu;
            StatusStrip status = new StatusStrip();
            status.Items.Add(statusLabel);
            statusLabel.Text = Settings.StatusMessage;
            // Controls added later are docked first. The status strip and menu take the edges, the
            // device list takes the left side, and the tabs fill what is left.
            Controls.Add(tabs);
            Controls.Add(deviceList);
            Controls.Add(menu);
            Controls.Add(status);
            MainMenuStrip = menu;

            Rectangle bounds = Settings.Bounds(WndType.Main, WINDOW_NAME, out FormWindowState state);
            // Rectangle.Empty means no bounds were saved, so the default position and size stay.
            if (bounds != Rectangle.Empty)
            {
                StartPosition = FormStartPosition.Manual;
                DesktopBounds = bounds;
                WindowState = state;
            }

            statusTimer.Interval = 1000;
            statusTimer.Tick += (s, e) => ShowDeviceStates();
            // Files are opened and the first scan is started only once the window is shown. The
            // scan thread reports back through BeginInvoke, which needs the window handle.
            Shown += (s, e) => { statusTimer.Start(); OpenFiles(startArgs); RefreshDevices(); };
            FormClosing += Form_Main_FormClosing;
            // Logs the settings file name when there is no status message; otherwise it logs the
            // message.
            Logger2.Info((Settings.StatusMessage.Length == 0) ? "Settings read from " + Settings.GetSettingsFileName() : Settings.StatusMessage);
            Logger2.Info("Main window created");
        }

        #region Menu

        /// <summary>
        /// Every entry goes through Item, so each click is logged and an exception from the opened
        /// tool cannot escape the click handler.
        /// </summary>
        private void BuildMenu()
        {
            ToolStripMenuItem file = new ToolStripMenuItem("File");
            file.DropDownItems.Add(Item("Form_ParameterSetEdit", "Parameter editor...", () => new Form_ParameterSetEdit().Show()));
            file.DropDownItems.Add(Item("Form_ParameterCompare", "Parameter compare...", () => new Form_ParameterCompare().Show()));
            file.DropDownItems.Add(Item("Form_ParameterFactoryImport", "Factory parameters...", () => new Form_ParameterFactoryImport().ShowDialog(this)));
            file.DropDownItems.Add(new ToolStripSeparator());
            file.DropDownItems.Add(Item("Exit", "Exit", Close));

            ToolStripMenuItem device = new ToolStripMenuItem("Devices");
            device.DropDownItems.Add(Item("RefreshDevices", "Search devices", RefreshDevices));
            device.DropDownItems.Add(Item("CloseTab", "Close device tab", () => CloseTab(tabs.SelectedTab)));

            ToolStripMenuItem tools = new ToolStripMenuItem("Tools");
            // The label is reread after the dialog, so it shows the Settings.StatusMessage that
            // holds once the dialog closes.
            tools.DropDownItems.Add(Item("Form_ApplicationSetting", "Settings...", () => { new Form_ApplicationSetting().ShowDialog(this); statusLabel.Text = Settings.StatusMessage; }));
            tools.DropDownItems.Add(Item("Form_LogfileViewer", "Log file viewer...", OpenLogfileViewer));
            tools.DropDownItems.Add(Item("Form_MFW_Encryptor", "Firmware file encryption...", () => new Form_MFW_Encryptor().ShowDialog(this)));
            tools.DropDownItems.Add(Item("Form_ElfSFileChecker", "Firmware folder check...", () => new Form_ElfSFileChecker().ShowDialog(this)));
            tools.DropDownItems.Add(Item("Form_MacPool", "MAC address pool...", () => new Form_MacPool().ShowDialog(this)));
            tools.DropDownItems.Add(Item("Form_CtrlTest", "Control test...", () => new Form_CtrlTest().Show()));

            ToolStripMenuItem help = new ToolStripMenuItem("Help");
            // Each instruction manual gets its own Help entry, using its file name as both the
            // entry's name and its text.
            foreach (string manual in Customize.InstructionManuals)
                help.DropDownItems.Add(Item(manual, manual, () => OpenManual(manual)));
            help.DropDownItems.Add(Item("Form_AkfInfo", "AKF descriptions...", () => new Form_AkfInfo().ShowDialog(this)));
            help.DropDownItems.Add(Item("Form_McgInfo", "MCG descriptions...", () => new Form_McgInfo().ShowDialog(this)));
            help.DropDownItems.Add(Item("Form_CustomizeInfo", "Variant information...", () => new Form_CustomizeInfo().ShowDialog(this)));
            help.DropDownItems.Add(Item("AboutForm", "About...", () => new AboutForm().ShowDialog(this)));

            menu.Items.AddRange(new ToolStripItem[] { file, device, tools, help });
        }

        /// <summary>
        /// The name appears in the log line for each click and in each error line. An exception is
        /// logged with its type and message and then swallowed.
        /// </summary>
        private ToolStripMenuItem Item(string name, string text, Action open)
        {
            ToolStripMenuItem item = new ToolStripMenuItem(text) { Name = name };
            item.Click += (s, e) =>
            {
                Logger2.Info("Menu: " + name);
                try { open(); }
                catch (Exception ex) { Logger2.Error(name + ": " + ex.GetType().Name + ": " + ex.Message); }
            };
            return item;
        }

        private void OpenLogfileViewer(string file)
        {
            Form_LogfileViewer viewer = new Form_LogfileViewer(file);
            // The viewer is shown only when Form_CheckShow returns true.
            if (viewer.Form_CheckShow())
                viewer.Show();
        }

        /// <summary>
        /// The viewer on the log the program writes now, the newest in the log folder (none yet: empty).
        /// </summary>
        private void OpenLogfileViewer()
        {
            DirectoryInfo logDir = new DirectoryInfo(Settings.GetLogPath());
            // Picks the log file with the latest LastWriteTimeUtc. A missing folder or an empty
            // one gives null, and then an empty path is passed on.
            FileInfo log = logDir.Exists ? logDir.GetFiles("*" + Settings.TALMERO_LOGFILE_EXT).OrderBy(f => f.LastWriteTimeUtc).LastOrDefault() : null;
            OpenLogfileViewer((log != null) ? log.FullName : string.Empty);
        }

        private void OpenManual(string manual)
        {
            // The manual is looked up next to the program and opened by Process.Start with the
            // program associated with its file type.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, manual);
            if (File.Exists(path))
                Process.Start(path);
            else
                TalmeroMessageBox.Show(path, "Manual not found", MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        #endregion

        #region Command line

        /// <summary>
        /// Called on a pipe thread when a second instance hands over its arguments.
        /// </summary>
        public void ReceiveCmdlineFromOtherInstance(string[] args)
        {
            // Moves the call onto the UI thread without waiting for it to finish.
            BeginInvoke(new Action(() => OpenFiles(args)));
        }

        /// <summary>
        /// Two files are compared; a log file opens the log viewer; any other file opens the
        /// parameter editor.
        /// </summary>
        private void OpenFiles(string[] args)
        {
            // ["a.par", "b.par"] opens a comparison. With more than two arguments, only the first
            // two are used. One file whose extension equals the log extension exactly
            // (case-sensitive) opens the viewer. An empty array opens nothing.
            if (args.Length >= 2)
                new Form_ParameterCompare(args[0], args[1]).Show();
            else if ((args.Length == 1) && (Path.GetExtension(args[0]) == Settings.TALMERO_LOGFILE_EXT))
                OpenLogfileViewer(args[0]);
            else if (args.Length == 1)
                new Form_ParameterSetEdit(args[0]).Show();
        }

        #endregion

        #region Device tabs

        private void OpenDevice(DeviceData dd)
        {
            // Tabs are found by their Tag, the device's tabId. A device that already has a tab
            // only gets that tab selected.
            TabPage page = tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => (int)p.Tag == dd.tabId);
            if (page == null)
            {
                Logger2.Info("Open device " + dd.windowName);
                Form_DevicePanel_Header header = new Form_DevicePanel_Header(this, dd);
                dd.deviceForm = header;
                dd.formState = DeviceFormState.OPEN;
                // A Form can only be placed inside a TabPage when it is not top level. It is also
                // drawn without a border and fills the page.
                header.Owner = null;
                header.TopLevel = false;
                header.FormBorderStyle = FormBorderStyle.None;
                header.Dock = DockStyle.Fill;
                // Every page's Tag holds an int tabId, and every other tab lookup casts it back to
                // int.
                page = new TabPage(header.GetWindowName()) { Tag = dd.tabId };
                page.Controls.Add(header);
                tabs.TabPages.Add(page);
                header.Show();
            }
            tabs.SelectedTab = page;
            SetForegroundTab();
        }

        private void SetForegroundTab()
        {
            // Only panels that have a fctForm are told. Each gets true only if its tab is the
            // selected one.
            foreach (DeviceData dd in devices.Where(d => d.deviceForm?.fctForm != null))
                dd.deviceForm.SetForeground((tabs.SelectedTab != null) && ((int)tabs.SelectedTab.Tag == dd.tabId));
        }

        private void CloseTab(TabPage page)
        {
            if (page == null)
                return;
            // A locked tab shows a message and stays open.
            if (lockedTabs.Contains((int)page.Tag))
            {
                TalmeroMessageBox.Show("The device tab cannot be closed now.", page.Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            DeviceData dd = devices.FirstOrDefault(d => d.tabId == (int)page.Tag);
            if (dd?.deviceForm != null)
            {
                // The function form is closed before the header. Clearing deviceForm marks the
                // device as closed, so the next ShowDevices no longer keeps the entry for an open
                // tab.
                dd.deviceForm.fctForm?.Close();
                dd.deviceForm.Close();
                dd.deviceForm = null;
                dd.formState = DeviceFormState.CLOSED;
            }
            tabs.TabPages.Remove(page);
        }

        /// <summary>
        /// While firmware is written the tab keyed by key can't be closed.
        /// </summary>
        public void TabClosingEnabled(int key, bool enable)
        {
            // The set holds each key once. For example, two calls that disable key 3 are undone by
            // a single enable.
            if (enable)
                lockedTabs.Remove(key);
            else
                lockedTabs.Add(key);
        }

        /// <summary>
        /// Before a firmware update only the bootloader may receive on its port: the scan's handler
        /// is released and the panels of the other devices on that port are closed.
        /// </summary>
        public void CloseBtlRxHandlers(string comPort, byte busAdr, PROTOCOL mode)
        {
            Logger2.Info(string.Format("Close receive handlers on {0} for the bootloader at {1} ({2})", comPort, busAdr, mode));
            // The scan's handler is released on the port. Then the tabs are closed for other
            // addresses on that port, except locked tabs.
            ComManager.Instance.ReleasePort(comPort, ScanRxHandler);
            // ToList takes a snapshot of the matching devices before CloseTab starts changing
            // their deviceForm.
            foreach (DeviceData dd in devices.Where(d => (d.comPort == comPort) && (d.adr != busAdr) && (d.deviceForm != null) && !lockedTabs.Contains(d.tabId)).ToList())
                CloseTab(tabs.TabPages.Cast<TabPage>().FirstOrDefault(p => (int)p.Tag == dd.tabId));
        }

        /// <summary>
        /// Runs once a second from statusTimer. A device without a function form shows its last
        /// deviceState.
        /// </summary>
        private void ShowDeviceStates()
        {
            foreach (DeviceData dd in devices)
            {
                if (dd.deviceForm?.fctForm != null)
                    dd.deviceState = dd.deviceForm.fctForm.GetStatus();
                dd.lblTxRx.Text = dd.deviceState.ToString();
            }
        }

        #endregion

        #region Finding devices

        /// <summary>
        /// Scans the ports again and rebuilds the device list; devices with an open tab keep it.
        /// </summary>
        public void RefreshDevices()
        {
            // Calls from other threads are moved onto the UI thread, because the method touches
            // controls and the scan thread.
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RefreshDevices));
                return;
            }
            // A request made while a scan is running is dropped, not queued.
            if ((scanThread != null) && scanThread.IsAlive)
                return;
            statusLabel.Text = "Searching devices...";
            scanThread = new Thread(() =>
            {
                List<DeviceData> found = ScanDevices();
                // The result goes back to the UI thread, because ShowDevices rebuilds controls.
                BeginInvoke(new Action(() => ShowDevices(found)));
            }) { IsBackground = true, Name = "DeviceScan" };
            scanThread.Start();
        }

        private void ShowDevices(List<DeviceData> found)
        {
            // Example: a tab is open for COM3 adr 5, and the scan finds COM3 adr 5 and COM4 adr 1.
            // The old COM3 entry is kept with its tab id, and COM4 adr 1 gets the next id. A
            // device without a tab that the scan did not find again drops out of the list.
            List<DeviceData> open = devices.Where(d => d.deviceForm != null).ToList();
            devices.Clear();
            devices.AddRange(open);
            foreach (DeviceData dd in found.Where(f => !open.Any(o => (o.comPort == f.comPort) && (o.adr == f.adr))))
            {
                dd.tabId = nextTabId++;
                devices.Add(dd);
            }
            deviceList.Controls.Clear();
            foreach (DeviceData dd in devices)
            {
                dd.btnDevice.Text = dd.name;
                dd.btnDevice.Width = 230;
                dd.lblComPort_Adr.Text = dd.comPort + "  Adr " + dd.adr + "  " + Customize.ProtocolName(dd.protocolType);
                dd.lblComPort_Adr.AutoSize = true;
                dd.lblTxRx.AutoSize = true;
                dd.toolTip.SetToolTip(dd.btnDevice, dd.info);
                // Removing the handler before adding it stops a kept device's button, listed
                // again, from getting the handler twice.
                dd.btnDevice.Click -= DeviceButton_Click;
                dd.btnDevice.Click += DeviceButton_Click;
                dd.btnDevice.Tag = dd;
                deviceList.Controls.Add(dd.btnDevice);
                deviceList.Controls.Add(dd.lblComPort_Adr);
                deviceList.Controls.Add(dd.lblTxRx);
            }
            // The status line adds the ports that ComManager reports as blocked.
            List<string> refused = ComManager.Instance.GetBlockedPorts();
            statusLabel.Text = devices.Count + " device(s) found" + ((refused.Count > 0) ? "; ports refused: " + string.Join(", ", refused) : "");
            // A device without a tab is opened automatically when Settings marks its windowName
            // for reopening. The name is port_adr_name, so the device must have the same port,
            // address and name as before.
            foreach (DeviceData dd in devices.Where(d => (d.deviceForm == null) && Settings.ReOpen(d.windowName)))
                OpenDevice(dd);
        }

        private void DeviceButton_Click(object sender, EventArgs e)
        {
            OpenDevice((DeviceData)((Button)sender).Tag);
        }

        private void ScanRxHandler(string port, MsgData msg)
        {
            // Only queues the message; the parsers pick it up through GetScanMsg.
            scanQueue.Enqueue(msg);
        }

        private MsgData GetScanMsg(string port)
        {
            return scanQueue.TryDequeue(out MsgData msg) ? msg : null;
        }

        /// <summary>
        /// Waits until receive returns a value other than 0, or the port is free again with nothing
        /// received.
        /// </summary>
        private int Await(string port, Func<int> receive)
        {
            // Example: a reply that arrives after 10 ms is returned at once. If nothing comes, and
            // after 20 ms the transmit queue and scanQueue are both empty, receive is tried once
            // more after 50 ms. Without that, the wait ends after 3000 ms with 0.
            Stopwatch watch = Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < 3000)
            {
                int result = receive();
                if (result != 0)
                    return result;
                if ((watch.ElapsedMilliseconds > 20) && ComManager.Instance.IsTxQueueEmpty(port) && scanQueue.IsEmpty)
                {
                    // The port is freed before the receive handlers run, so a reply may still be on its way.
                    Thread.Sleep(50);
                    return receive();
                }
                Thread.Sleep(5);
            }
            return 0;
        }

        /// <summary>
        /// Pings the address range of each active protocol on each port and fills
        /// Devices.Instance with what answers.
        /// </summary>
        private List<DeviceData> ScanDevices()
        {
            // Entries in the shared Devices.Instance list are removed unless their port and
            // address belong to a device whose tab is open. The list is locked while this is done.
            List<DeviceData> found = new List<DeviceData>();
            Dictionary<PROTOCOL, ProtocolSettings> presets = Settings.ProtocolPreset();
            lock (Devices.Instance.devices)
                Devices.Instance.devices.RemoveAll(d => !devices.Any(o => (o.deviceForm != null) && (o.comPort == d.com) && (o.adr == d.adr)));
            // Protocols are scanned in this fixed order. A device that answers more than one
            // protocol is listed once for each.
            foreach (PROTOCOL prot in new[] { PROTOCOL.TALMERO, PROTOCOL.TALMERO_PLC, PROTOCOL.TALMERO_TCP, PROTOCOL.PD16, PROTOCOL.PD32, PROTOCOL.MODBUS })
            {
                // Only active protocols are scanned. MODBUS also needs the scan flag set in its
                // preset.
                if (!Settings.IsProtocolActive(prot) || ((prot == PROTOCOL.MODBUS) && !presets[prot].preset.scan))
                    continue;
                // TALMERO_TCP scans only the ports that are IP addresses; every other protocol
                // scans only the ports that are not.
                foreach (string port in ComManager.Instance.GetPortList().Where(p => IPInfo.IsIpAddress(p) == (prot == PROTOCOL.TALMERO_TCP)))
                {
                    PROTOCOL open = ComManager.Instance.GetProtocol(port);
                    // A port already opened for another protocol is skipped. For this check,
                    // TALMERO_TCP counts as TALMERO.
                    if ((open != PROTOCOL.UNDEFINED) && (open != ((prot == PROTOCOL.TALMERO_TCP) ? PROTOCOL.TALMERO : prot)))
                        continue;
                    // Drops replies left over from the previous port or protocol.
                    while (scanQueue.TryDequeue(out _)) { }
                    if (!ComManager.Instance.ConnectPort(port, prot, ScanRxHandler))
                        continue;
                    Logger2.Info("Scan " + port + " for " + prot);
                    try
                    {
                        switch (prot)
                        {
                            case PROTOCOL.PD16:
                                ScanPD16(port, presets[prot].preset, found);
                                break;
                            case PROTOCOL.PD32:
                                ScanPD32(port, found);
                                break;
                            case PROTOCOL.MODBUS:
                                ScanModbus(port, presets[prot].preset, found);
                                break;
                            default:
                                ScanTalmero(port, prot, presets[prot].preset, found);
                                break;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger2.Error("Scan " + port + ": " + ex.Message);
                    }
                    ComManager.Instance.ReleasePort(port, ScanRxHandler);
                }
            }
            return found;
        }

        private DeviceData AddDevice(List<DeviceData> found, string port, byte adr, PROTOCOL prot, string name, int state, string info, bool param, bool btl, PD16Protocol.PD16 btlState = PD16Protocol.PD16.MODE_BTL_UNKNOWN, uint akf = 0xFFFFFFFF)
        {
            Logger2.Info(string.Format("Device found: {0} Adr {1} {2} {3}", port, adr, prot, name));
            DeviceData dd = new DeviceData
            {
                comPort = port, adr = adr, name = name, protocolType = prot, state = state, info = info,
                paramAvailable = param, btlAvailable = btl, deviceBtlInfo = new DeviceInfo { btlState = btlState },
                deviceState = DeviceState.NONE, formState = DeviceFormState.CLOSED
            };
            // This name is the key Settings uses to reopen a device's tab, for example
            // COM3_5_Pump.
            dd.windowName = string.Join("_", new string[] { port, adr.ToString(), name });
            found.Add(dd);
            // Fills the shared Device record for this port and address and marks it connected.
            Device dev = Devices.Instance.GetDeviceInfo(port, adr);
            dev.protocolType = prot;
            dev.name = name;
            dev.nameOrigin = name;
            dev.desc = info;
            dev.state = state;
            dev.akf = akf;
            dev.connected = true;
            return dd;
        }

        private void ScanTalmero(string port, PROTOCOL prot, ProtPreset preset, List<DeviceData> found)
        {
            TalmeroProtocol talmero = new TalmeroProtocol();
            // Every address in the preset range is pinged. Only a reply that echoes the address
            // pinged counts.
            for (int adr = preset.adrMin; adr <= preset.adrMax; adr++)
            {
                talmero.SendAddressPing(port, (byte)adr, SCAN_TIMEOUT_MS);
                // The && is evaluated before ?:, so the lambda gives 1 only when a reply was
                // parsed and its address matches.
                if ((Await(port, () => talmero.RecvAdressPing(port, out byte reply, GetScanMsg) && (reply == adr) ? 1 : 0) != 1))
                    continue;
                talmero.SendReadDeviceInfo_Name(port, (byte)adr);
                byte state = 0;
                string name = null;
                int result;
                // ReadDeviceInfo returns RX_NEXT_SECT for each section still to come, so Await is
                // repeated until another value arrives. Only 1 means the name and state were read.
                while ((result = Await(port, () => talmero.ReadDeviceInfo(port, (byte)adr, out state, out name, GetScanMsg))) == TalmeroProtocol.RX_NEXT_SECT) { }
                if (result != 1)
                    continue;
                // When variant device names are configured, a device is kept only if its name
                // contains one of them.
                if ((Customize.TalmeroDevices.Count > 0) && !Customize.TalmeroDevices.Any(d => name.Contains(d)))
                    continue;
                // A bootloader is offered only for plain TALMERO, not for TALMERO_PLC or
                // TALMERO_TCP.
                AddDevice(found, port, (byte)adr, prot, name, state, name, true, prot == PROTOCOL.TALMERO);
            }
            if (prot != PROTOCOL.TALMERO)
                return;
            // Only plain TALMERO ports are also searched for bootloaders, from DEFAULT_BTL_ADR up
            // to MAX_BTL_ADR.
            for (int adr = TalmeroProtocol.DEFAULT_BTL_ADR; adr <= TalmeroProtocol.MAX_BTL_ADR; adr++)
            {
                talmero.SendBtlPing(port, (byte)adr, SCAN_TIMEOUT_MS);
                if (Await(port, () => talmero.RecvBtlPing(port, out byte reply, GetScanMsg) && (reply == adr) ? 1 : 0) == 1)
                    AddDevice(found, port, (byte)adr, prot, "Bootloader", 0, "Bootloader", false, true);
            }
        }

        private void ScanPD16(string port, ProtPreset preset, List<DeviceData> found)
        {
            PD16Protocol pd16 = new PD16Protocol();
            for (int adr = preset.adrMin; adr <= preset.adrMax; adr++)
            {
                PD16Data data = null;
                // Each reply() call overwrites data through the closure. It is read right after
                // each call, so the first value is used before the second request.
                Func<int> reply = () => Await(port, () => pd16.ParsePD16Response(port, (byte)adr, out data, GetScanMsg));
                pd16.SendReadParaValue(port, (byte)adr, PD16Protocol.PD16.MODE_16BIT, 1, SCAN_TIMEOUT_MS);
                if (reply() != 1)
                    continue;
                // Parameter 1 is read as the device id, and parameter 2 as the firmware id (0 when
                // it gives no reply).
                int devId = (int)data.parValue;
                if ((Customize.PD16DeviceIds.Count > 0) && !Customize.PD16DeviceIds.Contains(devId))
                    continue;
                pd16.SendReadParaValue(port, (byte)adr, PD16Protocol.PD16.MODE_16BIT, 2, SCAN_TIMEOUT_MS);
                uint fwId = (reply() == 1) ? data.parValue : 0;
                // Example: device id 12 and firmware id 34 give 12 * 1000000 + 34 * 100 =
                // 12003400.
                uint akf = (uint)devId * 1000000 + fwId * 100;
                AkfReader akfReader = new AkfReader(akf);
                // If the AKF can be opened, the name comes from it through the variant
                // substitution; otherwise the name is "PD16 " followed by the id.
                string name = akfReader.Open(0) ? Customize.DeviceSubstitution(akfReader.DeviceName) : "PD16 " + devId;
                // The panel, the import and the recorder open the port with Device.protocolType and
                // join only a port of base type PD16; the header picks the PD16 panel by the variant.
                AddDevice(found, port, (byte)adr, PROTOCOL.PD16, name, 0, name, true, true, new BtlDeviceProperties().GetBtlMode(devId), akf).protocolType = PROTOCOL.PD16_485;
            }
        }

        private void ScanPD32(string port, List<DeviceData> found)
        {
            PD32Protocol pd32 = new PD32Protocol();
            // The addresses to try depend on the user level and the configured PD32 devices.
            foreach (KeyValuePair<byte, PD32Protocol.PD32DeviceData> entry in pd32.GetDeviceDetectionAddressList(Settings.UserLevel, Customize.PD32Devices))
            {
                PD32Protocol.P32DeviceData data = new PD32Protocol.P32DeviceData();
                pd32.SendDetectDevice(port, entry.Key, SCAN_TIMEOUT_MS);
                // Only a reply from the address asked counts, not a late one from the address before.
                if ((Await(port, () => pd32.ParseConfigResponse(port, entry.Key, ref data, GetScanMsg)) != 1) || (data.busAdr != entry.Key))
                    continue;
                // The bootloader needs device support and a high enough user level. Parameters
                // need their own level.
                bool btl = entry.Value.btlSupport && (Settings.UserLevel >= entry.Value.ulBtl);
                bool param = Settings.UserLevel >= entry.Value.ulPar;
                // The name comes from the reply; if the reply has none, it comes from the address
                // table.
                AddDevice(found, port, entry.Key, PROTOCOL.PD32, data.name ?? entry.Value.name, data.services, entry.Value.name, param, btl);
            }
        }

        private void ScanModbus(string port, ProtPreset preset, List<DeviceData> found)
        {
            ModbusProtocol modbus = new ModbusProtocol();
            for (int adr = preset.adrMin; adr <= preset.adrMax; adr++)
            {
                ModbusData data = null;
                modbus.SendReadDeviceInfo(port, (byte)adr, 1, SCAN_TIMEOUT_MS);
                if (Await(port, () => modbus.ParseModBusFrame(port, (byte)adr, out data, GetScanMsg)) != 1)
                    continue;
                // Entry 1 of the device information is used as the name. Without it the name is
                // "MODBUS " followed by the address.
                string name = ((data.devInfo != null) && data.devInfo.ContainsKey(1)) ? data.devInfo[1] : "MODBUS " + adr;
                if ((Customize.ModbusDevices.Count > 0) && !Customize.ModbusDevices.Any(d => name.Contains(d)))
                    continue;
                AddDevice(found, port, (byte)adr, PROTOCOL.MODBUS, name, 0, modbus.DeviceId2KvpHeader(data), true, true);
            }
        }

        #endregion

        private void Form_Main_FormClosing(object sender, FormClosingEventArgs e)
        {
            // While any tab is locked, closing is cancelled and nothing is saved.
            if (lockedTabs.Count > 0)
            {
                e.Cancel = true;
                TalmeroMessageBox.Show("A firmware update is running.", Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }
            statusTimer.Stop();
            foreach (DeviceData dd in devices)
            {
                // Stores whether each device's tab was open, which the next ShowDevices uses to
                // reopen it.
                Settings.ReOpen(dd.windowName, dd.deviceForm != null);
                dd.deviceForm?.fctForm?.Close();
                dd.deviceForm?.Close();
            }
            ComManager.Instance.CloseAllPorts();
            // When the window is maximized or minimized, RestoreBounds is saved, so the normal
            // size comes back next time.
            Settings.Bounds(WndType.Main, WINDOW_NAME, (WindowState == FormWindowState.Normal) ? DesktopBounds : RestoreBounds, WindowState);
            Settings.Save();
            Logger2.Info("Main window closed");
        }
    }
}
