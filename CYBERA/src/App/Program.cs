using System;
using System.Collections.Generic;
using System.Configuration;
using System.Reflection;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using CYBERA;

using Serilog;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Resources;
using System.Globalization;
using System.Text;
using System.Security.Cryptography;

namespace App {
    static class Program {
        internal static Form_Main MainForm;
        static string appName = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().GetName().Name);

        [STAThread]
        static void Main(string[] args) {
            bool createdNew = true;

            using (Mutex mutex = new System.Threading.Mutex(true, appName + Localization.StringTable.MutexNameSuffix(), out createdNew)) {
                if (createdNew) {
                    NamedPipeServerStream server = new NamedPipeServerStream(appName + Localization.StringTable.PipeNameSuffix(), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
                    server.BeginWaitForConnection(new AsyncCallback(OnPipeConnection), server);

                    CYBERA.Settings.Create(new Customize(appName));

                    AppLogger.Instance();
                    Logger2.Instance();

                    Application.ThreadException += Logger2.OnThreadException;
                    Application.EnableVisualStyles();
                    Application.SetCompatibleTextRenderingDefault(false);
                    Application.Run(MainForm = new Form_Main(args));
                    Log.CloseAndFlush();
                    server.Close();
                }
                else if (args.Length > 0) {
                    NamedPipeClientStream client = new NamedPipeClientStream(Localization.StringTable.StringSlot069(), appName + Localization.StringTable.PipeNameSuffix(), PipeDirection.InOut);
                    client.Connect();
                    using (BinaryWriter writer = new BinaryWriter(client, Encoding.UTF8, true)) {
                        writer.Write(args.Length);
                        foreach (string arg in args) {
                            writer.Write(arg ?? string.Empty);
                        }
                    }
                    client.Close();
                }
                else {
                    MessageBox.Show(Localization.StringTable.AlreadyRunningMessage(), Localization.StringTable.AlreadyRunningCaption(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
        }

        private static void OnPipeConnection(IAsyncResult result) {
            NamedPipeServerStream server = result.AsyncState as NamedPipeServerStream;
            try {
                server.EndWaitForConnection(result);
            }
            catch (ObjectDisposedException) {
                return;
            }

            List<string> received = new List<string>();
            try {
                using (BinaryReader reader = new BinaryReader(server, Encoding.UTF8, true)) {
                    int count = reader.ReadInt32();
                    if (count < 0) {
                        received = null;
                    }
                    else {
                        for (int index = 0; index < count; index++) {
                            received.Add(reader.ReadString());
                        }
                    }
                }
            }
            catch (IOException) {
                received = null;
            }
            if (received != null) {
                ForwardArgs(received.ToArray());
            }
            server.Close();

            server = new NamedPipeServerStream(appName + Localization.StringTable.PipeNameSuffix(), PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            server.BeginWaitForConnection(new AsyncCallback(OnPipeConnection), server);
        }

        private static void ForwardArgs(string[] args) {
            Form_Main form = MainForm;
            if (form != null) {
                form.ReceiveCmdlineFromOtherInstance(args);
            }
        }

    }


    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "17.0.0.0"), DebuggerNonUserCode]
    internal class ImageResources {

		private static ResourceManager resourceManager;

		private static CultureInfo culture;

        internal ImageResources() {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static ResourceManager ResourceManager {
            get {
                if (resourceManager == null) {
                    resourceManager = new ResourceManager("A.J", typeof(ImageResources).Assembly);
                }

                return resourceManager;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static CultureInfo Culture {
            get {
                return culture;
            }
            set {
                culture = value;
            }
        }

        [SpecialName]
        internal static Bitmap GetBitmap() {
            return (Bitmap)ImageResources.ResourceManager.GetObject(Localization.StringTable.BitmapResourceKey(), ImageResources.culture);
        }

        [SpecialName]
        internal static Icon GetIcon() {
            return (Icon)ImageResources.ResourceManager.GetObject(Localization.StringTable.IconResourceKey(), ImageResources.culture);
        }

        [SpecialName]
        internal static Icon GetIconSecondary() {
            return (Icon)ImageResources.ResourceManager.GetObject(Localization.StringTable.IconSecondaryResourceKey(), ImageResources.culture);
        }

        [SpecialName]
        internal static Icon GetIconTertiary() {
            return (Icon)ImageResources.ResourceManager.GetObject(Localization.StringTable.IconTertiaryResourceKey(), ImageResources.culture);
        }

        [SpecialName]
        internal static Icon GetIconQuaternary() {
            return (Icon)ImageResources.ResourceManager.GetObject(Localization.StringTable.IconQuaternaryResourceKey(), ImageResources.culture);
        }
    }
}

namespace App {

    [GeneratedCode("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator", "17.11.0.0")]
    internal sealed class AppSettings : ApplicationSettingsBase {

        private static AppSettings defaultInstance = (AppSettings)(Synchronized(new AppSettings()));

        [SpecialName]
        public static AppSettings Default() {
            return defaultInstance;
        }

        public AppSettings() {
        }
    }
}

namespace App {
    class Logger2 {

        private static Logger2 instance;

        [SpecialName]
        public static Logger2 Instance() {
            return instance ?? (instance = new Logger2());
        }

        private static bool devMode = false;

        private static string keySource = Localization.StringTable.LogKeySource();

        [SpecialName]
        public static string GetLogPrefix() {
            return logPrefix;
        }

        private static string logPrefix = Localization.StringTable.LogPrefixText();

        private static byte[] key = System.Text.Encoding.UTF8.GetBytes(keySource);

        private static byte[] iv = System.Text.Encoding.UTF8.GetBytes(keySource);

        public static void Fatal(string message) {
            Log.Fatal(message);
        }

        public static void Error(string message) {
            Log.Error(message);
        }

        public static void Warn(string message) {
            Log.Warning(message);
        }

        public static void Info(string message) {
            if (Settings.LogLevel >= Settings.LogLevels.Information) {
                Log.Information(message);
            }
        }

        public static void Debug(string message) {
            if (Settings.LogLevel >= Settings.LogLevels.Debug) {
                if (!Settings.CYBERA_DEV_String.Contains(Localization.StringTable.DevModeMarker()) && !devMode) {
                    Log.Debug(logPrefix + Encrypt(message));
                }
                else {
                    Log.Debug(message);
                }
            }
        }

        public static void Verbose(string message) {
            if (Settings.LogLevel >= Settings.LogLevels.Verbose) {
                if (!Settings.CYBERA_DEV_String.Contains(Localization.StringTable.DevModeMarker()) && !devMode) {
                    Log.Verbose(logPrefix + Encrypt(message));
                }
                else {
                    Log.Verbose(message);
                }
            }
        }

        /// <summary>
        /// Application.ThreadException: an exception in an event handler is logged and shown. Without
        /// a handler Mono ends the message loop, and so the program (the .NET Framework shows its
        /// exception dialog instead).
        /// </summary>
        public static void OnThreadException(object sender, ThreadExceptionEventArgs e) {
            Error(e.Exception.GetType().Name + ": " + e.Exception.Message);
            TalmeroMessageBox.Show(e.Exception.Message, e.Exception.GetType().Name, MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        public static void SetDevMode(bool enabled) {
            devMode = enabled;
        }

        private static string Encrypt(string text) {
            ICryptoTransform encryptor = DES.Create().CreateEncryptor(key, iv);
            byte[] data = Encoding.Unicode.GetBytes(text);
            return Convert.ToBase64String(encryptor.TransformFinalBlock(data, 0, data.Length));
        }

        public static string Decrypt(string text) {
            ICryptoTransform decryptor = DES.Create().CreateDecryptor(key, iv);
            byte[] data = Convert.FromBase64String(text);
            byte[] plain = decryptor.TransformFinalBlock(data, 0, data.Length);
            return Encoding.Unicode.GetString(plain);
        }
    }
}
