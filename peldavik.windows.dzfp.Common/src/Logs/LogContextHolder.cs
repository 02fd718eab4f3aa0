namespace peldavik.windows.dzfp.Common.Logs
{
    public class LogContextHolder
    {
        public string TaxNSRSBH { get; set; }

        public string TaxBillStationName { get; set; }

        public string PrinterName { get; set; }

        public string TaxSoftwareVersion { get; set; }

        public string TaxDBVersion { get; set; }

        public string CorpId { get; set; }

        public string CorpDescription { get; set; }

        public string UserId { get; set; }

        public string FapiaoURL { get; set; }

        public string TaxDevice { get; set; }

        public string ClientVersion { get; set; }
    }
}
