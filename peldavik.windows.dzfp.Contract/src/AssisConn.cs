namespace peldavik.windows.dzfp.Contract.Models
{
    /// <summary>
    /// 助手连接状态 of one tax device: 10 connected (from the computer ipclient), 20 not.
    /// </summary>
    public class AssisConn
    {
        public string nsrsbh { get; set; }

        public string taxMechCode { get; set; }

        public int status { get; set; }

        public string ipclient { get; set; }
    }
}
