/*
 * Shows one purchasable pack: its first two item names, thumbnail and name, plus the store price,
 * a fallback label or an owned label. Buy checks the user's inventory first. A fully owned pack
 * only gets an info popup, a partly owned pack asks for confirmation through the shared
 * InfoPopupScreen, and any other pack goes straight to RealBuy. RealBuy's store callback raises
 * EventBoughtItem and relabels the card once every item is owned.
 */
using System;
using UnityEngine;

public class PackageCard : MonoBehaviour
{
    // Field references to the UI
    [SerializeField]
    PackageData _packagePack;

    [SerializeField]
    UILabel _realPrices;
    [SerializeField]
    UILabel _aiplane1;
    [SerializeField]
    UILabel _aiplane2;
    [SerializeField]
    UITexture _textures;
    [SerializeField]
    UILabel _packName;


    public Action EventBoughtItem;

    bool _owned = false;

    #region Public Methods

    void OnEnable()
    {
        // Assumes the pack has at least one item; a one-item pack blanks the second label.
        _aiplane1.text = _packagePack.Items[0].Item.Name;

        if (_packagePack.Items.Count > 1)
        {
            _aiplane2.text = _packagePack.Items[1].Item.Name;
        }
        else
        {
            _aiplane2.text = String.Empty;
        }       

        _textures.mainTexture = _packagePack.Thumbnail2D;

        _packName.text = _packagePack.Name;

        var info = App.Store.ProductInfo(_packagePack.StoreItem);
        if (info != null)
        {
            _realPrices.text = String.Empty + info.Price;
        }
        else
        {
            _realPrices.text = Localization.Get("PopupButtonGetIt"); 
        }


        // Checked after pricing so the owned label replaces any price.
        _owned = CheckIfOwned();
        if (_owned)
        {
            _realPrices.text = Localization.Get("AirplaneSelectOwned");
        }
               
    }

    /// <summary>
    /// True only when every item is in the inventory; with items A and B and only A owned, count is
    /// 1 of 2 and the result is false.
    /// </summary>
    public bool CheckIfOwned()
    {
        var count = 0;
        foreach (var item in _packagePack.Items)
        {
            if (App.User.Inventory.Contains(item.Item))
            {
                count ++;
            }
        }

        return count == _packagePack.Items.Count;
    }

    public void Buy()
    {
        if (_owned)
        {
            var popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();         
            popup.Show();
            popup.Setup(Localization.Get("PopupTitleOwned"), Localization.Get("PopupAllPackItensOwned"), InfoPopupScreen.PopupButtonOK);
            return;
        }

        var itemDuplicated = false;
        var itemName = String.Empty;
        foreach (var item in _packagePack.Items)
        {
            // Stops at the first owned item, whose name goes into the conflict message.
            if (App.User.Inventory.Contains(item.Item))
            {
                itemDuplicated = true;

                itemName = item.Item.Name;
                break;
            }
        }

        if (itemDuplicated)
        {
            var popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
            popup.Show();
            popup.Setup(Localization.Get("PopupTitleConflict"), string.Format(Localization.Get("PopupOneItemPackOwned"), itemName),
                InfoPopupScreen.PopupButtonCancel, InfoPopupScreen.PopupButtonBuy);
            // Both handlers are removed in Unregister, which RealBuy also calls, so the shared
            // popup stops calling this card once the player has chosen.
            popup.EventButtonPressed += RealBuy;
            popup.EventCancelPressed += Unregister;

        }
        else
        {
            RealBuy();
        }
    }

    private void RealBuy()
    {
        // Soft currency before the purchase; a rise from 100 to 600 reports 500 to analytics.
        int before = App.User.SoftCurrency;
        Unregister();
        App.Store.Buy(_packagePack.StoreItem, result =>
        {
            // Unity's overloaded equality makes a destroyed card compare equal to null, so a late
            // store callback does nothing once the card is gone.
            if (this == null)
            {
                return;
            }
            if (result == Store.BuyResult.Succeeded)
            {
                if (EventBoughtItem != null)
                {
                    EventBoughtItem();
                }


                var count = 0;
                foreach (var item in _packagePack.Items)
                {
                    if (App.User.Inventory.Contains(item.Item))
                    {
                        count ++;
                    }
                }

                if (count == _packagePack.Items.Count)
                {
                    _owned = true;
                }


                if (_owned)
                {
                    _realPrices.text = Localization.Get("AirplaneSelectOwned");
                }

                if (App.User.SoftCurrency > before)
                {
                    AnalyticsWrapper.CurrencyVariation("IAP", _packagePack.StoreItem, App.User.SoftCurrency - before);
                }
            }
        });
    }

    private void Unregister()
    {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        popup.EventButtonPressed -= RealBuy;
        popup.EventCancelPressed -= Unregister;
    }

    #endregion
}
