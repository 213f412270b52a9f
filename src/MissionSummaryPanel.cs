/*
 * Fills the title and summary labels from a mission's name and summary.
 */
using UnityEngine;

public class MissionSummaryPanel : MonoBehaviour {

	#region Object Lifecycle

	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UILabel _summary;

	public void SetInfo(MissionData missionData) {
		_title.text = missionData.Name;
		_summary.text = missionData.Summary;
	}

	#endregion
}
