/*
 * Adapts a USB tax key to the AbstractTaxDevice contract. It forwards operations to a
 * YYTK.YYTaxKey instance and converts the results into the Contract.Models types. InitSetting must
 * run before any instance operation: it stores SKPKL and CAPassword and creates yytaxCard, which
 * those methods dereference, and IsInited reports whether this has happened. The static YYTaxKey
 * calls (seed, init, password checks, tax office lookup) do not touch yytaxCard. Operations that
 * depend on invoice type switch on FPLX and throw for types they don't handle. Nsrsbh and
 * TaxDeviceID are read lazily and cached in base-class fields; the device ID is read by a native
 * call serialized through a named system mutex.
 */
using Hxzt;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using peldavik.windows.dzfp.Contract.Models;
using YYTK;
using FPLX = peldavik.windows.dzfp.Contract.Models.FPLX;


namespace peldavik.windows.dzfp.TaxDevice
{
    public class UKey : AbstractTaxDevice
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Null until InitSetting runs; IsInited tests exactly this field.
        /// </summary>
        private YYTK.YYTaxKey yytaxCard;
        /// <summary>
        /// These kernel32 imports implement the named-mutex lock used in TaxDeviceID, so that other
        /// processes opening the same mutex name don't reach the key at the same moment.
        /// </summary>
        [DllImport("kernel32.dll")]
        extern static IntPtr CreateMutex(IntPtr lpMutexAttributes, bool bInitialOwner, string lpName);

        [DllImport("kernel32.dll")]
        extern static uint WaitForSingleObject(IntPtr hHandle, uint dwMilliseconds);

        [DllImport("kernel32.dll")]
        extern static bool ReleaseMutex(IntPtr hMutex);

        [DllImport("kernel32.dll")]
        extern static bool CloseHandle(IntPtr hObject);
        /// <summary>
        /// Native call that opens the key application and fills the caller's buffer; TaxDeviceID
        /// treats a return value of 0 as success.
        /// </summary>
        [DllImport("TaxUkeyBase.dll", CallingConvention = CallingConvention.Cdecl)]
        private extern static int UK_OpenApp(byte n, byte[] bytes);

        /// <summary>
        /// 售货方纳税人识别号
        /// </summary>
        public override string Nsrsbh
        {
            get
            {
                // The lookup uses the key password in SKPKL, so it depends on InitSetting, Init or
                // a successful CheckSKPKL having set it. An empty result is not cached, and the
                // next read tries the lookup again.
                if (string.IsNullOrEmpty(_nsrsbh))
                {

                    _nsrsbh = YYTK.YYTaxKey.GetNsrsbh(this.SKPKL);
                }

                return _nsrsbh;
            }
        }

        private Hxzt.Ukey GetUkey()
        {
            // Creates a new Hxzt.Ukey on every call and always passes an empty string, not the
            // stored soft folder.
            return Hxzt.Ukey.CreateInstance(string.Empty);
        }

        /// <summary>
         ///  税控设备目录
         /// </summary>
        public override string TaxSoftFolder
        {
            get { return GetUkey().Directory; }
        }

        public override void CancelXXB(string xxbbh)
        {
            yytaxCard.CancelXXB(xxbbh);
        }
        /// <summary>
        /// 是否有终端脱机时间
        /// </summary>
        public override bool IsHasOfflineTime
        {
            get
            {
                // Always true for this device, so callers can use the offline-time methods.
                return true;
            }
        }
        public override string TaxDeviceID
        {
            get
            {
                // The native read runs only while the cached ID is null or empty, so after one
                // success the mutex and native call are skipped.
                if (string.IsNullOrEmpty(this._taxDeviceID))
                {
                    // bInitialOwner is false, so ownership comes only from the wait below. Opening
                    // an existing mutex of the same name shares it with other processes.
                    IntPtr mutex = CreateMutex(IntPtr.Zero, false, "mutex_yyeinvoicev3_bw_operate");
                    if (mutex == IntPtr.Zero) { throw new Exception("CreateMutex failed"); }
                    // UInt32.MaxValue is INFINITE for WaitForSingleObject, so this blocks until
                    // the mutex is free.
                    uint ret = WaitForSingleObject(mutex, System.UInt32.MaxValue);
                    switch (ret)
                    {
                        // WAIT_ABANDONED still grants ownership (the previous owner exited without
                        // releasing), so it is handled the same as a normal acquisition.
                        case 0x0: // WAIT_OBJECT_0
                        case 0x80://WAIT_ABANDONED
                            try
                            {
                                // The buffer holds 20 bytes, but only the first 12 are decoded as
                                // ASCII to form the ID; the remaining bytes are ignored.
                                byte[] idBytes = new byte[20];
                                var openResult = UK_OpenApp(0, idBytes);
                                if (0 == openResult)
                                {
                                    var deviceId = System.Text.Encoding.ASCII.GetString(idBytes, 0, 12);
                                    _taxDeviceID = deviceId;
                                    // Returning inside try still runs the finally block, so the
                                    // mutex is released and closed on success too.
                                    return _taxDeviceID;

                                }
                            }
                            finally { ReleaseMutex(mutex); CloseHandle(mutex); }
                            // Reached only when the open call failed; the mutex is already
                            // released and its handle closed by the finally block.
                            break;
                        // Any other wait result means the mutex was never owned, so only the
                        // handle is closed; ReleaseMutex is not called before throwing.
                        default: CloseHandle(mutex); throw new Exception("WaitForSingleObject returns " + ret);
                    }
                }
                // After a failed open this is still null or empty, and the next read repeats the
                // whole locked attempt.
                return this._taxDeviceID;
            }
        }
        /// <summary>
        /// 税控设备编码，取税控设备编号
        /// </summary>
        public override string SKPBH
        {
            // Reading this can trigger the native ID read and the mutex wait the first time it is
            // used.
            get { return TaxDeviceID; }
        }
        /// <summary>
        /// 获取安全接入平台配置文件名
        /// </summary>
        public override string UpLoadTaxAddressConfig
        {
            get { return "AQJRUkey.ini"; }
        }
        /// <summary>
        /// Every printer config object is dereferenced, so a null config throws
        /// NullReferenceException before yytaxCard is created. The dictionary keys are the names
        /// YYTaxKey.CreateInstance reads, and bVertical is passed under the key printerLandscape.
        /// </summary>
        public override void InitSetting(TaxCardSetting setting)
        {
            // SKPKL is stored before yytaxCard exists, so Nsrsbh can already be read if
            // CreateInstance fails.
            this.SKPKL = setting.password;
            var dic = new Dictionary<string, object>() {
                { "directory",setting.directory},
                { "password", setting.password},
                { "certPassword", setting.certPassword},
                { "czy", setting.czy},
                { "zcm", setting.zcm},
                { "ipAddress", setting.ipAddress},
                { "port", setting.port},
                { "servicePath", setting.servicePath},
                { "printerNamePT", setting.PTPrinterConfig.PrinterName},
                { "printerNameZP", setting.ZPPrinterConfig.PrinterName},
                { "printerNameJDC", setting.JDCPrinterConfig.PrinterName},
                { "printerNameESC", setting.ESCPrinterConfig.PrinterName},
                { "printerLandscape", setting.bVertical},
                { "printerLeftMarginPT",setting.PTPrinterConfig.LeftMargin},
                { "printerTopMarginPT", setting.PTPrinterConfig.TopMargin},
                { "printerLeftMarginZP",setting.ZPPrinterConfig.LeftMargin},
                { "printerTopMarginZP", setting.ZPPrinterConfig.TopMargin},
                { "printerTopMarginJDC",setting.JDCPrinterConfig.TopMargin},
                { "printerLeftMarginJDC",setting.JDCPrinterConfig.LeftMargin},
                { "printerTopMarginESC",setting.ESCPrinterConfig.TopMargin},
                { "printerLeftMarginESC", setting.ESCPrinterConfig.LeftMargin},
                { "printerNameJS", setting.JSPrinterConfig.PrinterName},
                { "printerTopMarginJS", setting.JSPrinterConfig.TopMargin},
                { "printerLeftMarginJS", setting.JSPrinterConfig.LeftMargin},
                 { "printerNameZPQD", setting.ZPQDrinterConfig.PrinterName},
                { "printerNamePTQD", setting.PTQDrinterConfig.PrinterName},
                { "printerLeftMarginPTQD", setting.PTQDrinterConfig.LeftMargin},
                { "printerTopMarginPTQD", setting.PTQDrinterConfig.TopMargin},
                { "printerLeftMarginZPQD",setting.ZPQDrinterConfig.LeftMargin},
                { "printerTopMarginZPQD", setting.ZPQDrinterConfig.TopMargin},
            };
            this.CAPassword = setting.certPassword;
            yytaxCard = YYTK.YYTaxKey.CreateInstance(dic);
        }

        public override string DownloadXXB(DateTime beginDate, DateTime endDate, string xxbbh)
        {
            logger.Info($"下载红字信息表起始日期：{beginDate}，终止日期：{endDate}");
            string beginDay = string.Empty;
            string endDay = string.Empty;

            // The dates are formatted as eight digits (year, month, day) only when no table number
            // is given. With a number, empty strings go to the device for both dates, so the
            // lookup is by number alone.
            if (string.IsNullOrEmpty(xxbbh))
            {
                beginDay = beginDate.ToString("yyyyMMdd");
                endDay = endDate.ToString("yyyyMMdd");
            }

            var result = yytaxCard.DownloadXXB(beginDay, endDay, xxbbh);
            logger.Info("下载红字信息表结果：" + result);
            return result;
        }

        public override CurrentFPDMHM GetCurFpInfo(FPLX fplx)
        {
            YYTK.InvCodeNum inv;
            // Paper and refined-oil variants share one query: Cpy uses the plain-paper query,
            // Cpy_Dz the electronic one and Cpy_ZY the special one.
            if (FPLX.Dzfp == fplx || FPLX.Cpy_Dz == fplx) { inv = yytaxCard.GetCurFpInfoDZ(); }
            else if (FPLX.Ptfp == fplx || FPLX.Cpy == fplx) { inv = yytaxCard.GetCurFpInfoPT(); }
            else if (FPLX.Zyfp == fplx || FPLX.Cpy_ZY == fplx) { inv = yytaxCard.GetCurFpInfoZY(); }
            else if (FPLX.Jdc == fplx) { inv = yytaxCard.GetCurFpInfoJDC(); }
            else if (FPLX.DzfpZy == fplx) { inv = yytaxCard.GetCurFpInfoDZZY(); }
            else if (FPLX.JsFp == fplx) { inv = yytaxCard.GetCurFpInfoJS(); }
            else
            {
                // Any type not listed returns an empty code and number instead of throwing.
                inv = new InvCodeNum();
                inv.InvNum = string.Empty;
                inv.InvTypeCode = string.Empty;

            }


            return this.YYTKInvcodeConvert(inv);
        }
        private CurrentFPDMHM YYTKInvcodeConvert(YYTK.InvCodeNum invCode)
        {
            return new CurrentFPDMHM { InvTypeCode = invCode.InvTypeCode, InvNum = invCode.InvNum };

        }
        public override List<InvVolumeApp> GetFpStock()
        {
            // double.TryParse leaves syfs at 0 on unparsable text, so volumes with a missing or
            // malformed remaining count are dropped along with empty ones.
            var invVolumes = yytaxCard.GetFpStock().Where(u =>
            {
                double syfs;
                double.TryParse(u.syfs, out syfs);//可用份数
                return syfs > 0d;
            }).ToList();
            return ConvertToInvVolumeApp(invVolumes);

        }
        private List<InvVolumeApp> ConvertToInvVolumeApp(List<YYTK.InvVolumeApp> keyVolumes)
        {
            var resultList = new List<InvVolumeApp>();
            foreach (var keyVolume in keyVolumes)
            {
                InvVolumeApp invVolume = new InvVolumeApp();
                // The next unused number is start + purchased − remaining; for example qshm "100",
                // fpfs "50", syfs "20" gives "130". int.Parse throws on non-numeric text, and
                // round-tripping through int drops leading zeros, so "00000100" would give "130"
                // rather than "00000130".
                invVolume.FPHMStart = (int.Parse(keyVolume.qshm) + int.Parse(keyVolume.fpfs) - int.Parse(keyVolume.syfs)).ToString();
                invVolume.FPHMEnd = keyVolume.zzhm;
                invVolume.RemainNums = int.Parse(keyVolume.syfs);
                // ParseExact requires exactly eight digits in year-month-day order and throws
                // FormatException otherwise.
                DateTime purchaseDate = System.DateTime.ParseExact(keyVolume.lgrq, "yyyyMMdd", CultureInfo.CurrentCulture);
                invVolume.PurchaseDate = purchaseDate;
                invVolume.PurchaseNums = int.Parse(keyVolume.fpfs);
                // Maps the device's type code to a display name; an unlisted code gives an empty
                // string rather than an error.
                switch (keyVolume.fplxdm)
                {
                    case "004":
                        invVolume.FPLX = "增值税专用发票";
                        break;
                    case "007":
                        invVolume.FPLX = "增值税普通发票";
                        break;
                    case "028":
                        invVolume.FPLX = "增值税电子专用发票";
                        break;
                    case "026":
                        invVolume.FPLX = "增值税电子普通发票";
                        break;
                    case "025":
                        invVolume.FPLX = "增值税普通发票(卷式)";
                        break;
                    case "005":
                        invVolume.FPLX = "机动车销售统一发票";
                        break;
                    case "006":
                        invVolume.FPLX = "二手车销售统一发票";
                        break;
                    default: invVolume.FPLX = ""; break;
                }
                // double.Parse throws on an empty or non-numeric limit, which aborts the whole
                // conversion, not just this volume.
                invVolume.InvLimit = double.Parse(keyVolume.dzkpxe);
                invVolume.SaledDate = "";
                invVolume.Status = '\0';
                invVolume.FPDM = keyVolume.fpdm;
                resultList.Add(invVolume);
            }
            return resultList;
        }

        public override string GetSeed(string password)
        {
            // Rejects a null or empty password here, before any device call.
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }
            return YYTaxKey.GetSeed(password);
        }

        public override bool Init(string data, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }
            // SKPKL is stored before the device init runs, so it stays set even when Init returns
            // false or throws.
            this.SKPKL = password;
            return YYTaxKey.Init(data, password);
        }

        public override Fpxx OpenInvoice(string xml, FPLX fplx)
        {
            YYTK.Fpxx fp = new YYTK.Fpxx();
            try
            {
                // Only five types are accepted for issuing. The exception in the default branch is
                // not a DataBaseException, so it passes through the catch below unchanged.
                switch (fplx)
                {
                    case FPLX.Dzfp:
                        fp = yytaxCard.InvoiceDZ(xml);
                        break;
                    case FPLX.DzfpZy:
                        fp = yytaxCard.InvoiceDZZY(xml);
                        break;
                    case FPLX.Ptfp:
                        fp = yytaxCard.InvoicePT(xml);
                        break;

                    case FPLX.Zyfp:
                        fp = yytaxCard.InvoiceZY(xml);
                        break;
                    case FPLX.JsFp:
                        fp = this.yytaxCard.InvoiceJS(xml);
                        break;
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (YYTK.DataBaseException err)
            {
                // A device database error is rethrown as the contract's DatabaseException and
                // carries the converted invoice from err.Fp, so the caller still learns what the
                // key recorded.
                var databaseEx = new DatabaseException(err.Message);
                var fpxx = this.ConvertToFpxx(err.Fp);
                databaseEx.Fpxx = fpxx;
                // Fplx is set from the requested type because ConvertToFpxx does not fill it.
                fpxx.Fplx = fplx;
                throw databaseEx;
            }
            var resultFpxx = this.ConvertToFpxx(fp);
            resultFpxx.Fplx = fplx;
            return resultFpxx;
        }

        public override void PrintInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // Types not listed, including the electronic ones, fall to the default branch and
            // throw.
            switch (fplx)
            {
                case FPLX.Ptfp:
                    yytaxCard.PrintPTFP(fpdm, fphm);
                    break;
                case FPLX.Zyfp:
                    yytaxCard.PrintZYFP(fpdm, fphm);
                    break;
                case FPLX.Jdc:
                    yytaxCard.PrintJDCFP(fpdm, fphm);
                    break;
                case FPLX.Cpy_Js:
                    yytaxCard.PrintCPY_JSFP(fpdm, fphm);
                    break;
                case FPLX.Cpy_ZY:
                    yytaxCard.PrintCPY_ZYFP(fpdm, fphm);
                    break;
                case FPLX.JsFp:
                    yytaxCard.PrintJSFP(fpdm, fphm);
                    break;
                case FPLX.Cpy:
                    yytaxCard.PrintCPY_PTFP(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
        }

        public override void RepairFp(string fpdm, string fphm, DateTime kprq)
        {
            // This device needs no repair step, so the call only writes a log line and the
            // arguments are ignored.
            logger.Info("百望无需repairdb");
        }




        public override void StartUpload()
        {
            yytaxCard.StartUpload();
        }

        public override void StopUpload()
        {
            yytaxCard.StopUpload();
        }
        /// <summary>
        /// 上传新格式的红字信息表，返回的result中有uuid
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public override string UploadXXB(string xml)
        {
            return yytaxCard.UploadXXB(xml);
        }

        /// <summary>
        /// 作废发票，需要根据不同的发票种类进行区分
        /// </summary>
        /// <param name="fplx"></param>
        /// <param name="fpdm"></param>
        /// <param name="fphm"></param>
        /// <returns></returns>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // In every branch a YYTK.DataBaseException is logged and treated as success (true);
            // any other exception propagates. The branch for Cpy_ZY always throws.
            switch (fplx)
            {
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    try
                    {
                        return yytaxCard.WastePT(fpdm, fphm);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Zyfp:
                    try
                    {
                        return yytaxCard.WasteZY(fpdm, fphm);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Jdc:
                    try
                    {
                        return yytaxCard.WasteJDC(fpdm, fphm);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Cpy_Js:
                case FPLX.JsFp:
                    try
                    {
                        return yytaxCard.WasteJS(fpdm, fphm);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Cpy_ZY:
                    throw new Exception("成品油专用发票不能作废");
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
        }
        /// <summary>
        /// yytk发票转换为一体化发票服务发票
        /// </summary>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Fpxx ConvertToFpxx<T>(T t)
        {
            // Any argument that is not a YYTK.Fpxx, including null, yields null, so callers must
            // check the result.
            var keyFp = t as YYTK.Fpxx;
            if (keyFp == null)
            {
                return null;
            }
            Fpxx fpxx = new Fpxx();
            fpxx.FPDM = keyFp.fpdm;
            fpxx.FPHM = keyFp.fphm;
            fpxx.FPMW = keyFp.mw;
            fpxx.BZ = keyFp.bz;
            fpxx.JQBH = keyFp.Skpbh;
            fpxx.JYM = keyFp.jym;
            // Convert.ToDateTime uses the current culture, so the date text must match that
            // culture's format.
            fpxx.KPRQ = Convert.ToDateTime(keyFp.KPRQ);
            fpxx.FHR = keyFp.fhr;
            fpxx.GFDZDH = keyFp.gfdzdh;
            fpxx.GFMC = keyFp.gfmc;
            fpxx.GFSH = keyFp.gfsh;
            fpxx.GFYHZH = keyFp.gfyhzh;
            // Empty amounts become 0; non-empty text that isn't a number still throws
            // FormatException.
            fpxx.JE = Convert.ToDouble(string.IsNullOrEmpty(keyFp.je) ? "0" : keyFp.je);
            fpxx.SE = Convert.ToDouble(string.IsNullOrEmpty(keyFp.se) ? "0" : keyFp.se);
            fpxx.KPR = keyFp.kpr;
            fpxx.SKR = keyFp.skr;
            fpxx.XFDZDH = keyFp.xfdzdh;
            fpxx.XFMC = keyFp.xfmc;
            fpxx.XFSH = keyFp.xfsh;
            fpxx.XFYHZH = keyFp.xfyhzh;
            fpxx.BLUEFPDM = keyFp.blueFpdm;
            fpxx.BLUEFPHM = keyFp.blueFphm;
            fpxx.XFDZ = keyFp.xfdz;
            fpxx.XFDH = keyFp.xfdh;
            fpxx.XFYH = keyFp.xfyh;
            fpxx.XFZH = keyFp.xfzh;
            fpxx.CLLX = keyFp.cllx;
            fpxx.CPXH = keyFp.cpxh;
            fpxx.ZYSPMC = keyFp.zyspmc;
            fpxx.CD = keyFp.cd;
            fpxx.CLSBDH = keyFp.clsbdh;
            fpxx.FDJHM = keyFp.fdjhm;
            fpxx.JKZMSH = keyFp.jkzmsh;
            fpxx.SJDH = keyFp.sjdh;
            fpxx.XCRS = keyFp.xcrs;
            fpxx.DW = keyFp.dw;
            fpxx.HGZH = keyFp.hgzh;
            List<Dictionary<SPXX, string>> mxlist;
            // A non-empty list in Qdxx replaces Mxxx entirely, so the lines are never merged. Mxxx
            // is read without a null check.
            if (keyFp.Qdxx != null && keyFp.Qdxx.Count > 0)
            {
                mxlist = keyFp.Qdxx;
            }
            else
            {
                mxlist = keyFp.Mxxx;
            }
            fpxx.MXXX = new List<item>();
            for (var i = 0; i < mxlist.Count; i++)
            {
                // Each listed key is read with the indexer, so a line dictionary missing any of
                // them throws KeyNotFoundException; only KCE is read through TryGetMXValue.
                var mxItem = new item
                {
                    dw = mxlist[i][SPXX.DW],
                    ggxh = mxlist[i][SPXX.GGXH],
                    se = Convert.ToDouble(string.IsNullOrEmpty(mxlist[i][SPXX.SE]) ? "0" : mxlist[i][SPXX.SE]),
                    sl = Convert.ToDouble(string.IsNullOrEmpty(mxlist[i][SPXX.SL]) ? "0" : mxlist[i][SPXX.SL]),
                    xmsl = Convert.ToDouble(string.IsNullOrEmpty(mxlist[i][SPXX.XMSL]) ? "0" : mxlist[i][SPXX.XMSL]),
                    spbm = mxlist[i][SPXX.SPBM],

                    xmdj = Convert.ToDouble(string.IsNullOrEmpty(mxlist[i][SPXX.XMDJ]) ? "0" : mxlist[i][SPXX.XMDJ]),
                    xmje = Convert.ToDouble(string.IsNullOrEmpty(mxlist[i][SPXX.XMJE]) ? "0" : mxlist[i][SPXX.XMJE]),

                    kce = this.TryGetMXValue(mxlist[i], SPXX.KCE)
                };
                // A ZKBZ value of "2" marks the line as a discount line; every other value,
                // including empty, marks a normal line.
                if (mxlist[i][SPXX.ZKBZ] == "2")
                {
                    mxItem.iszkh = true;
                }
                else
                {
                    mxItem.iszkh = false;
                }
                fpxx.MXXX.Add(mxItem);
            }
            fpxx.TQM = keyFp.tqm;
            // IsHasofd is set only for the two electronic types; otherwise it keeps its default.
            if (keyFp.fplx == YYTK.FPLX.ELECTRONIC || keyFp.fplx == YYTK.FPLX.ELECTRONIC_PT)
            {
                fpxx.IsHasofd = true;
            }
            return fpxx;
        }

        public override CheckPassword CheckSKPKL(string skpkl, out string retMsg)
        {
            // Only Success changes state: it stores the key password and registers the device.
            // NetIOError and any unlisted result both map to Error_unknown.
            switch (YYTaxKey.CheckSkpkl(skpkl,out retMsg))
            {
                case CheckPasswordResult.PasswordError:
                    return CheckPassword.Passwrod_error;
                case CheckPasswordResult.NetIOError:
                    return CheckPassword.Error_unknown;
                case CheckPasswordResult.Success:
                    this.SKPKL = skpkl;
                    EVNOLIO.YYTaxDevice.RegisterDevice(skpkl);
                    return CheckPassword.Sussess;
                default:
                    return CheckPassword.Error_unknown;
            }
        }

        public override CheckPassword CheckCertPwd(string certpwd, string skpkl,out string retMsg)
        {
            // HasLocked is reported as Passwrod_error, the same as a wrong password, so callers
            // cannot tell the two apart.
            switch (YYTaxKey.CheckCertPassword(certpwd, out retMsg))
            {
                case CheckPasswordResult.PasswordError:
                     return CheckPassword.Passwrod_error;
                case CheckPasswordResult.HasLocked:
                     return CheckPassword.Passwrod_error;
                case CheckPasswordResult.Success:
                    return CheckPassword.Sussess;
                case CheckPasswordResult.NetIOError:
                    return CheckPassword.Error_unknown;
                default:
                    return CheckPassword.Error_unknown;
            }
        }

        public override Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx)
        {
            // The contract type is converted by its integer value and the result is cast to
            // YYTK.FPLX.
            var cardFplx = ConvertFplx((int)fplx);
            var fpFromDevice = this.yytaxCard.GetFpFromDevice(fpdm, fphm, (YYTK.FPLX)cardFplx);
            var fpxx = this.ConvertToFpxx(fpFromDevice);
            // A null conversion is returned as null instead of throwing, so a missing invoice
            // reaches the caller as null.
            if (fpxx == null) { return null; }
            fpxx.Fplx = fplx;
            return fpxx;
        }

        public override bool IsInited()
        {
            return yytaxCard != null;
        }

        public override DateTime GetDeviceTime()
        {
            return this.yytaxCard.GetDeviceTime();
        }

        public override InvSimpleDetail GetFirstOffLineInv(FPLX fplx)
        {
            // The FPLX value is translated by BWTaxCard before the key is queried; the key's
            // fields are then copied into the contract type one by one.
            var invoiceType = BWTaxCard.ConvertToBWInoviceType(fplx);
            var keyDetail = this.yytaxCard.GetFirstOffLineInv(invoiceType);
            return new InvSimpleDetail()
            {
                Index = keyDetail.Index,
                OffTime = keyDetail.OffTime,
                TypeCode = keyDetail.TypeCode,
                InvNo = keyDetail.InvNo
            };
        }

        public override OfflineInvAmount GetOfflineInvAmout(FPLX fplx)
        {
            // The count and total are copied unchanged from the device result by
            // ConvertOfflineInvAmount.
            var invoiceType = BWTaxCard.ConvertToBWInoviceType(fplx);
            var offlineInvAmount = yytaxCard.GetOfflineInvAmout(invoiceType);
            return ConvertOfflineInvAmount(offlineInvAmount);
        }

        private OfflineInvAmount ConvertOfflineInvAmount(YYTK.OfflineInvAmount offline)
        {
            return new OfflineInvAmount
            {
                InvAmount = offline.InvAmount,
                InvTotalAmount = offline.InvTotalAmount
            };
        }

        public override void PrintQD(FPLX fplx, string fpdm, string fphm)
        {
            // List printing is handled only for plain paper and special invoices; every other type
            // throws.
            switch (fplx)
            {
                case FPLX.Ptfp:
                    this.yytaxCard.PrintPTQD(fpdm, fphm);
                    break;
                case FPLX.Zyfp:
                    this.yytaxCard.PrintZYQD(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.GetName());
            }
        }
        //根据票种获取终端脱机时间
        public override int GetOffLineTime(FPLX fplx)
        {
            // The offline limit is looked up by the type code that BWTaxCard produces for this
            // FPLX.
            var fplxDm = BWTaxCard.ConvertBWFPLXDM(fplx);
            return this.yytaxCard.GetOffLineTime(fplxDm);
        }

        public override int GetOfflineInvoiceNum()
        {
            return this.yytaxCard.GetOfflineFpNum();
        }

        public override SwjgInfo GetSwjgdm(string capwd)
        {
            var swjg = YYTaxKey.GetSwjgInfo(capwd);
            // Only the code comes from the key; the name is always empty.
            return new SwjgInfo() { SwjgDm = swjg.DM, SwjgName = string.Empty };
        }

        public override void SetSoftFolder(string softfolder)
        {
            // Only stores the value in _softfolder; nothing in this class reads it back.
            _softfolder = softfolder;
        }

        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm,string zfr)
        {
            // Same dispatch and DataBaseException-as-success rule as the overload without zfr,
            // with the operator name passed to each void call.
            switch (fplx)
            {
                case FPLX.Ptfp:
                case FPLX.Cpy:
                     {
                         try
                         {
                             return yytaxCard.WastePT(fpdm, fphm,zfr);
                         }
                         catch (YYTK.DataBaseException err)
                         {
                             logger.Info("发票作废databaseex:" + err.Message);
                             return true;
                         }
                     }
                case FPLX.Zyfp:
                    try
                    {
                        return yytaxCard.WasteZY(fpdm, fphm, zfr);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Jdc:
                    try
                    {
                        return yytaxCard.WasteJDC(fpdm, fphm,zfr);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Cpy_Js:
                case FPLX.JsFp:
                    try
                    {
                        return yytaxCard.WasteJS(fpdm, fphm,zfr);
                    }
                    catch (YYTK.DataBaseException err)
                    {
                        logger.Info("发票作废databaseex:" + err.Message);
                        return true;
                    }
                case FPLX.Cpy_ZY:
                    throw new Exception("成品油专用发票不能作废");
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
        }
        /// <summary>
        /// 税控设备配置标识，取税控设备编号
        /// </summary>
        public override string TaxCardSettingId
        {
            // The settings ID is the device ID, so it has the same lazy, mutex-guarded first read.
            get { return this.TaxDeviceID; }
        }

        /// <summary>
        /// These parameterless overrides always throw NotSupportedException; the per-type overloads
        /// above are the ones this device supports.
        /// </summary>
        public override string GetTaxDeviceNum()
        {
            throw new NotSupportedException();
        }

        public override string GetJspbh()
        {
            throw new NotSupportedException();
        }

        public override int GetKpNo()
        {
            throw new NotSupportedException();
        }

        public override string GetTaxCode()
        {
            throw new NotSupportedException();
        }

        public override int GetOffLineTime()
        {
            throw new NotSupportedException();
        }

        public override InvSimpleDetail GetFirstOffLineInv()
        {
            throw new NotSupportedException();
        }
    }
}
