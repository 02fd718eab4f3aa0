// Stand-in for com.peldavik.fp.BreakLib.StatusReportClient: reports the invoicing service's state with
// the facts in SharedContext. The status service it reports to is not in the tree, so each report is
// written to the log (NLog) only.
using com.peldavik.fp.BreakLib.Client;
using NLog;

namespace com.peldavik.fp.BreakLib
{
    public class StatusReportClient
    {
        private static readonly Logger logger = LogManager.GetCurrentClassLogger();

        public void NotifyOnline()
        {
            Report("online");
        }

        public void NotifyWorking()
        {
            Report("working");
        }

        public void NotifyStoped()
        {
            Report("stoped");
        }

        public void NotifyOffline()
        {
            Report("offline");
        }

        private static void Report(string status)
        {
            SharedContext context = SharedContext.Instance;
            logger.Info("status {0}: user={1} corp={2} ({3}) taxcode={4} device={5} version={6} api={7}",
                status, context.UserId, context.CorpId, context.CorpDescription, context.WorkingTaxCode,
                context.TaxDeviceType, context.ClientVersion, context.ApiBaseUrl);
        }
    }
}
