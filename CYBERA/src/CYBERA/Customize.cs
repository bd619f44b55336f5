/*
 * Keeps a fixed table of product variants, each giving branding texts, an icon, folder names,
 * manuals, supported protocols, device lists and device-name substitutions, and lets the process
 * choose one by constructing Customize with its name. The constructor only records that name in a
 * static field, and the variant getters and helpers then index the table with it. That makes the
 * constructor a precondition for all of them apart from ID and GetInfo, which cope with no choice.
 * DeviceSubstitution and DeviceMatches map device names through the active substitution table, and
 * GetInfo turns the active record into display lines. The remaining properties supply fixed texts
 * and format strings for the parameter import.
 */
using App;
using Localization;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace CYBERA
{
    /// <summary>
    /// Per product variant branding and device support, chosen once by the constructor; every
    /// static member reads the active variant.
    /// </summary>
    public class Customize
    {
        /// <summary>
        /// Every getter below indexes applInfos with appName and throws until a Customize instance
        /// has been built with a known name.
        /// </summary>
        public static string ID
        {
            // Unlike the other getters, ID reads the static field directly, so it returns null
            // instead of throwing while no variant has been chosen.
            get { return appName; }
        }
        public static Icon Icon
        {
            // Only the last variant in the table takes its icon from ImageResources.GetIcon; the
            // others use GetIconSecondary. The getter hands out the stored Icon object, shared by
            // every caller.
            get { return applInfos[appName].icon; }
        }
        public static string CompanyName
        {
            get { return applInfos[appName].companyName; }
        }
        public static string CompanyMail
        {
            get { return applInfos[appName].companyMail; }
        }
        public static string Copyright
        {
            get { return applInfos[appName].copyright; }
        }
        public static string ApplName
        {
            get { return applInfos[appName].applName; }
        }
        public static string ApplShortName
        {
            // The first, second and fifth variants take their short name from the same StringTable
            // call, while the others each use their own.
            get { return applInfos[appName].applShortName; }
        }
        public static string CompanyDirectory
        {
            // The first four variants take their company directory from the same call; the fifth
            // and last each use their own.
            get { return applInfos[appName].companyDirectory; }
        }
        public static string ApplSubDirectory
        {
            // In every variant but the second, the subdirectory comes from the same StringTable
            // call as the variant's key in the table.
            get { return applInfos[appName].applSubDirectory; }
        }
        public static List<string> InstructionManuals
        {
            // The first two variants and the last list two manuals each, the rest none. The stored
            // list is returned rather than a copy, so a caller that adds or removes items changes
            // it for every later read in the process. The other list getters share this behaviour,
            // and DeviceSubstitution() does the same for its dictionary.
            get { return applInfos[appName].instructionManuals; }
        }
        public static List<PROTOCOL> Protocols
        {
            // Returns a new list, so changes do not touch the table; its order follows the
            // dictionary's insertion order.
            get { return new List<PROTOCOL>(applInfos[appName].protocols.Keys); }
        }
        public static string ProtocolName(PROTOCOL prot)
        {
            // The dictionary is searched twice, once to test and once to read. Example: the fifth
            // variant lists only TALMERO, so ProtocolName(PROTOCOL.PD16) returns the enum name,
            // while the last variant returns its own display text for PD16.
            if (applInfos[appName].protocols.ContainsKey(prot))
            {
                return applInfos[appName].protocols[prot];
            }

            // Protocols the variant does not list fall back to the enum name.
            return prot.ToString();
        }
        public static List<string> TalmeroDevices
        {
            // Empty in every variant except the last, which lists one device name; GetInfo prints
            // a fixed empty-case line for the others.
            get { return applInfos[appName].talmeroDevices; }
        }
        public static List<string> TalmeroFwBranches
        {
            // Only the fifth variant lists firmware branches, three of them, and GetInfo does not
            // report them.
            get { return applInfos[appName].talmeroFwBranches; }
        }
        public static List<int> PD16DeviceIds
        {
            // The last variant lists the IDs 170 and 251, the fifth a single 0, and the others
            // none. Because GetInfo tests Count rather than the values, the lone 0 is printed as a
            // one-item list, not as the empty case.
            get { return applInfos[appName].pd16DeviceIds; }
        }
        public static List<PD32Protocol.DEVICE_TYPE> PD32Devices
        {
            // Only the fifth and last variants hold an entry, DEV_TYPE_UNUSED in both, which is
            // enough to make the list non-empty for GetInfo.
            get { return applInfos[appName].pd32Devices; }
        }
        public static List<string> ModbusDevices
        {
            // The fifth and last variants each hold one entry from StringTable.I(), the same call
            // that seeds GetInfo's joined texts; the other variants leave this list empty.
            get { return applInfos[appName].modbusDevices; }
        }
        /// <summary>
        /// Only the first key found in the string is replaced, in dictionary order, and every
        /// occurrence of that key is replaced.
        /// </summary>
        public static string DeviceSubstitution(string s)
        {
            // With an empty table the input comes back unchanged, even when it is null. With
            // entries present, a null input throws from Contains.
            if (applInfos[appName].deviceSubstitution.Count > 0)
            {
                foreach (var item in applInfos[appName].deviceSubstitution)
                {
                    // Contains and Replace compare ordinally and case-sensitively. Example with
                    // the last variant, whose three keys all map to one value: a text holding only
                    // the second key has every occurrence of it replaced. A text holding the first
                    // and third keys has only the first replaced, because the loop then breaks.
                    if (s.Contains(item.Key))
                    {
                        s = s.Replace(item.Key, item.Value);
                        // Because the loop stops here, a replacement value that itself contains a
                        // later key is never substituted a second time.
                        break;
                    }
                }
            }
            return s;
        }
        public static Dictionary<string, string> DeviceSubstitution()
        {
            // The active variant's live dictionary is handed out, so callers can read every pair
            // at once, and any change they make alters later substitutions and matches.
            return applInfos[appName].deviceSubstitution;
        }
        /// <summary>
        /// True for an exact match or when origin is a substitution key mapped to alias; the
        /// reverse direction is not checked.
        /// </summary>
        public static bool DeviceMatches(string origin, string alias)
        {
            // String.Equals here is ordinal and case-sensitive. A null origin throws at this
            // point, while a null alias just fails this test and the loop below.
            if (origin.Equals(alias)) return true;

            if (applInfos[appName].deviceSubstitution.Count > 0)
            {
                foreach (var item in applInfos[appName].deviceSubstitution)
                {
                    // Keys are unique, so at most one entry can equal origin; once that key's
                    // value differs from alias, no later entry can succeed. Example with the last
                    // variant: each of its three keys paired with their shared value returns true,
                    // but the value paired with any key returns false.
                    if (origin.Equals(item.Key))
                    {
                        if (alias.Equals(item.Value)) return true;
                    }
                }
            }
            return false;
        }
        public static List<string> ExtraEntries
        {
            // Only the last variant lists extra entries, two of them; GetInfo does not print them.
            get { return applInfos[appName].extraEntries; }
        }

        // Texts of the TALMERO parameter import; where the PD16/PD32 import forms hold the same
        // text, key or format in the string table, these return that member.
        public static string ButtonDefaultSelection => StringTable.StringSlot1546();
        public static string ButtonMarkAll => StringTable.StringSlot1542();
        public static string ButtonSelectFile => StringTable.StringSlot1469();
        public static string ButtonStartImport => StringTable.StringSlot1465();
        public static string ButtonUnmarkAll => StringTable.StringSlot1544();
        /// <summary>
        /// Properties defined with nameof return their own name as text; ErrorTitle, for example,
        /// yields "ErrorTitle". Renaming one of them therefore changes what every caller receives.
        /// </summary>
        public static string CaptionApplName => nameof(CaptionApplName);
        public static string DecFormat => StringTable.StringSlot1603();
        public static string DeviceFormatError => nameof(DeviceFormatError);
        public static string DifferentDataType => nameof(DifferentDataType);
        public static string ErrPleaseReadDeviceWarn => nameof(ErrPleaseReadDeviceWarn);
        public static string ErrorDifferentDeviceType => nameof(ErrorDifferentDeviceType);
        public static string ErrorFileReading => nameof(ErrorFileReading);
        public static string ErrorFileWrongFormat => nameof(ErrorFileWrongFormat);
        public static string ErrorTitle => nameof(ErrorTitle);
        public static string ImportParametersClosed => nameof(ImportParametersClosed);
        public static string ImportParametersFilter => StringTable.StringSlot1424();
        public static string ImportParametersMarkAll => nameof(ImportParametersMarkAll);
        public static string ImportParametersMarkNone => nameof(ImportParametersMarkNone);
        public static string ImportParametersRevert => nameof(ImportParametersRevert);
        public static string ImportParametersSelectAll => nameof(ImportParametersSelectAll);
        public static string ImportParametersStarted => nameof(ImportParametersStarted);
        public static string ImportParametersTitle => StringTable.StringSlot1425();
        public static string IniImportCryptKey => StringTable.StringSlot1181();
        public static string IniKeyGeneral => StringTable.StringSlot1167();
        public static string NA => "";
        public static string NoAnswerFromDevice => nameof(NoAnswerFromDevice);
        public static string NoFileSelected => StringTable.StringSlot1467();
        public static string Noauthorization => nameof(Noauthorization);
        public static string ParameterAdrError => nameof(ParameterAdrError);
        /// <summary>
        /// A composite format with one placeholder: String.Format(ParameterError, x) gives
        /// "ParameterError " followed by x, and formatting it with no argument throws
        /// FormatException.
        /// </summary>
        public static string ParameterError => "ParameterError {0}";
        public static string ParameterIdentical => nameof(ParameterIdentical);
        public static string ParameterImpCompNOly => StringTable.StringSlot1578();
        public static string ParameterImpCompToro => StringTable.StringSlot1580();
        public static string ParameterImpCompoOn => StringTable.StringSlot1579();
        public static string ParameterImpMismatch => StringTable.StringSlot1581();
        public static string ParameterImportDone => nameof(ParameterImportDone);
        public static string ParameterOK => nameof(ParameterOK);
        /// <summary>
        /// Same one-placeholder format pattern as ParameterError, so callers must pass exactly the
        /// value to insert.
        /// </summary>
        public static string ParameterSent => "ParameterSent {0}";
        public static string ParameterSuccessfullySent => nameof(ParameterSuccessfullySent);
        /// <summary>
        /// Same one-placeholder format pattern as ParameterError and ParameterSent.
        /// </summary>
        public static string ParameterUnchanged => "ParameterUnchanged {0}";
        public static string ParameterWriteErr => nameof(ParameterWriteErr);
        public static string ParameterWriteErrUnknown => nameof(ParameterWriteErrUnknown);
        public static string RememberFile => StringTable.StringSlot1594();
        public static string RemovedGroupHeader => nameof(RemovedGroupHeader);
        public static string RemovedParameter => nameof(RemovedParameter);

        /// <summary>
        /// A mutable record with public fields, and nothing checks that they are set. Every entry
        /// in applInfos assigns all seventeen of them, so the getters read assigned references.
        /// </summary>
        public class CustomizeData
        {
            public Icon icon;
            public string companyName;
            public string companyMail;
            public string copyright;
            public string applName;
            public string applShortName;
            public string companyDirectory;
            public string applSubDirectory;
            public List<string> instructionManuals;
            /// <summary>
            /// Maps each protocol the variant offers to its display name. A protocol absent here is
            /// left out of Protocols and of GetInfo's protocol line, and ProtocolName shows it by
            /// enum name; the third variant is the only one that lists UNDEFINED.
            /// </summary>
            public Dictionary<PROTOCOL, string> protocols;
            public List<string> talmeroDevices;
            public List<string> talmeroFwBranches;
            public List<int> pd16DeviceIds;
            public List<PD32Protocol.DEVICE_TYPE> pd32Devices;
            public List<string> modbusDevices;
            /// <summary>
            /// Maps a device name to the replacement used by DeviceSubstitution and DeviceMatches.
            /// Several keys may share one value, as all three keys of the last variant do; only
            /// that variant has any entries.
            /// </summary>
            public Dictionary<string, string> deviceSubstitution;
            public List<string> extraEntries;
        }

        public const string CTZ_TALMERO = "TALMERO";
        public const string CTZ_TALMERO_CYBERA = "TALMERO-CYBERA";
        public const string CTZ_DEV_SIM = "ME-DevSim";
        public const string CTZ_DEV_MON = "ME-Monitor";
        public const string CTZ_RNA = "RNA";
        public const string CTZ_AVFI = "AVFI";

        /// <summary>
        /// Static, so the last Customize constructed decides the variant for the whole process.
        /// </summary>
        private static string appName = null;

        /// <summary>
        /// An unknown assembly name throws and leaves the previous variant in force.
        /// </summary>
        public Customize(string assemblyName)
        {
            // A null name throws ArgumentNullException from this lookup rather than
            // NotSupportedException.
            if (applInfos.ContainsKey(assemblyName))
            {
                // Only the name is stored and the instance keeps no state of its own, so later
                // code works through the static members and the constructed object need not be
                // kept.
                appName = assemblyName;
            }
            else
            {
                throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Builds the lines for an information view; returns an empty list until a variant is set.
        /// </summary>
        public static void GetInfo(out List<string> s)
        {
            string write;

            s = new List<string>();
            // This test keeps the getters below from indexing the table with a null key, which
            // would throw.
            if (appName != null)
            {
                s.Add(StringTable.GL() + appName);
                s.Add(StringTable.Gl() + CompanyName.ToString());
                s.Add(StringTable.GM() + CompanyMail.ToString());
                s.Add(StringTable.Gm() + ApplName.ToString());
                s.Add(StringTable.GN() + ApplShortName.ToString());
                s.Add(StringTable.Gn() + CompanyDirectory.ToString());
                s.Add(StringTable.GO() + ApplSubDirectory.ToString());
                s.Add(StringTable.Go());
                s.Add(StringTable.GP() + Settings.GetSettingsFileName(false));
                s.Add(StringTable.Go());

                // write is restarted from StringTable.I() before each joined list, so no text
                // carries over from one line to the next.
                write = StringTable.I();
                // Each entry is followed by the separator, so the joined text ends with a trailing
                // separator.
                Protocols.ForEach((PROTOCOL str) => { write += str.ToString() + StringTable.StringSlot133(); });
                s.Add(StringTable.Gp() + write);
                // Each device group adds exactly one line: the fixed empty-case text when its list
                // is empty, otherwise the prefix plus the joined entries. The line count therefore
                // does not depend on the variant.
                if (TalmeroDevices.Count == 0)
                    s.Add(StringTable.GQ());
                else
                {
                    write = StringTable.I();
                    TalmeroDevices.ForEach((string str) => { write += str.ToString() + StringTable.StringSlot133(); });
                    s.Add(StringTable.Gq() + write);
                }
                if (PD16DeviceIds.Count == 0)
                    s.Add(StringTable.GR());
                else
                {
                    write = StringTable.I();
                    // Example with the last variant: the IDs 170 and 251 give write =
                    // StringTable.I() + "170" + sep + "251" + sep, where sep is
                    // StringTable.StringSlot133(); this is then appended to StringTable.Gr().
                    PD16DeviceIds.ForEach((int str) => { write += str.ToString() + StringTable.StringSlot133(); });
                    s.Add(StringTable.Gr() + write);
                }
                if (PD32Devices.Count == 0)
                    s.Add(StringTable.GS());
                else
                {
                    write = StringTable.I();
                    // Enum values print by name, so the fifth and last variants both show
                    // DEV_TYPE_UNUSED here rather than the empty-case line.
                    PD32Devices.ForEach((PD32Protocol.DEVICE_TYPE str) => { write += str.ToString() + StringTable.StringSlot133(); });
                    s.Add(StringTable.Gs() + write);
                }
            }
        }

        /// <summary>
        /// Keyed by variant name; the variant constructor accepts only these keys. Lists left empty
        /// mean the variant supports no devices of that kind, which GetInfo reports separately.
        /// </summary>
        private static readonly ReadOnlyDictionary<string, CustomizeData> applInfos = new ReadOnlyDictionary<string, CustomizeData>(new Dictionary<string, CustomizeData>
        {
            { StringTable.StringSlot339(), new CustomizeData
                {
                    icon = ImageResources.GetIconSecondary(),
                    companyName = StringTable.GT(),
                    companyMail = StringTable.StringSlot014(),
                    copyright = StringTable.Gt(),
                    applName = StringTable.GU(),
                    applShortName = StringTable.StringSlot339(),
                    companyDirectory = StringTable.Gu(),
                    applSubDirectory = StringTable.StringSlot339(),
                    instructionManuals = new List<string>{ StringTable.GV(), StringTable.Gv() },
                    protocols = new Dictionary<PROTOCOL, string>{
                        { PROTOCOL.TALMERO, StringTable.StringSlot339() },
                        { PROTOCOL.TALMERO_PLC, StringTable.GW() },
                        { PROTOCOL.TALMERO_TCP, StringTable.Gw() },
                        { PROTOCOL.PD16, StringTable.GX() },
                        { PROTOCOL.PD32, StringTable.Gx() },
                        { PROTOCOL.MODBUS, StringTable.GY() }
                    },
                    talmeroDevices = new List<string>(),
                    talmeroFwBranches = new List<string>(),
                    pd16DeviceIds = new List<int>(),
                    pd32Devices = new List<PD32Protocol.DEVICE_TYPE>(),
                    modbusDevices = new List<string>(),
                    deviceSubstitution = new Dictionary<string, string>(),
                    extraEntries = new List<string> { }
                }
            },
            { StringTable.Gy(), new CustomizeData
                {
                    icon = ImageResources.GetIconSecondary(),
                    companyName = StringTable.GT(),
                    companyMail = StringTable.StringSlot014(),
                    copyright = StringTable.Gt(),
                    applName = StringTable.StringSlot324(),
                    applShortName = StringTable.StringSlot339(),
                    companyDirectory = StringTable.Gu(),
                    applSubDirectory = StringTable.StringSlot339(),
                    instructionManuals = new List<string>{ StringTable.GV(), StringTable.Gv() },
                    protocols = new Dictionary<PROTOCOL, string>{
                        { PROTOCOL.TALMERO, StringTable.StringSlot339() },
                        { PROTOCOL.TALMERO_TCP, StringTable.Gw() },
                        { PROTOCOL.PD16, StringTable.GX() },
                        { PROTOCOL.PD32, StringTable.Gx() },
                        { PROTOCOL.MODBUS, StringTable.GY() }
                    },
                    talmeroDevices = new List<string>(),
                    talmeroFwBranches = new List<string>(),
                    pd16DeviceIds = new List<int>(),
                    pd32Devices = new List<PD32Protocol.DEVICE_TYPE>(),
                    modbusDevices = new List<string>(),
                    deviceSubstitution = new Dictionary<string, string>(),
                    extraEntries = new List<string> { }
                }
            },
            { StringTable.GZ(), new CustomizeData
                {
                    icon = ImageResources.GetIconSecondary(),
                    companyName = StringTable.GT(),
                    companyMail = StringTable.StringSlot014(),
                    copyright = StringTable.Gt(),
                    applName = StringTable.Gz(),
                    applShortName = StringTable.GZ(),
                    companyDirectory = StringTable.Gu(),
                    applSubDirectory = StringTable.GZ(),
                    instructionManuals = new List<string>(),
                    protocols = new Dictionary<PROTOCOL, string>{
                        { PROTOCOL.UNDEFINED, StringTable.Go() },
                        { PROTOCOL.TALMERO, StringTable.StringSlot339() },
                        { PROTOCOL.PD16, StringTable.GX() } },
                    talmeroDevices = new List<string>(),
                    talmeroFwBranches = new List<string>(),
                    pd16DeviceIds = new List<int>(),
                    pd32Devices = new List<PD32Protocol.DEVICE_TYPE>(),
                    modbusDevices = new List<string>(),
                    deviceSubstitution = new Dictionary<string, string>(),
                    extraEntries = new List<string> { }
                }
            },
            { StringTable.gA(), new CustomizeData
                {
                    icon = ImageResources.GetIconSecondary(),
                    companyName = StringTable.GT(),
                    companyMail = StringTable.StringSlot014(),
                    copyright = StringTable.Gt(),
                    applName = StringTable.ga(),
                    applShortName = StringTable.gA(),
                    companyDirectory = StringTable.Gu(),
                    applSubDirectory = StringTable.gA(),
                    instructionManuals = new List<string>(),
                    protocols = new Dictionary<PROTOCOL, string>{
                        { PROTOCOL.TALMERO, StringTable.StringSlot339() },
                        { PROTOCOL.PD16, StringTable.GX() },
                        { PROTOCOL.PD32, StringTable.Gx() } },
                    talmeroDevices = new List<string>(),
                    talmeroFwBranches = new List<string>(),
                    pd16DeviceIds = new List<int>(),
                    pd32Devices = new List<PD32Protocol.DEVICE_TYPE>(),
                    modbusDevices = new List<string>(),
                    deviceSubstitution = new Dictionary<string, string>(),
                    extraEntries = new List<string> { }
                }
            },
            { StringTable.gB(), new CustomizeData()
                {
                    icon = ImageResources.GetIconSecondary(),
                    companyName = StringTable.gb(),
                    companyMail = StringTable.gC(),
                    copyright = StringTable.gc(),
                    applName = StringTable.gD(),
                    applShortName = StringTable.StringSlot339(),
                    companyDirectory = StringTable.gd(),
                    applSubDirectory = StringTable.gB(),
                    instructionManuals = new List<string>(),
                    protocols = new Dictionary<PROTOCOL, string> { { PROTOCOL.TALMERO, StringTable.StringSlot339() } },
                    talmeroDevices = new List<string>(),
                    talmeroFwBranches = new List<string>
                    {
                        StringTable.gE(),
                        StringTable.ge(),
                        StringTable.gF(),
                    },
                    pd16DeviceIds = new List<int> { 0 },
                    pd32Devices = new List<PD32Protocol.DEVICE_TYPE> { PD32Protocol.DEVICE_TYPE.DEV_TYPE_UNUSED },
                    modbusDevices = new List<string> { StringTable.I() },
                    deviceSubstitution = new Dictionary<string, string>(),
                    extraEntries = new List<string> { }
                }
            },
            { StringTable.gf(), new CustomizeData()
            {
                icon = ImageResources.GetIcon(),
                companyName = StringTable.gG(),
                companyMail = StringTable.gg(),
                copyright = StringTable.gH(),
                applName = StringTable.gh(),
                applShortName = StringTable.gf(),
                companyDirectory = StringTable.gI(),
                applSubDirectory = StringTable.gf(),
                instructionManuals = new List<string>
                {
                    StringTable.gi(),
                    StringTable.gJ()
                },
                protocols = new Dictionary<PROTOCOL, string>
                {
                    { PROTOCOL.TALMERO, StringTable.gf() },
                    { PROTOCOL.PD16, StringTable.gj() }
                },
                talmeroDevices = new List<string> { StringTable.gK() },
                talmeroFwBranches = new List<string>(),
                pd16DeviceIds = new List<int> { 170, 251 },
                pd32Devices = new List<PD32Protocol.DEVICE_TYPE> { PD32Protocol.DEVICE_TYPE.DEV_TYPE_UNUSED },
                modbusDevices = new List<string> { StringTable.I() },
                deviceSubstitution = new Dictionary<string, string>
                {
                    { StringTable.gK(), StringTable.gk() },
                    { StringTable.StringSlot064(), StringTable.gk() },
                    { StringTable.StringSlot040(), StringTable.gk() },
                },
                extraEntries = new List<string> { StringTable.gL(), StringTable.gl(), }
                }
            },
        });
    }
}
