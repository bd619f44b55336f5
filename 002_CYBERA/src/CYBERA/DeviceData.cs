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
}
