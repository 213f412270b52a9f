/*
 * Shows the alert badge whenever NewsScreen reports unread news, rechecking on enable and when
 * OnRemoteConfigChanged is called.
 */
using UnityEngine;

public class NewsAlert : MonoBehaviour {
	#region Object Lifecycle

	[SerializeField]
	private UIWidget _alert;

	private void OnEnable() {
		_alert.gameObject.SetActive(NewsScreen.HasUnreadNews);
	}

	private void OnRemoteConfigChanged() {
		_alert.gameObject.SetActive(NewsScreen.HasUnreadNews);
	}

	#endregion
}
