/*
 * Inventory entry for coin packs that reports a maximum quantity of one.
 */
using UnityEngine;

public class InventoryCoinsPackData : InventoryItemData
{
	public override int MaxQuantity{
		get{ return 1;}
	}
}
