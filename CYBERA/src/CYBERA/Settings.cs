/*
 * Keeps the application's settings in one static SettingParameter object. A single Create call
 * loads it from a DES-encrypted XML file under the user's local application data folder, falling
 * back to a backup copy and then to defaults. Everything else is static accessors that read or
 * change that object in memory, and nothing reaches disk until Save runs. Protocol presets get a
 * second, derived view: ProtocolPreset() adds missing protocol types, clamps their address ranges
 * and builds a dictionary that shares the same preset objects. Per-window data lives in lists
 * searched by name, and most setters append an entry when none matches.
 */
using App;
using Serilog;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CYBERA
{
    /// <summary>
    /// All data is static; the one instance exists so that its constructor loads the files once,
    /// and Instance only checks that Create has run.
    /// </summary>
    public sealed class Settings
    {
        /// <summary>
        /// Holds every value that Save writes; LoadSettings replaces the whole object, so
        /// references taken from it before loading point at the old one.
        /// </summary>
        private static SettingParameter settingParameter = new SettingParameter();
        /// <summary>
        /// Loaded from the plain CYBERA_DEV.xml only after the main settings, so the Save calls
        /// made while constructing still see an empty CYBERA_DEV string.
        /// </summary>
        private static DevSettings devSettings = new DevSettings();
        /// <summary>
        /// Set only when LoadSettings fails, and read through StatusMessage.
        /// </summary>
        private static string statusMessage = string.Empty;
        /// <summary>
        /// A session-only level that, when not UL_NUL, overrides the stored level in UserLevel; it
        /// is never saved.
        /// </summary>
        private static UserLevel2 currentUserLevel = UserLevel2.UL_NUL;
        /// <summary>
        /// Rebuilt by ProtocolPreset(); empty until then, so IsProtocolActive and
        /// ProtocolPreset(type) find nothing before that first call.
        /// </summary>
        private static Dictionary<PROTOCOL, ProtocolSettings> protocolSettings = new Dictionary<PROTOCOL, ProtocolSettings>();
        /// <summary>
        /// The one instance made by Create.
        /// </summary>
        private static Settings talmeroSettings = null;
        /// <summary>
        /// Lock object for the Instance getter.
        /// </summary>
        private static readonly object obj = new object();
        /// <summary>
        /// Appended to ApplShortName for the main settings file; the backup name uses
        /// settingsBakName and gets no extension.
        /// </summary>
        private const string settingsExt = ".set";
        private const string settingsBakName = "_bak";
        private const string CYBERA_DEV_xmlName = "CYBERA_DEV.xml";
        private const string logDirName = "Log";
        /// <summary>
        /// Extension of the log file name built by GetLogFileName.
        /// </summary>
        public const string TALMERO_LOGFILE_EXT = ".mlog";
        private const string scopePngDirName = "ScopePNG";
        private const string scopeCsvDirName = "ScopeCSV";
        /// <summary>
        /// Stored by the constructor; the path helpers read Customize's static members directly.
        /// </summary>
        private static Customize customize;

        /// <summary>
        /// Throws until Create has run, so Create must come first at startup before any access
        /// through this property.
        /// </summary>
        public static Settings Instance
        {
            get
            {
                lock(obj)
                {
                    if(talmeroSettings == null)
                        throw new Exception("Settings not inizialised. Create Instance first.");

                    return talmeroSettings;
                }
            }
        }

        /// <summary>
        /// Loads or creates the settings files; a second call throws instead of reloading.
        /// </summary>
        public static void Create(Customize cst)
        {
            if (talmeroSettings != null)
                throw new Exception("Settings already inizialised, call Create only once.");

            talmeroSettings = new Settings(cst);
        }

        /// <summary>
        /// Blocks construction without a Customize argument.
        /// </summary>
        private Settings()
        {
            throw new Exception("Use Settings(string) instead");
        }

        /// <summary>
        /// With an existing file, the loaded content is written back as the backup, so the backup
        /// holds what loaded at the last start. Without a file, defaults are saved first so the
        /// load below reads a real file. The developer file is read last, after both Save calls.
        /// </summary>
        private Settings(Customize cst)
        {
            customize = cst;

            string file = GetSettingsFileName();
            string devFile = GetDevSettingsFileName();

            if (System.IO.File.Exists(file))
            {
                LoadSettings(file);
                Save(true); // true -> backup file
            }
            else
            {
                Save();
                LoadSettings(file);
            }

            if (System.IO.File.Exists(devFile))
                LoadDevSettings(devFile);
        }

        /// <summary>
        /// Returns a readable dump, one list entry per line: the file and both paths, each window
        /// preset as type and name, each watch list with its parameter numbers joined by commas,
        /// and each three-page watch set.
        /// </summary>
        public static void GetInfo(out List<string> strList)
        {
            strList = new List<string>();
            strList.Add("File:     " + GetSettingsFileName());
            strList.Add("Par-Path: " + settingParameter.parameterPath);
            strList.Add("Fw-Path:  " + settingParameter.mfwPath);
            strList.Add("WndPresetList:");
            foreach (WndPreset item in settingParameter.wndPreset)
                strList.Add(string.Format("  {0} - {1}", item.type, item.Name));
            strList.Add("WatchPresetList:");
            foreach (WatchPreset item in settingParameter.watchPreset)
                strList.Add(item.windowName + " - " + string.Join(",", item.parameterList.ToArray()));

            foreach (WatchPresetPages item in settingParameter.watchPresetPages)
            {
                // A page set may have no window name; an empty line is written for it.
                strList.Add(item.windowName ?? "");
                strList.Add("  Page 1: " + string.Join(",", item.watchPage1.ToArray()));
                strList.Add("  Page 2: " + string.Join(",", item.watchPage2.ToArray()));
                strList.Add("  Page 3: " + string.Join(",", item.watchPage3.ToArray()));
            }
        }

        /// <summary>
        /// Builds the per-user folder from LocalApplicationData plus the company and application
        /// sub-directories, and creates it on every call so callers can write into it at once.
        /// </summary>
        public static string GetUserPath()
        {
            string TalmeroWorkPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                Customize.CompanyDirectory,
                Customize.ApplSubDirectory);
            Directory.CreateDirectory(TalmeroWorkPath);
            return TalmeroWorkPath;
        }

        /// <summary>
        /// Scope images default to the desktop; ScopePngPath uses this only when its stored path is
        /// empty.
        /// </summary>
        private static string GetScopePngPath()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            return desktop;
        }

        /// <summary>
        /// Same desktop fallback for CSV exports, used by ScopeCsvPath.
        /// </summary>
        private static string GetScopeCsvPath()
        {
            string desktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            Directory.CreateDirectory(desktop);
            return desktop;
        }

        /// <summary>
        /// Unlike GetUserPath, this does not create the Log folder itself.
        /// </summary>
        public static string GetLogPath()
        {
            return Path.Combine(GetUserPath(), logDirName);
        }

        public static string GetLogFileName()
        {
            return Path.Combine(GetUserPath(), logDirName, Customize.ApplShortName + TALMERO_LOGFILE_EXT);
        }

        /// <summary>
        /// With bak set, the name is ApplShortName plus "_bak" with no extension; otherwise it is
        /// ApplShortName plus ".set".
        /// </summary>
        public static string GetSettingsFileName(bool bak = false)
        {
            string path = Path.Combine(GetUserPath(), bak ? Customize.ApplShortName + settingsBakName : Customize.ApplShortName + settingsExt);
            return path;
        }

        private string GetDevSettingsFileName()
        {
            // The developer file sits beside the settings file in the user folder.
            string path = Path.Combine(GetUserPath(), CYBERA_DEV_xmlName);
            return path;
        }

        /// <summary>
        /// Reads the encrypted file, then repairs the folder paths and drops layouts from old
        /// versions; any exception inside resets to defaults and saves them.
        /// </summary>
        private void LoadSettings(string fileName)
        {
            if (fileName != string.Empty)
            {
                try
                {
                    // ReadEncryptedXML returns null rather than throwing, and that null is what
                    // sends a damaged main file on to the backup below.
                    settingParameter = ReadEncryptedXML<SettingParameter>(fileName, "SettingExample");

                    if (settingParameter == null)
                    {
                        // If the backup is missing or unreadable too, settingParameter stays null
                        // and the next check throws, which lands in the catch block and starts
                        // from defaults.
                        fileName = GetSettingsFileName(true);
                        if (System.IO.File.Exists(fileName))
                            settingParameter = ReadEncryptedXML<SettingParameter>(fileName, "SettingExample");
                    }

                    // Folders that are empty or no longer exist fall back to the user's Documents
                    // folder.
                    if ((settingParameter.mfwPath.Length == 0) || (!Directory.Exists(settingParameter.mfwPath)))
                        settingParameter.mfwPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    if ((settingParameter.parameterPath.Length == 0) || (!Directory.Exists(settingParameter.parameterPath)))
                        settingParameter.parameterPath = System.Environment.GetFolderPath(Environment.SpecialFolder.Personal);

                    // talmeroVersion is major*100+minor of the build that last saved, so a file
                    // from 4.90 (490) loses its window positions and watch lists, while 5.00 (500)
                    // and later keep them.
                    if(settingParameter.talmeroVersion < 500)
                    {
                        ClearWindowPositions();
                        ClearWatchEntries();
                    }


                }
                catch (System.Exception ex)
                {
                    // fileName may by now name the backup, since it is reassigned above;
                    // Save(false) then writes the fresh defaults over the main file.
                    Logger2.Error("Could not decrypt settings file. New settings file created: " + ex.Message);
                    settingParameter = new SettingParameter();
                    statusMessage = "Settings file " + fileName + " could not be loaded: ";
                    Save(false);
                }
            }
        }

        /// <summary>
        /// Reads the plain, unencrypted developer XML; on failure the stream is closed and
        /// devSettings keeps its default with an empty CYBERA_DEV.
        /// </summary>
        private void LoadDevSettings(String fileName)
        {
            if (fileName != string.Empty)
            {
                System.Xml.Serialization.XmlSerializer s = new System.Xml.Serialization.XmlSerializer(typeof(DevSettings));
                FileStream myFileStream = new FileStream(fileName, FileMode.Open);
                try
                {
                    // Call the Deserialize method to restore the object's state. 
                    devSettings = (DevSettings)s.Deserialize(myFileStream);
                    myFileStream.Close();
                }
                catch (System.Exception e)
                {
                    Logger2.Error("Could not decrypt dev settings file: " + e.Message);
                    myFileStream.Close();
                }
            }
        }

        /// <summary>
        /// Writes the main file, or the backup when bak is set; a read-only target only shows a
        /// warning, and nothing is written.
        /// </summary>
        public static void Save(bool bak = false)
        {
            string file = GetSettingsFileName(bak);

            FileInfo fileInfo = new FileInfo(file);
            if (fileInfo.Exists && fileInfo.IsReadOnly)
            {
                TalmeroMessageBox.Show("System setting file " + file + " is read only. Settings are not saved", "Warning",
                      MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            if (file != string.Empty)
            {
                // Save version info
                string[] verStr = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString().Split('.');
                settingParameter.talmeroVersion = (Convert.ToInt32(verStr[0]) * 100) + Convert.ToInt32(verStr[1]); // 5.30 -> 530

                // ReadEncryptedXML must get the same keyStr, or the saved file can no longer be
                // loaded.
                WriteEncryptedXML<SettingParameter>(file, settingParameter, "SettingExample");

                // Only for development
                if (CYBERA_DEV_String.Contains("true"))
                {
                    // The copy is named like the target without its extension plus
                    // "_cleartext.xml", e.g. X.set gives X_cleartext.xml and the backup X_bak
                    // gives X_bak_cleartext.xml.
                    string dirPath = Path.GetDirectoryName(file);
                    string clearTextFilePath = Path.Combine(dirPath, Path.GetFileNameWithoutExtension(file) + "_cleartext.xml");
                    System.Xml.Serialization.XmlSerializer x = new System.Xml.Serialization.XmlSerializer(typeof(SettingParameter));
                    var xf = new StreamWriter(clearTextFilePath);
                    x.Serialize(xf, settingParameter);   // Serialize settings to clearTextFile
                    xf.Close();
                }
            }
        }

        /// <summary>
        /// Serializes value as XML through a DES CryptoStream, with the key from a fixed string and
        /// the IV from keyStr. FileMode.Create truncates any existing file. Errors are only logged,
        /// so Save cannot tell that writing failed.
        /// </summary>
        private static void WriteEncryptedXML<T>(string filePath, T value, string keyStr)
        {
            try
            {
                var key = new UTF8Encoding().GetBytes("00000000");              // init static string part of key
                var iv = new UTF8Encoding().GetBytes(keyStr);                   // init individual part of settings file key
                ICryptoTransform ct = new DESCryptoServiceProvider().CreateEncryptor(key, iv);

                using (FileStream fs = System.IO.File.Open(filePath, FileMode.Create))
                {
                    // Disposing the CryptoStream writes the final padded block; the nested using
                    // closes it before the file stream.
                    using (CryptoStream cs = new CryptoStream(fs, ct, CryptoStreamMode.Write))
                    {
                        var xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
                        xs.Serialize(cs, value);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger2.Error("Could not encrypt xml settings file: " + ex.Message);
            }
        }

        /// <summary>
        /// Reverses WriteEncryptedXML. Any failure, such as a missing file, a different keyStr or
        /// broken XML, is logged and returns default(T), which is null for the settings class.
        /// </summary>
        private static T ReadEncryptedXML<T>(string filePath, string keyStr)
        {
            try
            {
                var key = new UTF8Encoding().GetBytes("00000000");              // init static string part of key
                var iv = new UTF8Encoding().GetBytes(keyStr);                   // init individual part of settings file key
                ICryptoTransform ct = new DESCryptoServiceProvider().CreateDecryptor(key, iv);

                // FileShare.Read lets other readers open the file at the same time.
                using (FileStream fs = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (CryptoStream cs = new CryptoStream(fs, ct, CryptoStreamMode.Read))
                    {
                        var xs = new System.Xml.Serialization.XmlSerializer(typeof(T));
                        return (T)xs.Deserialize(cs);
                    }
                }
            }
            catch (System.Exception ex)
            {
                Logger2.Error("Could not decrypt xml settings file: " + ex.Message);
            }
            return default(T);
        }

        /// <summary>
        /// Adds a default preset for each of the six known protocol types missing from the saved
        /// list, then clamps every preset and builds a fresh dictionary from them. Each entry's
        /// preset is the same object as in the saved list, so changes made through the dictionary
        /// reach the next Save.
        /// </summary>
        public static Dictionary<PROTOCOL, ProtocolSettings> ProtocolPreset()
        {
            // Cleared in place rather than replaced, so whoever holds this dictionary sees it
            // refilled.
            protocolSettings.Clear();         // update protocolSettings

            // Verify settingParameter.protocolPreset
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.TALMERO)))
            {
                // Of the defaults only TALMERO and PD16 start active, and every default address
                // range is 1 to 10.
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.TALMERO,       // TALMERO-Protocol 1
                    active = true,
                    adrMin = 1,
                    adrMax = 10
                };
                settingParameter.protocolPreset.Add(protPreset);
            }
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.TALMERO_PLC)))
            {
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.TALMERO_PLC,   // TALMERO-Protocol 1 (PLC)
                    active = false,
                    adrMin = 1,
                    adrMax = 10
                };
                settingParameter.protocolPreset.Add(protPreset);
            }
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.TALMERO_TCP)))
            {
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.TALMERO_TCP,   // TALMERO-Protocol TCP/IP
                    active = false,
                    adrMin = 1,
                    adrMax = 10
                };
                settingParameter.protocolPreset.Add(protPreset);
            }
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.PD16)))
            {
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.PD16,       // Profi-Drive (16Bit)
                    active = true,
                    adrMin = 1,
                    adrMax = 10
                };
                settingParameter.protocolPreset.Add(protPreset);
            }
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.PD32)))
            {
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.PD32,       // Profi-Drive (32Bit)
                    active = false,
                    adrMin = 1,
                    adrMax = 10
                };
                settingParameter.protocolPreset.Add(protPreset);
            }
            if (!settingParameter.protocolPreset.Any(d => (d.type == PROTOCOL.MODBUS)))
            {
                var protPreset = new ProtPreset
                {
                    type = PROTOCOL.MODBUS,     // MODBUS
                    active = false,
                    adrMin = 1,
                    adrMax = 10,
                    baudrate = 19200,           // 19.2kbit/s (ModbusProtocol.baudrateList)
                    parity = 2                  // Even (ModbusProtocol.parityList)
                };
                settingParameter.protocolPreset.Add(protPreset);
            }

            // fill protocolSettings (ProtocolSettings) using settingParameter.protocolPreset (List<ProtPreset>)
            foreach (var pPreset in settingParameter.protocolPreset)
            {
                // Protocols not listed in Customize.Protocols stay in the dictionary but
                // invisible; a type with no case keeps visible false.
                var prot = new ProtocolSettings();
                switch (pPreset.type)
                {
                    case PROTOCOL.TALMERO:
                        // TALMERO and PD32 addresses are clamped to 1..255; if the clamped minimum
                        // still exceeds the maximum, the minimum resets to 1, e.g. min 300 and max
                        // 20 become 255 and 20, then 1 and 20.
                        if (pPreset.adrMin < 1)
                            pPreset.adrMin = 1;
                        if (pPreset.adrMin > 255)
                            pPreset.adrMin = 255;
                        if (pPreset.adrMax < 1)
                            pPreset.adrMax = 1;
                        if (pPreset.adrMax > 255)
                            pPreset.adrMax = 255;
                        if (pPreset.adrMin > pPreset.adrMax)
                            pPreset.adrMin = 1;

                        prot.visible = Customize.Protocols.Contains(PROTOCOL.TALMERO);
                        break;
                    case PROTOCOL.TALMERO_PLC:
                        prot.visible = Customize.Protocols.Contains(PROTOCOL.TALMERO_PLC);
                        break;
                    case PROTOCOL.TALMERO_TCP:
                        // The TCP variant also needs the expert user level, read through
                        // UserLevel, so a temporary level can show or hide it.
                        prot.visible = Customize.Protocols.Contains(PROTOCOL.TALMERO_TCP) && (UserLevel >= UserLevel2.UL_EXPERT);
                        break;
                    case PROTOCOL.PD16:
                        // PD16 allows 1..127, so min 0 and max 200 become 1 and 127.
                        if (pPreset.adrMin < 1)
                            pPreset.adrMin = 1;
                        if (pPreset.adrMin > 127)
                            pPreset.adrMin = 127;
                        if (pPreset.adrMax < 1)
                            pPreset.adrMax = 1;
                        if (pPreset.adrMax > 127)
                            pPreset.adrMax = 127;
                        if (pPreset.adrMin > pPreset.adrMax)
                            pPreset.adrMin = 1;

                        prot.visible = Customize.Protocols.Contains(PROTOCOL.PD16);
                        break;
                    case PROTOCOL.PD32:
                        if (pPreset.adrMin < 1)
                            pPreset.adrMin = 1;
                        if (pPreset.adrMin > 255)
                            pPreset.adrMin = 255;
                        if (pPreset.adrMax < 1)
                            pPreset.adrMax = 1;
                        if (pPreset.adrMax > 255)
                            pPreset.adrMax = 255;
                        if (pPreset.adrMin > pPreset.adrMax)
                            pPreset.adrMin = 1;

                        // PD32 follows the saved pd32Visible flag instead of Customize.Protocols.
                        prot.visible = PD32Visible;
                        break;
                    case PROTOCOL.MODBUS:
                        // MODBUS allows 1..247; a baud rate or parity not found in
                        // ModbusProtocol's lists falls back to 19200 and 2.
                        if (pPreset.adrMin < 1)
                            pPreset.adrMin = 1;
                        if (pPreset.adrMin > 247)
                            pPreset.adrMin = 247;
                        if (pPreset.adrMax < 1)
                            pPreset.adrMax = 1;
                        if (pPreset.adrMax > 247)
                            pPreset.adrMax = 247;
                        if (pPreset.adrMin > pPreset.adrMax)
                            pPreset.adrMin = 1;
                        if (ModbusProtocol.baudrateList.FindIndex(b => (b.Value == pPreset.baudrate)) < 0)
                            pPreset.baudrate = 19200;
                        if (ModbusProtocol.parityList.FindIndex(b => (b.Value == pPreset.parity)) < 0)
                            pPreset.parity = 2;

                        prot.visible = Customize.Protocols.Contains(PROTOCOL.MODBUS);
                        break;
                    default:
                        break;
                }

                prot.preset = pPreset;
                // Dictionary.Add throws on a repeated key, so the saved list must hold each
                // protocol type only once.
                protocolSettings.Add(pPreset.type, prot);   // Add ProtocolSettings
            }

            return protocolSettings;
        }

        /// <summary>
        /// True only for a type that is in the dictionary, active and visible; before
        /// ProtocolPreset() has run it is false for every type.
        /// </summary>
        public static bool IsProtocolActive(PROTOCOL type)
        {
            if (protocolSettings.ContainsKey(type) && protocolSettings[type].preset.active && protocolSettings[type].visible)
                return true;
            else
                return false;
        }

        /// <summary>
        /// Returns the shared entry, not a copy, or null for a type that ProtocolPreset() did not
        /// add.
        /// </summary>
        public static ProtocolSettings ProtocolPreset(PROTOCOL type)
        {
            if (protocolSettings.ContainsKey(type))
                return protocolSettings[type];
            return null;
        }

        /// <summary>
        /// Adopts value as the dictionary and copies its presets back into the saved list by type;
        /// types not already in the list are not added to it.
        /// </summary>
        public static void ProtocolPreset(Dictionary<PROTOCOL, ProtocolSettings> value)
        {
            protocolSettings = value;

            // update Settings.protocolPreset
            var protType = PROTOCOL.UNDEFINED;
            for (int i = 0; i < settingParameter.protocolPreset.Count; i++)
            {
                protType = settingParameter.protocolPreset[i].type;
                if (value.ContainsKey(protType))
                    settingParameter.protocolPreset[i] = value[protType].preset;
            }
        }

        /// <summary>
        /// When the saved list lacks the type, neither the list nor the dictionary changes.
        /// </summary>
        public static void ProtocolPreset(PROTOCOL type, ProtocolSettings prot)
        {
            // update data in dictionary protocolSettings
            var ind = settingParameter.protocolPreset.FindIndex(d => (d.type == type));
            if (ind != -1)
            {
                protocolSettings[type] = prot;
                // update data in protocolPreset
                settingParameter.protocolPreset[ind] = prot.preset;
            }
        }

        /// <summary>
        /// Only the TCP protocol has an address; an empty one is set to the loopback address and
        /// kept, so the next Save stores it.
        /// </summary>
        public static string IpAddress(PROTOCOL type)
        {
            if (type == PROTOCOL.TALMERO_TCP)
            {
                if (string.IsNullOrEmpty(settingParameter.ipAddress))
                    settingParameter.ipAddress = "127.0.0.1";
                return settingParameter.ipAddress;
            }
            else
                return string.Empty;
        }

        /// <summary>
        /// Calls for other protocol types are ignored.
        /// </summary>
        public static void IpAddress(PROTOCOL type, string ip)
        {
            if (type == PROTOCOL.TALMERO_TCP)
                settingParameter.ipAddress = ip;
        }

        public static string StatusMessage
        {
            get { return statusMessage; }
        }

        public static string ParameterPath
        {
            get { return settingParameter.parameterPath; }
            set { settingParameter.parameterPath = value; }
        }

        public static string MfwPath
        {
            get { return settingParameter.mfwPath; }
            set { settingParameter.mfwPath = value; }
        }

        /// <summary>
        /// Reading yields the temporary level while one is set (not UL_NUL), otherwise the stored
        /// one. Writing changes only the stored level, so a set TmpUserLevel hides the change until
        /// it is reset to UL_NUL.
        /// </summary>
        public static UserLevel2 UserLevel
        {
            get { return currentUserLevel == UserLevel2.UL_NUL ? (UserLevel2)settingParameter.UL : currentUserLevel; }
            set { settingParameter.UL = (int)value; }
        }

        /// <summary>
        /// Not saved; set it back to UL_NUL to return to the stored level.
        /// </summary>
        public static UserLevel2 TmpUserLevel
        {
            get { return currentUserLevel; }
            set { currentUserLevel = value; }
        }

        /// <summary>
        /// Returns the saved list itself, so changes to it are saved too.
        /// </summary>
        public static List<bool> UserLevelUnlocked()
        {
            return settingParameter.unlockedUser;
        }

        public static void UserLevelUnlocked(List<bool> ulUnlocked)
        {
            settingParameter.unlockedUser = ulUnlocked;
        }

        public static bool LogFile
        {
            get { return settingParameter.logfile; }
            set { settingParameter.logfile = value; }
        }

        /// <summary>
        /// Stored as an int; a cast to an enum does not check the value, so any integer from the
        /// file comes back as a LOGLEVEL.
        /// </summary>
        public static LOGLEVEL LogLevel
        {
            get { return (LOGLEVEL)settingParameter.loglevel; }
            set { settingParameter.loglevel = (int)value; }
        }

        /// <summary>
        /// The setter also updates the PD32 dictionary entry if ProtocolPreset() has built one, so
        /// the change shows without rebuilding.
        /// </summary>
        public static bool PD32Visible
        {
            get { return settingParameter.pd32Visible; }
            set 
            {
                settingParameter.pd32Visible = value;
                if(protocolSettings.ContainsKey(PROTOCOL.PD32))
                    protocolSettings[PROTOCOL.PD32].visible = value;
            }
        }

        /// <summary>
        /// Save writes a clear-text copy whenever this text contains "true".
        /// </summary>
        public static string CYBERA_DEV_String
        {
            get { return devSettings.CYBERA_DEV; }
        }

        /// <summary>
        /// Returns the first preset whose window name matches, otherwise a new one that is not in
        /// the list; changes to that new one are kept only after passing it to the setter.
        /// </summary>
        public static ScopePreset ScopePresets(string windowName)
        {
            foreach (var preset in settingParameter.scopePreset)
            {
                if (preset.wndName == windowName)
                    return preset;
            }
            return new ScopePreset();
        }

        /// <summary>
        /// Replaces the first match by window name, or appends newPreset.
        /// </summary>
        public static void ScopePresets(string windowName, ScopePreset newPreset)
        {
            for (int i = 0; i < settingParameter.scopePreset.Count; i++)
            {
                if (settingParameter.scopePreset[i].wndName == windowName)
                {
                    settingParameter.scopePreset[i] = newPreset;
                    return;
                }
            }
            // if not found append
            settingParameter.scopePreset.Add(newPreset);
        }

        /// <summary>
        /// Window entries are matched by name only here, whereas Bounds also compares the window
        /// type.
        /// </summary>
        public static bool ReOpen(string name)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                    return wndPreset.reopen;
            }
            return false;
        }

        /// <summary>
        /// An entry appended here keeps the default window type, so Bounds for this name with
        /// another type will not match it and appends a separate entry.
        /// </summary>
        public static void ReOpen(string name, bool reopen)
        {
            bool done = false;
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                {
                    wndPreset.reopen = reopen;
                    done = true;
                    break;
                }
            }
            if (!done)
            {
                var newSet = new WndPreset();
                newSet.Name = name;
                newSet.reopen = reopen;
                settingParameter.wndPreset.Add(newSet);
            }
        }

        /// <summary>
        /// Returns an empty, all-zero rectangle and Normal state when no entry matches both type
        /// and name.
        /// </summary>
        public static Rectangle Bounds(WndType type,string name, out FormWindowState WndState)
        {
            Rectangle rect = new Rectangle();
            WndState = FormWindowState.Normal;

            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if ((wndPreset.type == type) && (wndPreset.Name == name))
                {
                    rect.X = wndPreset.X;
                    rect.Y = wndPreset.Y;
                    rect.Height = wndPreset.Height;
                    rect.Width = wndPreset.Width;
                    WndState = wndPreset.WndState;
                    
                    break;
                }
            }
            return rect;
        }

        /// <summary>
        /// Updates the first entry matching both type and name, or appends a new one holding the
        /// bounds and state.
        /// </summary>
        public static void Bounds(WndType type,string name, Rectangle rect, FormWindowState WndState)
        {
            bool done = false;
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if ((wndPreset.type == type) && (wndPreset.Name == name))
                {
                    wndPreset.X = rect.X;
                    wndPreset.Y = rect.Y;
                    wndPreset.Height = rect.Height;
                    wndPreset.Width = rect.Width;
                    wndPreset.WndState = WndState;
                    done = true;
                    break;
                }
            }
            if (!done)
            {
                var newSet = new WndPreset();
                newSet.Name = name;
                newSet.type = type;
                newSet.X = rect.X;
                newSet.Y = rect.Y;
                newSet.Height = rect.Height;
                newSet.Width = rect.Width;
                newSet.WndState = WndState;
                settingParameter.wndPreset.Add(newSet);
            }
        }

        /// <summary>
        /// Gives 0 when no window entry has this name.
        /// </summary>
        public static int AkfLanguage(string name)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                    return wndPreset.akfLngIdx;
            }
            return 0;
        }

        /// <summary>
        /// Updates the first entry with this name, or appends one that holds only the name and
        /// index.
        /// </summary>
        public static void AkfLanguage(string name, int lngIdx)
        {
            bool done = false;
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                {
                    wndPreset.akfLngIdx = lngIdx;
                    done = true;
                    break;
                }
            }
            if (!done)
            {
                var newSet = new WndPreset();
                newSet.Name = name;
                newSet.akfLngIdx = lngIdx;
                settingParameter.wndPreset.Add(newSet);
            }
        }

        /// <summary>
        /// Gives 0 when no window entry has this name.
        /// </summary>
        public static int ParGroup(string name)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                    return wndPreset.parGroup;
            }
            return 0;
        }

        public static void ParGroup(string name, int pGrp)
        {
            bool done = false;
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                {
                    wndPreset.parGroup = pGrp;
                    done = true;
                    break;
                }
            }
            if (!done)
            {
                var newSet = new WndPreset();
                newSet.Name = name;
                newSet.parGroup = pGrp;
                settingParameter.wndPreset.Add(newSet);
            }
        }

        /// <summary>
        /// Returns string.Empty only for an unknown window; a known window whose file was never set
        /// returns its null field.
        /// </summary>
        public static string ParameterFile(string name)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                    return wndPreset.parameterFile;
            }
            return string.Empty;	// If window not found.
        }

        /// <summary>
        /// Unlike most per-window setters, this never appends: an unknown name changes nothing.
        /// </summary>
        public static void ParameterFile(string name, string file)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                {
                    wndPreset.parameterFile = file;
                    return;
                }
            }
        }

        public static bool ParameterImportRemember(string name)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                    return wndPreset.parameterImportRemember;
            }
            return false;
        }

        /// <summary>
        /// Also ignores unknown names instead of appending.
        /// </summary>
        public static void ParameterImportRemember(string name, bool rem)
        {
            foreach (var wndPreset in settingParameter.wndPreset)
            {
                if (wndPreset.Name == name)
                {
                    wndPreset.parameterImportRemember = rem;
                    return;
                }
            }
        }

        /// <summary>
        /// Resets the flag for every window at once.
        /// </summary>
        public static void ClearParameterImportRemember()
        {
            foreach (var wndPreset in settingParameter.wndPreset)
                wndPreset.parameterImportRemember = false;
        }

        /// <summary>
        /// LoadSettings also calls this for files saved before version 500.
        /// </summary>
        public static void ClearWindowPositions()
        {
            settingParameter.wndPreset.Clear();
        }

        /// <summary>
        /// Clears both the single watch lists and the three-page sets.
        /// </summary>
        public static void ClearWatchEntries()
        {
            settingParameter.watchPreset.Clear();
            settingParameter.watchPresetPages.Clear();
        }

        public static void ClearScopeEntries()
        {
            settingParameter.scopePreset.Clear();
        }

        /// <summary>
        /// Stores a new list copied from par, so later changes to par do not reach the settings.
        /// </summary>
        public static void WatchList(string name, ICollection<int> par)
        {
            bool done = false;
            foreach (var watchPreset in settingParameter.watchPreset)
            {
                if (watchPreset.windowName == name)
                {
                    watchPreset.parameterList = par.ToList();
                    done = true;
                    break;
                }
            }
            if (!done)  // no matching name found
            {
                var newPar = new WatchPreset();
                newPar.windowName = name;
                newPar.parameterList = par.ToList();
                settingParameter.watchPreset.Add(newPar);
            }
        }

        /// <summary>
        /// Returns the stored list itself when found, so edits to it change the settings; otherwise
        /// a new empty list.
        /// </summary>
        public static List<int> WatchList(string name)
        {
            List<int> list = new List<int>();
            foreach (var watchPreset in settingParameter.watchPreset)
            {
                if (watchPreset.windowName == name)
                {
                    list = watchPreset.parameterList;
                    break;
                }
            }
            return list;
        }

        /// <summary>
        /// Stores the three lists of presets.watchPage by reference, index 0 to 2 into pages 1 to
        /// 3; the array must hold at least three lists.
        /// </summary>
        public static void WatchPages(WatchTabPages presets)
        {
            bool done = false;
            foreach (var watchPresetPages in settingParameter.watchPresetPages)
            {
                if (watchPresetPages.windowName == presets.windowName)
                {
                    watchPresetPages.watchPage1 = presets.watchPage[0];
                    watchPresetPages.watchPage2 = presets.watchPage[1];
                    watchPresetPages.watchPage3 = presets.watchPage[2];
                    done = true;
                    break;
                }
            }
            if (!done)  // no matching name found
            {
                var page = new WatchPresetPages();
                page.windowName = presets.windowName;
                page.watchPage1 = presets.watchPage[0];
                page.watchPage2 = presets.watchPage[1];
                page.watchPage3 = presets.watchPage[2];
                settingParameter.watchPresetPages.Add(page);
            }
        }

        /// <summary>
        /// Without a match, the result keeps the three empty lists that WatchTabPages starts with.
        /// </summary>
        public static WatchTabPages WatchPages(string name)
        {
            var presets = new WatchTabPages();
            presets.windowName = name;
            foreach (var watchPresetPages in settingParameter.watchPresetPages)
            {
                if (watchPresetPages.windowName == name)
                {
                    presets.watchPage[0] = watchPresetPages.watchPage1;
                    presets.watchPage[1] = watchPresetPages.watchPage2;
                    presets.watchPage[2] = watchPresetPages.watchPage3;
                    break;
                }
            }
            return presets;
        }

        /// <summary>
        /// Returns the saved list itself.
        /// </summary>
        public static List<string> AkfPathList()
        {
            return settingParameter.akfPath;
        }

        public static void AkfPathList(List<string> paths)
        {
            settingParameter.akfPath = paths;
        }

        public static List<string> McgPathList()
        {
            return settingParameter.mcgPath;
        }

        public static void McgPathList(List<string> paths)
        {
            settingParameter.mcgPath = paths;
        }

        /// <summary>
        /// An empty stored path means the desktop folder, so setting an empty string restores that
        /// fallback.
        /// </summary>
        public static string ScopePngPath
        {
            get
            {
                if (settingParameter.scopePngPath.Length > 0)
                    return settingParameter.scopePngPath;
                else
                    return GetScopePngPath();
            }
            set { settingParameter.scopePngPath = value; }
        }

        public static string ScopeCsvPath
        {
            get
            {
                if (settingParameter.scopeCsvPath.Length > 0)
                    return settingParameter.scopeCsvPath;
                else
                    return GetScopeCsvPath();
            }
            set { settingParameter.scopeCsvPath = value; }
        }

        /// <summary>
        /// devSim is null in new settings and in files saved without one, so the first call creates
        /// one and keeps it for Save.
        /// </summary>
        public static DevSim DeviceSimulation()
        {
            if (settingParameter.devSim == null)
                settingParameter.devSim = new DevSim();
            return settingParameter.devSim;
        }

        public static void DeviceSimulation(DevSim dv)
        {
            settingParameter.devSim = dv;
        }

        // Names, sections, formats and texts of the MCG description files (McgFileReader); the
        // section names are switch labels, so they are constants.
        public const string ActiveMCG = "ActiveMCG";
        public const string AddMCG = "AddMCG";
        public const string AddMCGFile = "AddMCGFile";
        public const string ApplicationNameDash = "ApplicationNameDash";
        public const string B = "B";
        public const string BCS = "BCS";
        public const string BCS1 = "BCS1";
        public const string BCS2 = "BCS2";
        public const string BCS3 = "BCS3";
        public const string BitCrypt = "BitCrypt";
        public const string CCCC_ = "CCCC_";
        public const string CRCError = "CRCError";
        public const string CommParams = "[CommParams]";
        public const string CopyCrypt = "CopyCrypt";
        public const string CopyTo = "CopyTo";
        public const string CrcString = "[CrcString]";
        public const string CryptByte = "CryptByte";
        public const string D5 = "D5";
        public const string DebugPars = "DebugPars";
        public const string Device = "Device";
        public const string DeviceID = "DeviceID";
        public const string EditorFolder = "EditorFolder";
        public const string ErrorAddPath = "ErrorAddPath";
        public const string FileCrc = "FileCrc";
        public const string FileList = "[FileList]";
        public const string FileNotRead = "FileNotRead";
        public const string FirmwareID = "FirmwareID";
        public const string InitialBlock = "InitialBlock";
        public const string Langs = "[Langs]";
        public const string ListAllMCG = "ListAllMCG";
        public const string MCGFile = "MCGFile";
        public const string MCG_gen2_deviceID_firmID = "MCG_gen2_deviceID_firmID";
        public const string McgCode = "[McgCode]";
        public const string McgFolder = "McgFolder";
        public const string McgKey = "00";
        public const string McgPathListAsString = "McgPathListAsString";
        public const string ModAdr = "ModAdr";
        public const string ModuleName = "ModuleName";
        public const string NoMCG = "NoMCG";
        public const string NoOfFail = "NoOfFail";
        public const string NoOfMence = "NoOfMence";
        public const string NoOfPars = "NoOfPars";
        public const string NoParFound = "NoParFound";
        public const string NoParSetFound = "NoParSetFound";
        public const string NoParsFound = "NoParsFound";
        public const string NoValidMCG = "NoValidMCG";
        public const string O4Enum = "O4Enum";
        public const string O4FailValue = "O4FailValue";
        public const string O4KeepValue = "O4KeepValue";
        public const string O4MesValue = "O4MesValue";
        public const string O4RecipValue = "O4RecipValue";
        public const string O4SignedValue = "O4SignedValue";
        public const string O4Value = "O4Value";
        public const string OutOfmemory = "OutOfmemory";
        public const string OutOfmemory3 = "OutOfmemory3";
        public const string ParsName = "ParsName";
        public const string ParseCulture = "";
        public const string PropertyText = "[PropertyText";
        public const string ReciprocText = "[ReciprocText";
        public const string ResourceMCG = "ResourceMCG";
        public const string ResourcePath = "ResourcePath";
        public const string SignedText = "[SignedText";
        public const string Texts = "[Texts]";
        public const string UnitQuote = "UnitQuote";
        public const string UnknEnumValue = "UnknEnumValue";
        /// <summary>
        /// V and V_X_X_ hold the same pattern.
        /// </summary>
        public const string V = "_??V.mcg";
        public const string V_X_X_ = "_??V.mcg";
        public const string WesternEuropeanLatin = "iso-8859-1";
        public const string X2 = "X2";
        public const string X4 = "X4";
        public const string X8 = "X8";
        public const string XCS = "X";
        public const string XCS1 = "XCS1";
        public const string XCS2 = "XCS2";
        public const string XCS3 = "XCS3";
        public const string _H = "_H";
        public const string empty = "";
        public const string hArgument = "hArgument";

        /// <summary>
        /// Short aliases for three LOGLEVEL values.
        /// </summary>
        public static class LogLevels
        {
            public const LOGLEVEL Information = LOGLEVEL.INFORMATION;
            public const LOGLEVEL Debug = LOGLEVEL.DEBUG;
            public const LOGLEVEL Verbose = LOGLEVEL.VERBOSE;
        }

        /// <summary>
        /// High is an alias for UL_P.
        /// </summary>
        public static class UserLevels
        {
            public const UserLevel2 High = UserLevel2.UL_P;
        }
    }

    /// <summary>
    /// Fixed caption strings, one per function; only their text is defined here.
    /// </summary>
    public class BTN_TXT
    {
        public const string PARAMETER = "Parameter";
        public const string BOOTLOADER = "FW-Upload";
        public const string IMPORT = "Import";
        public const string EXPORT = "Export";
        public const string DEV_EXPORT = "DEV-Export";
        public const string PDF_EXPORT = "PDF-Export";
        public const string SCOPE = "Scope";
        public const string RECORDER = "Recorder";
        public const string OP_UNIT = "Operation Unit";
        public const string MBUS_DIAG = "Diagnostic";
    }

    /// <summary>
    /// The settings file's content (DES-encrypted XML). The lists start empty, since XmlSerializer
    /// adds to a list that exists, and ProtocolPreset() adds its defaults itself.
    /// </summary>
    public class SettingParameter
    {
        /// <summary>
        /// Cast to and from UserLevel2 by the UserLevel property.
        /// </summary>
        public int UL;
        public int loglevel;
        public bool logfile;
        public bool pd32Visible;
        /// <summary>
        /// major*100+minor of the build that last saved, e.g. 5.30 gives 530; LoadSettings compares
        /// it with 500.
        /// </summary>
        public int talmeroVersion;
        public string mfwPath = string.Empty;
        public string parameterPath = string.Empty;
        public string scopePngPath = string.Empty;
        public string scopeCsvPath = string.Empty;
        /// <summary>
        /// Null until IpAddress(TALMERO_TCP) first reads it.
        /// </summary>
        public string ipAddress;
        public DevSim devSim;
        public List<string> akfPath = new List<string>();
        public List<string> mcgPath = new List<string>();
        public List<bool> unlockedUser = new List<bool>();
        /// <summary>
        /// May lack protocol types; ProtocolPreset() adds the missing ones.
        /// </summary>
        public List<ProtPreset> protocolPreset = new List<ProtPreset>();
        public List<WndPreset> wndPreset = new List<WndPreset>();
        public List<WatchPreset> watchPreset = new List<WatchPreset>();
        public List<WatchPresetPages> watchPresetPages = new List<WatchPresetPages>();
        public List<ScopePreset> scopePreset = new List<ScopePreset>();
    }

    public class ProtPreset
    {
        /// <summary>
        /// Key of the protocol dictionary, so one preset per type.
        /// </summary>
        public PROTOCOL type;
        public bool active;
        /// <summary>
        /// Clamped per type by ProtocolPreset(), and a minimum above the maximum resets to 1.
        /// </summary>
        public int adrMin;
        public int adrMax;
        /// <summary>
        /// Checked only for MODBUS, against ModbusProtocol's lists.
        /// </summary>
        public int baudrate;
        public int parity;
        public bool scan;
    }

    public class ProtocolSettings
    {
        /// <summary>
        /// The same object as the matching entry in SettingParameter.protocolPreset.
        /// </summary>
        public ProtPreset preset;
        /// <summary>
        /// Computed by ProtocolPreset() and never saved.
        /// </summary>
        public bool visible;
    }

    public class WndPreset
    {
        /// <summary>
        /// Only Bounds compares this type; the other lookups match Name alone.
        /// </summary>
        public WndType type;
        public string Name;
        public int X;
        public int Y;
        public int Width;
        public int Height;
        public FormWindowState WndState;
        public bool reopen;
        public int akfLngIdx;
        public int parGroup;
        public string parameterFile;
        public bool parameterImportRemember;
    }

    public class WatchPreset
    {
        public string windowName;
        public List<int> parameterList = new List<int>();
    }

    public class WatchPresetPages
    {
        public string windowName;
        public List<int> watchPage1 = new List<int>();
        public List<int> watchPage2 = new List<int>();
        public List<int> watchPage3 = new List<int>();
    }

    public class WatchTabPages
    {
        public string windowName;
        /// <summary>
        /// Three pages, index 0 to 2 for watchPage1 to watchPage3 of WatchPresetPages.
        /// </summary>
        public List<int>[] watchPage = { new List<int>(), new List<int>(), new List<int>() };
    }

    /// <summary>
    /// A scope window's settings; a null device marks a new preset.
    /// </summary>
    public class ScopePreset
    {
        public string wndName;
        public string device;
        public int sampleRate;
        public int hDiv;
        public int triggerSlope;
        public int triggerPos;
        public int triggerSource;
        public float triggerLevel;
        /// <summary>
        /// Starts as the AUTO recording mode, stored as a byte.
        /// </summary>
        public byte mode = (byte)DATA_REC_MODE.AUTO;
        /// <summary>
        /// Eight entries by default, while the channel arrays below start empty.
        /// </summary>
        public int[] vDiv = new int[8];
        public int[] vOfs = new int[8];
        public bool[] channelEnable = new bool[0];
        public int[] channelSelection = new int[0];
    }

    /// <summary>
    /// Has no fields; DeviceSimulation() creates one on demand.
    /// </summary>
    public class DevSim
    {
    }

    /// <summary>
    /// The plain developer file CYBERA_DEV.xml.
    /// </summary>
    public class DevSettings
    {
        /// <summary>
        /// Save looks for "true" in this text.
        /// </summary>
        public string CYBERA_DEV = string.Empty;
    }
}
