/*
 * Shows the mission failed screen with its cause, retry price and an airplane offer, and turns its
 * buttons into EventContinue, EventRestartMission and EventRetryMission. Buying from the offer
 * also raises EventRestartMission through a subscription made in Show and removed in Hide.
 */
using UnityEngine;

public class MissionFailScreen : UIScreen 
{
    [SerializeField]
    private UILabel _retryPriceLabel;

    [SerializeField]
    private UIButton _retryButton;

    [SerializeField]
    private UILabel _causeLabel;

    [SerializeField]
    private AirplaneOffer _offerScreen;

    [SerializeField]
    private GameObject _retryGroup;

    [SerializeField]
    private GameObject _noRetryGroup;

    public System.Action EventContinue;
    public System.Action EventRestartMission;
    public System.Action EventRetryMission;

    public void Show(int restartPrice, bool retry, string cause)
    {
        if (_retryPriceLabel != null)
        {
            _retryPriceLabel.text = restartPrice.ToString();
        }

        if (_retryButton != null)
        {
            // Exactly one of the retry and no-retry groups is shown.
            _retryGroup.gameObject.SetActive(retry);
            _noRetryGroup.gameObject.SetActive(!retry);
        }

        _causeLabel.text = cause;
        
        base.Show();

        _offerScreen.ShowOffer();
        // Each Show adds this handler and Hide removes it, so Show and Hide need to be paired.
        _offerScreen.EventBought += RestartMission;
    }

    public override void Hide()
    {
        _offerScreen.EventBought -= RestartMission;
        base.Hide();
    }
    
    public void Continue()
    {
        if(EventContinue != null)
        {
            EventContinue();
        }
    }

    public void RestartMission()
    {
        if(EventRestartMission != null)
        {
            EventRestartMission();
        }        
    }

    public void RetryMission()
    {
        if(EventRetryMission != null)
        {
            EventRetryMission();
        }        
    }
    
    void Awake()
    {
        // The added key binding maps Escape so that it reaches OnClick, which continues.
        UIKeyBinding keyBinding = gameObject.AddComponent<UIKeyBinding>();
        
        if (keyBinding != null)
        {
            keyBinding.keyCode = KeyCode.Escape;
        }
    }
    
    void OnClick()
    {
        Continue();
    }
}
