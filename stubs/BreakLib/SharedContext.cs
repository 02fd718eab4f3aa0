// Stand-in for com.peldavik.fp.BreakLib.Client.SharedContext: the facts about this client that the
// login, the settings cards and the command channel share (version, user, platform address, tax
// device, company, working tax code); each is null until set.
namespace com.peldavik.fp.BreakLib.Client
{
    public sealed class SharedContext
    {
        private SharedContext()
        {
        }

        public static SharedContext Instance { get; } = new SharedContext();

        public string ClientVersion { get; set; }

        public string UserId { get; set; }

        public string ApiBaseUrl { get; set; }

        public string TaxDeviceType { get; set; }

        public string CorpId { get; set; }

        public string CorpDescription { get; set; }

        public string WorkingTaxCode { get; set; }
    }
}
