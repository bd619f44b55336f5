/*
 * Builds and parses host-side frames for a serial bus protocol. Each Send method fills a buffer
 * with destination, source, frame type and payload. TalmeroComWrite adds a CRC, escapes control
 * bytes and passes the frame to the static comWrite delegate. RxDecode turns received bytes into a
 * checked MsgData. The matching Recv or Read method then drains a caller-supplied GetRxMsg source,
 * skipping frames from other senders or of other types, and returns RX_OK, RX_ERROR or RX_NULL.
 * Failures go into bt, which every send resets. Instance fields carry state between calls:
 * device-info fragments, refresh requests and the device protocol version.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows.Forms;
using App;
using Localization;
using static CYBERA.Global;

namespace CYBERA
{
    public partial class TalmeroProtocol
    {
        /// <summary>
        /// Name, major and minor version of the protocol this host speaks; ExchangeProtocolVersion
        /// sends the major and minor bytes as its payload.
        /// </summary>
        public const string PROTOCOL_V_DESC = "TALMERO";
        public const byte PROTOCOL_V_MAJ = 3;
        public const byte PROTOCOL_V_MIN = 1;
        /// <summary>
        /// PROTOCOL_VERSION follows major * 100 + minor, so 3 and 1 give 301. Device versions given
        /// to SendReadParaProperties are compared against PROTOCOL_V_0300 in the same form; from
        /// 300 on, property replies carry default values.
        /// </summary>
        public const int PROTOCOL_VERSION = 301;
        public const int PROTOCOL_V_0200 = 200;
        public const int PROTOCOL_V_0300 = 300;

        /// <summary>
        /// CYC_ID_11 takes the value 11 by following CYC_ID_10.
        /// </summary>
        public enum CYC_ID
        {
            CYC_ID_10 = 10,
            CYC_ID_11,
            CYC_ID_20 = 20
        }

        /// <summary>
        /// Reserved framing bytes. SOF opens and EOF closes a frame, and DBE precedes any SOF, EOF
        /// or DBE byte inside it so the receiver takes that byte literally. EOS ends text fields
        /// such as parameter names, trigger settings and relay channels. NSC as the last payload
        /// byte of a device-info reply marks that more parts follow. EOS and NSC are not escaped on
        /// send.
        /// </summary>
        public class FrameControl
        {
            public const byte SOF = 0xF0;
            public const byte EOF = 0xF1;
            public const byte DBE = 0xF2;
            public const byte EOS = 0xF3;
            public const byte NSC = 0xF4;
        }

        /// <summary>
        /// Frame-type byte, the third byte of every frame. The receive methods expect a reply to
        /// carry the same type as its request. A device reports failure with ERROR, whose first
        /// payload byte is an ERROR code.
        /// </summary>
        public class FTYPE
        {
            public const byte ADDRESS_PING = 0x00;
            public const byte R_PROTOCOL_VERSION = 0x01;
            public const byte R_DEVICE_INFO = 0x02;
            public const byte R_PARA_COUNT = 0x03;
            public const byte R_ENUM_COUNT = 0x04;
            public const byte R_PARA_STR_MAX_LENGTH = 0x06;
            public const byte R_ENUM_STRINGS = 0x07;
            public const byte X_PROTOCOL_VERSION = 0x08;
            public const byte R_PARA_PROP_GROUP = 0x11;
            public const byte R_PARA_VAL = 0x20;
            public const byte W_PARA_VAL = 0x21;
            public const byte R_CYCLIC_PGROUP_IDX = 0x32;
            public const byte REFRESH_REQUEST = 0x33;
            public const byte FTYPE_REC_CFG = 0x40;
            public const byte FTYPE_REC_DATA = 0x41;
            public const byte FTYPE_FIELDBUS = 0x50;
            public const byte ERROR = 0x90;
            public const byte AT_MODE = 0xa0;
            public const byte CONTROL_SIGNALS = 0xa1;
            public const byte TRIGGER_MEASUREMENT = 0xa2;
            public const byte SWITCH_RELAY = 0xa3;
            public const byte BTL_START = 0xe0;
            public const byte BTL_PING = 0xe1;
            public const byte BTL_VERSION = 0xe2;
            public const byte BTL_DEVICE_NAME = 0xe3;
            public const byte BTL_FLASH_ERASE = 0xe4;
            public const byte BTL_FLASH_WRITE = 0xe5;
            public const byte BTL_FLASH_COMPLETE = 0xe6;
            public const byte BTL_FLASH_ERASE_STEP = 0xe7;
            public const byte MODBUS_PROT_ID = 0xfc;
            public const byte PD16_PROT_ID = 0xfd;
            public const byte PD32_PROT_ID = 0xfe;
            public const byte UNDEFINED = 0xff;
        }

        /// <summary>
        /// Codes read from the first payload byte of an ERROR frame. LENGTH_INVALID is also set
        /// locally by RxLengthError when a reply is too short for the layout it declares.
        /// </summary>
        public enum ERROR
        {
            NO_ERROR = 0,
            FTYPE_INVALID = 1,
            LENGTH_INVALID = 2,
            PARA_INDEX_INVALID = 3,
            PARA_ADDR_INVALID = 4,
            WRITE_DENIED = 5,
            DATA_TYPE_INVALID = 6,
            VALUE_TOO_LOW = 7,
            VALUE_TOO_HIGH = 8,
            VALUE_INVALID = 9,
            ENUM_INDEX_INVALID = 10,
            ENUM_STRING_INVALID = 11,
            UNKNOWN_ERROR = 0xff
        }

        /// <summary>
        /// Display text for each ERROR code, keyed by its byte value and read by GetErrorDesc.
        /// </summary>
        private static readonly ReadOnlyDictionary<byte, string> Err2String = new ReadOnlyDictionary<byte, string>(new Dictionary<byte, string>
        {
            {(byte) ERROR.NO_ERROR, "No error"},
            {(byte) ERROR.FTYPE_INVALID, "Wrong protocol version"},
            {(byte) ERROR.LENGTH_INVALID, "Invalid telegram length"},
            {(byte) ERROR.PARA_INDEX_INVALID, "Parameter index invalid"},
            {(byte) ERROR.PARA_ADDR_INVALID, "Parameter address invalid"},
            {(byte) ERROR.WRITE_DENIED, "No write access"},
            {(byte) ERROR.DATA_TYPE_INVALID, "Data-type invalid"},
            {(byte) ERROR.VALUE_TOO_LOW, "Value too low"},
            {(byte) ERROR.VALUE_TOO_HIGH, "Value too high"},
            {(byte) ERROR.VALUE_INVALID, "Value invalid"},
            {(byte) ERROR.ENUM_INDEX_INVALID, "Index of enumerator invalid "},
            {(byte) ERROR.ENUM_STRING_INVALID, "Enumerator string invalid"},
            {(byte) ERROR.UNKNOWN_ERROR, "Unknown error"}
        }
        );

        /// <summary>
        /// Mode byte of a device-info request, echoed as payload byte 0 of the reply;
        /// ReadDeviceInfo treats any other echoed value as an error.
        /// </summary>
        public class DEVICE_INFO_MODE
        {
            public const byte DEVICE_INFO_MODE_ONLY_NAME = 0x00;
            public const byte DEVICE_INFO_MODE_KEY_VALUE = 0x02;
        }

        /// <summary>
        /// Bit masks for the state byte that ReadDeviceInfo returns as deviceState; several can be
        /// set in one byte.
        /// </summary>
        public class DEVICE_INFO_STATUS
        {
            public const int BTL_STATE_SW_RESET = 0x01;
            public const int BTL_STATE_NVM_MARK = 0x02;
            public const int BTL_STATE_APPL_ADR = 0x04;
            public const int SUPPORT_DATAREC_MSK = 0x08;
            public const int BTL_STATE_ERROR = 0x80;
        }

        /// <summary>
        /// Codes with no entry in Err2String, for example 12, give an empty string instead of
        /// throwing.
        /// </summary>
        public string GetErrorDesc(byte err)
        {
            if (Err2String.ContainsKey(err))
                return Err2String[err];

            return "";
        }

        /* communication interface  */
        public const int BAUDRATE = 250000;
        public const int BAUDRATE_PLC = 115200;

        /// <summary>
        /// Millisecond timeouts handed to comWrite together with each frame. Most requests use
        /// REPLY_TIMEOUT_MS. BROADCAST_TIMEOUT (-1) goes with the broadcast AT-mode frame. The
        /// longer BTL values are meant for the bootloader erase and write steps.
        /// </summary>
        public const int REPLY_TIMEOUT_MS = 500;
        public const int TIMEOUT_RETRIES = 3;
        public const int BROADCAST_TIMEOUT = -1;
        public const int BUS_RESPONSE_TIMEOUT = REPLY_TIMEOUT_MS;
        public const int BTL_REPLY_TIMEOUT_MS = 200;
        public const int BTL_ERASE_REPLY_TIMEOUT_MS = 20000;
        public const int BTL_WRITE_REPLY_TIMEOUT_MS = 5000;
        public const int BTL_ERASE_TICK = 1000;

        /* protocol parameters */
        const int TXBUF_SIZE = 2000;
        /// <summary>
        /// RXBUF_SIZE sizes most transmit buffers here. FRAME_BUFFER_SIZE sizes the escaped frame
        /// built by TalmeroComWrite and the bootloader write buffers.
        /// </summary>
        const int RXBUF_SIZE = 1000;
        public const UInt32 FRAME_BUFFER_SIZE = 3000;
        const int XOFF_COUNT = 7;
        const int XON_COUNT = 3;
        /// <summary>
        /// MAX_STRING serves as a 2-byte width: the index that prefixes each enum-string record and
        /// the echoed index at the start of a property reply.
        /// </summary>
        const int MAX_STRING = 2;
        /// <summary>
        /// Source address written into frames built here. It is static, so SetSourceAddress changes
        /// it for every instance; it starts as PC_ADR (0xFF).
        /// </summary>
        private static byte MyAddress = PC_ADR;

        /* bus addresses */
        public const byte BROADCAST_ADR = 0x00;
        /// <summary>
        /// Address 0 is broadcast. 0xE0 to 0xEF is the bootloader range that SendReadDeviceInfo
        /// checks. MAX_BUS_ADR (0xFF) also serves as the low-byte mask when 16-bit values are split
        /// into bytes.
        /// </summary>
        public const byte DEFAULT_DEVICE_ADR = 0x01;
        public const byte PC_ADR = 0xff;
        public const byte NETX90_ADR = 0x90;
        public const byte DEFAULT_BTL_ADR = 0xe0;
        public const byte MAX_BTL_ADR = 0xef;
        public const int MAX_BUS_ADR = 0xff;

        /* return values */
        public const int RX_NULL = 0x0;
        /// <summary>
        /// Results of the receive methods. RX_NULL means the message source ran dry without a
        /// matching frame. RX_STEP marks an erase progress frame. RX_NEXT_SECT means more parts or
        /// sections follow. RX_REFRESH_REQUEST means a refresh request arrived instead of cyclic
        /// data.
        /// </summary>
        public const int RX_OK = 0x1;
        public const int RX_STEP = 0x2;
        public const int RX_NEXT_SECT = 0x3;
        public const int RX_EXTEND_TIME = 0x4;
        public const int RX_REFRESH_REQUEST = 0x5;

        /* protocol-controller return values */
        // error code in variable "bt"
        public const int RX_ERROR = -0x1;

        /* operating variables */
        private int g_dev_prot_ver;
        /// <summary>
        /// Last error. TalmeroComWrite resets it to NO_ERROR. It is then set from an ERROR frame's
        /// first payload byte, to UNKNOWN_ERROR, or to LENGTH_INVALID by RxLengthError. Callers
        /// read it through GetLastRxError after an RX_ERROR.
        /// </summary>
        private ERROR bt = ERROR.NO_ERROR;


        /// <summary>
        /// Holds the mode and index of the last refresh request frame until GetRefreshRequestMode
        /// hands it out and replaces it.
        /// </summary>
        REFRESH_MODE refreshModes = new REFRESH_MODE();
        /// <summary>
        /// refreshMode takes payload byte 0 of a refresh request, and refreshIdx takes the 16-bit
        /// index from bytes 1 and 2, low byte first.
        /// </summary>
        public class REFRESH_MODE
        {
            public const int REFRESH_MODE_NONE = 0x0;
            public const int REFRESH_MODE_RECONNECT = 0x1;
            public const int REFRESH_MODE_GROUP = 0x2;
            public const int REFRESH_MODE_PARAMETER = 0x3;
            public int refreshMode;
            public int refreshIdx;
        }

        /// <summary>
        /// Transport callback taking port, buffer, length, timeout and protocol. It is static, so
        /// one handler serves every instance, and each send, including SendTestFrame, goes through
        /// it.
        /// </summary>
        private static Action<string, byte[], int, int, PROTOCOL> comWrite;
        /// <summary>
        /// Collects the text of device-info parts that end in NSC until the final part arrives;
        /// ReadDeviceInfo clears it then.
        /// </summary>
        private string deviceInfo = "";
        public TalmeroProtocol()
        {
        }

        /// <summary>
        /// Calling with no argument stores null and so removes the handler.
        /// </summary>
        public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
        {
            Logger2.Debug(StringTable.ComWriteHandlerSet());
            comWrite = action;
        }

        public void SetSourceAddress(byte adr)
        {
            MyAddress = adr;
        }

        /// <summary>
        /// Pings the broadcast address so any device on the bus can answer; RecvAdressPing takes
        /// the first reply.
        /// </summary>
        public void SendAddressPing(string comPort, int timeout = REPLY_TIMEOUT_MS)
        {
            SendAddressPing(comPort, BROADCAST_ADR, timeout);
        }

        /// <summary>
        /// A three-byte frame of destination, source and ADDRESS_PING with no payload, sent with
        /// the caller's timeout.
        /// </summary>
        public void SendAddressPing(string comPort, byte DeviceAddress, int timeout = REPLY_TIMEOUT_MS)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;
            txBuf[len++] = DeviceAddress;          /* Destination Address */
            txBuf[len++] = MyAddress;              /* Source Address      */
            txBuf[len++] = FTYPE.ADDRESS_PING;     /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, timeout);
        }

        /// <summary>
        /// Drains messages until an ADDRESS_PING frame arrives and returns that frame's source
        /// address. Unlike most receive methods it does not filter by sender. Error frames are
        /// recorded but do not end the loop, so it returns false only when the source runs dry.
        /// </summary>
        public bool RecvAdressPing(string comPort, out byte DeviceAddress, Func<string, MsgData> GetRxMsg)
        {
            DeviceAddress = 0;
            MsgData msg;
            while ((msg = GetRxMsg(comPort)) != null)
            {
                // Frames shorter than the destination, source and type bytes are skipped.
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ADDRESS_PING:
                            DeviceAddress = msg.talmero.src;
                            return true;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            break;
                        default:
                            break;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Asks for the protocol version with no payload; RecvProtocolVersion parses the reply.
        /// </summary>
        public void SendProtocolVersion(string comPort, byte DeviceAddress)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_PROTOCOL_VERSION;     /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }
        /// <summary>
        /// Sends the host's major and minor version as a 2-byte payload. The device answers with
        /// X_PROTOCOL_VERSION, which RecvProtocolVersion accepts as well.
        /// </summary>
        public void ExchangeProtocolVersion(string comPort, byte DeviceAddress)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.X_PROTOCOL_VERSION; /* exchange protocol version Frame Type */
            txBuf[len++] = PROTOCOL_V_MAJ;
            txBuf[len++] = PROTOCOL_V_MIN;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Reply payload: major at byte 0, minor at byte 1, then the protocol name as UTF-8 filling
        /// the rest. For payload 03 01 followed by the name, vMaj is 3 and vMin is 1.
        /// </summary>
        public int RecvProtocolVersion(string comPort, byte DeviceAddress, out string vProt, out byte vMaj, out byte vMin, Func<MsgData> GetRxMsg)
        {
            vProt = "";
            vMaj = vMin = 0; ;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                // Replies from other addresses and frame types not listed are dropped and the next
                // message is read; the receive methods below repeat this pattern.
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_PROTOCOL_VERSION:
                        case FTYPE.X_PROTOCOL_VERSION:
                            vMaj = msg.talmero.payload[0];
                            vMin = msg.talmero.payload[1];
                            // The name takes payloadLength - 2 bytes, so a 2-byte payload gives an
                            // empty name.
                            vProt = ArrayToUTF8String(msg.talmero.payload, 2, msg.talmero.payloadLength - 2);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }



        public void SendReadDeviceInfo_Name(string comPort, byte DeviceAddress)
        {
            SendReadDeviceInfo(comPort, DeviceAddress, DEVICE_INFO_MODE.DEVICE_INFO_MODE_ONLY_NAME);
        }

        public void SendReadDeviceInfo_Key_Value(string comPort, byte DeviceAddress)
        {
            SendReadDeviceInfo(comPort, DeviceAddress, DEVICE_INFO_MODE.DEVICE_INFO_MODE_KEY_VALUE);
        }

        /// <summary>
        /// Addresses 0xE0 to 0xEF get BTL_VERSION instead of R_DEVICE_INFO, and the mode byte is
        /// the only payload. For example, 0xE3 sends BTL_VERSION and 0x01 sends R_DEVICE_INFO.
        /// </summary>
        public void SendReadDeviceInfo(string comPort, byte DeviceAddress, byte mode)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;
            Logger2.Debug("Send Read device info...");

            byte ftype;
            if (DeviceAddress >= DEFAULT_BTL_ADR && DeviceAddress <= MAX_BTL_ADR)
                ftype = FTYPE.BTL_VERSION; // btl-version
            else
                ftype = FTYPE.R_DEVICE_INFO; // device-info

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = ftype;         /* Frame Type          */
            txBuf[len++] = mode;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Reply payload: mode echo, state byte, then UTF-8 text. A reply ending in NSC is one part
        /// of a longer text: the marker is dropped, the text is appended to this.deviceInfo and
        /// RX_NEXT_SECT is returned so the caller reads again. The part without NSC completes
        /// deviceInfo, clears the buffer and returns 1, the value of RX_OK.
        /// </summary>
        public int ReadDeviceInfo(string comPort, byte DeviceAddress,
            out byte deviceState, out string deviceInfo, Func<string, MsgData> GetRxMsg)
        {
            deviceState = 0;
            deviceInfo = "";

            MsgData msg;
            while ((msg = GetRxMsg(comPort)) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    var fType = msg.talmero.ftype;
                    switch (fType)
                    {
                        case FTYPE.R_DEVICE_INFO:
                        case FTYPE.BTL_VERSION:
                            // Fewer than 2 bytes means no mode and state bytes, which is a length
                            // error.
                            if (msg.talmero.payloadLength < 2)
                                return RxLengthError();
                            Logger2.Debug(string.Format("device info request response received info={0}, state={1}", msg.talmero.payload[0], msg.talmero.payload[1]));
                            deviceState = msg.talmero.payload[1];

                            var deviceInfoMode = msg.talmero.payload[0];
                            if (deviceInfoMode == DEVICE_INFO_MODE.DEVICE_INFO_MODE_ONLY_NAME || deviceInfoMode == DEVICE_INFO_MODE.DEVICE_INFO_MODE_KEY_VALUE)
                            {
                                // Example: payload 02 00 41 42 F4 has payloadLength 5. Dropping
                                // the NSC leaves 4, and the 2 text bytes after the mode and state
                                // are appended.
                                if (msg.talmero.payload[msg.talmero.payloadLength - 1] == FrameControl.NSC)
                                {
                                    msg.talmero.payloadLength--;
                                    this.deviceInfo += ArrayToUTF8String(msg.talmero.payload, 2, msg.talmero.payloadLength - 2);
                                    Logger2.Debug("device info continued received. Get next parts... " + this.deviceInfo);
                                    return RX_NEXT_SECT;
                                }
                                else
                                {
                                    deviceInfo = this.deviceInfo + ArrayToUTF8String(msg.talmero.payload, 2, msg.talmero.payloadLength - 2);
                                    this.deviceInfo = "";
                                    Logger2.Debug("device info request response received => end: " + deviceInfo);
                                    return 1;
                                }
                            }
                            else
                            {
                                // An unknown mode echo counts as an error; because the frame type
                                // is not ERROR, bt becomes UNKNOWN_ERROR.
                                TalmeroProtocol_GetLastRxError(msg);
                                return RX_ERROR;
                            }

                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }


        public void SendReadParaCount(string comPort, byte DeviceAddress)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_PARA_COUNT;    /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// The count is a 16-bit value at payload byte 0, read with BitConverter in host byte
        /// order; on a little-endian host, 2C 01 gives 300.
        /// </summary>
        public int ReadParaCount(string comPort, byte DeviceAddress, out int ParaCount, Func<MsgData> GetRxMsg)
        {
            ParaCount = 0;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_PARA_COUNT:
                            ParaCount = BitConverter.ToUInt16(msg.talmero.payload, 0);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        public void SendReadEnumCount(string comPort, byte DeviceAddress)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_ENUM_COUNT;    /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Same reply layout as ReadParaCount: a 16-bit count at payload byte 0.
        /// </summary>
        public int ReadEnumCount(string comPort, byte DeviceAddress, out int EnumCount, Func<MsgData> GetRxMsg)
        {
            EnumCount = 0;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_ENUM_COUNT:
                            EnumCount = BitConverter.ToUInt16(msg.talmero.payload, 0);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// The index is clamped to 0..0xFFFF by _talmeroProtocol_htons and sent low byte first
        /// after the frame type.
        /// </summary>
        public void SendReadEnumString(string comPort, byte DeviceAddress, int EnumIndex, int deviceProtocolVersion)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            int len = 0;

            var IndexVal = _talmeroProtocol_htons(EnumIndex);

            // Example: index 300 (0x012C) gives low byte 0x2C and high byte 0x01.
            var lowByte = unchecked((byte)(IndexVal & MAX_BUS_ADR));
            var highByte = unchecked((byte)(IndexVal >> 8));

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_ENUM_STRINGS;    /* Frame Type          */
            txBuf[len++] = lowByte;       /* enum index low byte */
            txBuf[len++] = highByte;      /* enum index high byte */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// One reply can carry several records, each a 2-byte index, a 1-byte length and that many
        /// UTF-8 bytes. Every string is appended to EnumStrings, and lastEnumIndex ends at the last
        /// record's index, so the caller knows where to continue. A record running past the payload
        /// ends with a length error, keeping strings already added.
        /// </summary>
        public int ReadEnumString(string comPort, byte DeviceAddress, ref int lastEnumIndex, ref List<string> EnumStrings, Func<MsgData> GetRxMsg)
        {
            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_ENUM_STRINGS:
                            string EnumString;
                            int i = 0;
                            while (i < msg.talmero.payloadLength)
                            {
                                // The 2 index bytes and the length byte (MAX_STRING + 1 = 3) must
                                // be present before they are read.
                                if (!HasBytes(msg.talmero.payloadLength, i, MAX_STRING + 1))
                                    return RxLengthError();
                                lastEnumIndex = BitConverter.ToUInt16(msg.talmero.payload, i);
                                int l = msg.talmero.payload[i + 2];
                                if (!HasBytes(msg.talmero.payloadLength, i + MAX_STRING + 1, l))
                                    return RxLengthError();
                                EnumString = ArrayToUTF8String(msg.talmero.payload, i + MAX_STRING + 1, l);
                                EnumStrings.Add(EnumString);
                                // Example: record 05 00 03 followed by 3 text bytes sets
                                // lastEnumIndex to 5 and moves i by 3 + 2 + 1 = 6.
                                i += l + MAX_STRING + 1;
                            }
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        public void SendReadMaxParaStringLength(string comPort, byte DeviceAddress)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_PARA_STR_MAX_LENGTH;    /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Only a 1-byte payload is taken. Any other length still returns RX_OK but leaves
        /// MaxParaStringLength at 0.
        /// </summary>
        public int ReadMaxParaStringLength(string comPort, byte DeviceAddress, out int MaxParaStringLength, Func<MsgData> GetRxMsg)
        {
            MaxParaStringLength = 0;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_PARA_STR_MAX_LENGTH:
                            if (msg.talmero.payloadLength == 1)
                                MaxParaStringLength = (int)msg.talmero.payload[0];
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Stores deviceProtocolVersion in g_dev_prot_ver, which ReadParaProperties later reads to
        /// decide whether default values are present. This send must therefore precede the matching
        /// parse. The frame asks for properties from the given index on.
        /// </summary>
        public void SendReadParaProperties(string comPort, byte DeviceAddress, int Index, int deviceProtocolVersion)
        {
            g_dev_prot_ver = deviceProtocolVersion;
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            var IndexVal = _talmeroProtocol_htons(Index);

            var lowByte = unchecked((byte)(IndexVal & MAX_BUS_ADR));
            var highByte = unchecked((byte)(IndexVal >> 8));

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_PARA_PROP_GROUP;    /* Frame Type          */
            txBuf[len++] = lowByte;       /* para index low byte */
            txBuf[len++] = highByte;      /* para index high byte */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Parses a property-group reply into consecutive slots of parAry, starting at Index, until
        /// the payload or the array ends; paramCount counts them. Each record has an 8-byte common
        /// part, a type-specific part and a name ended by EOS. A record too short for its declared
        /// layout returns a length error and keeps the slots already filled.
        /// </summary>
        public int ReadParaProperties(string comPort, byte DeviceAddress, int Index, ref Parameter[] parAry, out int paramCount, Func<MsgData> GetRxMsg)
        {
            int j = 0, strLen = 0;
            paramCount = 0;

            int retVal;
            byte[] rBuf;
            int rLength;
            byte FTYPE;

            // The private overload checks the echoed index and strips it, leaving only records in
            // rBuf.
            retVal = ReadParaProperties(comPort, DeviceAddress, Index, out rBuf, out rLength, out FTYPE, GetRxMsg);
            if (retVal == RX_OK)
            {
                j = 0;
                while (j < rLength && Index < parAry.Length)
                {
                    // Common part: data type, control element, 16-bit access rights, NVM flag, a
                    // flag byte and a 16-bit address, 8 bytes in all.
                    if (!HasBytes(rLength, j, 8))
                        return RxLengthError();

                    var par = new Parameter();

                    par.parData.ParIdx = Index;
                    par.parData.DataType = (DType)rBuf[j++];
                    par.parData.ControlElement = (CElement)rBuf[j++];

                    par.parData.AccessRights = BitConverter.ToUInt16(rBuf, j);
                    j += 2;

                    par.parData.SaveToNVM = rBuf[j++] != 0x00;
                    // Flag byte bit 0 (MB_CYC_UPD) sets cyclic update and bit 1 (MB_DEF_IMP) sets
                    // default import; 0x03 sets both.
                    par.CyclicUpdate = Convert.ToBoolean(rBuf[j] & MB_CYC_UPD); // cyclic update
                    par.parData.DefaultImport = Convert.ToBoolean(rBuf[j] & MB_DEF_IMP); // default import
                    j++;

                    par.parData.ParAddr = BitConverter.ToUInt16(rBuf, j);
                    j =
                        j + 2;

                    // Types not listed here, such as Var, read no type-specific bytes and go
                    // straight to the name.
                    switch (par.parData.DataType)
                    {
                        case DType.U32:
                        case DType.I32:
                        case DType.F32:
                        case DType.Time:
                        case DType.Hex32:
                        case DType.Bin32:
                            // Checks for the decimals byte, three or four 4-byte values and the
                            // unit length byte: 2 + 12 = 14 bytes below version 300, and 2 + 16 =
                            // 18 from it. The unit text is checked separately.
                            if (!HasBytes(rLength, j, 2 + (g_dev_prot_ver >= PROTOCOL_V_0300 ? 16 : 12)))
                                return RxLengthError();
                            par.parData.DecimalDigits = rBuf[j++];

                            // Current, optional default, minimum and maximum follow in that order;
                            // the default is present only when the device version is at least 300.
                            switch (par.parData.DataType)
                            {
                                case DType.U32:
                                case DType.Time:
                                case DType.Hex32:
                                case DType.Bin32:
                                    par.parData.ValueU32 = BitConverter.ToUInt32(rBuf, j);
                                    j += 4;
                                    if (g_dev_prot_ver >= PROTOCOL_V_0300)
                                    {
                                        par.parData.DefaultValueU32 = BitConverter.ToUInt32(rBuf, j);
                                        j += 4;
                                    }
                                    par.parData.MinValueU32 = BitConverter.ToUInt32(rBuf, j);
                                    j += 4;
                                    par.parData.MaxValueU32 = BitConverter.ToUInt32(rBuf, j);
                                    j += 4;
                                    break;

                                case DType.I32:
                                    par.parData.ValueI32 = BitConverter.ToInt32(rBuf, j);
                                    j += 4;
                                    if (g_dev_prot_ver >= PROTOCOL_V_0300)
                                    {
                                        par.parData.DefaultValueI32 = BitConverter.ToInt32(rBuf, j);
                                        j += 4;
                                    }
                                    par.parData.MinValueI32 = BitConverter.ToInt32(rBuf, j);
                                    j += 4;
                                    par.parData.MaxValueI32 = BitConverter.ToInt32(rBuf, j);
                                    j += 4;
                                    break;

                                case DType.F32:
                                    par.parData.ValueF32 = BitConverter.ToSingle(rBuf, j);
                                    j += 4;
                                    if (g_dev_prot_ver >= PROTOCOL_V_0300)
                                    {
                                        par.parData.DefaultValueF32 = BitConverter.ToSingle(rBuf, j);
                                        j += 4; ;
                                    }
                                    par.parData.MinValueF32 = BitConverter.ToSingle(rBuf, j);
                                    j += 4;
                                    par.parData.MaxValueF32 = BitConverter.ToSingle(rBuf, j);
                                    j += 4;
                                    break;
                            }
                            // A length byte, then that many UTF-8 bytes of unit text.
                            strLen = rBuf[j++];
                            if (!HasBytes(rLength, j, strLen))
                                return RxLengthError();
                            par.parData.Unit = ArrayToUTF8String(rBuf, j, strLen);
                            j += strLen;
                            break;

                        case DType.Bool:
                            // Value byte plus, from version 300, a default byte.
                            if (!HasBytes(rLength, j, g_dev_prot_ver >= PROTOCOL_V_0300 ? 2 : 1))
                                return RxLengthError();
                            par.parData.ValueBool = BitConverter.ToBoolean(rBuf, j);
                            j++;
                            if (g_dev_prot_ver >= PROTOCOL_V_0300)
                            {
                                par.parData.DefaultValueBool = BitConverter.ToBoolean(rBuf, j);
                                j++;
                            }
                            break;

                        case DType.Enum:
                            {
                                // Value, an optional default, then a count byte of allowed enum
                                // values of 2 bytes each; count 3 needs 6 more bytes.
                                if (!HasBytes(rLength, j, (g_dev_prot_ver >= PROTOCOL_V_0300 ? 4 : 2) + 1))
                                    return RxLengthError();
                                par.parData.ValueEnum = BitConverter.ToUInt16(rBuf, j);
                                j += 2;
                                if (g_dev_prot_ver >= PROTOCOL_V_0300)
                                {
                                    par.parData.DefaultValueEnum = BitConverter.ToUInt16(rBuf, j);
                                    j += 2;
                                }
                                int enumLen = rBuf[j++];
                                if (!HasBytes(rLength, j, enumLen * 2))
                                    return RxLengthError();
                                par.parData.EnumValues = new List<uint>();
                                for (var k = 0; k < enumLen; k++)
                                {
                                    par.parData.EnumValues.Add(BitConverter.ToUInt16(rBuf, j));
                                    j += 2;
                                }
                                break;
                            }

                        // One length byte, then the UTF-8 value.
                        case DType.String:
                            if (!HasBytes(rLength, j, 1))
                                return RxLengthError();
                            strLen = rBuf[j++];
                            if (!HasBytes(rLength, j, strLen))
                                return RxLengthError();
                            par.parData.ValueString = ArrayToUTF8String(rBuf, j, strLen);
                            j += strLen;
                            break;
                    }

                    // The name runs to EOS or to the end of the data, and j also skips the EOS. A
                    // name cut off by the end therefore leaves j at rLength + 1, which ends the
                    // loop.
                    int nameLen = 0;
                    while (nameLen < (rLength - j) && rBuf[j + nameLen] != FrameControl.EOS)
                        nameLen++;

                    par.parData.Name = ArrayToUTF8String(rBuf, j, nameLen);
                    j = j + nameLen + 1;

                    // Index serves as both the array slot and the parameter index of the next
                    // record.
                    parAry[Index] = par;
                    Index++;

                    paramCount++;
                }
            }
            return retVal;
        }

        /// <summary>
        /// Waits for an R_PARA_PROP_GROUP reply whose first two bytes echo the requested index, low
        /// byte first; replies for other indices are skipped. After the echo is removed, the rest
        /// is copied into pBuf. type reports the last frame type seen from the device.
        /// </summary>
        private int ReadParaProperties(string comPort, byte DeviceAddress, int Index, out byte[] pBuf, out int size, out byte type, Func<MsgData> GetRxMsg)
        {
            pBuf = null;
            size = 0;
            type = FTYPE.UNDEFINED;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    type = msg.talmero.ftype;
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_PARA_PROP_GROUP:
                            var IndexVal = _talmeroProtocol_htons(Index);
                            var lowByte = unchecked((byte)(IndexVal & MAX_BUS_ADR));
                            var highByte = unchecked((byte)(IndexVal >> 8));
                            if (msg.talmero.payload[0] == lowByte && msg.talmero.payload[1] == highByte)
                            {
                                // The 2 echo bytes are dropped, so size is payloadLength - 2.
                                if (msg.talmero.payloadLength < MAX_STRING)
                                    return RxLengthError();
                                size = msg.talmero.payloadLength - MAX_STRING;
                                pBuf = new byte[size];
                                Array.Copy(msg.talmero.payload, MAX_STRING, pBuf, 0, size);
                                return RX_OK;
                            }
                            break;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }


        /// <summary>
        /// Requests a value by parameter index, or by protocol address when UseAddr is set;
        /// UseEnumString asks for enum values as text.
        /// </summary>
        public void ReadParaValue(string comPort, byte DeviceAddress, bool UseAddr, bool UseEnumString, int IndexOrAddr)
        {
            byte Mode = CalcReadParMode(UseAddr, UseEnumString);
            ReadParaValue(comPort, DeviceAddress, Mode, IndexOrAddr);
        }

        /// <summary>
        /// Mode bits: MODE_USE_ADDR is 0x01 and MODE_USE_ENUMSTR is 0x02, so both flags give 0x03.
        /// </summary>
        private byte CalcReadParMode(bool UseAddr, bool UseEnumString)
        {
            byte Mode = 0x00;

            if (UseAddr) Mode |= TalmeroProtocol.MODE_USE_ADDR;
            if (UseEnumString) Mode |= TalmeroProtocol.MODE_USE_ENUMSTR;

            return Mode;
        }

        /// <summary>
        /// Payload: mode byte, then the clamped 16-bit index or address, low byte first.
        /// </summary>
        private void ReadParaValue(string comPort, byte DeviceAddress, byte Mode, int IndexOrAddr)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            var IndexAddrVal = _talmeroProtocol_htons(IndexOrAddr);

            var lowByte = unchecked((byte)(IndexAddrVal & MAX_BUS_ADR));
            var highByte = unchecked((byte)(IndexAddrVal >> 8));

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_PARA_VAL;    /* Frame Type          */
            txBuf[len++] = Mode;          /* Mode (use parameter index or protocol address?) */
            txBuf[len++] = lowByte;       /* para index or protocol address low byte */
            txBuf[len++] = highByte;      /* para index or protocol address high byte */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Reply payload: mode, index or address (low, high), data type, then the raw value bytes,
        /// returned uninterpreted in rData. Example: 01 50 00 followed by the type and 4 data bytes
        /// gives IndexOrAddr 0x50 and rLength = 8 - 4 = 4.
        /// </summary>
        public int ReadParaValue(string comPort, byte DeviceAddress, out byte Mode, out int IndexOrAddr, out DType rDataType, out byte[] rData, out int rLength, Func<MsgData> GetRxMsg)
        {
            Mode = 0x00;
            IndexOrAddr = 0;
            rDataType = DType.UNDEFINED;
            rData = null;
            rLength = 0;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_PARA_VAL:
                            Mode = msg.talmero.payload[0];
                            IndexOrAddr = msg.talmero.payload[1];
                            IndexOrAddr += (msg.talmero.payload[2] << 8);
                            rDataType = (DType)msg.talmero.payload[3];
                            rLength = msg.talmero.payloadLength - 4;
                            // A payload under 4 bytes makes rLength negative, which HasBytes
                            // rejects, so rLength is reset to 0 before the length error.
                            if (!HasBytes(msg.talmero.payloadLength, 4, rLength))
                            {
                                rLength = 0;
                                return RxLengthError();
                            }
                            rData = new byte[rLength];
                            Array.Copy(msg.talmero.payload, 4, rData, 0, rLength);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Each typed writer picks the data-type byte and the byte width; the 32-bit types send 4
        /// bytes from BitConverter.
        /// </summary>
        public void WriteParaValue_U32(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, UInt32 Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.U32, BitConverter.GetBytes(Value), 4);
        }

        public void WriteParaValue_I32(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, Int32 Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.I32, BitConverter.GetBytes(Value), 4);
        }

        public void WriteParaValue_F32(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, float Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.F32, BitConverter.GetBytes(Value), 4);
        }

        public void WriteParaValue_HEX(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, UInt32 Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Hex32, BitConverter.GetBytes(Value), 4);
        }

        public void WriteParaValue_BIN(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, UInt32 Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Bin32, BitConverter.GetBytes(Value), 4);
        }

        public void WriteParaValue_Bool(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, bool Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            // A bool is sent as one byte, 1 or 0.
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Bool, BitConverter.GetBytes(Value), 1);
        }

        public void WriteParaValue_Enum(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, UInt32 Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            // The value is cast to 16 bits, so 0x10005 is sent as 5.
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Enum, BitConverter.GetBytes((UInt16)Value), 2);
        }

        /// <summary>
        /// Sends an enum by its text: sets MODE_USE_ENUMSTR and sends the UTF-8 bytes with no
        /// terminator, the frame length marking their end.
        /// </summary>
        public void WriteParaValue_Enum(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, string Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, true);
            byte[] _bytes = UTF8StringToArray(Value);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Enum, _bytes, _bytes.Length);
        }

        public void WriteParaValue_String(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, string Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            byte[] _bytes = UTF8StringToArray(Value);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.String, _bytes, _bytes.Length);
        }

        /// <summary>
        /// Sends UTF-8 text the way String does, but tagged DType.Var.
        /// </summary>
        public void WriteParaValue_Var(string comPort, byte DeviceAddress, bool UseAddr, int IndexOrAddr, string Value)
        {
            byte Mode = CalcWriteParMode(UseAddr, false);
            byte[] _bytes = UTF8StringToArray(Value);
            WriteParaValue(comPort, DeviceAddress, Mode, IndexOrAddr, DType.Var, _bytes, _bytes.Length);
        }

        private byte CalcWriteParMode(bool UseAddr, bool UseEnumString)
        {
            byte Mode = 0x00;

            if (UseAddr) Mode |= TalmeroProtocol.MODE_USE_ADDR;
            if (UseEnumString) Mode |= TalmeroProtocol.MODE_USE_ENUMSTR;

            return Mode;
        }

        /// <summary>
        /// Payload: mode, index or address low and high, data type, then Length bytes of pData.
        /// Length must not exceed pData's size. With RXBUF_SIZE 1000, 7 header bytes and 2 CRC
        /// bytes, the value may be at most 991 bytes.
        /// </summary>
        private void WriteParaValue(string comPort, byte DeviceAddress, byte Mode, int IndexOrAddr, DType DataType, byte[] pData, int Length)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            var IndexOrAddrVal = _talmeroProtocol_htons(IndexOrAddr);

            var lowByte = unchecked((byte)(IndexOrAddrVal & MAX_BUS_ADR));
            var highByte = unchecked((byte)(IndexOrAddrVal >> 8));

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.W_PARA_VAL;    /* Frame Type          */
            txBuf[len++] = Mode;          /* Mode (use parameter index or protocol address?) */
            txBuf[len++] = lowByte;       /* para index or protocol address low byte */
            txBuf[len++] = highByte;      /* para index or protocol address high byte */
            txBuf[len++] = (byte)DataType; /* data type */
            for (var i = 0; i < Length; i++)
                txBuf[len++] = pData[i];

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// The device echoes a write in the same layout as a read reply: mode, index or address,
        /// data type, value bytes.
        /// </summary>
        public int WriteParaValueResponse(string comPort, byte DeviceAddress, out byte Mode, out int IndexOrAddr, out DType DataType, out byte[] rData, out int rLength, Func<MsgData> GetRxMsg)
        {
            Mode = 0x00;
            IndexOrAddr = 0;
            DataType = DType.UNDEFINED;
            rData = null;
            rLength = 0;

            MsgData msg;

            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.W_PARA_VAL:
                            Mode = msg.talmero.payload[0];
                            IndexOrAddr = msg.talmero.payload[1];
                            IndexOrAddr += (msg.talmero.payload[2] << 8);
                            DataType = (DType)msg.talmero.payload[3];
                            rLength = msg.talmero.payloadLength - 4;
                            if (!HasBytes(msg.talmero.payloadLength, 4, rLength))
                            {
                                rLength = 0;
                                return RxLengthError();
                            }
                            rData = new byte[rLength];
                            Array.Copy(msg.talmero.payload, 4, rData, 0, rLength);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Asks for the cyclic values of the group at groupIdx, sent as 16 bits low byte first. The
        /// last byte is 1 when grpLimit is positive and 0 for the default -1. The 12-byte buffer
        /// fits these 6 bytes plus 2 CRC bytes.
        /// </summary>
        public void SendReadCyclicParameterUpdate(string comPort, byte DeviceAddress, int groupIdx, int grpLimit = -1)
        {
            var txBuf = new byte[12];
            int len = 0;

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.R_CYCLIC_PGROUP_IDX;    /* Frame Type          */
            txBuf[len++] = (byte)(groupIdx & MAX_BUS_ADR);
            txBuf[len++] = (byte)(groupIdx >> 8 & MAX_BUS_ADR);
            txBuf[len++] = (byte)(grpLimit > 0 ? 1 : 0);

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Fills cyclic values from one reply. The private overload returns the frame type, data
        /// bytes and group indices. Starting at the device's group index, each parameter with
        /// CyclicUpdate set takes bytes in order by data type, and extrPar counts them. Parsing
        /// stops when the data is used up. A positive next-section index returns RX_NEXT_SECT so
        /// the caller can ask again from nextSectIdx.
        /// </summary>
        public int ReadCyclicUpdatedParameters(string comPort, byte DeviceAddress, ref Parameter[] ParameterArray, int ParameterCount,
            int groupIdx, out int nextSectIdx, out int extrPar, Func<MsgData> GetRxMsg)
        {
            int retVal;
            int j = 0;
            int k = 0;

            int stringLen = 0;
            nextSectIdx = 0;
            extrPar = 0;

            byte ftype;
            byte[] rBuf;
            int rLength;
            int retGrpIdx;
            int nextIdx;

            retVal = ReadCyclicUpdatedParameters(comPort, DeviceAddress, out ftype, out rBuf, out rLength, out retGrpIdx, out nextIdx, GetRxMsg);
            if (retVal == RX_OK)
            {
                switch (ftype)
                {
                    case FTYPE.R_CYCLIC_PGROUP_IDX:
                        // The device's group index replaces the requested one, so values land
                        // where the device says the data starts.
                        groupIdx = retGrpIdx;
                        if (nextIdx > 0) { nextSectIdx = nextIdx; retVal = RX_NEXT_SECT; }
                        break;
                    case FTYPE.REFRESH_REQUEST:
                        {
                            Logger2.Debug(string.Format("Refresh request rec: mode={0}, idx={1}", refreshModes.refreshMode, refreshModes.refreshIdx));
                            // The request's mode and index are already held in refreshModes for
                            // GetRefreshRequestMode; no values are parsed.
                            return RX_REFRESH_REQUEST;
                        }
                    default:
                        return RX_ERROR;
                }
                // Example: cyclic parameters U32, Bool and String at the group start, with 8 data
                // bytes (4, 1, then 1 + 2), move k to 4, 5 and 8. At 8 the section ends with
                // extrPar 3.
                for (j = groupIdx; j < ParameterCount; j++)
                {
                    if (ParameterArray[j].CyclicUpdate)
                    {
                        extrPar++;
                        switch (ParameterArray[j].parData.DataType)
                        {
                            case DType.U32:
                            case DType.Hex32:
                            case DType.Bin32:
                                if (!HasBytes(rLength, k, 4))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueU32 = BitConverter.ToUInt32(rBuf, k);
                                k += 4;
                                break;
                            case DType.I32:
                                if (!HasBytes(rLength, k, 4))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueI32 = BitConverter.ToInt32(rBuf, k);
                                k += 4;
                                break;
                            case DType.F32:
                                if (!HasBytes(rLength, k, 4))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueF32 = BitConverter.ToSingle(rBuf, k);
                                k += 4;
                                break;
                            case DType.Bool:
                                if (!HasBytes(rLength, k, 1))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueBool = BitConverter.ToBoolean(rBuf, k);
                                k++;
                                break;
                            case DType.Enum:
                                if (!HasBytes(rLength, k, 2))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueEnum = BitConverter.ToUInt16(rBuf, k);
                                k += 2;
                                break;
                            case DType.String:
                                if (!HasBytes(rLength, k, 1))
                                    return RxLengthError();
                                stringLen = rBuf[k++];
                                if (!HasBytes(rLength, k, stringLen))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueString = ArrayToUTF8String(rBuf, k, stringLen);
                                k += stringLen;
                                break;
                            case DType.Time:
                                if (!HasBytes(rLength, k, 4))
                                    return RxLengthError();
                                ParameterArray[j].parData.ValueU32 = BitConverter.ToUInt32(rBuf, k);
                                k += 4;
                                break;
                            // An unknown type takes no bytes but is still counted in extrPar.
                            default:
                                Logger2.Debug("Unknown data type read CUP parameter");
                                break;
                        }
                        // k at or past rLength means this section's data is used up; the following
                        // parameters belong to a later section.
                        if (k >= rLength)
                        {// at end read next section
                            break;
                        }
                    }
                }
            }
            return retVal;
        }

        /// <summary>
        /// A cyclic reply holds the group index and the next-section group index, both 16 bits low
        /// byte first, then value bytes copied into pBuf; -1 in both means nothing was parsed. A
        /// refresh request instead stores its mode and index in refreshModes and also returns
        /// RX_OK. ftype lets the caller tell the two apart.
        /// </summary>
        private int ReadCyclicUpdatedParameters(string comPort, byte DeviceAddress,
                out byte ftype, out byte[] pBuf, out int size, out int grpIdx, out int nextSectGrpIdx, Func<MsgData> GetRxMsg)
        {
            ftype = 0x00;
            pBuf = new byte[RXBUF_SIZE];
            size = 0;
            grpIdx = nextSectGrpIdx = -1;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    ftype = msg.talmero.ftype;
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.R_CYCLIC_PGROUP_IDX:
                            // Under 4 bytes there are no indices; more than RXBUF_SIZE (1000) data
                            // bytes would not fit pBuf.
                            if (msg.talmero.payloadLength < 4 || msg.talmero.payloadLength - 4 > pBuf.Length)
                                return RxLengthError();
                            grpIdx = msg.talmero.payload[0] + (msg.talmero.payload[1] << 8);
                            nextSectGrpIdx = msg.talmero.payload[2] + (msg.talmero.payload[3] << 8);
                            size = msg.talmero.payloadLength - 4;

                            Array.Copy(msg.talmero.payload, 4, pBuf, 0, size);
                            return RX_OK;
                        case FTYPE.REFRESH_REQUEST:
                            refreshModes.refreshMode = msg.talmero.payload[0];
                            refreshModes.refreshIdx = msg.talmero.payload[1] + (msg.talmero.payload[2] << 8);
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Hands out the stored request and replaces it with a fresh REFRESH_MODE whose fields are
        /// 0 (REFRESH_MODE_NONE). A second call without a new request therefore gets the empty
        /// state.
        /// </summary>
        public void GetRefreshRequestMode(out REFRESH_MODE mode)
        {
            mode = refreshModes;
            refreshModes = new REFRESH_MODE();
        }

        /// <summary>
        /// Device-side receive: returns the first request-type frame from any sender, without
        /// checking DeviceAddress or the payload. ERROR frames are recorded and end the wait with
        /// RX_ERROR. On RX_NULL, ftype stays UNDEFINED.
        /// </summary>
        public int ParseTalmeroHostFrame(string comPort, byte DeviceAddress, out MsgData.TALMERO_FRAME talmeroFrame, Func<MsgData> GetRxMsg)
        {
            talmeroFrame = new MsgData.TALMERO_FRAME();
            talmeroFrame.ftype = FTYPE.UNDEFINED;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ADDRESS_PING:       /* A-Ping	   */
                        case FTYPE.R_PROTOCOL_VERSION: /* Frame Type          */
                        case FTYPE.R_DEVICE_INFO:      /*  Frame Type          */
                        case FTYPE.R_PARA_COUNT:       /* Frame Type          */
                        case FTYPE.R_ENUM_COUNT:       /* Frame Type          */
                        case FTYPE.R_PARA_STR_MAX_LENGTH:
                        case FTYPE.R_ENUM_STRINGS:     /* Frame Type          */
                        case FTYPE.X_PROTOCOL_VERSION: /* exchange protocol version Frame Type */
                        case FTYPE.R_PARA_PROP_GROUP:  /* Frame Type          */
                        case FTYPE.R_PARA_VAL:         /* Frame Type          */
                        case FTYPE.W_PARA_VAL:         /* Frame Type          */
                            // The whole frame is returned, addresses included, so the caller can
                            // reply to its src.
                            talmeroFrame = msg.talmero;
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Uses the given src instead of MyAddress, so the reply can carry any source address.
        /// </summary>
        public void SendAddressPingResponse(string comPort, byte dst, byte src, int timeout = REPLY_TIMEOUT_MS)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            int len = 0;
            txBuf[len++] = dst;           /* Destination Address as request from MEDIPROT_PD32_FTYPE_ADDRESS_PING frame */
            txBuf[len++] = src;           /* Source Address as request from MEDIPROT_PD32_FTYPE_ADDRESS_PING frame */
            txBuf[len++] = FTYPE.ADDRESS_PING;     /* Frame Type MEDIPROT_PD32_FTYPE_ADDRESS_PING */

            TalmeroComWrite(comPort, txBuf, len, timeout);
        }

        /// <summary>
        /// Replies with frame type 0x02 (R_DEVICE_INFO), the mode byte and a zero byte.
        /// </summary>
        public void SendDeviceInfoResponse(string comPort, byte DeviceAddress, byte mode, string info)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            int len = 0;

            txBuf[len++] = DeviceAddress;   /* Destination Address */
            txBuf[len++] = MyAddress;       /* Source Address      */
            txBuf[len++] = 0x02;            /* MEDIPROT_PD32_FTYPE_R_DEVICE_INFO */
            txBuf[len++] = mode;			/* device mode			*/
            txBuf[len++] = 0x00;			/* Mode */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Packs an SP01075 record into a 10-byte payload: cycId, toggle, control, data0, data1,
        /// mode and status, with the 16-bit values low byte first. Only the payload and its length
        /// are set; SendFieldBusFrame adds addresses and type.
        /// </summary>
        public MsgData Fieldbus2MsgData(TALMERO_FIELDBUS_SP01075 fbData)
        {
            var msg = new MsgData();


            // Example: cycId 0x0102 gives payload bytes 02 01.
            msg.talmero.payload[0] = (byte)(fbData.cycId & MAX_BUS_ADR);
            msg.talmero.payload[1] = (byte)((fbData.cycId >> 8) & MAX_BUS_ADR);
            msg.talmero.payload[2] = fbData.toggle;
            msg.talmero.payload[3] = fbData.control;
            msg.talmero.payload[4] = (byte)(fbData.data0 & MAX_BUS_ADR);
            msg.talmero.payload[5] = (byte)((fbData.data0 >> 8) & MAX_BUS_ADR);
            msg.talmero.payload[6] = (byte)(fbData.data1 & MAX_BUS_ADR);
            msg.talmero.payload[7] = (byte)((fbData.data1 >> 8) & MAX_BUS_ADR);
            msg.talmero.payload[8] = fbData.mode;
            msg.talmero.payload[9] = fbData.status;
            msg.talmero.payloadLength = FIELDBUS_SP01075_DATA_SIZE;

            return msg;
        }

        /// <summary>
        /// Packs an SP01262 record into 22 bytes: toggle, control, four 32-bit data words at
        /// offsets 2, 6, 10 and 14, mode_status at 18 and message at 20, written through
        /// BitConverter in host byte order.
        /// </summary>
        public MsgData Fieldbus2MsgData(TALMERO_FIELDBUS_SP01262 fbData)
        {
            var msg = new MsgData();


            msg.talmero.payload[0] = (byte)(fbData.toggle);
            msg.talmero.payload[1] = (byte)(fbData.control);
            Array.Copy(BitConverter.GetBytes(fbData.data0), 0, msg.talmero.payload, 2, 4);
            Array.Copy(BitConverter.GetBytes(fbData.data1), 0, msg.talmero.payload, 2 + 4, 4);
            Array.Copy(BitConverter.GetBytes(fbData.data2), 0, msg.talmero.payload, 2 + 4 + 4, 4);
            Array.Copy(BitConverter.GetBytes(fbData.data3), 0, msg.talmero.payload, 2 + 4 + 4 + 4, 4);
            Array.Copy(BitConverter.GetBytes(fbData.mode_status), 0, msg.talmero.payload, 2 + 4 + 4 + 4 + 4, 2);
            Array.Copy(BitConverter.GetBytes(fbData.message), 0, msg.talmero.payload, 2 + 4 + 4 + 4 + 4 + 2, 2);
            msg.talmero.payloadLength = FIELDBUS_SP01262_DATA_SIZE;

            return msg;
        }

        /// <summary>
        /// Wraps a prepared payload with the addresses and FTYPE_FIELDBUS and hands comWrite a
        /// timeout of 0.
        /// </summary>
        public void SendFieldBusFrame(string comPort, byte dstAdr, byte srcAdr, MsgData txData)
        {
            var txBuf = new byte[RXBUF_SIZE];
            int len = 0;

            txBuf[len++] = dstAdr;
            txBuf[len++] = srcAdr;
            txBuf[len++] = FTYPE.FTYPE_FIELDBUS;

            for (int i = 0; i < txData.talmero.payloadLength; i++)
                txBuf[len++] = txData.talmero.payload[i];

            TalmeroComWrite(comPort, txBuf, len, 0);
        }

        /// <summary>
        /// Unpacks only a payload of exactly 10 bytes, mirroring Fieldbus2MsgData. Any other length
        /// returns false with a record of zeros.
        /// </summary>
        public bool ParseFieldBusdata(MsgData rxData, out TALMERO_FIELDBUS_SP01075 fbData)
        {
            fbData = new TALMERO_FIELDBUS_SP01075();

            if (rxData.talmero.payloadLength == FIELDBUS_SP01075_DATA_SIZE)
            {
                fbData.cycId = (ushort)(rxData.talmero.payload[0] + (rxData.talmero.payload[1] << 8));
                fbData.toggle = rxData.talmero.payload[2];
                fbData.control = rxData.talmero.payload[3];
                fbData.data0 = (ushort)((rxData.talmero.payload[5] << 8) + rxData.talmero.payload[4]);
                fbData.data1 = (ushort)((rxData.talmero.payload[7] << 8) + rxData.talmero.payload[6]);
                fbData.mode = rxData.talmero.payload[8];
                fbData.status = rxData.talmero.payload[9];
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same for SP01262, requiring exactly 22 bytes.
        /// </summary>
        public bool ParseFieldBusdata(MsgData rxData, out TALMERO_FIELDBUS_SP01262 fbData)
        {
            fbData = new TALMERO_FIELDBUS_SP01262();

            if (rxData.talmero.payloadLength == FIELDBUS_SP01262_DATA_SIZE)
            {
                fbData.toggle = rxData.talmero.payload[0];
                fbData.control = rxData.talmero.payload[1];
                fbData.data0 = BitConverter.ToUInt32(rxData.talmero.payload, 2);
                fbData.data1 = BitConverter.ToUInt32(rxData.talmero.payload, 2 + 4);
                fbData.data2 = BitConverter.ToUInt32(rxData.talmero.payload, 2 + 4 + 4);
                fbData.data3 = BitConverter.ToUInt32(rxData.talmero.payload, 2 + 4 + 4 + 4);
                fbData.mode_status = BitConverter.ToUInt16(rxData.talmero.payload, 2 + 4 + 4 + 4 + 4);
                fbData.message = BitConverter.ToUInt16(rxData.talmero.payload, 2 + 4 + 4 + 4 + 4 + 2);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Answers a read or write request with a string value; ftype chooses which. The mode is
        /// fixed to MODE_USE_ADDR, and the 16-bit address goes low byte first (0x0130 as 30 01),
        /// followed by DType.String and the UTF-8 text.
        /// </summary>
        public void SendParaValueResponse_String(string comPort, byte DeviceAddress, byte ftype, int parAdr, string Value)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            var btmp = UTF8StringToArray(Value);

            txBuf[len++] = DeviceAddress; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = ftype;    /* Frame Type MEDIPROT_PD32_FTYPE_R_PARA_VAL or MEDIPROT_PD32_FTYPE_W_PARA_VAL          */
            txBuf[len++] = TalmeroProtocol.MODE_USE_ADDR;// Mode as request from MEDIPROT_PD32_FTYPE_R_PARA_VAL or MEDIPROT_PD32_FTYPE_W_PARA_VAL           
            txBuf[len++] = (byte)(parAdr & MAX_BUS_ADR);
            txBuf[len++] = (byte)((parAdr & 0xff00) >> 8);
            txBuf[len++] = (byte)DType.String;   // data type as param read request
            foreach (byte b in btmp)
            {
                txBuf[len++] = b;
            }
            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Broadcasts the AT-mode byte to address 0 with BROADCAST_TIMEOUT; the 6-byte buffer fits
        /// 4 bytes plus the CRC.
        /// </summary>
        public void SendATMode(string comPort, byte mode)
        {
            byte[] txBuf = new byte[6];
            var len = 0;

            txBuf[len++] = 0x00;     // broadcast
            txBuf[len++] = MyAddress;   // pc adr
            txBuf[len++] = FTYPE.AT_MODE;
            txBuf[len++] = mode;

            TalmeroComWrite(comPort, txBuf, len, BROADCAST_TIMEOUT);
        }

        /// <summary>
        /// Sends one byte of control-signal bits; ControlSignals reads the device's reply of the
        /// same frame type.
        /// </summary>
        public void SendControlSignal(string comPort, byte DeviceAddress, byte signals)
        {
            byte[] txBuf = new byte[6];
            var len = 0;

            txBuf[len++] = DeviceAddress;            /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.CONTROL_SIGNALS;   /* Frame Type          */
            txBuf[len++] = signals;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Returns the first payload byte of the CONTROL_SIGNALS reply from DeviceAddress.
        /// </summary>
        public int ControlSignals(string comPort, byte DeviceAddress, out byte signals, Func<MsgData> GetRxMsg)
        {
            signals = 0x00;
            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == DeviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                        case FTYPE.CONTROL_SIGNALS:   /* Frame Type          */
                            signals = msg.talmero.payload[0];
                            return RX_OK;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Joins settings with ';' and ends the text with EOS. The 102-byte buffer must also hold 4
        /// header bytes, the EOS and 2 CRC bytes, so the joined text must stay within 95 UTF-8
        /// bytes. For example, {"a","b"} sends a;b then EOS.
        /// </summary>
        public void SendTriggerMeasurement(string comPort, byte deviceAddress, byte measureType, string[] settings)
        {
            byte[] txBuf = new byte[102];
            var len = 0;

            txBuf[len++] = deviceAddress;   /* Destination Address */
            txBuf[len++] = MyAddress;       /* Source Address      */
            txBuf[len++] = FTYPE.TRIGGER_MEASUREMENT;   /* Frame Type          */
            txBuf[len++] = measureType;
            var para2Send = string.Join(";", settings);
            var btmp = UTF8StringToArray(para2Send);
            btmp.CopyTo(txBuf, len);
            len += btmp.Length;
            txBuf[len++] = FrameControl.EOS;
            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Payload: the new state as 1 or 0, the channel name with every "Keypad" removed
        /// ("Keypad3" becomes "3"), then EOS. The same 95-byte text limit applies.
        /// </summary>
        public void SendSwitchRelay(string comPort, byte deviceAddress, string channel, bool newState)
        {
            byte[] txBuf = new byte[102];
            var len = 0;

            txBuf[len++] = deviceAddress;           /* Destination Address */
            txBuf[len++] = MyAddress;               /* Source Address      */
            txBuf[len++] = FTYPE.SWITCH_RELAY;      /* Frame Type          */
            txBuf[len++] = Convert.ToByte(newState);
            var btmp = UTF8StringToArray(channel.Replace("Keypad", ""));
            btmp.CopyTo(txBuf, len);
            len += btmp.Length;
            txBuf[len++] = FrameControl.EOS;
            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// result is the first payload byte of the SWITCH_RELAY reply; any nonzero value gives
        /// true.
        /// </summary>
        public int SwitchRelay(string comPort, byte deviceAddress, out bool result, Func<MsgData> GetRxMsg)
        {
            result = false;
            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddress)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                        case FTYPE.SWITCH_RELAY:   /* Frame Type          */
                            result = Convert.ToBoolean(msg.talmero.payload[0]);
                            return RX_OK;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Sends 28 bytes of 0xFF straight to comWrite, with no SOF, EOF, CRC or escaping.
        /// </summary>
        public void SendTestFrame(string comPort)
        {
            byte[] bytes = {
                MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR,
                MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR,
                MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR,
                MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR, MAX_BUS_ADR };
            // Going around TalmeroComWrite also leaves bt unchanged.
            comWrite(comPort, bytes, bytes.Length, REPLY_TIMEOUT_MS, PROTOCOL.TALMERO);
        }

        /* append CRC, escape control bytes and send as framed telegram */
        private void TalmeroComWrite(string comPort, byte[] txBuf, int len, int timeout = REPLY_TIMEOUT_MS)
        {
            // Appends the CRC over destination through payload, low byte first, into txBuf itself,
            // so every caller's buffer needs 2 free bytes past len. It then writes SOF, each byte
            // prefixed by DBE when it is SOF, EOF or DBE, and EOF. Example: body 01 FF 00 with a
            // CRC of 0x1234 becomes F0 01 FF 00 34 12 F1, and a body byte F1 becomes F2 F1.
            byte[] frame = new byte[FRAME_BUFFER_SIZE];
            int frameLen = 0;

            ushort crc = CalcCrc(txBuf, 0, (uint)len);
            txBuf[len++] = (byte)(crc & MAX_BUS_ADR);
            txBuf[len++] = (byte)((crc & 0xff00) >> 8);

            frame[frameLen++] = FrameControl.SOF;
            for (int i = 0; i < len; i++)
            {
                if (txBuf[i] == FrameControl.EOF || txBuf[i] == FrameControl.SOF || txBuf[i] == FrameControl.DBE)
                    frame[frameLen++] = FrameControl.DBE;
                frame[frameLen++] = txBuf[i];
            }
            frame[frameLen++] = FrameControl.EOF;

            // Because bt is reset here, GetLastRxError reports only errors found since the last
            // send.
            bt = ERROR.NO_ERROR;
            comWrite(comPort, frame, frameLen, timeout, PROTOCOL.TALMERO);
        }

        /// <summary>
        /// Decodes one frame from a received block into msgData. decodedLength gives the bytes
        /// consumed through the frame's EOF, whether or not the CRC matched, and stays 0 when no
        /// EOF completed a frame.
        /// </summary>
        public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength)
        {
            return DecodeFrame(inData, ref msgData, ref decodedLength);
        }

        /// <summary>
        /// Scans byte by byte: SOF restarts the frame, DBE makes the next byte literal, EOF ends
        /// it, and other bytes are collected. At EOF the last two bytes are the CRC, low first,
        /// checked against CalcCrc over the rest. On a match the CRC is removed, bytes 0, 1 and 2
        /// become dst, src and ftype, and the remainder becomes the payload.
        /// </summary>
        private bool DecodeFrame(byte[] inData, ref MsgData msgData, ref int decodedLength)
        {
            byte rxByte;
            bool escaped;
            int frameLen = 0;
            decodedLength = 0;

            // Seven bytes is the shortest frame: SOF, three header bytes, two CRC bytes and EOF.
            if (inData.Length >= 7)
            {
                byte[] frame = new byte[inData.Length];
                escaped = false;
                for (int i = 0; i < inData.Length; i++)
                {
                    rxByte = inData[i];
                    // The write index starts over once it reaches FRAME_BUFFER_SIZE.
                    if (frameLen >= FRAME_BUFFER_SIZE)
                        frameLen = 0;

                    if (escaped)
                    {
                        frame[frameLen++] = rxByte;
                        escaped = false;
                        continue;
                    }

                    switch (rxByte)
                    {
                        case FrameControl.SOF:
                            frameLen = 0;
                            continue;
                        case FrameControl.EOF:
                            // An EOF after at most one collected byte holds no CRC and is ignored,
                            // so scanning goes on; a stray SOF EOF pair is one such case.
                            if (frameLen <= 1)
                                continue;

                            uint rxCrc = frame[frameLen - 2];
                            rxCrc += (uint)frame[frameLen - 1] << 8;
                            uint calcCrc = CalcCrc(frame, 0, (uint)(frameLen - 2));
                            // Set before the CRC check, so the caller can also skip past a corrupt
                            // frame.
                            decodedLength = i + 1;
                            if (rxCrc == calcCrc)
                            {
                                frameLen -= 2;
                                // Example: collected bytes 01 FF 20 AA BB plus 2 CRC bytes give
                                // frameLen 5 after the CRC is dropped, and payloadLen 2.
                                int payloadLen = frameLen - 3;
                                // A payload longer than msgData's payload array is rejected rather
                                // than copied.
                                if (payloadLen > msgData.talmero.payload.Length)
                                    return false;
                                msgData.protocolType = PROTOCOL.TALMERO;
                                msgData.talmero.frameLength = (ushort)frameLen;
                                msgData.talmero.dst = frame[0];
                                msgData.talmero.src = frame[1];
                                msgData.talmero.ftype = frame[2];
                                if (payloadLen > 0)
                                {
                                    msgData.talmero.payloadLength = (ushort)payloadLen;
                                    Array.Copy(frame, 3, msgData.talmero.payload, 0, payloadLen);
                                }
                                else
                                    msgData.talmero.payloadLength = 0;
                                return true;
                            }
                            Logger2.Error(string.Format(StringTable.RxCrcErrorFormat(), rxCrc, calcCrc));
                            return false;
                        case FrameControl.DBE:
                            escaped = true;
                            continue;
                    }
                    frame[frameLen++] = rxByte;
                }
            }
            return false;
        }

        /// <summary>
        /// Runs UpdateCrc over length bytes from start, beginning at 0; length 0 gives 0.
        /// </summary>
        private ushort CalcCrc(byte[] data, uint start, uint length)
        {
            ushort crc = 0;
            for (uint end = start + length, i = start; i < end; i++)
                UpdateCrc(ref crc, data[(int)i]);
            return (ushort)(crc & 0xffff);
        }

        /// <summary>
        /// Table-driven 16-bit CRC. Each byte is folded in as two 4-bit steps, high nibble first,
        /// using a 16-entry table parsed from hex strings supplied by StringTable.
        /// </summary>
        private void UpdateCrc(ref ushort crc, byte value)
        {
            uint idx;
            ushort[] table = new ushort[16];
            table[0] = Convert.ToUInt16(StringTable.CrcTable00(), 16);
            table[1] = Convert.ToUInt16(StringTable.CrcTable01(), 16);
            table[2] = Convert.ToUInt16(StringTable.CrcTable02(), 16);
            table[3] = Convert.ToUInt16(StringTable.CrcTable03(), 16);
            table[4] = Convert.ToUInt16(StringTable.CrcTable04(), 16);
            table[5] = Convert.ToUInt16(StringTable.CrcTable05(), 16);
            table[6] = Convert.ToUInt16(StringTable.CrcTable06(), 16);
            table[7] = Convert.ToUInt16(StringTable.CrcTable07(), 16);
            table[8] = Convert.ToUInt16(StringTable.CrcTable08(), 16);
            table[9] = Convert.ToUInt16(StringTable.CrcTable09(), 16);
            table[10] = Convert.ToUInt16(StringTable.CrcTable10(), 16);
            table[11] = Convert.ToUInt16(StringTable.CrcTable11(), 16);
            table[12] = Convert.ToUInt16(StringTable.CrcTable12(), 16);
            table[13] = Convert.ToUInt16(StringTable.CrcTable13(), 16);
            table[14] = Convert.ToUInt16(StringTable.CrcTable14(), 16);
            table[15] = Convert.ToUInt16(StringTable.CrcTable15(), 16);

            // Each step indexes the table with the top 4 CRC bits XOR the nibble, then XORs in the
            // CRC shifted left by 4. In the second step the whole byte is XORed, but & 15 keeps
            // only its low nibble.
            idx = (uint)(crc >> 12 ^ value >> 4);
            crc = (ushort)(table[(int)idx & 15] ^ crc << 4);
            idx = (uint)(crc >> 12 ^ value);
            crc = (ushort)(table[(int)idx & 15] ^ crc << 4);
        }

        /// <summary>
        /// True when count bytes from offset lie within length. It is written as offset &lt;=
        /// length - count so large values cannot overflow. Example: with length 10 and offset 8,
        /// count 2 fits but 3 does not; a negative offset or count fails.
        /// </summary>
        private static bool HasBytes(int length, int offset, int count)
        {
            return offset >= 0 && count >= 0 && offset <= length - count;
        }

        /// <summary>
        /// Records LENGTH_INVALID for GetLastRxError and returns RX_ERROR for the caller to pass
        /// on.
        /// </summary>
        private int RxLengthError()
        {
            bt = ERROR.LENGTH_INVALID;
            return RX_ERROR;
        }

        /// <summary>
        /// Clamps to 0..0xFFFF without swapping bytes: 70000 gives 0xFFFF and -5 gives 0. Callers
        /// then split the result low byte first.
        /// </summary>
        private ushort _talmeroProtocol_htons(int value)
        {
            if (value > 0xffff)
                return 0xffff;
            if (value < 0)
                return 0;
            return (ushort)value;
        }

        /// <summary>
        /// Decodes Length bytes as UTF-8 and trims trailing CR, LF and NUL; a Length of 0 or less
        /// gives an empty string.
        /// </summary>
        public string ArrayToUTF8String(byte[] ByteArray, int StartIndex, int Length)
        {
            if (Length > 0)
                return new UTF8Encoding().GetString(ByteArray, StartIndex, Length).TrimEnd('\r', '\n', '\0');

            return "";
        }

        /// <summary>
        /// Returns UTF-8 bytes with no terminator or length prefix; callers add EOS or rely on the
        /// frame length.
        /// </summary>
        public byte[] UTF8StringToArray(string String)
        {
            return new UTF8Encoding().GetBytes(String);
        }

        /// <summary>
        /// Sets bt from payload byte 0 of an ERROR frame, or to UNKNOWN_ERROR for any other frame,
        /// and shows a message box in both cases.
        /// </summary>
        private void TalmeroProtocol_GetLastRxError(MsgData msg)
        {
            if (msg.talmero.ftype == FTYPE.ERROR)
            {
                bt = (ERROR)msg.talmero.payload[0];
                TalmeroMessageBox.Show(StringTable.RxErrorText() + ((ERROR)msg.talmero.payload[0]).ToString(), StringTable.RxErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                return;
            }
            bt = ERROR.UNKNOWN_ERROR;
            TalmeroMessageBox.Show(StringTable.RxUnknownErrorText(), StringTable.RxErrorCaption(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
        }

        /// <summary>
        /// NO_ERROR right after a send; otherwise the last error recorded by a receive.
        /// </summary>
        public ERROR GetLastRxError()
        {
            return bt;
        }
    }

    /// <summary>
    /// Imported with using static so TalmeroProtocol uses TALMERO_MSG_HEADER_LEN without
    /// qualification.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// A decoded frame starts with dst, src and ftype ahead of its payload.
        /// </summary>
        public const int TALMERO_MSG_HEADER_LEN = 3;
    }
}
