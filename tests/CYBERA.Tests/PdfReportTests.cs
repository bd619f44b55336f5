/*
 * Checks the PDF parameter reports end to end: each test writes a file into a fresh temporary
 * folder and reads it back through pdfinfo and pdftotext processes, counting pages and matching
 * trimmed text lines. The file comes from driving Form_ParameterPdfExport through a UiDriver
 * timer, or from calling ReportGenerator directly. The constructor records the PLC level's unlock
 * state, Settings.UserLevel and Settings.LogLevel before changing them. Dispose puts all three
 * back, closes every port and deletes the folder. Tests that open a device panel start a StandIn
 * process on a serial port and dispose it before the file is examined.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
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
    /// The PDF parameter reports (ReportGenerator through stubs/QuestPDF): the TALMERO panel's PDF
    /// button against stubs/devices/talmero.py on /dev/ttyUSB60, the PD16 export's PDF branch against
    /// stubs/devices/pd16.py on /dev/ttyUSB61, and a set longer than one page. The files are read back
    /// with pdfinfo and pdftotext (poppler-utils).
    /// </summary>
    public class PdfReportTests : IDisposable
    {
        /// <summary>
        /// A Guid-named folder for each test instance, so files from different tests never collide;
        /// Dispose deletes it recursively.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "pdftests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Ticks every 100 ms and records each message box as its caption plus its string fields
        /// joined by "|"; the failing-report test relies on that format for its prefix check.
        /// </summary>
        private readonly UiDriver ui = new UiDriver(100, UiDriver.CaptionAndFields);
        /// <summary>
        /// These hold the values found before the constructor changes them, so Dispose can restore
        /// them for later tests.
        /// </summary>
        private readonly Form_ApplicationSetting.UL_STATE plcState;
        private readonly UserLevel2 level;
        private readonly LOGLEVEL logLevel;

        public PdfReportTests()
        {
            // Init runs only once per process and must come before Settings is read below.
            TestEnvironment.Init();
            Directory.CreateDirectory(dir);
            // Captured before the assignments below; otherwise Dispose would restore the test's
            // own values.
            plcState = Form_ApplicationSetting.userDesc[UserLevel2.UL_P].State;
            level = Settings.UserLevel;
            logLevel = Settings.LogLevel;
            // As after the PLC password in the settings dialog: the level is unlocked and in use.
            // Debug logging runs Logger2's DES encryption around each report.
            Form_ApplicationSetting.userDesc[UserLevel2.UL_P].State = Form_ApplicationSetting.UL_STATE.UNLOCKED;
            Settings.UserLevel = UserLevel2.UL_P;
            Settings.LogLevel = Settings.LogLevels.Debug;
        }

        public void Dispose()
        {
            // Stopping the timer first means no OnTick action runs during the teardown that
            // follows.
            ui.Dispose();
            // Panels opened by the tests leave their ports open in ComManager; closing them here
            // keeps one test's port out of the next test.
            ComManager.Instance.CloseAllPorts();
            Form_ApplicationSetting.userDesc[UserLevel2.UL_P].State = plcState;
            Settings.UserLevel = level;
            Settings.LogLevel = logLevel;
            Directory.Delete(dir, true);
        }

        // ---- the jobs ----

        [Fact]
        public void TheTalmeroPanelsPdfButtonWritesTheDeviceHeaderAndEachParameterWithRangeAndDefault()
        {
            string file = Path.Combine(dir, "talmero.pdf");
            // Talmero.py on /dev/ttyUSB60 answers as address 1, named Delta; the using block ends
            // the process before the PDF is examined.
            using (StandIn device = StandIn.Serial("talmero.py", 60, "--adr 1 --name Delta"))
            {
                DeviceData dd = new DeviceData { comPort = device.Port, adr = 1, name = "Delta", protocolType = PROTOCOL.TALMERO, paramAvailable = true, tabId = 1 };
                Form_DevicePanel_Header header = new Form_DevicePanel_Header(new Form_Main(new string[0]), dd);
                header.Show();
                // An enabled box showing 20000, the Frequency value checked in the report, shows
                // the parameters have been read; exporting earlier could give an incomplete
                // report.
                Assert.True(TestEnvironment.RunUntil(() => Find<TextBox>(header).Any(b => b.Enabled && (b.Text == "20000")), TestEnvironment.Patience));

                // The button is found by its Tag, not its text, and its PerformClick is the action
                // that brings up the export form.
                ExportThroughForm(Find<Button>(header).Single(b => Equals(b.Tag, FCT_MODE.PARAMETER_PDF_EXPORT)).PerformClick, file);
                header.fctForm.Close();
                header.Close();
            }

            // No message box may appear during a successful export.
            Assert.Empty(ui.Messages);
            Assert.Equal(1, Pages(file));
            // With -layout, pdftotext keeps a table row on one line, so a parameter's name, type,
            // range and default can all be matched within one trimmed line.
            string[] lines = Text(file, 1).Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Contains(lines, l => l.StartsWith(StringTable.we()) && l.EndsWith("Delta"));
            Assert.Contains(lines, l => l.StartsWith(StringTable.wf()) && l.EndsWith("PLC"));
            // The range is printed as minimum, separator, maximum (for example 18000 + wj() +
            // 22000), with the default last on the row.
            Assert.Contains(lines, l => l.Contains("Frequency") && l.Contains("U32") && l.Contains("18000" + StringTable.wj() + "22000") && l.EndsWith("20000"));
            // The leading space in " 0" stops "100" from passing as a default of 0.
            Assert.Contains(lines, l => l.Contains("Offset") && l.Contains("-100" + StringTable.wj() + "100") && l.EndsWith(" 0"));
            Assert.Contains(lines, l => l.Contains("Gain") && l.Contains("0" + StringTable.wj() + "10") && l.EndsWith(" 1"));
            Assert.Contains(lines, l => l.Contains("Mode") && l.Contains("Enum") && l.EndsWith("0 Off"));
            Assert.Contains(lines, l => l.Contains("Enable") && l.EndsWith("False"));
            Assert.Contains(lines, l => l.Contains("Operating hours"));
            // The footer for page 1 of 1, built as wH() + page + wh() + total, which is the same
            // pattern checked on every page of the long set.
            Assert.Contains(StringTable.wH() + "1" + StringTable.wh() + "1", lines);
        }

        [Fact]
        public void ThePD16ExportWritesItsPdfWithTheValuesReadFromTheDevice()
        {
            string file = Path.Combine(dir, "pd16" + StringTable.ExportExtensionCsv());
            // Pd16.py on /dev/ttyUSB61 gets argument 2, the address used throughout this test.
            using (StandIn device = StandIn.Serial("pd16.py", 61, "2"))
            {
                // The entry Devices keeps for this port and address gets its protocol and akf
                // value before the panel is created.
                Device dev = Devices.Instance.GetDeviceInfo(device.Port, 2);
                dev.protocolType = PROTOCOL.PD16_485;
                dev.akf = 129000700u;
                DeviceData dd = new DeviceData { comPort = device.Port, adr = 2, name = "PD16 Stand-in", protocolType = PROTOCOL.PD16_485, paramAvailable = true, tabId = 2 };
                Form_DevicePanel_Header header = new Form_DevicePanel_Header(new Form_Main(new string[0]), dd);
                header.Show();
                // The form's private pstate is read by reflection; CyclicPolling shows the device
                // values have been read, and the exported rows need them.
                Assert.True(TestEnvironment.RunUntil(() => Field<object>(header.fctForm, "pstate").ToString() == "CyclicPolling", TestEnvironment.Patience));

                // Queued before the click, so the UiDriver timer answers the save dialog while
                // PerformClick is still running.
                ui.AnswerFileDialog(file, "Save");
                Find<Button>(header).Single(b => Equals(b.Tag, FCT_MODE.PARAMETER_EXPORT)).PerformClick();
                header.fctForm.Close();
                header.Close();
            }

            // Unlike the TALMERO path, this export reports success with exactly one message box,
            // whose recorded text contains csvSaved() followed by the path.
            Assert.Contains(StringTable.csvSaved() + file, ui.Messages.Single());
            Assert.Equal(1, Pages(file));
            string[] lines = Text(file, 1).Split('\n').Select(l => l.Trim()).ToArray();
            Assert.Contains(lines, l => l.StartsWith(StringTable.we()) && l.EndsWith("PD16 Stand-in"));
            // A row starts with the parameter number and name and ends with the value read from
            // the device.
            Assert.Contains(lines, l => l.StartsWith("10 Speed") && l.EndsWith("1500"));
            Assert.Contains(lines, l => l.StartsWith("20 Position") && l.EndsWith("70000"));
            Assert.Contains(lines, l => l.StartsWith("30 Mode") && l.Contains("On"));
            Assert.Contains("Settings", lines);
        }

        [Fact]
        public void ASetLongerThanAPageGoesOnToFurtherPagesEachWithTheTableHeadAndItsFooter()
        {
            string file = Path.Combine(dir, "long.pdf");
            // Ninety parameters at addresses 100..189, with defaults 0..89 and every access bit
            // set.
            Parameter[] set = Enumerable.Range(0, 90).Select(i => new Parameter { parData = new ParSet { ParAddr = 100 + i, Name = "Par" + i, MaxValueU32 = 1000, DefaultValueU32 = (uint)i, AccessRights = 0xFFFF } }).ToArray();
            List<string> enums = new List<string>();
            Form_ParameterPdfExport form = new Form_ParameterPdfExport("Long", ref set, ref enums, set.Length);

            // Form.Show serves as the open action, so the same level choice and PDF button are
            // driven as in the panel test.
            ExportThroughForm(form.Show, file);

            Assert.Empty(ui.Messages);
            int pages = Pages(file);
            // The 90 rows must fill exactly seven pages.
            Assert.Equal(7, pages);
            List<string> names = new List<string>();
            for (int p = 1; p <= pages; p++)
            {
                // Empty lines are dropped, so lines.Last() is the page footer.
                string[] lines = Text(file, p).Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                // Every page repeats the table head: the first line containing wL() must start
                // with wK().
                Assert.StartsWith(StringTable.wK(), lines.First(l => l.Contains(StringTable.wL())));
                // The footer for page p of the total; for example, page 3 of 7 is wH() + 3 + wh()
                // + 7.
                Assert.Equal(StringTable.wH() + p + StringTable.wh() + pages, lines.Last());
                // Every word starting with "Par" is collected in page order.
                names.AddRange(lines.SelectMany(l => l.Split(' ')).Where(w => w.StartsWith("Par")));
            }
            // Ordered equality shows that no row was lost, duplicated or reordered across page
            // breaks.
            Assert.Equal(set.Select(s => s.parData.Name), names);
        }

        // ---- the rules the jobs rest on ----

        [Fact]
        public void AReportThatCannotBeWrittenReturnsFalseAndShowsTheError()
        {
            // The path lies inside a folder that does not exist, so writing must fail.
            PdfData data = new PdfData { fileName = Path.Combine(dir, "missing", "x.pdf"), device = "D" };
            data.paramList.Add(new PdfParamContentEntry { name = "P" });

            Assert.False(new App.ReportGenerator().GeneratePdf(data));

            // The recorded box starts with SU() as its caption, followed by the "|" that
            // CaptionAndFields adds.
            Assert.StartsWith(StringTable.SU() + "|", ui.Messages.Single());
            // The generator must not create the missing folder while failing.
            Assert.False(Directory.Exists(Path.Combine(dir, "missing")));
        }

        // ---- helpers ----

        /// <summary>
        /// open() brings up Form_ParameterPdfExport; the PLC level is picked, the PDF button pressed,
        /// the file given in the save dialog, and the form closed once the file is written.
        /// </summary>
        private void ExportThroughForm(Action open, string file)
        {
            // Set once the PDF click is queued; after that, a tick only waits for the file to
            // exist and the save dialog to be gone, then closes the form.
            bool pressed = false;
            // Queued before open(), so the dialog the PDF button brings up is answered by this
            // driver.
            ui.AnswerFileDialog(file, "Save");
            ui.OnTick.Add(() =>
            {
                // Ticks come every 100 ms, including before the form exists and while it is
                // hidden; those ticks do nothing.
                Form_ParameterPdfExport form = Application.OpenForms.OfType<Form_ParameterPdfExport>().FirstOrDefault();
                if ((form == null) || !form.Visible)
                    return;
                if (!pressed)
                {
                    pressed = true;
                    ComboBox level = Find<ComboBox>(form).Single();
                    // Picks the PLC level, the one the constructor unlocked and put in use.
                    level.SelectedIndex = level.Items.Cast<Form_ParameterPdfExport.UserLevelEntry>().ToList().FindIndex(u => u.Value == UserLevel2.UL_P);
                    Button pdf = Find<Button>(form).Single(b => b.Text == StringTable.StringSlot1513());
                    // Later, so that this tick ends and the timer goes on ticking in the dialog.
                    form.BeginInvoke(new Action(pdf.PerformClick));
                }
                else if (File.Exists(file) && !Application.OpenForms.Cast<Form>().Any(f => f.GetType().Name == "DialogForm"))
                    form.Close();
            });
            // The form appears during open() or on a later pump; either way, the loop below keeps
            // the UI running so the ticks can act.
            open();
            // Succeeds only after the button was pressed and the export form has closed; the
            // pressed check stops it passing before the form has ever appeared.
            Assert.True(TestEnvironment.RunUntil(() => pressed && !Application.OpenForms.OfType<Form_ParameterPdfExport>().Any(), TestEnvironment.Patience));
            // Removes the tick action, so later ticks do not look for this form or file.
            ui.OnTick.Clear();
        }

        private static int Pages(string file)
        {
            // The first five characters must be the PDF header before the page count is taken.
            Assert.Equal("%PDF-", File.ReadAllText(file).Substring(0, 5));
            string info = Run("pdfinfo", file);
            // Parses what follows the six-character "Pages:" label; for example, "Pages:
            // 7" gives 7.
            return int.Parse(info.Split('\n').Single(l => l.StartsWith("Pages:")).Substring(6).Trim());
        }

        private static string Text(string file, int page)
        {
            // -f and -l limit the output to one page, and the trailing "-" sends the text to
            // standard output.
            return Run("pdftotext", $"-layout -f {page} -l {page} {file} -");
        }

        private static string Run(string tool, string args)
        {
            // Standard output is read to the end before WaitForExit, so a large output cannot fill
            // the pipe and block the tool.
            using (Process p = Process.Start(new ProcessStartInfo(tool, args) { UseShellExecute = false, RedirectStandardOutput = true }))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return output;
            }
        }
    }
}
