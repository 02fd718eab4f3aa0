using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;
using EVNOLIO.Print;

namespace EVNOLIO {
    /// <summary>
    /// The device family's public interface. Each member goes through the class of this assembly
    /// that does the work, or through one device command.
    /// </summary>
    public class YYTaxDevice {
        // Business codes the device answers for a wrong device password and a wrong certificate
        // password.
        private const string SKPKL_ERROR = "101";
        private const string KEYPWD_ERROR = "102";
        // Interval of the automatic upload.
        private const int UploadInterval = 5 * 60 * 1000;

        /// <summary>
        /// 税控软件目录, as given to the last CreateInstance.
        /// </summary>
        public static string InstallDirectory { get; private set; }

        private Dictionary<string, object> setting;
        private SKPXXCX skpxx;
        private string skpkl;
        private string certPassword;
        private string czy;
        private FPUpload fpUpload;
        private Timer uploadTimer;

        /// <summary>
        /// Keys: directory, password, certPassword, czy, ipAddress, port, servicePath, and the
        /// printer names and margins per kind (printerNamePT, printerLeftMarginPT, ...).
        /// </summary>
        public static YYTaxDevice CreateInstance(Dictionary<string, object> settings) {
            InstallDirectory = (string)settings["directory"];
            NisecSslNet.IP_Address = (string)settings["ipAddress"];
            NisecSslNet.Port = Convert.ToInt32(settings["port"]);
            NisecSslNet.Service_Path = (string)settings["servicePath"];

            YYTaxDevice device = new YYTaxDevice();
            device.setting = settings;
            device.skpkl = (string)settings["password"];
            device.certPassword = (string)settings["certPassword"];
            device.czy = (string)settings["czy"];
            device.skpxx = SKPXXCX.Operate(device.skpkl);
            device.fpUpload = FPUpload.CreateInstance(device.skpxx, device.skpkl, device.certPassword);
            return device;
        }

        public static string GetNsrsbh(string skpkl) {
            return SKPXXCX.Operate(skpkl).nsrsbh;
        }

        public static string GetSeed(string password) {
            return SKPCSH.GetSeed(password);
        }

        /// <summary>
        /// 成功返回true,失败返回false
        /// </summary>
        public static bool Init(string data, string password) {
            try {
                SKPCSH.Operate(password, data);
                return true;
            } catch {
                return false;
            }
        }

        public static CheckPasswordResult CheckSkpkl(string skpkl, out string retMsg) {
            try {
                SKPXXCX.Operate(skpkl, false);
                retMsg = string.Empty;
                return CheckPasswordResult.Sussess;
            } catch (Exception ex) {
                retMsg = ex.Message;
                return (ex.Data["BusinessCode"] as string) == SKPKL_ERROR ? CheckPasswordResult.PasswordError : CheckPasswordResult.Unkownerr;
            }
        }

        public static CheckPasswordResult CheckCertPassword(string skpkl, string certPassword, out string retMsg) {
            try {
                ZSXXCX.Operate(certPassword, false);
                retMsg = string.Empty;
                return CheckPasswordResult.Sussess;
            } catch (Exception ex) {
                retMsg = ex.Message;
                if (ex.Data["BusinessCode"] == null) {
                    return CheckPasswordResult.Unkownerr;
                }
                return (string)ex.Data["BusinessCode"] == KEYPWD_ERROR ? CheckPasswordResult.PasswordError : CheckPasswordResult.Unknowncerterr;
            }
        }

        /// <summary>
        /// Imports the registration code into the device.
        /// </summary>
        public static void RegisterDevice(string skpkl) {
            ZCMDR.Operate();
        }

        public static Swjg GetSwjgInfo(string capwd) {
            ZSXXCX zs = ZSXXCX.Operate(capwd);
            return new Swjg { DM = zs.swjgdm, MC = zs.swjgmc };
        }

        #region 当前发票号码、库存
        private InvCodeNum GetCurFpInfo(string fplxdm) {
            GPXXCX gp = GPXXCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm);
            return new InvCodeNum { InvTypeCode = gp.dqfpdm, InvNum = gp.dqfphm };
        }

        public InvCodeNum GetCurFpInfoDZ() { return GetCurFpInfo("026"); }
        public InvCodeNum GetCurFpInfoPT() { return GetCurFpInfo("007"); }
        public InvCodeNum GetCurFpInfoZY() { return GetCurFpInfo("004"); }
        public InvCodeNum GetCurFpInfoJDC() { return GetCurFpInfo("005"); }
        public InvCodeNum GetCurFpInfoESC() { return GetCurFpInfo("006"); }
        public InvCodeNum GetCurFpInfoDZZY() { return GetCurFpInfo("028"); }
        public InvCodeNum GetCurFpInfoJS() { return GetCurFpInfo("025"); }

        /// <summary>
        /// One volume per invoice kind the device holds, with that kind's single-invoice limit.
        /// </summary>
        public IEnumerable<InvVolumeApp> GetFpStock() {
            List<InvVolumeApp> list = new List<InvVolumeApp>();
            foreach (string fplxdm in Util.SplitByLength(skpxx.fplxdm, 3)) {
                GPXXCX gp = GPXXCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm);
                JKSJCX jk = JKSJCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm);
                list.Add(new InvVolumeApp {
                    fplxdm = fplxdm,
                    fpdm = gp.fpdm,
                    qshm = gp.qshm,
                    zzhm = gp.zzhm,
                    fpfs = gp.fpfs,
                    syfs = gp.syfs,
                    lgrq = gp.lgrq,
                    dzkpxe = jk.dzkpxe,
                });
            }
            return list;
        }
        #endregion

        #region 开具
        private Fpxx Invoice(FPLX fplx, string xml, bool isQD, bool isCPY) {
            string fplxdm = Fpxx.FPLXToString(fplx);
            FPKJ kj = FPKJ.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, certPassword, fplxdm, isQD ? "1" : "0", isCPY ? "08" : "", czy, xml);
            return new Fpxx {
                fplx = fplx,
                fpdm = kj.fpdm,
                fphm = kj.fphm,
                mw = kj.skm,
                jym = kj.jym,
                Skpbh = skpxx.skpbh,
                KPRQ = DateTime.ParseExact(kj.kprq, "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"),
                kpr = czy,
            };
        }

        public Fpxx InvoiceDZ(string xml) { return Invoice(FPLX.DZFP, xml, false, false); }
        public Fpxx InvoiceDZZY(string xml) { return Invoice(FPLX.DZZY, xml, false, false); }
        public Fpxx InvoicePT(string xml, bool isQD) { return Invoice(FPLX.PTFP, xml, isQD, false); }
        public Fpxx InvoiceZY(string xml, bool isQD) { return Invoice(FPLX.ZYFP, xml, isQD, false); }
        public Fpxx InvoiceJDC(string xml) { return Invoice(FPLX.JDCFP, xml, false, false); }
        public Fpxx InvoiceJS(string xml) { return Invoice(FPLX.JSFP, xml, false, false); }
        public Fpxx InvoiceESC(string xml) { return Invoice(FPLX.ESC, xml, false, false); }
        public Fpxx InvoiceCPY_DZ(string xml) { return Invoice(FPLX.DZFP, xml, false, true); }
        public Fpxx InvoiceCPY_PT(string xml) { return Invoice(FPLX.PTFP, xml, false, true); }
        public Fpxx InvoiceCPY_ZY(string xml) { return Invoice(FPLX.ZYFP, xml, false, true); }
        public Fpxx InvoiceCPY_JS(string xml) { return Invoice(FPLX.JSFP, xml, false, true); }
        #endregion

        #region 打印
        // printer names the setting key suffix: PT, ZP, JDC, ESC, JS, PTQD, ZPQD
        private void Print(string fplxdm, string printer, string fpdm, string fphm, bool isQD) {
            YBJSZ.Operate(fplxdm, Convert.ToString(setting["printerLeftMargin" + printer], CultureInfo.InvariantCulture), Convert.ToString(setting["printerTopMargin" + printer], CultureInfo.InvariantCulture));
            FPDY.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, certPassword, fplxdm, fpdm, fphm, (string)setting["printerName" + printer], isQD);
        }

        public void PrintPTFP(string fpdm, string fphm) { Print("007", "PT", fpdm, fphm, false); }
        public void PrintZYFP(string fpdm, string fphm) { Print("004", "ZP", fpdm, fphm, false); }
        public void PrintJDCFP(string fpdm, string fphm) { Print("005", "JDC", fpdm, fphm, false); }
        public void PrintESCFP(string fpdm, string fphm) { Print("006", "ESC", fpdm, fphm, false); }
        public void PrintJSFP(string fpdm, string fphm) { Print("025", "JS", fpdm, fphm, false); }
        public void PrintCPY_PTFP(string fpdm, string fphm) { Print("007", "PT", fpdm, fphm, false); }
        public void PrintCPY_ZYFP(string fpdm, string fphm) { Print("004", "ZP", fpdm, fphm, false); }
        public void PrintCPY_JSFP(string fpdm, string fphm) { Print("025", "JS", fpdm, fphm, false); }
        public void PrintPTQD(string fpdm, string fphm) { Print("007", "PTQD", fpdm, fphm, true); }
        public void PrintZYQD(string fpdm, string fphm) { Print("004", "ZPQD", fpdm, fphm, true); }
        #endregion

        #region 作废
        private bool Waste(string fplxdm, string fpdm, string fphm, string zfr) {
            FPZF.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, certPassword, fplxdm, fpdm, fphm, zfr);
            return true;
        }

        public bool WastePT(string fpdm, string fphm) { return Waste("007", fpdm, fphm, czy); }
        public bool WasteZY(string fpdm, string fphm) { return Waste("004", fpdm, fphm, czy); }
        public bool WasteJDC(string fpdm, string fphm) { return Waste("005", fpdm, fphm, czy); }
        public bool WasteJS(string fpdm, string fphm) { return Waste("025", fpdm, fphm, czy); }
        public bool WasteESC(string fpdm, string fphm) { return Waste("006", fpdm, fphm, czy); }
        public bool WastePT(string fpdm, string fphm, string zfr) { return Waste("007", fpdm, fphm, zfr); }
        public bool WasteZY(string fpdm, string fphm, string zfr) { return Waste("004", fpdm, fphm, zfr); }
        public bool WasteJDC(string fpdm, string fphm, string zfr) { return Waste("005", fpdm, fphm, zfr); }
        public bool WasteJS(string fpdm, string fphm, string zfr) { return Waste("025", fpdm, fphm, zfr); }
        #endregion

        #region 上传、红字信息表
        /// <summary>
        /// Runs FPUpload.DoUpload now and then every five minutes until StopUpload.
        /// </summary>
        public void StartUpload() {
            if (uploadTimer == null) {
                uploadTimer = new Timer(o => fpUpload.DoUpload(), null, 0, UploadInterval);
            }
        }

        public void StopUpload() {
            if (uploadTimer != null) {
                uploadTimer.Dispose();
                uploadTimer = null;
            }
        }

        public string UploadXXB(string xml) { return fpUpload.UploadXXB(xml); }

        public string DownloadXXB(string beginDate, string endDate, string xxbbh) { return fpUpload.DownloadXXB(beginDate, endDate, xxbbh); }

        public void CancelXXB(string xxbbh) { fpUpload.CancelXXB(xxbbh); }
        #endregion

        #region 查询
        public Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx) {
            FPCX cx = FPCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, Fpxx.FPLXToString(fplx), "0", fpdm, fphm);
            return new Fpxx {
                fplx = fplx,
                fpdm = cx.fpdm,
                fphm = cx.fphm,
                mw = cx.skm,
                jym = cx.jym,
                je = cx.je,
                se = cx.se,
                Skpbh = skpxx.skpbh,
                KPRQ = DateTime.ParseExact(cx.kprq, "yyyyMMddHHmmss", CultureInfo.InvariantCulture).ToString("yyyy-MM-dd HH:mm:ss"),
            };
        }

        public InvSimpleDetail GetFirstOffLineInv(string fplxdm) {
            FPCX cx = FPCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm, "1", "", "");
            return new InvSimpleDetail {
                TypeCode = cx.fpdm,
                InvNo = uint.Parse(cx.fphm),
                Index = string.Empty,
                OffTime = DateTime.ParseExact(cx.kprq, "yyyyMMddHHmmss", CultureInfo.InvariantCulture),
            };
        }

        /// <summary>
        /// 离线开票时长（小时）
        /// </summary>
        public int GetOffLineTime(string fplxdm) {
            return JKSJCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm).lxkpsc;
        }

        /// <summary>
        /// 离线开票金额：the device keeps one offline total, given as both amounts.
        /// </summary>
        public OfflineInvAmount GetOfflineInvAmout(string fplxdm) {
            double je = JKSJCX.Operate(skpxx.nsrsbh, skpxx.skpbh, skpkl, fplxdm).lxzsljje;
            return new OfflineInvAmount { InvAmount = je, InvTotalAmount = je };
        }

        public DateTime GetDeviceTime() {
            return DateTime.ParseExact(SKPXXCX.Operate(skpkl).dqsz, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
        }
        #endregion
    }
}
