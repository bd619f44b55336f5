/*
 * Adds bootloader exchanges and shared constants to TalmeroProtocol. Send/Recv pairs on BTL_ frame
 * types cover ping, start, device-name check, flash erase, numbered write packets and completion.
 * Each Recv drains GetRxMsg like the parameter methods and returns the device's one-byte code,
 * whose text BtlRet2String supplies; per its texts, a download must start with an erase. Also here
 * are the fieldbus record classes and sizes used by Fieldbus2MsgData and ParseFieldBusdata, the
 * flag and mode masks for parameter parsing, and record-data send helpers.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using App;
using Localization;
using static CYBERA.Global;

namespace CYBERA
{
    public partial class TalmeroProtocol
    {

        /// <summary>
        /// Text for each bootloader code read from payload byte 0 of BTL_ replies, plus
        /// BTL_TIMEOUT. A code missing from the table, such as BTL_PD32_ERROR_OFFSET (70), has no
        /// text.
        /// </summary>
        public static readonly ReadOnlyDictionary<int, string> BtlRet2String = new ReadOnlyDictionary<int, string>(new Dictionary<int, string>
            {
                {BTL_OK,                "No App available"},
                {BTL_WRONG_DEVICE,       "Wrong device name: Wrong device flashed!"},
                {BTL_NO_DEVICE_CHECK,      "No device name received"},
                {BTL_NOT_ERASED,        "Download did not start with erase request!"},
                {BTL_WRONG_WR_SEQ_NR,     "Wrong Write sequence nr"},
                {BTL_HEX_CRC_ERR,        "Hex file packet CRC error"},
                {BTL_HEX_LEN_ERR,       "Hex file packet ddata length error"},
                {BTL_FLASH_VERIFY_ERR,     "Flash verify Error: Wrong CRC calculated"},
                {BTL_WRONG_SEQ_NR,    "Wrong Write sequence nr"},
                {BTL_PREV_ERR,    "Error during last write action"},
                {BTL_NVM_MARK_ERR,    "Error during NVM_MARK check during Restart"},
                {BTL_APPL_ERR,    "Application did not responsed to Restart request"},
                {BTL_TIMEOUT,   "The connection during erase and write has been lost"},
                {BTL_SREC_CRC_ERR,    "SREC Packet CRC error"},
                {BTL_SREC_TYPE_ERR,    "SREC Packet Type error"},
                {BTL_FLASH_ACC_ERR,    "Error accessing flash memory"},
                {BTL_COMMON_ERR,    "Common error such as command unknown etc\nMaybe wrong/no BTL in Device flashed."},
                {BTL_PD32_WRONG_CHECKSUM, "PD32-Btl: Wrong checksum"},
                {BTL_PD32_ADDRESS_ALIGNMENT, "PD32-Btl: Address alignment error"},
                {BTL_PD32_WRONG_RANGE, "PD32-Btl: Address is out of valid range"},
                {BTL_PD32_PAGESIZE, "PD32-Btl: Pagesize error"},
                {BTL_PD32_NVM_ERASE, "PD32-Btl: Error while flash NVMCTRL_CTRLA.CMD:ER cmd"},
                {BTL_PD32_NVM_WRITEROW, "PD32-Btl: Error while flash NVMCTRL_CTRLA.CMD:WP cmd"},
                {BTL_PD32_NVM_WRITEWORD, "PD32-Btl: Error while flash NVMCTRL_CTRLA.CMD:WP cmd"},
                {BTL_PD32_NVM_LENGTH, "PD32-Btl: Length error"},
                {BTL_PD32_UNKNOWN_CMD, "PD32-Btl: Unknown command"},
                {BTL_PD32_START_APP, "PD32-Btl: Error while flash NVMCTRL_CTRLA.CMD:WP cmd"},
                {BTL_PD32_NO_APP, "PD32-Btl: Missing application"},
            }
        );

        /****************/
        /* bootloader   */
        /****************/
        /* message codes */
        public const byte BTL_OK = 0x0;
        /// <summary>
        /// Codes by range: 20 to 44 for device-name, erase and write-packet checks, 50 to 53 for
        /// sequence and restart, 60 to 63 for record and flash access, 71 to 81 for the BTL_PD32_
        /// group, and 128 for the timeout.
        /// </summary>
        public const byte BTL_WRONG_DEVICE = 20;
        public const byte BTL_NO_DEVICE_CHECK = 30;
        public const byte BTL_NOT_ERASED = 40;
        public const byte BTL_WRONG_WR_SEQ_NR = 41;
        public const byte BTL_HEX_CRC_ERR = 42;
        public const byte BTL_HEX_LEN_ERR = 43;
        public const byte BTL_FLASH_VERIFY_ERR = 44;
        public const byte BTL_WRONG_SEQ_NR = 50;
        public const byte BTL_PREV_ERR = 51;
        public const byte BTL_NVM_MARK_ERR = 52;
        public const byte BTL_APPL_ERR = 53;
        public const byte BTL_SREC_CRC_ERR = 60;
        public const byte BTL_SREC_TYPE_ERR = 61;
        public const byte BTL_FLASH_ACC_ERR = 62;
        public const byte BTL_COMMON_ERR = 63;
        /// <summary>
        /// Base the BTL_PD32_ codes count up from, so BTL_PD32_WRONG_CHECKSUM is 70 + 1 = 71.
        /// </summary>
        public const byte BTL_PD32_ERROR_OFFSET = 70;
        public const byte BTL_PD32_WRONG_CHECKSUM = 71;         // checksum in pd32 hexfile was wrong
        public const byte BTL_PD32_ADDRESS_ALIGNMENT = 72;      // address of pd32 hexfile line was damaged (not 32 bit alignment)
        public const byte BTL_PD32_WRONG_RANGE = 73;            // address of pd32 hexfile line was out of valid range
        public const byte BTL_PD32_PAGESIZE = 74;               // error in hexfile: a block exceeds the page size boundary
        public const byte BTL_PD32_NVM_ERASE = 75;              // error while flash NVMCTRL_CTRLA.CMD:ER cmd
        public const byte BTL_PD32_NVM_WRITEROW = 76;           // error while flash NVMCTRL_CTRLA.CMD:WR cmd
        public const byte BTL_PD32_NVM_WRITEWORD = 77;          // error while flash NVMCTRL_CTRLA.CMD:WP cmd
        public const byte BTL_PD32_NVM_LENGTH = 78;             // error in hexfile. e.g length <2 or > Pagesize
        public const byte BTL_PD32_UNKNOWN_CMD = 79;            // error. The bootloader does not recognize the sent command.
        public const byte BTL_PD32_START_APP = 80;              // error. The bootloader does not start the application.
        public const byte BTL_PD32_NO_APP = 81;                 // error. The bootloader does not has valid application.
        /// <summary>
        /// 128 equals PAR_ADR_MESSAGE_CODE (0x80), the starting btlRetCode of the receive methods
        /// below. A receive that finds no reply therefore leaves BTL_TIMEOUT in btlRetCode.
        /// </summary>
        public const byte BTL_TIMEOUT = 128;

        /// <summary>
        /// BTL_XON and BTL_XOFF are single bits, and BTL_XONXOFF (0x03) combines them.
        /// </summary>
        public const byte BTL_XON = 0x01;
        public const byte BTL_XOFF = 0x02;
        public const byte BTL_XONXOFF = 0x03;

        /* device info */
        public const byte MB_CYC_UPD = 0x01;
        /// <summary>
        /// Masks for the flag byte of each parameter-property record: MB_CYC_UPD sets CyclicUpdate
        /// and MB_DEF_IMP sets DefaultImport.
        /// </summary>
        public const byte MB_DEF_IMP = 0x02;

        /* mode flags */
        public const byte MODE_USE_ADDR = 0x01;
        /// <summary>
        /// Mode-byte bits for parameter reads and writes: MODE_USE_ADDR selects protocol address
        /// over index, and MODE_USE_ENUMSTR carries enum values as text.
        /// </summary>
        public const byte MODE_USE_ENUMSTR = 0x02;


        /* parameter addresses */
        public const int PAR_ADR_FW_VERSION = 0x10;
        /// <summary>
        /// Fixed parameter addresses. PAR_ADR_MESSAGE_CODE also seeds btlRetCode, and
        /// PAR_ADR_COMMENT fills the frame-type byte in SendDataRecConfig.
        /// </summary>
        public const int PAR_ADR_HW_VERSION = 0x20;
        public const int PAR_ADR_HW_VARIANT = 0x21;
        public const int PAR_ADR_SERIALNUMBER = 0x30;
        public const int PAR_ADR_COMMENT = 0x40;
        public const int PAR_ADR_BUS_ADDRESS = 0x50;
        public const int PAR_ADR_LANGUAGE = 0x60;
        public const int PAR_ADR_STATUS = 0x70;
        public const int PAR_ADR_MESSAGE_CODE = 0x80;     // =128
        public const int PAR_ADR_MESSAGE_BUFFER = 0x81;   // =129

        /* toggle bit mask */
        public const byte TOGGLE_MSK = 0x01;

        /// <summary>
        /// Fields of the 10-byte fieldbus record: cycId, toggle, control, two 16-bit data words,
        /// mode and status.
        /// </summary>
        public class TALMERO_FIELDBUS_SP01075
        {
            public ushort cycId;
            public byte toggle;
            public byte control;
            public ushort data0;
            public ushort data1;
            public byte mode;
            public byte status;
        }

        /// <summary>
        /// Fields of the 22-byte fieldbus record: two control bytes, four 32-bit data words and two
        /// 16-bit words.
        /// </summary>
        public class TALMERO_FIELDBUS_SP01262
        {
            public byte toggle;
            public byte control;
            public UInt32 data0;
            public UInt32 data1;
            public UInt32 data2;
            public UInt32 data3;
            public UInt16 mode_status;
            public UInt16 message;
        }

        /// <summary>
        /// SP01075 is the 2-byte cycId plus 8 raw bytes, 2 + 8 = 10. SP01262 is 2 + 4 × 4 + 2 + 2 =
        /// 22. ParseFieldBusdata requires these exact lengths.
        /// </summary>
        public const int FIELDBUS_SP01075_RAW_DATA_SIZE = 8;
        public const int FIELDBUS_SP01075_DATA_SIZE = 10;     /* FIELDBUS_SP01075_DATA_SIZE is for MEDIPROT_PD32_FTYPE_FIELDBUS and includes the cyclic access word:*/
        public const int FIELDBUS_SP01262_DATA_SIZE = 22;     /* FIELDBUS_SP01262_DATA_SIZE is for MEDIPROT_PD32_FTYPE_FIELDBUS and includes the cyclic access word */

        public enum SP01075_CTRL
        {
            SET_VALUE = 0x00,
            PAR_READ = 0x3C,
            PAR_WRITE = 0xE7,
            PAR_NOTEXIST = 0xA5,
            CMD_NOTEXIST = 0xA6,
            PING = 0x55,
            CONSOLE_MODE = 0x63,
            WRONG_CTRL = 0x99
        };

        public enum SP01075_MODE
        {
            PARAMETER = 0x01,
            RELEASE = 0x04,
            RELEASE_STATE = 0x10
        }

        /// <summary>
        /// Description holds display text for each status byte. F1 to F10 lie between 0x65 and
        /// 0x6F, and F11 and F12 share the values 0xA5 and 0xA6 of SP01075_CTRL.PAR_NOTEXIST and
        /// CMD_NOTEXIST.
        /// </summary>
        public enum SP01075_STATUS
        {
            [Description("Status: NOT READY")]
            NOT_READY = 0x00,

            [Description("Status: LOCK")]
            LOCK = 0x02,

            [Description("Status: READY")]
            READY = 0x03,

            [Description("Status: RELEASE")]
            RELEASE = 0xa,

            [Description("Status: SCAN")]
            SCAN = 0xb,

            [Description("F1: Error primary under-voltage")]
            F1_UV = 0x65, // 01100101 =101

            [Description("F2: Error primary over-voltage")]
            F2_OV = 0x66,

            [Description("F3: Error temperature")]
            F3_OT = 0x67,

            [Description("F4: Error over-current")]
            F4_OC = 0x68,

            [Description("F5: Error amplitude limit")]
            F5_OUTSTAGE = 0x69,

            [Description("F6: Time out:Error automatic frequency correction")]
            F6_TIMEOUT = 0x6a,

            [Description("F7: Error vibration sensor")]
            F7_VIB_SENS = 0x6b,

            [Description("F8: Error frequency input")]
            F8_SCAN = 0X6f,

            [Description("F9: Fieldbus module incorrect")]
            F9_BUS_MODUL = 0x6c,

            [Description("F10: Error ultrasonic frequency")]
            F10_FREQUENCY = 0x6d,

            [Description("F11: Parameter does not exist")]
            F11_PAR_NOTEXIST = 0xA5, // =165

            [Description("F12: Command does not exist")]
            F12_CMD_NOTEXIST = 0xA6
        }

        public const int PA030_STR_FbPcbFWVersion = 41008;
        public const int PA031_STR_FbPcbSerialNumber = 41009;
        public const int PA032_STR_FbPcbProdDate = 41010;
        public const int PA033_STR_FbStationName = 41011;
        public const int PA040_STR_FbProtocol = 41024;
        public const int PA041_STR_FbIP = 41025;
        public const int PA050_ENUM_FbPortStatus0 = 41040;
        public const int PA051_ENUM_FbPortStatus1 = 41041;

        public enum SP01262_CTRL
        {
            PAR_READ = 0x00,
            PAR_WRITE = 0x01,
            SET_VALUE = 0x02,          /* set value: amplitude, intensity or frequency - depends on the control mode and value of parameter 6400 */
            EXT_SET_VALUE = 0x03,      /* external set value: amplitude, intensity or frequency - depends on the control mode and value of parameter 6400 */
            PING = 0xA0,
            CONSOLE_MODE = 0xA1,
            CMD_NOTEXIST = 0xE0,  // command does not exist
            PAR_NOTEXIST = 0xE1,  // parameter does not exist
            PAR_LIMITS = 0xE2,    // parameter is outside range
            SET_ERROR = 0xE3,     // set ultrasonics caused an error
            NO_CONNECTION = 0xE4  // ultrasonics switched off because of missing fieldbus connection
        };

        /// <summary>
        /// Bits of the SP01262 mode word; FIELDBUS_ERROR is the top bit, 0x8000.
        /// </summary>
        public enum SP01262_MODE
        {
            ENABLE = 0x1,
            RESONANCE_SEARCH = 0x2,
            FAIL_RESET = 0x4,
            FIELDBUS_ERROR = 0x8000
        }

        /// <summary>
        /// Bit flags of the SP01262 status word, so several can be set at once; 0x09 is
        /// ENABLE_P7040 together with WARNING.
        /// </summary>
        public enum SP01262_STATUS
        {
            [Description("Status: ENABLE P7040")]
            ENABLE_P7040 = 0x01,

            [Description("Status: ENABLE P7050")]
            ENABLE_P7050 = 0x02,

            [Description("Status: FAILURE")]
            FAILURE = 0x4,

            [Description("Status: WARNING")]
            WARNING = 0x08,

            [Description("Status: STO ACTIVE")]
            STO = 0x10,

            [Description("Status: VOLTAGE LIMIT")]
            VOLTAGE_LIMIT = 0x20,

            [Description("Status: CURRENT LIMIT")]
            CURRENT_LIMIT = 0x40,

            [Description("Status: FREQUENCY LIMIT")]
            RESONANCE_SEARCH_ACTIVE = 0x80,

            [Description("Status: INIT SEQUENCE")]
            INIT_SEQUENCE = 0x8000
        }

        /// <summary>
        /// Pings the default bootloader address 0xE0.
        /// </summary>
        public void SendBtlPing(string comPort)
        {
            SendBtlPing(comPort, DEFAULT_BTL_ADR);
        }

        /// <summary>
        /// Same three-byte layout as the address ping, with frame type BTL_PING and the caller's
        /// timeout.
        /// </summary>
        public void SendBtlPing(string comPort, byte btlAdr, int timeout = REPLY_TIMEOUT_MS)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = btlAdr;                    /* Destination Address */
            txBuf[len++] = MyAddress;                 /* Source Address      */
            txBuf[len++] = FTYPE.BTL_PING;            /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, timeout);
        }

        /// <summary>
        /// Returns the source of the first BTL_PING reply from any sender. An ERROR frame shows a
        /// message with its first payload byte, but unlike the other receive methods it does not
        /// set bt, and reading goes on.
        /// </summary>
        public bool RecvBtlPing(string comPort, out byte DeviceAddress, Func<string, MsgData> GetRxMsg)
        {
            DeviceAddress = 0;

            MsgData msg;
            while ((msg = GetRxMsg(comPort)) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ERROR:
                            TalmeroMessageBox.Show("Bootloader ping failed: Wrong header.\nRx-Ftype: " + msg.talmero.payload[0].ToString(StringTable.BtlPingFtypeFormat()) + "\nExit app and retry.", StringTable.BtlPingCaption(), MessageBoxButtons.OK, MessageBoxIcon.Hand);
                            break;
                        case FTYPE.BTL_PING:
                            DeviceAddress = msg.talmero.src;
                            return true;
                    }
                }
            }

            return false;
        }



        public void SendBtlStart(string comPort, byte deviceAddr)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = deviceAddr; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.BTL_START;     /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Returns payload byte 0 of the BTL_START acknowledgement as btlRetAdr.
        /// </summary>
        public int RecvBtlStart(string comPort, byte deviceAddr, out byte btlRetAdr, Func<MsgData> GetRxMsg)
        {
            btlRetAdr = 0x00;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddr)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                        case FTYPE.BTL_START:
                            Logger2.Debug("received bootload start request ack");
                            btlRetAdr = msg.talmero.payload[0];
                            return RX_OK;
                    }
                }
            }

            return RX_NULL;
        }

        /// <summary>
        /// Sends the expected device name as UTF-8 with no terminator; the frame length marks its
        /// end. RecvBtlCheckDevice returns the code the bootloader answers with, for example
        /// BTL_WRONG_DEVICE (20).
        /// </summary>
        public void SendBtlCheckDevice(string comPort, byte deviceAddr, string mfwDevice)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = deviceAddr; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.BTL_DEVICE_NAME;     /* Frame Type          */

            var device_name = UTF8StringToArray(mfwDevice);
            device_name.CopyTo(txBuf, len);
            len += device_name.Length;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        public int RecvBtlCheckDevice(string comPort, byte deviceAddr, out byte btlRetCode, Func<MsgData> GetRxMsg)
        {
            btlRetCode = PAR_ADR_MESSAGE_CODE;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddr)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;

                        case FTYPE.BTL_DEVICE_NAME:
                            Logger2.Debug("received send device name request ack");
                            btlRetCode = msg.talmero.payload[0];
                            return RX_OK;
                    }
                }
            }

            return RX_NULL;
        }

        public void SendBtlFlashErase(string comPort, byte deviceAddr)
        {
            byte[] txBuf = new byte[RXBUF_SIZE];
            var len = 0;

            txBuf[len++] = deviceAddr; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.BTL_FLASH_ERASE;     /* Frame Type          */

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Besides the final BTL_FLASH_ERASE acknowledgement, erase-step frames return RX_STEP with
        /// their code, so the caller can keep waiting for the final one.
        /// </summary>
        public int RecvBtlFlashErase(string comPort, byte deviceAddr, out byte btlRetCode, Func<MsgData> GetRxMsg)
        {
            btlRetCode = PAR_ADR_MESSAGE_CODE;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddr)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.BTL_FLASH_ERASE:
                            Logger2.Debug("received flash erase request ack");
                            btlRetCode = msg.talmero.payload[0];
                            return RX_OK;
                        case FTYPE.ERROR:
                            TalmeroProtocol_GetLastRxError(msg);
                            return RX_ERROR;
                        case FTYPE.BTL_FLASH_ERASE_STEP: // erase step
                            btlRetCode = msg.talmero.payload[0];
                            return RX_STEP;
                    }
                }
            }
            return RX_NULL;
        }

        /// <summary>
        /// Payload: a 4-byte sequence number from BitConverter in host byte order, then the data
        /// bytes. The FRAME_BUFFER_SIZE buffer must also hold 3 header bytes, 4 sequence bytes and
        /// 2 CRC bytes, so hexData may be up to 2991 bytes.
        /// </summary>
        public void SendBtlFlashWrite(string comPort, byte deviceAddr, uint seqNr, byte[] hexData)
        {
            byte[] txBuf = new byte[FRAME_BUFFER_SIZE];
            var len = 0;

            txBuf[len++] = deviceAddr; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.BTL_FLASH_WRITE;     /* Frame Type          */

            var bSeqNr = BitConverter.GetBytes(seqNr);
            bSeqNr.CopyTo(txBuf, len);
            len += bSeqNr.Length;

            hexData.CopyTo(txBuf, len);
            len += hexData.Length;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Returns payload byte 0 of the BTL_FLASH_WRITE acknowledgement; BtlRet2String gives its
        /// text.
        /// </summary>
        public int RecvBtlFlashWrite(string comPort, byte deviceAddr, out byte btlRetCode, Func<MsgData> GetRxMsg)
        {
            btlRetCode = PAR_ADR_MESSAGE_CODE;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddr)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.BTL_FLASH_WRITE:
                            Logger2.Debug("received flash write request ack");
                            btlRetCode = msg.talmero.payload[0];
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
        /// Sends only a sequence number, with no data, under BTL_FLASH_COMPLETE.
        /// </summary>
        public void SendBtlFlashComplete(string comPort, byte deviceAddr, uint seqNr)
        {
            byte[] txBuf = new byte[FRAME_BUFFER_SIZE];
            var len = 0;

            txBuf[len++] = deviceAddr; /* Destination Address */
            txBuf[len++] = MyAddress;     /* Source Address      */
            txBuf[len++] = FTYPE.BTL_FLASH_COMPLETE;     /* Frame Type          */

            var bSeqNr = BitConverter.GetBytes(seqNr);
            bSeqNr.CopyTo(txBuf, len);
            len += bSeqNr.Length;

            TalmeroComWrite(comPort, txBuf, len, REPLY_TIMEOUT_MS);
        }

        public int RecvBtlFlashComplete(string comPort, byte deviceAddr, out byte btlRetCode, Func<MsgData> GetRxMsg)
        {
            btlRetCode = PAR_ADR_MESSAGE_CODE;

            MsgData msg;
            while ((msg = GetRxMsg()) != null)
            {
                if (msg.talmero.frameLength >= TALMERO_MSG_HEADER_LEN && msg.talmero.src == deviceAddr)
                {
                    switch (msg.talmero.ftype)
                    {
                        case FTYPE.BTL_FLASH_COMPLETE:
                            Logger2.Debug("received write complete ack");
                            btlRetCode = msg.talmero.payload[0];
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
        /// The caller supplies the whole frame. Bytes 0 to 2 are overwritten here, and the record
        /// data starts at byte 3. structLen counts all of them, and data needs 2 more bytes for the
        /// CRC.
        /// </summary>
        public void SendDataRecConfig(string comPort, byte deviceAddr, byte[] data, int structLen)
        {
            //fill fixed bytes
            data[0] = deviceAddr;
            data[1] = MyAddress;
            // PAR_ADR_COMMENT (0x40) has the same value as FTYPE.FTYPE_REC_CFG, so this byte is
            // sent as the frame type.
            data[2] = PAR_ADR_COMMENT;
            TalmeroComWrite(comPort, data, structLen, REPLY_TIMEOUT_MS);
        }

        /// <summary>
        /// Polls for record data with an FTYPE_REC_DATA frame and no payload; the 10-byte buffer
        /// fits 3 header bytes and 2 CRC bytes.
        /// </summary>
        public void SendDataRecPoll(string comPort, byte deviceAddr)
        {
            byte[] txBuf = new byte[FIELDBUS_SP01075_DATA_SIZE];
            int wLen = 0;
            txBuf[wLen++] = deviceAddr;           /* Destination Address */
            txBuf[wLen++] = MyAddress;            /* Source Address      */
            txBuf[wLen++] = FTYPE.FTYPE_REC_DATA; /* rec frame poll command */
            TalmeroComWrite(comPort, txBuf, wLen, REPLY_TIMEOUT_MS);
        }
    }
}
