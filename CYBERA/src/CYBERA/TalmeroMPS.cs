/*
 * Reads and writes parameter-set files as XML serialized through a DES CryptoStream, with the key
 * from one string table entry and the IV from _encKey. Save and Write build an XmlParamData record
 * from environment metadata, device, serial numbers, load mode, parameter entries and enum
 * strings, then write it encrypted. When the developer setting contains a marker entry, they also
 * write a plain XML copy beside the file. Read decrypts a file chosen in a dialog or passed in and
 * copies its contents into a GenParameterSet. Write stores its arguments in fields that
 * BuildParamFile reads, so that order is required.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml.Serialization;
using Localization;

namespace CYBERA
{
	//
	// Summary:
	//     Class for reading and writing monolith parameter sets (MPS)
	//
	public class TalmeroMPS
	{
		//
		// Summary:
		//     Constant for a fixed param set, all paramters are loaded
		public const uint PAR_SET_FIXED = 0u;

		//
		// Summary:
		//     Constant for a selectable param set, user is able to select the parameters to
		//     be loaded
		public const uint PAR_SET_SELECTABLE = 1u;

		private IFormatProvider iFormatProviderEN = new CultureInfo(StringTable.StringSlot594());

		/// <summary>
		/// Passed as the DES initialization vector, not the key, in both directions; DES requires
		/// it to encode to exactly 8 bytes, or creating the transform throws.
		/// </summary>
		private readonly string _encKey;

		private string _deviceName;

		private string _deviceFw;

		private string _serialNoData;

		private uint _loadMode;

		/// <summary>
		/// Bounds the loop in BuildParamFile, so it must not exceed the length of _parArray.
		/// </summary>
		private int _parCnt;

		private Parameter[] _parArray;

		private List<string> _EStrings = new List<string>();

		/// <summary>
		/// Replaced by Read before each load and filled in place by Write, so a Write after a Read
		/// inherits any fields BuildParamFile does not set.
		/// </summary>
		private XmlParamData paramFile = new XmlParamData();

		//
		// Summary:
		//     public constructor
		public TalmeroMPS()
		{
			_encKey = StringTable.StringSlot1167();
		}

		/// <summary>
		/// Environment metadata is taken fresh, while device, serials, validity and load mode come
		/// from ps and firmware comes from a fixed string table entry. The parSet entries are the
		/// same ParSet objects ps holds, not copies. Cancelling the save-as dialog or hitting an
		/// existing read-only file returns without writing. A write failure is shown to the user,
		/// since WriteEncrypted logs and rethrows.
		/// </summary>
		public void Save(string mpsName, bool saveAs, GenParameterSet ps)
		{
			XmlParamData xmlParamData = new XmlParamData();
			xmlParamData.MEDIversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			xmlParamData.appVariant = Customize.ApplShortName;
			xmlParamData.createDate = DateTime.Now;
			xmlParamData.userName = Environment.UserName;
			xmlParamData.userLevel = Form_ApplicationSetting.UserLevelName();
			xmlParamData.domainName = Environment.UserDomainName;
			xmlParamData.hostName = Environment.MachineName;
			xmlParamData.device = ps.paramFile.device;
			xmlParamData.deviceFw = StringTable.StringSlot1766();
			xmlParamData.serialNumberLimitMin = 0u;
			xmlParamData.serialNumberLimitMax = 0u;
			xmlParamData.serialNumbers = ps.paramFile.serialNumbers;
			xmlParamData.validUntil = ps.paramFile.validUntil;
			xmlParamData.loadMode = ps.paramFile.loadMode;
			if (saveAs)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.Filter = StringTable.StringSlot1424();
				saveFileDialog.Title = StringTable.StringSlot1767();
				saveFileDialog.InitialDirectory = Path.GetDirectoryName(mpsName);
				saveFileDialog.FileName = Path.GetFileName(mpsName);
				if (saveFileDialog.ShowDialog() == DialogResult.OK)
				{
					Settings.ParameterPath = Path.GetDirectoryName(saveFileDialog.FileName);
					mpsName = saveFileDialog.FileName;
				}
				else
				{
					return;
				}
			}
			FileInfo fileInfo = new FileInfo(mpsName);
			if (fileInfo.Exists && fileInfo.IsReadOnly)
			{
				TalmeroMessageBox.Show(StringTable.StringSlot1718() + mpsName + StringTable.StringSlot1768(), StringTable.StringSlot1769(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			xmlParamData.parSet = new ParSet[ps.parameter.Length];
			for (int i = 0; i < ps.parameter.Length; i++)
			{
				xmlParamData.parSet[i] = ps.parameter[i].parData;
			}
			xmlParamData.EnumStrings = ps.enumStrings;
			try
			{
				WriteEncrypted<XmlParamData>(mpsName, xmlParamData, _encKey);
			}
			catch (Exception ex)
			{
				TalmeroMessageBox.Show(StringTable.StringSlot1773() + ex.Message, StringTable.StringSlot1769(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot1770()))
			{
				// The unencrypted copy uses the name without its extension plus a suffix, whereas
				// Write appends the suffix to the full file name.
				string path = Path.Combine(Path.GetDirectoryName(mpsName), Path.GetFileNameWithoutExtension(mpsName) + StringTable.StringSlot1771());
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlParamData));
				StreamWriter streamWriter = new StreamWriter(path);
				xmlSerializer.Serialize(streamWriter, xmlParamData);
				streamWriter.Close();
			}
		}

		//
		// Summary:
		//     loads a MEDIMIND param file (.mps)
		//
		// Parameters:
		//   parFile:
		//     path and name of the mps file
		//
		//   ps:
		//     parameter set
		//
		//   file:
		//     optional mps file name for automating
		//
		// Returns:
		//     Opertation result for param file loading
		public DialogResult Read(ref string parFile, ref GenParameterSet ps, string file = null)
		{
			// Returns None when the dialog is cancelled, Cancel when decryption or parsing fails
			// (ReadEncrypted yields null) and OK after copying. parFile is reset on entry, so on
			// cancel the caller gets the reset value. Parameters are cloned, so later edits to ps
			// leave paramFile untouched. Serial limits are forced to zero whatever the file holds.
			DialogResult result = DialogResult.None;
			parFile = StringTable.StringSlot016();
			paramFile = new XmlParamData();
			if (file == null)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.Filter = StringTable.StringSlot1424();
				openFileDialog.Title = StringTable.StringSlot1425();
				openFileDialog.InitialDirectory = Settings.ParameterPath;
				DialogResult dialogResult = openFileDialog.ShowDialog();
				if (dialogResult == DialogResult.OK)
				{
					file = openFileDialog.FileName;
				}
			}
			if (file != null)
			{
				Settings.ParameterPath = Path.GetDirectoryName(file);
				parFile = file;
				paramFile = ReadEncrypted<XmlParamData>(parFile, _encKey);
				if (paramFile == null)
				{
					TalmeroMessageBox.Show(StringTable.StringSlot1765(), StringTable.StringSlot1425(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return DialogResult.Cancel;
				}
				ps.paramType = ParamType.PT_TALMERO;
				ps.enumStrings = paramFile.EnumStrings;
				ps.parameter = new Parameter[paramFile.parSet.Length];
				for (int i = 0; i < ps.parameter.Length; i++)
				{
					ps.parameter[i] = new Parameter();
					ps.parameter[i].parData = (ParSet)paramFile.parSet[i].Clone();
					ps.parameter[i].paramType = ParamType.PT_TALMERO;
				}
				// Updates the existing ps.paramFile object field by field, so ps must already
				// carry one.
				ps.paramFile.paramType = ParamType.PT_TALMERO;
				ps.paramFile.MEDIversion = paramFile.MEDIversion;
				ps.paramFile.appVariant = paramFile.appVariant;
				ps.paramFile.createDate = paramFile.createDate;
				ps.paramFile.userName = paramFile.userName;
				ps.paramFile.userLevel = paramFile.userLevel;
				ps.paramFile.domainName = paramFile.domainName;
				ps.paramFile.hostName = paramFile.hostName;
				ps.paramFile.device = paramFile.device;
				ps.paramFile.deviceFw = paramFile.deviceFw;
				ps.paramFile.serialNumberLimitMin = 0u;
				ps.paramFile.serialNumberLimitMax = 0u;
				ps.paramFile.serialNumbers = paramFile.serialNumbers;
				ps.paramFile.validUntil = paramFile.validUntil;
				ps.paramFile.loadMode = paramFile.loadMode;
				result = DialogResult.OK;
			}
			return result;
		}

		/// <summary>
		/// Takes the target path directly, without a dialog; the deviceFw argument shadows the
		/// field, hence the this qualifier.
		/// </summary>
		public void Write(string deviceName, string sn, uint mode, List<string> EStrings, Parameter[] ParamArray, int ParamCount, string fileName, string _deviceFw)
		{
			string dbgFile = StringTable.StringSlot016();
			_deviceName = deviceName;
			this._deviceFw = _deviceFw;
			_serialNoData = sn;
			_parCnt = ParamCount;
			_parArray = ParamArray;
			_loadMode = mode;
			_EStrings = EStrings;
			BuildParamFile();
			try
			{
				WriteEncrypted<XmlParamData>(fileName, paramFile, _encKey);
			}
			catch (Exception ex)
			{
				TalmeroMessageBox.Show(StringTable.StringSlot1773() + ex.Message, StringTable.StringSlot1530(), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
				return;
			}
			if (Settings.CYBERA_DEV_String.Contains(StringTable.StringSlot1770()))
			{
				dbgFile = fileName + StringTable.StringSlot1771();
				XmlSerializer xmlSerializer = new XmlSerializer(typeof(XmlParamData));
				StreamWriter streamWriter = new StreamWriter(dbgFile);
				xmlSerializer.Serialize(streamWriter, paramFile);
				streamWriter.Close();
			}
			// Reached only after the encrypted write succeeded, since a failure returns above.
			TalmeroMessageBox.Show(StringTable.StringSlot1555() + fileName, StringTable.StringSlot1530(), MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
		}

		/// <summary>
		/// Creates a fresh ParSet for each parameter only to log its address, import flag and name.
		/// It then stores the caller's own parData object and sets its ParIdx to the loop index,
		/// renumbering the caller's parameters in place. validUntil is not set here, so it keeps
		/// whatever paramFile already held.
		/// </summary>
		private void BuildParamFile()
		{
			paramFile.MEDIversion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
			paramFile.appVariant = Customize.ApplShortName;
			paramFile.createDate = DateTime.Now;
			paramFile.userName = Environment.UserName;
			paramFile.userLevel = Form_ApplicationSetting.UserLevelName();
			paramFile.domainName = Environment.UserDomainName;
			paramFile.hostName = Environment.MachineName;
			paramFile.device = _deviceName;
			paramFile.deviceFw = _deviceFw;
			paramFile.serialNumberLimitMin = 0u;
			paramFile.serialNumberLimitMax = 0u;
			paramFile.serialNumbers = _serialNoData;
			paramFile.loadMode = _loadMode;
			paramFile.parSet = new ParSet[_parCnt];
			// A ushort counter, so a count above 65535 would wrap and the loop would never end.
			for (ushort num = 0; num < _parCnt; num = (ushort)(num + 1))
			{
				ParSet parSet = new ParSet();
				parSet.ParIdx = num;
				parSet.ParAddr = _parArray[num].parData.ParAddr;
				parSet.DataType = _parArray[num].parData.DataType;
				parSet.ControlElement = _parArray[num].parData.ControlElement;
				parSet.ValueU32 = _parArray[num].parData.ValueU32;
				parSet.ValueI32 = _parArray[num].parData.ValueI32;
				parSet.ValueF32 = _parArray[num].parData.ValueF32;
				parSet.ValueBool = _parArray[num].parData.ValueBool;
				parSet.ValueEnum = _parArray[num].parData.ValueEnum;
				parSet.ValueString = _parArray[num].parData.ValueString;
				parSet.MinValueU32 = _parArray[num].parData.MinValueU32;
				parSet.MinValueI32 = _parArray[num].parData.MinValueI32;
				parSet.MinValueF32 = _parArray[num].parData.MinValueF32;
				parSet.MaxValueU32 = _parArray[num].parData.MaxValueU32;
				parSet.MaxValueI32 = _parArray[num].parData.MaxValueI32;
				parSet.MaxValueF32 = _parArray[num].parData.MaxValueF32;
				parSet.Name = _parArray[num].parData.Name;
				parSet.Unit = _parArray[num].parData.Unit;
				parSet.EnumValues = _parArray[num].parData.EnumValues;
				parSet.AccessRights = _parArray[num].parData.AccessRights;
				parSet.DecimalDigits = _parArray[num].parData.DecimalDigits;
				parSet.DefaultImport = _parArray[num].parData.DefaultImport;
				parSet.SaveToNVM = _parArray[num].parData.SaveToNVM;
				App.Logger2.Debug(new StringBuilder().AppendFormat(StringTable.StringSlot1772(), parSet.ParAddr, parSet.DefaultImport ? StringTable.StringSlot336() : StringTable.StringSlot174(), parSet.Name).ToString());
				paramFile.parSet[num] = _parArray[num].parData;
				paramFile.parSet[num].ParIdx = num;
			}
			paramFile.EnumStrings = _EStrings;
		}

		/// <summary>
		/// FileMode.Create truncates an existing file. The nested usings dispose the CryptoStream
		/// first, which writes the final padded block before the file closes. The strings are
		/// encoded as UTF-8 here but as ASCII in ReadEncrypted, so the two agree only while they
		/// are pure ASCII. Errors are logged and rethrown.
		/// </summary>
		private static void WriteEncrypted<T>(string file, T data, string enc_key)
		{
			try
			{
				ICryptoTransform transform = new DESCryptoServiceProvider().CreateEncryptor(Encoding.UTF8.GetBytes(StringTable.StringSlot1181()), Encoding.UTF8.GetBytes(enc_key));
				using (FileStream stream = File.Open(file, FileMode.Create))
				{
					using (CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Write))
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
						xmlSerializer.Serialize(stream2, data);
					}
				}
			}
			catch (Exception ex)
			{
				App.Logger2.Error(StringTable.StringSlot1773() + ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Any failure, such as a missing file, wrong key, bad padding or an XML mismatch, is
		/// logged, and default(T) is returned, which is null for XmlParamData; Read relies on that
		/// null to detect failure.
		/// </summary>
		private static T ReadEncrypted<T>(string file, string enc_key)
		{
			try
			{
				ICryptoTransform transform = new DESCryptoServiceProvider().CreateDecryptor(Encoding.ASCII.GetBytes(StringTable.StringSlot1181()), Encoding.ASCII.GetBytes(enc_key));
				using (FileStream stream = File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
				{
					using (CryptoStream stream2 = new CryptoStream(stream, transform, CryptoStreamMode.Read))
					{
						XmlSerializer xmlSerializer = new XmlSerializer(typeof(T));
						return (T)xmlSerializer.Deserialize(stream2);
					}
				}
			}
			catch (Exception ex)
			{
				App.Logger2.Error(StringTable.StringSlot1427() + ex.Message);
			}
			return default(T);
		}
	}
}
