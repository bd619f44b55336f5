/*
 * Reads and writes a tab-separated, section-based parameter file and turns it into a
 * GenParameterSet through an McgFileReader. On load, OpenParameterFile picks a path, and
 * ParseSelectedFile and ReadFile walk the lines section by section into paramInfos and the
 * identity fields. The first two list entries then choose the reader version, the file's digits
 * are copied into the reader, and BuildParameterSet builds the display rows. SaveParameterFile
 * goes the other way, collecting list and service lines from the reader and the parameter set and
 * handing them to WriteFile. Both directions use one checksum: list values summed, masked to 28
 * bits and XORed with 0x55555555.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using CYBERA;

namespace App
{
	class ParameterFile3
	{
		private const string FileHeader = "JALNOLIO_ParaDesk_Parameter-File";
		private const string FileHeaderSigned = "JALNOLIO_ParaDesk_Parameter-File(TALMERO)";
		private const string StartOfFile = "SOF";
		private const string SectionId = "[Kennung]";
		private const string SectionList = "[Liste]";
		private const string SectionListUpper = "[LISTE]";
		private const string SectionText = "[Text]";
		private const string SectionService = "[Service...]";
		private const string SectionServiceUpper = "[SERVICE...]";
		private const string SectionEnd = "[EOF]";
		private string filePath;
		/// <summary>
		/// Holds the last bracketed line seen. Before the first heading it holds the header section
		/// value, so the file's first unbracketed line is checked as the header.
		/// </summary>
		private string currentSection;
		/// <summary>
		/// Counts lines after the current heading: the heading itself is 0 and the first content
		/// line is 1.
		/// </summary>
		private int sectionLine;
		public string currentLine;
		public string deviceName;
		public int deviceId;
		public int fileId;
		private bool isSigned;
		public UInt32 fileChecksum;
		/// <summary>
		/// Running UInt32 sum of group, index and digits over list lines, wrapping on overflow.
		/// </summary>
		private UInt32 computedChecksum;
		public string infoText;
		public McgFileReader Device;
		/// <summary>
		/// The same kind of sum, built while saving and over list lines only.
		/// </summary>
		private UInt32 saveChecksum;
		private IFormatProvider formatProvider = new System.Globalization.CultureInfo(Localization.StringTable.StringSlot594());
		/// <summary>
		/// Keyed by group * 1000 + index, so group 3 index 12 gives 3012. Flags are 512 for list
		/// entries and 256 for service-only entries.
		/// </summary>
		public SortedList<int, ParamInfo> paramInfos = new SortedList<int, ParamInfo>();
		/// <summary>
		/// Keyed like paramInfos, so the lines are written in key order.
		/// </summary>
		private SortedList<int, string> paramFileLines = new SortedList<int, string>();
		/// <summary>
		/// Holds every matched parameter, whether or not it also went into the list lines.
		/// </summary>
		private SortedList<int, string> serviceLines = new SortedList<int, string>();
		public class ParamInfo
		{
			public UInt32 Group;
            public UInt32 Index;
            public UInt32 Digits;
            public ushort Flags;
			public ParamInfo(UInt32 group, UInt32 index, UInt32 digits, ushort flags)
			{
				Group = group;
				Index = index;
				Digits = digits;
				Flags = flags;
			}
		}
		/// <summary>
		/// The device headline uses key -1, so it sorts first, and a group headline sorts before
		/// parameters with larger keys.
		/// </summary>
		private SortedList<int, ParamRow> rows = new SortedList<int, ParamRow>();
        public class ParamRow
		{
			public int Address;
			public DType DataKind;
            public string Name = Localization.StringTable.StringSlot016();
            public ParamRow() { }
			public ParamRow(int address, string name, DType dataKind)
			{
				Address = address;
				Name = name;
				DataKind = dataKind;
			}
		}
		private ParamRow currentRow = new ParamRow();
		public ParameterFile3() { }
		public ParameterFile3(string path)
		{
			filePath = path;
		}
		/// <summary>
		/// Returns OK only when the file parses, has both version entries, and the reader opens
		/// with at least one parameter. A cancelled dialog, a failed Open or an empty reader leaves
		/// None and shows no message. openedPath is emptied first and set once a path exists.
		/// </summary>
		public DialogResult OpenParameterFile(ref string openedPath, ref GenParameterSet parameterSet, string path = null)
		{
			DialogResult result = DialogResult.None;
            openedPath = Localization.StringTable.StringSlot016();
			if(path == null)
			{
                OpenFileDialog dialog = new OpenFileDialog { Filter = Localization.StringTable.StringSlot1622(), Title = Localization.StringTable.StringSlot1425(), InitialDirectory = Settings.ParameterPath };
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					path = dialog.FileName;
				}
			}
			// Stored even when null, so that ParseSelectedFile reports that no file was chosen.
			filePath = path;
			if(filePath != null)
			{
				Settings.ParameterPath = Path.GetDirectoryName(filePath);
				openedPath = filePath;
				string error;
				if(ParseSelectedFile(out error))
				{
					// The first two list entries carry the version digits: key 0 is group 0 index
					// 0 and key 1 is group 0 index 1, so a file without both is refused. Digits 2
					// and 5 give 2*1000000 + 5*100 = 2000500.
					if(!paramInfos.ContainsKey(0) || !paramInfos.ContainsKey(1))
					{
						TalmeroMessageBox.Show(Localization.StringTable.StringSlot1892(), Localization.StringTable.StringSlot1838(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
						return DialogResult.Cancel;
					}
					UInt32 version = paramInfos[0].Digits * 1000000 + paramInfos[1].Digits * 100;
					Device = new McgFileReader(version);
					string openError;
					if(Device.Open(0, out openError) && Device.ParameterCount() > 0)
					{
						// Digits from the file override the reader's digits for every key both
						// share; keys found only in the reader keep their own.
						foreach(var info in paramInfos)
						{
							if(Device.parSet.ContainsKey(info.Key))
							{
								Device.parSet[info.Key].digits = info.Value.Digits;
							}
						}
						// The fields below record where the set came from; the checksum is stored
						// as read, reinterpreted as an int.
						BuildParameterSet(Device, ref parameterSet);
						parameterSet.paramFile.paramType = ParamType.PT_PD32;
						parameterSet.paramFile.device = Device.DeviceName;
						parameterSet.paramFile.serialNumberLimitMin = 0;
						parameterSet.paramFile.serialNumberLimitMax = 0;
						parameterSet.paramFile.serialNumbers = Localization.StringTable.StringSlot016();
						parameterSet.paramFile.loadMode = 0;
						parameterSet.paramFile.parCfgFileName = Device.McgFile;
						parameterSet.paramFile.parSetFileName = filePath;
						parameterSet.paramFile.parSetDeviceName = deviceName;
						parameterSet.paramFile.parSetDeviceId = deviceId;
						parameterSet.paramFile.parSetFileId = fileId;
						parameterSet.paramFile.parSetChksum = (int)fileChecksum;
						parameterSet.paramFile.parSetInfoText = infoText;
						result = DialogResult.OK;
					}
				}
				else
				{
					TalmeroMessageBox.Show(Localization.StringTable.StringSlot1892() + error, Localization.StringTable.StringSlot1838(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					result = DialogResult.Cancel;
				}
			}
			return result;
		}
		/// <summary>
		/// Returns true only with at least one entry. A file that reads but lists nothing returns
		/// false with the empty error ReadFile started with.
		/// </summary>
		public bool ParseSelectedFile(out string message)
		{
			// Cleared first so entries from a previously loaded file never mix in.
			paramInfos.Clear();
			if(filePath != null)
			{
				string error;
				if(ReadFile(filePath, out error))
				{
					Logger2.Info(string.Format(Localization.StringTable.StringSlot1893(), deviceName, deviceId));
					if(paramInfos.Count > 0)
					{
						message = string.Format(Localization.StringTable.StringSlot1894(), paramInfos.Count);
						Logger2.Info(message);
						return true;
					}
				}
				message = error;
				return false;
			}
			message = Localization.StringTable.StringSlot1895();
			return false;
		}
		/// <summary>
		/// Any exception while reading or parsing ends in the one generic read error, such as a
		/// non-numeric field, a missing tab column or a repeated list key.
		/// </summary>
		private bool ReadFile(string path, out string error)
		{
			error = string.Empty;
            Logger2.Info(Localization.StringTable.StringSlot1896() + path);
			try
			{
				string[] lines = File.ReadAllLines(path, Encoding.GetEncoding(Localization.StringTable.StringSlot1839()));
				// Starting in the header section makes the file's first, unbracketed line
				// sectionLine 1, and that line must match one of the two header strings.
				currentSection = Localization.StringTable.StringSlot1814();
				sectionLine = 0;
				computedChecksum = 0;
				foreach(string line in lines)
				{
					UpdateSection(line);
					switch(currentSection)
					{
						case string s when s == Localization.StringTable.StringSlot1814():
						if(sectionLine == 1)
						{
							currentLine = line;
							// The second header string marks a file whose checksum is checked
							// after the loop; any other first line aborts the read.
							switch(currentLine)
							{
								case string t when t == Localization.StringTable.StringSlot1899():
								isSigned = false;
								break;
								case string u when u == Localization.StringTable.StringSlot1900():
								isSigned = true;
								break;
								default:
								error = Localization.StringTable.StringSlot1901();
								return false;
							}
						}
						break;
						case string s when s == Localization.StringTable.StringSlot1840():
						ParseIdLine(sectionLine, line);
						break;
						case string s when s == Localization.StringTable.StringSlot1841() || s == Localization.StringTable.StringSlot1842():
						ParseListLine(sectionLine, line);
						break;
						case string s when s == Localization.StringTable.StringSlot1843():
						ParseTextLine(sectionLine, line);
						break;
						case string s when s == Localization.StringTable.StringSlot1897() || s == Localization.StringTable.StringSlot1898():
						ParseServiceLine(sectionLine, line);
						break;
						default: break;
					}
					// Reading stops at the end section, so lines after it are ignored; a file
					// without that section is read to its end.
					if(currentSection == Localization.StringTable.StringSlot1845()) break;
				}
			}
			catch
			{
				error = Localization.StringTable.StringSlot1902();
                return false;
			}
			if(isSigned)
			{
				computedChecksum = ((computedChecksum & 0xfffffff) ^ 0x55555555);
				if(fileChecksum != computedChecksum)
				{
                    error = Localization.StringTable.StringSlot1903();
                    return false;
				}
			}
			return true;
		}
		/// <summary>
		/// A line is a heading only if it both starts with '[' and ends with ']'. Empty lines count
		/// as content and advance sectionLine.
		/// </summary>
		private void UpdateSection(string line)
		{
			if(!string.IsNullOrEmpty(line) && line[0] == '[' && line[line.Length - 1] == ']')
			{
				currentSection = line;
				sectionLine = 0;
				return;
			}
			sectionLine++;
		}
		/// <summary>
		/// Lines are taken by position after the heading: name, then device id and file id in
		/// decimal, then the checksum in hex.
		/// </summary>
		private void ParseIdLine(int lineNumber, string line)
		{
			switch(lineNumber)
			{
				case 1:
				deviceName = line;
				break;
				case 2:
				deviceId = System.Convert.ToInt32(line);
				break;
				case 3:
				fileId = System.Convert.ToInt32(line);
				break;
				case 4:
				fileChecksum = System.Convert.ToUInt32(line, 16);
				break;
				default: break;
			}
		}
		private void ParseListLine(int lineNumber, string line)
		{
			if(lineNumber > 0 && !string.IsNullOrEmpty(line))
			{
				string[] parts = line.Split('\t');
				UInt32 group = Convert.ToUInt32(parts[0]);
				computedChecksum += group;
				UInt32 index = Convert.ToUInt32(parts[1]);
				computedChecksum += index;
				UInt32 digits = Convert.ToUInt32(parts[2]);
				computedChecksum += digits;
				// Add throws on a repeated key, which ReadFile turns into a read failure.
				paramInfos.Add((int)(group * 1000 + index), new ParamInfo(group, index, digits, 512));
			}
		}
		private void ParseTextLine(int lineNumber, string line)
		{
			switch(lineNumber)
			{
				case 0:
				infoText = Localization.StringTable.StringSlot016();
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
		/// Uses the same layout as list lines, but service values never enter the checksum and
		/// never replace an entry the list already gave.
		/// </summary>
		private void ParseServiceLine(int lineNumber, string line)
		{
			if(lineNumber > 0 && !string.IsNullOrEmpty(line))
			{
				string[] parts = line.Split('\t');
				UInt32 group = Convert.ToUInt32(parts[0]);
				UInt32 index = Convert.ToUInt32(parts[1]);
				UInt32 digits = Convert.ToUInt32(parts[2]);
				int key = (int)(group * 1000 + index);
				if(!paramInfos.ContainsKey(key))
				{
					paramInfos.Add(key, new ParamInfo(group, index, digits, 256));
				}
			}
		}
		/// <summary>
		/// Fills parameterSet.parameter in row-key order, with ParIdx equal to each entry's array
		/// position.
		/// </summary>
		private void BuildParameterSet(McgFileReader reader, ref GenParameterSet parameterSet)
		{
			parameterSet.paramType = ParamType.PT_PD32;
			rows.Clear();
			rows.Add(-1, new ParamRow(-1, reader.DeviceName, DType.GroupHeadline));
			foreach(KeyValuePair<int, string> group in reader.GetGroupList())
			{
				// A group whose key is already present is not added twice; parameter keys are
				// added without this check.
				if(!rows.ContainsKey(group.Key))
				{
					rows.Add(group.Key, new ParamRow(0, group.Value, DType.GroupHeadline));
				}
			}
			foreach(KeyValuePair<int, McgFileReader.McgParSet> entry in reader.GetParameterSet())
			{
				rows.Add(entry.Key, new ParamRow(entry.Key, entry.Value.name, entry.Value.dataType));
			}
			parameterSet.parameter = new Parameter[rows.Count];
			for(int i = 0; i < rows.Count; i++)
			{
				currentRow = rows.Values[i];
				parameterSet.parameter[i] = new Parameter();
				parameterSet.parameter[i].parData.ParIdx = i;
				parameterSet.parameter[i].paramType = ParamType.PT_PD32;
				if(currentRow.DataKind == DType.GroupHeadline)
				{
					parameterSet.parameter[i].parData.ParIdx = i;
					parameterSet.parameter[i].parData.ParAddr = currentRow.Address;
					parameterSet.parameter[i].parData.DataType = DType.GroupHeadline;
					parameterSet.parameter[i].parData.Name = currentRow.Name;
					parameterSet.parameter[i].parData.AccessRights = 0x5555;
				}
				else
				{
					// Data for real parameters comes from the reader, not from the row.
					McgFileReader.McgParSet par = reader.GetParameter(currentRow.Address);
					parameterSet.parameter[i].parData.ParIdx = i;
					parameterSet.parameter[i].parData.ParAddr = par.parAdr;
					parameterSet.parameter[i].parData.DataType = par.dataType;
					parameterSet.parameter[i].parData.Name = par.name;
					parameterSet.parameter[i].parData.Unit = par.unit;
					parameterSet.parameter[i].parData.DecimalDigits = par.validDigits;
					parameterSet.parameter[i].parPD16_32.digits = par.digits;
					parameterSet.parameter[i].parPD16_32.paramFlags = par.flags;
					parameterSet.parameter[i].parPD16_32.help = par.help;
					parameterSet.parameter[i].parPD16_32.parMod = par.parMod;
					parameterSet.parameter[i].parPD16_32.id = par.parId;
					// Flag 512 marks parameters kept in the list section, and these become fully
					// editable (0xffff). Otherwise flag 1024 gives 0, and anything else gets
					// 0x5555.
					parameterSet.parameter[i].parPD16_32.saveToParamFile = (par.flags & 512) != 0;
					foreach(KeyValuePair<int, string> enumEntry in par.enumList)
					{
						parameterSet.parameter[i].parPD16_32.pd16Enums.Add(new PD16EnumEntry(enumEntry.Key, enumEntry.Value));
					}
					if(parameterSet.parameter[i].parPD16_32.saveToParamFile)
					{
						parameterSet.parameter[i].parData.AccessRights = 0xffff;
					}
					else if((par.flags & 1024) != 0)
					{
						parameterSet.parameter[i].parData.AccessRights = 0;
					}
					else
					{
                        parameterSet.parameter[i].parData.AccessRights = 0x5555;
					}
					// Only editable numeric and enum parameters get input controls. The rest show
					// as labels, and other types stay undefined.
					switch(parameterSet.parameter[i].parData.DataType)
					{
						case DType.U32:
						case DType.I32:
						case DType.F32:
						if(parameterSet.parameter[i].parData.AccessRights == 0xffff)
						{
							parameterSet.parameter[i].parData.ControlElement = CElement.TextBox;
						}
						else
						{
							parameterSet.parameter[i].parData.ControlElement = CElement.Label;
						}
						break;
						case DType.Enum:
						if(parameterSet.parameter[i].parData.AccessRights == 0xffff)
						{
							parameterSet.parameter[i].parData.ControlElement = CElement.DropDownList;
						}
						else
						{
							parameterSet.parameter[i].parData.ControlElement = CElement.Label;
						}
						break;
						case DType.String:
						parameterSet.parameter[i].parData.ControlElement = CElement.Label;
						break;
						default:
						parameterSet.parameter[i].parData.ControlElement = CElement.UNDEFINED;
						break;
					}
					double value;
					string valueText;
					// Digits2Value turns the raw digits into a double, which is then cast to the
					// field for the data type; strings get a fixed text instead.
					reader.Digits2Value(par.parId, par.digits, out value, out valueText);
					switch(parameterSet.parameter[i].parData.DataType)
					{
						case DType.U32:
						parameterSet.parameter[i].parData.ValueU32 = (UInt32)value;
						break;
						case DType.I32:
						parameterSet.parameter[i].parData.ValueI32 = (int)value;
						break;
						case DType.F32:
						parameterSet.parameter[i].parData.ValueF32 = (float)value;
						break;
						case DType.Enum:
						parameterSet.parameter[i].parData.ValueEnum = (UInt32)value;
						break;
						case DType.String:
						parameterSet.parameter[i].parData.ValueString = Localization.StringTable.StringSlot653();
						break;
						default:
						parameterSet.parameter[i].parData.ControlElement = CElement.UNDEFINED;
						break;
					}
				}
			}
		}
		/// <summary>
		/// A cancelled dialog returns before anything is written. A device passed in replaces
		/// Device for this save and for later ones.
		/// </summary>
		public void SaveParameterFile(string path, bool showDialog, GenParameterSet parameterSet, McgFileReader device = null)
		{
			if(showDialog)
			{
				SaveFileDialog dialog = new SaveFileDialog { Filter = Localization.StringTable.StringSlot1622(), Title = Localization.StringTable.StringSlot1767(), InitialDirectory = Path.GetDirectoryName(path), FileName = Path.GetFileName(path) };
				if(dialog.ShowDialog() == DialogResult.OK)
				{
					Settings.ParameterPath = Path.GetDirectoryName(dialog.FileName);
					path = dialog.FileName;
				}
				else
				{
					return;
				}
			}
			if(device != null)
			{
				Device = device;
			}
			paramFileLines.Clear();
			serviceLines.Clear();
			saveChecksum = 0;
			UInt32 digits;
			// For each reader parameter, the first non-headline entry with the same id supplies
			// the digits; reader parameters without a match are skipped.
			foreach(KeyValuePair<int, McgFileReader.McgParSet> entry in Device.GetParameterSet())
			{
				for(int i = 0; i < parameterSet.parameter.Count(); i++)
				{
					if(parameterSet.parameter[i].parData.DataType != DType.GroupHeadline && parameterSet.parameter[i].parPD16_32.id == entry.Key)
					{
						if(Device.GetProperties(entry.Key, 16))
						{
							// For signed 16-bit parameters (their range within Int16, as
							// Digits2Value reads them) the digits are narrowed to Int16 and
							// sign-extended back to UInt32. For example, 0xFFFF is written as
							// 4294967295.
							if(entry.Value.minValue >= -32768 && entry.Value.maxValue <= 32767)
							{
								// As another case, 0x8000 narrows to -32768 and is written as
								// 4294934528.
								digits = (UInt32)(Int16)parameterSet.parameter[i].parPD16_32.digits;
							}
							else
							{
								digits = parameterSet.parameter[i].parPD16_32.digits;
							}
						}
						else
						{
							digits = parameterSet.parameter[i].parPD16_32.digits;
						}
						// Keys 0 and 1, the version entries OpenParameterFile requires, always go
						// into the list; other keys need flag 512.
						if(entry.Key <= 1 || Device.GetProperties(entry.Key, 512))
						{
							paramFileLines.Add(entry.Key, entry.Value.parMod.ToString() + Localization.StringTable.StringSlot1904() + entry.Value.parAdr.ToString() + Localization.StringTable.StringSlot1904() + digits.ToString());
							// Mirrors ReadFile's sum: the three values of list lines only.
							saveChecksum += (UInt32)entry.Value.parMod;
							saveChecksum += (UInt32)entry.Value.parAdr;
							saveChecksum += digits;
						}
						serviceLines.Add(entry.Key, entry.Value.parMod.ToString() + Localization.StringTable.StringSlot1904() + entry.Value.parAdr.ToString() + Localization.StringTable.StringSlot1904() + digits.ToString());
						break;
					}
				}
			}
            // Same masking and XOR as in ReadFile, so the value is computed the way a reload
            // checks it.
            saveChecksum = ((saveChecksum & 0xfffffff) ^ 0x55555555);
            WriteFile(path);
        }
        /// <summary>
        /// Builds the whole text in memory first. The first line is the header string ReadFile
        /// treats as signed, so a reload always checks the checksum. The identity lines follow in
        /// the order ParseIdLine reads them: device name, device id, first P file, checksum.
        /// </summary>
        private void WriteFile(string path)
		{
			List<string> lines = new List<string>{ Localization.StringTable.StringSlot1900(),
                Localization.StringTable.StringSlot016(), Localization.StringTable.StringSlot1840(),
                Device.DeviceName, Device.deviceID.ToString(), Device.GetPFiles()[0], saveChecksum.ToString(Localization.StringTable.StringSlot1856()) };
			lines.Add(Localization.StringTable.StringSlot016());
			lines.Add(Localization.StringTable.StringSlot1841());
			foreach(var line in paramFileLines)
			{
				lines.Add(line.Value);
			}
			lines.Add(Localization.StringTable.StringSlot016());
            lines.Add(Localization.StringTable.StringSlot1843());
            // Writes one info text line: the assembly version, then the time, user, domain and
            // machine name.
            lines.Add(Localization.StringTable.StringSlot1905() + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString() + Localization.StringTable.StringSlot326() + string.Format(Localization.StringTable.StringSlot1906(), DateTime.Now, Environment.UserName, Environment.UserDomainName, Environment.MachineName));
            lines.Add(Localization.StringTable.StringSlot016());
			lines.Add(Localization.StringTable.StringSlot016());
			lines.Add(Localization.StringTable.StringSlot1897());
			foreach(var line in serviceLines)
			{
				lines.Add(line.Value);
			}
			// Create and Close make an empty file, then each line is appended by a separate call.
			File.Create(path).Close();
			foreach(var line in lines)
			{
				File.AppendAllText(path, line + Environment.NewLine);
			}
		}
	}
}
