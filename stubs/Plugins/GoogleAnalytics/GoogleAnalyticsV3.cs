// Stand-in for the Google Analytics v3 Unity plug-in: the analytics service can't be reached, so every hit
// is recorded in GoogleAnalyticsV3.Hits (one dictionary of fields per hit, "hit" = screen/event/item/
// transaction/userid) and logged. `instance` works without a scene: it is created on first use.
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

public class GoogleAnalyticsV3 : MonoBehaviour
{
	public static readonly List<Dictionary<string, string>> Hits = new List<Dictionary<string, string>>();

	static GoogleAnalyticsV3 _instance;

	public static GoogleAnalyticsV3 instance
	{
		get
		{
			if (_instance == null) _instance = FindObjectOfType<GoogleAnalyticsV3>();
			if (_instance == null)
			{
				GameObject go = new GameObject("GAv3");
				DontDestroyOnLoad(go);
				_instance = go.AddComponent<GoogleAnalyticsV3>();
			}
			return _instance;
		}
	}

	public static GoogleAnalyticsV3 getInstance() => instance;

	public void LogScreen(string title) => LogScreen(new AppViewHitBuilder().SetScreenName(title));
	public void LogScreen(AppViewHitBuilder builder) => Record("screen", builder.Fields);
	public void LogEvent(EventHitBuilder builder) => Record("event", builder.Fields);

	/// <summary>
	/// This stub records the override as a hit of its own. In the plug-in it sets the user id sent
	/// with later hits, which these records don't carry.
	/// </summary>
	public void SetUserIDOverride(string userId) => Record("userid", new Dictionary<string, string> { { "userId", userId } });

	public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
	{
		Record("transaction", new Dictionary<string, string> {
			{ "transactionId", transID }, { "affiliation", affiliation }, { "revenue", Num(revenue) },
			{ "tax", Num(tax) }, { "shipping", Num(shipping) }, { "currencyCode", currencyCode } });
	}

	public void LogItem(string transID, string name, string sku, string category, double price, long quantity, string currencyCode)
	{
		Record("item", new Dictionary<string, string> {
			{ "transactionId", transID }, { "name", name }, { "sku", sku }, { "category", category },
			{ "price", Num(price) }, { "quantity", Num(quantity) }, { "currencyCode", currencyCode } });
	}

	static string Num(double value) => value.ToString(CultureInfo.InvariantCulture);

	static void Record(string hit, Dictionary<string, string> fields)
	{
		Dictionary<string, string> record = new Dictionary<string, string>(fields) { ["hit"] = hit };
		Hits.Add(record);
		Debug.Log("GoogleAnalytics " + hit + ": " + string.Join(", ", fields.Select(f => f.Key + "=" + f.Value)));
	}
}

public abstract class HitBuilder<T> where T : HitBuilder<T>
{
	internal readonly Dictionary<string, string> Fields = new Dictionary<string, string>();

	protected T Set(string key, string value)
	{
		Fields[key] = value;
		return (T)this;
	}

	public T SetCustomDimension(int index, string value) => Set("cd" + index, value);
	public T SetCustomMetric(int index, string value) => Set("cm" + index, value);
}

public class EventHitBuilder : HitBuilder<EventHitBuilder>
{
	public EventHitBuilder SetEventCategory(string category) => Set("category", category);
	public EventHitBuilder SetEventAction(string action) => Set("action", action);
	public EventHitBuilder SetEventLabel(string label) => Set("label", label);
	public EventHitBuilder SetEventValue(long value) => Set("value", value.ToString(CultureInfo.InvariantCulture));
}

public class AppViewHitBuilder : HitBuilder<AppViewHitBuilder>
{
	public AppViewHitBuilder SetScreenName(string screenName) => Set("screen", screenName);
}
