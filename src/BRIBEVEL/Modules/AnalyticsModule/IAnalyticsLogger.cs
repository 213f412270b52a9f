/*
 * Contract for logging a named analytics event with optional parameters and a timed flag.
 */
using System.Collections.Generic;

namespace BRIBEVEL.Modules.AnalyticsModule
{
    public interface IAnalyticsLogger
    {
        void LogEvent(string eventId, Dictionary<string, object> parameters = null, bool timed = false);
    }
}
