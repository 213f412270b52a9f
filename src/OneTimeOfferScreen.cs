/*
 * Offers one airplane at a discount, chosen so the discounted price sits just above the player's
 * coins. FindOffer tries 80% and then 50% off and must succeed before Show, which fills the labels
 * and spawns the hangar model under _spawnPoint. Buying without enough coins, or pressing back,
 * raises an InfoPopupScreen whose handlers are added here and removed by whichever handler fires.
 * Exit always returns to MissionSelectController.
 */
using System;
using UnityEngine;

using System.Collections.Generic;

public class OneTimeOfferScreen : UIScreen
{
    /// <summary>
    /// A candidate plane store item, with the scale applied to the spawn point while it is
    /// displayed.
    /// </summary>
    [Serializable]
    public class Offer
    {
        [SerializeField]
        private StoreItem _storeItem;
        public StoreItem StoreItem
        {
            get
            {
                return _storeItem;
            }
        }

        [SerializeField]
        private float _modelScale;
        public float ModelScale
        {
            get
            {
                return _modelScale;
            }
        }
    }

    [SerializeField]
    private Transform _spawnPoint;

    /// <summary>
    /// This is the largest gap, in coins, allowed between a discounted price and the player's
    /// balance for an offer to qualify.
    /// </summary>
    [SerializeField]
    private int _maxDiff = 45000;

    [SerializeField]
    private List<Offer> _possibleOffers;

    [SerializeField]
    private UILabel _name;

    [SerializeField]
    private UILabel _price;

    [SerializeField]
    private UILabel _percentage;

    [SerializeField]
    private UILabel _originalPrice;

    private void Awake()
    {
        _screenController = FindObjectOfType<ScreenController>();
        _topBarController = FindObjectOfType<TopBarController>();
    }
    
    private void OnEnable()
    {
        _topBarController.RegisterBack(BackPressed);
        _topBarController.EventMoreCoinsPressed += MoreCoinsPressed;

        // The panel tween restarts from its beginning every time the screen opens.
        UITweener panel = _spawnPoint.GetComponent<UITweener>();
        if (panel != null)
        {
            panel.ResetToBeginning();
            panel.PlayForward();
        }
    }

    private void OnDisable()
    {
        _topBarController.UnregisterBack(BackPressed);
        _topBarController.EventMoreCoinsPressed -= MoreCoinsPressed;
    }

    /// <summary>
    /// Tries 0.8 and then 0.5, leaving the discount that was tried last in _discount for Show and
    /// ButtonPressed. Returns false when the pick has no item or its plane isn't ready yet; in that
    /// case a load is requested so that a later call can succeed.
    /// </summary>
    public bool FindOffer()
    {
        _discount = 0.8f;
        _selected = FindOffer(_discount);
        if (_selected == null)
        {
            _discount = 0.5f;
            _selected = FindOffer(_discount);
        }

        if (_selected != null)
        {
            if (_selected.StoreItem == null || _selected.StoreItem.Item == null)
            {
                return false;
            }
            var plane = _selected.StoreItem.Item as AirplaneData;
            if (!plane.IsReady)
            {
                plane.Request();
                return false;
            }
        }

        return _selected != null;
    }

    /// <summary>
    /// Depends on the most recent FindOffer. With nothing selected, a plane still not ready, or no
    /// model created, it leaves through Exit.
    /// </summary>
    public override void Show()
    {
        if (_selected != null)
        {
            var plane = _selected.StoreItem.Item as AirplaneData;
            if (!plane.IsReady)
            {
                plane.Request();
                Exit();
                return;
            }
            // A cost of 100000 at a 0.8 discount gives 20000, shown with "80%" and the original
            // 100000 formatted with digit grouping.
            int price = Mathf.RoundToInt(_selected.StoreItem.SoftCurrencyCost * (1f - _discount));
            _name.text = _selected.StoreItem.Item.Name;
            _price.text = string.Format("{0:N0}", price);
            _percentage.text = ((int)(_discount * 100f)).ToString() + "%";
            _originalPrice.text = string.Format("{0:N0}", _selected.StoreItem.SoftCurrencyCost);

            // A model left from an earlier show is removed first.
            if (_plane3D != null)
            {
                Destroy(_plane3D);
            }
            GameObject plane3D = _plane3D = Instantiate(plane.AirplaneHangar);
            if (plane3D == null)
            {
                Exit();
                return;
            }

            plane3D.transform.parent = _spawnPoint;
            plane3D.transform.localPosition = Vector3.zero;
            plane3D.transform.localScale = Vector3.one;
            plane3D.transform.localRotation = Quaternion.identity;

            _spawnPoint.transform.localScale = new Vector3(_selected.ModelScale, _selected.ModelScale, _selected.ModelScale);

            // The model is hidden now and reappears 0.2 seconds later through ShowItemDelay.
            HideItem();
            ShowItem();

            base.Show();

            AnalyticsWrapper.OneTimeOfferDisplayed(_selected.StoreItem);

        }
        else
        {
            Exit();
        }
    }

    private void ShowItem()
    {
        Invoke("ShowItemDelay", 0.2f);
    }

    private void ShowItemDelay()
    {
        _spawnPoint.gameObject.SetActive(true);
    }

    private void HideItem()
    {
        _spawnPoint.gameObject.SetActive(false);
    }

    /// <summary>
    /// Skips planes already owned and picks the one whose discounted price exceeds the player's
    /// coins by the smallest positive gap below _maxDiff, so offers the player can already afford
    /// never qualify. With 10000 coins, discounted prices of 20000 and 12000 give gaps of 10000 and
    /// 2000, and the second wins; on a tie the earlier entry is kept.
    /// </summary>
    private Offer FindOffer(float discount)
    {
        int userCoins = App.User.SoftCurrency;
        Offer best = null;
        int smallestDiff = Int32.MaxValue;
        foreach (Offer offer in _possibleOffers)
        {
            if (App.User.Inventory.Contains(offer.StoreItem.Item as AirplaneData))
            {
                continue;
            }
            int discPrice = Mathf.RoundToInt(offer.StoreItem.SoftCurrencyCost * (1f - discount));
            int diff = discPrice - userCoins;
            if (diff > 0 && diff < _maxDiff && diff < smallestDiff)
            {
                smallestDiff = diff;
                best = offer;
            }
        }
        return best;
    }

    /// <summary>
    /// The model stays hidden while any popup is up. Coins are taken only when StoreItem.Apply(1)
    /// succeeds, after which the game is saved and the purchase reported.
    /// </summary>
    public void ButtonPressed()
    {
        if (_selected != null)
        {
            HideItem();
            int price = Mathf.RoundToInt(_selected.StoreItem.SoftCurrencyCost * (1f - _discount));
            if (App.User.SoftCurrency < price)
            {
                var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
                infoPopup.Show();
                infoPopup.Setup(Localization.Get("PopupTitleMoreCoins"),
                                Localization.Get("PopupMoreCoinsNeeded"),
                                InfoPopupScreen.PopupButtonNo,
                                InfoPopupScreen.PopupButtonGetCoins);
                // Each of these two handlers removes both subscriptions when it runs, so answering
                // the popup leaves none behind.
                infoPopup.EventButtonPressed += GetMoreCoinsPressed;
                infoPopup.EventCancelPressed += NoCoinsRegisters;
            }
            else
            {
                if (_selected.StoreItem.Apply(1))
                {
                    App.User.SoftCurrency -= price;
                    App.SaveGame();
                    AnalyticsWrapper.CurrencyVariation("Airplane", _selected.StoreItem, -price);
                    AnalyticsWrapper.PurchaseItem(_selected.StoreItem);
                    AnalyticsWrapper.PurchaseOneTimeOffer(_selected.StoreItem);
                    Exit();
                }
            }
        }
    }

    private void GetMoreCoinsPressed()
    {
        var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= GetMoreCoinsPressed;
        infoPopup.EventCancelPressed -= NoCoinsRegisters;
        MoreCoinsPressed();
    }

    private void NoCoinsRegisters()
    {
        ShowItem();
        var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= GetMoreCoinsPressed;
        infoPopup.EventCancelPressed -= NoCoinsRegisters;
    }
    
    /// <summary>
    /// Ignored while an info popup is already open. Otherwise it asks for confirmation: the button
    /// handler restores the model and stays, while cancel leaves the offer.
    /// </summary>
    public void BackPressed()
    {
        if (_screenController.GetScreen<InfoPopupScreen>().IsActive())
        {
            return;
        }

        HideItem();
        var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed += BackOffer;
        infoPopup.EventCancelPressed += ExitAnyway;
        infoPopup.Setup(Localization.Get("PopupTitleWarning"), 
                        Localization.Get("PopupQuitOneTimeOffer"), 
                        InfoPopupScreen.PopupButtonLeave, 
                        InfoPopupScreen.PopupButtonStay);
        infoPopup.Show();
    }

    private void ExitAnyway()
    {
        var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= BackOffer;
        infoPopup.EventCancelPressed -= ExitAnyway;
        Exit();
    }

    private void BackOffer()
    {
        ShowItem();
        var infoPopup = _screenController.GetScreen<InfoPopupScreen>();
        infoPopup.EventButtonPressed -= BackOffer;
        infoPopup.EventCancelPressed -= ExitAnyway;
    }

    private void Exit()
    {
        _screenController.ShowScreen<MissionSelectController>();
    }

    private void MoreCoinsPressed()
    {
        var store = _screenController.GetScreen<StoreBoxScreen>();
        if (!store.IsActive())
        {
            _screenController.ShowScreen<StoreBoxScreen>();
            store.ShowCoins();
        }
    }

    private ScreenController _screenController;
    private Offer _selected;
    private GameObject _plane3D;
    private float _discount;
    private TopBarController _topBarController;
}
