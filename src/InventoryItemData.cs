using UnityEngine;

/// <summary>
/// An item the inventory keeps a count of, up to MaxQuantity.
/// </summary>
public class InventoryItemData : ItemData
{
	[SerializeField]
	private int _maxQuantity = 1;

	[SerializeField]
	private bool _notify;

	public virtual int MaxQuantity
	{
		get { return _maxQuantity; }
	}

	/// <summary>
	/// Whether getting the item is flagged to the player.
	/// </summary>
	public bool Notify
	{
		get { return _notify; }
	}
}
