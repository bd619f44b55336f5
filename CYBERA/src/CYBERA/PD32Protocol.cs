#region using
using App;
using Localization;
using CYBERA;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
#endregion

namespace CYBERA
{
    /// <summary>
    /// Instances keep per-connection state (last config command, diagnostic snapshots, current
    /// device type), while the write handler and the last echo test vector are static and therefore
    /// shared by all instances.
    /// </summary>
    public class PD32Protocol
    {
        #region Protocol version
        public const string PROTOCOL_V_DESC = "PD32";
        #endregion

        #region Delegate functions
        /// <summary>
        /// Delegate für das Einfügen in die Tx-Sendeliste
        /// </summary>
        private static Action<string, byte[], int, int, PROTOCOL> ComWrite;
        #endregion

        #region member

        /// <summary>
        /// Service numbers that go in the low nibble of a frame's first byte; replies keep the
        /// number there and also set SERVICE_REPLY, so receivers compare (service &amp;
        /// SERVICE_TYPE_MSK) with these values. Example: a reply service byte 0x82 masks to 0x02,
        /// SERVICE_PARADESK.
        /// </summary>
        public class SERVICE
        {
            public const byte SERVICE_CONFIG        = 0x00;
            public const byte SERVICE_BOOTLOADER    = 0x01;
            public const byte SERVICE_PARADESK      = 0x02;
            public const byte SERVICE_CMDLINE       = 0x03;    // PMOD command line
            public const byte SERVICE_DIAGNOSTIC    = 0x04;    // digital/analog in/ PWM out
            public const byte SERVICE_PLC           = 0x05;    // SPS functionality
            public const byte SERVICE_SONIXS        = 0x06;
            public const byte SERVICE_RECORDER      = 0x07;
            public const byte SERVICE_DRIVE         = 0x08;    // drive plus Sonix syntax
            public const byte SERVICE_DRIVE_PAPST   = 0x09;
            public const byte SERVICE_RS485_OU      = 0x0A;

            public const byte SERVICE_ECHO          = 0x0F;
        }

        /// <summary>
        /// Error codes carried in bits 4..6 of a reply's service byte (SERVICE_ERROR_MSK). Example:
        /// service byte 0x92 gives 0x92 &amp; 0x70 = 0x10, SERR_WRONG_CHECKSUM, while 0x92 &amp;
        /// 0x0F still names service 0x02.
        /// </summary>
        public class SERVICE_ERROR
        {
            public const byte SERR_NO_ERROR         = 0x00;
            public const byte SERR_WRONG_CHECKSUM   = 0x10;
            public const byte SERR_WRONG_SERVICE    = 0x20;
        }

        public const int BAUDRATE               = 115200;

        // device addresses used for the PD32 protocol
        public const byte BSG_ADR               = 35;
        /// <summary>
        /// Default bus addresses of the detection table; several rows share one address (41 is used
        /// by four rows, 25 by two), so an address alone does not identify a row.
        /// </summary>
        public const byte ECOB_ADR              = 41;
        public const byte MSCB_USB_ADR          = 77;
        public const byte SONIX_DEFAULT_ADR     = 30;
        public const byte SONIX_PARAM_ADR       = 80;
        public const byte SONIX_BTL_ADR         = 83;
        public const byte MOBO_BTL_ADR          = 85;
        public const byte MOBO_SYS_ADR          = 86;
        public const byte MOBO_APPL_ADR         = 25;

        /// <summary>
        /// Largest value a one-byte bus address can hold.
        /// </summary>
        public const int MAX_BUS_ADR            = 255;
        public const int MAX_TIMEOUT_RETRIES    = 3;

        /// <summary>
        /// Frame layout shared by DoSend and RxDecode: the header is service byte, bus address and
        /// a 16-bit little-endian payload length, the tail is one checksum byte. OVERHEAD_SIZE is
        /// therefore 5, a 2-byte payload becomes a 7-byte frame, and MAX_FRAME_SIZE is 605.
        /// </summary>
        public const int  HEADER_SIZE           = 4;
        public const int  TAIL_SIZE             = 1;
        public const int  OVERHEAD_SIZE         = HEADER_SIZE + TAIL_SIZE;
        public const int  MAX_DATA_SIZE         = 600;
        public const int  MAX_FRAME_SIZE        = MAX_DATA_SIZE + OVERHEAD_SIZE;

        /// <summary>
        /// Masks inside the 16-bit services field where bit n stands for service number n:
        /// SERVICE_BOOTLOADER (1) maps to 1 &lt;&lt; 1 = 0x0002 and SERVICE_RS485_OU (0x0A) to 1
        /// &lt;&lt; 10 = 0x0400, matching how ParseConfigResponse builds the field from a list of
        /// service numbers.
        /// </summary>
        public const UInt16 SERVICE_BOOTLOADER_BIT  = 0x0002;   // 2
        public const UInt16 SERVICE_PARADESK_BIT    = 0x0004;   // 4
        public const UInt16 SERVICE_RECORDER_BIT    = 0x0080;   // 128
        public const UInt16 SERVICE_RS485_OU_BIT    = 0x0400;   // 1024

        /// <summary>
        /// Split of the service byte: bits 0..3 service number, bits 4..6 error code, bit 7 reply
        /// flag. RxDecode also uses the reply bit to recognise a stray leading zero byte in front
        /// of a frame.
        /// </summary>
        public const byte SERVICE_TYPE_MSK      = 0x0F;
        public const byte SERVICE_ERROR_MSK     = 0x70;     // 3 bit available
        public const byte SERVICE_REPLY         = 0x80;     // 1=Reply [set by server only]

        #region device detection

        public const string UNKNOWN_DEVICE_NAME = "SP0????";

        public const UInt32 H_HEADER_BEGIN      = 0xBADEAFFE;
        /// <summary>
        /// UInt32.MaxValue in mcgId marks a row without an MCG file, as used by the MOBO rows of
        /// the detection table.
        /// </summary>
        public const UInt32 NO_MCG_FILE         = UInt32.MaxValue;

        /// <summary>
        /// Device properties used for detection
        /// </summary>
        public class PD32DeviceData
        {
            /// <summary>
            /// One detection table row: busAdr and deviceType locate the device, mcgId and imgId
            /// identify its firmware image, name and mcgDeviceDesc are the strings the lookups
            /// return and match, and ulBtl and ulPar are the minimum user levels tested in
            /// GetDeviceDetectionAddressList.
            /// </summary>
            public int id;
            public byte busAdr;
            public DEVICE_TYPE deviceType;
            public UInt32 mcgId;
            public UInt32 imgId;
            public bool btlSupport;
            public string name;
            public string mcgDeviceDesc;
            public UserLevel2 ulBtl;
            public UserLevel2 ulPar;

            /// <summary>
            /// Plain field-by-field copy, used both for the static table rows and for the
            /// placeholder rows returned when a lookup finds nothing.
            /// </summary>
            public PD32DeviceData(int i, byte b, DEVICE_TYPE t, UInt32 mcg, UInt32 img, Boolean btl, string n, string m, UserLevel2 ulB, UserLevel2 ulP)
            {
                id = i;
                busAdr = b;
                deviceType = t;
                mcgId = mcg;
                imgId = img;
                btlSupport = btl;
                name = n;
                mcgDeviceDesc = m;
                ulBtl = ulB;
                ulPar = ulP;
            }
        }

        /// <summary>
        /// Liste aller im Projekt befindlichen Geräte
        /// </summary>
        private static readonly List<PD32DeviceData> detListDeviceData = new List<PD32DeviceData>
        {
            //   id, busAdr, devicetype, mcgid, imgid, bootloader, device name,    MCG Name
            new PD32DeviceData(1, MSCB_USB_ADR, DEVICE_TYPE.DEV_TYPE_MSCB       ,  2, 1,    true, StringTable.SP00056(),              "USB2MSCB"              , UserLevel2.UL_P, UserLevel2.UL_R),
            new PD32DeviceData(2, BSG_ADR,      DEVICE_TYPE.DEV_TYPE_BSG        ,  4, 200,  false, StringTable.SP00036_SR(),          ""                      , UserLevel2.UL_P, UserLevel2.UL_R),
            new PD32DeviceData(3, SONIX_DEFAULT_ADR,      DEVICE_TYPE.DEV_TYPE_SONIXS     , 156, 100,  false, StringTable.StringSlot025(),            StringTable.SP00055()             , UserLevel2.UL_P, UserLevel2.UL_R),
            new PD32DeviceData(4, MOBO_BTL_ADR, DEVICE_TYPE.DEV_TYPE_MOBO,     UInt32.MaxValue, 1000, true,  StringTable.SP005(),              "",                         UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(5, MOBO_SYS_ADR, DEVICE_TYPE.DEV_TYPE_MOBO,     UInt32.MaxValue, 1000, true,  StringTable.SP00053_4(),          "",                         UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(6, MOBO_APPL_ADR,DEVICE_TYPE.DEV_TYPE_MOBO,     UInt32.MaxValue, 1010, true,  StringTable.SP00053_3(),          "",                         UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(7, MOBO_APPL_ADR, DEVICE_TYPE.DEV_TYPE_MOBO,     UInt32.MaxValue, 1030, true, StringTable.SP00043(),              "",                         UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(8, ECOB_ADR,  DEVICE_TYPE.DEV_TYPE_RS485_OU, 119, 1100, true,  StringTable.SP00036_1(),              StringTable.OperatingSxC(),UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(9, ECOB_ADR,  DEVICE_TYPE.DEV_TYPE_RS485_OU, 120, 1101, true,  StringTable.SP00036_2(),              StringTable.OperatingJxC(),         UserLevel2.UL_B, UserLevel2.UL_R),
            new PD32DeviceData(10, ECOB_ADR, DEVICE_TYPE.DEV_TYPE_RS485_OU, 119, 904,  true,  StringTable.SP0465(),                   "",                         UserLevel2.UL_B, UserLevel2.UL_P),
            new PD32DeviceData(11, ECOB_ADR, DEVICE_TYPE.DEV_TYPE_RS485_OU, 120, 904,  true,  StringTable.SP00055_op(),               "",                         UserLevel2.UL_B, UserLevel2.UL_P),
        };

        /// <summary>
        /// Builds the set of bus addresses to probe during detection at user level ul. A row
        /// qualifies when ul reaches its ulPar, or when it supports the bootloader and ul reaches
        /// its ulBtl; an empty pd32Devices list accepts any device type, otherwise only listed
        /// types pass. Because rows share addresses, the first qualifying row in table order is the
        /// one kept: at MOBO_APPL_ADR (25) the rows with id 6 and 7 have identical levels and type,
        /// so id 6 is returned.
        /// </summary>
        public Dictionary<byte, PD32DeviceData> GetDeviceDetectionAddressList(UserLevel2 ul, List<DEVICE_TYPE> pd32Devices)
        {
            Dictionary<byte, PD32DeviceData> rDict = new Dictionary<byte, PD32DeviceData>();
            foreach (PD32DeviceData tempCfg in detListDeviceData)
            {
                if ( (((tempCfg.btlSupport) && (ul >= tempCfg.ulBtl)) || (ul >= tempCfg.ulPar)) )
                {
                    if ((pd32Devices.Count == 0) || (pd32Devices.Contains(tempCfg.deviceType)))
                    {
                        // Keys must be unique, so later rows with an address already taken are
                        // dropped instead of letting Dictionary.Add throw ArgumentException.
                        if (!rDict.ContainsKey(tempCfg.busAdr))
                        {
                            rDict.Add(tempCfg.busAdr, tempCfg);
                        }
                    }
                }
            }
            return rDict;
        }

        /// <summary>
        /// Looks up a row by bus address plus firmware identity. At MOBO_BTL_ADR the first row with
        /// that address is returned whatever mcgNr and imgNr are; at other addresses both ids must
        /// match. A miss returns a new placeholder row with id 0 and DEV_TYPE_UNUSED, never null.
        /// Example: adr 41, mcgNr 120, imgNr 1101 returns the row with id 9, while adr 41, mcgNr
        /// 119, imgNr 904 returns the row with id 10.
        /// </summary>
        public PD32DeviceData GetDetectionListDeviceData(byte adr, uint mcgNr, int imgNr)
        {
            PD32DeviceData dd = new PD32DeviceData(0, 0, DEVICE_TYPE.DEV_TYPE_UNUSED, 0, 0, false, StringTable.StringSlot016(), StringTable.StringSlot016(), UserLevel2.UL_R, UserLevel2.UL_R);
            foreach (PD32DeviceData tempCfg in detListDeviceData)
            {
                if (tempCfg.busAdr == adr)
                {
                    if(adr == MOBO_BTL_ADR)
                    {
                        return tempCfg;
                    }
                    if ((tempCfg.imgId == imgNr) && (tempCfg.mcgId == mcgNr))
                    {
                        return tempCfg;
                    }
                }
            }
            return dd;
        }

        /// <summary>
        /// Returns the first row with both this address and this device type; ParseConfigResponse
        /// uses it to build a header for short image header replies. Address 41 with
        /// DEV_TYPE_RS485_OU matches ids 8 to 11, and id 8 wins because it comes first. A miss
        /// gives the same placeholder row as the overload above.
        /// </summary>
        public PD32DeviceData GetDetectionListDeviceData(byte adr, DEVICE_TYPE devType)
        {
            PD32DeviceData dd = new PD32DeviceData(0, 0, DEVICE_TYPE.DEV_TYPE_UNUSED, 0, 0, false, StringTable.StringSlot016(), StringTable.StringSlot016(), UserLevel2.UL_R, UserLevel2.UL_R );
            foreach (PD32DeviceData tempCfg in detListDeviceData)
            {
                if ((tempCfg.busAdr == adr) && (tempCfg.deviceType == devType))
                {
                    return tempCfg;
                }
            }
            return dd;
        }

        /// <summary>
        /// Returns the name of the first row whose mcgId and imgId both match, ignoring the bus
        /// address, or null when none does; ParseConfigResponse keeps the previous name in the null
        /// case. Example: mcgNr 119 with imgNr 1100 yields the name of the row with id 8.
        /// </summary>
        public string GetDetectionListDeviceName(int mcgNr, int imgNr)
        {
            string devName = null;
            foreach (PD32DeviceData tempCfg in detListDeviceData)
            {
                if ((tempCfg.imgId == imgNr) && (tempCfg.mcgId == mcgNr))
                {
                    devName = tempCfg.name;
                    break;
                }
            }
            return devName;
        }

        /// <summary>
        /// True when some table row pairs exactly this device name with this MCG description; both
        /// comparisons are ordinal string equality.
        /// </summary>
        public bool CheckMatchingMcgDeviceName(string deviceName, string mcgName)
        {
            foreach (PD32DeviceData tempCfg in detListDeviceData) {
                if((tempCfg.name == deviceName) && (tempCfg.mcgDeviceDesc == mcgName))
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        /// <summary>
        /// PD32 DEVICE_TYPE Id[8:15];      // 1=MSCB312, 2=SONIX, 3=PLC, 4=OEMIFC, 5=DRV_DUNKER, 6=DRV_PAPST, 7=BSG, 8=MOBO, 9=MOBO_BTL, 10=SHCM, 11=SSCM, 12=RS485_OU
        /// </summary>
        public enum DEVICE_TYPE
        {
            /// <summary>
            /// These numbers travel as byte 3 of config replies and CFG_ADR_SET payloads and are
            /// cast straight from the received byte, so each member must keep its value.
            /// </summary>
            DEV_TYPE_UNUSED = 0,
            DEV_TYPE_MSCB,    // 1
            DEV_TYPE_SONIXS,  // 2
            DEV_TYPE_PLC,     // 3
            DEV_TYPE_OEMIFC,  // 4
            DEV_TYPE_DRV_DUNKER,    // 5
            DEV_TYPE_DRV_PAPST,     // 6
            DEV_TYPE_BSG,     // 7
            DEV_TYPE_MOBO,     // 8
            DEV_TYPE_MOBO_BTL,     // 9
            DEV_TYPE_SHCM,     // 10
            DEV_TYPE_SSCM,     // 11
            DEV_TYPE_RS485_OU,     // 12
        }
        /// <summary>
        /// object properiets for the current device type
        /// from the connected device received by config response
        /// see PD32 protocol config service
        /// </summary>
        public DEVICE_TYPE CurrentDeviceType { get; set; }

        /// <summary>
        /// Config command of the last config send, set by SendCheckDevice, SendDetectDevice,
        /// SetDeviceAdr, SendBtlStart and SendGetImgHeader and read by ParseConfigResponse to
        /// choose how the next reply is read. A config send and its parse must therefore not be
        /// interleaved with another config send on the same instance.
        /// </summary>
        private CFG_CMD cfgCmd;
        /// <summary>
        /// Random test vector of the last SendEchoFrame. Being static, it is shared by all
        /// instances, and it starts out null, so ParseEchoResponse needs a SendEchoFrame before it.
        /// </summary>
        private static byte[] echoData;
        /// <summary>
        /// Latest diagnostic snapshots, overwritten by ParseDiagnosticResponse according to the
        /// reply length and read by GetDiagnosticIoValue and GetDiagnosticAnaInValue; both start
        /// zero-filled. moBoDiagData also supplies the PWM and ADC handle tables.
        /// </summary>
        private MscbDiagdata mscbDiagData = new MscbDiagdata();
        private MoBoDiagdata moBoDiagData = new MoBoDiagdata();
        
        #region COB/ECOB operation unit member
        /// <summary>
        /// Text for each operation unit kind reported in byte 1 of OU replies; a code outside the
        /// three keys is not in the dictionary, and its indexer would throw KeyNotFoundException.
        /// </summary>
        public readonly ReadOnlyDictionary<OperationUnitType, string> OpUnitType2String = new ReadOnlyDictionary<OperationUnitType, string>(new Dictionary<OperationUnitType, string>() { { OperationUnitType.OUT_NONE, StringTable.NoOperatingdevice() }, { OperationUnitType.OUT_COB, StringTable.OperatingSxC() }, { OperationUnitType.OUT_ECOB, StringTable.OperatingJxC() } });
 
        /// <summary>
        /// Codes the unit reports in byte 1 of each OU reply; OUT_COB and OUT_ECOB choose how
        /// OU_ParseResponse reads cyclic key data.
        /// </summary>
        public enum OperationUnitType
        {
            OUT_NONE = 0,
            OUT_COB = 0x81,
            OUT_ECOB = 0x82,
        }

        /// <summary>
        /// Request ids: each OU_ send method writes one of these numbers into payload byte 0 (0
        /// unit type, 1 cyclic, 2 light, 3 key LED, 4 display text, 5 digital output, 6 type plate,
        /// 7 power-on data), and replies echo it in byte 0 so OU_ParseResponse can dispatch on it.
        /// </summary>
        public enum RequestType
        {
            RT_KindOfOperationUnit = 0,
            RT_CyclicRequest,
            RT_AssignLightState,
            RT_AssignKeyLED,
            RT_AssignDisplayText,
            RT_AssignDigitalOutput,
            RT_ReadDigitalTypePlate,
            RT_SetPowerOnData,
            RT_UNKNOWN = 0xFF,
        }

        /// <summary>
        /// Fields 1..7 are UInt32 values and 0 asks for all of them at once. DTPF_SIZE (8) sizes
        /// P32OpUnitData.dtpfData so a field's number is its array index, with index 0 left unused.
        /// </summary>
        public enum DigitalTypePlateField
        {
            DTPF_Field_All = 0,
            DTPF_All = DTPF_Field_All,
            DTPF_ComponentType,
            DTPF_ComponentSerial,
            DTPF_HardwareVersion,
            DTPF_FirmwareVersion,
            DTPF_BootloaderVersion,
            DTPF_CheckDate,
            DTPF_CheckTime,
            DTPF_SIZE,  // end

            /// <summary>
            /// Marks that the last OU reply carried no type plate field; OU_ParseResponse resets
            /// the response field to this before decoding every reply.
            /// </summary>
            DTPF_NONE = 0xFF,
        }

        ///============ Light State ============
        public const byte LS_SWITCH_MSK = 0x03;
        /// <summary>
        /// Light state byte: bits 0..1 select the switch, bits 3..5 the blink mode, bits 6..7 the
        /// colour. Example: LS_ECOB_S18D1 | LS_1HZ | LC_RED = 0x02 | 0x10 | 0x40 = 0x52, the
        /// PowerOnMode default.
        /// </summary>
        public const byte LS_COB_S1D1 = (1 << 0);
        public const byte LS_ECOB_S18D1 = (1 << 1);

        public const byte LS_MODE_MSK = (1 << 3) | (1 << 4) | (1 << 5);
        public const byte LS_OFF = (0 << 3);
        public const byte LS_ON = (1 << 3);
        public const byte LS_1HZ = (2 << 3);
        public const byte LS_2HZ = (3 << 3);
        public const byte LS_5HZ = (4 << 3);

        public const byte LC_COLOR_MSK = (1 << 6) | (1 << 7);
        public const byte LC_GREEN = (0 << 6);
        public const byte LC_RED = (1 << 6);
        
        /// <summary>
        /// Bit positions in the 24-bit ECOB key code that OU_ParseResponse assembles from reply
        /// bytes 2..4. Example: bytes 0x41, 0x00, 0x00 give 0x41 = ECOB_S18 | ECOB_S01.
        /// </summary>
        public const UInt32 ECOB_S18 = 0x00000001;
        public const UInt32 ECOB_S13 = 0x00000002;
        public const UInt32 ECOB_S14 = 0x00000004;
        public const UInt32 ECOB_S15 = 0x00000008;
        public const UInt32 ECOB_S16 = 0x00000010;
        public const UInt32 ECOB_S17 = 0x00000020;
        public const UInt32 ECOB_S01 = 0x00000040;
        public const UInt32 ECOB_S02 = 0x00000080;
        public const UInt32 ECOB_S03 = 0x00000100;
        public const UInt32 ECOB_S04 = 0x00000200;
        public const UInt32 ECOB_S05 = 0x00000400;
        public const UInt32 ECOB_S06 = 0x00000800;
        public const UInt32 ECOB_S07 = 0x00001000;
        public const UInt32 ECOB_S08 = 0x00002000;
        public const UInt32 ECOB_S09 = 0x00004000;
        public const UInt32 ECOB_S10 = 0x00008000;
        public const UInt32 ECOB_S11 = 0x00010000;
        public const UInt32 ECOB_S12 = 0x00020000;
        public const UInt32 ECOB_X10 = 0x00040000;
        public const UInt32 ECOB_X11 = 0x00080000;
        public const UInt32 ECOB_X12 = 0x00100000;
        public const UInt32 ECOB_X13 = 0x00200000;

        /// <summary>
        /// Bit positions in the one-byte COB key code from reply byte 2. S4 uses two bits under
        /// COB_S4_MSK (0x30): 0x20 is COB_S4_1 and 0x10 is COB_S4_2.
        /// </summary>
        public const byte COB_S1 = 0b0000001;
        public const byte COB_S3 = 0b0000010;
        public const byte COB_S2 = 0b0000100;
        public const byte COB_S4_1 = 0b0100000;
        public const byte COB_S4_2 = 0b0010000;
        public const byte COB_S5 = 0b1000000;
        public const byte COB_S4_MSK = 0b0110000;
              
        ///============ Key light / LED ============
        public const byte KL_KEY_MSK = 0x0F;
        /// <summary>
        /// Key LED byte: bits 0..3 select the key, where 0 addresses all keys, and bits 4..6 the
        /// mode. Example: key 3 blinking at 2 Hz is 3 | (3 &lt;&lt; 4) = 0x33.
        /// </summary>
        public const byte KL_KEY_ALL = 0x00;
        public const byte KL_MODE_MSK = (1 << 4) | (1 << 5) | (1 << 6);
        public const byte KL_OFF = (0 << 4);
        public const byte KL_ON = (1 << 4);
        public const byte KL_1HZ = (2 << 4);
        public const byte KL_2HZ = (3 << 4);
        public const byte KL_5HZ = (4 << 4);

        ///============ Digital Output query ============
        public const byte DO_PIN_MSK = 0x0F;
        /// <summary>
        /// Digital output byte: bits 0..3 pick the pin, 0 meaning all, and bit 4 switches it on.
        /// Example: DO_X3 on is 2 | 0x10 = 0x12.
        /// </summary>
        public const byte DO_XALL = 0;
        public const byte DO_X2 = DO_XALL + 1;
        public const byte DO_X3 = DO_X2 + 1;
        public const byte DO_X4 = DO_X3 + 1;
        public const byte DO_X5 = DO_X4 + 1;
        public const byte DO_MODE_MSK =  (1 << 4);        
        public const byte DO_ON = (1 << 4);
        public const byte DO_OFF = (0 << 4);

        ///============ LCD ============
        public const byte LCD_LINE_MSK = 0x03;
        public const byte LCD_LINE_1 = 0;
        public const byte LCD_LINE_2 = (LCD_LINE_1 + 1);
        public const byte LCD_LINE_12 = (LCD_LINE_2 + 1);
        public const byte LCD_BACKLIGHT = 4;
        public const int LCD_LINE_LENGTH = 16;

        /// <summary>
        /// Payload sizes for OU_SetLcd: request id, mode byte and 16 or 32 text bytes, i.e. 18 and
        /// 34.
        /// </summary>
        public const int LCD_SINGLE_LINE_DATA_LENGTH = 2 + LCD_LINE_LENGTH;
        public const int LCD_DOUBLE_LINE_DATA_LENGTH = 2 + 2 * LCD_LINE_LENGTH;
       
        ///============ Power On state data ============
        public const int POWER_ON_MODE_DATA_LENGTH = 3 + 2*LCD_LINE_LENGTH + 1;  // data + 2 lines + '/0'

       /// <summary>
       /// cyclic COB OU request, header
       /// </summary>
       public class CyclicCOB
        {
            /// <summary>
            /// Key bits (see the COB_ constants) from reply byte 2 and potiValue from reply byte 3.
            /// </summary>
            public byte keyCode;
            public byte potiValue;
        }

        /// <summary>
        /// cyclic ECOB OU request, header
        /// </summary>
        public class CyclicECOB
        {
            /// <summary>
            /// 24-bit key bit field from reply bytes 2..4, low byte first; bits 24..31 stay zero.
            /// </summary>
            public UInt32 keyCode;
        }

        /// <summary>
        /// Settings sent by OU_SetPowerOnData: a light state byte, a key LED byte, a backlight byte
        /// and two display lines of at most 16 ASCII characters each.
        /// </summary>
        public class PowerOnMode
        {
            public byte lightSwitchMode;
            public byte keyLedMode;
            public byte lcdBacklight;
            public string lcdLine1 = String.Empty;    // with wildcards
            public string lcdLine2 = String.Empty;    // with wildcards
            /// <summary>
            /// Only written by OU_ParseResponse: true when the power-on reply is exactly two bytes
            /// with byte 1 equal to 1, false for any other power-on reply.
            /// </summary>
            public bool setValid;

            /// <summary>
            /// Resets the sent fields to a fixed pattern (light 0x52, key LEDs 0, backlight 4, both
            /// texts from the string table); setValid keeps its current value.
            /// </summary>
            public void SetDefault()
            {
                lightSwitchMode = LS_ECOB_S18D1 | LS_1HZ | LC_RED;
                keyLedMode = 0x00;
                lcdBacklight = 4;
                lcdLine1 = StringTable.Leftkeyreleased();
                lcdLine2 = StringTable.Rightkeyreleased();
            }
        }

        // OU response data container
        public class P32OpUnitData
        {
            /// <summary>
            /// Filled by OU_ParseResponse: requestType and opUnit always describe the last reply,
            /// while the cyclic containers and dtpfData keep their old values until a reply of
            /// their own kind arrives.
            /// </summary>
            public RequestType requestType;
            public OperationUnitType opUnit;
            public CyclicCOB cycCob = new CyclicCOB();
            public CyclicECOB cycEcob = new CyclicECOB();
            public byte lightSwitchMode;
            public DigitalTypePlateField dtpfTypeResponse;
            /// <summary>
            /// Indexed by DigitalTypePlateField number; an all-fields reply fills indices 1..7.
            /// </summary>
            public UInt32[] dtpfData = new UInt32[(int)DigitalTypePlateField.DTPF_SIZE];

            // power on mode reply data from OU
            public PowerOnMode powerOnMode = new PowerOnMode();     
        }

        /// <summary>
        /// Sends a OU request to the control operating device
        /// the response will be stored in a P32OpUnitData data object witch is passed from the dialog instance container
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr"></param>
        public void OU_RequestOpUnitType(string comPort, byte busAdr)
        {
            // One-byte payload holding request id 0. All OU requests go to SERVICE_RS485_OU with a
            // 500 ms timeout, and replies are read afterwards with OU_ParseResponse.
            byte[] data = new byte[1];

            data[0] = 0x00;   // OUT ID

            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Request id 1 asks for the current key state; OU_ParseResponse decodes the reply
        /// according to the reported unit type.
        /// </summary>
        public void OU_CyclicRequest(string comPort, byte busAdr)
        {
            byte[] data = new byte[1];
            
            data[0] = 0x01;   // OU cyclic request ID

            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Set the light state
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr"></param>
        /// <param name="lightState"></param>
        public void OU_SetLightSwitch(string comPort, byte busAdr, byte lightState)
        {
            // Payload is request id 2 followed by a light state byte built from the LS_ and LC_
            // constants.
            byte[] data = new byte[2];

            data[0] = 0x02;   // OU request assign light state
            data[1] = lightState;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Payload is request id 3 followed by a key LED byte built from the KL_ constants.
        /// </summary>
        public void OU_SetKeyLed(string comPort, byte busAdr, byte keyLedState)
        {
            byte[] data = new byte[2];
            data[0] = 0x03;   // OU request assign led
            data[1] = keyLedState;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Payload is request id 5 followed by a pin and state byte built from the DO_ constants.
        /// </summary>
        public void OU_SetDigOut(string comPort, byte busAdr, byte digOutState)
        {
            byte[] data = new byte[2];

            data[0] = 0x05;   // OU request assign dig. out
            data[1] = digOutState;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Builds a fixed-width display text request: byte 0 is request id 4, byte 1 the whole
        /// lcdMode including the backlight bit, then 16 text bytes per line. Only lcdMode &amp; 3
        /// decides which strings are used, and shorter lines leave zero bytes after their text.
        /// Each line must fit in 16 ASCII bytes: a longer one either makes Array.Copy throw
        /// ArgumentException or spills into the next line's slot.
        /// </summary>
        public void OU_SetLcd(string comPort, byte busAdr, byte lcdMode, string lcd1, string lcd2)
        {
            byte[] data = new byte[2];
            byte[] dataLine;

            // Example: lcdMode = LCD_LINE_12 | LCD_BACKLIGHT = 6, and 6 & 3 = 2 selects both
            // lines, a 34-byte payload and a 39-byte frame.
            switch (lcdMode & LCD_LINE_MSK)
            {
                case LCD_LINE_1:
                    {
                        data = new byte[2 + LCD_LINE_LENGTH];
                        dataLine = this.GetByteChainFromString(lcd1);
                        Array.Copy(dataLine, 0, data, 2, dataLine.Length);
                    }
                    break;
                case LCD_LINE_2:
                    {
                        data = new byte[2 + LCD_LINE_LENGTH];
                        dataLine = this.GetByteChainFromString(lcd2);
                        Array.Copy(dataLine, 0, data, 2, dataLine.Length);
                    }
                    break;
                case LCD_LINE_12:
                    {
                        data = new byte[2 + 2 * LCD_LINE_LENGTH];
                        dataLine = this.GetByteChainFromString(lcd1);
                        Array.Copy(dataLine, 0, data, 2, dataLine.Length);
                        dataLine = this.GetByteChainFromString(lcd2);
                        Array.Copy(dataLine, 0, data, 2 + LCD_LINE_LENGTH, dataLine.Length);
                    }
                    break;
                default:
                    return;
            }
            data[0] = 0x04;   // OU request assign display text
            data[1] = lcdMode;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Payload is request id 6 and the field number; DTPF_All (0) asks for all seven UInt32
        /// fields in one reply.
        /// </summary>
        public void OU_RequestDigTypePlateField(string comPort, byte busAdr, DigitalTypePlateField fieldType)
        {
            byte[] data = new byte[2];

            data[0] = 0x06;   // OU request read digital type plate
            data[1] = (byte)(fieldType);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }

        public void OU_SetPowerOnData(string comPort, byte busAdr, PowerOnMode powerOnMode)
        {
            byte[] data = new byte[POWER_ON_MODE_DATA_LENGTH];   

            data[0] = 0x07;   // set power on data 
            data[1] = powerOnMode.lightSwitchMode;
            data[2] = powerOnMode.keyLedMode;
            data[3] = powerOnMode.lcdBacklight;   // e.g. 4 
            // 16 byte line1
            byte[] dataLine1 = this.GetByteChainFromString(powerOnMode.lcdLine1);
            Array.Copy(dataLine1, 0, data, 4, dataLine1.Length);
            //16byte line2
            byte[] dataLine2 = this.GetByteChainFromString(powerOnMode.lcdLine2);
            Array.Copy(dataLine2, 0, data, 4 + LCD_LINE_LENGTH, dataLine2.Length);

            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RS485_OU, data, (UInt16)(data.Length), 500);
        }


        /// <summary>
        /// Drains messages from GetRxMsg until a PD32 reply of the RS485_OU service with a
        /// non-empty payload appears; any other message is consumed and skipped. Bytes 0 and 1
        /// become requestType and opUnit, and the request type picks the decoder. Returns 1 after a
        /// known request type, -1 for an unknown one with requestType and opUnit already
        /// overwritten, and 0 when the queue runs empty. Exceptions from payloads shorter than a
        /// decoder expects are not caught here.
        /// </summary>
        public int OU_ParseResponse(string comPort, byte busAdr, ref P32OpUnitData pd32opUnitData, Func<string, MsgData> GetRxMsg)
        {

            MsgData newMsg;

            // The loop ends at the first null from GetRxMsg, so a reply that has not arrived yet
            // yields 0 and the caller can poll again.
            while ((newMsg=GetRxMsg(comPort)) != null)
            {
              if (newMsg.protocolType == PROTOCOL.PD32)
                {
                    if (((newMsg.pd32.service & SERVICE_TYPE_MSK) == SERVICE.SERVICE_RS485_OU) && (newMsg.pd32.length > 0))
                    {
                        pd32opUnitData.requestType = (RequestType)(newMsg.pd32.data[0]);
                        pd32opUnitData.opUnit = (OperationUnitType)(newMsg.pd32.data[1]);
                        pd32opUnitData.dtpfTypeResponse = DigitalTypePlateField.DTPF_NONE;

                        switch (pd32opUnitData.requestType)
                        {
                            case RequestType.RT_CyclicRequest:
                                // opUnit selects the key layout; any value other than OUT_COB and
                                // OUT_ECOB leaves both cyclic containers unchanged and still
                                // returns 1.
                                switch (pd32opUnitData.opUnit)
                                {
                                    case OperationUnitType.OUT_COB:
                                        pd32opUnitData.cycCob.keyCode = newMsg.pd32.data[2];
                                        pd32opUnitData.cycCob.potiValue = newMsg.pd32.data[3];
                                        break;
                                    case OperationUnitType.OUT_ECOB:
                                        // ECOB key bits arrive low byte first in bytes 2..4.
                                        // Example: 0x01, 0x40, 0x00 gives 0x01 + (0x40 << 8) =
                                        // 0x4001 = ECOB_S18 | ECOB_S09.
                                        pd32opUnitData.cycEcob.keyCode = (UInt32)(newMsg.pd32.data[2]);
                                        pd32opUnitData.cycEcob.keyCode += (UInt32)((newMsg.pd32.data[3])) << 8;
                                        pd32opUnitData.cycEcob.keyCode += (UInt32)((newMsg.pd32.data[4])) << 16;
                                        break;
                                }
                                break;

                            case RequestType.RT_ReadDigitalTypePlate:

                                 // Byte 2 names the field that follows; values start at byte 3.
                                 pd32opUnitData.dtpfTypeResponse = (DigitalTypePlateField)newMsg.pd32.data[2];
                                 if (pd32opUnitData.dtpfTypeResponse == DigitalTypePlateField.DTPF_Field_All)
                                 {
                                     // convert all UInt32 elements
                                     for (Int32 i = 1; i < (Int32)DigitalTypePlateField.DTPF_SIZE; i++)
                                     {
                                         // All-fields reply: field i is read from offset 3 + 4 *
                                         // (i - 1), so fields 1..7 occupy bytes 3..30 and the
                                         // payload needs at least 31 bytes. Example: field 4 is
                                         // read at byte 15.
                                         pd32opUnitData.dtpfData[i] = BitConverter.ToUInt32(newMsg.pd32.data, 3 + (i - 1) * 4);
                                     }
                                 }
                                 else
                                 {
                                     // Single-field reply: the value at byte 3 lands at the
                                     // field's own index, and a field number of 8 or more lies
                                     // outside dtpfData and throws IndexOutOfRangeException.
                                     pd32opUnitData.dtpfData[(int)pd32opUnitData.dtpfTypeResponse] = BitConverter.ToUInt32(newMsg.pd32.data, 3);
                                 }
                                 break;
                            case RequestType.RT_SetPowerOnData:

                                pd32opUnitData.powerOnMode.setValid = false;
                                // Here byte 1, which the common code above already stored as
                                // opUnit, is read as the acknowledge flag.
                                if ((newMsg.pd32.length == 2) && (newMsg.pd32.data[1] == 1))
                                {
                                    pd32opUnitData.powerOnMode.setValid = true;                                  
                                }
                                    break;
                            case RequestType.RT_KindOfOperationUnit:
                            case RequestType.RT_AssignLightState:
                            case RequestType.RT_AssignKeyLED:
                            case RequestType.RT_AssignDisplayText:
                            case RequestType.RT_AssignDigitalOutput:
                                break;

                            // An unknown request id ends the search with -1 instead of moving on
                            // to the next message.
                            default:                               
                                return -1;
                        }
                        return 1;  
                    }                   
                }
            }
            return 0;
        }
        #endregion

        #region member Restricted Data Recorder
        /// <summary>
        /// Working state of one recorder read-out, shared by SxRec_ParseResponse, ParseRecorderData
        /// and SxRec_CSV: info and paramDesc describe the channels, data gathers raw block bytes
        /// over several GET_DATA replies, and measureData receives the decoded values. cmd and ctrl
        /// hold bytes 0 and 1 of the latest recorder reply.
        /// </summary>
        public class SxRecData
        {
            public RecorderCmd cmd;
            public byte         ctrl;
            public Boolean      simulatedData;

            public RecInfo              info                = new RecInfo();
            public Dictionary<Int32, ParamDesc> paramDesc   = new Dictionary<Int32, ParamDesc>();
            public RecSetup             setup               = new RecSetup();
            public RecData              data                = new RecData();
            public MeasureData          measureData         = new MeasureData();
        }
        /// <summary>
        /// From the GET_INFO reply; basePeriod scales the time column in SxRec_CSV.
        /// </summary>
        public class RecInfo
        {
            public byte     features;
            public byte     noOfParamDesc;
            public UInt16   basePeriod;
        }

        /// <summary>
        /// One recorder channel as sent in a 52-byte GET_PARAM entry. REC_TYPE_RECORD channels take
        /// bitLength bits in each data block; the other types are computed from the raw values of
        /// paramNumberA and paramNumberB, and EVENT channels are skipped in calculation and CSV
        /// output.
        /// </summary>
        public class ParamDesc
        {
            /// <summary>
            /// Fixed widths of the name and unit in a GET_PARAM entry; SxRec_ParseResponse advances
            /// its read offset by them, so they must match the device layout.
            /// </summary>
            public const Int32 NAME_LENGTH = 24; // dont change it! 
            public const Int32 UNIT_LENGTH = 10; // dont change it! 

            public Int32           paramNumber;
            public RecParamType    paramType;

            public Int32           trigger;
            public Int32           admin;
            public Int32           diagram;

            public Int32           paramNumberA;       // primary parameter
            public Int32           paramNumberB;       // optional second parameter

            public Int32           bitLength;
            /// <summary>
            /// Mask of bitLength low one bits, built by SxRec_ParseResponse; the constructor leaves
            /// it 0.
            /// </summary>
            public Int32           bitMask;

            public UInt32          offset;             // (data + offset)*factor*10exponent
            public UInt16          factor;             // (data + offset)*factor*10exponent
            public Int16           exponent;           // (data + offset)*factor*10exponent

            /// <summary>
            /// When true, the scaled result is inverted afterwards; a scaled value of 0 then yields
            /// infinity rather than an exception.
            /// </summary>
            public bool            reciproc;           // "1/"
            public bool                signed;         //  true/ false

            public string          name;
            public string          unit;

            public ParamDesc() { }
            /// <summary>
            /// Sets each field from its argument except bitMask, which is set to 0 and only filled
            /// when a description is parsed from a reply.
            /// </summary>
            public ParamDesc(Int32 n, RecParamType t, Int32 trg, Int32 a, Int32 d, Int32 pa, Int32 pb, Int32 blen, UInt32 ofs, UInt16 fact, Int16 exp, bool rec, bool sign, string pname, string u)
            {
                paramNumber   = n;
                paramType     = t;

                trigger       = trg;
                admin         = a;
                diagram       = d;

                paramNumberA  = pa;
                paramNumberB  = pb;

                bitLength     = blen;
                bitMask       = 0x0000;

                offset        = ofs;              
                factor        = fact;             
                exponent      = exp;              

                reciproc      = rec;           
                signed        = sign;             

                name          = pname;
                unit          = u;
            }
        }
        /// <summary>
        /// From GET_SETUP reply bytes 2..23; recordingDelay also enters the CSV time column.
        /// </summary>
        public class RecSetup
        {
            public Int32            triggerStartSource;
            public RecTriggerMode   triggerStartMode;          // see RecTriggerMode
            public Int32            triggerStartLevel;

            public Int32            triggerStopSource;
            public RecTriggerMode   triggerStopMode;           // see RecTriggerMode
            public Int32            triggerStopLevel;

            public UInt32           recordingDelay;
            public UInt32           recordingRate;

            public Boolean          bufferOverwrite;
            public RecBufferMode    bufferMode;

            /// <summary>
            /// Bit field of selected channels, read as a 32-bit value from GET_SETUP bytes 20..23.
            /// </summary>
            public UInt32           channelSelection;           //bitfield
        }

        /// <summary>
        /// Accumulated GET_DATA content: the header values come from the first reply (ctrl 0),
        /// currentNoOfDataBlocks from the latest, and bitfield holds the concatenated block bytes
        /// that ParseRecorderData later slices every dataBlockSize bytes.
        /// </summary>
        public class RecData
        {
            public Int32              actDataBlockCount;
            public Int32              totalNoOfDataBlocks;
            public Int32              currentNoOfDataBlocks;
            public Int32              dataBlockSize;
            public UInt32             recordRate;
            public UInt32             recordStartDelay;
            public List<Byte>         bitfield = new List<Byte>();
        }

        /// <summary>
        /// Keyed by block index: rawData holds each block's decoded RECORD values by parameter
        /// number, calcData the scaled values of every non-EVENT parameter.
        /// </summary>
        public class MeasureData
        {
            public SortedList<Int32, Dictionary<Int32, Int32 >> rawData  = new SortedList<Int32, Dictionary<Int32, Int32>>();
            public SortedList<Int32, Dictionary<Int32, Double>> calcData = new SortedList<Int32, Dictionary<Int32, Double>>();
        }


        /// <summary>
        /// Values of byte 0 in recorder requests and replies, so their order fixes the wire numbers
        /// (REC_GET_INFO is 4, REC_GET_PARAM 5, REC_GET_DATA 6, REC_GET_SETUP 7).
        /// </summary>
        public enum RecorderCmd
        {
            REC_NO_CMD = 0x00,
            REC_RESET,
            REC_START,
            REC_STOP,
            REC_GET_INFO,
            REC_GET_PARAM,
            REC_GET_DATA,
            REC_GET_SETUP,
            REC_SET_SETUP,
        }
        /// <summary>
        /// Selects how ParseRecorderData derives a channel value: RECORD reads bits from the block,
        /// PLUS to QUOTIENT combine two RECORD values, and EVENT produces no value.
        /// </summary>
        public enum RecParamType
        {
            REC_TYPE_RECORD = 0,
            REC_TYPE_EVENT,
            REC_TYPE_PLUS,
            REC_TYPE_MINUS,
            REC_TYPE_PRODUCT,
            REC_TYPE_QUOTIENT,
        }

        /// <summary>
        /// Numbers as read from GET_SETUP bytes 3 and 7, starting at 1; a 0 byte casts to an
        /// unnamed value.
        /// </summary>
        public enum RecTriggerMode
        {
            REC_TRG_EVENT_RISE = 1,
            REC_TRG_EVENT_FALL,
            REC_TRG_EQUAL,
            REC_TRG_UNEQUAL,
            REC_TRG_ABOVE,
            REC_TRG_BELOW,
            REC_TRG_MANUAL,
        }

        /// <summary>
        /// Numbers as read from GET_SETUP byte 19, starting at 1.
        /// </summary>
        public enum RecBufferMode
        {
            REC_BUF_ONCE = 1,
            REC_BUF_RING,
            REC_BUF_DYNAMIC,
        }
        #endregion

        #region member bootloader data

        /// <summary>
        /// Bootloader command ids sent in payload byte 0 and echoed in byte 0 of replies; byte 1 of
        /// a reply carries a BL_ERROR.
        /// </summary>
        public enum BL_CMD
        {
            BL_NO_CMD = 0x00,
            BL_INFO,
            BL_APP_INFO,
            BL_PARAM_INFO,      // deprecated
            BL_RD_FLASH,
            BL_ER_FLASH,
            BL_WR_FLASH,
            BL_VERIFY,
            BL_START_APP,
        }

        /// <summary>
        /// Reply error codes from byte 1; ParseBtlResponse turns any value other than NO_ERROR into
        /// -1.
        /// </summary>
        public enum BL_ERROR
        {
            NO_ERROR = 0,
            E_WRONG_CHECKSUM,   // error: checksum of config data
            E_ADDRESS_ALIGNMENT,// error: no multiple of flash page
            E_WRONG_RANGE,      // error: address to high
            E_PAGESIZE,
            E_NVM_ERASE,        // 5
            E_NVM_WRITEROW,
            E_NVM_WRITEWORD,
            E_NVM_LENGTH,       // error: more than one page to be written	
            E_UNKNOWN_CMD,
            E_START_APP,        // 10
            E_NO_APP,           // 11

        }

        /// <summary>
        /// Decoded BL_INFO reply: versions from bytes 2 and 3, a 12-character date and an
        /// 8-character time, then nine UInt32 values at bytes 24..59.
        /// </summary>
        public class P32BtlInfo
        {
            public byte majorVersion;
            public byte minorVersion;
            public string date;
            public string time;
            public UInt32 deviceIdReg;
            public UInt32 cpuIdReg;
            public UInt32 progFlashSize;
            public UInt32 btlStartAdr;
            public UInt32 btlCodeSize;
            public UInt32 applStartAdr;
            public UInt32 applMaxSize;
            public UInt32 paramStartAdr;
            public UInt32 paramMaxSize;
        }
        #endregion
        
        #region member diagnostic data
        /// <summary>
        /// MSCB flash page of 4096 bytes; SendBtlEraseFlash converts an MSCB erase length from
        /// bytes into pages of this size.
        /// </summary>
        public const int MSCB_FLASH_PAGE_SIZE = 16*256;
        /// <summary>
        /// MSCB diagnostic snapshot: seven 16-bit I/O words, sixteen 16-bit analog values and four
        /// PWM bytes. With the two command bytes this gives 2 + 14 + 32 + 4 = 52, the payload
        /// length that tells ParseDiagnosticResponse a reply is MSCB data.
        /// </summary>
        public class MscbDiagdata
        {
            public const int NO_OF_IO_PORTS          = 7;
            public const int NO_OF_ADC_CHANNELS      = 16;
            public const int NO_OF_PWM_CHANNELS      = 4;
            public const int DIAG_DATA_RESPONSE_LENGTH = 52;

            public UInt16[] digIO = new UInt16[NO_OF_IO_PORTS];
            public UInt16[] anaIn = new UInt16[NO_OF_ADC_CHANNELS];
            public Int32[]  pwm = new Int32[NO_OF_PWM_CHANNELS];
        }

        /// <summary>
        /// MSCB IO handles, looked up by name
        /// </summary>
        private enum MscbIoHandle
        {
            /// <summary>
            /// Each member's number equals the digits in its name (Io37 is 37), and Io200..Io203
            /// are 200..203, so resolving a name yields the same handle as the plain number.
            /// </summary>
            Io0 = 0, Io1, Io2, Io3, Io4, Io5, Io6, Io7, Io8, Io9,
            Io10, Io11, Io12, Io13, Io14, Io15, Io16, Io17, Io18, Io19,
            Io20, Io21, Io22, Io23, Io24, Io25, Io26, Io27, Io28, Io29,
            Io30, Io31, Io32, Io33, Io34, Io35, Io36, Io37, Io38, Io39,
            Io40, Io41, Io42, Io43, Io44, Io45, Io46, Io47, Io48, Io49,
            Io50, Io51, Io52, Io53, Io54, Io55, Io56, Io57, Io58, Io59,
            Io60, Io61, Io62, Io63, Io64, Io65, Io66, Io67, Io68, Io69,
            Io70, Io71, Io72, Io73, Io74, Io75, Io76, Io77, Io78, Io79,
            Io80, Io81, Io82, Io83, Io84, Io85, Io86, Io87, Io88, Io89,
            Io90, Io91, Io92, Io93, Io94, Io95, Io96, Io97, Io98, Io99,
            Io100, Io101, Io102, Io103, Io104, Io105, Io106, Io107, Io108, Io109,
            Io110, Io111, Io112, Io113, Io114, Io115, Io116, Io117, Io118, Io119,
            Io120, Io121, Io122, Io123, Io124, Io125, Io126, Io127, Io128, Io129,
            Io130, Io131, Io132, Io133, Io134, Io135, Io136, Io137, Io138, Io139,
            Io140, Io141, Io142, Io143, Io144, Io145, Io146, Io147, Io148, Io149,
            Io150, Io151, Io152, Io153, Io154, Io155, Io156, Io157, Io158, Io159,
            Io160, Io161, Io162, Io163, Io164, Io165, Io166, Io167, Io168, Io169,
            Io170, Io171, Io172, Io173, Io174, Io175,
            Io200 = 200, Io201, Io202, Io203,
        }

        /// <summary>
        /// Command byte 0 of diagnostic payloads. SendDiagCtrl, SendDiagGetIO and SendDiagSetIO
        /// send 1, 4 and 5, and ParseDiagnosticResponse handles replies with 1, 4 and 5.
        /// </summary>
        private enum DiagnosticCommand
        {
            Acknowledge = 1,
            Command2 = 2,
            Command3 = 3,
            DiagData = 4,
            Status = 5,
            Command6 = 6,
            Command7 = 7,
            Command8 = 8,
            Command9 = 9,
            Command10 = 10,
            Command11 = 11,
            Command12 = 12,
        }

        private enum DiagnosticFlag
        {
            Flag1 = 1,
            Flag2 = 2,
            Flag3 = 3,
            Flag4 = 4,
            Flag5 = 5,
            Flag6 = 6,
            Flag64 = 64,
            Flag128 = 128,
        }

        ////====== Motion Board, DIAGNOSTIC Service ======

        public enum MOBO_IO_HDL
        {
            // IO handles for GPIOs read
            DIN1    =  0,
            /// <summary>
            /// Handle numbers index the device's I/O: in the digital word layout handle / 16 picks
            /// the word and handle % 16 the bit, so DIN2 (1) is bit 1 of word 0 and DOUT3 (35) bit
            /// 3 of word 2.
            /// </summary>
            DIN2    =  1,
            DIN3    =  2,
            DIN4    =  3,
            DIN5    =  4,
            DIN6    =  5,
            DIN7    =  6,
            DIN8    =  7,
            RA_8    =  8,

            DIN9    =  9,
            DIN10   = 10,
            RA_11   = 11,
            RA_12   = 12,
            RA_13   = 13,
            DIN11   = 14,
            DIN12   = 15,

            // IO handles for external ADCs
            ULAST1  = 16,
            ULAST2  = 17,
            USTEUER = 18,
            TEMP    = 19,
            USTEUER1 = 20,
      
            DIN14   = 21,
            IO_RB_6 = 22,
            IO_RB_7 = 23,

            // hw periphery handles
            FM_WP       = 24,
            TX_101_3    = 25,
            FM_MISO     = 26,            

            // IO handles for GPIOs write
            A3DOUT3 = 27,
            A3DOUT4 = 28,
            A4DOUT1 = 29,
            RS485TX2= 30,

            FM_CS       = 31,

            // IO handles for GPIOs read
            RC_0    = 32,
            DOUT1   = 33,   
            DOUT2   = 34, 
            DOUT3   = 35, 
            DOUT4   = 36, 
       
            RC_5    = 37,
            RC_6    = 38,
            RC_7    = 39,
            RC_8    = 40,
            RC_9    = 41,
            RC_10   = 42,
            RC_11   = 43,
            IO_RC_12= 44,
            HWID2   = 45,

            DIN13   = 46,
            IO_RC_15= 47,

            // IO handles for GPIOs read // FF545
            A1DIN1  = 48,
            A1DIN2  = 49,
            A2DIN2  = 50,
            DINSICH = 51,
            A3DIN1  = 52,
            A3DIN2  = 53,

            // hw periphery handles 
            RD_6    = 54,   
            RD_7    = 55,   
            RD_8    = 56,   
       
            // IO handles for GPIOs read
            A4DIN1  = 57,
            A4DIN2  = 58,

            A2DIN1  = 59,
            HWID1   = 60,
            STDOUT  = 61,
            FM_MOSI = 62,
            USTEUER2 = 63,

            // IO handles for GPIOs write // FF545
            A1DOUT1 = 64,  
            A1DOUT2 = 65,  
            A1DOUT3 = 66,
            A1DOUT4 = 67,
            A2DOUT1 = 68,
            A2DOUT2 = 69,
            A2DOUT3 = 70,
            A2DOUT4 = 71,

            A3DOUT1 = 72,
            A3DOUT2 = 73,

            // hw periphery handles
            RE_10   = 74,   
            RE_11   = 75,   
            RE_12   = 76,   
            RE_13   = 77,   
            RE_14   = 78,   
            RE_15   = 79,   

            // IO handles for GPIOs read
            HWID0   = 80,   

            BAL1    = 81,
            A1AOUT1 = 82,
            A2AOUT1 = 83,
            A3AOUT1 = 84,
            A4AOUT1 = 85,

            RF_6    = 86,
            RF_7    = 87,
            BAL2    = 88,
            RF_9    = 89,
            RF_10   = 90,
            RF_11   = 91,
            D57     = 92,
            FM_SCK  = 93,
            RF_14   = 94,
            RF_15   = 95,
            RS485TXEN2 = 96,
            RS485RT1  = 97,
            RG_2    = 98,
            RG_3    = 99,
            RG_4    = 100,
            RG_5    = 101,
            RS485RX2 = 102,
            RS485TX1 = 103,
            RS485RX1 = 104,
            RS485TXEN1 = 105,
            RG_10      = 106,
            RG_11      = 107,
            RS485RT2   = 108,

            A4DOUT2 = 109,
            A4DOUT3 = 110,
            A4DOUT4 = 111,
        };

        /// <summary>
        /// MoBo diagnostic snapshot: seven 16-bit I/O words, six Int32 analog values and four PWM
        /// bytes, so its DiagData payload is 2 + 14 + 24 + 4 = 44 bytes.
        /// </summary>
        public class MoBoDiagdata
        {
            public const int NO_OF_IO_PORTS     = 7;
            public const int NO_OF_ADC_CHANNELS = 6;
            public const int NO_OF_PWM_CHANNELS = 4;
            public const int DIAG_DATA_RESPONSE_LENGTH = 44;
            public const Int32 ADC_HDL_OFFSET   = 150;
            public const Int32 PWM_HDL_OFFSET   = 200;
            public const Int32 PWM_HDL_OFFSET_MAX = 203;

            /// <summary>
            /// The four analog output handles (82..85) are addressed on the device as 200..203, and
            /// SendDiagSetIO substitutes these numbers. Example: A2AOUT1 is sent as 201.
            /// </summary>
            public Dictionary<MOBO_IO_HDL, Int32> pwmChTbl = new Dictionary<MOBO_IO_HDL, int>
            {
                {MOBO_IO_HDL.A1AOUT1, 200},
                {MOBO_IO_HDL.A2AOUT1, 201},
                {MOBO_IO_HDL.A3AOUT1,202},
                {MOBO_IO_HDL.A4AOUT1,203},
            };
            /// <summary>
            /// Maps the six ADC handles to their position in anaIn; GetDiagnosticAnaInValue reads
            /// through it, so a handle missing here makes the getter return false. Example: TEMP
            /// (19) reads anaIn[3].
            /// </summary>
            public Dictionary<MOBO_IO_HDL, Int32> analogChTbl = new Dictionary<MOBO_IO_HDL, int>     // swap through linker file!
            {
                { MOBO_IO_HDL.ULAST1, 0},
                { MOBO_IO_HDL.ULAST2, 1},
                { MOBO_IO_HDL.USTEUER, 2},
                { MOBO_IO_HDL.TEMP, 3},
                { MOBO_IO_HDL.USTEUER1, 4},
                { MOBO_IO_HDL.USTEUER2, 5}
            };

            public UInt16[] digIO    = new UInt16[NO_OF_IO_PORTS];
            public Int32  [] anaIn   = new Int32  [NO_OF_ADC_CHANNELS];
            public Int32  [] pwm     = new Int32  [NO_OF_PWM_CHANNELS];
        }   
        #endregion
    
        #region member configuration service

        /// <summary>
        /// Config command ids in byte 0 of SERVICE_CONFIG payloads and replies; byte 1 is a control
        /// byte, which is 0 in each config request built here.
        /// </summary>
        public enum CFG_CMD
        {
            CFG_NO_CMD = 0,
            CFG_DETECT_DEVICE,          // 1, broadcast address no reply
            CFG_DETECT_REPLY,           // 2, direct response with requested information
            CFG_ADR_SET,                // 3, set bus adr, data = [S/N, deviceID, FW version, services ]
            CFG_ADR_ACK,
            CFG_ADR_RESET,
            CFG_BTL_START,              // 6, enter bootloader application
            CFG_DEVICE_LIST,            // 7, list all devices with sub command as dict.
            CFG_IMG_HEADER,             // 8, OEMIFC image header mode 
            CFG_COM,                    // 9, you may query the com port settings
            CFG_ECHO_FRAME,             // 10,
            BUS_CFG_ERROR = 0x64,
        }
        
        /// <summary>
        /// Per-device container filled by ParseConfigResponse and ParseBtlResponse; SetDeviceAdr
        /// rebuilds a CFG_ADR_SET payload from the same fields.
        /// </summary>
        public class P32DeviceData
        {
            public CFG_CMD      cfgCmd;
            public byte         cfgCtrl;
            public byte         busAdr;
            public DEVICE_TYPE  deviceType;
            public byte         strapUnit;          // UART unit running the service
            public byte         info;
            public uint         serialNumber;
            public ushort       fwVersion;
            /// <summary>
            /// Bit n set means service number n is available; see the SERVICE_..._BIT masks.
            /// </summary>
            public ushort       services;           //  service bit field
            public uint         timestamp;
            public uint         imgChecksum;        //  4 byte, Checksum of image block

            // Bootloader specific data
            public BL_CMD       btlCmd;
            public BL_ERROR     btlError;
            public UInt32       flashAdr;
            public string       btlApplInfo;
            public P32BtlInfo   btlInfo;

            //more auxiliary data
            public string         comPort;
            public string         name;
            public int            mcgId;
            public string         imgHeader;
            public Dictionary<string, string> imgHeaderDict = new Dictionary<string, string>();
        }

        public class P32Parameter
        {
            public ushort modul;
            public ushort address;
            public UInt32 value;
            public string description;
            public byte   error;
        }
        /// <summary>
        /// Decodes a 12-byte parameter reply: error from the low nibble of byte 0, module at bytes
        /// 4..5, address at 6..7 and value at 8..11, the same layout SendWriteParaValue sends. Any
        /// other length returns an object with all numbers 0 and description null. Example: byte 0
        /// = 0x15 gives error 5, PARA_READONLY.
        /// </summary>
        public P32Parameter ParseParameterResponse(MsgData msgData)
        {
            P32Parameter p32Param = new P32Parameter();
            if (msgData.pd32.length == 12)
            {
                p32Param.error = (byte)(msgData.pd32.data[0] & 0x0F);
                p32Param.modul = BitConverter.ToUInt16(msgData.pd32.data, 4);
                p32Param.address = BitConverter.ToUInt16(msgData.pd32.data, 6);
                p32Param.value = BitConverter.ToUInt32(msgData.pd32.data, 8);
                p32Param.description = StringTable.StringSlot016();
            }
            return p32Param;
        }


         
        /// <summary>
        /// Service PARA
        /// </summary>
        public const byte PARA_READ             = 0x10;         // Parameter read one value
        /// <summary>
        /// Byte 0 of a parameter request: 0x10 reads and 0x00 writes; the low nibble of a reply's
        /// byte 0 carries one of the PARA_ error codes below.
        /// </summary>
        public const byte PARA_WRITE            = 0x00;         // Parameter

        public const byte PARA_OK               = 0b0000;      // Error code: OK
        public const byte PARA_WRONG_MODULE     = 0b0001;      // Error code: module not found
        public const byte PARA_WRONG_ADR        = 0b0010;      // Error code: wrong address in parameter block
        public const byte PARA_TO_SMALL         = 0b0011;      // Error code: value to small
        public const byte PARA_TO_BIG           = 0b0100;      // Error code: value to big
        public const byte PARA_READONLY         = 0b0101;      // Error code: parameter is read only
        public const byte PARA_ERROR_MASK       = 0b1111;

        public const byte PARA_FILL_BYTE        = 0x00;

        /// <summary>
        /// A block read is requested with byte 1 = PARA_EXT_CMD | PARA_READ_BLOCK | block number,
        /// where the number keeps 6 bits (0..63).
        /// </summary>
        public const byte PARA_EXT_CMD          = 0x80;        // extended commands available
        public const byte PARA_READ_BLOCK       = 0x40;        // [6:7] 01 = read block service
        public const byte PARA_BLOCK_COUNT_MSK  = 0b0011_1111;

        /// <summary>
        /// Each block entry is 2 + 2 + 2 + 4 bytes of numbers plus this 24-byte description, 34
        /// bytes in all, so a reply of MAX_NO_OF_BLOCK_ENTRIES entries takes 2 + 16 * 34 = 546
        /// bytes, within MAX_DATA_SIZE.
        /// </summary>
        public const int PARA_BLOCK_DESC_LEN    = 24;
        public const int MAX_NO_OF_BLOCK_ENTRIES = 16;
        
        /// <summary>
        /// One parameter with module, address and value; parId = parMod * PMOD_FACTOR + parAdr is
        /// the key used for parameter blocks. Clone is a shallow MemberwiseClone, enough here
        /// because every field is a value type or a string.
        /// </summary>
        public class ParaStruct : ICloneable
        {
            public Byte         ctrl;
            /// <summary>
            /// Only filled by ReceiveParaBlock, from the first two bytes of a block entry.
            /// </summary>
            public UInt16       flashAdr;       //flash address 
            public UInt16       parMod;
            public UInt16       parAdr;
            public UInt32       value;
            public Int32        parId;
            public String       description = StringTable.StringSlot016();
            public DType        dataType;


            public ParaStruct() { }
            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="m"></param>
            /// <param name="p"></param>
            /// <param name="n"></param>
            /// <param name="dt"></param>
            public ParaStruct(UInt16 m, UInt16 p, String n, DType dt)
            {
                parMod = m;
                parAdr = p;
                description = n;
                dataType = dt;
                // Example: module 3, address 17 gives id 3017. Addresses of 1000 or more reach
                // into the next module's ids (module 1 address 1000 and module 2 address 0 both
                // give 2000).
                parId = parMod * PMOD_FACTOR + parAdr;
            }
            public object Clone()
            {
                return this.MemberwiseClone();
            }
        };

        #endregion

        #region member other data
        public const int PD32_GROUP_OFS     = -1;                   // convert PMOD to snum group number
        /// <summary>
        /// Multiplier joining module and address into one parameter id in ParaStruct,
        /// ReceiveParameter and ReceiveParaBlock.
        /// </summary>
        public const int PMOD_FACTOR        = 1000;
        
        public const int PMOD_DEVICE_INFO_GRP = -10;       
        public const UInt16 PMOD_HEADER     = 0;   // parameter modul[4], parameter address[6]
        public const UInt16 PADR_BOARD_ID   = 0;
        public const UInt16 MB_PADR_BOARD_ID   = 2;
        public const UInt16 PADR_PARADESK_ID = 1;            // parameter id = 1: HW-Rev [23:16], FW-Rev[15:0]
        public const UInt16 PID_BOARD_ID    = 0;
        public const UInt16 PID_PARADESK_ID = 1;              // parameter id = 1: HW-Rev [23:16], FW-Rev[15:0]
     
        /// <summary>
        /// Size of a full config record: command, control, address, device type, two more single
        /// bytes, serial (4), firmware version (2), services (2), timestamp (4) and image checksum
        /// (4) = 22 bytes. Shorter DETECT_REPLY or ADR_ACK replies are rejected, and shorter image
        /// header replies take the table path.
        /// </summary>
        public const int CONFIG_RESPONSE_LEN = 22;
        #endregion

        public class PD32Data
        {
            public Boolean request;

            public UInt16 parMod;
            public UInt16 parAdr;
            public UInt32 parValue;

            public Int32 parIdx;
            public Int32 retryCount;
        }
        #endregion

        #region member function

        public PD32Protocol() { }

        #region basic functionality
        /// <summary>
        /// Set the call back handler for write to the com port
        /// </summary>
        /// <param name="action"></param>
        public void SetComWriteHandler(Action<string, byte[], int, int, PROTOCOL> action = null)
        {
            // The handler goes into a static field, so the last call applies to every instance.
            // DoSend calls it without a null check, so calling with the default null makes later
            // sends throw NullReferenceException.
            Logger2.Debug(StringTable.ComWriteHandlerSet());
            ComWrite = action;
        }

        /// <summary>
        /// Sends an empty SERVICE_CONFIG frame; with cfgCmd reset to CFG_NO_CMD,
        /// ParseConfigResponse reads the reply payload as a list of service numbers. Resetting
        /// CurrentDeviceType makes the diagnostic getters return false until the caller sets a type
        /// again.
        /// </summary>
        public void SendCheckDevice(string comPort, byte busAdr)
        {
            CurrentDeviceType = DEVICE_TYPE.DEV_TYPE_UNUSED;
            cfgCmd = CFG_CMD.CFG_NO_CMD;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_CONFIG, null, 0, 500);
        }

        /// <summary>
        /// SendDetectDevice
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr">Bus address to detect the device</param>
        /// <param name="timeout">Time in ms to wait until sending error is returned</param>
        public void SendDetectDevice(string comPort, byte busAdr, int timeout = 500)
        {
            // The MSCB address gets the same empty config probe as SendCheckDevice instead of a
            // detect command, so its reply is also parsed as a service list; CurrentDeviceType is
            // not reset on this path.
            if (busAdr == MSCB_USB_ADR)
            {
                cfgCmd = CFG_CMD.CFG_NO_CMD;
                this.DoSend(comPort, busAdr, SERVICE.SERVICE_CONFIG, null, 0, timeout);
                return;
            }

            byte[] data = new byte[2];
            // Other addresses get CFG_DETECT_DEVICE, and their reply is read as a 22-byte
            // CFG_DETECT_REPLY record.
            CurrentDeviceType = DEVICE_TYPE.DEV_TYPE_UNUSED;
            cfgCmd = CFG_CMD.CFG_DETECT_DEVICE;
            data[0] = (byte)CFG_CMD.CFG_DETECT_DEVICE;
            data[1] = 0x00;
            
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_CONFIG, data, (UInt16)data.Length, timeout);
        }

        /// <summary>
        /// SetDeviceAdr
        /// </summary>
        /// <param name="pd32CfgData"></param>
        public void SetDeviceAdr(ref P32DeviceData pd32CfgData)
        {
            // Moves a device to the bus address of the first table row with its device type, e.g.
            // a DEV_TYPE_MSCB device to 77. The request goes to the old address bOldAdr, while
            // pd32CfgData.busAdr already holds the new one on return. When no row has the type,
            // nothing is sent and pd32CfgData stays unchanged.
            var deviceType = pd32CfgData.deviceType;
            var bOldAdr = pd32CfgData.busAdr;
            int index = detListDeviceData.FindIndex(t => t.deviceType == deviceType);
            if (index != -1)
            {
                pd32CfgData.busAdr = detListDeviceData[index].busAdr;

                cfgCmd = CFG_CMD.CFG_ADR_SET;
                // Same 22-byte layout as a detect reply, so the device receives its current
                // identity with only the address in byte 2 changed; bytes 4 and 5 are sent as 0.
                byte[] data = new byte[CONFIG_RESPONSE_LEN];
                data[0] = (byte)CFG_CMD.CFG_ADR_SET;
                data[1] = 0x00;
                data[2] = pd32CfgData.busAdr;
                data[3] = (byte)pd32CfgData.deviceType;
                data[4] = 0x00;
                data[5] = 0x00;
                // BitConverter writes in host byte order, little-endian on the common .NET
                // platforms, matching the offsets ParseConfigResponse reads.
                Array.Copy(BitConverter.GetBytes(pd32CfgData.serialNumber), 0, data, 6, 4);
                Array.Copy(BitConverter.GetBytes(pd32CfgData.fwVersion), 0, data, 10, 2);
                Array.Copy(BitConverter.GetBytes(pd32CfgData.services), 0, data, 12, 2);
                Array.Copy(BitConverter.GetBytes(pd32CfgData.timestamp), 0, data, 14, 4);
                Array.Copy(BitConverter.GetBytes(pd32CfgData.imgChecksum), 0, data, 18, 4);

                // Sent with a 150 ms timeout, shorter than the other config requests.
                this.DoSend(pd32CfgData.comPort, bOldAdr, SERVICE.SERVICE_CONFIG, data, (UInt16)data.Length, 150);
            }
        }

        /// <summary>
        /// SendBtlStart
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr">Bus address of the device that shall enter the Service Bootloader</param>
        public void SendBtlStart(string comPort, byte busAdr)
        {
            // cfgCmd is set on both paths, so ParseConfigResponse reads the reply through its
            // generic config branch.
            cfgCmd = CFG_CMD.CFG_BTL_START;
            // The MSCB address takes the bootloader request as command-line text from the string
            // table over SERVICE_CMDLINE; other addresses get a two-byte CFG_BTL_START config
            // request.
            if (busAdr == MSCB_USB_ADR)
            {
                byte[] data = Encoding.ASCII.GetBytes(StringTable.Bootloaders());
                this.DoSend(comPort, busAdr, SERVICE.SERVICE_CMDLINE, data, (UInt16)(data.Length), 500);
            }
            else
            {
                byte[] data = new byte[2];
                data[0] = (byte)CFG_CMD.CFG_BTL_START;
                data[1] = 0x00;
                this.DoSend(comPort, busAdr, SERVICE.SERVICE_CONFIG, data, (UInt16)(data.Length), 500);
            }
        }

        /// <summary>
        /// SendGetImgHeader
        /// request image header for OEMIFC
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr"></param>
        public void SendGetImgHeader(string comPort, byte busAdr)
        {
            byte[] data = new byte[2];

            // A reply of 22 bytes or more is read as ASCII header text; a shorter one makes
            // ParseConfigResponse build the header from the detection table.
            cfgCmd = CFG_CMD.CFG_IMG_HEADER;
            data[0] = (byte)CFG_CMD.CFG_IMG_HEADER;
            data[1] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_CONFIG, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Sends noOfBytes random bytes to the echo service and keeps them in the static echoData
        /// for ParseEchoResponse. A new Random is created per call; 0 bytes gives an empty frame
        /// and an empty vector.
        /// </summary>
        public void SendEchoFrame(string comPort, byte busAdr, UInt16 noOfBytes)
        {
            System.Random rnd = new Random();
            // prepare the testvector
            echoData = new byte[noOfBytes];
            rnd.NextBytes(echoData);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_ECHO, echoData, (UInt16)(echoData.Length), 500); 
        }

        /// <summary>
        /// Splits image header text into key/value pairs. Two strings from the string table are
        /// first replaced by a third, then the text is split on '\n'; only lines containing a
        /// marker string from the table are split on '=' and their first two parts stored. A
        /// duplicate key makes Add throw ArgumentException, a marker line that splits into fewer
        /// than two parts throws IndexOutOfRangeException, and text after a second '=' is dropped.
        /// </summary>
        private Dictionary<string, string> ParseImageHeader(string img)
        {
            Dictionary<string, string> imgHeaderLines = new Dictionary<string, string>();

            img = img.Replace(StringTable.AltLineBreak(), StringTable.StringSlot141());
            img = img.Replace(StringTable.StringSlot351(), StringTable.StringSlot141());

            string[] lines = img.Split('\n');

            foreach (String line in lines)
            {
                
                if (line.Contains(StringTable.StringSlot373()))
                {
                    string[] words = line.Split('=');
                    imgHeaderLines.Add(words[0], words[1]);
                }
            }
            return imgHeaderLines;
        }
        /// <summary>
        /// returns -1 when the received data was not plausible and can not be parsed corretly
        /// Otherwise 1 for a valid device response or 0 if no response was available
        /// </summary>
        /// <param name="comPort"></param>
        /// <param name="busAdr"></param>
        /// <param name="pd32CfgData"></param>
        /// <param name="GetRxMsg"></param>
        /// <returns></returns>
        public Int32 ParseConfigResponse(string comPort, byte busAdr, ref P32DeviceData pd32CfgData, Func<string, MsgData> GetRxMsg)
        {
            // Reads one reply and interprets it by the cfgCmd of the last config send. Every path
            // that sees a PD32 message returns, so at most one message is consumed per call; a
            // non-PD32 message yields -1 and an empty queue 0. Exceptions from short or malformed
            // payloads are not caught here.
            MsgData newMsg;

            while ((newMsg=GetRxMsg(comPort)) != null)
            {
                if (newMsg.protocolType == PROTOCOL.PD32)
                {
                    // The frame's address is stored first for every PD32 reply, even ones later
                    // rejected with -1.
                    pd32CfgData.busAdr = newMsg.pd32.busAdr;
                    switch (cfgCmd)
                    {
                        case CFG_CMD.CFG_NO_CMD:

                            pd32CfgData.cfgCmd = CFG_CMD.CFG_NO_CMD;
                            pd32CfgData.cfgCtrl = 0x00;
                            // Probe reply: the device type comes from the first table row with the
                            // replying address, and each payload byte is a service number turned
                            // into a bit. Example: payload 1, 2, 7 gives 0x0002 + 0x0004 + 0x0080
                            // = 0x0086, the bootloader, parameter and recorder bits. An address
                            // not in the table yields -1.
                            var index = detListDeviceData.FindIndex(t => t.busAdr == newMsg.pd32.busAdr);
                            if (index != -1)
                            {
                                pd32CfgData.deviceType = detListDeviceData[index].deviceType;
                                pd32CfgData.name = StringTable.StringSlot016();
                                pd32CfgData.services = 0;
                                foreach (byte services in newMsg.pd32.data)
                                {
                                    pd32CfgData.services += (UInt16)(1 << services);  
                                }
                                
                                return 1;
                            }
                            else
                            {
                                return -1;
                            }
                        case CFG_CMD.CFG_IMG_HEADER:   //=================== image header mode

                                // Short reply: the header text is made from the first table row
                                // with this address and the caller's deviceType through a format
                                // string, so deviceType must already be set; a miss gives the
                                // placeholder row with id 0.
                                if (newMsg.pd32.length < CONFIG_RESPONSE_LEN ) // no reply command structure, header built from the detection list
                                {
                                    PD32DeviceData devData = GetDetectionListDeviceData(pd32CfgData.busAdr, pd32CfgData.deviceType);
                                    string s_img = String.Format(StringTable.ImageHeaderFormat(), devData.id, devData.mcgDeviceDesc, devData.imgId);
                                    pd32CfgData.imgHeader = s_img;
                                    pd32CfgData.imgHeaderDict = ParseImageHeader(s_img);
                                    pd32CfgData.name = devData.name;
                                    return 1;
                                }
                            // A full-length header reply falls through to the generic parsing
                            // below.
                            break;
                    }

                    // Generic reply: byte 0 is the command the device answers and byte 1 its
                    // control byte. A payload under 2 bytes returns 1 with only busAdr updated.
                    if (newMsg.pd32.length >= 2)
                    {
                        pd32CfgData.cfgCmd = (CFG_CMD)newMsg.pd32.data[0];
                        pd32CfgData.cfgCtrl = (byte)newMsg.pd32.data[1];
                        switch (pd32CfgData.cfgCmd)
                        {
                            case CFG_CMD.CFG_DEVICE_LIST:

                                break;
                            case CFG_CMD.CFG_DETECT_REPLY:
                            case CFG_CMD.CFG_ADR_ACK:
                                {
                                    // DETECT_REPLY and ADR_ACK carry the 22-byte record, read at
                                    // the offsets SetDeviceAdr writes it.
                                    if (newMsg.pd32.length < CONFIG_RESPONSE_LEN)
                                    {
                                        return -1;
                                    }
                                    pd32CfgData.comPort      = comPort;
                                    // busAdr is overwritten again with the address inside the
                                    // record, which after CFG_ADR_SET is the new one.
                                    pd32CfgData.busAdr       = (byte)(newMsg.pd32.data[2]);
                                    pd32CfgData.deviceType   = (DEVICE_TYPE)newMsg.pd32.data[3];
                                    pd32CfgData.strapUnit    = (byte)(newMsg.pd32.data[4]);
                                    pd32CfgData.info         = (byte)(newMsg.pd32.data[5]);
                                    pd32CfgData.serialNumber = BitConverter.ToUInt32(newMsg.pd32.data, 6);
                                    pd32CfgData.fwVersion    = BitConverter.ToUInt16(newMsg.pd32.data, 10);
                                    pd32CfgData.services     = BitConverter.ToUInt16(newMsg.pd32.data, 12);
                                    pd32CfgData.timestamp    = BitConverter.ToUInt32(newMsg.pd32.data, 14);
                                    pd32CfgData.imgChecksum  = BitConverter.ToUInt32(newMsg.pd32.data, 18);
                                    // The name lookup uses the address the caller passed, not the
                                    // one in the record; an address not in the table gets the
                                    // unknown-device name from the string table.
                                    var index = detListDeviceData.FindIndex(t => t.busAdr == busAdr);
                                    if (index != -1)
                                    {
                                        pd32CfgData.name = detListDeviceData[index].name;
                                    }
                                    else
                                    {
                                        pd32CfgData.name = StringTable.UnknownDeviceName();
                                    }
                                }
                                break;
                            case CFG_CMD.CFG_IMG_HEADER:
                           
                                // The text starts after the command and control bytes. The values
                                // of two header keys are parsed as decimal integers and passed as
                                // mcgNr and imgNr to look up the name; a missing key throws
                                // KeyNotFoundException and a non-numeric value FormatException.
                                string s_img = Encoding.ASCII.GetString(newMsg.pd32.data, 2, newMsg.pd32.data.Length - 2);

                                pd32CfgData.imgHeader = s_img;
                                pd32CfgData.imgHeaderDict = ParseImageHeader(s_img);

                                string tmpName = GetDetectionListDeviceName(int.Parse(pd32CfgData.imgHeaderDict[StringTable.StringSlot119()]), int.Parse(pd32CfgData.imgHeaderDict[StringTable.StringSlot175()]));
                                if (tmpName != null)
                                {
                                    pd32CfgData.name = tmpName;
                                }
                          
                                break;
                            // Any other command id, including unknown ones, ends with -1.
                            default:
                                return -1;
                        }
                    }
                    return 1;
                }

                // A non-PD32 message ends the call with -1 without looking at later messages.
                return -1;
            }
            return 0;
        }
        #endregion

        #region PD32 Bootloader service functions
        /// <summary>
        /// Bootloader requests go to SERVICE_BOOTLOADER with the BL_CMD in byte 0; the BL_INFO
        /// reply is decoded by ParseBtlResponse into a P32BtlInfo.
        /// </summary>
        public void SendReadBtlInfo(string comPort, byte busAdr)
        {
            byte[] data = new byte[2];
            data[0] = (byte)BL_CMD.BL_INFO;
            data[1] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        /// <summary>
        /// ParseBtlResponse accepts the BL_APP_INFO reply without decoding its data.
        /// </summary>
        public void SendReadBtlAppInfo(string comPort, byte busAdr)
        {
            byte[] data = new byte[2];
            data[0] = (byte)BL_CMD.BL_APP_INFO;
            data[1] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        public void SendBtlReadFlash(string comPort, byte busAdr)
        {
            // not used
        }

        /// <summary>
        /// Twelve-byte erase request: command, three zero bytes, start address at bytes 4..7 and
        /// length at 8..11, both in host byte order.
        /// </summary>
        public void SendBtlEraseFlash(string comPort, byte busAdr, UInt32 flashAdr, UInt32 eraseLength)
        {
            byte[] data = new byte[12];
            data[0] = (byte)BL_CMD.BL_ER_FLASH;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            Array.Copy(BitConverter.GetBytes(flashAdr), 0, data, 4, 4);
            if (busAdr == PD32Protocol.MSCB_USB_ADR)
            {
                // MSCB takes the length in 4096-byte pages and integer division truncates: 10000
                // bytes become 2 pages, as do 8192 bytes.
                eraseLength = eraseLength / MSCB_FLASH_PAGE_SIZE;
            }
            Array.Copy(BitConverter.GetBytes(eraseLength), 0, data, 8, 4);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        /// <summary>
        /// Write request: the 8-byte header layout of the erase request followed by the image
        /// bytes; the payload length is cast to UInt16, so 8 + binData.Length must stay at or below
        /// 65535.
        /// </summary>
        public void SendBtlWriteFlash(string comPort, byte busAdr, UInt32 flashAdr, byte[] binData)
        {

            var data = new byte[8 + binData.Length];
            data[0] = (byte)BL_CMD.BL_WR_FLASH;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            Array.Copy(BitConverter.GetBytes(flashAdr), 0, data, 4, 4);
            Array.Copy(binData, 0, data, 8, binData.Length);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        /// <summary>
        /// Four-byte verify request with no arguments.
        /// </summary>
        public void SendBtlVerifyFlash(string comPort, byte busAdr)
        {
            var data = new byte[4];
            data[0] = (byte)BL_CMD.BL_VERIFY;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        public void SendBtlStartApplication(string comPort, byte busAdr)
        {
            var data = new byte[8];
            data[0] = (byte)BL_CMD.BL_START_APP;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            // The argument word at bytes 4..7 is the constant 1.
            Array.Copy(BitConverter.GetBytes(0x00000001u), 0, data, 4, 4);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_BOOTLOADER, data, (UInt16)data.Length, 500);
        }

        /// <summary>
        /// Reads one bootloader reply: byte 0 is the command answered and byte 1 a BL_ERROR.
        /// BL_INFO replies are decoded into a new P32BtlInfo, and other known commands only record
        /// command and error. Returns 1 on success, -1 for an unknown command, a non-zero error
        /// code or a non-PD32 message, and 0 on an empty queue.
        /// </summary>
        public Int32 ParseBtlResponse(string comPort, byte busAdr, ref P32DeviceData pd32CfgData, Func<string, MsgData> GetRxMsg)
        {
            MsgData newMsg;

            while ((newMsg=GetRxMsg(comPort)) != null)
            {
                if (newMsg.protocolType == PROTOCOL.PD32)
                {
                    // The address is updated before any check, so it changes even when -1 is
                    // returned.
                    pd32CfgData.busAdr = newMsg.pd32.busAdr;
                    // A payload under 2 bytes returns 1 with only busAdr updated.
                    if (newMsg.pd32.length >= 2)
                    {

                        pd32CfgData.comPort = comPort;
                        pd32CfgData.btlCmd   = (BL_CMD)newMsg.pd32.data[0];
                        pd32CfgData.btlError = (BL_ERROR)newMsg.pd32.data[1];
                        switch (pd32CfgData.btlCmd)
                        {
                            case BL_CMD.BL_INFO:

                                pd32CfgData.btlInfo = new P32BtlInfo();
                                pd32CfgData.btlInfo.majorVersion     = newMsg.pd32.data[2];
                                pd32CfgData.btlInfo.minorVersion     = newMsg.pd32.data[3];
                                // Date and time are fixed-width ASCII of 12 and 8 bytes, and zero
                                // bytes in them stay as '\0' characters since nothing trims them.
                                // The payload must reach 60 bytes for the last UInt32 at byte 56.
                                pd32CfgData.btlInfo.date             = Encoding.ASCII.GetString(newMsg.pd32.data, 4, 12);
                                pd32CfgData.btlInfo.time             = Encoding.ASCII.GetString(newMsg.pd32.data, 16, 8);
                                pd32CfgData.btlInfo.deviceIdReg      = BitConverter.ToUInt32(newMsg.pd32.data, 24);
                                pd32CfgData.btlInfo.cpuIdReg         = BitConverter.ToUInt32(newMsg.pd32.data, 28);
                                pd32CfgData.btlInfo.progFlashSize    = BitConverter.ToUInt32(newMsg.pd32.data, 32);
                                pd32CfgData.btlInfo.btlStartAdr      = BitConverter.ToUInt32(newMsg.pd32.data, 36);
                                pd32CfgData.btlInfo.btlCodeSize      = BitConverter.ToUInt32(newMsg.pd32.data, 40);
                                pd32CfgData.btlInfo.applStartAdr     = BitConverter.ToUInt32(newMsg.pd32.data, 44);
                                pd32CfgData.btlInfo.applMaxSize      = BitConverter.ToUInt32(newMsg.pd32.data, 48);
                                pd32CfgData.btlInfo.paramStartAdr    = BitConverter.ToUInt32(newMsg.pd32.data, 52);
                                pd32CfgData.btlInfo.paramMaxSize     = BitConverter.ToUInt32(newMsg.pd32.data, 56);
                                break;

                            case BL_CMD.BL_APP_INFO:
                                // not used
                                break;

                            case BL_CMD.BL_PARAM_INFO:
                            case BL_CMD.BL_RD_FLASH:
                            case BL_CMD.BL_WR_FLASH:
                            case BL_CMD.BL_VERIFY:
                            case BL_CMD.BL_ER_FLASH:
                            case BL_CMD.BL_START_APP:
                                break;

                            default:
                                return -1;
                        }
                        // The error check runs after decoding, so a BL_INFO reply with an error
                        // still fills btlInfo but returns -1.
                        if (pd32CfgData.btlError != BL_ERROR.NO_ERROR)
                        {
                            return -1;
                        }
                    }
                    return 1;
                }
                return -1;
            }
            return 0;
        }
        #endregion

        #region PD32 restricted data recorder service functions

        /// <summary>
        /// Recorder requests carry the RecorderCmd in byte 0 and a block number or 0 in byte 1;
        /// replies are read with SxRec_ParseResponse.
        /// </summary>
        public void SxRec_GetInfo(string comPort, byte busAdr)
        {
            byte[] data = new byte[2];
            data[0] = (byte)RecorderCmd.REC_GET_INFO;
            data[1] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RECORDER, data, (UInt16)data.Length, 500);
        }

        public void SxRec_GetParam(string comPort, byte busAdr, Int32 blockNo)
        {
            byte[] data = new byte[2];
            data[0] = (byte)RecorderCmd.REC_GET_PARAM;
            // blockNo is truncated to its low byte, so block 256 is sent as 0.
            data[1] = (byte)blockNo;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RECORDER, data, (UInt16)data.Length, 500);
        }

        public void SxRec_GetSetup(string comPort, byte busAdr, Int32 blockNo)
        {
            byte[] data = new byte[2];
            data[0] = (byte)RecorderCmd.REC_GET_SETUP;
            data[1] = (byte)blockNo;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RECORDER, data, (UInt16)data.Length, 500);
        }

        public void SxRec_GetData(string comPort, byte busAdr, Int32 blockNo)
        {
            byte[] data = new byte[2];
            data[0] = (byte)RecorderCmd.REC_GET_DATA;
            data[1] = (byte)blockNo;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_RECORDER, data, (UInt16)data.Length, 500);
        }

        /// <summary>
        /// Reads the next recorder reply, skipping messages of other protocols or services and
        /// empty payloads. Byte 0 selects the command and byte 1 is the block control value;
        /// multi-frame transfers rely on ctrl 0 marking the first frame. Returns 1 for a handled
        /// command, -1 for an unknown command or an inconsistent GET_DATA frame, and 0 on an empty
        /// queue.
        /// </summary>
        public int SxRec_ParseResponse(string comPort, byte busAdr, ref SxRecData sxRecData, Func<string, MsgData> GetRxMsg)
        {
            MsgData newMsg;

            while ((newMsg=GetRxMsg(comPort)) != null)
            {
                if (newMsg.protocolType == PROTOCOL.PD32)
                {
                    if (((newMsg.pd32.service & SERVICE_TYPE_MSK) == SERVICE.SERVICE_RECORDER) && (newMsg.pd32.length > 0))
                    {
                        sxRecData.cmd = (RecorderCmd)(newMsg.pd32.data[0]);
                        sxRecData.ctrl = (byte)(newMsg.pd32.data[1]);
                        switch (sxRecData.cmd)
                        {
                            // felxible length commands
                            case RecorderCmd.REC_GET_INFO:      
                                // GET_INFO: features at byte 2, number of parameter descriptions
                                // at 3, basePeriod at 4..5.
                                sxRecData.info.features         = newMsg.pd32.data[2];
                                sxRecData.info.noOfParamDesc    = newMsg.pd32.data[3];
                                sxRecData.info.basePeriod       = BitConverter.ToUInt16(newMsg.pd32.data, 4);
                                break;

                            case RecorderCmd.REC_GET_PARAM:
                                // The first block (ctrl 0) starts a new description set and later
                                // blocks append; a parameter number already present makes
                                // Dictionary.Add throw ArgumentException.
                                if (sxRecData.ctrl == 0)    // first block
                                {
                                    sxRecData.paramDesc.Clear();
                                }
                                // Entry count at bytes 2..3, entries from byte 4 at 52 bytes each
                                // (8 single bytes, offset 4, factor 2, exponent 2, two flags, name
                                // 24, unit 10), so entry k starts at 4 + 52k and two entries need
                                // 108 bytes.
                                UInt16 noOfItems = BitConverter.ToUInt16(newMsg.pd32.data, 2);
                                Int32 j = 4;        // byte cnt
                                Logger2.Debug("REC_GET_PARAM, block=" + noOfItems);
                                for (Int32 i = 0; i < noOfItems; i++)
                                {
                                    ParamDesc newParam = new ParamDesc();

                                    newParam.paramNumber    = (Int32)newMsg.pd32.data[j++];
                                    newParam.paramType      = (RecParamType)newMsg.pd32.data[j++];
                                    newParam.trigger        = (Int32)newMsg.pd32.data[j++];
                                    newParam.admin          = (Int32)newMsg.pd32.data[j++];
                                    newParam.diagram        = (Int32)newMsg.pd32.data[j++];

                                    newParam.paramNumberA   = (Int32)newMsg.pd32.data[j++];
                                    newParam.paramNumberB   = (Int32)newMsg.pd32.data[j++];

                                    newParam.bitLength      = (Int32)newMsg.pd32.data[j++];
                                    newParam.offset         = BitConverter.ToUInt32(newMsg.pd32.data, j);   j += 4;
                                    newParam.factor         = BitConverter.ToUInt16(newMsg.pd32.data, j);   j += 2;
                                    newParam.exponent       = BitConverter.ToInt16(newMsg.pd32.data, j);   j += 2;

                                    newParam.reciproc       = (newMsg.pd32.data[j++] != 0);
                                    newParam.signed         = (newMsg.pd32.data[j++] != 0);

                                    // Fixed-width ASCII fields padded with zero bytes; Trim('\0')
                                    // strips the padding from both ends.
                                    newParam.name           = Encoding.ASCII.GetString(newMsg.pd32.data, j, ParamDesc.NAME_LENGTH).Trim('\0');      j += ParamDesc.NAME_LENGTH;
                                    newParam.unit           = Encoding.ASCII.GetString(newMsg.pd32.data, j, ParamDesc.UNIT_LENGTH).Trim('\0');      j += ParamDesc.UNIT_LENGTH;

                                    // Builds a mask of bitLength one bits by shifting and OR-ing:
                                    // bitLength 12 gives 0xFFF, and 32 or more gives all ones
                                    // (-1).
                                    newParam.bitMask        = 0;
                                    for(Int32 k = 0; k < newParam.bitLength; k++)
                                    {
                                        newParam.bitMask <<= 1;
                                        newParam.bitMask |= 0x01;
                                    }
                                    sxRecData.paramDesc.Add(newParam.paramNumber, newParam);
                                }
                                break;

                            case RecorderCmd.REC_GET_SETUP:
                                // GET_SETUP layout: start source, mode and 16-bit level at 2..5,
                                // stop source, mode and level at 6..9, delay at 10..13, rate at
                                // 14..17, overwrite flag at 18, buffer mode at 19 and channel bit
                                // field at 20..23, so 24 bytes are read.
                                sxRecData.setup.triggerStartSource      = (Int32)newMsg.pd32.data[2];
                                sxRecData.setup.triggerStartMode        = (RecTriggerMode)newMsg.pd32.data[3];
                                sxRecData.setup.triggerStartLevel       = (Int32)BitConverter.ToUInt16(newMsg.pd32.data, 4);    // len = 2
                                sxRecData.setup.triggerStopSource       = (Int32)newMsg.pd32.data[6];
                                sxRecData.setup.triggerStopMode         = (RecTriggerMode)newMsg.pd32.data[7];
                                sxRecData.setup.triggerStopLevel        = (Int32)BitConverter.ToUInt16(newMsg.pd32.data, 8);    // len = 2
                                sxRecData.setup.recordingDelay          = BitConverter.ToUInt32(newMsg.pd32.data, 10);  // len = 4
                                sxRecData.setup.recordingRate           = BitConverter.ToUInt32(newMsg.pd32.data, 14);  // len = 4
                                sxRecData.setup.bufferOverwrite         = (newMsg.pd32.data[18] != 0 );
                                sxRecData.setup.bufferMode              = (RecBufferMode)(newMsg.pd32.data[19]);
                                sxRecData.setup.channelSelection        = BitConverter.ToUInt32(newMsg.pd32.data, 20);  // len = 4              
                                break;

                            case RecorderCmd.REC_GET_DATA:
                                {
                                    Logger2.Debug("REC_GET_DATA");

                                    // GET_DATA frames carry a 16-byte header before the block
                                    // bytes, so shorter ones are rejected.
                                    if (newMsg.pd32.data.Length < 16)
                                    {
                                        return -1;
                                    }
                                
                                    // initialize only in the first block
                                    if (sxRecData.ctrl == 0)
                                    {
                                        Logger2.Debug("Init sxRecData.data ");
                                        // First frame (ctrl 0): clears the count and byte store
                                        // and takes total block count (2..3), record rate (6..9),
                                        // start delay (10..13) and block size (14..15). Later
                                        // frames reuse this block size, so the first frame must be
                                        // parsed before the others.
                                        sxRecData.data.actDataBlockCount        = 0;
                                        sxRecData.data.bitfield.Clear();
                                        sxRecData.data.totalNoOfDataBlocks      = BitConverter.ToUInt16(newMsg.pd32.data, 2);  // len = 2
                                        sxRecData.data.recordRate               = BitConverter.ToUInt32(newMsg.pd32.data, 6);   // len = 4
                                        sxRecData.data.recordStartDelay         = BitConverter.ToUInt32(newMsg.pd32.data, 10);  // len = 4
                                        sxRecData.data.dataBlockSize            = BitConverter.ToUInt16(newMsg.pd32.data, 14);  // len = 2

                                        Logger2.Debug(string.Format("sxRecData.data.totalNoOfDataBlocks: {0}", sxRecData.data.totalNoOfDataBlocks));                                    
                                        Logger2.Debug(string.Format("sxRecData.data.dataBlockSize: {0}", sxRecData.data.dataBlockSize));
                                    }
                                    // Number of blocks in this frame, bytes 4..5, read from every
                                    // frame.
                                    sxRecData.data.currentNoOfDataBlocks    = BitConverter.ToUInt16(newMsg.pd32.data, 4);  // len = 2
                                    // Rejects a frame claiming more block bytes than it carries
                                    // after the header; the long cast keeps the product of two
                                    // 16-bit values from overflowing Int32. Example: 10 blocks of
                                    // 6 bytes need at least 16 + 60 = 76 payload bytes.
                                    if ((long)sxRecData.data.currentNoOfDataBlocks * sxRecData.data.dataBlockSize > newMsg.pd32.data.Length - 16)
                                    {
                                        return -1;
                                    }
                                    Int32 bytesToCopy                       = sxRecData.data.currentNoOfDataBlocks * sxRecData.data.dataBlockSize;
                                    Logger2.Debug(string.Format("sxRecData.data.currentNoOfDataBlocks: {0}", sxRecData.data.currentNoOfDataBlocks));                                    
                                    Logger2.Debug(string.Format("bytesToCopy: {0}", bytesToCopy));

                                    // Appends this frame's blocks to the byte store in arrival
                                    // order.
                                    for (Int32 k = 0; k < bytesToCopy; k++)                                                  
                                    {
                                        sxRecData.data.bitfield.Add(newMsg.pd32.data[k + 16]);    // extend the list         
                                    }
                                    // Running total of blocks received, comparable with
                                    // totalNoOfDataBlocks to tell when all frames are in.
                                    sxRecData.data.actDataBlockCount += sxRecData.data.currentNoOfDataBlocks;
                                }
                                break;

                            // Commands without reply data are acknowledged with 1.
                            case RecorderCmd.REC_RESET:
                            case RecorderCmd.REC_START:
                            case RecorderCmd.REC_STOP:
                            case RecorderCmd.REC_SET_SETUP:
                                break;

                            default:
                                return -1;                           
                        }
                        return 1;                    
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Decodes the gathered block bytes into measureData; meant to run once after all GET_DATA
        /// frames are in.
        /// </summary>
        public void SxRec_ParseData(ref SxRecData sxRecData)
        {
            // the decoded data will be stored in the raw and a seperate calculated dictionary witch key = paramNumber and value = measured data 
            ParseRecorderData(ref sxRecData);
        }

        /// <summary>
        /// Decodes totalNoOfDataBlocks blocks of dataBlockSize bytes. Within a block the RECORD
        /// parameters are packed one after another from bit 0, in key order 0..Count-1, each taking
        /// bitLength bits; a second pass computes scaled and combined values. paramDesc[j] is a
        /// lookup by key, so parameter numbers must run exactly 0..Count-1 or KeyNotFoundException
        /// is thrown. Blocks are added under their index, so parsing again into a non-empty
        /// measureData makes SortedList.Add throw.
        /// </summary>
        private void ParseRecorderData(ref SxRecData sxRecData)
        {
            Logger2.Debug(string.Format("sxRecData.data.bitfield.Count: {0}", sxRecData.data.bitfield.Count));

            // append the bitfield by four "0" in order to read parameters across the borders
            sxRecData.data.bitfield.Add(0x00);
            // Four zero bytes after the data, added to the stored list itself and not only to the
            // copy, let the 4-byte read below start at any byte of the last block without running
            // past the end.
            sxRecData.data.bitfield.Add(0x00);
            sxRecData.data.bitfield.Add(0x00);
            sxRecData.data.bitfield.Add(0x00);
            Byte[] buffer = sxRecData.data.bitfield.ToArray();
            // Byte offset of the current block's start; it advances by dataBlockSize per block
            // however many bits the parameters used.
            Int32 bitfieldIndex = 0;

            for (int i = 0; i < sxRecData.data.totalNoOfDataBlocks; i++)
            {
                Logger2.Debug(string.Format(StringTable.BlockFirstByte(), bitfieldIndex)); 
                Dictionary<Int32, Int32>  calcParams = new Dictionary<int, int>();
                Dictionary<Int32, Double> formParams = new Dictionary<int, Double>();
                // copy data to a storage container 
                int bitPos = 0;
                for (Int32 j = 0; j < sxRecData.paramDesc.Count; j++)
                {
                    ParamDesc tmpDesc = sxRecData.paramDesc[j];
                    if (tmpDesc.paramType == RecParamType.REC_TYPE_RECORD)                     
                    {
                        // Reads 32 bits from the byte holding bitPos, shifts out the bits before
                        // it and masks bitLength bits; since the shift is at most 7, a field of up
                        // to 25 bits always fits. Example with a 12-bit field then a 10-bit field:
                        // the first is read at byte 0, shift 0, mask 0xFFF; the second starts at
                        // bitPos 12, so byte 1, shift 4, mask 0x3FF.
                        Int32 byteOfs = bitfieldIndex + (bitPos / 8);
                        // When the 4-byte read would leave the buffer, decoding stops: blocks
                        // already decoded stay in measureData and the current block is dropped.
                        if ((byteOfs < 0) || (byteOfs > buffer.Length - 4))
                        {
                            Logger2.Debug(StringTable.RecorderDataParsed());
                            return;
                        }
                        Int32 tmpData = (Int32)BitConverter.ToInt32(buffer, byteOfs);
                        tmpData >>= (bitPos % 8);
                        tmpData &= tmpDesc.bitMask;
                        if (tmpDesc.signed == true)
                        {
                            Logger2.Debug("signed");
                        }

                        // Two's-complement sign extension for signed fields: a 12-bit value 0xFFF
                        // (4095) is at least 2048, so 4096 is subtracted and it becomes -1.
                        if ((tmpDesc.signed == true)&&(tmpData >= Math.Pow(2.0, (double)(tmpDesc.bitLength - 1)))) // is negative signed value
                        {
                            tmpData -= (Int32)Math.Pow(2.0, (double)tmpDesc.bitLength);
                        }
                        calcParams.Add(tmpDesc.paramNumber, tmpData);
                        Logger2.Debug(string.Format(StringTable.RawData(), tmpData));

                        bitPos += tmpDesc.bitLength;                  

                    }                  
                }

                // now calculate the corelating parameters

                for (Int32 j = 0; j < sxRecData.paramDesc.Count; j++)
                {
                    // Second pass: each parameter except EVENT gets a scaled value computed from
                    // this block's raw values.
                    ParamDesc tmpDesc = sxRecData.paramDesc[j];
                    Double tmpData = 0.0;
                    switch (tmpDesc.paramType)
                    {
                        case RecParamType.REC_TYPE_EVENT:
                            continue;
                        case RecParamType.REC_TYPE_RECORD:
                            // Example: raw 250, offset 0, factor 4, exponent -1 gives 250 * 4 *
                            // 0.1 = 100.0.
                            tmpData = ((Double)calcParams[tmpDesc.paramNumber] + (Double)(tmpDesc.offset)) * tmpDesc.factor * Math.Pow(10.0, tmpDesc.exponent);
                            break;
                        case RecParamType.REC_TYPE_PLUS:
                            // Combined types use the raw, unscaled values of parameters A and B,
                            // which must be RECORD parameters of this block or calcParams throws
                            // KeyNotFoundException; offset, factor and exponent then apply to the
                            // combined result.
                            tmpData = ((Double)calcParams[tmpDesc.paramNumberA] + (Double)calcParams[tmpDesc.paramNumberB] + tmpDesc.offset) * tmpDesc.factor * Math.Pow(10.0, tmpDesc.exponent);
                            break;
                        case RecParamType.REC_TYPE_MINUS:
                            tmpData = ((Double)calcParams[tmpDesc.paramNumberA] - (Double)calcParams[tmpDesc.paramNumberB] + tmpDesc.offset) * tmpDesc.factor * Math.Pow(10.0, tmpDesc.exponent);
                            break;
                        case RecParamType.REC_TYPE_PRODUCT:
                            tmpData = ((Double)calcParams[tmpDesc.paramNumberA] * (Double)calcParams[tmpDesc.paramNumberB] + tmpDesc.offset) * tmpDesc.factor * Math.Pow(10.0, tmpDesc.exponent);
                            break;
                        case RecParamType.REC_TYPE_QUOTIENT:
                            // A raw B of 0 gives infinity or NaN in double arithmetic instead of
                            // an exception.
                            tmpData = ((Double)calcParams[tmpDesc.paramNumberA] / (Double)calcParams[tmpDesc.paramNumberB] + tmpDesc.offset) * tmpDesc.factor * Math.Pow(10.0, tmpDesc.exponent);
                            break;
                    }
                    // Inversion comes after scaling: with raw 250, factor 4 and exponent -1 a
                    // reciprocal parameter stores 1 / 100.0 = 0.01.
                    if(tmpDesc.reciproc == true)
                    {
                        tmpData = 1 / tmpData;
                    }
                    formParams.Add(tmpDesc.paramNumber, tmpData);
                };      // end for loop parameters

                // Both maps are keyed by the block index i.
                sxRecData.measureData.rawData.Add(i, calcParams);
                sxRecData.measureData.calcData.Add(i, formParams);

                bitfieldIndex += sxRecData.data.dataBlockSize;


            }   // end for loop records
            Logger2.Debug(StringTable.RecorderDataParsed());
        }

        /// <summary>
        /// Writes measureData.calcData as a CSV file named after the current time in the given
        /// folder and returns the path plus a suffix from the string table. Three header rows hold
        /// name, unit and diagram number of each non-EVENT parameter in key order, the same order
        /// in which ParseRecorderData added values; each block then becomes one row of time and
        /// values.
        /// </summary>
        public string SxRec_CSV(ref SxRecData sxRecData, string path)
        {
            // Path.Combine joins the folder and the file name prefix; the timestamp and extension
            // are appended as plain text.
            var filePath = Path.Combine(path, "Recorder_Data_") + DateTime.Now.ToString("yyyyMMdd_HHmmss") +".CSV";
            StreamWriter sr_Log = new StreamWriter(filePath);
            List<string> buffer1 = new List<string>();
            List<string> buffer2 = new List<string>();
            List<string> buffer3 = new List<string>();
            buffer1.Add("Recorder Data");
            buffer2.Add("Time in [ms]");
            buffer3.Add("Diagram");
            for (Int32 j = 0; j < sxRecData.paramDesc.Count; j++)
            {
                ParamDesc tmpDesc = sxRecData.paramDesc[j];
                if(tmpDesc.paramType != RecParamType.REC_TYPE_EVENT)
                {
                    buffer1.Add(tmpDesc.name);
                    buffer2.Add(tmpDesc.unit);
                    buffer3.Add(tmpDesc.diagram.ToString());
                }
                
            }
            // Columns are joined with a separator string from the string table.
            sr_Log.WriteLine(string.Join(StringTable.StringSlot133(), buffer1.ToArray()));
            sr_Log.WriteLine(string.Join(StringTable.StringSlot133(), buffer2.ToArray()));
            sr_Log.WriteLine(string.Join(StringTable.StringSlot133(), buffer3.ToArray()));
            int golc = 0;
            foreach (var kvp in sxRecData.measureData.calcData)
            {
                List<string> buffer = new List<string>();

                // Time of row n is (recordingDelay + recordRate * n + recordStartDelay) *
                // basePeriod / 1000. Example: both delays 0, rate 10 and basePeriod 100 put row 3
                // at 30 * 100 / 1000 = 3.
                double time = (sxRecData.setup.recordingDelay + (double)sxRecData.data.recordRate * (double)golc + sxRecData.data.recordStartDelay) * sxRecData.info.basePeriod / 1000.0;
                golc++;
                // Formatted with at most two decimals in a culture named by the string table,
                // independent of the machine culture.
                buffer.Add(time.ToString("0.##", CultureInfo.GetCultureInfo(StringTable.CsvCultureName())));
                if (golc == 52) 
                { 
                    Logger2.Debug("signed");
                }

                foreach (var ar in kvp.Value)
                {
                    // Values are written as sign, integer part and fraction digits joined by ',';
                    // the sign is added on its own because a value between -1 and 0 truncates to
                    // 0, which carries no sign. Example: -0.5 has integer part 0 and still starts
                    // with '-'.
                    Int64 integerPart = (Int64)ar.Value;
                    // The fraction is printed with the current culture; if that text contains the
                    // separator string, only the part after its first character is kept, with any
                    // '-' trimmed.
                    double fråktionPart = ar.Value % 1.0;
                    string zz = fråktionPart.ToString();
                    if(zz.Contains(StringTable.StringSlot133()))
                    {
                        zz = zz.Split(StringTable.StringSlot133()[0])[1].Trim(new char[] { '-' });
                    }
                    string word = ((ar.Value < 0) ? "-" : string.Empty) + integerPart.ToString().TrimStart('-') + "," + zz;
                    buffer.Add(word);
                }
                sr_Log.WriteLine(string.Join(StringTable.StringSlot133(), buffer.ToArray()));
            } // end for each measure data
            // Closing flushes the writer, so the file is complete before the path is returned.
            sr_Log.Close();  //close file for save
            return filePath + StringTable.CsvSaveSuffix();
        } 



        #endregion

        #region PD32 parameter service functions

        /// <summary>
        /// Eight-byte read request: PARA_READ, three zero bytes, module and address as explicit
        /// little-endian 16-bit values. Example: module 3, address 0x0105 gives bytes 10 00 00 00
        /// 03 00 05 01.
        /// </summary>
        public void SendReadParaValue(string comPort, byte busAdr, UInt16 parMod, UInt16 parAdr)
        {
            byte[] data = new byte[8];   // length of parameter request block
            data[0] = PARA_READ;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;
            data[4] = (byte)(parMod & 0xFF);
            data[5] = (byte)((parMod >> 8) & 0xFF);
            data[6] = (byte)(parAdr & 0xFF);
            data[7] = (byte)((parAdr >> 8) & 0xFF);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_PARADESK, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Twelve-byte write request: the same header with PARA_WRITE, then the 32-bit value
        /// little-endian in bytes 8..11. The reply has the same 12-byte layout and is read by
        /// ReceiveParameter or ParseParameterResponse.
        /// </summary>
        public void SendWriteParaValue(string comPort, byte busAdr, UInt16 parMod, UInt16 parAdr, UInt32 parValue)
        {
            byte[] data = new byte[12];  // length of parameter write block
            data[0] = PARA_WRITE;
            data[1] = 0x00;
            data[2] = 0x00;
            data[3] = 0x00;

            data[4] = (byte)(parMod & 0xFF);
            data[5] = (byte)((parMod >> 8) & 0xFF);
            data[6] = (byte)(parAdr & 0xFF);
            data[7] = (byte)((parAdr >> 8) & 0xFF);
            data[8] = (byte)(parValue & 0xFF);
            data[9] = (byte)((parValue >> 8) & 0xFF);
            data[10] = (byte)((parValue >> 16) & 0xFF);
            data[11] = (byte)((parValue >> 24) & 0xFF);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_PARADESK, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Waits for a 12-byte PARADESK reply, skipping other PD32 messages, and copies its fields
        /// into paraData. ctrl keeps the raw byte 0, so the error code is ctrl &amp;
        /// PARA_ERROR_MASK. Returns 1 on a match, -1 as soon as a non-PD32 message appears, and 0
        /// on an empty queue.
        /// </summary>
        public Int32 ReceiveParameter(string comPort, byte busAdr, ref ParaStruct paraData, Func<string, MsgData> GetRxMsg)
        {
            MsgData newMsg;
            
            while ((newMsg=GetRxMsg(comPort)) != null)
            {
                if (newMsg.protocolType == PROTOCOL.PD32)
                {
                    if (((newMsg.pd32.service & SERVICE_TYPE_MSK) == SERVICE.SERVICE_PARADESK) && (newMsg.pd32.data.Length == 12))
                    {
                        paraData.ctrl = newMsg.pd32.data[0];
                        paraData.parMod = BitConverter.ToUInt16(newMsg.pd32.data, 4);
                        paraData.parAdr = BitConverter.ToUInt16(newMsg.pd32.data, 6);
                        paraData.value = BitConverter.ToUInt32(newMsg.pd32.data, 8);
                        // Example: module 3, address 17 gives parId 3017.
                        paraData.parId = paraData.parMod * PMOD_FACTOR + paraData.parAdr;
                        return 1;
                    }
                }
                else
                {
                    // GetRxMsg is returning data of another protocol
                    return -1;
                }
            }//while
            return 0;
        }

        /// <summary>
        /// Requests a parameter block: byte 0 is 0 and byte 1 sets both extension bits plus the
        /// 6-bit block number. Example: blockCnt 2 gives 0xC2, and blockCnt 65 keeps only 65 &amp;
        /// 63 = 1 and gives 0xC1.
        /// </summary>
        public void SendReadParaBlock(string comPort, byte busAdr, byte blockCnt)
        {
            byte[] data = new byte[2];
            data[0] = PARA_WRITE;
            data[1] = (byte)(PARA_EXT_CMD | PARA_READ_BLOCK | ((byte)blockCnt & PARA_BLOCK_COUNT_MSK));
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_PARADESK, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Reads one block reply and adds its entries to paraBlock keyed by parId. Returns 3 when
        /// 16 or more new entries were added, the signal to request the next block, 1 for a smaller
        /// or partly duplicate block, -1 for a PD32 reply without error code 0 and both block bits
        /// in byte 1 or for a non-PD32 message, and 0 on an empty queue.
        /// </summary>
        public Int32 ReceiveParaBlock(string comPort, byte busAdr, ref SortedList<int, ParaStruct> paraBlock, Func<string, MsgData> GetRxMsg)
        {
            MsgData newMsg;

            while ((newMsg = GetRxMsg(comPort)) != null)
            {
                if (newMsg.protocolType == PROTOCOL.PD32)
                {

                    if((newMsg.pd32.data[0] == PARA_OK) && ((newMsg.pd32.data[1] & (PARA_EXT_CMD | PARA_READ_BLOCK)) == (PARA_EXT_CMD | PARA_READ_BLOCK)))
                    {
                        Int32 cnt = 0;
                        // Entries start at byte 2 and take 34 bytes each: flash address, module,
                        // address, 32-bit value and 24-byte description. A trailing piece shorter
                        // than an entry makes BitConverter or GetString throw ArgumentException.
                        Int32 i = 2;
                        while (i < newMsg.pd32.data.Length)
                        {
                            ParaStruct tmpParam = new ParaStruct();
                                                                                    
                            tmpParam.flashAdr = BitConverter.ToUInt16(newMsg.pd32.data, i); i += 2;    // len = 2
                            tmpParam.parMod = BitConverter.ToUInt16(newMsg.pd32.data, i);   i += 2;    // len = 2
                            tmpParam.parAdr = BitConverter.ToUInt16(newMsg.pd32.data, i);   i += 2;    // len = 2
                            tmpParam.value = BitConverter.ToUInt32(newMsg.pd32.data, i); i += 4;       // len = 4
                            tmpParam.parId = tmpParam.parMod * PMOD_FACTOR + tmpParam.parAdr;
                            tmpParam.description = Encoding.ASCII.GetString(newMsg.pd32.data, i, PARA_BLOCK_DESC_LEN).Trim('\0'); i += PARA_BLOCK_DESC_LEN; // with fiexd length

                            // An entry whose parId is already present keeps the earlier value and
                            // does not count toward the 16.
                            if (!paraBlock.ContainsKey(tmpParam.parId))
                            {
                                paraBlock.Add(tmpParam.parId, tmpParam);
                                cnt++;
                            }
                        }
                        //==================================================================
                        // If block parameter counnt is => 16 next block needs to be requested
                        //=================================================================
                        Logger2.Debug(string.Format("request nr {0}", cnt));
                        if (cnt >= MAX_NO_OF_BLOCK_ENTRIES)
                        { 
                            return 3;   
                        }
                        else
                        {
                            return 1;
                        }

                    }
                    // A PD32 reply with an error code or without the block bits ends the call with
                    // -1.
                    return -1;
                }
                else
                {
                    return -1;
                }
            }//while

            return 0;
        }
        #endregion

        #region PD32 diagnostic service functions

        /// <summary>
        /// Diagnostic control: command 1 with byte 2 set to 1 to enable or 0 to disable; the
        /// acknowledge reply is recognised by ParseDiagnosticResponse.
        /// </summary>
        public void SendDiagCtrl(string comPort, byte busAdr, bool enable)
        {
            byte[] data = new byte[3];
            data[0] = 0x01;
            data[1] = 0x00;
            data[2] = (byte)((enable) ? 0x01 : 0x00);
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_DIAGNOSTIC, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Sets one diagnostic I/O: command 5, handle in byte 2 and the 16-bit state little-endian
        /// in bytes 3..4. The handle text is resolved according to CurrentDeviceType; for any other
        /// type the handle stays 0. Exceptions from the conversion are not caught here.
        /// </summary>
        public void SendDiagSetIO(string comPort, byte busAdr, string ioHdl, UInt16 state)
        {
            byte[] data = new byte[5];
            byte byteHdl = 0;
            switch (CurrentDeviceType)
            {
                case DEVICE_TYPE.DEV_TYPE_MSCB:
                    {
                        MscbIoHandle mscbIoHdl;
                        // Enum.TryParse accepts a member name such as Io12 or a numeric string;
                        // only when it fails is Convert.ToByte tried, which throws FormatException
                        // or OverflowException for text that is not a byte value. The cast to byte
                        // keeps the low 8 bits of the enum value.
                        if (Enum.TryParse(ioHdl, out mscbIoHdl)) // isnumeric does not work here
                        {
                            // conversion not needed
                            byteHdl = (byte)mscbIoHdl;
                        }
                        else
                        {
                            // convert string number to byte
                            byteHdl = Convert.ToByte(ioHdl);
                        }
                    }
                    break;

                case DEVICE_TYPE.DEV_TYPE_MOBO:
                    {
                        MOBO_IO_HDL moBoIoHdl;
                        // MoBo names are tried against the PWM table first, so A1AOUT1 (82) goes
                        // out as 200; other names and numbers are sent as they are.
                        if (Enum.TryParse(ioHdl, out moBoIoHdl))
                        {
                            // check if the IO use the "shifted PWM channels not in linear order"
                            if (moBoDiagData.pwmChTbl.ContainsKey(moBoIoHdl) == true)
                            {
                                // update to the correct offset 200,201, 202, 203
                                byteHdl = (byte)moBoDiagData.pwmChTbl[moBoIoHdl];
                            }
                            else
                            {
                                // conversion not needed
                                byteHdl = (byte)moBoIoHdl;
                            }
                        }
                        else
                        {
                            // convert string number to byte
                            byteHdl = Convert.ToByte(ioHdl);
                        }
                    }
                    break;
            }
            data[0] = 0x05;
            data[1] = 0x00;
            data[2] = byteHdl;
            data[3] = (byte)(state & 0xFF);
            data[4] = (byte)((state >> 8) & 0xFF);

            this.DoSend(comPort, busAdr, SERVICE.SERVICE_DIAGNOSTIC, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Requests the I/O snapshot with command 4; ParseDiagnosticResponse decodes the reply, and
        /// its payload length decides whether MSCB or MoBo data is updated.
        /// </summary>
        public void SendDiagGetIO(string comPort, byte busAdr)
        {
            byte[] data = new byte[2];
            data[0] = 0x04;
            data[1] = 0x00;
            this.DoSend(comPort, busAdr, SERVICE.SERVICE_DIAGNOSTIC, data, (UInt16)(data.Length), 500);
        }

        /// <summary>
        /// Reads one digital I/O bit from the last diagnostic snapshot of the current device type.
        /// Returns false for other device types, for handles that cannot be converted, or for
        /// handles past the stored words; otherwise ioValue is 0 or 1.
        /// </summary>
        public bool GetDiagnosticIoValue(string ioHdl, out UInt32 ioValue)
        {
            ioValue = 0;

            try
            {
                byte byteHdl;
                switch (CurrentDeviceType)
                {
                    case DEVICE_TYPE.DEV_TYPE_MSCB:
                        {
                            MscbIoHandle mscbIoHdl;
                            if (Enum.TryParse(ioHdl, out mscbIoHdl)) // isnumeric does not work here
                            {
                                // conversion not needed
                                byteHdl = (byte)mscbIoHdl;
                            }
                            else
                            {
                                // convert string number to byte
                                byteHdl = Convert.ToByte(ioHdl);
                            }

                            // Example: handle 35 selects word 35 / 16 = 2 and mask 1 << (35 % 16)
                            // = 0x0008. Handles of 112 or more fall outside the seven words, and
                            // the IndexOutOfRangeException is caught and turned into false.
                            int arrPos = byteHdl / 16;
                            int bitPos = 1 << (byteHdl % 16);         // get the bit position for the requested value
                            ioValue = ((mscbDiagData.digIO[arrPos] & bitPos) != 0) ? (UInt32)1 : 0;
                            Logger2.Debug(string.Format(StringTable.DiagIO_12(), byteHdl, ioValue));
                            return true;
                        }
                    case DEVICE_TYPE.DEV_TYPE_MOBO:
                        {
                            MOBO_IO_HDL moBoIoHdl;
                            if (Enum.TryParse(ioHdl, out moBoIoHdl)) // isnumeric does not work here
                            {
                                // conversion not needed
                                byteHdl = (byte)moBoIoHdl;
                            }
                            else
                            {
                                // convert string number to byte
                                byteHdl = Convert.ToByte(ioHdl);
                            }

                            int arrPos = byteHdl / 16;
                            int bitPos = 1 << (byteHdl % 16);         // get the bit position for the requested value
                            ioValue = ((moBoDiagData.digIO[arrPos] & bitPos) != 0) ? (UInt32)1 : 0;
                            Logger2.Debug(string.Format(StringTable.DiagIO_12(), byteHdl, ioValue));
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Reads one analog value from the last snapshot; returns false for other device types,
        /// unconvertible handles or MoBo handles without a channel.
        /// </summary>
        public bool GetDiagnosticAnaInValue(string ioHdl, out Int32 aiValue)
        {
            aiValue = 0;
            try
            {
                byte byteHdl;
                switch (CurrentDeviceType)
                {
                    case DEVICE_TYPE.DEV_TYPE_MSCB:
                        {
                            MscbIoHandle mscbIoHdl;
                            if (Enum.TryParse(ioHdl, out mscbIoHdl)) // isnumeric does not work here
                            {
                                // conversion not needed
                                byteHdl = (byte)mscbIoHdl;
                            }
                            else
                            {
                                // convert string number to byte
                                byteHdl = Convert.ToByte(ioHdl);
                            }
                            // An MSCB handle wraps to one of 16 channels: handle 150 reads
                            // anaIn[150 % 16] = anaIn[6].
                            aiValue = mscbDiagData.anaIn[byteHdl % 16];     // Modulo the analog inputs offset for pd32 multiple FIFO
                            Logger2.Debug(string.Format(StringTable.DiagAna_12(), byteHdl, aiValue));
                            return true;
                        }
                    case DEVICE_TYPE.DEV_TYPE_MOBO:
                        {
                            MOBO_IO_HDL moBoIoHdl;
                            if (Enum.TryParse(ioHdl, out moBoIoHdl)) // isnumeric does not work here
                            {
                                // conversion not needed
                                byteHdl = (byte)moBoIoHdl;
                            }
                            else
                            {
                                // convert string number to byte
                                byteHdl = Convert.ToByte(ioHdl);
                            }
                            // MoBo reads go through analogChTbl; a handle not in the table throws
                            // KeyNotFoundException, caught below, so for example DIN1 returns
                            // false.
                            aiValue = moBoDiagData.anaIn[moBoDiagData.analogChTbl[(MOBO_IO_HDL)byteHdl]];
                            Logger2.Debug(string.Format(StringTable.DiagAna_12(), byteHdl, aiValue));
                            return true;
                        }
                    default:
                        {
                            return false;
                        }
                }
            }
            catch
            {
                return false;
            }
        }


        /// <summary>
        /// True only when the reply payload has the same length and byte sequence as the last
        /// SendEchoFrame vector.
        /// </summary>
        public bool ParseEchoResponse(MsgData msgData)
        {
            bool bReturn = false;
            if(msgData.pd32.length == echoData.Length)
            {
                if(msgData.pd32.data.SequenceEqual(echoData))
                {
                    Logger2.Debug(StringTable.ECHO_correct());
                    bReturn = true;
                }
            }
            return bReturn;
        }

        /// <summary>
        /// Decodes one diagnostic reply by command byte 0. Acknowledge (1) and Status (5) only log
        /// and return true; DiagData (4) updates the MoBo snapshot for a 44-byte payload or the
        /// MSCB snapshot for a 52-byte one. Other commands, other DiagData lengths and payloads
        /// under 2 bytes return false.
        /// </summary>
        public bool ParseDiagnosticResponse(MsgData msgData)
        {
            bool bReturn = false;
            int j;
            if (msgData.pd32.length >= 2)
            {
                DiagnosticCommand cmd = (DiagnosticCommand)msgData.pd32.data[0];
                byte iosize;
                ushort iomask;

                switch (cmd)
                {
                    case DiagnosticCommand.Acknowledge:
                        Logger2.Debug(StringTable.DAG_Reset_successfully());
                        bReturn = true;
                        break;

                    case DiagnosticCommand.Status:
                        {
                            // Status layout: byte 2 is the I/O size and bytes 3..4 an I/O mask, so
                            // a payload under 5 bytes makes these reads throw.
                            iosize = (byte)msgData.pd32.data[2];
                            iomask = (ushort)BitConverter.ToUInt16(msgData.pd32.data, 3);
                            Logger2.Debug(string.Format(StringTable.IoSizeIoMask(), iosize, iomask));
                            bReturn = true;
                        }
                        break;
               
                    case DiagnosticCommand.DiagData:
                        switch (msgData.pd32.length)
                        {
                            // Motion board diagnostics
                            case MoBoDiagdata.DIAG_DATA_RESPONSE_LENGTH:
                                {
                                    Logger2.Debug(StringTable.Received_Mobo_diagnostics_data());
                                    // MoBo layout from byte 2: seven 16-bit words (2..15), six
                                    // Int32 analog values (16..39) and four PWM bytes (40..43).
                                    j = 2;
                                    for (int i = 0; i < MoBoDiagdata.NO_OF_IO_PORTS; i++)
                                    {
                                        moBoDiagData.digIO[i] = BitConverter.ToUInt16(msgData.pd32.data, j);
                                        j += 2;
                                    }
                                    for (int i = 0; i < MoBoDiagdata.NO_OF_ADC_CHANNELS; i++)
                                    {
                                        moBoDiagData.anaIn[i] = BitConverter.ToInt32(msgData.pd32.data, j);
                                        j += 4;
                                        Logger2.Debug(string.Format(StringTable.AnalogInput_0__1(), i, moBoDiagData.anaIn[i]));
                                    }
                                    for (int i = 0; i < MoBoDiagdata.NO_OF_PWM_CHANNELS; i++)
                                    {
                                        moBoDiagData.pwm[i] = msgData.pd32.data[j];
                                        j += 1;
                                        Logger2.Debug(string.Format(StringTable.PWM_0__1(), i, moBoDiagData.pwm[i]));
                                    }
                                    bReturn = true;
                                }
                                break;
                            // MSCB diagnostics
                            case MscbDiagdata.DIAG_DATA_RESPONSE_LENGTH: 
                                {                            
                                    Logger2.Debug(StringTable.Received_MSCB_diagnostics_data());
                                    // MSCB layout from byte 2: seven 16-bit words (2..15), sixteen
                                    // 16-bit analog values (16..47) and four PWM bytes (48..51).
                                    j = 2;
                                    for (int i = 0; i < MscbDiagdata.NO_OF_IO_PORTS; i++)
                                    {
                                        mscbDiagData.digIO[i] = BitConverter.ToUInt16(msgData.pd32.data, j);
                                        j += 2;
                                    }
                                    for (int i = 0; i < MscbDiagdata.NO_OF_ADC_CHANNELS; i++)
                                    {
                                        mscbDiagData.anaIn[i] = BitConverter.ToUInt16(msgData.pd32.data, j);
                                        j += 2;
                                    }
                                    for (int i = 0; i < MscbDiagdata.NO_OF_PWM_CHANNELS; i++)
                                    {
                                        mscbDiagData.pwm[i] = msgData.pd32.data[j];
                                        j += 1;
                                    }
                                    bReturn = true;
                                }
                                break;
                            // Other DiagData lengths leave both snapshots as they were.
                            default:
                                Logger2.Debug(StringTable.unknown_size());
                                break;
                        }
                        break; 
                }
            }
            return bReturn;
        } 
        #endregion
        #region Decode RX data


        /// <summary>
        /// Tries to decode one frame from the start of inData. Returns true with decodedLength set
        /// to the bytes consumed when a complete frame with a valid checksum is present; returns
        /// false with decodedLength 0 when the data is under 5 bytes, shorter than the announced
        /// frame, or fails the checksum.
        /// </summary>
        public bool RxDecode(byte[] inData, ref MsgData msgData, ref int decodedLength)
        {
            decodedLength = 0;
            if (inData.Length >= (OVERHEAD_SIZE))
            {
                int skipped = 0;
                // A single 0x00 before a frame whose service byte has the reply bit is skipped and
                // counted in decodedLength. Example: 00 80 23 00 00 00 becomes the zero-length
                // config reply 80 23 00 00 00 from address 35, and decodedLength is 6.
                if ((inData[0] == 0) && ((inData[1] & SERVICE_REPLY) == SERVICE_REPLY))
                {
                    inData = inData.Skip(skipped = 1).ToArray();
                }

                byte chkSum = 0;
                // Frame length is 4 header bytes + announced payload + 1 checksum byte; the sum
                // loop stops at the end of the data when the frame is not complete yet.
                int frameLength = HEADER_SIZE + BitConverter.ToUInt16(inData, 2) + TAIL_SIZE;
                for (int i = HEADER_SIZE; i < Math.Min(frameLength, inData.Length); i++)
                {
                    chkSum += inData[i];
                }

                // Payload bytes plus the checksum byte must add up to 0 modulo 256; the header is
                // not covered. An incomplete frame whose partial sum is not 0 is reported like a
                // checksum error, with false.
                if (chkSum == 0)
                {
                    msgData.pd32.service = inData[0];
                    msgData.pd32.busAdr = inData[1];
                    msgData.pd32.length = BitConverter.ToUInt16(inData, 2);
                    // A correct sum over a partial frame also ends in false, at the end of the
                    // method, because the frame is not complete.
                    if (inData.Length >= frameLength)
                    {
                        msgData.pd32.data = new byte[msgData.pd32.length];
                        Buffer.BlockCopy(inData, HEADER_SIZE, msgData.pd32.data, 0, msgData.pd32.length);
                        msgData.protocolType = PROTOCOL.PD32;
                        decodedLength = frameLength + skipped;
                        return true;
                    }
                }
                else
                {
                    return false;     // Checksum error
                }
            }
            else
            {
                // signalise to keep the data until new data. are appended
                // data is not decoded and therfore not removed from the buffer from the caller
                return false;
            }
            return false;
        }



        #endregion
        #region private helper


        /// <summary>
        /// ASCII bytes of the text; characters outside ASCII become '?', and a null string throws
        /// ArgumentNullException.
        /// </summary>
        private byte[] GetByteChainFromString(string inString)
        {
            ASCIIEncoding asciiEncoding = new ASCIIEncoding();
            return asciiEncoding.GetBytes(inString);

        }

        /// <summary>
        /// Builds a PD32 frame with header and checksum and passes it to the com write handler
        /// </summary>
        /// <param name="comPort">Com port</param>
        /// <param name="busAdr">Bus address</param>
        /// <param name="service">Service id</param>
        /// <param name="data">Byte field with data</param>
        /// <param name="dataLength">Number of data bytes</param>
        /// <param name="timeout">Timeout in ms</param>
        private void DoSend(string comPort, byte busAdr, byte service, byte[] data, UInt16 dataLength, int timeout = 500)
        {
            // The frame is dataLength + 5 bytes: four header bytes, the payload and one checksum
            // byte. data may be null when dataLength is 0, as in SendCheckDevice, since the copy
            // loop then does not run.
            byte[] buf = new byte[dataLength + 5];
            UInt32 chkSum;
            int j = 0;

            buf[j++] = service;
            buf[j++] = busAdr;
            // Payload length little-endian in bytes 2..3.
            buf[j++] = (byte)(dataLength & 0xFF);
            buf[j++] = (byte)((dataLength >> 8) & 0xFF);

            chkSum = 0;
            // Only dataLength bytes are copied, so data must hold at least that many.
            for (int i = 0; i < dataLength; i++)
            {
                buf[j] = data[i];
                chkSum += data[i];
                j++;
            }
            // Two's complement of the payload sum, so payload plus checksum adds to 0 in the low
            // byte, which RxDecode tests. Example: payload 02 05 sums to 7, ~7 + 1 ends in 0xF9,
            // and 0x02 + 0x05 + 0xF9 = 0x100, low byte 0.
            chkSum = ~chkSum + 1;
            buf[j++] = (byte)chkSum;

            // j equals the full frame length at this point.
            ComWrite(comPort, buf, j, timeout, PROTOCOL.PD32);
        }

        #endregion
        #endregion
    }
}
