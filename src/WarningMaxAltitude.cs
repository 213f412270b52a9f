/// <summary>
/// Over the mission's altitude limit: the same countdown warning as out of the map, for the seconds left to come down.
/// </summary>
public class WarningMaxAltitude : WarningOutOfBounds
{
}
