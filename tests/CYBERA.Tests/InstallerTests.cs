using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CustomInstall;
using Xunit;

namespace CYBERA.Tests
{
    /// <summary>
    /// Installer1 in its host, Mono's installutil.exe, run as a child process in a temporary folder
    /// with MONO_REGISTRY_PATH set there (Mono reads it once per process, on first registry use).
    /// </summary>
    public class InstallerTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "installer-" + Guid.NewGuid().ToString("N"));
        private string Values => Path.Combine(dir, "reg/LocalMachine/system/currentcontrolset/control/usbflags/values.xml");

        public InstallerTests()
        {
            Directory.CreateDirectory(dir);
            File.Copy(typeof(Installer1).Assembly.Location, Path.Combine(dir, "CustomInstall.dll"));
        }

        public void Dispose()
        {
            Directory.Delete(dir, true);
        }

        private string[] Log()
        {
            string log = Path.Combine(dir, "C:/Temp/Install.log");
            string[] lines = File.ReadAllLines(log).Select(l => l.Substring(15)).ToArray();
            File.Delete(log);
            return lines;
        }

        // Mono's installutil takes any argument starting with '/' as a switch, so the dll is given relative.
        private string[] InstallUtil()
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe CustomInstall.dll") { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardOutput = true };
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(dir, "reg");
            using (Process p = Process.Start(info))
            {
                p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                Assert.Equal(0, p.ExitCode);
            }
            return Log();
        }

        [Fact]
        public void InstallWritesTheValueAndLogsEachStage()
        {
            Assert.Equal(new[] { "Install", "CheckRegKey: setValue", "CheckRegKey: OK", "Commit" }, InstallUtil());
            Assert.Contains("name=\"IgnoreHWSerNum04036015\"\ntype=\"bytearray\">AQ==<", File.ReadAllText(Values));
        }

        [Fact]
        public void SecondInstallKeepsTheExistingValue()
        {
            InstallUtil();
            string stored = File.ReadAllText(Values);
            Assert.Equal(new[] { "Install", "CheckRegKey: OK", "Commit" }, InstallUtil());
            Assert.Equal(stored, File.ReadAllText(Values));
        }

        [Fact]
        public void ValueOfAnotherKindIsReportedAndKept()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Values));
            File.WriteAllText(Values, "<values>\n<value name=\"IgnoreHWSerNum04036015\"\ntype=\"int\">1</value>\n</values>");
            Assert.Equal(new[] { "Install", "CheckRegKey: wrong datatype", "Commit" }, InstallUtil());
            Assert.Contains("type=\"int\">1<", File.ReadAllText(Values));
        }

        // Mono's installutil /u calls Install, so Uninstall and Rollback are called on the class (by
        // name: the test project does not reference System.Configuration.Install), with the folder
        // as current directory for its log.
        private string[] Call(string stage)
        {
            string cwd = Environment.CurrentDirectory;
            Environment.CurrentDirectory = dir;
            try
            {
                typeof(Installer1).GetMethod(stage).Invoke(new Installer1(), new object[] { new Hashtable() });
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
            return Log();
        }

        [Fact]
        public void UninstallLogsUninstall()
        {
            Assert.Equal(new[] { "Uninstall" }, Call("Uninstall"));
        }

        [Fact]
        public void RollbackLogsRollback()
        {
            Assert.Equal(new[] { "Rollback" }, Call("Rollback"));
        }
    }
}
