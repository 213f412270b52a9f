using System.Collections;
using UnityEngine;

/// <summary>
/// An airplane's powerup (smoke, flare, water, drop): the HUD button toggles it, it runs its effects and stops by itself or
/// when the airplane crashes.
/// </summary>
public abstract class Powerup : MonoBehaviour
{
	public enum State
	{
		INACTIVE,
		ACTIVE,
		STOPPING
	}

	protected State _state = State.INACTIVE;

	public abstract string Name { get; }

	/// <summary>
	/// Turns the powerup on while the airplane flies and it is not already running.
	/// </summary>
	public virtual void Toggle(Airplane.State currentAirplaneState)
	{
		if (_state == State.INACTIVE && currentAirplaneState == Airplane.State.Flying)
		{
			Activate();
		}
	}

	protected virtual void Activate()
	{
		_state = State.ACTIVE;
		gameObject.SetActive(true);
		foreach (ParticleSystem effect in GetComponentsInChildren<ParticleSystem>())
		{
			effect.Play();
		}
	}

	/// <summary>
	/// After delay the effects stop emitting; fadeTime later the powerup is off in endState.
	/// </summary>
	protected IEnumerator Stop(float delay, float fadeTime, State endState)
	{
		yield return new WaitForSeconds(delay);
		_state = State.STOPPING;
		foreach (ParticleSystem effect in GetComponentsInChildren<ParticleSystem>())
		{
			effect.Stop();
		}
		yield return new WaitForSeconds(fadeTime);
		_state = endState;
		gameObject.SetActive(false);
	}

	public void Reset()
	{
		StopAllCoroutines();
		_state = State.INACTIVE;
		gameObject.SetActive(false);
	}

	public void OnAirplaneStateChange(Airplane.State previous, Airplane.State current)
	{
		if (current == Airplane.State.Crashed && _state != State.INACTIVE)
		{
			Reset();
		}
	}

	public void OnPause()
	{
		foreach (ParticleSystem effect in GetComponentsInChildren<ParticleSystem>())
		{
			effect.Pause();
		}
	}

	public void OnResume()
	{
		if (_state != State.INACTIVE)
		{
			foreach (ParticleSystem effect in GetComponentsInChildren<ParticleSystem>())
			{
				effect.Play();
			}
		}
	}
}
