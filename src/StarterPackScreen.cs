/*
 * A screen offering a package. OnEnable fills the price label, and Buy purchases through the store
 * and, on success, saves, hides the screen and raises EventBoughtPack.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// The starter pack offer, shown while the pack's items are not all owned.
/// </summary>
public class StarterPackScreen : UIScreen
{
	[SerializeField]
	private PackageData _package;

	[SerializeField]
	private UILabel _price;

	public Action EventBoughtPack;

	public bool CanShow
	{
		// With an empty item list, All is true, so CanShow is false.
		get { return !_package.Items.All(i => App.User.Inventory.Contains(i.Item)); }
	}

	private void OnEnable()
	{
		ProductInfo info = App.Store.ProductInfo(_package.StoreItem);
		// The store gives null before its product list arrives and for soft-currency items.
		_price.text = info != null ? info.Price : Localization.Get("PopupButtonGetIt");
	}

	public void Buy()
	{
		App.Store.Buy(_package.StoreItem, result =>
		{
			if (result == Store.BuyResult.Succeeded)
			{
				App.SaveGame();
				Hide();
				if (EventBoughtPack != null)
				{
					EventBoughtPack();
				}
			}
		});
	}

	public void Close()
	{
		Hide();
	}
}
