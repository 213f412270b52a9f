/*
 * Runs one flight level in a Unity scene, either a scripted mission driven by MissionController or
 * a free-flight session driven by FreeFlightController, whichever Awake finds in the scene. Awake
 * wires the HUD, pause, result screens and scene controllers to private handlers. The
 * App.LevelLoaded callback starts an overview coroutine that spawns the airplane, fades the screen
 * and hands control to StartMission or StartFreeFlight. From then on Update drives HUD readouts,
 * tutorial triggers, streaming of nearby terrain-detail regions and the out-of-bounds and
 * max-altitude countdowns. Weather effects run as coroutines that stop when their bool flags are
 * cleared, and pause, fail, retry and reward flows all pass through the shared PauseLogic and
 * ResumeLogic pair.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Framework;
using Social;

public class LevelController : MonoBehaviour {
	/// <summary>
	/// Seconds the player gets to fly back inside MapBounds before the mission fails; Update counts
	/// _remaning down from this value.
	/// </summary>
	[SerializeField] private float _outOfBoundsTime = 20;
	/// <summary>
	/// Seconds allowed above the mission's MaxAllowedAltitude before failing; AltitudeCheck copies
	/// this into _altitudeTimer when the limit is first crossed.
	/// </summary>
	[SerializeField] private float _maxAltitudeTime = 10;
	
	[SerializeField] private string _spawnPointTag;
    [SerializeField] private HomeScreen _homeScreen;
	[SerializeField] private HudScreen _hudScreen;
	[SerializeField] private PauseScreen _pauseScreen;
	[SerializeField] private MissionCompleteScreen _missionCompleteScreen;
	[SerializeField] private MissionFailScreen _missionFailScreen;
    [SerializeField] private LevelUpPopup _levelUpPopup;
	[SerializeField] private WarningOutOfBounds _warningOutOfBounds;
	[SerializeField] private WarningMaxAltitude _warningMaxAltitude;
	
	[SerializeField] private RadioMsgController _radio;
	[SerializeField] private CheckpointController _checkpointController;
	[SerializeField] private FreeFlightMissionScreen _freeFlightMissionScreen;
	
	[SerializeField] private AudioClipInfo _radioAudio;
    [SerializeField] private AudioClipInfo _checkpointAudio;
    [SerializeField] private AudioClipInfo _collectStarAudio;
    [SerializeField] private AudioClipInfo _collectBalloonAudio;
	
	[SerializeField] private AudioSource _strongWindAudio;
	/// <summary>
	/// Region radius passed to the navigator's UpdateSurroundingRegions each frame, deciding how
	/// many neighbouring subdivision regions count as surrounding.
	/// </summary>
	[SerializeField] private int _mapDetailViewRegions = 1;
    /// <summary>
    /// Price handed to the mission fail screen for a checkpoint retry.
    /// </summary>
    [SerializeField] private int _retryMissionPrice = 10;

    /// <summary>
    /// Work budget for ProcessIn and ProcessOut: at most this many pooled instances are created,
    /// and at most this many destroyed, per frame, so entering a new region spreads its cost over
    /// several frames.
    /// </summary>
    private int _InOutAmountPerFrame = 10;

	//space subdivision
	private SpaceSubdivisionData                     _subdivisionData;
	/// <summary>
	/// Created only when the scene has a SpacePartition with subdivision data; a null navigator
	/// turns off region streaming in Update.
	/// </summary>
	private SpaceSubdivisionNavigator                _navigator;

	/// <summary>
	/// Filled through the out parameter of UpdateSurroundingRegions every frame while streaming is
	/// active.
	/// </summary>
	private List<SpaceSubdivisionData.SubdivisionRegion>	_surroundingRegions;
	/// <summary>
	/// Surrounding set from the previous region change, used by UpdateDiff to work out which
	/// regions were left behind.
	/// </summary>
	private List<SpaceSubdivisionData.SubdivisionRegion>	_lastSurroundingRegions;
	/// <summary>
	/// Regions whose elements still need instantiating, consumed by ProcessIn using
	/// _currentInRegionIndex and _currentInElementIndex as a resumable cursor.
	/// </summary>
	private List<SpaceSubdivisionData.SubdivisionRegion>	_regionsDiffIn;
	/// <summary>
	/// Regions whose elements still need returning to the pool, consumed by ProcessOut using the
	/// out cursor pair.
	/// </summary>
	private List<SpaceSubdivisionData.SubdivisionRegion>	_regionsDiffOut;
	private FreeFlightController _freeFlightController;
	private MissionController _missionController;
	private bool _paused;

	private Airplane _airplane;
	private AirplaneController _airPlaneController;
	private AirplaneSpawner _airplaneSpawner;
	
	private MapBounds _mapBounds;
	/// <summary>
	/// Remaining out-of-bounds seconds; it only counts down in Update while _outOfBounds is true.
	/// </summary>
	private float _remaning;
	private bool _outOfBounds;
	private MissionObjective		_currentObjective;
	private FollowAirplaneTracker	_airplaneTracker;
	/// <summary>
	/// Set by CheckRegionUnlocked after a win so MissionContinue sends the player to the top region
	/// instead of the selected one.
	/// </summary>
	private bool _regionJustUnlocked = false;
	/// <summary>
	/// Mission or objective time left when the last checkpoint was entered, written back by
	/// RetryMission.
	/// </summary>
	private float _currentMissionSavedRemaningTime;
	
	
	private List<VisibleOnRadar> _visibleOnRadar;
	private bool _returningFromSave = false;
	private AudioSource _audioSource;
	
	/// <summary>
	/// Resumable cursor into _regionsDiffIn: which region, and which element within it, ProcessIn
	/// handles next.
	/// </summary>
	int _currentInRegionIndex  = 0;
	int _currentOutRegionIndex = 0;

	/// <summary>
	/// Element position within the current region for each streaming direction; both are reset to 0
	/// whenever their region index advances.
	/// </summary>
	int _currentInElementIndex  = 0;
	int _currentOutElementIndex = 0;
	
	/// <summary>
	/// Star criteria for MissionCompleted: any collected star earns the second star, and zero
	/// retries earns the third.
	/// </summary>
	private int _collectedStars = 0;
	private int _usedRetrys     = 0;
	
	//Tutorial
	private TriggerHelper _tutorial1EndTrigger;
	private TriggerHelper _tutorial2StartTrigger;
	private TriggerHelper _tutorial3StartTrigger;
	private TriggerHelper _tutorial4StartTrigger;
	private TriggerHelper _tutorial5StartTrigger;
	private TriggerHelper _tutorial6StartTrigger;
	private TriggerHelper _tutorial7StartTrigger;
	private TriggerHelper _tutorial8StartTrigger;
	private TriggerHelper _tutorial9StartTrigger;
	private TriggerHelper _tutorial10StartTrigger;
	private TriggerHelper _achievementTrigger;
	private FollowTrackAI[] _movingObjects;
	
	//Arcade softening
	private bool _landing = false;
	/// <summary>
	/// Cycles 1, 2, 1 in ToggleTimeScale and is written straight into Time.timeScale.
	/// </summary>
	private int _timeScale = 1;
	
	//Ballon
	private int _currentLevelNumber;
	private BalloonManager _balloonManager;
	
	//Air Currents
	private PushUpAirCurrents _airCurrents;
	private Rain _rain;
	private bool _turbulence;
	private bool _crosswind;
	/// <summary>
	/// Soft currency at level start, later raised by CheckEnoughtCoins so the "enough coins" alert
	/// fires only when a price is newly crossed.
	/// </summary>
	private int _startSoftCurrency = 0;
	
	//Max Altitude
	private bool _altitudeCheck;
	
	//Restoring Model Localposition Coroutine
	private bool _restoringModelPosition;
	
	//Max Altitude controll
	private bool _isOverMaxAltitude = false;
	/// <summary>
	/// Countdown while above max altitude; it is set by AltitudeCheck and decremented by Update.
	/// </summary>
	private float _altitudeTimer = 0.0f;
	
	// Spots list
	private List<MissionSpot> _spots;

	void Start()
	{
		// Pause calls App.EnableRotation and Resume locks rotation again, so orientation is only
		// free while the pause screen is up.
		App.LockRotation();	
	}
	
	/// <summary>
	/// Starts the altitude watcher only for missions with a positive MaxAllowedAltitude and a
	/// spawned airplane; in free flight _missionController is null and nothing starts.
	/// </summary>
	void SetupAltitudeCheck()
	{
		
		if(_missionController!= null && _missionController.MaxAllowedAltitude > 0 && _airplane!=null)
		{
			_altitudeCheck = true;
			StartCoroutine(AltitudeCheck());
		}
		
	}
	
	/// <summary>
	/// Samples altitude every 0.05 s and only raises or clears _isOverMaxAltitude and the warning;
	/// the countdown and the fail itself happen in Update. Clearing _altitudeCheck (done by Update
	/// when the timer runs out) ends the loop, and the warning is hidden on the way out.
	/// </summary>
	IEnumerator AltitudeCheck()
	{
		while(true)
		{
			
			if(_altitudeCheck == false || _airplane == null || _missionController == null || _missionController.MaxAllowedAltitude <= 0)
			{
				break;
			}

			float planeAltitude = _airplane.GetRelativeAltitude();
			if(planeAltitude > _missionController.MaxAllowedAltitude)
			{
				// The timer is loaded only on the transition into the over-limit state, so staying
				// above the limit does not keep resetting the countdown.
				if(!_isOverMaxAltitude)
				{
					_altitudeTimer = _maxAltitudeTime;
					_isOverMaxAltitude = true;
					_warningMaxAltitude.Show();
				}
			}
			else
			{
				if(_isOverMaxAltitude)
				{
					_isOverMaxAltitude = false;
					_warningMaxAltitude.Hide();
				}
			}
			
			yield return new WaitForSeconds(0.05f);	
		}
		_warningMaxAltitude.Hide();
	}
	
	/// <summary>
	/// Runs the crosswind push only when the mission defines a Crosswind; otherwise it clears the
	/// flag so a running Crosswind loop stops on its next tick.
	/// </summary>
	void SetupCrosswind()
	{
		if(_missionController!= null && _airplane!=null && _missionController.Crosswind!= null)
		{
			_crosswind = true;
			StartCoroutine( Crosswind() );
		}
		else
		{
			_crosswind = false;
		}
	}
	
	/// <summary>
	/// Every 0.05 s, while within 3000 units of the crosswind's Direction transform, pushes the
	/// airplane along -Direction.right. Pause clears _crosswind, which ends this loop, and Resume
	/// restarts it through SetupCrosswind.
	/// </summary>
	IEnumerator Crosswind()
	{
		while(true)
		{
			if(_crosswind == false || _airplane == null || _missionController == null || _missionController.Crosswind == null )
			{
				break;
			}
			
			Transform direction = _missionController.Crosswind.Direction;
			float distance = Vector3.Distance(direction.position, _airplane.transform.position);
			if(distance < 3000)
			{
				// Force scales with intensity and fades as the plane's speed along the wind nears
				// 20: Clamp01(20 - d) is 1 for any d up to 19 and 0 from 20 upward. For example,
				// intensity 0.5 gives 1250, and at d = 19.5 the applied acceleration is 1250 * 0.5
				// = 625.
				float factor = 2500 * (_missionController.Crosswind.Intensity);
				Vector3 dir =  -direction.right;
				
        		float max = 20;
				float d = Vector3.Dot( _airplane.Rigidbody.velocity,  dir);
				factor *= Mathf.Clamp01(max - d);

				_airplane.GetComponent<Rigidbody>().AddForce( dir * factor, ForceMode.Acceleration);
			}

			yield return new WaitForSeconds(0.05f);	
		}
	}
	
	/// <summary>
	/// Arms the turbulence loop for missions that define Turbulence. Clearing
	/// _restoringModelPosition lets the new loop start a fresh model-restore when turbulence fades.
	/// </summary>
	void SetupTurbulence()
	{
		if(_missionController != null && _airplane!=null && _missionController.Turbulence!= null)
		{
			_turbulence = true;
			//Turbulence process is stopping while routine is running, so it takes anther BOOL
			_restoringModelPosition = false;
			StartCoroutine( Turbulence() );
		}
		else
		{
			_turbulence = false;
		}
	}
	
	/// <summary>
	/// Every 0.05 s adds a random offset to the airplane model's local position, scaled by altitude
	/// and the mission's turbulence intensity. The offsets accumulate on the visual model rather
	/// than moving the rigidbody. When the factor drops below 0.1, jitter stops and the model is
	/// eased back to the origin once. The loop ends when _turbulence is cleared by Pause or by any
	/// airplane state other than Flying.
	/// </summary>
	IEnumerator Turbulence()
	{
		while(true)
		{			
			if(_turbulence == false || _airplane == null || _missionController == null || _missionController.Turbulence == null)
			{
				break;
			}
			
			float altitude = _airplane.GetRelativeAltitude();
			float tFactor = TurbulenceFactorForAltitude( altitude ); // clamped 0 to 1

			float factor;
			Vector2 randomDir;

			//if the factor is below 0.1f, then turning OFF, and run the returning coroutine
			if(tFactor<0.1f)//While flying,while landing, while turning OFF...
			{
				// The flag keeps the restore coroutine from being started again every tick while
				// the factor stays low; it is cleared only when turbulence picks up again or is
				// set up anew.
				if(_restoringModelPosition==false)
				{
					_restoringModelPosition=true;
					StartCoroutine(RestorePlaneModelPosition());
				}
			}
			else//If not going down, then continue the turbulence effect
			{
				_restoringModelPosition=false;
				// Example: tFactor 0.6 with intensity 1.5 gives 0.3, so each tick moves the model
				// by up to 0.3 in x and y.
				factor = tFactor * _missionController.Turbulence.Intensity / 3;
				randomDir = (Random.insideUnitCircle * factor);
				_airplane.Model.transform.localPosition += new Vector3( randomDir.x, randomDir.y, 0);//add the values(model extremities to 0, to origin)
			}
					

			yield return new WaitForSeconds(0.05f);
			
		}
		//Out of the WHILE, return the model to its origin
		StartCoroutine(RestorePlaneModelPosition());
	}

	/// <summary>
	/// Linearly moves the model from wherever it is now back to local origin over 60 steps of about
	/// 1/60 s each, roughly one second of game time. Step i uses progress (i+1)/60, so the final
	/// step lands exactly on zero.
	/// </summary>
	IEnumerator RestorePlaneModelPosition()
	{
		
		
		Vector3 startPosition = _airplane.Model.transform.localPosition;
		Vector3 endPosition = new Vector3(0,0,0);
		int nSteps = 60;
		
		for(int i=0; i< nSteps; i++ )
		{
			float progress = Mathf.Clamp01((i+1)/(float)nSteps);
	 		_airplane.Model.transform.localPosition = Vector3.Lerp(startPosition, endPosition , progress);
			yield return new WaitForSeconds(0.016666668f);
		}
	}

	/// <summary>
	/// Quadratic in altitude, clamped to 0..1: at altitude 0 the raw value is -0.325, giving no
	/// turbulence; at 1000 it is 0.1 + 0.49 - 0.325 = 0.265. The result passes the 0.1 cutoff used
	/// by Turbulence at roughly 755 and reaches 1 at just under 1950.
	/// </summary>
	float TurbulenceFactorForAltitude( float altitude )
	{
		// Using a parabola f(x) = ax^2+bx+c calculate the turbulence factor for the given altitude
		// http://quadratic.io/curve-between-points/
		float factor = 0.0000001f*Mathf.Pow(altitude, 2) + 0.00049f*altitude - 0.325f;// New long smooth curve
		return Mathf.Clamp01( factor );
	}
	
	
	/// <summary>
	/// Run at the end of mission or free-flight start: if the plane spawns on the ground, it
	/// presses the HUD brake toggle so the plane starts braked.
	/// </summary>
	void SetupWheelBrakes()
	{
		Airplane.State currentState= _airplane.GetCurrentState();
		if(currentState==Airplane.State.Taxing || currentState== Airplane.State.Landed)
		{
			_hudScreen.ToggleBrakes(); // after first frame press brakes
		}
	}
	
	//Set the game state
    private void Awake()
    {
		// Reset here because Pause mutes the listener and sets volume 0, and a level load starts
		// unpaused.
		AudioListener.volume=1f;
		GameTime.Resume();
		
        // Baseline for CheckEnoughtCoins; it must be read before any reward in this level adds
        // currency.
        _startSoftCurrency = App.User.SoftCurrency;		
		_pauseScreen.EventCalibrate += Calibrate;
		_pauseScreen.EventExitMission += ExitMission;
		_pauseScreen.EventRestartMission += RestartMission;
		_pauseScreen.EventTogglePause += ToglePauseGame;
		_pauseScreen.EventSetControlArcade += SetControlArcade;
		_pauseScreen.EventSetControlSimulation += SetControlSimulation;
		_hudScreen.EventThrottleChanged += ThrottleChanged;
		_hudScreen.EventToggleEngines += ToggleEngines;
		_hudScreen.EventToggleBrakes += ToggleBrakes;
		_hudScreen.EventToggleLandingGear += ToggleLandingGear;
		_hudScreen.EventRudderChanged += RudderChanged;
		_hudScreen.EventTogglePause += ToglePauseGame;
		_hudScreen.EventDropPressed += DropPressed;
		_hudScreen.EventToggleTimeScale += ToggleTimeScale;
		_hudScreen.EventPowerUpButtonPressed += TogglePowerUp;
		_missionCompleteScreen.EventContinue += MissionContinue;
		_missionFailScreen.EventContinue += ExitMission;
		_missionFailScreen.EventRestartMission += RestartMission;
		_missionFailScreen.EventRetryMission += RetryMission;
		
		_checkpointController.OnEnterCheckpoint += OnEnterCheckpoint;
		
		// The scene is expected to hold a MissionController or a FreeFlightController; the later
		// mission branch takes precedence if both are found.
		_missionController = FindObjectOfType<MissionController>();
		_freeFlightController = FindObjectOfType<FreeFlightController>();
		_airplaneSpawner = FindObjectOfType<AirplaneSpawner>();
		_mapBounds = FindObjectOfType<MapBounds>();
		
		// Captured once; PauseLogic, ResumeLogic and RetryMission pause and resume exactly these
		// AI movers.
		_movingObjects = FindObjectsOfType<FollowTrackAI>();
		
		_balloonManager = FindObjectOfType<BalloonManager>();
		_airCurrents = FindObjectOfType<PushUpAirCurrents>();
		_rain = FindObjectOfType<Rain>();	
		
	
		_audioSource = GetComponent<AudioSource>();
		
		//Tutorial start triggers
		_tutorial1EndTrigger = new TriggerHelper();
		_tutorial1EndTrigger.ResultEvent += OnTutorial1Trigger;
		
		_tutorial2StartTrigger = new TriggerHelper();
		_tutorial2StartTrigger.ResultEvent += OnTutorial2Trigger;
		
		_tutorial3StartTrigger = new TriggerHelper();
		_tutorial3StartTrigger.ResultEvent += OnTutorial3Trigger;
		
		_tutorial4StartTrigger = new TriggerHelper();
		_tutorial4StartTrigger.ResultEvent += OnTutorial4Trigger;
		
		_tutorial5StartTrigger = new TriggerHelper();
		_tutorial5StartTrigger.ResultEvent += OnTutorial5Trigger;
		
		_tutorial6StartTrigger = new TriggerHelper();
		_tutorial6StartTrigger.ResultEvent += OnTutorial6Trigger;
		
		_tutorial7StartTrigger = new TriggerHelper();
		_tutorial7StartTrigger.ResultEvent += OnTutorial7Trigger;
		
		_tutorial8StartTrigger = new TriggerHelper();
		_tutorial8StartTrigger.ResultEvent += OnTutorial8Trigger;
		
		_tutorial9StartTrigger = new TriggerHelper();
		_tutorial9StartTrigger.ResultEvent += OnTutorial9Trigger;
		
		_tutorial10StartTrigger = new TriggerHelper();
		_tutorial10StartTrigger.ResultEvent += OnTutorial10Trigger;
		
		
		_achievementTrigger = new TriggerHelper();
		_achievementTrigger.ResultEvent += OnAchievementTrigger;
		
		// Bounds events drive the out-of-bounds countdown: OutOfBounds arms it and BackToBounds
		// cancels it.
		if(_mapBounds != null)
		{			
			_mapBounds.EventOutOfBounds += OutOfBounds;
			_mapBounds.EventBackToBounds += BackToBounds;
		}
		
		_radio.DisplayMessageEvent += OnRadioMessage;
		
		// Region streaming is set up only when a SpacePartition exists and carries subdivision
		// data; the four region lists are created together with the navigator, and UpdateDiff
		// relies on them existing.
		SpacePartition spPartition = FindObjectOfType<SpacePartition>();
    	if(spPartition != null)
   		{
       		_subdivisionData = spPartition.SubdivisionData;
			
   		  	if(_subdivisionData != null)
       		{
		        _navigator = new SpaceSubdivisionNavigator(_subdivisionData);
				_navigator.EventRegionsChanged += OnRegionsChanged;
       		  	_surroundingRegions = new List<SpaceSubdivisionData.SubdivisionRegion>();
       		  	_lastSurroundingRegions = new List<SpaceSubdivisionData.SubdivisionRegion>();
		   		_regionsDiffIn = new List<SpaceSubdivisionData.SubdivisionRegion>();
		   		_regionsDiffOut = new List<SpaceSubdivisionData.SubdivisionRegion>();
       		}
   		}
		
		// Snapshot of all radar-visible objects at load; free-flight objectives later toggle their
		// enabled flags to show only the active spot.
		_visibleOnRadar = new List<VisibleOnRadar>(FindObjectsOfType<VisibleOnRadar>());
		
		if(_missionController)
		{
            _missionController.EventMissionCompleted += MissionCompleted;
			_missionController.EventObjectiveCompleted += ObjectiveCompleted;
			_missionController.EventObjectiveStarted += ObjectiveStarted;
			_missionController.EventObjectiveTimeOut += ObjectiveTimeOut;
			_missionController.EventMissionTimeOut += MissionTimeOut;
            _missionController.EventStarCollected += StarCollected;
			
			// Race and wing-walking fail events are subscribed only for those mission kinds.
			if(_missionController.IsRace)
			{
				_missionController.EventObjectiveFailRace += MissionFail;
				_missionController.EventChangedRacePosition += ChangedRacePosition;
			}
			
			if(_missionController.IsWingWalking)
			{
				_missionController.EventObjectiveFailWing += MissionFailWing;
			}
			
			// Radar gets the mission's objectives and view scale; the free-flight branch below
			// passes no objectives and a scale of 1.
			_hudScreen.Setup(_missionController.Objectives, _visibleOnRadar,_missionController.RadarViewScale);

			_hudScreen.SetTargetFocusState(false);
		}
		else if(_freeFlightController)
		{
			_freeFlightController.EventObjectiveCompleted += FreeflightObjectiveCompleted;
			_freeFlightController.EventObjectiveStarted += FreeflightObjectiveStarted;
			_freeFlightController.EventObjectiveTimeOut += FreeflightObjectiveTimeOut;
			_freeFlightController.EventObjectiveProgress += FreeflightObjectiveProgress;
			_freeFlightController.EventObjectiveProgressPrepare += FreeflightObjectiveProgressPrepare;
			_freeFlightController.EventSpotsLoaded += MissionSpotsLoaded;
			
			
			_freeFlightMissionScreen.EventMissionSelected += StartFreeFlightMission;
			
			// The glider "fly again" button is wired only when the selected airplane is a glider.
			if(App.User.SelectedAirplane.IsGlider)
			{
				_hudScreen.EventGliderFlyAgainPressed += ResetGliderFreeFlight;
			}
			
			
			_hudScreen.Setup(null, _visibleOnRadar,1);

			_hudScreen.SetTargetFocusState(false);
		}
		
		
		if(_balloonManager != null)
		{
			_balloonManager.EventBalloonAquired += BalloonCollected;
		}
		
		// Encodes region and level into one number as 10 * region + level, e.g. region 1 level 1
		// gives 11. The tutorial checks compare against 0, 1, 3 and 11.
		_currentLevelNumber = 10*App.User.Regions.Selected.Number + App.User.Regions.SelectedLevel.Number;
		
		
		App.LevelLoaded += LevelLoaded;
		
		if(Camera.main != null)
		{
			// Uses per-layer cull distances from the quality settings, measured spherically from
			// the camera.
			Camera.main.layerCullSpherical = true;
			
			Camera.main.layerCullDistances = App.Quality.TerrainDetailLayerDistances;
		}
    }
	
	/// <summary>
	/// Runs when App reports the level loaded. Tips are enabled only for the listed tutorial level
	/// numbers or in free flight. It kicks off the matching overview coroutine, then places
	/// balloons and air currents.
	/// </summary>
	private void LevelLoaded(string name, int number) {
		TipSystemManager.Enabled = (_currentLevelNumber == 0 || _currentLevelNumber == 1 || _currentLevelNumber == 2 || _currentLevelNumber == 3 || _currentLevelNumber == 11 || _freeFlightController != null);
		
		if(App.SavedObjectives != null)
		{
			_returningFromSave = true;
		}
		
		if(_missionController != null)
		{
			// StartCoroutine runs the overview synchronously up to its first yield, so the
			// airplane is spawned before the lines below execute.
			StartCoroutine( MissionOverview() );
		}
		if(_freeFlightController != null)
		{
			StartCoroutine( FreeFlightOverview() );
			AnalyticsWrapper.StartFreeFlight(0f, App.User.TotalLoons);
		}
		if(_balloonManager!=null)
		{
			_balloonManager.PlaceLoonsRandom();
		}
		// Air currents and the free-flight mission window are used only with a glider; for other
		// airplanes every current is deactivated.
		if(_airCurrents != null && App.User.SelectedAirplane.IsGlider)
		{
			_freeFlightMissionScreen.ShowWindow(true);
			_airCurrents.PlaceCurrentsRandom();
		}
		else if(_airCurrents != null)
		{			
			_airCurrents.DeactivateAllCurrents();
		}
		// The first saved objective's _from field names the spot to restore. FreeFlightOverview
		// has already read App.SavedObjectives during its synchronous first segment, so clearing
		// it here means the save is consumed only once.
		if( _returningFromSave )
		{
			List<FreeFlightObjective> list = _freeFlightController.GetMissionSpot(App.SavedObjectives[0]._from).RestoreObjectives(App.SavedObjectives, _freeFlightController);
			if(list.Count > 0)
			{
				_freeFlightMissionScreen.SetUpList(list);
				_freeFlightMissionScreen.ShowWindow(true);
			}
			
			App.SavedObjectives = null;
		}
    }

	/// <summary>
	/// Undoes the Awake subscriptions for the screens and the base mission events, and resets the
	/// global time scale that ToggleTimeScale may have raised.
	/// </summary>
	void OnDisable()
    {
		_pauseScreen.EventCalibrate -= Calibrate;
		_pauseScreen.EventExitMission -= ExitMission;
		_pauseScreen.EventRestartMission -= RestartMission;
		_pauseScreen.EventTogglePause -= ToglePauseGame;
		_pauseScreen.EventSetControlArcade -= SetControlArcade;
		_pauseScreen.EventSetControlSimulation -= SetControlSimulation;
		_hudScreen.EventThrottleChanged -= ThrottleChanged;
		_hudScreen.EventToggleEngines -= ToggleEngines;
		_hudScreen.EventToggleBrakes -= ToggleBrakes;
		_hudScreen.EventToggleLandingGear -= ToggleLandingGear;
		_hudScreen.EventRudderChanged -= RudderChanged;
		_hudScreen.EventTogglePause -= ToglePauseGame;
		_hudScreen.EventDropPressed -= DropPressed;
		_hudScreen.EventToggleTimeScale -= ToggleTimeScale;
		_hudScreen.EventPowerUpButtonPressed -= TogglePowerUp;
		Time.timeScale = 1f;
		_missionCompleteScreen.EventContinue -= MissionContinue;
		_missionFailScreen.EventContinue -= ExitMission;
		_missionFailScreen.EventRestartMission -= RestartMission;
		_missionFailScreen.EventRetryMission -= RetryMission;

        if (_missionController) {
			_missionController.EventMissionCompleted -= MissionCompleted;
			_missionController.EventObjectiveCompleted -= ObjectiveCompleted;
			_missionController.EventObjectiveStarted -= ObjectiveStarted;
			_missionController.EventObjectiveTimeOut -= ObjectiveTimeOut;
			_missionController.EventMissionTimeOut -= MissionTimeOut;
        }
		
		App.LevelLoaded -= LevelLoaded;
    }

    //Starting the actual mission
	void StartMission()
	{
		
		// Clears the brake-alert landing latch so the alert logic in Update starts fresh for this
		// run.
		_landing = false;
		
		_missionController.StartMission();
		
		// The timer label is shown only for timed missions and starts at the mission's current
		// remaining time.
		_hudScreen.SetTargetTimeVisible (_missionController.IsTimedMission);
		if(_missionController.IsTimedMission)
		{
			_hudScreen.SetTargetTime(_missionController.RemaningTime);
		}
		
		if(_missionController.IsWingWalking)
		{
			_hudScreen.SetWingAngleState(true, _missionController.MaxWingAngle);
		}
		
		// Glider missions hook every air-current trigger to the HUD wind indicator and disable the
		// throttle control.
		if(App.User.SelectedAirplane.IsGlider)
		{
			PushUpAirTrigger[] airTriggers = FindObjectsOfType<PushUpAirTrigger>();
			foreach(PushUpAirTrigger trigger in airTriggers)
			{
				trigger.EventEnterAirCurrent += EnterAirCurrent;
				trigger.EventExitAirCurrent += ExitAirCurrent;
			}
			_hudScreen.SetThrottleState(false);
		}
		
		_hudScreen.SetLandingGearButtonActive(!App.User.SelectedAirplane.FixedLandingGear);
		
		_hudScreen.SetMaxRelativeAltitude(_missionController.MaxAllowedAltitude);
		UpdateRadar();
		
		_hudScreen.SetupPowerup( App.User.SelectedAirplane.PowerupData );

		// On level 0 with the HoldDevice tip not done, the HUD stays hidden while the takeoff
		// tutorial runs; StartAccelerateTutorial shows it after 3 seconds. Otherwise the HUD shows
		// now, and races begin their countdown.
		if(_currentLevelNumber == 0 && !TipSystemManager.IsTipDone("HoldDevice"))
		{			
			StartTakeOffTutorial();
		}
		else
		{
			ShowHud();
		
			if(_missionController.IsRace)
			{
				_hudScreen.StartRaceCountdown(3, 0);
			}
		}
		// Weather and altitude watchers start only after the mission is live, since each one
		// checks the controller and airplane at setup.
		SetupTurbulence();
		SetupCrosswind();
		SetupAltitudeCheck();
		
		SetupWheelBrakes();
		
	}
	
	/// <summary>
	/// Shows the HoldDevice tip at once, hides it at 3 s, and at the same 3 s moves on to the
	/// accelerate step, which also reveals the HUD.
	/// </summary>
	void StartTakeOffTutorial()
	{
		TipSystemManager.ShowTip ("HoldDevice", 0);
		TipSystemManager.Hide("HoldDevice", 3);
		Invoke ("StartAccelerateTutorial", 3);
	}
	
	void StartAccelerateTutorial()
	{
		if(!TipSystemManager.IsTipDone("Accelerate") && _currentLevelNumber == 0)
		{
			TipSystemManager.ShowTip ("Accelerate", 1);
		}
		ShowHud();
	}
	
	/// <summary>
	/// Free-flight counterpart of StartMission: it hides the mission-only HUD elements, queues
	/// three radio messages (the last one depends on whether the plane is a glider), and schedules
	/// the intro and "leave" tips.
	/// </summary>
	void StartFreeFlight()
	{
		_landing = false;
		_hudScreen.SetTargetTimeVisible (false);
		
		_hudScreen.SetTargetDistanceVisible (false);
		_hudScreen.SetTargetFocusState(false);
		
		_hudScreen.SetMissionProgressVisible(false);
		_hudScreen.SetLandingGearButtonActive( ! App.User.SelectedAirplane.FixedLandingGear );
		
		RadioMsg msg1 = ScriptableObject.CreateInstance<RadioMsg>();
		msg1.Init("FreeFlightRadioMessage1_1", 10, false, false, false, false);
		_radio.EnqueueMsg(msg1);
		
		RadioMsg msg2 = ScriptableObject.CreateInstance<RadioMsg>();
		msg2.Init("FreeFlightRadioMessage1_2", 10, false, false, false, false);
		_radio.EnqueueMsg(msg2);
		
		RadioMsg msg3 = ScriptableObject.CreateInstance<RadioMsg>();
		string msg = "FreeFlightRadioMessage1_3";
		if(App.User.SelectedAirplane.IsGlider)
		{
			msg = "FreeFlightRadioMessage1_4";
		}
		msg3.Init(msg, 60, false, true, false, false);
		_radio.EnqueueMsg(msg3);
		
		UpdateRadar();
		
		ShowHud();
		SetupWheelBrakes(); // for example in Glider starts on ground with brakes on
		
		if(App.User.SelectedAirplane.IsGlider)
		{
			PushUpAirTrigger[] airTriggers = FindObjectsOfType<PushUpAirTrigger>();
			foreach(PushUpAirTrigger trigger in airTriggers)
			{
				trigger.EventEnterAirCurrent += EnterAirCurrent;
				trigger.EventExitAirCurrent += ExitAirCurrent;
			}
			_hudScreen.SetThrottleState(false);
		}
		
		string tipTag = "FreeFlight";
		if(App.User.SelectedAirplane.IsGlider)
		{
			tipTag += "Glider";
		}
		// The intro tip key gains a Glider suffix for gliders; it shows at 0 s and hides at 5 s,
		// and the leave tip shows from 30 s to 35 s.
		TipSystemManager.ShowTip(tipTag, 0);
		TipSystemManager.Hide(tipTag, 5);
		
		TipSystemManager.ShowTip("FreeFlightLeaveTip", 30);
		TipSystemManager.Hide("FreeFlightLeaveTip", 35);
		_hudScreen.SetupPowerup( App.User.SelectedAirplane.PowerupData );
	}
	
	/// <summary>
	/// If the selected airplane's assets are not ready, requests them and returns to mode select
	/// without assigning _airplane. Otherwise it spawns the plane, subscribes to its events, starts
	/// the engines and applies the user's control type.
	/// </summary>
	void SpawnAirplane(Transform spawnPoint)
	{
		if(App.User.SelectedAirplane.IsReady == false)
		{
			App.User.SelectedAirplane.Request();
			Debug.LogWarning ("[Bundles] Selected plane is not ready. Returning to Region selection.");
			App.GotoModeSelect( App.User.Regions.Selected ); //one bug-workaround: level reloads and spawns a new plane while downloading bundles 
			return;
		}
		
		_airplane = _airplaneSpawner.SpawnAirplane(App.User.SelectedAirplane, spawnPoint);
		_airplane.EventStateChanged += AiplaneStateChanged;
		_airplane.EventEnterDropZone += AiplaneEnterDropZone;
		_airplane.EventExitDropZone += AiplaneExitDropZone;
		_airplane.EventObjectDropped += AiplaneObjectDropped;
		
		_airplane.StartEngines();
		if(App.User.ControlTypeArcade) SetControlArcade(); else SetControlSimulation();
		
		//Disable the plane while the tutorial message is 'Hold the device to approach an angle'
		if (!TipSystemManager.IsTipDone("Accelerate") && _currentLevelNumber == 0)
		{
			_airplane.SteerEnabled = false;
			_airplane.AileronEnabled = false;
			_airplane.RudderEnabled = false;
			_airplane.ElevatorEnabled = false;
		}
	}
	
	/// <summary>
	/// Called by the navigator when the surrounding region set changes; it rebuilds the in and out
	/// work lists.
	/// </summary>
	private void OnRegionsChanged()
  	{
  		UpdateDiff();
  	}

	/// <summary>
	/// Returns pooled instances for elements of regions that left the surrounding set, resuming
	/// from the saved cursor. Elements whose Instance is already null are skipped without using the
	/// budget: the loop end is pushed one further so the frame still handles up to
	/// _InOutAmountPerFrame real removals.
	/// </summary>
	private void ProcessOut()
	{
		int count = 0;
		while(_currentOutRegionIndex < _regionsDiffOut.Count)
		{			
		  	SpaceSubdivisionData.SubdivisionRegion region = _regionsDiffOut[_currentOutRegionIndex];
			
			// Example: a region of 25 elements, cursor 0, count 0 gives end 10; if element 3 is
			// already empty, end becomes 11, so the frame stops after 10 removals at cursor 11,
			// and the next frame continues from there.
			int end = Mathf.Clamp(_currentOutElementIndex + _InOutAmountPerFrame - count, 0, region.Elements.Count);
			while(_currentOutElementIndex < end)
			{
				SpaceSubdivisionData.SubdivisionElement e = region.Elements[_currentOutElementIndex];
				if(e.Instance == null)
				{
					end = Mathf.Clamp(end+1, 0, region.Elements.Count);
					_currentOutElementIndex++;
					continue;
				}
				
				SceneGameObjectPool.Pool.Destroy(e.Instance);
                e.Instance = null;
				
				_currentOutElementIndex++;
				count++;
			}
			
			// When a region is finished, the cursor moves to the next region. This also happens in
			// the same frame the budget runs out, so the next call never revisits a finished
			// region.
			if(_currentOutElementIndex == region.Elements.Count)
			{
				_currentOutElementIndex = 0;
				_currentOutRegionIndex++;
			}
			
			if(count == _InOutAmountPerFrame)
			{
				break;
			}	
		}
	}
	
	/// <summary>
	/// Mirror of ProcessOut for regions entering the surrounding set: it instantiates pooled copies
	/// at each element's stored position and rotation. Elements that already have an instance are
	/// skipped without using the budget, which matters because UpdateDiff queues every surrounding
	/// region, including ones already loaded.
	/// </summary>
	private void ProcessIn()
	{
		int count = 0;

		while(_currentInRegionIndex < _regionsDiffIn.Count)
		{
		  	SpaceSubdivisionData.SubdivisionRegion region = _regionsDiffIn[_currentInRegionIndex];
			
			int end = Mathf.Clamp(_currentInElementIndex + _InOutAmountPerFrame - count, 0, region.Elements.Count);			
			while( _currentInElementIndex < end)
			{
				SpaceSubdivisionData.SubdivisionElement e = region.Elements[_currentInElementIndex];
                if(e.Instance != null)
				{
					end = Mathf.Clamp(end+1, 0, region.Elements.Count);
					_currentInElementIndex++;
					continue;
				}
			  
                e.Instance = SceneGameObjectPool.Pool.Instantiate(e.Object, e.Position, e.Rotation) as GameObject;
               
            	_currentInElementIndex++;
                count++;
			}
			
			if(_currentInElementIndex == region.Elements.Count)
			{
				_currentInElementIndex = 0;
				_currentInRegionIndex++;
			}
			
			
			if(count == _InOutAmountPerFrame)
			{
				break;
			}	
		}
	}
	
	/// <summary>
	/// Rebuilds the streaming work lists. The out list is replaced only when ProcessOut has
	/// finished it; otherwise newly left regions are appended and the running cursor continues. The
	/// in list is always restarted from all current surrounding regions. Finally the current set
	/// becomes the last set for the next comparison.
	/// </summary>
	private void UpdateDiff()
	{
		
		//mark to destroy lastframe left routines
		if(_currentOutRegionIndex==_regionsDiffOut.Count)
		{
			//Clear the elements to destroy
			_regionsDiffOut.Clear();
			
			//reset the marking indexes
			_currentOutElementIndex = 0;
			_currentOutRegionIndex=0;//start at first region elements (like the indexPath[section][rows])
		}
		
		//Clear the elements to instantiate
		_regionsDiffIn.Clear();
		
		//reset the instanciatin indexes
		_currentInElementIndex = 0;
		_currentInRegionIndex=0;//start at first region elements (like the indexPath[section][rows])
		
	    // diffIn = surround
	    
	    if(_surroundingRegions != null)
	    {
		    // Queues every surrounding region, not just newly entered ones; ProcessIn skips
		    // elements that already have instances.
		    foreach(SpaceSubdivisionData.SubdivisionRegion region in _surroundingRegions)
		    {
		   		_regionsDiffIn.Add(region);
		    }
	    }
	    
	    // diffOut = lastSurround - surround
	    // regions in the last surrounding not contained in the new one
	    if(_lastSurroundingRegions != null)
	    {
	    	// A region is removed only if it was surrounding last time and is not surrounding now;
	    	// if there is no current set, every previous region is removed.
	    	foreach(SpaceSubdivisionData.SubdivisionRegion region in _lastSurroundingRegions)
		    {
				if(_surroundingRegions == null || !_surroundingRegions.Contains(region))
				{
					_regionsDiffOut.Add(region);
				}
		    }
	    }
	
	   // update last surround
	   
	    _lastSurroundingRegions.Clear ();
	    if(_surroundingRegions != null)
		{
	    	_lastSurroundingRegions.AddRange(_surroundingRegions);
		}
	}
	
	/// <summary>
	/// Free-flight intro: it places the main camera at the overview point, picks a random start
	/// spot (or the saved spot when returning from a save), spawns and configures the airplane,
	/// then fades to the cockpit camera. When returning from a save, the 2.5 s wait and
	/// fade-to-black are skipped.
	/// </summary>
	IEnumerator FreeFlightOverview()
	{
		Camera.main.transform.position = _freeFlightController.OverviewCameraPosition.position;
		Camera.main.transform.rotation = _freeFlightController.OverviewCameraPosition.rotation;
		
		MissionSpot spot;
		if(!_returningFromSave)
		{
			_homeScreen.Show();
			_homeScreen.SetLocationDescription (((MissionData)App.User.Regions.SelectedLevel).Location);
			spot = _freeFlightController.RandomMissionSpot;
		}
		else
		{
			spot = _freeFlightController.GetMissionSpot(App.SavedObjectives[0]._from);
		}
		
		
		SpawnAirplane(spot.AirplaneSpawnPoint);
		// Amphibious planes starting at a water spot toggle the landing gear once from its spawned
		// state; water planes hide the brake controls entirely.
		if(spot.SpotType == MissionSpot.SpotPlaceType.Water && App.User.SelectedAirplane.IsAmphibius)
		{
			_hudScreen.ToggleLandingGear();
		}
		if(App.User.SelectedAirplane.IsWater)
		{
			_hudScreen.SetBreaksGroupState(false);
		}
		// Gliders start from the stored airplane snapshot with full throttle, set on both the
		// controller and the HUD, and toggle the landing gear once unless it is fixed.
		if(App.User.SelectedAirplane.IsGlider)
		{
			_airplane.RestoreSnapshot(_freeFlightController.AirplaneStart.AirplaneSnapshot);
			ThrottleChanged(1);
			_hudScreen.SetThrottle(1);
			if(!App.User.SelectedAirplane.FixedLandingGear)
			{
				_hudScreen.ToggleLandingGear();
			}
		}
		_mapBounds.SetTarget(_airplane.transform);
		_freeFlightController.Init( _airplane );
		
		_checkpointController.Init( _airplane );
		
		// Clears any mission the start spot holds, so the player does not begin parked on an
		// active coin or objective spot.
		spot.ClearMission();
		
		// Hide loading screen.
		if(!_returningFromSave)
		{
			yield return new WaitForSeconds(2.5f);
			yield return App.ScreenOverlay.FadeToBlack();
		}
		_homeScreen.Hide();
		
		StartFreeFlight();
		_airplane.Aircraft.ChangeCamera();
		_airplane.Aircraft.AircraftCamera.Reset();
		
		
		if(_rain != null)
		{
			_rain.InitAirplaneRain(_airplane);
		}
		
		yield return App.ScreenOverlay.FadeFromBlack();
	}
	
	/// <summary>
	/// Mission intro: it shows the home screen over the overview camera, spawns and initialises the
	/// airplane at the mission spawn point, and optionally restores a mid-air snapshot. After 2.5 s
	/// it fades to black, starts the mission and fades back in on the aircraft camera.
	/// </summary>
	IEnumerator MissionOverview()
	{
		Camera.main.transform.position = _missionController.OverviewCameraPosition.position;
		Camera.main.transform.rotation = _missionController.OverviewCameraPosition.rotation;
		_homeScreen.Show();
		_homeScreen.SetLocationDescription (((MissionData)App.User.Regions.SelectedLevel).Location);
		
		SpawnAirplane(_missionController.AirplaneSpawnPoint);
		_missionController.Init( _airplane );
		if(App.User.SelectedAirplane.IsWater)
		{
			_hudScreen.SetBreaksGroupState(false);
		}
		// A mission with an AirplaneState starts from that snapshot with full throttle and the
		// gear toggled once, unless the gear is fixed.
		if(_missionController.AirplaneState != null)
		{
			_airplane.RestoreSnapshot(_missionController.AirplaneState.AirplaneSnapshot);
			ThrottleChanged(1);
			_hudScreen.SetThrottle(1);
			if(!App.User.SelectedAirplane.FixedLandingGear)
			{
				_hudScreen.ToggleLandingGear();
			}
		}
		_mapBounds.SetTarget(_airplane.transform);
		
		_checkpointController.Init( _airplane );
		
		if(_missionController!=null && _airplane != null && _missionController.LoudWindSound)
		{
			_strongWindAudio.Play();
		}

		// Hide loading screen.
		yield return new WaitForSeconds(2.5f);
        yield return App.ScreenOverlay.FadeToBlack();
		_homeScreen.Hide();
		
		
		StartMission();
		_airplane.Aircraft.ChangeCamera();
		_airplane.Aircraft.AircraftCamera.Reset();
		
		
		if(_rain != null)
		{
			_rain.InitAirplaneRain(_airplane);
		}
		
		yield return App.ScreenOverlay.FadeFromBlack();
	}
	
	/// <summary>
	/// Without a cutscene camera, it freezes gameplay and shows the completion screen at once.
	/// Otherwise it moves the plane between the cutscene points over 2.5 s, views it from the fixed
	/// cutscene camera with the HUD hidden, and shows the screen after a 2.5 s wait. The radio
	/// queue is cleared on both paths.
	/// </summary>
	private IEnumerator EndMissionCutscene(bool star1,
        bool star2,
        bool star3, int reward, int videoReward, int previousXP, int xpReward)
	{
		if(_missionController.EndCutseneCameraPosition == null)
		{
			PauseLogic();
            _missionCompleteScreen.Show(star1, star2, star3, reward, videoReward, previousXP, xpReward);
		}
		else
		{
			// Move airplane and camera to desired cutsene location.
			_airplane.StartCutseneState(_missionController.EndCutseneStartPosition, _missionController.EndCutseneEndPosition, 2.5f);
			_airplane.Aircraft.DisableAllCameras();
	        Camera.main.transform.position = _missionController.EndCutseneCameraPosition.position;
	        Camera.main.transform.rotation = _missionController.EndCutseneCameraPosition.rotation;
			// Hide Hud
			_hudScreen.Hide();
			
			if(_rain != null)
			{
				_rain.InitCameraRain();
			}
			
	        // Wait a bit.
	        yield return new WaitForSeconds(2.5f);
	        PauseLogic();
            _missionCompleteScreen.Show(star1, star2, star3, reward, videoReward, previousXP, xpReward);
		}
		
		_radio.Clear();
	}

	/// <summary>
	/// Swapping control type replaces _airPlaneController, which every input handler below forwards
	/// to, so these must run after SpawnAirplane.
	/// </summary>
	void SetControlArcade()
	{
		_airPlaneController = _airplaneSpawner.SetControlType<ArcadeAirplaneController>(_airplane);
		_hudScreen.ShowRudder(false);
	}

	void SetControlSimulation()
	{
		_airPlaneController = _airplaneSpawner.SetControlType<SimulationAirplaneController>(_airplane);
		_hudScreen.ShowRudder(false);
	}
	
	void SetControlKeyboard()
	{
		_airPlaneController = _airplaneSpawner.SetControlType<KeyboardAirplaneController>(_airplane);
		_hudScreen.ShowRudder(true);
	}

	/// <summary>
	/// Forwards throttle to the controller. Adding throttle while landed with brakes on presses the
	/// HUD brake toggle, so the plane can roll. It also feeds the throttle level to the accelerate
	/// tip (above 0.8) and the slow-down tip (below 0.2, only after tutorial 5 has fired).
	/// </summary>
	private void ThrottleChanged(float value)
	{
		_airPlaneController.SetThrottle(value);
		
		if(value > 0 && _airplane.GetCurrentState()==Airplane.State.Landed && _airplane.BrakesEnabled)
		{
			_hudScreen.ToggleBrakes();
		}
		
		_tutorial1EndTrigger.CheckCondition(value>0.8f);


		_tutorial7StartTrigger.CheckCondition(_tutorial5StartTrigger.Activated && value<0.2f);
	}

	private void RudderChanged(float value)
	{
		_airPlaneController.SetRudder(value);
	}

	private void ToggleEngines(bool enabled)
	{
		if (enabled)
			_airPlaneController.StartEngines();
		else
			_airPlaneController.StopEngines();
	}

	/// <summary>
	/// While _landing is set, the brake alert mirrors the brake state: applying the brakes clears
	/// it and releasing them raises it again.
	/// </summary>
	private void ToggleBrakes(bool enabled)
	{
		if (enabled)
		{
			_airPlaneController.ActivateWheelsBrake();
			
			// Deactivate DANGER ALERT
			if(_landing)
			{
				_hudScreen.SetBreakAlertState(false);
			}
		}
		else
		{
			_airPlaneController.ReleaseWheelsBrake();
			// reset DANGER ALERT
			if(_landing)
			{
				_hudScreen.SetBreakAlertState(true);
			}
		}
	}
	
	private void TogglePowerUp()
	{
		_airPlaneController.TogglePowerUp();
	}

	private void ToggleLandingGear(bool enabled)
	{
		if (enabled)
		{
			_airPlaneController.OpenLandingGear();
		}
		else
		{
			_airPlaneController.CloseLandingGear();
		}
	}

	void Calibrate()
	{
		_airPlaneController.Calibrate();
	}

	/// <summary>
	/// A crashed plane leaving the map does not start a countdown. Otherwise the timer is reset to
	/// the full _outOfBoundsTime each time the plane exits.
	/// </summary>
	void OutOfBounds()
	{
		if(_airplane.GetCurrentState() != Airplane.State.Crashed)
		{
			_remaning = _outOfBoundsTime;
			
			_outOfBounds = true;
			_warningOutOfBounds.Show();
		}
	}
	
	void BackToBounds()
	{
		_outOfBounds = false;
		_warningOutOfBounds.Hide();
	}
	
	/// <summary>
	/// Turbulence stops in any state other than Flying, while crosswind also survives Landing. A
	/// crash freezes play and hides the HUD at once, and the fail screen follows 2 s later through
	/// Invoke.
	/// </summary>
	void AiplaneStateChanged(Airplane aiplane, Airplane.State previous, Airplane.State current)
	{
		if(current != Airplane.State.Flying)
		{
			_turbulence = false;
		}
		
		if(_crosswind)
		{
			if(current != Airplane.State.Flying && current != Airplane.State.Landing)
			{
				_crosswind = false;
			}
		}
		
		if(current == Airplane.State.Crashed)
		{
			PauseLogic();
			_hudScreen.Hide();

			//Delaying crash effect to let the camera interpolate
			//necessary to play a music event
            Invoke("ShowMissionFailCrash", 2.0f);
		}
		else if (current == Airplane.State.LandingReduceSpeed)
		{
			// The automatic speed reduction on landing zeroes throttle on the HUD and on the
			// controller, which also runs the tutorial checks in ThrottleChanged.
			_hudScreen.SetThrottle(0f);
			ThrottleChanged(0f);
		}
	}
	
	void AiplaneEnterDropZone()
	{
		_hudScreen.SetDropButtonActive(true);
	}
	
	void AiplaneExitDropZone()
	{
		_hudScreen.SetDropButtonActive(false);
	}
	
	public void AiplaneObjectDropped(DropObject dropObject)
	{
		_hudScreen.SetDropButtonActive(false);
	}

	/// <summary>
	/// Order matters here: XP is read before ApplyXpReward changes it, so the screen can show the
	/// gain; currency and the level win are applied before CheckRegionUnlocked, which reads
	/// completion and star totals; the save follows all of them.
	/// </summary>
	public void MissionCompleted()
	{
		if(_missionController!=null && _airplane != null && _missionController.LoudWindSound)
		{
			_strongWindAudio.Stop();
		}
		
		_hudScreen.Hide();
		BackToBounds();
		
		// The first star is always earned on completion, the second needs at least one collected
		// star, and the third needs no retries.
		bool star1IsNew = true;
		bool star2IsNew = _collectedStars > 0;
		bool star3IsNew = _usedRetrys == 0;
		int oldXP = App.User.XP;
		int xpReward = ApplyXpReward();
		int reward = ApplyReward(star1IsNew,  star2IsNew, star3IsNew);
		
		int videoReward = 0;
		if(App.User.VideoRewardAvailable)
		{
			App.User.VideoRewardAvailable = false;
			// The video bonus is a fraction of the mission reward, rounded and floored at 0; e.g.
			// 0.5 * 120 gives 60. Using it clears VideoRewardAvailable.
			videoReward = Mathf.RoundToInt(App.Ads.VideoBonusPercentage * reward);
			videoReward = Mathf.Max(0, videoReward);
			App.User.SoftCurrency += videoReward;
		}

		CheckRegionUnlocked();
		App.SaveGame ();
		// PlayerPrefs.GetInt returns 0 for a missing key, so the first completion stores 1 in each
		// counter.
		int count = PlayerPrefs.GetInt("OneTimeOfferCount");
		PlayerPrefs.SetInt("OneTimeOfferCount", ++count);
		
		count = PlayerPrefs.GetInt("RouletteCount");
		PlayerPrefs.SetInt("RouletteCount", ++count);


		// Analytics
		AnalyticsWrapper.WinLevel(App.LastPlayedLevel.Level, App.LastPlayedLevel.Level.NumberOfStars, _usedRetrys);
		AnalyticsWrapper.CurrencyVariation("MissionReward", null, reward + videoReward);
		
	    StartCoroutine(EndMissionCutscene(star1IsNew,  star2IsNew, star3IsNew, reward, videoReward, oldXP, xpReward));
		
		App.User.HasCompletedMission = true;
		
	}

	/// <summary>
	/// A region unlocks either when its required level is completed or, if it names no such level,
	/// when the total star count reaches StarsNeeded. Already unlocked regions are left alone.
	/// </summary>
	private void CheckRegionUnlocked()
	{
		int starCount = App.User.TotalStars();
		foreach(RegionData region in App.User.Regions)
		{
			if(region.LevelRequiredToUnlock != null)
			{
				if(!region.IsUnlocked && region.LevelRequiredToUnlock.IsCompleted)
				{
					region.Unlock();
					_regionJustUnlocked = true;
				}
			}
			else
			{
				if(starCount >= region.StarsNeeded && !region.IsUnlocked)
				{
					region.Unlock();
					_regionJustUnlocked = true;
				}
			}
		}
	}
	/// <summary>
	/// Star bonuses are counted only for stars earned now that were not completed before, which is
	/// why Win is called after the checks. The returned total includes FixedReward and the
	/// ApplyRewardForStar amounts, but only FixedReward is added to SoftCurrency here.
	/// </summary>
	private int ApplyReward(bool star1, bool star2, bool star3)
	{
		MissionData missionData = (MissionData) App.User.Regions.SelectedLevel;
		int reward = missionData.FixedReward;
		
		
		if(star1 && !missionData.Star1IsCompleted)
		{
			reward += missionData.ApplyRewardForStar(0);
		}
		
		if(star2 && !missionData.Star2IsCompleted)
		{
			reward += missionData.ApplyRewardForStar(1);
		}
		
		if(star3 && !missionData.Star3IsCompleted)
		{
			reward += missionData.ApplyRewardForStar(2);
		}
		
		App.User.SoftCurrency += missionData.FixedReward;
		App.User.Regions.SelectedLevel.Win(star1, star2, star3);

		return reward;
	}
	
	/// <summary>
	/// The fixed XP is granted on every win; XpReward is added while the mission's xpAwarded is
	/// false. The sum goes straight onto the user's XP and is returned for the completion screen.
	/// </summary>
	private int ApplyXpReward()
	{
		MissionData missionData = (MissionData) App.User.Regions.SelectedLevel;
		int reward = missionData.FixedXpReward;
		if(!missionData.xpAwarded)
		{
			reward += missionData.XpReward;
		}
		
		App.User.XP += reward;

		return reward;
	}

	private void OnRadioMessage(RadioMsg msg)
	{
		_hudScreen.SetCurrentObjectiveDescription(msg.Message, msg.RadarAlert);
        _audioSource.PlayOneShot(_radioAudio);
	}

    /// <summary>
    /// Queues the objective's own radio messages, or a single message built from its description if
    /// it has none. It then configures the HUD: a countdown for timed objectives (except
    /// follow-target ones), a distance tracker for follow-target objectives, and a progress bar for
    /// progress objectives.
    /// </summary>
    void ObjectiveStarted(MissionObjective started)
	{
		_currentObjective = started;
		foreach(RadioMsg msg in started.RadioMessages)
		{
			_radio.EnqueueMsg(msg);
		}
		if(started.RadioMessages.Count == 0)
		{
			RadioMsg msg = ScriptableObject.CreateInstance<RadioMsg>();
			msg.Init(started.Description, 4, false, false, false, false);
			_radio.EnqueueMsg(msg);
		}
		
		_hudScreen.SetTargetDistanceVisible (false);
		if(started.IsTimedObjective && !(started is FollowTargetMissionObjective))
		{
			_hudScreen.SetTargetTimeVisible(true);
			_hudScreen.SetTargetTime(started.RemaningTime);
		}

		if( started is FollowTargetMissionObjective )
		{
			FollowTargetMissionObjective followObjective = started as FollowTargetMissionObjective;
			// The tracker compares the two transforms against the min and max distances and
			// tolerances; Update polls it through UpdateDistanceTotarget until the objective ends
			// or it reports Fail.
			_airplaneTracker = new FollowAirplaneTracker (_airplane.transform, followObjective.Target, followObjective.MinDistance, followObjective.MaxDistance,
				followObjective.ToleranceNear, followObjective.ToleranceFar);
			_hudScreen.SetTargetDistanceVisible(true);
			_hudScreen.SetTargetFocusState(true);
			UpdateDistanceTotarget();
		}

		_hudScreen.SetMissionProgressVisible(started.IsProgressMission);
		if(started.IsProgressMission)
		{
			_hudScreen.SetMissionProgress(_currentObjective.GetProgress());
		}
	}

	/// <summary>
	/// Drops the current objective and tracker so Update stops polling them, and falls back to the
	/// mission-level timer display.
	/// </summary>
	void ObjectiveCompleted(MissionObjective completed, MissionObjective next)
	{
		_currentObjective = null;
		_airplaneTracker = null;
		_hudScreen.SetTargetDistanceVisible (false);
		_hudScreen.SetTargetFocusState(false);
		if(completed.IsEngineFail)
		{
			_hudScreen.SetEngineFailLabelState(true);
		}
		else
		{
			_hudScreen.SetEngineFailLabelState(false);
		}
		
		_hudScreen.SetTargetTimeVisible(_missionController.IsTimedMission);
		
		//Analytics
		AnalyticsWrapper.ObjectiveCompleted(App.LastPlayedLevel.Level, completed.Number);
	}

	void EnterAirCurrent()
	{
		_hudScreen.SetGliderWindState(true);
	}
	
	void ExitAirCurrent()
	{
		_hudScreen.SetGliderWindState(false);
	}

	void ObjectiveTimeOut(MissionObjective objective)
	{
		_currentObjective = null;
		ShowMissionFailOutOfTime();
	}

	void MissionTimeOut()
	{
		ShowMissionFailOutOfTime();
	}
	
	/// <summary>
	/// Keeps the spot list for OnLandedSpotRandom and hooks each spot's landing and leave events.
	/// </summary>
	void MissionSpotsLoaded(List<MissionSpot> spots)
	{
		_spots = spots;
		foreach( MissionSpot spot in spots )
		{
			spot.LandedSpotEvent += OnLandedSpot;
			spot.LeaveSpotEvent += OnLeaveSpot;
		}
	}
	
	/// <summary>
	/// Grants currency and XP for a finished free-flight objective. LevelUp is attached only for
	/// the XP change made here, so a level-up popup appears only for this grant. Afterwards every
	/// radar target is visible again and the radio queue is reset to the idle free-flight messages.
	/// </summary>
	void FreeflightObjectiveCompleted(FreeFlightObjective objective)
	{
		App.User.SoftCurrency += objective.GetReward();
		
		int xp = App.User.Regions.Selected.FreeFlight.MissionXpReward;
		if(xp > 0)
		{
			App.User.EventLevelUP += LevelUp;
			App.User.XP += xp;
			App.User.EventLevelUP -= LevelUp;
		}
		
		App.SaveGame ();
		
		_hudScreen.ShowMissionCompleted(objective.GetReward(), xp);
		
		AnalyticsWrapper.CurrencyVariation("FreeflightMissionReward", null, objective.GetReward());
		CheckEnoughtCoins();
		
		foreach(VisibleOnRadar visible in _visibleOnRadar)
		{
			visible.enabled = true;
		}
		_hudScreen.ClearRadarObjectives();
		if(objective.IsProgressMission)
		{
			_hudScreen.SetPassengerCounterState(false);
		}
		
		_radio.Clear();
		
		RadioMsg msg = ScriptableObject.CreateInstance<RadioMsg>();
		msg.Init("FreeFlightRadioMessage1_5", 10, false, false, false, false);
		_radio.EnqueueMsg(msg);
		
		msg = ScriptableObject.CreateInstance<RadioMsg>();
		msg.Init("FreeFlightRadioMessage1_3", 30, false, true, false, false);
		_radio.EnqueueMsg(msg);
		
		AnalyticsWrapper.CompleteMissionFreeFlight(objective, 0);
				
	}
	
	/// <summary>
	/// The radar shows only the objective's mission spot while the objective runs.
	/// </summary>
	void FreeflightObjectiveStarted(FreeFlightObjective objective)
	{
		foreach(VisibleOnRadar visible in _visibleOnRadar)
		{
			visible.enabled = visible.gameObject == objective.MissionSpot.gameObject;
		}
		
		_hudScreen.AddFreeFlightObjective(objective);
		
		_radio.Clear();
		foreach(RadioMsg msg in objective.RadioMessages())
		{
			_radio.EnqueueMsg(msg);
		}
	}
	
	void FreeflightObjectiveTimeOut(FreeFlightObjective objective)
	{
		foreach(VisibleOnRadar visible in _visibleOnRadar)
		{
			visible.enabled = true;
		}
		_hudScreen.ClearRadarObjectives();
		if(objective.IsProgressMission)
		{
			_hudScreen.SetPassengerCounterState(false);
		}
		
	}
	
	/// <summary>
	/// The passenger flux popup uses the airplane's full capacity and is skipped once partial
	/// reaches total.
	/// </summary>
	void FreeflightObjectiveProgress(int partial, int total)
	{
		_hudScreen.UpdatePassengerCounter(partial, total);
		int capacity = App.User.SelectedAirplane.PassengersCapacity;
		if(partial != total)
		{
			_hudScreen.ShowPassengerFlux(capacity, false);
		}
	}
	
	void FreeflightObjectiveProgressPrepare(int partial)
	{
		_hudScreen.ShowPassengerFlux(partial, true);
	}
	
	//For Slow Platform
	public void OnLandedSpotRandom()
	{
		// Random.Range with ints excludes the upper bound, so any index from 0 to Count - 1 may be
		// picked.
		OnLandedSpot( _spots[ UnityEngine.Random.Range(0, _spots.Count) ] );
	}
	
	/// <summary>
	/// With no objective active, a coin spot pays the flight-time reward once and is cleared, and
	/// then any objectives the spot offers are listed in the mission window.
	/// </summary>
	void OnLandedSpot(MissionSpot spot)
	{
		if(App.User.SelectedAirplane.IsGlider)
		{
			_hudScreen.GliderFlyAgainState(true);
		}
		
		if(!_freeFlightController.IsObjectiveActive())
		{
			if(spot.CurrentType == MissionSpot.MissionType.Coin)
			{
				int reward = _freeFlightController.GetRewardFlightTime();
				App.User.SoftCurrency += reward;
				_hudScreen.GainedCash(reward);
				
				CheckEnoughtCoins();
	
				spot.ClearMission();
				
				AnalyticsWrapper.CurrencyVariation("FreeflightMissionReward", null, reward);
			}
			
			List<FreeFlightObjective> objectives = spot.GetObjectives();
			if(objectives.Count > 0)
			{
				_freeFlightMissionScreen.SetUpList(objectives);
				_freeFlightMissionScreen.ShowWindow(true);
			}
		}
		
		AnalyticsWrapper.AirportLandFreeFlight(spot);
	}
	
	void StartFreeFlightMission(FreeFlightObjective objective)
	{
		_freeFlightMissionScreen.HideWindow();
		
		_freeFlightController.StartObjective(objective);
		
		if(objective.IsProgressMission)
		{
			_hudScreen.SetPassengerCounterState(true);
			_hudScreen.UpdatePassengerCounter(objective.ProgressPartial, objective.ProgressTotal);
		}

		AnalyticsWrapper.StartMissionFreeFlight(objective);
	}
	
	void OnLeaveSpot(MissionSpot spot)
	{
		_freeFlightMissionScreen.HideWindow();
	}


    void StarCollected(CollectableStar star)
	{
		_collectedStars ++;

        _audioSource.PlayOneShot(_collectStarAudio);
        _hudScreen.ShowCollectStar();
	}

	/// <summary>
	/// Shared fail steps: it stops the wind loop, freezes play, hides the HUD, and resets the
	/// landing tips so they can show again after a retry.
	/// </summary>
	private void FailLogic()
	{
		if(_missionController!=null && _airplane != null && _missionController.LoudWindSound)
		{
			_strongWindAudio.Stop();
		}
		
		PauseLogic();
		_hudScreen.Hide();

		TipSystemManager.Hide("SlowDown", 0);
		TipSystemManager.Reset("SlowDown");

		TipSystemManager.Hide("WheelBrake", 0);
		TipSystemManager.Reset("WheelBrake");
	}
	
	private void ShowMissionFailCrash()
	{
        FailLogic();
		ShowMissionFail(Localization.Get ("MissionFailCauseCrash"));
	}

	private void ShowMissionFailOutOfTime()
	{
        FailLogic();
		ShowMissionFail(Localization.Get ("MissionFailCauseOutOfTime"));
	}
	
	private void ShowMissionFailDistance()
	{
        FailLogic();
		ShowMissionFail(Localization.Get ("MissionFailCheckDistance"));
	}

	public void ShowMissionFailAngle()
	{
        FailLogic();
		ShowMissionFail(Localization.Get ("MissionFailCheckAngle"));
	}
	
	private void ShowMissionFailOutOfBounds()
	{
        FailLogic();
		// Leaving the map is reported with canRetry false, so the fail screen offers no checkpoint
		// retry; the max-altitude fail below does the same.
		ShowMissionFail(Localization.Get ("MissionFailOutOfBounds"), false);
	}
	
	private void ShowMissionFailMaxAltitude()
	{
		FailLogic();
		ShowMissionFail(Localization.Get("MissionFailMaxAltitude"), false);
	}
	
	/// <summary>
	/// Builds the placing text from the number and a localized suffix: 1, 2 and 3 have their own
	/// keys, and every other position uses the HudRaceAbreviationForth key, e.g. 5 becomes "5" plus
	/// that suffix.
	/// </summary>
	void MissionFail(int position)
	{
        FailLogic();
		
		string pos = position.ToString ();
		if(position == 1)
		{
			pos+=Localization.Get ("HudRaceAbreviationFirst");
		}
		else if (position == 2)
		{
			pos+=Localization.Get ("HudRaceAbreviationSecond");
		}
		else if (position == 3)
		{
			pos+=Localization.Get ("HudRaceAbreviationThird");
		}
		else
		{
			pos+=Localization.Get ("HudRaceAbreviationForth");
		}
		
		ShowMissionFail(
			string.Format(Localization.Get ("MissionFailRacePlace"),pos));
	}
	
	void MissionFailWing()
	{
        FailLogic();
		ShowMissionFail(Localization.Get ("MissionFailWingWalkerFell"));
	}

	void ShowMissionFail(string cause, bool canRetry = true)
	{
		 // Retry is offered only when a checkpoint has been reached and the cause allows it.
		 // BackToBounds cancels any out-of-bounds countdown that is still running.
		 _missionFailScreen.Show(_retryMissionPrice, _checkpointController.HasCheckpoint() && canRetry, cause);
		BackToBounds();
		
		// Analytics
		AnalyticsWrapper.FailLevel(App.LastPlayedLevel.Level);
		
		if(_freeFlightController != null)
		{
			AnalyticsWrapper.CrashedFreeFlight();
		}
	}

	void ChangedRacePosition(int position)
	{
		_hudScreen.ChangePosition(position);
	}

	void ShowHud()
	{
		_homeScreen.Hide();
		_hudScreen.Show();
	}
	
	void ShowHome()
	{
		_homeScreen.Show();
		_hudScreen.Hide();
	}
	
	void ExitMission()
	{
		if(_freeFlightController != null)
		{
			AnalyticsWrapper.ExitFreeFlight();
		}

		App.SaveGame ();
		App.GotoModeSelect (App.User.Regions.Selected);
	}
	
	void MissionContinue()
	{
		//Show a special scene when a region is unlocked
		if(_regionJustUnlocked)
		{	
			App.GotoModeSelect (App.User.Regions.Top);
		}
		else
		{
			App.GotoModeSelect (App.User.Regions.Selected);
		}
	}

	void RestartMission()
	{
		App.PlayLevel (App.LastPlayedLevel.Level);
	}

	/// <summary>
	/// Resumes play from a checkpoint: the retry counter rises (which costs the third star), paused
	/// systems resume, and the plane is placed at the last mission checkpoint, or at an automatic
	/// point in free flight. The timer saved at that checkpoint is restored, and the tips that
	/// depend on landing are reset.
	/// </summary>
	void RetryMission()
	{
		_usedRetrys++;

		_landing = false;
		GameTime.Resume();
		_airPlaneController.Calibrate();
		_airPlaneController.Resume();

		foreach(FollowTrackAI ai in _movingObjects)
		{
			ai.Resume();
		}
		
		
		_missionFailScreen.Hide();
		_hudScreen.Show();
		
		CheckpointTrigger point = null;
		if(_freeFlightController == null)
		{
			point = _checkpointController.RestoreLastCheckPoint();
		}
		else
		{
			point = _checkpointController.AutoRestore();
		}
		
		// Only the HUD throttle is set to full here; whether the controller follows depends on the
		// HUD.
		_hudScreen.SetThrottle(1);
		if(_missionController != null && _missionController.IsTimedMission )
		{
			_missionController.RemaningTime = _currentMissionSavedRemaningTime;			
		}
		else if( _currentObjective != null && _currentObjective.IsTimedObjective )
		{
			_currentObjective.RemaningTime = _currentMissionSavedRemaningTime;			
		}
		
		//Analytics
		if(point!=null)
		{
			AnalyticsWrapper.RetryLevel(App.LastPlayedLevel.Level, point);
		}
		
		if(_freeFlightController != null)
		{
			AnalyticsWrapper.RespawnAirplaneFreeFlight(_freeFlightController.GetObjective());
		}
		
		_tutorial5StartTrigger.Reset();
		_tutorial7StartTrigger.Reset();
		
		_tutorial6StartTrigger.Reset();
	}

    private IEnumerator RetryMissionFade()
	{
		yield return App.ScreenOverlay.FadeToBlack();
		RetryMission();
		yield return App.ScreenOverlay.FadeFromBlack();
		_hudScreen.ShowTryAgain();
	}

    /// <summary>
    /// Saves the mission timer for timed missions, otherwise the current objective's timer, so
    /// RetryMission can put it back.
    /// </summary>
    private void OnEnterCheckpoint()
    {
		_hudScreen.ShowCheckPoint();
		
		if(_missionController.IsTimedMission)
		{
			_currentMissionSavedRemaningTime = _missionController.RemaningTime;		
		}
		else if( _currentObjective != null && _currentObjective.IsTimedObjective )
		{
			_currentMissionSavedRemaningTime = _currentObjective.RemaningTime;		
		}
        _audioSource.PlayOneShot(_checkpointAudio);
    }

	private void ToglePauseGame()
	{
		if(_paused)
		{
			Resume();
		}
		else
		{
			Pause();
		}
	}
	
	/// <summary>
	/// With an active objective, the drop count and interval come from it, cast as a
	/// DropMissionObjective; otherwise one object is dropped with a 0.1 interval.
	/// </summary>
	private void DropPressed()
	{
		if(_airplane != null)
		{
			if(_currentObjective != null)
			{
				DropMissionObjective dropObjective = (DropMissionObjective)_currentObjective;
				_airplane.DropObject(dropObjective.NumberOfObjects, dropObjective.DropsInterval);
			}
			else
			{
				_airplane.DropObject(1, 0.1f);
			}
			
		}
		
	}
    
    /// <summary>
    /// Freezes game time, the controller, the airplane and the AI movers without touching any
    /// screen or _paused. Fail, cutscene and popup flows call it directly. The controller and
    /// airplane are null-checked because a crash or early fail can reach here before both exist.
    /// </summary>
    public void PauseLogic()
    {
        GameTime.Pause();
        if(_airPlaneController)
        {
            _airPlaneController.Pause();
        }
        if(_airplane)
        {
            _airplane.Pause();
        }
        foreach(FollowTrackAI ai in _movingObjects)
        {
            ai.Pause();
        }
    }

	/// <summary>
	/// Full pause from the menu: it sets _paused, which makes Update return early so the bounds and
	/// altitude countdowns freeze. It mutes audio, frees screen rotation and clears the turbulence
	/// and crosswind flags so those loops end.
	/// </summary>
	public void Pause()
	{
		_paused = true;
        PauseLogic();
        _pauseScreen.Show(_freeFlightController != null);
		_hudScreen.Hide();

		AudioListener.volume = 0f;
		
		App.EnableRotation();
		_turbulence=false;
		_crosswind=false;
	}

    /// <summary>
    /// Pause variant for the level-up popup: it freezes play and mutes audio but shows no pause
    /// screen and leaves weather loops running.
    /// </summary>
    public void LevelUpPause()
	{
        _paused = true;
        PauseLogic();
        _hudScreen.Hide();

        AudioListener.volume = 0f;
	}
    
    public void LevelUpResume()
	{
        _paused = false;
        ResumeLogic();
        _hudScreen.Show();

        AudioListener.volume = 1f;
	}

    /// <summary>
    /// Undoes PauseLogic and recalibrates the controller first, so the current device tilt becomes
    /// neutral again.
    /// </summary>
    public void ResumeLogic()
    {
        GameTime.Resume();
        _airPlaneController.Calibrate();
        _airPlaneController.Resume();
        _airplane.Resume();
        foreach(FollowTrackAI ai in _movingObjects)
        {
            ai.Resume();
        }
    }
    
	/// <summary>
	/// Reverses Pause and restarts turbulence and crosswind through their setup methods, since
	/// Pause ended both loops.
	/// </summary>
	public void Resume()
	{
		_paused = false;
        ResumeLogic();
        _pauseScreen.Hide();
		_hudScreen.Show();

		AudioListener.volume = 1f;
		
		App.LockRotation();
		SetupTurbulence();
		SetupCrosswind();
		
	}
	
	void UpdateRadar()
	{		
		if(_hudScreen != null)
		{
			// The radar is fed the plane's ground position as x and z plus its heading in degrees.
			_hudScreen.UpdateRadar( new Vector2( _airplane.Position.x, _airplane.Position.z), _airplane.Aircraft.GetHeadingDegrees() );
		}
	}

	/// <summary>
	/// Sends the follow distance, converted from metres to feet, and the too-close or too-far flags
	/// to the HUD. A Fail state clears the tracker before failing, so the fail is raised only once.
	/// </summary>
	void UpdateDistanceTotarget()
	{
		if(_airplaneTracker != null)
		{
			float distance=0.0f;
			
			FollowAirplaneTracker.State distanceState = _airplaneTracker.Calculate(out distance); 
			
			_hudScreen.SetTargetDistance(
				distance * Conversions.MetersToFeet, 
				distanceState == FollowAirplaneTracker.State.TooClose, 
				distanceState == FollowAirplaneTracker.State.TooFar);
			_hudScreen.UpdateTargetFocus( _airplaneTracker.GetTargetPosition() );
			
			if(distanceState == FollowAirplaneTracker.State.Fail )
			{
				_airplaneTracker = null;
				_hudScreen.SetTargetFocusState (false);
				ShowMissionFailDistance();
			}
		}
	}
	
	void UpdateMissionProgress()
	{
		if(_currentObjective == null)
		{
			return;
		}
		
		if(_currentObjective.IsProgressMission)
		{
			_hudScreen.SetMissionProgress(_currentObjective.GetProgress());
		}
	}
	
	void OnTutorial1Trigger()
	{
		TipSystemManager.Hide ("Accelerate", 0);
	}
	
	void OnTutorial2Trigger()
	{
		_airplane.ElevatorEnabled = true;
		TipSystemManager.ShowTip("TiltToPull", 0);
	}
	
	void OnTutorial3Trigger()
	{
		TipSystemManager.Hide("TiltToPull", 0);
		TipSystemManager.ShowTip("TiltSideways", 1);
		TipSystemManager.Hide("TiltSideways", 6);
		
		_airplane.SteerEnabled = true;
		_airplane.AileronEnabled = true;
		_airplane.RudderEnabled = true;
	}
	
	void OnTutorial4Trigger()
	{
		TipSystemManager.ShowTip("Objectives", 0);
		TipSystemManager.Hide("Objectives", 7);
	}
	
	void OnTutorial5Trigger()
	{
		TipSystemManager.ShowTip("SlowDown", 0);
	}
	
	void OnTutorial6Trigger()
	{
		TipSystemManager.ShowTip("WheelBrake", 0);
		TipSystemManager.Hide("WheelBrake", 8);
	}
	
	void OnTutorial7Trigger()
	{
		TipSystemManager.Hide ("SlowDown", 0);
	}
	
	void OnTutorial8Trigger()
	{
		TipSystemManager.ShowTip("LandingGear", 0);
		TipSystemManager.Hide("LandingGear", 8);
	}
	
	void OnTutorial9Trigger()
	{
		TipSystemManager.ShowTip("Checkpoints", 0);
		TipSystemManager.Hide("Checkpoints", 8);
	}
	
	void OnTutorial10Trigger()
	{
		TipSystemManager.ShowTip("GameSpeed", 2);
		TipSystemManager.Hide("GameSpeed", 8);
	}
	
	void OnAchievementTrigger()
	{
		App.Achievements.RegisterAchievement(AchievementManager.AchievementType.SpeedOfSound, 100);
	}
	
	/// <summary>
	/// Level 0 tutorial: speed above 70 knots while taking off or climbing fires step 2; more than
	/// 700 units from the first objective or above 40 altitude fires step 3; distances over 1200
	/// and 2700 fire steps 9 and 10.
	/// </summary>
	void CheckTutorial1Conditions()
	{
		if(_currentLevelNumber == 0)
		{
			float distanceToObjective = Vector3.Distance(_airplane.Position, _missionController.GetFirstObjective().transform.position);
			_tutorial2StartTrigger.CheckCondition( (_airplane.GetCurrentState() == Airplane.State.Takeoff || _airplane.GetCurrentState() == Airplane.State.GainAltitude)
				&& _airplane.Aircraft.GetAirspeedKnots() > 70);
			_tutorial3StartTrigger.CheckCondition( distanceToObjective > 700 || _airplane.GetRelativeAltitude() > 40 );
			
			_tutorial9StartTrigger.CheckCondition(distanceToObjective > 1200);
			_tutorial10StartTrigger.CheckCondition(distanceToObjective > 2700);
		}
	}
	
	/// <summary>
	/// Level 11 tutorial: within 2000 units of the last objective fires the slow-down tip, and then
	/// landing, taxiing or takeoff fires the wheel-brake tip.
	/// </summary>
	void CheckTutorial2Conditions()
	{
		if(_currentLevelNumber == 11)
		{
			float distanceToObjective = Vector3.Distance(_airplane.Position, _missionController.GetLastObjective().transform.position);
			_tutorial5StartTrigger.CheckCondition( distanceToObjective < 2000 );
			_tutorial6StartTrigger.CheckCondition(_tutorial5StartTrigger.Activated &&
				(_airplane.GetCurrentState() == Airplane.State.Landing ||_airplane.GetCurrentState() == Airplane.State.Taxing ||_airplane.GetCurrentState() == Airplane.State.Takeoff  ));
		}
	}
	
	void CheckTutorial3Conditions()
	{
		if(_currentLevelNumber == 3)
		{
			float distanceToObjective = Vector3.Distance(_airplane.Position, _missionController.GetFirstObjective().transform.position);
			_tutorial8StartTrigger.CheckCondition( distanceToObjective > 700 && _airplane.GetCurrentState() == Airplane.State.Flying );
		}
	}
	
	void CheckTutorial4Conditions()
	{
		if(_currentLevelNumber == 1)
		{
			float distanceToObjective = Vector3.Distance(_airplane.Position, _missionController.GetFirstObjective().transform.position);
			_tutorial4StartTrigger.CheckCondition( distanceToObjective > 900 );
		}
	}
	
	/// <summary>
	/// Per-frame driver, skipped entirely while paused. With an airplane it updates the HUD, the
	/// speed achievement, tutorials, radar, region streaming and the landing alerts. It then
	/// advances the out-of-bounds and altitude countdowns using GameTime.DeltaTime, and refreshes
	/// timers, follow distance, progress and wing angle.
	/// </summary>
	void Update()
	{
		if(_paused)
		{
			return;
		}
		
		
		if(_airplane!=null)
		{
			float speed = _airplane.Aircraft.GetAirspeedKnots();
			
			_hudScreen.SetHudInfo ( speed ,
				_airplane.GetRelativeAltitude(), _airplane.Aircraft.GetRateOfClimbFPM());
			
			// The achievement trigger is fed every frame with whether airspeed exceeds 659 knots.
			_achievementTrigger.CheckCondition (speed>659);
			
			
			if(TipSystemManager.Enabled)
			{
				CheckTutorial1Conditions();
				CheckTutorial2Conditions();
				CheckTutorial3Conditions();
				CheckTutorial4Conditions();
			}
			
			UpdateRadar();
			
			// Streaming runs only when terrain detail is enabled in quality settings; the
			// navigator refreshes the surrounding set, then one budgeted batch of removals and one
			// of creations run.
			if(_navigator != null && App.Quality.TerrainDetail)
			{
		        _navigator.UpdateSurroundingRegions(_airplane.Position, _mapDetailViewRegions, out _surroundingRegions);
				ProcessOut();
				ProcessIn();
			}
				
			// Example with CruiseSpeedEnd 100: between 10 and 250 altitude, below 80 knots and
			// descending, the alert shows while LandingGearEnabled is false; above 250 and below
			// 70 knots, it shows while it is true. At exactly 250 neither branch applies and the
			// alert is cleared.
			if(_airplane.GetRelativeAltitude() > 10 && _airplane.GetRelativeAltitude() < 250 && speed < App.User.SelectedAirplane.CruiseSpeedEnd*.80f && _airplane.Aircraft.GetRateOfClimbFPM() < 0 )
			{
				if(!_airplane.LandingGearEnabled)
				{
					_hudScreen.SetLandingGearAlertState(true);					
				}
				else
				{
					_hudScreen.SetLandingGearAlertState(false);
				}
			}
			else if(_airplane.GetRelativeAltitude() > 250 && speed < App.User.SelectedAirplane.CruiseSpeedEnd*.70f )
			{
				if(_airplane.LandingGearEnabled)
				{
					_hudScreen.SetLandingGearAlertState(true);					
				}
				else
				{
					_hudScreen.SetLandingGearAlertState(false);
				}
			}
			else
			{
				_hudScreen.SetLandingGearAlertState(false);
			}
			
			// _landing latches on when the plane enters Landing without brakes and raises the
			// brake alert; it clears only when the plane is Flying again, and while it is false
			// the alert is forced off every frame.
			if(!_landing)
			{
				_hudScreen.SetBreakAlertState(false);
			}
			
			if(_airplane.GetCurrentState() == Airplane.State.Landing && !_landing && !_airplane.BrakesEnabled)
			{		
				_hudScreen.SetBreakAlertState(true);
				_landing = true;
			}
			
			if(_airplane.GetCurrentState() == Airplane.State.Flying)
			{
				_landing = false;
			}
			
					
		}
		
		if(_outOfBounds)
		{
            // Example: 0.4 s left minus a 0.5 s frame goes negative and fails the mission;
            // otherwise the display rounds up, so 19.3 shows 20.
            if ((_remaning -= GameTime.DeltaTime) < 0)
			{
				_outOfBounds = false;
				ShowMissionFailOutOfBounds();
			}
			else
			{
				_warningOutOfBounds.SetCountDownValue( Mathf.CeilToInt( _remaning ) );
			}
		}
		
		if(_isOverMaxAltitude)
		{
			// On expiry it also clears _altitudeCheck so the AltitudeCheck loop exits, and then
			// fails without a retry option.
			if((_altitudeTimer-=GameTime.DeltaTime) < 0)
			{
				_isOverMaxAltitude = false;
				_altitudeCheck = false;
				_warningMaxAltitude.Hide();
				ShowMissionFailMaxAltitude();
			}
			else
			{
				_warningMaxAltitude.SetCountDownValue( Mathf.CeilToInt( _altitudeTimer ) );
			}
		}
				
		// An objective timer takes precedence over the mission timer in the HUD.
		if(_currentObjective != null && _currentObjective.IsTimedObjective)
		{
			_hudScreen.SetTargetTime(_currentObjective.RemaningTime);
		}
		else if(_missionController != null && _missionController.IsTimedMission)
		{
			_hudScreen.SetTargetTime(_missionController.RemaningTime);
		}
		
		UpdateDistanceTotarget();
		UpdateMissionProgress();
		
		if(_missionController != null && _airplane != null && _missionController.IsWingWalking)
		{
			_hudScreen.UpdateWingAngle( _airplane.transform.eulerAngles.z );
		}
		
	}
	
	/// <summary>
	/// Alternates game speed between 1x and 2x on each press.
	/// </summary>
	void ToggleTimeScale()
	{
		if(_timeScale<2)
		{
			_timeScale++;			
		}
		else
		{
			_timeScale=1;			
		}
		Time.timeScale = _timeScale * 1.0f;
	}
	
	/// <summary>
	/// Unity passes paused = false when the app returns to the foreground.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		//Pause the game if the app was removed from background (only if the timerFailure screen is not active)
        if (!paused && !_missionFailScreen.IsActive() && !_missionCompleteScreen.IsActive())
		{
			Pause();
		}
	}
	
	/// <summary>
	/// Balloon cash is the region's BalloonReward but never less than 100; XP is clamped to 0..10
	/// and granted with LevelUp attached only around this change.
	/// </summary>
	void BalloonCollected()
	{
		int cashReward = Mathf.Max(100, App.User.Regions.Selected.FreeFlight.BalloonReward);
		_hudScreen.GainedCash(cashReward);
		App.User.SoftCurrency += cashReward; //the earned prize amount
		AnalyticsWrapper.CurrencyVariation("FreeflightBalloon", null, cashReward);
		
		_audioSource.PlayOneShot(_collectBalloonAudio);
		CheckEnoughtCoins();
		
		int xpReward =Mathf.Clamp( App.User.Regions.Selected.FreeFlight.BalloonXpReward, 0,10);
		if(xpReward > 0)
		{
			App.User.EventLevelUP += LevelUp;
			App.User.XP += xpReward;
		 	_hudScreen.GainedXp(xpReward);
			App.User.EventLevelUP -= LevelUp;
		}
	}
	  
	/// <summary>
	/// Shows the level-up popup and freezes play until the popup reports that it closed.
	/// </summary>
	void LevelUp(int level)
	{
		_levelUpPopup.EventPopUpClosed += LevelUpPopUpClose;
		_levelUpPopup.Show();
		LevelUpPause();
	}
	void LevelUpPopUpClose()
	{
		_levelUpPopup.EventPopUpClosed -= LevelUpPopUpClose;
		LevelUpResume();
	}
	
	/// <summary>
	/// Checks the airplanes of the mission at index 3 of the top region for a soft-currency plane
	/// (no IapId) the user does not own, whose cost was out of reach at the baseline but is
	/// affordable now. Example: cost 500, baseline 300, coins 520 raises the alert and moves the
	/// baseline to 520, so the same plane does not alert again.
	/// </summary>
	void CheckEnoughtCoins()
	{
		MissionData helicopterMission = (MissionData)App.User.Regions.Top[3];
		
		int actualCoins = App.User.SoftCurrency;
		
		bool hasEnoughtCoins = false;
		foreach(AirplaneData plane in helicopterMission.MissionAirplanes)
		{
			bool hasPlane = App.User.Inventory.Contains(plane);
			if(plane.StoreItem.IapId == null && !hasPlane)
			{
				if(_startSoftCurrency < plane.StoreItem.SoftCurrencyCost && actualCoins >= plane.StoreItem.SoftCurrencyCost)
				{
					_startSoftCurrency = actualCoins;//prevent to show the alert twice
					hasEnoughtCoins = true;
					break;
				}
			}
		}
		if(hasEnoughtCoins)
		{
			Invoke ("AlertEnoughCoins", 2f);
		}
		
	}
	
	/// <summary>
	/// Freezes play without setting _paused and wires the popup's answers; each handler detaches
	/// both subscriptions before acting.
	/// </summary>
	void AlertEnoughCoins()
	{
		PauseLogic();
		InfoPopupScreen _enoughtMoney = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		_enoughtMoney.Show ();
		_enoughtMoney.Setup (Localization.Get("PopupTitlePilot"),
			string.Format(Localization.Get ("FreeFlightEnoughtCoins"),App.User.Regions.Top.Title),
				InfoPopupScreen.PopupButtonNo,
				InfoPopupScreen.PopupButtonYes);
		_enoughtMoney.EventButtonPressed += GotoSpecialMission;
		_enoughtMoney.EventCancelPressed += CancelPopup;
	}
	
	void GotoSpecialMission()
	{
		InfoPopupScreen _enoughtMoney = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		_enoughtMoney.EventButtonPressed -= GotoSpecialMission;
		_enoughtMoney.EventCancelPressed -= CancelPopup;
		App.GotoModeSelect(null);
	}
	
	/// <summary>
	/// Undoes the popup's freeze: if the pause menu was already open, ToglePauseGame runs a full
	/// Resume; otherwise only ResumeLogic runs, which matches the PauseLogic call in
	/// AlertEnoughCoins.
	/// </summary>
	void CancelPopup()
	{
		InfoPopupScreen _enoughtMoney = FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
		_enoughtMoney.EventButtonPressed -= GotoSpecialMission;
		_enoughtMoney.EventCancelPressed -= CancelPopup;
		if(_paused)
		{
			ToglePauseGame();
		}
		else
		{
			ResumeLogic(); 
		}
	}
	
	void ResetGliderFreeFlight()
	{
		_freeFlightController.ResetGlider();
	}
}
