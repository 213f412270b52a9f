/*
 * Records the device's UTC boot time in PlayerPrefs as a reference, and later checks whether the
 * current boot time is still within ten seconds of it.
 */
using System;
using UnityEngine;

public class DateChangedDetector
{
    private const int _defaultTimeThreshold = 10;
    private DateTime _lastTrustableBootTime;

    private const string _appDateTimeBoot = "AppDateTimeBoot";
    
    public DateChangedDetector()
    {
        // A missing or unparsable entry leaves DateTime.MinValue, so the check fails until
        // ValidateDate runs.
        DateTime.TryParse(PlayerPrefs.GetString(_appDateTimeBoot), out _lastTrustableBootTime);
    }

    public void ValidateDate()
    {
        _lastTrustableBootTime = GetUtcBootTime();
        PlayerPrefs.SetString(_appDateTimeBoot, _lastTrustableBootTime.ToString());
    }

    public bool IsDateSameSinceLastValidation()
    {
        // Example: a boot time 12 seconds away from the stored one gives false, and one 9 seconds
        // away gives true.
        if (Math.Abs((_lastTrustableBootTime - GetUtcBootTime()).TotalSeconds) < _defaultTimeThreshold)
        {
            return true;
        }

        return false;
    }

    private DateTime GetUtcBootTime()
    {
        return BootTimePlugin.GetUtcBootTime();
    }
}
