/*
 * Holds one parameter's data type, index and address, current value for each type, defaults,
 * limits, name, unit, enum values, access rights and flags as public fields.
 * NumberFormatter.FormatParameterSet copies its value, limit and digit fields to build display
 * text.
 */
using Localization;
using System;
using System.Collections.Generic;

namespace CYBERA
{
    public class ParSet : ICloneable
    {
        public DType DataType = DType.U32;

        public int ParIdx;

        public int ParAddr;

        public CElement ControlElement;

        public uint ValueU32;
        public int ValueI32;
        public float ValueF32;
        public string ValueString = StringTable.I();
        public bool ValueBool;
        public uint ValueEnum;

        public uint DefaultValueU32;
        public int DefaultValueI32;
        public float DefaultValueF32;
        public bool DefaultValueBool;
        public uint DefaultValueEnum;

        public string Name = StringTable.I();
        public List<uint> EnumValues = new List<uint>();
        public string Unit = StringTable.I();

        public uint MinValueU32;
        public int MinValueI32;
        public float MinValueF32;

        public uint MaxValueU32;
        public int MaxValueI32;
        public float MaxValueF32;

        public ushort AccessRights;
        public int DecimalDigits;

        public bool DefaultImport;
        public bool SaveToNVM;

        public object Clone()
        {
            // MemberwiseClone is shallow: the copy shares the same EnumValues list and
            // ControlElement object, so editing the list through one copy changes both.
            return (ParSet)this.MemberwiseClone();
        }
    }
}
