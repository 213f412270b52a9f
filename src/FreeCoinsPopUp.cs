/*
 * Free-coins popup with two rewards: a video ad worth 500 coins and a displayed cross-promotion
 * reward of 5000 coins. Show refreshes the costs, button states, header colors and the
 * cross-reward wait before opening the screen. A watched video adds coins and opens the shared
 * info popup. The "one more" handlers are added on that success and removed by the first press of
 * either popup button.
 */
using UnityEngine;

/// <summary>
/// Reward amounts shown in the labels; only coinsPerVideo is granted in this file.
/// </summary>
public class FreeCoinsConfig
{
    public const int coinsPerVideo = 500;
    public const int coinsPerCrossReward = 5000;
}

public class FreeCoinsPopUp : UIScreen
{
    [SerializeField]
    private UILabel _title;

    [Header("Headers")]
    [SerializeField] private UISprite _videoAdSprite;
    [SerializeField] private UISprite _crossRewardSprite;
    [SerializeField] private Color _spriteColorIfEnabled;
    [SerializeField] private Color _spriteColorIfDisabled;
    [SerializeField] private UILabel _videoAdLabel;
    [SerializeField] private UILabel _crossRewardLabel;

    [Header("Costs")]
    [SerializeField] private UILabel _videoAdCost;
    [SerializeField] private UILabel _crossRewardCost;
    [SerializeField] private UISprite _videoAdDarken;
    [SerializeField] private UISprite _crossRewardDarken;

    [Header("Buttons")]
    [SerializeField] private UIButton _videoAdBtn;
    [SerializeField] private UIButton _crossRewardBtn;
    [SerializeField] private UILabel _videoAdBtnText;
    [SerializeField] private UILabel _crossRewardBtnText;
    
    private void Start()
    {
        _title.text = Localization.Get("ButtonFreeCoinsFree") + " " + Localization.Get("ButtonFreeCoinsCoins");

        _videoAdBtnText.text = Localization.Get("RewardWatchVideo");
        _crossRewardBtnText.text = Localization.Get("RewardPlayWarMachines");
    }

    public override void Show()
    {
        _videoAdCost.text = string.Format("{0:n0}", FreeCoinsConfig.coinsPerVideo);
        _crossRewardCost.text = string.Format("{0:n0}", FreeCoinsConfig.coinsPerCrossReward);

        // The video option is always treated as available here, so only the cross reward can
        // appear disabled.
        bool videoAdAvailable = true;
        bool crossRewardAvailable = CrossRewards.IsAvailable();

        // Enable buttons.
        _videoAdBtn.isEnabled = videoAdAvailable;
        _crossRewardBtn.isEnabled = crossRewardAvailable;

        // Set headers.
        _videoAdSprite.color = videoAdAvailable ? _spriteColorIfEnabled : _spriteColorIfDisabled;
        _crossRewardSprite.color = crossRewardAvailable ? _spriteColorIfEnabled : _spriteColorIfDisabled;

        _videoAdLabel.text = videoAdAvailable ? Localization.Get("RewardAvailable") : Localization.Get("RewardNotAvailable");
        // A half-alpha overlay darkens an unavailable option, and zero alpha hides the overlay.
        _videoAdDarken.alpha = videoAdAvailable ? 0.0f : 0.5f;

        _crossRewardDarken.alpha = crossRewardAvailable ? 0.0f : 0.5f;

        // Format time for cross reward.
        if (crossRewardAvailable)
        {
            _crossRewardLabel.text = Localization.Get("RewardAvailable");
        }
        else
        {
            // The wait is rounded up to whole hours. For example, 1.2 hours gives 2 and the plural
            // text, while 0.5 hours gives 1 and the singular text. Any result of 1 or less uses
            // the singular form.
            int hours = Mathf.CeilToInt((float)CrossRewards.TimeUntilAvailable().TotalHours);
            if (hours <= 1)
            {
                _crossRewardLabel.text = string.Format(Localization.Get("RewardAvailableLaterSingular"), hours);
            }
            else
            {
                _crossRewardLabel.text = string.Format(Localization.Get("RewardAvailableLaterPlural"), hours); 
            }
        }

        // The base Show runs only after all labels and buttons are set.
        base.Show();  
    }

    public void PlayWarMachines()
    {
        CrossRewards.plugin.AdvertiseApp(CrossRewards.advertisedGame);
        AnalyticsWrapper.LogAskCrossRewards();
    }

    public void PlayVideoAd()
    {
        // The ad system reports back through OnVideoAdFinished, passing whether the video was
        // watched.
        App.Ads.ShowVideo(OnVideoAdFinished);
    }

    void OnVideoAdFinished(bool hasWatched)
    {
        if (hasWatched)
        {
            // Coins are granted only for a watched video; otherwise nothing is added and the
            // failure popup is shown.
            App.User.SoftCurrency += FreeCoinsConfig.coinsPerVideo;

            PopupVideoWatched();

            AnalyticsWrapper.LogWatchedVideoAd();
        }
        else
        {   
            PopupVideoFailed();
        }
    }

    void ClearInfoPopupActions()
    {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        // Removes the one-shot "watch another" handler and itself so one press does not start more
        // than one ad later on.
        popup.EventButtonPressed -= PlayVideoAd;
        popup.EventButtonPressed -= ClearInfoPopupActions;
        popup.EventCancelPressed -= ClearInfoPopupActions;
    }

    void PopupVideoFailed()
    {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        popup.Show();
        popup.Setup(Localization.Get("PopupFreeCoinsFailureTitle"), 
            Localization.Get("PopupFreeCoinsFailureMessage"), 
            Localization.Get("PopupButtonOK"));
    }

    void PopupVideoWatched()
    {
        InfoPopupScreen popup = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
        popup.Show();

        string messageText = string.Format(Localization.Get("PopupFreeCoinsSuccessMessage"), FreeCoinsConfig.coinsPerVideo);
        popup.Setup(
            Localization.Get("PopupFreeCoinsSuccessTitle"),
            messageText,
            Localization.Get("PopupButtonOK"),
            Localization.Get("PopupFreeCoinsSuccessWatchOneMore"));

        // Because of this order, a press on the main button first starts another ad and then
        // removes both handlers, while cancelling only removes them.
        popup.EventButtonPressed += PlayVideoAd;
        popup.EventButtonPressed += ClearInfoPopupActions;
        popup.EventCancelPressed += ClearInfoPopupActions;
    }

    private void OnClick()
    {
        Hide();
    }


}
