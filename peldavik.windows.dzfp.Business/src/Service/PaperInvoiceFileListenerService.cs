/*
 * Configures AbstractFileListenerService for paper invoices, mirroring the electronic listener: it
 * uses PaperResultParser, PaperOutputFolder, the paper name marker and Common.SuccessPaper as the
 * success code. Its builders produce the same InvoiceReturnResult and InvoiceHis shapes, tagged
 * PaperInvoice instead of EInvoice.
 */
using System;
using System.Linq;
using peldavik.windows.dzfp.Business.Parser;
using peldavik.windows.dzfp.Common.Helpers;
using peldavik.windows.dzfp.Contract.Interfaces;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Net.MQ;

namespace peldavik.windows.dzfp.Business.Service
{
    /// <summary>
    /// 纸质发票文件监听服务
    /// </summary>
    public class PaperInvoiceFileListenerService : AbstractFileListenerService
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="mqService">MQ服务</param>
        public PaperInvoiceFileListenerService(RabbitMqService mqService) : base(mqService)
        {

        }
        /// <summary>
        /// 初始化TaxResult解析器
        /// </summary>
        /// <returns>TaxResult解析器</returns>
        protected override ITaxResultParser<TaxMechResult> InitTaxResultParser()
        {
            return new PaperResultParser();
        }
        /// <summary>
        /// 获取纸质发票输出文件夹路径
        /// </summary>
        /// <returns>纸质发票输出文件夹路径</returns>
        protected override string GetOutputFolder()
        {
            return AppConfigHelper.GetInstance().Setting.PaperOutputFolder;
        }
        /// <summary>
        /// 开票是否成功
        /// </summary>
        /// <param name="invoiceResult">开票结果</param>
        /// <returns>开票是否成功</returns>
        protected override bool IsSuccess(TaxMechResult invoiceResult)
        {
            // A null result or a null Returncode gives false rather than an exception, because
            // Equals runs on the constant.
            return invoiceResult != null && Common.Common.SuccessPaper.Equals(invoiceResult.Returncode);
        }
        /// <summary>
        /// 忽略处理某些特殊文件
        /// </summary>
        /// <returns>true 忽略 false 不处理</returns>
        protected override bool IgnoreFile(string filename)
        {
            // Skips any name without the paper marker, so 纸质发票_123.xml is processed and
            // 电子发票_123.xml is ignored.
            return !filename.Contains("纸质发票");
        }
        /// <summary>
        /// 构建开票返回结果
        /// </summary>
        /// <param name="taxMechResult">开票结果</param>
        /// <param name="content">返回文件内容</param>
        /// <returns>开票返回结果</returns>
        protected override InvoiceReturnResult BuildInvoiceReturnResult(TaxMechResult taxMechResult, string content)
        {
            // There is no try/catch here, unlike the electronic version, so a null taxMechResult
            // raises NullReferenceException to the caller instead of returning null.
            return new InvoiceReturnResult
            {
                Code = taxMechResult.Returncode,
                Msg = taxMechResult.Returnmsg,
                Content = content,
                InvoiceType = InvoiceReturnResultEnum.PaperInvoice.ToString()
            };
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
            // Both taxMechResult and apply must be non-null, because each field is read without a
            // check.
            InvoiceHis his = new InvoiceHis();
            his.Fpqqlsh = taxMechResult.Fpqqlsh;
            his.Fpdm = taxMechResult.FpDm;
            his.Fphm = taxMechResult.FpHm;
            his.Kprq = taxMechResult.Kprq;
            his.Data = content;
            //电子发票
            his.Fpjz = Common.Common.Dzfp;
            // Status is the member name PaperInvoice. Ts is local time formatted to the second on
            // a 24-hour clock.
            his.Status = Contract.Enums.InvoiceHisEnum.PaperInvoice.ToString();
            his.Ts = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            // Fpjz and Fplx follow the originating request and replace the Fpjz assigned above, so
            // both listeners store the apply's values for these fields.
            his.Fpjz = apply.Fpjz;
            his.Fplx = apply.Fplx;
            return his;
        }
    }
}
