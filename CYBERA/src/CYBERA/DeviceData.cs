using System.Collections.Generic;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// Connection and display state for one connected device in the desktop tool. Each instance
    /// creates its own label, button and tooltip controls.
    /// </summary>
    public class DeviceData
    {
        public string comPort;
        public byte adr;
        public int tabId;
        public string windowName;
        public string name;
        public PROTOCOL protocolType;
        public int state;
        public string info;
        public DeviceState deviceState;
        public Form_Main.DeviceInfo deviceBtlInfo;
        public Form_Main.DeviceFormState formState;
        public bool paramAvailable;
        public bool btlAvailable;
        public Form_DevicePanel_Header deviceForm;
        public Label lblTxRx = new Label();
        public Label lblComPort_Adr = new Label();
        public Button btnDevice = new Button();
        public ToolTip toolTip = new ToolTip();
    }

    /// <summary>
    /// One device found by the scan, as the panels and import forms read it.
    /// </summary>
    public class Device
    {
        public PROTOCOL protocolType;
        /// <summary>
        /// AKF/MCG id of the description; 0xFFFFFFFF when none is known.
        /// </summary>
        public uint akf = 0xFFFFFFFF;
        public int state;
        public string name = string.Empty;
        public string nameOrigin = string.Empty;
        public string desc = string.Empty;
        public string com = string.Empty;
        public byte adr;
        public bool connected;
    }

    /// <summary>
    /// The devices the last scan found.
    /// </summary>
    public class Devices
    {
        public static Devices Instance { get; } = new Devices();

        public List<Device> devices = new List<Device>();

        /// <summary>
        /// The device on that port and address; a new one, added to the list, if none is there.
        /// </summary>
        public Device GetDeviceInfo(string com, byte adr)
        {
            lock (devices)
            {
                Device dev = devices.Find(d => (d.com == com) && (d.adr == adr));
                if (dev == null)
                {
                    dev = new Device { com = com, adr = adr };
                    devices.Add(dev);
                }
                return dev;
            }
        }
    }
}
