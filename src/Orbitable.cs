using UnityEngine;

/// <summary>
/// Base for cameras that orbit a target at a distance, easing toward a requested angle each
/// LateUpdate.
/// </summary>
public abstract class Orbitable : MonoBehaviour 
{
    [SerializeField] 
    private float _distanceMin = 1f;

    [SerializeField] 
    private float _distanceMax = 5f;

    [SerializeField] 
    private float _yMinLimit = 10f;

    [SerializeField] 
    private float _yMaxLimit = 45f;

    [SerializeField]
    private float _speed = 4f;

    [SerializeField]
    private bool _zoom = true;

    private Transform _target;

    private float _distance;
    private float _targetRotationX;
    private float _targetRotationY;
    private float _currentRotationX;
    private float _currentRotationY;

    private Vector3 _rotationOffset;

    private float _currentDistanceMin;
    private float _currentDistanceMax;

    /// <summary>
    /// Runtime distance range, seeded from the serialized fields in Awake; subclasses that override
    /// Awake must call the base.
    /// </summary>
    public float DistanceMin { get; set; }

    public float DistanceMax { get; set; }

    /// <summary>
    /// Starting angles are yaw 0 and pitch at the lower limit.
    /// </summary>
    public Vector2 InitialRotation { get { return new Vector2(0, _yMinLimit); } }

    public virtual void Awake()
    {
        DistanceMin = _distanceMin;
        DistanceMax = _distanceMax;
    }

    /// <summary>
    /// Set the object targetted by the camera.
    /// </summary>
    /// <param name="target"> Target object. </param>
    public void SetTarget(Transform target)
    {
        SetTarget(target, Vector3.zero);
    }

    public void SetTarget(Transform target, Vector3 offset)
    {
        _target = target;
        _rotationOffset = offset;
        Init();
    }

    /// <summary>
    /// Sets the rotation of the camera.
    /// Rotation is clamped between _yMinLimit and _yMaxLimit.
    /// </summary>
    /// <param name="x"> Value for x. </param>
    /// <param name="y"> Value for y. Referenced so that the clamped value can be given back. </param>
    public void SetRotation(ref float x, ref float y)
    {
        // Only y is clamped. The axes swap here: y (pitch) goes to _targetRotationX and x (yaw) to
        // _targetRotationY, matching Quaternion.Euler(pitch, yaw, 0).
        y = ClampAngle(y, _yMinLimit, _yMaxLimit);
        _targetRotationX = y;
        _targetRotationY = x;
    }

    public void SetDistance(float distanceFactor)
    {
        // A factor of 0 gives DistanceMin and 1 gives DistanceMax; Mathf.Lerp clamps the factor to
        // [0, 1].
        _distance = Mathf.Lerp(DistanceMin, DistanceMax, distanceFactor);
    }

    public void EnableOrbit()
    {
        enabled = true;
    }
    
    public void DisableOrbit()
    {
        enabled = false;
    }

    /// <summary>
    /// Initialize values acording to the settings of the camera.
    /// </summary>
    private void Init()
    {
        _distance = DistanceMin;
        _targetRotationY = _yMinLimit;
        float x = InitialRotation.x;
        float y = InitialRotation.y;
        SetRotation(ref x, ref y);

        // Snaps the current angles to the targets so the camera starts in place instead of easing
        // in from zero.
        _currentRotationX = _targetRotationX;
        _currentRotationY = _targetRotationY;

        // _target must be non-null here, because SetRotation reads its position.
        SetRotation(_currentRotationX, _currentRotationY, _distance);
    }

    private void LateUpdate()
    {
        if (_target == null)
        {
            return;
        }

        // Each frame closes Time.deltaTime * _speed of the remaining gap; at 60 fps with speed 4
        // that is about 6.7%.
        _currentRotationX = Mathf.Lerp(_currentRotationX, _targetRotationX, Time.deltaTime * _speed);
        _currentRotationY = Mathf.Lerp(_currentRotationY, _targetRotationY, Time.deltaTime * _speed);

        if (_zoom)
        {
            // Pitch drives zoom. With limits 10 to 45, a pitch of 27.5 gives a factor of 0.5 and
            // the midpoint distance.
            float distanceFactor = (_currentRotationX - _yMinLimit) / (_yMaxLimit - _yMinLimit);
            _distance = Mathf.Lerp(DistanceMin, DistanceMax, distanceFactor);
        }

        // Also keeps distances set through SetDistance inside the current range.
        _distance = Mathf.Clamp(_distance, DistanceMin, DistanceMax);

        SetRotation(_currentRotationX, _currentRotationY, _distance);
    }

    /// <summary>
    /// Sets the rotation of the camera.
    /// </summary>
    /// <param name="x"> Rotation in X axis. </param>
    /// <param name="y"> Rotation in Y axis. </param>
    /// <param name="distance"> Distance from target. </param>
    public void SetRotation(float x, float y, float distance)
    {
        Quaternion rotation = Quaternion.Euler(x, y, 0f);
        // The camera sits distance units behind the target along the rotated back axis.
        Vector3 tmpPos = new Vector3(0f, 0f, -distance);
        Vector3 position = rotation * tmpPos + _target.position;
        transform.rotation = rotation;
        transform.position = position;
        // The offset is applied after positioning, so it turns the view without moving the camera.
        transform.Rotate(_rotationOffset);
    }

    private float ClampAngle(float angle, float min, float max)
    {
        // Only one 360 wrap is applied before clamping to [min, max].
        if (angle < -360)
        {
            angle += 360;
        }
                
        if (angle > 360)
        {
            angle -= 360;
        }
        
        return Mathf.Clamp(angle, min, max);
    }
}
