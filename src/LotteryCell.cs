using UnityEngine;

/// <summary>
/// A prize on the lottery reel.
/// </summary>
public class LotteryCell : MonoBehaviour
{
	[SerializeField]
	private UILabel _name;

	[SerializeField]
	private UITexture _icon;

	private LotteryRewardData _data;

	public string Name
	{
		get { return _data.Name; }
	}

	public void Setup(LotteryRewardData data)
	{
		_data = data;
		_name.text = data.Name;
		_icon.mainTexture = data.Icon;
	}

	/// <summary>
	/// Gives the cell's prize to the player.
	/// </summary>
	public void Award()
	{
		_data.Award();
	}

	public void Animate()
	{
		foreach (UITweener tweener in GetComponentsInChildren<UITweener>(true))
		{
			tweener.ResetToBeginning();
			tweener.PlayForward();
		}
	}

	public void StopAnimations()
	{
		foreach (UITweener tweener in GetComponentsInChildren<UITweener>(true))
		{
			tweener.ResetToBeginning();
			tweener.enabled = false;
		}
	}
}
