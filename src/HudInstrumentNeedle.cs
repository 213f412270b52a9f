/*
 * Rotates a HUD needle about a local axis, mapping a value linearly from a value range onto an
 * angle range. It also plays an alert tween while the value is below the airplane's cruise start
 * speed and the altitude is above 10. Init must run first: it captures the rest rotation that each
 * update starts from and sets up both speed markers.
 */
using UnityEngine;

public class HudInstrumentNeedle : MonoBehaviour
{
    [SerializeField]
    private float _minValue = 0.0f;
    [SerializeField]
    private float _maxValue = 1.0f;

    [SerializeField]
    private float _minAngleDegrees = 0.0f;
    [SerializeField]
    private float _maxAngleDegrees = 360.0f;

    [SerializeField]
    private Vector3 _rotationAxis = new Vector3(0.0f, 0.0f, 1.0f);

    [SerializeField] private SpeedHelper _cruiseSpeed;
    [SerializeField] private SpeedHelper _dangerSpeed;

    [SerializeField] private TweenAlpha _alertTween;

    Quaternion _initialRotation = Quaternion.identity;

    public void Init()
    {
        _rotationAxis.Normalize();
        _initialRotation = gameObject.transform.localRotation;

        _cruiseSpeed.SetValues(App.User.SelectedAirplane, true, _maxValue, _minValue, _minAngleDegrees, _maxAngleDegrees);
        _dangerSpeed.SetValues(App.User.SelectedAirplane, false, _maxValue, _minValue, _minAngleDegrees, _maxAngleDegrees);
    }

    public void SetNeedleValue(float instrumentValue, float altitude)
    {
        if (instrumentValue < App.User.SelectedAirplane.CruiseSpeedStart && altitude > 10)
        {
            if (!_alertTween.enabled) {
                _alertTween.PlayForward();
            }
        } else {
            if (_alertTween.enabled)
            {
                _alertTween.ResetToBeginning();
                _alertTween.enabled = false;
            }
        }

        instrumentValue = Mathf.Clamp(instrumentValue, _minValue, _maxValue);
        // Maps the clamped value into the range 0 to 1. For example, with a range of 0–1 and
        // angles of 0–360, a value of 0.25 gives 90 degrees.
        float angleT = (instrumentValue - _minValue) / (_maxValue - _minValue);
        angleT = Mathf.Clamp(angleT, 0.0f, 1.0f);

        float angle = _minAngleDegrees + (_maxAngleDegrees - _minAngleDegrees) * angleT;
        
        // Starting each time from the initial rotation keeps the rotations from adding up across
        // frames.
        gameObject.transform.localRotation = _initialRotation;
        gameObject.transform.Rotate(_rotationAxis, angle);
    }
}
