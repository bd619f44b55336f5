using System;
using System.Collections.Generic;
using CYBERA;

/// <summary>
/// The Modbus RTU protocol.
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
        CYBERA_STRING_PARAMETER = 101
    }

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

    public static List<NameValue> baudrateList = new List<NameValue>();
    public static List<NameValue> parityList = new List<NameValue>();
    public static SortedList<byte, string> diagCntList = new SortedList<byte, string>();

    static Action<string, byte[], int, int, PROTOCOL> comWrite;

    public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
    {
        comWrite = action;
    }

    public void SendReadParProperties(string comPort, byte busAdr, int parIdx, int timeout) { throw new NotImplementedException(); }
    public void SendReadParaValue(string comPort, byte busAdr, FC_DATA request, int timeout = 300) { throw new NotImplementedException(); }
    public void WriteParaValue(string comPort, byte busAdr, FC_DATA request, int timeout) { throw new NotImplementedException(); }
    public void SendReadDeviceInfo(string comPort, byte busAdr, byte idCode, int timeout) { throw new NotImplementedException(); }
    public void SendBtlStart(string comPort, byte busAdr) { throw new NotImplementedException(); }
    public void Diagnostics(string comPort, byte busAdr, byte subFct, ushort data = 0) { throw new NotImplementedException(); }
    public void GetCommCount(string comPort, byte busAdr) { throw new NotImplementedException(); }
    public void ReadExcStatus(string comPort, byte busAdr) { throw new NotImplementedException(); }
    public void IllegalFunction(string comPort, byte busAdr) { throw new NotImplementedException(); }
    public int ParseModBusFrame(string comPort, byte busAdr, out ModbusData data, Func<string, MsgData> GetRxMsg) { throw new NotImplementedException(); }
    public string DeviceId2KvpHeader(ModbusData data) { throw new NotImplementedException(); }
    public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength) { throw new NotImplementedException(); }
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
