// Stand-in for the Adjust attribution SDK (com.adjust.sdk): the service can't be reached, so tracked events
// are recorded in Adjust.TrackedEvents and logged; while disabled (setEnabled(false)) events are dropped,
// as the SDK does. Adjust is a component so the "Prod|Staging|Dev/Adjust" prefabs can hold it.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace com.adjust.sdk
{
	public class Adjust : MonoBehaviour
	{
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();
		public static bool IsEnabled { get; private set; } = true;

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			if (!IsEnabled)
			{
				Debug.Log("Adjust disabled, event dropped: " + adjustEvent.eventToken);
				return;
			}
			TrackedEvents.Add(adjustEvent);
			Debug.Log("Adjust trackEvent " + adjustEvent.eventToken + " " + string.Join(", ", adjustEvent.callbackParameters.Select(p => p.Key + "=" + p.Value))
				+ (adjustEvent.currency != null ? " revenue=" + adjustEvent.revenue.ToString(CultureInfo.InvariantCulture) + " " + adjustEvent.currency : ""));
		}

		public static void setEnabled(bool enabled) { IsEnabled = enabled; }
	}

	public class AdjustEvent
	{
		public readonly string eventToken;
		public readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();
		public double revenue;
		public string currency;

		public AdjustEvent(string eventToken) { this.eventToken = eventToken; }

		public void addCallbackParameter(string key, string value) { callbackParameters[key] = value; }

		public void setRevenue(double amount, string currency)
		{
			revenue = amount;
			this.currency = currency;
		}
	}
}
