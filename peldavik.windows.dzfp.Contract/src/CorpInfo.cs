namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 企业信息, as the platform lists the user's companies.
    /// </summary>
    public class CorpInfo
    {
        public string CordID { get; set; }

        public string name { get; set; }
    }
}
