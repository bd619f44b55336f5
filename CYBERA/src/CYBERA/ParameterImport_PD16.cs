/*
 * Holds one parameter's data as plain public fields with no behaviour: parallel dev and imp sets
 * plus a comparison state, which other code fills and compares.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using Localization;
using static PD16Protocol;

namespace CYBERA {
    public class ParameterImport_PD16 {
        /// <summary>
        /// Text fields start from the same StringTable slot rather than null.
        /// </summary>
        public string devParValue = StringTable.StringSlot016();
        public string impParValue = StringTable.StringSlot016();
        public ParImpCompare parImpCompState;

        public string devParName = StringTable.StringSlot016();
        public string impParName = StringTable.StringSlot016();

        public int devParIdx;
        public int devParAdr;
        public int impParAdr;

        public int devParDigits;
        public int impParDigits;

        public PD16 pd16Mode;
        public DType devDataType;
        public DType impDataType;

        public ushort devAccessRights;
        public ushort impAccessRights;

        public bool devDefaultImport;
        public bool impDefaultImport;
        public bool devGrpHeader;
        public bool impGrpHeader;

        /// <summary>
        /// Only the dev side has an enum list, and it stays null until assigned.
        /// </summary>
        public List<PD16EnumEntry> devEnums;

    }




}
