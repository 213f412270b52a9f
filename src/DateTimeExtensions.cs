using System;

public static class DateTimeExtensions
{
	private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	/// <summary>
	/// The UTC time of a Unix timestamp in seconds.
	/// </summary>
	public static DateTime FromEpoch(long seconds)
	{
		return Epoch.AddSeconds(seconds);
	}
}
