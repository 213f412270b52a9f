using UnityEngine;

/// <summary>
/// An airplane offer: SoftCurrencyCost is the discounted price, OriginalPrice the usual one.
/// </summary>
public class AirplaneStoreItem : StoreItem
{
	[SerializeField]
	private float _softCurrencyDiscount;

	[SerializeField]
	private int _originalPrice;

	public new AirplaneData Item
	{
		get { return base.Item as AirplaneData; }
	}

	/// <summary>
	/// The discount as a fraction, e.g. 0.4 for 40% off.
	/// </summary>
	public float SoftCurrencyDiscount
	{
		get { return _softCurrencyDiscount; }
	}

	public int OriginalPrice
	{
		get { return _originalPrice; }
	}
}
