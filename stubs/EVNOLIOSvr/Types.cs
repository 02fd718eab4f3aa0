// Stand-in for the EVNOLIOSvr value types BWServerKey reads.
using System;

namespace EVNOLIOSvr
{
    public enum CheckPasswordResult
    {
        Sussess,
        PasswordError,
        Unkownerr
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
        public string fpdm, fphm, mw, bz, jqbh, jym, kprq;
    }
}
