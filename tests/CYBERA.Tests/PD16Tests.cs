using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using App;
using CYBERA;
using Localization;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// PD16 devices: the stand-in stubs/devices/pd16.py (bus address 2, device id 129, firmware id 7)
    /// on /dev/ttyUSB20..29, found by the main window's scan and shown in the PD16 panel.
    /// </summary>
    public class PD16Tests : IDisposable
    {
        /// <summary>
        /// The device name the tests expect on the device button, in .par files and in settings
        /// keys.
        /// </summary>
        private const string AkfName = "PD16 Stand-in";
        private const byte Adr = 2;
        /// <summary>
        /// A per-test folder for .par and .akf files; Dispose deletes it with its contents.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pd16tests-" + Guid.NewGuid().ToString("N"));
        private readonly SavedSettings settings = new SavedSettings();
        // Message boxes are closed as they open; their caption and texts are kept.
        private readonly UiDriver ui = new UiDriver(50, UiDriver.CaptionAndFields);

        /// <summary>
        /// Field initializers run first, so the SavedSettings exists before ScanOnly limits the
        /// scan to PD16 up to Adr.
        /// </summary>
        public PD16Tests()
        {
            Directory.CreateDirectory(dir);
            Settings.UserLevel = UserLevel2.UL_P;
            settings.ScanOnly(PROTOCOL.PD16, 1, Adr);
        }

        public void Dispose()
        {
            ui.Dispose();
            // The forms are copied with ToList because closing a form removes it from
            // Application.OpenForms while it is being enumerated.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Close();
            ComManager.Instance.CloseAllPorts();
            settings.Dispose();
            Directory.Delete(dir, true);
        }

        // ---- the jobs ----

        [Fact]
        public void ScanListsTheDeviceWithItsAkfNameAndThePanelShowsItsValues()
        {
            using (StandIn device = StandIn.Serial("pd16.py", 20, "2"))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                Form panel = OpenPanel(main, device.Port);
                Assert.Equal(AkfName, DeviceButton(main, device.Port).Text);
                // The akf number is device id × 1000000 + firmware id × 100: 129 × 1000000 + 7 ×
                // 100 = 129000700, the same number given to AkfReader in other tests.
                Assert.Equal(129u * 1000000 + 7 * 100, Devices.Instance.GetDeviceInfo(device.Port, Adr).akf);
                Assert.Equal("1500", ValueBox(panel, 10).Text);
                Assert.Equal("25", ValueBox(panel, 11).Text);
                // 70000 does not fit in 16 bits, so address 20 carries a 32-bit value.
                Assert.Equal("70000", ValueBox(panel, 20).Text);
                main.Close();
            }
        }

        [Fact]
        public void AValueWrittenInThePanelIsReadBackFromTheDevice()
        {
            using (StandIn device = StandIn.Serial("pd16.py", 21, "2"))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                Form panel = OpenPanel(main, device.Port);
                EnterValue(panel, 10, "2000");
                EnterValue(panel, 20, "123456");
                // Closing and reopening the panel makes the boxes show values read from the device
                // again, not the text that was typed.
                panel = Reopen(main, device.Port);
                Assert.Equal("2000", ValueBox(panel, 10).Text);
                Assert.Equal("123456", ValueBox(panel, 20).Text);
                main.Close();
            }
        }

        [Fact]
        public void AnExportedFileImportedAgainRestoresItsValuesInTheDevice()
        {
            using (StandIn device = StandIn.Serial("pd16.py", 22, "2"))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                Form panel = OpenPanel(main, device.Port);
                // The export is taken before the edits, so the file holds 1500 and 70000.
                string file = Export(panel, "a");
                EnterValue(panel, 10, "2000");
                EnterValue(panel, 20, "123456");

                // The import must report two values written.
                Import(panel, device.Port, file, 2);
                // The result of the wait is not asserted; the two asserts below report a failure
                // with the actual box texts.
                TestEnvironment.RunUntil(() => (State(panel) == "CyclicPolling") && (ValueBox(panel, 10).Text == "1500"), TestEnvironment.Patience);
                Assert.Equal("1500", ValueBox(panel, 10).Text);
                Assert.Equal("70000", ValueBox(panel, 20).Text);
                main.Close();
            }
        }

        [Fact]
        public void TheScopeOfThePanelRecordsTheUnsignedSpeed()
        {
            using (StandIn device = StandIn.Serial("pd16.py", 23, "2"))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                OpenPanel(main, device.Port);
                Form_DataRec rec = DataRecTests.ClickScope(main);
                Find<ComboBox>(rec, "comboBox_CH0").SelectedIndex = DataRecTests.ParameterIndex(rec, "Speed");
                Find<CheckBox>(rec, "chkBox_CH0").Checked = true;
                Find<Button>(rec, StringTable.StringSlot1060()).PerformClick();
                // Fetched once. The waits below, also after the restart, count samples in this
                // same list object.
                List<RecDataSample> samples = Field<List<RecDataSample>>(rec, "dataList");
                // The wait also ends on any message box, so an error stops it at once and
                // Assert.Empty then fails with the message text.
                Assert.True(TestEnvironment.RunUntil(() => (samples.Count >= 5) || (ui.Messages.Count > 0), TestEnvironment.Patience));
                Assert.Empty(ui.Messages);
                Assert.Equal(1500, samples[4].channels[0]);

                // Started again with Speed also in the second channel: it is recorded there.
                Find<Button>(rec, StringTable.StringSlot1060()).PerformClick();
                Find<CheckBox>(rec, "chkBox_CH1").Checked = true;
                Find<ComboBox>(rec, "comboBox_CH1").SelectedIndex = DataRecTests.ParameterIndex(rec, "Speed");
                Find<Button>(rec, StringTable.StringSlot1060()).PerformClick();
                Assert.True(TestEnvironment.RunUntil(() => (samples.Count >= 5) || (ui.Messages.Count > 0), TestEnvironment.Patience));
                Assert.Empty(ui.Messages);
                Assert.Equal(1500, samples[4].channels[1]);

                // The device is gone: the read that gets no reply stops the recording with an error.
                device.Dispose();
                Assert.True(TestEnvironment.RunUntil(() => ui.Messages.Any(m => m.Contains(StringTable.StringSlot983())), TestEnvironment.Patience));
                Assert.False(Field<SharedData>(rec, "sv").dataRecRun);
                main.Close();
            }
        }

        [Fact]
        public void TheScopesTriggerOnTheFallingSlopeStartsWhenTheValueFallsThroughTheLevel()
        {
            using (StandIn device = StandIn.Serial("pd16.py", 24, "2"))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                Form panel = OpenPanel(main, device.Port);
                Form_DataRec rec = DataRecTests.ClickScope(main);
                Find<CheckBox>(rec, "chkBox_CH0").Checked = true;
                Find<ComboBox>(rec, "comboBox_CH0").SelectedIndex = DataRecTests.ParameterIndex(rec, "Speed");
                // Speed is also chosen as the trigger source, with slope index 1 and level 1000.
                Find<ComboBox>(rec, StringTable.StringSlot1019()).SelectedIndex = DataRecTests.ParameterIndex(rec, "Speed");
                Find<ComboBox>(rec, StringTable.StringSlot1017()).SelectedIndex = 1;     // falling
                Find<TextBox>(rec, StringTable.StringSlot1023()).Text = "1000";
                Find<Button>(rec, StringTable.StringSlot1058()).PerformClick();         // NORMAL
                Find<Button>(rec, StringTable.StringSlot1060()).PerformClick();
                // The start button changing its text to StringSlot997 is taken as the sign that
                // the trigger is armed.
                Assert.True(TestEnvironment.RunUntil(() => Find<Button>(rec, StringTable.StringSlot1060()).Text == StringTable.StringSlot997(), TestEnvironment.Patience));   // armed
                List<RecDataSample> samples = Field<List<RecDataSample>>(rec, "dataList");
                // Speed is still 1500, above the 1000 level, so no sample may carry the trigger
                // yet.
                Assert.False(samples.Exists(r => r.trigger));

                // Writing 500 to parameter 10 must move the recorded speed from 1500 down through
                // 1000.
                EnterValue(panel, 10, "500");
                Assert.True(TestEnvironment.RunUntil(() => samples.Exists(r => r.trigger), TestEnvironment.Patience));
                Assert.Empty(ui.Messages);
                main.Close();
            }
        }

        [Fact]
        public void TheImportRefusesAFileOfAnotherDevice()
        {
            string file = Path.Combine(dir, "other" + StringTable.StringSlot207());
            string text = ParFile(AkfName, 129, 1, 129, 2, 7, 10, 1500);
            // ParFile writes the device id as a line of its own, so replacing "\n129\n" changes it
            // to 130, together with the name.
            File.WriteAllText(file, text.Replace(AkfName, "Other device").Replace("\n129\n", "\n130\n"));
            Device dev = Devices.Instance.GetDeviceInfo("/dev/ttyUSB29", Adr);
            dev.nameOrigin = AkfName;
            dev.protocolType = PROTOCOL.PD16;
            // The key joins port, address and name with the StringSlot133 separator, exactly as
            // Import builds it.
            string key = string.Join(StringTable.StringSlot133(), "/dev/ttyUSB29", Adr, AkfName);
            Settings.Bounds(WndType.Device, key, new System.Drawing.Rectangle(), FormWindowState.Normal);
            Settings.ParameterFile(key, file);
            // With the file remembered for this key, the form loads it as soon as it is shown,
            // which is what makes the message appear.
            Settings.ParameterImportRemember(key, true);
            Parameter[] none = new Parameter[0];
            using (Form_ParameterSetImport_PD16 form = new Form_ParameterSetImport_PD16(AkfName, new PD16Protocol(), "/dev/ttyUSB29", Adr, ref none, 0, new AkfReader(129000700u)))
            {
                form.Show();
                Assert.True(TestEnvironment.RunUntil(() => ui.Messages.Count > 0, TestEnvironment.Patience));
                Assert.Contains(StringTable.StringSlot1428(), ui.Messages[0]);
                // A refused file leaves the table empty and the Import button disabled.
                Assert.Equal(0, Field<DataTable>(form, "paramTable").Rows.Count);
                Assert.False(Field<Button>(form, "buttonImport").Enabled);
            }
        }

        [Fact]
        public void TheEditorOpensChangesAndSavesAParFile()
        {
            string file = Path.Combine(dir, "edit" + StringTable.StringSlot207());
            // The arguments after the name are address/digits pairs: 1:129, 2:7, 3:1, 10:1500,
            // 11:250, 20:70000, 30:1.
            File.WriteAllText(file, ParFile(AkfName, 129, 1, 129, 2, 7, 3, 1, 10, 1500, 11, 250, 20, 70000, 30, 1));
            Settings.UserLevel = UserLevel2.UL_D;
            using (Form_ParameterSetEdit editor = new Form_ParameterSetEdit(file))
            {
                editor.Show();
                // The editor builds its rows after Show, so the test waits until the private rows
                // array exists.
                Assert.True(TestEnvironment.RunUntil(() => Field<object>(editor, "rows") != null, TestEnvironment.Patience));
                Control box = EditorBox(editor, 20);
                Assert.Equal("70000", box.Text);
                box.Text = "80000";
                Call(editor, "OnTextBoxKeyDown", box, new KeyEventArgs(Keys.Enter));
                // After the Enter commit, btnInit must leave the file on disk with 80000 at
                // address 20 and the untouched 1500 at address 10.
                Field<Button>(editor, "btnInit").PerformClick();
            }
            ParameterFile2 saved = new ParameterFile2(file);
            Assert.True(saved.TryLoadCurrentFile(out string error), error);
            Assert.Equal(80000, saved.ParamValues[20].Digits);
            Assert.Equal(1500, saved.ParamValues[10].Digits);
        }

        [Fact]
        public void TheEncryptedFormOfAParFileHoldsItsValues()
        {
            string par = Path.Combine(dir, "plain" + StringTable.StringSlot207());
            string encrypted = Path.Combine(dir, "plain" + StringTable.Fo());
            File.WriteAllText(par, ParFile(AkfName, 129, 1, 129, 2, 7, 3, 1, 10, 1500, 11, 250, 20, 70000, 30, 1));
            GenParameterSet set = new GenParameterSet();
            string name = null;
            ParameterFile2 file = new ParameterFile2();
            Assert.Equal(DialogResult.OK, file.OpenParameterFile(ref name, ref set, par));
            // An empty string from SaveParameterFile means the encrypted file was written.
            Assert.Equal("", file.SaveParameterFile(encrypted, false, set, null, true));
            ParameterFile2 loaded = new ParameterFile2(encrypted);
            Assert.True(loaded.TryLoadCurrentFile(out string error), error);
            Assert.Equal(AkfName, loaded.DeviceName);
            Assert.Equal(70000, loaded.ParamValues[20].Digits);
            Assert.Equal(1, loaded.ParamValues[30].Digits);
        }

        [Fact]
        public void TheCompareShowsTheDifferencesOfTwoFiles()
        {
            string left = Path.Combine(dir, "left" + StringTable.StringSlot207());
            string right = Path.Combine(dir, "right" + StringTable.StringSlot207());
            File.WriteAllText(left, ParFile(AkfName, 129, 1, 129, 2, 7, 10, 1500, 20, 70000));
            File.WriteAllText(right, ParFile(AkfName, 129, 1, 129, 2, 7, 10, 1500, 20, 80000));
            using (Form_ParameterCompare compare = new Form_ParameterCompare(left, right))
            {
                compare.Show();
                SortedList<int, ParameterCompareData> list = Field<SortedList<int, ParameterCompareData>>(compare, "compareList");
                Assert.True(TestEnvironment.RunUntil(() => list.Count > 0, TestEnvironment.Patience));
                // Only address 20 differs between the files, so it alone is DIFF_VALUE while
                // address 10 is OK.
                ParameterCompareData position = list.Values.Single(c => c.parCompAddr == 20);
                Assert.Equal(ParImpCompare.DIFF_VALUE, position.parImpCompState);
                Assert.Equal(new[] { "70000", "80000" }, position.parData.Select(d => d.value).ToArray());
                Assert.Equal(ParImpCompare.OK, list.Values.Single(c => c.parCompAddr == 10).parImpCompState);
            }
        }

        [Fact]
        public void AkfInfoListsTheBuiltInDescription()
        {
            using (Form_AkfInfo form = new Form_AkfInfo())
            {
                ListBox list = Find<ListBox>(form).Single();
                // The built-in list must name 1290007.akf with device id 129 and end with the
                // device name.
                Assert.Contains(list.Items.Cast<string>(), l => l.Contains("1290007.akf") && l.Contains("129") && l.EndsWith(AkfName));
            }
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void A32BitValueGoesAsHighWordToTheAddressAndLowWordToTheNextOneAndTheRepliesKeepTheirMode()
        {
            List<byte[]> sent = new List<byte[]>();
            PD16Protocol pd16 = new PD16Protocol();
            // Frames are captured instead of written to a port. The finally block puts
            // ComManager's Write back, because the handler outlives this test.
            pd16.SetComWriteHandler((port, buf, len, timeout, prot) => sent.Add(buf.Take(len).ToArray()));
            try
            {
                // 0x00012345 splits into the high word 0x0001 and the low word 0x2345. The HI mode
                // sends the high word to address 20, the LO mode sends the low word to address 21,
                // and 16-bit mode sends the low word to its own address.
                pd16.SendWriteParaValue("p", 5, PD16Protocol.PD16.MODE_32BIT_HI, 20, 0x00012345);
                pd16.SendWriteParaValue("p", 5, PD16Protocol.PD16.MODE_32BIT_LO, 20, 0x00012345);
                pd16.SendWriteParaValue("p", 5, PD16Protocol.PD16.MODE_16BIT, 30, 0x00012345);
            }
            finally
            {
                pd16.SetComWriteHandler(ComManager.Instance.Write);
            }
            // Frame layout checked: 0x02, bus address, 'W', address high byte, address low byte,
            // value high byte, value low byte. Byte 7, the checksum, is left out.
            Assert.Equal(new byte[] { 0x02, 5, (byte)'W', 0, 20, 0x00, 0x01 }, sent[0].Take(7));
            Assert.Equal(new byte[] { 0x02, 5, (byte)'W', 0, 21, 0x23, 0x45 }, sent[1].Take(7));
            Assert.Equal(new byte[] { 0x02, 5, (byte)'W', 0, 30, 0x23, 0x45 }, sent[2].Take(7));

            // Each sent frame is turned into its ACK reply, all are joined into one byte stream,
            // and Decode splits them again.
            Queue<MsgData> rx = Decode(sent.Select(f => Reply(f, PD16Protocol.ACK)).SelectMany(f => f).ToArray());
            int[] results = new int[3];
            PD16Data[] data = new PD16Data[3];
            for (int i = 0; i < 3; i++)
                results[i] = pd16.ParsePD16Response("p", 5, out data[i], p => rx.Count > 0 ? rx.Dequeue() : null);
            Assert.Equal(new[] { 1, 1, 1 }, results);
            Assert.Equal(new[] { PD16Protocol.PD16.MODE_32BIT_HI, PD16Protocol.PD16.MODE_32BIT_LO, PD16Protocol.PD16.MODE_16BIT }, data.Select(d => d.mode).ToArray());
            Assert.Equal(new uint[] { 0x0001, 0x2345, 0x2345 }, data.Select(d => d.parValue).ToArray());
        }

        [Fact]
        public void RepliesWithAWrongChecksumAndForeignBytesAreSkippedAndANackIsMinusOne()
        {
            // A NACK reply to a read of address 99. Byte 5 is then flipped in a copy, so that copy
            // fails its checksum.
            byte[] nack = Reply(new byte[] { 0x02, 2, (byte)'R', 0, 99, 0, 0, 0 }, PD16Protocol.NACK);
            byte[] bad = (byte[])nack.Clone();
            bad[5] ^= 0x10;
            // The input holds three foreign bytes, the broken frame, the good NACK, and the first
            // 5 bytes of another NACK.
            byte[] input = new byte[] { 0x55, 0xE0, 0x01 }.Concat(bad).Concat(nack).Concat(nack.Take(5)).ToArray();
            MsgData msg = new MsgData();
            int consumed = 0;
            Assert.True(new PD16Protocol().RxDecode(input, ref msg, ref consumed, PROTOCOL.PD16_485));
            // The foreign bytes and the broken frame are skipped and the good frame is taken; the
            // truncated tail stays unconsumed.
            Assert.Equal(3 + 8 + 8, consumed);
            // The decoded message carries the protocol passed to RxDecode, here PD16_485.
            Assert.Equal(PROTOCOL.PD16_485, msg.protocolType);
            // A NACK parses to -1 while still giving the parameter address.
            Assert.Equal(-1, new PD16Protocol().ParsePD16Response("p", 2, out PD16Data data, p => msg));
            Assert.Equal(99, data.parAdr);
            msg = new MsgData();
            Assert.False(new PD16Protocol().RxDecode(input.Skip(consumed).ToArray(), ref msg, ref consumed, PROTOCOL.PD16));
            // A partial frame returns false and sets consumed to 0.
            Assert.Equal(0, consumed);
        }

        [Fact]
        public void TextRepliesAreCutAtTheLineEndWithTheirAddressAndABootloaderStateIsItsFirstField()
        {
            // The input is one 0x15 byte, a complete line "12:0 StringSlot444 ok\n", and a start
            // "7:AB" with no line end.
            byte[] input = Encoding.ASCII.GetBytes("\x15" + "12:0 StringSlot444 ok\n7:AB");
            MsgData msg = new MsgData();
            int consumed = 0;
            PD16Protocol pd16 = new PD16Protocol();
            Assert.True(pd16.RxDecode(input, ref msg, ref consumed, PROTOCOL.PD16));
            // Although PD16 is asked for, a text reply is marked PD16_ASCII, with the bus address
            // taken from the digits before ':'.
            Assert.Equal(PROTOCOL.PD16_ASCII, msg.protocolType);
            Assert.Equal(12, msg.pd16.busAdr);
            // Everything up to and including '\n' is consumed; only the 4 bytes "7:AB" remain.
            Assert.Equal(input.Length - 4, consumed);
            string text = null;
            // The bootloader state is the first field after the address ("0"), and the text is the
            // rest of the line.
            Assert.Equal(1, pd16.RecvBtlResponse("p", out byte state, ref text, p => msg));
            Assert.Equal(0, state);
            Assert.Equal("StringSlot444 ok", text);
            Assert.False(pd16.RxDecode(input.Skip(consumed).ToArray(), ref msg, ref consumed, PROTOCOL.PD16));
            Assert.Equal(0, consumed);
        }

        [Fact]
        public void TheDescriptionIsAlsoReadFromAnAkfFolder()
        {
            // The built-in file is copied as 1290009.akf, so AkfReader(129000900u) can find it
            // only through the folder added to the AKF paths.
            File.Copy(TestEnvironment.RepoPath("CYBERA/AKF/1290007.akf"), Path.Combine(dir, "1290009.akf"));
            // The AKF path list is a shared setting, so the finally block puts the saved list
            // back.
            List<string> saved = Settings.AkfPathList();
            Settings.AkfPathList(new List<string> { dir });
            try
            {
                AkfReader akf = new AkfReader(129000900u);
                Assert.True(akf.Open(0));
                Assert.Equal(AkfName, akf.DeviceName);
                // Address 20 must be described as a 32-bit parameter, matching the 70000 seen on
                // the panel.
                Assert.True(akf.GetProperties(20, AkfReader.AKF_FLAG.BIT32));
                Assert.Equal("Auto", akf.GetParameter(30).enumList[2]);
            }
            finally
            {
                Settings.AkfPathList(saved);
            }
        }

        // ---- helpers ----

        private Form OpenPanel(Form_Main main, string port)
        {
            // Reopen calls this with the main window already visible, so it is shown only once.
            if (!main.Visible)
                main.Show();
            // The scan adds the device button later, so the test waits for it before clicking.
            Assert.True(TestEnvironment.RunUntil(() => DeviceButton(main, port) != null, TestEnvironment.Patience));
            DeviceButton(main, port).PerformClick();
            Form panel = null;
            // The panel is searched by type alone. Its pstate reaching CyclicPolling is the point
            // where the tests read its boxes as device values.
            Assert.True(TestEnvironment.RunUntil(() => ((panel = Find<Form_DevicePanel_PD16>(main).FirstOrDefault()) != null) && (State(panel) == "CyclicPolling"), TestEnvironment.Patience));
            return panel;
        }

        private Form Reopen(Form_Main main, string port)
        {
            // The test waits until the old panel is gone, or OpenPanel could return the closed
            // panel again.
            MenuItem(main, "CloseTab").PerformClick();
            Assert.True(TestEnvironment.RunUntil(() => !Find<Form_DevicePanel_PD16>(main).Any(), TestEnvironment.Patience));
            return OpenPanel(main, port);
        }

        /// <summary>
        /// Types the value into the parameter's box and presses Return; waits for the device's echo.
        /// </summary>
        private static void EnterValue(Form panel, int parAdr, string value)
        {
            TextBox box = ValueBox(panel, parAdr);
            box.Text = value;
            Call(panel, "ctrlText_KeyDown", box, new KeyEventArgs(Keys.Return));
            // The write is taken as finished when the panel's txData address is back to 0. The box
            // must then still show the typed value as echoed.
            Assert.True(TestEnvironment.RunUntil(() => Field<PD16Data>(panel, "txData").parAdr == 0, TestEnvironment.Patience));
            Assert.Equal(value, box.Text);
        }

        private string Export(Form panel, string name)
        {
            string file = Path.Combine(dir, name + StringTable.StringSlot207());
            Parameter[] param = Field<Parameter[]>(panel, "param");
            // Builds the export form from the panel's private fields and calls SaveAPF directly,
            // without showing a dialog.
            new Form_ParameterSetExport_PD16(Field<string>(panel, "windowKey"), Field<string>(panel, "deviceName"), Field<PD16Protocol>(panel, "pd16Prot"),
                Field<string>(panel, "port"), Adr, ref param, Field<int>(panel, "paramCnt"), Field<AkfReader>(panel, "akfFile")).SaveAPF(file);
            Assert.True(File.Exists(file));
            return file;
        }

        /// <summary>
        /// The panel's Import button with the file remembered for this device: start, wait for the
        /// result (written values written), close.
        /// </summary>
        private void Import(Form panel, string port, string file, int written)
        {
            string key = string.Join(StringTable.StringSlot133(), port, Adr, AkfName);
            // The file is remembered under the panel's key, so the import form loads it without a
            // file dialog.
            Settings.ParameterFile(key, file);
            Settings.ParameterImportRemember(key, true);
            // Cleared so that Single below sees only the import's result message.
            ui.Messages.Clear();
            bool started = false;
            // The clicks happen from the UiDriver's ticks while DataImportHandler runs below. The
            // first tick that sees Import enabled clicks it once. A later tick clicks Close once a
            // message box has appeared and Close is enabled.
            ui.OnTick.Add(() =>
            {
                Form_ParameterSetImport_PD16 form = Application.OpenForms.OfType<Form_ParameterSetImport_PD16>().FirstOrDefault();
                if (form == null)
                    return;
                Button import = Field<Button>(form, "buttonImport");
                if (!started && import.Enabled)
                {
                    started = true;
                    import.PerformClick();
                }
                else if (started && (ui.Messages.Count > 0) && Field<Button>(form, "buttonClose").Enabled)
                    Field<Button>(form, "buttonClose").PerformClick();
            });
            Call(panel, "DataImportHandler", null, EventArgs.Empty);
            // Removed so the callback does not run in later waits of the same test.
            ui.OnTick.Clear();
            Assert.True(started);
            // The single message must contain StringSlot1616 formatted with the expected count of
            // written values.
            Assert.Contains(string.Format(StringTable.StringSlot1616(), written), ui.Messages.Single());
        }

        /// <summary>
        /// A .par file as ParameterFile2 writes it: identifier, the address/digits list and its checksum.
        /// </summary>
        private static string ParFile(string name, int devId, params int[] adrDigits)
        {
            StringBuilder list = new StringBuilder();
            int sum = 0;
            // adrDigits must have an even length, as address/digits pairs; with an odd length the
            // last index is out of range.
            for (int i = 0; i < adrDigits.Length; i += 2)
            {
                list.Append(string.Format(StringTable.rQ(), adrDigits[i], adrDigits[i + 1]) + "\n");
                sum += adrDigits[i] + adrDigits[i + 1];
            }
            // The checksum field is the sum of all addresses and digits × 7 / 6 with integer
            // division. For pairs 1:129, 2:7, 10:1500, the sum is 1649, × 7 is 11543, and / 6
            // gives 1923.
            return string.Join("\n", StringTable.rq(), StringTable.StringSlot016(), StringTable.rK(), name, devId, 0, sum * 7 / 6, StringTable.StringSlot016(), StringTable.rk())
                + "\n" + list + string.Join("\n", StringTable.StringSlot016(), StringTable.rl(), StringTable.rR(), StringTable.StringSlot016()) + "\n";
        }

        private static Queue<MsgData> Decode(byte[] input)
        {
            Queue<MsgData> q = new Queue<MsgData>();
            MsgData msg = new MsgData();
            int consumed = 0;
            // Each match gets a fresh MsgData and the input is cut by consumed. Decoding stops at
            // the first false, so trailing bytes that do not decode are left out of the queue.
            while (new PD16Protocol().RxDecode(input, ref msg, ref consumed, PROTOCOL.PD16))
            {
                q.Enqueue(msg);
                msg = new MsgData();
                input = input.Skip(consumed).ToArray();
            }
            return q;
        }

        /// <summary>
        /// The device's reply to a request frame: the function replaced, the checksum made again.
        /// </summary>
        private static byte[] Reply(byte[] request, byte function)
        {
            // The request must be at least 8 bytes long. Only the function byte and the checksum
            // change.
            byte[] reply = (byte[])request.Clone();
            reply[2] = function;
            // The checksum makes bytes 1 to 7 sum to 0 modulo 256, with byte 0 left out. If bytes
            // 1 to 6 sum to 0x1F4, byte 7 is 0x0C.
            reply[7] = (byte)(0 - reply.Skip(1).Take(6).Sum(b => b));
            return reply;
        }

        private static string State(Form panel)
        {
            // Reads the panel's private pstate and compares it by its enum name.
            return Field<object>(panel, "pstate").ToString();
        }

        private static Button DeviceButton(Form_Main main, string port)
        {
            // Matched by DeviceData.comPort rather than by text, since the text is checked
            // separately against AkfName.
            return Find<Button>(main).FirstOrDefault(b => (b.Tag is DeviceData dd) && (dd.comPort == port));
        }

        private static TextBox ValueBox(Form panel, int parAdr)
        {
            Parameter[] param = Field<Parameter[]>(panel, "param");
            // Group headlines share the address space, so they are skipped. ParIdx of the matching
            // parameter indexes the panel's box array.
            Parameter p = param.First(x => (x != null) && (x.parData.DataType != DType.GroupHeadline) && (x.parData.ParAddr == parAdr));
            return Field<TextBox[]>(panel, "guiParText")[p.parData.ParIdx];
        }

        private static Control EditorBox(Form editor, int parAdr)
        {
            // Each editor row holds its original Parameter and its value control. The result is
            // null when no row has the address.
            foreach (object row in Field<Array>(editor, "rows"))
            {
                Parameter p = Field<Parameter>(row, "original");
                if ((p.parData.DataType != DType.GroupHeadline) && (p.parData.ParAddr == parAdr))
                    return Field<Control>(row, "valueControl");
            }
            return null;
        }
    }
}
