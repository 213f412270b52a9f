/*
 * Runs the base power-up activation, then starts a Stop coroutine with arguments 4 and 0.5.
 */
using UnityEngine;

public class FlarePowerup : Powerup
{
    override protected void Activate()
    {
        base.Activate();
        StartCoroutine(Stop(4.0f, 0.5f, State.INACTIVE));
    }

	public override string Name
	{
		get { return "Flare Powerup"; }
	}
}
