using System;

/// <summary>
/// A free-flight objective kept while the player is away from the level: the mission spot it came from (_from), the spot it
/// goes to, its reward and its passengers.
/// </summary>
[Serializable]
public class SavedObjective
{
	public string _from;
	public string _to;
	public int _reward;
	public int _passengers;
	public float _time;
}
