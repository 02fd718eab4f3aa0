// Stand-in for YYTC.YYTaxCard: the HX tax card, over the stand-in device (stubs/Device); an invoice
// the device issued or voided but could not write to the software's database raises
// DataBaseException carrying it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using StandIn;

namespace YYTC
{
    public class YYTaxCard
    {
        private readonly Device device;

        private YYTaxCard()
        {
            device = Device.Current;
            device.CheckPresent();
        }

        /// <summary>
        /// Opens the card present; the printer settings are not used by the stand-in.
        /// </summary>
        public static YYTaxCard CreateInstance(Dictionary<string, object> settings)
        {
            return new YYTaxCard();
        }

        /// <summary>
        /// The tax office when the certificate password is right.
        /// </summary>
        public static Swjg CheckPassword(string certPassword)
        {
            var device = Device.Current;
            if (!device.IsPresent || certPassword != device.CertPassword)
            {
                throw new Exception("打开税控盘失败，请检查税控盘是否插好或者证书密码是否正确");
            }
            return new Swjg { DM = device.SwjgDm, MC = device.SwjgMc };
        }

        public static string GetSeed()
        {
            return Device.Current.GetSeed();
        }

        public static bool Init(string data)
        {
            return Device.Current.Init(data);
        }

        public static void ReOpenTaxCard()
        {
            Device.Current.CheckPresent();
        }

        #region 开票
        private static readonly Dictionary<int, string> Fplxdm = new Dictionary<int, string>
        {
            { 0, "004" }, { 2, "007" }, { 12, "005" }, { 41, "025" }, { 42, "006" }, { 51, "026" }, { 52, "028" }
        };

        private Fpxx Invoice(int invType, FPLX fplx, string xml)
        {
            var inv = device.Issue(Fplxdm[invType], xml);
            var fp = ToFpxx(inv, fplx);
            if (!device.Save(inv))
            {
                throw new DataBaseException("发票已开具，写入数据库失败") { Fp = fp };
            }
            return fp;
        }

        public Fpxx InvoiceDZ(string xml) { return Invoice(51, FPLX.DzfpsFp, xml); }
        public Fpxx InvoiceDZZY(string xml) { return Invoice(52, (FPLX)52, xml); }
        public Fpxx InvoicePT(string xml, bool preview) { return Invoice(2, (FPLX)2, xml); }
        public Fpxx InvoiceZY(string xml, bool preview) { return Invoice(0, (FPLX)0, xml); }
        public Fpxx InvoiceJDC(string xml) { return Invoice(12, (FPLX)12, xml); }
        public Fpxx InvoiceJS(string xml, bool preview) { return Invoice(41, (FPLX)41, xml); }
        public Fpxx InvoiceESC(string xml) { return Invoice(42, (FPLX)42, xml); }
        public Fpxx InvoiceCPY_DZ(string xml) { return Invoice(51, FPLX.Hy_cpy, xml); }
        public Fpxx InvoiceCPY_JS(string xml) { return Invoice(41, FPLX.Hy_cpy, xml); }
        public Fpxx InvoiceCPY_ZY(string xml) { return Invoice(0, FPLX.Hy_cpy, xml); }
        public Fpxx InvoiceCPY_PT(string xml) { return Invoice(2, FPLX.Hy_cpy, xml); }

        private Fpxx ToFpxx(Invoice inv, FPLX fplx)
        {
            return new Fpxx
            {
                fplx = fplx,
                fpdm = inv.Fpdm,
                fphm = inv.Fphm,
                jqbh = device.Skpbh,
                xfsh = device.Nsrsbh,
                kprq = inv.Kprq.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture),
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
        public void PrintESCFP(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintPTQD(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        public void PrintZYQD(string fpdm, string fphm) { device.Print(fpdm, fphm); }
        #endregion

        #region 作废
        private bool Waste(string fpdm, string fphm, string fplxdm)
        {
            var inv = device.Waste(fpdm, fphm, fplxdm);
            if (!device.Save(inv))
            {
                throw new DataBaseException("发票已作废，写入数据库失败") { Fp = ToFpxx(inv, (FPLX)Fplxdm.First(x => x.Value == fplxdm).Key) };
            }
            return true;
        }

        public bool WastePT(string fpdm, string fphm) { return Waste(fpdm, fphm, "007"); }
        public bool WasteZY(string fpdm, string fphm) { return Waste(fpdm, fphm, "004"); }
        public bool WasteJDC(string fpdm, string fphm) { return Waste(fpdm, fphm, "005"); }
        public bool WasteJS(string fpdm, string fphm) { return Waste(fpdm, fphm, "025"); }
        public bool WasteESC(string fpdm, string fphm) { return Waste(fpdm, fphm, "006"); }
        #endregion

        #region 上传
        /// <summary>
        /// Writes the invoice to the software's database again.
        /// </summary>
        public void RepairFp(string fpdm, string fphm, DateTime kprq)
        {
            var inv = device.Get(fpdm, fphm);
            if (!device.Save(inv))
            {
                throw new DataBaseException("写入数据库失败");
            }
        }

        public void StartUpload() { device.StartUpload(); }
        public void DisposeAll() { device.StopUpload(); }
        public string UploadXXB(string xml) { return device.UploadXxb(xml); }
        public string DownloadXXB(string beginDate, string endDate, string xxbbh) { return device.DownloadXxb(xxbbh); }
        public void CancelXXB(string xxbbh) { device.CancelXxb(xxbbh); }
        #endregion

        #region 查询
        public Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx)
        {
            var inv = device.Find(fpdm, fphm);
            return inv == null ? null : ToFpxx(inv, fplx);
        }

        public DateTime GetDeviceTime() { return DateTime.Now; }

        public TaxBase.OfflineInvAmount GetOfflineInvAmout(InvoiceType type)
        {
            var offline = device.Offline(Fplxdm[(int)type]);
            return new TaxBase.OfflineInvAmount { InvAmount = Device.Sum(offline, x => x.Hjje), InvTotalAmount = Device.Sum(offline, x => x.Jshj) };
        }

        public int GetOffLineTime() { return device.OfflineHours(null); }

        public TaxBase.InvSimpleDetail GetFirstOffLineInv()
        {
            var first = device.Offline(null).FirstOrDefault();
            if (first == null) return null;
            return new TaxBase.InvSimpleDetail { Index = device.Invoices.IndexOf(first).ToString("X6"), OffTime = first.Kprq, TypeCode = first.Fpdm, InvNo = uint.Parse(first.Fphm) };
        }

        public string GetJspbh() { return device.Skpbh; }

        public List<InvVolumeApp> GetFpStock()
        {
            return device.Volumes.Select(v => new InvVolumeApp
            {
                Number = v.Syfs,
                HeadCode = v.Qshm + v.Used,
                BuyDate = v.Lgrq,
                BuyNumber = v.Fpfs,
                InvType = Fplxdm.First(x => x.Value == v.Fplxdm).Key,
                TypeCode = v.Fpdm,
                InvLimit = v.Xe,
                SaledDate = v.Lgrq
            }).ToList();
        }

        private InvCodeNum GetCurFpInfo(string fplxdm)
        {
            var v = device.NextVolume(fplxdm);
            if (v == null) return new InvCodeNum { InvNum = string.Empty, InvTypeCode = string.Empty };
            return new InvCodeNum { InvTypeCode = v.Fpdm, InvNum = (v.Qshm + v.Used).ToString(), EndNum = (v.Qshm + v.Fpfs - 1).ToString() };
        }

        public InvCodeNum GetCurFpInfoDZ() { return GetCurFpInfo("026"); }
        public InvCodeNum GetCurFpInfoPT() { return GetCurFpInfo("007"); }
        public InvCodeNum GetCurFpInfoZY() { return GetCurFpInfo("004"); }
        public InvCodeNum GetCurFpInfoJDC() { return GetCurFpInfo("005"); }
        public InvCodeNum GetCurFpInfoESC() { return GetCurFpInfo("006"); }
        public InvCodeNum GetCurFpInfoDZZY() { return GetCurFpInfo("028"); }
        public InvCodeNum GetCurFpInfoJS() { return GetCurFpInfo("025"); }
        #endregion
    }
}
