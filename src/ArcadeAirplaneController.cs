/*
 * Steers the airplane from the device accelerometer. Calibrate records the current acceleration,
 * rotated, as the pitch reference and uses a fixed rotated vector as the roll reference. Each
 * physics step, 2D dot products of the normalized acceleration against those references, scaled by
 * the roll and pitch multipliers, give the roll and pitch inputs. The sine of the plane's bank is
 * then added to roll and the sine of its attitude subtracted from pitch, and all three surfaces
 * ease toward their targets.
 */
using UnityEngine;

/// <summary>
/// gyroscope based input for arcade mode
/// </summary>
public class ArcadeAirplaneController : AirplaneController
{
    private float _aileron;
    private float _rudder;
    private float _elevator;

    private float _rudderTilt;
    
    private Vector3 _neutralPositionY;
	private Vector3 _neutralPositionZ;
    
    /// <summary>
    /// Empty: the rudder here comes only from the bank angle, so values passed to SetRudder are
    /// ignored.
    /// </summary>
    public override void SetRudder(float value)
    {
        
    }

    public override void Calibrate()
    {
        Vector3 accelNow = Input.acceleration;
        _neutralPositionY = accelNow;
        _neutralPositionZ = new Vector3(0, 0, -1.0f);

        VectorUtil.RotateX(ref _neutralPositionY, Mathf.Deg2Rad * 90);
        VectorUtil.RotateY(ref _neutralPositionZ, Mathf.Deg2Rad * 90);

        _aileron = 0;
        _rudder = 0;
        _elevator = 0;
        _rudderTilt = 0;
    }
	    
    protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
    {
        Vector3 accelNow = Input.acceleration.normalized;
        
        float roll = VectorUtil.Dot2d(accelNow.x, accelNow.z, _neutralPositionZ.x, _neutralPositionZ.z) * Airplane.Config.RollMultiplier;
        float pitch = VectorUtil.Dot2d(accelNow.y, accelNow.z, _neutralPositionY.y, _neutralPositionY.z) * Airplane.Config.PitchMultiplier;
        
        float bank = Mathf.Sin(Airplane.Aircraft.GetBankDegrees() * Mathf.Deg2Rad);
        float attitude = Mathf.Sin(Airplane.Aircraft.GetAttitudeDegrees() * Mathf.Deg2Rad);

        float newAileron = roll + bank;
        float newElevator = pitch - attitude;

        // The rudder target scales with bank: sin(30°) = 0.5 with a RudderFactor of 0.2 gives 0.1.
        _rudderTilt = bank * Airplane.Config.RudderFactor;
        
        _aileron = Mathf.Lerp(_aileron, newAileron, Airplane.Config.AileronSmooth); 
        _elevator = Mathf.Lerp(_elevator, newElevator, Airplane.Config.ElevatorSmooth);
        _rudder = Mathf.Lerp(_rudder, _rudderTilt, Airplane.Config.RudderSmooth);

        aileron = _aileron;
        elevator = _elevator;
        rudder = _rudder;

        Airplane.Steer(aileron);
    }
}
