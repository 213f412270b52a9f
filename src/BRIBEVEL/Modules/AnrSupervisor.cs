/*
 * Wraps a native ANR watchdog. Static calls configure, start and stop it. The component's Unity
 * callbacks stop it when the app pauses or quits and start it again on resume. Initialize should
 * run before StartSession so the native side is configured before a session begins.
 */
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class AnrSupervisor : MonoBehaviour
    {
        public static void Initialize(bool enable, uint responseTimeoutInSec, uint testIntervalInSec, string eventKey)
        {
            //make sure that remote config and analytics are initialized
            Analytics.Initialize(null);
            RemoteConfig.Initialize(null);

            AnrSupervisorNative.Initialize(enable, responseTimeoutInSec, testIntervalInSec, eventKey);
        }

        public static void StartSession()
        {
            AnrSupervisorNative.Start();
        }

        public static void StopSession()
        {
            AnrSupervisorNative.Stop();
        }

        /// <summary>
        /// Quitting is handled like a pause, so the session is stopped on exit.
        /// </summary>
        private void OnApplicationQuit()
        {
            HandleApplicationStateChange(true);
        }

        private void OnApplicationPause(bool paused)
        {
            HandleApplicationStateChange(paused);
        }

        /// <summary>
        /// A true flag, from a pause or from quitting, stops the native session; false, from a
        /// resume, starts it again.
        /// </summary>
        private static void HandleApplicationStateChange(bool paused)
        {
            Debug.Log("HandleApplicationStateChange: " + paused);

            if (paused)
            {
                AnrSupervisorNative.Stop();
            }
            else
            {
                AnrSupervisorNative.Start();
            }
        }
    }

    public static class AnrSupervisorNative
    {
        public static void Initialize(bool enable, uint responseTimeoutInSec, uint testIntervalInSec, string eventKey)
        {
        }

        public static void Start()
        {
        }

        public static void Stop()
        {
        }
    }
}
