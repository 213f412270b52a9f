using System;
using System.Collections.Generic;
using System.Reflection;
using RemoteConfigService;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// Remote config: values fetched from the service, each the JSON of a config object under a key. Get answers the
    /// default it is given, overridden by the fetched value's fields.
    /// </summary>
    public static class RemoteConfig
    {
        private static Dictionary<string, string> _values = new Dictionary<string, string>();
        private static bool _fetching;

        /// <summary>
        /// Raised on the main thread each time fetched values arrive.
        /// </summary>
        public static event Action Changed;

        /// <summary>
        /// Fetches the values, unless a fetch is already under way.
        /// </summary>
        public static void Initialize(Action<bool> fetched = null)
        {
            if (_fetching)
            {
                return;
            }
            _fetching = true;
            RemoteConfigServer.Fetch(values => MainThreadDispatcher.Dispatch(() =>
            {
                _fetching = false;
                _values = values;
                if (Changed != null) Changed();
                if (fetched != null) fetched(true);
            }));
        }

        public static T Get<T>(string key, T defaultValue)
        {
            string json;
            if (defaultValue == null || !_values.TryGetValue(key, out json))
            {
                return defaultValue;
            }
            // A shallow copy of the default takes the fetched fields, so the default itself is left as it is.
            var value = (T)typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(defaultValue, null);
            JsonUtility.FromJsonOverwrite(json, value);
            return value;
        }
    }
}
