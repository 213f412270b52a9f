/*
 * One-time discount screen that fills three DiscountCards from a 12-entry plane list. The planes
 * are chosen by the remote-config roulette tier and by a 40% or 50% flag. A bought card hides the
 * screen, raises EventBoughtPack and shows mission select. Pressing back asks for confirmation
 * through the shared info popup, whose handlers are added on each back press and removed by
 * whichever answer is chosen.
 */
using System;
using UnityEngine;

public class DiscountStoreScreen : UIScreen
{
    /// <summary>
    /// Default has Tier 1, which is above zero and so falls in the upper plane set.
    /// </summary>
    protected class Config
    {
        public static readonly Config Default = new Config();
        public int Tier = 1;
    }

    [SerializeField]
    UILabel _subtitle;
    [SerializeField]
    private DiscountCard[] Items;
    [SerializeField]
    AirplaneStoreItem[] _planes;
    [SerializeField]
    private Texture[] _planeTextures;

    ScreenController _screenController;
    TopBarController _topBarController;

    public bool PlanesAvailable()
    {
        // Only the 40% planes at even indices are checked. The screen reports nothing available
        // only when all three for the current tier are owned; for example, tier 0 needs planes 0,
        // 2 and 4.
        int tier = RemoteConfigWrapper.GetRouletteDiscountConfig(Config.Default).Tier;
        if (tier <= 0)
        {
            if (App.User.Inventory.Contains(_planes[0].Item as AirplaneData) &&
                    App.User.Inventory.Contains(_planes[2].Item as AirplaneData) &&
                    App.User.Inventory.Contains(_planes[4].Item as AirplaneData))
            {
                return false;
            }
        }
        else
        {
            if (App.User.Inventory.Contains(_planes[6].Item as AirplaneData) &&
                    App.User.Inventory.Contains(_planes[8].Item as AirplaneData) &&
                    App.User.Inventory.Contains(_planes[10].Item as AirplaneData))
            {
                return false;
            }
        }
        return true;
    }

    void Awake()
    {
        _screenController = FindObjectOfType<ScreenController>();
        _topBarController = FindObjectOfType<TopBarController>();
    }

    void OnEnable()
    {
        _topBarController.RegisterBack(BackPressed);


        foreach (DiscountCard item in Items)
        {
            // Handlers run in subscription order: Hide, then EventBoughtPack, then the switch to
            // mission select.
            item.EventBoughtItem += Hide;
            item.EventBoughtItem += BoughtPack;
            item.EventBoughtItem += Exit;
        }
    }

    void OnDisable()
    {
        _topBarController.UnregisterBack(BackPressed);

        foreach (DiscountCard item in Items)
        {
            item.EventBoughtItem -= Hide;
            item.EventBoughtItem -= BoughtPack;
            item.EventBoughtItem -= Exit;
        }

        // Leaving the screen turns the top bar coin display back on.
        _topBarController.ShowCoins(true);
    }

    public void setDiscount(bool d40)
    {
        int tier = RemoteConfigWrapper.GetRouletteDiscountConfig(Config.Default).Tier;
        // Tier 0 or below uses planes 0–5 with textures 0–2, and any higher tier uses planes 6–11
        // with textures 3–5. Within a set, even indices hold the 40% planes and odd indices the
        // 50% ones; for example, tier 2 with d40 false gives planes 7, 9 and 11.
        if (tier <= 0)
        {
            if (d40)
            {
                Items[0].SetAirplane(_planes[0], 0.4f, _planeTextures[0]);
                Items[1].SetAirplane(_planes[2], 0.4f, _planeTextures[1]);
                Items[2].SetAirplane(_planes[4], 0.4f, _planeTextures[2]);
            }
            else
            {
                Items[0].SetAirplane(_planes[1], 0.5f, _planeTextures[0]);
                Items[1].SetAirplane(_planes[3], 0.5f, _planeTextures[1]);
                Items[2].SetAirplane(_planes[5], 0.5f, _planeTextures[2]);
            }
        }
        else
        {
            if (d40)
            {
                Items[0].SetAirplane(_planes[6], 0.4f, _planeTextures[3]);
                Items[1].SetAirplane(_planes[8], 0.4f, _planeTextures[4]);
                Items[2].SetAirplane(_planes[10], 0.4f, _planeTextures[5]);
            }
            else
            {
                Items[0].SetAirplane(_planes[7], 0.5f, _planeTextures[3]);
                Items[1].SetAirplane(_planes[9], 0.5f, _planeTextures[4]);
                Items[2].SetAirplane(_planes[11], 0.5f, _planeTextures[5]);
            }
        }
            

        int discount;
        if (d40)
        {
            discount = 40;
        }
        else
        {
            discount = 50;
        }

        // The localized subtitle receives the whole percent, 40 or 50, as its format argument.
        _subtitle.text = string.Format(Localization.Get("RouletteDiscountTitle2"), discount);
    }

    public Action EventBoughtPack;

    void BoughtPack()
    {
        if (EventBoughtPack != null)
        {
            EventBoughtPack();
        }
    }

    public void BackPressed()
    {
        // Returns early while the popup is open, so a repeated back press does not add the confirm
        // handlers a second time.
        if (_screenController.GetScreen<InfoPopupScreen>().IsActive())
        {
            return;
        }

        InfoPopupScreen popup = _screenController.GetScreen<InfoPopupScreen>();
        // On this popup cancel is "leave" and the main button is "stay", so cancel goes to
        // ExitAnyway and the main button to BackOffer.
        popup.EventButtonPressed += BackOffer;
        popup.EventCancelPressed += ExitAnyway;
        popup.Setup(Localization.Get("PopupTitleWarning"),
            Localization.Get("PopupQuitOneTimeOffer"), InfoPopupScreen.PopupButtonLeave,
            InfoPopupScreen.PopupButtonStay);
        popup.Show();
    }

    public void ExitAnyway()
    {
        InfoPopupScreen popup = _screenController.GetScreen<InfoPopupScreen>();
        popup.EventButtonPressed -= BackOffer;
        popup.EventCancelPressed -= ExitAnyway;
        Exit();
    }

    void BackOffer()
    {
        InfoPopupScreen popup = _screenController.GetScreen<InfoPopupScreen>();
        popup.EventButtonPressed -= BackOffer;
        popup.EventCancelPressed -= ExitAnyway;
    }

    void Exit()
    {
        _screenController.ShowScreen<MissionSelectController>();
    }

}
