/*
 * Steers the airplane from Unity's Horizontal and Vertical input axes. Horizontal becomes the
 * aileron target, vertical minus the sine of the plane's attitude becomes the elevator target, and
 * the rudder follows the value SetRudder last set. Each surface eases toward its target once per
 * physics step.
 */
using UnityEngine;

public class KeyboardAirplaneController : AirplaneController
{
    private float _aileron;
    private float _rudder;
    private float _elevator;

    private float _rudderTilt;
        
    public override void SetRudder(float value)
    {
    	_rudderTilt = value;
    }

    public override void Calibrate()
    {
        // Zeroes the input axes so smoothing restarts from rest with no carried-over key input.
        Input.ResetInputAxes();

        _aileron = 0;
        _rudder = 0;
        _elevator = 0;
        _rudderTilt = 0;
    }
	    
    protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
    {
        float horiz = Input.GetAxis("Horizontal");
        float vert = Input.GetAxis("Vertical");
        
        float attitude = Mathf.Sin(Airplane.Aircraft.GetAttitudeDegrees() * Mathf.Deg2Rad);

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
