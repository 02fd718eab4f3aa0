namespace peldavik.windows.dzfp.Net.MQ
{
    /// <summary>
    /// 返回类型枚举(返回结果类型)
    /// </summary>
    public enum InvoiceReturnResultEnum
    {
        /// <summary>
        /// Names of result types sent back to the service; renaming a member changes the value
        /// sent.
        /// </summary>
        AutoEinvoice,//开票结果查询
        ManualEinvoice,//开票结果查询
        AutoPaperInvoice,//纸票开票
        InvalidInvoice,//发票作废
        PreviewHmdmResult,//红冲单预览
        Invoice_CPY_JS,//发票归集
        RedInfoUploadResult,//蓝票申请成功后：读取红字信息表编号
        RedInfoUpload,//红字信息表提交结果
        UndoRedinfo,//红字信息表撤销结果
        AutoMotorInvoice,//机动车
        PreviewHmdmResultV2,//红冲发票预览
        Acquire_Redinfo,
        Acquire_Redinfo_Date,


    }
}
