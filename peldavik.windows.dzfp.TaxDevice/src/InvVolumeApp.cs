/*
 * Carries one record that Newtonsoft.Json maps under the camel-case names given in the
 * JsonProperty attributes. The FPDM, FPHMStart and FPHMEnd setters pad both during deserialisation
 * and on direct assignment. FPDM is padded to 10 or 12 characters and the two number fields to 8,
 * while null or empty values are kept as given.
 */
using System;
using Newtonsoft.Json;

namespace peldavik.windows.dzfp.TaxDevice
{
    public class InvVolumeApp
    {
        private string _fpdm;

        private string _fphm;

        private string _fphmend;

        //发票种类代码
        [JsonProperty("typeCode")]
        public string FPDM
        {
            get { return _fpdm; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: "1234" becomes "0000001234", an 11-character code gains one leading
                    // zero to reach 12, and a 13-character code is stored unchanged.
                    if (value.Length <= 10)
                    {
                        _fpdm = value.PadLeft(10, '0');
                    }
                    else if (value.Length <= 12)
                    {
                        _fpdm = value.PadLeft(12, '0');
                    }
                    else { _fpdm = value; }
                }
                else
                {
                    _fpdm = value;
                }
            }
        }
        //起始发票号码
        [JsonProperty("startNo")]
        public string FPHMStart
        {
            get { return _fphm; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Example: startNo "1" is stored as "00000001", and a value of 8 or more
                    // characters is kept whole.
                    _fphm = value.PadLeft(8, '0');
                }
                else
                {
                    _fphm = value;
                }
            }
        }
        //终止发票号码
        [JsonProperty("endNo")]
        public string FPHMEnd
        {
            get { return _fphmend; }
            set
            {
                if (!string.IsNullOrEmpty(value))
                {
                    // Uses the same 8-character padding as FPHMStart, applied independently of it.
                    _fphmend = value.PadLeft(8, '0');
                }
                else
                {
                    _fphmend = value;
                }
            }
        }
        //库存发票份数
        [JsonProperty("remain")]
        public int RemainNums { get; set; }
        //票种核定购票日期
        [JsonProperty("purchaseDate")]
        public DateTime PurchaseDate { get; set; }
        //核定购票数量
        [JsonProperty("invNum")]
        public int PurchaseNums { get; set; }
        //票种核定单份限额
        [JsonProperty("invLimit")]
        public double InvLimit { get; set; }
        //ET_FPLXDM
        [JsonProperty("invType")]
        public string FPLX { get; set; }
        //起售日期
        [JsonProperty("saledDate")]
        public string SaledDate { get; set; }
        //ET_FPZT
        [JsonProperty("status")]
        public char Status { get; set; }
    }
}
