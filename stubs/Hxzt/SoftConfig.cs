// Stand-in for the tax software's settings that Hxzt's HX and BW read alike: identity and passwords from
// the device, the rest from "Key=Value" lines in <folder>/config.ini (CzyList as a comma-separated
// list); a key not written there reads as "".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace Hxzt
{
    public abstract class SoftConfig
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string Directory { get; private set; }

        /// <summary>
        /// A null or empty folder means the tax software's own folder (HXZT_FOLDER).
        /// </summary>
        protected SoftConfig(string folder)
        {
            Directory = string.IsNullOrEmpty(folder) ? Device.Current.Folder : folder;
            var file = string.IsNullOrEmpty(Directory) ? null : Path.Combine(Directory, "config.ini");
            if (file == null || !File.Exists(file)) return;
            foreach (var line in File.ReadAllLines(file))
            {
                var i = line.IndexOf('=');
                if (i > 0) values[line.Substring(0, i).Trim()] = line.Substring(i + 1).Trim();
            }
        }

        internal string this[string key]
        {
            get
            {
                string value;
                return values.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        internal List<string> List(string key)
        {
            return this[key].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }

        public string MachineNumber { get { return Device.Current.Skpbh; } }
        public string Skpbh { get { return Device.Current.Skpbh; } }
        public string CertPassword { get { return Device.Current.CertPassword; } }
        public string Skpkl { get { return Device.Current.Skpkl; } }
        public string Default_Directory { get { return Device.Current.Folder; } }
        public string OrgCode { get { return this["OrgCode"]; } }
        public string Flbmbbh { get { return this["Flbmbbh"]; } }
        public string PTPrinterName { get { return this["PTPrinterName"]; } }
        public string ZPPrinterName { get { return this["ZPPrinterName"]; } }
        public string JSPrinterName { get { return this["JSPrinterName"]; } }
        public string PTQDPrinterName { get { return this["PTQDPrinterName"]; } }
        public string ZPQDPrinterName { get { return this["ZPQDPrinterName"]; } }
        public string JDCPrinterName { get { return this["JDCPrinterName"]; } }
        public string ZPTopMargin { get { return this["ZPTopMargin"]; } }
        public string ZPLeftMargin { get { return this["ZPLeftMargin"]; } }
        public string PTTopMargin { get { return this["PTTopMargin"]; } }
        public string PTLeftMargin { get { return this["PTLeftMargin"]; } }
        public string PTQDTopMargin { get { return this["PTQDTopMargin"]; } }
        public string PTQDLeftMargin { get { return this["PTQDLeftMargin"]; } }
        public string ZPQDTopMargin { get { return this["ZPQDTopMargin"]; } }
        public string ZPQDLeftMargin { get { return this["ZPQDLeftMargin"]; } }
        public string JDCTopMargin { get { return this["JDCTopMargin"]; } }
        public string JDCLeftMargin { get { return this["JDCLeftMargin"]; } }
        public List<string> CzyList { get { return List("CzyList"); } }
    }
}
