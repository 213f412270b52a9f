/*
 * Drives the airplane from values set in code through SetHorizontal, SetVertical and SetRudder
 * rather than live input. Each physics step, the stored horizontal value becomes the aileron
 * target and the vertical value minus the sine of the plane's attitude becomes the elevator
 * target. Each surface then eases toward its target by the configured smoothing.
 */
using UnityEngine;

public class AutoAirplaneController : AirplaneController
{
    private float _aileron;
    private float _rudder;
    private float _elevator;

    private float _rudderTilt;

    private float _horizontal, _vertical;

    public override void SetRudder(float value)
    {
        _rudderTilt = value;
    }

    public override void Calibrate()
    {
        Input.ResetInputAxes();

        _aileron = 0;
        _rudder = 0;
        _elevator = 0;
        _rudderTilt = 0;
    }

    public void SetHorizontal(float v)
    {
        _horizontal = v;
    }
    public void SetVertical(float v)
    {
        _vertical = v;
    }

    protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
    {
        float horiz = _horizontal;
        float vert = _vertical;

        float attitude = Mathf.Sin(Airplane.Aircraft.GetAttitudeDegrees() * Mathf.Deg2Rad);

        // For example, a vertical value of 0.5 at a 30° attitude gives 0.5 − 0.5 = 0 as the
        // elevator target.
        float newElevator = vert - attitude;

        _aileron = Mathf.Lerp(_aileron, horiz, Airplane.Config.AileronSmooth);
        _elevator = Mathf.Lerp(_elevator, newElevator, Airplane.Config.ElevatorSmooth);
        _rudder = Mathf.Lerp(_rudder, _rudderTilt, Airplane.Config.RudderSmooth);

        aileron = _aileron;
        elevator = _elevator;
        rudder = _rudder;

        Airplane.Steer(aileron);
    }
}
