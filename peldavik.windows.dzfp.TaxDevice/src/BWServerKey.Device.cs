using System;
using System.Collections.Generic;
using System.Linq;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 百旺服务器模式：设备信息取自百旺软件的设置，开票等操作经 EVNOLIOSvr.YYTaxDevice。
    /// </summary>
    public partial class BWServerKey
    {
        private Hxzt.BW GetBW()
        {
            if (string.IsNullOrEmpty(_softfolder))
            {
                return Hxzt.BW.CreateInstance(null);
            }
            return Hxzt.BW.CreateInstance(_softfolder);
        }

        /// <summary>
        /// 纳税人识别号，读自百旺软件的设置，所以 InitSetting 之前也可用
        /// </summary>
        public override string Nsrsbh
        {
            get
            {
                if (string.IsNullOrEmpty(this._nsrsbh))
                {
                    this._nsrsbh = GetBW().Nsrsbh;
                }
                return this._nsrsbh;
            }
        }

        public override string TaxSoftFolder
        {
            get { return GetBW().Directory; }
        }

        public override string TaxDeviceID
        {
            get
            {
                if (string.IsNullOrEmpty(this._taxDeviceID))
                {
                    this._taxDeviceID = GetBW().Skpbh;
                }
                return this._taxDeviceID;
            }
        }

        public override string SKPBH
        {
            get { return TaxDeviceID; }
        }

        public override string TaxCardSettingId
        {
            get { return TaxDeviceID; }
        }

        public override void SetSoftFolder(string softfolder)
        {
            this._softfolder = softfolder;
        }

        public override bool IsInited()
        {
            return this.yytaxCard != null;
        }

        /// <summary>
        /// 获取发票库存，只留有剩余份数的发票卷
        /// </summary>
        public override List<InvVolumeApp> GetFpStock()
        {
            List<EVNOLIOSvr.InvVolumeApp> invVolumeAppsBW = this.yytaxCard.GetFpStock().Where(u =>
            {
                double syfpfs;
                double.TryParse(u.syfs, out syfpfs);
                return syfpfs > 0;
            }).ToList();
            return ConvertToInvVolumeApp(invVolumeAppsBW);
        }

        private List<InvVolumeApp> ConvertToInvVolumeApp(List<EVNOLIOSvr.InvVolumeApp> invVolumeAppsBW)
        {
            List<InvVolumeApp> appInfos = new List<InvVolumeApp>();
            foreach (EVNOLIOSvr.InvVolumeApp invVolumeAppBW in invVolumeAppsBW)
            {
                InvVolumeApp appInfo = new InvVolumeApp();
                var fphmStart = int.Parse(invVolumeAppBW.qshm) + int.Parse(invVolumeAppBW.fpfs) - int.Parse(invVolumeAppBW.syfs);
                appInfo.FPHMStart = fphmStart.ToString();
                appInfo.FPHMEnd = invVolumeAppBW.zzhm;
                appInfo.RemainNums = int.Parse(invVolumeAppBW.syfs);
                appInfo.PurchaseDate = DateTime.ParseExact(invVolumeAppBW.lgrq, "yyyyMMdd", System.Globalization.CultureInfo.CurrentCulture);
                appInfo.PurchaseNums = int.Parse(invVolumeAppBW.fpfs);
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
                appInfo.InvLimit = double.Parse(invVolumeAppBW.dzkpxe);
                appInfo.SaledDate = "";
                appInfo.Status = '\0';
                appInfo.FPDM = invVolumeAppBW.fpdm;
                appInfos.Add(appInfo);
            }
            return appInfos;
        }

        public override void PrintQD(FPLX fplx, string fpdm, string fphm)
        {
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

        public override void RepairFp(string fpdm, string fphm, DateTime kprq)
        {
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

        public override string DownloadXXB(DateTime beginDate, DateTime endDate, string xxbbh)
        {
            if (string.IsNullOrEmpty(xxbbh))
            {
                return yytaxCard.DownloadXXB(beginDate.ToString("yyyyMMdd"), endDate.ToString("yyyyMMdd"), xxbbh);
            }
            return yytaxCard.DownloadXXB(string.Empty, string.Empty, xxbbh);
        }

        public override void CancelXXB(string xxbbh)
        {
            yytaxCard.CancelXXB(xxbbh);
        }

        /// <summary>
        /// 发票作废，设备的 DataBaseException 算作废成功
        /// </summary>
        public override bool WasteInvioce(FPLX fplx, string fpdm, string fphm, string zfr)
        {
            try
            {
                switch (fplx)
                {
                    case FPLX.Ptfp:
                    case FPLX.Cpy:
                        return yytaxCard.WastePT(fpdm, fphm, zfr);
                    case FPLX.Zyfp:
                        return yytaxCard.WasteZY(fpdm, fphm, zfr);
                    case FPLX.Cpy_Js:
                    case FPLX.JsFp:
                        return yytaxCard.WasteJS(fpdm, fphm, zfr);
                    case FPLX.Cpy_ZY:
                        throw new Exception("成品油专用发票不能作废");
                    default:
                        throw new Exception("暂不支持此票种开票：" + fplx.ToString());
                }
            }
            catch (EVNOLIOSvr.DataBaseException dbex)
            {
                logger.Info("发票作废databaseex:" + dbex.Message);
                return true;
            }
        }

        /// <summary>
        /// 校验税控盘口令，成功时记下口令
        /// </summary>
        public override CheckPassword CheckSKPKL(string skpkl, out string retMsg)
        {
            switch (EVNOLIOSvr.YYTaxDevice.CheckSkpkl(skpkl, out retMsg))
            {
                case EVNOLIOSvr.CheckPasswordResult.PasswordError:
                    return CheckPassword.Passwrod_error;
                case EVNOLIOSvr.CheckPasswordResult.Sussess:
                    this.SKPKL = skpkl;
                    return CheckPassword.Sussess;
                default:
                    return CheckPassword.Error_unknown;
            }
        }

        /// <summary>
        /// 服务器模式没有证书
        /// </summary>
        public override CheckPassword CheckCertPwd(string certpwd, string skpkl, out string retMsg)
        {
            retMsg = string.Empty;
            return CheckPassword.Sussess;
        }

        public override string GetSeed(string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }
            return EVNOLIOSvr.YYTaxDevice.GetSeed(password);
        }

        public override bool Init(string data, string password)
        {
            if (string.IsNullOrEmpty(password))
            {
                throw new Exception("密码不能为空");
            }
            this.SKPKL = password;
            return EVNOLIOSvr.YYTaxDevice.Init(data, password);
        }

        public override Fpxx GetFpFromDevice(string fpdm, string fphm, FPLX fplx)
        {
            Fpxx retfpxx = ConvertToFpxx(yytaxCard.GetFpFromDevice(fpdm, fphm, ConvertFplx((int)fplx)));
            if (retfpxx == null)
            {
                return null;
            }
            retfpxx.Fplx = fplx;
            return retfpxx;
        }

        public override int GetOffLineTime(FPLX fplx)
        {
            return yytaxCard.GetOffLineTime(BWTaxCard.ConvertToBWInoviceType(fplx));
        }

        public override int GetOfflineInvoiceNum()
        {
            return yytaxCard.GetOfflineFpNum();
        }

        public override DateTime GetDeviceTime()
        {
            return yytaxCard.GetDeviceTime();
        }

        public override InvSimpleDetail GetFirstOffLineInv(FPLX fplx)
        {
            var detail = yytaxCard.GetFirstOffLineInv(BWTaxCard.ConvertToBWInoviceType(fplx));
            return new InvSimpleDetail
            {
                Index = detail.Index,
                OffTime = detail.OffTime,
                TypeCode = detail.TypeCode,
                InvNo = detail.InvNo
            };
        }

        public override OfflineInvAmount GetOfflineInvAmout(FPLX fplx)
        {
            var offline = yytaxCard.GetOfflineInvAmout(BWTaxCard.ConvertToBWInoviceType(fplx));
            return new OfflineInvAmount { InvAmount = offline.InvAmount, InvTotalAmount = offline.InvTotalAmount };
        }

        public override SwjgInfo GetSwjgdm(string capwd)
        {
            EVNOLIOSvr.Swjg swjg = EVNOLIOSvr.YYTaxDevice.GetSwjgInfo(capwd);
            return new SwjgInfo { SwjgDm = swjg.DM, SwjgName = swjg.MC };
        }

        public override int GetOffLineTime()
        {
            throw new NotSupportedException();
        }

        public override InvSimpleDetail GetFirstOffLineInv()
        {
            throw new NotSupportedException();
        }

        public override string GetJspbh()
        {
            throw new NotSupportedException();
        }

        public override string GetTaxDeviceNum()
        {
            throw new NotSupportedException();
        }

        public override string GetTaxCode()
        {
            throw new NotSupportedException();
        }

        public override int GetKpNo()
        {
            throw new NotSupportedException();
        }
    }
}
