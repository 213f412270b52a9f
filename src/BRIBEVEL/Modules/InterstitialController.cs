/*
 * Picks, caches and shows interstitial ads from two ordered provider lists, a regular waterfall
 * and a cross-promotion one. Caching walks the lists one provider at a time: GetNextInterstitial
 * hands out the next provider not already caching, and Cache starts its request. The
 * DidCacheSuccess and DidCacheFail callbacks then either stop the shared OneTimeExecutor or use it
 * to move on to the next provider. Show checks the session rules, then plays the first provider,
 * in regular-then-cross-promotion order, that has an ad ready, keeping the caller's completion
 * callback keyed by that provider. View callbacks log analytics and run that callback on the main
 * thread.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRIBEVEL.Modules
{
    internal class InterstitialController
    {
        /// <summary>
        /// Index of the next regular provider GetNextInterstitial may return; only
        /// TryGetNextProvider advances it and only ResetWaterfall sets it back to zero.
        /// </summary>
        int iteratorRegular;
        int iteratorCrosspromo;
        List<AttributedProvider> waterfallRegular;
        List<AttributedProvider> waterfallCrosspromo;
        /// <summary>
        /// Providers whose cache request is in flight; Cache clears it before adding, so it holds
        /// at most one provider after a Cache call.
        /// </summary>
        List<AttributedProvider> pendingProviders;
        /// <summary>
        /// Completion callback of the last Show for each provider; entries are overwritten by the
        /// next Show and never removed.
        /// </summary>
        Dictionary<AttributedProvider, Action<bool>> providerActions;
        bool enableRegular;
        bool enableCrosspromo;
        private Ads adsInstance;

        internal InterstitialController(Ads adsInstance, bool enableRegular, bool enableCrosspromo)
        {
            this.enableRegular = enableRegular;
            this.enableCrosspromo = enableCrosspromo;
            iteratorRegular = 0;
            iteratorCrosspromo = 0;
            waterfallRegular = new List<AttributedProvider>();
            waterfallCrosspromo = new List<AttributedProvider>();
            pendingProviders = new List<AttributedProvider>();
            providerActions = new Dictionary<AttributedProvider, Action<bool>>();
            this.adsInstance = adsInstance;
        }

        /// <summary>
        /// Keeps the caller's list itself, not a copy. The iterators are left as they are, so call
        /// ResetWaterfall to walk the new list from its start.
        /// </summary>
        internal void SetWaterfall(List<AttributedProvider> waterfall)
        {
            waterfallRegular = waterfall;
        }

        internal void SetCrosspromoWaterfall(List<AttributedProvider> waterfall)
        {
            waterfallCrosspromo = waterfall;
        }

        internal Ads.CacheState Cache(AttributedProvider attrProvider)
        {
            // Cleared even when the provider is rejected below, so a rejected Cache also leaves
            // nothing pending.
            pendingProviders.Clear();
            Ads.Ad adType = attrProvider.ProviderInfo.AdType;
            if (!attrProvider.Valid())
            {
                return Ads.CacheState.InvalidProvider;
            }

            if (!HasInterstitialSupport(attrProvider))
            {
                return Ads.CacheState.InvalidProvider;
            }

            IInterstitial interstitialAd = (IInterstitial)attrProvider.Provider;
            // A provider that already holds an ad is not requested again and is not marked
            // pending.
            if (interstitialAd.HasInterstitialAvailable(attrProvider))
            {
                return Ads.CacheState.AlreadyHasCache;
            }

            AdsLogger.LogFormat(adType, "Caching {0}", attrProvider);
            interstitialAd.CacheInterstitial(attrProvider);
            pendingProviders.Add(attrProvider);
            return Ads.CacheState.CacheInProgress;
        }

        internal bool Show(string analyticsLocation, Action<bool> completed)
        {
            if (!CanShowInterstitial())
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Cannot show interstitial");
                return false;
            }

            // Regular providers come first, so a ready regular ad always wins over a
            // cross-promotion one.
            List<AttributedProvider> fullWaterfall = new List<AttributedProvider>();
            if (enableRegular)
            {
                fullWaterfall.AddRange(waterfallRegular);
            }
            if (enableCrosspromo)
            {
                fullWaterfall.AddRange(waterfallCrosspromo);
            }

            foreach (AttributedProvider attrProvider in fullWaterfall)
            {
                if (!HasInterstitialSupport(attrProvider))
                {
                    continue;
                }
                IInterstitial interstitialAd = attrProvider.Provider as IInterstitial;
                Ads.Ad adType = attrProvider.ProviderInfo.AdType;
                if (interstitialAd != null && interstitialAd.HasInterstitialAvailable(attrProvider))
                {
                    AdsLogger.Log(adType, "Ads: showing interstitial with provider " + interstitialAd.Id);
                    AdsAnalytics.LogViewRequest(attrProvider, analyticsLocation);
                    // The stopwatch is handed to Ads so the time from this request to the later
                    // view events can be measured.
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    adsInstance.SetViewRequestTimer(attrProvider, stopwatch);
                    // Stored before Show so that a provider reporting close or error right away
                    // still finds the callback.
                    providerActions[attrProvider] = completed;
                    interstitialAd.Show(attrProvider, analyticsLocation);
                    return true;
                }
            }
            // Reached when the session rules pass but no provider has an ad ready; the completion
            // callback is neither stored nor called.
            return false;
        }

        internal AttributedProvider GetNextInterstitial()
        {
            // The cross-promotion list is only consulted once the regular one has nothing left to
            // hand out.
            AttributedProvider regularProvider = TryGetNextProvider(enableRegular, waterfallRegular, ref iteratorRegular);
            if (regularProvider == null)
            {
                return TryGetNextProvider(enableCrosspromo, waterfallCrosspromo, ref iteratorCrosspromo);
            }
            return regularProvider;
        }

        internal void ResetWaterfall()
        {
            iteratorRegular = 0;
            iteratorCrosspromo = 0;
            pendingProviders.Clear();
        }

        private AttributedProvider TryGetNextProvider(bool isListEnabled, List<AttributedProvider> waterfall, ref int iterator)
        {
            // Example: for a list [A, B, C] with the iterator at 0 and A pending, the loop skips
            // A, returns B and sets the iterator to 2, so the next call starts at C. When every
            // remaining entry is pending, null is returned and the iterator stays put.
            if (iterator >= waterfall.Count || !isListEnabled)
            {
                return null;
            }
            for (int i = iterator; i < waterfall.Count; i++)
            {
                AttributedProvider attrProvider = waterfall[i];
                if (pendingProviders.Contains(attrProvider))
                {
                    continue;
                }
                iterator = i + 1;
                return attrProvider;
            }
            return null;
        }

        private bool HasInterstitialSupport(AttributedProvider attrProvider)
        {
            Ads.Ad adType = attrProvider.ProviderInfo.AdType;
            if (!(attrProvider.Provider is IInterstitial))
            {
                AdsLogger.Log(adType, "This provider does not support interstitial ads");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Rules are checked in order, and the first one that fails is logged and ends the check.
        /// </summary>
        private bool CanShowInterstitial()
        {
            if (!Ads.Config.enable)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show Interstitial: ads disabled");
                return false;
            }
            if (!Ads.Config.intersitialsEnable)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial: interstitial ads disabled");
                return false;
            }
            if (adsInstance.firstSession && !Ads.Config.intersitialsAllowFirstSession)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial in first session");
                return false;
            }
            // A limit of zero or less means no cap; with a limit of 3, the fourth show in a
            // session is refused.
            if (Ads.Config.interstitialsMaxImpressionsPerSession > 0 && adsInstance.numInterstitialsShownInSession >= Ads.Config.interstitialsMaxImpressionsPerSession)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cannot show interstitial: maximum impressions per session limit reached: " + adsInstance.numInterstitialsShownInSession);
                return false;
            }
            if (!Ads.Config.intersitialsShowForPayingUser && Ads.PayingUser)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cant show interstitial for paying user");
                return false;
            }
            // Example: with a 30-second minimum, a last show at 100 s and now at 120 s, the gap of
            // 20 is below 30 and the show is refused.
            if (UnityEngine.Time.realtimeSinceStartup - adsInstance.lastInterstitialShowTime < Ads.Config.interstitialsMinIntervalSec)
            {
                AdsLogger.Log(Ads.Ad.Interstitial, "Ads: Cant show interstitial: interstitialsMinIntervalSec not yet reached");
                return false;
            }
            return true;
        }

        internal void DidCacheSuccess(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
        {
            AdsAnalytics.LogCacheSuccess(attrProvider, elapsedTime);
            Ads.Ad adType = attrProvider.ProviderInfo.AdType;
            // Stopping marks the executor as used, so a pending Execute for the next provider will
            // not run.
            if (executor != null)
            {
                AdsLogger.LogFormat(adType, "Stopping waterfall.");
                executor.Stop();
            }
        }

        internal void DidCacheFail(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
        {
            Ads.Ad adType = attrProvider.ProviderInfo.AdType;
            AdsAnalytics.LogCacheFail(attrProvider, elapsedTime);

            if (executor != null)
            {
                // The executor runs this at most once: if a success already stopped it, or another
                // failure already used it, the waterfall does not advance again.
                executor.Execute(
                    delegate
                    {
                        // Try cache next provider.
                        Ads.TryToCacheNextAd(adType, remoteConfigChanged: false);
                    });
            }
        }

        internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            AdsAnalytics.LogViewError(attrProvider, analyticsLocation, viewDuration);
            // An error ends the view with a false result.
            TriggerCompletedAction(GetAction(attrProvider), false);
        }

        internal void DidViewStart(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            AdsAnalytics.LogViewStart(attrProvider, analyticsLocation, viewDuration);
        }

        internal void DidViewClick(AttributedProvider attrProvider, string analyticsLocation)
        {
            AdsAnalytics.LogViewClick(attrProvider, analyticsLocation);
        }

        internal void DidViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            AdsAnalytics.LogViewClose(attrProvider, analyticsLocation, viewDuration);
            // A closed interstitial reports true, then a new interstitial of the same ad type is
            // requested so one is ready for the next Show.
            TriggerCompletedAction(GetAction(attrProvider), true);
            // Do cache interstitial if possible
            Ads.CacheAd(attrProvider.ProviderInfo.AdType, remoteConfigChanged: false);
        }

        private Action<bool> GetAction(AttributedProvider attrProvider)
        {
            if (providerActions.ContainsKey(attrProvider))
            {
                return providerActions[attrProvider];
            }
            // Reached when a view event arrives for a provider never shown through Show; the null
            // is passed on and only logged.
            AdsLogger.LogWarningFormat("Could not find action for {0}", attrProvider);
            return null;
        }

        private void TriggerCompletedAction(Action<bool> action, bool param)
        {
            // The callback is dispatched to the main thread rather than called here; a null action
            // produces a warning there instead of an exception.
            MainThreadDispatcher.Dispatch(
                delegate
                {
                    if (action != null)
                    {
                        action(param);
                    }
                    else
                    {
                        AdsLogger.LogWarningFormat("Action is null");
                    }
                }
            );
        }
    }
}
