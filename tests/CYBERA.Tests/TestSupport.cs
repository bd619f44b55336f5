using System;
using System.Diagnostics;
using System.IO;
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

        public static string RepoPath(string relative)
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return Path.Combine(dir, relative);
        }

        /// <summary>
        /// Runs the UI loop until done() or the time is up; message boxes that open meanwhile are
        /// closed and their text is kept in Messages.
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

        public static StandIn Serial(string script, int tty, string args = "")
        {
            string port = "/dev/ttyUSB" + tty;
            string exec = "python3 " + TestEnvironment.RepoPath("stubs/devices/" + script) + " " + args;
            Process p = Process.Start(new ProcessStartInfo("socat", $"PTY,link={port},raw,echo=0 \"EXEC:{exec}\"") { UseShellExecute = false });
            TestEnvironment.RunUntil(() => File.Exists(port), 5000);
            return new StandIn(p, port);
        }

        public static StandIn Tcp(string script, string args = "")
        {
            Process p = Process.Start(new ProcessStartInfo("python3", TestEnvironment.RepoPath("stubs/devices/" + script) + " " + args) { UseShellExecute = false });
            Thread.Sleep(1000);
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
}
