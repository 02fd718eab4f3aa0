/*
 * Request model for a zcm. It combines a name, secret and search group with the nsrmc, nsrsbh,
 * skph, mac and related fields, and four of its values are fixed.
 */
namespace peldavik.windows.dzfp.Contract.Models
{
    //zcm请求示范
    public class ZcmRequest
    {
        /// <summary>
        /// 申请企业名称
        /// </summary>
        public string name { get; set; }

        /// <summary>
        /// 申请企业密钥
        /// </summary>
        public string secret { get; set; }

        public string search { get; set; }

        //正常请求
        /// <summary>
        /// 申请企业名称
        /// </summary>
        public string nsrmc { get; set; }

        /// <summary>
        /// 申请企业税号
        /// </summary>
        public string nsrsbh { get; set; }

        public string skph { get; set; }

        public string mac { get; set; }

        public string skpsl { get; set; }

        /// <summary>
        /// je, rjlx, rjgn and fplx are expression-bodied getters with no setters. They always
        /// return "0", "6", "001" and "000" respectively and cannot be changed by callers.
        /// </summary>
        public string je => "0";

        public string rjlx => "6";

        public string rjgn => "001"; //软件功能，必填为001

        public string fplx => "000";  //发票类型，必填为000

        public string bgsq { get; set; }

        public string zcmds { get; set; }

        public string xfsq { get; set; }

        public string inputqssj { get; set; }


        public string oldskph { get; set; }

        public string oldmac { get;  set; }


        public string bz { get; set; }

        /// <summary>
        /// yxts is the only int member, so it starts at 0, while every string member starts null.
        /// </summary>
        public int yxts { get; set; }
    }
}
