using System;
using CYBERA;

/// <summary>
/// The PD16 protocol (Profi-Drive, 16 bit).
/// </summary>
public class PD16Protocol
{
    public enum PD16
    {
        MODE_16BIT,
        MODE_32BIT_HI,
        MODE_32BIT_LO,
        MODE_MBTL01,
        MODE_FREESCALE,
        MODE_BTL_UNKNOWN
    }

    public class MBTL01Ascii
    {
        public string answer = string.Empty;
    }

    static Action<string, byte[], int, int, PROTOCOL> comWrite;

    public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
    {
        comWrite = action;
    }

    public void SendReadParaValue(string comPort, byte busAdr, PD16 mode, ushort parAdr, int timeout)
    {
        throw new NotImplementedException();
    }

    public void SendWriteParaValue(string comPort, byte busAdr, PD16 mode, ushort parAdr, uint value, int timeout = 300)
    {
        throw new NotImplementedException();
    }

    public int ParsePD16Response(string comPort, byte busAdr, out PD16Data data, Func<string, MsgData> GetRxMsg)
    {
        throw new NotImplementedException();
    }

    public void SendAsciiCmd(string comPort, byte busAdr, string cmd, string arg, int timeout)
    {
        throw new NotImplementedException();
    }

    public int RecvAsciiResponse(string comPort, out MBTL01Ascii response, Func<string, MsgData> GetRxMsg)
    {
        throw new NotImplementedException();
    }

    public void SendBtlCmd(string comPort, byte busAdr, byte cmd, byte[] data, int timeout)
    {
        throw new NotImplementedException();
    }

    public int RecvBtlResponse(string comPort, out byte state, ref string text, Func<string, MsgData> GetRxMsg)
    {
        throw new NotImplementedException();
    }

    public void SendFreescale(string comPort, string line)
    {
        throw new NotImplementedException();
    }

    public void SendFreescale(string comPort, byte[] line)
    {
        throw new NotImplementedException();
    }

    public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength, PROTOCOL variant)
    {
        throw new NotImplementedException();
    }
}

namespace CYBERA
{
    /// <summary>
    /// One PD16 parameter request or reply.
    /// </summary>
    public class PD16Data
    {
        public ushort parAdr;
        public uint parValue;
        public PD16Protocol.PD16 mode;
        public int parIdx;
        public int retryCounter;
    }
}
