using UnityEngine;

/// <summary>
/// How an item is sold: for soft currency (no IapId) or as an in-app product. Apply grants what was bought.
/// </summary>
public class StoreItem : ScriptableObject
{
	[SerializeField]
	private ItemData _item;

	[SerializeField]
	private string _iapId;

	[SerializeField]
	private int _softCurrencyCost;

	public ItemData Item
	{
		get { return _item; }
	}

	/// <summary>
	/// The in-app product id; null for items sold for soft currency.
	/// </summary>
	public string IapId
	{
		get { return string.IsNullOrEmpty(_iapId) ? null : _iapId; }
	}

	public int SoftCurrencyCost
	{
		get { return _softCurrencyCost; }
	}

	/// <summary>
	/// Puts the item in the inventory quantity times; false when it does not fit.
	/// </summary>
	public virtual bool Apply(int quantity)
	{
		if (_item == null || !App.User.Inventory.CanAdd(_item, quantity))
		{
			return false;
		}
		App.User.Inventory.Add(_item, quantity);
		return true;
	}
}
