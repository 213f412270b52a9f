/*
 * One mission tile on the mission select list. SetInfo stores the mission and shows its earned
 * stars, image, title and remaining reward, and whether it is the user's selected level. OnClick,
 * the message NGUI sends on a click, passes that mission to EventMissionSelected.
 */
using UnityEngine;
using System;

public class MissionButton : MonoBehaviour 
{    
    [SerializeField]
    private UIWidget _buttonBG;

    [SerializeField]
    private UITexture _image;

    [SerializeField]
    private UISprite _star1;

    [SerializeField]
    private UISprite _star2;

    [SerializeField]
    private UISprite _star3;

    [SerializeField]
    private UILabel _title;

	[SerializeField]
	private UILabel _reward;

	public Action<MissionData> EventMissionSelected;

    public MissionData MissionData { get; private set; }

    public void SetInfo(MissionData missionData)
    {
        MissionData = missionData;
        // Earned stars are white and the rest black; any count outside 1 to 3, such as 0, leaves
        // all three black.
        switch (missionData.NumberOfStars)
        {
            case 1:
                {
                    _star1.color = Color.white;
                    _star2.color = Color.black;
                    _star3.color = Color.black;
                }
                break;
            case 2:
                { 
                    _star1.color = Color.white;
                    _star2.color = Color.white;
                    _star3.color = Color.black;
                }
                break;
            case 3:
                {
                    _star1.color = Color.white;
                    _star2.color = Color.white;
                    _star3.color = Color.white;
                }
                break;
            default:
            {
                _star1.color = Color.black;
                _star2.color = Color.black;
                _star3.color = Color.black;
            }
            break;
        }

        _image.mainTexture = missionData.Image;
        _title.text = missionData.Name;
		_reward.text = "+" + string.Format("{0:N0}", missionData.RemaningReward);

        // Selection is matched by UniqueId, so the highlight reflects
        // App.User.Regions.SelectedLevel at the time of the call.
        Selected(App.User.Regions.SelectedLevel.UniqueId == missionData.UniqueId);
    }

    public void Selected(bool selected)
    {
        // Selected tiles get a fixed tint, others white.
        _buttonBG.color = (selected) ? new Color(155f / 255f, 1, 86f / 255f) : Color.white;
    }

    protected virtual void OnClick()
    {
        if (EventMissionSelected != null)
        {
            EventMissionSelected(MissionData);
        }
    }
}
