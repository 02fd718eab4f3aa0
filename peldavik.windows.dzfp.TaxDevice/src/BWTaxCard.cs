/*
 * Wraps the EVNOLIO tax device library behind the AbstractTaxDevice contract. InitSetting flattens
 * a TaxCardSetting into a keyed dictionary and creates yytaxCard, and the issue, print, waste,
 * stock, offline, list and upload calls all go through that instance. Password checks, seed, init,
 * taxpayer number and tax office lookups call static YYTaxDevice members instead. Init, CheckSKPKL
 * and InitSetting store the panel password in SKPKL, which Nsrsbh later passes to the library.
 * Most calls pick a device routine by switching on the contract FPLX value and throw for a kind
 * without a case, and library invoices are mapped field by field into the contract Fpxx by
 * ConvertToFpxx.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using peldavik.windows.dzfp.Contract.Models;
using EVNOLIO;
namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// Adapter over the EVNOLIO device library; every instance call goes through yytaxCard, which
    /// exists only after InitSetting has run, so calling other members first fails on a null field.
    /// </summary>
    public class BWTaxCard : AbstractTaxDevice
    {
        /// <summary>
        /// Calling InitSetting again replaces this with a new instance built from the new settings,
        /// and IsInited only tests it for null.
        /// </summary>
        EVNOLIO.YYTaxDevice yytaxCard;

        /// <summary>
        /// Passes null instead of an empty string when no folder has been set through
        /// SetSoftFolder, so an unset folder and an empty one are handled alike; CreateInstance is
        /// called on every use.
        /// </summary>
        private Hxzt.BW GetBW()
        {
            if (string.IsNullOrEmpty(_softfolder))
            {
                return Hxzt.BW.CreateInstance(null);
            }
            return Hxzt.BW.CreateInstance(_softfolder);
        }
        /// <summary>
        /// 纳税人识别号
        /// </summary>
        public override string Nsrsbh
        {
            get
            {
                // Only a non-empty result is cached; an empty answer is not stored, so the library
                // is asked again on the next read, each time with the current SKPKL.
                if (string.IsNullOrEmpty(this._nsrsbh))
                {
                    this._nsrsbh = EVNOLIO.YYTaxDevice.GetNsrsbh(this.SKPKL);
                }
                return this._nsrsbh;
            }
        }

        /// <summary>
        /// 税控软件目录
        /// </summary>
        public override string TaxSoftFolder
        {
            // Not cached, unlike TaxDeviceID, so it follows the folder most recently given to
            // SetSoftFolder.
            get { return GetBW().Directory; }
        }

        /// <summary>
        /// 增值税税控设备ID
        /// </summary>
        public override string TaxDeviceID
        {
            get
            {
                // Once a non-empty ID is cached, a later SetSoftFolder call no longer changes what
                // this returns.
                if (string.IsNullOrEmpty(this._taxDeviceID))
                {
                    this._taxDeviceID = GetBW().Skpbh;
                }
                return this._taxDeviceID;
            }
        }

        /// <summary>
        /// 税控盘bh
        /// </summary>
        public override string SKPBH
        {
            // SKPBH and TaxCardSettingId both return the same cached device ID.
            get { return TaxDeviceID; }
        }

        /// <summary>
        /// 增值税开票设备配置模板这里称为模板编号
        /// </summary>
        public override string TaxCardSettingId
        {
            get { return TaxDeviceID; }
        }

        /// <summary>
        /// 下载销项清单文件
        /// </summary>
        /// <param name="beginDate">起始时间</param>
        /// <param name="endDate">终止时间</param>
        /// <param name="xxbbh">销项清单文件编号</param>
        /// <returns>成功下载，则返回下载的文件名</returns>
        public override string DownloadXXB(DateTime beginDate, DateTime endDate, string xxbbh)
        {
            // With no list number the query is by date range, each date sent as eight digits in
            // yyyyMMdd order; with a number the dates are sent empty and only the number selects
            // the list.
            if (string.IsNullOrEmpty(xxbbh))
            {
                return yytaxCard.DownloadXXB(beginDate.ToString("yyyyMMdd"),
                    endDate.ToString("yyyyMMdd"), xxbbh);
            }
            else
            {
                return yytaxCard.DownloadXXB(string.Empty, string.Empty, xxbbh);
            }
        }

        /// <summary>
        /// 获取当前票种的发票代码号码
        /// </summary>
        /// <param name="fplx">发票票种</param>
        /// <returns></returns>
        public override CurrentFPDMHM GetCurFpInfo(peldavik.windows.dzfp.Contract.Models.FPLX fplx)
        {
            InvCodeNum fpinfo;
            // Paper and listed variants of a kind share one query, e.g. Cpy reads
            // the same counter as Ptfp.
            switch (fplx)
            {
                case FPLX.Dzfp:
                case FPLX.Cpy_Dz:
                    fpinfo = yytaxCard.GetCurFpInfoDZ();
                    break;
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    fpinfo = yytaxCard.GetCurFpInfoPT();
                    break;
                case FPLX.Zyfp:
                case FPLX.Cpy_ZY:
                    fpinfo = yytaxCard.GetCurFpInfoZY();
                    break;
                case FPLX.Jdc:
                    fpinfo = yytaxCard.GetCurFpInfoJDC();
                    break;
                case FPLX.Esc:
                    fpinfo = yytaxCard.GetCurFpInfoESC();
                    break;
                case FPLX.DzfpZy:
                    fpinfo = yytaxCard.GetCurFpInfoDZZY();
                    break;
                case FPLX.JsFp:
                    fpinfo = yytaxCard.GetCurFpInfoJS();
                    break;
                default:
                    fpinfo.InvNum = string.Empty;
                    fpinfo.InvTypeCode = string.Empty;
                    throw new Exception("不支持该票种的预览");
            }
            // Reached only after one of the cases filled fpinfo, since the default branch throws.
            logger.Info("预览到代码号号码：" + fpinfo.InvTypeCode + "," + fpinfo.InvNum);
            return EVNOLIOInvcodeConvert(fpinfo);
        }


        /// <summary>
        /// Copies just the code and number, the only two fields the contract type carries.
        /// </summary>
        private CurrentFPDMHM EVNOLIOInvcodeConvert(InvCodeNum invCode)
        {
            return new CurrentFPDMHM()
            {
                InvTypeCode = invCode.InvTypeCode,
                InvNum = invCode.InvNum
            };
        }

        /// <summary>
        /// 获取发票库存
        /// </summary>
        /// <returns></returns>
        public override List<InvVolumeApp> GetFpStock()
        {
            // Keeps volumes whose remaining count syfs parses above zero; text that fails to parse
            // leaves 0 and is dropped too, so "0" and "" are excluded while "12" is kept.
            List<EVNOLIO.InvVolumeApp> invVolumeAppsBW = this.yytaxCard.GetFpStock().Where(u =>
            {
                double syfpfs;
                double.TryParse(u.syfs, out syfpfs);
                return syfpfs > 0;
            }).ToList();
            return ConvertToInvVolumeApp(invVolumeAppsBW);
        }
        private List<InvVolumeApp> ConvertToInvVolumeApp(List<EVNOLIO.InvVolumeApp> invVolumeAppsBW)
        {
            List<InvVolumeApp> appInfos = new List<InvVolumeApp>();
            foreach (EVNOLIO.InvVolumeApp invVolumeAppBW in invVolumeAppsBW)
            {
                InvVolumeApp appInfo = new InvVolumeApp();
                // Start of the unused range is start number plus issued count minus remaining
                // count: with qshm 1001, fpfs 50 and syfs 20, thirty are used, so 1001 + 50 - 20 =
                // 1031. Any non-numeric field makes int.Parse throw and aborts the whole
                // conversion.
                var fphmStart = int.Parse(invVolumeAppBW.qshm) + int.Parse(invVolumeAppBW.fpfs) - int.Parse(invVolumeAppBW.syfs);
                appInfo.FPHMStart = fphmStart.ToString();
                appInfo.FPHMEnd = invVolumeAppBW.zzhm;
                appInfo.RemainNums = int.Parse(invVolumeAppBW.syfs);
                // Throws FormatException unless lgrq is exactly eight digits in yyyyMMdd order.
                appInfo.PurchaseDate = DateTime.ParseExact(invVolumeAppBW.lgrq, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                appInfo.PurchaseNums = int.Parse(invVolumeAppBW.fpfs);
                // A code outside the seven listed leaves the kind name empty instead of failing.
                switch (invVolumeAppBW.fplxdm)
                {
                    case "004": appInfo.FPLX = "增值税专用发票"; break;
                    case "007": appInfo.FPLX = "增值税普通发票"; break;
                    case "028": appInfo.FPLX = "增值税电子专用发票"; break;
                    case "026": appInfo.FPLX = "增值税电子普通发票"; break;
                    case "025": appInfo.FPLX = "增值税普通发票(卷式)"; break;
                    case "005": appInfo.FPLX = "机动车销售统一发票"; break;
                    case "006": appInfo.FPLX = "二手车销售统一发票"; break;
                    default: appInfo.FPLX = ""; break;

                }

                // Parsed with the current culture; empty or non-numeric text throws.
                appInfo.InvLimit = double.Parse(invVolumeAppBW.dzkpxe);
                appInfo.SaledDate = "";
                appInfo.Status = '\0';
                appInfo.FPDM = invVolumeAppBW.fpdm;
                appInfos.Add(appInfo);
            }
            return appInfos;
        }
        /// <summary>
        /// 获取种子信息
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public override string GetSeed(string password)
        {
            // Null and empty are rejected here, before the library is called.
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }

            return EVNOLIO.YYTaxDevice.GetSeed(password);
        }

        /// <summary>
        /// 初始化税控盘
        /// </summary>
        /// <param name="data"></param>
        /// <param name="password"></param>
        /// <returns>成功返回true,失败返回false</returns>
        public override bool Init(string data, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }
            // Stored before the device call, so SKPKL holds the new password even when Init
            // returns false or throws.
            this.SKPKL = password;
            return EVNOLIO.YYTaxDevice.Init(data, password);
        }

        public bool CheckProcess(string processName)
        {
            // ProcessName carries no .exe suffix, and == compares case-sensitively, so only an
            // exact name match counts.
            return Process.GetProcesses().Any(x => x.ProcessName == processName);
        }

        /// <summary>
        /// 开具发票
        /// </summary>
        /// <param name="xml">发票xml</param>
        /// <param name="fplx">发票票种</param>
        /// <returns>发票XML结构的发票格式转化类</returns>
        public override Fpxx OpenInvoice(string xml, FPLX fplx)
        {
            // Checked before any device call, so nothing reaches the device when this throws.
            if (this.CheckProcess("newskkp") || this.CheckProcess("DbillSoft") || this.CheckProcess("UbillSoft"))
            {
                throw new Exception("检测到助手和税控软件同时打开，存在冲突，请关闭开票软件后 ，重新启动服务");
            }
            // Every case overwrites this, and the default case throws before it could be used.
            EVNOLIO.Print.Fpxx fp = new EVNOLIO.Print.Fpxx();
            try
            {
                switch (fplx)
                {
                    case FPLX.Dzfp:
                        fp = yytaxCard.InvoiceDZ(xml);
                        break;
                    case FPLX.DzfpZy:
                        fp = yytaxCard.InvoiceDZZY(xml);
                        break;
                    case FPLX.Ptfp:
                        fp = yytaxCard.InvoicePT(xml,false);
                        break;
                    case FPLX.Zyfp:
                        fp = yytaxCard.InvoiceZY(xml,false);
                        break;
                    case FPLX.Jdc:
                        fp = yytaxCard.InvoiceJDC(xml);
                        break;
                    case FPLX.Cpy_Dz:
                        fp = yytaxCard.InvoiceCPY_DZ(xml);
                        break;
                    case FPLX.Cpy_Js:
                        fp = yytaxCard.InvoiceCPY_JS(xml);
                        break;
                    case FPLX.Cpy_ZY:
                        fp = yytaxCard.InvoiceCPY_ZY(xml);
                        break;
                    case FPLX.JsFp:
                        fp = yytaxCard.InvoiceJS(xml);
                        break;
                    case FPLX.Cpy:
                        fp= yytaxCard.InvoiceCPY_PT(xml);
                        break;
                    case FPLX.Esc:
                        fp = yytaxCard.InvoiceESC(xml);
                        break;
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (EVNOLIO.DataBaseException dataEx)
            {
                // The library exception still carries the invoice the device produced; it is
                // converted and attached so the caller gets both the message and the invoice data.
                // The original exception is not kept as an inner exception.
                DatabaseException databaseex = new DatabaseException(dataEx.Message);
                var fpxx = ConvertToFpxx<EVNOLIO.Print.Fpxx>(dataEx.Fp);
                fpxx.Fplx = fplx;
                databaseex.Fpxx = fpxx;
                throw databaseex;
            }
            // Fplx comes from the requested kind, not from the device result.
            var info = ConvertToFpxx<EVNOLIO.Print.Fpxx>(fp);
            info.Fplx = fplx;
            return info;

        }

        /// <summary>
        /// 发票打印
        /// </summary>
        /// <param name="fplx"></param>
        /// <param name="fpdm"></param>
        /// <param name="fphm"></param>
        public override void PrintInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // Dzfp, DzfpZy and Cpy_Dz have no case here and throw.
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
                case FPLX.Esc:
                    yytaxCard.PrintESCFP(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());

            }
        }

        /// <summary>
        /// 补单
        /// </summary>
        /// <param name="fphm"></param>
        /// <param name="kprq"></param>
        public override void RepairFp(string fpdm,string fphm, DateTime kprq)
        {
            // Only logs; no device call is made and the arguments are ignored.
            logger.Info("百望无需repairdb");
        }

        /// <summary>
        /// 开启自动上传
        /// </summary>
        public override void StartUpload()
        {
            yytaxCard.StartUpload();
        }
        /// <summary>
        /// 停止自动上传
        /// </summary>
        public override void StopUpload()
        {
            yytaxCard.StopUpload();
        }
        /// <summary>
        /// 销项数据上传
        /// </summary>
        /// <param name="xml">Xml数据包</param>
        /// <returns></returns>
        public override string UploadXXB(string xml)
        {
            return yytaxCard.UploadXXB(xml);
        }

        /// <summary>
        /// 发票作废
        /// </summary>
        /// <param name="fplx">发票票种</param>
        /// <param name="fpdm">发票代码</param>
        /// <param name="fphm">发票号码</param>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // DzfpZy and Dzfp have no case here and fall to the default throw.
            try
            {
                // Cpy shares the Ptfp routine and Cpy_Js shares the JsFp one; Cpy_ZY throws its
                // own message.
                switch (fplx)
                {
                    case FPLX.Ptfp:
                    case FPLX.Cpy:
                        return yytaxCard.WastePT(fpdm, fphm);
                    case FPLX.Zyfp:
                        return yytaxCard.WasteZY(fpdm, fphm);
                    case FPLX.Jdc:
                        return yytaxCard.WasteJDC(fpdm, fphm);
                    case FPLX.Cpy_Js:
                    case FPLX.JsFp:
                        return yytaxCard.WasteJS(fpdm, fphm);
                    case FPLX.Esc:
                        return yytaxCard.WasteESC(fpdm, fphm);
                    case FPLX.Cpy_ZY:
                        throw new Exception("成品油专用发票不能作废");
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());

                }
            }
            catch (EVNOLIO.DataBaseException dbex)
            {
                // A library DataBaseException is logged with its stack trace and reported as a
                // successful waste; other exceptions, including the ones thrown by the switch,
                // propagate.
                logger.Error("bwwasetedataex:" + dbex.Message + Environment.NewLine + "stacktrace:" + dbex.StackTrace);
                return true;
            }

        }

        /// <summary>
        /// 转化为Fpxx类型为了验证发票信心
        /// </summary>
        /// <param name="t">发票实体类</param>
        /// <returns></returns>
        public override Fpxx ConvertToFpxx<T>(T t)
        {
            // Any type other than EVNOLIO.Print.Fpxx, or null, yields null.
            EVNOLIO.Print.Fpxx fpxxsc = t as EVNOLIO.Print.Fpxx;
            if (fpxxsc == null)
            {
                return null;
            }
            //正常的发票信息
            Fpxx fpxx = new Fpxx();

            fpxx.FPDM = fpxxsc.fpdm;
            fpxx.FPHM = fpxxsc.fphm;
            fpxx.FPMW = fpxxsc.mw;
            fpxx.BZ = fpxxsc.bz;
            fpxx.JQBH = fpxxsc.Skpbh;
            fpxx.JYM = fpxxsc.jym;
            fpxx.KPRQ = Convert.ToDateTime(fpxxsc.KPRQ);
            fpxx.FHR = fpxxsc.fhr;
            fpxx.GFDZDH = fpxxsc.gfdzdh;
            fpxx.GFMC = fpxxsc.gfmc;
            fpxx.GFSH = fpxxsc.gfsh;
            fpxx.GFYHZH = fpxxsc.gfyhzh;
            fpxx.JE = Convert.ToDouble(String.IsNullOrEmpty(fpxxsc.je) ? "0" : fpxxsc.je);
            fpxx.SE = Convert.ToDouble(string.IsNullOrEmpty(fpxxsc.se) ? "0" : fpxxsc.se);
            fpxx.KPR = fpxxsc.kpr;
            fpxx.SKR = fpxxsc.skr;
            fpxx.XFDZDH = fpxxsc.xfdzdh;
            fpxx.XFMC = fpxxsc.xfmc;
            fpxx.XFSH = fpxxsc.xfsh;
            fpxx.XFYHZH = fpxxsc.xfyhzh;
            fpxx.BLUEFPDM = fpxxsc.blueFpdm;
            fpxx.BLUEFPHM = fpxxsc.blueFphm;
            fpxx.XFDZ = fpxxsc.xfdz;
            fpxx.XFDH = fpxxsc.xfdh;
            fpxx.XFYH = fpxxsc.xfyh;
            fpxx.XFZH = fpxxsc.xfzh;
            fpxx.CLLX = fpxxsc.cllx;
            fpxx.CPXH = fpxxsc.cpxh;
            fpxx.ZYSPMC = fpxxsc.zyspmc;
            fpxx.CD = fpxxsc.cd;
            fpxx.CLSBDH = fpxxsc.clsbdh;
            fpxx.FDJHM = fpxxsc.fdjhm;
            fpxx.JKZMSH = fpxxsc.jkzmsh;
            fpxx.SJDH = fpxxsc.sjdh;
            fpxx.XCRS = fpxxsc.xcrs;
            fpxx.DW = fpxxsc.dw;
            fpxx.HGZH = fpxxsc.hgzh;

            fpxx.ESC_BZ = fpxxsc.esc_bz;
            fpxx.ESC_KPR = fpxxsc.esc_kpr;
            fpxx.ESC_GFDM = fpxxsc.esc_gfdm;
            fpxx.ESC_GFDZ = fpxxsc.esc_gfdz;
            fpxx.ESC_GFDH = fpxxsc.esc_gfdh;
            fpxx.ESC_XFMC = fpxxsc.esc_xfmc;
            fpxx.ESC_XFDM = fpxxsc.esc_xfdm;
            fpxx.ESC_XFDZ = fpxxsc.esc_xfdz;
            fpxx.ESC_XFDH = fpxxsc.esc_xfdh;
            fpxx.ESC_CPZH = fpxxsc.esc_cpzh;
            fpxx.ESC_DJZH = fpxxsc.esc_djzh;
            fpxx.ESC_CLLX = fpxxsc.esc_cllx;
            fpxx.ESC_CJH = fpxxsc.esc_cjh;
            fpxx.ESC_CPXH = fpxxsc.esc_cpxh;
            fpxx.ESC_CGSMC = fpxxsc.esc_cgsmc;
            fpxx.ESC_JYMC = fpxxsc.esc_jymc;
            fpxx.ESC_JYSH = fpxxsc.esc_jysh;
            fpxx.ESC_JYDZ = fpxxsc.esc_jydz;
            fpxx.ESC_JYYHZH = fpxxsc.esc_jyyhzh;
            fpxx.ESC_JYDH = fpxxsc.esc_jydh;
            fpxx.ESC_SCMC = fpxxsc.esc_scmc;
            fpxx.ESC_SCSH = fpxxsc.esc_scsh;
            fpxx.ESC_SCDZ = fpxxsc.esc_scdz;
            fpxx.ESC_SCYHZH = fpxxsc.esc_scyhzh;
            fpxx.ESC_SCDH = fpxxsc.esc_scdh;

            List<Dictionary<EVNOLIO.Print.SPXX, string>> mxxx;
            // Line items come from Qdxx when it has entries, otherwise from Mxxx; the two lists
            // are never merged.
            if (fpxxsc.Qdxx != null && fpxxsc.Qdxx.Count > 0)
            {
                mxxx = fpxxsc.Qdxx;
            }
            else
            {
                mxxx = fpxxsc.Mxxx;
            }
            fpxx.MXXX = new List<item>();
            // MXXX is always a list, left empty when the chosen source is null.
            if (mxxx != null)
            {
                for (int i = 0; i < mxxx.Count; i++)
                {
                    // Every key except SPXX_KCE is read with the dictionary indexer, so a line
                    // missing any of them throws KeyNotFoundException; kce goes through
                    // TryGetMXValue instead. Empty numeric text becomes 0.
                    item mx = new item()
                    {
                        dw = mxxx[i][EVNOLIO.Print.SPXX.SPXX_DW],
                        ggxh = mxxx[i][EVNOLIO.Print.SPXX.SPXX_GGXH],
                        se = Convert.ToDouble(string.IsNullOrEmpty(mxxx[i][EVNOLIO.Print.SPXX.SPXX_SE]) ? "0" : mxxx[i][EVNOLIO.Print.SPXX.SPXX_SE]),
                        sl = Convert.ToDouble(string.IsNullOrEmpty(mxxx[i][EVNOLIO.Print.SPXX.SPXX_SL]) ? "0" : mxxx[i][EVNOLIO.Print.SPXX.SPXX_SL]),
                        xmsl = Convert.ToDouble(string.IsNullOrEmpty(mxxx[i][EVNOLIO.Print.SPXX.SPXX_SPSL]) ? "0" : mxxx[i][EVNOLIO.Print.SPXX.SPXX_SPSL]),
                        spbm = mxxx[i][EVNOLIO.Print.SPXX.SPXX_SPBM],
                        xmdj = Convert.ToDouble(string.IsNullOrEmpty(mxxx[i][EVNOLIO.Print.SPXX.SPXX_DJ]) ? "0" : mxxx[i][EVNOLIO.Print.SPXX.SPXX_DJ]),
                        xmje = Convert.ToDouble(string.IsNullOrEmpty(mxxx[i][EVNOLIO.Print.SPXX.SPXX_JE]) ? "0" : mxxx[i][EVNOLIO.Print.SPXX.SPXX_JE]),
                        kce = TryGetMXValue<EVNOLIO.Print.SPXX>(mxxx[i], EVNOLIO.Print.SPXX.SPXX_KCE)

                    };
                    // Only the exact text "2" sets iszkh; any other value, including empty, clears
                    // it.
                    if (mxxx[i][EVNOLIO.Print.SPXX.SPXX_FPHXZ] == "2")
                    {
                        mx.iszkh = true;
                    }
                    else
                    {
                        mx.iszkh = false;
                    }
                    fpxx.MXXX.Add(mx);
                }
            }
            fpxx.TQM = fpxxsc.tqm;
            // IsHasofd is set only for this one library kind and otherwise keeps its default.
            if (fpxxsc.fplx == EVNOLIO.Print.FPLX.FPLX_DZFPCY_ZZSPTFP)
            {
                fpxx.IsHasofd = true;
            }
            return fpxx;
        }

        /// <summary>
        /// 校验税控盘口令
        /// </summary>
        /// <param name="skpkl"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override CheckPassword CheckSKPKL(string skpkl, out string retMsg)
        {
            // Only the success branch stores the password and calls RegisterDevice; a wrong or
            // unknown result leaves SKPKL unchanged.
            CheckPasswordResult result = YYTaxDevice.CheckSkpkl(skpkl, out retMsg);
            switch (result)
            {
                case CheckPasswordResult.PasswordError:
                    return CheckPassword.Passwrod_error;
                case CheckPasswordResult.Unkownerr:
                    return CheckPassword.Error_unknown;
                case CheckPasswordResult.Sussess:
                    this.SKPKL = skpkl;
                    EVNOLIO.YYTaxDevice.RegisterDevice(skpkl);
                    return CheckPassword.Sussess;
                default:
                    return CheckPassword.Error_unknown;
            }
        }

        /// <summary>
        /// 校验ca证书密码
        /// </summary>
        /// <param name="certpwd"></param>
        /// <param name="skpkl"></param>
        /// <param name="retMsg"></param>
        /// <returns></returns>
        public override CheckPassword CheckCertPwd(string certpwd, string skpkl, out string retMsg)
        {
            // The library takes the panel password first and the certificate password second.
            // Unknowncerterr is reported as a password error, not an unknown one, and CAPassword
            // is not updated here even on success.
            CheckPasswordResult result = EVNOLIO.YYTaxDevice.CheckCertPassword(skpkl, certpwd, out retMsg);
            switch (result)
            {
                case CheckPasswordResult.PasswordError:
                    return CheckPassword.Passwrod_error;
                case CheckPasswordResult.Unknowncerterr:
                    return CheckPassword.Passwrod_error;
                case CheckPasswordResult.Sussess:
                    return CheckPassword.Sussess;
                case CheckPasswordResult.Unkownerr:
                    return CheckPassword.Error_unknown;
                default:
                    return CheckPassword.Error_unknown;

            }
        }

        /// <summary>
        /// 从发票代码号码获取发票信息
        /// </summary>
        /// <param name="fpdm"></param>
        /// <param name="fphm"></param>
        public override Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx)
        {
            // ConvertFplx maps the contract kind's integer value, and the result is cast to the
            // library enum without a range check.
            int bwfplx = ConvertFplx((int)fplx);
            EVNOLIO.Print.Fpxx fpxx = yytaxCard.GetFpFromDevice(fpdm, fphm, (EVNOLIO.Print.FPLX)bwfplx);
            Fpxx retfpxx = ConvertToFpxx<EVNOLIO.Print.Fpxx>(fpxx);
            // Null when the device returned nothing, so Fplx is only set on a real result.
            if (retfpxx == null)
            {
                return null;
            }
            retfpxx.Fplx = fplx;
            return retfpxx;
        }

        /// <summary>
        /// 判断是否已经初始化
        /// </summary>
        /// <returns></returns>
        public override bool IsInited()
        {
            // Returns true once InitSetting has created yytaxCard.
            return this.yytaxCard != null;
        }

        /// <summary>
        /// Null becomes empty so every string value put into the device dictionary is non-null;
        /// other text passes unchanged.
        /// </summary>
        private static string EnsureIsString(string strContent)
        {
            if (String.IsNullOrEmpty(strContent))
            {
                return string.Empty;
            }
            return strContent;
        }
        /// <summary>
        /// 初始化百望设置
        /// </summary>
        /// <param name="setting"></param>
        public override void InitSetting(TaxCardSetting setting)
        {
            // Logs address and port before anything is validated or created.
            logger.Info(string.Format("uplodaaddr:{0},port:{1}",setting.ipAddress,setting.port));
            // Stored before the device is created, so SKPKL and CAPassword change even if
            // CreateInstance throws.
            this.CAPassword = setting.certPassword;
            this.SKPKL = setting.password;
            // Keys are the names the library reads; port, margins and the orientation flag go in
            // as their own types, not strings. Each printer config is dereferenced, so a config
            // set to null throws NullReferenceException before the device is created.
            var dic = new Dictionary<string, object>
            {
                {"directory",EnsureIsString(setting.directory)},
                {"password",EnsureIsString(setting.password)},
                {"certPassword",EnsureIsString(setting.certPassword)},
                {"czy",EnsureIsString(setting.czy)},
                {"ipAddress",EnsureIsString(setting.ipAddress)},
                {"port",setting.port},
                {"servicePath",EnsureIsString(setting.servicePath)},
                {"printerNamePT",EnsureIsString(setting.PTPrinterConfig.PrinterName)},
                {"printerNameZP",EnsureIsString(setting.ZPPrinterConfig.PrinterName)},
                {"printerNameJDC",EnsureIsString(setting.JDCPrinterConfig.PrinterName)},
                { "printerNameESC",EnsureIsString(setting.ESCPrinterConfig.PrinterName)},
                {"printerLandscape",setting.bVertical},
                {"printerLeftMarginPT", setting.PTPrinterConfig.LeftMargin},
                {"printerTopMarginPT", setting.PTPrinterConfig.TopMargin},
                {"printerLeftMarginZP", setting.ZPPrinterConfig.LeftMargin},
                {"printerTopMarginZP", setting.ZPPrinterConfig.TopMargin},
                {"printerTopMarginJDC", setting.JDCPrinterConfig.TopMargin},
                {"printerLeftMarginJDC", setting.JDCPrinterConfig.LeftMargin},
                {"printerTopMarginESC", setting.ESCPrinterConfig.TopMargin},
                {"printerLeftMarginESC", setting.ESCPrinterConfig.LeftMargin},
                {"printerNameJS",EnsureIsString(setting.JSPrinterConfig.PrinterName) },
                {"printerTopMarginJS", setting.JSPrinterConfig.TopMargin},
                {"printerLeftMarginJS", setting.JSPrinterConfig.LeftMargin},
                {"printerNameZPQD",EnsureIsString(setting.ZPQDrinterConfig.PrinterName)},
                {"printerNamePTQD",EnsureIsString(setting.PTQDrinterConfig.PrinterName)},
                {"printerLeftMarginPTQD", setting.PTQDrinterConfig.LeftMargin},
                {"printerTopMarginPTQD", setting.PTQDrinterConfig.TopMargin},
                {"printerLeftMarginZPQD", setting.ZPQDrinterConfig.LeftMargin},
                {"printerTopMarginZPQD", setting.ZPQDrinterConfig.TopMargin}
            };
            // Masking a copy keeps the real passwords in dic for the device; masking dic itself
            // would hand the asterisks to the library.
            var logDic = new Dictionary<string, object>(dic);
            logDic["password"] = "******";
            logDic["certPassword"] = "******";
            logger.Info("dics:"+Newtonsoft.Json.JsonConvert.SerializeObject(logDic));
            // From here on IsInited returns true.
            yytaxCard = EVNOLIO.YYTaxDevice.CreateInstance(dic);

        }

        public override int GetOffLineTime(FPLX fplx)
        {
            // Kinds without a mapping yield empty text, which is passed to the device unchanged;
            // Cpy, for example, is sent the same code as Ptfp.
            var fplxDm = ConvertToBWInoviceType(fplx);
            return yytaxCard.GetOffLineTime(fplxDm);
        }
        public override DateTime GetDeviceTime()
        {
            return yytaxCard.GetDeviceTime();
        }

        /// <summary>
        /// Looks up a public property on the static type T, not the runtime type; an unknown name
        /// makes GetProperty return null and the GetValue call throw NullReferenceException.
        /// </summary>
        private object GetPropetyVal<T>(T t, string propName)
        {
            return typeof(T).GetProperty(propName).GetValue(t, null);
        }
        public override InvSimpleDetail GetFirstOffLineInv(FPLX fplx)
        {
            // Same kind mapping as GetOffLineTime; the four fields are copied as returned.
            var fplxdm = ConvertToBWInoviceType(fplx);
            var detailBw = this.yytaxCard.GetFirstOffLineInv(fplxdm);
            return new InvSimpleDetail
            {
                Index = detailBw.Index,
                OffTime = detailBw.OffTime,
                TypeCode = detailBw.TypeCode,
                InvNo = detailBw.InvNo
            };
        }

        private OfflineInvAmount ConvertOfflineInvAmount(EVNOLIO.OfflineInvAmount offline)
        {
            return new OfflineInvAmount { InvAmount = offline.InvAmount, InvTotalAmount = offline.InvTotalAmount };
        }
        public override OfflineInvAmount GetOfflineInvAmout(FPLX fplx)
        {
            string invTypeCode = ConvertToBWInoviceType(fplx);
            var offline = yytaxCard.GetOfflineInvAmout(invTypeCode);
            return ConvertOfflineInvAmount(offline);
        }

        public override void PrintQD(FPLX fplx, string fpdm, string fphm)
        {
            // Only Ptfp and Zyfp have list printing; every other kind throws.
            switch (fplx)
            {
                case FPLX.Ptfp:
                    yytaxCard.PrintPTQD(fpdm, fphm);
                    break;
                case FPLX.Zyfp:
                    yytaxCard.PrintZYQD(fpdm, fphm);
                    break;
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.GetName());

            }
        }
        /// <summary>
        /// 把发票类型转化为百望的代码
        /// </summary>
        public static string ConvertToBWInoviceType(FPLX fplx)
        {
            // Paper and list variants share a code, e.g. Cpy_Dz maps like Dzfp. DzfpZy and other
            // unmapped kinds return empty text instead of throwing, unlike ConvertBWFPLXDM.
            switch (fplx)
            {
                case FPLX.Dzfp:
                case FPLX.Cpy_Dz:
                    return "026";
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    return "007";
                case FPLX.Zyfp:
                case FPLX.Cpy_ZY:
                    return "004";
                case FPLX.Jdc:
                    return "005";
                default: return string.Empty;

            }

        }

        public override void CancelXXB(string xxbbh)
        {
            yytaxCard.CancelXXB(xxbbh);
        }

        public override SwjgInfo GetSwjgdm(string capwd)
        {
            // Static call that uses only the certificate password and not yytaxCard, so it can run
            // before InitSetting.
            EVNOLIO.Swjg swjg = EVNOLIO.YYTaxDevice.GetSwjgInfo(capwd);
            return new SwjgInfo { SwjgDm = swjg.DM, SwjgName = swjg.MC };
        }

        /// <summary>
        /// Only changes what GetBW passes; TaxSoftFolder follows it on its next read.
        /// </summary>
        public override void SetSoftFolder(string softfolder)
        {
            this._softfolder = softfolder;
        }

        public static string ConvertBWFPLXDM(FPLX fplx)
        {
            // Same mapping as ConvertToBWInoviceType plus DzfpZy, but any unmapped kind throws
            // instead of returning empty text.
            switch (fplx)
            {
                case FPLX.Dzfp:
                case FPLX.Cpy_Dz:
                    return "026";
                case FPLX.DzfpZy:
                    return "028";
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    return "007";
                case FPLX.Zyfp:
                case FPLX.Cpy_ZY:
                    return "004";
                case FPLX.Jdc:
                    return "005";
                default:
                    throw new Exception(String.Format("不支持此票种：{0}", fplx));
            }
        }
        /// <summary>
        /// Unlike the overload without zfr, this one has no case for Esc, so that kind
        /// throws here.
        /// </summary>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm, string zfr)
        {
            try
            {
                // Passes zfr to each routine; the kind groupings match the overload without zfr
                // apart from Esc.
                switch (fplx)
                {
                    case FPLX.Ptfp:
                    case FPLX.Cpy:
                        return yytaxCard.WastePT(fpdm, fphm, zfr);
                    case FPLX.Zyfp:
                        return yytaxCard.WasteZY(fpdm, fphm, zfr);
                    case FPLX.Jdc:
                        return yytaxCard.WasteJDC(fpdm, fphm, zfr);
                    case FPLX.Cpy_Js:
                    case FPLX.JsFp:
                        return yytaxCard.WasteJS(fpdm, fphm, zfr);
                    case FPLX.Cpy_ZY:
                        throw new Exception("成品油专用发票不能作废");
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());

                }
            }
            catch (EVNOLIO.DataBaseException dbex)
            {
                // Logged at Info without the stack trace, and still reported as success.
                logger.Info("发票作废databaseex:" + dbex.Message);
                return true;
            }
        }

        /// <summary>
        /// This and the parameterless members below always throw NotSupportedException; the FPLX
        /// overloads of GetOffLineTime and GetFirstOffLineInv hold the working versions.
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

        public override int GetOfflineInvoiceNum()
        {
            throw new NotSupportedException();
        }

        public override InvSimpleDetail GetFirstOffLineInv()
        {
            throw new NotSupportedException();
        }
    }
}
