/*
 * Builds the three menu scenes in code for the tests. Build picks a builder by scene name. Each
 * builder first calls UI, which adds the shared tip manager, a UI root holding the top bar and a
 * ScreenController, and the popups and store box every menu has. The builder then adds its own
 * screens under that controller and fills their private fields through SceneKit.Set with assets
 * loaded from Resources. The static Screens field carries the controller to the tests, which reach
 * screens through Screen<T> and the bar through TopBar.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Game.Tests
{
	// The menu scenes ("Home", "ModeSelect", "AirplaneSelect"), built through the scene hook as the scenes hold them: a UI
	// root with the top bar and the screens under one ScreenController, the scene's controller and its tips.
	internal static class MenuScenes
	{
		/// <summary>
		/// Every UI call reassigns this field, so it points at the controller of the most recently
		/// built menu scene. It is null until a menu scene has been built.
		/// </summary>
		public static ScreenController Screens;

		/// <summary>
		/// Any other name builds nothing, so mission scenes and the "None" scene that the tests
		/// leave to come up empty.
		/// </summary>
		public static void Build(string scene)
		{
			if (scene == "Home") Home();
			else if (scene == "ModeSelect") ModeSelect();
			else if (scene == "AirplaneSelect") AirplaneSelect();
		}

		public static T Screen<T>() where T : UIScreen { return Screens.GetScreen<T>(); }
		/// <summary>
		/// Looked up on each read, so after a scene change it returns the new scene's bar.
		/// </summary>
		public static TopBarController TopBar { get { return Object.FindObjectOfType<TopBarController>(); } }

		private static T Load<T>(string path) where T : Object { return Resources.Load<T>(path); }

		/// <summary>
		/// Resolves the type by name in the assembly that holds App, then invokes the generic
		/// SceneKit.Add for it by reflection, passing the parent and the type name. GetType returns
		/// null for an unknown name, and MakeGenericMethod then throws.
		/// </summary>
		private static Component Add(string type, Component parent)
		{
			Type t = typeof(App).Assembly.GetType(type);
			return (Component)typeof(SceneKit).GetMethod("Add").MakeGenericMethod(t).Invoke(null, new object[] { parent, type });
		}

		/// <summary>
		/// Parents the screen under the current Screens controller. Screens start inactive unless
		/// active is true, and each builder passes true only for the screen its scene opens on.
		/// </summary>
		private static T AddScreen<T>(bool active = false) where T : UIScreen
		{
			T screen = SceneKit.Add<T>(Screens);
			screen.gameObject.SetActive(active);
			return screen;
		}

		private static GameObject Button(Component owner, string field)
		{
			GameObject go = SceneKit.Get<GameObject>(owner, field);
			go.AddComponent<UIButton>();
			return go;
		}

		// A list item template: inactive, its width on a 2D box collider as the lists read it.
		private static GameObject Template(Component item, float width)
		{
			// The height is fixed at 100. The width is 600 for region items and 200 for airplane
			// buttons.
			item.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(width, 100f);
			item.gameObject.SetActive(false);
			return item.gameObject;
		}

		/// <summary>
		/// Adds the tip as a root object named by its id and hides its tip object so it starts off.
		/// Only the home tip TapToPlayAndroid is once-only, and J19_Tips shows it staying hidden
		/// after a restart while StartRegion returns.
		/// </summary>
		private static void Tip(string nameId, bool once = false)
		{
			var tip = SceneKit.Add<ObjectEnablerTip>(null, nameId);
			SceneKit.Set(tip, "_nameId", nameId);
			SceneKit.Set(tip, "_once", once);
			tip.TipObject.SetActive(false);
		}

		// What every menu scene has: the tip manager (kept from the first scene on), the top bar, the info popup and the store box.
		private static void UI()
		{
			if (Object.FindObjectOfType<TipSystemManager>() == null) SceneKit.Add<TipSystemManager>(null);
			var root = SceneKit.Add<UIRoot>(null);
			SceneKit.Add<TopBarController>(root);
			// Every later AddScreen call, including the scene-specific ones made after UI returns,
			// parents under this controller.
			Screens = SceneKit.Add<ScreenController>(root);
			AddScreen<InfoPopupScreen>();
			AddScreen<FreeCoinsPopUp>();
			var store = AddScreen<StoreBoxScreen>();
			// Adds two coin pack cards, small then large, reached by type name through Add. J12
			// expects their price labels in this order.
			foreach (string pack in new[] { "CoinPackSmall", "CoinPackLarge" })
				SceneKit.Set(Add("CoinPackCard", SceneKit.Get<GameObject>(store, "_coinsGroup").transform), "_coinPacks", Load<CoinsPackData>("Data/Store/" + pack));
			// The package card holds the same starter pack asset that ModeSelect gives
			// StarterPackScreen.
			SceneKit.Set(SceneKit.Add<PackageCard>(SceneKit.Get<GameObject>(store, "_packagesGroup").transform), "_packagePack", Load<PackageData>("Data/Store/StarterPack"));
		}

		private static void Home()
		{
			UI();
			SceneKit.Add<NewsAlert>(AddScreen<HangarScreen>(true));
			var options = AddScreen<OptionsScreen>();
			Button(options, "_googlePlayButton");
			// NGUI event delegates call AudioPressed and MusicPressed by name, which is how a
			// click in J5_Options reaches the options screen.
			SceneKit.Get<UIToggle>(options, "_audioToggle").onChange.Add(new EventDelegate(options, "AudioPressed"));
			SceneKit.Get<UIToggle>(options, "_musicToggle").onChange.Add(new EventDelegate(options, "MusicPressed"));
			AddScreen<NewsScreen>();
			var home = SceneKit.Add<HomeUIController>(null);
			// Moves the hangar camera's target to the scene root, so it no longer follows its
			// parent's transform.
			SceneKit.Get<Transform>(SceneKit.Get<HangarCamera>(home, "_hangarCamera"), "_cameraTarget").SetParent(null);
			// The Cub is the start plane; J4 expects "cub" to be selected when the first mission
			// loads.
			SceneKit.Set(home, "_startPlane", Load<AirplaneData>("Data/Airplanes/Cub"));
			Tip("TapToPlayAndroid", true);
		}

		private static void ModeSelect()
		{
			UI();
			var mode = AddScreen<ModeSelectController>(true);
			// R0FF is the level that J7 and J8 expect to be selected once free flight leads to
			// airplane select.
			SceneKit.Set(mode, "_freeflightMission", Load<MissionData>("Data/Missions/R0FF"));
			var missions = AddScreen<MissionSelectController>();
			// Five buttons per region item give missions 1 to 5, so buttons[4] is "Mission 1-5" in
			// J9.
			var item = SceneKit.Add<MissionButtonsListItem>(missions, "RegionItem");
			var buttons = new MissionButton[5];
			for (int i = 0; i < buttons.Length; i++) buttons[i] = SceneKit.Add<MissionButton>(item);
			SceneKit.Set(item, "_buttons", buttons);
			SceneKit.Get<GameObject>(item, "_unlockFeedback").SetActive(false);
			SceneKit.Set(missions, "_listItem", Template(item, 600f));
			SceneKit.Set(missions, "_ComingSoonlistItem", null);
			// Next and Previous move this UICenterOnChild, and the tests read its centeredObject.
			SceneKit.Get<UIScrollView>(missions, "_listAnchor").gameObject.AddComponent<UICenterOnChild>();
			AddScreen<MissionBriefingController>();
			Lottery(AddScreen<LotteryScreen>());
			SceneKit.Set(AddScreen<StarterPackScreen>(), "_package", Load<PackageData>("Data/Store/StarterPack"));
			// Built before the roulette so that it can be handed to it.
			DiscountStoreScreen discounts = Discounts(AddScreen<DiscountStoreScreen>());
			var roulette = AddScreen<RouletteScreen>();
			SceneKit.Set(roulette, "_rouletteDiscountStore", discounts);
			var marks = new UITexture[4];
			for (int i = 0; i < marks.Length; i++) marks[i] = SceneKit.Add<UITexture>(roulette);
			SceneKit.Set(roulette, "_roulettet", marks);
			var offer = AddScreen<OneTimeOfferScreen>();
			SceneKit.Set(offer, "_possibleOffers", Offers());
			foreach (string tip in new[] { "StartRegion", "StartMission", "FirstSpecialMission", "LandMission" }) Tip(tip);
		}

		/// <summary>
		/// Each cell template gets a UIWidget, is switched off and is stored as a GameObject in the
		/// field of the same name. This leaves inactive prototypes for the base cell and the result
		/// cell.
		/// </summary>
		private static void Lottery(LotteryScreen lottery)
		{
			lottery.gameObject.AddComponent<AudioSource>();
			foreach (string cell in new[] { "_baseCell", "_baseResultCell" }) {
				var template = SceneKit.Add<LotteryCell>(lottery, cell);
				template.gameObject.AddComponent<UIWidget>();
				template.gameObject.SetActive(false);
				SceneKit.Set(lottery, cell, template.gameObject);
			}
			Button(lottery, "_spinButton");
			SceneKit.Get<GameObject>(lottery, "_rewardLabel").AddComponent<UILabel>();
			SceneKit.Set(lottery, "_lotteryStoreItem", Load<LotteryTicketsStoreItem>("Data/Store/LotteryTicketsStoreItem"));
			SceneKit.Set(lottery, "_spinSpeed", 0.5f);
		}

		// The discount store's twelve offers (two remote tiers of three planes, 40% and 50% off): the Cessna, the Glider and
		// the Mustang, at 2,000, 1,500 and 4,000 coins before the discount.
		private static DiscountStoreScreen Discounts(DiscountStoreScreen store)
		{
			var cards = new DiscountCard[3];
			for (int i = 0; i < cards.Length; i++) cards[i] = SceneKit.Add<DiscountCard>(store);
			SceneKit.Set(store, "Items", cards);
			var planes = new AirplaneStoreItem[12];
			string[] names = { "Cessna", "Glider", "Mustang" };
			int[] prices = { 2000, 1500, 4000 };
			// Index i takes the plane names[i / 2 % 3], at 40% off for even i and 50% for odd i.
			// So i 0 and 1 are the Cessna at 1,200 and 1,000, i 2 and 3 the Glider at 900 and 750,
			// and i 4 and 5 the Mustang at 2,400 and 2,000. Indexes 6 to 11 repeat these six, each
			// cost being RoundToInt(price × (1 − discount)).
			for (int i = 0; i < planes.Length; i++) {
				float discount = i % 2 == 0 ? 0.4f : 0.5f;
				var item = ScriptableObject.CreateInstance<AirplaneStoreItem>();
				SceneKit.Set(item, "_item", Load<AirplaneData>("Data/Airplanes/" + names[i / 2 % 3]));
				SceneKit.Set(item, "_softCurrencyCost", Mathf.RoundToInt(prices[i / 2 % 3] * (1f - discount)));
				SceneKit.Set(item, "_softCurrencyDiscount", discount);
				SceneKit.Set(item, "_originalPrice", prices[i / 2 % 3]);
				planes[i] = item;
			}
			SceneKit.Set(store, "_planes", planes);
			SceneKit.Set(store, "_planeTextures", new Texture[6]);
			return store;
		}

		// The one-time offer's planes: the ones sold for coins.
		private static List<OneTimeOfferScreen.Offer> Offers()
		{
			var offers = new List<OneTimeOfferScreen.Offer>();
			foreach (string airplane in new[] { "Cessna", "Glider" }) {
				var offer = new OneTimeOfferScreen.Offer();
				// Loads each offer's store item from "Data/Store/" + name + "StoreItem".
				SceneKit.Set(offer, "_storeItem", Load<StoreItem>("Data/Store/" + airplane + "StoreItem"));
				SceneKit.Set(offer, "_modelScale", 1f);
				offers.Add(offer);
			}
			return offers;
		}

		private static void AirplaneSelect()
		{
			UI();
			var select = AddScreen<AirplaneSelectUIController>(true);
			// J10 reads this label as "Unlocks on Coast".
			SceneKit.Add<UILabel>(SceneKit.Get<GameObject>(select, "_specificMissionsButton").transform, "Label");
			SceneKit.Set(select, "_listItem", Template(SceneKit.Add<AirplaneButton>(select, "AirplaneItem"), 200f));
			var coins = AddScreen<CoinsPopUp>();
			// CreateInstance gives an array whose element type is the card type found by name, so
			// coinItems receives a one-card array of that type.
			Array cards = Array.CreateInstance(typeof(App).Assembly.GetType("CoinPackCard"), 1);
			cards.SetValue(Add("CoinPackCard", coins), 0);
			SceneKit.Set(cards.GetValue(0), "_coinPacks", Load<CoinsPackData>("Data/Store/CoinPackSmall"));
			SceneKit.Set(coins, "coinItems", cards);
		}
	}
}
