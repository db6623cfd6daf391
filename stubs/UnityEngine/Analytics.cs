// Stand-in for Unity Analytics (UnityEngine.Analytics): each event is printed, for running the game's scripts outside Unity.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace UnityEngine.Analytics
{
	/// <summary>
	/// Only Ok exists here, so every call reports success; Unity's enum also has failures such as
	/// NotInitialized.
	/// </summary>
	public enum AnalyticsResult { Ok }

	public static class Analytics
	{
		public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
		{
			string data = eventData == null ? "" : string.Join(", ", eventData.Select(kv => kv.Key + "=" + Convert.ToString(kv.Value, CultureInfo.InvariantCulture)));
			Engine.Print("analytics: " + customEventName + (data == "" ? "" : " " + data));
			return AnalyticsResult.Ok;
		}

		public static AnalyticsResult Transaction(string productId, decimal amount, string currency)
		{
			Engine.Print("analytics: transaction " + productId + " " + amount.ToString(CultureInfo.InvariantCulture) + " " + currency);
			return AnalyticsResult.Ok;
		}
	}
}
