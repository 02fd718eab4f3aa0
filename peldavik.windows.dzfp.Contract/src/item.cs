namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 发票明细行, as the devices return it.
    /// </summary>
    public class item
    {
        public string dw { get; set; }

        public string ggxh { get; set; }

        public string spbm { get; set; }

        public double se { get; set; }

        public double sl { get; set; }

        public double xmsl { get; set; }

        public double xmdj { get; set; }

        public double xmje { get; set; }

        public double kce { get; set; }

        /// <summary>
        /// 是否折扣行
        /// </summary>
        public bool iszkh { get; set; }
    }
}
