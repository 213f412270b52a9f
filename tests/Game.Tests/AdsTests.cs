using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AnalyticsService;
using BRIBEVEL.Modules;
using Billing;
using RemoteConfigService;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	// The ads mediation (BRIBEVEL Ads and its providers) reached through App.Ads, over the ad SDK stand-ins.
	public class AdsTests : GameTest
	{
		private static int Shown(AdKind kind, string sdk = null)
		{
			return SdkStandIns.Shows.Count(s => s.Kind == kind && (sdk == null || s.Sdk == sdk));
		}

		// The analytics events of the views reported at a location, in order.
		private static string[] Views(string location)
		{
			return AnalyticsServer.Events.Where(e => e.Parameters.TryGetValue("in_game_location", out object l) && (string)l == location)
				.Select(e => e.Name).ToArray();
		}

		// Raises an SDK stand-in's static event as the SDK itself does.
		private static void Raise(System.Type sdk, string name, params object[] args)
		{
			((System.Delegate)sdk.GetField(name, BindingFlags.Static | BindingFlags.NonPublic).GetValue(null)).DynamicInvoke(args);
		}

		// Boots the game with every SDK but the given one failing its loads.
		private void BootWithOnly(string sdk)
		{
			foreach (string other in SdkStandIns.All.Where(s => s != sdk))
			{
				SdkStandIns.FailLoads(other, true);
			}
			Boot();
		}

		private static bool? ShowVideo()
		{
			bool? watched = null;
			App.Ads.ShowVideo(w => watched = w);
			UnityHost.RunSeconds(1);
			return watched;
		}

		[Fact]
		public void J32_AdsMediation()
		{
			Boot();
			UnityHost.RunSeconds(3);

			App.Ads.ShowInterstitial("MissionSelect");
			UnityHost.RunSeconds(1);
			Assert.True(ShowVideo());

			Assert.Equal(new[] { AdKind.Interstitial, AdKind.Rewarded }, SdkStandIns.Shows.Select(s => s.Kind));
			Assert.All(SdkStandIns.Shows, s => Assert.Equal("admob", s.Sdk));
			Assert.Equal(new[] { "ads:view-opportunity", "ads:view-request", "ads:view-start", "ads:view-close" }, Views("MissionSelect"));
			Assert.Equal(new[] { "ads:view-opportunity", "ads:view-request", "ads:view-start", "ads:view-reward", "ads:view-close" }, Views("Default"));
			Assert.Contains(AnalyticsServer.Events, e => e.Name == "ads:cache-success" && (string)e.Parameters["type"] == "interstitial");
			Assert.Empty(UnityHost.Exceptions);
		}

		// With every SDK before it failing its loads, each provider caches, serves a rewarded video, serves the next one
		// once the first has closed, and serves interstitials where it has them; each view is reported once at its location.
		[Theory]
		[InlineData("unityads", true)]
		[InlineData("adcolony", false)]
		[InlineData("ironsource", true)]
		[InlineData("applovin", true)]
		[InlineData("chartboost", true)]
		[InlineData("inmobi", true)]
		[InlineData("mopub", true)]
		public void EveryLiveProviderServesWhenTheOnesBeforeItFail(string sdk, bool interstitials)
		{
			BootWithOnly(sdk);

			for (int i = 0; i < 2; i++)
			{
				UnityHost.RunSeconds(12);
				Assert.True(ShowVideo());
			}
			App.Ads.ShowInterstitial("MissionSelect");
			UnityHost.RunSeconds(1);

			Assert.All(SdkStandIns.Shows, s => Assert.Equal(sdk, s.Sdk));
			Assert.Equal(interstitials ? 3 : 2, SdkStandIns.Shows.Count);
			var views = AnalyticsServer.Events.Where(e => e.Name.StartsWith("ads:view-")).ToList();
			Assert.All(views, e => Assert.True(e.Parameters.ContainsKey("in_game_location"), e.Name));
			Assert.Equal(views.Count(e => e.Name == "ads:view-start"), views.Count(e => e.Name == "ads:view-close"));
			Assert.Empty(UnityHost.Exceptions);
		}

		// A click on a Chartboost interstitial closes it then and there, for its caller too, and its close after is not counted again.
		[Fact]
		public void AClickedChartboostInterstitialClosesOnce()
		{
			BootWithOnly("chartboost");
			UnityHost.RunSeconds(12);

			bool? closed = null;
			BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.Interstitial, "MissionSelect", c => closed = c);
			UnityHost.RunFrames(2);
			Raise(typeof(ChartboostSDK.Chartboost), "didClickInterstitial", ChartboostSDK.CBLocation.locationFromName("Default"));
			UnityHost.RunSeconds(1);

			Assert.True(closed);
			Assert.False(BRIBEVEL.Modules.Ads.DisplayingAd);
			Assert.Single(AnalyticsServer.Events, e => e.Name == "ads:view-close");
		}

		// A video the user closes before its reward settles the caller as not watched.
		[Fact]
		public void ASkippedInMobiVideoIsNotWatched()
		{
			BootWithOnly("inmobi");
			UnityHost.RunSeconds(12);

			SdkStandIns.SkipRewards(true);
			Assert.False(ShowVideo());
			Assert.Equal(1, Shown(AdKind.Rewarded, "inmobi"));
		}

		// The maker's network: a skipped cross-promo video rewards nothing, and a show error that comes after the waterfall
		// asked it for a video it never showed is reported.
		[Fact]
		public void TheCrossPromoNetworkReportsSkipsAndShowErrors()
		{
			Boot();
			UnityHost.RunSeconds(3);
			BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.VideoCrosspromo, "Default"); // nothing cached: the cross-promo waterfall asks the network for its video
			UnityHost.RunSeconds(1);
			Raise(typeof(BRIBEVELAdNetMessageReceiver), "OnErrorEvent", BRIBEVELAdNetMessageReceiver.BRIBEVELAdNetErrorCode.ShowError, "Playback failed");
			Assert.Contains(AnalyticsServer.Events, e => e.Name == "ads:view-error" && (string)e.Parameters["provider_placement"] == "xp_video");

			bool? watched = null;
			SdkStandIns.SkipRewards(true);
			BRIBEVEL.Modules.Ads.Show(BRIBEVEL.Modules.Ads.Ad.VideoCrosspromo, "Default", w => watched = w);
			UnityHost.RunSeconds(1);
			Assert.Equal(1, Shown(AdKind.Rewarded, "adspot"));
			Assert.False(watched);
		}

		// An AdMob video asked for again while the last one shows (remote config arrives) is offered once that one closes.
		[Fact]
		public void AVideoCachedWhileOneShowsIsOfferedWhenItCloses()
		{
			Boot();
			UnityHost.RunSeconds(3);
			SdkStandIns.ShowFrames = 10;
			bool? watched = null;
			App.Ads.ShowVideo(w => watched = w);
			UnityHost.Step();
			RemoteConfig.Initialize();
			UnityHost.RunFrames(5);
			SdkStandIns.LoadFrames = 60;

			Assert.True(UnityHost.RunUntil(() => watched != null));
			Assert.True(watched);
			Assert.True(ShowVideo());
			Assert.Equal(2, Shown(AdKind.Rewarded, "admob"));
		}

		// A banner a slow provider puts up after its timeout stays when the next provider times out too, and outranks it.
		[Fact]
		public void ALateBannerStaysWhenTheNextProviderTimesOut()
		{
			List<Dictionary<string, string>> banners = BRIBEVEL.Modules.AdsModule.AdsData.Config.networks.banners;
			banners.Add(new Dictionary<string, string> { { "admob", "banner-a" } });
			banners.Add(new Dictionary<string, string> { { "inmobi", "banner-b" } });
			try
			{
				RemoteConfigServer.Set("BRIBEVELAds", "{\"bannersAllowFirstSession\":true,\"bannersCacheTimeout\":1}");
				Boot();
				UnityHost.RunSeconds(3);
				SdkStandIns.LoadFrames = 90; // each banner answers half a second after its timeout

				BRIBEVEL.Modules.Ads.LoadBanner("Home");
				UnityHost.RunSeconds(4);

				Assert.Equal(new[] { "banner-a", "banner-b" }, SdkStandIns.Shows.Where(s => s.Kind == AdKind.Banner).Select(s => s.Placement));
				Assert.Equal(new[] { "banner-b" }, AnalyticsServer.Events.Where(e => e.Name == "ads:view-close").Select(e => (string)e.Parameters["provider_placement"]));
			}
			finally
			{
				banners.RemoveRange(banners.Count - 2, 2);
			}
		}

		[Fact]
		public void ALoadThatTimesOutPassesOn()
		{
			SdkStandIns.HangLoads("admob", true);
			Boot();
			UnityHost.RunSeconds(4);

			App.Ads.ShowInterstitial("MissionSelect");
			UnityHost.RunSeconds(1);

			Assert.Contains(AnalyticsServer.Events, e => e.Name == "ads:timeout" && (string)e.Parameters["provider"] == "am" && (string)e.Parameters["type"] == "interstitial");
			Assert.Equal(1, Shown(AdKind.Interstitial, "chartboost"));
		}

		[Fact]
		public void InterstitialsKeepTheirCapsAndSparePayingUsers()
		{
			Boot();
			UnityHost.RunSeconds(3);
			System.Action show = () =>
			{
				App.Ads.ShowInterstitial("MissionSelect");
				UnityHost.RunSeconds(2.5f);
			};

			App.Ads.ShowInterstitial("MissionSelect");
			show(); // under 2 s after the first
			Assert.Equal(1, Shown(AdKind.Interstitial));
			for (int i = 0; i < 5; i++) show(); // the fifth of the session is the last
			Assert.Equal(5, Shown(AdKind.Interstitial));

			UnityHost.Pause(true);
			UnityHost.Pause(false);
			show();
			Assert.Equal(6, Shown(AdKind.Interstitial));

			BillingClient.AnswerPurchases(true);
			App.Store.Buy(Resources.Load<StoreItem>("Data/Store/CoinPackSmallStoreItem"), r => { });
			Assert.True(Iap.IsPayingUser);
			show();
			Assert.Equal(6, Shown(AdKind.Interstitial));
			Assert.True(ShowVideo());
		}

		[Fact]
		public void OneTimeCrossPromoAdShowsOnce()
		{
			const string config = "{\"crossPromoOpeningOneTimeAdEnable\":true,\"crossPromoOpeningOneTimeAdCurrentCampaign\":\"spring\"}";
			System.Action resume = () =>
			{
				UnityHost.Pause(true);
				UnityHost.Pause(false);
				UnityHost.RunSeconds(3);
			};
			RemoteConfigServer.Set("BRIBEVELAds", config);
			Boot();
			UnityHost.RunSeconds(3);

			resume();
			Assert.Equal(new[] { new SdkAd("adspot", "xp_interstitial", AdKind.Interstitial) }, SdkStandIns.Shows);
			resume();
			Assert.Single(SdkStandIns.Shows);

			UnityHost.Reset();
			UnityHost.PersistentDataPath = DataPath;
			RemoteConfigServer.Set("BRIBEVELAds", config);
			Boot();
			UnityHost.RunSeconds(3);
			resume();
			Assert.Empty(SdkStandIns.Shows);
		}
	}
}
