/*
 * Plain serializable containers for a saved parameter set: ApfxDataset holds application, user and
 * host context, the device's identity and creation time, and a list of ApfxParam address/value
 * pairs.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Windows.Forms;
using Serilog;
using Localization;


namespace CYBERA
{
    [Serializable]
    public class ApfxParam
    {
        public Int32 parAdr;
        public Int32 parValue;

        /// <summary>
        /// Lets an entry be created empty and filled field by field.
        /// </summary>
        public ApfxParam()
        {
        }
        public ApfxParam(Int32 parAdr, Int32 parValue)
        {
            this.parAdr = parAdr;
            this.parValue = parValue;
        }
    }

    [Serializable]
    public class ApfxDataset
    {
        public String appVariant = String.Empty;
        public String appVersion = String.Empty;
        public String userName = String.Empty;
        public String userLevel = String.Empty;
        public String domainName = String.Empty;
        public String hostName = String.Empty;

        public String deviceName;
        public Int32 deviceId;
        public Int32 deviceFw;
        public DateTime createDate;

        public List<ApfxParam> paramList = new List<ApfxParam>();
    }
}
