using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using BRIBEVEL;
using BRIBEVEL.Core;
using BRIBEVEL.Modules;
using Framework;
using UnityEngine;
using UnityEngine.SceneManagement;
using User.Profile;

/// <summary>
/// The game's entry point, loaded from its prefab in Resources: it keeps the player's profile and saves it, the store,
/// the bundles, the ads, and moves between the game's scenes.
/// </summary>
public class App : AutoLoadManager<App>
{
	private const string SaveFileName = "profile";
	private const int SaveVersion = 1;
	private static readonly byte[] SaveKey = { 0x5a, 0x3c, 0x91, 0x07, 0xe2, 0x48, 0xb6, 0x1d, 0x73, 0xc5, 0x0f, 0xa9, 0x26, 0xd8, 0x64, 0x3b };

	[SerializeField]
	private UserProfile.ProfileData _profile;

	[SerializeField]
	private List<StoreItem> _storeItems;

	[SerializeField]
	private Offers _offers;

	[SerializeField]
	private RouletteManager _rouletteManager;

	[SerializeField]
	private OneTimeOfferManager _oneTimeOfferManager;

	[SerializeField]
	private Quality _quality;

	[SerializeField]
	private CrossPromo _crossPromo;

	[SerializeField]
	private List<Social.AchievementManager.Achievement> _achievements;

	[SerializeField]
	private string _homeScene = "Home";

	[SerializeField]
	private string _modeSelectScene = "ModeSelect";

	[SerializeField]
	private string _airplaneSelectScene = "AirplaneSelect";

	private UserProfile _user;
	private Store _store;
	private SocialInteractor _socialInteractor;
	private Social.AchievementManager _achievementManager;
	private PlayedLevel _lastPlayedLevel;
	private RegionData _initialRegion;
	private bool _showAds;

	/// <summary>
	/// Raised with the scene's name and the level's number once a level's scene has loaded.
	/// </summary>
	public static event Action<string, int> LevelLoaded;

	#region Unity LifeCycle

	protected override void Awake()
	{
		base.Awake();
		_user = new UserProfile(_profile);
		SaveDocument document = SaveDocument.Load(SavePath, SaveKey);
		if (document != null)
		{
			_user.Load(document.Root, document);
			Debug.Log("Profile loaded: " + _user.SoftCurrency + " coins, " + _user.TotalStars() + " stars");
		}
		else
		{
			Debug.Log("New profile: " + _user.SoftCurrency + " coins");
		}
		ApplySoundSettings();
		_store = new Store(_storeItems);
		_socialInteractor = new SocialInteractor();
		_achievementManager = new Social.AchievementManager(_achievements);
		RemoteConfig.Initialize();
		AnrManager.Initialize();
		AppDateTime.Sync();
		SceneManager.sceneLoaded += OnSceneLoaded;

		// At start, the boot scene hands over to the home scene.
		if (SceneManager.GetActiveScene().buildIndex <= 0)
		{
			GotoHome();
		}
	}

	protected override void OnDestroy()
	{
		SceneManager.sceneLoaded -= OnSceneLoaded;
		base.OnDestroy();
	}

	// What the player earned since the last save is kept when the game goes to the background or quits.
	private void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SaveGame();
		}
	}

	protected override void OnApplicationQuit()
	{
		SaveGame();
		base.OnApplicationQuit();
	}

	private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
	{
		Debug.Log("Scene loaded: " + scene.name);
		// A level left while paused leaves game time stopped and the listener silenced; the next scene runs and sounds.
		GameTime.Resume();
		AudioListener.volume = 1f;
		if (_lastPlayedLevel != null && scene.name == _lastPlayedLevel.Level.Scene)
		{
			StartCoroutine(RaiseLevelLoaded(scene.name, _lastPlayedLevel.Level.Number));
		}
	}

	// The level hears of its load once its objects have started, as its scripts gather their parts in Start.
	private IEnumerator RaiseLevelLoaded(string scene, int number)
	{
		yield return null;
		if (LevelLoaded != null)
		{
			LevelLoaded(scene, number);
		}
	}

	#endregion

	#region Profile

	private static string SavePath
	{
		get { return Path.Combine(Application.persistentDataPath, SaveFileName); }
	}

	public static UserProfile User
	{
		get { return Instance._user; }
	}

	/// <summary>
	/// Writes the profile; saved tells whether the file was written.
	/// </summary>
	public static void SaveGame(Action<bool> saved = null)
	{
		var document = new SaveDocument(SaveVersion, (SaveObject)User.Save(null));
		bool written = document.Save(SavePath, SaveKey);
		if (saved != null)
		{
			saved(written);
		}
	}

	/// <summary>
	/// Whether a saved profile has gone further (more XP) than the player's.
	/// </summary>
	public static bool HasMoreProgress(SaveDocument document)
	{
		return UserProfile.SavedXP(document.Root) > User.XP;
	}

	/// <summary>
	/// Replaces the player's progress with a saved profile's, and saves it.
	/// </summary>
	public static void RestoreProfile(SaveDocument document)
	{
		User.Load(document.Root, document);
		ApplySoundSettings();
		SaveGame();
	}

	// Audio off silences everything through the listener's pause, which the levels' volume changes leave alone; the
	// menu music follows its own setting.
	private static void ApplySoundSettings()
	{
		AudioListener.pause = !User.AudioEnabled;
		if (User.MusicEnabled)
		{
			MusicContainer.PlayMusic();
		}
		else
		{
			MusicContainer.StopMusic();
		}
	}

	public static List<SavedObjective> SavedObjectives
	{
		get { return User.SavedObjectives; }
		set { User.SavedObjectives = value; }
	}

	public static bool AudioEnabled
	{
		get { return User.AudioEnabled; }
		set
		{
			User.AudioEnabled = value;
			ApplySoundSettings();
			SaveGame();
		}
	}

	public static bool MusicEnabled
	{
		get { return User.MusicEnabled; }
		set
		{
			User.MusicEnabled = value;
			ApplySoundSettings();
			SaveGame();
		}
	}

	public static bool HasAskedForRating
	{
		get { return AppRater.HasAsked; }
	}

	#endregion

	#region Services

	public static Store Store
	{
		get { return Instance._store; }
	}

	public static Bundles Bundles
	{
		get { return Instance.GetComponent<Bundles>(); }
	}

	public static Ads.Control Ads
	{
		get { return Instance.GetComponent<Ads.Control>(); }
	}

	public static ScreenOverlay ScreenOverlay
	{
		get { return Instance.GetComponentInChildren<ScreenOverlay>(); }
	}

	/// <summary>
	/// The overlay shown over any scene while an in-app purchase is processed.
	/// </summary>
	public static IapProcessing IapProcessing
	{
		get { return Instance.GetComponentInChildren<IapProcessing>(true); }
	}

	public static SocialInteractor SocialInteractor
	{
		get { return Instance._socialInteractor; }
	}

	/// <summary>
	/// Signs the player in to the game services; signedIn tells whether it worked.
	/// </summary>
	public static void SocialConnect(Action<bool> signedIn)
	{
		SocialInteractor.Connect(signedIn);
	}

	public static Social.AchievementManager Achievements
	{
		get { return Instance._achievementManager; }
	}

	public static Offers Offers
	{
		get { return Instance._offers; }
	}

	public static RouletteManager RouletteManager
	{
		get { return Instance._rouletteManager; }
	}

	public static OneTimeOfferManager OneTimeOfferManager
	{
		get { return Instance._oneTimeOfferManager; }
	}

	public static Quality Quality
	{
		get { return Instance._quality; }
	}

	public static CrossPromo CrossPromo
	{
		get { return Instance._crossPromo; }
	}

	/// <summary>
	/// Whether interstitials may be shown; set after the first visit to the mission list.
	/// </summary>
	public static bool ShowAds
	{
		get { return Instance._showAds; }
		set { Instance._showAds = value; }
	}

	#endregion

	#region Navigation

	/// <summary>
	/// The region the mission list opens at; set by GotoModeSelect.
	/// </summary>
	public static RegionData InitialRegion
	{
		get { return Instance._initialRegion; }
	}

	public static PlayedLevel LastPlayedLevel
	{
		get { return Instance._lastPlayedLevel; }
	}

	public static void GotoHome()
	{
		SceneManager.LoadScene(Instance._homeScene);
	}

	/// <summary>
	/// With a region, the mode select goes straight to the mission list at that region.
	/// </summary>
	public static void GotoModeSelect(RegionData region = null)
	{
		Instance._initialRegion = region;
		SceneManager.LoadScene(Instance._modeSelectScene);
	}

	public static void GotoAirplaneSelect()
	{
		SceneManager.LoadScene(Instance._airplaneSelectScene);
	}

	public static void PlayLevel(LevelData level)
	{
		Instance._lastPlayedLevel = new PlayedLevel((MissionData)level);
		SceneManager.LoadScene(level.Scene);
	}

	/// <summary>
	/// Keeps the screen in its current landscape orientation while flying.
	/// </summary>
	public static void LockRotation()
	{
		Screen.autorotateToLandscapeLeft = Screen.orientation == ScreenOrientation.LandscapeLeft;
		Screen.autorotateToLandscapeRight = Screen.orientation == ScreenOrientation.LandscapeRight;
	}

	public static void EnableRotation()
	{
		Screen.autorotateToLandscapeLeft = true;
		Screen.autorotateToLandscapeRight = true;
	}

	#endregion
}
