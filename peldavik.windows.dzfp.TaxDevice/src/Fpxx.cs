/*
 * Holds one invoice as the tax-device adapters return it, with no logic in any member, so every
 * value is whatever the producer sets. HXServerKey.ConvertToFpxx fills only FPDM, FPHM, FPMW, BZ,
 * JQBH, JYM and KPRQ, and HXServerKey.OpenInvoice then sets Fplx. The other members, including
 * MXXX and the ESC_ group, keep their defaults unless other code assigns them.
 */
using System;
using System.Collections.Generic;
using peldavik.windows.dzfp.Contract.Models;
namespace peldavik.windows.dzfp.TaxDevice
{
    public class Fpxx
    {
        public string FPDM { get; set; }
        public string FPHM { get; set; }
        /// <summary>
        /// ConvertToFpxx leaves this unset. OpenInvoice assigns it afterwards on both the normal
        /// and the DatabaseException path, so a result from ConvertToFpxx alone keeps the enum's
        /// default value.
        /// </summary>
        public FPLX Fplx { get; set; }
        public string BZ { get; set; }
        public string FHR { get; set; }
        public string GFDZDH { get; set; }
        public string GFMC { get; set; }
        public string GFSH { get; set; }
        public string GFYHZH { get; set; }
        /// <summary>
        /// JE and SE are doubles, so totals built from them carry binary floating-point rounding.
        /// </summary>
        public double JE { get; set; }
        public double SE { get; set; }
        public string KPR { get; set; }
        public string SKR { get; set; }
        public string XFDZDH { get; set; }
        public string XFMC { get; set; }
        public string XFSH { get; set; }
        public string XFYHZH { get; set; }
        public string BLUEFPDM { get; set; }
        public string BLUEFPHM { get; set; }
        public string FPMW { get; set; }
        public string JYM { get; set; }
        /// <summary>
        /// DateTime is a value type, so an unset KPRQ reads as DateTime.MinValue, not null.
        /// HXServerKey fills it with Convert.ToDateTime on the device's kprq.
        /// </summary>
        public DateTime KPRQ { get; set; }
        public string JQBH { get; set; }
        /// <summary>
        /// Null until assigned, and HXServerKey.ConvertToFpxx does not set it, so readers of that
        /// result must check for null before iterating.
        /// </summary>
        public List<item> MXXX { get; set; }
        public string XFDZ { get; set; }
        public string XFDH { get; set; }
        public string XFYH { get; set; }
        public string XFZH { get; set; }
        public string CLLX { get; set; }
        public string CPXH { get; set; }
        public string ZYSPMC { get; set; }
        public string CD { get; set; }
        public string CLSBDH { get; set; }
        public string FDJHM { get; set; }
        public string JKZMSH { get; set; }
        public string SJDH { get; set; }
        public string XCRS { get; set; }
        public string DW { get; set; }
        public string HGZH { get; set; }

        #region 针对二手车的增值税手工简易发票新增
        /// <summary>
        /// The ESC_ members are separate properties from the similarly named ones above, such as
        /// ESC_KPR and KPR, and setting one leaves the other untouched.
        /// </summary>
        public string ESC_BZ { get; set; }

        public string ESC_KPR { get; set; }

        public string ESC_GFDM { get; set; }

        public string ESC_GFDZ { get; set; }

        public string ESC_GFDH { get; set; }

        public string ESC_XFMC { get; set; }

        public string ESC_XFDM { get; set; }

        public string ESC_XFDZ { get; set; }

        public string ESC_XFDH { get; set; }

        public string ESC_CPZH { get; set; }

        public string ESC_DJZH { get; set; }

        public string ESC_CLLX { get; set; }

        public string ESC_CJH { get; set; }

        public string ESC_CPXH { get; set; }

        public string ESC_CGSMC { get; set; }

        public string ESC_JYMC { get; set; }

        public string ESC_JYSH { get; set; }

        public string ESC_JYDZ { get; set; }

        public string ESC_JYYHZH { get; set; }

        public string ESC_JYDH { get; set; }

        public string ESC_SCMC { get; set; }

        public string ESC_SCSH { get; set; }

        public string ESC_SCDZ { get; set; }

        public string ESC_SCYHZH { get; set; }

        public string ESC_SCDH { get; set; }
        #endregion

        public string TQM { get; set; }
        public bool IsHasofd { get; set; }
    }
}
