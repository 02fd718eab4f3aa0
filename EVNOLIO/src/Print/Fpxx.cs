using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace EVNOLIO.Print {
    /// <summary>
    /// One invoice as the device gives it back; fields not sent by the device stay null.
    /// </summary>
    public class Fpxx {
        public FPLX fplx;
        public string fpdm;
        public string fphm;
        public string mw;      //密文
        public string jym;     //校验码
        public string bz;      //备注
        public string Skpbh;   //税控盘编号
        public string KPRQ;    //开票日期
        public string kpr;
        public string skr;
        public string fhr;
        public string je;
        public string se;
        public string gfmc;
        public string gfsh;
        public string gfdzdh;
        public string gfyhzh;
        public string xfmc;
        public string xfsh;
        public string xfdzdh;
        public string xfyhzh;
        public string xfdz;
        public string xfdh;
        public string xfyh;
        public string xfzh;
        public string blueFpdm;
        public string blueFphm;
        public string tqm;
        //机动车
        public string cllx;
        public string cpxh;
        public string zyspmc;
        public string cd;
        public string clsbdh;
        public string fdjhm;
        public string jkzmsh;
        public string sjdh;
        public string xcrs;
        public string dw;
        public string hgzh;
        //二手车
        public string esc_bz;
        public string esc_kpr;
        public string esc_gfdm;
        public string esc_gfdz;
        public string esc_gfdh;
        public string esc_xfmc;
        public string esc_xfdm;
        public string esc_xfdz;
        public string esc_xfdh;
        public string esc_cpzh;
        public string esc_djzh;
        public string esc_cllx;
        public string esc_cjh;
        public string esc_cpxh;
        public string esc_cgsmc;
        public string esc_jymc;
        public string esc_jysh;
        public string esc_jydz;
        public string esc_jyyhzh;
        public string esc_jydh;
        public string esc_scmc;
        public string esc_scsh;
        public string esc_scdz;
        public string esc_scyhzh;
        public string esc_scdh;

        public List<Dictionary<SPXX, string>> Mxxx;
        public List<Dictionary<SPXX, string>> Qdxx;

        public static string FPLXToString(FPLX fplx) {
            switch (fplx) {
                case FPLX.ZYFP: return "004";
                case FPLX.PTFP: return "007";
                case FPLX.JDCFP: return "005";
                case FPLX.ESC: return "006";
                case FPLX.JSFP: return "025";
                case FPLX.DZFP: return "026";
                case FPLX.DZZY: return "028";
                default: throw new Exception("不支持的发票类型：" + fplx.ToString());
            }
        }

        public static FPLX StringToFPLX(string fplxdm) {
            switch (fplxdm) {
                case "004": return FPLX.ZYFP;
                case "007": return FPLX.PTFP;
                case "005": return FPLX.JDCFP;
                case "006": return FPLX.ESC;
                case "025": return FPLX.JSFP;
                case "026": return FPLX.DZFP;
                case "028": return FPLX.DZZY;
                default: throw new Exception("不支持的发票类型代码：" + fplxdm);
            }
        }

        /// <summary>
        /// The goods category short name for spbm, as "*简称*", from the code table the tax
        /// software keeps in {dir}\{nsrsbh}\flbm.dat; empty when the code is not listed.
        /// </summary>
        public static string GetFlbmjc(string nsrsbh, string dir, string spbm) {
            string file = Path.Combine(dir, nsrsbh, "flbm.dat");
            using (SqliteConnection conn = new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = file, Mode = SqliteOpenMode.ReadOnly }.ToString())) {
                conn.Open();
                SqliteCommand cmd = conn.CreateCommand();
                cmd.CommandText = "select jc from flbm where bm = @bm";
                cmd.Parameters.AddWithValue("@bm", spbm);
                object jc = cmd.ExecuteScalar();
                return jc == null || jc is DBNull ? "" : "*" + jc + "*";
            }
        }
    }
}
