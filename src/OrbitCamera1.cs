/*
 * Orbits the main camera around the root of this object's hierarchy, driven by mouse drags. A drag
 * that starts over UI is ignored. After the mouse is released, the camera waits _restoreCameraTime
 * and then eases back toward the target's heading and the starting pitch. Bank always eases toward
 * the target's roll. An optional random shake adds offsets from generated curves. The result is
 * copied to Camera.main together with this Camera's field of view and clip planes.
 */
using System;
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OrbitCamera1 : AircraftCamera
{
    public float distance = 15f;
    public float xSpeed = 1f;
    public float ySpeed = 1f;
    public float yMinLimit = -20f;
    public float yMaxLimit = 80f;
    public float distanceMin = 15f;
    public float distanceMax = 20f;

    [SerializeField] private float _restoreCameraTime = 2f;

    [SerializeField]
    private float _targetYOffset = 2f;

    /// <summary>
    /// The shake curves are keyed on absolute Time.time values, so they are sampled with Time.time
    /// and not with a local timer.
    /// </summary>
    private AnimationCurve _shakeAnimX;
    private AnimationCurve _shakeAnimY;
    private bool _shakeActive;
    private bool _shakeLoop;
    private Vector3 _shakeOffset;

    private float _intensity;
    private float _force;
    private float _density;


    private Vector3 delta;
    private Vector3 MouseStart;
    private bool FirstClick;
    private Transform target;

    /// <summary>
    /// x is yaw and y is pitch, in degrees, fed to Quaternion.Euler(y, x, bank).
    /// </summary>
    private float x;
    private float y;

    private float _currentBank;
    /// <summary>
    /// Records yaw and pitch at enable; only the pitch is used later as the rest pitch the camera
    /// returns to.
    /// </summary>
    private Vector2 originalPos;
    private float _restoreCameraDelayTime;
    private float _restoreCameraCurrentTime;

    private bool ClickUI = false;

    private AnimationCurve _restoreCurve;

    private Camera _camera;

    void OnEnable()
    {
        var angles = transform.localEulerAngles;
        x = angles.y;
        y = angles.x;

        target = transform.root;
        originalPos = new Vector2(x, y);

        // Maps curve time 0 to 2 onto weight 0 to 1 with easing at both ends.
        _restoreCurve = AnimationCurve.EaseInOut(0f, 0f, 2f, 1f);
        _currentBank = transform.localEulerAngles.z;

        _camera = gameObject.GetComponent<Camera>();
    }

    void ApplyToCamera(Vector3 position, Quaternion rotation)
    {
        Camera.main.transform.position = position;
        Camera.main.transform.rotation = rotation;
        // The shake offset is applied twice, first as a local rotation in degrees and then as a
        // local translation in units.
        Camera.main.transform.Rotate(_shakeOffset);
        Camera.main.transform.Translate(_shakeOffset);
        Camera.main.fieldOfView = _camera.fieldOfView;
        Camera.main.nearClipPlane = _camera.nearClipPlane;
        Camera.main.farClipPlane = _camera.farClipPlane;
    }

    void LateUpdate()
    {
        if (target == null)
        {
            return;
        }

        if (Input.GetMouseButton(0))
        {
            // The first frame of a press records the start point; later frames measure delta from
            // that fixed point, not from the previous frame, so holding the mouse away from the
            // start keeps turning the camera.
            if (FirstClick)
            {
                // A press that begins over UI sets ClickUI, and delta stays zero until release.
                if (UICamera.Raycast(new Vector3(Input.mousePosition.x, Input.mousePosition.y)))
                {
                    ClickUI = true;
                }

                MouseStart = Input.mousePosition;
                FirstClick = false;
                delta = Vector3.zero;
            }
            else
            {
                if (!ClickUI)
                {
                    // Any real drag restarts the restore delay and the easing progress.
                    _restoreCameraDelayTime = 0;
                    _restoreCameraCurrentTime = 0;
                    delta = Input.mousePosition - MouseStart;
                }
            }
        }
        else
        {
            ClickUI = false;
            FirstClick = true;
            delta = Vector3.zero;
        }

        // These are per-frame steps: with xSpeed 1 and distance 15, delta.x 100 adds 30 degrees of
        // yaw, while delta.y 100 removes 2 degrees of pitch.
        x += delta.x * xSpeed * distance * 0.02f;
        y -= delta.y * ySpeed * 0.02f;
        // With the defaults, pitch stays between -20 and 80.
        y = ClampAngle(y, yMinLimit, yMaxLimit);

        var targetRotation = target.transform.rotation.eulerAngles;

        // Restoring runs only while no drag is in progress, and only when GameTime.DeltaTime is
        // positive, so a paused game does not restore.
        if(FirstClick || ClickUI)
        {
            if(GameTime.DeltaTime > 0)
            {
                _restoreCameraDelayTime += GameTime.DeltaTime;

                if (_restoreCameraDelayTime > _restoreCameraTime)
                {
                    // Curve time grows at a tenth of game time, so the weight reaches 1 about 20
                    // seconds after the delay; because that weight is reused each frame on the
                    // current angles, x and y close in well before then.
                    _restoreCameraCurrentTime += GameTime.DeltaTime * 0.1f;
                    float timeCurveIndex = _restoreCurve.Evaluate(_restoreCameraCurrentTime);

                    x = Mathf.LerpAngle(x, targetRotation.y, timeCurveIndex);
                    y = Mathf.LerpAngle(y, originalPos.y, timeCurveIndex);
                }
            }
        }

        // Bank follows the target's roll with a factor of three times the frame time, whatever the
        // input is.
        _currentBank = Mathf.LerpAngle(_currentBank, targetRotation.z, GameTime.DeltaTime * 3f);

        Quaternion rotation = Quaternion.Euler(y, x, _currentBank);
        // Distance is clamped into the range every frame; with the defaults of 15 to 20, it stays
        // at 15.
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);
        // The camera sits at distance along the rotated back vector from a point _targetYOffset
        // above the target's pivot.
        Vector3 position = rotation * Vector3.back * distance + target.position + Vector3.up * _targetYOffset;

        // The shake must be sampled before ApplyToCamera, which reads _shakeOffset.
        UpdateShake();
        ApplyToCamera(position, rotation);
    }

    /// <summary>
    /// Snaps the camera at once, with no easing: yaw goes to the target's heading, pitch to the
    /// recorded rest pitch and bank to the target's roll. It needs target, which is set in
    /// OnEnable. It does not sample the shake, so the last _shakeOffset is reused.
    /// </summary>
    public override void Reset()
    {
        _restoreCameraDelayTime = 0;
        _restoreCameraCurrentTime = 0;
        ClickUI = false;
        // A pointer still held from before counts as a new press on the next frame.
        FirstClick = true;
        delta = Vector3.zero;
        var eulerAngles = target.transform.rotation.eulerAngles;
        x = eulerAngles.y;
        y = originalPos.y;

        _currentBank = eulerAngles.z;

        Quaternion rotation = Quaternion.Euler(y, x, _currentBank);
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);
        Vector3 position = rotation*Vector3.back*distance + target.position + Vector3.up*_targetYOffset;

        ApplyToCamera(position, rotation);
    }

    /// <summary>
    /// Folds by at most one turn and then clamps: 370 becomes 10, and -400 becomes -40 before
    /// clamping to the minimum.
    /// </summary>
    public static float ClampAngle(float angle, float min, float max)
    {
        if (angle < -360f)
        {
            angle += 360f;
        }

        if (angle > 360f)
        {
            angle -= 360f;
        }

        return Mathf.Clamp(angle, min, max);
    }


    /// <summary>
    /// The shake ends only once Time.time passes the last key of both curves; the offset is then
    /// zeroed, and a looping shake is rebuilt from now with the same parameters.
    /// </summary>
    void UpdateShake()
    {
        if (_shakeActive)
        {
            float shakePosX = _shakeAnimX.Evaluate(Time.time);
            float shakePosY = _shakeAnimY.Evaluate(Time.time);

            _shakeOffset.x = shakePosX;
            _shakeOffset.y = shakePosY;

            if (Time.time > _shakeAnimX[_shakeAnimX.length - 1].time)
            {
                if (Time.time > _shakeAnimY[_shakeAnimY.length - 1].time)
                {
                    _shakeActive = false;

                    _shakeOffset = Vector3.zero;

                    if (_shakeLoop)
                    {
                        Shake(_intensity, _force, _density, true);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Only clears the loop flag, so a shake already running plays out to its end.
    /// </summary>
    public override void StopShake()
    {
        _shakeLoop = false;
    }

    /// <summary>
    /// Builds curves with a zero key at now, then density random keys spaced intensity seconds
    /// apart, each a point inside a circle of radius force, then a closing zero key. For example,
    /// intensity 0.05 and density 4 give a shake lasting 0.25 seconds.
    /// </summary>
    public override void Shake(float intensity, float force, float density, bool loop = false)
    {
        _shakeLoop = loop;

        _intensity = intensity;
        _force = force;
        _density = density;

        _shakeAnimX = new AnimationCurve();
        _shakeAnimY = new AnimationCurve();

        float time = Time.time;

        _shakeAnimX.AddKey(time, 0f);
        _shakeAnimY.AddKey(time, 0f);

        // Because density is a float, a value of 2.5 still produces three random keys.
        for (int i = 0; i < density; i++)
        {
            time += intensity;

            Vector2 shake = UnityEngine.Random.insideUnitCircle * force;

            _shakeAnimX.AddKey(time, shake.x);
            _shakeAnimY.AddKey(time, shake.y);
        }

        time += intensity;

        _shakeAnimX.AddKey(time, 0f);
        _shakeAnimY.AddKey(time, 0f);

        _shakeActive = true;
    }
}
