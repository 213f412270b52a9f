/*
 * Grants a pack: each item the inventory can take is added, coin packs also apply their own store
 * item once, and airplanes become the selected airplane even if already owned.
 */
using UnityEngine;

public class PackageStoreItem : StoreItem
{
    #region Public Methods

    public override bool Apply(int quantity)
    {
        foreach (var item in (Item as PackageData).Items)
        {
            if (App.User.Inventory.CanAdd(item.Item))
            {
                App.User.Inventory.Add(item.Item);
                if (item.Item is InventoryCoinsPackData)
                {
                    item.Item.StoreItem.Apply(1);
                }
            }

            if (item.Item is AirplaneData)
            {
                App.User.SelectedAirplane = (AirplaneData)item.Item;
            }
        }
        return true;

    }
    #endregion
}
