using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A bundle of inventory items, each with an amount.
/// </summary>
public class ItemPackData : ItemData
{
	[Serializable]
	public class Entry
	{
		[SerializeField]
		private InventoryItemData _item;

		[SerializeField]
		private int _amount = 1;

		public InventoryItemData Item
		{
			get { return _item; }
		}

		public int Amount
		{
			get { return _amount; }
		}
	}

	[SerializeField]
	private List<Entry> _items;

	public List<Entry> Items
	{
		get { return _items; }
	}
}
