/*
 * Finds, decodes and parses parameter description files for a device, then converts raw register
 * digits to display values and back. The uint constructor picks one file from the embedded
 * resources and the configured folders and stores it in activeMcg. Open then calls ReadPNRFile. It
 * passes each line, up to the end marker, through ReadLine to track the current bracketed section
 * and hands the line to a section handler. The handlers fill parSet, groupList, languages and
 * pFilePathList and add to a running check sum. Digits2Value, Value2Digits and the query methods
 * read parSet afterwards, so Open must succeed first. Encrypt and DecryptMcg shift every byte of a
 * file by a one-byte key; ReadPNRFile undoes the same shift for embedded resources.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using System.Globalization;
using App;
using Localization;

namespace CYBERA
{
    public class McgFileReader
    {
        /// <summary>
        /// Only MCG_INFO is tested, by GetMcgInfo, which resets the field to NUL after one listing.
        /// </summary>
        public enum MCG_MODE
        {
            NUL = 0,
            MCG_INFO,
            MCG_ENCRYPT,
            MCG_DECRYPT,
        }

        /// <summary>
        /// The values 0, 1 and 2 are what the permission columns of the comm-params section hold;
        /// McgReadN02 casts those integers straight into this enum. NONE is an alias for NO_VIEW.
        /// </summary>
        public enum MCG_PERMISSION
        {
            NO_VIEW,
            READ,
            WRITE,
            NONE = NO_VIEW
        }

        /// <summary>
        /// Bit masks for McgParSet.flags. A parameter can carry several at once, and each is tested
        /// separately with a bitwise AND.
        /// </summary>
        public class MCG_FLAG
        {
            public const ushort NUL = 0x0000;
            public const ushort TEXT = 0x0004;
            public const ushort SIGNED = 0x0010;
            public const ushort RECIPROC = 0x0020;
            public const ushort MEASURE = 0x0100;
            public const ushort SAVE = 0x0200;
            public const ushort FAILURE = 0x0400;
        }

        /// <summary>
        /// Describes one parameter keyed by parMod * 1000 + parAdr, for example module 3 and
        /// address 25 give 3025. ReadPNRFile fills it in stages: McgReadN00 sets the name and enum
        /// texts, McgReadN01 sets help, and McgReadN02 sets range, scaling, flags, unit, permission
        /// and data type.
        /// </summary>
        public class McgParSet
        {
            public int parId = 0;
            public int parMod = 0;
            public int parAdr = 0;
            public uint digits = 0;
            public double value = 0;
            public DType dataType;
            public string name = StringTable.StringSlot016();
            public string help = StringTable.StringSlot016();
            public int minValue = 0;
            public uint maxValue = 0;
            public double offset = 0.0;
            public double factor = 0.0;
            public ushort flags = 0;
            public int validDigits = 0;
            public string unit = StringTable.StringSlot016();
            public SortedList<int, string> enumList = new SortedList<int, string>();
            public MCG_PERMISSION permission;
            public UserLevel2 userLevel;

            public McgParSet()
            {
            }

            /// <summary>
            /// Sets only module, address, digits and flags; parId keeps 0, so the caller must set
            /// it before using the object as a parSet key.
            /// </summary>
            public McgParSet(int mod, int adr, uint dig, ushort flg)
            {
                parMod = mod;
                parAdr = adr;
                digits = dig;
                flags = flg;
            }
        }

        public string DeviceName => deviceName;
        /// <summary>
        /// Throws if no file was found, because activeMcg stays null in that case.
        /// </summary>
        public string McgFile => activeMcg.Replace(mcgPrefix, StringTable.StringSlot016());
        public string MCG_PATH => mcgPath;

        private string activeMcg;
        /// <summary>
        /// The header line of the section being parsed. ReadLine changes it and the dispatch switch
        /// in ReadPNRFile reads it.
        /// </summary>
        private string dataBlock;
        /// <summary>
        /// Counts the lines since the current section header. The header itself is 0, so handlers
        /// treat 1 as the first content line.
        /// </summary>
        private int blockLine;
        private string mcgNumber;
        private MCG_MODE mcgMode = MCG_MODE.NUL;
        private string deviceName;


        public int deviceID = 0;
        public int firmwareID = 0;
        public int noOfParameter = 0;
        public int noOfStrings = 0;
        /// <summary>
        /// Hold the language-specific section headers to parse, built from languages[mcgLangIdx]
        /// when the first section of that kind is met.
        /// </summary>
        string textLabel;
        string signedLabel;
        string reciprocLabel;
        string encryption;
        readonly string mcgPrefix = Settings.ApplicationNameDash;
        readonly string propertyText = Settings.PropertyText;
        readonly string signedText = Settings.SignedText;
        readonly string reciprocText = Settings.ReciprocText;
        readonly string mcgPath = Settings.McgFolder;
        readonly string editorPath = Settings.EditorFolder;
        readonly string mcgCode = Settings.McgKey;
        /// <summary>
        /// crcSum is built while parsing, folded into crcCalculated at the end marker, and compared
        /// with crcFromFile in Open.
        /// </summary>
        uint crcCalculated;
        uint crcFromFile;
        long crcSum;
        byte cryptKey;
        /// <summary>
        /// A fixed culture for the offset and factor columns, so parsing doesn't depend on the
        /// machine's decimal separator.
        /// </summary>
        IFormatProvider trans = new CultureInfo(Settings.ParseCulture);

        /// <summary>
        /// ReadPNRFile only appends to these lists, so callers that read several files must clear
        /// them first, as GetMcgInfo does.
        /// </summary>
        List<string> languages = new List<string>();
        /// <summary>
        /// Keyed by module * 1000 + address. Ids stay unique only while addresses are below 1000;
        /// for example, module 1 with address 1000 and module 2 with address 0 both give 2000.
        /// </summary>
        public SortedList<int, McgParSet> parSet = new SortedList<int, McgParSet>();
        /// <summary>
        /// Keyed by module * 1000 - 1, so a group title sorts just before parameter id module *
        /// 1000 of its module; for example, module 3 gives 2999.
        /// </summary>
        public SortedList<int, string> groupList = new SortedList<int, string>();
        List<string> pFilePathList = new List<string>();

        /// <summary>
        /// Chooses the description file for a device id and leaves it in activeMcg, or null when
        /// none matches.
        /// </summary>
        public McgFileReader(uint mcgId)
        {
            string resNameID = mcgPrefix;

            // The suffix appended to the formatted id depends on the user level.
            // GetFilesFromResources later uses the first 8 and the last 5 characters of mcgNumber
            // to match resource names.
            if (Settings.UserLevel >= UserLevel2.UL_E)
                mcgNumber = (mcgId / 100).ToString(Settings.D5) + Settings.V_X_X_;
            else
                mcgNumber = (mcgId / 100).ToString(Settings.D5) + Settings.V;

            // Used only for the log message. For example, mcgId 1234567890 gives devID 1234 and
            // fwID 12345678 % 10000 = 5678.
            uint devID = mcgId / 1000000;
            uint fwID = mcgId / 100 % 10000;

            SortedList<int, string> mcgPaths = new SortedList<int, string>();
            activeMcg = null;
            Logger2.Info(Settings.ResourceMCG + mcgNumber);
            // Embedded resources are added with odd keys (two-digit number * 10 + 1) and files
            // with even keys (* 10), so both can share one sorted list.
            GetFilesFromResources(mcgNumber, resNameID, ref mcgPaths);
            GetFilesFromResources(Settings.McgPathList(), ref mcgPaths);

            if (mcgPaths.Count > 0)
            {
                // The highest key wins: the highest two-digit number, and for equal numbers the
                // embedded resource. For example, resource key 31 beats file key 30 and loses to
                // file key 40.
                activeMcg = mcgPaths.Last().Value;
                Logger2.Info(Settings.ActiveMCG + activeMcg);
            }
            else
            {
                Logger2.Info(Settings.NoMCG + string.Format(Settings.MCG_gen2_deviceID_firmID, devID, fwID));
            }
        }

        public McgFileReader(MCG_MODE mode)
        {
            mcgMode = mode;
        }

        /// <summary>
        /// Builds a generic parameter list from a protocol block when no description file is
        /// available. mcgList gets a headline per module plus one row per parameter, and parSet
        /// gets a matching unscaled U32 entry.
        /// </summary>
        public void CreateDummyParameter(ref SortedList<int, Form_DevicePanel_PD32.McgList> mcgList,
            SortedList<int, PD32Protocol.ParaStruct> parBlock)
        {
            mcgList.Clear();
            parSet.Clear();
            groupList.Clear();

            int mod = -1;
            foreach (var par in parBlock)
            {
                // parBlock is sorted by key, so a module change marks the first parameter of the
                // next module. Its headline goes into the slot key - 1, which must be free or
                // SortedList.Add throws.
                if (mod != par.Value.parMod)
                {
                    mcgList.Add(par.Key - 1, new Form_DevicePanel_PD32.McgList(par.Value.parMod, 0,
                        string.Format(Settings.ModuleName, par.Value.parMod), DType.GroupHeadline, MCG_PERMISSION.READ, false));
                    mod = par.Value.parMod;
                }
                mcgList.Add(par.Key, new Form_DevicePanel_PD32.McgList(par.Value.parMod, par.Value.parAdr,
                    par.Value.description, DType.U32, MCG_PERMISSION.WRITE, false));

                // Factor 1 and offset 0 make Digits2Value return the raw digits, with range 0 to
                // uint.MaxValue and 10 significant digits.
                McgParSet p = new McgParSet();
                p.parId = par.Key;
                p.parMod = par.Value.parMod;
                p.parAdr = par.Value.parAdr;
                p.name = par.Value.description;
                p.dataType = DType.U32;
                p.minValue = 0;
                p.maxValue = uint.MaxValue;
                p.offset = 0.0;
                p.factor = 1.0;
                p.flags = 0;
                p.unit = StringTable.StringSlot016();
                p.validDigits = 10;
                p.permission = MCG_PERMISSION.WRITE;
                parSet.Add(par.Key, p);
            }
        }

        /// <summary>
        /// Lists every embedded description file with its ids and counts, but only when the object
        /// was built with MCG_MODE.MCG_INFO; otherwise the list stays empty. The mode is reset at
        /// the end, so a second call also returns an empty list.
        /// </summary>
        public void GetMcgInfo(out List<string> mcgInfo)
        {
            mcgInfo = new List<string>();

            string mInfo = StringTable.StringSlot016();
            if (mcgMode == MCG_MODE.MCG_INFO)
            {
                Logger2.Info(Settings.ListAllMCG);
                string[] s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
                mInfo = Settings.MCGFile.PadRight(15) + StringTable.StringSlot133();
                mInfo += Settings.DeviceID;
                mInfo += Settings.FirmwareID;
                mInfo += Settings.NoOfPars;
                mInfo += Settings.NoOfMence;
                mInfo += Settings.NoOfFail;
                mInfo += Settings.Device;

                mcgInfo.Add(mInfo);

                foreach (string r in s)
                {
                    if (r.StartsWith(mcgPrefix))
                    {
                        // ReadPNRFile appends to these shared collections, so they are cleared
                        // before each resource or the counts would add up across files.
                        languages.Clear();
                        parSet.Clear();
                        groupList.Clear();
                        pFilePathList.Clear();

                        // Language index 1 is passed; ReadPNRFile falls back to 0 when the file
                        // has fewer languages. A resource whose read fails is left out of the
                        // list.
                        if (ReadPNRFile(r, 1, MCG_MODE.MCG_INFO))
                        {
                            mInfo = r.Replace(mcgPrefix, StringTable.StringSlot016()).PadRight(15) + StringTable.StringSlot133();
                            mInfo += deviceID.ToString().PadLeft(4) + StringTable.StringSlot133();
                            mInfo += firmwareID.ToString().PadLeft(4) + StringTable.StringSlot133();
                            mInfo += noOfParameter.ToString().PadLeft(5) + StringTable.StringSlot133();

                            int mencCount = 0;
                            int failCount = 0;
                            // Counts the parameters flagged as measured values and as failure
                            // values; a parameter with both flags counts in both columns.
                            foreach(var par in parSet)
                            {
                                McgParSet p = par.Value;
                                if ((p.flags & MCG_FLAG.MEASURE) != 0)
                                    mencCount++;
                                if ((p.flags & MCG_FLAG.FAILURE) != 0)
                                    failCount++;
                            }
                            mInfo += mencCount.ToString().PadLeft(5) + StringTable.StringSlot133();
                            mInfo += failCount.ToString().PadLeft(5) + StringTable.StringSlot079();
                            mInfo += deviceName;

                            mcgInfo.Add(mInfo);
                        }
                    }
                }
                // Sorts the header line together with the data rows, as plain strings.
                mcgInfo.Sort();
            }
            mcgMode = MCG_MODE.NUL;
        }

        /// <summary>
        /// Adds each embedded resource whose name starts with resNameID plus the first 8 characters
        /// of mcgNumber and ends with its last 5 characters.
        /// </summary>
        private void GetFilesFromResources(string mcgNumber, string resNameID, ref SortedList<int, string> paths)
        {
            Logger2.Info(Settings.ResourcePath + resNameID);
            string[] s = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceNames();
            string assemblyPath = resNameID + mcgNumber.Substring(0, 8);
            string id = mcgNumber.Substring(mcgNumber.Length - 5, 5);

            foreach (string r in s)
            {
                if (r.StartsWith(assemblyPath) && r.EndsWith(id))
                {
                    // The two characters at 7 and 6 places from the end are read as a number. For
                    // example, "03" gives key 31. int.Parse throws if they aren't digits.
                    int langIdx = int.Parse(r.Substring(r.Length - 7, 2)) * 10 + 1;
                    // The first name found for a key is kept; later duplicates are ignored.
                    if (!paths.ContainsKey(langIdx))
                    {
                        paths.Add(langIdx, r);
                        Logger2.Debug(Settings.AddMCG + r);
                    }
                }
            }
        }

        /// <summary>
        /// Searches each configured folder. A failing folder, for example one that doesn't exist,
        /// is logged and skipped, so one bad path doesn't stop the others.
        /// </summary>
        private void GetFilesFromResources(List<string> paths, ref SortedList<int, string> path)
        {
            Logger2.Info(Settings.McgPathListAsString + string.Join(StringTable.StringSlot079(), paths.ToArray()));
            foreach (string p in paths)
            {
                try
                {
                    GetFilesFromResources(p, ref path);
                }
                catch (Exception ex)
                {
                    Logger2.Error(Settings.ErrorAddPath + ex.Message);
                    continue;
                }
            }
        }

        /// <summary>
        /// mcgNumber is used as the Directory.GetFiles search pattern, and the method recurses into
        /// subfolders. Folders whose path contains StringTable.StringSlot069() are skipped.
        /// </summary>
        private void GetFilesFromResources(string mcgPath, ref SortedList<int, string> paths)
        {
            string[] fromFile = Directory.GetFiles(mcgPath, mcgNumber);

            foreach (string r in fromFile)
            {
                // Same key rule as for resources but without the + 1, so a file with "03" gets key
                // 30 and ranks below a resource with the same number.
                int langIdx = int.Parse(r.Substring(r.Length - 7, 2)) * 10;
                if (!paths.ContainsKey(langIdx))
                {
                    paths.Add(langIdx, r);
                    Logger2.Debug(Settings.AddMCGFile + r);
                }
            }

            foreach (string d in Directory.GetDirectories(mcgPath))
            {
                if (!d.Contains(StringTable.StringSlot069()))
                {
                    GetFilesFromResources(d, ref paths);
                }
            }
        }

        /// <summary>
        /// After a yes/no confirmation, writes a shifted copy of every file in the editor folder to
        /// the description folder, keeping the file names. The key is the hex string from Settings
        /// parsed into a single byte.
        /// </summary>
        public void Encrypt()
        {
            string srcPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.StringSlot228(), editorPath));
            string destPath = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringTable.StringSlot228(), mcgPath));

            if (DialogResult.Yes == TalmeroMessageBox.Show(Settings.CopyCrypt + srcPath + Settings.CopyTo + destPath, Settings.BitCrypt, MessageBoxButtons.YesNo, MessageBoxIcon.Question))
            {
                cryptKey = byte.Parse(mcgCode, NumberStyles.HexNumber);
                var files = Directory.GetFiles(srcPath);
                foreach (string f in files)
                {
                    EncryptMcg(f, destPath, cryptKey);
                }
            }
        }

        /// <summary>
        /// The cast to byte wraps the sum modulo 256. For example, byte 0xF0 with key 0x20 gives
        /// 0x110, stored as 0x10. FileMode.Create overwrites an existing output file.
        /// </summary>
        public void EncryptMcg(string inputFile, string outputPath, byte skey)
        {
            var outputFile = Path.Combine(outputPath, Path.GetFileName(inputFile));
            FileStream fsOut = new FileStream(outputFile, FileMode.Create);
            FileStream fsIn = new FileStream(inputFile, FileMode.Open);
            Logger2.Debug(Settings.CryptByte + inputFile + StringTable.StringSlot204() + outputFile);

            try
            {
                int data;
                while ((data = fsIn.ReadByte()) != -1)
                {
                    fsOut.WriteByte((byte)(data + skey));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Settings.OutOfmemory);
            }
            finally
            {
                fsIn.Close();
                fsIn.Dispose();
                fsOut.Close();
                fsOut.Dispose();
            }
        }

        /// <summary>
        /// Reverses EncryptMcg: subtracting the same key and wrapping returns the original byte,
        /// for example 0x10 - 0x20 = -16, stored as 0xF0.
        /// </summary>
        public void DecryptMcg(string inputFile, string outputFile, byte skey)
        {
            FileStream fsIn = new FileStream(inputFile,
                        FileMode.Open, FileAccess.Read, FileShare.Read);

            FileStream fsOut = new FileStream(outputFile, FileMode.Create);

            try
            {
                int data;
                while ((data = fsIn.ReadByte()) != -1)
                {
                    fsOut.WriteByte((byte)(data - skey));
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message + Settings.OutOfmemory3);
            }
            finally
            {
                fsIn.Close();
                fsIn.Dispose();
                fsOut.Close();
                fsOut.Dispose();
            }
        }

        /// <summary>
        /// Loads activeMcg using the given language for the text sections. It returns true whenever
        /// at least one parameter was parsed. A check sum mismatch is logged and left in errMsg,
        /// but on its own it doesn't make the call return false.
        /// </summary>
        public bool Open(int mcgLangIdx, out string errMsg)
        {
            parSet.Clear();
            errMsg = string.Empty;

            if (activeMcg != null && ReadPNRFile(activeMcg, mcgLangIdx, MCG_MODE.NUL))
            {
                if (crcFromFile != crcCalculated)
                {
                    errMsg = Settings.FileNotRead + activeMcg;
                    Logger2.Error(errMsg);
                    Logger2.Error(Settings.CRCError);
                }

                if (parSet.Count > 0)
                {
                    Logger2.Info(string.Format(Settings.DebugPars, parSet.Count));
                    return true;
                }
            }

            // Reached when there is no file, the read threw, or parSet stayed empty; it replaces
            // any check sum message.
            errMsg = Settings.NoValidMCG;
            Logger2.Error(errMsg);

            return false;
        }

        /// <summary>
        /// Any exception while reading or parsing, such as a bad number or a duplicate parameter
        /// id, is caught and turns the whole read into false. Parameters parsed before the failure
        /// stay in parSet.
        /// </summary>
        private bool ReadPNRFile(string inFile, int mcgLangIdx = 1, MCG_MODE mode = MCG_MODE.NUL)
        {
            string[] buffer = new string[1];

            try
            {
                // Names starting with the prefix are embedded resources stored shifted by the key.
                // They are shifted back byte by byte and split into lines. Every other name is
                // read as a plain file.
                if (inFile.StartsWith(mcgPrefix))
                {
                    cryptKey = byte.Parse(mcgCode, NumberStyles.HexNumber);
                    Stream fileIn = Assembly.GetExecutingAssembly().GetManifestResourceStream(inFile);
                    int data;
                    List<byte> rString = new List<byte>();
                    while ((data = fileIn.ReadByte()) != -1)
                    {
                        rString.Add((byte)(data - cryptKey));
                    }
                    byte[] bytes = rString.ToArray();
                    buffer = Encoding.GetEncoding(Settings.WesternEuropeanLatin).GetString(bytes, 0, bytes.Length).Split(new string[] { StringTable.StringSlot136() }, StringSplitOptions.None);
                }
                else
                {
                    buffer = File.ReadAllLines(inFile, Encoding.GetEncoding(Settings.WesternEuropeanLatin));
                }

                // Resets the parser state per file so that section tracking and the check sum
                // start fresh.
                dataBlock = Settings.InitialBlock;
                blockLine = 0;
                crcSum = 0;
                textLabel = string.Empty;

                foreach (string s in buffer)
                {
                    // ReadLine runs before the dispatch, so the header line itself reaches its
                    // handler with blockLine 0. The handlers ignore that line.
                    ReadLine(s);

                    switch (dataBlock)
                    {
                        case Settings.McgCode:
                            MCGCode(blockLine, s);
                            break;
                        case Settings.Texts:
                            MCGTexts(blockLine, s);
                            break;
                        case Settings.CommParams:
                            McgReadN02(blockLine, s);
                            break;
                        case Settings.Langs:
                            MCGLanges(blockLine, s);
                            break;
                        case Settings.FileList:
                            MCGFiles(blockLine, s);
                            break;
                        case Settings.CrcString:
                            MCGCrc(blockLine, s);
                            break;
                        default:
                            // The text, help and group sections exist once per language. Only the
                            // one whose header matches the label built from languages[mcgLangIdx]
                            // is parsed. The languages section must come before them, or
                            // languages[0] throws and the read fails.
                            if (dataBlock.StartsWith(propertyText))
                            {
                                if (string.IsNullOrEmpty(textLabel))    // noch nicht bearbeitet?
                                {
                                    // An index beyond the list falls back to the first language;
                                    // for example, index 3 with two languages uses index 0.
                                    if (mcgLangIdx >= languages.Count())
                                    {
                                        mcgLangIdx = 0;
                                    }
                                    textLabel = propertyText + languages[mcgLangIdx] + StringTable.StringSlot186();
                                }
                                if (dataBlock == textLabel)
                                {
                                    McgReadN00(blockLine, s);
                                }
                            }
                            else if (dataBlock.StartsWith(signedText))
                            {
                                if (signedLabel == null)    // noch nicht bearbeitet?
                                {
                                    if (mcgLangIdx >= languages.Count())
                                    {
                                        mcgLangIdx = 0;
                                    }
                                    signedLabel = signedText + languages[mcgLangIdx] + StringTable.StringSlot186();
                                }
                                if (dataBlock == signedLabel)
                                {
                                    McgReadN01(blockLine, s);
                                }
                            }
                            else if (dataBlock.StartsWith(reciprocText))
                            {
                                if (reciprocLabel == null)  // noch nicht bearbeitet?
                                {
                                    if (mcgLangIdx >= languages.Count())
                                    {
                                        mcgLangIdx = 0;
                                    }
                                    reciprocLabel = reciprocText + languages[mcgLangIdx] + StringTable.StringSlot186();
                                }
                                if (dataBlock == reciprocLabel)
                                {
                                    McgReadN03(blockLine, s);
                                }
                            }
                            break;
                    }

                    // The end marker is set by ReadLine, and break stops the loop, so lines after
                    // it are never parsed.
                    if (dataBlock == Settings.FileCrc)
                    {
                        // & binds tighter than ^, so the sum is cast to uint, masked to its low 28
                        // bits and then XORed. For example, crcSum 0x10000003 becomes 0x3 and then
                        // 0x55555556.
                        crcCalculated = (uint)crcSum & 0x0FFFFFFF ^ 0x55555555;
                        break;
                    }
                }
            }
            catch
            {
                return false;
            }

            return true;
        }

        public List<string> GetLanguages()
        {
            return languages;
        }

        public List<string> GetPFiles()
        {
            return pFilePathList;
        }

        public int ParameterCount()
        {
            return parSet.Count();
        }

        /// <summary>
        /// With a non-negative parNr this looks up the key. With a negative parNr it searches the
        /// names case-insensitively and, on a match, writes the found key back through parNr, so
        /// ParameterExists(ref n, "Speed") with n = -1 returns the id of "Speed" in n.
        /// </summary>
        public bool ParameterExists(ref int parNr, string parStr)
        {
            bool bRetVal = false;

            if (parSet.Count > 0)
            {
                if (parNr >= 0x0000)
                {
                    if (parSet.ContainsKey(parNr))
                        bRetVal = true;
                    else
                        Logger2.Debug(string.Format(Settings.NoParFound, parNr));
                }
                else
                {
                    foreach (var par in parSet)
                    {
                        if (string.Compare(par.Value.name, parStr, true) == 0)
                        {
                            parNr = par.Key;
                            bRetVal = true;
                            break;
                        }
                    }

                    if (!bRetVal)
                    {
                        Logger2.Debug(Settings.ParsName + parStr + Settings.NoParsFound);
                    }
                }
            }
            else
            {
                Logger2.Debug(Settings.NoParSetFound);
            }

            return bRetVal;
        }

        public SortedList<int, McgParSet> GetParameterSet()
        {
            return parSet;
        }

        public McgParSet GetParameter(int parId)
        {
            if (parSet.ContainsKey(parId))
                return parSet[parId];
            return null;
        }

        public SortedList<int, string> GetGroupList()
        {
            return groupList;
        }

        /// <summary>
        /// Indexes parSet directly, so an unknown parNr throws KeyNotFoundException; callers check
        /// ParameterExists first.
        /// </summary>
        public bool GetProperties(int parNr, ushort flag)
        {
            return (parSet[parNr].flags & flag) != 0;
        }

        /// <summary>
        /// Appends one text per set flag, in the fixed order signed, text, reciprocal, measured,
        /// save, failure.
        /// </summary>
        public string GetPropertyString(int parId)
        {
            string propStr = StringTable.StringSlot016();
            if ((parSet[parId].flags & MCG_FLAG.SIGNED) != 0)
                propStr += Settings.O4SignedValue;
            if ((parSet[parId].flags & MCG_FLAG.TEXT) != 0)
                propStr += Settings.O4Enum;
            if ((parSet[parId].flags & MCG_FLAG.RECIPROC) != 0)
                propStr += Settings.O4RecipValue;
            if ((parSet[parId].flags & MCG_FLAG.MEASURE) != 0)
                propStr += Settings.O4MesValue;
            if ((parSet[parId].flags & MCG_FLAG.SAVE) != 0)
                propStr += Settings.O4KeepValue;
            if ((parSet[parId].flags & MCG_FLAG.FAILURE) != 0)
                propStr += Settings.O4FailValue;

            return propStr;
        }

        /// <summary>
        /// Turns raw digits into a display value. Text parameters map through enumList. Numeric
        /// ones are sign-extended, clamped to min and max, inverted if reciprocal, scaled by factor
        /// and offset, rounded to validDigits significant digits, and may be reformatted by unit.
        /// It returns false for an unknown parameter or a reciprocal of zero.
        /// </summary>
        public bool Digits2Value(int parNr, uint digits, out double value, out string valueString)
        {
            value = 0.0;
            valueString = StringTable.StringSlot016();

            if (ParameterExists(ref parNr, StringTable.StringSlot016()))
            {
                if (GetProperties(parNr, MCG_FLAG.TEXT))
                {
                    // Without enum texts the plain number is shown. A number missing from a
                    // non-empty list gets the unknown-value text and is still returned as valid.
                    if (parSet[parNr].enumList.Count == 0)  // no Enum-list: single value only
                    {
                        value = digits;
                        valueString = string.Format(Settings.O4Value, digits);
                    }
                    else if (parSet[parNr].enumList.ContainsKey((int)digits))
                    {
                        value = digits;
                        valueString = parSet[parNr].enumList[(int)digits];
                    }
                    else
                    {
                        value = digits;
                        valueString = string.Format(Settings.UnknEnumValue, digits);
                    }
                }
                else
                {
                    long temp;
                    if (GetProperties(parNr, MCG_FLAG.SIGNED))
                    {
                        // Ranges that fit in 16 bits reinterpret the low 16 bits as short,
                        // otherwise all 32 bits as int. For example, digits 0xFFFF give -1 in the
                        // short case but 65535 in the int case.
                        if ((parSet[parNr].minValue >= -32768) && (parSet[parNr].maxValue <= 32767))
                        {
                            temp = (short)digits;
                        }
                        else
                        {
                            temp = (int)digits;
                        }
                    }
                    else
                    {
                        temp = digits;
                    }

                    if (temp > parSet[parNr].maxValue)
                        temp = parSet[parNr].maxValue;
                    if (temp < parSet[parNr].minValue)
                        temp = parSet[parNr].minValue;

                    // Zero has no reciprocal, so the method fails and leaves value at 0.0.
                    if (GetProperties(parNr, MCG_FLAG.RECIPROC))
                    {
                        if (temp != 0)
                        {
                            value = 1.0 / temp;
                        }
                        else
                        {
                            return false;
                        }
                    }
                    else
                    {
                        value = temp;
                    }
                    value = value * parSet[parNr].factor;
                    value = value + parSet[parNr].offset;

                    int rDigit;
                    int fac;
                    if (value != 0.0)
                    {
                        // rDigit is the number of decimals that keep validDigits significant
                        // digits. For example, value 1234.567 with 3 digits gives 3 - ceil(3.09) =
                        // -1, so it rounds to tens: 1230. Value 0.012345 gives 3 - ceil(-1.91) = 4
                        // decimals: 0.0123.
                        rDigit = (int)(parSet[parNr].validDigits - Math.Ceiling(Math.Log10(Math.Abs(value))));
                        if (rDigit < 0)
                        {
                            fac = (int)Math.Pow(10.0, -rDigit);
                            // This path uses Math.Round's default midpoint rule, rounding to even,
                            // unlike the AwayFromZero used for decimals below.
                            value = Math.Round(value / fac, 0) * fac;
                            valueString = value.ToString();
                        }
                        else // (rDigit >= 0)
                        {
                            // Math.Round accepts at most 15 decimals and throws above that, hence
                            // the Math.Min cap for very small values.
                            value = Math.Round(value, Math.Min(rDigit, 15), MidpointRounding.AwayFromZero);
                            valueString = value.ToString();
                        }
                    }
                    else
                    {
                        valueString = value.ToString();
                    }

                    // Some units replace the numeric text: a four-character unit shows the four
                    // bytes of the value, in BitConverter order, as ASCII in quotes; hex units use
                    // Settings._H with width formats; binary units use Settings.B padded to 8, 16,
                    // 24 or 32 digits.
                    switch (parSet[parNr].unit.ToUpper())
                    {
                        case Settings.CCCC_:
                            {
                                byte[] temp2 = BitConverter.GetBytes((uint)value).ToArray();
                                valueString = Settings.UnitQuote + Encoding.ASCII.GetString(temp2) + Settings.UnitQuote;
                            }
                            break;
                        case Settings.XCS:
                            valueString = Settings._H + ((uint)value).ToString(Settings.X8);
                            break;
                        case Settings.XCS1:
                            valueString = Settings._H + ((uint)value).ToString(Settings.X2);
                            break;
                        case Settings.XCS2:
                            valueString = Settings._H + ((uint)value).ToString(Settings.X4);
                            break;
                        case Settings.XCS3:
                            valueString = Settings._H + ((uint)value).ToString(Settings.XCS);
                            break;
                        case Settings.BCS:
                            valueString = Settings.B + System.Convert.ToString((int)value, 2).PadLeft(8, '0');
                            break;
                        case Settings.BCS1:
                            valueString = Settings.B + System.Convert.ToString((int)value, 2).PadLeft(16, '0');
                            break;
                        case Settings.BCS2:
                            valueString = Settings.B + System.Convert.ToString((int)value, 2).PadLeft(24, '0');
                            break;
                        case Settings.BCS3:
                            valueString = Settings.B + System.Convert.ToString((int)value, 2).PadLeft(32, '0');
                            break;
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Reverses Digits2Value. For text parameters it accepts an existing enum key or an exact
        /// enum text. For numeric ones it removes the offset, divides by factor, inverts if
        /// reciprocal, clamps and rounds. The number is parsed with the current culture, not with
        /// trans.
        /// </summary>
        public bool Value2Digits(int parNr, string strValue, out uint digits)
        {
            bool bRetVal = false;
            digits = 0;

            if (ParameterExists(ref parNr, StringTable.StringSlot016()))
            {
                if (GetProperties(parNr, MCG_FLAG.TEXT))
                {
                    if (double.TryParse(strValue, out double val))
                    {
                        if (parSet[parNr].enumList.ContainsKey((int)val))
                        {
                            digits = (uint)val;
                            bRetVal = true;
                        }
                    }
                    else
                    {
                        if (parSet[parNr].enumList.ContainsValue(strValue))
                        {
                            // Takes the key of the first entry whose text matches.
                            digits = (uint)parSet[parNr].enumList.Keys[parSet[parNr].enumList.IndexOfValue(strValue)];
                            bRetVal = true;
                        }
                    }
                }
                else
                {
                    if (double.TryParse(strValue, out double val))
                    {
                        val -= parSet[parNr].offset;
                        // Example: offset 0 and factor 0.1 turn "12.34" into 123.4, which rounds
                        // to 123. A factor of 0 makes the division infinite, which the clamp then
                        // limits to maxValue.
                        val /= parSet[parNr].factor;
                        if (GetProperties(parNr, MCG_FLAG.RECIPROC))
                            val = 1.0 / val;
                        if (val > parSet[parNr].maxValue)
                            val = parSet[parNr].maxValue;
                        else
                            if (val < parSet[parNr].minValue)
                            val = parSet[parNr].minValue;

                        // Math.Round without a mode rounds midpoints to even, so 2.5 gives 2.
                        digits = (uint)Math.Round(val, 0);
                        bRetVal = true;
                    }
                }
            }

            return bRetVal;
        }

        /// <summary>
        /// A section ends at a line equal to StringTable.StringSlot016(). A second such line in a
        /// row marks the end of the data, and ReadPNRFile stops there. A line wrapped in brackets
        /// starts a new section; any other line advances blockLine.
        /// </summary>
        private void ReadLine(string line)
        {
            if (line == StringTable.StringSlot016())
            {
                if (dataBlock == StringTable.StringSlot016()) // End of data block?
                {
                    dataBlock = Settings.FileCrc;
                }
                else
                {
                    dataBlock = StringTable.StringSlot016();
                }
                blockLine = 0;
            }
            else
            {
                if ((line[0] == '[') && (line[line.Length - 1] == ']'))
                {
                    dataBlock = line;
                    blockLine = 0;
                }
                else
                {
                    blockLine++;
                }
            }
        }

        private void MCGCode(int lineNr, string s)
        {
            switch (lineNr)
            {
                case 1:             // 1st line: device name
                    deviceName = s;
                    break;
                case 2:             // 2nd line: device ID
                    deviceID = Convert.ToInt32(s);
                    break;
                case 3:             // 3rd line: firmware ID
                    firmwareID = Convert.ToInt32(s);
                    break;
                case 4:             // 4th line: no of parameters
                    noOfParameter = Convert.ToInt32(s);
                    break;
                case 5:             // 5th line: no of strings [Text]
                    noOfStrings = Convert.ToInt32(s);
                    break;
            }
        }

        private void MCGTexts(int lineNr, string s)
        {
            if (lineNr == 1)
            {
                encryption = s;
            }
        }

        /// <summary>
        /// Appends each language in file order. The position in this list is the language index
        /// callers pass to Open.
        /// </summary>
        private void MCGLanges(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                languages.Add(s);
            }
        }

        /// <summary>
        /// Tab-separated rows of module, address and name create the parameters. A duplicate module
        /// and address makes parSet.Add throw and fails the read. A row whose address column
        /// contains StringTable.StringSlot069() is split on '.' into address and enum value, and
        /// adds or replaces that enum text on an existing parameter.
        /// </summary>
        private void McgReadN00(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                List<string> text = s.Split('\t').ToList();
                // A two-column row gets a generated name built from Settings.empty and the module
                // column.
                if (text.Count() < 3)
                {
                    text.Add(Settings.empty + text[0]);
                }
                if (text[1].Contains(StringTable.StringSlot069()))
                {
                    string[] tVal = text[1].Split('.');
                    int mod = System.Convert.ToInt32(text[0]);
                    int adr = System.Convert.ToInt32(tVal[0]);
                    int val = System.Convert.ToInt32(tVal[1]);
                    int parId = mod * 1000 + adr;
                    // Enum rows for parameters not yet defined are dropped.
                    if (parSet.ContainsKey(parId))
                    {
                        if (parSet[parId].enumList.ContainsKey(val))
                        {
                            parSet[parId].enumList[val] = text[2];
                        }
                        else
                        {
                            parSet[parId].enumList.Add(val, text[2]);
                        }
                    }
                    return;
                }

                McgParSet item = new McgParSet();
                item.parMod = System.Convert.ToInt32(text[0]);
                item.parAdr = System.Convert.ToInt32(text[1]);
                item.name = text[2];
                int id = (item.parMod * 1000 + item.parAdr);
                item.parId = id;
                parSet.Add(id, item);
            }
        }

        /// <summary>
        /// Rows of module, address and help text. It indexes parSet directly, so a help row for an
        /// undefined parameter throws and fails the read.
        /// </summary>
        private void McgReadN01(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                List<string> text = s.Split('\t').ToList();
                if (text.Count() < 3)
                {
                    text.Add(Settings.hArgument + text[0] + Settings.ModAdr + text[1]);
                }
                int parID = System.Convert.ToInt32(text[0]) * 1000 + System.Convert.ToInt32(text[1]);
                parSet[parID].help = text[2];
            }
        }

        /// <summary>
        /// Fills range, scaling, flags, unit, valid digits and permission for parameters already
        /// created by the text section; rows for unknown ids are skipped. Column 9 is only added to
        /// the check sum.
        /// </summary>
        private void McgReadN02(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                string[] text = s.Split('\t');
                int parId = System.Convert.ToInt32(text[0]) * 1000 + System.Convert.ToInt32(text[1]);
                if (parSet.ContainsKey(parId))
                {
                    parSet[parId].minValue = System.Convert.ToInt32(text[2]);
                    parSet[parId].maxValue = System.Convert.ToUInt32(text[3]);
                    parSet[parId].offset = System.Convert.ToDouble(text[4], trans);
                    parSet[parId].factor = System.Convert.ToDouble(text[5], trans);
                    parSet[parId].flags = System.Convert.ToUInt16(text[6]);
                    parSet[parId].unit = (string.Compare(StringTable.StringSlot330(), text[7]) == 0) ? StringTable.StringSlot016() : text[7];
                    parSet[parId].validDigits = System.Convert.ToInt32(text[8]);

                    // Twelve columns carry two permissions: users at UL_C or higher get column 10,
                    // the others column 11. Both columns enter the check sum whichever one
                    // applies.
                    if (text.Length == 12)
                    {
                        if (Settings.UserLevel >= UserLevel2.UL_C)
                        {
                            parSet[parId].permission = (MCG_PERMISSION)System.Convert.ToInt32(text[10]);
                            parSet[parId].userLevel = UserLevel2.UL_E;
                        }
                        else
                        {
                            parSet[parId].permission = (MCG_PERMISSION)System.Convert.ToInt32(text[11]);
                            parSet[parId].userLevel = UserLevel2.UL_B;
                        }
                        crcSum += System.Convert.ToInt32(text[10]);
                        crcSum += System.Convert.ToInt32(text[11]);
                    }
                    else
                    {
                        parSet[parId].permission = (MCG_PERMISSION)System.Convert.ToInt32(text[10]);
                        parSet[parId].userLevel = Settings.UserLevel;
                        crcSum += System.Convert.ToInt32(text[10]);
                    }

                    // The order decides the type: a text flag wins over a factor, and a factor
                    // other than 1.0 wins over the signed flag, so a signed parameter with factor
                    // 0.5 becomes F32.
                    if ((parSet[parId].flags & MCG_FLAG.TEXT) != 0)
                    {
                        parSet[parId].dataType = DType.Enum;
                    }
                    else if (parSet[parId].factor != 1.0)
                    {
                        parSet[parId].dataType = DType.F32;
                    }
                    else if ((parSet[parId].flags & MCG_FLAG.SIGNED) != 0)
                    {
                        parSet[parId].dataType = DType.I32;
                    }
                    else
                    {
                        parSet[parId].dataType = DType.U32;
                    }

                    crcSum += parSet[parId].parMod;
                    crcSum += parSet[parId].parAdr;
                    crcSum += parSet[parId].minValue;
                    crcSum += parSet[parId].maxValue;
                    // The casts to long drop the fractions, so a factor of 0.5 adds 0 to the sum.
                    crcSum += (long)parSet[parId].offset;
                    crcSum += (long)parSet[parId].factor;
                    crcSum += parSet[parId].flags;
                    crcSum += parSet[parId].validDigits;
                    crcSum += System.Convert.ToInt64(text[9]);
                }
            }
        }

        /// <summary>
        /// Group titles are keyed by module * 1000 - 1, as in groupList; the first title seen for a
        /// module is kept.
        /// </summary>
        private void McgReadN03(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                string[] text = s.Split('\t');
                int parId = System.Convert.ToInt32(text[0]) * 1000 + (-1);
                if (!groupList.ContainsKey(parId))
                {
                    groupList.Add(parId, text[1]);
                }
            }
        }

        private void MCGFiles(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                pFilePathList.Add(s);
            }
        }

        /// <summary>
        /// The check sum line is hex. Each content line overwrites the value, so the last one
        /// counts.
        /// </summary>
        private void MCGCrc(int lineNr, string s)
        {
            if (lineNr > 0)
            {
                crcFromFile = System.Convert.ToUInt32(s, 16);
            }
        }

        /// <summary>
        /// Converts a permission to a 16-bit pattern: NO_VIEW (also NONE) gives 0, READ gives
        /// 0x5555 and WRITE gives 0xFFFF. Any undefined value falls to the default case and gives
        /// 0.
        /// </summary>
        public ushort ConvertMcgPermissions(MCG_PERMISSION p)
        {
            switch(p)
            {
                default:
                case MCG_PERMISSION.NO_VIEW:
                    return (0);
                case MCG_PERMISSION.READ:
                    return (0x5555);
                case MCG_PERMISSION.WRITE:
                    return (0xFFFF);
            }
        }
    }
}
