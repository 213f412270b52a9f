/// <summary>
/// The analytics events about checkpoints and free-flight spots and objectives.
/// </summary>
public static partial class AnalyticsWrapper
{
	public static void RetryLevel(MissionData level, CheckpointTrigger checkpoint)
	{
		// A null checkpoint is logged as an empty name, so the event always carries the checkpoint
		// key.
		Log("level:retry", "level", level.UniqueId, "checkpoint", checkpoint != null ? checkpoint.name : string.Empty);
	}

	public static void AirportLandFreeFlight(MissionSpot spot)
	{
		// Spots are identified by their GameObject name, so renaming a spot in the scene changes
		// the logged value.
		Log("freeflight:land", "spot", spot.name);
	}

	public static void StartMissionFreeFlight(FreeFlightObjective objective)
	{
		Log("freeflight:mission-start", "objective", objective.Description);
	}

	public static void CompleteMissionFreeFlight(FreeFlightObjective objective, int time)
	{
		Log("freeflight:mission-complete", "objective", objective.Description, "time", time);
	}

	public static void RespawnAirplaneFreeFlight(FreeFlightObjective objective)
	{
		// Unlike the start and complete events, this one accepts a null objective and logs it as
		// an empty description.
		Log("freeflight:respawn", "objective", objective != null ? objective.Description : string.Empty);
	}
}
