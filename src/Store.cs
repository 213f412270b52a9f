using System;
using System.Collections.Generic;
using System.Linq;
using Billing;

/// <summary>
/// Sells store items: for soft currency off the player's balance, or as in-app products through the platform's billing.
/// </summary>
public class Store
{
	public enum BuyResult
	{
		Succeeded,
		FailedNotEnoughCurrency,
		FailedCantBuyApply,
		FailedIap
	}

	private readonly List<StoreItem> _items;
	private readonly Dictionary<string, ProductInfo> _products = new Dictionary<string, ProductInfo>();

	public event Action ProductListReceived;

	public Store(List<StoreItem> items)
	{
		_items = items;
		BillingClient.Connect(_items.Where(i => i.IapId != null).Select(i => i.IapId).Distinct(), OnProducts);
	}

	private void OnProducts(List<Product> products)
	{
		foreach (Product product in products)
		{
			_products[product.Id] = new ProductInfo(product.Price);
		}
		Iap.Initialized = true;
		if (ProductListReceived != null)
		{
			ProductListReceived();
		}
	}

	/// <summary>
	/// The platform's info for an in-app item; null for soft-currency items and unknown products.
	/// </summary>
	public ProductInfo ProductInfo(StoreItem item)
	{
		return ProductInfo(item, 1);
	}

	public ProductInfo ProductInfo(StoreItem item, int quantity)
	{
		ProductInfo info;
		return item != null && item.IapId != null && _products.TryGetValue(item.IapId, out info) ? info : null;
	}

	public void Buy(StoreItem item, Action<BuyResult> callback)
	{
		if (item.IapId == null)
		{
			BuyResult result = BuyResult.Succeeded;
			if (App.User.SoftCurrency < item.SoftCurrencyCost)
			{
				result = BuyResult.FailedNotEnoughCurrency;
			}
			else if (!item.Apply(1))
			{
				result = BuyResult.FailedCantBuyApply;
			}
			else
			{
				App.User.SoftCurrency -= item.SoftCurrencyCost;
				App.SaveGame();
			}
			callback(result);
			return;
		}

		// The overlay shows processing while billing answers, then its answer until the player closes it.
		IapProcessing processing = App.IapProcessing;
		processing.ShowProcessing();
		BillingClient.Purchase(item.IapId, paid =>
		{
			BuyResult result = !paid ? BuyResult.FailedIap : item.Apply(1) ? BuyResult.Succeeded : BuyResult.FailedCantBuyApply;
			if (paid)
			{
				Iap.IsPayingUser = true;
				App.SaveGame();
			}
			processing.ShowIapMessage(Localization.Get(result == BuyResult.Succeeded ? "IapPurchaseSucceeded" : "IapPurchaseFailed"));
			callback(result);
		});
	}

	/// <summary>
	/// Gives back the in-app items the platform says were bought and are not owned.
	/// </summary>
	public void RestorePurchases()
	{
		BillingClient.RestorePurchases(ids =>
		{
			foreach (StoreItem item in _items.Where(i => ids.Contains(i.IapId)))
			{
				InventoryItemData data = item.Item as InventoryItemData;
				if (data == null || !App.User.Inventory.Contains(data))
				{
					item.Apply(1);
				}
			}
			App.SaveGame();
		});
	}
}
