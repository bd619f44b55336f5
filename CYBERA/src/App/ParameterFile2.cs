/*
 * Loads and saves device parameter sets in two formats. The par branch is a sectioned text file
 * with an identifier block, an address/digits list, an info text and a checksum; the epmf branch
 * is a DES-encrypted XML serialization of ApfxDataset. Loading runs OpenParameterFile →
 * ApplyParFile or ApplyEpmfFile, which fill ParamValues and pick an AkfReader device description
 * from the device id and parameter 2's digits. Those digits are then copied into the device, and
 * BuildParameterSet produces the GenParameterSet. Saving runs SaveParameterFile → WriteParFile or
 * WriteEpmfFile, converting values back to digits through the same Device. filePath, ParamValues,
 * Device, loadedDataset and infoText are shared instance state, so a load must come before
 * BuildFileInfoText, and Device must be set before saving.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Localization;
using CYBERA;
using static CYBERA.AkfReader;


namespace App
{
    internal class ParameterFile2
    {
        // Tags für Zeilenstart im Datensatz
        private const string FileHeaderTag = "ParaDesk_Parameter-File";
        private const string IdentifierTag = "[Kennung]";
        private const string ListTag = "[Liste]";
        private const string ListTagUpper = "[LISTE]";
        private const string TextTag = "[Text]";
        private const string ServiceTag = "[Service]";
        private const string EndOfFileTag = "[EOF]";

        /// <summary>
        /// Path of the file being loaded or saved. It is set by the path constructor or by
        /// OpenParameterFile, and TryLoadCurrentFile, ApplyEpmfFile and BuildFileInfoText all
        /// depend on it.
        /// </summary>
        private string filePath;

        // aktueller Block im Datensatz
        private string currentSection;
        /// <summary>
        /// Index of the current line within its section: 0 on the header or separator line itself,
        /// and 1 for the first line after it (see UpdateSection).
        /// </summary>
        private int sectionLine;

        // aus der Datei gelesene Kennung und Prüfsumme  
        public string DeviceName;
        public int DeviceId;
        public int FileId;
        public int Checksum;   // Datei
        /// <summary>
        /// Running sum of addresses and digits from list lines. It is scaled by 7/6 at the end of
        /// ReadParFile and then compared against Checksum.
        /// </summary>
        private int computedChecksum;  // Geräteinhalt für Prüfsumme

        // Textzeilen des Geräteinhalts
        private string infoText;
        /// <summary>
        /// IV passed to both SaveEncrypted and LoadEncrypted; a file decrypts only with the same
        /// key and IV it was written with.
        /// </summary>
        private string cryptoIv;

        // Gerätebeschreibung
        public AkfReader Device;

        /// <summary>
        /// Last decrypted dataset. It is null after a failed decrypt, which BuildFileInfoText
        /// checks for.
        /// </summary>
        private ApfxDataset loadedDataset;

        private IFormatProvider formatProvider;

        /// <summary>
        /// Digits per parameter address from the last loaded file, cleared at the start of each
        /// load.
        /// </summary>
        public SortedList<int, ParamValue> ParamValues;
        /// <summary>
        /// Group headlines and parameters keyed by display position, rebuilt by BuildParameterSet.
        /// The SortedList order becomes the order of the resulting parameter array.
        /// </summary>
        private SortedList<int, ParamEntry> entries;
        private ParamEntry currentEntry;

        /// <summary>
        /// Without a path, TryLoadCurrentFile fails until OpenParameterFile sets one.
        /// </summary>
        public ParameterFile2()
        {
            formatProvider = new CultureInfo(StringTable.fL());
            InitCrypto();
            ParamValues = new SortedList<int, ParamValue>();
            entries = new SortedList<int, ParamEntry>();
            currentEntry = new ParamEntry();
        }

        public ParameterFile2(string path)
        {
            formatProvider = new CultureInfo(StringTable.fL());
            InitCrypto();
            ParamValues = new SortedList<int, ParamValue>();
            entries = new SortedList<int, ParamEntry>();
            currentEntry = new ParamEntry();

            filePath = path;
        }

        private void InitCrypto()
        {
            cryptoIv = StringTable.Ll();
        }

        /// <summary>
        /// Öffnet die *.par- bzw. *.epmf-Datei und liest diese in eine Liste,
        /// bei *.par zusätzlich Kennung und Prüfsumme aus dem Header
        /// </summary>
        /// <param name="message"></param>
        /// <returns></returns>
        public bool TryLoadCurrentFile(out string message)
        {
            // Clearing first drops values from an earlier file, so ReadListLine's duplicate
            // handling only sees lines from this file.
            ParamValues.Clear();

            if (!String.IsNullOrEmpty(filePath))
            {
                String extension = Path.GetExtension(filePath);

                // ".par" Datei
                if (extension == StringTable.StringSlot207())
                {
                    if (ReadParFile(filePath))
                    {
                        // The stored Checksum is enforced unless the settings string contains the
                        // StringTable.rf() marker. A file without an identifier checksum line
                        // keeps the previous Checksum (0 on a new instance), so it passes only if
                        // the computed value happens to match.
                        Logger2.Debug(string.Format(StringTable.rF(), computedChecksum));

                        // ohne Prüfsummenkontrolle nur Entwicklungsrechner
                        if (!Settings.CYBERA_DEV_String.Contains(StringTable.rf()))
                        {
                            // keine Prüfsumme bzw. Prüfsummenfehler
                            if (computedChecksum != Checksum)
                            {
                                message = StringTable.QW();
                                return false;
                            }
                        }

                        // A readable file with a valid checksum still fails with the generic rH()
                        // message when none of its list lines carried digits.
                        if (ParamValues.Count > 0)
                        {
                            Logger2.Info(string.Format(StringTable.rG(), ParamValues.Count));
                            message = string.Format(StringTable.rG(), ParamValues.Count);
                            return true;
                        }
                    }
                }
                // ".epmf" Datei
                else if (extension == StringTable.Fo())
                {
                    if (LoadEpmfFile(filePath))
                    {
                        if (ParamValues.Count > 0)
                        {
                            Logger2.Info(string.Format(StringTable.rg(), ParamValues.Count));
                            message = string.Format(StringTable.rg(), ParamValues.Count);
                            return true;
                        }
                    }
                }
            }

            // Reached for an empty path, an unrecognised extension, a read or decrypt failure, or
            // an empty parameter list.
            message = StringTable.rH();
            return false;
        }


        /// <summary>
        /// Liest die *.par-Datei und trägt die Parameter ins Parameter-Struct ein
        /// </summary>
        /// <param name="parameterSet"></param>
        /// <param name="message"></param>
        /// <returns></returns>
        private bool ApplyParFile(ref GenParameterSet parameterSet, out string message)
        {
            if (TryLoadCurrentFile(out message))
            {
                // Selects the device description from a number built from the device id and
                // parameter 2's digits. Example: DeviceId 12 and digits 345 give 12 * 1,000,000 +
                // 345 * 100 = 12,034,500. Parameter 2 must be in ParamValues, otherwise the
                // SortedList indexer throws KeyNotFoundException.
                UInt32 ParChksum = (uint)DeviceId * 1000000;
                ParChksum += (uint)ParamValues[2].Digits * 100;
                Device = new AkfReader(ParChksum); 

                // Eintragen der Parameterwerte
                if (Device.Open(0) && Device.ParameterCount() > 0)
                {
                    // Only addresses the device description knows receive digits and apfInit =
                    // true; file entries for other addresses are dropped. Device parameters left
                    // with apfInit false become string placeholders in BuildParameterSet.
                    foreach (KeyValuePair<int, ParamValue> pair in ParamValues)
                    {
                        if (Device.parSet.ContainsKey(pair.Key))
                        {
                            Device.parSet[pair.Key].digits = pair.Value.Digits;
                            Device.parSet[pair.Key].apfInit = true;
                        }
                    }

                    // Runs after the digits are copied, so the converted values come from the
                    // file.
                    BuildParameterSet(Device, ref parameterSet);

                    parameterSet.paramFile.paramType = ParamType.PT_PD16;
                    parameterSet.paramFile.device = Device.DeviceName;
                    parameterSet.paramFile.serialNumberLimitMin = 0;
                    parameterSet.paramFile.serialNumberLimitMax = 0;
                    parameterSet.paramFile.serialNumbers = StringTable.StringSlot016();
                    parameterSet.paramFile.loadMode = 0;
                    parameterSet.paramFile.parCfgFileName = Device.AkfFile;
                    parameterSet.paramFile.parSetFileName = filePath;
                    // parSetDeviceName, parSetDeviceId and parSetFileId set here are what
                    // WriteParFile later writes into the identifier section.
                    parameterSet.paramFile.parSetDeviceName = DeviceName;
                    parameterSet.paramFile.parSetDeviceId = DeviceId;
                    parameterSet.paramFile.parSetFileId = FileId;
                    parameterSet.paramFile.parSetChksum = Checksum;
                    parameterSet.paramFile.parSetInfoText = infoText;

                    return true;
                }
            }

            // Also reached when the device description cannot be opened or has no parameters.
            return false;
        }


        private bool ApplyEpmfFile(ref GenParameterSet parameterSet, out string message)
        {
            string chksum = String.Empty;
            message = String.Empty;

            loadedDataset = new ApfxDataset();
            bool crypt;
            // On a decrypt failure crypt is false and message stays empty; LoadEncrypted's error
            // text goes into chksum.
            loadedDataset = LoadEncrypted<ApfxDataset>(filePath, cryptoIv, out crypt, out chksum);
            if (crypt)
            {
                ParamValues.Clear();

                // Registrierung der Parameter
                foreach (ApfxParam param in loadedDataset.paramList)
                {
                    // Only the first entry per address is kept, so later duplicates in paramList
                    // are ignored.
                    if (!ParamValues.ContainsKey(param.parAdr))
                    {
                        ParamValues.Add(param.parAdr, new ParamValue(param.parValue));
                    }
                }

                // Same device selection as ApplyParFile, but using the dataset's device id;
                // parameter 2 must be present in paramList.
                UInt32 ParChksum = (uint)loadedDataset.deviceId * 1000000;
                ParChksum += (uint)ParamValues[2].Digits * 100;
                Device = new AkfReader(ParChksum); 

                // Eintragen der Parameterwerte
                if (Device.Open(0) && Device.ParameterCount() > 0)
                {
                    foreach (KeyValuePair<int, ParamValue> pair in ParamValues)
                    {
                        if (Device.parSet.ContainsKey(pair.Key))
                        {
                            Device.parSet[pair.Key].digits = pair.Value.Digits;
                            Device.parSet[pair.Key].apfInit = true;
                        }
                    }

                    BuildParameterSet(Device, ref parameterSet);

                    parameterSet.paramFile.paramType = ParamType.PT_PD16;
                    // The dataset supplies creation and user metadata. FileId and checksum have no
                    // counterpart in this format and are set to 0, and the info text is set to
                    // empty.
                    parameterSet.paramFile.device = loadedDataset.deviceName;
                    parameterSet.paramFile.createDate = loadedDataset.createDate;
                    parameterSet.paramFile.MEDIversion = loadedDataset.appVersion;
                    parameterSet.paramFile.appVariant = loadedDataset.appVariant;
                    parameterSet.paramFile.userName = loadedDataset.userName;
                    parameterSet.paramFile.userLevel = loadedDataset.userLevel;
                    parameterSet.paramFile.domainName = loadedDataset.domainName;
                    parameterSet.paramFile.hostName = loadedDataset.hostName;
                    parameterSet.paramFile.serialNumberLimitMin = 0;
                    parameterSet.paramFile.serialNumberLimitMax = 0;
                    parameterSet.paramFile.serialNumbers = StringTable.StringSlot016();
                    parameterSet.paramFile.loadMode = 0;
                    parameterSet.paramFile.parCfgFileName = Device.AkfFile;
                    parameterSet.paramFile.parSetFileName = filePath;
                    parameterSet.paramFile.parSetDeviceName = loadedDataset.deviceName;
                    parameterSet.paramFile.parSetDeviceId = loadedDataset.deviceId;
                    parameterSet.paramFile.parSetFileId = 0;
                    parameterSet.paramFile.parSetChksum = 0;
                    parameterSet.paramFile.parSetInfoText = string.Empty;
                    return true;
                }

                // Reached when the device description for the decrypted set cannot be opened or is
                // empty.
                message = StringTable.rh();
            }

            return false;
        }


        /// <summary>
        /// Returns OK only after a file was chosen and applied successfully. Returns Cancel when
        /// the dialog is dismissed, or when loading fails after a message box has been shown. A
        /// non-null path skips the dialog, and fileName receives the chosen path.
        /// </summary>
        public DialogResult OpenParameterFile(ref string fileName, ref GenParameterSet parameterSet, string path = null)
        {
            DialogResult returnValue = DialogResult.None;
            fileName = StringTable.StringSlot016();

            if (path == null)
            {
                OpenFileDialog fileDialog = new OpenFileDialog()
                {
                    Filter = StringTable.rI(),
                    Title = StringTable.nk(),
                    InitialDirectory = Settings.ParameterPath
                };

                if (fileDialog.ShowDialog() == DialogResult.OK)
                {
                    path = fileDialog.FileName;
                }
            }

            filePath = path;
            if (!String.IsNullOrEmpty(filePath))
            {
                // The folder is remembered before loading, so it is kept even when the load fails.
                Settings.ParameterPath = Path.GetDirectoryName(filePath);
                fileName = filePath;
                string errorText = string.Empty;
                bool success = false;

                String extension = Path.GetExtension(fileName);

                // ".par" Datei
                if (extension == StringTable.StringSlot207())
                {
                    success = ApplyParFile(ref parameterSet, out errorText);
                }
                // ".epmf" Datei
                else if (extension == StringTable.Fo())
                {
                    success = ApplyEpmfFile(ref parameterSet, out errorText);
                }

                // An extension matching neither format leaves success false and shows the box with
                // an empty error text.
                if (success)
                {
                    returnValue = DialogResult.OK;
                }
                else
                {
                    TalmeroMessageBox.Show(StringTable.ri() + errorText, StringTable.rJ(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                    returnValue = DialogResult.Cancel;
                }
            }
            else
            {
                returnValue = DialogResult.Cancel;
            }

            return returnValue;
        }


        /// <summary>
        /// Decrypts into loadedDataset and fills ParamValues, DeviceName and DeviceId without
        /// opening a device description. Returns false if decryption or deserialization failed,
        /// leaving ParamValues as the caller cleared it.
        /// </summary>
        private bool LoadEpmfFile(string path)
        {
            String chksum = String.Empty;

            loadedDataset = new ApfxDataset();
            bool crypt;
            loadedDataset = LoadEncrypted<ApfxDataset>(path, cryptoIv, out crypt, out chksum);
            if (crypt)
            {
                ParamValues.Clear();

                // Registrierung der Parameter
                foreach (ApfxParam param in loadedDataset.paramList)
                {
                    if (!ParamValues.ContainsKey(param.parAdr))
                    {
                        ParamValues.Add(param.parAdr, new ParamValue(param.parValue));
                    }
                }

                DeviceName = loadedDataset.deviceName;
                DeviceId = loadedDataset.deviceId;
                return true;
            }

            return false;
        }


        /// <summary>
        /// Reads the file line by line, letting UpdateSection track the section and line index.
        /// Each line goes to the identifier, list or text reader, including the header line itself
        /// with index 0; rk and rL both select the list reader. The section names compared here
        /// must match the headers WriteParFile writes (rK, rk, rl). Reading stops when
        /// UpdateSection switches to rm(), after two separator lines in a row, or at the end of the
        /// file. Any exception, such as a non-numeric field, makes the read return false, possibly
        /// after partial updates.
        /// </summary>
        private bool ReadParFile(string path)
        {
            try
            {
                string[] array = File.ReadAllLines(path, Encoding.GetEncoding(StringTable.rj()));
                // Resets the state per read, so a second load does not inherit the section, line
                // count or sum of the first.
                currentSection = StringTable.RX();
                sectionLine = 0;
                computedChecksum = 0;

                foreach (string lineitem in array)
                {
                    UpdateSection(lineitem);
                    string section = currentSection;
                    if (section == StringTable.rK())
                    {
                        ReadIdentifierLine(sectionLine, lineitem);
                    }
                    else if (section == StringTable.rk() || section == StringTable.rL())
                    {
                        ReadListLine(sectionLine, lineitem);
                    }
                    else if (section == StringTable.rl())
                    {
                        ReadTextLine(sectionLine, lineitem);
                    }

                    if (currentSection == StringTable.rm())
                        break;
                }
            }
            catch
            {
                return false;
            }

            // Truncating integer scaling: a sum of 600 becomes 700, and a sum of 10 becomes 70 / 6
            // = 11. WriteParFile applies the same formula, so both sides agree.
            computedChecksum = computedChecksum * 7 / 6;

            return true;
        }


        /// <summary>
        /// Classifies one line before it is dispatched. A line equal to the StringSlot016 separator
        /// switches the section to the separator; if the section already was the separator, it
        /// switches to the rm() end marker instead. A line framed by '[' and ']' becomes the new
        /// section. Both cases reset sectionLine to 0, while any other line increments it.
        /// </summary>
        private void UpdateSection(string line)
        {
            if (line == StringTable.StringSlot016())
            {
                if (currentSection == StringTable.StringSlot016())
                    currentSection = StringTable.rm();
                else
                    currentSection = StringTable.StringSlot016();

                sectionLine = 0;
                return;
            }

            // An empty line that does not equal the separator makes line[0] throw, and ReadParFile
            // then returns false.
            if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                currentSection = line;
                sectionLine = 0;
                return;
            }

            sectionLine++;
        }


        private void ReadIdentifierLine(int lineIndex, string line)
        {
            switch (lineIndex)
            {
                case 1:
                    DeviceName = line;
                    break;
                case 2:
                    DeviceId = Convert.ToInt32(line);
                    break;
                case 3:
                    FileId = Convert.ToInt32(line);
                    break;
                case 4:
                    Checksum = Convert.ToInt32(line);
                    break;
            }
        }

        /// <summary>
        /// Skips index 0, the header line. Each later line needs at least two tab-separated fields,
        /// otherwise indexing throws. The address always counts toward computedChecksum; when the
        /// second field is not the rS() placeholder, it is parsed as digits, added and stored.
        /// Example: 17 and 250 add 267. A repeated address overwrites the digits and increments
        /// UseCount.
        /// </summary>
        private void ReadListLine(int lineIndex, string line)
        {
            if (lineIndex <= 0)
                return;

            String[] info = line.Split(new Char[] { '\t' });
            int adr = Convert.ToInt32(info[0]);
            computedChecksum += adr;

            if (String.Compare(StringTable.rS(), info[1]) != 0)
            {
                int digit = Convert.ToInt32(info[1]);
                computedChecksum += digit;

                if (ParamValues.ContainsKey(adr))
                {
                    ParamValues[adr].Digits = digit;
                    ParamValues[adr].UseCount++;
                }
                else
                {
                    ParamValues.Add(adr, new ParamValue(digit));
                }
            }
        }


        private void ReadTextLine(int lineIndex, string line)
        {
            switch (lineIndex)
            {
                case 0:
                    infoText = StringTable.StringSlot016();
                    break;
                case 1:
                    infoText = line;
                    break;
                default:
                    infoText += line;
                    break;
            }
        }


        /// <summary>
        /// Returns filePath on the first line. With withDetails set, it adds the info text for par
        /// files or the dataset metadata for epmf files. For par files infoText must be non-null,
        /// which requires a text section to have been read.
        /// </summary>
        public string BuildFileInfoText(bool withDetails)
        {
            String returnValue = string.Empty;
            returnValue += filePath + Environment.NewLine;

            String extension = Path.GetExtension(filePath);

            // ".par" Datei
            if (extension == StringTable.StringSlot207())
            {
                if (withDetails)
                {
                    if (infoText.StartsWith(StringTable.FQ()))
                    {
                        // Replace removes every occurrence of the FQ() prefix, not only the
                        // leading one. Exactly five ';'-separated fields are shown in the argument
                        // order WriteParFile passes to rR(): version, date, user, domain, host.
                        // Any other count shows the text unparsed.
                        String[] array = infoText.Replace(StringTable.FQ(), StringTable.StringSlot016()).Split(new Char[] { ';' });
                        if (array.Length == 5)
                        {
                            returnValue += StringTable.rN() + Environment.NewLine;
                            returnValue += StringTable.Fk() + array[0].Trim() + Environment.NewLine;
                            returnValue += StringTable.FL() + array[1].Trim() + Environment.NewLine;
                            returnValue += StringTable.Fl() + array[2].Trim() + Environment.NewLine;
                            returnValue += StringTable.FM() + array[3].Trim() + Environment.NewLine;
                            returnValue += StringTable.Fm() + array[4].Trim() + Environment.NewLine;
                        }
                        else
                        {
                            returnValue += StringTable.FP() + this.infoText + Environment.NewLine;
                        }
                    }
                    else
                    {
                        returnValue += StringTable.FP() + this.infoText + Environment.NewLine;
                    }
                }
            }
            // ".epmf" Datei
            else if (extension == StringTable.Fo())
            {
                // loadedDataset is null before any epmf load or after a failed decrypt; then only
                // the path is returned.
                if (withDetails && loadedDataset != null)
                {
                    returnValue += StringTable.FJ() + loadedDataset.deviceName + Environment.NewLine;
                    returnValue += StringTable.FK() + loadedDataset.appVariant + Environment.NewLine;
                    returnValue += StringTable.Fk() + loadedDataset.appVersion + Environment.NewLine;
                    returnValue += StringTable.FL() + loadedDataset.createDate.ToString() + Environment.NewLine;
                    returnValue += StringTable.Fl() + loadedDataset.userName + Environment.NewLine;
                    returnValue += StringTable.GJ() + loadedDataset.userLevel + Environment.NewLine;
                    returnValue += StringTable.FM() + loadedDataset.domainName + Environment.NewLine;
                    returnValue += StringTable.Fm() + loadedDataset.hostName + Environment.NewLine;
                }
            }

            return returnValue;
        }


        #region Konvertierung GenParameterSet->AkfReader->Datei


        /// <summary>
        /// Speicherung der Parameterliste in eine *.par- oder *.epmf-Datei
        /// </summary>
        /// <param name="fileName"></param>
        public string SaveParameterFile(string fileName, bool showDialog, GenParameterSet parameterSet, AkfReader oldDevice = null, bool useStoredDigits = false)
        {
            // Returns an empty string on success, otherwise a message: rn() with no device
            // description, rP() on a cancelled dialog, rp() for an unknown extension, or the
            // exception text of a failed encrypted write. oldDevice is used only while this
            // instance has no Device of its own.
            if (oldDevice != null && Device == null)
            {
                Device = oldDevice;
            }

            //aktuell geladene Applikation
            if (Device == null)
            {
                return StringTable.rn();
            }
            else
            {
                // Metadata is stamped before writing, so both writers, including the par info text
                // line, record this save's version, time, user and machine.
                parameterSet.paramFile.MEDIversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                parameterSet.paramFile.createDate = DateTime.Now;
                parameterSet.paramFile.userName = Environment.UserName;
                parameterSet.paramFile.userLevel = Form_ApplicationSetting.UserLevelName();
                parameterSet.paramFile.domainName = Environment.UserDomainName;
                parameterSet.paramFile.hostName = Environment.MachineName;

                if (showDialog)
                {
                    String txt;

                    // Users below WB_Dev get the name forced to the epmf extension and the rO()
                    // filter; other users choose freely with the ro() filter.
                    if (Settings.UserLevel < WB_Level.WB_Dev)
                    {
                        fileName = Path.GetFileNameWithoutExtension(fileName) + StringTable.Fo();
                        txt = StringTable.rO();
                    }
                    else
                    {
                        txt = StringTable.ro();
                    }

                    SaveFileDialog fileDialog = new SaveFileDialog()
                    {
                        Filter = txt,
                        Title = StringTable.qz(),
                        InitialDirectory = Path.GetDirectoryName(fileName),
                        FileName = Path.GetFileName(fileName)
                    };

                    if (fileDialog.ShowDialog() == DialogResult.OK)
                    {
                        fileName = fileDialog.FileName;
                        Settings.ParameterPath = Path.GetDirectoryName(fileName);
                    }
                    else
                    {
                        return StringTable.rP();
                    }
                }

                // ".par" Datei
                String extension = Path.GetExtension(fileName);
                // Exceptions from WriteParFile are not caught here and reach the caller, whereas
                // WriteEpmfFile failures come back as a message.
                if (extension == StringTable.StringSlot207())
                {
                    WriteParFile(fileName, parameterSet, useStoredDigits);
                }
                // ".epmf" Datei
                else if (extension == StringTable.Fo())
                {
                    try
                    {
                        WriteEpmfFile(fileName, parameterSet, useStoredDigits);
                    }
                    catch (Exception ex)
                    {
                        return ex.Message;
                    }
                }
                else
                {
                    return StringTable.rp();
                }
            }
            return string.Empty;
        }


        /// <summary>
        /// Collects every parameter flagged saveToParamFile (addresses 1, 2 and 3 are always
        /// flagged), converts its value to digits and sums addresses and digits into Checksum. It
        /// then writes the identifier, list and text sections between separator lines, in the
        /// layout ReadParFile expects. The loop stops at the first null entry. The SortedList
        /// orders lines by address, so two parameters with the same address make Add throw.
        /// </summary>
        private void WriteParFile(string fileName, GenParameterSet parameterSet, bool useStoredDigits)
        {
            Checksum = 0;

            SortedList<int, string> sortedParameterList = new SortedList<int, string>();

            foreach (Parameter parameter in parameterSet.parameter)
            {
                if (parameter == null)
                    break;

                int parAdr = parameter.parData.ParAddr;

                // Tech. Kennung, Checksumme, Technikkennzeichen
                if (parAdr == 2 || parAdr == 1 || parAdr == 3)
                {
                    parameter.parPD16_32.saveToParamFile = true;
                    // For these addresses ValueU32 is overwritten with the stored digits before
                    // the conversion below reads it.
                    parameter.parData.ValueU32 = parameter.parPD16_32.digits;
                }

                if (parameter.parPD16_32.saveToParamFile)
                {
                    uint digits;
                    // Digits können durch Ausleseroutine verändert sein
                    if (useStoredDigits)
                    {
                        digits = parameter.parPD16_32.digits;
                    }
                    else
                    {
                        // Otherwise the typed value for the parameter's DataType is formatted as
                        // text and converted by Device.Value2Digits; any other type saves 0.
                        switch (parameter.parData.DataType)
                        {
                            case DType.U32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueU32.ToString(), out digits);
                                break;
                            case DType.I32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueI32.ToString(), out digits);
                                break;
                            case DType.F32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueF32.ToString(), out digits);
                                break;
                            case DType.Enum:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueEnum.ToString(), out digits);
                                break;
                            default:
                                digits = 0;
                                break;
                        }
                    }

                    Checksum += parameter.parData.ParAddr;
                    Checksum += (int)digits;
                    // The line format from rQ() must split on a tab into address and digits for
                    // ReadListLine to read it back.
                    sortedParameterList.Add(parameter.parData.ParAddr, String.Format(StringTable.rQ(), parameter.parData.ParAddr, digits));
                }
            }

            // Example: entries (1, 10), (2, 500) and (5, 3) sum to 521, and 521 * 7 / 6 gives 607
            // after truncation.
            Checksum = Checksum * 7 / 6;

            StreamWriter streamWriter = new StreamWriter(fileName);
            streamWriter.WriteLine(StringTable.rq());
            streamWriter.WriteLine(StringTable.StringSlot016());
            streamWriter.WriteLine(StringTable.rK());
            streamWriter.WriteLine(parameterSet.paramFile.parSetDeviceName);
            streamWriter.WriteLine(parameterSet.paramFile.parSetDeviceId);
            streamWriter.WriteLine(parameterSet.paramFile.parSetFileId);
            streamWriter.WriteLine(Checksum);
            streamWriter.WriteLine(StringTable.StringSlot016());
            streamWriter.WriteLine(StringTable.rk());

            foreach (KeyValuePair<int, string> pair in sortedParameterList)
            {
                streamWriter.WriteLine(pair.Value);
            }

            streamWriter.WriteLine(StringTable.StringSlot016());
            streamWriter.WriteLine(StringTable.rl());
            // Single text line built from version, creation time, user, domain and host.
            // BuildFileInfoText expects it to split on ';' into exactly five fields after its
            // prefix.
            streamWriter.WriteLine(string.Format(StringTable.rR(), parameterSet.paramFile.MEDIversion, parameterSet.paramFile.createDate, parameterSet.paramFile.userName, parameterSet.paramFile.domainName, parameterSet.paramFile.hostName));
            streamWriter.WriteLine(StringTable.StringSlot016());
            streamWriter.Close();
        }

        /// <summary>
        /// Builds an ApfxDataset holding address/digits pairs for every parameter flagged
        /// saveToParamFile, plus set and user metadata, and writes it encrypted. Null entries are
        /// skipped rather than ending the loop, and duplicate addresses are all kept; on load, the
        /// first one wins.
        /// </summary>
        private void WriteEpmfFile(string fileName, GenParameterSet parameterSet, bool useStoredDigits)
        {
            ApfxDataset dataset = new ApfxDataset();

            foreach (Parameter parameter in parameterSet.parameter)
            {
                if (parameter == null)
                    continue;

                int parAdr = parameter.parData.ParAddr;

                // Tech. Kennung
                if (parAdr == 2)
                {
                    // Parameter 2's digits also go into deviceFw.
                    dataset.deviceFw = (int)parameter.parPD16_32.digits;
                    parameter.parData.ValueU32 = parameter.parPD16_32.digits;
                    parameter.parPD16_32.saveToParamFile = true;
                }
                // Checksumme, Technikkennzeichen
                else if (parAdr == 1 || parAdr == 3)
                {
                    parameter.parData.ValueU32 = parameter.parPD16_32.digits;
                    parameter.parPD16_32.saveToParamFile = true;
                }

                if (parameter.parPD16_32.saveToParamFile)
                {
                    uint digits;
                    // Digits können durch Ausleseroutine verändert sein
                    if (useStoredDigits)
                    {
                        digits = parameter.parPD16_32.digits;
                    }
                    else
                    {
                        switch (parameter.parData.DataType)
                        {
                            case DType.U32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueU32.ToString(), out digits);
                                break;
                            case DType.I32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueI32.ToString(), out digits);
                                break;
                            case DType.F32:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueF32.ToString(), out digits);
                                break;
                            case DType.Enum:
                                Device.Value2Digits(parameter.parData.ParAddr, parameter.parData.ValueEnum.ToString(), out digits);
                                break;
                            default:
                                digits = 0;
                                break;
                        }
                    }
                    dataset.paramList.Add(new ApfxParam(parameter.parData.ParAddr, (int)digits));
                }
            }

            dataset.deviceName = parameterSet.paramFile.parSetDeviceName;
            dataset.deviceId = parameterSet.paramFile.parSetDeviceId;
            dataset.createDate = parameterSet.paramFile.createDate;
            dataset.userName = parameterSet.paramFile.userName;
            dataset.userLevel = parameterSet.paramFile.userLevel;
            dataset.domainName = parameterSet.paramFile.domainName;
            dataset.hostName = parameterSet.paramFile.hostName;
            // appVariant comes from the running application, not from the parameter set.
            dataset.appVariant = Customize.ApplShortName;
            dataset.appVersion = parameterSet.paramFile.MEDIversion;

            // The encrypted file is written first; if SaveEncrypted throws, the plain XML copy
            // below is not written.
            SaveEncrypted<ApfxDataset>(fileName, dataset, cryptoIv);

            // Entwicklungsrechner : NORMALES XML-Datei
            if (Settings.CYBERA_DEV_String.Contains(StringTable.RB()))
            {
                // für Entwicklung NORMALES XML-Datei
                String xmlFilename = Path.Combine(Path.GetDirectoryName(fileName), Path.GetFileNameWithoutExtension(fileName) + StringTable.rr());
                // When the settings string contains the RB() marker, a readable XML copy is
                // written beside the file with the extension from rr().
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(ApfxDataset));
                StreamWriter streamWriter = new StreamWriter(xmlFilename);
                xmlSerializer.Serialize(streamWriter, dataset);
                streamWriter.Close();
            }
        }

        #endregion




        /// <summary>
        /// erstellt eine Datei im xml-Format und verschlüsselt sie
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <param name="data"></param>
        /// <param name="iv"></param>
        private static void SaveEncrypted<T>(string path, T data, string iv)
        {
            // The DES key is the UTF-8 bytes of StringTable.Ls() and the IV the UTF-8 bytes of iv;
            // LoadEncrypted must use the same pair. FileMode.Create replaces an existing file.
            // Disposing the CryptoStream inside the file stream's using flushes the final padded
            // block before the file closes. Errors are logged and rethrown.
            try
            {
                var cryptoProvider = new DESCryptoServiceProvider();

                ICryptoTransform encryptor = cryptoProvider.CreateEncryptor(Encoding.UTF8.GetBytes(StringTable.Ls()), Encoding.UTF8.GetBytes(iv));

                using (var fileStream = System.IO.File.Open(path, FileMode.Create))
                {

                    using (var cryptoStream = new CryptoStream(fileStream, encryptor, CryptoStreamMode.Write))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                        xmlSerializer.Serialize(cryptoStream, data);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(StringTable.LT() + ex.Message);
                throw;
            }
        }


        /// <summary>
        /// entschlüsselt und lädt eine Datei im xml-Format
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <param name="iv"></param>
        /// <param name="success"></param>
        /// <param name="errorText"></param>
        /// <returns></returns>
        private static T LoadEncrypted<T>(string path, string iv, out bool success, out string errorText)
        {
            // success starts true and stays true only on the return inside the using blocks. Any
            // exception, whether from opening, decrypting or deserializing, is logged and sets
            // errorText to LU(). It then returns default(T) with success false, which is null for
            // class types, so callers must test success before using the result.
            success = true;
            errorText = string.Empty;
            try
            {
                var cryptoProvider = new DESCryptoServiceProvider();

                ICryptoTransform decryptor = cryptoProvider.CreateDecryptor(Encoding.UTF8.GetBytes(StringTable.Ls()), Encoding.UTF8.GetBytes(iv));

                using (var fileStream = System.IO.File.Open(path, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    using (var cryptoStream = new CryptoStream(fileStream, decryptor, CryptoStreamMode.Read))
                    {
                        XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
                        return (T)xmlSerializer.Deserialize(cryptoStream);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger2.Error(StringTable.Lt() + ex.Message);
                errorText = StringTable.LU();
            }

            success = false;
            return default(T);
        }




        #region zusätzliches Parameterstruct für .NET-Applikationen
        /// <summary>
        /// Turns the device description into the flat parameter array of parameterSet. It creates a
        /// headline for the device name at key 0, one headline per group under its group key, and
        /// one entry per parameter under its position, all merged in key order. Keys must be unique
        /// across all three, because SortedList.Add throws on a duplicate. Each parameter then gets
        /// access rights, a control element and a value derived from its flags, apfInit and digits.
        /// </summary>
        private void BuildParameterSet(AkfReader device, ref GenParameterSet parameterSet)
        {
            parameterSet.paramType = ParamType.PT_PD16;

            entries.Clear();

            entries.Add(0, new ParamEntry(0, device.DeviceName, DType.GroupHeadline));
            foreach (KeyValuePair<int, string> item in device.GetGroupList())
            {
                entries.Add(item.Key, new ParamEntry(0, item.Value, DType.GroupHeadline));
            }

            foreach (KeyValuePair<int, AkfParSet> item in device.GetParameterSet())
            {
                entries.Add(item.Value.position, new ParamEntry(item.Key, item.Value.name, item.Value.dataType));
            }

            // ParIdx is the index in this array, so it follows key order, not address order.
            parameterSet.parameter = new Parameter[entries.Count];

            for (int i = 0; i < entries.Count; i++)
            {
                currentEntry = entries.Values[i];
                parameterSet.parameter[i] = new Parameter();
                parameterSet.parameter[i].parData.ParIdx = i;
                parameterSet.parameter[i].paramType = ParamType.PT_PD16;

                // Headlines carry address 0 and only a name and access rights.
                if (currentEntry.DataType == DType.GroupHeadline)
                {
                    parameterSet.parameter[i].parData.ParIdx = i;
                    parameterSet.parameter[i].parData.ParAddr = currentEntry.Address;
                    parameterSet.parameter[i].parData.DataType = DType.GroupHeadline;
                    parameterSet.parameter[i].parData.Name = currentEntry.Name;
                    parameterSet.parameter[i].parData.AccessRights = 0x5555;

                    continue;
                }

                AkfParSet akfParameter = device.GetParameter(currentEntry.Address);
                parameterSet.parameter[i].parData.ParIdx = i;
                parameterSet.parameter[i].parData.ParAddr = akfParameter.parAdr;
                parameterSet.parameter[i].parData.DataType = akfParameter.dataType;
                parameterSet.parameter[i].parData.Name = akfParameter.name;
                parameterSet.parameter[i].parData.Unit = akfParameter.unit;
                parameterSet.parameter[i].parData.DecimalDigits = akfParameter.validDigits;
                parameterSet.parameter[i].parPD16_32.digits = (uint)akfParameter.digits;
                parameterSet.parameter[i].parPD16_32.paramFlags = akfParameter.flags;
                parameterSet.parameter[i].parPD16_32.help = akfParameter.help;
                // Bit 9 of the flags is the saveToParamFile flag that WriteParFile and
                // WriteEpmfFile test.
                parameterSet.parameter[i].parPD16_32.saveToParamFile = (akfParameter.flags & 1 << 9) != 0;

                foreach (KeyValuePair<int, string> item in akfParameter.enumList)
                {
                    parameterSet.parameter[i].parPD16_32.pd16Enums.Add(new PD16EnumEntry(item.Key, item.Value));
                }

                // Access rights are chosen in priority order. apfInit false, meaning no value came
                // from the file, gives a string placeholder with 0x5555, and the save bit gives
                // 0xFFFF. Flags bit 8 or 10 give 0. Otherwise it is 0x5555, and addresses above 3
                // also become placeholders, so addresses 1 to 3 keep their type. Example: with
                // apfInit, flags 0x200 give 0xFFFF and flags 0x100 give 0.
                if (!akfParameter.apfInit)
                {
                    parameterSet.parameter[i].parData.AccessRights = 0x5555;
                    parameterSet.parameter[i].parData.DataType = DType.String;
                    parameterSet.parameter[i].parData.ValueString = StringTable.Go();
                }
                else if (parameterSet.parameter[i].parPD16_32.saveToParamFile)
                {
                    parameterSet.parameter[i].parData.AccessRights = 0xFFFF;
                }
                else if ((akfParameter.flags & 1 << 8) != 0 || (akfParameter.flags & 1 << 10) != 0)
                {
                    parameterSet.parameter[i].parData.AccessRights = 0x0;
                }
                else
                {
                    parameterSet.parameter[i].parData.AccessRights = 0x5555;

                    if (akfParameter.parAdr > 3)
                    {
                        parameterSet.parameter[i].parData.DataType = DType.String;
                        parameterSet.parameter[i].parData.ValueString = StringTable.Go();
                    }
                }

                // Only 0xFFFF selects a TextBox for numeric types or a DropDownList for Enum;
                // every other access value shows a Label.
                switch (parameterSet.parameter[i].parData.DataType)
                {
                    case DType.U32:
                    case DType.I32:
                    case DType.F32:
                        if (parameterSet.parameter[i].parData.AccessRights == 0xffff)
                            parameterSet.parameter[i].parData.ControlElement = CElement.TextBox;
                        else
                            parameterSet.parameter[i].parData.ControlElement = CElement.Label;
                        break;
                    case DType.Enum:
                        if (parameterSet.parameter[i].parData.AccessRights == 0xffff)
                            parameterSet.parameter[i].parData.ControlElement = CElement.DropDownList;
                        else
                            parameterSet.parameter[i].parData.ControlElement = CElement.Label;
                        break;
                    case DType.String:
                        parameterSet.parameter[i].parData.ControlElement = CElement.Label;
                        break;
                    default:
                        parameterSet.parameter[i].parData.ControlElement = CElement.UNDEFINED;
                        break;
                }

                double digit2val;
                string valString;

                // Digits are converted for every parameter, but the result is used only for
                // numeric and Enum types; String placeholders get the Go() text instead.
                device.Digits2Value(akfParameter.parAdr, (uint)akfParameter.digits, out digit2val, out valString);

                switch (parameterSet.parameter[i].parData.DataType)
                {
                    case DType.U32:
                        parameterSet.parameter[i].parData.ValueU32 = (uint)digit2val;
                        break;
                    case DType.I32:
                        parameterSet.parameter[i].parData.ValueI32 = (int)digit2val;
                        break;
                    case DType.F32:
                        parameterSet.parameter[i].parData.ValueF32 = (float)digit2val;
                        break;
                    case DType.Enum:
                        parameterSet.parameter[i].parData.ValueEnum = (uint)digit2val;
                        break;
                    case DType.String:
                        parameterSet.parameter[i].parData.ValueString = StringTable.Go();
                        break;
                    default:
                        parameterSet.parameter[i].parData.ControlElement = CElement.UNDEFINED;
                        break;
                }
            }
        }


        #region Hilfsklassen
        /// <summary>
        /// Digits for one address read from a file. The constructor sets UseCount to 1, and
        /// ReadListLine adds one per repeated line, so UseCount counts the list lines for that
        /// address.
        /// </summary>
        public class ParamValue
        {
            public int Digits;
            public int UseCount;

            public ParamValue(int digits)
            {
                Digits = digits;
                UseCount++;
            }
        }

        /// <summary>
        /// Record that BuildParameterSet sorts by key: address (0 for headlines), display name and
        /// data type.
        /// </summary>
        public class ParamEntry
        {
            public int Address;
            public DType DataType;
            public string Name = StringTable.StringSlot016();

            public ParamEntry()
            {
            }
            public ParamEntry(int address, string name, DType dataType)
            {
                Address = address;
                Name = name;
                DataType = dataType;
            }
        }
        #endregion
        #endregion
    }
}
