using com.peldavik.fp.BreakLib.Client;
using System;
using System.Linq;
using peldavik.windows.dzfp.Net.Rest;

namespace peldavik.windows.dzfp.BillingAssistant.Views.Hooks
{
	public class SharedContextHook : LifeCycleEvent
	{
		/// <summary>
		/// Context is the platform's billing-station answer (a JObject). For example, 3 stations
		/// produce the description "开票点数量-3".
		/// </summary>
		public override void OnFetchBillStations(LifeCycleArgs args)
		{
			var result = ((Newtonsoft.Json.Linq.JObject)args.Context).ToObject<BillingstationResult>();
			SharedContext.Instance.CorpId = result.Corpid;
			string description = string.Format("开票点数量-{0}", result.Billingstations.Count);
			SharedContext.Instance.CorpDescription = description;
		}
		/// <summary>
		/// Context must not be null. Its string form becomes the working tax code.
		/// </summary>
		public override void OnSwitchBillStation(LifeCycleArgs args)
		{
			//更新WorkingTaxCode
			SharedContext.Instance.WorkingTaxCode = args.Context.ToString();
		}
	}
}
