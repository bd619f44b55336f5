/*
 * Tests TALMERO device discovery and the device panel against talmero.py processes on serial pty
 * links and on TCP, and the frame encoding and decoding of TalmeroProtocol. Scan tests limit the
 * protocol presets through SavedSettings, show Form_Main, wait for its status text to contain
 * "found" and take the DeviceData from its device buttons' tags. Panel tests open
 * Form_DevicePanel_Header through OpenPanel, which starts a UiDriver that keeps message box
 * captions, and ClosePanel requires that none appeared. Protocol tests build frames by hand,
 * capture sent bytes by swapping the write handler, or feed replies through a queue function.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CYBERA;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// Finding TALMERO devices and their panel, against stubs/devices/talmero.py on /dev/ttyUSB10-13
    /// and on 127.0.0.1:27102; and the frame rules of TalmeroProtocol.
    /// </summary>
    public class TalmeroTests : IDisposable
    {
        /// <summary>
        /// Captures the presets, user level and PD32 visibility when the test class is constructed;
        /// Dispose restores them, so ScanOnly and UserLevel changes stay within one test.
        /// </summary>
        private readonly SavedSettings settings = new SavedSettings();
        /// <summary>
        /// While a panel is open, closes the message boxes it shows on a failed read, so that the
        /// test fails instead of waiting; their captions are kept.
        /// </summary>
        private UiDriver boxes;

        public void Dispose()
        {
            // Null when the test never opened a panel.
            boxes?.Dispose();
            settings.Dispose();
        }

        private static StandIn Serial(int tty, string args)
        {
            return StandIn.Serial("talmero.py", tty, args);
        }

        /// <summary>
        /// Starts the main window, which scans at once, and returns the device list it shows.
        /// </summary>
        private static List<DeviceData> Scan()
        {
            // Form_Main starts scanning when shown; the first item of its status strip reports the
            // progress.
            Form_Main main = new Form_Main(new string[0]);
            ToolStripItem status = main.Controls.OfType<StatusStrip>().First().Items[0];
            main.Show();
            // The status text is the failure message, so a timeout shows how far the scan got.
            Assert.True(TestEnvironment.RunUntil(() => status.Text.Contains("found"), TestEnvironment.Patience), status.Text);
            // Each device button carries its DeviceData in Tag; the list is built before the
            // window closes.
            List<DeviceData> found = main.Controls.OfType<FlowLayoutPanel>().First().Controls.OfType<Button>().Select(b => (DeviceData)b.Tag).ToList();
            main.Close();
            return found;
        }

        /// <summary>
        /// The value field of the parameter named name, once the panel has enabled it for writing.
        /// </summary>
        private TextBox WaitForValueBox(Form_DevicePanel_Header header, string name)
        {
            TextBox box = null;
            // Retried on each pass: find the label with the parameter's name, then the TextBox in
            // column 2 of the same row of its TableLayoutPanel, until that box exists and is
            // enabled.
            TestEnvironment.RunUntil(() =>
            {
                Label label = Find<Label>(header).FirstOrDefault(l => l.Text == name);
                TableLayoutPanel page = label?.Parent as TableLayoutPanel;
                box = page?.GetControlFromPosition(2, page.GetRow(label)) as TextBox;
                return (box != null) && box.Enabled;
            }, TestEnvironment.Patience);
            // The failure message adds the captions of any boxes recorded, such as a read error
            // shown while waiting.
            Assert.True((box != null) && box.Enabled, name + " " + string.Join(", ", boxes.Messages));
            return box;
        }

        private Form_DevicePanel_Header OpenPanel(string port, byte adr, PROTOCOL prot)
        {
            // A new UiDriver for each panel, ticking every 200 ms and keeping captions only.
            boxes = new UiDriver(200, UiDriver.Caption);
            DeviceData dd = new DeviceData { comPort = port, adr = adr, name = "Delta", protocolType = prot, paramAvailable = true, tabId = adr };
            Form_DevicePanel_Header header = new Form_DevicePanel_Header(new Form_Main(new string[0]), dd);
            header.Show();
            return header;
        }

        private void ClosePanel(Form_DevicePanel_Header header)
        {
            // Disposed before the check, so no box closed afterwards can change Messages behind
            // the assertion.
            boxes.Dispose();
            Assert.Empty(boxes.Messages);
            header.fctForm.Close();
            header.Close();
        }

        [Fact]
        public void ScanListsEachStandInAddressOnItsPortWithItsName()
        {
            TestEnvironment.Init();
            // Only TALMERO is active, scanning addresses 1 to 3.
            settings.ScanOnly(PROTOCOL.TALMERO, 1, 3);
            // The process on ttyUSB10 answers addresses 1 and 2 as Alpha; the one on ttyUSB11
            // answers address 3 as Beta.
            using (StandIn a = Serial(10, "--adr 1 2 --name Alpha"))
            using (StandIn b = Serial(11, "--adr 3 --name Beta"))
            {
                List<DeviceData> found = Scan();

                string[] expected = { a.Port + " 1 Alpha", a.Port + " 2 Alpha", b.Port + " 3 Beta" };
                // Filtered to these two ports and sorted, so other ports and scan order do not
                // matter; address 2 on ttyUSB10 becomes "/dev/ttyUSB10 2 Alpha".
                Assert.Equal(expected, found.Where(d => (d.comPort == a.Port) || (d.comPort == b.Port)).Select(d => d.comPort + " " + d.adr + " " + d.name).OrderBy(s => s));
                Assert.All(found, d => Assert.Equal(PROTOCOL.TALMERO, d.protocolType));
                // The scan also registers each device in Devices under its name.
                Assert.Equal("Beta", Devices.Instance.GetDeviceInfo(b.Port, 3).name);
            }
        }

        [Fact]
        public void ScanWithoutStandInEndsWithAnEmptyList()
        {
            TestEnvironment.Init();
            // No process serves any port, so a scan over addresses 1 and 2 must find nothing.
            settings.ScanOnly(PROTOCOL.TALMERO, 1, 2);

            Assert.Empty(Scan());
        }

        [Fact]
        public void TcpScanFindsTheStandInAtTheSettingsAddressAndItsPanelShowsItsValues()
        {
            TestEnvironment.Init();
            // Raised before the panel opens later in this test; SavedSettings puts the level back.
            Settings.UserLevel = UserLevel2.UL_EXPERT;
            settings.ScanOnly(PROTOCOL.TALMERO_TCP, 1, 2);
            // The TCP scan looks for devices at the address set here.
            Settings.IpAddress(PROTOCOL.TALMERO_TCP, "127.0.0.1");
            using (StandIn s = StandIn.Tcp("talmero.py", "--tcp --adr 1 --name Gamma"))
            {
                DeviceData dd = Assert.Single(Scan());
                Assert.Equal("127.0.0.1 1 Gamma TALMERO_TCP", dd.comPort + " " + dd.adr + " " + dd.name + " " + dd.protocolType);

                Form_DevicePanel_Header header = OpenPanel(dd.comPort, dd.adr, dd.protocolType);
                // The panel over TCP shows Gain formatted as 1.50.
                Assert.Equal("1.50", WaitForValueBox(header, "Gain").Text);
                ClosePanel(header);
            }
        }

        [Fact]
        public void PanelClampsAWriteAboveTheMaximumAndTheStandInKeepsIt()
        {
            TestEnvironment.Init();
            using (StandIn s = Serial(12, "--adr 4"))
            {
                Form_DevicePanel_Header header = OpenPanel(s.Port, 4, PROTOCOL.TALMERO);
                TextBox box = WaitForValueBox(header, "Frequency");
                Assert.Equal("20000", box.Text);

                box.Text = "30000";
                // The private handler for key presses in value boxes is called by reflection, with
                // the box as sender and Enter as the key.
                Call(header.fctForm, "TALMERO_OnKeyDown_TextBoxEvent", box, new KeyEventArgs(Keys.Enter));
                // the panel waits for the write's reply before it polls again
                Assert.True(TestEnvironment.RunUntil(() => !Field<TimeoutClass>(header.fctForm, "taskWritePara").IsRunning(), TestEnvironment.Patience));
                Assert.Equal(DeviceState.NONE, header.fctForm.GetStatus());
                ClosePanel(header);

                // A fresh panel reads the value again: 22000 is the top of the Frequency range, so
                // 30000 was clamped and the device kept the clamped value.
                header = OpenPanel(s.Port, 4, PROTOCOL.TALMERO);
                Assert.Equal("22000", WaitForValueBox(header, "Frequency").Text);
                ClosePanel(header);
            }
        }

        /// <summary>
        /// Nine ASCII bytes, none of them a control byte, used for the CRC check value.
        /// </summary>
        private static readonly byte[] CheckBody = Encoding.ASCII.GetBytes("123456789");

        private static byte[] Frame(byte[] body, byte crcLo, byte crcHi)
        {
            // Start 0xF0, body, CRC low then high, end 0xF1; no escaping is applied, so the body
            // must not contain F0 to F2.
            return new byte[] { 0xF0 }.Concat(body).Concat(new byte[] { crcLo, crcHi, 0xF1 }).ToArray();
        }

        private static MsgData Decode(byte[] data, out bool found, out int consumed)
        {
            MsgData msg = new MsgData();
            consumed = 0;
            // Consumed reports how many input bytes the decoder used, even when it rejects the
            // frame.
            found = new TalmeroProtocol().RxDecode(data, ref msg, ref consumed);
            return msg;
        }

        [Fact]
        public void FrameCrcIsCrc16Polynomial1021SentLowByteFirst()
        {
            TestEnvironment.Init();
            // 0x31C3 is the check value of CRC-16 with polynomial 0x1021 and start 0 over "123456789".
            MsgData msg = Decode(Frame(CheckBody, 0xC3, 0x31), out bool found, out int consumed);
            Assert.True(found);
            // 13 bytes: 1 start, 9 body, 2 CRC and 1 end.
            Assert.Equal(13, consumed);
            // The first three body bytes decode as destination, source and frame type; the
            // remaining six are the payload.
            Assert.Equal(new byte[] { 0x31, 0x32, 0x33 }, new[] { msg.talmero.dst, msg.talmero.src, msg.talmero.ftype });
            Assert.Equal("456789", Encoding.ASCII.GetString(msg.talmero.payload, 0, msg.talmero.payloadLength));

            // The same CRC with its bytes swapped: the frame is rejected, yet all 13 bytes are
            // still consumed.
            Decode(Frame(CheckBody, 0x31, 0xC3), out found, out consumed);
            Assert.False(found);
            Assert.Equal(13, consumed);
        }

        [Fact]
        public void FrameControlBytesAreEscapedWithF2AndDecodedBack()
        {
            TestEnvironment.Init();
            TalmeroProtocol talmero = new TalmeroProtocol();
            byte[] sent = null;
            // Captures the bytes handed to the write handler instead of sending them to a port.
            talmero.SetComWriteHandler((port, buf, len, timeout, prot) => sent = buf.Take(len).ToArray());
            try
            {
                // Pinging address 0xF1, the end byte's value, forces an escape in the header.
                talmero.SendAddressPing("/dev/ttyUSB13", 0xF1, 100);
            }
            finally
            {
                // Init sets the handler through a separate instance, so this handler is shared;
                // restoring it in finally keeps other tests writing to real ports.
                talmero.SetComWriteHandler(ComManager.Instance.Write);
            }

            // Start byte, then F2 escaping the address F1, then 0xFF and 0x00.
            Assert.Equal(new byte[] { 0xF0, 0xF2, 0xF1, 0xFF, 0x00 }, sent.Take(5));
            Assert.Equal(0xF1, sent.Last());
            // Between the start and end bytes, no raw F0 or F1 may appear; the byte after each F2
            // is skipped as the escaped one.
            for (int i = 1; i < sent.Length - 1; i++)
            {
                Assert.NotInRange(sent[i], (byte)0xF0, (byte)0xF1);
                if (sent[i] == 0xF2)
                    i++;
            }
            // Decoding removes the escape and gives back 0xF1 as the destination, with no payload.
            MsgData msg = Decode(sent, out bool found, out _);
            Assert.True(found);
            Assert.Equal(0xF1, msg.talmero.dst);
            Assert.Equal(0, msg.talmero.payloadLength);
        }

        [Fact]
        public void ValueRepliesCarryExactlyTheBytesAfterTheDataType()
        {
            TestEnvironment.Init();
            TalmeroProtocol talmero = new TalmeroProtocol();
            foreach (byte ftype in new byte[] { TalmeroProtocol.FTYPE.R_PARA_VAL, TalmeroProtocol.FTYPE.W_PARA_VAL })
            {
                // A reply from address 4 whose payload has three bytes, then the data type String,
                // then "ab"; frameLength is the 3 header bytes plus the payload.
                Func<int, MsgData> reply = length =>
                {
                    MsgData m = new MsgData();
                    m.talmero.src = 4;
                    m.talmero.ftype = ftype;
                    m.talmero.frameLength = (ushort)(3 + length);
                    m.talmero.payloadLength = (ushort)length;
                    new byte[] { 1, 0x40, 0, (byte)DType.String, (byte)'a', (byte)'b' }.CopyTo(m.talmero.payload, 0);
                    return m;
                };
                // Each read gets a fresh one-item queue: the first poll returns the reply and
                // later polls return null.
                Func<MsgData, Func<MsgData>> queue = m => { Queue<MsgData> q = new Queue<MsgData>(new[] { m }); return () => q.Count > 0 ? q.Dequeue() : null; };
                int Read(MsgData m, out byte[] data, out int length)
                {
                    if (ftype == TalmeroProtocol.FTYPE.R_PARA_VAL)
                        return talmero.ReadParaValue("p", 4, out _, out _, out _, out data, out length, queue(m));
                    return talmero.WriteParaValueResponse("p", 4, out _, out _, out _, out data, out length, queue(m));
                }

                // Payload length 6 leaves exactly the two bytes after the data type, "ab".
                Assert.Equal(TalmeroProtocol.RX_OK, Read(reply(6), out byte[] value, out int size));
                Assert.Equal(2, size);
                Assert.Equal("ab", Encoding.ASCII.GetString(value));

                // A payload as long as the buffer: the value is everything after the first four
                // bytes, so a length of N gives N - 4.
                MsgData full = reply(new MsgData().talmero.payload.Length);
                Assert.Equal(TalmeroProtocol.RX_OK, Read(full, out value, out size));
                Assert.Equal(full.talmero.payloadLength - 4, size);

                // Length 3 ends before the data-type byte, so the reply is refused with
                // LENGTH_INVALID.
                Assert.Equal(TalmeroProtocol.RX_ERROR, Read(reply(3), out value, out size));
                Assert.Equal(TalmeroProtocol.ERROR.LENGTH_INVALID, talmero.GetLastRxError());
            }
        }
    }
}
