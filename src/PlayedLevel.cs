/// <summary>
/// The mission being played, kept so it can be restarted.
/// </summary>
public class PlayedLevel
{
	public PlayedLevel(MissionData level)
	{
		Level = level;
	}

	public MissionData Level { get; private set; }
}
