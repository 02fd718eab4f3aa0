// Stand-in for YYTK.YYTaxKey: the tax UKey, over the stand-in device (stubs/Device); an invoice the
// key issued or voided but could not write to the software's database raises DataBaseException
// carrying it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;

namespace YYTK
{
    public class YYTaxKey
    {
        private readonly Device device;

        private YYTaxKey()
        {
            device = Device.Current;
            device.CheckPresent();
        }

        /// <summary>
        /// Opens the key present; the printer and server settings are not used by the stand-in.
        /// </summary>
        public static YYTaxKey CreateInstance(Dictionary<string, object> settings)
        {
            return new YYTaxKey();
        }

        /// <summary>
        /// The taxpayer number, read with the key's password; "" when the password is wrong.
        /// </summary>
        public static string GetNsrsbh(string skpkl)
        {
            var device = Device.Current;
            return device.IsPresent && skpkl == device.Skpkl ? device.Nsrsbh : string.Empty;
        }

        public static CheckPasswordResult CheckSkpkl(string skpkl, out string msg)
        {
            return Check(skpkl, Device.Current.Skpkl, "税控盘口令错误", out msg);
        }

        public static CheckPasswordResult CheckCertPassword(string certPassword, out string msg)
        {
            return Check(certPassword, Device.Current.CertPassword, "证书口令错误", out msg);
        }

        private static CheckPasswordResult Check(string given, string expected, string error, out string msg)
        {
            if (!Device.Current.IsPresent)
            {
                msg = "没有检测到税控设备";
                return CheckPasswordResult.NetIOError;
            }
            if (given != expected)
            {
                msg = error;
                return CheckPasswordResult.PasswordError;
            }
            msg = string.Empty;
            return CheckPasswordResult.Success;
        }

        public static string GetSeed(string password)
        {
            if (password != Device.Current.Skpkl) throw new Exception("税控盘口令错误");
            return Device.Current.GetSeed();
        }

        public static bool Init(string data, string password)
        {
            return password == Device.Current.Skpkl && Device.Current.Init(data);
        }

        public static Swjg GetSwjgInfo(string capwd)
        {
            var device = Device.Current;
            if (capwd != device.CertPassword) throw new Exception("证书口令错误");
            return new Swjg { DM = device.SwjgDm };
        }

        #region 开票
        private static readonly Dictionary<string, int> Kinds = new Dictionary<string, int>
        {
            { "004", 0 }, { "007", 2 }, { "005", 12 }, { "025", 41 }, { "026", 51 }, { "028", 52 }
        };

        private Fpxx Invoice(string fplxdm, string xml)
        {
            var inv = device.Issue(fplxdm, xml);
            var fp = ToFpxx(inv);
            if (!device.Save(inv))
            {
                throw new DataBaseException("发票已开具，写入数据库失败") { Fp = fp };
            }
            return fp;
        }

        public Fpxx InvoiceDZ(string xml) { return Invoice("026", xml); }
        public Fpxx InvoiceDZZY(string xml) { return Invoice("028", xml); }
        public Fpxx InvoicePT(string xml) { return Invoice("007", xml); }
        public Fpxx InvoiceZY(string xml) { return Invoice("004", xml); }
        public Fpxx InvoiceJS(string xml) { return Invoice("025", xml); }

        private Fpxx ToFpxx(Invoice inv)
        {
            return new Fpxx
            {
                fplx = (FPLX)Kinds[inv.Fplxdm],
                fpdm = inv.Fpdm,
                fphm = inv.Fphm,
                Skpbh = device.Skpbh,
                xfsh = device.Nsrsbh,
                KPRQ = inv.Kprq.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
                je = inv.Hjje,
                se = inv.Hjse
            };
        }
        #endregion

        #region 打印
        public void PrintPTFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintZYFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintJDCFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintCPY_JSFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintCPY_ZYFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintJSFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintCPY_PTFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintPTQD(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintZYQD(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        #endregion

        #region 作废
        private bool Waste(string fpdm, string fphm, string fplxdm)
        {
            var inv = device.Waste(fpdm, fphm, fplxdm);
            if (!device.Save(inv))
            {
                throw new DataBaseException("发票已作废，写入数据库失败") { Fp = ToFpxx(inv) };
            }
            return true;
        }

        public bool WastePT(string fpdm, string fphm) { return Waste(fpdm, fphm, "007"); }
        public bool WasteZY(string fpdm, string fphm) { return Waste(fpdm, fphm, "004"); }
        public bool WasteJDC(string fpdm, string fphm) { return Waste(fpdm, fphm, "005"); }
        public bool WasteJS(string fpdm, string fphm) { return Waste(fpdm, fphm, "025"); }
        public bool WastePT(string fpdm, string fphm, string zfr) { return Waste(fpdm, fphm, "007"); }
        public bool WasteZY(string fpdm, string fphm, string zfr) { return Waste(fpdm, fphm, "004"); }
        public bool WasteJDC(string fpdm, string fphm, string zfr) { return Waste(fpdm, fphm, "005"); }
        public bool WasteJS(string fpdm, string fphm, string zfr) { return Waste(fpdm, fphm, "025"); }
        #endregion

        #region 上传
        public void StartUpload() { device.StartUpload(); }
        public void StopUpload() { device.StopUpload(); }
        public string UploadXXB(string xml) { return device.UploadXxb(xml); }
        public string DownloadXXB(string beginDate, string endDate, string xxbbh) { return device.DownloadXxb(xxbbh); }
        public void CancelXXB(string xxbbh) { device.CancelXxb(xxbbh); }
        #endregion

        #region 查询
        public Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx)
        {
            var inv = device.Find(fpdm, fphm);
            return inv == null ? null : ToFpxx(inv);
        }

        public DateTime GetDeviceTime() { return DateTime.Now; }

        public int GetOffLineTime(string fplxdm) { return device.OfflineHours(fplxdm); }

        public int GetOfflineFpNum() { return device.Offline(null).Count; }

        public InvSimpleDetail GetFirstOffLineInv(string fplxdm)
        {
            var first = device.Offline(fplxdm).FirstOrDefault();
            if (first == null) return new InvSimpleDetail { Index = string.Empty, TypeCode = string.Empty };
            return new InvSimpleDetail { Index = device.Invoices.IndexOf(first).ToString("X6"), OffTime = first.Kprq, TypeCode = first.Fpdm, InvNo = uint.Parse(first.Fphm) };
        }

        public OfflineInvAmount GetOfflineInvAmout(string fplxdm)
        {
            var offline = device.Offline(fplxdm);
            return new OfflineInvAmount { InvAmount = Device.Sum(offline, x => x.Hjje), InvTotalAmount = Device.Sum(offline, x => x.Jshj) };
        }

        public IEnumerable<InvVolumeApp> GetFpStock()
        {
            return device.Volumes.Select(v => new InvVolumeApp
            {
                fplxdm = v.Fplxdm,
                fpdm = v.Fpdm,
                qshm = v.Qshm.ToString(),
                zzhm = (v.Qshm + v.Fpfs - 1).ToString(),
                fpfs = v.Fpfs.ToString(),
                syfs = v.Syfs.ToString(),
                lgrq = v.Lgrq.ToString("yyyyMMdd"),
                dzkpxe = v.Xe.ToString()
            }).ToList();
        }

        private InvCodeNum GetCurFpInfo(string fplxdm)
        {
            var v = device.NextVolume(fplxdm);
            if (v == null) return new InvCodeNum { InvNum = string.Empty, InvTypeCode = string.Empty };
            return new InvCodeNum { InvTypeCode = v.Fpdm, InvNum = (v.Qshm + v.Used).ToString() };
        }

        public InvCodeNum GetCurFpInfoDZ() { return GetCurFpInfo("026"); }
        public InvCodeNum GetCurFpInfoPT() { return GetCurFpInfo("007"); }
        public InvCodeNum GetCurFpInfoZY() { return GetCurFpInfo("004"); }
        public InvCodeNum GetCurFpInfoJDC() { return GetCurFpInfo("005"); }
        public InvCodeNum GetCurFpInfoDZZY() { return GetCurFpInfo("028"); }
        public InvCodeNum GetCurFpInfoJS() { return GetCurFpInfo("025"); }
        #endregion
    }
}
