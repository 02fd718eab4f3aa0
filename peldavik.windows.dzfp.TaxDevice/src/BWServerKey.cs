/*
 * Adapts the abstract tax-device contract to a YYTaxDevice from the EVNOLIOSvr library.
 * InitSetting copies a TaxCardSetting into a parameter dictionary and creates the shared
 * yytaxCard, and every other method here forwards to it, choosing the device call by FPLX. Results
 * are turned into Contract models (Fpxx, CurrentFPDMHM) by ConvertToFpxx and
 * EVNOLIOSvrInvcodeConvert. The library's DataBaseException is handled two ways: OpenInvoice
 * rethrows it with the converted invoice attached, while WasteInvioce logs it and reports success.
 */
using System;
using System.Collections.Generic;
using EVNOLIOSvr;
using EVNOLIOSvr.Enum;
using YYTK;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract.Enums;
using FPLX = peldavik.windows.dzfp.Contract.Models.FPLX;

namespace peldavik.windows.dzfp.TaxDevice
{
    public partial class BWServerKey : AbstractTaxDevice
    {
        /// <summary>
        /// Null until InitSetting runs, and replaced by a new instance on each later InitSetting
        /// call.
        /// </summary>
        private YYTaxDevice yytaxCard;

        /// <summary>
        /// The printer-orientation key printerLandscape is filled from bVertical, and the JS
        /// printer contributes only its name, with no margins.
        /// </summary>
        public override void InitSetting(TaxCardSetting setting)
        {
            // Every printer config on the setting is read here, so a null config throws before the
            // device instance is created.
            Dictionary<string, object> initParam = new Dictionary<string, object>()
            {
                {"kpzdbs", setting.kpzdbs},
                {"password", setting.skyskl},
                {"ipAddress", setting.bwServerIP},
                {"port", setting.serverPort},

                {"printerNamePT", setting.PTPrinterConfig.PrinterName},
                {"printerNameZP", setting.ZPPrinterConfig.PrinterName},
                {"printerNameJDC", setting.JDCPrinterConfig.PrinterName},
                {"printerNameESC", setting.ESCPrinterConfig.PrinterName},
                {"printerLandscape", setting.bVertical},

                {"printerLeftMarginPT", setting.PTPrinterConfig.LeftMargin},
                {"printerTopMarginPT", setting.PTPrinterConfig.TopMargin},


                {"printerLeftMarginZP", setting.ZPPrinterConfig.LeftMargin},
                {"printerTopMarginZP", setting.ZPPrinterConfig.TopMargin},


                {"printerTopMarginJDC", setting.JDCPrinterConfig.TopMargin},
                {"printerLeftMarginJDC", setting.JDCPrinterConfig.LeftMargin},

                {"printerTopMarginESC", setting.ESCPrinterConfig.TopMargin},
                {"printerLeftMarginESC", setting.ESCPrinterConfig.LeftMargin},
                {"printerNameJS", setting.JSPrinterConfig.PrinterName},
            };
            // Every other member uses yytaxCard, so none of them will work before InitSetting has
            // run.
            this.SKPKL = setting.skyskl;
            // SKPKL is assigned before the instance is created, so if CreateInstance throws, SKPKL
            // holds the new password while yytaxCard keeps its previous value.
            yytaxCard = EVNOLIOSvr.YYTaxDevice.CreateInstance(initParam);
        }


        /// <summary>
        /// 把对象转换成发票信息
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="t"></param>
        /// <returns></returns>
        public override Fpxx ConvertToFpxx<T>(T t)
        {
            // Only an EVNOLIOSvr.Fpxx converts; any other type, or null, returns null instead of
            // throwing.
            EVNOLIOSvr.Fpxx bwfpxx = t as EVNOLIOSvr.Fpxx;
            // Fplx is not set here; OpenInvoice and its catch block set it after converting. A
            // null kprq gives DateTime.MinValue, and text that Convert.ToDateTime cannot parse
            // throws FormatException.
            if (bwfpxx == null) return null;
            return new Fpxx()
            {
                FPDM = bwfpxx.fpdm,
                FPHM = bwfpxx.fphm,
                FPMW = bwfpxx.mw,
                BZ = bwfpxx.bz,
                JQBH = bwfpxx.jqbh,
                JYM = bwfpxx.jym,
                KPRQ = Convert.ToDateTime(bwfpxx.kprq),
            };
        }

        /// <summary>
        /// 用于开专用发票获取发票代码和号码
        /// </summary>
        /// <returns></returns>
        public override CurrentFPDMHM GetCurFpInfo(FPLX fplx)
        {
            EVNOLIOSvr.InvCodeNum invCodeNum;
            // Special invoices use the DZ query, normal and electronic normal invoices share the
            // PT query, and both motor-vehicle kinds use ZY.
            if (FPLX.Dzfp == fplx)
            {
                invCodeNum = yytaxCard.GetCurFpInfoDZ();
            }
            else if (FPLX.Ptfp == fplx || FPLX.Cpy == fplx)
            {
                invCodeNum = yytaxCard.GetCurFpInfoPT();
            }
            else if (FPLX.Zyfp == fplx || FPLX.Cpy_ZY == fplx)
            {
                invCodeNum = yytaxCard.GetCurFpInfoZY();
            }
            else
            {
                // Unsupported kinds return an empty code and number instead of throwing.
                invCodeNum = new EVNOLIOSvr.InvCodeNum() { InvNum = string.Empty, InvTypeCode = string.Empty };
            }
            // Only the code and the number are copied into the contract object; nothing else from
            // the device result is kept.
            return EVNOLIOSvrInvcodeConvert(invCodeNum);
        }

        private CurrentFPDMHM EVNOLIOSvrInvcodeConvert(EVNOLIOSvr.InvCodeNum invCodeNum)
        {
            return new CurrentFPDMHM
            {
                InvNum = invCodeNum.InvNum,
                InvTypeCode = invCodeNum.InvTypeCode
            };
        }

        /// <summary>
        /// Ptfp and Zyfp pass false as the second device argument, and the generic Cpy kind is sent
        /// to InvoiceCPY_PT. Any kind not listed, such as Cpy, is handled by its own case, while
        /// unlisted kinds throw before the device is called.
        /// </summary>
        public override Fpxx OpenInvoice(string xml, FPLX fplx)
        {
            try
            {
                // Each enum case calls a device method whose name differs from the case name;
                // change this map only together with PrintInvioce and WasteInvioce.
                EVNOLIOSvr.Fpxx bwfp = new EVNOLIOSvr.Fpxx();
                // The new Fpxx created above is overwritten by every case that does not throw, so
                // it is never converted.
                switch (fplx)
                {
                    case FPLX.Dzfp:
                        bwfp = yytaxCard.InvoiceDZ(xml);
                        break;
                    case FPLX.Ptfp:
                        bwfp = yytaxCard.InvoicePT(xml, false);
                        break;
                    case FPLX.Zyfp:
                        bwfp = yytaxCard.InvoiceZY(xml, false);
                        break;
                    case FPLX.Cpy_Dz:
                        bwfp = yytaxCard.InvoiceCPY_DZ(xml);
                        break;
                    case FPLX.Cpy_Js:
                        bwfp = yytaxCard.InvoiceCPY_JS(xml);
                        break;
                    case FPLX.Cpy_ZY:
                        bwfp = yytaxCard.InvoiceCPY_ZY(xml);
                        break;
                    case FPLX.JsFp:
                        bwfp = yytaxCard.InvoiceJS(xml);
                        break;
                    case FPLX.Cpy:
                        bwfp = yytaxCard.InvoiceCPY_PT(xml);
                        break;
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
                // Fplx is set after conversion because ConvertToFpxx leaves it unset.
                Fpxx info = ConvertToFpxx(bwfp);
                info.Fplx = fplx;
                return info;
            }
            catch (EVNOLIOSvr.DataBaseException e)
            {
                // The device-side error is rethrown as this project's DatabaseException, carrying
                // the converted invoice.
                DatabaseException dbexp = new DatabaseException(e.Message);
                // Only the message of the device exception is carried into the new
                // DatabaseException; the original is not attached as its inner exception.
                Fpxx reFp = ConvertToFpxx(e.Fp);
                reFp.Fplx = fplx;
                dbexp.Fpxx = reFp;
                throw dbexp;
            }
        }

        public override void PrintInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // Cpy_Dz also has no case, so only the six listed kinds can be printed.
            switch (fplx)
            {
                // Electronic invoices (Dzfp) have no case here and reach the default throw.
                case FPLX.Ptfp:
                    yytaxCard.PrintPTFP(fpdm, fphm);
                    break;
                case FPLX.Zyfp:
                    yytaxCard.PrintZYFP(fpdm, fphm);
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

        public override string UploadXXB(string xml)
        {
            // The xml is passed through unchanged, and the device's string result is returned as
            // is.
            return yytaxCard.UploadXXB(xml);
        }


        /// <summary>
        /// Dzfp and Cpy_Dz reach the default throw, so only the Ptfp, Cpy, Zyfp, Cpy_Js and JsFp
        /// kinds are sent to the device.
        /// </summary>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm)
        {
            try
            {
            switch (fplx)
            {
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    // An empty string is passed as the third argument on every branch.
                    return yytaxCard.WastePT(fpdm, fphm, "");
                case FPLX.Zyfp:
                    return yytaxCard.WasteZY(fpdm, fphm, "");
                case FPLX.Cpy_Js:
                case FPLX.JsFp:
                    return yytaxCard.WasteJS(fpdm, fphm, "");
                case FPLX.Cpy_ZY:
                    // The electronic motor-vehicle kind always throws here; voiding it is never
                    // attempted.
                    throw new Exception("成品油专用发票不能作废");
                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
            }
            catch (EVNOLIOSvr.DataBaseException dbex)
            {
                // A DataBaseException from the device is logged and reported to the caller as a
                // successful void. Every other exception, including the two thrown by the switch
                // above, propagates to the caller.
                logger.Info("发票作废databaseex:" + dbex.Message);
                return true;
            }
        }
    }
}
