/*
 * Tests the PD32 protocol, MCG file reading and PD32 parameter files, first directly and then
 * through the WinForms program talking to the pd32.py device on serial port TTY. Interface tests
 * call Start first. Start sets the user level, makes PD32 visible and scans only PD32, and its
 * UiDriver closes message boxes and keeps their text. OpenPanel then finds the scanned device and
 * opens its panel. Helpers reach private fields and handlers through FormAccess reflection. Modal
 * dialogs block the test thread, so the work inside them runs in ui.OnTick callbacks, which each
 * such helper clears once the dialog is closed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CYBERA;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// Each fact gets a new instance, so Dispose runs after every test and frees that test's
    /// UiDriver and SavedSettings; the null checks cover tests that never call Start.
    /// </summary>
    public class PD32Tests : IDisposable
    {
        /// <summary>
        /// Serial port number handed to StandIn.Serial.
        /// </summary>
        private const int TTY = 30;
        /// <summary>
        /// Set by Start and disposed in Dispose after ui.
        /// </summary>
        private SavedSettings settings;
        /// <summary>
        /// Collects the text of closed message boxes in Messages, answers file dialogs, and runs
        /// OnTick callbacks while a modal dialog is open.
        /// </summary>
        private UiDriver ui;

        /// <summary>
        /// The program started as a user with PD32 made visible and active (the settings dialog's
        /// PD32 code and protocol box) at the PLC user level; other protocols are not scanned.
        /// Message boxes that open are closed and their text kept in ui.Messages.
        /// </summary>
        private void Start()
        {
            settings = new SavedSettings();
            Settings.UserLevel = UserLevel2.UL_P;
            Settings.PD32Visible = true;
            settings.ScanOnly(PROTOCOL.PD32);
            ui = new UiDriver(50, UiDriver.CaptionAndText);
        }

        /// <summary>
        /// Scans from the main window, opens the stand-in's panel and waits until its table is
        /// built and the cyclic update runs.
        /// </summary>
        private static Form_DevicePanel_PD32 OpenPanel(Form_Main main, string port)
        {
            // The scan fills the main form's private device list over time, so the lookup is
            // polled until an entry with this port appears.
            List<DeviceData> devices = Field<List<DeviceData>>(main, "devices");
            DeviceData dd = null;
            Assert.True(TestEnvironment.RunUntil(() => (dd = devices.FirstOrDefault(d => d.comPort == port)) != null, TestEnvironment.Patience));
            Assert.Equal(PROTOCOL.PD32, dd.protocolType);
            // The scan state value is asserted exactly, so a device that was detected only partly
            // fails here and not later in the panel.
            Assert.Equal(0x0484, dd.state);
            dd.btnDevice.PerformClick();
            // The click creates the panel, which the device's deviceForm then holds as fctForm.
            Form_DevicePanel_PD32 panel = (Form_DevicePanel_PD32)dd.deviceForm.fctForm;
            // Values and writes are only checked once the panel's state machine has reached its
            // cyclic loop; before that the value boxes may still be empty.
            Assert.True(TestEnvironment.RunUntil(() => Field<object>(panel, "pd32State").ToString() == "CyclicLoop", TestEnvironment.Patience));
            return panel;
        }

        /// <summary>
        /// The stand-in on /dev/ttyUSB30.
        /// </summary>
        private static StandIn Device()
        {
            return StandIn.Serial("pd32.py", TTY);
        }

        public void Dispose()
        {
            // ui is disposed before settings, and both calls are skipped when Start never ran.
            ui?.Dispose();
            settings?.Dispose();
        }

        private static Control HeaderButton(Form_DevicePanel_PD32 panel, FCT_MODE mode)
        {
            // The header control is held in the panel's "hooper" field; indexing the dictionary
            // throws if the header has no button for this mode.
            return Field<Dictionary<FCT_MODE, Control>>(Field<Form_DevicePanel_Header>(panel, "hooper"), "btnDictionary")[mode];
        }

        private static void WriteValue(Form_DevicePanel_PD32 panel, string name, string value)
        {
            TextBox box = ValueBox(panel, name);
            box.Text = value;
            // Setting Text alone sends nothing; the write starts only when the panel's own Enter
            // key handler runs.
            Call(panel, "NEWevtTXT_PARA_KeyDown", box, new KeyEventArgs(Keys.Enter));
            // A write is complete once the pending set request is cleared and its timeout has
            // stopped, so the next write or check cannot overlap it.
            Assert.True(TestEnvironment.RunUntil(() => !Field<PD32Protocol.PD32Data>(panel, "SET_pd32").request && !Field<TimeoutClass>(panel, "setParaValueTimeout").IsRunning(), TestEnvironment.Patience));
        }

        /// <summary>
        /// The panel's Import button with the given file as the remembered one (the dialog's
        /// Remember box): the preselected rows are written with Start and the dialog is closed.
        /// Returns whether the file was accepted (Start enabled).
        /// </summary>
        private bool Import(Form_DevicePanel_PD32 panel, string file)
        {
            // Builds the settings key from port, bus address and device name, joined with the
            // StringSlot133 separator, so the dialog finds this file and the Remember flag under
            // it.
            string key = string.Join(Localization.StringTable.StringSlot133(), new string[] { Field<string>(panel, "comPort"), Field<byte>(panel, "busAdr").ToString(), Field<string>(panel, "devName") });
            Settings.ParameterFile(key, file);
            Settings.ParameterImportRemember(key, true);
            bool accepted = false, started = false;
            int ticks = 0;
            // The Import button below opens the dialog modally, so this callback does the work on
            // each tick while the dialog is open.
            ui.OnTick.Add(() =>
            {
                Form_ParameterSetImport_PD32 import = Application.OpenForms.OfType<Form_ParameterSetImport_PD32>().SingleOrDefault(f => f.Visible);
                // The list is filled while the dialog is shown (with DoEvents inside), so the
                // driver waits some ticks after the file name appears.
                if ((import == null) || (Field<Label>(import, "lblFileName").Text.Length == 0) || (++ticks < 10) || Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "MessageBoxForm"))
                    return;
                // Start is clicked at most once, and only if it is enabled. If Start is still
                // disabled on the first ready tick, the file was refused and the dialog is
                // cancelled. After a start, Cancel is clicked only once importState reads
                // Finished.
                Button start = Field<Button>(import, "btnStart");
                if (!started && start.Enabled)
                {
                    accepted = started = true;
                    start.PerformClick();
                }
                else if (!started || (Field<object>(import, "importState").ToString() == "Finished"))
                    Field<Button>(import, "btnCancel").PerformClick();
            });
            ((Button)HeaderButton(panel, FCT_MODE.PARAMETER_IMPORT)).PerformClick();
            // PerformClick returns only after the dialog has closed, so the callback can be
            // removed here before a later dialog could trigger it.
            ui.OnTick.Clear();
            return accepted;
        }

        /// <summary>
        /// A PD32 parameter file of the stand-in's device as the export writes it.
        /// </summary>
        private static string WriteParameterFile(string name, uint speed)
        {
            // Each row holds module, address and value; the Speed row is module 1, address 0, the
            // same row the export writes as "1\t0\t1500".
            uint[][] list = { new uint[] { 0, 0, 156 }, new uint[] { 0, 1, 1 }, new uint[] { 1, 0, speed }, new uint[] { 1, 1, 25 }, new uint[] { 1, 2, 1 } };
            // The checksum adds all three columns of every row. For speed 1500 the sum is
            // 156+2+1501+27+4 = 1690, which is 0x69A. XOR with 0x55555555 gives "555553CF", the
            // line written after the header.
            uint sum = (uint)list.Sum(l => (long)l[0] + l[1] + l[2]);
            List<string> lines = new List<string> { "StringSlot1900", "", "[StringSlot1840]", "SP00055", "156", "1", ((sum & 0xFFFFFFF) ^ 0x55555555).ToString("X"), "", "[StringSlot1841]" };
            lines.AddRange(list.Select(l => string.Join("\t", l)));
            string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "pd32files")).FullName;
            // Files from different calls share one temporary directory and are told apart only by
            // name, so a second call with the same name overwrites the first.
            string path = Path.Combine(dir, name + ".StringSlot209");
            File.WriteAllLines(path, lines);
            return path;
        }

        private static TextBox ValueBox(Form_DevicePanel_PD32 panel, string name)
        {
            // Null entries in the parameter array are skipped; First throws if no parameter
            // carries this name, which fails the test instead of returning a wrong box.
            Parameter p = Field<Parameter[]>(panel, "parPD16").First(x => (x != null) && (x.parData.Name == name));
            return Field<TextBox[]>(panel, "edtPara")[p.parData.ParIdx];
        }
        private static byte[] Frame(byte service, byte adr, params byte[] data)
        {
            // A frame is service, address, a little-endian 16-bit data length, the data, then one
            // checksum byte.
            List<byte> f = new List<byte> { service, adr, (byte)data.Length, (byte)(data.Length >> 8) };
            f.AddRange(data);
            // The checksum is the negated sum of the data bytes only, so data plus checksum add up
            // to 0 mod 256. For data 1, 2, 3 the sum is 6 and the checksum is 250.
            f.Add((byte)(-data.Sum(b => b) & 0xFF));
            return f.ToArray();
        }

        private static MsgData Decode(byte[] buf, out bool found, out int consumed)
        {
            MsgData msg = new MsgData();
            consumed = 0;
            // A new PD32Protocol decodes each buffer, so no partial frame is carried between
            // calls; consumed starts at 0.
            found = new PD32Protocol().RxDecode(buf, ref msg, ref consumed);
            return msg;
        }

        [Fact]
        public void RxDecodeCutsOneFrameAtATimeWithItsLeadingZeroAndChecksum()
        {
            byte[] first = Frame(0x82, 30, 1, 2, 3);
            byte[] second = Frame(0x87, 30);
            // A zero byte before the first frame checks that RxDecode skips it as part of the
            // frame it cuts.
            byte[] buf = new byte[] { 0 }.Concat(first).Concat(second).ToArray();

            MsgData msg = Decode(buf, out bool found, out int consumed);
            Assert.True(found);
            // The zero byte plus the 8-byte first frame give 9 consumed; the second frame stays in
            // the buffer for the next call.
            Assert.Equal(1 + first.Length, consumed);
            Assert.Equal(new byte[] { 1, 2, 3 }, msg.pd32.data);

            msg = Decode(buf.Skip(consumed).ToArray(), out found, out consumed);
            Assert.True(found);
            Assert.Equal(second.Length, consumed);
            // A frame with length 0 still decodes, with empty data and only service and checksum
            // to check.
            Assert.Empty(msg.pd32.data);
            Assert.Equal(0x87, msg.pd32.service);
        }

        [Fact]
        public void RxDecodeKeepsAnUnfinishedFrameAndRefusesABadChecksum()
        {
            byte[] frame = Frame(0x82, 30, 1, 2, 3);
            // With the checksum byte missing the frame is incomplete, so it is not reported and
            // nothing is consumed; the bytes can be kept until more arrive.
            Decode(frame.Take(frame.Length - 1).ToArray(), out bool found, out int consumed);
            Assert.False(found);
            Assert.Equal(0, consumed);

            // Raising the last byte by one breaks the zero-sum rule, and the frame is refused
            // without consuming any bytes.
            frame[frame.Length - 1]++;
            Decode(frame, out found, out consumed);
            Assert.False(found);
            Assert.Equal(0, consumed);
        }

        [Fact]
        public void ShortDetectReplyIsRefused()
        {
            TestEnvironment.Init();
            PD32Protocol pd32 = new PD32Protocol();
            // The detect request goes to a port name that no port has, so only the hand-fed reply
            // below is parsed.
            pd32.SendDetectDevice("no port", 30);
            Queue<MsgData> rx = new Queue<MsgData>();
            // The reply carries only two data bytes, too few for the device data.
            rx.Enqueue(Decode(Frame(0x80, 30, 2, 0), out _, out _));
            PD32Protocol.P32DeviceData data = new PD32Protocol.P32DeviceData();
            // The receive callback hands out the queued message and then null, so parsing ends
            // without waiting for more replies; -1 is the refusal.
            Assert.Equal(-1, pd32.ParseConfigResponse("no port", 30, ref data, p => rx.Count > 0 ? rx.Dequeue() : null));
        }

        [Fact]
        public void BuiltInMcgOpensWithItsCrcAndIsListed()
        {
            TestEnvironment.Init();
            // The reader is built from the number alone, and Open(0) loads the MCG that comes with
            // the program, not a file on disk.
            McgFileReader mcg = new McgFileReader(156000100);
            Assert.True(mcg.Open(0, out string error));
            Assert.Equal(string.Empty, error);
            Assert.Equal(6, mcg.ParameterCount());
            Assert.Equal("Speed", mcg.GetParameter(1000).name);
            Assert.Equal(DType.F32, mcg.GetParameter(1001).dataType);
            Assert.Equal(3, mcg.GetGroupList().Count);

            using (Form_McgInfo info = new Form_McgInfo())
            {
                // The info form is expected to hold exactly one list box, and one of its lines
                // must name both the MCG file and SP00055.
                ListBox list = info.Controls.OfType<ListBox>().Single();
                Assert.Contains(list.Items.Cast<string>(), s => s.Contains("1560001_01V.mcg") && s.Contains("SP00055"));
            }
        }

        [Fact]
        public void McgParametersAreFoundByNameAndTinyAndWideSignedValuesKeepTheirValue()
        {
            TestEnvironment.Init();
            McgFileReader mcg = new McgFileReader(156000100);
            Assert.True(mcg.Open(0, out _));
            // A number below 0 looks the parameter up by name and gives back its id (module 1, address 1).
            int gain = -1;
            Assert.True(mcg.ParameterExists(ref gain, "Gain"));
            Assert.Equal(1001, gain);

            // 10 valid digits of a value of 1e-9 are 19 decimals; the rounding keeps 15.
            McgFileReader.McgParSet temperature = mcg.GetParameter(2000);
            // These writes go to the object GetParameter returned, and Digits2Value reads them
            // back through id 2000, which shows the reader hands out its own entry.
            temperature.factor = 1e-9;
            temperature.validDigits = 10;
            Assert.True(mcg.Digits2Value(2000, 1, out double value, out _));
            Assert.Equal(1e-9, value, 15);

            // A signed parameter whose range is wider than 16 bits is saved with its 32-bit digits.
            temperature.minValue = -100000;
            temperature.maxValue = 100000;
            Parameter p = new Parameter();
            p.parPD16_32.id = 2000;
            // 40000 is above 32767, so read as a signed 16-bit number it would turn into 40000 -
            // 65536 = -25536; the wide range must keep the 32-bit digits.
            p.parPD16_32.digits = 40000;
            string file = Path.Combine(Path.GetTempPath(), "pd32wide.StringSlot209");
            new App.ParameterFile3().SaveParameterFile(file, false, new GenParameterSet { parameter = new[] { p } }, mcg);
            // The saved row is module 2, address 0 for id 2000, followed by the digits unchanged.
            Assert.Contains("2\t0\t40000", File.ReadAllLines(file));
        }
    
        [Fact]
        public void ScanListsTheDeviceAndItsPanelShowsWritesAndRereadsTheMcgParameters()
        {
            Start();
            using (StandIn dev = Device())
            using (Form_Main main = new Form_Main(new string[0]))
            {
                main.Show();
                Form_DevicePanel_PD32 panel = OpenPanel(main, dev.Port);
                // Speed and Gain show the values the device reports at start.
                Assert.Equal("1500", ValueBox(panel, "Speed").Text);
                Assert.Equal("2.5", ValueBox(panel, "Gain").Text);

                WriteValue(panel, "Speed", "1600");
                WriteValue(panel, "Gain", "0.3");      // factor 0.1: 3 digits, not 2.999... cut to 2

                // Closing the tab and opening the panel again makes the new panel read the values
                // from the device, so the check shows what the writes stored there.
                Call(main, "CloseTab", main.Controls.OfType<TabControl>().Single().SelectedTab);
                panel = OpenPanel(main, dev.Port);
                Assert.Equal("1600", ValueBox(panel, "Speed").Text);
                Assert.Equal("0.3", ValueBox(panel, "Gain").Text);
                // Messages stays empty only if no message box opened during the scan, the writes
                // and the reread.
                Assert.Empty(ui.Messages);
                main.Close();
            }
        }
    
        [Fact]
        public void OperationUnitKeyLedLightSwitchAndClockReachTheDeviceAndItsRepliesShow()
        {
            Start();
            using (StandIn dev = Device())
            using (Form_Main main = new Form_Main(new string[0]))
            {
                main.Show();
                Form_DevicePanel_PD32 panel = OpenPanel(main, dev.Port);
                ((Button)HeaderButton(panel, FCT_MODE.OP_UNIT)).PerformClick();
                Form_OperationUnit_PD32 ou = Application.OpenForms.OfType<Form_OperationUnit_PD32>().Single();
                Label type = Field<Label>(ou, "Label_OpUnitType");
                // The operation unit form asks the device for its type; the label must show the
                // text the protocol table gives for ECOB.
                Assert.True(TestEnvironment.RunUntil(() => type.Text == new PD32Protocol().OpUnitType2String[PD32Protocol.OperationUnitType.OUT_ECOB], TestEnvironment.Patience));
                // the ECOB page shows the stand-in's status bit by bit: key DIM1 held, power on, light mode 0
                Func<string, bool> lit = name => Field<Button>(ou, name).BackColor == System.Drawing.Color.LimeGreen;
                Assert.True(TestEnvironment.RunUntil(() => lit("Btn_DIM1") && lit("Btn_PowOn") && lit("Btn_CLI0"), TestEnvironment.Patience));
                // The clock indicator starts off, so lighting it below proves the LED settings
                // reached the device.
                Assert.False(lit("Btn_EcobIndClock"));

                Field<ComboBox>(ou, "comboBox_ECOB_LsMode").SelectedIndex = 1;
                // a click sets CheckState (Mono raises CheckStateChanged for it, not for Checked)
                Field<CheckBox>(ou, "checkBox_CYC_DO4").CheckState = CheckState.Checked;
                // Sets index 1 in each of the twelve LED combo boxes, one per key for both modes,
                // so every key's LED setting is sent.
                foreach (string key in new[] { "L", "U", "R", "M", "O", "6" })
                    foreach (string led in new[] { "comboBox_LSM_LED", "comboBox_CYC_LigthLed" })
                        Field<ComboBox>(ou, led + key).SelectedIndex = 1;
                // The new light mode shows as CLI1 in place of CLI0, together with COI3 and the
                // coin and clock indicators.
                Assert.True(TestEnvironment.RunUntil(() => lit("Btn_CLI1") && lit("Btn_COI3") && lit("Btn_EcobIndCoin") && lit("Btn_EcobIndClock"), TestEnvironment.Patience));
                Assert.False(lit("Btn_CLI0"));

                // set time and set date on the type plate page, read back as its check time and date
                Field<TabControl>(ou, "tabControl_Main").SelectedTab = Field<TabPage>(ou, "tabPage_TypePlate");
                // before and after bracket the two set clicks, so the time that was sent lies
                // between them.
                DateTime before = DateTime.Now;
                Field<Button>(ou, "Btn_CLcdOUSetDefaultValues").PerformClick();     // set time
                Field<Button>(ou, "Btn_StartStopCyclicRequests").PerformClick();    // set date
                DateTime after = DateTime.Now;
                Field<Button>(ou, "Btn_ReadTypePlateAll").PerformClick();
                Label date = Field<Label>(ou, "Label_DateCheckResponse"), time = Field<Label>(ou, "Label_TimeCheckResponse");
                // The check time arrives as an integer, so the wait lasts until the label parses.
                Assert.True(TestEnvironment.RunUntil(() => int.TryParse(time.Text, out int t), TestEnvironment.Patience));
                // Either day is accepted in case midnight passes between the two clock readings.
                Assert.Contains(date.Text, new[] { before.ToString("yyyyMMdd"), after.ToString("yyyyMMdd") });
                // The time has no leading zero as an integer, so it is padded to six digits. For
                // example 93005 becomes "093005", which is 09:30:05, and is then added to today's
                // date.
                DateTime set = before.Date.Add(TimeSpan.ParseExact(int.Parse(time.Text).ToString("000000"), "hhmmss", null));
                // The lower bound allows one second early, as the returned time carries whole
                // seconds only.
                Assert.InRange(set, before.AddSeconds(-1), after);
                ou.Close();
                Assert.Empty(ui.Messages);
                main.Close();
            }
        }

        [Fact]
        public void RecorderReadoutWritesTheRecordedSamplesToCsv()
        {
            Start();
            string dir = Path.Combine(Path.GetTempPath(), "pd32rec");
            // The directory is emptied so that Single below finds only the file this readout
            // wrote.
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            Settings.ScopeCsvPath = dir;
            using (StandIn dev = Device())
            using (Form_Main main = new Form_Main(new string[0]))
            {
                main.Show();
                Form_DevicePanel_PD32 panel = OpenPanel(main, dev.Port);
                bool clicked = false;
                // The recorder opens modally, so this callback clicks its only button once, then
                // closes the form when the button is enabled again after the readout.
                ui.OnTick.Add(() =>
                {
                    Form_SonixsRecorder rec = Application.OpenForms.OfType<Form_SonixsRecorder>().SingleOrDefault();
                    if ((rec == null) || !rec.Visible)
                        return;
                    Button read = rec.Controls.OfType<Button>().Single();
                    if (!clicked)
                    {
                        clicked = true;
                        read.PerformClick();
                    }
                    else if (read.Enabled)
                        rec.Close();
                });
                ((Button)HeaderButton(panel, FCT_MODE.RECORDER)).PerformClick();
                // The recorder click has returned, so its form is closed and the callback can go.
                ui.OnTick.Clear();
                main.Close();
            }
            string[] lines = File.ReadAllLines(Directory.GetFiles(dir, "Recorder_Data_*").Single());
            // Three header lines come before the 50 sample rows.
            Assert.Equal(3 + 50, lines.Length);
            // The values are the last two fields ("integer,fraction"); the time before them is
            // written with the same character as the field separator.
            string[] header = lines[0].Split(new[] { Localization.StringTable.StringSlot133() }, StringSplitOptions.None);
            Assert.Equal(new[] { "Ramp", "Sine" }, header.Skip(header.Length - 2));
            for (int i = 0; i < 50; i++)
            {
                string[] fields = lines[3 + i].Split(new[] { Localization.StringTable.StringSlot133() }, StringSplitOptions.None);
                string[] row = fields.Skip(fields.Length - 2).ToArray();
                // For row 5 this gives sin(2π/5) = 0.9511, so 951 / 100 = 9.51.
                double sine = Math.Round(1000 * Math.Sin(2 * Math.PI * i / 25)) / 100;
                // The ramp rises by 10 per sample, and the value is written with a comma and a
                // zero fraction, for example "40,0" for row 4.
                Assert.Equal((i * 10) + ",0", row[0]);
                // A comma decimal is turned into a point so the invariant parse works, and the
                // value is compared to two decimals.
                Assert.Equal(sine, double.Parse(row[1].Replace(',', '.'), System.Globalization.CultureInfo.InvariantCulture), 2);
            }
        }
    
        [Fact]
        public void ExportedFileIsImportedBackAndAnotherDevicesFileIsRefused()
        {
            Start();
            string dir = Path.Combine(Path.GetTempPath(), "pd32par");
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            // Export and import use the same path, which ui answers to the save dialog.
            string file = Path.Combine(dir, "device.StringSlot209");
            using (StandIn dev = Device())
            using (Form_Main main = new Form_Main(new string[0]))
            {
                main.Show();
                Form_DevicePanel_PD32 panel = OpenPanel(main, dev.Port);
                ui.AnswerFileDialog(file);
                ((Button)HeaderButton(panel, FCT_MODE.PARAMETER_EXPORT)).PerformClick();
                // The exported file must hold the Speed row with the device's starting value.
                Assert.Contains(File.ReadAllLines(file), l => l == "1\t0\t1500");

                // Both values are changed first, so the import has to restore them.
                WriteValue(panel, "Speed", "1700");
                WriteValue(panel, "Gain", "3.5");
                // On failure the assertion message shows the text of any message boxes.
                Assert.True(Import(panel, file), string.Join(" / ", ui.Messages));
                // The panel is read again from the header, so the checks below look at the form
                // the header holds after the import.
                panel = (Form_DevicePanel_PD32)Field<Form_DevicePanel_Header>(panel, "hooper").fctForm;
                Assert.True(TestEnvironment.RunUntil(() => (Field<object>(panel, "pd32State").ToString() == "CyclicLoop") && (ValueBox(panel, "Speed").Text == "1500"), TestEnvironment.Patience));
                Assert.Equal("2.5", ValueBox(panel, "Gain").Text);

                string other = Path.Combine(dir, "other.StringSlot209");
                // The copy differs only in the line that names SP00055, so its refusal is caused
                // by that line alone.
                File.WriteAllLines(other, File.ReadAllLines(file).Select(l => (l == "SP00055") ? "OperatingSxC" : l));
                // Earlier messages are dropped so that the check below only sees what this import
                // showed.
                ui.Messages.Clear();
                Assert.False(Import(panel, other));
                Assert.Contains(ui.Messages, m => m.Contains("StringSlot1428"));
                main.Close();
            }
        }
    
        [Fact]
        public void EditorChangesAndSavesAPD32File()
        {
            Start();
            string file = WriteParameterFile("pd32edit", 1500), saved = Path.Combine(Path.GetDirectoryName(file), "pd32saved.StringSlot209");
            // Deleting the target first means the check below reads the file this save wrote, not
            // one left from an earlier run.
            File.Delete(saved);
            using (Form_ParameterSetEdit edit = new Form_ParameterSetEdit(file))
            {
                edit.Show();
                Array rows = null;
                // The editor fills its rows while it is shown, so the private rows array is polled
                // until it is set.
                Assert.True(TestEnvironment.RunUntil(() => (rows = Field<Array>(edit, "rows")) != null, TestEnvironment.Patience));
                object speed = rows.Cast<object>().Single(r => Field<Parameter>(r, "edited").parData.Name == "Speed");
                TextBox box = (TextBox)Field<Control>(speed, "valueControl");
                Assert.Equal("1500", box.Text);
                box.Text = "1800";
                // As in the device panel, the new value is taken only when the editor's own Enter
                // handler runs.
                Call(edit, "OnTextBoxKeyDown", box, new KeyEventArgs(Keys.Enter));
                ui.AnswerFileDialog(saved);
                Field<Button>(edit, "btnSave").PerformClick();
            }
            // Disposing the editor does not remove the saved file, so it can be read after the
            // using block.
            Assert.Contains("1\t0\t1800", File.ReadAllLines(saved));
            Assert.Empty(ui.Messages);
        }

        [Fact]
        public void CompareShowsTheDifferenceOfTwoPD32Files()
        {
            Start();
            // The two files differ only in the Speed value, 1500 against 1800, so each file's
            // checksum line differs as well.
            string left = WriteParameterFile("pd32left", 1500), right = WriteParameterFile("pd32right", 1800);
            using (Form_ParameterCompare compare = new Form_ParameterCompare(left, right))
            {
                compare.Show();
                // The result list: Mono's check list box keeps only one of the view options'
                // equal items checked, so the grid shows the differences only after a user ticks them.
                SortedList<int, ParameterCompareData> result = null;
                // The compare list fills while the form is shown, so the wait lasts until it has
                // entries.
                Assert.True(TestEnvironment.RunUntil(() => (result = Field<SortedList<int, ParameterCompareData>>(compare, "compareList")).Count > 0, TestEnvironment.Patience));
                ParameterCompareData speed = result.Values.Single(r => r.parData[0].name == "Speed");
                Assert.Equal(ParImpCompare.DIFF_VALUE, speed.parImpCompState);
                // parData holds one entry per file, left first.
                Assert.Equal(new[] { "1500", "1800" }, speed.parData.Select(d => d.value));
                // Gain holds the same value in both files, so it compares as OK.
                Assert.Equal(ParImpCompare.OK, result.Values.Single(r => r.parData[0].name == "Gain").parImpCompState);
            }
            Assert.Empty(ui.Messages);
        }
    }
}
