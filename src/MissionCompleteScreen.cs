/*
 * Runs the mission complete screen's reveal sequence. Show lights and plays the earned stars in a
 * stagger and counts the reward and the optional video reward up after 2 s. After 1 s it animates
 * the XP bar from previousXP to previousXP + xpReward in 1/60 s steps, updating rank, badge and
 * floating XP labels as levels are crossed. When the XP animation ends, a pending level-up opens
 * LevelUpPopup and the continue button appears once the popup closes; otherwise the button appears
 * at once. Escape and clicks close the popup if it is open, else raise EventContinue.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class MissionCompleteScreen : UIScreen
{
    [SerializeField]
    private AnimatedNumericalText _reward;

    [SerializeField]
    private UIWidget _star1;

    [SerializeField]
    private UIWidget _star2;

    [SerializeField]
    private UIWidget _star3;

    [SerializeField]
    private GameObject _videoReward;

    [SerializeField]
    private AnimatedNumericalText _videoRewardLabel;

    [SerializeField]
    private UITexture _smallBadge;

    [SerializeField]
    private GameObject _badgeHighlight;

    [SerializeField]
    private UILabel _rankLabel;

    [SerializeField]
    private UIProgressBar _xpBar;

    [SerializeField]
    private GameObject _xpGainedLabel;

    [SerializeField]
    private GameObject _blockingPanel;

    [SerializeField]
    private LevelUpPopup _levelUpPopup;

    [SerializeField]
    private GameObject _continueButton;

    [SerializeField]
    private GameObject _xpBackgroundBar;

    [SerializeField]
    private List<XpGainedLabel> _xpGainedLabels;

    [SerializeField]
    private AudioClip _victorySound;

    private AudioSource _audio;
    /// <summary>
    /// Next slot in the _xpGainedLabels pool; GetLabel cycles through it.
    /// </summary>
    private int _xpLabelIndex;
    /// <summary>
    /// Level last shown on the rank label; 0 means nothing shown yet, which Show relies on to force
    /// a refresh without highlighting the badge.
    /// </summary>
    private int _currentLevel;
    private float _xpBarWidth;
    
    public Action EventContinue;
    private Transform _rootTransform;

    void Start()
    {
        // Caches the UIRoot transform and the bar's width in widget units; ShowXpLabel uses both
        // to place labels.
        _rootTransform = NGUITools.FindInParents<UIRoot>(transform).transform;
        _xpBarWidth = _xpBackgroundBar.GetComponent<UIWidget>().localSize.x;
    }
    
    public void Show(bool star1, bool star2, bool star3, int reward, 
                            int videoReward, int previousXP, int xpReward)
    {
        base.Show();

        _audio = GetComponent<AudioSource>();
        _audio.Play();
        // Stars are counted, not matched by position: star2 alone still lights the first star
        // widget. Sounds start 0.2, 0.3 and 0.4 s later, one per lit star.
        switch ((star1 ? 1 : 0) + (star2 ? 1 : 0) + (star3 ? 1 : 0))
        {
            case 1:
                {
                    _star1.gameObject.SetActive(true);
                    _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);

                    _star2.gameObject.SetActive(false);
                    _star3.gameObject.SetActive(false);
                }
                break;
            case 2:
                {
                    _star1.gameObject.SetActive(true);
                    _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);

                    _star2.gameObject.SetActive(true);
                    _star2.GetComponent<AudioSource>().PlayDelayed(0.3f);

                    _star3.gameObject.SetActive(false);
                }
                break;
            case 3:
                {
                    _star1.gameObject.SetActive(true);
                    _star1.GetComponent<AudioSource>().PlayDelayed(0.2f);

                    _star2.gameObject.SetActive(true);
                    _star2.GetComponent<AudioSource>().PlayDelayed(0.3f);

                    _star3.gameObject.SetActive(true);
                    _star3.GetComponent<AudioSource>().PlayDelayed(0.4f);
                }
                break;
        }

        // Rewards start at 0 and hidden; Animate reveals them and counts them up later.
        _reward.SetNonAnimatedValue(0);
        _reward.gameObject.SetActive(false);
        StartCoroutine(Animate(reward));

        if (videoReward > 0)
        {
            _videoReward.SetActive(true);
            _videoRewardLabel.SetNonAnimatedValue(0);
            _videoRewardLabel.gameObject.SetActive(false);
            StartCoroutine(AnimateVideoReward(videoReward));
        }
        else
        {
            _videoReward.SetActive(false);
        }

        _blockingPanel.SetActive(false);
        _continueButton.SetActive(false);

        // Resetting to 0 makes SetupXPValues refresh the rank label and badge for previousXP
        // without turning on the badge highlight.
        _currentLevel = 0;
        SetupXPValues(previousXP);
        
        StartCoroutine(StartXPAnimation(previousXP, xpReward));
    }

    public void DisableBadgeHighlight()
    {
        _badgeHighlight.SetActive(false);
    }

    private float SetupXPValues(float xp)
    {
        // The level comes from the truncated integer XP, while the bar progress below uses the
        // fractional value.
        int newLevel = App.User.LevelFromXP((int) xp);

        if (newLevel != _currentLevel)
        {
            _rankLabel.text = Localization.Get(App.User.RankForXP((int) xp))
            + " [FFCC00]" + Localization.Get("LevelUpPopUpLevelLabel")
            + " " + App.User.LevelFromXP((int) xp) + "[-]";
            _smallBadge.mainTexture = App.User.SmallBadgeForXP((int) xp);

            // Only a level change during the animation, not the initial setup, lights the badge
            // highlight.
            if (_currentLevel != 0)
            {
                _badgeHighlight.SetActive(true);
            }

            _currentLevel = newLevel;
        }

        float progress = App.User.ProgressForXP(xp);
        _xpBar.value = progress;
        return progress;
    }

    IEnumerator StartXPAnimation(int previousXP, int xpReward)
    {
        yield return new WaitForSeconds(1.0f);

        _xpLabelIndex = 0;
        float timeInterval = 0.016666668f;
        // With 60 steps of 1/60 s, the whole reward is added over about one second; for example,
        // xpReward 300 gives an increment of 5. Each WaitForSeconds lasts at least a frame, so a
        // low frame rate stretches the animation.
        float increment = xpReward * timeInterval; //it takes 1 second

        StartCoroutine(UpdateXpProgress(increment, timeInterval, previousXP, previousXP + xpReward));
    }

    XpGainedLabel GetLabel()
    {
        int count = _xpGainedLabels.Count;

        if (count == 0)
        {
            return null;
        }

        // Round robin over the pool: with 3 labels, calls use slots 0, 1, 2, 0 and so on, while
        // the index keeps growing across calls.
        return _xpGainedLabels[_xpLabelIndex++ % count];
    }

    private void ShowXpLabel(float xpGiven, float percentage)
    {
        XpGainedLabel label = GetLabel();

        if (label != null)
        {
            float scaleFactor = _rootTransform.localScale.x;
            // The world x is divided by the UIRoot scale to get the root's units. The filled
            // length of the bar plus 10 units is then added, placing the label past the bar's
            // current fill.
            float barPosition = _xpBackgroundBar.transform.position.x / scaleFactor;
            float relativeBarWidth = _xpBarWidth * percentage;

            float labelPosition = barPosition + relativeBarWidth + 10f;
            label.Show(Mathf.RoundToInt(xpGiven), labelPosition);
        }
    }

    IEnumerator UpdateXpProgress(float increment, float timeInterval, float currentXp, float finalXP)
    {
        float xpGiven = 0f;
        float value = 0f;
        // A label appears for about every tenth of the reward: for 300 XP, valueToShow is 30, so
        // with an increment of 5 a "+30" label appears every 6 steps.
        float valueToShow = Mathf.Ceil((finalXP - currentXp) / 10f);

        // Float steps may not land exactly on finalXP, so the loop stops within 0.1 of it or once
        // past it. A zero reward never enters the loop.
        while(finalXP - currentXp > 0.1f)
        {
            currentXp += increment;

            value = SetupXPValues(currentXp);
            xpGiven += increment;

            if (xpGiven >= valueToShow)
            {
                ShowXpLabel(xpGiven, value);
                xpGiven = 0f;
            }
			
            yield return new WaitForSeconds(timeInterval);
        }

        // Shows any remainder that rounds to at least 1 XP.
        if (Mathf.RoundToInt(xpGiven) > 0)
        {
            ShowXpLabel(xpGiven, value);
        }

        OnXPAnimationEnd();
    }

    void OnXPAnimationEnd()
    {
        if (App.User.LeveledUp)
        {
            _levelUpPopup.EventPopUpClosed += LevelUpPopupClosed;
            _levelUpPopup.Show();
            // The flag is cleared so the popup shows only once per level-up.
            App.User.LeveledUp = false;
        }
        else
        {
            _continueButton.SetActive(true);
        }
    }

    void LevelUpPopupClosed()
    {
        _levelUpPopup.EventPopUpClosed -= LevelUpPopupClosed;
        _continueButton.SetActive(true);
    }

    IEnumerator Animate(int reward)
    {
        yield return new WaitForSeconds(2.0f);

        _reward.gameObject.SetActive(true);
        _reward.SetValue(reward, 1f);
    }

    IEnumerator AnimateVideoReward(int reward)
    {
        yield return new WaitForSeconds(2.0f);

        _videoRewardLabel.gameObject.SetActive(true);
        _videoRewardLabel.SetValue(reward, 1f);
    }

    public void Continue()
    {
        if (EventContinue != null)
        {
            EventContinue();
        }
    }
    
    void Awake()
    {
        UIKeyBinding keyBinding = gameObject.AddComponent<UIKeyBinding>();
        
        // The key binding maps Escape so that pressing it reaches OnClick below, like a click.
        if (keyBinding != null)
        {
            keyBinding.keyCode = KeyCode.Escape;
        }
    }
    
    void OnClick()
    {
        if (_levelUpPopup.gameObject.activeInHierarchy)
        {
            _levelUpPopup.Close();
        }
        else
        {
            Continue();
        }
        
    }
}
