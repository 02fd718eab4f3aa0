// Stand-in for the tax device itself, shared by the device-library stand-ins (Hxzt, YYTC, YYTCSvr,
// YYTK, EVNOLIOSvr; each compiles this file in). Which device is present, its identity, passwords
// and invoice stock are settings (the HXZT_* environment variables); what is issued, voided,
// uploaded and printed is kept in memory while the same device stays plugged in, and each issued or
// voided invoice is written to the tax software's database file HXZT_FOLDER/fpxx.txt.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace StandIn
{
    internal class Volume
    {
        public string Fplxdm;
        public string Fpdm;
        public int Qshm;
        public int Fpfs;
        public int Used;
        public double Xe;
        public DateTime Lgrq;
        public int Syfs { get { return Fpfs - Used; } }
    }

    internal class Invoice
    {
        public string Fplxdm;
        public string Fpdm;
        public string Fphm;
        public DateTime Kprq;
        public string Hjje;
        public string Hjse;
        public string Jshj;
        public bool Wasted;
        public bool Uploaded;
        public bool Printed;
    }

    internal class Device
    {
        /// <summary>
        /// HXZT_DEVICE: hx, bw, ukey, hxkey or bwkey (anything else: no device);
        /// HXZT_NSRSBH, HXZT_SKPBH: taxpayer and device number; HXZT_SKPKL, HXZT_CERTPWD: the
        /// device and certificate passwords; HXZT_SWJG: "code,name" of the tax office;
        /// HXZT_FOLDER: the tax software's folder; HXZT_STOCK: "fplxdm,fpdm,qshm,fpfs[,xe];..." the
        /// volumes bought (fplxdm 004, 007, 026, 028, 025, 005, 006; xe the limit of one invoice).
        /// </summary>
        static readonly string[] Names = { "HXZT_DEVICE", "HXZT_NSRSBH", "HXZT_SKPBH", "HXZT_SKPKL", "HXZT_CERTPWD", "HXZT_SWJG", "HXZT_FOLDER", "HXZT_STOCK" };
        static readonly object sync = new object();
        static Device current;
        static string currentKey;

        public readonly string Kind, Nsrsbh, Skpbh, Skpkl, CertPassword, SwjgDm, SwjgMc, Folder;
        public readonly List<Volume> Volumes = new List<Volume>();
        public readonly List<Invoice> Invoices = new List<Invoice>();
        public readonly Dictionary<string, string> Xxbs = new Dictionary<string, string>();
        public bool Uploading;
        public string Seed;

        /// <summary>
        /// The device now present; a change of any setting is another device.
        /// </summary>
        public static Device Current
        {
            get
            {
                lock (sync)
                {
                    var values = Names.Select(n => Environment.GetEnvironmentVariable(n) ?? string.Empty).ToArray();
                    var key = string.Join("\n", values);
                    if (current == null || key != currentKey)
                    {
                        current = new Device(values);
                        currentKey = key;
                    }
                    return current;
                }
            }
        }

        Device(string[] v)
        {
            Kind = v[0].Trim().ToUpperInvariant();
            Nsrsbh = v[1];
            Skpbh = v[2];
            Skpkl = v[3];
            CertPassword = v[4];
            var swjg = v[5].Split(',');
            SwjgDm = swjg[0];
            SwjgMc = swjg.Length > 1 ? swjg[1] : string.Empty;
            Folder = v[6];
            foreach (var part in v[7].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var f = part.Split(',');
                Volumes.Add(new Volume { Fplxdm = f[0].Trim(), Fpdm = f[1].Trim(), Qshm = int.Parse(f[2]), Fpfs = int.Parse(f[3]), Xe = f.Length > 4 ? double.Parse(f[4], CultureInfo.InvariantCulture) : 0, Lgrq = DateTime.Today });
            }
        }

        public bool IsPresent
        {
            get { return Kind == "HX" || Kind == "BW" || Kind == "UKEY" || Kind == "HXKEY" || Kind == "BWKEY"; }
        }

        public void CheckPresent()
        {
            if (!IsPresent) throw new Exception("没有检测到税控设备");
        }

        /// <summary>
        /// The volume the next invoice of this kind comes from, or null when none is left.
        /// </summary>
        public Volume NextVolume(string fplxdm)
        {
            return Volumes.FirstOrDefault(x => x.Fplxdm == fplxdm && x.Syfs > 0);
        }

        /// <summary>
        /// Takes the next number of this kind; the totals are read from the hjje, hjse and jshj
        /// elements of the invoice xml when it has them.
        /// </summary>
        public Invoice Issue(string fplxdm, string xml)
        {
            lock (sync)
            {
                CheckPresent();
                var v = NextVolume(fplxdm);
                if (v == null) throw new Exception("发票库存不足：" + fplxdm);
                var inv = new Invoice { Fplxdm = fplxdm, Fpdm = v.Fpdm, Fphm = (v.Qshm + v.Used).ToString("D8"), Kprq = DateTime.Now, Uploaded = Uploading, Hjje = Element(xml, "hjje"), Hjse = Element(xml, "hjse"), Jshj = Element(xml, "jshj") };
                v.Used++;
                Invoices.Add(inv);
                return inv;
            }
        }

        static string Element(string xml, string name)
        {
            var m = Regex.Match(xml ?? string.Empty, "<" + name + ">([^<]*)</" + name + ">", RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value.Trim() : string.Empty;
        }

        /// <summary>
        /// Sum of one total over the given invoices.
        /// </summary>
        public static double Sum(IEnumerable<Invoice> invoices, Func<Invoice, string> total)
        {
            return invoices.Sum(x => string.IsNullOrEmpty(total(x)) ? 0 : double.Parse(total(x), CultureInfo.InvariantCulture));
        }

        public Invoice Find(string fpdm, string fphm)
        {
            lock (sync)
            {
                return Invoices.FirstOrDefault(x => x.Fpdm == fpdm && x.Fphm == fphm);
            }
        }

        public Invoice Get(string fpdm, string fphm)
        {
            var inv = Find(fpdm, fphm);
            if (inv == null) throw new Exception(string.Format("发票不存在：{0},{1}", fpdm, fphm));
            return inv;
        }

        /// <summary>
        /// Voids an issued invoice of this kind.
        /// </summary>
        public Invoice Waste(string fpdm, string fphm, string fplxdm)
        {
            lock (sync)
            {
                var inv = Get(fpdm, fphm);
                if (inv.Fplxdm != fplxdm) throw new Exception(string.Format("发票种类不符：{0},{1}", fpdm, fphm));
                if (inv.Wasted) throw new Exception(string.Format("发票已作废：{0},{1}", fpdm, fphm));
                inv.Wasted = true;
                inv.Uploaded = Uploading;
                return inv;
            }
        }

        public void Print(string fpdm, string fphm)
        {
            Get(fpdm, fphm).Printed = true;
        }

        /// <summary>
        /// Writes the invoice to the tax software's database; false when that folder is missing.
        /// </summary>
        public bool Save(Invoice inv)
        {
            if (string.IsNullOrEmpty(Folder) || !Directory.Exists(Folder)) return false;
            File.AppendAllText(Path.Combine(Folder, "fpxx.txt"), string.Join(",", inv.Fplxdm, inv.Fpdm, inv.Fphm, inv.Kprq.ToString("yyyy-MM-dd HH:mm:ss"), inv.Wasted ? "1" : "0") + Environment.NewLine);
            return true;
        }

        public void StartUpload()
        {
            lock (sync)
            {
                Uploading = true;
                foreach (var inv in Invoices) inv.Uploaded = true;
            }
        }

        public void StopUpload()
        {
            Uploading = false;
        }

        /// <summary>
        /// Invoices of this kind issued or voided while not uploading (all kinds when fplxdm is null).
        /// </summary>
        public List<Invoice> Offline(string fplxdm)
        {
            lock (sync)
            {
                return Invoices.Where(x => !x.Uploaded && (fplxdm == null || x.Fplxdm == fplxdm)).ToList();
            }
        }

        /// <summary>
        /// Whole hours since the first offline invoice of this kind; 0 when none.
        /// </summary>
        public int OfflineHours(string fplxdm)
        {
            var first = Offline(fplxdm).FirstOrDefault();
            return first == null ? 0 : (int)(DateTime.Now - first.Kprq).TotalHours;
        }

        public string UploadXxb(string xml)
        {
            lock (sync)
            {
                var xxbbh = Skpbh + (Xxbs.Count + 1).ToString("D8");
                Xxbs[xxbbh] = xml;
                return xxbbh;
            }
        }

        public string DownloadXxb(string xxbbh)
        {
            lock (sync)
            {
                if (!string.IsNullOrEmpty(xxbbh))
                {
                    string xml;
                    return Xxbs.TryGetValue(xxbbh, out xml) ? xml : string.Empty;
                }
                return string.Join(Environment.NewLine, Xxbs.Values);
            }
        }

        public void CancelXxb(string xxbbh)
        {
            lock (sync)
            {
                if (!Xxbs.Remove(xxbbh)) throw new Exception("红字信息表不存在：" + xxbbh);
            }
        }

        public string GetSeed()
        {
            CheckPresent();
            Seed = Guid.NewGuid().ToString("N");
            return Seed;
        }

        /// <summary>
        /// Initialising succeeds with the seed the device gave last.
        /// </summary>
        public bool Init(string data)
        {
            return Seed != null && data == Seed;
        }
    }
}
