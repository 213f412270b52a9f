/*
 * Runs the Chartboost provider logic a second time on separate cross-promotion locations and logs
 * under analytics id "xp". It also notifies a single registered handler whenever an interstitial
 * is cached at its location.
 */
using System;
using UnityEngine;
using ChartboostSDK;

namespace BRIBEVEL.Modules.AdsModule
{
    public class ChartboostCrossPromo : Chartboost, IVideoCrosspromo, IInterstitialCrosspromo
    {
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        public new static void Register()
        {
            var provider = new ChartboostCrossPromo();
            interstitialEvent += provider.AdEventHandler;
            // This binds the non-virtual base video handler, which filters on the overridden
            // "xp_video" location.
            videoEvent += provider.AdEventHandler;
            Ads.RegisterProvider(provider);
        }


        protected override CBLocation _interstitialLocation
        {
            get
            {
                return CBLocation.locationFromName("xp_interstitial");
            }
        }

        protected override CBLocation _videoLocation
        {
            get
            {
                return CBLocation.locationFromName("xp_video");
            }
        }

        protected override string _analyticsId
        {
            get
            {
                return "xp";
            }
        }

        protected override void AdEventHandler(CBLocation location, AdsAnalytics.InterstitialEvent adEvent, string placement)
        {
            base.AdEventHandler(location, adEvent, placement);

            // The base call has already logged the event and settled any callback. Only a Cache
            // event at "xp_interstitial" fires the handler.
            if (location.Equals(_interstitialLocation))
            {
                if (adEvent == AdsAnalytics.InterstitialEvent.Cache)
                {
                    if (cacheEventHandler != null) cacheEventHandler();
                }
            }
        }

        Action cacheEventHandler;

        void ICrosspromo.SetCacheEventHandler(Action handler)
        {
            // Replaces any earlier handler.
            cacheEventHandler = handler;
        }
    }
}
