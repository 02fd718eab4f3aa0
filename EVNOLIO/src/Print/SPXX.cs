namespace EVNOLIO.Print {
    /// <summary>
    /// Keys of one goods line in Fpxx.Mxxx and Fpxx.Qdxx.
    /// </summary>
    public enum SPXX {
        SPXX_GGXH,  //规格型号
        SPXX_DW,    //单位
        SPXX_SPSL,  //数量
        SPXX_DJ,    //单价
        SPXX_JE,    //金额
        SPXX_SL,    //税率
        SPXX_SE,    //税额
        SPXX_SPBM,  //商品编码
        SPXX_KCE,   //扣除额
        SPXX_FPHXZ, //发票行性质
    }
}
