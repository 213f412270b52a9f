using System.Collections.Generic;
using AnalyticsService;
using BRIBEVEL.Modules.AnalyticsModule;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// The analytics module: sends events to the analytics service, or to the logger it is initialized with, and
    /// counts sessions.
    /// </summary>
    public static class Analytics
    {
        private const string SessionsKey = "BRIBEVEL.Modules.Analytics.Sessions";

        private static IAnalyticsLogger _logger;

        /// <summary>
        /// Whether this is the first session on this device.
        /// </summary>
        public static bool IsFirstSession { get; private set; }

        /// <summary>
        /// Only the first call counts the session; a null logger sends to the analytics service.
        /// </summary>
        public static void Initialize(IAnalyticsLogger logger = null)
        {
            if (_logger != null)
            {
                return;
            }
            _logger = logger ?? new ServiceLogger();
            int sessions = PlayerPrefs.GetInt(SessionsKey, 0);
            IsFirstSession = sessions == 0;
            PlayerPrefs.SetInt(SessionsKey, sessions + 1);
            PlayerPrefs.Save();
        }

        public static void LogEvent(string eventId, Dictionary<string, object> parameters = null, bool timed = false)
        {
            Initialize();
            _logger.LogEvent(eventId, parameters, timed);
        }

        private class ServiceLogger : IAnalyticsLogger
        {
            public void LogEvent(string eventId, Dictionary<string, object> parameters = null, bool timed = false)
            {
                AnalyticsServer.Send(eventId, parameters);
            }
        }
    }
}
