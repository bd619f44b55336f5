/*
 * Plain data holders that pair two parameter import records for comparison, each record carrying
 * address, name, value, type, access rights and import flags.
 */
namespace CYBERA
{
    public class ParameterCompareData
    {
        public ParImpCompare parImpCompState;
        public int parCompAddr = -1;
        /// <summary>
        /// Fixed at two slots, each null until a caller assigns a record.
        /// </summary>
        public ParameterImportData[] parData = new ParameterImportData[2];

    }
    public class ParameterImportData
    {
        public int address = 0;
        public string name = "";
        public string value = "";
        public uint enumIdx = 0;
        public DType dataType;
        public ushort accessRights;
        public bool defaultImport = false;
        public bool grpHeader = false;
    }
}
