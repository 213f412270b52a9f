/*
 * Accelerometer steering that uses no attitude or bank terms on the aileron and elevator.
 * Calibrate stores the current normalized acceleration, rotated in two different ways, as separate
 * references for roll and pitch. Each physics step, 2D dot products of the current tilt against
 * those references, scaled by the roll and pitch multipliers, become the aileron and elevator
 * targets directly.
 */
using UnityEngine;

public class SimulationAirplaneController : AirplaneController
{
    private float _aileron;
    private float _rudder;
    private float _elevator;

    
    private float _rudderTilt;
    
    private Vector3 _neutralPositionY;
    private Vector3 _neutralPositionZ;


    
    /// <summary>
    /// Empty: the rudder comes only from the bank-derived tilt in CalulateAerofoils.
    /// </summary>
    public override void SetRudder(float value)
    {
        
    }

    public override void Calibrate()
    {
        Vector3 accelNow = Input.acceleration.normalized;
        _neutralPositionY = accelNow;
        _neutralPositionZ = accelNow;

        VectorUtil.RotateX(ref _neutralPositionY, Mathf.Deg2Rad * 90);
        VectorUtil.RotateY(ref _neutralPositionZ, Mathf.Deg2Rad * 90);
    }

    protected override void CalulateAerofoils(out float aileron, out float elevator, out float rudder)
    {
        Vector3 accelNow = Input.acceleration.normalized;
        
        float roll = VectorUtil.Dot2d(accelNow.x, accelNow.z, _neutralPositionZ.x, _neutralPositionZ.z) * Airplane.Config.RollMultiplier;
        float pitch = VectorUtil.Dot2d(accelNow.y, accelNow.z, _neutralPositionY.y, _neutralPositionY.z) * Airplane.Config.PitchMultiplier;

        float bank = Mathf.Sin(Airplane.Aircraft.GetBankDegrees() * Mathf.Deg2Rad);

        // With a RudderFactor of 0.2 and a 90° bank, sin is 1, so the rudder target is 0.2.
        _rudderTilt = bank * Airplane.Config.RudderFactor;

        _aileron = Mathf.Lerp(_aileron, roll, Airplane.Config.AileronSmooth);
        _elevator = Mathf.Lerp(_elevator, pitch, Airplane.Config.ElevatorSmooth);
        _rudder = Mathf.Lerp(_rudder, _rudderTilt, Airplane.Config.RudderSmooth);

        aileron = _aileron;
        elevator = _elevator;
        rudder = _rudder;

        Airplane.Steer(aileron);
    }
}
