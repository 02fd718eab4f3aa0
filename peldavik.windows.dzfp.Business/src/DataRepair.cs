using System;
using System.Globalization;
using NLog;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.DB;
using peldavik.windows.dzfp.TaxDevice;

namespace peldavik.windows.dzfp.Business
{
    /// <summary>
    /// What is checked and repaired around the tax software: whether the last paper invoice sent
    /// to it came back issued (lastInvoiceStatus.json), and the tax software's records of the
    /// invoices issued lately, repaired from the device.
    /// </summary>
    public static class DataRepair
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        private const string StatusFile = "lastInvoiceStatus.json";

        public static InvoiceStatus GetLastInoiceStatus()
        {
            return ConfigFileHelper.ReadConfig<InvoiceStatus>(StatusFile);
        }

        public static void SaveInvoiceStatus(InvoiceStatus status)
        {
            ConfigFileHelper.SaveConfig(StatusFile, status);
        }

        /// <summary>
        /// Has the device repair the tax software's record of each of the last 50 invoices issued.
        /// </summary>
        public static void DoRepair()
        {
            try
            {
                var device = AbstractTaxDevice.GetTaxDevice();
                foreach (var his in Db.GetInstance().GetInvoiceHisPageInfo(0, 50, "0", null, null))
                {
                    if (DateTime.TryParseExact(his.Kprq, new[] { "yyyyMMddHHmmss", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-dd" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime kprq))
                    {
                        device.RepairFp(his.Fpdm, his.Fphm, kprq);
                    }
                }
            }
            catch (Exception ex)
            {
                logger.Error("数据修复失败：" + ex.Message + Environment.NewLine + ex.StackTrace);
            }
        }
    }
}
