/*
 * Fans each lifecycle event out to a list of hooks, so one composite can stand in for several
 * handlers. Hooks are called in the order they were appended, and after ClearAll later events
 * reach no hook.
 */
using System.Collections.Generic;
using System.Windows;
using peldavik.windows.dzfp.Contract.Models;
using peldavik.windows.dzfp.Contract;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Hooks
{
	public class CompositeHooks : LifeCycleEvent
	{
		/// <summary>
		/// Duplicates are kept, so a hook appended twice receives each event twice.
		/// </summary>
		List<LifeCycleEvent> hooks = new List<LifeCycleEvent>();
		public void Append(LifeCycleEvent hook)
		{
			hooks.Add(hook);
		}

		public void Append(params LifeCycleEvent[] hookList)
		{
			for (int i = 0; i < hookList.Length; i++)
			{
				hooks.Add(hookList[i]);
			}
		}

		public void ClearAll()
		{
			hooks.Clear();
		}

		public override void OnFetchBillStations(LifeCycleArgs args)
		{
			// List.ForEach stops at the first exception a hook throws, so the hooks after it miss
			// that event; the same holds for each method below.
			hooks.ForEach(hook => hook.OnFetchBillStations(args));
		}

		public override void OnSwitchBillStation(LifeCycleArgs args)
		{
			hooks.ForEach(hook => hook.OnSwitchBillStation(args));
		}

		public override void OnServiceOnline(LifeCycleArgs args)
		{
			hooks.ForEach(hook => hook.OnServiceOnline(args));

		}

		public override void OnServiceWorking(LifeCycleArgs args)
		{
			hooks.ForEach(hook => hook.OnServiceWorking(args));
		}

        public override void OnServiceStoped(LifeCycleArgs args)
		{
			hooks.ForEach(hook => hook.OnServiceStoped(args));
		}

        public override void OnServiceOffline(LifeCycleArgs args)
		{
			hooks.ForEach(hook => hook.OnServiceOffline(args));
		}
	}

}
