/*
 * Caches the region code, language code and time zone from an Android Java class on the singleton,
 * refreshing them at Awake and on every pause change.
 */
using UnityEngine;

namespace BRIBEVEL
{
    public class Region : AutoCreateSingleton<Region>
    {
        private string timeZone;

        public static string Locale
        {
            get  { return Instance.locale; }
        }

        public static string Id
        {
            get  { return Instance.id; }
        }

        public static string TimeZone
        {
            get { return Instance.timeZone; }
        }

        private string id;
        private string locale;

        private void Awake()
        {
            UpdateInfo();
        }

        /// <summary>
        /// Unity calls this both when pausing and when resuming, so settings changed while the app
        /// was in the background are read again on return.
        /// </summary>
        private void OnApplicationPause(bool pausing)
        {
            UpdateInfo();
        }

        private static void UpdateInfo()
        {
            using (var javaClass = new AndroidJavaClass("com.bribevel.libs.core.DeviceInfoRetriever"))
            {
                Instance.id = javaClass.CallStatic<string>("getRegionCode");
                Instance.locale = javaClass.CallStatic<string>("getLanguageCode");
                Instance.timeZone = javaClass.CallStatic<string>("getRegionTimezone");
            }
        }
    }
}
