/*
 * Card for one discounted airplane. SetAirplane fills the name, percent, image and prices. Buy
 * either buys through the store or, once the airplane is owned, shows an info popup instead.
 * Ownership is cached in _owned, which is set from the user's inventory when the card is filled
 * and again after a successful purchase.
 */
using System;
using UnityEngine;

public class DiscountCard : MonoBehaviour
{

    [SerializeField]
    private AirplaneStoreItem _airplane;
    [SerializeField]
    private UILabel _realPrice;
    [SerializeField]
    private UILabel _oldPrice;
    [SerializeField]
    private UILabel _aiplaneName;
    [SerializeField]
    private UILabel _discountLabel;
    [SerializeField]
    private UITexture _textures;

    public Action EventBoughtItem;

    bool _owned = false;

    private float _discount = 0.1f;

    public float Discount
    {
        get { return _discount; }
        set { _discount = value; }
    }

    public void SetAirplane(AirplaneStoreItem item, float discount, Texture texture)
    {
        gameObject.SetActive(true);
        Discount = discount;
        _airplane = item;
        _textures.mainTexture = texture;
        _aiplaneName.text = _airplane.Item.Name;
        // The float product is turned into text directly, so a discount of 0.4 shows as "40%".
        _discountLabel.text = "" + _discount * 100 + "%";

        if (App.User.Inventory.Contains(_airplane.Item))
        {
            _owned = true;
        }

        if (_owned)
        {
            _realPrice.text = Localization.Get("AirplaneSelectOwned");
            _oldPrice.text = "";
        }
        else
        {
            // The discounted price comes from this card's store item and the crossed-out price
            // from the airplane's own store item. The [s] tags strike through the old price in the
            // label.
            ProductInfo productInfo = App.Store.ProductInfo(_airplane);
            if (productInfo != null)
            {
                _realPrice.text = "" + productInfo.Price;

                ProductInfo oldProductInfo = App.Store.ProductInfo(_airplane.Item.StoreItem);
                if (oldProductInfo != null)
                {
                    _oldPrice.text = "[s]" + oldProductInfo.Price + "[/s]";
                }
                else
                {
                    _oldPrice.text = "";
                }
            }
            else
            {
                // Without product info for the discounted item neither price is known, so the old
                // price is blanked and a fallback label is shown.
                _oldPrice.text = "";
                _realPrice.text = Localization.Get("PopupButtonGetIt");
            }
        }
    }

    public void Buy()
    {
        if (_owned)
        {
            InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
            popup.Show();
            popup.Setup(Localization.Get("PopupTitleOwned"), Localization.Get("PopupAllPackItensOwned"),
                InfoPopupScreen.PopupButtonOK);
        }
        else
        {
            RealBuy();
        }
    }

    void RealBuy()
    {
        // Removes RealBuy and Unregister from the shared info popup's events before buying.
        // Removing a handler that was never added does nothing.
        Unregister();


        App.Store.Buy(_airplane, delegate(Store.BuyResult result)
        {
            // A destroyed card compares equal to null in Unity, so the callback stops here.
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
                if (App.User.Inventory.Contains(_airplane.Item))
                {
                    _owned = true;
                }
                if (_owned)
                {
                    _realPrice.text = Localization.Get("AirplaneSelectOwned");
                }
            }
        });
    }


    void Unregister()
    {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();

        popup.EventButtonPressed -= RealBuy;
        popup.EventCancelPressed -= Unregister;
    }
}
