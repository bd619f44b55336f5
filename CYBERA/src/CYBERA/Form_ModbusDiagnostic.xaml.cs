/*
 * Runs Modbus diagnostic requests against one bus address on one port, driven by a state machine
 * on a 50 ms timer. Buttons only set step. In Dispatch the timer sends the matching request, arms
 * a 500 ms timeout and moves to AwaitResponse. There each tick lets ParseModBusFrame pull frames
 * queued by ModbusDiagnosticRxHandler, prints the result and returns to Idle, which clears step
 * before Dispatch. StartAll instead walks diagCntList through SubQuery, one sub-function per
 * reply, and the port taken in the constructor is released on close.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace CYBERA
{
    public class Form_ModbusDiagnostic : Form
    {
        private string deviceName;
        private ModbusProtocol MainInterface;
        private byte busAddress;
        private string diagTitle;
        private string portName;
        private ComManager comManager = ComManager.Instance;
        /// <summary>
        /// ModbusDiagnosticRxHandler fills this queue and GetMsgData drains it during parsing; it
        /// is emptied when the form closes.
        /// </summary>
        private Queue<MsgData> rxQueue = new Queue<MsgData>();
        private ModbusData modbusData = new ModbusData();
        private int diagIndex;
        private DiagnosticStep step;
        private DiagnosticState state = DiagnosticState.Dispatch;
        /// <summary>
        /// Maps each sub-function code to a label and is copied from ModbusProtocol.diagCntList at
        /// each StartAll. SortedList keeps keys ascending, so diagIndex walks the codes from lowest
        /// to highest.
        /// </summary>
        private SortedList<byte, string> diagCntList;
        private enum DiagnosticState
        {
            Idle,
            Dispatch,
            SubQuery,
            AwaitResponse,
            Finished,
        }
        /// <summary>
        /// The request a button chose; with None, Dispatch does nothing on each tick until a button
        /// sets a step.
        /// </summary>
        private enum DiagnosticStep
        {
            None,
            StartAll,
            Diagnostics,
            CommCount,
            Register99,
            Register100,
            ExcStatus,
            IllegalFunction
        }
        /// <summary>
        /// Armed for 500 ms with each request and checked only in AwaitResponse while nothing
        /// complete has been parsed.
        /// </summary>
        TimeoutClass timeout = new TimeoutClass();
        private System.ComponentModel.IContainer components = null;
        private TableLayoutPanel tableLayoutPanel;
        private Button btReadDiagRegs;
        private Button btClearCntrs;
        private Button btRdCommCnts;
        private ListBox lbRXData;
        private Button btQueryData;
        private Timer timer;
        private Button btRstCommsOpts;
        private Button btReadExStatus;
        private Button btExFunCode;
        /// <summary>
        /// The receive handler is registered here, so frames can arrive once construction ends.
        /// State starts as Idle, so the first tick clears step before anything is sent.
        /// </summary>
        public Form_ModbusDiagnostic(string device, ModbusProtocol MainInterface, string comPort, byte busAdr)
        {
            InitializeComponent();
            deviceName = device;
            this.MainInterface = MainInterface;
            portName = comPort;
            busAddress = busAdr;
            diagTitle = string.Join(StringTable.StringSlot133(), new string[] { portName, busAddress.ToString(), deviceName, StringTable.StringSlot1194() });
            comManager.ConnectPort(portName, PROTOCOL.MODBUS, ModbusDiagnosticRxHandler);
            Logger2.Info(string.Format(StringTable.StringSlot1195(), portName, busAddress));
            state = DiagnosticState.Idle;
        }

        /// <summary>
        /// A WinForms timer ticks on the UI thread, so this method and the button handlers do not
        /// overlap. Each tick moves at most one state.
        /// </summary>
        private void timerTick(object sender, EventArgs e)
        {
            switch (state)
            {
                // Clearing step here keeps a request from being sent again after its reply. It
                // also drops any click made while the previous request was pending, because a
                // click only sets step.
                case DiagnosticState.Idle:
                    step = DiagnosticStep.None;
                    state = DiagnosticState.Dispatch;
                    break;

                case DiagnosticState.Dispatch:
                    switch (step)
                    {
                        // Starts a full counter read: takes the current list, restarts at its
                        // first entry and clears the output before the first SubQuery.
                        case DiagnosticStep.StartAll:
                            diagCntList = ModbusProtocol.diagCntList;
                            diagIndex = 0;
                            lbRXData.Items.Clear();
                            state = DiagnosticState.SubQuery;
                            break;

                        case DiagnosticStep.Diagnostics:
                            // Sub-function 10 is sent once, and case 10 below matches its reply.
                            MainInterface.Diagnostics(portName, busAddress, 10);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;

                        case DiagnosticStep.CommCount:
                            MainInterface.GetCommCount(portName, busAddress);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;

                        // Reads one register at address 99 with no data type. btQueryData selects
                        // this step, and btRstCommsOpts selects the same read at address 100.
                        case DiagnosticStep.Register99:
                            var temp = new ModbusProtocol.FC_DATA();
                            temp.rdStartAdr = 99;
                            temp.dataType = DType.UNDEFINED;
                            temp.rdQuantity = 1;
                            MainInterface.SendReadParaValue(portName, busAddress, temp);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;

                        case DiagnosticStep.Register100:
                            var temp2 = new ModbusProtocol.FC_DATA();
                            temp2.rdStartAdr = 100;
                            temp2.dataType = DType.UNDEFINED;
                            temp2.rdQuantity = 1;
                            MainInterface.SendReadParaValue(portName, busAddress, temp2);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;

                        case DiagnosticStep.ExcStatus:
                            MainInterface.ReadExcStatus(portName, busAddress);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;

                        case DiagnosticStep.IllegalFunction:
                            MainInterface.IllegalFunction(portName, busAddress);
                            timeout.Set(500);
                            state = DiagnosticState.AwaitResponse;
                            break;
                    }
                    break;

                case DiagnosticState.SubQuery:
                    // diagCntList must hold at least one entry, because ElementAt(0) on an empty
                    // list throws. Each code is sent with data 0.
                    MainInterface.Diagnostics(portName, busAddress, diagCntList.ElementAt(diagIndex).Key, 0);
                    timeout.Set(500);
                    state = DiagnosticState.AwaitResponse;
                    break;

                case DiagnosticState.AwaitResponse:
                    // Each call replaces modbusData through the out argument. Only -1, 1 and 0 are
                    // handled, and any other value leaves the state as it is.
                    int iRet = MainInterface.ParseModBusFrame(portName, busAddress, out modbusData, GetMsgData);
                    switch (iRet)
                    {
                        case -1: // Modbus error return.
                            lbRXData.Items.Add(modbusData.excDesc);
                            state = DiagnosticState.Idle;
                            break;

                        case 1: // success.
                            // A function code or sub-function not listed below keeps
                            // AwaitResponse, so the wait ends with a later reply or the timeout.
                            switch (modbusData.fc)
                            {
                                case ModbusProtocol.MB_FC.READ_EXCEPTION_STATUS:
                                    lbRXData.Items.Add(string.Format(StringTable.StringSlot1196(), modbusData.fc07));
                                    state = DiagnosticState.Idle;
                                    break;
                                case ModbusProtocol.MB_FC.DIAGNOSTICS_SERIAL:
                                    switch (modbusData.fc08.subFct)
                                    {
                                        case 10:
                                            lbRXData.Items.Add(StringTable.StringSlot1197());
                                            state = DiagnosticState.Idle;
                                            break;

                                        case 11:
                                        case 12:
                                        case 13:
                                        case 14:
                                        case 15:
                                        case 16:
                                        case 17:
                                        case 18:
                                            lbRXData.Items.Add(string.Format(StringTable.StringSlot1198(), diagCntList.ElementAt(diagIndex).Value, modbusData.fc08.data));
                                            // The label comes from the entry at diagIndex, so
                                            // replies are taken in the order sent. With three
                                            // entries, the replies at index 0 and 1 each trigger
                                            // the next SubQuery. After the third reply diagIndex
                                            // becomes 3, which is not below 3, so the walk ends in
                                            // Idle.
                                            if (++diagIndex < diagCntList.Count)
                                            {
                                                state = DiagnosticState.SubQuery;
                                            }
                                            else
                                            {
                                                state = DiagnosticState.Idle;
                                            }
                                            break;
                                    }
                                    break;

                                case ModbusProtocol.MB_FC.GET_COMM_EVT_COUNT:
                                    lbRXData.Items.Add(string.Format(StringTable.StringSlot1199(), modbusData.fc11.eventCount));
                                    state = DiagnosticState.Idle;
                                    break;

                                case ModbusProtocol.MB_FC.READ_HOLD_REGISTERS:
                                    // Only the first value is shown, matching the quantity of 1
                                    // that Register99 and Register100 request.
                                    lbRXData.Items.Add(string.Format(StringTable.StringSlot1200(), modbusData.fcData.rdStartAdr, modbusData.fcData.rdValues[0]));
                                    state = DiagnosticState.Idle;
                                    break;
                            }
                            break;

                        case 0:
                            // A return of 0 means no complete frame yet. The request is given up
                            // only after the 500 ms armed at dispatch, about ten 50 ms ticks.
                            if (timeout.TimeOver(true))
                            {
                                lbRXData.Items.Add(StringTable.StringSlot1201());
                                state = DiagnosticState.Idle;
                            }
                            break;
                    }
                    break;
            }
        }

        /// <summary>
        /// Frames arriving in any other state are dropped, so a late reply cannot be parsed as the
        /// answer to the next request.
        /// </summary>
        public void ModbusDiagnosticRxHandler(string comPort, MsgData msgData)
        {
            // Only the reply to the dialog's own request: it waits for one and nothing is queued
            // behind the request answered (a poll of the panel pending at the dialog's start is
            // answered while the dialog's request still waits in the queue).
            if ((state == DiagnosticState.AwaitResponse) && comManager.IsTxQueueEmpty(comPort))
                rxQueue.Enqueue(msgData);
        }
        /// <summary>
        /// The port argument is ignored, because every frame comes from the one rxQueue; the
        /// overload only fits the callback that ParseModBusFrame takes.
        /// </summary>
        private MsgData GetMsgData(string port) // Func 형으로 - ModbusDiagnosticForm에서 매개변수를 받아서.. 어떤 형을 리턴 하는것 - MsgData
        {
            return GetMsgData();
        }
        private MsgData GetMsgData()
        {
            return rxQueue.Count > 0 ? rxQueue.Dequeue()
                                : null;  // queue 개체가 비어 있으므로 데이터를 제거할 수 없습니다.
        }
        /// <summary>
        /// Releases the port with the same handler that was given to ConnectPort, so no more frames
        /// reach this form, then empties the queue.
        /// </summary>
        private void formClosed(object sender, FormClosedEventArgs e)
        {
            Logger2.Info(StringTable.StringSlot1202());
            comManager.ReleasePort(portName, ModbusDiagnosticRxHandler);
            rxQueue.Clear();
            this.DialogResult = DialogResult.OK;
        }
        /// <summary>
        /// Each button only records a step. The request goes out only if the state is Dispatch when
        /// the timer next ticks; otherwise a pass through Idle clears the step.
        /// </summary>
        private void ReadDiagRegsBtn(object sender, EventArgs e)
        {
            step = DiagnosticStep.StartAll;
        }
        private void btClearCntrs_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.Diagnostics;
        }
        private void rdCommCntsBtn_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.CommCount;
        }
        private void btQueryData_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.Register99;
        }
        private void btRstCommsOpts_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.Register100;
        }
        private void btReadExStatus_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.ExcStatus;
        }
        private void btExFunCode_Click(object sender, EventArgs e)
        {
            step = DiagnosticStep.IllegalFunction;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The timer is enabled here with a 50 ms interval, so the state machine runs for the whole
        /// life of the form. The list spans two columns and five rows, and the buttons sit in the
        /// third column.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.tableLayoutPanel = new TableLayoutPanel();
            this.btReadDiagRegs = new Button();
            this.btClearCntrs = new Button();
            this.lbRXData = new ListBox();
            this.btRstCommsOpts = new Button();
            this.btQueryData = new Button();
            this.btRdCommCnts = new Button();
            this.btReadExStatus = new Button();
            this.timer = new Timer(this.components);
            this.btExFunCode = new Button();
            this.tableLayoutPanel.SuspendLayout();
            this.SuspendLayout();

            this.tableLayoutPanel.ColumnCount = 3;
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33332F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33334F));
            this.tableLayoutPanel.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 33.33334F));
            this.tableLayoutPanel.Controls.Add(this.btReadDiagRegs, 0, 0);
            this.tableLayoutPanel.Controls.Add(this.btClearCntrs, 1, 0);
            this.tableLayoutPanel.Controls.Add(this.lbRXData, 0, 1);
            this.tableLayoutPanel.Controls.Add(this.btRdCommCnts, 2, 1);
            this.tableLayoutPanel.Controls.Add(this.btReadExStatus, 2, 0);
            this.tableLayoutPanel.Controls.Add(this.btRstCommsOpts, 2, 4);
            this.tableLayoutPanel.Controls.Add(this.btQueryData, 2, 3);
            this.tableLayoutPanel.Controls.Add(this.btExFunCode, 2, 2);
            this.tableLayoutPanel.Dock = DockStyle.Fill;
            this.tableLayoutPanel.Location = new Point(0, 0);
            this.tableLayoutPanel.Name = StringTable.StringSlot003();
            this.tableLayoutPanel.RowCount = 6;
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Absolute, 50F));
            this.tableLayoutPanel.RowStyles.Add(new RowStyle(SizeType.Percent, 100F));
            this.tableLayoutPanel.Size = new Size(534, 311);
            this.tableLayoutPanel.TabIndex = 10;

            this.btReadDiagRegs.Dock = DockStyle.Fill;
            this.btReadDiagRegs.Location = new Point(3, 3);
            this.btReadDiagRegs.Name = StringTable.StringSlot1203();
            this.btReadDiagRegs.Size = new Size(171, 44);
            this.btReadDiagRegs.TabIndex = 0;
            this.btReadDiagRegs.Text = StringTable.StringSlot1204();
            this.btReadDiagRegs.UseVisualStyleBackColor = true;
            this.btReadDiagRegs.Click += new EventHandler(this.ReadDiagRegsBtn);

            this.btClearCntrs.Dock = DockStyle.Fill;
            this.btClearCntrs.Location = new Point(180, 3);
            this.btClearCntrs.Name = StringTable.StringSlot1205();
            this.btClearCntrs.Size = new Size(172, 44);
            this.btClearCntrs.TabIndex = 1;
            this.btClearCntrs.Text = StringTable.StringSlot1206();
            this.btClearCntrs.UseVisualStyleBackColor = true;
            this.btClearCntrs.Click += new EventHandler(this.btClearCntrs_Click);

            this.tableLayoutPanel.SetColumnSpan(this.lbRXData, 2);
            this.lbRXData.Dock = DockStyle.Fill;
            this.lbRXData.Font = new Font(StringTable.StringSlot702(), 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            this.lbRXData.FormattingEnabled = true;
            this.lbRXData.ItemHeight = 14;
            this.lbRXData.Location = new Point(2, 52);
            this.lbRXData.Margin = new Padding(2);
            this.lbRXData.Name = StringTable.StringSlot703();
            this.tableLayoutPanel.SetRowSpan(this.lbRXData, 5);
            this.lbRXData.SelectionMode = SelectionMode.None;
            this.lbRXData.Size = new Size(351, 257);
            this.lbRXData.TabIndex = 22;

            this.btRstCommsOpts.Location = new Point(358, 203);
            this.btRstCommsOpts.Name = StringTable.StringSlot1207();
            this.btRstCommsOpts.Size = new Size(135, 44);
            this.btRstCommsOpts.TabIndex = 23;
            this.btRstCommsOpts.Text = StringTable.StringSlot1208();
            this.btRstCommsOpts.UseVisualStyleBackColor = true;
            this.btRstCommsOpts.Click += new EventHandler(this.btRstCommsOpts_Click);

            this.btQueryData.Location = new Point(358, 153);
            this.btQueryData.Name = StringTable.StringSlot1209();
            this.btQueryData.Size = new Size(135, 44);
            this.btQueryData.TabIndex = 23;
            this.btQueryData.Text = StringTable.StringSlot1210();
            this.btQueryData.UseVisualStyleBackColor = true;
            this.btQueryData.Click += new EventHandler(this.btQueryData_Click);

            this.btRdCommCnts.Location = new Point(358, 53);
            this.btRdCommCnts.Name = StringTable.StringSlot1211();
            this.btRdCommCnts.Size = new Size(135, 44);
            this.btRdCommCnts.TabIndex = 2;
            this.btRdCommCnts.Text = StringTable.StringSlot1212();
            this.btRdCommCnts.UseVisualStyleBackColor = true;
            this.btRdCommCnts.Click += new EventHandler(this.rdCommCntsBtn_Click);

            this.btReadExStatus.Location = new Point(358, 3);
            this.btReadExStatus.Name = StringTable.StringSlot1213();
            this.btReadExStatus.Size = new Size(135, 44);
            this.btReadExStatus.TabIndex = 2;
            this.btReadExStatus.Text = StringTable.StringSlot1214();
            this.btReadExStatus.UseVisualStyleBackColor = true;
            this.btReadExStatus.Click += new EventHandler(this.btReadExStatus_Click);

            this.timer.Enabled = true;
            this.timer.Interval = 50;
            this.timer.Tick += new EventHandler(this.timerTick);

            this.btExFunCode.Location = new Point(358, 103);
            this.btExFunCode.Name = StringTable.StringSlot1215();
            this.btExFunCode.Size = new Size(135, 44);
            this.btExFunCode.TabIndex = 23;
            this.btExFunCode.Text = StringTable.StringSlot1216();
            this.btExFunCode.TextImageRelation = TextImageRelation.TextBeforeImage;
            this.btExFunCode.UseVisualStyleBackColor = true;
            this.btExFunCode.Click += new EventHandler(this.btExFunCode_Click);

            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSizeMode = AutoSizeMode.GrowAndShrink;
            this.ClientSize = new Size(534, 311);
            this.Controls.Add(this.tableLayoutPanel);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new Size(550, 350);
            this.Name = StringTable.StringSlot1217();
            this.ShowIcon = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = StringTable.StringSlot1218();
            this.FormClosed += new FormClosedEventHandler(this.formClosed);
            this.tableLayoutPanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
