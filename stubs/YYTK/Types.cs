// Stand-in for the YYTK value types UKey reads.
using System;
using System.Collections.Generic;

namespace YYTK
{
    /// <summary>
    /// UKey invoice kinds; the other kinds are the numbers AbstractTaxDevice.ConvertFplx gives (0, 2, 12, 41).
    /// </summary>
    public enum FPLX
    {
        ELECTRONIC_PT = 51,
        ELECTRONIC = 52
    }

    public enum SPXX
    {
        DW, GGXH, SE, SL, XMSL, SPBM, XMDJ, XMJE, KCE, ZKBZ
    }

    public enum CheckPasswordResult
    {
        Success,
        PasswordError,
        NetIOError,
        HasLocked
    }

    public class Swjg
    {
        public string DM;
    }

    public class InvCodeNum
    {
        public string InvNum;
        public string InvTypeCode;
    }

    public class InvVolumeApp
    {
        public string fplxdm, fpdm, qshm, zzhm, fpfs, syfs, lgrq, dzkpxe;
    }

    public class InvSimpleDetail
    {
        public string Index;
        public DateTime OffTime;
        public string TypeCode;
        public uint InvNo;
    }

    public class OfflineInvAmount
    {
        public double InvAmount;
        public double InvTotalAmount;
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
        public string fpdm, fphm, mw, bz, Skpbh, jym, KPRQ, fhr, gfdzdh, gfmc, gfsh, gfyhzh, je, se, kpr, skr;
        public string xfdzdh, xfmc, xfsh, xfyhzh, blueFpdm, blueFphm, xfdz, xfdh, xfyh, xfzh;
        public string cllx, cpxh, zyspmc, cd, clsbdh, fdjhm, jkzmsh, sjdh, xcrs, dw, hgzh, tqm;
        public List<Dictionary<SPXX, string>> Mxxx = new List<Dictionary<SPXX, string>>();
        public List<Dictionary<SPXX, string>> Qdxx = new List<Dictionary<SPXX, string>>();
    }
}
