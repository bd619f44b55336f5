/*
 * Run by the .NET install framework, this installer writes a timestamped line to a log file at
 * each stage: Install, Commit, Rollback and Uninstall. Each override calls the base implementation
 * first. During Install only, it makes sure a binary registry value under HKLM usbflags exists and
 * checks that its first byte is 1. Rollback and Uninstall leave that value in place. Registry and
 * logging errors are caught and logged or dropped, so neither of them aborts the installation.
 */
using System;
using System.Collections;
using System.Configuration.Install;
using Microsoft.Win32;
using System.ComponentModel;
using System.IO;
using System.Security.Permissions;

namespace CustomInstall
{
    /// <summary>
    /// RunInstaller(true) lets installutil and setup projects find this class and run it.
    /// </summary>
    [RunInstaller(true)]
    public class Installer1 : System.Configuration.Install.Installer
    {
        private System.ComponentModel.Container components = null;

        public Installer1()
            : base()
        {
            //This call is required by the Designer.
            InitializeComponent();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Install(IDictionary stateSaver)
        {
            // If base.Install throws, the log line and the registry step are skipped.
            base.Install(stateSaver);

            Log("Install");

            SetRegistry();
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Commit(IDictionary savedState)
        {
            base.Commit(savedState);
            Log("Commit");
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Rollback(IDictionary savedState)
        {
            base.Rollback(savedState);
            Log("Rollback");
        }

        [SecurityPermission(SecurityAction.Demand)]
        public override void Uninstall(IDictionary savedState)
        {
            base.Uninstall(savedState);
            Log("Uninstall");
        }

        private void SetRegistry()
        {
            try
            {
                // The default is null, so a missing subkey and a missing value both come back as
                // null and lead to the write below.
                object value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\usbflags", "IgnoreHWSerNum04036015", null);
                // A value that already exists is never overwritten, even when its type or content
                // differs.
                if (value == null)
                {
                    byte[] bValue = new byte[] { 1 };
                    // SetValue creates the usbflags subkey if it does not exist.
                    Registry.SetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\usbflags", "IgnoreHWSerNum04036015", bValue, RegistryValueKind.Binary);
                    Log("CheckRegKey: setValue");
                }
                // The value is read again, so the check covers both a newly written value and one
                // that was already there.
                value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SYSTEM\CurrentControlSet\Control\usbflags", "IgnoreHWSerNum04036015", null);
                if (value != null)
                {
                    if (value.GetType() == typeof(Byte[]))
                    {
                        // An empty byte array throws here, and the catch below logs that
                        // exception.
                        if (((Byte[])value)[0] == 1)
                        {
                            Log("CheckRegKey: OK");
                        }
                        else
                        {
                            Log("CheckRegKey: wrong value");
                        }
                    }
                    else
                    {
                        Log("CheckRegKey: wrong datatype");
                    }
                }
            }
            catch (Exception ex)
            {
                Log(String.Format("CheckRegKey: {0}", ex));
            }
        }

        private void Log(string txt)
        {
            try
            {
                // This call does nothing if the folder already exists.
                Directory.CreateDirectory("C:/Temp");

                // The timestamp is 14 digits followed by a colon, so each line has the form
                // "yyyyMMddHHmmss:Install".
                File.AppendAllText("C:/Temp/Install.log", DateTime.Now.ToString("yyyyMMddHHmmss:") + txt + Environment.NewLine);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        ///   Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
