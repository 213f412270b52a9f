/*
 * Adds game-level flight behaviour on top of the sibling Aircraft component: each Update sums
 * wheel ground forces into a g-force, picks the water or land contact handling, drives speed-based
 * visual effects, measures relative altitude with a downward raycast and derives a flight State
 * that is announced through EventStateChanged. Collision callbacks and wheel contacts can also
 * force the Crashed state, and entering Crashed swaps the visual model for a ground or water
 * exploder. Drop-zone missions store a template object on entry, and a timed schedule in Update
 * spawns copies of it. Pause, Resume, Snapshot and RestoreSnapshot freeze and restore the
 * rigidbody by toggling isKinematic around saved velocities. Awake must run first, since it caches
 * the components every other method uses and then calls Reset, which reads the selected airplane
 * from App.User.
 */
using UnityEngine;
using UnityEngine.SocialPlatforms;
using System;
using System.Collections.Generic;
using Framework;

[RequireComponent(typeof(Aircraft))]
public class Airplane : MonoBehaviour {
    /// <summary>
    /// Every layer bit set except 2, 5, 8 and 19; CheckWaterEffect casts with it and then checks
    /// separately whether the hit collider is on WaterLayer.
    /// </summary>
    public static readonly int WaterEffectCollisionMask = ~((1 << 2) | (1 << 5) | (1 << 8) | (1 << 19));
    /// <summary>
    /// Same bit set as the water-effect mask, used by CalculateRelativeAltitude so the altitude ray
    /// passes through those four layers.
    /// </summary>
    public static readonly int AltitudeCollisionMask = ~((1 << 2) | (1 << 5) | (1 << 8) | (1 << 19));

    public static readonly int WaterLayer = 4;
    /// <summary>
    /// Single-bit mask for WaterLayer, e.g. 1 &lt;&lt; 4 = 16.
    /// </summary>
    public static readonly int WaterCollisionMask = 1 << WaterLayer;

    /// <summary>
    /// Compared in CheckStateChange against GetMaxGforce, which is rounded up to a whole g, so a
    /// setting of 2.5 crashes at 3g.
    /// </summary>
    [SerializeField]
    private float _maxGForceCrash;

    /// <summary>
    /// Enabled in place of _visual by Explode when the crash is not in water; Reset and
    /// RestoreSnapshot hide it again.
    /// </summary>
    [SerializeField]
    private Exploder _groundExploder;

    [SerializeField]
    private Exploder _waterExploder;

    [SerializeField]
    private GameObject _visual;

    [SerializeField]
    private ParticleSystem _speedEffect;

    [SerializeField]
    private ParticleSystem _waterEffect;

    [SerializeField]
    private ParticleSystem _engineFireEffect;

    /// <summary>
    /// The wake, spray, drops and ripple systems are switched on and off together by
    /// HasLandedOnWater and HasTakenOffFromWater, and their emission is scaled by speed in Update;
    /// _boatWake's active state also serves as the "already on water" guard.
    /// </summary>
    [SerializeField]
    private ParticleSystem _boatWake;

    [SerializeField]
    private ParticleSystem _leftWheelSpray;

    [SerializeField]
    private ParticleSystem _rightWheelSpray;

    [SerializeField]
    private ParticleSystem _leftWheelWake;

    [SerializeField]
    private ParticleSystem _rightWheelWake;

    [SerializeField]
    private ParticleSystem _dropsSpray;

    /// <summary>
    /// Shown only while the sound-barrier hysteresis flag _breakingSound is set.
    /// </summary>
    [SerializeField]
    private GameObject _soundBarrierEffect;

    /// <summary>
    /// Spawn point for dropped objects, and their parent when the drop object asks to stay
    /// attached.
    /// </summary>
    [SerializeField]
    private Transform _dropAnchor;

    /// <summary>
    /// Played forward on EnterDropZone and backward on ExitDropZone.
    /// </summary>
    [SerializeField]
    private AnimationToggle _dropGateToggle;

    /// <summary>
    /// Each of these three arrays is fed the matching axis value by SetAerofoils.
    /// </summary>
    [SerializeField]
    private ControlSurface[] _aileronsControlSurface;

    [SerializeField]
    private ControlSurface[] _elevatorsControlSurface;

    [SerializeField]
    private ControlSurface[] _ruddersControlSurface;

    [SerializeField]
    private AirplaneController.ControllerConfig _config;

    [SerializeField]
    private RotateChildren _rotateBasedOnSpeed;

    /// <summary>
    /// Evaluated with the airspeed in knots to set the rotation of _rotateBasedOnSpeed.
    /// </summary>
    [SerializeField]
    private AnimationCurve _rotationCurve;

    [SerializeField]
    private ParticleSystem[] _jetEngineEffect;

    [SerializeField]
    private Framework.AudioClipInfo _crashSound;

    /// <summary>
    /// When set, ActivateWheelsBrake leaves the wheel brakes alone and FixedUpdate applies a
    /// braking force to the rigidbody instead.
    /// </summary>
    [SerializeField]
    private bool _airBrake;

    /// <summary>
    /// Switched on by HasLandedOnWater and off by HasTakenOffFromWater.
    /// </summary>
    [SerializeField]
    private FakeBuoyance _bouyance;

    [SerializeField]
    private ParticleSystem _rippleEffect;

    [SerializeField]
    private GameObject _ridingOnWaterSFX;

    /// <summary>
    /// Land-mode and water-mode object sets that SwitchAmphibiusMode activates opposite to each
    /// other for amphibious airplanes.
    /// </summary>
    [SerializeField]
    private GameObject[] _objectsIsLand;

    [SerializeField]
    private GameObject[] _objectsIsWater;

    /// <summary>
    /// Jet effects start at or above this airspeed and stop only below it minus 10 knots; with 200
    /// they start at 200, stop under 190, and keep their state in between.
    /// </summary>
    [SerializeField]
    private float _enableJetEffectAtSpeed = 200;

    [SerializeField]
    private Powerup _powerUp;

    public GameObject Model { get { return _visual; } }

    public Rigidbody Rigidbody { get { return _rigidbody; } }

    /// <summary>
    /// Null when no power-up is assigned.
    /// </summary>
    public string PowerUpName {
        get {
            if (_powerUp == null) {
                return null;
            }
            return _powerUp.Name;
        }
    }

    public Aircraft Aircraft { get; private set; }

    public AirplaneController.ControllerConfig Config { get { return _config; } }

    public bool LandingGearEnabled { get; private set; }
    public bool EnginesEnabled { get; private set; }
    public bool BrakesEnabled { get; private set; }

    /// <summary>
    /// Uses the horizontal position (x, z) only; outside a drop zone, or after ExitDropZone clears
    /// _dropObject, it returns 1.
    /// </summary>
    public float DropZoneDistanceFactor {
        get {
            if (_dropObject != null) {
                return _dropZone.DistanceFactor(new Vector2(transform.position.x, transform.position.z));
            }
            return 1;
        }
    }

    public bool IsInsideDropZone { get { return _dropObject != null; } }

    public bool SteerEnabled { get; set; }

    public bool Stabilized { get { return _stabilized; } }

    public bool AileronEnabled { get; set; }
    public bool ElevatorEnabled { get; set; }
    public bool RudderEnabled { get; set; }

    public bool IsWater { get { return _isWater; } }

    /// <summary>
    /// True for water planes and amphibians whatever mode the landing gear currently selects.
    /// </summary>
    public bool LandOnWater { get { return _isWater || _isAmphibius; } }

    private Transform _transform;
    private Rigidbody _rootRigidbody;
    private Camera _camera;
    private Rigidbody _rigidbody;

    /// <summary>
    /// True from HasLandedOnWater until HasTakenOffFromWater or ResetEffects; gates the water
    /// effect update in Update and the water drag in FixedUpdate.
    /// </summary>
    private bool _inWater;
    /// <summary>
    /// Last value passed to SetThrottle; FixedUpdate uses it to scale drag on water.
    /// </summary>
    private float _currentThrotleValue;
    /// <summary>
    /// Current mode: water planes keep it from the selected airplane, amphibians flip it with the
    /// landing gear.
    /// </summary>
    private bool _isWater;
    private bool _isAmphibius;

    /// <summary>
    /// Fed the "almost stopped" condition every frame while on water and calls OnAchievementTrigger
    /// when it reports a result.
    /// </summary>
    private TriggerHelper _achievementTrigger;

    // Models parts
    private Engine[] _engines;
    private SteerableNosewheel[] _steerableWheels;
    private WheelBrake[] _brakeWheels;
    private WheelCollider[] _wheelsCollider;
    /// <summary>
    /// Reused buffer filled by WheelCollider.GetGroundHit for each wheel in Update.
    /// </summary>
    private WheelHit _wheelHit;
    private LandingGear _landingGear;

    // Gforce
    private int _maxGforce;

    public enum State
    {
        None,
        Landed,
        Taxing,
        Takeoff,
        Landing,
        GainAltitude,
        Flying,
        Crashed,
        Cutscene,
        LandingReduceSpeed
    }

    /// <summary>
    /// Arguments are the sender, the previous state and the new state; raised only through
    /// StateChanged.
    /// </summary>
    public Action<Airplane, State, State> EventStateChanged;

    // Crash
    private State _currentState;
    
    // Saved physics properties
    private Vector3 savedVelocity;
    private Vector3 savedAngularVelocity;

    // Paused
    private bool _paused;

    /// <summary>
    /// CheckStateChange waits _stabilizeDelay seconds of game time before deriving any state, then
    /// clears the g-force record so contact forces from that settling period cannot cause a crash.
    /// </summary>
    private bool _stabilized;
    private float _stabilizeDelay;

    // Water effect raycast
    private RaycastHit _hitInfo;

    /// <summary>
    /// Chooses the water exploder when Crashed is entered; Unpause clears it.
    /// </summary>
    private bool _crashedInWater;

    // Objective
    public Action EventEnterDropZone;
    public Action EventExitDropZone;
    public Action<DropObject> EventObjectDropped;

    private DropObject _dropObject;
    private DropMissionObjective.DropZone _dropZone;
    /// <summary>
    /// Smoothed altitude, eased toward the raw raycast value each Update.
    /// </summary>
    private float _relativeAltitude;

    // Dropping objects
    private bool _droppingObjects;
    private float _dropInterval;
    private int _nDrops;
    private float _droppingTimer;
    private int _dropped;

    // Cutscene
    private Transform _startCutscenePosition;
    private Transform _endCutscenePosition;
    private float _cutseneTimer;
    private float _cutseneTimerTotal;

    /// <summary>
    /// Hysteresis flag for the sound-barrier effect.
    /// </summary>
    private bool _breakingSound;

    [Serializable]
    public class AirplaneSnapshot
    {

        [SerializeField]
        private Vector3 _position;

        [SerializeField]
        private Vector3 _direction;

        [SerializeField]
        private Vector3 _velocity;

        [SerializeField]
        private Vector3 _angularVelocity;

        [SerializeField]
        private State _state;

        [SerializeField]
        private float _relativeAltitude;

        public AirplaneSnapshot(Vector3 position, Vector3 direction, Vector3 velocity, Vector3 angularVelocity, State state, float relativeAltitude) {
            _position = position;
            _direction = direction;
            _velocity = velocity;
            _angularVelocity = angularVelocity;
            _state = state;
            _relativeAltitude = relativeAltitude;
        }

        public void Print() {
            Debug.Log("Position: " + _position);
            Debug.Log("Direction: " + _direction);
            Debug.Log("Velocity: " + _velocity);
            Debug.Log("AngularVelocity: " + _angularVelocity);
            Debug.Log("State: " + _state);
            Debug.Log("RelativeAltitude: " + _relativeAltitude);
        }

        public Vector3 Position { get { return _position; } }

        public Vector3 Direction { get { return _direction; } }

        public Vector3 Velocity { get { return _velocity; } }

        public Vector3 AngularVelocity { get { return _angularVelocity; } }

        public State State { get { return _state; } }

        public float RelativeAltitude { get { return _relativeAltitude; } }
    }

    /// <summary>
    /// Caches components once; the true argument lets the wheel and brake lookups include inactive
    /// children, so wheels under a deactivated land or water object set are still found, while the
    /// engine lookup takes only active ones. The aircraft camera must carry a Camera component.
    /// </summary>
    private void Awake() {
        Aircraft = GetComponent<Aircraft>();
        _engines = GetComponentsInChildren<Engine>();
        _steerableWheels = GetComponentsInChildren<SteerableNosewheel>(true);
        _brakeWheels = GetComponentsInChildren<WheelBrake>(true);
        _wheelsCollider = GetComponentsInChildren<WheelCollider>(true);
        _landingGear = GetComponent<LandingGear>();

        _transform = transform;
        // The root rigidbody can differ from _rigidbody when this airplane sits under another
        // object; SwitchAmphibiusMode preserves its motion.
        _rootRigidbody = transform.root.GetComponent<Rigidbody>();

        _rigidbody = GetComponent<Rigidbody>();

        _camera = Aircraft.AircraftCamera.GetComponent<Camera>();

        _achievementTrigger = new TriggerHelper();
        _achievementTrigger.ResultEvent = OnAchievementTrigger;

        Reset();
    }

    /// <summary>
    /// Returns the airplane to its spawn condition: no state, not paused, a three-second
    /// stabilization delay, gear down, engines and brakes off, model visible and exploders hidden,
    /// and all control axes enabled. Water and amphibious flags come from the user's selected
    /// airplane; an amphibian starts in land mode with the land object set active, matching the
    /// lowered gear.
    /// </summary>
    public void Reset() {
        if(_powerUp != null) {
            _powerUp.Reset();
        }
        _currentState = State.None;
        _paused = false;
        _stabilized = false;
        _stabilizeDelay = 3;
        _hitInfo = new RaycastHit();
        _crashedInWater = false;
        ResetMaxGForce();
        LandingGearEnabled = true;
        EnginesEnabled = false;
        BrakesEnabled = false;
        // The model and ground exploder are reset only when both are assigned; the water exploder
        // is hidden independently.
        if (_visual != null && _groundExploder != null) {
            _visual.SetActive(true);
            _groundExploder.gameObject.SetActive(false);
        }
        if (_waterExploder != null) {
            _waterExploder.gameObject.SetActive(false);
        }
        _isWater = App.User.SelectedAirplane.IsWater;
        _isAmphibius = App.User.SelectedAirplane.IsAmphibius;
        if(_isAmphibius) {
            _isWater = false;
            SwitchAmphibiusMode();
        }
        ResetEffects();

        SteerEnabled = true;
        AileronEnabled = true;
        ElevatorEnabled = true;
        RudderEnabled = true;
    }

    /// <summary>
    /// Hides the water and sound-barrier effects and clears _inWater.
    /// </summary>
    private void ResetEffects() {
        if (_boatWake != null) {
            _boatWake.gameObject.SetActive(false);
        }
        if (_leftWheelSpray != null) {
            _leftWheelSpray.gameObject.SetActive(false);
        }
        if (_rightWheelSpray != null) {
            _rightWheelSpray.gameObject.SetActive(false);
        }
        if (_leftWheelWake != null) {
            _leftWheelWake.gameObject.SetActive(false);
        }
        if (_rightWheelWake != null) {
            _rightWheelWake.gameObject.SetActive(false);
        }
        if (_dropsSpray != null) {
            _dropsSpray.gameObject.SetActive(false);
        }
        if (_soundBarrierEffect != null) {
            _soundBarrierEffect.gameObject.SetActive(false);
        }
        if (_rippleEffect != null) {
            _rippleEffect.gameObject.SetActive(false);
        }
        _inWater = false;
    }

    [ContextMenu("Inertia Tensor")]
    private void PrintInertiaTensor() {
        Debug.Log(GetComponent<Rigidbody>().inertiaTensor);
    }

    /// <summary>
    /// Registers the water-landing achievement with a value of 100.
    /// </summary>
    private void OnAchievementTrigger() {
        App.Achievements.RegisterAchievement(Social.AchievementManager.AchievementType.WaterLanding, 100);
    }

    /// <summary>
    /// Landing-gear input is released before the pause check so a gear press still ends after one
    /// frame while paused.
    /// </summary>
    private void Update() {
        CheckTogleInput();
        if (_paused) {
            return;
        }
        // Camera NearClipPlane
        if (_relativeAltitude > 4) {
            _camera.nearClipPlane = 2;
        } else {
            _camera.nearClipPlane = 0.3f;
        }
        // Cutscene
        if(_currentState == State.Cutscene) {
            // Check timer
            _cutseneTimer -= Time.deltaTime;
            float t = _cutseneTimer / _cutseneTimerTotal;
            transform.position = Vector3.Lerp(_endCutscenePosition.position, _startCutscenePosition.position, t);
            transform.rotation = Quaternion.Lerp(_endCutscenePosition.rotation, _startCutscenePosition.rotation, t);
            return;
        }
        // Sums the normal forces of every grounded wheel; any wheel touching a WaterLayer collider
        // marks the contact as water even if other wheels are on land.
        float wheelsGroundForce = 0;
        bool anyWheelGrounded = false;
        bool isWater = false;
        // Check if we are close to water
        // Calculate all wheel ground forces
        for (int i = 0; i < _wheelsCollider.Length; ++i) {
            if (_wheelsCollider[i].GetGroundHit(out _wheelHit)) {
                wheelsGroundForce += _wheelHit.force;
                anyWheelGrounded = true;
                if (_wheelHit.collider.gameObject.layer == WaterLayer) {
                    isWater = true;
                }
            }
        }
        // Wheel Contact?
        if(anyWheelGrounded) {
            HandleWheelCollision(isWater);
        } else {
            if(_inWater) {
                HasTakenOffFromWater();
            }
        }
        // Mass in KG
        float mass = _rigidbody.mass;
        // Calculate vertical acc in m/s^2
        float verticalAccG = wheelsGroundForce / mass;
        // G-force
        int gForce = Mathf.CeilToInt(verticalAccG / Physics.gravity.magnitude);
        _maxGforce = Mathf.Max(_maxGforce, gForce);
        // Speed Effect
        if (_speedEffect != null) {
            if (Aircraft.GetAirspeedKnots() > 60) {
                _speedEffect.startSpeed = Mathf.Clamp(Aircraft.GetAirspeedKnots(), 60, 80);
                if (!_speedEffect.gameObject.activeInHierarchy) {
                    _speedEffect.gameObject.SetActive(true);
                }
            } else {
                if (_speedEffect.gameObject.activeInHierarchy) {
                    _speedEffect.gameObject.SetActive(false);
                }
            }
        }
        // Sound Barrier
        if (_soundBarrierEffect != null) {
            if (!_breakingSound && Aircraft.GetAirspeedKnots() > 659 && Aircraft.GetAirspeedKnots() < 672) {
                _breakingSound = true;
            }
            if (_breakingSound) {
                if (Aircraft.GetAirspeedKnots() < 657 || Aircraft.GetAirspeedKnots() > 674) {
                    _breakingSound = false;
                }
            }
            if (_breakingSound) {
                if (!_soundBarrierEffect.activeInHierarchy) {
                    _soundBarrierEffect.SetActive(true);
                }
            } else {
                if (_soundBarrierEffect.activeInHierarchy) {
                    _soundBarrierEffect.SetActive(false);
                }
            }
        }
        // Relative Altitude
        float relativeAltitude = CalculateRelativeAltitude();
        // State
        CheckStateChange(relativeAltitude);
        // Water Effect
        CheckWaterEffect();
        // GameTime.DeltaTime is used as the interpolation fraction, so a 0.02 s frame closes 2% of
        // the gap.
        _relativeAltitude = Mathf.Lerp(_relativeAltitude, relativeAltitude, GameTime.DeltaTime);
        // Effects
        if (_rotateBasedOnSpeed != null) {
            _rotateBasedOnSpeed.Rotate = _rotationCurve.Evaluate(Aircraft.GetAirspeedKnots());
        }
        if (_jetEngineEffect.Length > 0) {
            if (Aircraft.GetAirspeedKnots() >= _enableJetEffectAtSpeed) {
                foreach (var effect in _jetEngineEffect) {
                    if (!effect.isPlaying) {
                        effect.Play();
                    }
                }
            } else if (Aircraft.GetAirspeedKnots() < (_enableJetEffectAtSpeed - 10)) {
                foreach (var effect in _jetEngineEffect) {
                    if (effect.isPlaying) {
                        effect.Stop();
                    }
                }
            }
        }
        // Check dropping
        if(_droppingObjects) {
            _droppingTimer += GameTime.DeltaTime;
            if(_droppingTimer >= _dropInterval) {
                DropObject();
                _dropped++;
                if (_dropped >= _nDrops) {
                    _droppingObjects = false;
                }
                _droppingTimer = 0;
            }
        }
        // Water Effects
        if (_inWater) {
            float r = Aircraft.GetAirspeedKnots() / App.User.SelectedAirplane.CruiseSpeedEnd;
            bool almostStopped = r < 0.01f;
            _rippleEffect.emissionRate = almostStopped ? 1 : 0;
            _ridingOnWaterSFX.GetComponent<AudioSource>().volume = Mathf.Min(r, 0.7f);
            _ridingOnWaterSFX.GetComponent<AudioSource>().volume = Mathf.Max(_ridingOnWaterSFX.GetComponent<AudioSource>().volume, 0.3f);
            _boatWake.emissionRate = (int) (r * 100);
            _leftWheelWake.emissionRate = (int)(r * 20);
            _rightWheelWake.emissionRate = (int)(r * 20);
            _leftWheelSpray.emissionRate = (int)(r * 20);
            _rightWheelSpray.emissionRate = (int)(r * 20);
            _dropsSpray.emissionRate = (int)(r * 100);
            _achievementTrigger.CheckCondition(almostStopped);
        }
    }

    /// <summary>
    /// Only while Flying and not on water: casts 15 m straight down and places the effect 1 m above
    /// the hit, showing it only when the hit collider is on WaterLayer. In every other state the
    /// effect is hidden.
    /// </summary>
    private void CheckWaterEffect() {
        if (_currentState == State.Flying) {
            if (!_inWater && Physics.Raycast(transform.position, -Vector3.up, out _hitInfo, 15, WaterEffectCollisionMask)) {
                _waterEffect.transform.position = _hitInfo.point + Vector3.up;
                _waterEffect.gameObject.SetActive(_hitInfo.collider.gameObject.layer == WaterLayer);
            } else {
                _waterEffect.gameObject.SetActive(false);
            }
        }else {
            if (_waterEffect.gameObject.activeInHierarchy) {
                _waterEffect.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Derives the next state in a fixed order: stabilization wait, Crashed lock, speed-based
    /// ground states, altitude overrides, braking, then the g-force crash check last so it
    /// overrides all others. Example: at 50 knots a Taxing plane becomes Takeoff, at 3 m it becomes
    /// GainAltitude, above 4 m Flying, and after dropping back below 4 m Landing.
    /// </summary>
    private void CheckStateChange(float relativeAltitude) {
        State nextState = _currentState;
        // The delay is checked before it is decreased, so stabilization happens on the first frame
        // after it reaches zero; the g-force record is cleared at that moment.
        if (!_stabilized) {
            if (_stabilizeDelay <= 0) {
                _stabilized = true;
                ResetMaxGForce();
            }
            _stabilizeDelay -= GameTime.DeltaTime;
            return;
        }
        // Already crashed
        if (_currentState == State.Crashed) {
            return;
        }
        // Is stopped?
        else if (Aircraft.GetStopped()) {
            nextState = State.Landed;
        } else if (Aircraft.GetAirspeedKnots() < 20) {
            nextState = State.Taxing;
        } else if(nextState == State.Taxing || nextState == State.Landed) {
            nextState = State.Takeoff;
        }
        // Altitude status
        if (relativeAltitude > 4) {
            nextState = State.Flying;
        } else if (relativeAltitude > 2) {
            if (nextState == State.Flying) {
                nextState = State.Landing;
            } else if (nextState == State.Takeoff) {
                nextState = State.GainAltitude;
            }
        } else {
            if (nextState == State.Flying) {
                nextState = State.Landing;
            }
        }
        //  Breaking
        if (BrakesEnabled && relativeAltitude < 1) {
            if (nextState == State.Landing || nextState == State.Taxing) {
                nextState = State.LandingReduceSpeed;
            }
        }
        // Crashed!
        if (GetMaxGforce() > _maxGForceCrash) {
            if (_inWater) {
                _crashedInWater = true;
            }
            nextState = State.Crashed;
        }
        // StateChanged fires only when the state actually changes.
        if (nextState != _currentState) {
            State previousState = _currentState;
            _currentState = nextState;
            StateChanged(previousState, nextState);
        }
    }

    /// <summary>
    /// Water contact lands a water plane and crashes a land plane in water; ground contact crashes
    /// a water plane; a land plane on ground needs no action.
    /// </summary>
    private void HandleWheelCollision(bool waterCollision) {
        if (waterCollision) {
            if (_isWater) {
                HasLandedOnWater();
            } else {
                _crashedInWater = waterCollision;
                GotoCrashedState();
            }
        } else if (_isWater) {
            GotoCrashedState();
        } else {
            
        }
    }

    /// <summary>
    /// Only the first contact point is examined. Wheel-on-ground crashes water planes only,
    /// wheel-on-water lands water planes, and every other contact, including a land plane's wheel
    /// on water or any non-wheel collider, crashes with the water flag taken from the contact.
    /// </summary>
    private void OnCollisionEnter(Collision collision) {
        
        if (collision.contacts.Length > 0) {
            Collider colliderA = collision.contacts[0].thisCollider;
            Collider colliderB = collision.contacts[0].otherCollider;
            // Check Collisions
            bool involvedWater = colliderA.gameObject.layer == WaterLayer || colliderB.gameObject.layer == WaterLayer;
            if (!involvedWater && (colliderA is WheelCollider || colliderB is WheelCollider)) {
                if (_isWater) {
                    GotoCrashedState();
                }
                else {
                }

            } else if (involvedWater && (colliderA is WheelCollider || colliderB is WheelCollider) && _isWater) {
                HasLandedOnWater();
            } else {
                _crashedInWater = involvedWater;
                GotoCrashedState();
            }
            return;
        }
        // Crashed condition (either from boat or plane)
        bool crashedInWater = collision.gameObject.layer == WaterLayer;
        if (crashedInWater) {
            if (_isWater && !_boatWake.gameObject.activeInHierarchy){
                HasLandedOnWater();
                return;
            }else {
                _crashedInWater = crashedInWater;
                GotoCrashedState();
                return;
            }
        }
    }

    /// <summary>
    /// Leaving a water collider ends the on-water effects for water planes.
    /// </summary>
    private void OnCollisionExit(Collision collision) {
        bool crashedInWater = collision.gameObject.layer == WaterLayer;
        if(crashedInWater) {
            if (_isWater) {
                HasTakenOffFromWater();
            }
        }
    }

    /// <summary>
    /// The active state of _boatWake guards the block, so repeated calls each frame change nothing
    /// after the first; every water effect field must be assigned.
    /// </summary>
    private void HasLandedOnWater() {
        if (!_boatWake.gameObject.activeInHierarchy) {
            _boatWake.gameObject.SetActive(true);
            _leftWheelSpray.gameObject.SetActive(true);
            _leftWheelWake.gameObject.SetActive(true);
            _rightWheelWake.gameObject.SetActive(true);
            _rightWheelSpray.gameObject.SetActive(true);
            _dropsSpray.gameObject.SetActive(true);
            _rippleEffect.gameObject.SetActive(true);
            _ridingOnWaterSFX.SetActive(true);
            _bouyance.ShouldPlay(true);
            _inWater = true;
        }
    }

    /// <summary>
    /// Mirror of HasLandedOnWater, guarded by the same _boatWake check.
    /// </summary>
    private void HasTakenOffFromWater() {
        if (_boatWake.gameObject.activeInHierarchy) {
            _boatWake.gameObject.SetActive(false);
            _leftWheelSpray.gameObject.SetActive(false);
            _leftWheelWake.gameObject.SetActive(false);
            _rightWheelWake.gameObject.SetActive(false);
            _rightWheelSpray.gameObject.SetActive(false);
            _dropsSpray.gameObject.SetActive(false);
            _rippleEffect.gameObject.SetActive(false);
            _ridingOnWaterSFX.SetActive(false);
            _bouyance.ShouldPlay(false);
            _inWater = false;
        }
    }

    /// <summary>
    /// Runs only when a fire effect is assigned; shakes the camera, reverses the first engine, so
    /// at least one engine must exist, and shows the fire.
    /// </summary>
    public void EngineFail() {
        if (_engineFireEffect != null) {
            Aircraft.AircraftCamera.Shake(0.01f, 0.2f, 10, true);
            _engines[0].Reverse(true);
            _engineFireEffect.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Freezes the rigidbody and stops engines first; the model is swapped for an exploder only
    /// when the model and both exploders are assigned.
    /// </summary>
    public void Explode(bool water = false) {
        StopMovement();
        StopEngines();
        _waterEffect.gameObject.SetActive(false);
        if (_visual != null && _groundExploder != null && _waterExploder != null) {
            _visual.SetActive(false);
            if (water) {
                _waterExploder.gameObject.SetActive(true);
            } else {
                _groundExploder.gameObject.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Stores the template object and zone used by DropObject and DropZoneDistanceFactor, then
    /// opens the drop gate.
    /// </summary>
    public void EnterDropZone(DropObject dropObject, DropMissionObjective.DropZone dropZone) {
        _dropZone = dropZone;
        _dropObject = dropObject;
        if (_dropGateToggle != null) {
            _dropGateToggle.PlayForward();
        }
        if (EventEnterDropZone != null) {
            EventEnterDropZone();
        }
    }

    /// <summary>
    /// Clearing _dropObject makes any drops still scheduled do nothing and returns
    /// DropZoneDistanceFactor to 1.
    /// </summary>
    public void ExitDropZone() {
        _dropObject = null;
        if(_dropGateToggle != null) {
            _dropGateToggle.PlayBackward();
        }
        if (EventExitDropZone != null) {
            EventExitDropZone();
        }
    }

    /// <summary>
    /// At least one drop is always scheduled, so a count of 0 still drops once.
    /// </summary>
    public void DropObject(int objects, float interval) {
        _nDrops = Mathf.Max(1, objects);
        _dropInterval = interval;
        _droppingObjects = true;
        _droppingTimer = _dropInterval;
        _dropped = 0;
    }

    /// <summary>
    /// Clones the template at the drop anchor with the template's own rotation; KeepAttached
    /// parents the clone to the anchor and KeepVelocity copies this rigidbody's velocity. Listeners
    /// receive the clone's DropObject, not the template.
    /// </summary>
    private void DropObject() {
        if (_dropObject == null) {
            return;
        }
        var droppedGameObject = Instantiate(_dropObject.gameObject, _dropAnchor.position, _dropObject.transform.rotation);
        if (_dropObject.KeepAttached) {
            droppedGameObject.transform.parent = _dropAnchor;
        }
        if (_dropObject.KeepVelocity) {
            droppedGameObject.GetComponent<Rigidbody>().velocity = GetComponent<Rigidbody>().velocity;
        }
        if(EventObjectDropped != null) {
            EventObjectDropped(droppedGameObject.GetComponent<DropObject>());
        }
    }

    /// <summary>
    /// Crashing twice is ignored. This path skips the stabilization wait, so collisions can crash
    /// the plane during the first seconds after Reset.
    /// </summary>
    private void GotoCrashedState() {
        if(_currentState == State.Crashed) {
            return;
        }
        GetComponent<AudioSource>().PlayOneShot(_crashSound);
        if (_soundBarrierEffect != null) {
            _soundBarrierEffect.SetActive(false);
        }
        State previousState = _currentState;
        _currentState = State.Crashed;
        StateChanged(previousState, _currentState);
    }

    public void EnableControl(bool enable) {
        Aircraft.EnableControl(enable);
    }

    /// <summary>
    /// Explode runs before listeners hear of the crash. The power-up is notified inside the same
    /// null check, so it only sees state changes while EventStateChanged has a subscriber.
    /// </summary>
    private void StateChanged(State previousState, State currentState) {
        if(currentState == State.Crashed) {
            Explode(_crashedInWater);
        }
        if (EventStateChanged != null) {
            EventStateChanged(this, previousState, currentState);
            if(_powerUp != null) {
                _powerUp.OnAirplaneStateChange(previousState, currentState);
            }
        }
    }

    /// <summary>
    /// Returns the current airplane state.
    /// </summary>
    /// <returns></returns>
    public State GetCurrentState() {
        return _currentState;
    }

    /// <summary>
    /// Returns the max last gs.
    /// </summary>
    /// <returns></returns>
    public int GetMaxGforce() {
        return _maxGforce;
    }

    /// <summary>
    /// Reset the max G-Force
    /// </summary>
    public void ResetMaxGForce() {
        _maxGforce = 0;
    }

    /// <summary>
    /// Starts all engines.
    /// </summary>
    public void StartEngines() {
        // Presses each engine's start button and plays every AudioSource on the engine object.
        EnginesEnabled = true;
        foreach (var engine in _engines) {
            // Start the engine
            engine.EngineStartController.SetManualInputButtonPressed(true);
            // Play the start sound
            foreach (var audioSource in engine.GetComponents<AudioSource>()) {
                audioSource.Play();
            }
        }
    }

    /// <summary>
    /// Stops all engines
    /// </summary>
    public void StopEngines() {
        // Releases the start button, stops the engine and silences its audio sources; Explode
        // calls this too.
        EnginesEnabled = false;
        foreach (var engine in _engines) {
            // Stop the engine
            engine.EngineStartController.SetManualInputButtonPressed(false);
            engine.Stop(true);
            // Stop the sound
            foreach (var audioSource in engine.GetComponents<AudioSource>()) {
                audioSource.Stop();
            }
        }
    }

    /// <summary>
    /// Set the engine throttle value in the range (0,1)
    /// </summary>
    /// <param name="value">Value in ang object (0,1)</param>
    public void SetThrottle(float value) {
        // The value is also stored so FixedUpdate can scale water drag.
        _currentThrotleValue = value;
        foreach (var engine in _engines) {
            engine.ThrottleController.SetManualInputMinusOneToOne(value);
        }
    }

    /// <summary>
    /// Activates the wheels breaking.
    /// </summary>
    public void ActivateWheelsBrake() {
        // With _airBrake set only the flag changes; FixedUpdate then does the braking.
        BrakesEnabled = true;
        if (!_airBrake) {
            foreach (var wheelBrake in _brakeWheels) {
                wheelBrake.Controller.SetManualInputButtonPressed(true);
            }
        }
    }

    /// <summary>
    /// On water with throttle under 0.1, a forward-moving plane gets a backward force of mass × 10
    /// × (1 − throttle), a deceleration of 9.5 m/s² at throttle 0.05. The air brake adds a flat 10
    /// m/s² deceleration outside Flying. The forward-velocity check keeps either force from pushing
    /// the plane backwards once it stops.
    /// </summary>
    public void FixedUpdate() {
        if(_isWater && _inWater && _currentThrotleValue < 0.1f)
        {
            if (Vector3.Dot(transform.forward, _rigidbody.velocity) > 0.1f)
            {
                _rigidbody.AddForce(transform.forward * -_rigidbody.mass * 10f * (1f - _currentThrotleValue), ForceMode.Force);
            }
        }
        if (BrakesEnabled && _airBrake && _currentState != State.Flying) {
            if(Vector3.Dot(transform.forward, _rigidbody.velocity) > 0.1f) {
                _rigidbody.AddForce(transform.forward * -_rigidbody.mass * 10, ForceMode.Force);
            }

        }
    }

    /// <summary>
    /// Releases the wheels break.
    /// </summary>
    public void ReleaseWheelsBrake() {
        // Undoes ActivateWheelsBrake.
        BrakesEnabled = false;
        if (!_airBrake) {
            foreach (var wheelBrake in _brakeWheels) {
                wheelBrake.Controller.SetManualInputButtonPressed(false);
            }
        }
    }

    /// <summary>
    /// Steer the airplane nose wheels.
    /// </summary>
    /// <param name="value">Value in (-1,1) that represents the direction. Negative value means left.</param>
    public void Steer(float value) {
        // Ignored while SteerEnabled is false.
        if (SteerEnabled) {
            foreach (var wheel in _steerableWheels) {
                wheel.Controller.SetManualInputMinusOneToOne(value);
            }
        }
    }

    /// <summary>
    /// Starts the open landing gear sequence.
    /// </summary>
    public void OpenLandingGear() {
        // The gear button is pressed here and released by CheckTogleInput on the next Update,
        // giving a one-frame press; an amphibian switches to land mode with the gear.
        if (!LandingGearEnabled) {
            LandingGearEnabled = true;
            _landingGear.LandingGearController.SetManualInputButtonPressed(true);
            if (_isAmphibius) {
                _isWater = false;
                SwitchAmphibiusMode();
            }
        }
    }

    /// <summary>
    /// Starts the close landing gear sequence.
    /// </summary>
    public void CloseLandingGear() {
        // The same button press is used for closing; an amphibian switches to water mode.
        if (LandingGearEnabled) {
            LandingGearEnabled = false;
            _landingGear.LandingGearController.SetManualInputButtonPressed(true);
            if (_isAmphibius) {
                _isWater = true;
                SwitchAmphibiusMode();
            }
        }
    }

    /// <summary>
    /// Activating or deactivating the land and water object sets can disturb the root rigidbody, so
    /// its velocity and angular velocity are captured before the swap and written back after it.
    /// </summary>
    private void SwitchAmphibiusMode() {
        if (_isAmphibius) {
            var savedVelocity = _rootRigidbody.velocity;
            var savedAngularVelocity = _rootRigidbody.angularVelocity;
            foreach (var obj in _objectsIsLand) {
                obj.SetActive(!_isWater);
            }
            foreach (var obj in _objectsIsWater) {
                obj.SetActive(_isWater);
            }
            _rootRigidbody.velocity = savedVelocity;
            _rootRigidbody.angularVelocity = savedAngularVelocity;
        }
    }

    /// <summary>
    /// Releases a held landing-gear button, turning each press into a single-frame pulse.
    /// </summary>
    private void CheckTogleInput() {
        if (_landingGear.LandingGearController.GetButton()) {
            _landingGear.LandingGearController.SetManualInputButtonPressed(false);
        }
    }

    /// <summary>
    /// Steers the plane 
    /// </summary>
    /// <param name="aileron">Value in (-1,1) that represents the aileron angle between min and max. Negative value will point the airplane to the left.</param>
    /// <param name="elevator">Value in (-1,1) that represents the elevator angle between min and max. Negative value will make the airplane point up.</param>
    /// <param name="rudder">Value in (-1,1) that represents the rudder angle between min and max. Negative value will make the airplane yaw to the left.</param>
    public void SetAerofoils(float aileron, float elevator, float rudder) {
        // Each axis is applied only while its enable flag is set, leaving disabled surfaces at
        // their last input.
        if (AileronEnabled) {
            foreach (var controlSurface in _aileronsControlSurface) {
                controlSurface.Controller.SetManualInputMinusOneToOne(aileron);
            }
        }
        if (ElevatorEnabled) {
            foreach (var controlSurface in _elevatorsControlSurface) {
                controlSurface.Controller.SetManualInputMinusOneToOne(elevator);
            }
        }
        if (RudderEnabled) {
            foreach (var controlSurface in _ruddersControlSurface) {
                controlSurface.Controller.SetManualInputMinusOneToOne(rudder);
            }
        }
    }
    
    /// <summary>
    /// The ray starts 1 m above the pivot and 1 is subtracted, so a hit 6 m down gives 5 m; results
    /// are clamped at 0. With no hit the altitude is 0, which CheckStateChange treats as on the
    /// ground.
    /// </summary>
    private float CalculateRelativeAltitude() {
        RaycastHit hit;
        if (Physics.Raycast(transform.position + Vector3.up, -Vector3.up, out hit, float.PositiveInfinity, AltitudeCollisionMask)) {
            return Mathf.Clamp(hit.distance - 1, 0, float.MaxValue);
        }
        return 0;
    }

    /// <summary>
    /// Gets the current relative altitude of the airplane.
    /// </summary>
    /// <returns>The current relative altitude of the airplane in meters.</returns>
    public float GetRelativeAltitude() {
        // Returns the smoothed value, which lags the raw raycast.
        return _relativeAltitude;
    }

    public Vector3 Position { get { return _transform.position; } }

    /// <summary>
    /// Saves the velocities before going kinematic and disables every engine component.
    /// </summary>
    private void StopMovement() {
        savedVelocity = _rigidbody.velocity;
        savedAngularVelocity = _rigidbody.angularVelocity;
        _rigidbody.isKinematic = true;
        foreach (var engine in _engines) {
            engine.enabled = false;
        }
    }

    /// <summary>
    /// Counterpart of StopMovement.
    /// </summary>
    private void ResumeMovement() {
        _rigidbody.isKinematic = false;
        _rigidbody.velocity = savedVelocity;
        _rigidbody.angularVelocity = savedAngularVelocity;
        foreach (var engine in _engines) {
            engine.enabled = true;
        }
    }

    [ContextMenu("Print Snapshot")]
    public void PrintSnapshot() {
        
    }

    /// <summary>
    /// Stores the raw, not the smoothed, relative altitude, and pitch and yaw only.
    /// </summary>
    public AirplaneSnapshot Snapshot() {
        return new AirplaneSnapshot(transform.position, new Vector3(transform.rotation.eulerAngles.x, transform.rotation.eulerAngles.y, 0), _rigidbody.velocity, _rigidbody.angularVelocity, _currentState, CalculateRelativeAltitude());
    }

    /// <summary>
    /// The state is assigned directly, so no StateChanged event fires and no explosion runs. The
    /// plane is teleported while kinematic, faced along its horizontal velocity, and given the full
    /// speed along that heading: a velocity of (30, -40, 0) has magnitude 50 and is added as (50,
    /// 0, 0). Unpause is invoked after 0.5 s, and the exploders are restored and hidden.
    /// </summary>
    public void RestoreSnapshot(AirplaneSnapshot snapshot) {
        // Set the previous state
        _currentState = snapshot.State;
        // Set position
        _rigidbody.isKinematic = true;
        transform.position = snapshot.Position;
        transform.forward = new Vector3(snapshot.Velocity.x, 0.0f, snapshot.Velocity.z);
        _rigidbody.isKinematic = false;
        // Engines On
        StartEngines();
        foreach (Engine engine in _engines) {
            engine.enabled = true;
        }
        // Speed
        float magnitude = snapshot.Velocity.magnitude;
        var direction = new Vector3(snapshot.Velocity.x, 0.0f, snapshot.Velocity.z).normalized;
        _rigidbody.AddForce((direction * magnitude), ForceMode.VelocityChange);
        // Angular Velocity
        _rigidbody.angularVelocity = Vector3.zero;
        // GForce status
        ResetMaxGForce();
        Invoke("Unpause", 0.5f);
        // Effects Reset
        _waterEffect.gameObject.SetActive(false);
        if (_visual != null && _groundExploder != null && _waterExploder != null) {
            _visual.SetActive(true);
            _waterExploder.RestoreBodies();
            _groundExploder.RestoreBodies();
            _waterExploder.gameObject.SetActive(false);
            _groundExploder.gameObject.SetActive(false);
        }
        ResetEffects();
    }

    /// <summary>
    /// Invoked by name from RestoreSnapshot, so renaming it breaks that delayed call; it also
    /// clears the water-crash flag.
    /// </summary>
    private void Unpause() {
        _crashedInWater = false;
        _paused = false;
    }

    /// <summary>
    /// The guard keeps a second Pause from overwriting the saved velocities with the frozen
    /// rigidbody's values.
    /// </summary>
    public void Pause() {
        if (!_paused) {
            _paused = true;
            if (_speedEffect != null) {
                _speedEffect.gameObject.SetActive(false);
            }
            StopMovement();
            if(_powerUp != null) {
                _powerUp.OnPause();
            }
        }
    }

    /// <summary>
    /// A crashed plane stays frozen.
    /// </summary>
    public void Resume() {
        if (_paused && _currentState != State.Crashed) {
            _paused = false;
            ResumeMovement();
            if (_powerUp != null) {
                _powerUp.OnResume();
            }
        }
    }

    /// <summary>
    /// Breadth-first walk over this transform's whole hierarchy collecting every Collider, then the
    /// span is the width of their world-space bounds along the x axis. With no colliders the result
    /// is negative infinity.
    /// </summary>
    public float GetWingSpan() {
        float max = float.NegativeInfinity;
        float min = float.PositiveInfinity;
        var colliders = new List<Collider>();
        var nodes = new Queue<Transform>();
        nodes.Enqueue(transform);
        while (nodes.Count != 0) {
            var node = nodes.Dequeue();
            var nodeCollider = node.GetComponent<Collider>();
            if (nodeCollider) {
                colliders.Add(nodeCollider);
            }
            foreach (var child in node.transform) {
                nodes.Enqueue(child as Transform);
            }
        }
        for (int i = 0; i < colliders.Count; i++) {
            max = Mathf.Max(colliders[i].bounds.max.x, max);
            min = Mathf.Min(colliders[i].bounds.min.x, min);
        }
        return max - min;
    }

    /// <summary>
    /// Makes the rigidbody kinematic so Update's interpolation fully controls the pose, faces the
    /// end point and sets Cutscene directly, without raising StateChanged.
    /// </summary>
    public void StartCutseneState(Transform start, Transform end, float time) {
        _rigidbody.isKinematic = true;
        _startCutscenePosition = start;
        transform.position = start.position;
        _endCutscenePosition = end;
        transform.forward = (end.position - start.position).normalized;
        _cutseneTimerTotal = _cutseneTimer = time;
        _currentState = State.Cutscene;
        _waterEffect.gameObject.SetActive(false);
    }

    /// <summary>
    /// Same hierarchy walk as GetWingSpan, measuring the world-space bounds along the z axis.
    /// </summary>
    public float GetLength() {
        float max = float.NegativeInfinity;
        float min = float.PositiveInfinity;
        var colliders = new List<Collider>();
        var nodes = new Queue<Transform>();
        nodes.Enqueue(transform);
        while (nodes.Count != 0) {
            var node = nodes.Dequeue();
            var nodeCollider = node.GetComponent<Collider>();
            if (nodeCollider) {
                colliders.Add(nodeCollider);
            }
            foreach (var child in node.transform) {
                nodes.Enqueue(child as Transform);
            }
        }
        for (int i = 0; i < colliders.Count; i++) {
            max = Mathf.Max(colliders[i].bounds.max.z, max);
            min = Mathf.Min(colliders[i].bounds.min.z, min);
        }
        return max - min;
    }

    /// <summary>
    /// Hands the current state to the power-up; does nothing without one.
    /// </summary>
    public void TogglePowerUp() {
        if( _powerUp == null) {
            return;
        }
        _powerUp.Toggle(_currentState);
    }
}
