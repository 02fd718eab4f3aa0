using System;
using System.IO;
using System.Text;
using NLog;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.DB;

namespace peldavik.windows.dzfp.Business.Receive
{
    /// <summary>
    /// Hands an invoice request to the tax software: it is kept in the local store (so its result
    /// finds it) and written as an XML request file into the folder the tax software reads.
    /// </summary>
    internal abstract class AbstractReceiveMsg
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        protected abstract string GetFileName(InvoiceApply invoiceApply);

        protected abstract string GetInputFolder();

        public void Receive(InvoiceApply invoiceApply)
        {
            invoiceApply.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            Db.GetInstance().SaveInvoiceApply(invoiceApply);
            string folder = GetInputFolder();
            Directory.CreateDirectory(folder);
            string file = Path.Combine(folder, GetFileName(invoiceApply));
            File.WriteAllText(file, XmlSerializerHelper.SerializeToXml(invoiceApply), new UTF8Encoding(false));
            logger.Info("开票请求已写入：" + file);
        }
    }
}
