using System;
using UnityEngine;

/// <summary>
/// On the mission fail screen: an airplane on offer that the player does not own yet, to buy with coins and fly at once.
/// </summary>
public class AirplaneOffer : MonoBehaviour
{
	[SerializeField]
	private UILabel _nameLabel;

	[SerializeField]
	private UILabel _priceLabel;

	public Action EventBought;

	private AirplaneStoreItem _offer;

	public void ShowOffer()
	{
		_offer = App.Offers.OffersList.Find(o => o.IapId == null && !App.User.Inventory.Contains(o.Item));
		gameObject.SetActive(_offer != null);
		if (_offer != null)
		{
			_nameLabel.text = _offer.Item.Name;
			_priceLabel.text = string.Format("{0:N0}", _offer.SoftCurrencyCost);
		}
	}

	public void BuyPressed()
	{
		App.Store.Buy(_offer, result => {
			if (result == Store.BuyResult.Succeeded)
			{
				App.User.SelectedAirplane = _offer.Item;
				App.SaveGame();
				if (EventBought != null)
				{
					EventBought();
				}
			}
		});
	}
}
