/*
 * Counterpart of EInvoiceMsg for paper invoices: it has the same two overrides of
 * AbstractReceiveMsg and differs only in the file name prefix and in reading PaperInputFolder
 * instead of InputFolder.
 */
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Business.Receive
{
    /// <summary>
    /// 发票信息
    /// </summary>
    internal class PaperInvoiceMsg : AbstractReceiveMsg
    {
        /// <summary>
        /// 构造文件名
        /// </summary>
        /// <returns>文件名</returns>
        protected override string GetFileName(InvoiceApply invoiceApply)
        {
            // An Fpqqlsh of 123 gives 纸质发票_123.xml; the prefix is the marker that the paper
            // listener's IgnoreFile looks for.
            return "纸质发票_" + invoiceApply.Fpqqlsh + ".xml";
        }
        /// <summary>
        /// 获取输入文件夹路径
        /// </summary>
        /// <returns>输入文件夹路径</returns>
        protected override string GetInputFolder()
        {
            return AppConfigHelper.GetInstance().Setting.PaperInputFolder;
        }
    }
}
