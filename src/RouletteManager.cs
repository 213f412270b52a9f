using System;
using UnityEngine;

/// <summary>
/// The discount roulette comes up after more than RouletteCount missions won.
/// </summary>
[Serializable]
public class RouletteManager
{
	[SerializeField]
	private int _rouletteCount = 3;

	public int RouletteCount
	{
		get { return _rouletteCount; }
	}
}
