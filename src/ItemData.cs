using UnityEngine;

/// <summary>
/// Anything the player can own or buy: its id, display name, thumbnail and the store item that sells it.
/// </summary>
public class ItemData : ScriptableObject
{
	[SerializeField]
	private string _uniqueId;

	[SerializeField]
	private string _name;

	[SerializeField]
	private Texture _thumbnail2D;

	[SerializeField]
	private StoreItem _storeItem;

	public string UniqueId
	{
		get { return _uniqueId; }
	}

	public string Name
	{
		get { return _name; }
	}

	public Texture Thumbnail2D
	{
		get { return _thumbnail2D; }
	}

	public StoreItem StoreItem
	{
		get { return _storeItem; }
	}
}
