/*
 * Checks that game time follows the time server, that it is invalidated when the device clock
 * shifts, and that a failed sync only logs a warning.
 */
using System;
using System.Linq;
using BRIBEVEL.Core.Ntp;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class TimeTests : GameTest
	{
		[Fact]
		public void J34_TrustedTime()
		{
			TimeServer.Offset = TimeSpan.FromDays(3);
			try
			{
				Boot();

				Assert.True(WaitFor(() => AppDateTime.Validated));
				// The server runs three days ahead, and AppDateTime must match it within five
				// seconds.
				Assert.InRange(AppDateTime.UtcNow - DateTime.UtcNow, TimeSpan.FromDays(3) - TimeSpan.FromSeconds(5), TimeSpan.FromDays(3) + TimeSpan.FromSeconds(5));

				BootTimePlugin.ClockShift = TimeSpan.FromHours(2);
				Assert.False(AppDateTime.Validated);
			}
			finally
			{
				// Resets the server offset even if an assertion fails, so later tests see true
				// time.
				TimeServer.Offset = TimeSpan.Zero;
			}
		}

		[Fact]
		public void SyncWithAnUnknownTimeServerNameEndsWithAWarning()
		{
			NtpClock.Host = "time.invalid";
			var clock = new NtpClock();

			clock.Sync();

			Assert.True(WaitFor(() => UnityHost.Logs.ToArray().Any(l => l.StartsWith("Warning: Exception ocurred acquiring NTP server"))));
			Assert.False(clock.Ready);
		}
	}
}
