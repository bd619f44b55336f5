/*
 * Opens serial and TCP links by name, queues outgoing frames per port, and passes decoded incoming
 * frames to registered handlers. ConnectPort creates a ComPortEntry in comPorts, or joins an
 * existing entry whose protocol is compatible. Write only enqueues a frame, and the background
 * thread started in the constructor sends queued frames through PortWrite, keeping the port BUSY
 * until a decoded reply or timeout and retries free it. Received bytes reach the entry's rxQueue
 * from the DataReceived event or from the thread's polling. DecodeRxData then chooses a decoder by
 * the entry's base type, drops the consumed bytes and calls every handler. portLock guards the
 * dictionary and the queues, and writeLock serialises the actual port writes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using App;
using Localization;

namespace CYBERA
{
    /// <summary>
    /// A timeout of 0 or less means no reply is waited for, and a positive timeout is compared with
    /// elapsed milliseconds.
    /// </summary>
    public class TxQueueEntry //< container for TxData Port write
    {
        private int dataLength;
        private byte[] dataBuffer;
        private int timeoutValue;

        public int timeout { get { return this.timeoutValue; } set { this.timeoutValue = value; } }
        public int length { get { return this.dataLength; } set { this.dataLength = value; } }
        public byte[] data { get { return this.dataBuffer; } set { this.dataBuffer = value; } }

        /// <summary>
        /// The first len bytes are copied, so the caller may reuse its buffer once Write returns. A
        /// buffer shorter than len makes Array.Copy throw.
        /// </summary>
        public TxQueueEntry ( byte[] buffer , int len , int time ) {
            this.length = len; this.data = new byte[len];
            Array.Copy( buffer , this.data , len );
            this.timeout = time;
        }
    }

    /// <summary>
    /// ConnectPort sets exactly one of serialPort or tcpClient. protocolBaseType selects the
    /// decoder and protocolPD16Type keeps the PD16 variant. portState tells whether a sent frame
    /// still awaits its reply, and rxTime measures the time since the last serial byte arrived.
    /// </summary>
    public class ComPortEntry //< properties of a communications port
    {
        public SerialPort serialPort;
        public TalmeroTcpClient tcpClient;
        public int baudrate;
        public PROTOCOL protocolBaseType;
        public PROTOCOL protocolPD16Type;
        public PORT_STATE portState;
        public int timeOut;
        public Queue<TxQueueEntry> txQueue;
        public TxQueueEntry actTxData;
        public Queue<Byte> rxQueue;
        public List<Action<String, MsgData>> rxHandlers;
        public MsgData rxMsgData;
        public Stopwatch txTime = new Stopwatch();
        public Stopwatch rxTime = new Stopwatch();
    }


    public class ComManager
    {
        /* COM port management */
        private Dictionary<String , ComPortEntry> comPorts;
        /// <summary>
        /// Holds ports whose open failed with UnauthorizedAccessException; GetBlockedPorts hands
        /// them out once.
        /// </summary>
        private List<string> blockedPorts = new List<string>();
        private TalmeroProtocol talmeroProtocol;
        private PD16Protocol pd16Protocol;
        private PD32Protocol pd32Protocol;
        private ModbusProtocol modbusProtocol;
        private RawProtocol rawProtocol;
        /// <summary>
        /// Holds the most recently connected TCP client, the only one the transmit thread polls for
        /// data.
        /// </summary>
        private TalmeroTcpClient talmeroTcpClient;
        private Thread txThread;
        private readonly object writeLock = new object();
        private readonly object portLock = new object();
        private MsgData logMsgData = new MsgData();
        private int txRetries; // number of retries for each Tx command
        /// <summary>
        /// A single counter serves all ports; it is reset each time a new frame with a timeout is
        /// sent.
        /// </summary>
        private int txRetryCount;
        private bool writeInProgress; // Port_write in progress flag
        private bool logEnabled; // flag for tx/rx message logging activated
        private string logSuppressedPort; // port suppressed for message logging
        /// <summary>
        /// These peaks last until ClearMaxTxRxLen and are read through GetMaxTxRxLen.
        /// </summary>
        private int maxTxLength; // max. length of any sent Tx message
        private int maxRxLength;

        /// <summary>
        /// The constructor is private, so Instance is the only way in. The transmit thread starts
        /// at once but finds no ports until ConnectPort adds one, and IsBackground keeps it from
        /// holding the process open.
        /// </summary>
        private ComManager () {
            this.comPorts = new Dictionary<String , ComPortEntry>();
            this.txThread = new Thread( this.TxQueueHandler );
            this.txThread.Name = StringTable.StringSlot342();
            this.txThread.IsBackground = true;
            this.txThread.Start();
            this.talmeroProtocol = new TalmeroProtocol();
            this.pd16Protocol = new PD16Protocol();
            this.pd32Protocol = new PD32Protocol();
            this.modbusProtocol = new ModbusProtocol();
            this.rawProtocol = new RawProtocol();
            this.writeInProgress = false; // nothing is in port_write function 
            this.logEnabled = false; // message logging disabled per default
        }

        /// <summary>
        /// With log true, sent and decoded received frames are logged for every port except the one
        /// named by suppress.
        /// </summary>
        public void LogCom ( bool log , string suppress ) {
            logEnabled = log;
            logSuppressedPort = suppress;
        }
        /// <summary>
        /// Each call enumerates the serial ports and network interfaces anew, and ConnectPort calls
        /// it on every connect.
        /// </summary>
        public List<string> GetPortList () {
            List<String> ports = new List<String>();
            ports = SerialPort.GetPortNames().ToList(); // local COM ports 
            string interfaceName;
            // The TCP address of the settings is offered as a port only when a local network
            // interface matches it.
            if ( IPInfo.DetectMatchingNetworkInterface( IPAddress.Parse( Settings.IpAddress( PROTOCOL.TALMERO_TCP ) ) , out interfaceName ) != IPAddress.None ) {
                ports.Add( Settings.IpAddress( PROTOCOL.TALMERO_TCP ) );
            }
            return ports;
        }
        /// <summary>
        /// Opens a link or joins an existing one. Returns true when the port is usable with the
        /// requested protocol. A name not returned by GetPortList is refused. On an IP address only
        /// the TALMERO family is accepted, and TALMERO is turned into TALMERO_TCP.
        /// </summary>
        public bool ConnectPort(String portName, PROTOCOL protocol, Action<string, MsgData> receiveHandler = null, int baudrate = 0, Parity parity = Parity.None)
        {
            bool bRet = false;
            if (String.IsNullOrWhiteSpace(portName)) { return false; }
            // A name that is not listed right now, such as an unplugged device or an address that
            // no interface holds, is refused before any other check.
            if (!GetPortList().Contains(portName)) { return false; }
            if (IPInfo.IsIpAddress(portName))
            {
                switch (protocol)
                {
                    case PROTOCOL.TALMERO:
                        protocol = PROTOCOL.TALMERO_TCP;
                        break;
                    case PROTOCOL.TALMERO_TCP:
                        break;
                    default:
                        return false;
                }
            }

            /* Check, whether port is already part of dictionary, if yes and the protocol matches, return true */
            if (comPorts.ContainsKey(portName))
            {
                bool bPortFound = false;
                // Compatible means the same base type, with TALMERO and TALMERO_TCP taken as one
                // and PD16 accepting its variants. For RAW the baudrate must match as well, with 0
                // meaning 9600. Example: a RAW port open at 9600 matches a request with baudrate
                // 0, but not one with 19200.
                switch (comPorts[portName].protocolBaseType)
                {
                    case PROTOCOL.TALMERO:
                    case PROTOCOL.TALMERO_TCP:
                        if (protocol == PROTOCOL.TALMERO || protocol == PROTOCOL.TALMERO_TCP) { bPortFound = true; }
                        break;
                    case PROTOCOL.TALMERO_PLC:
                        if (protocol == PROTOCOL.TALMERO_PLC) { bPortFound = true; }
                        break;
                    case PROTOCOL.PD16:
                        if ((protocol == PROTOCOL.PD16) || (protocol == PROTOCOL.PD16_232) || (protocol == PROTOCOL.PD16_485)) { bPortFound = true; }
                        break;
                    case PROTOCOL.PD32:
                        if (protocol == PROTOCOL.PD32) { bPortFound = true; }
                        break;
                    case PROTOCOL.MODBUS:
                        if (protocol == PROTOCOL.MODBUS) { bPortFound = true; }
                        break;
                    case PROTOCOL.RAW:
                        if (protocol == PROTOCOL.RAW)
                            if (((baudrate == 0) ? 9600 : baudrate) == comPorts[portName].serialPort.BaudRate) { bPortFound = true; }
                        break;
                }

                if (bPortFound)
                {
                    // A handler that is already registered is not added again, so joining twice
                    // keeps one link.
                    if ((receiveHandler != null) && (!comPorts[portName].rxHandlers.Contains(receiveHandler)))
                    {
                        Logger2.Debug(StringTable.StringSlot344() + portName + StringTable.StringSlot345() + receiveHandler.Method.Name);
                        comPorts[portName].rxHandlers.Add(receiveHandler);
                    }
                    return true;
                }
                else
                {
                    // On a mismatch, the entry is replaced only when the caller's handler is the
                    // sole one registered. Its serial port is closed and the entry removed, and
                    // the code goes on below to open the port anew. Any other mismatch shows a
                    // message and returns false.
                    if ((comPorts[portName].rxHandlers.Count == 1) && (comPorts[portName].rxHandlers.Contains(receiveHandler)))
                    {
                        comPorts[portName].serialPort.Close();
                        comPorts[portName].serialPort.Dispose();
                        lock (portLock) { comPorts.Remove(portName); }
                    }
                    else
                    {
                        TalmeroMessageBox.Show(String.Format(StringTable.StringSlot346(), portName, protocol), StringTable.StringSlot347(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                        return false;
                    }
                }
            }

            if (protocol == PROTOCOL.TALMERO_TCP)
            {
                try
                {
                    // The client is also kept in talmeroTcpClient, which the transmit thread polls
                    // for received data.
                    talmeroTcpClient = new TalmeroTcpClient(portName);
                    // An exception from Connect is caught below and logged, and the method returns
                    // false.
                    talmeroTcpClient.Connect();
                    Logger2.Debug(String.Format(StringTable.StringSlot348(), portName, protocol));
                    if (talmeroTcpClient.Connected())
                    {
                        ComPortEntry comPortEntry = new ComPortEntry();
                        comPortEntry.tcpClient = talmeroTcpClient;
                        comPortEntry.baudrate = 0;
                        // Stored as TALMERO, not TALMERO_TCP, so a later request for either one matches
                        // this entry.
                        comPortEntry.protocolBaseType = PROTOCOL.TALMERO;
                        comPortEntry.protocolPD16Type = PROTOCOL.UNDEFINED;
                        comPortEntry.txQueue = new Queue<TxQueueEntry>();
                        comPortEntry.rxQueue = new Queue<Byte>();
                        comPortEntry.portState = PORT_STATE.FREE;
                        comPortEntry.rxMsgData = new MsgData();
                        comPortEntry.rxHandlers = new List<Action<string, MsgData>>();
                        if (receiveHandler != null)
                        {
                            Logger2.Debug(StringTable.StringSlot344() + portName + StringTable.StringSlot349() + receiveHandler.Method.Name);
                            comPortEntry.rxHandlers.Add(receiveHandler);
                        }
                        lock (portLock) { comPorts.Add(portName, comPortEntry); }
                        bRet = true;
                    }
                    else
                    {
                        // A client that failed to connect is closed and the shared field cleared,
                        // so the thread does not poll it.
                        talmeroTcpClient.Close();
                        talmeroTcpClient = null;
                    }
                }
                catch (Exception ex)
                {
                    Logger2.Error(StringTable.StringSlot350() + portName + StringTable.StringSlot351() + ex.Message);
                }
            }
            else
            {
                // DTR and RTS are asserted on every serial port opened here.
                SerialPort localSerialPort = new SerialPort(portName);
                localSerialPort.DtrEnable = true;
                localSerialPort.RtsEnable = true;

                switch (protocol)
                {
                    case PROTOCOL.TALMERO: //< fixed COM port settings
                        // A baudrate of 0 means the protocol default; 250000 is used for TALMERO.
                        localSerialPort.BaudRate = (baudrate == 0) ? 250000 : baudrate;
                        localSerialPort.Parity = Parity.None;
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        // Each settings case jumps to the shared open code under TALMERO_TCP; that
                        // case is never reached directly for TCP, because TCP is handled above.
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.TALMERO_PLC: //< fixed COM port settings
                        localSerialPort.BaudRate = (baudrate == 0) ? 115200 : baudrate;
                        localSerialPort.Parity = Parity.None;
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.PD16: //< fixed COM port settings
                    case PROTOCOL.PD16_232:
                    case PROTOCOL.PD16_485:
                        // The PD16 variants share these settings, with 9600 baud by default.
                        localSerialPort.BaudRate = (baudrate == 0) ? 9600 : baudrate;
                        localSerialPort.Parity = Parity.None;
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.PD32: //< fixed COM port settings 
                        // PD32 ignores the baudrate argument and always runs at 115200.
                        localSerialPort.BaudRate = 115200;
                        localSerialPort.Parity = Parity.None;
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.MODBUS: //< port settigs depend on configuration 
                        // With baudrate 0, both rate and parity come from the MODBUS preset in the
                        // settings; otherwise both come from the arguments. The parity argument is
                        // used only in this case.
                        if (baudrate == 0)
                        {
                            localSerialPort.BaudRate = Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.baudrate;
                            localSerialPort.Parity = (Parity)Settings.ProtocolPreset(PROTOCOL.MODBUS).preset.parity;
                            Logger2.Debug(String.Format(StringTable.StringSlot352(), portName, PROTOCOL.MODBUS, localSerialPort.BaudRate, localSerialPort.Parity));
                        }
                        else
                        {
                            localSerialPort.BaudRate = baudrate;
                            localSerialPort.Parity = parity;
                            Logger2.Debug(String.Format(StringTable.StringSlot353(), portName, PROTOCOL.MODBUS, localSerialPort.BaudRate, localSerialPort.Parity));
                        }
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.RAW: //< port settings are variable
                        localSerialPort.BaudRate = (baudrate == 0) ? 9600 : baudrate;
                        localSerialPort.Parity = Parity.None;
                        localSerialPort.DataBits = 8;
                        localSerialPort.StopBits = StopBits.One;
                        goto case PROTOCOL.TALMERO_TCP;
                    case PROTOCOL.TALMERO_TCP:
                        try
                        {
                            // An UnauthorizedAccessException puts the name in blockedPorts; any
                            // failure leaves bRet false.
                            localSerialPort.Open();
                            Logger2.Debug(String.Format(StringTable.StringSlot354(), portName, protocol, localSerialPort.BaudRate, localSerialPort.Parity));
                            if (localSerialPort.IsOpen)
                            {
                                ComPortEntry comPortEntry = new ComPortEntry();
                                comPortEntry.serialPort = localSerialPort;
                                // This stores the argument as given, 0 when the default applied;
                                // GetBaudrate reads the rate actually set on the port.
                                comPortEntry.baudrate = baudrate;
                                // PD16 variants are stored under base type PD16, and the variant
                                // goes to protocolPD16Type for the PD16 decoder.
                                comPortEntry.protocolBaseType = ((protocol == PROTOCOL.PD16_232) || (protocol == PROTOCOL.PD16_485)) ? PROTOCOL.PD16 : protocol;
                                comPortEntry.protocolPD16Type = protocol;
                                comPortEntry.txQueue = new Queue<TxQueueEntry>();
                                comPortEntry.rxQueue = new Queue<Byte>();
                                comPortEntry.portState = PORT_STATE.FREE;
                                comPortEntry.rxMsgData = new MsgData();
                                comPortEntry.rxHandlers = new List<Action<string, MsgData>>();
                                if (receiveHandler != null)
                                {
                                    Logger2.Debug(StringTable.StringSlot344() + portName + StringTable.StringSlot349() + receiveHandler.Method.Name);
                                    comPortEntry.rxHandlers.Add(receiveHandler);
                                }
                                // The receive event is attached also when no handler is given at
                                // open, for the handlers that join later.
                                comPortEntry.serialPort.DataReceived += new
                                 SerialDataReceivedEventHandler(this.SerialDataReceived);
                                lock (portLock) { comPorts.Add(portName, comPortEntry); }
                                bRet = true;
                            }
                            else
                            {
                                localSerialPort.Close();
                            }
                        }
                        catch (UnauthorizedAccessException ex)
                        {
                            Logger2.Error(StringTable.StringSlot350() + portName + StringTable.StringSlot351() + ex.Message);
                            blockedPorts.Add(portName);
                        }
                        catch (Exception ex)
                        {
                            Logger2.Error(StringTable.StringSlot350() + portName + StringTable.StringSlot351() + ex.Message);
                        }
                        break;
                    // UNDEFINED and any other unlisted protocol return false without opening the
                    // port.
                    default:
                        return false;
                }
            }
            return bRet;
        }

        public void ClearMaxTxRxLen()
        {
            maxTxLength = maxRxLength = 0;
        }
        public void GetMaxTxRxLen(out int tx, out int rx)
        {
            tx = maxTxLength; rx = maxRxLength;
        }

        /// <summary>
        /// This closes the port whatever handlers are registered, so their owners lose the link.
        /// </summary>
        public void ForceMode(String portName, PROTOCOL mode) //< forces COM port to close when mode differs
        {
            this.CloseOnProtocolChange(portName, mode);
        }
        private void CloseOnProtocolChange(String portName, PROTOCOL protocol) //< close port when its protocol differs from the requested mode
        {
            // Any difference in base type closes the port, including TALMERO against TALMERO_TCP.
            if ((comPorts.ContainsKey(portName)) && (comPorts[portName].protocolBaseType != protocol)) { ClosePort(portName); }
        }

        public void CloseAllPorts()
        {
            Logger2.Debug(StringTable.StringSlot355());
            lock (portLock)
            {
                foreach (KeyValuePair<String, ComPortEntry> comPort in comPorts)
                {
                    comPort.Value.portState = PORT_STATE.BLOCKED;
                    if ((comPort.Value.serialPort != null) && (comPort.Value.serialPort.IsOpen))
                    {

                        // The close runs on a short-lived thread that is joined at once, so the
                        // caller still waits for it to finish.
                        Thread tempThread = new Thread(() => comPort.Value.serialPort.Close());
                        tempThread.Start();
                        tempThread.Join();
                    }
                    if (comPort.Value.tcpClient != null)
                    {
                        comPort.Value.tcpClient.Close();
                        // Clearing the shared client stops the transmit thread's TCP polling.
                        talmeroTcpClient = null;
                    }
                }
                comPorts.Clear();
            }
        }
        /// <summary>
        /// Unlike ReleasePort, this drops every handler and the entry at once, whoever else uses
        /// the port.
        /// </summary>
        public void ClosePort(String portName)
        {
            Logger2.Debug(StringTable.StringSlot356() + portName + StringTable.StringSlot357());
            if (!comPorts.ContainsKey(portName)) { return; }

            lock (portLock)
            {
                comPorts[portName].rxHandlers.Clear(); // clear all callback links to window handlers
                if (comPorts[portName].serialPort != null)
                {
                    // A new delegate for the same method and target compares equal, so this
                    // detaches the one attached in ConnectPort.
                    comPorts[portName].serialPort.DataReceived -= new SerialDataReceivedEventHandler(this.SerialDataReceived);
                    if (comPorts[portName].serialPort.IsOpen)
                    {
                        try
                        {
                            // The lambda looks the entry up on the other thread; the entry stays
                            // in the dictionary until the Remove below, so the lookup succeeds.
                            Thread tempThread = new Thread(() => comPorts[portName].serialPort.Close());
                            tempThread.Start();
                            tempThread.Join();
                        }
                        catch { Logger2.Debug(StringTable.StringSlot358() + portName); }
                    }
                }
                if (comPorts[portName].tcpClient != null)
                {
                    comPorts[portName].tcpClient.Close();
                    talmeroTcpClient = null;
                }
                comPorts.Remove(portName);
            }
        }
        public void ReleasePort(String portName, Action<string, MsgData> receiveHandler = null) //< removes only one callback link to window handler
        {
            Logger2.Debug(StringTable.StringSlot356() + portName + StringTable.StringSlot359());
            if (portName == null || !comPorts.ContainsKey(portName)) { return; }

            lock (portLock)
            {
                // A null or unknown handler removes nothing. The port still closes if no handlers
                // remain, as with a port opened without one.
                if ((receiveHandler != null) && (comPorts[portName].rxHandlers.Contains(receiveHandler)))
                {
                    comPorts[portName].rxHandlers.Remove(receiveHandler);
                }
                Logger2.Debug(String.Format(StringTable.StringSlot360(), portName, comPorts[portName].rxHandlers.Count));

                // close port only when there are no callbacks anymore
                if (comPorts[portName].rxHandlers.Count == 0)
                {
                    if (comPorts[portName].serialPort != null)
                    {
                        comPorts[portName].serialPort.DataReceived -= new SerialDataReceivedEventHandler(this.SerialDataReceived);
                        if (comPorts[portName].serialPort.IsOpen)
                        {
                            try
                            {
                                Logger2.Debug(StringTable.StringSlot344() + portName + StringTable.StringSlot361());
                                Thread tempThread = new Thread(() => comPorts[portName].serialPort.Close());
                                tempThread.Start();
                                tempThread.Join();
                            }
                            catch { Logger2.Debug(StringTable.StringSlot358() + portName); }
                        }
                    }
                    if (comPorts[portName].tcpClient != null)
                    {
                        try
                        {
                            comPorts[portName].tcpClient.Close();
                            talmeroTcpClient = null;
                            Logger2.Debug(StringTable.StringSlot344() + portName + StringTable.StringSlot361());
                        }
                        catch { Logger2.Debug(StringTable.StringSlot358() + portName); }
                    }
                    comPorts.Remove(portName);
                }
            }
        }

        public bool IsPortFree(String portName) { // returns true, if port is not busy with sending a command
            if (comPorts.ContainsKey(portName))
            {
                if (comPorts[portName].portState == PORT_STATE.FREE) { return true; }
            }
            return false;
        }
        public bool IsIpAddress(String portName)
        {
            return IPAddress.TryParse(portName, out _);
        }
        /// <summary>
        /// Example: with no ports open, any name returns true, but with only COM1 open, "COM9"
        /// returns false.
        /// </summary>
        public bool IsTxQueueEmpty(String portName) { // returns true if there is nothing to send and the port is free
            if (comPorts.Count == 0) { return true; }
            if (comPorts.ContainsKey(portName))
            {
                if (comPorts[portName].txQueue.Count() == 0)
                {
                    if (comPorts[portName].portState == PORT_STATE.FREE) { return true; }
                }
            }
            return false;
        }
        /// <summary>
        /// An unknown port counts as empty.
        /// </summary>
        public bool IsRxQueueEmpty(String portName) { // may be used to wait for rx process to end after a tx command
            if ((comPorts.ContainsKey(portName)) && (comPorts[portName].rxQueue.Count > 0))
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// The queue is cleared only when it holds more than limit bytes; the default of 0 clears
        /// any pending data.
        /// </summary>
        public void ClearRxQueue(string portName, int limit = 0) { // clear out pending rx data occurs too fast when there is no chance to react on it
            if ((comPorts.ContainsKey(portName)) && (comPorts[portName].rxQueue.Count > limit))
            {
                comPorts[portName].rxQueue.Clear();
            }
        }

        /// <summary>
        /// The value counts every send of a frame, the first included. Example: with 3, a frame is
        /// sent, resent twice after timeouts, and the port freed after the third timeout; 0 or 1
        /// means no resend.
        /// </summary>
        public void SetTxQueueRetries(int retries) {
            Logger2.Debug(String.Format(StringTable.StringSlot362(), retries));
            txRetries = retries;
        }

        /// <summary>
        /// A copy is returned and the list emptied, so each failed open is reported once.
        /// </summary>
        public List<string> GetBlockedPorts() {
            List<string> result = new List<string>();
            foreach( string blockedPort in this.blockedPorts ) { result.Add( blockedPort ); }
            this.blockedPorts.Clear();
            return result;
        }

        public int GetBaudrate(String portName)
        {
            if (comPorts.ContainsKey(portName)) { return comPorts[portName].serialPort.BaudRate; }
            return 0;
        }
        public int GetParity(String portName)
        {
            // This returns the Parity enum value as an int.
            if (comPorts.ContainsKey(portName)) { return (int)comPorts[portName].serialPort.Parity; }
            return 0;
        }
        public PROTOCOL GetProtocol(String portName)
        {
            if (comPorts.ContainsKey(portName)) { return comPorts[portName].protocolBaseType; }
            return PROTOCOL.UNDEFINED;
        }
        public void SetPD16ProtocolType(String portName, PROTOCOL protocol)
        {
            if (!comPorts.ContainsKey(portName)) { return; }

            // Values outside the PD16 family are ignored.
            if ((protocol == PROTOCOL.PD16) || (protocol == PROTOCOL.PD16_232) || (protocol == PROTOCOL.PD16_485))
            {
                comPorts[portName].protocolPD16Type = protocol;
            }
        }

        public static ComManager Instance
        {
            get
            {
                // The instance is made on first use, which also starts the transmit thread.
                if (comManager == null) { comManager = new ComManager(); }
                return comManager;
            }
        }
        private static ComManager comManager;

        /* Write to COM Port */
        public void Write( String portName , byte[] buffer , int length , int timeout , PROTOCOL protocol = PROTOCOL.UNDEFINED )
        {
            // Write only enqueues, and an unknown port drops the frame without notice. A PD16
            // protocol argument changes the variant used for decoding even when nothing is queued,
            // a length of 0 or less queues nothing, and exceptions from copying the buffer are
            // swallowed.
            if ( !comPorts.ContainsKey( portName ) ) { return; }

            lock ( portLock )
            {
                if ( ( protocol == PROTOCOL.PD16 ) || ( protocol == PROTOCOL.PD16_232 ) || ( protocol == PROTOCOL.PD16_485 ) ) { comPorts[portName].protocolPD16Type = protocol; }
                try {
                    if ( length > 0 )
                    {
                        TxQueueEntry txEntry = new TxQueueEntry( buffer , length , timeout );
                        comPorts[portName].txQueue.Enqueue( txEntry );
                    }
                }
                catch { }
            }
        }

        public void TxQueueHandler() //< handler for tx queque process with time out handling - uses stopwatch
        {
            Logger2.Debug(String.Format(StringTable.StringSlot363(),                                    
                 Thread.CurrentThread.Name,Thread.CurrentThread.ManagedThreadId));
            while (true) //< FROM THREAD LOOP
            {
                // Each pass sleeps 10 ms, so a queued frame waits about that long at most before a
                // free port sends it.
                Thread.Sleep(10);
                lock (portLock)
                {
                    foreach ( KeyValuePair<string , ComPortEntry> port in comPorts )
                    {
                        switch ( port.Value.portState )
                        {
                            case PORT_STATE.FREE: //< check if there are new messages in tx que and send them
                                // A free port sends at most one frame per pass. With no timeout
                                // the port stays FREE, and the next frame goes out on the next
                                // pass without waiting for a reply.
                                if ( port.Value.txQueue.Count > 0)
                                {
                                    port.Value.actTxData = port.Value.txQueue.Dequeue();
                                    PortWrite( port.Key , port.Value.actTxData.data , port.Value.actTxData.length);
                                    if ( maxTxLength < port.Value.actTxData.length ) { maxTxLength = port.Value.actTxData.length; }
                                    if ( port.Value.actTxData.timeout <= 0 ) { port.Value.portState = PORT_STATE.FREE; }
                                    else
                                    {
                                        txRetryCount = 0;
                                        // The port stays BUSY until DecodeRxData decodes a frame
                                        // or the retries run out.
                                        port.Value.portState = PORT_STATE.BUSY; //< set port state to busy
                                        port.Value.timeOut = port.Value.actTxData.timeout;
                                        port.Value.txTime.Restart();
                                    }
                                }
                                break;

                            case PORT_STATE.BUSY: //< check for time out condition
                                if ( port.Value.txTime.IsRunning )
                                {
                                    // Example: with a timeout of 200, an elapsed time of 210 ms
                                    // counts as a timeout and triggers a resend or frees the port.
                                    if ( port.Value.txTime.ElapsedMilliseconds > port.Value.timeOut )
                                    {
                                        Logger2.Debug (String.Format( StringTable.StringSlot364() , port.Key , port.Value.txTime.ElapsedMilliseconds , port.Value.timeOut ) );
                                        txRetryCount++;
                                        if ( txRetryCount < txRetries ) { // try to process same message once more
                                            PortWrite( port.Key , port.Value.actTxData.data , port.Value.actTxData.length);
                                            port.Value.txTime.Restart();
                                        }
                                        else { port.Value.portState = PORT_STATE.FREE; }
                                    }
                                }
                                else
                                {
                                    Logger2.Debug ( StringTable.StringSlot344() + port.Key + StringTable.StringSlot365() );
                                    port.Value.portState = PORT_STATE.FREE;
                                }
                                break;
                            case PORT_STATE.BLOCKED: break;
                        }
                    }
                }
                // TCP data is read by polling here, under portLock as the serial data, and only for
                // the most recently connected TCP client, taken once, as another thread may
                // release it.
                TalmeroTcpClient tcpClient = talmeroTcpClient;
                if (tcpClient != null)
                {
                    lock (portLock) { this.ReceiveTcp(tcpClient); }
                }
                // Mono never raises SerialPort.DataReceived, so the bytes waiting on a port that has
                // receive handlers are read here.
                List<ComPortEntry> serialPorts;
                // The list is a snapshot taken under the lock, so the reads below do not hold
                // portLock while iterating the dictionary.
                lock (portLock) { serialPorts = comPorts.Values.Where(p => (p.serialPort != null) && (p.rxHandlers.Count > 0)).ToList(); }
                foreach (ComPortEntry entry in serialPorts)
                {
                    // Where DataReceived is raised as well, both paths end in SerialDataReceived,
                    // which is Synchronized and takes portLock, so they never run at the same
                    // time. The args are null here and are not read.
                    try { if (entry.serialPort.IsOpen && (entry.serialPort.BytesToRead > 0)) { this.SerialDataReceived(entry.serialPort, null); } }
                    catch (Exception ex) { Logger2.Debug(ex.Message); }
                }
            } //< TO THREAD LOOP
        }

        /// <summary>
        /// Clears the port's receive queue, then sends on the TCP client or the serial port,
        /// choosing by whether the name parses as an IP address. writeLock keeps calls from several
        /// threads from interleaving their writes.
        /// </summary>
        public void PortWrite(String portName, Byte[] buffer, int length)
        {
            lock (writeLock)
            {
                writeInProgress = true;
                // Leftover bytes are dropped so that the reply to this frame is decoded from an
                // empty queue.
                comPorts[portName].rxQueue.Clear(); // clean up receive buffer
                if (IsIpAddress(portName)) // TCP Communication
                {
                    try
                    {
                        if (comPorts[portName].tcpClient != null)
                        {
                            if (logEnabled && (!portName.Equals(logSuppressedPort)))
                            {
                                logMsgData.LogDataFrame(portName + StringTable.StringSlot366(), buffer, length, comPorts[portName].protocolBaseType);
                            }
                            comPorts[portName].tcpClient.Write(buffer, length);
                        }
                    }
                    catch (Exception ex) { Logger2.Error(StringTable.StringSlot367() + portName + StringTable.StringSlot351() + ex.Message); }
                }
                else  // Serial Port Communication
                {
                    if (!comPorts[portName].serialPort.IsOpen)
                    {
                        // A closed serial port gets one reopen attempt per write. If it stays
                        // closed, the frame is not sent, and a BUSY port's timeout later resends
                        // it.
                        try { comPorts[portName].serialPort.Open(); } //< try to reopen port
                        catch (Exception ex) { Logger2.Error(StringTable.StringSlot368() + portName + StringTable.StringSlot351() + ex.Message); }
                    }

                    if (comPorts[portName].serialPort.IsOpen)
                    {
                        try
                        {
                            if (logEnabled && (!portName.Equals(logSuppressedPort)))
                            {
                                logMsgData.LogDataFrame(portName + StringTable.StringSlot366(), buffer, length, comPorts[portName].protocolBaseType);
                            }
                            comPorts[portName].serialPort.Write(buffer, 0, length);
                        }
                        catch (Exception ex) { Logger2.Error(StringTable.StringSlot369() + portName + StringTable.StringSlot351() + ex.Message); }
                    }
                }
                writeInProgress = false;
            }
        }

        /// <summary>
        /// Appends the bytes of one TCP receive to the port's queue and decodes once; any later
        /// frame already in the queue waits for the next call that receives data. Name() must equal
        /// the dictionary key used in ConnectPort.
        /// </summary>
        private void ReceiveTcp (TalmeroTcpClient tcpClient)
        {
            byte[] rxData; String portName = tcpClient.Name();
            if (tcpClient.Receive(out rxData))
            {
                if (comPorts.ContainsKey(portName))
                {
                    foreach (byte rxByte in rxData)
                    {
                        comPorts[portName].rxQueue.Enqueue(rxByte);
                    }
                    this.DecodeRxData(portName, comPorts[portName].rxQueue.ToArray());
                }
            }
        }

        /// <summary>
        /// Synchronized locks on the instance, so event and polling calls never overlap; portLock
        /// is still needed because other members take only that lock.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        private void SerialDataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            bool frameFound = false; byte[] rxData;
            SerialPort port = sender as SerialPort;
            string portName = port.PortName;
            lock (portLock)
            {
                if ((port.IsOpen) && (comPorts.ContainsKey(portName)))
                {
                    // Bytes left more than 100 ms after the last byte arrived are dropped as
                    // stale. Example: three bytes of an incomplete frame followed 150 ms later by
                    // a new byte lose those three.
                    if ((comPorts[portName].rxQueue.Count > 0) && (comPorts[portName].rxTime.ElapsedMilliseconds > 100)) { Logger2.Debug(StringTable.StringSlot370() + portName + StringTable.StringSlot371()); comPorts[portName].rxQueue.Clear(); }
                    while (port.IsOpen && port.BytesToRead > 0)
                    {
                        comPorts[portName].rxQueue.Enqueue((byte)port.ReadByte());
                        comPorts[portName].rxTime.Restart();
                    }
                    //< possibly multiple frames received - handle all of them, while no handler has released the port
                    do { rxData = comPorts[portName].rxQueue.ToArray(); frameFound = this.DecodeRxData(portName, rxData); } while (frameFound && comPorts.ContainsKey(portName));
                }
            }
        }

        /// <summary>
        /// Returns true when a frame was decoded. The decoder sets consumed, and those bytes are
        /// removed even when no frame was found. portName must be in comPorts, since the entry is
        /// indexed directly.
        /// </summary>
        private bool DecodeRxData(string portName, byte[] rxData) //< handles decoding of received characters
        {
            bool frameFound = false; int consumed = 0;
            MsgData msgData = new MsgData();
            if (rxData.Length > 0)
            {
                PROTOCOL protocolType;
                protocolType = comPorts[portName].protocolBaseType;
                switch (protocolType)
                {
                    case PROTOCOL.TALMERO:
                    case PROTOCOL.TALMERO_PLC:
                    case PROTOCOL.TALMERO_TCP:
                        frameFound = talmeroProtocol.RxDecode(rxData, ref msgData, ref consumed);
                        // This records the length of the whole buffer passed in, which can exceed
                        // the frame when more bytes follow it.
                        if ((frameFound) && (maxRxLength < rxData.Length)) { maxRxLength = rxData.Length; }
                        break;
                    case PROTOCOL.PD16:
                    case PROTOCOL.PD16_232:
                    case PROTOCOL.PD16_485:
                        // The PD16 decoder also gets the variant last set through ConnectPort,
                        // Write or SetPD16ProtocolType.
                        frameFound = pd16Protocol.RxDecode(rxData, ref msgData, ref consumed, comPorts[portName].protocolPD16Type);
                        break;
                    case PROTOCOL.PD32:
                        frameFound = pd32Protocol.RxDecode(rxData, ref msgData, ref consumed);
                        break;
                    case PROTOCOL.MODBUS:
                        frameFound = modbusProtocol.RxDecode(rxData, ref msgData, ref consumed);
                        break;
                    case PROTOCOL.RAW:
                        frameFound = rawProtocol.RxDecode(rxData, ref msgData, ref consumed);
                        break;
                }

                // consumed must not exceed the bytes still in the queue, since Dequeue on an empty
                // queue throws.
                for (int count = 0; count < consumed; count++) { comPorts[portName].rxQueue.Dequeue(); }
                if (frameFound)
                {
                    if (logEnabled && (!portName.Equals(logSuppressedPort)))
                    {
                        logMsgData.LogDataFrame(portName + StringTable.StringSlot372(), rxData, rxData.Length, comPorts[portName].protocolBaseType);
                    }
                    // Any decoded frame frees the port, including one that was not a reply, which
                    // ends the BUSY wait.
                    comPorts[portName].portState = PORT_STATE.FREE;
                    // Handlers run one after the other on this thread, which holds portLock, so a
                    // handler that sends or releases the port on receipt takes the lock at once;
                    // each receives the same MsgData instance.
                    foreach (Action<string, MsgData> handler in comPorts[portName].rxHandlers.ToList()) { handler?.Invoke(portName, msgData); } //< invoke all callbacks
                }
            }
            return frameFound;
        }
    }

    /// <summary>
    /// Tells whether a port name is an IP address, and which local network interface holds one.
    /// </summary>
    public static class IPInfo
    {
        /// <summary>
        /// The address when a local network interface holds it, else IPAddress.None.
        /// </summary>
        public static IPAddress DetectMatchingNetworkInterface(IPAddress address, out string interfaceName)
        {
            // Every unicast address of every interface is checked, whatever the interface's
            // operational status.
            foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
            {
                foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.Equals(address))
                    {
                        interfaceName = nic.Name;
                        return address;
                    }
                }
            }
            interfaceName = string.Empty;
            return IPAddress.None;
        }

        public static bool IsIpAddress(string portName)
        {
            return IPAddress.TryParse(portName, out IPAddress address) && (portName.Split('.').Length == 4);
        }
    }
}
