using UnityEngine;

namespace BRIBEVEL.Modules
{
    /// <summary>
    /// The player's consent to personalised ads, as last answered (unknown until asked).
    /// </summary>
    public static class GDPRHelper
    {
        private const string ConsentKey = "BRIBEVEL.Modules.GDPRHelper.Consent";

        public enum GDPRConsentStatus
        {
            Unknown,
            ConsentGranted,
            ConsentNotGranted
        }

        public static GDPRConsentStatus GetCurrentConsentStatus()
        {
            return (GDPRConsentStatus)PlayerPrefs.GetInt(ConsentKey, (int)GDPRConsentStatus.Unknown);
        }
    }
}
