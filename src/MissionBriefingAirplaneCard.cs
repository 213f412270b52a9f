/*
 * Fills one airplane card on the mission briefing and reports presses. Setup picks one of three
 * button states: fly when the user owns at least one, an IAP button when the store item has an IAP
 * id, otherwise a soft-currency button with its cost. Unowned airplanes also show a discount badge
 * when a current offer matches by UniqueId. OnButtonPress passes the airplane from the last Setup
 * to EventAirplaneSelected.
 */
using UnityEngine;
using System;

public class MissionBriefingAirplaneCard : MonoBehaviour 
{
    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private GameObject _recomendedGroup;

    [SerializeField]
    private GameObject _flyButton;

    [SerializeField]
    private GameObject _buySoftButton;

    [SerializeField]
    private GameObject _buyIapButton;

    [SerializeField]
    private UILabel _priceSoftLabel;

    [SerializeField]
    private UILabel _priceIapLabel;

    [SerializeField]
    private GameObject _offer;

    [SerializeField]
    private UILabel _offerPercentage;
    
    public Action<AirplaneData> EventAirplaneSelected;

    private AirplaneData _airplane;

    public void Setup(AirplaneData airplane, AirplaneData recomendedAirplane)
    {
        _airplane = airplane;

        // A null recommendedAirplane never matches, so no card shows the recommended group.
        bool isRecomended = airplane == recomendedAirplane;

        _titleLabel.text = airplane.Name;
        _recomendedGroup.SetActive(isRecomended);
        _texture.mainTexture = airplane.Thumbnail2D;

        if (App.User.Inventory[airplane].Amount > 0)
        {
            _offer.SetActive(false);
            _flyButton.SetActive(true);
            _buySoftButton.SetActive(false);
            _buyIapButton.SetActive(false);
        }
        else
        {
            if (airplane.StoreItem.IapId != null)
            {
                _flyButton.SetActive(false);
                _buySoftButton.SetActive(false);
                _buyIapButton.SetActive(true);

                ProductInfo info = App.Store.ProductInfo(airplane.StoreItem, 1);

                // Falls back to the localized label when no product info is returned.
                _priceIapLabel.text = info != null ? info.Price : Localization.Get("PopupButtonGetIt");
            }
            else
            {
                _flyButton.SetActive(false);
                _buySoftButton.SetActive(true);
                _buyIapButton.SetActive(false);

                _priceSoftLabel.text = airplane.StoreItem.SoftCurrencyCost.ToString();
            }

            AirplaneStoreItem offer = App.Offers.OffersList.Find(x => x.Item.UniqueId == _airplane.UniqueId);
                                                                 
            if (offer)
            {
                _offer.SetActive(true);
                // The discount fraction is scaled and truncated: 0.25 shows "25%", and 0.337 shows
                // "33%".
                _offerPercentage.text = ((int)(offer.SoftCurrencyDiscount * 100)) + "%";
            }
            else
            {
                _offer.SetActive(false);
            }
        }
    }
            
    public void OnButtonPress()
    {
        if (EventAirplaneSelected != null)
        {
            EventAirplaneSelected(_airplane);
        }
    }
}
