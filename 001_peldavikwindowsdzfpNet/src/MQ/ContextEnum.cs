namespace peldavik.windows.dzfp.Net.MQ
{
    /// <summary>
    /// 请求上下文类型枚举
    /// </summary>
    public enum ContextEnum
    {
        /// <summary>
        /// Member names must equal the context.type strings that MessageJsonConverter maps to
        /// OutPutRequestMessage.
        /// </summary>
        InvoiceApply,// 发票申请
        TaxEquipmentResult,// 税控盘回写结果
        PDF_GEN_RESULT,// PDF生成
        InvalidInvoice,// 发票作废
        InvalidInvoiceResult,// 发票作废结果
        PrintPaperInvoicec,// 纸票开具
        PreviewHmdm,// PreviewHmdm:获取红冲单预览信息 单张
        /// <summary>
        /// Spelling matters here: values are compared by name, so renaming a member breaks
        /// matching.
        /// </summary>
        PreviewHmdmV2,
        PreviewHmdmResultV2,//红冲单预览信息返回V2
        PreviewHmdmResult,// 红冲单预览信息返回
        syncRemainInvoice,//自动归集
        gather,//手工归集
        InvoiceInventory,//发票清查
        RemainLimitRiskWarn,//风险提示信息
        RedInfoUpload,//提交红字信息表
        RedInfoUploadResult,//红字信息表结果
        Acquire_Redinfo,//申请成功后：读取红字信息表编号结果返回
        Acquire_Redinfo_Date,//读取指定日期范围
        PrintPaperSaleListInvoicec,
        PreviewHmdmSysparam,//根据取传的参数红冲单预览信息 单张
        UndoRedinfo,//红字信息表撤销上传服务
        PrintPaperInvoiceList//纸票批量开具
    }
}
