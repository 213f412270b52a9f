using UnityEngine;

/// <summary>
/// A lottery prize: coins, tickets or an item.
/// </summary>
public class LotteryRewardData : ScriptableObject
{
	[SerializeField]
	private string _name;

	[SerializeField]
	private Texture _icon;

	[SerializeField]
	private int _coins;

	[SerializeField]
	private int _tickets;

	[SerializeField]
	private InventoryItemData _item;

	public string Name { get { return _name; } }
	public Texture Icon { get { return _icon; } }

	/// <summary>
	/// Gives the prize to the player.
	/// </summary>
	public void Award()
	{
		App.User.SoftCurrency += _coins;
		App.User.LotteryTickets += _tickets;
		if (_item != null)
		{
			App.User.Inventory.Add(_item);
		}
	}
}
