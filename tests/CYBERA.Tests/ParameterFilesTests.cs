/*
 * Tests the device panel's export and import of TALMERO parameter-set files, the factory import,
 * the offline editor and the compare. Tests that need a device start a Python device process on a
 * pty through `StandIn.Serial`. Each test that talks to a device uses its own tty number, so their
 * links never meet. The forms are reached through reflection with `Field` and `Call`. The
 * `UiDriver` timer runs during each modal loop: it closes message boxes into `ui.Messages`,
 * answers file dialogs and runs the `OnTick` actions. A file path must therefore be queued with
 * `AnswerFileDialog` before the click that opens its dialog, because that click only returns once
 * the modal form closes. xUnit makes a new instance per test, so each test has its own folder,
 * driver and saved settings, all undone in `Dispose`.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CYBERA;
using Localization;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// TALMERO parameter-set files: export and import from the TALMERO panel, the factory import,
    /// the offline editor and the compare, against stubs/devices/talmero.py on /dev/ttyUSB50..59.
    /// File dialogs are answered as a user does: the file name typed, then Open/Save.
    /// </summary>
    public class ParameterFilesTests : IDisposable
    {
        /// <summary>
        /// Passed to the script as `--name` and set as the panel's device name; the export test
        /// expects it in the file's device field, while "Other" serves as a device name that does
        /// not match.
        /// </summary>
        private const string DevName = "Delta";
        /// <summary>
        /// Used both as the script's `--adr` and as both ends of the scan range, so a scan looks at
        /// address 1 only.
        /// </summary>
        private const byte Adr = 1;
        /// <summary>
        /// A GUID in "N" format, 32 hex digits, makes the folder unique to this test instance;
        /// `Dispose` deletes it with its contents.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "paramfiles-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Its constructor runs `TestEnvironment.Init` and records the presets and user level
        /// before the constructor below changes them.
        /// </summary>
        private readonly SavedSettings settings = new SavedSettings();
        // Message boxes are closed as they open, their caption and text kept; a file dialog gets
        // the next path given to ui.AnswerFileDialog.
        private readonly UiDriver ui = new UiDriver(50, UiDriver.CaptionAndFields);

        public ParameterFilesTests()
        {
            Directory.CreateDirectory(dir);
            Settings.UserLevel = UserLevel2.UL_EXPERT;
            // Only TALMERO stays active, scanned from address 1 to `Adr`, that is at address 1
            // alone.
            settings.ScanOnly(PROTOCOL.TALMERO, 1, Adr);
        }

        /// <summary>
        /// The timer stops first so that no tick acts on forms while they are closed; the settings
        /// are put back before the folder goes.
        /// </summary>
        public void Dispose()
        {
            ui.Dispose();
            // A copy is taken because closing a form removes it from `OpenForms` while the loop
            // walks it.
            foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
                f.Close();
            ComManager.Instance.CloseAllPorts();
            settings.Dispose();
            Directory.Delete(dir, true);
        }

        private static StandIn Serial(int tty)
        {
            // For tty 50 this starts the script on `/dev/ttyUSB50` with the arguments "--adr 1
            // --name Delta".
            return StandIn.Serial("talmero.py", tty, "--adr " + Adr + " --name " + DevName);
        }

        // ---- the jobs ----

        [Fact]
        public void TheExportButtonSavesTheDeviceSetToAFileThatReadsBack()
        {
            // The `using` kills the device process and removes its link even when an assert fails.
            using (StandIn device = Serial(50))
            {
                Form_DevicePanel_Header header = OpenPanel(device.Port);
                string file = Export(header, "export");

                GenParameterSet set = Read(file);
                Assert.Equal(DevName, set.paramFile.device);
                Assert.Equal(TalmeroMPS.PAR_SET_SELECTABLE, set.paramFile.loadMode);
                Parameter[] panel = Field<Parameter[]>(header.fctForm, "parData");
                // The panel's array can hold more entries than `nrOfParameters`; only the used
                // ones are compared, in order, with the file's parameters.
                Assert.Equal(panel.Take(Field<int>(header.fctForm, "nrOfParameters")).Select(p => p.parData.Name), set.parameter.Select(p => p.parData.Name));
                // These are the values the panel read from the device, now read back from the
                // file.
                Assert.Equal(20000u, ByName(set, "Frequency").ValueU32);
                Assert.Equal(1.5f, ByName(set, "Gain").ValueF32);
                Assert.Equal("stand-in", ByName(set, "Comment").ValueString);
                Assert.Equal(new[] { "Off", "Manual", "Auto" }, set.enumStrings);
            }
        }

        [Fact]
        public void TheImportWritesTheMarkedFileValuesBackToTheDevice()
        {
            using (StandIn device = Serial(51))
            {
                Form_DevicePanel_Header header = OpenPanel(device.Port);
                // The file's default selection: the stand-in's defaults, Frequency and Gain.
                string file = Export(header, "import");
                // Three device values are changed after the export, so that the import has
                // something to put back.
                EnterValue(header, "Frequency", "21000");
                EnterValue(header, "Gain", "2.25");
                EnterValue(header, "Comment", "changed");

                List<string> checkedRows = null;
                // 3 is the count the import report must begin with; `select` runs inside the modal
                // form on a timer tick.
                Import(header, file, 3, form =>
                {
                    DataTable dt = Field<DataTable>(form, "dt");
                    // Collects the names of rows that are not group headers and whose Write cell
                    // is Checked, in table order.
                    Func<string[]> marked = () => dt.Rows.Cast<DataRow>().Where(r => !(bool)r["GrpHeader"] && (CheckState)r["Write"] == CheckState.Checked).Select(r => (string)r["Name"]).ToArray();
                    // Each of the three buttons is pressed in turn and the marking checked after
                    // it: the file's selection, then none, then all.
                    Field<Button>(form, "button_toggle_selection").PerformClick();
                    Assert.Equal(new[] { "Frequency", "Gain" }, marked());
                    Field<Button>(form, "button_unselect_all").PerformClick();
                    Assert.Empty(marked());
                    Field<Button>(form, "button_select_all").PerformClick();
                    checkedRows = marked().ToList();
                });
                // The list is filled in the tick and checked here, once `Import` has returned.
                Assert.Contains("Gain", checkedRows);
                Assert.Contains("Comment", checkedRows);

                // Closing and reopening makes the new panel poll the device again, so the boxes
                // below show device values rather than the text typed earlier.
                header.fctForm.Close();
                header.Close();
                header = OpenPanel(device.Port);
                Assert.Equal("20000", ValueBox(header, "Frequency").Text);
                // Gain shows with two decimals, "1.50", which matches `DecimalDigits` = 2 in
                // `Set`.
                Assert.Equal("1.50", ValueBox(header, "Gain").Text);
                Assert.Equal("stand-in", ValueBox(header, "Comment").Text);
            }
        }

        [Fact]
        public void TheFactoryImportWritesIdentityAndDefaultsToTheScannedDevice()
        {
            using (StandIn device = Serial(52))
            using (Form_Main main = new Form_Main(new string[0]))
            {
                main.Show();
                // Showing the main form starts a scan; the first status item saying "found" marks
                // its end.
                Assert.True(TestEnvironment.RunUntil(() => main.Controls.OfType<StatusStrip>().First().Items[0].Text.Contains("found"), TestEnvironment.Patience));
                // Other stand-ins on this machine may answer the scan too.
                Devices.Instance.devices.RemoveAll(d => d.com != device.Port);
                // The file: an export of a second stand-in with other values. Its defaults are
                // Frequency and Gain; Offset is not one.
                string file;
                using (StandIn source = Serial(53))
                {
                    Form_DevicePanel_Header panel = OpenPanel(source.Port);
                    EnterValue(panel, "Frequency", "19000");
                    EnterValue(panel, "Gain", "3.5");
                    EnterValue(panel, "Offset", "50");
                    file = Export(panel, "defaults");
                    panel.fctForm.Close();
                    panel.Close();
                }

                // A file naming the device "Other", used below for the refused choice.
                string other = Path.Combine(dir, "other" + StringTable.StringSlot208());
                new TalmeroMPS().Save(other, false, Set("Other", 20000, 1.5f));
                // The state of the tick's step sequence: `started` once Load is pressed, `refused`
                // once the wrong file is queued, and `loadAfterRefusal` as whether Load was
                // enabled afterwards.
                bool started = false, refused = false;
                bool? loadAfterRefusal = null;
                // `ticks` counts ticks after a message has appeared; `waited` counts ticks since
                // the form was found, and closing after `Patience` / 50 = 2400 ticks is about 120
                // s at the 50 ms interval.
                int ticks = 0, waited = 0;
                Form_ParameterFactoryImport form = null;
                ui.AnswerFileDialog(file);
                ui.OnTick.Add(() =>
                {
                    // The form is kept once found, so later ticks still reach it.
                    form = form ?? Application.OpenForms.OfType<Form_ParameterFactoryImport>().FirstOrDefault();
                    // a step that does not come, such as a refusal or the end of the import, closes it
                    if ((form != null) && (++waited > TestEnvironment.Patience / 50))
                    {
                        form.Close();
                        return;
                    }
                    // Nothing is done while the form is absent, its mode reads "undefined", or the
                    // load has begun.
                    if ((form == null) || (Field<object>(form, "mode").ToString() == "undefined") || started)
                    {
                        // After Load, the status text `StringSlot1436` ends the import and closes
                        // the form, which returns the menu click.
                        if (started && Field<Label>(form, "labelStatus").Text == StringTable.StringSlot1436())
                            form.Close();
                        return;
                    }
                    // First step: turn on manual code input and type the identity; the values
                    // 4711, 7 and 123 are checked on the device at the end.
                    CheckBox manual = Field<CheckBox>(form, "checkboxManualCodeInput");
                    if (!manual.Checked)
                    {
                        manual.Checked = true;
                        Field<TextBox>(form, "TextBox_DeviceId").Text = "4711";
                        Field<TextBox>(form, "TextBox_RS485_ID").Text = "7";
                        Field<TextBox>(form, "TextBox_SeriernNumber").Text = "123";
                        // Its open dialog is answered by a later tick.
                        form.BeginInvoke(new Action(Field<Button>(form, "buttonClose").PerformClick));
                    }
                    else if (!refused && Field<Button>(form, "buttonLoad").Enabled)
                    {
                        // a file for another device, chosen after the valid one, is refused
                        refused = true;
                        // The wrong file is queued before the click, so the dialog that
                        // `buttonClose` opens takes it.
                        ui.AnswerFileDialog(other);
                        form.BeginInvoke(new Action(Field<Button>(form, "buttonClose").PerformClick));
                    }
                    else if (refused && loadAfterRefusal == null)
                    {
                        // Waits for the refusal message, then more than 20 ticks, about one
                        // second, before reading the Load button.
                        if (ui.Messages.Count > 0 && ++ticks > 20)
                        {
                            loadAfterRefusal = Field<Button>(form, "buttonLoad").Enabled;
                            ticks = 0;
                            // The valid file is chosen again, so that Load becomes enabled for the
                            // last step.
                            ui.AnswerFileDialog(file);
                            form.BeginInvoke(new Action(Field<Button>(form, "buttonClose").PerformClick));
                        }
                    }
                    else if (Field<Button>(form, "buttonLoad").Enabled)
                    {
                        started = true;
                        // Reached only after the refusal, with Load enabled again by the valid
                        // file.
                        Field<Button>(form, "buttonLoad").PerformClick();
                    }
                });
                // The click returns only when the factory import form closes; the tick actions are
                // removed right after, so no later tick runs them.
                MenuItem(main, "Form_ParameterFactoryImport").PerformClick();
                ui.OnTick.Clear();
                Assert.True(started, string.Join(", ", ui.Messages));
                // `Assert.False` on a nullable passes only on false, so the refusal step must have
                // run.
                Assert.False(loadAfterRefusal);
                // `Single` also requires the refusal to be the only message box shown.
                Assert.StartsWith(StringTable.StringSlot1425() + "|" + StringTable.StringSlot1428(), ui.Messages.Single());

                Form_DevicePanel_Header header = OpenPanel(device.Port);
                Assert.Equal("4711", ValueBox(header, "Device id").Text);
                Assert.Equal("7", ValueBox(header, "RS485 id").Text);
                Assert.Equal("123", ValueBox(header, "Serial number").Text);
                // Frequency and Gain come from the file's values, 19000 and 3.5, but Offset keeps
                // the device's -5 rather than the source's 50.
                Assert.Equal("19000", ValueBox(header, "Frequency").Text);
                Assert.Equal("3.50", ValueBox(header, "Gain").Text);
                Assert.Equal("-5", ValueBox(header, "Offset").Text);
            }
        }

        [Fact]
        public void TheEditorSavesAChangedValueThatIsThereOnReopening()
        {
            string file = Path.Combine(dir, "edit" + StringTable.StringSlot208());
            // The editor test needs no device: the file is written straight from `Set`.
            new TalmeroMPS().Save(file, false, Set(DevName, 20000, 1.5f));
            string saved = Path.Combine(dir, "edited" + StringTable.StringSlot208());
            using (Form_ParameterSetEdit editor = new Form_ParameterSetEdit(file))
            {
                editor.Show();
                // The editor has loaded the file once its `rows` field is set.
                Assert.True(TestEnvironment.RunUntil(() => Field<object>(editor, "rows") != null, TestEnvironment.Patience));
                TextBox box = EditorBox(editor, "Gain");
                Assert.Equal("1.50", box.Text);
                box.Text = "2.75";
                // Calling the Enter handler commits the typed text as a key press would.
                Call(editor, "OnTextBoxKeyDown", box, new KeyEventArgs(Keys.Enter));
                // A time is entered in seconds, the unit of its limits.
                box = EditorBox(editor, "Run time");
                // 3725 s lies within the limits 0..86400 that `Set` gives Run time.
                box.Text = "3725";
                Call(editor, "OnTextBoxKeyDown", box, new KeyEventArgs(Keys.Enter));
                ui.AnswerFileDialog(saved);
                Field<Button>(editor, "btnSave").PerformClick();
            }
            // No path is left in the queue, so the save dialog took the queued path.
            Assert.Empty(ui.UnansweredFiles);
            Assert.Equal(2.75f, ByName(Read(saved), "Gain").ValueF32);
            Assert.Equal(3725u, ByName(Read(saved), "Run time").ValueU32);
            // Reopening the saved file checks that the editor reads back both the changed value
            // and an unchanged one, Frequency at 20000.
            using (Form_ParameterSetEdit editor = new Form_ParameterSetEdit(saved))
            {
                editor.Show();
                Assert.True(TestEnvironment.RunUntil(() => Field<object>(editor, "rows") != null, TestEnvironment.Patience));
                Assert.Equal("2.75", EditorBox(editor, "Gain").Text);
                Assert.Equal("20000", EditorBox(editor, "Frequency").Text);
            }
        }

        [Fact]
        public void TheCompareShowsTheTwoChangedRowsAsDifferentAndTheOthersAsEqual()
        {
            string left = Path.Combine(dir, "left" + StringTable.StringSlot208());
            string right = Path.Combine(dir, "right" + StringTable.StringSlot208());
            // The two files differ only in Frequency (20000 against 21000) and Gain (1.5 against
            // 2.5).
            new TalmeroMPS().Save(left, false, Set(DevName, 20000, 1.5f));
            new TalmeroMPS().Save(right, false, Set(DevName, 21000, 2.5f));
            using (Form_ParameterCompare compare = new Form_ParameterCompare(left, right))
            {
                compare.Show();
                DataTable table = Field<DataTable>(compare, "compareTable");
                Assert.True(TestEnvironment.RunUntil(() => table.Rows.Count > 0, TestEnvironment.Patience));
                // Rows with an empty state in column 3 are skipped; column 1 is the name.
                // `ToDictionary` would throw on a name that appears twice.
                Dictionary<string, string> state = table.Rows.Cast<DataRow>().Where(r => (string)r[3] != "").ToDictionary(r => (string)r[1], r => (string)r[3]);
                Assert.Equal(SettingsParameter.CompareStateDiffValue, state["Frequency"]);
                Assert.Equal(SettingsParameter.CompareStateDiffValue, state["Gain"]);
                // The equal rows are listed in the order of the table, which is the order of
                // `Set`.
                Assert.Equal(new[] { "Offset", "Mode", "Enable", "RS485 id", "Serial number", "Device id", "Run time" }, state.Where(s => s.Value == SettingsParameter.CompareStateOK).Select(s => s.Key));
                // 9 is the number of parameters in `Set` that are not a GroupHeadline: the two
                // different rows and the seven equal ones.
                Assert.Equal(9, state.Count);
            }
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void TheImportRefusesAFileOfAnotherDeviceType()
        {
            string file = Path.Combine(dir, "other" + StringTable.StringSlot208());
            new TalmeroMPS().Save(file, false, Set("Other", 20000, 1.5f));
            // Stands for the device's parameter array; the form takes it and the enum list by
            // `ref`.
            Parameter[] device = Set(DevName, 20000, 1.5f).parameter;
            List<string> enums = new List<string>();
            // Queued before the form is built, so its open dialog takes the "Other" file.
            ui.AnswerFileDialog(file);
            // No `StandIn` is started on `/dev/ttyUSB59` in this test.
            using (Form_ParameterSetImport form = new Form_ParameterSetImport(DevName, new TalmeroProtocol(), "/dev/ttyUSB59", Adr, ref device, ref enums, device.Length))
            {
                form.Show();
                Assert.True(TestEnvironment.RunUntil(() => ui.Messages.Count > 0, TestEnvironment.Patience));
                // Only the prefix, the caption then "|" then the error text, is compared, because
                // the further joined fields of the message box follow it.
                Assert.Equal(Customize.ImportParametersTitle + "|" + Customize.ErrorDifferentDeviceType, ui.Messages.Single().Substring(0, Customize.ImportParametersTitle.Length + 1 + Customize.ErrorDifferentDeviceType.Length));
                Assert.Equal(0, Field<DataTable>(form, "dt").Rows.Count);
                Assert.False(Field<Button>(form, "button_ok").Enabled);
            }
        }

        [Fact]
        public void AnUnknownExtensionLeavesTheEditorEmpty()
        {
            string file = Path.Combine(dir, "set.txt");
            // The content is a valid set; only the name's ".txt" differs from the other tests'
            // files.
            new TalmeroMPS().Save(file, false, Set(DevName, 20000, 1.5f));
            using (Form_ParameterSetEdit editor = new Form_ParameterSetEdit(file))
            {
                editor.Show();
                // A condition that never holds just runs the UI loop for 500 ms, so the editor has
                // time to react.
                TestEnvironment.RunUntil(() => false, 500);
                Assert.Null(Field<object>(editor, "rows"));
                Assert.Equal(0, Field<ListBox>(editor, "lbxParSetNodes").Items.Count);
            }
        }

        [Fact]
        public void CloneCopiesTheParameterDataSoThatEditingTheCopyLeavesTheOriginal()
        {
            // Index 4 is Mode, the enum parameter: 0 Setup, 1 Frequency, 2 Offset, 3 Gain, 4 Mode.
            Parameter original = Set(DevName, 20000, 1.5f).parameter[4];
            Parameter copy = (Parameter)original.Clone();
            copy.parData.ValueEnum = 2;
            copy.parData.EnumValues.Add(7);
            // The original keeps `ValueEnum` 1 and the list {0, 1, 2} after both edits to the
            // copy.
            Assert.Equal(1u, original.parData.ValueEnum);
            Assert.Equal(new uint[] { 0, 1, 2 }, original.parData.EnumValues);
            Assert.NotSame(original.parData, copy.parData);
        }

        // ---- helpers ----

        /// <summary>
        /// A set as an export of the stand-in writes it: one parameter of each value type, with limits,
        /// and the identity parameters.
        /// </summary>
        private static GenParameterSet Set(string device, uint frequency, float gain)
        {
            // The enum strings are the ones the export test expects in a file read back from the
            // device.
            GenParameterSet set = new GenParameterSet { paramType = ParamType.PT_TALMERO, enumStrings = new List<string> { "Off", "Manual", "Auto" } };
            set.paramFile.device = device;
            set.paramFile.loadMode = TalmeroMPS.PAR_SET_SELECTABLE;
            ParSet[] p =
            {
                new ParSet { DataType = DType.GroupHeadline, ParAddr = 1, Name = "Setup", AccessRights = 0x5555 },
                new ParSet { DataType = DType.U32, ParAddr = 100, Name = "Frequency", ValueU32 = frequency, MinValueU32 = 18000, MaxValueU32 = 22000, ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.I32, ParAddr = 101, Name = "Offset", ValueI32 = -5, MinValueI32 = -100, MaxValueI32 = 100, ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.F32, ParAddr = 102, Name = "Gain", ValueF32 = gain, MaxValueF32 = 10, DecimalDigits = 2, ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.Enum, ParAddr = 103, Name = "Mode", ValueEnum = 1, EnumValues = new List<uint> { 0, 1, 2 }, ControlElement = CElement.DropDownList },
                new ParSet { DataType = DType.Bool, ParAddr = 104, Name = "Enable", ValueBool = true, ControlElement = CElement.CheckBox },
                new ParSet { DataType = DType.GroupHeadline, ParAddr = 2, Name = "Info", AccessRights = 0x5555 },
                new ParSet { DataType = DType.String, ParAddr = 32, Name = "RS485 id", ValueString = "1", ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.U32, ParAddr = 33, Name = "Serial number", MaxValueU32 = 9999, ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.U32, ParAddr = 48, Name = "Device id", MaxValueU32 = uint.MaxValue, ControlElement = CElement.TextBox },
                new ParSet { DataType = DType.Time, ParAddr = 49, Name = "Run time", ValueU32 = 60, MaxValueU32 = 86400, ControlElement = CElement.TextBox },
            };
            // `ParIdx` is each entry's position, which `ValueBox` uses as an index; an
            // `AccessRights` of 0 becomes 0xFFFF, while the headlines keep 0x5555.
            set.parameter = p.Select((ps, i) => { ps.ParIdx = i; ps.AccessRights = ps.AccessRights == 0 ? (ushort)0xFFFF : ps.AccessRights; return new Parameter { parData = ps, paramType = ParamType.PT_TALMERO }; }).ToArray();
            return set;
        }

        private static GenParameterSet Read(string file)
        {
            GenParameterSet set = new GenParameterSet();
            string name = null;
            // The read must return OK; the name filled through `ref` is not used.
            Assert.Equal(DialogResult.OK, new TalmeroMPS().Read(ref name, ref set, file));
            return set;
        }

        private static ParSet ByName(GenParameterSet set, string name)
        {
            // `Single` throws if the name is missing or appears twice.
            return set.parameter.Single(p => p.parData.Name == name).parData;
        }

        /// <summary>
        /// The TALMERO panel as a device button opens it, once it polls the device.
        /// </summary>
        private Form_DevicePanel_Header OpenPanel(string port)
        {
            DeviceData dd = new DeviceData { comPort = port, adr = Adr, name = DevName, protocolType = PROTOCOL.TALMERO, paramAvailable = true, tabId = Adr };
            // Each panel gets a new `Form_Main` of its own as its owner.
            Form_DevicePanel_Header header = new Form_DevicePanel_Header(new Form_Main(new string[0]), dd);
            header.Show();
            // Ready once the receive task reads "Polling"; on a timeout the message shows the
            // task's state and the messages seen.
            Assert.True(TestEnvironment.RunUntil(() => Field<object>(header.fctForm, "taskRx").ToString() == "Polling", TestEnvironment.Patience), Field<object>(header.fctForm, "taskRx") + string.Join(", ", ui.Messages));
            return header;
        }

        private static TextBox ValueBox(Form_DevicePanel_Header header, string name)
        {
            Parameter p = Field<Parameter[]>(header.fctForm, "parData").First(x => x.parData.Name == name);
            // The parameter's `ParIdx` indexes the panel's array of value boxes.
            return Field<TextBox[]>(header.fctForm, "TextBox_Control")[p.parData.ParIdx];
        }

        /// <summary>
        /// Types the value into the parameter's box and presses Return; waits for the write.
        /// </summary>
        private static void EnterValue(Form_DevicePanel_Header header, string name, string value)
        {
            TextBox box = ValueBox(header, name);
            box.Text = value;
            Call(header.fctForm, "TALMERO_OnKeyDown_TextBoxEvent", box, new KeyEventArgs(Keys.Enter));
            // The write is over once the panel's `taskWritePara` timer no longer runs.
            Assert.True(TestEnvironment.RunUntil(() => !Field<TimeoutClass>(header.fctForm, "taskWritePara").IsRunning(), TestEnvironment.Patience));
        }

        /// <summary>
        /// The panel's Export button, answering its save dialog.
        /// </summary>
        private string Export(Form_DevicePanel_Header header, string name)
        {
            string file = Path.Combine(dir, name + StringTable.StringSlot208());
            ui.AnswerFileDialog(file);
            FctButton(header, FCT_MODE.PARAMETER_EXPORT).PerformClick();
            // No path left queued means the save dialog took the one given.
            Assert.Empty(ui.UnansweredFiles);
            Assert.Contains(StringTable.Q0s_saved() + file, ui.Messages.Last());
            // Cleared so that later `Single` checks see only the messages that come after the
            // export.
            ui.Messages.Clear();
            return file;
        }

        /// <summary>
        /// The panel's Import button, answering its open dialog: select, start, wait for the
        /// report (sent values sent), close.
        /// </summary>
        private void Import(Form_DevicePanel_Header header, string file, int sent, Action<Form_ParameterSetImport> select)
        {
            ui.AnswerFileDialog(file);
            bool started = false;
            // The tick waits for the import form and for Start to become enabled after the file is
            // loaded; it then runs `select` and Start once, and closes the form at the first
            // message.
            ui.OnTick.Add(() =>
            {
                Form_ParameterSetImport form = Application.OpenForms.OfType<Form_ParameterSetImport>().FirstOrDefault();
                if (form == null)
                    return;
                Button start = Field<Button>(form, "button_ok");
                if (!started && start.Enabled)
                {
                    started = true;
                    select(form);
                    start.PerformClick();
                }
                else if (ui.Messages.Count > 0)
                    form.Close();
            });
            // Returns only once the import form is closed by the tick.
            FctButton(header, FCT_MODE.PARAMETER_IMPORT).PerformClick();
            ui.OnTick.Clear();
            Assert.True(started, string.Join(", ", ui.Messages));
            // The report: the count sent first, no errors.
            Assert.StartsWith(Customize.ImportParametersTitle + "|" + string.Format(Customize.ParameterSent, sent) + Environment.NewLine, ui.Messages.Single());
            // The report must not contain the error text at all, anywhere after its first line.
            Assert.DoesNotContain(Customize.ParameterError, ui.Messages.Single());
        }

        private static Button FctButton(Form_DevicePanel_Header header, FCT_MODE mode)
        {
            // Each function button carries its `FCT_MODE` in `Tag`; the first one with the given
            // mode is taken.
            return Find<Button>(header).First(b => (b.Tag is FCT_MODE m) && (m == mode));
        }

        private static TextBox EditorBox(Form_ParameterSetEdit editor, string name)
        {
            // The editor's rows are private objects; a row is found by the name in its `edited`
            // parameter, and its `valueControl` is the box.
            object row = Field<Array>(editor, "rows").Cast<object>().First(r => Field<Parameter>(r, "edited").parData.Name == name);
            return Field<TextBox>(row, "valueControl");
        }
    }
}
