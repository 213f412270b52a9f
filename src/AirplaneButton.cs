using System;
using UnityEngine;

/// <summary>
/// An airplane in the airplane select list: its name and picture, whether it is owned or its price, and whether it is
/// the recommended or the selected one.
/// </summary>
public class AirplaneButton : MonoBehaviour
{
	[SerializeField]
	private UILabel _name;

	[SerializeField]
	private UITexture _thumbnail;

	[SerializeField]
	private UILabel _price;

	[SerializeField]
	private GameObject _owned;

	[SerializeField]
	private GameObject _recommended;

	[SerializeField]
	private GameObject _selected;

	public Action<AirplaneData> EventAirplaneSelected;
	public Action EventPress;

	private AirplaneData _airplane;

	public void Setup(AirplaneData airplane, bool recommended)
	{
		_airplane = airplane;
		_name.text = airplane.Name;
		_thumbnail.mainTexture = airplane.Thumbnail2D;
		_recommended.SetActive(recommended);
		Refresh();
	}

	/// <summary>
	/// Shows whether the airplane is owned, else its price.
	/// </summary>
	public void Refresh()
	{
		bool owned = App.User.Inventory.Contains(_airplane);
		_owned.SetActive(owned);
		_price.gameObject.SetActive(!owned && _airplane.StoreItem != null);
		if (!owned && _airplane.StoreItem != null)
		{
			ProductInfo info = App.Store.ProductInfo(_airplane.StoreItem);
			_price.text = _airplane.StoreItem.IapId == null ? string.Format("{0:N0}", _airplane.StoreItem.SoftCurrencyCost)
				: info != null ? info.Price : Localization.Get("PopupButtonGetIt");
		}
	}

	public void SetSelected(AirplaneData airplane)
	{
		_selected.SetActive(airplane == _airplane);
	}

	private void OnClick()
	{
		if (EventAirplaneSelected != null)
		{
			EventAirplaneSelected(_airplane);
		}
	}

	private void OnPress(bool pressed)
	{
		if (pressed && EventPress != null)
		{
			EventPress();
		}
	}
}
