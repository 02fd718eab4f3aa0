using System;

namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// 发票概要信息
    /// </summary>
    public struct InvSimpleDetail
    {
        /// <summary>
        ///  发票种类代码
        /// </summary>
        public string TypeCode { get; set; }
        /// <summary>
        /// 开票分机的发票流水号，按票种依次开票号码递增
        /// </summary>
        public uint InvNo { get; set; }
        /// <summary>
        /// 离线开票软件生成的发票流水+时钟芯片运行时长形成的时间标记位3字节，采用16进制字符型。
        /// </summary>
        public string Index { get; set; }
        /// <summary>
        /// 离线开票的开票时间
        /// </summary>
        public DateTime OffTime { get; set; }
    }
}
