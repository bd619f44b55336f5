/*
 * Plain data holders for a parameter report. PdfData carries the document-level strings and an
 * ordered list of PdfParamContentEntry rows, and each row holds one parameter's display values as
 * text.
 */
using System.Collections.Generic;

namespace CYBERA
{
    public class PdfParamContentEntry
    {
        public DType dType;
		public string adr = Localization.StringTable.StringSlot016();
		public string name = Localization.StringTable.StringSlot016();
		public string dataType = Localization.StringTable.StringSlot016();
		public string rdwr = Localization.StringTable.StringSlot016();
		public string min = Localization.StringTable.StringSlot016();
		public string max = Localization.StringTable.StringSlot016();
		public string defaultValue = Localization.StringTable.StringSlot016();
		public string value = Localization.StringTable.StringSlot016();
		public string unit = Localization.StringTable.StringSlot016();
		/// <summary>
		/// Starts empty and holds the entry's enumeration texts.
		/// </summary>
		public List<string> enumStr = new List<string>();
    }
    public class PdfData
    {
        public string fileName;
		public string device;
		public string fwVersion;
		public string fwNumber;
		public string userLevel;
		public string dateStamp;
		/// <summary>
		/// Starts as the empty string rather than null.
		/// </summary>
		public string logoFile = string.Empty;
		public List<PdfParamContentEntry> paramList = new List<PdfParamContentEntry>();
    }
}
