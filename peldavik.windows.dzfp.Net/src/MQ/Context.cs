namespace peldavik.windows.dzfp.Net.MQ
{
    /// <summary>
    /// 消息上下文类型枚举
    /// </summary>
    public enum ContextEnum
    {
        /// <summary>
        /// 开票请求
        /// </summary>
        InvoiceApply,
        /// <summary>
        /// 税控开票指令
        /// </summary>
        TaxEquipmentResult,
        /// <summary>
        /// PDF生成结果
        /// </summary>
        PDF_GEN_RESULT,
        /// <summary>
        /// 作废发票
        /// </summary>
        InvalidInvoice,
        /// <summary>
        /// 作废发票回执
        /// </summary>
        InvalidInvoiceResult,
        /// <summary>
        /// 发票打印的指令
        /// </summary>
        PrintPaperInvoicec,
        /// <summary>
        /// 获得发票票样
        /// </summary>
        PreviewHmdm ,
        /// <summary>
        /// 发票票样2.0
        /// </summary>
        PreviewHmdmV2,
        /// <summary>
        /// 发票票样2.0返回
        /// </summary>
        PreviewHmdmResultV2,
        /// <summary>
        /// 发票票样返回
        /// </summary>
        PreviewHmdmResult,
        /// <summary>
        /// 税控开票指令 剩余的发票
        /// </summary>
        syncRemainInvoice,
        /// <summary>
        ///  采集发票信息
        /// </summary>
        gather ,
        /// <summary>
        /// 获取开票机当前卷内共剩余的发票张数
        /// </summary>
        InvoiceInventory,
        /// <summary>
        /// 剩余票量告警
        /// </summary>
        RemainLimitRiskWarn,
        /// <summary>
        /// 红字冲红保存
        /// </summary>
        RedInfoUpload,
        /// <summary>
        /// 红字冲红保存返回
        /// </summary>
        RedInfoUploadResult,
        /// <summary>
        /// 红缓冲查询
        /// </summary>
        Acquire_Redinfo,
        /// <summary>
        /// 红缓冲查询按日期
        /// </summary>
        Acquire_Redinfo_Date,
        /// <summary>
        /// 打印清单类型发票
        /// </summary>
        PrintPaperSaleListInvoicec ,
        /// <summary>
        /// 获取票样系统参数设置
        /// </summary>
        PreviewHmdmSysparam,
        /// <summary>
        /// 获取红字通知单信息
        /// </summary>
        UndoRedinfo,
        /// <summary>
        /// 打印清单类型发票
        /// </summary>
        PrintPaperInvoiceList
    }
    /// <summary>
    /// Members have no explicit values, so inserting one shifts the numbers after it. Names shared
    /// with ContextEnum do not share values: PreviewHmdmResult is 9 in ContextEnum but 4 here.
    /// Compare the two enums by name, not by number.
    /// </summary>
    public enum InvoiceReturnResultEnum
    {
        /// <summary>
        /// 自动电子发票开票返回类型
        /// </summary>
        AutoEinvoice,
        /// <summary>
        /// 手动发起电子发票开票返回类型
        /// </summary>
        ManualEinvoice,
        /// <summary>
        /// 自动纸质发票开票返回类型
        /// </summary>
        AutoPaperInvoice,
        /// <summary>
        /// 发票作废返回类型
        /// </summary>
        InvalidInvoice,
        /// <summary>
        /// 红票额度查询返回类型
        /// </summary>
        PreviewHmdmResult,
        /// <summary>
        /// 校验税盘密码返回类型
        /// </summary>
        Invoice_CPY_JS,
        /// <summary>
        /// 红字冲红保存返回类型
        /// </summary>
        RedInfoUploadResult,
        /// <summary>
        /// 红票回传返回类型
        /// </summary>
        RedInfoUpload,
        /// <summary>
        /// 撤销红字通知单的结果
        /// </summary>
        UndoRedinfo,
        /// <summary>
        /// 自动电机类发票开票返回类型
        /// </summary>
        AutoMotorInvoice,
        /// <summary>
        /// 红票额度查询2.0返回类型
        /// </summary>
        PreviewHmdmResultV2,
        /// <summary>
        /// 通过红字发票通知单编号查询选中的数据 
        /// </summary>
        Acquire_Redinfo,
        /// <summary>
        /// 通过红字发票通知单开具时间 
        /// </summary>
        Acquire_Redinfo_Date,
        /// <summary>
        /// 电子发票开票结果, from the tax software's result file
        /// </summary>
        EInvoice,
        /// <summary>
        /// 纸质发票开票结果, from the tax software's result file
        /// </summary>
        PaperInvoice,
    }
       
}
