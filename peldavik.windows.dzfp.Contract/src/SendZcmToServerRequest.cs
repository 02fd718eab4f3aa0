namespace peldavik.windows.dzfp.Contract.Models
{
    //由子调度功能发送给服务器
    public class SendZcmToServerRequest
    {
        public string nsrsbh { get; set; }

        public string zcm { get; set; }

        public string nsrmc { get; set; }

        public string skph { get; set; }

        public string jzsj { get; set; }
    }

    /// <summary>
    /// data is a plain string here, unlike the object in zcmResponse.
    /// </summary>
    public class SendZcmToServerResponse
    {
        public string code { get; set; }

        public string data { get; set; }

        public string msg { get; set; }
    }
}
