/*
 * Fills one region row on the mission select screen and routes selections from it. Setup assigns
 * the region's missions, minus its free-flight mission, to the MissionButton array in order,
 * subscribes to each, and fills the optional locked and free-flight overlays. MissionSelected
 * stores the chosen region and mission, then either starts the first mission during the landing
 * tutorial or opens the briefing. FreeFlightSelected raises EventFreeFlightSelected only once the
 * region is open and enough stars are earned.
 */
using UnityEngine;
using System;

public class MissionButtonsListItem : MonoBehaviour 
{
    [SerializeField]
    private UILabel _title;

    [SerializeField]
    private MissionButton[] _buttons;

    [SerializeField]
    private GameObject _lockedGroup;

    [SerializeField]
    private GameObject _unlockFeedback;

    [SerializeField]
    private UILabel _starsNeededlabel;

    [SerializeField]
    private UILabel _freeFlightStarsNeededLabel;

    [SerializeField]
    private UILabel _freeFlightFlightTimeLabel;

    [SerializeField]
    private GameObject _freeFlightLockedGroup;

    public Action<MissionData> EventFreeFlightSelected;

    private RegionData _region;
    
    public void Setup(RegionData region)
    {
        _region = region;

        _title.text = region.Title;
        
        int index = 0;
        foreach (MissionData mission in region.Levels)
        {
            if (mission != region.FreeFlight.Mission)
            {
                // Missions beyond the number of buttons are skipped; buttons beyond the number of
                // missions keep whatever they showed before.
                if (index < _buttons.Length)
                {
                    _buttons[index].SetInfo(mission);
                    _buttons[index].EventMissionSelected += MissionSelected;
                    index++;
                }
            }
        }

        if (_lockedGroup != null)
        {
            _lockedGroup.SetActive(!region.IsUnlocked);

            // A region gated by another level names that level's region; otherwise the label shows
            // the stars needed.
            if (region.LevelRequiredToUnlock != null)
            {
                _starsNeededlabel.text = string.Format(Localization.Get("MissionSelectLevelLockRequirement"), region.LevelRequiredToUnlock.Region.Title);
            }
            else
            {
                _starsNeededlabel.text = string.Format(Localization.Get("MissionSelectStarsLockRequirement"), region.StarsNeeded);
            }
        }

        if (_freeFlightLockedGroup != null)
        {
            TimeSpan time = TimeSpan.FromSeconds(App.User.TotalFlightTime);

            // Hours and Minutes are components of the span: 5400 seconds gives 1 and 30.
            _freeFlightFlightTimeLabel.text = string.Format(Localization.Get("MissionSelectFreeFlightTotalTime"), time.Hours, time.Minutes);

            // Shown only for an unlocked region whose free flight still needs more of the user's
            // total stars.
            _freeFlightLockedGroup.SetActive(App.User.TotalStars() < _region.FreeFlight.StarsNeeded && region.IsUnlocked);

            _freeFlightStarsNeededLabel.text = _region.FreeFlight.StarsNeeded.ToString();
        }
    }

    public void MissionSelected(MissionData missionData)
    {
        if (!missionData.Region.IsUnlocked)
        {
            return;
        }

        App.User.Regions.Selected = missionData.Region;
        App.User.Regions.SelectedLevel = missionData;

        // While the LandMission tip is not done and the top region is number 1, only a mission
        // whose number works out to 11, such as region 1 level 1, reacts: it hides the tip, stops
        // the music and starts that level with the mission's first airplane. Any other mission
        // does nothing in this state.
        if (App.User.Regions.Top.Number == 1 && !TipSystemManager.IsTipDone("LandMission"))
        {
            int missionNumber = 10 * App.User.Regions.Selected.Number + App.User.Regions.SelectedLevel.Number;
            //enter level 1
            if(missionNumber == 11)
            {
                TipSystemManager.Hide("LandMission",0);
                MusicContainer.StopMusic();
                App.User.SelectedAirplane = missionData.MissionAirplanes[0];          
                App.PlayLevel(App.User.Regions.SelectedLevel);               
            }
        }
        else
        {
            MissionBriefingController missionBriefing = GetComponentInParent<ScreenController>().GetScreen<MissionBriefingController>();
            // Show runs before Setup, so the briefing is filled after the screen is activated.
            missionBriefing.Show();
            missionBriefing.Setup(missionData);

            TipSystemManager.Hide("StartMission",0);
            TipSystemManager.Hide("FirstSpecialMission",0);
        }
    }

    public void FreeFlightSelected()
    {
        // Free flight stays blocked in region 1 until the LandMission tip is done.
        if (App.User.Regions.Selected.Number == 1 && !TipSystemManager.IsTipDone("LandMission")
        )
        {
            return;
        }

        if(!_region.IsUnlocked || App.User.TotalStars() < _region.FreeFlight.StarsNeeded)
        {
            return;
        }

        if (EventFreeFlightSelected != null)
        {
            EventFreeFlightSelected(_region.FreeFlight.Mission);
        }
    }

    public void ShowUnlockFeedback()
    {
        _unlockFeedback.SetActive(true);
    }

    public void HideUnlockFeedback()
    {
        _unlockFeedback.SetActive(false);
    }
}
