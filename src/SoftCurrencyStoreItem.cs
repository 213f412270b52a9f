using UnityEngine;

/// <summary>
/// A coin pack: each unit bought adds Amount coins.
/// </summary>
public class SoftCurrencyStoreItem : StoreItem
{
	[SerializeField]
	private int _amount;

	public int Amount
	{
		get { return _amount; }
	}

	public override bool Apply(int quantity)
	{
		App.User.SoftCurrency += _amount * quantity;
		return true;
	}
}
