/*
 * Fills a buy button's price display from a store item and passes presses on to whoever subscribes
 * to EventButtonPressed. Items with an IAP id show the store's localized price on the IAP
 * background. All others show a soft-currency cost, plus a discount badge when the offers list
 * holds an item with the same UniqueId.
 */
using System;
using UnityEngine;

public class BuyButton : MonoBehaviour
{
    [SerializeField]
    private UILabel _price;
    [SerializeField]
    private UILabel _priceIap;
    
    [SerializeField]
    private GameObject _iapBG;
    [SerializeField]
    private GameObject _softBG;
    [SerializeField]
    private GameObject _Offer;

    [SerializeField]
    private UILabel _percentage;
    [SerializeField]
    private UILabel _originalPrice;
    public Action EventButtonPressed;
    public void Setup(StoreItem storeItem)
    {
        // A non-null IapId alone selects the real-money layout, and the offer badge stays hidden
        // in that case.
        if (storeItem.IapId != null)
        {
            _iapBG.SetActive(true);
            _softBG.SetActive(false);
            _Offer.SetActive(false);

            ProductInfo productInfo = App.Store.ProductInfo(storeItem);
            
            if (productInfo != null)
            {
                _priceIap.text = productInfo.Price;
            }
            else
            {
                _priceIap.text = Localization.Get("PopupButtonGetIt");
            }
        }
        else
        {
            _iapBG.SetActive(false);
            _softBG.SetActive(true);
            _Offer.SetActive(false);

            // Offers are matched by the UniqueId of the wrapped item, so a different store item
            // for the same item still counts as on offer.
            if (App.Offers.OffersList.Find(x => x.Item.UniqueId == storeItem.Item.UniqueId))
            {
                AirplaneStoreItem discount = App.Offers.OffersList.Find(x => x.Item.UniqueId == storeItem.Item.UniqueId) as AirplaneStoreItem;
                _Offer.SetActive(true);
                _price.text = string.Format("{0:N0}", storeItem.SoftCurrencyCost);
                // The fractional discount is scaled and truncated to a whole percent, so 0.4
                // becomes "40%".
                _percentage.text = ((int)(discount.SoftCurrencyDiscount*100f)).ToString() + "%";
                _originalPrice.text = string.Format("{0:N0}", discount.OriginalPrice);
            }
            else
            {
                _price.text = string.Format("{0:N0}", storeItem.SoftCurrencyCost);
            }
        }
    }

    public void ButtonPress()
    {
        if (EventButtonPressed != null)
        {
            EventButtonPressed();
        }
    }
}
