using System.Linq;
using AnalyticsService;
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
			foreach (string other in SdkStandIns.All.Where(s => s != sdk))
			{
				SdkStandIns.FailLoads(other, true);
			}
			Boot();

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
