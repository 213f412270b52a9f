/*
 * Plays store journeys through the menus as a player would: buying airplanes with coins or in-app
 * payments, lottery spins, the discount roulette and store, the one-time offer, free-coin rewards
 * and the popups shown on entering a mission list. Helpers open screens and drive spins, and the
 * host advances frames or seconds between steps so that animations and delayed popups can finish.
 * Most journeys end with RebootHome, to check that what was bought or won survives a restart, and
 * with an empty exception list. In-app purchases fail until BillingClient.AnswerPurchases(true) is
 * called.
 */
using System;
using System.Linq;
using Billing;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class StoreMenuTests : MenuTest
	{
		/// <summary>
		/// Card takes the first listed item of a screen; CoinCard picks the first item whose type
		/// is named CoinPackCard.
		/// </summary>
		private static T Card<T>(Component screen) where T : Component { return Items<T>(screen)[0]; }
		private static MonoBehaviour CoinCard(Component screen) { return Items<MonoBehaviour>(screen).First(c => c.GetType().Name == "CoinPackCard"); }

		// Opens the airplane select for the first mission with the given airplane chosen and ready.
		private AirplaneSelectUIController ChooseAirplane(int index)
		{
			Home();
			Go(App.GotoAirplaneSelect);
			var select = MenuScenes.Screen<AirplaneSelectUIController>();
			UnityHost.ClickUI(Items<AirplaneButton>(select)[index].gameObject);
			UnityHost.RunSeconds(2.5f);
			return select;
		}

		[Fact]
		public void J11_BuyAirplaneWithCoins()
		{
			var select = ChooseAirplane(1);
			var buy = SceneKit.Get<BuyButton>(select, "_buyButton");
			var coins = MenuScenes.Screen<CoinsPopUp>();
			var popup = MenuScenes.Screen<InfoPopupScreen>();

			// Each refusal of the coins popup is followed by an info popup on the first two
			// attempts, but not on the third.
			for (int declined = 1; declined <= 3; declined++) {
				buy.ButtonPress();
				Assert.True(coins.IsActive());
				coins.CloseButtonPressed();
				UnityHost.RunSeconds(0.4f);
				Assert.Equal(declined <= 2, popup.IsActive());
				popup.ButtonPressed();
			}
			Assert.Equal(500, App.User.SoftCurrency);

			// With 2500 coins the airplane at index 1 costs 2000, leaving 500. The equip button
			// then replaces the buy button, and the list item shows as owned.
			App.User.SoftCurrency = 2500;
			buy.ButtonPress();
			Assert.Equal(500, App.User.SoftCurrency);
			Assert.True(SceneKit.Get<GameObject>(select, "_equipButton").activeSelf);
			Assert.False(buy.gameObject.activeSelf);
			Assert.True(SceneKit.Get<GameObject>(Items<AirplaneButton>(select)[1], "_owned").activeSelf);
			RebootHome();
			Assert.True(App.User.Inventory.Contains(Airplane("Cessna")));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J13_InAppPurchases()
		{
			var select = ChooseAirplane(2);
			var buy = SceneKit.Get<BuyButton>(select, "_buyButton");
			var coins = MenuScenes.Screen<CoinsPopUp>();
			// The airplane at index 2 is sold for real money, marked by _iapBG.
			Assert.True(SceneKit.Get<GameObject>(buy, "_iapBG").activeSelf);
			buy.ButtonPress();
			Assert.True(buy.gameObject.activeSelf);
			GameObject message = SceneKit.Get<UILabel>(App.IapProcessing, "_purchaseMessage").gameObject;
			Assert.True(message.activeInHierarchy);
			// Billing answers no until told otherwise, so the purchase ends with the failure
			// message, and clicking that message hides the processing screen.
			Assert.Equal("IAPPURCHASEFAILED", message.GetComponent<UILabel>().text);
			UnityHost.ClickUI(message);
			Assert.False(App.IapProcessing.gameObject.activeSelf);
			coins.Show();
			CoinCard(coins).SendMessage("Buy");
			Assert.True(coins.IsActive());
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			var store = MenuScenes.Screen<StoreBoxScreen>();
			int tickets = App.User.LotteryTickets;
			MenuScenes.TopBar.MoreCoinsPressed();
			store.ShowPackages();
			Card<PackageCard>(store).Buy();
			var lottery = MenuScenes.Screen<LotteryScreen>();
			MenuScenes.TopBar.LotteryPressed();
			lottery.PurchaseSpins();
			MenuScenes.Screen<InfoPopupScreen>().ButtonPressed();
			// After the failed coin pack, package and spin purchases, nothing has been granted.
			Assert.False(App.User.Inventory.Contains(Airplane("Mustang")));
			Assert.Equal(500, App.User.SoftCurrency);
			Assert.Equal(tickets, App.User.LotteryTickets);

			BillingClient.AnswerPurchases(true);
			lottery.PurchaseSpins();
			// Once billing answers yes, the spins purchase adds 5 tickets.
			Assert.Equal(tickets + 5, App.User.LotteryTickets);
			Assert.Equal("IAPPURCHASESUCCEEDED", SceneKit.Get<UILabel>(App.IapProcessing, "_purchaseMessage").text);
			store.ShowCoins();
			CoinCard(store).SendMessage("Buy");
			// The coin pack adds 5000 to the 500 already held.
			Assert.Equal(5500, App.User.SoftCurrency);
			store.ShowPackages();
			Card<PackageCard>(store).Buy();
			Assert.True(App.User.Inventory.Contains(Airplane("Mustang")));
			Assert.Equal("mustang", App.User.SelectedAirplane.UniqueId);
			// The package grants the airplane, selects it and adds 3000 coins, taking the total
			// from 5500 to 8500. Its card then shows the owned label in place of prices.
			Assert.Equal(8500, App.User.SoftCurrency);
			Assert.Equal("AirplaneSelectOwned", SceneKit.Get<UILabel>(Card<PackageCard>(store), "_realPrices").text);
			RebootHome();
			Assert.True(App.User.Inventory.Contains(Airplane("Mustang")));
			Assert.Equal(8500, App.User.SoftCurrency);
			Assert.Empty(UnityHost.Exceptions);
		}
	
		// A spin as the player does it: spin, then stop, then the reel runs out.
		private static void Spin(LotteryScreen lottery)
		{
			lottery.Spin();
			UnityHost.RunFrames(20);
			lottery.Spin();
			UnityHost.RunSeconds(1f);
		}

		[Fact]
		public void J14_DailyTicketAndLottery()
		{
			Home();
			Assert.True(WaitFor(() => AppDateTime.Validated));
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			// Entering the mode select once time is validated grants two tickets and sets the next
			// reward more than 23 hours ahead; entering again grants none.
			Assert.Equal(2, App.User.LotteryTickets);
			Assert.True(App.User.LotteryRewardDate > AppDateTime.UtcNow.AddHours(23));
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			Assert.Equal(2, App.User.LotteryTickets);

			MenuScenes.TopBar.LotteryPressed();
			var lottery = MenuScenes.Screen<LotteryScreen>();
			Spin(lottery);
			// The first spin wins 500 coins on top of the starting 500 and uses a ticket. The
			// second spin wins a ticket back, so the count returns to 2.
			Assert.Equal(1000, App.User.SoftCurrency);
			Assert.Equal(1, App.User.LotteryTickets);
			Spin(lottery);
			Assert.Equal(2, App.User.LotteryTickets);
			// Spins until the tickets run out, capped at 60 so that a prize that keeps granting
			// tickets cannot loop forever.
			for (int i = 0; i < 60 && App.User.LotteryTickets > 0; i++) Spin(lottery);
			Assert.False(SceneKit.Get<GameObject>(lottery, "_spinButton").activeSelf);
			Assert.True(SceneKit.Get<GameObject>(lottery, "_getMoreSpinsButton").activeSelf);
			lottery.PurchaseSpins();
			// Buying more spins without a billing answer ends with an info popup.
			Assert.True(MenuScenes.Screen<InfoPopupScreen>().IsActive());
			int prizes = App.User.CurrentLotteryPrize, coins = App.User.SoftCurrency;

			RebootHome();
			// The prize position, the coins and the reward date all persist over a reboot.
			Assert.Equal(prizes, App.User.CurrentLotteryPrize);
			Assert.Equal(coins, App.User.SoftCurrency);
			Assert.True(App.User.LotteryRewardDate > DateTime.UtcNow.AddHours(23));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void LotteryStopsAndAwardsWhenTheRewardListRepeatsPrizes()
		{
			Home();
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			// Appends six copies of the first reward so that the list repeats a prize. The spin
			// must still stop and award it: 500 coins and a CurrentLotteryPrize of 1.
			for (int i = 0; i < 6; i++) App.User.LotteryRewardsData.Add(App.User.LotteryRewardsData[0]);
			MenuScenes.TopBar.LotteryPressed();
			var lottery = MenuScenes.Screen<LotteryScreen>();
			Spin(lottery);
			Assert.Equal(1000, App.User.SoftCurrency);
			Assert.Equal(1, App.User.CurrentLotteryPrize);
			Assert.Empty(UnityHost.Exceptions);
		}

		// Spins the discount roulette until it lands in the discount store.
		private static DiscountStoreScreen Roulette()
		{
			var roulette = MenuScenes.Screens.ShowScreen<RouletteScreen>();
			// The button is pressed twice, 30 frames apart. The helper then waits, up to the 1200
			// limit, for the store to open and the roulette to close.
			roulette.StopButton();
			UnityHost.RunFrames(30);
			roulette.StopButton();
			var store = MenuScenes.Screen<DiscountStoreScreen>();
			Assert.True(UnityHost.RunUntil(store.IsActive, 1200));
			Assert.False(roulette.IsActive());
			return store;
		}

		[Fact]
		public void J15_DiscountRouletteAndStore()
		{
			Home();
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			var popup = MenuScenes.Screen<InfoPopupScreen>();
			var list = MenuScenes.Screen<MissionSelectController>();

			DiscountStoreScreen store = Roulette();
			// Backing out of the store asks for confirmation: OK stays in the store, while Cancel
			// closes it and returns to the mission list.
			MenuScenes.TopBar.BackPressed();
			Assert.True(popup.IsActive());
			popup.ButtonPressed();
			Assert.True(store.IsActive());
			MenuScenes.TopBar.BackPressed();
			popup.CancelPressed();
			Assert.False(store.IsActive());
			Assert.True(list.IsActive());

			App.User.SoftCurrency = 5000;
			store = Roulette();
			DiscountCard card = Card<DiscountCard>(store);
			string discount = SceneKit.Get<UILabel>(card, "_discountLabel").text;
			Assert.Contains(discount, new[] { "40%", "50%" });
			Assert.Equal("Cessna", SceneKit.Get<UILabel>(card, "_aiplaneName").text);
			card.Buy();
			// The card's full price is 2000. At 40% off it costs 1200, leaving 3800 of 5000; at
			// 50% off it costs 1000, leaving 4000.
			Assert.Equal(discount == "40%" ? 3800 : 4000, App.User.SoftCurrency);
			Assert.True(App.User.Inventory.Contains(Airplane("Cessna")));
			Assert.False(store.IsActive());
			Assert.True(list.IsActive());
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J16_OneTimeOffer()
		{
			Home();
			Go(() => App.GotoModeSelect(App.User.Regions[0]));
			var offer = MenuScenes.Screen<OneTimeOfferScreen>();
			var popup = MenuScenes.Screen<InfoPopupScreen>();
			Assert.True(offer.FindOffer());
			MenuScenes.Screens.ShowScreen<OneTimeOfferScreen>();
			Assert.Equal("Glider", SceneKit.Get<UILabel>(offer, "_name").text);
			Assert.Equal("750", SceneKit.Get<UILabel>(offer, "_price").text);
			Assert.Equal("50%", SceneKit.Get<UILabel>(offer, "_percentage").text);
			Assert.Equal("1,500", SceneKit.Get<UILabel>(offer, "_originalPrice").text);
			UnityHost.RunSeconds(0.3f);
			Assert.Equal("Glider(Clone)", Find<HangarAirplane>().name);

			// The 750 price is more than the player holds here, so pressing the offer leads
			// through a popup to the coins group of the store.
			offer.ButtonPressed();
			Assert.True(popup.IsActive());
			popup.ButtonPressed();
			Assert.True(SceneKit.Get<GameObject>(MenuScenes.Screen<StoreBoxScreen>(), "_coinsGroup").activeInHierarchy);

			App.User.SoftCurrency = 800;
			MenuScenes.TopBar.BackPressed();
			Assert.True(offer.IsActive());
			UnityHost.RunSeconds(0.3f);
			// Returning to the offer shows it again without adding a second hangar model.
			Assert.Single(UnityEngine.Object.FindObjectsOfType<HangarAirplane>());
			offer.ButtonPressed();
			// 800 coins minus the 750 price leaves 50.
			Assert.Equal(50, App.User.SoftCurrency);
			Assert.True(App.User.Inventory.Contains(Airplane("Glider")));
			Assert.True(MenuScenes.Screen<MissionSelectController>().IsActive());
			RebootHome();
			Assert.True(App.User.Inventory.Contains(Airplane("Glider")));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J17_FreeCoins()
		{
			Home();
			var free = MenuScenes.Screen<FreeCoinsPopUp>();
			var popup = MenuScenes.Screen<InfoPopupScreen>();
			free.Show();
			// The cross reward button stays enabled until that reward has been played.
			Assert.True(SceneKit.Get<UIButton>(free, "_crossRewardBtn").isEnabled);

			free.PlayVideoAd();
			Assert.True(UnityHost.RunUntil(popup.IsActive, 120));
			Assert.Contains(SdkStandIns.Shows, ad => ad.Kind == AdKind.Rewarded);
			// Each rewarded video adds 500 coins, giving 1000 after the first and 1500 after the
			// second, and both come through the same ad SDK.
			Assert.Equal(1000, App.User.SoftCurrency);
			Assert.Equal("PopupFreeCoinsSuccessTitle", SceneKit.Get<UILabel>(popup, "_title").text);
			UnityHost.RunSeconds(1f);
			popup.ButtonPressed();
			Assert.True(UnityHost.RunUntil(popup.IsActive, 120));
			Assert.Equal(1500, App.User.SoftCurrency);
			Assert.Equal(new[] { SdkStandIns.AdMob, SdkStandIns.AdMob }, SdkStandIns.Shows.Where(ad => ad.Kind == AdKind.Rewarded).Select(ad => ad.Sdk));

			free.PlayWarMachines();
			Assert.Equal(new[] { CrossRewards.advertisedGame }, CrossRewards.plugin.Advertised);
			free.Show();
			// Once the cross reward has been played, the button is disabled on the next show.
			Assert.False(SceneKit.Get<UIButton>(free, "_crossRewardBtn").isEnabled);
			Assert.Empty(UnityHost.Exceptions);
			RebootHome();
			Assert.Equal(1500, App.User.SoftCurrency);
		}

		// Enters the mission list at the second region and waits for its entry popup.
		private static void EnterMissionList(float seconds = 1.1f)
		{
			Go(() => App.GotoModeSelect(App.User.Regions[1]));
			UnityHost.RunSeconds(seconds);
		}

		[Fact]
		public void J18_EntryPopups()
		{
			Home();
			App.User.Regions[0][0].Win(true, true, true);
			App.User.Regions[0][1].Win(true, true, true);

			EnterMissionList();
			var popup = MenuScenes.Screen<InfoPopupScreen>();
			Assert.True(popup.IsActive());
			Assert.Equal("PopupTitleRate", SceneKit.Get<UILabel>(popup, "_title").text);
			popup.CancelPressed();

			// The starter pack needs a longer wait, 2.7 seconds, than the other entry popups.
			EnterMissionList(2.7f);
			Assert.True(MenuScenes.Screen<StarterPackScreen>().IsActive());

			// Preset PlayerPrefs counters choose which entry popup appears next: RouletteCount at
			// 4 brings the roulette, and OneTimeOfferCount at 6 the one-time offer.
			PlayerPrefs.SetInt("RouletteCount", 4);
			EnterMissionList();
			Assert.True(MenuScenes.Screen<RouletteScreen>().IsActive());

			PlayerPrefs.SetInt("OneTimeOfferCount", 6);
			EnterMissionList();
			Assert.True(MenuScenes.Screen<OneTimeOfferScreen>().IsActive());

			EnterMissionList();
			Assert.True(App.ShowAds);
			Assert.DoesNotContain(SdkStandIns.Shows, ad => ad.Kind == AdKind.Interstitial);
			EnterMissionList();
			// With ads enabled, the first of these two entries shows no interstitial and the
			// second does.
			Assert.Contains(SdkStandIns.Shows, ad => ad.Kind == AdKind.Interstitial);
			Assert.Empty(UnityHost.Exceptions);
		}
	}
}
