/*
 * Calls the store directly, without menus. The tests cover soft-currency purchases, room checks
 * for packs, and in-app purchases that pay out only once billing answers yes, with Reboot
 * confirming the saved result.
 */
using System.Linq;
using Billing;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class StoreTests : GameTest
	{
		private static AirplaneData Airplane(string id)
		{
			return App.User.Inventory.GetItemsData<AirplaneData>().First(a => a.UniqueId == id);
		}

		/// <summary>
		/// Returns the result passed to the callback. If App.Store.Buy has not called it before
		/// returning, result.Value throws InvalidOperationException.
		/// </summary>
		private static Store.BuyResult Buy(StoreItem item)
		{
			Store.BuyResult? result = null;
			App.Store.Buy(item, r => result = r);
			return result.Value;
		}

		[Fact]
		public void SoftCurrencyPurchaseTakesThePriceGrantsTheItemAndSaves()
		{
			Boot();
			App.User.SoftCurrency = 2500;

			Assert.Equal(Store.BuyResult.Succeeded, Buy(Airplane("cessna").StoreItem));

			// The 2000 price leaves 500 of the 2500.
			Assert.Equal(500, App.User.SoftCurrency);
			Reboot();
			Assert.True(App.User.Inventory.Contains(Airplane("cessna")));
			Assert.Equal(500, App.User.SoftCurrency);
		}

		[Fact]
		public void SoftCurrencyPurchaseFailsWithoutCoinsOrRoom()
		{
			Boot();

			Assert.Equal(Store.BuyResult.FailedNotEnoughCurrency, Buy(Airplane("cessna").StoreItem));
			Assert.False(App.User.Inventory.Contains(Airplane("cessna")));

			App.User.SoftCurrency = 5000;
			// Even with 5000 coins this item cannot be bought, and nothing is taken.
			Assert.Equal(Store.BuyResult.FailedCantBuyApply, Buy(Airplane("cub").StoreItem));
			Assert.Equal(5000, App.User.SoftCurrency);
		}

		[Fact]
		public void PackFitsOnlyAsOftenAsItsItemsHaveRoom()
		{
			Boot();
			var pack = Resources.Load<PackageData>("Data/Store/StarterPack");

			Assert.True(App.User.Inventory.CanAdd(pack, 1));
			// The starter pack fits in the inventory once, but not twice.
			Assert.False(App.User.Inventory.CanAdd(pack, 2));
		}

		[Fact]
		public void InAppPurchasesGrantNothingUnlessPaid()
		{
			Boot();
			var coins = Resources.Load<StoreItem>("Data/Store/CoinPackSmallStoreItem");

			Assert.Equal(Store.BuyResult.FailedIap, Buy(Airplane("mustang").StoreItem));
			Assert.Equal(Store.BuyResult.FailedIap, Buy(coins));
			App.Store.RestorePurchases();
			Assert.False(App.User.Inventory.Contains(Airplane("mustang")));
			// Failed purchases and a restore grant nothing: the airplane stays unowned and the
			// coins stay at 500.
			Assert.Equal(500, App.User.SoftCurrency);
			Assert.False(Iap.IsPayingUser);

			BillingClient.AnswerPurchases(true);
			Assert.Equal(Store.BuyResult.Succeeded, Buy(Airplane("mustang").StoreItem));
			Assert.Equal(Store.BuyResult.Succeeded, Buy(coins));

			Assert.True(App.User.Inventory.Contains(Airplane("mustang")));
			// The coin pack adds 5000 to 500, and a paid purchase marks the player as paying.
			Assert.Equal(5500, App.User.SoftCurrency);
			Assert.True(Iap.IsPayingUser);
		}
	}
}
