/*
 * Coin-pack popup that closes itself when any of its cards reports a purchase. When dismissed, it
 * raises EventCancelled and then closes.
 */
using System;
using UnityEngine;

public class CoinsPopUp : UIScreen
{

    [SerializeField]
    private UILabel _title;
    [SerializeField]
    private CoinPackCard[] coinItems;

    public Action EventCancelled;

    private void Awake()
    {
        _title.text = Localization.Get("PopupTitleMoreCoins");
    }

    private void OnEnable()
    {
        // Subscribing on enable and removing on disable keeps one BoughtPack handler per card,
        // however often the popup is shown.
        foreach (var item in coinItems)
        {
            item.EventBoughtItem += BoughtPack;
        }
    }

    private void OnDisable()
    {
        foreach (var item in coinItems)
        {
            item.EventBoughtItem -= BoughtPack;
        }
    }

    public void BoughtPack()
    {
        Hide();
    }

    private void OnClick()
    {
        CloseButtonPressed();
    }

    public void CloseButtonPressed()
    {
        if (EventCancelled != null)
        {
            EventCancelled();
        }
        Hide();
    }

}
