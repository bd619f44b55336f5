/*
 * Finds a device parameter description (an embedded resource or a disk file), decodes it and
 * parses it line by line into a parameter table keyed by address. It then converts raw register
 * digits to scaled display values and back. The id-based constructor collects candidate files into
 * a sorted list and keeps the highest key as akfFilePath. Open clears the shared collections and
 * calls IniFileOpen, where UpdateSection tracks the current section and line counter and hands
 * each line to a Read helper that fills parSet, languages, groupList or pFiles. Digits2Value and
 * Value2Digits only work after a successful Open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;

namespace CYBERA
{
    public class AkfReader
    {
        public string DeviceName
        {
            get
            {
                return productName;
            }
        }

        public string AkfFile
        {
            get
            {
                // Gives the found path with resourcePrefix replaced, so embedded and disk sources
                // are shown in one form.
                return akfFilePath.Replace(resourcePrefix, Localization.StringTable.StringSlot016());
            }
        }

        public string Result
        {
            get
            {
                return result;
            }
        }

        public string[] AKF_DIRS
        {
            get
            {
                return akfDirs;
            }
        }

        public string AKF_PATH
        {
            get
            {
                return cryptDir;
            }
        }



        /// <summary>
        /// Filled by ReadInfo from the info section while a file is parsed; GetAkfInfo reads them
        /// back for each resource.
        /// </summary>
        public  int deviceID;
        public  int firmwareID;
        public  int noOfParameter;
        public  int noOfStrings;

        public enum AKF_MODE
        {
            NUL,
            AKF_INFO,
            AKF_ENCRYPT,
            AKF_DECRYPT
        };


        /// <summary>
        /// Fixed culture used only to parse offset and factor, so decimal separators in the file do
        /// not depend on the user's locale.
        /// </summary>
        private System.IFormatProvider numberFormat = new System.Globalization.CultureInfo(Localization.StringTable.StringSlot594());
        /// <summary>
        /// Cleared at the start of every IniFileOpen; a non-empty value makes IniFileOpen stop and
        /// return false after the current line.
        /// </summary>
        private string errorText = string.Empty;

        private List<String> languages = new List<String>();
        private string akfFilePath;
        private string result;
        /// <summary>
        /// Counts lines since the last section header, so the first data line under a header is 1;
        /// the Read helpers check for this.
        /// </summary>
        private int sectionLine;
        private string akfFilePattern;
        private AKF_MODE mode;
        private string productName;
        private string keyName;
        private string groupSection;
        private string helpSection;
        private string nameSection;
        /// <summary>
        /// Header of the section currently being parsed, or one of the marker values UpdateSection
        /// sets on special lines.
        /// </summary>
        private string section;
        private const int DefaultLanguageIndex = 1;
        /// <summary>
        /// Byte added to every file byte on encryption and subtracted on reading, parsed from
        /// cryptKeyHex before each use.
        /// </summary>
        private byte cryptKey;


        /// <summary>
        /// Parameters keyed by address; ReadParameterName adds entries and every later section only
        /// fills in existing ones.
        /// </summary>
        public SortedList<int, AkfParSet> parSet = new SortedList<int, AkfParSet>();
        public SortedList<int, string> groupList = new SortedList<int, string>();

        private List<string> pFiles = new List<string>();



        private readonly string resourcePrefix = Localization.StringTable.StringSlot1774();
        private readonly string nameSectionPrefix = Localization.StringTable.StringSlot1775();
        private readonly string groupSectionPrefix = Localization.StringTable.StringSlot1776();
        private readonly string helpSectionPrefix = Localization.StringTable.StringSlot1777();
        private readonly string plainDir = Localization.StringTable.StringSlot1778();
        private readonly string cryptDir = Localization.StringTable.StringSlot1779();
        private readonly string[] akfDirs = { Localization.StringTable.StringSlot1780(), Localization.StringTable.StringSlot1781() };
        private readonly string cryptKeyHex = Localization.StringTable.StringSlot1782();


        /// <summary>
        /// Searches embedded resources first, then the configured directories, and keeps the
        /// candidate with the highest key; if there is none, akfFilePath stays null and Result
        /// holds the error text.
        /// </summary>
        public AkfReader(uint akfId)
        {
            string AKF_PATH_ID;

            // The user level chooses which resource folder is searched.
            if ((int)Settings.UserLevel >= (int)UserLevels.Prof)
            {
                AKF_PATH_ID = resourcePrefix + Localization.StringTable.StringSlot1783();
            }
            else
            {
                AKF_PATH_ID = resourcePrefix + Localization.StringTable.StringSlot1784();
            }
            // Dropping the last two decimal digits gives the file name stem, and the same value is
            // the resource name filter.
            akfFilePattern = ((akfId / 100).ToString(Localization.StringTable.StringSlot1785()) + Localization.StringTable.StringSlot1786());
            // Example: akfId 123456789 gives dID 123 and fID (1234567 % 10000) = 4567; both are
            // only used in the not-found message.
            uint dID = akfId / 1000000;
            uint fID = (akfId / 100) % 10000;
            SortedList<int, string> resAkfFile = new SortedList<int, string>();
            akfFilePath = null;
            global::App.Logger2.Info(String.Format(Localization.StringTable.StringSlot1787(), akfId));
            findAkfInManifest(akfId, AKF_PATH_ID, ref resAkfFile);
            findAkfInDirs(Settings.AkfPathList(), ref resAkfFile);
            if (resAkfFile.Count > 0)
            {
                result = string.Empty;
                // SortedList is ordered by key, so Last() takes the highest firmware key, which is
                // the manifest copy when resource and disk share the same two digits.
                akfFilePath = resAkfFile.Last().Value;
                global::App.Logger2.Info(Localization.StringTable.StringSlot1788() + akfFilePath);
            }
            else
            {
                result = Localization.StringTable.StringSlot1789() + string.Format(Localization.StringTable.StringSlot1790(), dID, fID);
                global::App.Logger2.Info(result);
            }

        }
        /// <summary>
        /// Leaves akfFilePath null, so Open on this instance fails; it is meant for GetAkfInfo and
        /// Encrypt.
        /// </summary>
        public AkfReader(AKF_MODE mode)
        {
            this.mode = mode;
        }
        /// <summary>
        /// Treats the argument as a resource name below resourcePrefix, so IniFileOpen decodes it
        /// from the assembly.
        /// </summary>
        public AkfReader(string akf)
        {
            akfFilePath = resourcePrefix + akf;
        }

        /// <summary>
        /// Gives a header row plus one row per embedded description, only when the instance was
        /// created in AKF_INFO mode; otherwise s stays empty.
        /// </summary>
        public void GetAkfInfo(out List<string> s)
        {
            s = new List<string>();
            String line = Localization.StringTable.StringSlot016();
            if (mode == AKF_MODE.AKF_INFO)
            {
                global::App.Logger2.Info(Localization.StringTable.StringSlot1791());
                string[] Reso = Assembly.GetExecutingAssembly().GetManifestResourceNames();
                line = Localization.StringTable.StringSlot1792().PadRight(20) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1793().PadLeft(4) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1794().PadLeft(4) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1795().PadLeft(5) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1796().PadLeft(5) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1797().PadLeft(5) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1798().PadLeft(5) + Localization.StringTable.StringSlot133();
                line += Localization.StringTable.StringSlot1799();
                s.Add(line);
                foreach (string resname in Reso)
                {
                    if (resname.StartsWith(resourcePrefix))
                    {
                        // The collections are shared instance state, so they are cleared before
                        // each resource or counts would add up across files.
                        languages.Clear();
                        parSet.Clear();
                        groupList.Clear();
                        pFiles.Clear();
                        // Passes AKF_MODE.NUL, so each resource is parsed in full, including
                        // languages and parameter info, before its counts are read.
                        if (IniFileOpen(resname, 0, AKF_MODE.NUL) == true)
                        {
                            line = resname.Replace(resourcePrefix, Localization.StringTable.StringSlot016()).PadRight(20) + Localization.StringTable.StringSlot133();
                            line += deviceID.ToString().PadLeft(4) + Localization.StringTable.StringSlot133();
                            line += firmwareID.ToString().PadLeft(4) + Localization.StringTable.StringSlot133();
                            line += noOfParameter.ToString().PadLeft(5) + Localization.StringTable.StringSlot133();
                            int NoDevPars = 0;
                            int NoRuntimeSavePars = 0;
                            // Counts parameters that carry the MEASURE flag and the SAVE flag,
                            // from the flags ReadParameterInfo filled in.
                            foreach (KeyValuePair<int, AkfParSet> sItem in parSet)
                            {
                                AkfParSet ps = sItem.Value;
                                if ((ps.flags & (ushort)AKF_FLAG.MEASURE) != 0)
                                    NoDevPars++;
                                if ((ps.flags & (ushort)AKF_FLAG.SAVE) != 0)
                                    NoRuntimeSavePars++;
                            }
                            line += NoDevPars.ToString().PadLeft(5) + Localization.StringTable.StringSlot133();
                            line += NoRuntimeSavePars.ToString().PadLeft(5) + Localization.StringTable.StringSlot133();
                            line += languages.Count().ToString().PadLeft(5) + Localization.StringTable.StringSlot079();
                            line += productName;
                            s.Add(line);
                        }
                        else
                        {
                            // A parse that failed through an exception leaves errorText empty, so
                            // that resource gets no row at all.
                            if (!string.IsNullOrEmpty(errorText))
                            {
                                s.Add(Localization.StringTable.StringSlot1800() + resname + Localization.StringTable.StringSlot172() + errorText);
                            }
                        }
                    }
                }
                // The sort also moves the header row to its alphabetical position among the data
                // rows.
                s.Sort();
            }
            // Resets the mode, so a second call on the same instance returns an empty list.
            mode = AKF_MODE.NUL;
        }

        /// <summary>
        /// Adds every resource whose name starts with the folder plus id stem, keyed by the two
        /// digits six characters from the end, times 10, plus 1.
        /// </summary>
        private void findAkfInManifest(uint akfId, string akfIdDir, ref SortedList<int, string> allAkfFiles)
        {
            global::App.Logger2.Info(Localization.StringTable.StringSlot1801() + akfIdDir);
            string[] Reso = Assembly.GetExecutingAssembly().GetManifestResourceNames();
            string AKF_FILTER = akfIdDir + (akfId / 100).ToString(Localization.StringTable.StringSlot1785());
            foreach (string resname in Reso)
            {
                if (resname.StartsWith(AKF_FILTER))
                {
                    // Example: digits "07" give key 71, which beats a disk file with the same
                    // digits (key 70). If the two characters are not digits, int.Parse throws and
                    // this is not caught here.
                    int fwKey = int.Parse(resname.Substring(resname.Length - 6, 2)) * 10 + 1;
                    // The first resource found for a key wins; later ones with the same key are
                    // ignored.
                    if (!allAkfFiles.ContainsKey(fwKey))
                    {
                        allAkfFiles.Add(fwKey, resname);
                        global::App.Logger2.Debug(Localization.StringTable.StringSlot1802() + resname);
                    }
                }
            }
        }

        /// <summary>
        /// Searches each root separately, so a missing directory or an unreadable name only ends
        /// the search of that root and is logged.
        /// </summary>
        private void findAkfInDirs(List<string> akfPath, ref SortedList<int, string> allAkfFiles)
        {
            global::App.Logger2.Info(Localization.StringTable.StringSlot1803() + string.Join(Localization.StringTable.StringSlot079(), akfPath.ToArray()));
            foreach (string p in akfPath)
            {
                try
                {
                    findAkfInDirs(p, ref allAkfFiles);
                }
                catch (Exception ex)
                {
                    global::App.Logger2.Error(Localization.StringTable.StringSlot1804() + ex.Message);
                }
            }
        }

        /// <summary>
        /// Recursive search for files matching akfFilePattern; disk keys are the two digits times
        /// 10, with no +1, so a resource with equal digits ranks above them.
        /// </summary>
        private void findAkfInDirs(string path, ref SortedList<int, string> allAkfFiles)
        {
            String[] akfFiles = Directory.GetFiles(path, akfFilePattern);
            String[] subDirs = new String[0];
            foreach (string akf in akfFiles)
            {
                int fwKey = int.Parse(akf.Substring(akf.Length - 6, 2)) * 10;
                if (!allAkfFiles.ContainsKey(fwKey))
                {
                    allAkfFiles.Add(fwKey, akf);
                    global::App.Logger2.Debug(Localization.StringTable.StringSlot1805() + akf);
                }
            }
            subDirs = Directory.GetDirectories(path);
            foreach (string p in subDirs)
            {
                // Directories whose path contains this marker string are not descended into.
                if (!p.Contains(Localization.StringTable.StringSlot069()))
                {
                    findAkfInDirs(p, ref allAkfFiles);
                }
            }
        }




        /// <summary>
        /// After the user confirms, writes an encrypted copy of every file in each AKF_DIRS
        /// subfolder of the plain folder to the same subfolder of the crypt folder. Both folders
        /// are resolved relative to the application base directory.
        /// </summary>
        public void Encrypt()
        {
            string outPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Localization.StringTable.StringSlot228(), plainDir));
            string crypPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Localization.StringTable.StringSlot228(), cryptDir));
            DialogResult answer = TalmeroMessageBox.Show(Localization.StringTable.StringSlot1806() + outPath + Localization.StringTable.StringSlot1807() + crypPath, Localization.StringTable.StringSlot1808(), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (DialogResult.Yes == answer)
            {
                cryptKey = byte.Parse(cryptKeyHex, NumberStyles.HexNumber);

                foreach (string pathdir in AKF_DIRS)
                {
                    String[] akfFiles = Directory.GetFiles(Path.Combine(outPath, pathdir));
                    foreach (string file in akfFiles)
                    {
                        EncryptAkf(file, Path.Combine(crypPath, pathdir), cryptKey);
                    }
                }
            }
        }
        /// <summary>
        /// Writes each byte plus skey, wrapping modulo 256 through the byte cast; for example 250 +
        /// 10 = 260 is stored as 4. The output file has the input's name in outputPath and is
        /// overwritten if it exists.
        /// </summary>
        public void EncryptAkf(String inputFile, String outputPath, byte skey)
        {
            String outFile = Path.Combine(outputPath, Path.GetFileName(inputFile));
            FileStream outfileStream = new FileStream(outFile, FileMode.Create);
            FileStream infileStream = new FileStream(inputFile, FileMode.Open);
            global::App.Logger2.Debug(Localization.StringTable.StringSlot1809() + inputFile + Localization.StringTable.StringSlot204() + outFile);
            try
            {
                int data;
                while ((data = infileStream.ReadByte()) != -1)
                {
                    outfileStream.WriteByte((byte)(data + skey));
                }
            }
            catch (Exception mex)
            {
                // Read or write errors are only shown to the user; the streams are still closed in
                // finally.
                MessageBox.Show(mex.Message + Localization.StringTable.StringSlot1810());
            }
            finally
            {
                infileStream.Close();
                infileStream.Dispose();
                outfileStream.Close();
                outfileStream.Dispose();
            }
        }

        /// <summary>
        /// Reverses EncryptAkf by subtracting skey with the same wrap; for example 4 - 10 = -6
        /// becomes 250, the original byte.
        /// </summary>
        private void DecryptAkf(String inputFile, String outputFile, byte skey)
        {
            FileStream infileStream = new FileStream(inputFile, FileMode.Open, FileAccess.Read, FileShare.Read);
            FileStream outfileStream = new FileStream(outputFile, FileMode.Create);
            try
            {
                int data;
                while ((data = infileStream.ReadByte()) != -1)
                {
                    outfileStream.WriteByte((byte)(data - skey));
                }
            }
            catch (Exception mex)
            {
                MessageBox.Show(mex.Message + Localization.StringTable.StringSlot1192());
            }
            finally
            {
                infileStream.Close();
                infileStream.Dispose();
                outfileStream.Close();
                outfileStream.Dispose();
            }

        }

        /// <summary>
        /// Reloads the description selected by the constructor in language akfLangIdx; true only
        /// when parsing succeeded and at least one parameter was read.
        /// </summary>
        public bool Open(int akfLangIdx)
        {
            parSet.Clear();
            languages.Clear();
            groupList.Clear();
            pFiles.Clear();
            // These two section names are cached per file by IniFileOpen, so they must be cleared
            // before a new read or the previous language would stay selected.
            helpSection = null;
            groupSection = null;
            // Null when the id constructor found no file or the mode constructor was used.
            if (akfFilePath != null)
            {
                if (this.IniFileOpen(akfFilePath, akfLangIdx) == true)
                {
                    if (parSet.Count > 0)
                    {
                        global::App.Logger2.Info(String.Format(Localization.StringTable.StringSlot1811(), parSet.Count));
                        return true;
                    }
                }
            }
            global::App.Logger2.Error(Localization.StringTable.StringSlot1812());
            return false;
        }

        /// <summary>
        /// Parses either a resource, decoded by subtracting cryptKey from each byte, or a plain
        /// disk file, with no decoding. Any exception (missing resource, number format, missing
        /// field, unknown address, duplicate key) makes it return false.
        /// </summary>
        private bool IniFileOpen(String filTxtPath, int langIdx = 1, AKF_MODE akfMode = AKF_MODE.NUL)
        {
            String[] data = new String[1];
            errorText = string.Empty;
            try
            {
                if (filTxtPath.StartsWith(resourcePrefix))
                {
                    cryptKey = byte.Parse(cryptKeyHex, NumberStyles.HexNumber);
                    Stream ameo = Assembly.GetExecutingAssembly().GetManifestResourceStream(filTxtPath);
                    int data2;
                    List<byte> ameoiDc = new List<byte>();
                    while ((data2 = ameo.ReadByte()) != -1)
                    {
                        ameoiDc.Add((byte)(data2 - cryptKey));
                    }
                    byte[] ameoi = ameoiDc.ToArray();

                    // The decoded bytes are turned into text with the same encoding used for disk
                    // files, then split into lines.
                    data = Encoding.GetEncoding(Localization.StringTable.StringSlot1813()).GetString(ameoi, 0, ameoi.Length).Split(new String[] { Localization.StringTable.StringSlot136() }, StringSplitOptions.None);
                }
                else
                {
                    data = File.ReadAllLines(filTxtPath, Encoding.GetEncoding(Localization.StringTable.StringSlot1813()));
                }
                // Sets the starting section and clears nameSection, so the name language is chosen
                // again for each file.
                section = Localization.StringTable.StringSlot1814();
                sectionLine = 0;
                nameSection = string.Empty;

                foreach (string line in data)
                {
                    // Must run before the dispatch, so a header line is seen with line counter 0
                    // and the Read helpers skip it.
                    this.UpdateSection(line);
                    if (section == Localization.StringTable.StringSlot1815())
                    {
                        this.ReadInfo(sectionLine, line);  //Read Akf-Info
                    }
                    else if (section == Localization.StringTable.StringSlot1816())
                    {
                        this.ReadKey(sectionLine, line);
                    }
                    else if (section == Localization.StringTable.StringSlot1817())
                    {
                        // In AKF_INFO mode parsing stops at the first language or parameter info
                        // line, so only the header fields are filled.
                        if (akfMode == AKF_MODE.AKF_INFO)
                            return true;
                        this.ReadLanguage(sectionLine, line);  //Read languages
                    }
                    else if (section == Localization.StringTable.StringSlot1818())
                    {
                        if (akfMode == AKF_MODE.AKF_INFO)
                            return true;
                        this.ReadParameterInfo(sectionLine, line); //Read parameter description
                    }
                    else if (section == Localization.StringTable.StringSlot1819())
                    {
                        this.ReadPFile(sectionLine, line);
                    }
                    else if (section.StartsWith(nameSectionPrefix))
                    {
                        // Chosen once per file, at the first name section met, so languages must
                        // already have been read. An index past the list end falls back to 0; for
                        // example 3 with two languages uses the first.
                        if (String.IsNullOrEmpty(nameSection))
                        {
                            if (langIdx >= languages.Count())
                                langIdx = 0;
                            nameSection = nameSectionPrefix + languages[langIdx] + Localization.StringTable.StringSlot186();
                        }
                        // Only the chosen language's section is read; name sections for other
                        // languages are skipped line by line.
                        if (section == nameSection)
                        {
                            this.ReadParameterName(sectionLine, line); //Read parameter-language
                        }
                    }
                    else if (section.StartsWith(helpSectionPrefix))
                    {
                        // Unlike nameSection, helpSection and groupSection are not reset here;
                        // Open resets them before each read.
                        if (helpSection == null)
                        {
                            if (langIdx >= languages.Count())
                                langIdx = 0;
                            helpSection = helpSectionPrefix + languages[langIdx] + Localization.StringTable.StringSlot186();
                        }
                        if (section == helpSection)
                        {
                            this.ReadParameterHelp(sectionLine, line); //Read parameterhelp-language
                        }
                    }
                    else if (section.StartsWith(groupSectionPrefix))
                    {
                        if (groupSection == null)
                        {
                            if (langIdx >= languages.Count())
                                langIdx = 0;
                            groupSection = groupSectionPrefix + languages[langIdx] + Localization.StringTable.StringSlot186();
                        }
                        if (section == groupSection)
                        {
                            this.ReadGroup(sectionLine, line); //Read group-language
                        }
                    }

                    if (!string.IsNullOrEmpty(errorText)) //for trouble shooting
                    {
                        return false;
                    }

                    // UpdateSection sets this terminator after two marker lines in a row, which
                    // ends parsing even if lines remain.
                    if (section == Localization.StringTable.StringSlot1820())
                        break;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        public List<String> GetLanguages()
        {
            // Returns the live list, which the next Open or GetAkfInfo clears and refills.
            return languages;
        }
        public List<String> GetPFiles()
        {
            return pFiles;
        }

        public int ParameterCount()
        {
            return parSet.Count();
        }

        /// <summary>
        /// A positive parNr is looked up as an address; zero or negative makes it search names
        /// without regard to case and write the matching address back through parNr. An empty table
        /// always gives false.
        /// </summary>
        public bool ParameterExists(ref int parNr, string parStr)
        {
            if (parSet.Count > 0)
            {
                if (parNr > 0)
                {
                    if (parSet.ContainsKey(parNr))
                    {
                        return true;
                    }
                }
                else
                {
                    foreach (KeyValuePair<int, AkfParSet> s in parSet)
                    {
                        if (String.Compare(s.Value.name, parStr, true) == 0) //ignorecase
                        {
                            parNr = s.Value.parAdr;
                            return true;
                        }
                    }
                }
            }
            return false;
        }

        public SortedList<int, AkfParSet> GetParameterSet()
        {
            return parSet;
        }
        /// <summary>
        /// Returns null instead of throwing when the address is missing.
        /// </summary>
        public AkfParSet GetParameter(int par)
        {
            try
            {
                return parSet[par];
            }
            catch
            {
                return null;
            }
        }
        public SortedList<int, string> GetGroupList()
        {
            return groupList;
        }

        /// <summary>
        /// True if any bit of flag is set; throws KeyNotFoundException for an unknown address.
        /// </summary>
        public bool GetProperties(int parNr, ushort flag)
        {
            return ((parSet[parNr].flags & flag) != 0);
        }
        /// <summary>
        /// Adds one fixed marker per set flag in a fixed order: signed, text, 32-bit, reciprocal,
        /// measure, save, failure.
        /// </summary>
        public string GetPropertyString(int parNr)
        {
            string flagString = Localization.StringTable.StringSlot016();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.SIGNED) != 0)
                flagString += Localization.StringTable.StringSlot731();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.TEXT) != 0)
                flagString += Localization.StringTable.StringSlot1821();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.BIT32) != 0)
                flagString += Localization.StringTable.StringSlot1822();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.RECIPROC) != 0)
                flagString += Localization.StringTable.StringSlot1823();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.MEASURE) != 0)
                flagString += Localization.StringTable.StringSlot1824();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.SAVE) != 0)
                flagString += Localization.StringTable.StringSlot1825();
            if ((parSet[parNr].flags & (ushort)AKF_FLAG.FAILURE) != 0)
                flagString += Localization.StringTable.StringSlot1826();
            return flagString;
        }
        /// <summary>
        /// Turns raw digits into a scaled value and display text: sign extension, optional
        /// reciprocal, then square, factor and offset, then rounding to validDigits significant
        /// digits. False only for an unknown address or a reciprocal of zero.
        /// </summary>
        public bool Digits2Value(int parNr, uint digits, out double value, out String enumString)
        {
            value = 0;
            enumString = Localization.StringTable.StringSlot016();
            if (ParameterExists(ref parNr, Localization.StringTable.StringSlot016()))
            {
                // For text parameters the value is the digits themselves and the text comes from
                // enumList; an unlisted code still returns true with value 0 and the default text.
                if (GetProperties(parNr, (ushort)AKF_FLAG.TEXT))
                {
                    if (parSet[parNr].enumList.ContainsKey((int)digits))
                    {
                        value = digits;
                        enumString = parSet[parNr].enumList[(int)digits];
                    }
                }
                else
                {
                    long strToNum;
                    if (GetProperties(parNr, (ushort)AKF_FLAG.SIGNED))
                    {
                        if (GetProperties(parNr, (ushort)AKF_FLAG.BIT32))
                        {
                            // Signed 32-bit reads the digits as int, so 0xFFFFFFFF becomes -1;
                            // signed 16-bit keeps only the low 16 bits as short, so 0xFFFE becomes
                            // -2.
                            strToNum = (int)digits;
                        }
                        else
                        {
                            strToNum = (short)digits;
                        }
                    }
                    else
                    {
                        strToNum = (long)digits;
                    }
                    if (GetProperties(parNr, (ushort)AKF_FLAG.RECIPROC))
                    {
                        if (strToNum != 0)
                            value = (1.0d / strToNum);
                        else
                            return false;
                    }
                    else
                    {
                        value = strToNum;
                    }
                    // Squaring is applied after the reciprocal, so a value with both flags becomes
                    // (1/x)².
                    if (GetProperties(parNr, (ushort)AKF_FLAG.SQUARE))
                    {
                        value = (value * value);
                    }
                    value *= parSet[parNr].factor;
                    value += parSet[parNr].offset;
                    // Zero is handled apart because Log10(0) is negative infinity.
                    if (value != 0)
                    {
                        // Number of decimals that keeps validDigits significant digits. Example:
                        // 1234.567 with 3 digits gives 3 - ceil(3.09) = -1, so it is rounded to
                        // tens and becomes 1230; 0.012345 gives 3 - ceil(-1.9) = 4 and becomes
                        // 0.0123.
                        int digitsAfterDot = (int)(parSet[parNr].validDigits - Math.Ceiling(Math.Log10(Math.Abs(value))));
                        if (digitsAfterDot < 0)
                        {
                            int exp10 = (int)Math.Pow(10, -digitsAfterDot);
                            value = Math.Round(value / exp10, 0) * exp10;
                            enumString = value.ToString();
                        }
                        else
                        {
                            value = Math.Round(value, digitsAfterDot);
                            enumString = value.ToString();
                        }
                    }
                    else
                    {
                        enumString = value.ToString();
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverses Digits2Value by subtracting offset, dividing by factor, then square root and
        /// reciprocal, before clamping and rounding. Example: factor 0.1, offset 0 and "12.34" give
        /// 123.4, stored as 123.
        /// </summary>
        public bool Value2Digits(int parNr, string strValue, out uint digits)
        {
            bool isDone = false;
            digits = 0;
            if (ParameterExists(ref parNr, Localization.StringTable.StringSlot016()))
            {
                double value;
                if (GetProperties(parNr, (ushort)AKF_FLAG.TEXT))
                {
                    // A numeric string is accepted only if it is an existing enum key; otherwise
                    // the text must equal an enum entry exactly, case included, and its key is
                    // returned.
                    if (Double.TryParse(strValue, out value))
                    {
                        if (parSet[parNr].enumList.ContainsKey((int)value))
                        {
                            digits = (uint)value;
                            isDone = true;
                        }
                    }
                    else if (parSet[parNr].enumList.ContainsValue(strValue))
                    {
                        digits = (uint)parSet[parNr].enumList.Keys[parSet[parNr].enumList.IndexOfValue(strValue)];
                        isDone = true;
                    }
                }
                else if (Double.TryParse(strValue, out value))
                {
                    value -= parSet[parNr].offset;
                    value /= parSet[parNr].factor;
                    if (GetProperties(parNr, (ushort)AKF_FLAG.SQUARE))
                    {
                        value = Math.Sqrt(value);
                    }
                    if (GetProperties(parNr, (ushort)AKF_FLAG.RECIPROC))
                    {
                        value = 1.0d / value;
                    }
                    // The clamp runs after the inverse transforms, so minValue and maxValue are
                    // limits on raw digits, not on display values.
                    if (value > parSet[parNr].maxValue)
                    {
                        value = parSet[parNr].maxValue;
                    }
                    else if (value < parSet[parNr].minValue)
                    {
                        value = parSet[parNr].minValue;
                    }
                    if (GetProperties(parNr, (ushort)AKF_FLAG.BIT32))
                    {
                        digits = (uint)Math.Round(value, 0);
                    }
                    else
                    {
                        // Without BIT32 the result is cut to 16 bits.
                        digits = (ushort)Math.Round(value, 0);
                    }
                    isDone = true;
                }
            }
            return isDone;
        }

        /// <summary>
        /// Bit masks for AkfParSet.flags; one parameter may combine several by OR.
        /// </summary>
        public class AKF_FLAG
        {
            public const ushort NUL = (ushort)0x0000;
            public const ushort READ_ONLY = (ushort)0x0001;
            public const ushort ADMIN = (ushort)0x0002;
            public const ushort TEXT = (ushort)0x0004;
            public const ushort BIT32 = (ushort)0x0008;
            public const ushort SIGNED = (ushort)0x0010;
            public const ushort RECIPROC = (ushort)0x0020;
            public const ushort SQUARE = (ushort)0x0040;
            public const ushort BITWISE = (ushort)0x0080;

            public const ushort MEASURE = (ushort)0x0100;
            public const ushort SAVE = (ushort)0x0200;
            public const ushort FAILURE = (ushort)0x0400;
            public const ushort SPECIAL = (ushort)0x0800;
            public const ushort IP_MODE = (ushort)0x1000;
        }

        /// <summary>
        /// One parameter. Its name comes from the name section, its help text from the help
        /// section, and its range, scaling, flags, unit, precision and position from the info
        /// section.
        /// </summary>
        public class AkfParSet
        {
            public int parAdr;
            public string name = Localization.StringTable.StringSlot016();
            public string help = Localization.StringTable.StringSlot016();
            public int digits;
            public double value;
            /// <summary>
            /// Raw digit bounds; Value2Digits clamps to them after undoing offset and factor.
            /// </summary>
            public int minValue;
            public uint maxValue;
            public double offset;
            public double factor;
            public DType dataType;
            public ushort flags;
            public string unit = Localization.StringTable.StringSlot016();
            public int validDigits;
            public SortedList<int, string> enumList = new SortedList<int, string>();
            public int position;
            public bool apfInit;
        }

        /// <summary>
        /// A line equal to the marker string switches to the marker section; a second one in a row
        /// switches to the terminator section. A bracketed line becomes the new section; every
        /// other line counts one further.
        /// </summary>
        private void UpdateSection(String line)
        {
            if (line == Localization.StringTable.StringSlot016())
            {
                if (section == Localization.StringTable.StringSlot016())
                {
                    section = Localization.StringTable.StringSlot1820();
                }
                else
                {
                    section = Localization.StringTable.StringSlot016();
                }
                sectionLine = 0;
            }
            else if (line[0] == '[' && line[line.Length - 1] == ']')
            {
                section = line;
                sectionLine = 0;
            }
            else
            {
                sectionLine += 1;
            }
        }

        /// <summary>
        /// Reads the first five data lines after the info header by position; a non-numeric id or
        /// count throws and IniFileOpen fails.
        /// </summary>
        private void ReadInfo(int line, string value)
        {
            switch (line)
            {
                default:
                    break;
                case 1: //Name of Product
                    productName = value;
                    break;
                case 2: //Device ID
                    deviceID = Convert.ToInt32(value);
                    break;
                case 3: //Firmware ID
                    firmwareID = Convert.ToInt32(value);
                    break;
                case 4: //Number of Parameter
                    noOfParameter = Convert.ToInt32(value);
                    break;
                case 5: //Number of Strings
                    noOfStrings = Convert.ToInt32(value);
                    break;
            }
        }

        private void ReadKey(int line, string value)
        {
            if (line == 1)
            {
                keyName = value;
            }
        }

        private void ReadLanguage(int line, string value)
        {
            if (line > 0)
            {
                languages.Add(value);
            }
        }
        /// <summary>
        /// Each line has an address and a name separated by a tab; without a name, a generated text
        /// plus the address is used.
        /// </summary>
        private void ReadParameterName(int line, string value)
        {
            if (line > 0)
            {
                List<String> plist = value.Split('\t').ToList();
                if (plist.Count() < 2)
                {
                    plist.Add(Localization.StringTable.StringSlot1827() + plist[0]); //if no short name is defined, the parameter adress is inserted instead
                }
                // An address with the marker is split at '.', so a field 12.3 gives address 12 and
                // enum key 3. The entry is only stored if address 12 was already added, and a
                // repeated key overwrites the old text.
                if (plist[0].Contains(Localization.StringTable.StringSlot069())) //ParameterAdress is a enum value
                {
                    String[] enumAdrVal = plist[0].Split('.');
                    int enumAdr = Convert.ToInt32(enumAdrVal[0]);
                    int enumVal = Convert.ToInt32(enumAdrVal[1]);
                    if (parSet.ContainsKey(enumAdr))
                    {
                        if (parSet[enumAdr].enumList.ContainsKey(enumVal))
                        {
                            parSet[enumAdr].enumList[enumVal] = plist[1];
                        }
                        else
                        {
                            parSet[enumAdr].enumList.Add(enumVal, plist[1]);
                        }
                    }
                }
                else
                {
                    AkfParSet p = new AkfParSet();
                    p.parAdr = Convert.ToInt32(plist[0]);
                    p.name = plist[1];

                    try
                    {
                        parSet.Add(p.parAdr, p);
                    }
                    catch (System.ArgumentException) //Key already exists
                    {
                        errorText = String.Format(Localization.StringTable.StringSlot1828(), p.parAdr);
                    }
                }
            }
        }

        private void ReadParameterHelp(int line, string value)
        {
            if (line > 0)
            {
                List<String> plist = value.Split('\t').ToList();
                if (plist.Count() < 2)
                {
                    plist.Add(Localization.StringTable.StringSlot1829() + plist[0]); //if no help text is defined, the parameter adress is inserted instead
                }
                // Needs the address to exist already; an unknown one throws KeyNotFoundException
                // and the whole open fails.
                parSet[Convert.ToInt32(plist[0])].help = plist[1];
            }
        }

        /// <summary>
        /// Expects nine tab-separated fields: address, min, max, offset, factor, flags, unit, valid
        /// digits, position. Fewer fields throw, and lines for addresses not yet named are ignored.
        /// </summary>
        private void ReadParameterInfo(int line, string value)
        {
            if (line > 0)
            {
                string[] plist = value.Split('\t');
                int parAdr = Convert.ToInt32(plist[0]);
                if (parSet.ContainsKey(parAdr))
                {
                    parSet[parAdr].minValue = Convert.ToInt32(plist[1]);
                    parSet[parAdr].maxValue = Convert.ToUInt32(plist[2]);
                    parSet[parAdr].offset = Convert.ToDouble(plist[3], numberFormat);
                    parSet[parAdr].factor = Convert.ToDouble(plist[4], numberFormat);
                    parSet[parAdr].flags = Convert.ToUInt16(plist[5]);
                    parSet[parAdr].unit = (String.Compare(Localization.StringTable.StringSlot330(), plist[6]) == 0) ? Localization.StringTable.StringSlot016() : plist[6];
                    parSet[parAdr].validDigits = Convert.ToInt32(plist[7]);
                    parSet[parAdr].position = Convert.ToInt32(plist[8]);
                    // The data type is chosen in this order: TEXT gives Enum; otherwise a factor
                    // other than 1 gives F32 even for signed values; otherwise SIGNED or a
                    // negative offset gives I32; the rest are U32.
                    if ((parSet[parAdr].flags & (ushort)AKF_FLAG.TEXT) != 0)
                        parSet[parAdr].dataType = DType.Enum;
                    else
                        if (parSet[parAdr].factor != 1.0f)
                        parSet[parAdr].dataType = DType.F32;
                    else
                        if (((parSet[parAdr].flags & (ushort)AKF_FLAG.SIGNED) != 0) ||
                               (parSet[parAdr].offset < 0))
                        parSet[parAdr].dataType = DType.I32;
                    else
                        parSet[parAdr].dataType = DType.U32;
                }
            }
        }

        /// <summary>
        /// Tab-separated group id and name; a repeated id makes Add throw, which fails the whole
        /// open.
        /// </summary>
        private void ReadGroup(int line, string value)
        {
            if (line > 0)
            {
                string[] plist = value.Split('\t');
                groupList.Add(Convert.ToInt32(plist[0]), plist[1]);
            }
        }

        private void ReadPFile(int line, string value)
        {
            if (line > 0)
            {
                pFiles.Add(value);
            }
        }
    }
}
