/*
 * Abstract base for flight input sources. Each FixedUpdate, unless the controller is paused or no
 * Airplane is assigned, a subclass turns its input into aileron, elevator and rudder values, and
 * those values go to Airplane.SetAerofoils. The other public methods pass engine, brake,
 * landing-gear, throttle and power-up commands to the assigned Airplane, and do nothing while it
 * is null. ControllerConfig holds inspector-tuned smoothing factors and multipliers whose names
 * match what the subclasses read from Airplane.Config.
 */
using UnityEngine;

public abstract class AirplaneController : MonoBehaviour
{
    [System.Serializable]
    public class ControllerConfig
    {
        /// <summary>
        /// Subclasses use the smoothing values as Mathf.Lerp's t once per physics step. At 0.1, a
        /// surface moves a tenth of the remaining way to its target each step, and 1 would apply
        /// the input with no lag.
        /// </summary>
        [SerializeField] float _aileronSmooth = 0.1f;
        [SerializeField] float _elevatorSmooth = 0.1f;
        [SerializeField] float _rudderSmooth = 0.1f;
        [SerializeField] float _rudderFactor = 0.2f;
        [SerializeField] float _rollMultiplier = 1.6f;
        [SerializeField] float _pitchMultiplier = 2.0f;

        public float AileronSmooth
        {
            get { return _aileronSmooth; }
        }
        public float ElevatorSmooth
        {
            get { return _elevatorSmooth; }
        }
        public float RudderSmooth
        {
            get { return _rudderSmooth; }
        }
        public float RudderFactor
        {
            get { return _rudderFactor; }
        }
        public float RollMultiplier
        {
            get { return _rollMultiplier; }
        }
        public float PitchMultiplier
        {
            get { return _pitchMultiplier; }
        }
    }

    bool _paused = false;

    public Airplane Airplane
    {
        get;
        set;
    }

    public void StartEngines()
    {
        if (Airplane != null)
            Airplane.StartEngines();
    }
    public void StopEngines()
    {
        if (Airplane != null)
            Airplane.StopEngines();
    }
    public void TogglePowerUp()
    {
        if (Airplane != null)
            Airplane.TogglePowerUp();
    }
    /// <summary>
    /// This property reads through Airplane with no null guard, so Airplane must be assigned before
    /// it is used.
    /// </summary>
    public string PowerUpName
    {
		get { 
			return Airplane.PowerUpName;
		}
    }

    public void ActivateWheelsBrake()
    {
        if (Airplane != null)
            Airplane.ActivateWheelsBrake();
    }
    public void ReleaseWheelsBrake()
    {
        if (Airplane != null)
            Airplane.ReleaseWheelsBrake();
    }

    public void OpenLandingGear()
    {
        if (Airplane != null)
            Airplane.OpenLandingGear();
    }
    public void CloseLandingGear()
    {
        if (Airplane != null)
            Airplane.CloseLandingGear();
    }

    public void SetThrottle(float value)
    {
        if (Airplane != null)
            Airplane.SetThrottle(value);
    }

    /// <summary>
    /// Pausing only stops FixedUpdate from pushing new aerofoil values; the forwarding methods keep
    /// working while paused.
    /// </summary>
    public void Pause()
    {
        _paused = true;
    }
    public void Resume()
    {
        _paused = false;
    }

    /// <summary>
    /// FixedUpdate calls this once per physics step after confirming Airplane is set, and
    /// implementations must assign all three outputs.
    /// </summary>
    protected abstract void CalulateAerofoils(out float aileron, out float elevator, out float rudder);
    public abstract void Calibrate();
    public abstract void SetRudder(float value);

    void FixedUpdate()
    {
        if (_paused)
            return;

        if (Airplane == null)
            return;

        float aileron, elevator, rudder;
        CalulateAerofoils(out aileron, out elevator, out rudder);
        
        Airplane.SetAerofoils(aileron, elevator, rudder);
    }
}
