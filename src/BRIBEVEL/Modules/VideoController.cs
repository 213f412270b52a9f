/*
 * Picks, caches and shows video ads from a regular and a cross-promotion provider list.
 * GetNextVideo hands out providers in waterfall order while skipping the one already caching, and
 * Cache starts a request. Cache results either stop the shared OneTimeExecutor or let it request
 * from the next provider. Show applies the session rules and plays the first ready provider,
 * storing the caller's callback. That callback later runs on the main thread with the reward
 * outcome, or false on error, and is not called on close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace BRIBEVEL.Modules
{
    internal class VideoController
    {
        /// <summary>
        /// Position in the regular list from which GetNextVideo continues; reset only by
        /// ResetWaterfall.
        /// </summary>
        int iteratorRegular;
        int iteratorCrosspromo;
        List<AttributedProvider> waterfallRegular;
        List<AttributedProvider> waterfallCrosspromo;
        /// <summary>
        /// Holds at most one provider after a Cache call, because Cache clears the list before
        /// adding to it.
        /// </summary>
        List<AttributedProvider> pendingProviders;
        /// <summary>
        /// Latest completion callback per provider; overwritten by each Show, never removed.
        /// </summary>
        Dictionary<AttributedProvider, Action<bool>> providerActions;
        bool enableRegular;
        bool enableCrosspromo;

        private Ads adsInstance;

        internal VideoController(Ads adsInstance, bool enableRegular, bool enableCrosspromo)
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
        /// Stores the given list itself. Iterators are not reset, so an iterator past the end of a
        /// shorter list makes GetNextVideo skip that list until ResetWaterfall.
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
            // Clearing first means a rejected provider also leaves no pending entry behind.
            pendingProviders.Clear();
            if (!attrProvider.Valid())
            {
                return Ads.CacheState.InvalidProvider;
            }

            if (!HasVideoSupport(attrProvider))
            {
                return Ads.CacheState.InvalidProvider;
            }

            IVideo videoAd = (IVideo)attrProvider.Provider;
            // Providers that already hold a video report AlreadyHasCache and are neither requested
            // nor marked pending.
            if (videoAd.HasVideoAvailable(attrProvider))
            {
                return Ads.CacheState.AlreadyHasCache;
            }
            AdsLogger.LogFormat(attrProvider.ProviderInfo.AdType, "Caching {0}", attrProvider);

            videoAd.CacheVideo(attrProvider);
            pendingProviders.Add(attrProvider);
            return Ads.CacheState.CacheInProgress;
        }

        internal bool Show(string analyticsLocation, Action<bool> completed)
        {
            if (!CanShowVideo())
            {
                AdsLogger.Log(Ads.Ad.Video, "Cannot show video");
                return false;
            }

            // Regular providers are listed first, so they are tried before cross-promotion ones.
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
                if (!HasVideoSupport(attrProvider))
                {
                    AdsLogger.LogFormat("Does not have video support {0}. Skipping", attrProvider);
                    continue;
                }

                // HasVideoSupport has just confirmed the type, so this cast cannot fail.
                IVideo videoAd = (IVideo)attrProvider.Provider;
                if (videoAd != null && videoAd.HasVideoAvailable(attrProvider))
                {
                    AdsLogger.Log(attrProvider.ProviderInfo.AdType, "Ads: showing video with provider " + videoAd.Id);
                    AdsAnalytics.LogViewRequest(attrProvider, analyticsLocation);
                    Stopwatch stopwatch = new Stopwatch();
                    stopwatch.Start();
                    adsInstance.SetViewRequestTimer(attrProvider, stopwatch);
                    // Saved before Show so a reward callback fired during Show still finds it.
                    providerActions[attrProvider] = completed;
                    videoAd.Show(attrProvider, analyticsLocation);
                    return true;
                }
            }
            // No provider had a video ready; the callback is neither stored nor called.
            return false;
        }

        internal AttributedProvider GetNextVideo()
        {
            // Cross-promotion providers are used only when the regular list yields none.
            AttributedProvider regularProvider = TryGetNextProvider(enableRegular, waterfallRegular, ref iteratorRegular);
            if(regularProvider == null)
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
            // Example: with [A, B, C], the iterator at 1 and B pending, C is returned and the
            // iterator becomes 3; the next call returns null at once.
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
        
        internal void DidCacheSuccess(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
        {
            AdsAnalytics.LogCacheSuccess(attrProvider, elapsedTime);
            if (executor != null)
            {
                AdsLogger.LogFormat(attrProvider.ProviderInfo.AdType, "Stopping waterfall.");
                // Marks the executor as used, so a queued attempt at the next provider is dropped.
                executor.Stop();
            }
        }

        internal void DidCacheFail(AttributedProvider attrProvider, long elapsedTime, OneTimeExecutor executor)
        {
            AdsAnalytics.LogCacheFail(attrProvider, elapsedTime);

            if (executor != null)
            {
                // Runs only if the executor was not already stopped, so each executor moves at
                // most one step down the waterfall.
                executor.Execute(
                    delegate
                    {
                        // Try cache next provider.
                        Ads.TryToCacheNextAd(attrProvider.ProviderInfo.AdType, remoteConfigChanged: false);
                    });
            }
        }

        internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            AdsAnalytics.LogViewError(attrProvider, analyticsLocation, viewDuration);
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

        /// <summary>
        /// Close only logs and requests a new video of the same ad type; the completion callback is
        /// driven by DidViewReward or DidViewNoReward instead.
        /// </summary>
        internal void DidViewClose(AttributedProvider attrProvider, string analyticsLocation, long viewDuration)
        {
            AdsAnalytics.LogViewClose(attrProvider, analyticsLocation, viewDuration);
            // Notify callback only if a provider returns DidViewReward before DidViewClose

            Ads.CacheAd(attrProvider.ProviderInfo.AdType, remoteConfigChanged: false);
        }

        internal void DidViewReward(AttributedProvider attrProvider, string analyticsLocation)
        {
            AdsAnalytics.LogViewReward(attrProvider, analyticsLocation);
            // A granted reward completes the view with true.
            TriggerCompletedAction(GetAction(attrProvider), true);
        }

        internal void DidViewNoReward(AttributedProvider attrProvider, string analyticsLocation)
        {
            AdsAnalytics.LogViewNoReward(attrProvider, analyticsLocation);
            // A view that ended without a reward completes with false, as does an error.
            TriggerCompletedAction(GetAction(attrProvider), false);
        }

        private bool HasVideoSupport(AttributedProvider attrProvider)
        {
            if (!(attrProvider.Provider is IVideo))
            {
                AdsLogger.Log(attrProvider.ProviderInfo.AdType, "This provider does not support video ads");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Unlike the interstitial rules, there is no paying-user or minimum-interval check here;
        /// the first failing rule is logged and ends the check.
        /// </summary>
        private bool CanShowVideo()
        {
            if (!Ads.Config.enable)
            {
                AdsLogger.Log(Ads.Ad.Video, "Ads: Cant show video: ads disable");
                return false;
            }

            if (!Ads.Config.videosEnable)
            {
                AdsLogger.Log(Ads.Ad.Video, "Ads: Cant show video: videos disable");
                return false;
            }

            if (!Ads.Config.videosAllowFirstSession &&  adsInstance.firstSession)
            {
                AdsLogger.Log(Ads.Ad.Video, "Ads: Cant show video: ads disable for the first session");
                return false;
            }

            // A limit of zero or less disables the cap; with a limit of 5, a sixth video in the
            // session is refused.
            if (Ads.Config.videosMaxImpressionsPerSession > 0 && adsInstance.numVideoShownInSession >= Ads.Config.videosMaxImpressionsPerSession)
            {
                AdsLogger.Log(Ads.Ad.Video, "Ads: Cant show video: maximum impressions per session limit reached: " + adsInstance.numVideoShownInSession);
                return false;
            }

            return true;
        }

        private Action<bool> GetAction(AttributedProvider attrProvider)
        {
            if(providerActions.ContainsKey(attrProvider))
            {
                return providerActions[attrProvider];
            }
            AdsLogger.LogWarningFormat("Could not find action for {0}", attrProvider);
            return null;
        }

        private void TriggerCompletedAction(Action<bool> action, bool param)
        {
            // Dispatched to the main thread; a null action from GetAction only logs a warning
            // there.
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
