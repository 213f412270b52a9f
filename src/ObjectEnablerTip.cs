using UnityEngine;

/// <summary>
/// A tip shown by turning its object on.
/// </summary>
public class ObjectEnablerTip : Tip
{
	[SerializeField]
	private GameObject _tipObject;

	public GameObject TipObject
	{
		get { return _tipObject; }
	}

	public override void ShowTip()
	{
		_tipObject.SetActive(true);
	}

	public override void HideTip()
	{
		base.HideTip();
		_tipObject.SetActive(false);
	}
}
