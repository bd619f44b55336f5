/*
 * Exercises the main window's tools by building each form, setting its controls through Field
 * lookups, pressing buttons with PerformClick or by raising key and mouse input, and then
 * asserting on the static Settings, on files written to disk and on the captions of message boxes
 * that a UiDriver closes. The tests share static program state (Settings, the active logger and
 * the log folder), so each test restores what it changed in a finally block. WriteLog and LogOff
 * form a pair: WriteLog turns file logging on through the settings dialog and LogOff turns it off
 * again and clears TmpUserLevel. Most tests call TestEnvironment.Init before touching any form.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using App;
using Localization;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using static CYBERA.Tests.FormAccess;

namespace CYBERA.Tests
{
    /// <summary>
    /// The tools and dialogs of the main window's menu, each through its own form's code.
    /// </summary>
    public class ToolsTests
    {
        /// <summary>
        /// Closes the message boxes that open while it lives and keeps their captions.
        /// </summary>
        private static UiDriver MessageBoxes()
        {
            return new UiDriver(100, UiDriver.Caption);
        }

        /// <summary>
        /// A Serilog sink that stores each event as its level name, a space and the rendered
        /// message, so the last test can look for exact "Information ..." and "Error ...: " lines.
        /// </summary>
        private sealed class LogLines : ILogEventSink
        {
            public readonly List<string> Lines = new List<string>();

            public void Emit(LogEvent logEvent)
            {
                Lines.Add(logEvent.Level + " " + logEvent.RenderMessage());
            }
        }

        /// <summary>
        /// Calls the protected Control.OnKeyDown through reflection, which raises the control's
        /// KeyDown handlers directly with the given key, as if the user had pressed it in that
        /// control.
        /// </summary>
        private static void Press(Control control, Keys key)
        {
            typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { new KeyEventArgs(key) });
        }

        /// <summary>
        /// A leftover folder from an earlier run is deleted recursively first, so every test starts
        /// with an empty directory under the temp path.
        /// </summary>
        private static string NewFolder(string name)
        {
            string dir = Path.Combine(Path.GetTempPath(), "cybera-tools", name);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        [Fact]
        public void SettingsChangedInTheDialogTakeEffectInTheRunningProgram()
        {
            // Taken before any change and disposed in finally, next to the explicit restores of
            // the IP address, the AKF list, the temporary user level and the log level.
            SavedSettings settings = new SavedSettings();
            bool pd16Active = Settings.ProtocolPreset(PROTOCOL.PD16).preset.active;
            string ipAddress = Settings.IpAddress(PROTOCOL.TALMERO_TCP);
            List<string> akfPaths = Settings.AkfPathList();
            // Two paths are seeded so that deleting the entry at index 0 leaves exactly
            // "/akf/two", as checked further down.
            Settings.AkfPathList(new List<string> { "/akf/one", "/akf/two" });
            // A preset with a device is seeded so that the effect of ClearScopeListButton shows up
            // as a null device.
            Settings.ScopePresets("scope", new ScopePreset { wndName = "scope", device = "dev" });
            try
            {
                using (UiDriver boxes = MessageBoxes())
                using (Form_ApplicationSetting form = new Form_ApplicationSetting())
                {
                    form.Show();
                    Field<NumericUpDown>(form, "TalmeroAdrMax").Value = 3;
                    Field<CheckBox>(form, "checkbox_PD16").Checked = !pd16Active;
                    // Index 3 of this combo box is read back as LOGLEVEL.VERBOSE in the asserts
                    // below; WriteLog uses the same index.
                    Field<ComboBox>(form, "comboBox1").SelectedIndex = 3;
                    // Each tab page is selected before its controls are used, in the same order a
                    // user would follow.
                    Field<TabControl>(form, "tabControl1").SelectedTab = Field<TabPage>(form, "tabPage2");
                    Field<ListBox>(form, "listBox1").SelectedIndex = 0;
                    Field<Button>(form, "DeleteFolderButton").PerformClick();
                    Field<TabControl>(form, "tabControl1").SelectedTab = Field<TabPage>(form, "tabPage5");
                    Field<Button>(form, "ClearScopeListButton").PerformClick();

                    TextBox ip = Field<TextBox>(form, "Settings_IpAdr");
                    ip.Text = "127.0.0.2";
                    // Return with a valid address stores it. The following out-of-range address is
                    // rejected with the "Error: Bad IP" box, so the stored value stays 127.0.0.2.
                    Press(ip, Keys.Return);
                    ip.Text = "127.0.0.256";
                    Press(ip, Keys.Return);

                    Field<TabControl>(form, "tabControl1").SelectedTab = Field<TabPage>(form, "tabPage7");
                    TextBox password = Field<TextBox>(form, "textBox5");
                    password.Text = "wrong";
                    // A wrong password raises the "Error : Logon" box. The password taken from
                    // userDesc for UL_E then logs on and makes UL_E the user level.
                    Press(password, Keys.Return);
                    password.Text = Form_ApplicationSetting.userDesc[UserLevel2.UL_E].Password;
                    Press(password, Keys.Return);
                    Field<Button>(form, "button1").PerformClick();
                    // Waits until both boxes have been captured; their order (bad IP first, then
                    // logon) is checked below.
                    TestEnvironment.RunUntil(() => boxes.Messages.Count >= 2, TestEnvironment.Patience);
                    form.Close();

                    Assert.Equal(3, Settings.ProtocolPreset(PROTOCOL.TALMERO).preset.adrMax);
                    Assert.Equal(!pd16Active, Settings.IsProtocolActive(PROTOCOL.PD16));
                    Assert.Equal(LOGLEVEL.VERBOSE, Settings.LogLevel);
                    Assert.Equal(new[] { "/akf/two" }, Settings.AkfPathList());
                    Assert.Null(Settings.ScopePresets("scope").device);
                    Assert.Equal("127.0.0.2", Settings.IpAddress(PROTOCOL.TALMERO_TCP));
                    Assert.Equal(UserLevel2.UL_E, Settings.UserLevel);
                    Assert.Equal(new[] { "Error: Bad IP", "Error : Logon" }, boxes.Messages);
                }
                // A second dialog instance with no box driver: checking radioButton5 and closing
                // the dialog must drop the user level to UL_R.
                using (Form_ApplicationSetting form = new Form_ApplicationSetting())
                {
                    form.Show();
                    Field<RadioButton>(form, "radioButton5").Checked = true;
                    form.Close();
                    Assert.Equal(UserLevel2.UL_R, Settings.UserLevel);
                }
            }
            finally
            {
                settings.Dispose();
                Settings.IpAddress(PROTOCOL.TALMERO_TCP, ipAddress);
                Settings.AkfPathList(akfPaths);
                // TmpUserLevel and LogLevel are set back to the values the other tests also
                // restore, UL_NUL and WARNING.
                Settings.TmpUserLevel = UserLevel2.UL_NUL;
                Settings.LogLevel = LOGLEVEL.WARNING;
            }
        }

        [Fact]
        public void SettingsSavedByOneInstanceAreReadByTheNext()
        {
            TestEnvironment.Init();
            // The private static instance is saved so that the finally block can put the original
            // object back after the reload replaces it.
            FieldInfo current = typeof(Settings).GetField("settingParameter", BindingFlags.NonPublic | BindingFlags.Static);
            object saved = current.GetValue(null);
            // The preset is changed in place through this reference, and Save writes it from
            // there. The finally block resets it through the same reference.
            ProtPreset talmero = Settings.ProtocolPreset(PROTOCOL.TALMERO).preset;
            int adrMax = talmero.adrMax;
            Rectangle bounds = new Rectangle(40, 30, 900, 640);
            try
            {
                talmero.adrMax = adrMax + 5;
                Settings.Bounds(WndType.Main, "Form_Main", bounds, FormWindowState.Normal);
                Settings.ReOpen("panel", true);
                Settings.Save();
                // Runs the non-public Settings(Customize) constructor, which installs a new
                // settingParameter (NotSame below) holding what Save just wrote. The asserts that
                // follow check that the address limit, the window bounds and the reopen flag
                // survived the round trip.
                typeof(Settings).GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(Customize) }, null).Invoke(new object[] { new Customize("StringSlot339") });
                Assert.NotSame(saved, current.GetValue(null));
                Assert.Equal(adrMax + 5, Settings.ProtocolPreset(PROTOCOL.TALMERO).preset.adrMax);
                Assert.Equal(bounds, Settings.Bounds(WndType.Main, "Form_Main", out FormWindowState state));
                Assert.True(Settings.ReOpen("panel"));
            }
            finally
            {
                talmero.adrMax = adrMax;
                // Restores the original object and clears the panel flag, and then saves again so
                // that the file on disk matches the state from before the test.
                current.SetValue(null, saved);
                Settings.ReOpen("panel", false);
                Settings.Save();
            }
        }

        /// <summary>
        /// Turns the log file on in the settings dialog at the Verbose level, as a user does, and
        /// writes a Debug, a Verbose and an Information line; returns the log file.
        /// </summary>
        private static string WriteLog()
        {
            // The current logger is closed and flushed so that files it may still hold open can be
            // deleted.
            Log.CloseAndFlush();
            Directory.CreateDirectory(Settings.GetLogPath());
            // Old log files are removed so that Single() at the end finds only the file written by
            // this call.
            foreach (string old in Directory.GetFiles(Settings.GetLogPath(), "*" + Settings.TALMERO_LOGFILE_EXT))
                File.Delete(old);
            using (Form_ApplicationSetting form = new Form_ApplicationSetting())
            {
                form.Show();
                Field<CheckBox>(form, "checkBox1").Checked = true;
                Field<ComboBox>(form, "comboBox1").SelectedIndex = 3;
                form.Close();
            }
            // Each line carries its own number so that it can be found in the raw file and in the
            // viewer. The last line checks that a ';' inside a message survives.
            Logger2.Debug("debug line 42");
            Logger2.Verbose("verbose line 43");
            Logger2.Info("info line 44");
            Logger2.Info("info line 45; after a semicolon");
            return Directory.GetFiles(Settings.GetLogPath(), "*" + Settings.TALMERO_LOGFILE_EXT).Single();
        }

        /// <summary>
        /// Undoes WriteLog: logging off and level index 0. It also clears TmpUserLevel, which the
        /// viewer tests raise.
        /// </summary>
        private static void LogOff()
        {
            using (Form_ApplicationSetting form = new Form_ApplicationSetting())
            {
                form.Show();
                Field<CheckBox>(form, "checkBox1").Checked = false;
                Field<ComboBox>(form, "comboBox1").SelectedIndex = 0;
                form.Close();
            }
            Settings.TmpUserLevel = UserLevel2.UL_NUL;
        }

        [Fact]
        public void LogViewerShowsTheProgramsLogWithItsDebugLinesDecrypted()
        {
            TestEnvironment.Init();
            try
            {
                string file = WriteLog();
                string raw = File.ReadAllText(file);
                Assert.Contains(Logger2.GetLogPrefix(), raw);
                // The raw file holds the prefix and the Information text in readable form but not
                // the Debug text, so only the viewer makes the Debug line readable.
                Assert.DoesNotContain("debug line 42", raw);
                Assert.Contains("info line 44", raw);

                using (Form_LogfileViewer viewer = new Form_LogfileViewer(file))
                {
                    viewer.Show();
                    RichTextBox text = Field<RichTextBox>(viewer, "richTextBox1");
                    // The viewer fills its text box while the message loop runs, so the test waits
                    // for the last expected line before checking the others.
                    Assert.True(TestEnvironment.RunUntil(() => text.Text.Contains("info line 44"), TestEnvironment.Patience));
                    Assert.Contains("debug line 42", text.Text);
                    Assert.Contains("verbose line 43", text.Text);
                    // a ';' in a message keeps the rest of it and its line end
                    Assert.Contains("info line 45; after a semicolon\n", text.Text);
                    Assert.Equal(file, Field<Label>(viewer, "label_FilePath").Text);
                }
            }
            finally
            {
                LogOff();
            }
        }

        [Fact]
        public void LogViewerByUserLevelWritesADecryptedCopyShowsTheRawFileOrSaysThereIsNoFile()
        {
            TestEnvironment.Init();
            using (UiDriver boxes = MessageBoxes())
            {
                try
                {
                    string file = WriteLog();
                    // At DEBUGGER level Form_CheckShow returns false and writes a readable copy
                    // next to the log, under the file name plus the StringSlot1128 suffix.
                    Settings.TmpUserLevel = eUSER_LEVEL.DEBUGGER;
                    Assert.False(new Form_LogfileViewer(file).Form_CheckShow());
                    Assert.Contains("debug line 42", File.ReadAllText(file + StringTable.StringSlot1128()));

                    // The menu item hands the viewer the log the program writes now.
                    Settings.TmpUserLevel = UserLevel2.UL_R;
                    using (Form_Main main = new Form_Main(new string[0]))
                        MenuItem(main, "Form_LogfileViewer").PerformClick();
                    // The window opened by the menu is found among the open forms by its caption,
                    // and its only TextBox shows the raw log text including the prefix.
                    Form window = Application.OpenForms.Cast<Form>().Single(f => f.Text == StringTable.StringSlot1120());
                    Assert.Contains(Logger2.GetLogPrefix(), window.Controls.OfType<TextBox>().Single().Text);
                    window.Close();

                    // An empty path also makes Form_CheckShow return false. By this point two
                    // boxes with the StringSlot1123 caption are expected.
                    Assert.False(new Form_LogfileViewer(string.Empty).Form_CheckShow());
                    TestEnvironment.RunUntil(() => boxes.Messages.Count >= 2, TestEnvironment.Patience);
                    Assert.Equal(new[] { StringTable.StringSlot1123(), StringTable.StringSlot1123() }, boxes.Messages);
                }
                finally
                {
                    LogOff();
                }
            }
        }

        [Fact]
        public void FirmwareFilesAreEncryptedAndDecryptToTheSameLines()
        {
            TestEnvironment.Init();
            string dir = NewFolder("mfw");
            // Three plain lines go under one extension, and a file that is not encrypted goes
            // under the other extension, so validation reports one good file and one broken file.
            string[] lines = { "length=32", ":10000000000102030405060708090A0B0C0D0E0F78", ":00000001FF" };
            File.WriteAllLines(Path.Combine(dir, "fw" + StringTable.StringSlot1168()), lines);
            string broken = Path.Combine(dir, "broken" + StringTable.StringSlot1169());
            File.WriteAllText(broken, "not encrypted");
            Settings.MfwPath = dir;
            using (Form_MFW_Encryptor form = new Form_MFW_Encryptor())
            {
                form.Show();
                // The import writes the encrypted copy next to the source with the second
                // extension. ISO-8859-1 maps every byte to one char, so the data line must not
                // appear anywhere in that text.
                Field<Button>(form, "btnImport").PerformClick();
                string encrypted = Path.Combine(dir, "fw" + StringTable.StringSlot1169());
                Assert.DoesNotContain(lines[1], File.ReadAllText(encrypted, Encoding.GetEncoding("iso-8859-1")));

                Field<Button>(form, "btnValidation").PerformClick();
                string[] result = Field<ListBox>(form, "lbResult").Items.Cast<string>().ToArray();
                Assert.Contains(StringTable.StringSlot1173() + encrypted, result);
                // The validation list names the encrypted file, a line with a count of 3, and the
                // broken file under its own prefix.
                Assert.Contains("StringSlot1179 3", result);
                Assert.Contains(StringTable.StringSlot1180() + broken, result);

                // ReadMfwxFile joins the decrypted lines with '\n' and leaves the error empty. For
                // the broken file it returns an empty string and the StringSlot1184 error.
                Assert.Equal(lines, form.ReadMfwxFile(encrypted, out string error).Split('\n'));
                Assert.Equal("", error);
                Assert.Equal("", form.ReadMfwxFile(broken, out error));
                Assert.Equal(StringTable.StringSlot1184(), error);
            }
        }

        /// <summary>
        /// An S-record line: type, 16-bit address and data, with its count and checksum.
        /// </summary>
        private static string SRecord(char type, string data)
        {
            // Hex pairs are parsed into bytes. The count covers the data plus two address bytes
            // and the checksum. The fixed address 0000 adds nothing to the sum, and the checksum
            // is the low byte of the sum's ones' complement. For example, type '9' with no data
            // gives count 3, sum 3, checksum 0xFC, so the line is "S9030000FC".
            byte[] bytes = Enumerable.Range(0, data.Length / 2).Select(i => Convert.ToByte(data.Substring(i * 2, 2), 16)).ToArray();
            int count = bytes.Length + 3;
            int sum = count + bytes.Sum(b => b);
            return "S" + type + count.ToString("X2") + "0000" + data + ((~sum) & 0xFF).ToString("X2");
        }

        private static void FirmwareImage(string path, string version)
        {
            // The version goes into the record as hex ASCII without dashes, so "V1.2" becomes
            // "56312E32". It follows QJ() and ends with a zero byte.
            string text = BitConverter.ToString(Encoding.ASCII.GetBytes(version)).Replace("-", "");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllLines(path, new[] { SRecord('0', "484452"), SRecord('1', StringTable.QJ() + text + "00"), SRecord('9', "") });
        }

        /// <summary>
        /// Runs one search on a fresh checker for the given folder and returns the list lines; the
        /// form is disposed afterwards.
        /// </summary>
        private static string[] FolderCheck(string folder)
        {
            using (Form_ElfSFileChecker form = new Form_ElfSFileChecker())
            {
                form.Show();
                Field<TextBox>(form, "textBox_Path").Text = folder;
                Field<Button>(form, "button_Sarch").PerformClick();
                return Field<ListBox>(form, "listBox").Items.Cast<string>().ToArray();
            }
        }

        [Fact]
        public void FirmwareFolderCheckPreviewsTheVersionOfEachFileInTheTree()
        {
            TestEnvironment.Init();
            string root = NewFolder("elfs");
            FirmwareImage(Path.Combine(root, "a" + StringTable.Qc()), "V1.2");
            FirmwareImage(Path.Combine(root, "sub", "b" + StringTable.Qc()), "V2.0");
            // The image under "Archive" is not listed in the result below, while the one in "sub"
            // is listed, and the summary counts 2 and 2.
            FirmwareImage(Path.Combine(root, "Archive", "c" + StringTable.Qc()), "V0.9");

            string[] result = FolderCheck(root);
            // Each found file appears as its version padded to 10 characters, then " : " and the
            // full path.
            Assert.Equal(new[] { "Log Ausgabe",
                "QJV1.2".PadRight(10) + " : " + Path.Combine(root, "a" + StringTable.Qc()),
                "QJV2.0".PadRight(10) + " : " + Path.Combine(root, "sub", "b" + StringTable.Qc()),
                "StringSlot1110 2 2" }, result);

            Assert.Equal(new[] { "Log Ausgabe", "StringSlot1110 0 1" }, FolderCheck(NewFolder("elfs-empty")));

            // A folder that is not there is listed with its error, and the summary follows.
            string[] missing = FolderCheck(Path.Combine(root, "missing"));
            Assert.Equal(3, missing.Length);
            Assert.Equal("StringSlot1110 0 1", missing[2]);

            // A second click while the search runs starts no second search inside it.
            using (Form_ElfSFileChecker form = new Form_ElfSFileChecker())
            {
                form.Show();
                Field<TextBox>(form, "textBox_Path").Text = root;
                Button search = Field<Button>(form, "button_Sarch");
                // BeginInvoke queues a second click that runs only when the message loop is pumped
                // during the first search. The list must equal the single-search result, with no
                // duplicated lines.
                form.BeginInvoke(new Action(search.PerformClick));
                search.PerformClick();
                Assert.Equal(result, Field<ListBox>(form, "listBox").Items.Cast<string>());
            }
        }

        /// <summary>
        /// One area of four addresses (…-00 to …-03), two of them used by PCB 1001, with total 4,
        /// used 2 and free 2 to match.
        /// </summary>
        private const string Pool = @"<?xml version=""1.0"" encoding=""utf-8""?>
<MacAdrPool>
  <free>2</free>
  <lastModified>2026-12-01 10:00</lastModified>
  <lastUser>lab-bench</lastUser>
  <macAreas><MacArea><begin>00-11-22-33-44-00</begin><end>00-11-22-33-44-03</end></MacArea></macAreas>
  <macUsed>
    <MacUsed><macAdr>00-11-22-33-44-00</macAdr><pcbSN>1001</pcbSN></MacUsed>
    <MacUsed><macAdr>00-11-22-33-44-01</macAdr><pcbSN>1001</pcbSN></MacUsed>
  </macUsed>
  <pcbInfo>
    <PcbInfo><fwDesc>Main board</fwDesc><fwID>FW7</fwID><fwRev>1.2</fwRev><lastUser>lab-bench</lastUser><macs /><pcbLK>LK-1</pcbLK><pcbSN>1001</pcbSN><timeStamp>2026-12-01 10:00</timeStamp><usedMacs>2</usedMacs></PcbInfo>
  </pcbInfo>
  <total>4</total>
  <used>2</used>
</MacAdrPool>";

        [Fact]
        public void MacPoolShowsTheSummaryAReportPerPcbAndWritesThePcbList()
        {
            TestEnvironment.Init();
            string poolFile = Path.Combine(StringTable.StringSlot1716(), StringTable.StringSlot1717());
            Directory.CreateDirectory(StringTable.StringSlot1716());
            File.WriteAllText(poolFile, Pool);
            string csv = Path.Combine(Settings.GetUserPath(), StringTable.StringSlot1744());
            // The CSV is deleted so that the row count checked later comes only from the update
            // button.
            File.Delete(csv);
            try
            {
                using (UiDriver boxes = MessageBoxes())
                using (Form_MacPool form = new Form_MacPool())
                {
                    form.Show();
                    ListBox list = Field<ListBox>(form, "listBox_Mac");
                    string[] summary = list.Items.Cast<string>().ToArray();
                    Assert.Contains(StringTable.StringSlot1751() + poolFile, summary);
                    // The numbers 4, 2, 2 come from total, used and free in Pool. Each used
                    // address is listed with its PCB number.
                    Assert.Contains("StringSlot1754 4 2 2", summary);
                    Assert.Contains("StringSlot1729 00-11-22-33-44-01 1001", summary);

                    TextBox pcb = Field<TextBox>(form, "textBox_AddMac");
                    pcb.Text = "1001";
                    Field<Button>(form, "button_AddMacPoolFile").PerformClick();
                    // The report for PCB 1001 lists the PCB, its used count, each address numbered
                    // from 1, and the LK value. Only the first five lines are compared.
                    Assert.Equal(new[] { "StringSlot1733 1001", "StringSlot1734 2", "StringSlot1735 1 00-11-22-33-44-00", "StringSlot1735 2 00-11-22-33-44-01",
                        StringTable.StringSlot1736() + "LK-1" }, list.Items.Cast<string>().Take(5));
                    pcb.Text = "7";
                    Field<Button>(form, "button_AddMacPoolFile").PerformClick();
                    // An unknown PCB number replaces the list with a single line, and non-numeric
                    // input replaces it with a single error line.
                    Assert.Equal(new[] { StringTable.StringSlot1743() }, list.Items.Cast<string>());
                    pcb.Text = "x";
                    Field<Button>(form, "button_AddMacPoolFile").PerformClick();
                    Assert.Equal(new[] { "不正なデータ入力エラーエラー" }, list.Items.Cast<string>());

                    // Writes a header row and one row per PcbInfo. Fields are joined by the
                    // StringSlot326 separator, each MAC is followed by StringSlot1746, and one box
                    // confirms the write.
                    Field<Button>(form, "button_UpdateMacPoolFile").PerformClick();
                    string[] rows = File.ReadAllLines(csv);
                    Assert.Equal(2, rows.Length);
                    Assert.Equal(string.Join(StringTable.StringSlot326(), "LK-1", "1001", "FW7", "Main board", "1.2",
                        "00-11-22-33-44-00" + StringTable.StringSlot1746() + "00-11-22-33-44-01" + StringTable.StringSlot1746(), "lab-bench", "2026-12-01 10:00"), rows[1]);
                    Assert.Equal(new[] { StringTable.StringSlot1748() }, boxes.Messages);
                }

                File.Delete(poolFile);
                // Without the pool file the form raises an error box while it is being
                // constructed, before Show, and it is left with an empty list and a disabled
                // update button.
                using (UiDriver boxes = MessageBoxes())
                using (Form_MacPool form = new Form_MacPool())
                {
                    TestEnvironment.RunUntil(() => boxes.Messages.Count > 0, TestEnvironment.Patience);
                    Assert.Equal(new[] { "エラー" }, boxes.Messages);
                    Assert.False(Field<Button>(form, "button_UpdateMacPoolFile").Enabled);
                    Assert.Empty(Field<ListBox>(form, "listBox_Mac").Items);
                }
            }
            finally
            {
                Directory.Delete(StringTable.StringSlot1716(), true);
            }
        }

        /// <summary>
        /// A left click delivered through the window procedure, as the message loop delivers a
        /// user's click (Mono's NativeWindow.WndProc).
        /// </summary>
        private static void Click(Control control)
        {
            // Finds the static four-parameter WndProc on NativeWindow by reflection; its second
            // parameter's type is the message enum that the codes below are converted to.
            MethodInfo wndProc = typeof(NativeWindow).GetMethods(BindingFlags.NonPublic | BindingFlags.Static).Single(m => m.Name == "WndProc" && m.GetParameters().Length == 4);
            Type msg = wndProc.GetParameters()[1].ParameterType;
            // The lParam packs x = 5 into the low word and y = 5 into the high word.
            IntPtr at = (IntPtr)(5 | (5 << 16));
            // The Win32 button-down (0x201, with wParam 1 for the left button held) and then
            // button-up (0x202), so a handler's exception goes through the message path rather
            // than PerformClick.
            wndProc.Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, 0x201), (IntPtr)1, at });
            wndProc.Invoke(null, new object[] { control.Handle, Enum.ToObject(msg, 0x202), IntPtr.Zero, at });
        }

        [Fact]
        public void InfoDialogsShowTheVariantTheVersionAndTheControlTestsErrorIsCaughtAndLogged()
        {
            TestEnvironment.Init();
            using (Form_CustomizeInfo form = new Form_CustomizeInfo())
            {
                Customize.GetInfo(out List<string> lines);
                Assert.Equal(lines, Field<ListBox>(form, "dK").Items.Cast<string>());
                // The info list shows exactly the lines GetInfo returns, including the GL() line
                // with the variant ID.
                Assert.Contains(StringTable.GL() + Customize.ID, lines);
            }
            using (AboutForm form = new AboutForm())
            {
                Version version = typeof(Customize).Assembly.GetName().Version;
                Assert.Equal("StringSlot001 " + version, Field<Label>(form, "labelVersion").Text);
                Assert.Equal(Customize.Copyright, Field<Label>(form, "labelCopyright").Text);
                Assert.Equal(Customize.CompanyMail, Field<LinkLabel>(form, "linkLabelMail").Text);
            }
            LogLines log = new LogLines();
            // The global logger is swapped for one that writes everything into the sink, and
            // ThreadException is routed to Logger2 so that an exception from a click gets logged.
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(log).CreateLogger();
            Application.ThreadException += Logger2.OnThreadException;
            Settings.LogLevel = LOGLEVEL.INFORMATION;
            try
            {
                using (UiDriver boxes = MessageBoxes())
                using (Form_CtrlTest form = new Form_CtrlTest())
                {
                    form.Show();
                    // The fields named dh, di and dI must hold the controls whose Name values are
                    // listed here.
                    Assert.Equal(new[] { "lb_MonoCTRLState", "bt_monoctrl", "cb_SP_RF" }, new[] { "dh", "di", "dI" }.Select(c => Field<Control>(form, c).Name));
                    Click(Field<Button>(form, "di"));
                    TestEnvironment.RunUntil(() => boxes.Messages.Count > 0, TestEnvironment.Patience);
                    // The click handler throws KeyNotFoundException. A box captioned with the type
                    // name appears and the form stays open.
                    Assert.Equal(new[] { nameof(KeyNotFoundException) }, boxes.Messages);
                    Assert.True(form.Visible);
                }
            }
            finally
            {
                Application.ThreadException -= Logger2.OnThreadException;
                Settings.LogLevel = LOGLEVEL.WARNING;
                // Unhooks the handler, restores the log level and restarts the program's logger in
                // place of the sink logger, even when an assert fails.
                AppLogger.Restart();
            }
            // Checked after the finally block against the lines the sink captured: the form's
            // Information line and an Error line that begins with the exception type name.
            Assert.Contains("Information " + StringTable.CtrlTestInfo(), log.Lines);
            Assert.Contains(log.Lines, line => line.StartsWith("Error " + nameof(KeyNotFoundException) + ": "));
        }
    }
}
