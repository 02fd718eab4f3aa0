// Stand-in for the YYTC value types HXTaxCard reads.
using System;
using System.Collections.Generic;

namespace YYTC
{
    /// <summary>
    /// HX invoice kinds; the other kinds are the numbers of InvVolumeApp.InvType (0, 2, 12, 41, 42, 51, 52).
    /// </summary>
    public enum FPLX
    {
        Hy_cpy = 1,
        DzfpsFp = 51
    }

    /// <summary>
    /// HX offline invoice kinds, numbered as InvVolumeApp.InvType.
    /// </summary>
    public enum InvoiceType
    {
        Special = 0,
        Common = 2,
        Vehicle = 12,
        Volticket = 41,
        Electronic = 51,
        ElectronicSpecial = 52
    }

    public enum SPXX
    {
        Spdw, Spsl, Sphsje, Spslv, Spxmsl, Spbbh, Spxmdj, Spxmje, Spkce, Spzkhs
    }

    public class Swjg
    {
        public string DM;
        public string MC;
    }

    public class InvCodeNum
    {
        public string InvNum;
        public string InvTypeCode;
        public string EndNum;
    }

    public class InvVolumeApp
    {
        public int Number;
        public int HeadCode;
        public DateTime BuyDate;
        public int BuyNumber;
        public int InvType;
        public string TypeCode;
        public double InvLimit;
        public DateTime SaledDate;
        public char Status;
    }

    public class DataBaseException : Exception
    {
        public DataBaseException(string message) : base(message)
        {
        }

        public Fpxx Fp { get; set; }
    }

    public class Fpxx
    {
        public FPLX fplx;
        public string fpdm, fphm, MW_Plain, BZ_Plain, jqbh, jym, kprq, fhr, gfdzdh, gfmc, gfsh, gfyhzh, je, se, kpr, skr;
        public string xfdzdh, xfmc, xfsh, xfyhzh, blueFpdm, blueFphm, xfdz, xfdh, xfyh, xfzh;
        public string cllx, cpxh, zyspmc, cd, clsbdh, fdjhm, jkzmsh, sjdh, xcrs, dw, hgzh;
        public string esc_bz, esc_kpr, esc_gfdm, esc_gfdz, esc_gfdh, esc_xfmc, esc_xfdm, esc_xfdz, esc_xfdh, esc_cpzh, esc_djzh;
        public string esc_cllx, esc_cjh, esc_cpxh, esc_cgsmc, esc_jymc, esc_jysh, esc_jydz, esc_jyyhzh, esc_jydh;
        public string esc_scmc, esc_scsh, esc_scdz, esc_scyhzh, esc_scdh, randomNum;
        public List<Dictionary<SPXX, string>> Mxxx = new List<Dictionary<SPXX, string>>();
        public List<Dictionary<SPXX, string>> Qdxx = new List<Dictionary<SPXX, string>>();
    }
}
