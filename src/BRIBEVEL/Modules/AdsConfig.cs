/*
 * Holds the tunable ad settings: master switches, per-format enable flags, session and paying-user
 * limits, timeouts, and the provider lists behind the regular and crosspromo waterfalls. Field
 * initializers supply the defaults, and the constructor makes sure every collection starts
 * non-null and empty.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    [Serializable]
    public class AdsConfig
    {
        public bool enable = true;
        public bool autoInitProviders = true;

        // survey
        [Header("Survey")]
        public bool surveyEnable = true;
        public int surveyMaxPerSession = 1;

        // banner
        [Header("Banner")]
        public bool bannersEnable = true;
        /// <summary>
        /// When false, banners are blocked for users whom Ads.PayingUser reports as paying.
        /// </summary>
        public bool bannersShowForPayingUser;
        /// <summary>
        /// BannerController uses this as the delay of each provider's load timeout and also, cast
        /// to long, as the value sent with the timeout event, so 5.5 would be reported as 5.
        /// </summary>
        public float bannersCacheTimeout = 5f;
        /// <summary>
        /// Delay after a banner is shown before BannerController closes it and restarts the
        /// waterfall from the top.
        /// </summary>
        public float bannersReloadWait = 30f;
        /// <summary>
        /// Checked together with ads.firstSession; false blocks banners during the first session.
        /// </summary>
        public bool bannersAllowFirstSession;

        // interstitial
        [Header("Interstitials")]
        public bool intersitialsEnable = true;
        public bool intersitialsShowForPayingUser;
        public bool intersitialsAllowFirstSession = true;
        public int interstitialsMinIntervalSec = 2;
        public int interstitialsMaxImpressionsPerSession = 5; 
        public float interstitialsCacheTimeout = 3f;
        public bool interstitialPrioritizeCrosspromo;
        [Header("One Time Crosspromo")]
        public bool crossPromoOpeningOneTimeAdEnable;
        public string crossPromoOpeningOneTimeAdCurrentCampaign = string.Empty;
        // video
        [Header("Video")]
        public bool videosEnable = true;
        public bool videosAllowFirstSession = true;
        public bool videosShowRegularForPayingUser;
        public float videosCacheTimeout = 5f;
        public bool videosPrioritizeCrosspromo;
        public int videosMaxImpressionsPerSession; 

        // Waterfall
        [Header("Waterfall")]
        public ProviderPriorities providers;
        public ProviderPriorities crosspromoProviders;
        public NetworkProviders networks;
        public NetworkProviders crossPromoNetworks;
        public Dictionary<string, Dictionary<string, string>> providersSetup;

        /// <summary>
        /// Runs after the field initializers, so a new config has the defaults above plus empty,
        /// non-null provider collections.
        /// </summary>
        public AdsConfig()
        {
            crosspromoProviders = new ProviderPriorities();
            providers = new ProviderPriorities();
            providersSetup = new Dictionary<string, Dictionary<string, string>>();
            networks = new NetworkProviders();
            crossPromoNetworks = new NetworkProviders();
        }
    }

    [Serializable]
    public class ProviderPriorities
    {
        public List<string> videos = new List<string>();
        public List<string> interstitials = new List<string>();
    }

    /// <summary>
    /// One string-to-string map per network entry, kept in separate lists per ad format.
    /// </summary>
    public class NetworkProviders
    {
        public List<Dictionary<string, string>> videos = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> interstitials = new List<Dictionary<string, string>>();
        public List<Dictionary<string, string>> banners = new List<Dictionary<string, string>>();
    }
}
