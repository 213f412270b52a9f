/*
 * Button for the free-flight mission that shows the star requirement and the balloon count. It
 * raises EventSelected with the mission only while unlocked.
 */
using System;
using UnityEngine;

public class FreeflightButton : MonoBehaviour
{
    [SerializeField]
    private UILabel _starsNeededlabel;
    [SerializeField]
    private UILabel _ballonCountlabel;
    [SerializeField]
    private GameObject _lockedGroup;
    [SerializeField]
    private MissionData _freeFlightMission;

    public Action<MissionData> EventSelected;

    public void Setup(int starsNeeded)
    {
        _starsNeededlabel.text = starsNeeded.ToString();
        // Locked while the user's total stars are below the requirement, for example 11 stars
        // against 12 needed.
        _lockedGroup.SetActive(App.User.TotalStars() < starsNeeded);
        _ballonCountlabel.text = App.User.TotalLoons.ToString();
    }


    public void OnClick()
    {
        if (!_lockedGroup.activeInHierarchy && EventSelected != null)
        {
            EventSelected(_freeFlightMission);
        }
    }
}
