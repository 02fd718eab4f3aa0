// Stand-in for the tax software's settings files that Hxzt reads: "Key=Value" lines in
// <folder>/config.ini (CzyList as a comma-separated list); a key not written there reads as "".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace Hxzt
{
    internal class SoftConfig
    {
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public string Directory { get; private set; }

        /// <summary>
        /// A null or empty folder means the tax software's own folder (HXZT_FOLDER).
        /// </summary>
        public SoftConfig(string folder)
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

        public string this[string key]
        {
            get
            {
                string value;
                return values.TryGetValue(key, out value) ? value : string.Empty;
            }
        }

        public List<string> List(string key)
        {
            return this[key].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
        }
    }
}
