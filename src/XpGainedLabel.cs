using UnityEngine;

/// <summary>
/// A "+XP" label that pops up at a point along the XP bar and fades out.
/// </summary>
public class XpGainedLabel : MonoBehaviour
{
	[SerializeField]
	private UILabel _label;

	[SerializeField]
	private TweenAlpha _fade;

	public void Show(int xp, float xPosition)
	{
		_label.text = "+" + xp + " XP";
		Vector3 position = transform.localPosition;
		position.x = xPosition;
		transform.localPosition = position;
		gameObject.SetActive(true);
		_fade.ResetToBeginning();
		_fade.PlayForward();
	}
}
