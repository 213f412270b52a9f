/*
 * Shows one coin pack from serialized pack data and buys it through the store. On success it
 * raises EventBoughtItem and logs the currency gain. The pack's StoreItem must be a
 * SoftCurrencyStoreItem, because both the label and the analytics call cast it to read Amount.
 */
using System;
using UnityEngine;

class CoinPackCard : MonoBehaviour
{
    [SerializeField]
    private CoinsPackData _coinPacks;
    [SerializeField]
    private UILabel _realPrices;
    [SerializeField]
    private UILabel _gameCoins;
    [SerializeField]
    private UITexture _textures;
    [SerializeField]
    private UILabel _packName;
    public Action EventBoughtItem;

    /// <summary>
    /// Labels are refilled on every enable, so a product price that is missing now is looked up
    /// again the next time the card is enabled.
    /// </summary>
    private void OnEnable()
    {
        _gameCoins.text = string.Format("{0:N0}", ((SoftCurrencyStoreItem)_coinPacks.StoreItem).Amount);
        _textures.mainTexture = _coinPacks.Thumbnail2D;
        _packName.text = _coinPacks.Name;


        ProductInfo productInfo = App.Store.ProductInfo(_coinPacks.StoreItem);
        if (productInfo != null)
        {
            _realPrices.text = "" + productInfo.Price;
        }
        else
        {
            _realPrices.text = Localization.Get("PopupButtonGetIt");
        }
    }

    public void Buy()
    {
        App.Store.Buy(_coinPacks.StoreItem, delegate(Store.BuyResult result)
            {
                // Unity's overloaded == is true once this component is destroyed, so a store
                // callback that arrives after the card is gone does nothing.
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
                    AnalyticsWrapper.CurrencyVariation("IAP", _coinPacks.StoreItem,
                        ((SoftCurrencyStoreItem) _coinPacks.StoreItem).Amount);
                }
            }
        );
    }

}
