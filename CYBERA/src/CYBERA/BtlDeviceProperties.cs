/*
 * Maps bootloader device ids to the properties used for flashing, and answers three questions
 * about an id: which property record applies under a given bootloader mode, which mode the id
 * belongs to, and whether one id may replace another. Two static tables back all of this: a
 * Freescale table with full records, and an MBTL table that holds only a name per id.
 * GetDeviceInfo and GetBtlMode look ids up in these tables, and CheckDeviceId groups Freescale ids
 * by their base firmware id. For an id that is not found, GetDeviceInfo returns a placeholder
 * record with baud rate 0 instead of null.
 */
using System;
using System.Collections.Generic;

namespace CYBERA
{
    /// <summary>
    /// Stateless apart from the two static tables, so instances are interchangeable.
    /// </summary>
    public class BtlDeviceProperties
    {
        /// <summary>
        /// Columns follow the BtlDeviceProp constructor order. A third column of 0 means the id is
        /// its own base firmware. Any other value names a key of this same table: 161 through 166
        /// point to 138, 181 and 185 to 168, and 184, 186 and 189 to 183. CheckDeviceId relies on
        /// that link to group ids. GetDeviceInfo hands out these instances directly, so they are
        /// shared by every caller.
        /// </summary>
        private static Dictionary<int, BtlDeviceProp> cDevicePropFreescale = new Dictionary<int, BtlDeviceProp>
        {
            {128,   new BtlDeviceProp(global::Localization.StringTable.StringSlot019(),   global::Localization.StringTable.StringSlot020(),   0,    115200, true,   99,     0, 0)},
            {129,   new BtlDeviceProp(global::Localization.StringTable.StringSlot021(),   global::Localization.StringTable.StringSlot022(),   0,    9600,   false,  99,     0, 0)},
            {131,   new BtlDeviceProp(global::Localization.StringTable.StringSlot023(),   global::Localization.StringTable.StringSlot023(),   0,    9600,   false,  99,     0, 0)},
            {138,   new BtlDeviceProp(global::Localization.StringTable.StringSlot021(),   global::Localization.StringTable.StringSlot022(),   0,    9600,   false,  99,     0, 0)},
            {146,   new BtlDeviceProp(global::Localization.StringTable.StringSlot024(),   global::Localization.StringTable.StringSlot022(),   0,    9600,   false,  99,     0, 0)},
            {152,   new BtlDeviceProp(global::Localization.StringTable.StringSlot023(),   global::Localization.StringTable.StringSlot023(),   131,  9600,   false,  99,     0, 0)},
            {156,   new BtlDeviceProp(global::Localization.StringTable.StringSlot025(),   global::Localization.StringTable.StringSlot025(),   0,    115200, false,  199,    0, 0)},
            {158,   new BtlDeviceProp(global::Localization.StringTable.StringSlot026(),   global::Localization.StringTable.StringSlot027(),   0,    9600,   false,  99,     0, 0)},
            {159,   new BtlDeviceProp(global::Localization.StringTable.StringSlot028(),   global::Localization.StringTable.StringSlot028(),   0,    115200, true,   199,    0, 0)},
            {160,   new BtlDeviceProp(global::Localization.StringTable.StringSlot029(),   global::Localization.StringTable.StringSlot029(),   0,    115200, true,   199,    0, 0)},
            {161,   new BtlDeviceProp(global::Localization.StringTable.StringSlot030(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {162,   new BtlDeviceProp(global::Localization.StringTable.StringSlot031(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {163,   new BtlDeviceProp(global::Localization.StringTable.StringSlot032(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {164,   new BtlDeviceProp(global::Localization.StringTable.StringSlot033(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {165,   new BtlDeviceProp(global::Localization.StringTable.StringSlot034(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {166,   new BtlDeviceProp(global::Localization.StringTable.StringSlot035(),   global::Localization.StringTable.StringSlot022(),   138,  9600,   false,  99,     0, 0)},
            {167,   new BtlDeviceProp(global::Localization.StringTable.StringSlot036(),   global::Localization.StringTable.StringSlot036(),   0,    9600,   false,  99,     0, 0)},
            {168,   new BtlDeviceProp(global::Localization.StringTable.StringSlot037(),   global::Localization.StringTable.StringSlot022(),   0,    9600,   false,  99,     0, 0)},
            {169,   new BtlDeviceProp(global::Localization.StringTable.StringSlot038(),   global::Localization.StringTable.StringSlot039(),   0,    115200, true,   99,     0, 0)},
            {170,   new BtlDeviceProp(global::Localization.StringTable.StringSlot040(),   global::Localization.StringTable.StringSlot040(),   0,    115200, true,   199,    0, 0)},
            {171,   new BtlDeviceProp(global::Localization.StringTable.StringSlot041(),   global::Localization.StringTable.StringSlot041(),   0,    9600,   false,  99,     0, 0)},
            {173,   new BtlDeviceProp(global::Localization.StringTable.StringSlot042(),   global::Localization.StringTable.StringSlot043(),   0,    115200, true,   99,     0, 0)},
            {174,   new BtlDeviceProp(global::Localization.StringTable.StringSlot044(),   global::Localization.StringTable.StringSlot044(),   0,    115200, true,   99,     0, 0)},
            {176,   new BtlDeviceProp(global::Localization.StringTable.StringSlot045(),   global::Localization.StringTable.StringSlot046(),   0,    115200, false,  99,     0, 0)},
            {177,   new BtlDeviceProp(global::Localization.StringTable.StringSlot047(),   global::Localization.StringTable.StringSlot046(),   176,  9600,   false,  99,     0, 0)},
            {179,   new BtlDeviceProp(global::Localization.StringTable.StringSlot048(),   global::Localization.StringTable.StringSlot022(),   0,    9600,   false,  99,     0, 0)},
            {180,   new BtlDeviceProp(global::Localization.StringTable.StringSlot049(),   global::Localization.StringTable.StringSlot050(),   0,    115200, true,   99,     0, 0)},
            {181,   new BtlDeviceProp(global::Localization.StringTable.StringSlot051(),   global::Localization.StringTable.StringSlot037(),   168,  9600,   false,  99,     0, 0)},
            {182,   new BtlDeviceProp(global::Localization.StringTable.StringSlot052(),   global::Localization.StringTable.StringSlot052(),   0,    115200, false,  99,     0, 0)},
            {183,   new BtlDeviceProp(global::Localization.StringTable.StringSlot053(),   global::Localization.StringTable.StringSlot053(),   0,    115200, true,   99,     0, 0)},
            {184,   new BtlDeviceProp(global::Localization.StringTable.StringSlot054(),   global::Localization.StringTable.StringSlot053(),   183,  115200, true,   99,     0, 0)},
            {185,   new BtlDeviceProp(global::Localization.StringTable.StringSlot055(),   global::Localization.StringTable.StringSlot037(),   168,  9600,   false,  99,     0, 0)},
            {186,   new BtlDeviceProp(global::Localization.StringTable.StringSlot056(),   global::Localization.StringTable.StringSlot053(),   183,  115200, true,   99,     0, 0)},
            {189,   new BtlDeviceProp(global::Localization.StringTable.StringSlot057(),   global::Localization.StringTable.StringSlot053(),   183,  115200, true,   99,     0, 0)},
            {191,   new BtlDeviceProp(global::Localization.StringTable.StringSlot058(),   global::Localization.StringTable.StringSlot058(),   0,    115200, true,   99,     0, 0)},
            {192,   new BtlDeviceProp(global::Localization.StringTable.StringSlot059(),   global::Localization.StringTable.StringSlot059(),   0,    115200, true,   199,    0, 0)},
            {193,   new BtlDeviceProp(global::Localization.StringTable.StringSlot060(),   global::Localization.StringTable.StringSlot060(),   0,    115200, true,   99,     0, 0)},
            {196,   new BtlDeviceProp(global::Localization.StringTable.StringSlot061(),   global::Localization.StringTable.StringSlot036(),   0,    9600,   false,  99,     0, 0)},
            {203,   new BtlDeviceProp(global::Localization.StringTable.StringSlot062(),   global::Localization.StringTable.StringSlot044(),   0,    115200, true,   99,     0, 0)},
            {204,   new BtlDeviceProp(global::Localization.StringTable.StringSlot063(),   global::Localization.StringTable.StringSlot050(),   0,    115200, true,   99,     0, 0)},
            {250,   new BtlDeviceProp(global::Localization.StringTable.StringSlot036(),   global::Localization.StringTable.StringSlot036(),   0,    9600,   false,  99,     0, 0)},
            {251,   new BtlDeviceProp(global::Localization.StringTable.StringSlot064(),   global::Localization.StringTable.StringSlot040(),   170,  115200, true,   199,    0, 0)},
        };

        /// <summary>
        /// Plain mutable record with public fields. The lookup tables and GetDeviceInfo build it
        /// only through the constructor below.
        /// </summary>
        public class BtlDeviceProp
        {
            public string deviceName;
            public string hexFileBaseName;
            /// <summary>
            /// Either 0, meaning "this id is its own base", or the key of another Freescale entry.
            /// CheckDeviceId treats every id with the same base as compatible.
            /// </summary>
            public int baseFwId;
            public int baudrate;
            public bool delete;
            public int btlStartParNr;
            /// <summary>
            /// Both page values are 0 in every record built in this class.
            /// </summary>
            public uint pageSave;
            public uint paraPageSave;

            /// <summary>
            /// Arguments are stored positionally. The parameter letters map, in order, to the name,
            /// hex file base name, base id, baud rate, delete flag, start parameter number, page
            /// save and parameter page save.
            /// </summary>
            public BtlDeviceProp(string d, string h, int id, int b, bool del, int f, uint ps, uint pps)
            {
                this.deviceName = d;
                this.hexFileBaseName = h;
                this.baseFwId = id;
                this.baudrate = b;
                this.delete = del;
                this.btlStartParNr = f;
                this.pageSave = ps;
                this.paraPageSave = pps;
            }
        }

        /// <summary>
        /// Id 204 is also a key in the Freescale table. GetBtlMode handles it separately, before
        /// either table is checked.
        /// </summary>
        private static Dictionary<int, string> cDevicePropMBTL = new Dictionary<int, string>
        {
            {199,   global::Localization.StringTable.StringSlot065()},
            {202,   global::Localization.StringTable.StringSlot066()},
            {204,   global::Localization.StringTable.StringSlot067()},
        };

        public BtlDeviceProperties() { }

        /// <summary>
        /// The mode picks the table that is searched. So the same id can give different records,
        /// for example 204 under MBTL versus under Freescale. Every miss falls through to a
        /// placeholder instead of throwing.
        /// </summary>
        public BtlDeviceProp GetDeviceInfo(int devId, PD16Protocol.PD16 btlType)
        {
            switch (btlType)
            {
                case PD16Protocol.PD16.MODE_MBTL01:
                    {
                        if(cDevicePropMBTL.ContainsKey(devId) == true)
                        {
                            // Builds a new record on each call, with a fixed 9600 baud rate and
                            // the same hex file base name for every MBTL id. Only the device name
                            // comes from the table.
                            return new BtlDeviceProp(BtlDeviceProperties.cDevicePropMBTL[devId], global::Localization.StringTable.StringSlot017(), 0, 9600, false, 0, 0, 0);
                        }
                        else
                        {
                            // Placeholder for an unknown MBTL id. Callers can recognise it by baud
                            // rate 0, because no real table record uses 0.
                            return new BtlDeviceProp(global::Localization.StringTable.StringSlot016(), global::Localization.StringTable.StringSlot016(), 0, 0, false, 0, 0, 0);
                        }        
                    }

                case PD16Protocol.PD16.MODE_FREESCALE:
                    {
                        if (cDevicePropFreescale.ContainsKey(devId) == true)
                        {
                            // Returns the table's own instance, not a copy. Anything a caller
                            // writes to it changes what later lookups of this id return.
                            return cDevicePropFreescale[devId];
                        }
                        else
                        {
                            return new BtlDeviceProp(global::Localization.StringTable.StringSlot016(), global::Localization.StringTable.StringSlot016(), 0, 0, false, 0, 0, 0);
                        }
                    }

                // Any mode other than the two handled above gets the placeholder, even if the id
                // is present in one of the tables.
                default:
                    {
                        return new BtlDeviceProp(global::Localization.StringTable.StringSlot016(), global::Localization.StringTable.StringSlot016(), 0, 0, false, 0, 0, 0);
                    }
            }
        }

        /// <summary>
        /// Checks in a fixed order: the special id first, then the Freescale table, then the MBTL
        /// table. An id found in both tables would therefore resolve to Freescale if it were not
        /// the special id.
        /// </summary>
        public PD16Protocol.PD16 GetBtlMode(int devId)
        {
            // 204 is a key in both tables. Testing it first makes it resolve to unknown rather
            // than to Freescale.
            if(devId == 204)
            {
                return PD16Protocol.PD16.MODE_BTL_UNKNOWN;
            }
            
            if (cDevicePropFreescale.ContainsKey(devId))
            {
                return PD16Protocol.PD16.MODE_FREESCALE;
            }
            else if(cDevicePropMBTL.ContainsKey(devId))
            {
                return PD16Protocol.PD16.MODE_MBTL01;
            }
            else
            {
                return PD16Protocol.PD16.MODE_BTL_UNKNOWN;
            }
        }

        /// <summary>
        /// Returns true when newId shares oldId's base firmware. oldId must be a Freescale key, or
        /// the indexer throws KeyNotFoundException. newId needs no such check: an id missing from
        /// the table simply yields false.
        /// </summary>
        public bool CheckDeviceId(int oldId, int newId)
        {
            // Logs both ids before the lookup, so the pair is recorded even when the lookup
            // throws.
            global::App.Logger2.Debug(String.Format(global::Localization.StringTable.StringSlot018(), oldId, newId));

            List<int> allowedDevIds = new List<int>();

            // Example: oldId 161 has base 138. oldId 168 has base 0, so the fallback below makes
            // 168 its own base.
            int oldFw = cDevicePropFreescale[oldId].baseFwId;
            if (oldFw == 0)
                oldFw = oldId;

            // The base id is allowed even when its own record carries 0 as its base, which the
            // loop would not match.
            allowedDevIds.Add(oldFw);
            // Gathers every key whose base equals oldFw. For base 138 that gives 161 through 166;
            // for base 168 it gives 181 and 185. A base may be added twice, which does not affect
            // the Contains check.
            foreach (KeyValuePair<int, BtlDeviceProp> entry in cDevicePropFreescale)
            {
                if (entry.Value.baseFwId == oldFw)
                    allowedDevIds.Add(entry.Key);
            }

            // Example: oldId 161 allows {138, 161, 162, 163, 164, 165, 166}. So newId 164 gives
            // true, while newId 129 (own base 0) gives false.
            return allowedDevIds.Contains(newId) == true ? true : false;
        }
    }
}
