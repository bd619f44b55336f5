using System;
using System.Collections.Generic;
using System.Text;
using CYBERA;

/// <summary>
/// The PD16 protocol (Profi-Drive, 16 bit).
/// The sources hold no description of the PD16 wire format, so it is defined here, once, in the
/// plainest form that carries what the callers pass; the device stand-in stubs/devices/pd16.py
/// speaks the same:
/// - Parameter frame, 8 bytes each way: STX (0x02), bus address, function, parameter address
///   (high, low byte), 16-bit value (high, low byte), checksum. The function of a request is 'R'
///   (read, value 0) or 'W' (write); a reply has ACK (0x06) with the value read or stored, or NACK
///   (0x15) when the device refuses the address. The checksum makes the bytes from the bus address
///   to the checksum sum up to 0 (modulo 256).
/// - One frame carries one 16-bit word: a 32-bit value goes as its high word to the parameter
///   address (MODE_32BIT_HI) and its low word to the address + 1 (MODE_32BIT_LO). Replies carry no
///   mode, so each instance keeps the mode of the last request per address.
/// - Bootloader command: STX, bus address, 'B', command, data length (high, low byte), data,
///   checksum (the same rule).
/// - ASCII command: the text line "address:command argument\n". Freescale S-record: the line and
///   "\n".
/// - Text reply (ASCII and bootloader): the line "address:text\n"; a bootloader reply's text is
///   "state text", its state a decimal number.
/// - MBTL01 bootloader (Form_Bootloader, device ids of the MBTL table): ASCII and bootloader
///   commands go to address 1, ASCII ones also to 0 (every device). ASCII: StringSlot111 with
///   StringSlot112 or StringSlot113 is answered with the name or the version text; StringSlot392
///   with StringSlot2385 restarts the device into its bootloader; StringSlot392 with StringSlot995
///   (after it) and StringSlot2367 (back at 9600) get no answer read. Bootloader commands: 1 ping (no
///   data; the text up to a '(' is the bootloader's info), 2 device check (the firmware file's
///   device name), 3 erase (no data), 4 write (the block number, 4 bytes little-endian, then the
///   block: the file's Intel-HEX records as bytes), 5 complete (the block count, 4 bytes
///   little-endian). Their reply's state is the command; the text of 2 to 5 holds StringSlot444 when
///   done, else "Error: code" with a TalmeroProtocol.BTL_* code as its second word.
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

    public const byte STX = 0x02;
    public const byte READ = (byte)'R';
    public const byte WRITE = (byte)'W';
    public const byte BTL_CMD = (byte)'B';
    public const byte ACK = 0x06;
    public const byte NACK = 0x15;
    public const int FRAME_LENGTH = 8;

    static Action<string, byte[], int, int, PROTOCOL> comWrite;

    private Dictionary<ushort, PD16> pendingModes = new Dictionary<ushort, PD16>();

    public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
    {
        comWrite = action;
    }

    public void SendReadParaValue(string comPort, byte busAdr, PD16 mode, ushort parAdr, int timeout)
    {
        SendParameter(comPort, busAdr, READ, mode, parAdr, 0, timeout);
    }

    public void SendWriteParaValue(string comPort, byte busAdr, PD16 mode, ushort parAdr, uint value, int timeout = 300)
    {
        SendParameter(comPort, busAdr, WRITE, mode, parAdr, value, timeout);
    }

    /// <summary>
    /// Takes the next parameter reply of busAdr from the queue: 1 for ACK, -1 for NACK, 0 when none
    /// is waiting. Other messages are dropped.
    /// </summary>
    public int ParsePD16Response(string comPort, byte busAdr, out PD16Data data, Func<string, MsgData> GetRxMsg)
    {
        data = new PD16Data();
        MsgData msg;
        // A handler may answer an empty queue with an empty message instead of null.
        while (((msg = GetRxMsg(comPort)) != null) && (msg.protocolType != PROTOCOL.UNDEFINED))
        {
            if ((msg.protocolType != PROTOCOL.PD16_ASCII) && (msg.pd16.length == FRAME_LENGTH) && (msg.pd16.busAdr == busAdr))
            {
                data.parAdr = (ushort)((msg.pd16.data[3] << 8) | msg.pd16.data[4]);
                data.parValue = (uint)((msg.pd16.data[5] << 8) | msg.pd16.data[6]);
                data.mode = pendingModes.ContainsKey(data.parAdr) ? pendingModes[data.parAdr] : PD16.MODE_16BIT;
                return (msg.pd16.data[2] == ACK) ? 1 : -1;
            }
        }
        return 0;
    }

    public void SendAsciiCmd(string comPort, byte busAdr, string cmd, string arg, int timeout)
    {
        byte[] line = Encoding.ASCII.GetBytes(busAdr + ":" + cmd + " " + arg + "\n");
        comWrite(comPort, line, line.Length, timeout, PROTOCOL.PD16_ASCII);
    }

    public int RecvAsciiResponse(string comPort, out MBTL01Ascii response, Func<string, MsgData> GetRxMsg)
    {
        response = new MBTL01Ascii();
        MsgData msg;
        while ((msg = GetRxMsg(comPort)) != null)
        {
            if (msg.protocolType == PROTOCOL.PD16_ASCII)
            {
                response.answer = Encoding.ASCII.GetString(msg.pd16.data);
                return 1;
            }
        }
        return 0;
    }

    public void SendBtlCmd(string comPort, byte busAdr, byte cmd, byte[] data, int timeout)
    {
        byte[] payload = new byte[3 + data.Length];
        payload[0] = cmd;
        payload[1] = (byte)(data.Length >> 8);
        payload[2] = (byte)data.Length;
        Array.Copy(data, 0, payload, 3, data.Length);
        Send(comPort, busAdr, BTL_CMD, payload, timeout, PROTOCOL.PD16_BTL);
    }

    /// <summary>
    /// Takes the next text reply from the queue and splits it into its state and the text after it.
    /// </summary>
    public int RecvBtlResponse(string comPort, out byte state, ref string text, Func<string, MsgData> GetRxMsg)
    {
        state = 0;
        MsgData msg;
        while ((msg = GetRxMsg(comPort)) != null)
        {
            if (msg.protocolType == PROTOCOL.PD16_ASCII)
            {
                string[] reply = Encoding.ASCII.GetString(msg.pd16.data).Split(new char[] { ' ' }, 2);
                byte.TryParse(reply[0], out state);
                text = (reply.Length > 1) ? reply[1] : string.Empty;
                return 1;
            }
        }
        return 0;
    }

    public void SendFreescale(string comPort, string line)
    {
        SendFreescale(comPort, Encoding.ASCII.GetBytes(line));
    }

    public void SendFreescale(string comPort, byte[] line)
    {
        byte[] buf = new byte[line.Length + 1];
        Array.Copy(line, buf, line.Length);
        buf[line.Length] = (byte)'\n';
        comWrite(comPort, buf, buf.Length, 300, PROTOCOL.PD16_FREESCALE);
    }

    /// <summary>
    /// Cuts the first parameter reply or text reply out of inData. Bytes before it that belong to
    /// neither (a wrong checksum, a request, other protocols) count as consumed; an unfinished
    /// reply is kept until more bytes arrive.
    /// </summary>
    public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength, PROTOCOL variant)
    {
        int pos = 0;
        while (pos < inData.Length)
        {
            if (inData[pos] == STX)
            {
                if (inData.Length - pos < FRAME_LENGTH)
                {
                    break;
                }
                if (((inData[pos + 2] == ACK) || (inData[pos + 2] == NACK)) && (Checksum(inData, pos + 1, FRAME_LENGTH - 1) == 0))
                {
                    msgData.pd16.data = new byte[FRAME_LENGTH];
                    Array.Copy(inData, pos, msgData.pd16.data, 0, FRAME_LENGTH);
                    msgData.pd16.length = FRAME_LENGTH;
                    msgData.pd16.busAdr = inData[pos + 1];
                    msgData.protocolType = variant;
                    decodedLength = pos + FRAME_LENGTH;
                    return true;
                }
            }
            else
            {
                int colon = pos;
                while ((colon < inData.Length) && (colon - pos < 4) && (inData[colon] >= '0') && (inData[colon] <= '9'))
                {
                    colon++;
                }
                if ((colon == inData.Length) && (colon > pos))
                {
                    break;
                }
                if ((colon > pos) && (colon - pos < 4) && (inData[colon] == ':'))
                {
                    int end = Array.IndexOf(inData, (byte)'\n', colon);
                    if (end < 0)
                    {
                        break;
                    }
                    msgData.pd16.data = new byte[end - colon - 1];
                    Array.Copy(inData, colon + 1, msgData.pd16.data, 0, msgData.pd16.data.Length);
                    msgData.pd16.length = (ushort)msgData.pd16.data.Length;
                    msgData.pd16.busAdr = (byte)int.Parse(Encoding.ASCII.GetString(inData, pos, colon - pos));
                    msgData.protocolType = PROTOCOL.PD16_ASCII;
                    decodedLength = end + 1;
                    return true;
                }
            }
            pos++;
        }
        decodedLength = pos;
        return false;
    }

    /// <summary>
    /// A 32-bit value is sent as two words: HI sends value >> 16 to parAdr, LO sends the low word
    /// to parAdr + 1.
    /// </summary>
    private void SendParameter(string comPort, byte busAdr, byte function, PD16 mode, ushort parAdr, uint value, int timeout)
    {
        ushort adr = (mode == PD16.MODE_32BIT_LO) ? (ushort)(parAdr + 1) : parAdr;
        uint word = (mode == PD16.MODE_32BIT_HI) ? (value >> 16) : (value & 0xFFFF);
        pendingModes[adr] = mode;
        Send(comPort, busAdr, function, new byte[] { (byte)(adr >> 8), (byte)adr, (byte)(word >> 8), (byte)word }, timeout, PROTOCOL.PD16);
    }

    private void Send(string comPort, byte busAdr, byte function, byte[] payload, int timeout, PROTOCOL protocol)
    {
        byte[] buf = new byte[payload.Length + 4];
        buf[0] = STX;
        buf[1] = busAdr;
        buf[2] = function;
        Array.Copy(payload, 0, buf, 3, payload.Length);
        buf[buf.Length - 1] = (byte)(0 - Checksum(buf, 1, buf.Length - 2));
        comWrite(comPort, buf, buf.Length, timeout, protocol);
    }

    private static byte Checksum(byte[] buf, int start, int count)
    {
        byte sum = 0;
        for (int i = start; i < start + count; i++)
        {
            sum += buf[i];
        }
        return sum;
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
