using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CYBERA;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CYBERA.Tests
{
    /// <summary>
    /// The program's start as Program.Main does it (variant, settings, the protocols' write
    /// handler), done once per test run.
    /// </summary>
    public static class TestEnvironment
    {
        private static bool started;

        public static void Init()
        {
            lock (typeof(TestEnvironment))
            {
                if (started)
                    return;
                // The program's settings, log and Desktop (where its dialogs start) in a folder of the
                // run's own, never the user's; Mono reads these for LocalApplicationData, its own
                // config and DesktopDirectory.
                string home = Path.Combine(Path.GetTempPath(), "CYBERA.Tests." + Process.GetCurrentProcess().Id);
                Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(home, "data"));
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(home, "config"));
                Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Directory.CreateDirectory(Path.Combine(home, "Desktop")).FullName);
                // The test host ends without ProcessExit: an earlier run's folder goes here.
                foreach (string old in Directory.GetDirectories(Path.GetTempPath(), "CYBERA.Tests.*"))
                    if (!Directory.Exists("/proc/" + Path.GetExtension(old).TrimStart('.')))
                        Directory.Delete(old, true);
                Settings.Create(new Customize("StringSlot339"));
                Action<string, byte[], int, int, PROTOCOL> write = ComManager.Instance.Write;
                new TalmeroProtocol().SetComWriteHandler(write);
                new PD16Protocol().SetComWriteHandler(write);
                new PD32Protocol().SetComWriteHandler(write);
                new ModbusProtocol().SetComWriteHandler(write);
                new RawProtocol().SetComWriteHandler(write);
                started = true;
            }
        }

        /// <summary>
        /// How long a test waits for a device reply, a scan or a redraw: wide enough for a busy
        /// machine, as each wait ends as soon as its condition holds.
        /// </summary>
        public const int Patience = 120000;

        public static string RepoPath(string relative)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, relative);
        }

        /// <summary>
        /// Runs the UI loop until done() or the time is up; returns done(). Message boxes that open
        /// meanwhile are left to a UiDriver, if one runs.
        /// </summary>
        public static bool RunUntil(Func<bool> done, int milliseconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done() && (watch.ElapsedMilliseconds < milliseconds))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return done();
        }
    }

    /// <summary>
    /// A device stand-in of stubs/devices/ on a socat pty linked as /dev/ttyUSB(n), or on TCP.
    /// </summary>
    public sealed class StandIn : IDisposable
    {
        private readonly Process process;
        public readonly string Port;

        private StandIn(Process p, string port)
        {
            process = p;
            Port = port;
        }

        /// <summary>
        /// The stand-in on a pty linked as /dev/ttyUSB(tty); throws if the link does not appear.
        /// </summary>
        public static StandIn Serial(string script, int tty, string args = "")
        {
            string port = "/dev/ttyUSB" + tty;
            // A link left by an earlier run would be taken for the new one before socat replaces it.
            File.Delete(port);
            string exec = "python3 " + TestEnvironment.RepoPath("stubs/devices/" + script) + " " + args;
            Process p = Process.Start(new ProcessStartInfo("socat", $"PTY,link={port},raw,echo=0 \"EXEC:{exec}\"") { UseShellExecute = false });
            StandIn standIn = new StandIn(p, port);
            // A scan started before the stand-in reads its input would miss one slow to start on a
            // busy machine.
            if (!TestEnvironment.RunUntil(() => File.Exists(port) && Reading(p.Id), TestEnvironment.Patience))
            {
                standIn.Dispose();
                throw new InvalidOperationException("socat made no link " + port + " or no reading " + script);
            }
            return standIn;
        }

        /// <summary>
        /// Whether python, socat's child, waits on its input (fd 0): read(0, ...) or select with fd 0
        /// (x86-64 system calls 0, and 23 or 270 with one descriptor).
        /// </summary>
        private static bool Reading(int socat)
        {
            try
            {
                foreach (string child in File.ReadAllText($"/proc/{socat}/task/{socat}/children").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] call = File.ReadAllText($"/proc/{child}/syscall").Split(' ');
                    if (((call[0] == "0") && (call[1] == "0x0")) || (((call[0] == "23") || (call[0] == "270")) && (call[1] == "0x1")))
                        return true;
                }
            }
            catch (IOException) { }
            return false;
        }

        /// <summary>
        /// The stand-in on TCP, once it accepts connections on its default port, 27102.
        /// </summary>
        public static StandIn Tcp(string script, string args = "")
        {
            Process p = Process.Start(new ProcessStartInfo("python3", TestEnvironment.RepoPath("stubs/devices/" + script) + " " + args) { UseShellExecute = false });
            if (!TestEnvironment.RunUntil(() => { try { using (new System.Net.Sockets.TcpClient("127.0.0.1", 27102)) return true; } catch (System.Net.Sockets.SocketException) { return false; } }, TestEnvironment.Patience))
                throw new InvalidOperationException(script + " does not listen on 127.0.0.1:27102");
            return new StandIn(p, "127.0.0.1");
        }

        public void Dispose()
        {
            try { process.Kill(); process.WaitForExit(2000); } catch { }
            // socat killed leaves its link behind.
            if (Port.StartsWith("/dev/"))
                File.Delete(Port);
        }
    }

    /// <summary>
    /// Reaching into the program's forms as their tests need: a field of any visibility (of the
    /// object's type or a base type), a method called, the controls under a control.
    /// </summary>
    public static class FormAccess
    {
        public static T Field<T>(object o, string name)
        {
            for (Type t = o.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo f = t.GetField(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
                if (f != null)
                    return (T)f.GetValue(o);
            }
            throw new MissingFieldException(o.GetType().Name, name);
        }

        public static object Call(object o, string name, params object[] args)
        {
            return o.GetType().GetMethod(name, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance).Invoke(o, args);
        }

        /// <summary>
        /// The controls of type T under root, each before the controls under it.
        /// </summary>
        public static IEnumerable<T> Find<T>(Control root)
        {
            foreach (Control c in root.Controls)
            {
                if (c is T t)
                    yield return t;
                foreach (T inner in Find<T>(c))
                    yield return inner;
            }
        }

        /// <summary>
        /// The item of a main-menu drop-down with the given name.
        /// </summary>
        public static ToolStripMenuItem MenuItem(Form_Main main, string name)
        {
            return main.MainMenuStrip.Items.Cast<ToolStripMenuItem>().SelectMany(i => i.DropDownItems.OfType<ToolStripMenuItem>()).First(i => i.Name == name);
        }

        /// <summary>
        /// The first control of type T under root with the given name.
        /// </summary>
        public static T Find<T>(Control root, string name) where T : Control
        {
            return Find<T>(root).First(c => c.Name == name);
        }
    }

    /// <summary>
    /// Does on a UI timer what a user at the screen would: closes each message box as it opens and
    /// keeps it in Messages (in the form record gives), answers a file dialog with the next of the
    /// paths given to AnswerFileDialog, then runs each of OnTick.
    /// </summary>
    public sealed class UiDriver : IDisposable
    {
        public readonly List<string> Messages = new List<string>();
        public readonly List<Action> OnTick = new List<Action>();
        private readonly List<Tuple<string, string>> answers = new List<Tuple<string, string>>();
        private readonly System.Windows.Forms.Timer timer;

        /// <summary>
        /// A message box kept as its caption.
        /// </summary>
        public static string Caption(Form box) => box.Text;

        /// <summary>
        /// A message box kept as "caption: text".
        /// </summary>
        public static string CaptionAndText(Form box) => box.Text + ": " + box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(box);

        /// <summary>
        /// A message box kept as its caption and its string fields (the text first), joined by "|".
        /// </summary>
        public static string CaptionAndFields(Form box) => box.Text + "|" + string.Join("|", box.GetType().GetFields(BindingFlags.NonPublic | BindingFlags.Instance).Where(x => x.FieldType == typeof(string)).Select(x => x.GetValue(box)));

        public UiDriver(int interval, Func<Form, string> record)
        {
            timer = new System.Windows.Forms.Timer { Interval = interval };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.GetType().Name == "MessageBoxForm").ToList())
                {
                    Messages.Add(record(box));
                    box.Close();
                }
                Form dialog = (answers.Count > 0) ? Application.OpenForms.Cast<Form>().FirstOrDefault(f => (f.GetType().Name == "DialogForm") && f.Visible) : null;
                if (dialog != null)
                {
                    Tuple<string, string> answer = answers[0];
                    answers.RemoveAt(0);
                    dialog.Controls.OfType<ComboBox>().Single(c => (c.GetType() == typeof(ComboBox)) && (c.DropDownStyle == ComboBoxStyle.DropDown)).Text = answer.Item1;
                    dialog.Controls.OfType<Button>().Single(b => (answer.Item2 == null) ? ((b.Text == "Open") || (b.Text == "Save")) : (b.Text == answer.Item2)).PerformClick();
                }
                foreach (Action a in OnTick.ToList())
                    a();
            };
            timer.Start();
        }

        /// <summary>
        /// The next file dialog (Mono's own) is answered as a user does: path typed as the file
        /// name, then the dialog's button pressed (Open or Save, or the one named).
        /// </summary>
        public void AnswerFileDialog(string path, string button = null)
        {
            answers.Add(Tuple.Create(path, button));
        }

        /// <summary>
        /// The paths given to AnswerFileDialog that no dialog has taken yet.
        /// </summary>
        public IEnumerable<string> UnansweredFiles => answers.Select(a => a.Item1).ToList();

        public void Dispose()
        {
            timer.Dispose();
        }
    }

    /// <summary>
    /// The protocol presets (active, address range, scan), Settings.UserLevel and
    /// Settings.PD32Visible as they are at its start, put back on Dispose; ScanOnly sets the
    /// presets a test's scan needs.
    /// </summary>
    public sealed class SavedSettings : IDisposable
    {
        private readonly List<Tuple<ProtPreset, bool, int, int, bool>> presets = new List<Tuple<ProtPreset, bool, int, int, bool>>();
        private readonly UserLevel2 userLevel;
        private readonly bool pd32Visible;

        public SavedSettings()
        {
            TestEnvironment.Init();
            foreach (ProtocolSettings p in Settings.ProtocolPreset().Values)
                presets.Add(Tuple.Create(p.preset, p.preset.active, p.preset.adrMin, p.preset.adrMax, p.preset.scan));
            userLevel = Settings.UserLevel;
            pd32Visible = Settings.PD32Visible;
        }

        /// <summary>
        /// Only prot is active (with activate false none is, for a test that turns prot on as a
        /// user does).
        /// </summary>
        public void ScanOnly(PROTOCOL prot, bool activate = true)
        {
            foreach (KeyValuePair<PROTOCOL, ProtocolSettings> p in Settings.ProtocolPreset())
                p.Value.preset.active = activate && (p.Key == prot);
        }

        /// <summary>
        /// As ScanOnly(prot, activate), with prot scanned at the addresses adrMin..adrMax.
        /// </summary>
        public void ScanOnly(PROTOCOL prot, int adrMin, int adrMax, bool activate = true)
        {
            ScanOnly(prot, activate);
            ProtPreset preset = Settings.ProtocolPreset(prot).preset;
            preset.adrMin = adrMin;
            preset.adrMax = adrMax;
        }

        public void Dispose()
        {
            foreach (Tuple<ProtPreset, bool, int, int, bool> p in presets)
            {
                p.Item1.active = p.Item2;
                p.Item1.adrMin = p.Item3;
                p.Item1.adrMax = p.Item4;
                p.Item1.scan = p.Item5;
            }
            Settings.UserLevel = userLevel;
            Settings.PD32Visible = pd32Visible;
        }
    }
}
