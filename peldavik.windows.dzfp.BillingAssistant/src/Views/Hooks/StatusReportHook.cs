/*
 * Reports the service's online, working, stopped and offline transitions through a new
 * StatusReportClient per event; fetch and switch events keep the base no-ops.
 */
using com.peldavik.fp.BreakLib;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Hooks
{
	public class StatusReportHook : LifeCycleEvent
	{
		public override void OnServiceOnline(LifeCycleArgs args)
		{
			new StatusReportClient().NotifyOnline();
		}

		public override void OnServiceWorking(LifeCycleArgs args)
		{
			new StatusReportClient().NotifyWorking();
		}

		public override void OnServiceStoped(LifeCycleArgs args)
		{
			new StatusReportClient().NotifyStoped();
		}

		public override void OnServiceOffline(LifeCycleArgs args)
		{
			new StatusReportClient().NotifyOffline();
		}
	}
}
