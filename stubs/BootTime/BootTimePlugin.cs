// Stand-in for the device plugin that reports when the device booted, in UTC, read off the device clock and its uptime.
// The host can move the device clock (ClockShift), as a player changing the date would.
using System;
using UnityEngine;

public static class BootTimePlugin
{
	static BootTimePlugin() { UnityHost.Resetting += () => ClockShift = TimeSpan.Zero; }

	public static TimeSpan ClockShift { get; set; }

	public static DateTime GetUtcBootTime()
	{
		return DateTime.UtcNow + ClockShift - TimeSpan.FromMilliseconds(Environment.TickCount64);
	}
}
