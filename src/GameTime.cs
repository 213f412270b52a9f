using UnityEngine;

/// <summary>
/// Game-logic time: it stops while the game is paused, whatever Time.timeScale says.
/// </summary>
public static class GameTime
{
	private static bool _paused;

	public static float DeltaTime
	{
		get { return _paused ? 0f : Time.deltaTime; }
	}

	public static void Pause()
	{
		_paused = true;
	}

	public static void Resume()
	{
		_paused = false;
	}
}
