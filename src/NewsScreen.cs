/*
 * Shows news text from remote config and stores the last text displayed in PlayerPrefs, so
 * HasUnreadNews stays true only until a new text has been shown. UpdateUI runs on enable and on
 * remote config changes, each time marking the current text as read. The top bar back action is
 * forwarded to EventBackPressed.
 */
using UnityEngine;

public class NewsScreen : UIScreen {

	private class Config {
		public static readonly Config Default = new Config();
		public bool Enabled;
		public string Text = string.Empty;
	}

	#region Static Fields
	
	private static Config GetConfig() {
		return RemoteConfigWrapper.GetNewsConfig<Config>(Config.Default);
	}
	
	private static string LastReadText {
		get { return PlayerPrefs.GetString("NewsLastReadText", string.Empty); }
		// The value is saved at once, so the read state survives a quit.
		set { PlayerPrefs.SetString("NewsLastReadText", value); PlayerPrefs.Save(); }
	}
	
	/// <summary>
	/// Empty or missing text never counts as unread. Otherwise any difference from the stored text
	/// counts, such as "B" arriving after "A" was read.
	/// </summary>
	public static bool HasUnreadNews {
		get {
			Config newsConfig = GetConfig();
			if (string.IsNullOrEmpty(newsConfig.Text)) {
				return false;
			}
			return LastReadText != newsConfig.Text;
		}
	}
	
	#endregion

	public System.Action EventBackPressed;

	public void BackPressed() {
		if (EventBackPressed != null) {
			EventBackPressed();
		}
	}
	
	#region Inspector Fields

	[SerializeField]
	private UILabel _newsLabel;

	[SerializeField]
	private string _emptyText;

	#endregion

	#region Object Lifecycle

	private void Awake() {
		_topBar = FindObjectOfType<TopBarController>();
	}

	private void OnEnable() {
		UpdateUI();

		_topBar.RegisterBack(BackPressed);
	}

	private void OnDisable() {
		_topBar.UnregisterBack(BackPressed);
	}

	private void OnRemoteConfigChanged() {
		UpdateUI();
	}

	#endregion


	#region Private Methods

	private void UpdateUI() {
		Config newsConfig = GetConfig();
		if (!string.IsNullOrEmpty(newsConfig.Text)) {
			_newsLabel.text = newsConfig.Text;
			LastReadText = newsConfig.Text;
		} else {
			// With no news, the localized _emptyText is shown and the stored text is cleared, so a
			// later news text counts as unread even if it matches one read before.
			_newsLabel.text = Localization.Get(_emptyText);
			LastReadText = string.Empty;
		}
	}


	#endregion

	#region Private Fields

	private TopBarController _topBar;

	#endregion
}
