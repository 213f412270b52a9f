/// <summary>
/// The cross promotion's analytics events.
/// </summary>
public static class Analytics
{
	/// <summary>
	/// Each cross promotion event sends only the campaign's Id under the key "campaign", so a null
	/// campaign throws before anything is logged.
	/// </summary>
	public static void CrossPromoDisplay(CrossPromo.Campaign campaign)
	{
		AnalyticsWrapper.Log("crosspromo:display", "campaign", campaign.Id);
	}

	public static void CrossPromoDismiss(CrossPromo.Campaign campaign)
	{
		AnalyticsWrapper.Log("crosspromo:dismiss", "campaign", campaign.Id);
	}

	public static void CrossPromoAccept(CrossPromo.Campaign campaign)
	{
		AnalyticsWrapper.Log("crosspromo:accept", "campaign", campaign.Id);
	}
}
