/*
 * Configures the shared file-listening flow of AbstractFileListenerService for electronic
 * invoices. It picks EinvoiceResultParser to turn result files into TaxMechResult, points at
 * OutputFolder, skips files whose names lack the electronic-invoice marker and tests success
 * against Common.SuccessEinvoice. Two builders then map a parsed TaxMechResult and the raw file
 * content into an InvoiceReturnResult, and, together with the originating InvoiceApply, into an
 * InvoiceHis.
 */
using NLog;
using System;
using System.Linq;
using peldavik.windows.dzfp.Business.Parser;
using peldavik.windows.dzfp.Common;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Business.Service
{
    /// <summary>
    /// 电子发票文件监听服务
    /// </summary>
    public class EinvoiceFileListenerService : AbstractFileListenerService
    {
        /// <summary>
        /// logger
        /// </summary>
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mqService">MQ服务</param>
        public EinvoiceFileListenerService(RabbitMqService mqService) : base(mqService)
        {

        }
        /// <summary>
        /// 初始化TaxResult解析器
        /// </summary>
        /// <returns>TaxResult解析器</returns>
        protected override ITaxResultParser<TaxMechResult> InitTaxResultParser()
        {
            return new EinvoiceResultParser();
        }
        /// <summary>
        /// 获取电子发票输出文件夹路径
        /// </summary>
        /// <returns>电子发票输出文件夹路径</returns>
        protected override string GetOutputFolder()
        {
            return AppConfigHelper.GetInstance().Setting.OutputFolder;
        }
        /// <summary>
        /// 开票是否成功
        /// </summary>
        /// <param name="invoiceResult">开票结果</param>
        /// <returns>开票是否成功</returns>
        protected override bool IsSuccess(TaxMechResult invoiceResult)
        {
            // A null result counts as a failure. Equals is called on the constant, so a null
            // Returncode gives false instead of throwing.
            return invoiceResult != null && Common.Common.SuccessEinvoice.Equals(invoiceResult.Returncode);
        }
        /// <summary>
        /// 忽略处理某些特殊文件
        /// </summary>
        /// <returns>true 忽略 false 不处理</returns>
        protected override bool IgnoreFile(string filename)
        {
            // Returns true, meaning skip, when the marker is absent anywhere in the name:
            // 电子发票_123.xml is processed and 纸质发票_123.xml is skipped.
            return !filename.Contains("电子发票");
        }
        /// <summary>
        /// 构建开票返回结果
        /// </summary>
        /// <param name="taxMechResult">开票结果</param>
        /// <param name="content">返回文件内容</param>
        /// <returns>开票返回结果</returns>
        protected override InvoiceReturnResult BuildInvoiceReturnResult(TaxMechResult taxMechResult, string content)
        {
            // A null taxMechResult throws inside the initializer. The catch logs the exception and
            // the method returns null, so callers must handle a null result.
            try
            {
                return new InvoiceReturnResult()
                {
                    Code = taxMechResult.Returncode,
                    Msg = taxMechResult.Returnmsg,
                    Content = content,
                    InvoiceType = InvoiceReturnResultEnum.EInvoice.ToString()
                };
            }
            catch (Exception ex)
            {
                logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException);
            }
            return null;
        }
        /// <summary>
        /// 构建开票历史
        /// </summary>
        /// <param name="taxMechResult">开票结果</param>
        /// <param name="content">返回文件内容</param>
        /// <param name="apply">开票申请</param>
        /// <returns>开票历史</returns>
        protected override InvoiceHis BuildInvoiceHis(TaxMechResult taxMechResult, string content, InvoiceApply apply)
        {
            InvoiceHis his = new InvoiceHis();
            his.Fpqqlsh = taxMechResult.Fpqqlsh;
            his.Fpdm = taxMechResult.FpDm;
            his.Fphm = taxMechResult.FpHm;
            his.Kprq = taxMechResult.Kprq;
            his.Data = content;
            //电子发票
            his.Fpjz = Common.Common.Dzfp;
            // Status is the enum member name EInvoice. Ts is the local time at build, on a 24-hour
            // clock, to the second, with no zone.
            his.Status = Contract.Enums.InvoiceHisEnum.EInvoice.ToString();
            his.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Fpjz and Fplx are copied from the apply, so the stored Fpjz is the request's value
            // rather than the constant assigned above.
            his.Fpjz = apply.Fpjz;
            his.Fplx = apply.Fplx;
            return his;
        }
    }
}
