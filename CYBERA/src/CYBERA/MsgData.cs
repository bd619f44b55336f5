using App;
using System;

namespace CYBERA
{
    /// <summary>
    /// One received frame, decoded by the protocol of its port; the part of that protocol holds it.
    /// </summary>
    public class MsgData
    {
        public class TALMERO_FRAME
        {
            public byte dst;
            public byte src;
            public byte ftype;
            public ushort frameLength;
            public ushort payloadLength;
            public byte[] payload = new byte[TalmeroProtocol.FRAME_BUFFER_SIZE];
        }

        public class PD32_FRAME
        {
            public byte service;
            public byte busAdr;
            public ushort length;
            public byte[] data = new byte[0];
        }

        /// <summary>
        /// A frame of a protocol whose decoder keeps the frame bytes: PD16, MODBUS and RAW.
        /// </summary>
        public class DATA_FRAME
        {
            public byte busAdr;
            public ushort length;
            public byte[] data = new byte[0];
        }

        public PROTOCOL protocolType;
        public TALMERO_FRAME talmero = new TALMERO_FRAME();
        public PD32_FRAME pd32 = new PD32_FRAME();
        public DATA_FRAME pd16 = new DATA_FRAME();
        public DATA_FRAME modbus = new DATA_FRAME();
        public DATA_FRAME raw = new DATA_FRAME();

        public void LogDataFrame(string prefix, byte[] buf, int len, PROTOCOL p)
        {
            Logger2.Info(prefix + p + ": " + BitConverter.ToString(buf, 0, Math.Min(len, buf.Length)));
        }
    }
}
