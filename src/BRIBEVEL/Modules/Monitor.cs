/*
 * Logs events under an id prefix with shared default parameters. LogEvent merges per-call
 * parameters over the defaults and forwards the result as "<id>.<eventId>" to the Android binding.
 */
namespace BRIBEVEL.Modules
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;

    using UnityEngine;

    using MonitoringAndroidBinding = MonitoringModule.MonitoringAndroidBinding;

    public class Monitor
    {
        private string Id;

        private IDictionary<string, string> DefaultParameters;

        public Monitor(string id, IDictionary<string, string> defaultParameters = null)
        {
            Id = id;
            if (defaultParameters == null)
            {
                DefaultParameters = new Dictionary<string, string>();
            }
            else
            {
                // The caller's dictionary is kept by reference, so later changes to it show up in
                // later events.
                DefaultParameters = defaultParameters;
            }
        }

        public void LogEvent(string eventId, IDictionary<string, string> parameters = null)
        {
            // With no per-call parameters, the defaults dictionary itself is passed on.
            IDictionary<string, string> eventParameters = DefaultParameters;

            if (parameters != null)
            {
                // Concat puts per-call entries after the defaults, so Last lets them win on
                // duplicate keys: defaults {a:1} with {a:2} gives {a:2}.
                eventParameters = eventParameters.Concat(parameters).GroupBy(d => d.Key).ToDictionary(d => d.Key, d => d.Last().Value);
            }

            MonitoringAndroidBinding.LogEvent(string.Format("{0}.{1}", Id, eventId), eventParameters);
        }
    }
}
