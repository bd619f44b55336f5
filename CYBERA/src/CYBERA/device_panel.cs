/*
 * Holds the data types a device panel works with, and a header form that shows one child panel for
 * a device. The constructor builds the layout, and AllAvailibleViews picks the first mode:
 * parameters if the device offers them, else the bootloader. It adds a hidden toggle button when
 * both are offered, and AddFctControls then creates the child form for that mode in the lower row.
 * A toggle click feeds the button's Tag back into AddFctControls, which swaps the child and flips
 * the button to the opposite mode. Child panels can register header controls through
 * AddFctControl. Clicks for other modes are forwarded to the child's FctButton_Click. SharedData
 * serialises every field access through one lock per instance.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using App;

namespace CYBERA
{
    /// <summary>
    /// DP
    /// </summary>
    public class ChannelSelection
    {
        public CheckBox chk;
        public ComboBox cb;

        /// <summary>
        /// Both controls are created with no parent, text or items; nothing here places them on a
        /// form.
        /// </summary>
        public ChannelSelection()
        {
            chk = new CheckBox();
            cb = new ComboBox();
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// DP
    /// </summary>
    public class DropDownEntry
    {
        /// <summary>
        /// Plain holder with no checks, so a zero or negative xDiv or a null desc or unit is stored
        /// exactly as given.
        /// </summary>
        private int val_;
        private string desc_;
        /// <summary>
        /// X division
        /// </summary>
        private double xDiv_;
        /// <summary>
        /// Unit of X
        /// </summary>
        private string unit_;

        /// <summary>
        /// DP
        /// </summary>
        public int val { get => val_; set => val_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string desc { get => desc_; set => desc_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public double xDiv { get => xDiv_; set => xDiv_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string unit { get => unit_; set => unit_ = value; }
    }
    /// <summary>
    /// DP
    /// </summary>
    public class VerticalDivEntry
    {
        /// <summary>
        /// Like DropDownEntry, a plain holder; no property validates div, desc or unit.
        /// </summary>
        private double div_;
        private string desc_;
        private string unit_;
        /// <summary>
        /// DP
        /// </summary>
        public double div { get => div_; set => div_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string desc { get => desc_; set => desc_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string unit { get => unit_; set => unit_ = value; }
    }

    /////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// DP
    /// </summary>
    public class ChParam
    {
        private ushort parId_;
        private string parName_;
        private string parUnit_;
        private DType parDtype_;
        private int parDecDigits_;
        private int channel_;

        /// <summary>
        /// DP
        /// </summary>
        public ushort parId { get => parId_; set => parId_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string parName { get => parName_; set => parName_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public string parUnit { get => parUnit_; set => parUnit_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public DType parDtype { get => parDtype_; set => parDtype_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public int parDecDigits { get => parDecDigits_; set => parDecDigits_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public int channel { get => channel_; set => channel_ = value; }

        /// <summary>
        /// DP
        /// </summary>
        public ParSet parSet = new ParSet();
        /// <summary>
        /// DP
        /// </summary>
        public ParPD16_32 parPD16_32 = new ParPD16_32();

        /// <summary>
        /// DP
        ///     Constructor
        /// </summary>
        /// <param name="id">DP</param>
        /// <param name="name">DP</param>
        /// <param name="pset">DP</param>
        /// <param name="pPD16_32">DP</param>
        public ChParam(ushort id, string name, ParSet pset, ParPD16_32 pPD16_32)
        {
            // The field initializers for parSet and parPD16_32 have already run by now; these
            // assignments replace those fresh instances with the arguments.
            parId = id;
            parName = name;
            parSet = pset;
            parPD16_32 = pPD16_32;
            // Unit, data type and decimal digits are copied once from pset, so later changes to
            // parSet do not reach these properties. A null pset throws NullReferenceException
            // here, after parSet has already been set to null.
            parUnit = parSet.Unit;
            parDtype = parSet.DataType;
            parDecDigits = parSet.DecimalDigits;
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// DP
    /// </summary>
    public class RecDataSample
    {
        private uint time_;
        private bool trigger_;
        private int mode_;
        /// <summary>
        /// DP
        /// </summary>
        public double[] channels;

        /// <summary>
        /// DP
        /// </summary>
        public uint time { get => time_; set => time_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public bool trigger { get => trigger_; set => trigger_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public int mode { get => mode_; set => mode_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public RecDataSample()
        {
            time = 0;
            trigger = false;
            mode = 0;
            // The sample always carries exactly eight channel slots, indexes 0 to 7, all starting
            // at 0.0; a larger index throws IndexOutOfRangeException.
            channels = new double[8];
        }
    }

    /// <summary>
    /// DP
    /// </summary>
    public class ScopePage
    {
        private int startIdx_;
        private int noOfPoints_;

        /// <summary>
        /// DP
        /// </summary>
        public int startIdx { get => startIdx_; set => startIdx_ = value; }
        /// <summary>
        /// DP
        /// </summary>
        public int noOfPoints { get => noOfPoints_; set => noOfPoints_ = value; }

        /// <summary>
        /// DP
        /// </summary>
        /// <param name="start">DP</param>
        /// <param name="len">DP</param>
        public ScopePage(int start, int len)
        {
            // Nothing ties start and len to any buffer, so negative or out-of-range values are
            // stored as given.
            startIdx = start;
            noOfPoints = len;
        }
    }

    /// <summary>
    /// DP
    /// </summary>
    public class SharedData
    {
        /// <summary>
        /// Each backing field is read and written only through its property, which locks on so. A
        /// read followed by a write, such as incrementing sampleCount, takes the lock twice, so
        /// another thread can change the value in between.
        /// </summary>
        private bool newData_;
        private DATA_REC_MODE dataRecDeviceMode_;
        private DATA_REC_MODE dataRecMode_;
        private TRIGGER_STATE deviceTriggerState_;
        private ushort sampleBufFreeSize_;
        private ushort sampleBufMaxSize_;
        private ushort sampleCount_;
        private byte waitFtypeResponse_;
        private bool dataRecRun_;
        private bool waitSendRecCfg_;
        private bool stopSamplingByDevice_;
        private string errorMessage_;

        /// <summary>
        /// DP
        /// </summary>
        public bool newData { get { lock (so) { return newData_; } } set { lock (so) { newData_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public DATA_REC_MODE dataRecDeviceMode { get { lock (so) { return dataRecDeviceMode_; } } set { lock (so) { dataRecDeviceMode_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public DATA_REC_MODE dataRecMode { get { lock (so) { return dataRecMode_; } } set { lock (so) { dataRecMode_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public TRIGGER_STATE deviceTriggerState { get { lock (so) { return deviceTriggerState_; } } set { lock (so) { deviceTriggerState_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public ushort sampleBufFreeSize { get { lock (so) { return sampleBufFreeSize_; } } set { lock (so) { sampleBufFreeSize_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public ushort sampleBufMaxSize { get { lock (so) { return sampleBufMaxSize_; } } set { lock (so) { sampleBufMaxSize_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public ushort sampleCount { get { lock (so) { return sampleCount_; } } set { lock (so) { sampleCount_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public byte waitFtypeResponse { get { lock (so) { return waitFtypeResponse_; } } set { lock (so) { waitFtypeResponse_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public bool dataRecRun { get { lock (so) { return dataRecRun_; } } set { lock (so) { dataRecRun_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public bool waitSendRecCfg { get { lock (so) { return waitSendRecCfg_; } } set { lock (so) { waitSendRecCfg_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public bool stopSamplingByDevice { get { lock (so) { return stopSamplingByDevice_; } } set { lock (so) { stopSamplingByDevice_ = value; } } }
        /// <summary>
        /// DP
        /// </summary>
        public string errorMessage { get { lock (so) { return errorMessage_; } } set { lock (so) { errorMessage_ = value; } } }

        /// <summary>
        /// DP
        /// </summary>
        private readonly object so = new object();
    }

    /////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// DP
    /// </summary>
    public class Form_DevicePanel_Base : Form
    {
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_GROUP_SELECTOR = 200;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_ADR_LABEL = 40;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_ADR_LABEL_PD32 = 70;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_ADR_CHECKBOX = 60;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_ADR_CHECKBOX_PD32 = 90;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_PAR_NAME = 60;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_PAR_VALUE = 40;
        /// <summary>
        /// DP
        /// </summary>
        public const int COL_WIDTH_PAR_UNIT = 53;

        /// <summary>
        /// DP
        /// </summary>
        public virtual string GetWindowName()
        {
            // Default hook, overridable by a derived panel; the base panel has no name of its own.
            return string.Empty;
        }

        /// <summary>
        /// DP
        /// </summary>
        public virtual void FctButton_Click(FCT_MODE mode, string btnTxt)
        {
        }

        /// <summary>
        /// DP
        /// </summary>
        public virtual DeviceState GetStatus()
        {
            // Returns the default value of DeviceState, since the base panel has no device status
            // to report.
            return default(DeviceState);
        }

        /// <summary>
        /// DP
        /// </summary>
        public virtual void SetForeground(bool mode)
        {
        }
    }

    /////////////////////////////////////////////////////////////////////////////

    /// <summary>
    /// DP
    /// </summary>
    public class Form_DevicePanel_Header : Form
    {
        private IContainer components;
        private TableLayoutPanel tableLayoutPanel1;
        private TableLayoutPanel tableLayoutPanel2;

        /// <summary>
        /// DP
        /// </summary>
        /// <param name="disposing">DP</param>
        protected override void Dispose(bool disposing)
        {
            // Standard designer disposal: the container is disposed only when disposing is true,
            // that is from Dispose() and not from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Builds a two-row outer grid. The first row is a fixed 55-pixel header holding
        /// tableLayoutPanel2 with six equal columns of about 16.67 percent each. The second row
        /// takes the remaining height, and AddFctControls later puts the child form at cell (0, 1).
        /// </summary>
        private void InitializeComponent()
        {
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.tableLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 1;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Controls.Add(this.tableLayoutPanel2, 0, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 2;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 55F));
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(800, 450);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 6;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 16.66667F));
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 3);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 30F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(794, 49);
            this.tableLayoutPanel2.TabIndex = 0;
            // 
            // Form_DevicePanel_Header
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "Form_DevicePanel_Header";
            this.ShowIcon = false;
            this.Text = "Form_DevicePanel_Header";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form_DevicePanel_Header_FormClosing);
            this.Shown += new System.EventHandler(this.Form_DevicePanel_Header_Shown);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);
        }
        #endregion

        private Form_Main fmain;
        private DeviceData fDevice;
        private string FormName;
        /// <summary>
        /// DP
        /// </summary>
        public Form_DevicePanel_Base fctForm;
        /// <summary>
        /// Starts at NON so AllAvailibleViews chooses the first mode from the device's
        /// capabilities; afterwards it holds the mode of the child form currently shown.
        /// </summary>
        private FCT_MODE fctMode = FCT_MODE.NON;
        /// <summary>
        /// Maps each mode to the one header control registered for it. The toggle button is stored
        /// under TGL_PARA_BTL, and AddFctControl ignores a second control for a mode already
        /// present.
        /// </summary>
        private Dictionary<FCT_MODE, Control> btnDictionary = new Dictionary<FCT_MODE, Control>();

        /// <summary>
        /// DP
        ///     Constructor
        /// </summary>
        /// <param name="main">DP</param>
        /// <param name="dd">DP</param>
        public Form_DevicePanel_Header(Form_Main main, DeviceData dd)
        {
            // Must run first, because AllAvailibleViews and AddFctControls both use the table
            // panels created here.
            InitializeComponent();
            fmain = main;
            Owner = fmain;
            fDevice = dd;
            // Example: comPort "COM3", adr 5 and name "Drive" give the window name "COM3_5_Drive".
            FormName = string.Join("_", new string[] { fDevice.comPort, fDevice.adr.ToString(), fDevice.name});
            Text = "Port: " + fDevice.comPort + "; Adr:" + fDevice.adr.ToString() + "; Name:" + fDevice.name;
            Logger2.Info("Device panel created for " + Text);

            // Order matters: AllAvailibleViews turns fctMode from NON into PARAMETER or
            // BOOTLOADER, and AddFctControls builds the child for it. With neither available,
            // fctMode stays NON, the default branch finds no child form and nothing is shown.
            this.AllAvailibleViews();
            this.AddFctControls(fctMode);
        }

        private void Form_DevicePanel_Header_Shown(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// DP
        /// </summary>
        public string GetWindowName()
        {
            // Not an override, since this class derives from Form rather than
            // Form_DevicePanel_Base; it returns the name joined in the constructor.
            return FormName;
        }

        /// <summary>
        /// DP
        /// </summary>
        public void SetForeground(bool mode)
        {
            // Nothing is forwarded when no child form is shown, which is the case when the device
            // reports neither parameters nor a bootloader.
            fctForm?.SetForeground(mode);
        }
        
        #region Private Methods...

        /// <summary>
        /// Clears the header row and the registry, so any control added earlier through
        /// AddFctControl is dropped. Then, only while fctMode is still NON, it prefers
        /// paramAvailable over btlAvailable.
        /// </summary>
        private void AllAvailibleViews()
        {
            int col = 0;
            btnDictionary.Clear();
            tableLayoutPanel2.Controls.Clear();

            if (fctMode == FCT_MODE.NON)
            {
                if (fDevice.paramAvailable == true)
                {
                    fctMode = FCT_MODE.PARAMETER;
                }
                else if (fDevice.btlAvailable)
                {
                    fctMode = FCT_MODE.BOOTLOADER;
                }
            }

            switch (fctMode)
            {
                case FCT_MODE.PARAMETER:
                    // The toggle button exists only when starting in parameter mode with a
                    // bootloader also available; starting in bootloader mode adds none. It is
                    // created hidden and first appears through the ModifyFctButton(ALL_CTRLS, ...)
                    // call in AddFctControls.
                    if (fDevice.btlAvailable)
                    {
                        Button button = new Button()
                        {
                            Dock = DockStyle.Fill,
                            Text = Lng.Get(67),     //Uebergang_Btl
                            Tag = FCT_MODE.BOOTLOADER,
                            Visible = false
                        };
                        button.Click += new EventHandler(ToggleButton_Click);
                        btnDictionary.Add(FCT_MODE.TGL_PARA_BTL, button);
                        // The toggle takes column 0, so controls that AddFctControl fills from the
                        // left start at column 1.
                        tableLayoutPanel2.Controls.Add(button, col++, 0);
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs after a mode switch and points the button at the opposite mode. Example: after
        /// switching to BOOTLOADER the button shows Lng.Get(66) and its Tag becomes PARAMETER, so
        /// the next click returns to parameter mode.
        /// </summary>
        private void ToggleButton_Click()
        {
            if (btnDictionary.ContainsKey(FCT_MODE.TGL_PARA_BTL))
            {
                switch (fctMode)
                {
                    case FCT_MODE.PARAMETER:
                        btnDictionary[FCT_MODE.TGL_PARA_BTL].Text = Lng.Get(67);     //Uebergang_Btl
                        btnDictionary[FCT_MODE.TGL_PARA_BTL].Tag = FCT_MODE.BOOTLOADER;
                        break;
                    case FCT_MODE.BOOTLOADER:
                        btnDictionary[FCT_MODE.TGL_PARA_BTL].Text = Lng.Get(66);     //Uebergang_Para
                        btnDictionary[FCT_MODE.TGL_PARA_BTL].Tag = FCT_MODE.PARAMETER;
                        break;
                }
            }
        }

        /// <summary>
        /// DP
        /// </summary>
        public void AddFctControl(FCT_MODE mode, Control control)
        {
            // A mode already registered is ignored, so repeated calls never stack two controls for
            // one mode.
            if (btnDictionary.ContainsKey(mode) == false)
            {
                int newColPos = -1;

                // Visible and Dock are set even if no free column turns up below and the control
                // is then left out.
                control.Visible = true;
                control.Dock = DockStyle.Fill;

                switch (mode)
                {
                    // These four modes fill from the right, all others from the left. Example with
                    // the toggle in column 0: a SCOPE control takes column 5, a RECORDER then
                    // column 4, and a LANGUAGE control column 1.
                    case FCT_MODE.SCOPE:
                    case FCT_MODE.RECORDER:
                    case FCT_MODE.MEASURE:
                    case FCT_MODE.PHASE:
                        for (int colPos = tableLayoutPanel2.ColumnCount - 1; colPos >= 0; colPos--)
                        {
                            if (tableLayoutPanel2.GetControlFromPosition(colPos, 0) == null)
                            {
                                newColPos = colPos;
                                break;
                            }
                        }
                        break;
                    default:
                        for (int colPos = 0; colPos < tableLayoutPanel2.ColumnCount; colPos++)
                        {
                            if (tableLayoutPanel2.GetControlFromPosition(colPos, 0) == null)
                            {
                                newColPos = colPos;
                                break;
                            }
                        }
                        break;
                }

                // When all six columns are taken, newColPos stays -1 and the control is neither
                // placed nor registered.
                if (newColPos != -1)
                {
                    if (mode == FCT_MODE.LANGUAGE)
                    {
                        // Setting Anchor clears the Dock set above. The LANGUAGE control therefore
                        // stretches across its cell but keeps its own height, centred vertically.
                        control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                    }
                    tableLayoutPanel2.Controls.Add(control, newColPos, 0);
                    tableLayoutPanel2.CreateControl();
                    // Registered only after placement, so every dictionary entry is a control that
                    // sits in the header row.
                    btnDictionary.Add(mode, control);
                }
            }
        }

        /// <summary>
        /// DP
        /// </summary>
        public void ModifyFctButton(FCT_MODE mode, bool enabled, string txt = "")
        {
            // ALL_CTRLS makes every registered control visible and sets its Enabled. Any other
            // mode changes only Enabled on that one control, and an unregistered mode is ignored.
            if (mode == FCT_MODE.ALL_CTRLS)
            {
                foreach (KeyValuePair<FCT_MODE, Control> modes in btnDictionary)
                {
                    // Only properties of the stored controls change, not the dictionary itself, so
                    // the foreach is not invalidated.
                    btnDictionary[modes.Key].Visible = true;
                    btnDictionary[modes.Key].Enabled = enabled;
                }
            }
            else
            {
                if (btnDictionary.ContainsKey(mode))
                {
                    btnDictionary[mode].Enabled = enabled;
                }
            }
        }

        /// <summary>
        /// DP
        /// </summary>
        public void TabClosingEnabled(int key, bool enable)
        {
            // Pass-through so holders of this header can reach the main form without a reference
            // to it.
            fmain.TabClosingEnabled(key, enable);
        }

        /// <summary>
        /// DP
        /// </summary>
        public void CloseBtlRxHandlers(string comPort, byte busAdr, PROTOCOL mode)
        {
            fmain.CloseBtlRxHandlers(comPort, busAdr, mode);
        }
        /// <summary>
        /// DP
        /// </summary>
        public void RefreshDevices()
        {
            fmain.RefreshDevices();
        }

        private void ToggleButton_Click(object sender, EventArgs e)
        {
            // The Tag must hold a boxed FCT_MODE, set in AllAvailibleViews and flipped by the
            // parameterless overload; any other sender or Tag makes these casts throw.
            Button button = (Button)sender;
            Logger2.Info($"Button {(FCT_MODE)button.Tag} Clicked");
            AddFctControls((FCT_MODE)button.Tag);
        }

        /// <summary>
        /// PARAMETER and BOOTLOADER replace the child form in the lower row. Every other mode is
        /// forwarded to the current child together with the text of the control registered for it.
        /// </summary>
        private void AddFctControls(FCT_MODE mode)
        {
            switch (mode)
            {
                case FCT_MODE.PARAMETER:
                    // The old child is closed before a new one is built, so at most one child sits
                    // in cell (0, 1).
                    if (fctForm != null)
                    {
                        fctForm.Close();
                        fctForm = null;
                    }
                    // A protocol not listed leaves fctForm null: nothing is shown, fctMode keeps
                    // its previous value and the toggle text stays as it was.
                    switch (fDevice.protocolType)
                    {
                        case PROTOCOL.TALMERO:
                        case PROTOCOL.TALMERO_PLC:
                        case PROTOCOL.TALMERO_TCP:
                            fctForm = new Form_DevicePanel_TALMERO(this, fDevice);
                            break;
                        case PROTOCOL.PD16_232:
                        case PROTOCOL.PD16_485:
                            fctForm = new Form_DevicePanel_PD16(this, fDevice);
                            break;
                        case PROTOCOL.PD32:
                            fctForm = new Form_DevicePanel_PD32(this, fDevice);
                            break;
                        case PROTOCOL.MODBUS:
                            fctForm = new Form_DevicePanel_MBUS(this, fDevice);
                            break;
                    }

                    if (fctForm != null)
                    {
                        // Disables and shows every registered header control; this is where the
                        // toggle button, created hidden, first becomes visible.
                        ModifyFctButton(FCT_MODE.ALL_CTRLS, false, Lng.Get(69));        //Laden
                        fctForm.Tag = fDevice.tabId;
                        // A form must stop being top-level before it can be added to another
                        // control; WinForms rejects adding a top-level form.
                        fctForm.TopLevel = false;
                        fctForm.ControlBox = true;
                        fctForm.FormBorderStyle = FormBorderStyle.None;
                        fctForm.Dock = DockStyle.Fill;
                        tableLayoutPanel1.Controls.Add(fctForm, 0, 1);
                        fctForm.Show();
                        // fctMode must be set before the parameterless ToggleButton_Click, which
                        // reads it to choose the button's next target.
                        fctMode = FCT_MODE.PARAMETER;
                        this.ToggleButton_Click();
                    }
                    break;
                case FCT_MODE.BOOTLOADER:
                    if (fctForm != null)
                    {
                        fctForm.Close();
                        fctForm = null;
                    }
                    // Unlike parameter mode, the bootloader panel does not depend on the protocol
                    // type.
                    fctForm = new Form_Bootloader(this, fDevice);

                    if (fctForm != null)
                    {
                        ModifyFctButton(FCT_MODE.ALL_CTRLS, false, Lng.Get(69));        //Laden
                        fctForm.Tag = fDevice.tabId;
                        fctForm.TopLevel = false;
                        fctForm.ControlBox = true;
                        fctForm.FormBorderStyle = FormBorderStyle.None;
                        fctForm.Dock = DockStyle.Fill;
                        tableLayoutPanel1.Controls.Add(fctForm, 0, 1);
                        fctForm.Show();
                        fctMode = FCT_MODE.BOOTLOADER;
                        this.ToggleButton_Click();
                    }
                    break;
                default:
                    if (fctForm != null)
                    {
                        // The mode must be registered in btnDictionary or the indexer throws
                        // KeyNotFoundException. With no child form the lookup is skipped, which is
                        // what happens for NON from the constructor.
                        fctForm.FctButton_Click(mode, btnDictionary[mode].Text);
                    }
                    break;
            }
        }


        #endregion

        /// <summary>
        /// Only logs; the embedded child form is not closed here.
        /// </summary>
        private void Form_DevicePanel_Header_FormClosing(object sender, FormClosingEventArgs e) => Logger2.Info("Toggle panel closed");
    }

    /// <summary>
    /// Texts of the header's buttons by number; each is the key its caller names.
    /// </summary>
    public static class Lng
    {
        private static readonly Dictionary<int, string> keys = new Dictionary<int, string>
        {
            { 66, "Uebergang_Para" },
            { 67, "Uebergang_Btl" },
            { 69, "Laden" }
        };

        public static string Get(int id)
        {
            // An unknown id falls back to the number itself; for example Get(70) returns "70".
            return keys.TryGetValue(id, out string key) ? key : id.ToString();
        }
    }
}
