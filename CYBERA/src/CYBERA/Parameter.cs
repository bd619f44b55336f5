using System;
using System.Collections.Generic;

namespace CYBERA
{
    /// <summary>
    /// One parameter as the panels, the files and the forms carry it: the ParSet data plus the
    /// PD16/PD32 description and the panel's view state.
    /// </summary>
    public class Parameter : ICloneable
    {
        public ParSet parData;
        public ParPD16_32 parPD16_32;
        public ParamType paramType;
        public FocusState ControlIsFocused;
        public bool CyclicUpdate;
        public string LastText = string.Empty;
        public int grpSelectionIdx;
        public int tag;
        public bool viewPermission;
        public bool writePermission;

        public Parameter()
        {
            parData = new ParSet();
            parPD16_32 = new ParPD16_32();
        }

        /// <summary>
        /// Deep copy of parData, so that an edited copy can be compared with its original.
        /// </summary>
        public object Clone()
        {
            Parameter p = (Parameter)this.MemberwiseClone();
            p.parData = (ParSet)parData.Clone();
            p.parData.EnumValues = new List<uint>(parData.EnumValues);
            return p;
        }
    }

    /// <summary>
    /// The PD16/PD32 part of a parameter, from its AKF or MCG description.
    /// </summary>
    public class ParPD16_32
    {
        public uint digits;
        public int id;
        public int parMod;
        public int position;
        public ushort paramFlags;
        public string help = string.Empty;
        public bool saveToParamFile;
        public uint tmpHighWord;
        public PD16Protocol.PD16 mode;
        public List<PD16EnumEntry> pd16Enums = new List<PD16EnumEntry>();
    }

    /// <summary>
    /// One text of an enumerated PD16/PD32/Modbus parameter.
    /// </summary>
    public class PD16EnumEntry
    {
        public int enumIdx;
        public string enumStr;

        public PD16EnumEntry(int key, string text)
        {
            enumIdx = key;
            enumStr = text;
        }
    }

    /// <summary>
    /// A whole parameter set with the header of the file it is kept in.
    /// </summary>
    public class GenParameterSet
    {
        public Parameter[] parameter = new Parameter[0];
        public ParamFileHeader paramFile = new ParamFileHeader();
        public ParamType paramType;
        public List<string> enumStrings = new List<string>();
    }

    /// <summary>
    /// The header of a parameter-set file: XmlParamData's header fields (and its ToolTip) plus the
    /// PD16/PD32 file data.
    /// </summary>
    public class ParamFileHeader : XmlParamData
    {
        public ParamType paramType;
        public string parCfgFileName = string.Empty;
        public string parSetFileName = string.Empty;
        public string parSetDeviceName = string.Empty;
        public string parSetInfoText = string.Empty;
        public int parSetDeviceId;
        public int parSetFileId;
        public int parSetChksum;
    }
}
