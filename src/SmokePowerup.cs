/*
 * Toggled power-up that activates only while it is INACTIVE and the airplane is Flying. Toggling
 * while ACTIVE sets STOPPING and runs Stop with arguments 0 and 0.5, ending in INACTIVE. In any
 * other state the toggle does nothing.
 */
using UnityEngine;

public class SmokePowerup : Powerup
{
    public override void Toggle(Airplane.State currentAirplaneState)
    {
        if (_state == State.INACTIVE && currentAirplaneState == Airplane.State.Flying)
        {
            Activate();
        }
        else if (_state == State.ACTIVE)
        {
            if (!gameObject.activeInHierarchy)
            {
                Debug.Log("attempt to stop while inactive");
            }
            
            _state = State.STOPPING;
            StartCoroutine(Stop(0.0f, 0.5f, State.INACTIVE));
        }
    }

    public override string Name
    {
        get { return "Smoke Powerup"; }
    }
}
