using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Text;
using CYBERA;

/// <summary>
/// The Modbus RTU protocol: [address][function code][data][CRC-16/MODBUS, low byte first], all
/// 16-bit values big-endian, exceptions as [address][fc | 0x80][exception code].
/// The vendor functions are not described in the sources; their layout is defined here, once, in
/// the plainest form that carries what the callers read (stubs/devices/modbus.py speaks the same):
/// - CYBERA_PARA_PROPERTIES (100): request [parIdx u16]; reply [byte count][parIdx u16][moreFollows u8]
///   [ParameterAddress u16][dataType u8 (DType)][ctrlElement u8 (CElement)][accessRights u16][modeBits u16]
///   [defaultValue u32][minValue u32][maxValue u32][name][unit][enum count u8] and per enum entry
///   [key u16][text]; a text is [length u8][UTF-8 bytes].
/// - CYBERA_STRING_PARAMETER (101): request and reply [byte count][strMode u8: 0 read, 1 set]
///   [parameter address u16][UTF-8 text]; the reply carries the stored text.
/// - CYBERA_BTL_START (102): request without data, no reply; the device restarts into the TALMERO
///   bootloader.
/// </summary>
public class ModbusProtocol
{
    public enum MB_FC : byte
    {
        READ_HOLD_REGISTERS = 0x03,
        READ_EXCEPTION_STATUS = 0x07,
        DIAGNOSTICS_SERIAL = 0x08,
        GET_COMM_EVT_COUNT = 0x0B,
        RD_WR_MULTI_REGISTERS = 0x17,
        READ_DEVICE_ID = 0x2B,
        CYBERA_PARA_PROPERTIES = 100,
        CYBERA_STRING_PARAMETER = 101,
        CYBERA_BTL_START = 102
    }

    public enum MB_EXC : byte
    {
        ILLEGAL_FUNCTION = 1,
        ILLEGAL_DATA_ADDRESS,
        ILLEGAL_DATA_VALUE,
        SERVER_DEVICE_FAILURE,
        ACKNOWLEDGE,
        SERVER_DEVICE_BUSY,
        MEMORY_PARITY_ERROR = 8,
        GATEWAY_PATH_UNAVAILABLE = 10,
        GATEWAY_TARGET_NO_RESPONSE
    }

    /// <summary>
    /// The objects of Read Device Identification (43/14), by object id.
    /// </summary>
    public enum MB_DEVID : byte
    {
        VendorName,
        ProductCode,
        MajorMinorRevision,
        VendorUrl,
        ProductName,
        ModelName,
        UserApplicationName
    }

    const byte MEI_READ_DEVICE_ID = 0x0E;
    const byte ILLEGAL_FC = 0x7F;               // a function code no device implements

    public class FC_DATA
    {
        public int rdStartAdr;
        public int rdQuantity;
        public int wrStartAdr;
        public DType dataType;
        public byte strMode;
        public string strValue = string.Empty;
        public List<UInt16> rdValues = new List<UInt16>();
        public List<UInt16> wrValues = new List<UInt16>();
    }

    public class NameValue
    {
        public string Name { get; set; }
        public int Value { get; set; }
    }

    public static List<NameValue> baudrateList = new[] { 1200, 2400, 4800, 9600, 19200, 38400, 57600, 115200 }
        .Select(b => new NameValue { Name = b.ToString(), Value = b }).ToList();
    public static List<NameValue> parityList = new[] { Parity.None, Parity.Odd, Parity.Even }
        .Select(p => new NameValue { Name = p.ToString(), Value = (int)p }).ToList();
    /// <summary>
    /// The counters of diagnostics (08) sub-functions 11-18.
    /// </summary>
    public static SortedList<byte, string> diagCntList = new SortedList<byte, string>
    {
        { 11, "Bus Message Count" },
        { 12, "Bus Communication Error Count" },
        { 13, "Bus Exception Error Count" },
        { 14, "Server Message Count" },
        { 15, "Server No Response Count" },
        { 16, "Server NAK Count" },
        { 17, "Server Busy Count" },
        { 18, "Bus Character Overrun Count" }
    };

    static Action<string, byte[], int, int, PROTOCOL> comWrite;

    // FC03 and FC23 replies carry no register address: they belong to the last read request.
    FC_DATA lastRequest = new FC_DATA();

    public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
    {
        comWrite = action;
    }

    public void SendReadParProperties(string comPort, byte busAdr, int parIdx, int timeout)
    {
        DoSend(comPort, busAdr, timeout, (byte)MB_FC.CYBERA_PARA_PROPERTIES, (byte)(parIdx >> 8), (byte)parIdx);
    }

    public void SendReadParaValue(string comPort, byte busAdr, FC_DATA request, int timeout = 300)
    {
        lastRequest = request;
        if (request.dataType == DType.String)
            DoSend(comPort, busAdr, timeout, StringFrame(0, request.rdStartAdr, string.Empty));
        else
            DoSend(comPort, busAdr, timeout, (byte)MB_FC.READ_HOLD_REGISTERS, (byte)(request.rdStartAdr >> 8), (byte)request.rdStartAdr,
                (byte)(request.rdQuantity >> 8), (byte)request.rdQuantity);
    }

    /// <summary>
    /// Writes wrValues with FC23 and reads back rdQuantity registers from rdStartAdr in the same
    /// frame; a string goes with the string function.
    /// </summary>
    public void WriteParaValue(string comPort, byte busAdr, FC_DATA request, int timeout)
    {
        lastRequest = request;
        if (request.dataType == DType.String)
        {
            DoSend(comPort, busAdr, timeout, StringFrame(request.strMode, request.wrStartAdr, request.strValue));
            return;
        }
        List<byte> pdu = new List<byte> { (byte)MB_FC.RD_WR_MULTI_REGISTERS, (byte)(request.rdStartAdr >> 8), (byte)request.rdStartAdr,
            (byte)(request.rdQuantity >> 8), (byte)request.rdQuantity, (byte)(request.wrStartAdr >> 8), (byte)request.wrStartAdr,
            (byte)(request.wrValues.Count >> 8), (byte)request.wrValues.Count, (byte)(request.wrValues.Count * 2) };
        request.wrValues.ForEach(v => pdu.AddRange(new[] { (byte)(v >> 8), (byte)v }));
        DoSend(comPort, busAdr, timeout, pdu.ToArray());
    }

    /// <summary>
    /// Read Device Identification (43/14) from object 0; idCode 1 = basic, 2 = regular.
    /// </summary>
    public void SendReadDeviceInfo(string comPort, byte busAdr, byte idCode, int timeout)
    {
        DoSend(comPort, busAdr, timeout, (byte)MB_FC.READ_DEVICE_ID, MEI_READ_DEVICE_ID, idCode, 0);
    }

    public void SendBtlStart(string comPort, byte busAdr)
    {
        DoSend(comPort, busAdr, 0, (byte)MB_FC.CYBERA_BTL_START);
    }

    /// <summary>
    /// Diagnostics (08): subFct 10 clears the counters, 11-18 return one of them.
    /// </summary>
    public void Diagnostics(string comPort, byte busAdr, byte subFct, ushort data = 0)
    {
        DoSend(comPort, busAdr, 300, (byte)MB_FC.DIAGNOSTICS_SERIAL, 0, subFct, (byte)(data >> 8), (byte)data);
    }

    public void GetCommCount(string comPort, byte busAdr)
    {
        DoSend(comPort, busAdr, 300, (byte)MB_FC.GET_COMM_EVT_COUNT);
    }

    public void ReadExcStatus(string comPort, byte busAdr)
    {
        DoSend(comPort, busAdr, 300, (byte)MB_FC.READ_EXCEPTION_STATUS);
    }

    /// <summary>
    /// Sends a function code no device implements, which the device answers with exception 01.
    /// </summary>
    public void IllegalFunction(string comPort, byte busAdr)
    {
        DoSend(comPort, busAdr, 300, ILLEGAL_FC);
    }

    /// <summary>
    /// Takes the received frames until one comes from busAdr. Returns 1 for a reply, -1 for an
    /// exception (exc, excDesc) and 0 when none is waiting.
    /// </summary>
    public int ParseModBusFrame(string comPort, byte busAdr, out ModbusData data, Func<string, MsgData> GetRxMsg)
    {
        data = new ModbusData();
        MsgData msg;
        while ((msg = GetRxMsg(comPort)) != null)
        {
            if ((msg.protocolType != PROTOCOL.MODBUS) || (msg.modbus.busAdr != busAdr))
                continue;
            byte[] d = msg.modbus.data;
            int p = 1;
            data.fc = (MB_FC)(d[0] & 0x7F);
            if ((d[0] & 0x80) != 0)
            {
                data.exc = d[1];
                data.excDesc = string.Format("{0} exception {1}: {2}", data.fc, data.exc, (MB_EXC)data.exc);
                return -1;
            }
            switch (data.fc)
            {
                case MB_FC.READ_HOLD_REGISTERS:
                case MB_FC.RD_WR_MULTI_REGISTERS:
                    data.fcData = new FC_DATA { rdStartAdr = lastRequest.rdStartAdr, rdQuantity = d[1] / 2, dataType = lastRequest.dataType };
                    for (p = 2; p + 1 < d.Length; p += 2)
                        data.fcData.rdValues.Add((UInt16)((d[p] << 8) | d[p + 1]));
                    break;
                case MB_FC.READ_EXCEPTION_STATUS:
                    data.fc07 = d[1];
                    break;
                case MB_FC.DIAGNOSTICS_SERIAL:
                    data.fc08.subFct = (ushort)Get(d, ref p, 2);
                    data.fc08.data = (ushort)Get(d, ref p, 2);
                    break;
                case MB_FC.GET_COMM_EVT_COUNT:
                    p = 3;
                    data.fc11.eventCount = (ushort)Get(d, ref p, 2);
                    break;
                case MB_FC.READ_DEVICE_ID:
                    data.devInfo = new Dictionary<byte, string>();
                    p = 7;
                    for (int i = 0; i < d[6]; i++)
                    {
                        byte id = d[p++];
                        data.devInfo[id] = GetText(d, ref p);
                    }
                    break;
                case MB_FC.CYBERA_PARA_PROPERTIES:
                    p = 2;
                    MbusParSet par = new MbusParSet();
                    data.fc100 = new ModbusData.FC100 { mbusParSet = par };
                    par.parIdx = data.fc100.parIdx = (int)Get(d, ref p, 2);
                    data.fc100.moreFollows = Get(d, ref p, 1) != 0;
                    par.ParameterAddress = (int)Get(d, ref p, 2);
                    par.dataType = (DType)Get(d, ref p, 1);
                    par.ctrlElement = (CElement)Get(d, ref p, 1);
                    par.accessRights = Get(d, ref p, 2);
                    par.modeBits = Get(d, ref p, 2);
                    par.defaultValue = Get(d, ref p, 4);
                    par.minValue = Get(d, ref p, 4);
                    par.maxValue = Get(d, ref p, 4);
                    par.name = GetText(d, ref p);
                    par.unit = GetText(d, ref p);
                    for (int i = (int)Get(d, ref p, 1); i > 0; i--)
                    {
                        par.enumKey.Add((int)Get(d, ref p, 2));
                        par.enumValue.Add(GetText(d, ref p));
                    }
                    break;
                case MB_FC.CYBERA_STRING_PARAMETER:
                    p = 3;
                    data.fcData = new FC_DATA { strMode = d[2], rdStartAdr = (int)Get(d, ref p, 2), rdQuantity = 1, dataType = DType.String };
                    data.fcData.strValue = Encoding.UTF8.GetString(d, p, d.Length - p);
                    break;
            }
            return 1;
        }
        return 0;
    }

    /// <summary>
    /// The identification objects as "key=value" entries joined by ';', as the bootloader reads a
    /// device info; the product code names the device.
    /// </summary>
    public string DeviceId2KvpHeader(ModbusData data)
    {
        if (data.devInfo == null)
            return string.Empty;
        return string.Join(";", data.devInfo.Select(o => ((o.Key == (byte)MB_DEVID.ProductCode) ? Localization.StringTable.StringSlot2058() : ((MB_DEVID)o.Key).ToString()) + "=" + o.Value));
    }

    /// <summary>
    /// Finds the first frame with a valid CRC; its length follows from the function code and, where
    /// the frame has one, the byte count. Bytes before it are consumed with it; without a frame
    /// nothing is consumed. msgData.modbus.data holds function code and data, without CRC.
    /// </summary>
    public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength)
    {
        decodedLength = 0;
        for (int s = 0; s + 4 <= inData.Length; s++)
        {
            int len = FrameLength(inData, s);
            if ((len < 4) || (s + len > inData.Length) || (Crc16(inData, s, len - 2) != (inData[s + len - 2] | (inData[s + len - 1] << 8))))
                continue;
            msgData.protocolType = PROTOCOL.MODBUS;
            msgData.modbus.busAdr = inData[s];
            msgData.modbus.length = (ushort)(len - 3);
            msgData.modbus.data = new byte[len - 3];
            Buffer.BlockCopy(inData, s + 1, msgData.modbus.data, 0, len - 3);
            decodedLength = s + len;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The length of the frame at s including address and CRC, as far as the bytes at hand tell
    /// it (more than are at hand while it is incomplete); 0 for an unknown function code.
    /// </summary>
    static int FrameLength(byte[] b, int s)
    {
        if ((b[s + 1] & 0x80) != 0)
            return 5;
        switch ((MB_FC)b[s + 1])
        {
            case MB_FC.READ_EXCEPTION_STATUS:
                return 5;
            case MB_FC.DIAGNOSTICS_SERIAL:
            case MB_FC.GET_COMM_EVT_COUNT:
                return 8;
            case MB_FC.READ_HOLD_REGISTERS:
            case MB_FC.RD_WR_MULTI_REGISTERS:
            case MB_FC.CYBERA_PARA_PROPERTIES:
            case MB_FC.CYBERA_STRING_PARAMETER:
                return 5 + b[s + 2];
            case MB_FC.READ_DEVICE_ID:
                // [adr][2B][0E][code][conformity][more][next][count], then per object [id][len][value]
                int n = s + 8;
                if (n > b.Length)
                    return n - s + 2;
                for (int i = 0; i < b[s + 7]; i++)
                {
                    if (n + 2 > b.Length)
                        return n - s + 4;
                    n += 2 + b[n + 1];
                }
                return n - s + 2;
            default:
                return 0;
        }
    }

    static uint Get(byte[] d, ref int p, int size)
    {
        uint v = 0;
        for (int i = 0; i < size; i++)
            v = (v << 8) | d[p++];
        return v;
    }

    static string GetText(byte[] d, ref int p)
    {
        int len = d[p++];
        p += len;
        return Encoding.UTF8.GetString(d, p - len, len);
    }

    static byte[] StringFrame(byte strMode, int parAdr, string text)
    {
        byte[] t = Encoding.UTF8.GetBytes(text);
        return new byte[] { (byte)MB_FC.CYBERA_STRING_PARAMETER, (byte)(3 + t.Length), strMode, (byte)(parAdr >> 8), (byte)parAdr }.Concat(t).ToArray();
    }

    /// <summary>
    /// CRC-16/MODBUS: polynomial 0xA001 (reflected 0x8005), start 0xFFFF.
    /// </summary>
    public static ushort Crc16(byte[] buf, int offset, int count)
    {
        ushort crc = 0xFFFF;
        for (int i = offset; i < offset + count; i++)
        {
            crc ^= buf[i];
            for (int bit = 0; bit < 8; bit++)
                crc = (ushort)(((crc & 1) != 0) ? ((crc >> 1) ^ 0xA001) : (crc >> 1));
        }
        return crc;
    }

    void DoSend(string comPort, byte busAdr, int timeout, params byte[] pdu)
    {
        byte[] buf = new byte[pdu.Length + 3];
        buf[0] = busAdr;
        Buffer.BlockCopy(pdu, 0, buf, 1, pdu.Length);
        ushort crc = Crc16(buf, 0, pdu.Length + 1);
        buf[pdu.Length + 1] = (byte)crc;
        buf[pdu.Length + 2] = (byte)(crc >> 8);
        comWrite(comPort, buf, buf.Length, timeout, PROTOCOL.MODBUS);
    }
}

namespace CYBERA
{
    /// <summary>
    /// One decoded Modbus reply.
    /// </summary>
    public class ModbusData
    {
        public class FC08 { public ushort subFct; public ushort data; }
        public class FC11 { public ushort eventCount; }
        public class FC100 { public int parIdx; public bool moreFollows; public MbusParSet mbusParSet; }

        public ModbusProtocol.MB_FC fc;
        public byte exc;
        public string excDesc = string.Empty;
        public ModbusProtocol.FC_DATA fcData;
        public byte fc07;
        public FC08 fc08 = new FC08();
        public FC11 fc11 = new FC11();
        public FC100 fc100;
        public Dictionary<byte, string> devInfo;
    }

    public class UpdateEvt
    {
        public Parameter par;
    }
}
