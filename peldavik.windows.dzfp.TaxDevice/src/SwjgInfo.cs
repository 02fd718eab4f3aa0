namespace peldavik.windows.dzfp.TaxDevice
{
    /// <summary>
    /// Tax office name and code pair.
    /// </summary>
    public class SwjgInfo
    {
        /// <summary>
        /// 税务机关名称
        /// </summary>
        public string SwjgName { get; set; }

        /// <summary>
        /// 税务机关代码
        /// </summary>
        public string SwjgDm { get; set; }
    }
}
