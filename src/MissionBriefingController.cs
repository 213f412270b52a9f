/*
 * Fills the mission briefing screen for one mission and controls its play button. If the mission's
 * assets are not ready, the play button stays hidden and the MissionDownloadStatus is pointed at
 * the mission; its ready event re-enables the button for that mission only. Hide removes the
 * subscription so a closed screen doesn't react. Setup also shows the per-star rewards still
 * earnable, completion checks, the XP reward and whether the video rewards tab appears.
 */
using UnityEngine;

public class MissionBriefingController : UIScreen
{
    [SerializeField]
    private UILabel _titleLabel;

    [SerializeField]
    private UILabel _descriptionLabel;
    
    [SerializeField]
    private UILabel _star1DescriptionLabel;

    [SerializeField]
    private UILabel _star2DescriptionLabel;

    [SerializeField]
    private UILabel _star3DescriptionLabel;

    [SerializeField]
    private UILabel _reward1Label;

    [SerializeField]
    private UILabel _reward2Label;

    [SerializeField]
    private UILabel _reward3Label;

    [SerializeField]
    private UISprite _star1Check;

    [SerializeField]
    private UISprite _star2Check;

    [SerializeField]
    private UISprite _star3Check;

    [SerializeField]
    private UITexture _texture;

    [SerializeField]
    private GameObject _videoRewardsTab;

    [SerializeField]
    private UILabel _xpReward;

    [SerializeField]
    private MissionDownloadStatus _downloadStatus;

    [SerializeField]
    private GameObject _playButton;
    
    private MissionData _selectedMission;
        
    public void Setup(MissionData mission)
    {
        _selectedMission = mission;

        if (mission.IsReady)
        {
            // Clearing SelectedMission hides the download panel for a mission that needs no
            // download.
            _downloadStatus.SelectedMission = null;
            _playButton.SetActive(true);
        }
        else
        {
            _playButton.SetActive(false);
            // Subscribing before setting SelectedMission matters: the setter runs an immediate
            // readiness check that may raise EventMissionIsReady.
            _downloadStatus.EventMissionIsReady += OnDownloadFinished;
            _downloadStatus.SelectedMission = mission;
        }

        _titleLabel.text = mission.Name;
        _descriptionLabel.text = mission.Summary;

        _star1DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar1");
        _star2DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar2");
        _star3DescriptionLabel.text = Localization.Get("MissionSelectObjectiveStar3");

        bool star1incomplete = !mission.Star1IsCompleted;
        bool star2incomplete = !mission.Star2IsCompleted;
        bool star3incomplete = !mission.Star3IsCompleted;

        // Earned stars show 0. The first row always includes FixedReward: with Star1Reward 500 and
        // FixedReward 100 it reads "600", or "100" once star 1 is completed. N0 adds the culture's
        // group separators, as in "1,200".
        _reward1Label.text = string.Format("{0:N0}", (star1incomplete ? mission.Star1Reward : 0) + mission.FixedReward);
        _reward2Label.text = string.Format("{0:N0}", (star2incomplete ? mission.Star2Reward : 0));
        _reward3Label.text = string.Format("{0:N0}", (star3incomplete ? mission.Star3Reward : 0));

        _star1Check.gameObject.SetActive(mission.Star1IsCompleted);
        _star2Check.gameObject.SetActive(mission.Star2IsCompleted);
        _star3Check.gameObject.SetActive(mission.Star3IsCompleted);

        _texture.mainTexture = mission.Image;

        _videoRewardsTab.SetActive(CanShowVideoTab());
        bool xpNotAwarded = !mission.xpAwarded;
        // XpReward counts only until the mission's XP has been awarded; FixedXpReward always
        // counts. A total of 0 or less hides the label.
        int xpRewardValue = xpNotAwarded ? mission.XpReward + mission.FixedXpReward : mission.FixedXpReward;

        if (xpRewardValue > 0)
        {
            _xpReward.gameObject.SetActive(true);
            _xpReward.text = "+" + xpRewardValue + " XP";
        }
        else
        {
            _xpReward.gameObject.SetActive(false);
        }
    }
    
    public override void Hide()
    {
        _downloadStatus.EventMissionIsReady -= OnDownloadFinished;
        
        base.Hide();
    }

    private void OnDownloadFinished(MissionData mission)
    {
        // Events for other missions are ignored and keep the subscription alive.
        if (mission == _selectedMission)
        {
            _playButton.SetActive(true);
            _downloadStatus.EventMissionIsReady -= OnDownloadFinished;
        }
        else
        {
            Debug.Log("[AssetsDownload] Downloaded mission is not the currently selected one");
        }
    }

    private bool CanShowVideoTab()
    {
        bool askedForRating = App.HasAskedForRating;
        bool videoRewardAvailable = App.User.VideoRewardAvailable;

        // The tab shows when the user has already been asked for a rating or a video reward is
        // available.
        return askedForRating || videoRewardAvailable;
    }

    public void Accpet()
    {
        App.GotoAirplaneSelect ();
    }
}
