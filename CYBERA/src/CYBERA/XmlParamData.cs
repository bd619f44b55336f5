/*
 * Holds a parameter file's header data and its ParSet array. CheckFormat rejects files whose
 * format major version is below 2, and ToolTip builds a multi-line summary. SerialNumbers expands
 * the comma-separated serialNumbers text into individual numbers, and Copy gives a shallow
 * duplicate.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CYBERA
{
    public class XmlParamData
    {
        public string MEDIversion;
        public string appVariant;
        public DateTime createDate;
        public List<string> EnumStrings = new List<string>();
        public string userName;
        public string userLevel;
        public string domainName;
        public string hostName;
        public string device;
        public string deviceFw;
        public uint serialNumberLimitMin;
        public uint serialNumberLimitMax;
        public string serialNumbers;
        public DateTime validUntil;
        public const int PARAMETER_SET_BLOCK = 0;
        public const int PARAMETER_SET_SELECTABLE = 1;
        /// <summary>
        /// ToolTip shows the Fn text only when this equals 1, the value of
        /// PARAMETER_SET_SELECTABLE; any other value shows FN.
        /// </summary>
        public uint loadMode;

        public ParSet[] parSet;

        public bool CheckFormat()
        {
            // Only the part before the first dot counts: "2.5" gives 2 and passes, while "1.9"
            // gives 1 and fails. A null or non-numeric version makes this throw, and nothing here
            // catches it.
            var ver = uint.Parse(MEDIversion.Split('.')[0]);

            if (ver < 2)
            {
                TalmeroMessageBox.Show(StringTable.eL(), StringTable.el(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            return true;
        }

        public string ToolTip(string replace, bool verbose)
        {
            string info = StringTable.I();

            // Verbose mode adds the device, firmware, variant, version, date, user, level, domain
            // and host lines. The load-mode and serial-number lines are always included after
            // them.
            if (verbose)
            {
                info += StringTable.FJ() + device + Environment.NewLine;
                info += StringTable.Fj() + deviceFw + Environment.NewLine;
                info += StringTable.FK() + appVariant + Environment.NewLine;
                info += StringTable.Fk() + MEDIversion + Environment.NewLine;
                info += StringTable.FL() + createDate.ToString() + Environment.NewLine;
                info += StringTable.Fl() + userName + Environment.NewLine;
                info += StringTable.GJ() + userLevel + Environment.NewLine;
                info += StringTable.FM() + domainName + Environment.NewLine;
                info += StringTable.Fm() + hostName + Environment.NewLine;
            }

            info += StringTable.StringSlot139() + (loadMode == 1 ? StringTable.Fn() : StringTable.FN()) + Environment.NewLine;
            info += StringTable.FO() + this.serialNumbers + Environment.NewLine;

            return info;
        }

        public List<uint> SerialNumbers()
        {
            List<uint> l = new List<uint>();
            l.Clear();

            if (!String.IsNullOrEmpty(serialNumbers))
            {
                try
                {
                    // Example: "5,10-12" yields 5, 10, 11 and 12 when the range item contains the
                    // StringSlot330 marker. Empty items between commas are skipped, duplicates are
                    // kept, and reversed ranges add nothing.
                    foreach (string snItem in serialNumbers.Split(','))
                    {
                        uint iStart, iEnd;
                        if (snItem.Length > 0)
                        {
                            if (snItem.Contains(StringTable.StringSlot330()))
                            {
                                string[] sp = snItem.Split('-');
                                iStart = uint.Parse(sp[0]);
                                iEnd = uint.Parse(sp[1]);
                                if (iStart <= iEnd)
                                {
                                    // The loop compares with iEnd before incrementing, so a range
                                    // ending at uint.MaxValue stops instead of wrapping around to
                                    // 0.
                                    for (uint i = iStart; ; i++)
                                    {
                                        l.Add(i);
                                        if (i == iEnd)
                                            break;
                                    }
                                }
                            }
                            else
                            {
                                l.Add(uint.Parse(snItem));
                            }
                        }
                    }

                    Logger2.Debug(string.Format(StringTable.Gj(), l.Count));
                }
                catch
                {
                    // A parse error stops the expansion, but the numbers gathered so far are kept
                    // and still returned after the warning.
                    Logger2.Error(StringTable.GK());
                    TalmeroMessageBox.Show(StringTable.Gk(), StringTable.el(), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }

            return l;
        }

        public XmlParamData Copy()
        {
            // Shallow copy: both copies share the same parSet array and EnumStrings list.
            return (XmlParamData)this.MemberwiseClone();
        }
    }
}
