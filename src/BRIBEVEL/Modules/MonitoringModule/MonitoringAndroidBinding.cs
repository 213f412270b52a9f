/*
 * Sends events to a Java monitoring class on Android and does nothing in the Unity editor. The
 * first call looks up the class, initializes it with the current activity and caches it for later
 * calls.
 */
namespace BRIBEVEL.Modules.MonitoringModule
{
	using System.Collections.Generic;
	using System.Linq;
    using Modules;
    using UnityEngine;


	public static class MonitoringAndroidBinding
	{
		public static void LogEvent(string eventId, IDictionary<string, string> parameters)
		{
			if (Application.isEditor)
			{
				return;
			}

			if (MonitoringWrapper == null)
			{
				using (var unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
				{
					// The using blocks dispose the UnityPlayer and activity references after Init,
					// while the wrapper class stays cached.
					using (var currentActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
					{
						MonitoringWrapper = new AndroidJavaClass("com.bribevel.libs.monitoring.unity.MonitoringWrapper");
						MonitoringWrapper.CallStatic("Init", currentActivity);
					}
				}
			}

            // Values are boxed to object for the HashMap conversion. A null parameters argument
            // would make ToDictionary throw.
            MonitoringWrapper.CallStatic("send", eventId, AndroidUtils.HashMapFromDictionary(parameters.ToDictionary(pair => pair.Key, pair => (object) pair.Value)));
		}

        /// <summary>
        /// Null until the first call outside the editor.
        /// </summary>
        private static AndroidJavaClass MonitoringWrapper;
	}
}
