/*
 * Shows the level-up popup and runs its timed reveal. Show fills the badge, rank, level and reward
 * labels from App.User, activates the popup and plays the level-up sound with the badge hidden.
 * When an animation ends, AnimationEnded either finishes a close started by Close and raises
 * EventPopUpClosed, or schedules the flare, ring, badge and particle shut-off. The end of the
 * badge's animation starts the first glow tween, and the end of that tween starts the second.
 */
using UnityEngine;

public class LevelUpPopup : MonoBehaviour 
{
    [SerializeField]
    private GameObject _badge;

    [SerializeField]
    private UILabel _rankLabel;

    [SerializeField]
    private UILabel _levelLabel;

    [SerializeField]
    private TweenScale _glow1Tween;

    [SerializeField]
    private UILabel _lotteryRewardLabel;

    [SerializeField]
    private TweenScale _glow2Tween;

    [SerializeField]
    private UILabel _goldRewardLabel;

    [SerializeField]
    private GameObject _particleFlare;

    [SerializeField]
    private GameObject _particleRing;

    [SerializeField]
    private GameObject _badgeParticles;

    [SerializeField]
    private AudioClip _levelUpSound;

    [SerializeField]
    private AudioClip _badgeSound;

    private AudioSource _audio;

    public System.Action EventPopUpClosed;

    /// <summary>
    /// Set by Close and cleared by Show; tells AnimationEnded whether the animation that just
    /// finished was the fade-out or the opening.
    /// </summary>
    private bool isClosing;

    public void Show()
    {
        _audio = GetComponent<AudioSource>();

        _badge.GetComponent<UITexture>().mainTexture = App.User.BigBadge;
        _rankLabel.text = App.User.Rank;
        // The level number is wrapped in NGUI colour markup, which [-] closes.
        _levelLabel.text = Localization.Get("LevelUpPopUpLevelLabel") + " [FFCC00]" + App.User.Level + "[-]";

        _lotteryRewardLabel.text = "+ " + App.User.LotteryTicketsReward;
        _goldRewardLabel.text = "+ " + App.User.GoldReward;

        isClosing = false;

        gameObject.SetActive(true);
        _audio.PlayOneShot(_levelUpSound);
        _badge.SetActive(false);
    }

    public void Close()
    {
        isClosing = true;
        gameObject.GetComponent<TweenAlpha>().PlayReverse();
    }

    public void AnimationEnded()
    {
        if (isClosing)
        {
            gameObject.SetActive(false);

            if (EventPopUpClosed != null)
            {
                EventPopUpClosed();
            }
        }
        else
        {
            // Invoke looks methods up by name, so renaming these private methods silently stops
            // the reveal. Timeline after the opening animation: flare at 0.5 s, ring and badge at
            // 1 s, all three particle objects off at 3 s.
            Invoke("ShowParticleFlare", 0.5f);
            Invoke("ShowParticleRing", 1f);
            Invoke("ShowBadge", 1f);
            Invoke("DisableParticles", 3f);
        }
    }

    private void DisableParticles()
    {
        _particleRing.SetActive(false);
        _particleFlare.SetActive(false);
        _badgeParticles.SetActive(false);
    }

    private void ShowParticleFlare()
    {
        _particleFlare.SetActive(true);
    }

    private void ShowParticleRing()
    {
        _particleRing.SetActive(true);
    }

    private void ShowBadge()
    {
        _badge.SetActive(true);
        _badgeParticles.SetActive(true);
    }

    public void BadgeAnimationEnded()
    {
        _audio.PlayOneShot(_badgeSound);

        _glow1Tween.ResetToBeginning();
        _glow1Tween.PlayForward();
    }

    public void Glow1AnimationEnded()
    {
        _glow2Tween.ResetToBeginning();
        _glow2Tween.PlayForward();
    }
}
