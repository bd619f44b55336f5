/*
 * Keeps a pool of MAC addresses, loaded from an XML file, and hands them out to circuit boards
 * identified by serial number. The constructor deserializes the pool only when the file is found
 * within a short timeout. It then expands the address ranges into a sorted table that maps each
 * address to the serial holding it, with zero marking a free address. AllocateMacs reserves
 * addresses in that table in memory only. SavePcbAssignment reconciles the table with the final
 * list, rebuilds the used list from it, stores the board record and rewrites the file after
 * copying the previous one to a backup. Lookup, report, summary and export read the deserialized
 * pool, not the table.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Localization;
using CYBERA;
using Serilog;

namespace App
{
    internal class MacAddressPoolManager
    {
        private const string PoolDirectory = @"R:\A4000_Reports\A4600_Prüfung\A4640_MacAdrPool";
        private const string PoolFileName = "MacAddressPool.xml";
        private const string BackupFileName = "MacAddressPool_bak.xml";
        /// <summary>
        /// Table value for an address no board holds; because of it, a board serial of zero can't
        /// be told apart from a free slot, and the lookup and report methods also treat serial zero
        /// as no board.
        /// </summary>
        private const ulong FreeSlot = 0x00UL;
        /// <summary>
        /// Null when the file was missing, not reachable within the timeout, or failed to parse;
        /// allocating, saving and exporting dereference it without a check, so callers test
        /// IsLoaded first.
        /// </summary>
        private MacAdrPool _pool;
        /// <summary>
        /// Maps each address, held as a 48-bit value in the low bits, to the owning serial or
        /// FreeSlot; sorted by address, so allocation takes the lowest free addresses first. It
        /// stays null when the pool did not load.
        /// </summary>
        private SortedList<ulong, ulong> _macTable;
        private string _poolFile = StringTable.StringSlot016();
        public MacAddressPoolManager()
        {
            // The path is kept even when the file is absent, so CheckPoolFile can report it.
            _poolFile = Path.Combine(StringTable.StringSlot1716(), StringTable.StringSlot1717());
            // A slow or unreachable share makes this return false after half a second instead of
            // blocking; the manager then stays unloaded.
            if (FileExistsWithTimeout(_poolFile))
            {
                LoadPool(_poolFile);
                if (_pool != null)
                    BuildMacTable();
            }
        }
        //has a MAC adress pool 
        public bool IsLoaded()
        {
            return _pool != null;
        }

        /// <summary>
        /// Checks reachability again on each call with the same timeout; on failure the message
        /// embeds the pool path.
        /// </summary>
        public bool CheckPoolFile(out string message)
        {
            if (FileExistsWithTimeout(_poolFile))
            {
                message = StringTable.StringSlot016();
                return true;
            }
            else
            {
                message = StringTable.StringSlot1718() + _poolFile + StringTable.StringSlot1719();
                return false;
            }

        }
        /// <summary>
        /// Collects addresses already held by pcbSN, in ascending order and up to count, then fills
        /// any shortfall from the lowest free slots and marks them as owned. Example: count 3, the
        /// board already holds one address and free slots follow, so found=1, added=2 and macs gets
        /// three entries. If too few slots are free, macs comes back shorter than count without an
        /// error. Nothing is persisted until SavePcbAssignment runs; macs is always replaced with a
        /// new list.
        /// </summary>
        public void AllocateMacs(ulong pcbSN, int count, ref List<ulong> macs, out string message)
        {
            int found = 0;
            int added = 0;
            macs = new List<ulong>();
            message = StringTable.StringSlot1720();
            foreach (KeyValuePair<ulong, ulong> entry in _macTable)
            {
                if (entry.Value == pcbSN)
                {
                    macs.Add(entry.Key);
                    found++;
                    if (found == count)
                        break;
                }
            }
            if (found > 0)
                message = message + String.Format(StringTable.StringSlot1721(), found);
            // An index loop, because setting a value through the indexer changes the list's
            // version and would make a foreach enumerator throw.
            for (int i = 0; i < _macTable.Count; i++)
            {
                if (found == count)
                    break;
                else
                {
                    if (_macTable.Values[i] == FreeSlot)
                    {
                        _macTable[_macTable.Keys[i]] = pcbSN;
                        macs.Add(_macTable.Keys[i]);
                        found++;
                        added++;
                    }
                }
            }
            if (added > 0)
                message = message + String.Format(StringTable.StringSlot1722(), added);
            // TrimEnd drops trailing commas left by the appended fragments before the address list
            // starts.
            message = message.TrimEnd(',') + StringTable.StringSlot1723();
            foreach (ulong mac in macs)
            {
                message = message + FormatMac(mac) + StringTable.StringSlot133();
            }
            message = message.TrimEnd(',') + StringTable.StringSlot1724();

        }
        /// <summary>
        /// Walks every table entry: addresses this board holds that are missing from macs are
        /// freed, and addresses in macs are given to this board, even if another serial held them.
        /// Addresses in macs that are outside the table are ignored. The pool's used list is then
        /// replaced wholesale by the table's non-free entries. The board record is replaced by
        /// serial or appended, stamped with time and user, and the pool is written.
        /// </summary>
        public void SavePcbAssignment(PcbInfo pcb, List<ulong> macs, out string message)
        {
            int i;
            List<MacUsed> usedList = new List<MacUsed>();
            message = String.Format(StringTable.StringSlot1725(), pcb.pcbSN);
            pcb.timeStamp = DateTime.Now.ToString(StringTable.StringSlot1726());
            pcb.lastUser = Environment.UserDomainName + StringTable.StringSlot557() + Environment.MachineName + StringTable.StringSlot557() + Environment.UserName;
            for (i = 0; i < _macTable.Count; i++)
            {
                // Contains is a linear search, so this loop costs table size times list length.
                if (_macTable.Values[i] == pcb.pcbSN && !macs.Contains(_macTable.Keys[i]))
                {
                    _macTable[_macTable.Keys[i]] = FreeSlot;
                    message = message + StringTable.StringSlot1727() + FormatMac(_macTable.Keys[i]) + StringTable.StringSlot141();
                }
                else if (macs.Contains(_macTable.Keys[i]))
                {
                    _macTable[_macTable.Keys[i]] = pcb.pcbSN;
                    message = message + StringTable.StringSlot1728() + FormatMac(_macTable.Keys[i]) + StringTable.StringSlot141();
                }
                // Reads the value after the update above, so the rebuilt used list reflects this
                // call's changes.
                if (_macTable.Values[i] != FreeSlot)
                {
                    MacUsed used = new MacUsed();
                    used.macAdr = FormatMac(_macTable.Keys[i]);
                    used.pcbSN = _macTable.Values[i];
                    usedList.Add(used);
                }
            }
            _pool.macUsed = usedList;
            // Leaves i at the matching record's index, or at Count when no record has this serial.
            for (i = 0; i < _pool.pcbInfo.Count; i++)
            {
                if (_pool.pcbInfo[i].pcbSN == pcb.pcbSN)
                {

                    break;
                }
            }
            if (i >= _pool.pcbInfo.Count)
                _pool.pcbInfo.Add(pcb);
            else
                _pool.pcbInfo[i] = pcb;
            SavePool();
        }
        /// <summary>
        /// Tests in turn whether the text falls in any area, which board the used list gives it
        /// (the last matching entry wins), and whether that board has a record. An address inside
        /// an area that is unassigned or lacks a record returns false with the message left at its
        /// initial value. Text that is not six dash-separated fields parses as zero. Because it
        /// reads the saved used list, allocations not yet saved are not visible. pcb is a new empty
        /// record when nothing is found.
        /// </summary>
        public bool FindPcbByMac(string macText, out PcbInfo pcb, out string message)
        {
            bool result = false;
            pcb = new PcbInfo();
            message = StringTable.StringSlot016();
            if (_pool != null)
            {
                ulong mac = ParseMac(macText);
                bool inArea = false;
                for (int i = 0; i < _pool.macAreas.Count; i++)
                {
                    if (mac >= ParseMac(_pool.macAreas[i].begin) && mac <= ParseMac(_pool.macAreas[i].end))
                    {
                        inArea = true;
                        break;
                    }
                }
                if (inArea)
                {
                    ulong pcbSN = 0;
                    foreach (MacUsed used in _pool.macUsed)
                    {
                        if (ParseMac(used.macAdr) == mac)
                        {
                            pcbSN = used.pcbSN;
                            Log.Debug(String.Format(StringTable.StringSlot1729(), used.macAdr, used.pcbSN));
                        }
                    }
                    if (pcbSN != 0x00UL)
                    {
                        foreach (PcbInfo info in _pool.pcbInfo)
                        {
                            if (info.pcbSN == pcbSN)
                            {
                                pcb = info;
                                result = true;
                                break;
                            }
                        }
                    }
                }
                else
                {
                    message = StringTable.StringSlot1730() + macText + StringTable.StringSlot1731();
                }
            }
            else
            {
                message = StringTable.StringSlot1732();
            }
            return result;
        }
        public List<string> GetPcbReport(ulong pcbSN)
        {
            return BuildPcbReport(pcbSN);
        }
        /// <summary>
        /// Rebuilds the stored record's macs list from the used list, which changes the object held
        /// in the pool, and then formats the lines. Serial zero always yields the not-found line.
        /// </summary>
        private List<string> BuildPcbReport(ulong pcbSN)
        {
            List<string> lines = new List<string>();
            PcbInfo pcb = null;
            if (_pool != null)
            {
                if (pcbSN != 0x00UL)
                {
                    foreach (PcbInfo info in _pool.pcbInfo)
                    {
                        if (info.pcbSN == pcbSN)
                        {
                            pcb = info;
                            break;
                        }
                    }
                }
                if (pcb != null)
                {
                    pcb.macs.Clear();
                    foreach (MacUsed used in _pool.macUsed)
                    {
                        if (used.pcbSN == pcbSN)
                        {
                            pcb.macs.Add(used.macAdr);
                        }
                    }
                    lines.Add(String.Format(StringTable.StringSlot1733(), pcb.pcbSN));
                    lines.Add(String.Format(StringTable.StringSlot1734(), pcb.usedMacs));
                    for (int i = 0; i < pcb.macs.Count; i++)
                        lines.Add(String.Format(StringTable.StringSlot1735(), i + 1, pcb.macs[i]));
                    lines.Add(StringTable.StringSlot1736() + pcb.pcbLK);
                    lines.Add(StringTable.StringSlot1737() + pcb.fwID);
                    lines.Add(StringTable.StringSlot1738() + pcb.fwDesc);
                    lines.Add(StringTable.StringSlot1739() + pcb.fwRev);
                    lines.Add(StringTable.StringSlot1740() + pcb.lastUser);
                    lines.Add(StringTable.StringSlot1741() + pcb.timeStamp);
                    // Flags a stored usedMacs count that differs from the number of addresses
                    // actually found in the used list.
                    if (pcb.usedMacs != (ulong)pcb.macs.Count)
                        lines.Add(StringTable.StringSlot1742());
                }
                else
                {
                    lines.Add(StringTable.StringSlot1743());
                }
            }
            else
            {
                lines.Add(StringTable.StringSlot1732());
            }
            return lines;
        }
        public void ExportPcbList()
        {
            WritePcbList();
        }
        /// <summary>
        /// Overwrites the export file in the user path with a header line and one joined line per
        /// board record, then shows the path in a message box.
        /// </summary>
        private void WritePcbList()
        {
            string exportFile = Path.Combine(Settings.GetUserPath(), StringTable.StringSlot1744());
            List<string> fields = new List<string>();
            var writer = new StreamWriter(exportFile);
            writer.WriteLine(StringTable.StringSlot1745());
            foreach (PcbInfo pcb in _pool.pcbInfo)
            {
                fields.Clear();
                fields.Add(pcb.pcbLK);
                fields.Add(pcb.pcbSN.ToString());
                fields.Add(pcb.fwID);
                fields.Add(pcb.fwDesc);
                fields.Add(pcb.fwRev);
                string macList = string.Empty;
                foreach (MacUsed used in _pool.macUsed)
                {
                    if (used.pcbSN == pcb.pcbSN)
                        macList = macList + used.macAdr + StringTable.StringSlot1746();
                }
                // Removes only trailing commas, so it trims the list only when the separator ends
                // in one.
                macList = macList.TrimEnd(',');
                fields.Add(macList);
                fields.Add(pcb.lastUser);
                fields.Add(pcb.timeStamp);
                writer.WriteLine(string.Join(StringTable.StringSlot326(), fields.ToArray()));
            }
            writer.Close();
            TalmeroMessageBox.Show(StringTable.StringSlot1747() + exportFile, StringTable.StringSlot1748(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }
        /// <summary>
        /// Adds one entry per address in each inclusive range; for example, 00-11-22-33-44-00 to
        /// 00-11-22-33-44-0F gives 16 entries, so memory grows with range size. Overlapping areas
        /// make Add throw, and that exception leaves the constructor.
        /// </summary>
        private void BuildMacTable()
        {
            _macTable = new SortedList<ulong, ulong>();
            foreach (MacArea area in _pool.macAreas)
            {
                for (ulong mac = ParseMac(area.begin); mac <= ParseMac(area.end); mac++)
                {
                    _macTable.Add(mac, FreeSlot);

                }
            }
            // A used entry outside every area is logged and kept out of the table, so the next
            // save drops it from the used list.
            foreach (MacUsed used in _pool.macUsed)
            {
                ulong mac = ParseMac(used.macAdr);
                if (_macTable.ContainsKey(mac))
                    _macTable[mac] = used.pcbSN;
                else
                    Log.Error(StringTable.StringSlot1730() + used.macAdr + StringTable.StringSlot1749());
            }
        }
        /// <summary>
        /// Returns an empty list when no pool is loaded; the counts shown are those stored at the
        /// last save, not recomputed here.
        /// </summary>
        public List<string> GetPoolSummary()
        {
            List<string> lines = new List<string>();
            if (_pool != null)
            {
                lines.Add(StringTable.StringSlot1750());
                lines.Add(StringTable.StringSlot1751() + _poolFile);
                lines.Add(StringTable.StringSlot1752() + _pool.lastModified);
                lines.Add(StringTable.StringSlot1753() + _pool.lastUser);
                lines.Add(String.Format(StringTable.StringSlot1754(), _pool.total, _pool.used, _pool.free));
                lines.Add(StringTable.StringSlot398());
                lines.Add(StringTable.StringSlot1755());
                foreach (MacArea area in _pool.macAreas)
                {
                    lines.Add(StringTable.StringSlot1756() + area.begin + StringTable.StringSlot204() + area.end);
                }
                lines.Add(StringTable.StringSlot398());
                lines.Add(StringTable.StringSlot1757());
                foreach (MacUsed used in _pool.macUsed)
                {
                    lines.Add(String.Format(StringTable.StringSlot1729(), used.macAdr, used.pcbSN));
                }
                lines.Add(StringTable.StringSlot398());
                lines.Add(StringTable.StringSlot1758());
                foreach (PcbInfo pcb in _pool.pcbInfo)
                {
                    lines.Add(String.Format(StringTable.StringSlot1733(), pcb.pcbSN));
                    lines.Add(String.Format(StringTable.StringSlot1734(), pcb.usedMacs));
                    lines.Add(StringTable.StringSlot1736() + pcb.pcbLK);
                    lines.Add(StringTable.StringSlot1737() + pcb.fwID);
                    lines.Add(StringTable.StringSlot1738() + pcb.fwDesc);
                    lines.Add(StringTable.StringSlot1739() + pcb.fwRev);
                    lines.Add(StringTable.StringSlot1740() + pcb.lastUser);
                    lines.Add(StringTable.StringSlot1741() + pcb.timeStamp);
                }
            }
            return lines;
        }
        /// <summary>
        /// Reads as UTF-8 with byte-order-mark detection; any read or parse error is logged and
        /// leaves the pool null, so the constructor skips building the table.
        /// </summary>
        private void LoadPool(string poolFile)
        {
            if (poolFile != StringTable.StringSlot016())
            {
                try
                {
                    using (StreamReader reader = new StreamReader(poolFile, System.Text.Encoding.UTF8, true))
                    {
                        XmlSerializer serializer = new XmlSerializer(typeof(MacAdrPool));
                        _pool = (MacAdrPool)serializer.Deserialize(reader);
                    }
                }
                catch (Exception ex)
                {
                    Log.Error(StringTable.StringSlot1759() + ex.Message);
                    _pool = null;
                }
            }
        }
        /// <summary>
        /// Splits the low 48 bits into six bytes, most significant first: 0x001122334455 yields 00,
        /// 11, 22, 33, 44, 55 for the format string.
        /// </summary>
        private string FormatMac(ulong mac)
        {
            return string.Format(StringTable.StringSlot1763(),
                (mac >> 40) & 0xFF, (mac >> 32) & 0xFF, (mac >> 24) & 0xFF,
                (mac >> 16) & 0xFF, (mac >> 8) & 0xFF, mac & 0xFF);
        }
        /// <summary>
        /// Inverse of FormatMac: each of six dash-separated hex fields is shifted by 8*(5-i), so
        /// "00-11-22-33-44-55" becomes 0x001122334455. Any other field count returns zero, and a
        /// non-hex field throws FormatException. Because fields are added rather than masked, a
        /// field above FF spills into the next byte.
        /// </summary>
        private ulong ParseMac(string macText)
        {
            ulong mac = 0x00UL;
            string[] parts = macText.Split('-');
            if (parts.Length == 6)
            {
                for (int i = 0; i < parts.Length; i++)
                {
                    mac = mac + (((ulong)System.Convert.ToUInt64(parts[i], 16)) << (8 * (5 - i)));
                }

            }
            return mac;
        }
        /// <summary>
        /// Total is the sum of inclusive range sizes; for example, areas of 16 and 256 addresses
        /// give 272. Used is the number of used-list entries, and free is the difference.
        /// </summary>
        private void UpdateCounts()
        {
            ulong total = 0x00UL;
            for (int i = 0; i < _pool.macAreas.Count; i++)
            {
                total = total + ParseMac(_pool.macAreas[i].end) - ParseMac(_pool.macAreas[i].begin) + 1;
            }
            _pool.total = total;
            _pool.used = (ulong)_pool.macUsed.Count;
            _pool.free = _pool.total - _pool.used;
        }
        /// <summary>
        /// Refreshes counts and stamps before writing. The current file is copied to the backup
        /// name before it is overwritten, so the previous version survives a failed serialization;
        /// File.Copy throws if the pool file no longer exists.
        /// </summary>
        private void SavePool()
        {
            UpdateCounts();
            _pool.lastUser = Environment.UserDomainName + StringTable.StringSlot557() + Environment.MachineName + StringTable.StringSlot557() + Environment.UserName;
            _pool.lastModified = DateTime.Now.ToString(StringTable.StringSlot1726());
            if (_poolFile != StringTable.StringSlot016())
            {
                XmlSerializer serializer = new XmlSerializer(typeof(MacAdrPool));
                File.Copy(_poolFile, Path.Combine(StringTable.StringSlot1716(), StringTable.StringSlot1764()), true);
                StreamWriter writer = new StreamWriter(_poolFile);
                serializer.Serialize(writer, _pool);
                writer.Close();
            }
        }
        /// <summary>
        /// Runs File.Exists on a worker thread and waits up to 500 ms; on timeout it reports false
        /// and aborts the worker.
        /// </summary>
        private bool FileExistsWithTimeout(string path)
        {
            bool exists = true;
            System.Threading.Thread worker = new System.Threading.Thread(() => { exists = File.Exists(path); });
            worker.Start();
            if(!worker.Join(500)) 
            {
                exists = false;
                worker.Abort();
            }
            return exists;
        }
    }
}
