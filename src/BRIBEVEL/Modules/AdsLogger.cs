/*
 * Thin wrapper over Unity's Debug logging that can put a tag naming the controller for an ad type
 * in front of a message.
 */
using UnityEngine;

namespace BRIBEVEL.Modules
{
    public class AdsLogger
    {
        public static void Log(object message)
        {
            Debug.Log(message);
        }

        public static void Log(Ads.Ad adType, object message)
        {
            Debug.Log(GetLogType(adType) + message);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Debug.LogFormat(format, args);
        }

        /// <summary>
        /// The tag is joined to the format string itself, so it becomes part of the format and must
        /// not contain braces.
        /// </summary>
        public static void LogFormat(Ads.Ad adType, string format, params object[] args)
        {
            Debug.LogFormat(GetLogType(adType)+format, args);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Debug.LogWarningFormat(format, args);
        }

        public static void LogWarningFormat(Ads.Ad adType, string format, params object[] args)
        {
            Debug.LogWarningFormat(GetLogType(adType)+format, args);
        }

        /// <summary>
        /// Each Ads.Ad member gets its own tag, crosspromo types included; any other value gets an
        /// empty prefix, so tagging never throws.
        /// </summary>
        private static string GetLogType(Ads.Ad adType)
        {
            switch (adType)
            {
                case Ads.Ad.Banner:     return "[BannerController] ";
                case Ads.Ad.Interstitial:     return "[InterstitialController] ";
                case Ads.Ad.Video:     return "[VideoController] ";
                case Ads.Ad.InterstitialCrosspromo:     return "[InterstitialCrosspromoController] ";
                case Ads.Ad.VideoCrosspromo:     return "[VideoCrosspromoController] ";
                default:
                    return string.Empty;
            }
        }
    }
}
