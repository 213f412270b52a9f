/*
 * Turns the game's events into calls to the analytics module. Each public method names an event
 * and hands Log alternating keys and values, and Log folds them into a dictionary before sending.
 * Store items are logged through Id.
 */
using System.Collections.Generic;
using BRIBEVEL.Modules;

/// <summary>
/// The game's analytics events.
/// </summary>
public static partial class AnalyticsWrapper
{
	internal static void Log(string eventId, params object[] keysAndValues)
	{
		var parameters = new Dictionary<string, object>();
		// Pairs are read two at a time, so ("level", id, "stars", 3) becomes {level: id, stars:
		// 3}. Every key must be a string. An odd count has no value for its last key and throws,
		// and a repeated key keeps its later value.
		for (int i = 0; i < keysAndValues.Length; i += 2)
		{
			parameters[(string)keysAndValues[i]] = keysAndValues[i + 1];
		}
		BRIBEVEL.Modules.Analytics.LogEvent(eventId, parameters);
	}

	private static string Id(StoreItem item)
	{
		// Both a null store item and a store item with no item are logged as an empty id.
		return item != null && item.Item != null ? item.Item.UniqueId : string.Empty;
	}

	public static void PurchaseItem(StoreItem item)
	{
		Log("store:purchase", "item", Id(item), "iap", item.IapId != null);
	}

	public static void CurrencyVariation(string source, StoreItem item, int amount)
	{
		Log("currency:variation", "source", source, "item", Id(item), "amount", amount);
	}

	public static void OneTimeOfferDisplayed(StoreItem item)
	{
		Log("offer:displayed", "item", Id(item));
	}

	public static void PurchaseOneTimeOffer(StoreItem item)
	{
		Log("offer:purchase", "item", Id(item));
	}

	public static void LogAskCrossRewards()
	{
		Log("crossrewards:ask");
	}

	public static void LogWatchedVideoAd()
	{
		Log("video:watched");
	}

	public static void WinLevel(MissionData level, int stars, int retries)
	{
		Log("level:win", "level", level.UniqueId, "stars", stars, "retries", retries);
	}

	public static void FailLevel(MissionData level)
	{
		Log("level:fail", "level", level.UniqueId);
	}

	public static void ObjectiveCompleted(MissionData level, int objective)
	{
		Log("level:objective", "level", level.UniqueId, "objective", objective);
	}

	public static void StartFreeFlight(float time, int balloons)
	{
		Log("freeflight:start", "time", time, "balloons", balloons);
	}

	public static void CrashedFreeFlight()
	{
		Log("freeflight:crash");
	}

	public static void ExitFreeFlight()
	{
		Log("freeflight:exit");
	}
}
