/*
 * Passes bytes through without framing. RxDecode copies each received chunk whole into a MsgData,
 * ReceiveAsciiCmd scans such messages for a newline-terminated ASCII reply, and Write sends bytes
 * through a delegate held in a static field. SetComWriteHandler must run before Write, and because
 * the handler is static, every instance shares it.
 */
using App;
using Localization;
using System;
using System.Text;

namespace CYBERA
{
    public class RawProtocol
    {
        public const string PROTOCOL_V_DESC = "RAW";

        const int ADR_ASCII = -1;
        const int TIMEOUT_READ = 300;
        static Action<string, byte[], int, int, PROTOCOL> COM_WRITE;

        public RawProtocol()
        {
        }

        // assign a method to the com write handler
        public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
        {
            Logger2.Debug(StringTable.dv());

            COM_WRITE = action;
        }

        public bool ReceiveAsciiCmd(string comPort, out byte adr, out string reply, Func<MsgData> GetRxMsg)
        {
            adr = 0;
            reply = StringTable.I();
            MsgData msgData;
            while ((msgData = GetRxMsg()) != null)
            {
                // Messages of 4 bytes or fewer, or not ending in a newline, are dropped, and
                // polling continues until GetRxMsg returns null. Example: ">12:OK\n" trims to
                // "12:OK", giving adr 12 and reply "OK".
                if (msgData.raw.length > 4 && msgData.raw.data[msgData.raw.data.Length - 1] == 0x0a)
                {
                    string[] reciever = Encoding.ASCII.GetString(msgData.raw.data).Trim('>', '\n').Split(':');
                    adr = Convert.ToByte(reciever[0]);
                    reply = reciever[1];
                    return true;
                }
            }

            return false;
        }

        public void Write(string comPort, byte[] data, int timeout = TIMEOUT_READ)
        {
            COM_WRITE(comPort, data, data.Length, timeout, PROTOCOL.RAW);
        }

        public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength)
        {
            bool done = false;
            decodedLength = 0;

            if (inData.Length > 0)
            {
                msgData.raw.data = new byte[inData.Length];
                Buffer.BlockCopy(inData, 0, msgData.raw.data, 0, inData.Length);
                // The whole input counts as decoded. An empty array returns false with
                // decodedLength 0 and leaves msgData unchanged.
                decodedLength = inData.Length;
                msgData.protocolType = PROTOCOL.RAW;
                msgData.raw.length = (ushort)msgData.raw.data.Length;
                done = true;
            }
            return done;
        }
    }
}
