/*
 * Each LateUpdate, the rain rig follows an origin (the main camera, or an airplane after
 * InitAirplaneRain) using only its yaw. It tilts the rain emitter back as airspeed rises. When the
 * origin is low enough, it puts ground splash drops where a downward raycast hits.
 */
using UnityEngine;

public class Rain : MonoBehaviour {

    /// <summary>
    /// Raycast mask of all layers except 2, 5, 8 and 19.
    /// </summary>
    public static readonly int DropCollisionMask = ~((1 << 19) | (1 << 8) | (1 << 5) | (1 << 2));

    [SerializeField] ParticleSystem _rain;
    [SerializeField] ParticleSystem _drops;

    [SerializeField] float _upOffset = 6f;
    [SerializeField] float _speedScale = 80f;
    [SerializeField] float _maxAngle = 80f;

    [SerializeField] float _showDropAltitude = 2.0f;

    Airplane _airplane;

    Transform _origin;

    void Start()
    {
        InitCameraRain();
    }

    public void InitAirplaneRain (Airplane airplane)
    {
        _airplane = airplane;
        _origin = airplane.transform;

        _drops.gameObject.SetActive(CanShow());
    }

    public void InitCameraRain()
    {
        _origin = Camera.main.transform;
        _drops.gameObject.SetActive(CanShow());
    }

	void LateUpdate () {

        float velocity = 0f;
        if (_airplane)
            velocity = _airplane.Aircraft.GetAirspeedKnots();

        transform.position = _origin.position;
        transform.rotation = Quaternion.Euler(0f, _origin.eulerAngles.y, 0.0f);

        // Euler 90 on X turns forward to straight down, so a negative offset along it puts the
        // emitter _upOffset above the origin, tilted by the speed angle.
        Quaternion rotationAngle = Quaternion.Euler(90f + Angle(velocity), 0f, 0.0f);
        Vector3 localPos = rotationAngle * Vector3.forward * -_upOffset;

        _rain.transform.localPosition = localPos;
        _rain.transform.localRotation = rotationAngle;

	    if (CanShow())
	    {
            RaycastHit hit;
            // Cast from 2 units above the origin so ground just under it is still hit; drops sit
            // 0.2 above the hit point.
            if (Physics.Raycast(_origin.position + (Vector3.up * 2f), -Vector3.up,
                out hit, Mathf.Infinity, DropCollisionMask))
            {
                _drops.transform.position = new Vector3(hit.point.x, hit.point.y + .2f, hit.point.z);
            }

            _drops.gameObject.SetActive(true);
	    }
	    else
	    {
            _drops.gameObject.SetActive(false);
        }
    }

    bool CanShow()
    {
        float y = _origin.position.y;

        if (_airplane)
        {
            // With an airplane, altitude relative to the ground is used instead of world Y.
            y = _airplane.GetRelativeAltitude();
        }

        return ( y < _showDropAltitude);
    }

    float Angle(float speed)
    {
        // Speed is clamped to at least _speedScale, so slow speeds give 0; for example 160 knots
        // at a scale of 80 gives (1 - 1/2) * 80 = 40 degrees, approaching _maxAngle at high speed.
        return (1.0f - 1 / (Mathf.Clamp(speed, _speedScale, float.MaxValue) / _speedScale)) * _maxAngle;
    }
}
