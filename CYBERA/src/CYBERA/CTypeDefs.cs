/*
 * Declares shared value sets for the CYBERA namespace: enumerations for channels, recording and
 * trigger states, protocols, data types and control element kinds, plus static classes that hold
 * named UserLevel2 constants. The types hold no state and no logic; they give fixed values that
 * other code compares and switches on. Several members are aliases that share a numeric value, so
 * comparisons treat those names as one case.
 */
using System;
using CYBERA;

namespace CYBERA
{
    public enum CHANNELS
    {
        CH1,
        CH2,
        CH3,
        CH4,
        CH5,
        CH6,
        CH7,
        CH8,
        /// <summary>
        /// Follows CH8 and so equals 8, the number of channels, which makes it usable as an array
        /// length or loop bound.
        /// </summary>
        NO_OF_CHANNELS
    }

    /// <summary>
    /// Stored in a byte; NO_CHANGE takes the top byte value 255, well clear of the modes 0 to 4.
    /// </summary>
    public enum DATA_REC_MODE : byte
    {
        STOP = 0,
        AUTO = 1,
        NORMAL = 2,
        SINGLE = 3,
        ROLL = 4,
        NO_CHANGE = 255,    
    }

    public enum TRIGGER_STATE : byte
    {
        TRG_STATE_AUTO = 0,
        TRG_STATE_ARMED = 1,
        TRG_STATE_TRIGGERED = 2,
        TRG_STATE_STOP = 3,
        TRG_STATE_WAIT_REARM = 4
    };

    public enum LOGLEVEL {
        WARNING,
        INFORMATION,
        DEBUG,
        VERBOSE
    }

    public enum PORT_STATE  { FREE, BUSY, BLOCKED }

    public enum ParImpCompare
    {
        UNDEFINED,
        OK,
        ONLY_DEVICE,
        ONLY_IMPORT,
        DATATYPE_ERR,
        DIFF_NAME,
        DIFF_VALUE,
        SN_MISMATCH,
        NO_COMPARE
    }

    public enum ParamType { PT_UNDEF, PT_TALMERO, PT_PD16, PT_PD32, PT_MODBUS };

    public enum RUN_MODE {
        MODE_APP,
        MODE_BTL,
    }

    public enum FCT_MODE { 
        NUL,
        /// <summary>
        /// NON is an alias of NUL, both 0, so TGL_PARA_BTL counts on from it and is 1.
        /// </summary>
        NON = NUL,
        TGL_PARA_BTL, 
        PARAMETER,
        PARAMETER_IMPORT,
        PARAMETER_EXPORT,
        PARAMETER_DEV_EXPORT,
        PARAMETER_PDF_EXPORT,
        BOOTLOADER,
        LANGUAGE,
        SCOPE,
        RECORDER,
        OP_UNIT,
        MODBUS_DIAG,
        ALL_CTRLS,
        MEASURE,
        PHASE }

    public enum UserLevel2
    {
        /// <summary>
        /// UL_NUL is -1, so UL_R starts at 0 and UL_D ends at 7; because aliases share values, a
        /// switch cannot list an alias beside its target as separate cases.
        /// </summary>
        UL_NUL = -1,
        UL_R,
        UL_B,
        UL_A,
        UL_E,
        UL_4,
        UL_5,
        UL_P,
        UL_D,
        UL_C = UL_E,
        UL_EXPERT = UL_P,
        UL_G = UL_P,
    };

    /// <summary>
    /// Names of user levels that the forms gate by; each is one of the UserLevel2 levels.
    /// </summary>
    public static class UserLevel
    {
        public const UserLevel2 USER_LEVEL_DEFAULT = UserLevel2.UL_R;
        /// <summary>
        /// Service, Maintainance and Expert all resolve to UL_P, value 6, so checks against any of
        /// them compare with the same level.
        /// </summary>
        public const UserLevel2 Service = UserLevel2.UL_P;
        public const UserLevel2 Maintainance = UserLevel2.UL_P;
        public const UserLevel2 Expert = UserLevel2.UL_P;
    }

    public static class UserLevels
    {
        public const UserLevel2 Prof = UserLevel2.UL_E;
        public const UserLevel2 Admin = UserLevel2.UL_P;
    }

    public static class eUSER_LEVEL
    {
        public const UserLevel2 DEBUGGER = UserLevel2.UL_D;
    }

    public static class WB_Level
    {
        public const UserLevel2 WB_Dev = UserLevel2.UL_D;
    }

    public enum ACCESS_RIGHTS
    {
        HIDE = 0x0000, // UL_NO_ACCESS_RIGHTS -> NO Read + NO Write
        VIEW = 0x5555, // UL_ACCESS_RIGHT_VIEW-> CONFIG + SERVICE + OEM + NO CUSTOMER -> Read
        /// <summary>
        /// UInt16.MaxValue is 0xFFFF with all sixteen bits set; VIEW's 0x5555 sets every other bit
        /// from bit 0.
        /// </summary>
        WRITE = UInt16.MaxValue
    }

    public enum NvmMode { NVM_UNUSED = 0x0000, NVM_PARAM = 0x0001, NVM_STRING = 0x0002, NVM_BACKUP = 0x0003, NVM_EERAM = 0x0004};

    public enum WndType
    {
        UnDefined,
        Main,
        Device,
        FwUpdate,
        Custom,
        Scope
    }

    public enum FocusState
    {
        False,
        True,
        True_DoNotSelectAll
    }

    public enum CElement
    {
        Label,
        TextBox,
        DropDownList,
        CheckBox,
        Button,
        ColorIndicator,
        /// <summary>
        /// Fixed at 99, apart from the kinds 0 to 5; CtrlElem.None maps to it.
        /// </summary>
        UNDEFINED = 99
    }

    public static class CtrlElem
    {
        public const CElement None = CElement.UNDEFINED;
    }

    public enum DeviceState
    {
        NONE,
        CONNECTED,
        BTL_ACTIVE,
        TIMEOUT,
        CLOSE,
        COM_DISCONNECT
    }

    public enum DType
    {
        UNDEFINED,
        U32,
        I32,
        F32,
        Bool,
        Enum,
        String,
        GroupHeadline,
        Time,
        Var,
        Hex32,
        Bin32,
        Hidden,
        /// <summary>
        /// Alias of UNDEFINED, both 0, the value of an unset DType field.
        /// </summary>
        Undefined = UNDEFINED
    }

    /// <summary>
    /// Enumerates supported Protocols
    /// </summary>
    public enum PROTOCOL
    {
        /// <summary>
        /// Being 0, this is what a default PROTOCOL value holds.
        /// </summary>
        UNDEFINED,
        /// <summary>
        /// TALMERO Basic Framing Protocol
        /// </summary>
        TALMERO,
        /// <summary>
        /// PD16 Basic Framing Protocol
        /// </summary>
        PD16,
        PD16_232,
        PD16_485,
        PD16_ASCII,
        PD16_BTL,
        PD16_FREESCALE,
        PD32,
        /// <summary>
        /// RAW
        /// </summary>
        RAW,
        TALMERO_PLC,
        TALMERO_TCP,
        MODBUS
    }
}
