using System;
using BRIBEVEL.Core.Ntp;

/// <summary>
/// Trusted time: the time server's UTC clock, once a sync has answered and the device clock has not been changed since.
/// </summary>
public static class AppDateTime
{
	private static NtpClock _clock;
	private static TimeSpan _offset;
	private static bool _synced;
	private static DateChangedDetector _detector;

	/// <summary>
	/// Asks the time server; until it answers, UtcNow is the device's clock and Validated is false.
	/// </summary>
	public static void Sync()
	{
		_synced = false;
		_clock = new NtpClock();
		NtpClock clock = _clock;
		clock.OnReady += () =>
		{
			// Raised on a socket thread: the offset is taken at once, the rest is done on the main thread.
			TimeSpan offset = clock.ServerTime - DateTime.UtcNow;
			MainThreadDispatcher.Dispatch(() =>
			{
				if (clock != _clock)
				{
					return;
				}
				_offset = offset;
				_detector = new DateChangedDetector();
				_detector.ValidateDate();
				_synced = true;
			});
		};
		clock.Sync();
	}

	public static bool Validated
	{
		get { return _synced && _detector.IsDateSameSinceLastValidation(); }
	}

	public static DateTime UtcNow
	{
		get { return DateTime.SpecifyKind(DateTime.UtcNow + (_synced ? _offset : TimeSpan.Zero), DateTimeKind.Utc); }
	}
}
