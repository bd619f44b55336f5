using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using CYBERA;
using Localization;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// MODBUS devices against stubs/devices/modbus.py on /dev/ttyUSB4x: the scan of the main window,
    /// the MBUS panel, its diagnostics, and the Modbus RTU frame rules.
    /// </summary>
    public class ModbusTests
    {
        /// <summary>
        /// The stand-in on /dev/ttyUSB(tty) and the main window after a scan with only MODBUS active,
        /// set as the settings dialog sets it, at the PLC user level that shows the MODBUS settings
        /// and the Diagnostic button.
        /// </summary>
        private static void WithScannedMain(int tty, Action<Form_Main, string> job)
        {
            TestEnvironment.Init();
            StandIn dev = StandIn.Serial("modbus.py", tty, "1");
            SavedSettings settings = new SavedSettings();
            // MODBUS stays off here: the settings dialog turns it on.
            settings.ScanOnly(PROTOCOL.MODBUS, 1, 2, activate: false);
            Settings.TmpUserLevel = UserLevel2.UL_P;
            try
            {
                using (Form_ApplicationSetting dialog = new Form_ApplicationSetting())
                {
                    foreach (string box in new[] { "checkbox_Modbus", "Modbus_Scan" })
                        Field<CheckBox>(dialog, box).Checked = true;
                }
                // a message box of the panel would stop the test; it is closed and the test fails
                // on what the panel did instead
                using (UiDriver closer = new UiDriver(200, UiDriver.Caption))
                using (Form_Main main = new Form_Main(new string[0]))
                {
                    main.Show();
                    job(main, dev.Port);
                    // closed as a user closes it, so that the next main window does not reopen it
                    while (main.Controls.OfType<TabControl>().Single().TabCount > 0)
                        MenuItem(main, "CloseTab").PerformClick();
                    main.Close();
                }
            }
            finally
            {
                dev.Dispose();
                Settings.TmpUserLevel = UserLevel2.UL_NUL;
                settings.Dispose();
            }
        }

        private static Button DeviceButton(Form_Main main, string port)
        {
            return Find<Button>(main).FirstOrDefault(b => (b.Text == "MB-STANDIN") && ((b.Tag as DeviceData)?.comPort == port));
        }

        [Fact]
        public void ScanListsTheStandIn()
        {
            WithScannedMain(41, (main, port) =>
            {
                Assert.True(TestEnvironment.RunUntil(() => DeviceButton(main, port) != null, TestEnvironment.Patience));
                Device found = Devices.Instance.devices.First(d => d.com == port);
                Assert.Equal(1, found.adr);
                Assert.Equal(PROTOCOL.MODBUS, found.protocolType);
                Assert.Contains(Localization.StringTable.StringSlot2058() + "=MB-STANDIN", found.desc);
            });
        }

        /// <summary>
        /// The control in the value column of the panel's row whose name label is name.
        /// </summary>
        private static Control Value(Form_DevicePanel_MBUS panel, string name)
        {
            Label label = Find<Label>(panel).FirstOrDefault(l => l.Text == name);
            TableLayoutPanel table = label?.Parent as TableLayoutPanel;
            return table?.GetControlFromPosition(2, table.GetRow(label));
        }

        private static Form_DevicePanel_MBUS OpenPanel(Form_Main main, string port)
        {
            Assert.True(TestEnvironment.RunUntil(() => DeviceButton(main, port) != null, TestEnvironment.Patience));
            DeviceButton(main, port).PerformClick();
            Form_DevicePanel_MBUS panel = null;
            Assert.True(TestEnvironment.RunUntil(() => (panel = Find<Form_DevicePanel_MBUS>(main).FirstOrDefault(p => Field<string>(p, "comPort") == port)) != null, TestEnvironment.Patience));
            // the panel enables its edit controls once every value is read
            Assert.True(TestEnvironment.RunUntil(() => Value(panel, "Speed setpoint")?.Enabled == true, TestEnvironment.Patience));
            return panel;
        }

        /// <summary>
        /// Types text into the value box of a parameter and presses Enter, as the panel's key
        /// handler receives it.
        /// </summary>
        private static void Enter(Form_DevicePanel_MBUS panel, string name, string text)
        {
            TextBox box = (TextBox)Value(panel, name);
            box.Text = text;
            Call(panel, "Box_KeyDown", box, new KeyEventArgs(Keys.Enter));
        }

        [Fact]
        public void PanelShowsTheParametersAndAWriteIsReadBack()
        {
            WithScannedMain(42, (main, port) =>
            {
                Form_DevicePanel_MBUS panel = OpenPanel(main, port);
                Assert.Equal("1500", Value(panel, "Speed setpoint").Text);
                Assert.Equal(2, ((ComboBox)Value(panel, "Mode")).SelectedIndex);
                Assert.True(((CheckBox)Value(panel, "Enable")).Checked);
                Assert.Equal("Pump 1", Value(panel, "Device tag").Text);
                // the stand-in computes the polled actual speed from the setpoint it holds
                Enter(panel, "Speed setpoint", "2000");
                Assert.True(TestEnvironment.RunUntil(() => Value(panel, "Actual speed").Text == "2000", TestEnvironment.Patience));
                Assert.Equal("2000", Value(panel, "Speed setpoint").Text);
            });
        }

        [Fact]
        public void PanelWritesTheMaximumForAValueAboveIt()
        {
            WithScannedMain(43, (main, port) =>
            {
                Form_DevicePanel_MBUS panel = OpenPanel(main, port);
                // 3000 is the maximum the stand-in reports; it answers 5000 with an exception
                Enter(panel, "Speed setpoint", "5000");
                Assert.True(TestEnvironment.RunUntil(() => Value(panel, "Actual speed").Text == "3000", TestEnvironment.Patience));
                Assert.Equal("3000", Value(panel, "Speed setpoint").Text);
                Assert.Equal(DeviceState.NONE, panel.GetStatus());
            });
        }

        private static int Counter(string[] lines, string name)
        {
            return int.Parse(lines.Single(l => l.StartsWith("StringSlot1198 " + name + " ")).Split(' ').Last());
        }

        /// <summary>
        /// The diagnostics dialog opened with the buttons clicked in turn: the list after each
        /// button, once it shows the button's whole result (every counter, the cleared note, the
        /// exception).
        /// </summary>
        private static List<string[]> Diagnose(Button diagnostic, params string[] buttons)
        {
            List<string[]> lists = new List<string[]>();
            int clicked = 0;
            Stopwatch total = Stopwatch.StartNew();
            using (Timer timer = new Timer { Interval = 20 })
            {
                timer.Tick += (s, e) =>
                {
                    Form_ModbusDiagnostic diag = Application.OpenForms.OfType<Form_ModbusDiagnostic>().FirstOrDefault();
                    if ((diag == null) || (clicked > buttons.Length))
                        return;
                    string[] lines = Find<ListBox>(diag).Single().Items.Cast<string>().ToArray();
                    bool patient = total.ElapsedMilliseconds < TestEnvironment.Patience;
                    // the dialog takes a button once it waits for one
                    bool ready = (Field<object>(diag, "state").ToString() == "Dispatch") && (Field<object>(diag, "step").ToString() == "None");
                    if ((!ready || ((clicked > 0) && !Shows(buttons[clicked - 1], lines))) && patient)
                        return;
                    if (clicked > 0)
                        lists.Add(lines);
                    if ((clicked < buttons.Length) && patient)
                        Find<Button>(diag).Single(b => b.Text == buttons[clicked]).PerformClick();
                    else
                        diag.Close();
                    clicked++;
                };
                timer.Start();
                diagnostic.PerformClick();
            }
            Assert.Equal(buttons.Length, lists.Count);
            return lists;
        }

        private static bool Shows(string button, string[] lines)
        {
            if (button == StringTable.StringSlot1204())
                return lines.Length == ModbusProtocol.diagCntList.Count;
            if (button == StringTable.StringSlot1206())
                return lines.LastOrDefault() == StringTable.StringSlot1197();
            return lines.LastOrDefault()?.Contains("exception") == true;
        }

        [Fact]
        public void DiagnosticsReadTheCountersClearThemAndShowTheIllegalFunctionException()
        {
            WithScannedMain(44, (main, port) =>
            {
                Form_DevicePanel_MBUS panel = OpenPanel(main, port);
                Button diagnostic = null;
                Assert.True(TestEnvironment.RunUntil(() => (diagnostic = Find<Button>(main).FirstOrDefault(b => Equals(b.Tag, FCT_MODE.MODBUS_DIAG))) != null, TestEnvironment.Patience));
                // opened while a poll of the monitoring panel waits for its reply, the dialog reads
                // its own counters
                for (int i = 0; i < 9; i++)
                {
                    Assert.True(TestEnvironment.RunUntil(() => Field<bool>(panel, "watchUpdateActive") && Field<TimeoutClass>(panel, "sendParameterTimeout").IsRunning(), TestEnvironment.Patience));
                    Assert.Equal(ModbusProtocol.diagCntList.Values.Select(name => "StringSlot1198 " + name), Diagnose(diagnostic, StringTable.StringSlot1204())[0].Select(l => l.Substring(0, l.LastIndexOf(' '))));
                }
                // read all, clear, read all, illegal function
                List<string[]> lists = Diagnose(diagnostic, StringTable.StringSlot1204(), StringTable.StringSlot1206(), StringTable.StringSlot1204(), StringTable.StringSlot1216());
                string[] before = lists[0], cleared = lists[1], after = lists[2], exception = lists[3];
                Assert.Equal(ModbusProtocol.diagCntList.Count, before.Length);
                Assert.True(Counter(before, "Bus Message Count") > 8);
                Assert.True(Counter(before, "Server Message Count") > 8);
                Assert.Equal(StringTable.StringSlot1197(), cleared.Last());
                Assert.True(Counter(after, "Bus Message Count") < Counter(before, "Bus Message Count"));
                Assert.True(Counter(after, "Server Message Count") <= 4);
                Assert.Equal("127 exception 1: ILLEGAL_FUNCTION", exception.Last());
            });
        }

        /// <summary>
        /// An RTU frame: address, function code and data, then the CRC low byte first.
        /// </summary>
        private static byte[] Frame(params byte[] body)
        {
            ushort crc = ModbusProtocol.Crc16(body, 0, body.Length);
            return body.Concat(new[] { (byte)crc, (byte)(crc >> 8) }).ToArray();
        }

        private static Func<string, MsgData> Received(params byte[][] frames)
        {
            Queue<MsgData> queue = new Queue<MsgData>();
            foreach (byte[] frame in frames)
            {
                MsgData msg = new MsgData();
                int consumed = 0;
                Assert.True(new ModbusProtocol().RxDecode(frame, ref msg, ref consumed));
                queue.Enqueue(msg);
            }
            return port => (queue.Count > 0) ? queue.Dequeue() : null;
        }

        [Fact]
        public void CrcIsTheModbusCrc16()
        {
            Assert.Equal(0x4B37, ModbusProtocol.Crc16(Encoding.ASCII.GetBytes("123456789"), 0, 9));
            // a request of the Modbus specification: read 10 registers from 0 of device 1
            Assert.Equal(new byte[] { 0x01, 0x03, 0x00, 0x00, 0x00, 0x0A, 0xC5, 0xCD }, Frame(0x01, 0x03, 0x00, 0x00, 0x00, 0x0A));
        }

        [Theory]
        [InlineData(new byte[] { 0x01, 0x83, 0x02 })]
        [InlineData(new byte[] { 0x01, 0x07, 0x05 })]
        [InlineData(new byte[] { 0x01, 0x08, 0x00, 0x0B, 0x00, 0x2A })]
        [InlineData(new byte[] { 0x01, 0x0B, 0x00, 0x00, 0x00, 0x07 })]
        [InlineData(new byte[] { 0x01, 0x03, 0x04, 0x00, 0x01, 0x00, 0x02 })]
        [InlineData(new byte[] { 0x01, 0x17, 0x02, 0x0B, 0xB8 })]
        [InlineData(new byte[] { 0x01, 0x2B, 0x0E, 0x01, 0x02, 0x00, 0x00, 0x02, 0x00, 0x03, 0x41, 0x42, 0x43, 0x01, 0x02, 0x58, 0x59 })]
        [InlineData(new byte[] { 0x01, 0x64, 0x03, 0x00, 0x00, 0x00 })]
        [InlineData(new byte[] { 0x01, 0x65, 0x04, 0x00, 0x00, 0x0B, 0x50 })]
        public void FrameLengthFollowsFromTheFunctionCodeAndByteCount(byte[] body)
        {
            byte[] frame = Frame(body);
            // noise before the frame and the start of the next frame after it
            byte[] input = new byte[] { 0x55, 0xAA }.Concat(frame).Concat(new byte[] { 0x01, 0x03 }).ToArray();
            MsgData msg = new MsgData();
            int consumed = 0;
            Assert.True(new ModbusProtocol().RxDecode(input, ref msg, ref consumed));
            Assert.Equal(2 + frame.Length, consumed);
            Assert.Equal(PROTOCOL.MODBUS, msg.protocolType);
            Assert.Equal(1, msg.modbus.busAdr);
            Assert.Equal(body.Skip(1).ToArray(), msg.modbus.data);

            // incomplete, or with a broken CRC: nothing is taken
            consumed = -1;
            Assert.False(new ModbusProtocol().RxDecode(frame.Take(frame.Length - 1).ToArray(), ref msg, ref consumed));
            Assert.Equal(0, consumed);
            frame[frame.Length - 1] ^= 0xFF;
            Assert.False(new ModbusProtocol().RxDecode(frame, ref msg, ref consumed));
        }

        [Fact]
        public void AnExceptionFrameGivesItsCodeAndText()
        {
            ModbusData data;
            Assert.Equal(-1, new ModbusProtocol().ParseModBusFrame("port", 1, out data, Received(Frame(0x01, 0x83, 0x02))));
            Assert.Equal(ModbusProtocol.MB_FC.READ_HOLD_REGISTERS, data.fc);
            Assert.Equal(2, data.exc);
            Assert.Equal("READ_HOLD_REGISTERS exception 2: ILLEGAL_DATA_ADDRESS", data.excDesc);
        }

        [Fact]
        public void RegisterValuesBelongToTheLastReadAndOtherAddressesAreSkipped()
        {
            TestEnvironment.Init();
            ModbusProtocol mb = new ModbusProtocol();
            // the port is not open, so nothing is sent
            mb.SendReadParaValue("/dev/ttyUSB49", 1, new ModbusProtocol.FC_DATA { rdStartAdr = 7, rdQuantity = 2 });
            ModbusData data;
            Assert.Equal(1, mb.ParseModBusFrame("/dev/ttyUSB49", 1, out data, Received(Frame(0x02, 0x03, 0x02, 0x00, 0x09), Frame(0x01, 0x03, 0x04, 0x00, 0x05, 0x01, 0x00))));
            Assert.Equal(7, data.fcData.rdStartAdr);
            Assert.Equal(new ushort[] { 5, 256 }, data.fcData.rdValues);
            Assert.Equal(0, mb.ParseModBusFrame("/dev/ttyUSB49", 1, out data, Received(Frame(0x02, 0x03, 0x02, 0x00, 0x09))));
        }
    }
}
