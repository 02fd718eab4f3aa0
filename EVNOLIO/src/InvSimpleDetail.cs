using System;

namespace EVNOLIO {
    /// <summary>
    /// 离线发票概要信息
    /// </summary>
    public struct InvSimpleDetail {
        public string TypeCode;  //发票代码
        public uint InvNo;       //发票号码
        public string Index;     //发票索引
        public DateTime OffTime; //开票时间
    }
}
