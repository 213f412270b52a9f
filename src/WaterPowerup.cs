/*
 * Runs the base power-up activation, then starts a Stop coroutine with arguments 4 and 1.5.
 */
using UnityEngine;

public class WaterPowerup : Powerup
{
    override protected void Activate()
    {
        base.Activate();
        StartCoroutine(Stop(4.0f, 1.5f, State.INACTIVE));
    }

	public override string Name
	{
		get { return "Water Powerup"; }
	}
}
