/*
 * Adapts a tax-card device to the AbstractTaxDevice contract by wrapping a YYTC.YYTaxCard instance
 * and translating between that library's types and the contract models. InitSetting must run
 * first: it builds the yytaxCard field that the invoicing, printing, voiding, stock, upload and
 * query methods call, and IsInited reports whether that has happened. Nsrsbh, TaxDeviceID and
 * SKPBH are read lazily, through HX or the native JSDiskDll calls, and cached in base-class fields
 * once non-empty. CheckCertPwd stores the authority info that GetSwjgdm later returns, so that
 * order matters too. Device results pass through ConvertToFpxx, YYTCInvcodeConvert and
 * ConvertToInvVolumeApp before they leave the class.
 */
namespace peldavik.windows.dzfp.TaxDevice
{
    using System;
    using System.Diagnostics;
    using System.Collections.Generic;
    using System.Linq;

    using Models;
    using Enums;
    using System.Runtime.InteropServices;
    using YYTC;
    using YYTCSvr;
    using Hxzt;
    using peldavik.windows.dzfp.Contract;
using System.Security.Cryptography;
    using YYTK;
    using System.Drawing.Printing;
    using System.Windows.Forms;
    using System.Web;
    using System.Threading;
using Newtonsoft.Json;

    public class HXTaxCard : AbstractTaxDevice
    {
        /// <summary>
        /// Authority info cached by a successful CheckCertPwd and returned by GetSwjgdm; it stays
        /// null until such a call succeeds.
        /// </summary>
        private YYTC.Swjg SwjgInfo;
        /// <summary>
        /// Created by InitSetting; the invoicing, printing, voiding, upload and query methods all
        /// go through it, and IsInited tests it for null.
        /// </summary>
        private YYTC.YYTaxCard yytaxCard;

        /// <summary>
        /// Native entry points in JSDiskDll.dll, used only by GetHxSKPBH; OpenJsp must return a
        /// positive value before CallCmdQiYe is called.
        /// </summary>
        [DllImport("JSDiskDll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int OpenJsp();


        [DllImport("JSDiskDll.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        private static extern int CallCmdQiYe(byte param1, byte param2, byte param3, byte param4, byte param5, UInt16 param6, Byte[] pQueryData);

        public override void InitSetting(TaxCardSetting setting)
        {
            // Flattens the settings into the key/value form that YYTaxCard.CreateInstance takes;
            // margins are passed as they are, and WriteHXDB is pinned to false whatever the
            // settings hold.
            Dictionary<string, object> dics = new Dictionary<string, object>
            {
                {"password",setting.certPassword},
                {"printerNamePT",setting.PTPrinterConfig.PrinterName},
                {"printerNameZP",setting.ZPPrinterConfig.PrinterName},
                {"printerNameJDC",setting.JDCPrinterConfig.PrinterName},
                {"printerNameESC",setting.ESCPrinterConfig.PrinterName},
                {"printerLandscape",setting.bVertical},//打印时是否横向打印 true：横向   false：纵向
                {"printerLeftMarginPT",setting.PTPrinterConfig.LeftMargin},//单位cm
                {"printerTopMarginPT",setting.PTPrinterConfig.TopMargin},//单位cm
                {"printerLeftMarginZP",setting.ZPPrinterConfig.LeftMargin},//单位cm
                {"printerTopMarginZP",setting.ZPPrinterConfig.TopMargin},//单位cm
                {"printerTopMarginJDC",setting.JDCPrinterConfig.TopMargin},//单位cm 机动车
                {"printerLeftMarginJDC",setting.JDCPrinterConfig.LeftMargin},//单位cm 机动车
                {"printerTopMarginESC",setting.ESCPrinterConfig.TopMargin},//单位cm 二手车
                {"printerLeftMarginESC",setting.ESCPrinterConfig.LeftMargin},//单位cm 二手车
                {"printerNameJS",setting.JSPrinterConfig.PrinterName},
                {"printerTopMarginJS",setting.JSPrinterConfig.TopMargin},//单位cm
                {"printerLeftMarginJS",setting.JSPrinterConfig.LeftMargin},//单位cm
                {"printerNameZPQD",setting.ZPQDrinterConfig.PrinterName},
                {"printerNamePTQD",setting.PTQDrinterConfig.PrinterName},
                {"printerLeftMarginPTQD",setting.PTQDrinterConfig.LeftMargin},//单位cm
                {"printerTopMarginPTQD",setting.PTQDrinterConfig.TopMargin},//单位cm
                {"printerLeftMarginZPQD",setting.ZPQDrinterConfig.LeftMargin},//单位cm
                {"printerTopMarginZPQD",setting.ZPQDrinterConfig.TopMargin},//单位cm
                //是否含税
                {"IncludeTax",setting.ApplyTaxIncluded},
                //是否写入红信表 默认是true
                {"WriteHXDB",false}
            };
            // Every key except password is logged, so the certificate password is kept out of this
            // log line.
            logger.Info("dics:"+JsonConvert.SerializeObject(dics.Where(d => d.Key != "password").ToDictionary(d => d.Key, d => d.Value)));
            // Replaces any earlier instance, so calling InitSetting again rebuilds the device
            // wrapper from the new settings.
            this.yytaxCard = YYTC.YYTaxCard.CreateInstance(dics);
        }

        /// <summary>
        /// 得到航信设备对象
        /// </summary>
        /// <returns></returns>
        private HX Getdevice()
        {

            // Null and empty _softfolder are both passed as null, and any other value is passed
            // unchanged; a new HX instance is created on every call and nothing here caches it.
            if (string.IsNullOrEmpty(this._softfolder))
            {
                return HX.CreateInstance(null);
            }
            else return HX.CreateInstance(this._softfolder);
        }

        public override string Nsrsbh
        {
            get
            {
                // The value is cached only once it is non-empty; an empty result is queried again
                // on the next read.
                if (string.IsNullOrEmpty(this._nsrsbh))
                {
                    this._nsrsbh = this.Getdevice().TaxCode;
                }
                return this._nsrsbh;
            }
        }



        public override string TaxSoftFolder
        {
            get
            {
                // Not cached: each read creates a new HX and asks it for its directory.
                return this.Getdevice().Directory;
            }
        }

        public override string TaxDeviceID
        {
            get
            {
                if (string.IsNullOrEmpty(this._taxDeviceID))
                {
                    this._taxDeviceID = this.Getdevice().MachineNumber;
                }
                return this._taxDeviceID;
            }
        }

        public override string SKPBH
        {
            get
            {
                // GetHxSKPBH returns an empty string on any failure, so a failed read leaves the
                // cache empty and is retried next time.
                if (string.IsNullOrEmpty(this._jqbh))
                {
                    this._jqbh = HXTaxCard.GetHxSKPBH();
                }
                return this._jqbh;
            }
        }
        public override string TaxCardSettingId
        {
            get
            {
                // Joins the two lazily read values with a dot; for example, Nsrsbh "123" and
                // TaxDeviceID "45" give "123.45". Either part may be empty if the device could not
                // be read.
                return this.Nsrsbh + "." + this.TaxDeviceID;
            }
        }
        /// <summary>
        /// Reads the device number straight from the native library: it opens the device, issues
        /// three CallCmdQiYe commands in order, then decodes six bytes of the shared 256-byte
        /// buffer. Any failure is logged and turned into an empty string rather than thrown.
        /// </summary>
        private static string GetHxSKPBH()
        {
            // A named system mutex serializes these native calls across threads and processes that
            // use the same name; WaitOne sits before the try, so ReleaseMutex in finally runs only
            // after the mutex is held.
            Mutex mutex = new Mutex(false, "mutex_yyeinvoicev3_hx_calltax");
            mutex.WaitOne();
            try
            {
                byte[] queryData = new byte[256];
                // Zero or a negative value means no device was opened; the exception is caught
                // below and yields an empty result.
                if (0 >= OpenJsp())//初始化开票软件，执行后USBKey灯闪烁
                {
                    throw new Exception("没有税盘");
                }
                int iResult = 0;
                // The three commands share queryData and must each return 0; any other code aborts
                // with a message naming the failed step. Only the third call passes a non-zero
                // sixth argument, and the bytes decoded below are read after it.
                iResult = CallCmdQiYe(1, 1, 0xE3, 0, 0x14, 0, queryData);
                if (iResult != 0)
                {
                    throw new Exception("CallCmdQiYe 1 returns " + iResult);
                }

                iResult = CallCmdQiYe(1, 2, 0xE3, 0, 0x14, 0, queryData);
                if (iResult != 0)
                {
                    throw new Exception("CallCmdQiYe 2 returns " + iResult);
                }
                iResult = CallCmdQiYe(1, 3, 0xE3, 0, 0x14, 147, queryData);
                if (iResult != 0)
                {
                    throw new Exception("CallCmdQiYe 3 returns " + iResult);
                }
                // Sized 8 for BitConverter.ToUInt64; indexes 6 and 7 are never written and stay
                // zero, which keeps the value within 48 bits.
                Byte[] skpbhBytes = new Byte[8];
                // Copies buffer bytes 121 down to 116 into skpbhBytes[0..5], reversing their order. On
                // the little-endian platform the result is a 48-bit value: buffer[121] becomes the
                // least significant byte. For example, 01 02 03 04 05 06 at offsets 116..121
                // produce 0x010203040506.
                for (int i = 0; i < 6; ++i)
                {
                    skpbhBytes[i] = queryData[121 - i];
                }
                // A 48-bit value has at most 15 decimal digits, since the largest is
                // 281474976710655.
                return System.BitConverter.ToUInt64(skpbhBytes, 0).ToString();
            }
            catch (Exception ex)
            {
                // This catch covers OpenJsp, the commands and the decoding alike, so callers only
                // see an empty string and must check the log for the cause.
                logger.Error("GetHxSKPBH Message: " + ex.Message + Environment.NewLine + "StackTrace: " + ex.StackTrace + Environment.NewLine + "InnerException: " + ex.InnerException);
                return string.Empty;
            }
            finally
            {
                // Released on every path, including the early throw for a missing device, because
                // all of them run inside the try.
                mutex.ReleaseMutex();
            }
        }

        /// <summary>
        /// Copies a device invoice into the contract Fpxx; a null t, or any T other than YYTC.Fpxx,
        /// yields null, which GetFpFromDevice checks for.
        /// </summary>
        public override Fpxx ConvertToFpxx<T>(T t)
        {
            YYTC.Fpxx fp = t as YYTC.Fpxx;
            if (fp == null) return null;

            Fpxx fpxx = new Fpxx();
            fpxx.FPDM = fp.fpdm;
            fpxx.FPHM = fp.fphm;

            fpxx.FPMW = fp.MW_Plain;
            fpxx.BZ = fp.BZ_Plain;
            fpxx.JQBH = fp.jqbh;
            fpxx.JYM = fp.jym;
            // Convert.ToDateTime throws if kprq is not a parsable date; a null kprq gives
            // DateTime.MinValue.
            fpxx.KPRQ = Convert.ToDateTime(fp.kprq);
            fpxx.FHR = fp.fhr;
            fpxx.GFDZDH = fp.gfdzdh;
            fpxx.GFMC = fp.gfmc;
            fpxx.GFSH = fp.gfsh;
            fpxx.GFYHZH = fp.gfyhzh;
            fpxx.JE = Convert.ToDouble(string.IsNullOrEmpty(fp.je) ? "0" : fp.je);
            fpxx.SE = Convert.ToDouble(string.IsNullOrEmpty(fp.se) ? "0" : fp.se);
            fpxx.KPR = fp.kpr;
            fpxx.SKR = fp.skr;
            fpxx.XFDZDH = fp.xfdzdh;
            fpxx.XFMC = fp.xfmc;
            fpxx.XFSH = fp.xfsh;
            fpxx.XFYHZH = fp.xfyhzh;
            fpxx.BLUEFPDM = fp.blueFpdm;
            fpxx.BLUEFPHM = fp.blueFphm;
            fpxx.XFDZ = fp.xfdz;
            fpxx.XFDH = fp.xfdh;
            fpxx.XFYH = fp.xfyh;
            fpxx.XFZH = fp.xfzh;
            //机动车
            fpxx.CLLX = fp.cllx;
            fpxx.CPXH = fp.cpxh;
            fpxx.ZYSPMC = fp.zyspmc;
            fpxx.CD = fp.cd;
            fpxx.CLSBDH = fp.clsbdh;
            fpxx.FDJHM = fp.fdjhm;
            fpxx.JKZMSH = fp.jkzmsh;
            fpxx.SJDH = fp.sjdh;
            fpxx.XCRS = fp.xcrs;
            fpxx.DW = fp.dw;
            fpxx.HGZH = fp.hgzh;
            //二手车专票字段
            fpxx.ESC_BZ = fp.esc_bz;
            fpxx.ESC_KPR = fp.esc_kpr;
            fpxx.ESC_GFDM = fp.esc_gfdm;
            fpxx.ESC_GFDZ = fp.esc_gfdz;
            fpxx.ESC_GFDH = fp.esc_gfdh;
            fpxx.ESC_XFMC = fp.esc_xfmc;
            fpxx.ESC_XFDM = fp.esc_xfdm;
            fpxx.ESC_XFDZ = fp.esc_xfdz;
            fpxx.ESC_XFDH = fp.esc_xfdh;
            fpxx.ESC_CPZH = fp.esc_cpzh;
            fpxx.ESC_DJZH = fp.esc_djzh;

            fpxx.ESC_CLLX = fp.esc_cllx;
            fpxx.ESC_CJH = fp.esc_cjh;
            fpxx.ESC_CPXH = fp.esc_cpxh;
            fpxx.ESC_CGSMC = fp.esc_cgsmc;
            fpxx.ESC_JYMC = fp.esc_jymc;
            fpxx.ESC_JYSH = fp.esc_jysh;
            fpxx.ESC_JYDZ = fp.esc_jydz;
            fpxx.ESC_JYYHZH = fp.esc_jyyhzh;
            fpxx.ESC_JYDH = fp.esc_jydh;
            fpxx.ESC_SCMC = fp.esc_scmc;
            fpxx.ESC_SCSH = fp.esc_scsh;
            fpxx.ESC_SCDZ = fp.esc_scdz;
            fpxx.ESC_SCYHZH = fp.esc_scyhzh;
            fpxx.ESC_SCDH = fp.esc_scdh;

            //打印专用字段
            fpxx.TQM = fp.randomNum;
            List<Dictionary<YYTC.SPXX, string>> detail;
            // List lines in Qdxx are used when present and non-empty; otherwise the ordinary Mxxx
            // lines are used, and a null list leaves MXXX empty but not null.
            if (fp.Qdxx != null && fp.Qdxx.Count > 0)
            {
                detail = fp.Qdxx;
            }
            else
            {
                detail = fp.Mxxx;
            }
            fpxx.MXXX = new List<peldavik.windows.dzfp.Contract.Models.item>();
            if (detail != null)
            {
                for (int i = 0; i < detail.Count; i++)
                {
                    // Each line is a dictionary indexed directly, so every key read this way must
                    // be present or KeyNotFoundException is thrown; Spkce alone goes through
                    // TryGetMXValue instead.
                    peldavik.windows.dzfp.Contract.Models.item item = new peldavik.windows.dzfp.Contract.Models.item
                    {

                        dw = detail[i][YYTC.SPXX.Spdw],
                        ggxh = detail[i][YYTC.SPXX.Spsl],
                        se = Convert.ToDouble(string.IsNullOrEmpty(detail[i][YYTC.SPXX.Sphsje]) ? "0" : detail[i][YYTC.SPXX.Sphsje]),
                        sl = Convert.ToDouble(string.IsNullOrEmpty(detail[i][YYTC.SPXX.Spslv]) ? "0" : detail[i][YYTC.SPXX.Spslv]),
                        xmsl = Convert.ToDouble(string.IsNullOrEmpty(detail[i][YYTC.SPXX.Spxmsl]) ? "0" : detail[i][YYTC.SPXX.Spxmsl]),
                        spbm = detail[i][YYTC.SPXX.Spbbh],
                        xmdj = Convert.ToDouble(string.IsNullOrEmpty(detail[i][YYTC.SPXX.Spxmdj]) ? "0" : detail[i][YYTC.SPXX.Spxmdj]),
                        xmje = Convert.ToDouble(string.IsNullOrEmpty(detail[i][YYTC.SPXX.Spxmje]) ? "0" : detail[i][YYTC.SPXX.Spxmje]),
                        kce = TryGetMXValue(detail[i], YYTC.SPXX.Spkce)
                    };
                    // iszkh is true only for the exact string "4" in Spzkhs; every other value,
                    // including empty, gives false.
                    if (detail[i][YYTC.SPXX.Spzkhs] == "4")
                    {
                        item.iszkh = true;
                    }
                    else
                    {
                        item.iszkh = false;
                    }
                    fpxx.MXXX.Add(item);
                }
            }
            //成品油、机动车、二手车 不需要取销方地址信息
            if (fp.fplx == YYTC.FPLX.Hy_cpy)
            {
                // For Hy_cpy the combined seller fields are rebuilt by plain concatenation with no
                // separator, so xfdz "A" and xfdh "B" give "AB", overwriting the xfdzdh and xfyhzh
                // values copied above.
                fpxx.XFDZDH = fp.xfdz + fp.xfdh;
                fpxx.XFYHZH = fp.xfyh + fp.xfzh;
            }
            if(fp.fplx == YYTC.FPLX.DzfpsFp)
            {
                // IsHasofd is set only here, and only to true; other types keep the Fpxx default.
                fpxx.IsHasofd = true;
            }
            return fpxx;
        }

        public override string DownloadXXB(DateTime beginDate, DateTime endDate, string xxbbh)
        {
            // With no xxbbh the query is by date range, each date sent as an eight-digit yyyyMMdd
            // string; with an xxbbh the dates are dropped and empty strings are sent instead.
            if (string.IsNullOrEmpty(xxbbh))
            {
                return this.yytaxCard.DownloadXXB(beginDate.ToString("yyyyMMdd"), endDate.ToString("yyyyMMdd"), xxbbh);
            }
            else
            {
                return this.yytaxCard.DownloadXXB(string.Empty, string.Empty, xxbbh);
            }
        }

        public override CurrentFPDMHM GetCurFpInfo(peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            // Each branch replaces this instance; only the else branch fills it by hand, which
            // leaves EndNum at its default.
            YYTC.InvCodeNum invCodeNum = new YYTC.InvCodeNum();
            if (peldavik.windows.dzfp.Contract.Models.FPLX.Dzfp == fplx || peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Dz == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoDZ();
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp == fplx || peldavik.windows.dzfp.Contract.Models.FPLX.Cpy == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoPT();
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp == fplx || peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_ZY == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoZY();
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.Jdc == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoJDC();
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.Esc == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoESC();
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.DzfpZy == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoDZZY();//专票电子
            }
            else if (peldavik.windows.dzfp.Contract.Models.FPLX.JsFp == fplx)
            {
                invCodeNum = this.yytaxCard.GetCurFpInfoJS();
            }
            else
            {
                invCodeNum.InvNum = string.Empty;
                invCodeNum.InvTypeCode = string.Empty;
            }
            return this.YYTCInvcodeConvert(invCodeNum);
        }

        private CurrentFPDMHM YYTCInvcodeConvert(YYTC.InvCodeNum invCodeNum)
        {
            CurrentFPDMHM fpdmhm = new CurrentFPDMHM();
            fpdmhm.InvNum = invCodeNum.InvNum;
            fpdmhm.InvTypeCode = invCodeNum.InvTypeCode;
            fpdmhm.EndNum = invCodeNum.EndNum;
            return fpdmhm;
        }

        public override List<InvVolumeApp> GetFpStock()
        {
            logger.Info("begin GetFpStock");
            // Volumes with a Number of 0 or less are dropped; a null list from the device stays
            // null through ?., and ConvertToInvVolumeApp turns it into an empty list.
            List<YYTC.InvVolumeApp> invVolumeAppsHX = yytaxCard.GetFpStock()?.Where(u => u.Number > 0).ToList();
            logger.Info("end GetFpStock");
            return ConvertToInvVolumeApp(invVolumeAppsHX);
        }
        private List<InvVolumeApp> ConvertToInvVolumeApp(List<YYTC.InvVolumeApp> invVolumeAppsHX)
        {
            List<InvVolumeApp> invVolumeAppsHY = new List<InvVolumeApp>();
            if (invVolumeAppsHX == null)
            {
                return invVolumeAppsHY;
            }
            foreach (YYTC.InvVolumeApp invVolumeAppHX in invVolumeAppsHX)
            {
                InvVolumeApp invVolumeAppHY = new InvVolumeApp();
                invVolumeAppHY.FPHMStart = invVolumeAppHX.HeadCode.ToString();
                // The end number is inclusive: HeadCode 1001 with Number 50 gives FPHMStart "1001"
                // and FPHMEnd "1050".
                invVolumeAppHY.FPHMEnd = (invVolumeAppHX.HeadCode + invVolumeAppHX.Number - 1).ToString();
                invVolumeAppHY.RemainNums = invVolumeAppHX.Number;
                invVolumeAppHY.PurchaseDate = invVolumeAppHX.BuyDate;
                invVolumeAppHY.PurchaseNums = invVolumeAppHX.BuyNumber;
                // Maps the device's numeric InvType to a display label; codes not listed become
                // "未知".
                switch (invVolumeAppHX.InvType)
                {
                    case 0:
                        invVolumeAppHY.FPLX = "增值税专用发票";
                        break;
                    case 2:
                        invVolumeAppHY.FPLX = "增值税普通发票";
                        break;
                    case 51:
                        invVolumeAppHY.FPLX = "增值税电子普通发票";
                        break;
                    case 52:
                        invVolumeAppHY.FPLX = "增值税电子专用发票";
                        break;
                    case 41:
                        invVolumeAppHY.FPLX = "增值税普通发票(卷式)";
                        break;
                    case 12:
                        invVolumeAppHY.FPLX = "机动车销售统一发票";
                        break;
                    case 42:
                        invVolumeAppHY.FPLX = "二手车销售统一发票";
                        break;
                    default:
                        invVolumeAppHY.FPLX = "未知";
                        break;
                }
                invVolumeAppHY.FPDM = invVolumeAppHX.TypeCode;
                invVolumeAppHY.InvLimit = invVolumeAppHX.InvLimit;
                // SaledDate is turned into a yyyy-MM-dd string here, while PurchaseDate is copied
                // as it is.
                invVolumeAppHY.SaledDate = invVolumeAppHX.SaledDate.ToString("yyyy-MM-dd");
                invVolumeAppHY.Status = invVolumeAppHX.Status;
                invVolumeAppsHY.Add(invVolumeAppHY);
            }
            return invVolumeAppsHY;
        }

        public override string GetJspbh()
        {
            return yytaxCard.GetJspbh();
        }

        /// <summary>
        /// Throws on every call, as do GetTaxCode, GetTaxDeviceNum, GetOffLineTime(fplx),
        /// GetFirstOffLineInv(fplx), SetSoftFolder and GetOfflineInvoiceNum; the parameterless
        /// GetOffLineTime and GetFirstOffLineInv are the forms that reach the device.
        /// </summary>
        public override int GetKpNo()
        {
            throw new NotSupportedException();
        }

        public override string GetSeed(string password)
        {
            // Calls the static YYTaxCard.GetSeed, so it does not need InitSetting to have run.
            return YYTC.YYTaxCard.GetSeed();
        }

        public override string GetTaxCode()
        {
            throw new NotSupportedException();
        }

        public override string GetTaxDeviceNum()
        {
            throw new NotSupportedException();
        }

        public override bool Init(string data, string password)
        {
            // Also a static call; the result is whatever YYTaxCard.Init reports for data.
            return YYTC.YYTaxCard.Init(data);
        }

        /// <summary>
        /// 开具发票
        /// </summary>
        /// <param name="xml">开票数据</param>
        /// <param name="fplx">发票类型</param>
        public override Fpxx OpenInvoice(string xml, peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            return RetryOpenInvoice(xml, fplx);
        }

        /// <summary>
        /// With the default retryTime of 1, the invoice is attempted at most twice. Only an
        /// exception whose message contains the mismatch text is retried, after ReOpenTaxCard; each
        /// retry lowers retryTime, and at 0 the error is logged and rethrown like any other.
        /// </summary>
        public Fpxx RetryOpenInvoice(string xml, peldavik.windows.dzfp.Contract.Models.FPLX fplx, int retryTime = 1)
        {
            try
            {
                return OpenInvoiceA(xml, fplx);
            }
            catch (Exception ex)
            {
                if (ex.Message.Contains("开票和生成密文的明细数据不一致") && retryTime > 0)
                {
                    logger.Info(string.Format("开票时遇到开票和生成密文的明细数据不一致错误，将开始重试：{0}", retryTime));
                    YYTC.YYTaxCard.ReOpenTaxCard();
                    return RetryOpenInvoice(xml, fplx, retryTime - 1);
                }
                logger.Error("RetryDoOpenInvoice Message:" + ex.Message + " StackTrace:" + ex.StackTrace + " InnerException:" + ex.InnerException);
                throw ex;
            }
        }

        /// <summary>
        /// Dispatches on fplx to the matching YYTaxCard issue call and converts the result. A
        /// YYTC.DataBaseException is rethrown as the contract DatabaseException with the converted
        /// invoice attached, so the caller still gets the invoice data; other exceptions, including
        /// the unsupported-type one from default, pass through unchanged.
        /// </summary>
        public Fpxx OpenInvoiceA(string xml, peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            // Every case either replaces this instance or throws, so the empty instance itself is
            // never converted.
            YYTC.Fpxx fp = new YYTC.Fpxx();
            try
            {
                switch (fplx)
                {
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Dzfp:
                        fp = this.yytaxCard.InvoiceDZ(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp:
                        // A false second argument is passed for Ptfp, Zyfp and JsFp; the other
                        // issue calls take only the XML.
                        fp = this.yytaxCard.InvoicePT(xml, false);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp:
                        fp = this.yytaxCard.InvoiceZY(xml, false);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Jdc:
                        fp = this.yytaxCard.InvoiceJDC(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Dz:
                        fp = this.yytaxCard.InvoiceCPY_DZ(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Js:
                        fp = this.yytaxCard.InvoiceCPY_JS(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_ZY:
                        fp = this.yytaxCard.InvoiceCPY_ZY(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.JsFp:
                        fp = this.yytaxCard.InvoiceJS(xml, false);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy:
                        fp = this.yytaxCard.InvoiceCPY_PT(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Esc:
                        fp = this.yytaxCard.InvoiceESC(xml);
                        break;
                    case peldavik.windows.dzfp.Contract.Models.FPLX.DzfpZy:
                        fp = this.yytaxCard.InvoiceDZZY(xml);
                        break;
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (YYTC.DataBaseException ex)
            {
                DatabaseException exception = new DatabaseException(ex.Message);
                Fpxx fpxx = ConvertToFpxx(ex.Fp);
                fpxx.Fplx = fplx;
                exception.Fpxx = fpxx;
                throw exception;
            }
            Fpxx result = ConvertToFpxx(fp);
            // Fplx is set from the requested contract type, not derived from the device result.
            result.Fplx = fplx;
            return result;
        }

        public override void PrintInvioce(peldavik.windows.dzfp.Contract.Models.FPLX fplx, string fpdm, string fphm)
        {
            // Only these eight types print here; types such as Dzfp, DzfpZy and Cpy_Dz reach
            // default and throw.
            switch (fplx)
            {
                case peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp:
                    this.yytaxCard.PrintPTFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp:
                    this.yytaxCard.PrintZYFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Jdc:
                    this.yytaxCard.PrintJDCFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Js:
                    this.yytaxCard.PrintCPY_JSFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_ZY:
                    this.yytaxCard.PrintCPY_ZYFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.JsFp:
                    this.yytaxCard.PrintJSFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy:
                    this.yytaxCard.PrintCPY_PTFP(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Esc:
                    this.yytaxCard.PrintESCFP(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
        }

        public override void RepairFp(string fpdm, string fphm, DateTime kprq)
        {
            try
            {
                // Failures are logged and swallowed, so the caller cannot tell from this method
                // whether the repair worked.
                yytaxCard.RepairFp(fpdm, fphm, kprq);
            }
            catch (Exception ex)
            {
                logger.Error(string.Format("RepairFp{0}", ex));
            }
        }

        public override void StartUpload()
        {
            this.yytaxCard.StartUpload();

        }

        public override void StopUpload()
        {
            // Stopping calls DisposeAll on the card rather than a matching stop call.
            this.yytaxCard.DisposeAll();
        }

        public override string UploadXXB(string xml)
        {
            return yytaxCard.UploadXXB(xml);
        }

        public override bool WasteInvioce(peldavik.windows.dzfp.Contract.Models.FPLX fplx, string fpdm, string fphm)
        {
            try
            {
                // Ptfp and Cpy share WastePT, and Cpy_Js and JsFp share WasteJS; Cpy_ZY always
                // throws, and Dzfp, DzfpZy and Cpy_Dz fall to default.
                switch (fplx)
                {
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp:
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy:
                        return yytaxCard.WastePT(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp:
                        return yytaxCard.WasteZY(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Jdc:
                        return yytaxCard.WasteJDC(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Js:
                    case peldavik.windows.dzfp.Contract.Models.FPLX.JsFp:
                        return yytaxCard.WasteJS(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Esc:
                        return yytaxCard.WasteESC(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_ZY:
                        throw new Exception("成品油专用发票不能作废");
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (YYTC.DataBaseException ex)
            {
                // A YYTC.DataBaseException is logged and reported as true; any other exception,
                // including the two thrown above, reaches the caller.
                logger.Error("yytcwastedataex:" + ex.Message + System.Environment.NewLine + " stacktrace:" + ex.StackTrace);
                return true;
            }
        }


        public override CheckPassword CheckSKPKL(string skpkl, out string retMsg)
        {
            // Accepts any skpkl and always reports success with an empty message.
            retMsg = string.Empty;
            return CheckPassword.Sussess;
        }
        public override CheckPassword CheckCertPwd(string certpwd, string skpkl, out string retMsg)
        {
            try
            {
                // A non-empty DM is taken as a correct password, and the result is cached in
                // SwjgInfo for GetSwjgdm.
                YYTC.Swjg swjg = YYTC.YYTaxCard.CheckPassword(certpwd);
                if (!string.IsNullOrEmpty(swjg.DM))
                {
                    retMsg = string.Empty;
                    this.SwjgInfo = swjg;
                    return CheckPassword.Sussess;
                }
                retMsg = "金税盘口令错误";
                return CheckPassword.Passwrod_error;
            }
            catch (Exception ex)
            {
                logger.Error("YYTCCreateInstance checkpwd ex:" + ex.Message);
                // This exact message from the device library is replaced by a shorter one, and any
                // other message is passed back as it is; every failure path returns
                // Passwrod_error.
                if (ex.Message.Equals("打开税控盘失败，请检查税控盘是否插好或者证书密码是否正确"))
                {
                    retMsg = "航信盘证书口令错误";
                    return CheckPassword.Passwrod_error;
                }
                retMsg = ex.Message;
                return CheckPassword.Passwrod_error;
            }
        }

        public override Fpxx GetFpFromDevice(string fpdm, string fphm, Contract.Models.FPLX fplx)
        {
            // The contract type is mapped through ConvertFplx by its integer value, then cast to
            // the device enum before the query.
            var deviceFplx = ConvertFplx((int)fplx);
            Fpxx fpxx = ConvertToFpxx(this.yytaxCard.GetFpFromDevice(fpdm, fphm, (YYTC.FPLX)deviceFplx));
            // A null from ConvertToFpxx is returned as it is, skipping the Fplx assignment.
            if (fpxx == null)
            {
                return fpxx;
            }
            fpxx.Fplx = fplx;
            return fpxx;
        }

        public override bool IsInited()
        {
            // True once InitSetting has built yytaxCard; this does not check that the device is
            // reachable.
            return this.yytaxCard != null;
        }

        public override int GetOffLineTime(peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            throw new NotSupportedException();
        }

        public override DateTime GetDeviceTime()
        {
            return this.yytaxCard.GetDeviceTime();
        }

        public override InvSimpleDetail GetFirstOffLineInv(peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            throw new NotSupportedException();
        }

        public override OfflineInvAmount GetOfflineInvAmout(peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            // The contract type's integer value is passed as a string to ConvertToHXoffilneType to
            // pick the device invoice type.
            YYTC.InvoiceType invtype = Contract.Enums.Fplx.ConvertToHXoffilneType(((int)fplx).ToString());
            YYTC.TaxBase.OfflineInvAmount offlineInvAmount = this.yytaxCard.GetOfflineInvAmout(invtype);
            // Only InvAmount and InvTotalAmount are copied into the contract type.
            return new OfflineInvAmount() { InvAmount = offlineInvAmount.InvAmount, InvTotalAmount = offlineInvAmount.InvTotalAmount };
        }

        public override void PrintQD(peldavik.windows.dzfp.Contract.Models.FPLX fplx, string fpdm, string fphm)
        {
            // Only Ptfp and Zyfp have list printing here; every other type throws, with a message
            // built by FPLXExtern.GetName rather than ToString.
            switch (fplx)
            {
                case peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp:
                    yytaxCard.PrintPTQD(fpdm, fphm);
                    break;
                case peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp:
                    yytaxCard.PrintZYQD(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + Contract.Models.FPLXExtern.GetName(fplx));
            }
        }

        public override int GetOffLineTime()
        {
            try
            {
                // Any exception is turned into 0, so a failed read and a real zero look the same
                // to the caller.
                return this.yytaxCard.GetOffLineTime();
            }
            catch (Exception ex)
            {
                return 0;
            }

        }

        public override InvSimpleDetail GetFirstOffLineInv()
        {
            logger.Info("start GetFirstOffLineInv");
            YYTC.TaxBase.InvSimpleDetail invSimple = this.yytaxCard.GetFirstOffLineInv();
            // The raw device result is logged as JSON before its four fields are copied into the
            // contract type.
            logger.Info("getinv:" + JsonConvert.SerializeObject(invSimple));
            return new InvSimpleDetail
            {
                Index = invSimple.Index,
                OffTime = invSimple.OffTime,
                TypeCode = invSimple.TypeCode,
                InvNo = invSimple.InvNo
            };
        }

        public override void CancelXXB(string xxbbh)
        {
            this.yytaxCard.CancelXXB(xxbbh);
        }

        public override SwjgInfo GetSwjgdm(string capwd)
        {
            // Returns the authority cached by the last successful CheckCertPwd rather than
            // querying the device.
            YYTC.Swjg swjg = this.SwjgInfo;
            logger.Info("获取到主管机关信息：" + JsonConvert.SerializeObject(SwjgInfo));
            return new SwjgInfo { SwjgDm = swjg.DM, SwjgName = swjg.MC };
        }

        public override void SetSoftFolder(string softfolder)
        {
            throw new NotSupportedException();
        }

        public override int GetOfflineInvoiceNum()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Same dispatch and DataBaseException handling as the three-argument WasteInvioce.
        /// </summary>
        public override bool WasteInvioce(peldavik.windows.dzfp.Contract.Models.FPLX fplx, string fpdm, string fphm, string zfr)
        {
            try
            {
                switch (fplx)
                {
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Ptfp:
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy:
                        return yytaxCard.WastePT(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Zyfp:
                        return yytaxCard.WasteZY(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Jdc:
                        return yytaxCard.WasteJDC(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_Js:
                    case peldavik.windows.dzfp.Contract.Models.FPLX.JsFp:
                        return yytaxCard.WasteJS(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Esc:
                        return yytaxCard.WasteESC(fpdm, fphm);
                    case peldavik.windows.dzfp.Contract.Models.FPLX.Cpy_ZY:
                        throw new Exception("成品油专用发票不能作废");
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (YYTC.DataBaseException ex)
            {
                logger.Error("yytcwastedataex:" + ex.Message + System.Environment.NewLine + " stacktrace:" + ex.StackTrace);
                return true;
            }
        }
    }
}
