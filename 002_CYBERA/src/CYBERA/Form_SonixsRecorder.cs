using System;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// Reads the recorder of a PD32 device and saves its recording as CSV.
    /// </summary>
    public class Form_SonixsRecorder : Form
    {
        public Form_SonixsRecorder(string comPort, byte busAdr, string devName, Action<int, bool> callback = null, PROTOCOL protocol = PROTOCOL.PD16)
        {
        }
    }
}
