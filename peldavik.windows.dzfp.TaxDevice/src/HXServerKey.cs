/*
 * Bridges the AbstractTaxDevice contract to a YYTCSvr.YYTaxCard. InitSetting must run first,
 * because every other override calls the yytaxCard field it creates. Each operation picks a device
 * call by FPLX, then maps the device's result types into the shared Fpxx and CurrentFPDMHM types,
 * whose setters zero-pad codes and numbers. A device DataBaseException is handled per operation:
 * issuing rethrows it as DatabaseException carrying the returned invoice, while voiding logs it
 * and reports success.
 */
using System;
using System.Collections.Generic;
using Hxzt;
using YYTCSvr;
using EVNOLIOSvr;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// Adapter over YYTCSvr.YYTaxCard, which InitSetting creates.
    /// </summary>
    public partial class HXServerKey : AbstractTaxDevice
    {
        /// <summary>
        /// Null until InitSetting runs, and replaced by each later InitSetting call.
        /// </summary>
        private YYTCSvr.YYTaxCard yytaxCard;

        public override void InitSetting(TaxCardSetting setting)
        {
            // SKPKL keeps the same value that is passed to the device as "password" below.
            this.SKPKL = setting.skyskl;
            // PTPrinterConfig and ZPPrinterConfig are dereferenced here, so both must be non-null
            // or building this dictionary throws before the device is created.
            Dictionary<string, object> initParam = new Dictionary<string, object>()
            {
                {"kpzdbs", setting.kpzdbs},
                {"password", setting.skyskl},
                {"ipAddress", setting.bwServerIP},
                {"port", setting.serverPort},
                {"printerNamePT", setting.PTPrinterConfig.PrinterName},
                {"printerNameZP", setting.ZPPrinterConfig.PrinterName},
                {"printerLandscape", setting.bVertical},
                {"printerLeftMarginPT", setting.PTPrinterConfig.LeftMargin},
                {"printerTopMarginPT", setting.PTPrinterConfig.TopMargin},
                {"printerLeftMarginZP", setting.ZPPrinterConfig.LeftMargin},
                {"printerTopMarginZP", setting.ZPPrinterConfig.TopMargin},
            };
            yytaxCard = YYTCSvr.YYTaxCard.CreateInstance(initParam);
        }

        public override Fpxx ConvertToFpxx<T>(T t)
        {
            // A null t or any type other than YYTCSvr.Fpxx yields null rather than an exception.
            var iFpxx = t as YYTCSvr.Fpxx;
            if (iFpxx == null)
            {
                return null;
            }
            // Convert.ToDateTime turns a null kprq into DateTime.MinValue.
            return new Fpxx()
            {
                FPDM = iFpxx.fpdm,
                FPHM = iFpxx.fphm,
                FPMW = iFpxx.mw,
                BZ = iFpxx.bz,
                JQBH = iFpxx.jqbh,
                JYM = iFpxx.jym,
                KPRQ = Convert.ToDateTime(iFpxx.kprq)
            };
        }

        public override CurrentFPDMHM GetCurFpInfo(FPLX fplx)
        {
            // The new instance is only used by the else branch, which blanks InvNum and
            // InvTypeCode. The converter's setters keep those empty strings unpadded, and EndNum
            // stays as the new instance left it.
            YYTCSvr.InvCodeNum invCodeNum = new YYTCSvr.InvCodeNum();
            // Electronic, ordinary and special types each have their own device query, and the
            // Cpy and Cpy_ZY variants share the ordinary and special queries.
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
                invCodeNum.InvNum = string.Empty;
                invCodeNum.InvTypeCode = string.Empty;
            }
            return this.YYTCSvrInvcodeConvert(invCodeNum);
        }

        private CurrentFPDMHM YYTCSvrInvcodeConvert(YYTCSvr.InvCodeNum invCodeNum)
        {
            // Going through the setters pads the values, e.g. InvNum "123" becomes "00000123" and
            // InvTypeCode "123" becomes "0000000123".
            return new CurrentFPDMHM()
            {
                InvNum = invCodeNum.InvNum,
                InvTypeCode = invCodeNum.InvTypeCode,
                EndNum = invCodeNum.EndNum
            };
        }

        public override Fpxx OpenInvoice(string xml, FPLX fplx)
        {
            YYTCSvr.Fpxx iFpxx = new YYTCSvr.Fpxx();
            try
            {
                // Only Dzfp, Ptfp and Zyfp can be issued; Cpy and Cpy_ZY fall to the default
                // and throw, even though GetCurFpInfo accepts them.
                switch (fplx)
                {
                    case FPLX.Dzfp:
                        iFpxx = yytaxCard.InvoiceDZ(xml);
                        break;

                    case FPLX.Ptfp:
                        iFpxx = yytaxCard.InvoicePT(xml, false);
                        break;

                    case FPLX.Zyfp:
                        iFpxx = yytaxCard.InvoiceZY(xml, false);
                        break;

                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (YYTCSvr.DataBaseException ex)
            {
                // Rethrows as the contract's DatabaseException with the converted ex.Fp attached
                // and tagged with fplx, so callers receive the device's invoice data together with
                // the failure.
                var exception = new DatabaseException(ex.Message);
                var fpxx = ConvertToFpxx(ex.Fp);
                fpxx.Fplx = fplx;
                exception.Fpxx = fpxx;
                throw exception;
            }
            // fplx is stamped here because ConvertToFpxx does not set Fplx.
            Fpxx result = this.ConvertToFpxx(iFpxx);
            result.Fplx = fplx;
            return result;
        }

        public override void PrintInvioce(FPLX fplx, string fpdm, string fphm)
        {
            // Only Ptfp and Zyfp are printed. Dzfp, Cpy and Cpy_ZY throw, so an invoice issued by
            // OpenInvoice as Dzfp cannot be printed through this method.
            switch (fplx)
            {
                case FPLX.Ptfp:
                    yytaxCard.PrintPTFP(fpdm, fphm);
                    break;

                case FPLX.Zyfp:
                    yytaxCard.PrintZYFP(fpdm, fphm);
                    break;

                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
        }

        public override string UploadXXB(string xml)
        {
            // Passes the xml straight to the device and returns its string reply unchanged.
            return yytaxCard.UploadXXB(xml);
        }

        /// <summary>
        /// Returns the device's success flag for Ptfp, Cpy and Zyfp, and true when the device
        /// answers with its DataBaseException; Cpy_ZY always throws with its own message, and every
        /// other type throws as unsupported.
        /// </summary>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm)
        {
            try
            {
            switch (fplx)
            {
                case FPLX.Ptfp:
                case FPLX.Cpy:
                    return yytaxCard.WastePT(fpdm, fphm);

                case FPLX.Zyfp:
                    return yytaxCard.WasteZY(fpdm, fphm);

                case FPLX.Cpy_ZY:
                    throw new Exception("成品油专用发票不能作废");

                default:
                    throw new Exception("暂不支持此票种开票：" + fplx.ToString());
            }
            }
            catch (YYTCSvr.DataBaseException ex)
            {
                // The exception is swallowed after logging, so callers cannot tell this path from
                // a normal successful void.
                logger.Info("发票作废databaseex:" + ex.Message);
                return true;
            }
        }
    }
}
