/*
 * Builds an HS256 JWT from fixed sub, aud and iss claims plus any caller entries, signed with a
 * fixed key encoded as UTF-8. A caller key that matches sub, aud or iss makes Add throw. That
 * error, like any other, is logged, and the method returns an empty string.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Jose;
using NLog;

namespace peldavik.windows.dzfp.Common.Helpers
{
	public class SignUtils
	{
		private static readonly Logger logger = LogManager.GetCurrentClassLogger();

		public static string Sign(IDictionary<string, string> datas = null)
		{
			try
			{
				Dictionary<string, object> dictionary = new Dictionary<string, object>
				{
					{
						"sub",
						"piaoeda"
					},
					{
						"aud",
						"piaoeda"
					},
					{
						"iss",
						"peldavik einvoice"
					}
				};
				if (datas != null)
				{
					foreach (KeyValuePair<string, string> data in datas)
					{
						dictionary.Add(data.Key, data.Value);
					}
				}
				return JWT.Encode(dictionary, Encoding.UTF8.GetBytes("<jwt-signing-key>"), JwsAlgorithm.HS256);
			}
			catch (Exception ex)
			{
				logger.Error("Message: " + ex.Message + " StackTrace: " + ex.StackTrace + " InnerException: " + ex.InnerException?.ToString());
			}
			return "";
		}
	}
}
