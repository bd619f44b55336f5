using System.Collections.Generic;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// Saves the parameter set of a TALMERO device to a file (TalmeroMPS).
    /// </summary>
    public class Form_ParameterSetExport : Form
    {
        public Form_ParameterSetExport(string wndName, string device, ref Parameter[] parData, ref List<string> enumList, int paramCount, DeviceData deviceData)
        {
        }

        public void SaveParameterFile()
        {
        }
    }
}
