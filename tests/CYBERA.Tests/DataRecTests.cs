using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.DataVisualization.Charting;
using CYBERA;
using Localization;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// The scope (Form_DataRec) opened from the TALMERO panel against stubs/devices/talmero.py on
    /// /dev/ttyUSB73-78. The stand-in's parameter idx records 10*idx * sin(pi*idx*t): Frequency
    /// (idx 1, U32, lifted by 10), Offset (idx 2, I32, rounded) and Gain (idx 3, F32), t being a
    /// sample's time word (ms since the start). A poll still in flight at a stop may add samples
    /// after a gap, so values are checked at the samples' times, not their indices.
    /// </summary>
    public class DataRecTests : IDisposable
    {
        private readonly SavedSettings settings = new SavedSettings();
        // Message boxes are closed as they open; their captions are kept.
        private readonly UiDriver ui = new UiDriver(100, UiDriver.Caption);

        public DataRecTests()
        {
            // The pointer is kept off the windows: the TALMERO panel's parameter tooltips have zero
            // delays, which Mono's ToolTip timer refuses with an exception in its tick.
            Cursor.Position = Point.Empty;
        }

        public void Dispose()
        {
            ui.Dispose();
            foreach (Form f in Application.OpenForms.Cast<Form>().Reverse().ToList())
                f.Close();
            ComManager.Instance.CloseAllPorts();
            settings.Dispose();
        }

        // ---- the jobs ----

        [Fact]
        public void TheScopeFromTheScannedPanelDrawsTheStandInsChannelsAndRedrawsOnANewScale()
        {
            using (StandIn s = Serial(73))
            {
                // The scan reads the device info, whose state carries the recorder bit (0x08)
                // that gives the panel its SCOPE button.
                settings.ScanOnly(PROTOCOL.TALMERO, 1, 1);
                DeviceData found = null;
                using (Form_Main main = new Form_Main(new string[0]))
                {
                    main.Show();
                    Assert.True(TestEnvironment.RunUntil(() => (found = Find<Button>(main).Select(b => b.Tag as DeviceData).FirstOrDefault(dd => dd?.comPort == s.Port)) != null, TestEnvironment.Patience));
                    main.Close();
                }
                Form_DataRec rec = OpenScope(s.Port, found.state);

                Record(rec, DATA_REC_MODE.AUTO, 0, 12, "Gain", "Offset");    // 1 ms, 10 ms per division: 101 samples
                Chart chart = Find<Chart>(rec).Single();
                Assert.True(TestEnvironment.RunUntil(() => Ys(chart.Series[0]).Count == 101, TestEnvironment.Patience));
                Click(rec, StringTable.StringSlot1060());                    // stop
                AwaitStopped(rec);
                int start = PageStart(rec);
                uint[] time = Samples(rec).Select(r => r.time).ToArray();
                Assert.Equal(Enumerable.Range(start, 101).Select(i => 20000 * Gain(time[i])), Ys(chart.Series[0]), new Near());
                Assert.Equal(Enumerable.Range(start, 101).Select(i => 20000 * Math.Round(20 * Math.Sin(2 * Math.PI * time[i] / 1000))), Ys(chart.Series[1]), new Near());

                // Channel 1 at 5 per division, then 5 ms per division: the last 51 samples.
                Find<VScrollBar>(rec, "VScroll_VertDiv_0").Value = 11;
                Assert.True(TestEnvironment.RunUntil(() => Math.Abs(Ys(chart.Series[0])[20] - 40000 * Gain(time[start + 20])) < 1, TestEnvironment.Patience));
                Assert.Equal(Enumerable.Range(start, 101).Select(i => 40000 * Gain(time[i])), Ys(chart.Series[0]), new Near());
                Find<HScrollBar>(rec, StringTable.StringSlot948()).Value = 13;
                Assert.True(TestEnvironment.RunUntil(() => Ys(chart.Series[0]).Count == 51, TestEnvironment.Patience));
                Assert.Equal(start + 50, PageStart(rec));
                Assert.Equal(Enumerable.Range(start + 50, 51).Select(i => 40000 * Gain(time[i])), Ys(chart.Series[0]), new Near());

                // A mode button clears the samples, and with them what Track could browse.
                Assert.True(Field<CheckBox>(rec, "chkTrack").Enabled);
                Click(rec, StringTable.StringSlot1058());
                Assert.Empty(Samples(rec));
                Assert.False(Field<CheckBox>(rec, "chkTrack").Enabled);
                Assert.Empty(ui.Messages);
            }
        }

        [Fact]
        public void ATriggerWaitsForTheLevelAndThenShowsTheWindowAroundIt()
        {
            using (StandIn s = Serial(74))
            {
                Form_DataRec rec = OpenScope(s.Port);
                Find<ComboBox>(rec, StringTable.StringSlot1019()).SelectedIndex = ParameterIndex(rec, "Frequency");
                Find<TextBox>(rec, StringTable.StringSlot1023()).Text = "15";
                Find<ComboBox>(rec, StringTable.StringSlot1017()).SelectedIndex = 0;     // rising
                // 10 ms, 100 ms per division: 50 samples before the trigger and 51 from it on.
                // Frequency = 10 + 10 sin(pi t) rises through 15 at 0.17 s, before 50 samples are
                // kept, and next at 2.17 s.
                Record(rec, DATA_REC_MODE.NORMAL, 3, 9, "Frequency");
                Chart chart = Find<Chart>(rec).Single();

                Assert.True(TestEnvironment.RunUntil(() => Find<Button>(rec, StringTable.StringSlot1060()).Text == StringTable.StringSlot997(), TestEnvironment.Patience));   // armed
                Assert.DoesNotContain(Ys(chart.Series[0]), y => !double.IsNaN(y));
                Assert.True(TestEnvironment.RunUntil(() => Ys(chart.Series[0]).Count == 101, TestEnvironment.Patience));
                List<double> trace = Ys(chart.Series[0]);
                Assert.True(trace[49] < 20000 * 15, trace[49].ToString());
                Assert.True(trace[50] >= 20000 * 15, trace[50].ToString());
                List<RecDataSample> window = Samples(rec).Skip(PageStart(rec)).Take(101).ToList();
                Assert.Equal(window.Select(r => 20000 * Math.Round(10 + 10 * Math.Sin(Math.PI * r.time / 1000))), trace, new Near());
                Assert.Equal(Enumerable.Range(0, 101).Select(i => i >= 50), window.Select(r => r.trigger));
                Assert.Empty(ui.Messages);
            }
        }

        [Fact]
        public void SavingWritesThePngOfTheChartAndTheCsvOfTheSamplesIntoTheDesktopFolderItCreates()
        {
            string desktop = Path.Combine(Path.GetTempPath(), "datarec-" + Guid.NewGuid().ToString("N"), "Desktop");
            string saved = Environment.GetEnvironmentVariable("XDG_DESKTOP_DIR");
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", desktop);
            Settings.ScopePngPath = "";
            Settings.ScopeCsvPath = "";
            try
            {
                using (StandIn s = Serial(75))
                {
                    Form_DataRec rec = OpenScope(s.Port);
                    Record(rec, DATA_REC_MODE.AUTO, 0, 12, "Gain", "Offset");
                    Chart chart = Find<Chart>(rec).Single();
                    Assert.True(TestEnvironment.RunUntil(() => Ys(chart.Series[0]).Count == 101 && Samples(rec).Count >= 2000, TestEnvironment.Patience));
                    // The CSV is saved while the samples keep arriving.
                    int recorded = Samples(rec).Count;
                    Click(rec, StringTable.StringSlot1047());
                    Click(rec, StringTable.StringSlot1060());
                    AwaitStopped(rec);

                    Click(rec, StringTable.StringSlot1046());
                    string png = Directory.GetFiles(desktop, "*" + StringTable.StringSlot971()).Single();
                    using (Bitmap image = new Bitmap(png))
                    {
                        Assert.Equal(chart.Size, image.Size);
                        Assert.Contains(Color.Yellow.ToArgb(), Enumerable.Range(0, image.Width * image.Height).Select(i => image.GetPixel(i % image.Width, i / image.Width).ToArgb()));
                    }

                    string[] lines = File.ReadAllLines(Directory.GetFiles(desktop, "*" + StringTable.StringSlot977()).Single());
                    string[][] samples = lines.Skip(4).Select(l => l.Split(';')).ToArray();
                    Assert.InRange(samples.Length, recorded, Samples(rec).Count);
                    Assert.Equal(Samples(rec).GetRange(0, samples.Length).Select(r => r.time.ToString()), samples.Select(f => f[0]));
                    foreach (string[] f in samples)
                    {
                        uint t = uint.Parse(f[0]);
                        Assert.InRange(double.Parse(f[3], CultureInfo.InvariantCulture) - Gain(t), -0.0051, 0.0051);      // 2 decimals
                        Assert.Equal(Math.Round(20 * Math.Sin(2 * Math.PI * t / 1000)), double.Parse(f[4], CultureInfo.InvariantCulture));
                    }

                    // A second CSV of the same samples, a second later (a new file name), has the
                    // same rows: writing leaves the samples' modes as recorded.
                    DateTime first = DateTime.Now;
                    TestEnvironment.RunUntil(() => DateTime.Now.Second != first.Second, TestEnvironment.Patience);
                    Click(rec, StringTable.StringSlot1047());
                    string second = Directory.GetFiles(desktop, "*" + StringTable.StringSlot977()).OrderBy(n => n).Last();
                    Assert.Equal(lines.Skip(4), File.ReadAllLines(second).Skip(4).Take(samples.Length));
                }
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", saved);
                Directory.Delete(Path.GetDirectoryName(desktop), true);
            }
        }

        // ---- the rules they rest on ----

        [Fact]
        public void StartRightAfterOpeningRecordsInTheModeTheFormShows()
        {
            using (StandIn s = Serial(78))
            {
                Form_DataRec rec = OpenScope(s.Port);
                Assert.Equal(SystemColors.ActiveCaption, Find<Button>(rec, StringTable.StringSlot1061()).BackColor);     // AUTO
                Find<CheckBox>(rec, "chkBox_CH0").Checked = true;
                Find<ComboBox>(rec, "comboBox_CH0").SelectedIndex = ParameterIndex(rec, "Gain");
                Click(rec, StringTable.StringSlot1060());
                Assert.True(TestEnvironment.RunUntil(() => Samples(rec).Count > 0, TestEnvironment.Patience));
                Assert.Empty(ui.Messages);
            }
        }

        [Fact]
        public void AReopenedScopeHasTheSettingsTheClosedOneStored()
        {
            using (StandIn s = Serial(76))
            {
                Form_DataRec rec = OpenScope(s.Port);
                Find<CheckBox>(rec, "chkBox_CH1").Checked = true;
                Find<ComboBox>(rec, "comboBox_CH1").SelectedIndex = ParameterIndex(rec, "Offset");
                Find<VScrollBar>(rec, "VScroll_VertDiv_1").Value = 5;
                Find<VScrollBar>(rec, "VScroll_VertOfs_1").Value = -2;
                Find<ComboBox>(rec, StringTable.StringSlot1016()).SelectedIndex = 1;
                Find<HScrollBar>(rec, StringTable.StringSlot948()).Value = 10;
                Find<ComboBox>(rec, StringTable.StringSlot1019()).SelectedIndex = ParameterIndex(rec, "Gain");
                Find<TextBox>(rec, StringTable.StringSlot1023()).Text = "12.5";
                Click(rec, StringTable.StringSlot1065());     // SINGLE
                rec.Close();
                Assert.True(TestEnvironment.RunUntil(() => !Application.OpenForms.OfType<Form_DataRec>().Any(), TestEnvironment.Patience));

                rec = ClickScope(Application.OpenForms.OfType<Form_DevicePanel_Header>().Single());
                Assert.True(Find<CheckBox>(rec, "chkBox_CH1").Checked);
                Assert.False(Find<CheckBox>(rec, "chkBox_CH0").Checked);
                Assert.Equal(ParameterIndex(rec, "Offset"), Find<ComboBox>(rec, "comboBox_CH1").SelectedIndex);
                Assert.Equal(5, Find<VScrollBar>(rec, "VScroll_VertDiv_1").Value);
                Assert.Equal(-2, Find<VScrollBar>(rec, "VScroll_VertOfs_1").Value);
                Assert.Equal(1, Find<ComboBox>(rec, StringTable.StringSlot1016()).SelectedIndex);
                Assert.Equal(10, Find<HScrollBar>(rec, StringTable.StringSlot948()).Value);
                Assert.Equal(ParameterIndex(rec, "Gain"), Find<ComboBox>(rec, StringTable.StringSlot1019()).SelectedIndex);
                Assert.Equal("12.500", Find<TextBox>(rec, StringTable.StringSlot1023()).Text);
                Assert.Equal(SystemColors.ActiveCaption, Find<Button>(rec, StringTable.StringSlot1065()).BackColor);
            }
        }

        [Fact]
        public void AConfigReplyShorterThanThreeBytesLeavesTheBufferSize()
        {
            using (StandIn s = Serial(77))
            {
                Form_DataRec rec = OpenScope(s.Port);
                ProgressBar buffer = Find<ProgressBar>(rec, StringTable.StringSlot1089());
                Assert.True(TestEnvironment.RunUntil(() => buffer.Maximum == 2000, TestEnvironment.Patience));
                MsgData reply = new MsgData { protocolType = PROTOCOL.TALMERO };
                reply.talmero.ftype = TalmeroProtocol.FTYPE.FTYPE_REC_CFG;
                reply.talmero.src = 1;
                reply.talmero.payloadLength = 2;
                rec.ScopeComRxHandler(s.Port, reply);
                Assert.True(TestEnvironment.RunUntil(() => Field<Queue<MsgData>>(rec, "tsRxMsgQ").Count == 0, TestEnvironment.Patience));
                Assert.Equal(2000, buffer.Maximum);
            }
        }

        // ---- helpers ----

        private static StandIn Serial(int tty)
        {
            return StandIn.Serial("talmero.py", tty, "--adr 1 --name Scopey");
        }

        /// <summary>
        /// The panel of the stand-in at address 1, with the device state the scan found (by default
        /// the recorder bit its device info carries).
        /// </summary>
        private static Form_DataRec OpenScope(string port, int state = 0x08)
        {
            DeviceData dd = new DeviceData { comPort = port, adr = 1, name = "Scopey", protocolType = PROTOCOL.TALMERO, paramAvailable = true, tabId = 1, state = state };
            Form_DevicePanel_Header header = new Form_DevicePanel_Header(new Form_Main(new string[0]), dd);
            header.Show();
            return ClickScope(header);
        }

        /// <summary>
        /// The panel's SCOPE button, once it has read the parameters, and the scope it opens.
        /// </summary>
        internal static Form_DataRec ClickScope(Control panel)
        {
            Button scope = null;
            Assert.True(TestEnvironment.RunUntil(() => (scope = Find<Button>(panel).FirstOrDefault(b => (b.Tag is FCT_MODE m) && (m == FCT_MODE.SCOPE))) != null, TestEnvironment.Patience));
            scope.PerformClick();
            Form_DataRec rec = null;
            Assert.True(TestEnvironment.RunUntil(() => ((rec = Application.OpenForms.OfType<Form_DataRec>().FirstOrDefault()) != null) && (Find<ComboBox>(rec, "comboBox_CH0").Items.Count > 0), TestEnvironment.Patience));
            return rec;
        }

        /// <summary>
        /// Channels 1.. record the parameters; sample rate and time base are list and bar
        /// positions; then the mode button and start.
        /// </summary>
        private static void Record(Form_DataRec rec, DATA_REC_MODE mode, int sampleRate, int timeBase, params string[] parameters)
        {
            for (int ch = 0; ch < parameters.Length; ch++)
            {
                Find<CheckBox>(rec, "chkBox_CH" + ch).Checked = true;
                Find<ComboBox>(rec, "comboBox_CH" + ch).SelectedIndex = ParameterIndex(rec, parameters[ch]);
            }
            Find<ComboBox>(rec, StringTable.StringSlot1016()).SelectedIndex = sampleRate;
            Find<HScrollBar>(rec, StringTable.StringSlot948()).Value = timeBase;
            Click(rec, (mode == DATA_REC_MODE.AUTO) ? StringTable.StringSlot1061() : StringTable.StringSlot1058());
            Click(rec, StringTable.StringSlot1060());
        }

        /// <summary>
        /// After Stop: the stop is sent and answered, then an idle ping is sent (its stopwatch
        /// restarts) and answered, so a sample reply still on its way has come before; and the
        /// last samples are drawn. Nothing changes any more.
        /// </summary>
        private static void AwaitStopped(Form_DataRec rec)
        {
            SharedData sv = Field<SharedData>(rec, "sv");
            Stopwatch ping = Field<Stopwatch>(rec, "swComTime");
            Assert.True(TestEnvironment.RunUntil(() => !sv.waitSendRecCfg && !sv.dataRecRun && (sv.waitFtypeResponse != 64) && (sv.waitFtypeResponse != 65), TestEnvironment.Patience));
            long last = ping.ElapsedMilliseconds;
            bool restarted = false;
            Assert.True(TestEnvironment.RunUntil(() => { long now = ping.ElapsedMilliseconds; restarted |= now < last; last = now; return restarted; }, TestEnvironment.Patience));
            Assert.True(TestEnvironment.RunUntil(() => (sv.waitFtypeResponse == 255) && (Field<int>(rec, "chartUpdate") == 0), TestEnvironment.Patience));
        }

        private static double Gain(uint ms)
        {
            return (float)(30 * Math.Sin(3 * Math.PI * ms / 1000));
        }

        internal static int ParameterIndex(Form_DataRec rec, string name)
        {
            return Find<ComboBox>(rec, "comboBox_CH0").Items.Cast<ChParam>().ToList().FindIndex(p => p.parName == name);
        }

        /// <summary>
        /// The first sample index of the page shown, from the page label "start..end".
        /// </summary>
        private static int PageStart(Form_DataRec rec)
        {
            return int.Parse(Find<Label>(rec, StringTable.StringSlot1034()).Text.Split(new[] { StringTable.StringSlot1003() }, StringSplitOptions.None)[0]);
        }

        private static List<RecDataSample> Samples(Form_DataRec rec)
        {
            return Field<List<RecDataSample>>(rec, "dataList");
        }

        private static List<double> Ys(Series series)
        {
            return new List<double>(Field<List<double>>(series.Points, "yValues"));
        }

        private static void Click(Form_DataRec rec, string name)
        {
            Find<Button>(rec, name).PerformClick();
        }

        /// <summary>
        /// Chart values within one unit (a float sample scaled to the axis range).
        /// </summary>
        private class Near : IEqualityComparer<double>
        {
            public bool Equals(double x, double y) => Math.Abs(x - y) < 1;
            public int GetHashCode(double d) => 0;
        }
    }
}
