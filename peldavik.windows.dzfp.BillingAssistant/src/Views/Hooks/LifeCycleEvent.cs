/*
 * Declares every lifecycle callback as a virtual no-op, so a subclass overrides only the events it
 * needs, plus an argument type carrying an untyped Context.
 */
using peldavik.windows.dzfp.Contract;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Hooks
{
	public class LifeCycleArgs
	{
		public object Context { get; set; }
		public static LifeCycleArgs Empty
		{
			get
			{
				// A new instance on each read, so setting Context on one Empty never changes
				// another.
				return new LifeCycleArgs()
				{
					Context = null
				};
			}
		}
	}
	public class LifeCycleEvent
	{
		public virtual void OnFetchBillStations(LifeCycleArgs args)
		{
		}
		public virtual void OnSwitchBillStation(LifeCycleArgs args)
		{

		}
		public virtual void OnServiceOnline(LifeCycleArgs args)
		{
		}

		public virtual void OnServiceWorking(LifeCycleArgs args)
		{
		}

		public virtual void OnServiceStoped(LifeCycleArgs args)
		{
		}

		public virtual void OnServiceOffline(LifeCycleArgs args)
		{
		}
	}
}
