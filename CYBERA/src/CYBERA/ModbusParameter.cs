/*
 * Holds a parameter set description: header fields for the version, creation time, author, host
 * and device, plus an array of MbusParSet entries. Each entry carries one parameter's index,
 * address, access and mode bits, data type, current, default and range values, and optional
 * enumeration lists. CheckFormat decides from the major version whether a loaded set may be used.
 * Both classes provide shallow copies.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Xml.Serialization;


using CYBERA;
using App;

using Localization;

namespace CYBERA
{
    //----------------------------------------------------------------------------------------------------
    public class ModbusParameter
    {
        public string MEDIversion;

        public DateTime createDate;                                    // create date
        public string userName;                                        // author user name
        public string domainName;                                      // author domain name
        public string hostName;                                        // computer that wrote the xml

        public string device;

        public MbusParSet[] parSet;

        //----------------------------------------------------------------------------------

        public bool CheckFormat()
        {
            // The text before the first dot is taken as the major version. "1.9" gives 1, so the
            // warning is shown and false is returned, while "2.0" gives 2 and passes. A null
            // MEDIversion or a non-numeric major part throws instead of returning false.
            if (uint.Parse(MEDIversion.Split('.')[0]) < 2)
            {
                TalmeroMessageBox.Show(StringTable.StringSlot490(), StringTable.StringSlot491(),
                MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }
            else return true;
        }

        //----------------------------------------------------------------------------------

        public String ToolTip()
        {
            return StringTable.StringSlot016();
        }

        public ModbusParameter() { }

        //----------------------------------------------------------------------------------

        public ModbusParameter Copy()
        {
            // MemberwiseClone copies fields shallowly, so the copy shares the same parSet array
            // and its MbusParSet objects with the original. Changing an element through either one
            // affects both.
            return (ModbusParameter)this.MemberwiseClone();
        }
    }

    //----------------------------------------------------------------------------
    // Parameter Point Class
    //----------------------------------------------------------------------------
    public class MbusParSet: ICloneable
    {
        public int parIdx;                                        // Parameter Index
        public int ParameterAddress;                              // Parameter address
        // aktuelles Element	
        public CElement ctrlElement;
        public uint accessRights;
        public uint modeBits;                                     // e.g. R/W, Static or dynamic, predefined by manufacturer
        public DType dataType = DType.U32;
        public uint value;

        /// <summary>
        /// The name and unit fields start with the same localized string that
        /// ModbusParameter.ToolTip returns.
        /// </summary>
        public string name = StringTable.StringSlot016();
        public string unit = StringTable.StringSlot016();

        public uint defaultValue;
        public uint minValue;                                       // preset but modifiable by the customer
        public uint maxValue;

        public List<int> enumKey = new List<int>();
        public List<string> enumValue = new List<string>();

        public object Clone()
        {
            // This is a shallow copy: value-type fields are duplicated, but ctrlElement and the
            // enumKey and enumValue lists are shared with the original. Adding enum entries to a
            // clone therefore also changes the source.
            return this.MemberwiseClone();
        }
    }
}
