using System;

/// <summary>
/// A free-flight objective kept while the player is away from the level: the mission spot it came from.
/// </summary>
[Serializable]
public class SavedObjective
{
	public string _from;
}
