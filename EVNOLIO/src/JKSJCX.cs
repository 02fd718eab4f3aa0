using System;

namespace EVNOLIO
{
    class JKSJCX
    {
        internal String ptlx;   //盘类型
        internal String ptxh;   //盘序号
        internal int lxkpsc;     //离线开票时长
        internal double lxzsljje;  //离线总数量金额
        internal String dzkpxe;    //单张开票限额
        internal bool isDZY_SCQY;  //电子发票,生产企业
        internal bool isDZY_PFQY;  //电子发票,批发企业
        internal String endDate_DZY;//电子发票,企业有效期截止日
        internal bool isFXKJESC;   //发行会计是否上传

        internal static JKSJCX Operate(String nsrsbh, String skpbh, String skpkl, String fplxdm, bool triggerOperateFailed = true)
        {
            Skpc op = new Skpc("JKSJCX", "监控数据查询");
            op.AddNode("nsrsbh", nsrsbh);
            op.AddNode("skpbh", skpbh);
            op.AddNode("skpkl", skpkl);
            op.AddNode("fplxdm", fplxdm);
            JKSJCX info = new JKSJCX();
            try
            {
                op.Operate(triggerOperateFailed);

                info.ptlx = op.GetValue("ptlx");
                info.ptxh = op.GetValue("ptxh");

                String temp = op.GetValue("lxkpsc");
                // An empty or missing value leaves the default of 0, while a non-numeric value
                // throws.
                if (!String.IsNullOrEmpty(temp))
                {
                    info.lxkpsc = int.Parse(temp);
                }
                temp = op.GetValue("lxzsljje");
                if (!String.IsNullOrEmpty(temp))
                {
                    info.lxzsljje = double.Parse(temp);
                }
                info.dzkpxe = op.GetValue("dzkpxe");

                String lxkzxx = op.GetValue("lxkzxx");
                // Offsets 132–141 of lxkzxx hold the upload flag (2 chars), the enterprise type
                // code (2 chars) and a six-digit date. A shorter string makes Substring throw.
                info.isDZY_SCQY = lxkzxx.Substring(134, 2) == "01";
                info.isDZY_PFQY = lxkzxx.Substring(134, 2) == "02";
                // The six digits are prefixed with "20" to give an eight-digit date, e.g. "251231"
                // becomes "20251231".
                info.endDate_DZY = "20" + lxkzxx.Substring(136, 6);

                info.isFXKJESC = lxkzxx.Substring(132, 2) == "01";
            }
            catch
            {
                // A refused query or an unreadable answer reaches the caller.
                throw;
            }
            return info;
        }
    }
}
