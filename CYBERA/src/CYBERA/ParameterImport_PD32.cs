namespace CYBERA {
    /// <summary>
    /// One row of a PD32 settings import: each dev field holds the value read from the device, and
    /// its imp counterpart holds the value from the imported set.
    /// </summary>
    public class ParameterImport_PD32 {
        public ParImpCompare parImpCompState;

        public string devParName = "";
        public string devParValue = "";
        public string impParValue = "";

        public int devParId;
        public int devParMod;
        public int devParAdr;
        public int impParMod;
        public int impParAdr;

        public int devParDigits;
        public int impParDigits;

        public DType devDataType;

        public ushort devAccessRights;
        public ushort impAccessRights;

        public bool devDefaultImport;
        public bool impDefaultImport;
        public bool devGrpHeader;
    }
}
