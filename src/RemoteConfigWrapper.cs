using BRIBEVEL.Modules;

/// <summary>
/// The game's remote config keys. Each getter takes the caller's default config and answers the remote one.
/// </summary>
public static class RemoteConfigWrapper
{
	public static T GetNewsConfig<T>(T defaultConfig)
	{
		return RemoteConfig.Get("News", defaultConfig);
	}

	public static T GetIapPlanesFirstConfig<T>(T defaultConfig)
	{
		return RemoteConfig.Get("IapPlanesFirst", defaultConfig);
	}

	public static T GetRouletteDiscountConfig<T>(T defaultConfig)
	{
		return RemoteConfig.Get("RouletteDiscount", defaultConfig);
	}

	public static T GetAppRaterConfig<T>(T defaultConfig)
	{
		return RemoteConfig.Get("AppRater", defaultConfig);
	}

	public static T GetVideoRewardsConfig<T>(T defaultConfig)
	{
		return RemoteConfig.Get("VideoRewards", defaultConfig);
	}
}
