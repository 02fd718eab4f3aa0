/*
 * Supplies the electronic-invoice details to AbstractReceiveMsg: the file name built from a
 * request and the configured folder that the file belongs in.
 */
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;

namespace peldavik.windows.dzfp.Business.Receive
{
    internal class EInvoiceMsg : AbstractReceiveMsg
    {
        /// <summary>
        /// 构造文件名
        /// </summary>
        /// <returns>文件名</returns>
        protected override string GetFileName(InvoiceApply invoiceApply)
        {
            // The name is a fixed prefix plus Fpqqlsh, so an Fpqqlsh of 123 gives 电子发票_123.xml.
            return "电子发票_" + invoiceApply.Fpqqlsh + ".xml";
        }
        /// <summary>
        /// 获取输入文件夹路径
        /// </summary>
        /// <returns>输入文件夹路径</returns>
        protected override string GetInputFolder()
        {
            return AppConfigHelper.GetInstance().Setting.InputFolder;
        }
    }
}
