/*
 * Runs the banner waterfall. It walks a priority-ordered list of attributed providers, asks one at
 * a time to show a banner, and moves on after a failure, or after a timeout when nothing is on
 * screen. Each request leaves a per-provider state, a stopwatch and a timeout executor. The
 * provider's callback returns through DidViewStart or DidViewError into DidLoadFinish, which
 * clears these and decides whether the banner stays. A shown banner starts a reloader that later
 * walks the list again from the top; callers start with LoadBanner, end with StopLoadingBanners
 * and can swap the list with SetupBannersWaterfall.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

using Debug = UnityEngine.Debug;

namespace BRIBEVEL.Modules
{
    internal class BannerController
    {
        /// <summary>
        /// Idle means free for a new request; Loading means a request is out and its result counts;
        /// Invalidated means a request is still out but its banner will be closed on arrival. Only
        /// DidLoadFinish returns a provider to Idle.
        /// </summary>
        private enum BannerProviderState
        {
            Idle,
            Loading,
            Invalidated,
        }

        private Ads ads;

        private List<AttributedProvider> bannersWaterfall;
        private AttributedProvider currentBannerAttrProvider;
        private bool isAllowedLoadingBanner;
        /// <summary>
        /// Next position in bannersWaterfall; it only moves forward until RestartWaterfall sets it
        /// back to 0.
        /// </summary>
        private int bannerWaterfallIndex;
        private Dictionary<IProvider, BannerProviderState> bannersState;
        /// <summary>
        /// Timeout executor for each provider's request in flight. A non-null entry means a
        /// callback is still expected, and LoadAvailableBanner skips that provider; DidLoadFinish
        /// sets it to null, while stopping an executor leaves the entry in place.
        /// </summary>
        private Dictionary<IProvider, OneTimeExecutor> executors;
        /// <summary>
        /// One stopwatch per provider, replaced on each request and read by DidLoadFinish for the
        /// elapsed time sent to analytics.
        /// </summary>
        private Dictionary<IProvider, Stopwatch> timers;
        private OneTimeExecutor bannerReloader;
        /// <summary>
        /// Location and size from the last LoadBanner call, reused for every provider tried and for
        /// close events.
        /// </summary>
        private string currentAnalyticsLocation;
        private int currentWidth;
        private int currentHeight;

        internal BannerController(Ads ads)
        {
            this.ads = ads;
            bannersState = new Dictionary<IProvider, BannerProviderState>();
            executors = new Dictionary<IProvider, OneTimeExecutor>();
            timers = new Dictionary<IProvider, Stopwatch>();
            bannersWaterfall = new List<AttributedProvider>();
        }

        /// <summary>
        /// Requests already out are marked Invalidated so their banners get closed, the index
        /// returns to the top, and the list is replaced. The visible banner and the reloader are
        /// left alone, so the next reload walks the new list.
        /// </summary>
        internal void SetupBannersWaterfall(List<AttributedProvider> waterfall)
        {
            InvalidateLoadingProviders();
            RestartWaterfall();
            bannersWaterfall = waterfall;
        }

        /// <summary>
        /// Copies the keys first so the state dictionary is not written while its key collection is
        /// being enumerated. Executors are stopped but their entries kept, so these providers stay
        /// skipped until their callbacks arrive.
        /// </summary>
        private void InvalidateLoadingProviders()
        {
            var providersCopy = new List<IProvider>(bannersState.Keys);
            foreach(var curProvider in providersCopy)
            {
                if (bannersState[curProvider] == BannerProviderState.Loading)
                {
                    bannersState[curProvider] = BannerProviderState.Invalidated; 
                }
            }
            foreach(var executor in executors.Values)
            {
                if (executor != null)
                {
                    executor.Stop(); 
                }
            }
        }

        private void StopReloader()
        {
            if (bannerReloader != null)
            {
                bannerReloader.Stop();
                bannerReloader = null;
            }
        }

        /// <summary>
        /// StopLoadingBanners clears isAllowedLoadingBanner and tears down any earlier loop, so the
        /// flag is set to true only afterwards.
        /// </summary>
        internal void LoadBanner(string analyticsLocation, int width, int height)
        {
            currentAnalyticsLocation = analyticsLocation; 
            currentWidth = width;
            currentHeight = height;
            StopLoadingBanners();
            isAllowedLoadingBanner = true;
            RestartWaterfall();
            TryToLoadNextBanner();
        }

        /// <summary>
        /// Blocks further loading, invalidates requests in flight, cancels the reloader and closes
        /// the visible banner. Late callbacks then close their own banners in DidLoadFinish.
        /// </summary>
        internal void StopLoadingBanners()
        {
            AdsLogger.Log(Ads.Ad.Banner, "Closing currently opened banner");
            isAllowedLoadingBanner = false;
            InvalidateLoadingProviders();
            StopReloader();
            CloseCurrentBanner();
        }

        private void RestartWaterfall()
        {
            bannerWaterfallIndex = 0;
        }

        /// <summary>
        /// Every move to the next provider, including the reload, timeout and failure paths, first
        /// closes any visible banner, so nothing is on screen while the next one loads.
        /// </summary>
        private void TryToLoadNextBanner()
        {
            CloseCurrentBanner();
            AdsLogger.Log(Ads.Ad.Banner, "Try to load next banner");   
            if (!CanLoadBanner())
            {
                AdsLogger.Log(Ads.Ad.Banner, "cant load banner");   
                return;
            }
            if (!isAllowedLoadingBanner)
            {
                AdsLogger.Log(Ads.Ad.Banner, "failed to load banner, closed by client"); 
                return;
            }
            AdsLogger.Log(Ads.Ad.Banner, "will try to load next Banner"); 
            LoadAvailableBanner();
        }

        private void CloseCurrentBanner()
        {
            CloseBanner(currentBannerAttrProvider); 
            currentBannerAttrProvider = null;
        }

        /// <summary>
        /// Only IBanner providers are closed. The close event uses the current analytics location,
        /// which may differ from the one the banner was shown with.
        /// </summary>
        private void CloseBanner(AttributedProvider attrProvider)
        {
            if (attrProvider != null && (attrProvider.Provider is IBanner))
            {
                AdsLogger.Log(Ads.Ad.Banner, "Closing banner " + attrProvider.Placement);   
                IBanner banner = (IBanner)attrProvider.Provider;
                banner.Close(attrProvider);
                long viewDuration = ads.GetViewStartElapsedTime(attrProvider);
                AdsAnalytics.LogViewClose(attrProvider, currentAnalyticsLocation, viewDuration);
            }
        }

        /// <summary>
        /// Replaces any earlier reloader. When it fires after bannersReloadWait, the walk restarts
        /// at index 0, so a higher-priority provider can take over from the one shown.
        /// </summary>
        private void SetupBannerReloader()
        {
            StopReloader();
            bannerReloader = new OneTimeExecutor(ads).ExecutorWithDelay(() => {
                AdsLogger.Log(Ads.Ad.Banner, "Triggering reload"); 
                RestartWaterfall();
                TryToLoadNextBanner();
            }, Ads.Config.bannersReloadWait);
        }

        /// <summary>
        /// Checks run in this order and only the first failure is logged: global switch, banner
        /// switch, first-session rule, paying-user rule.
        /// </summary>
        private bool CanLoadBanner()
        {
            if (!Ads.Config.enable) 
            {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load Banner: ads disable"); 
                return false; 
            }
            if (!Ads.Config.bannersEnable) 
            {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner: banner disable"); 
                return false; 
            }
            if (ads.firstSession && !Ads.Config.bannersAllowFirstSession) 
            {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner in first session"); 
                return false; 
            }
            if (!Ads.Config.bannersShowForPayingUser && Ads.PayingUser) 
            {
                AdsLogger.Log(Ads.Ad.Banner, "Cant load banner for paying user"); 
                return false; 
            }
            AdsLogger.Log(Ads.Ad.Banner, "banners can be loaded"); 
            return true; 
        }

        /// <summary>
        /// Returns null once the index is past the end. Example: with three entries and index 3
        /// nothing is returned, and the walk stops until RestartWaterfall.
        /// </summary>
        private AttributedProvider GetNextBannerProvider()
        {
            AttributedProvider attrProvider = null;
            if (bannerWaterfallIndex < bannersWaterfall.Count)
            {
                attrProvider = bannersWaterfall[bannerWaterfallIndex];
                bannerWaterfallIndex++; 
            }
            return attrProvider;
        }

        /// <summary>
        /// Each skip calls TryToLoadNextBanner, which takes the next entry, so the recursion is at
        /// most one level per remaining entry.
        /// </summary>
        private void LoadAvailableBanner()
        {
            AdsLogger.Log(Ads.Ad.Banner, "available providers " + bannersWaterfall.Count);   
            var attrProvider = GetNextBannerProvider();
            if (attrProvider == null) {
                AdsLogger.Log(Ads.Ad.Banner, "Failed to show banner: waterfall reached its end");
                return;
            }
            if (executors.ContainsKey(attrProvider.Provider) && executors[attrProvider.Provider] != null)
            {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Skipping for [{0}]: provider has a pending request", attrProvider);
                TryToLoadNextBanner(); 
                return;
            }
            
            // A further guard on per-provider state: a provider that is Loading or Invalidated
            // still has a request out.
            if (bannersState.ContainsKey(attrProvider.Provider) && bannersState[attrProvider.Provider] != BannerProviderState.Idle)
            {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Skipping for [{0}]: provider has a pending request", attrProvider);
                TryToLoadNextBanner(); 
                return;
            }

            if (!(attrProvider.Provider is IBanner))
            {
                AdsLogger.LogFormat(Ads.Ad.Banner, "Provider {0} does not support banner ads", attrProvider.Provider.Id);
                TryToLoadNextBanner(); 
                return;
            }

            // If loading was stopped, the loop ends here and any requests still out are marked
            // Invalidated.
            if (!isAllowedLoadingBanner)
            {
                AdsLogger.Log(Ads.Ad.Banner, "Failed to show banner: closed (dropping banner loop)"); 
                InvalidateLoadingProviders();
                return;
            }
            // The timer and the timeout are set up before Show is called, so a provider that calls
            // back at once already finds both.
            Stopwatch stopWatch = new Stopwatch();
            stopWatch.Start();
            timers[attrProvider.Provider] = stopWatch;

            // Unless DidLoadFinish clears and stops this executor first, DidLoadTimeout runs after
            // bannersCacheTimeout.
            executors[attrProvider.Provider] = new OneTimeExecutor(ads).ExecutorWithDelay(() => {
                DidLoadTimeout(attrProvider, (long)Ads.Config.bannersCacheTimeout); 
            }, Ads.Config.bannersCacheTimeout);
            LoadBannerWithAttrProvider(attrProvider);
        }

        private void LoadBannerWithAttrProvider(AttributedProvider attrProvider)
        {
            var banner = attrProvider.Provider as IBanner;
            // The view request is logged and the state becomes Loading before Show, so a callback
            // fired from inside Show is still handled as the live request.
            ads.InitializeProvider(attrProvider, false);
            AdsLogger.LogFormat(Ads.Ad.Banner, "loading banner for {0}", attrProvider); 
            AdsAnalytics.LogViewRequest(attrProvider, currentAnalyticsLocation);
            bannersState[attrProvider.Provider] = BannerProviderState.Loading;
            banner.Show(attrProvider, currentAnalyticsLocation, Ads.BannerAdPosition.BottomCenter, currentWidth, currentHeight);
        }

        /// <summary>
        /// Handles one provider's show result. Analytics is logged first for every callback, with
        /// the time since the request began, or -1 when no timer exists. A chain of guards then
        /// decides whether the banner survives: a missing state or executor entry, a request no
        /// longer Loading, an executor already cleared, or a stopped loop each closes it.
        /// </summary>
        internal void DidLoadFinish(AttributedProvider thisProvider, string analyticsLocation, bool displayed)
        {
            AdsLogger.LogFormat(Ads.Ad.Banner, "Received callback for {0} with {1} show status", thisProvider, displayed ? "success" : "failure"); 
            long viewStartTime = -1;
            if (timers.ContainsKey(thisProvider.Provider))
            {
                viewStartTime = timers[thisProvider.Provider].ElapsedMilliseconds;
            } 
            else 
            {
                AdsLogger.LogFormat("Could not find timer for {0}", thisProvider);
            }
            if (displayed)
            { 
                AdsAnalytics.LogViewStart(thisProvider, analyticsLocation, viewStartTime); 
            }
            else
            {
                AdsAnalytics.LogViewError(thisProvider, analyticsLocation, viewStartTime); 
            }
            if (!bannersState.ContainsKey(thisProvider.Provider))
            {
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Invalid bannersState; this should not happen: close for safety"); 
                CloseBanner(thisProvider);
                return;
            } 

            if (!executors.ContainsKey(thisProvider.Provider))
            {
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Invalid executor; this should not happen: close for safety");
                CloseBanner(thisProvider);
                bannersState[thisProvider.Provider] = BannerProviderState.Idle;
                return;
            }
            
            var executor = executors[thisProvider.Provider];
            // Cleared before the guards below, so every path from here on leaves the provider free
            // to be requested again.
            executors[thisProvider.Provider] = null; 
            // Any state other than Loading means the request was invalidated or already handled,
            // so its banner is closed.
            if (bannersState[thisProvider.Provider] != BannerProviderState.Loading)
            {
                AdsLogger.LogWarningFormat(Ads.Ad.Banner, "Provider is invalidated: close banner"); 
                CloseBanner(thisProvider);
                bannersState[thisProvider.Provider] = BannerProviderState.Idle; 
                if (executor != null)
                {
                    executor.Stop(); 
                }
                return;
            }

            bannersState[thisProvider.Provider] = BannerProviderState.Idle; 
            if (executor == null)
            {
                AdsLogger.Log(Ads.Ad.Banner, "Banner executor was finalized: this banner shouldn't appear; closing"); 
                CloseBanner(thisProvider);
                return;
            }
            if (!isAllowedLoadingBanner)
            {
                AdsLogger.Log(Ads.Ad.Banner, "Banner closed: should cancel this banner and not try next attributedProvider"); 
                CloseBanner(thisProvider);
                executor.Stop();
                return;
            }

            // Stopping the executor cancels this request's pending timeout.
            if (displayed == true)
            {
                executor.Stop(); 
                // With nothing on screen, the new banner is kept and the reload countdown starts.
                if (currentBannerAttrProvider == null)
                {
                    AdsLogger.Log(Ads.Ad.Banner, "Banner displayed with success: " + thisProvider);
                    currentBannerAttrProvider = thisProvider;
                    SetupBannerReloader();
                    return;
                }
                // Walks the waterfall in priority order and keeps whichever banner comes first.
                // The new one is matched by value with Equals, the current one by reference.
                // Example: with [A, B, C] and C showing, a late A is met first and replaces C;
                // with A showing, a late C meets A first and is closed.
                foreach(var attrProvider in bannersWaterfall)
                {
                    if (thisProvider.Equals(attrProvider))
                    {
                        AdsLogger.Log(Ads.Ad.Banner, "Already showing banner: closing old banner with less priority with " + currentBannerAttrProvider); 
                        CloseCurrentBanner();
                        currentBannerAttrProvider = thisProvider; 
                        SetupBannerReloader();
                        return;
                    }
                    if (currentBannerAttrProvider == attrProvider)
                    {
                        AdsLogger.Log(Ads.Ad.Banner, "Already showing banner: closing new banner with less priority with " + thisProvider); 
                        CloseBanner(thisProvider);
                        return;
                    }
                }
                AdsLogger.Log(Ads.Ad.Banner, "Shown banner is not in waterfall anymore: close it"); 
                CloseBanner(thisProvider);
                return;
            }
            AdsLogger.Log(Ads.Ad.Banner, "Banner failed displaying: go to next"); 
            // On failure, the next provider is tried through this request's executor rather than
            // by a direct call.
            executor.Execute(TryToLoadNextBanner);
        }

        /// <summary>
        /// A timeout does not invalidate the slow provider. Its late callback still goes through
        /// DidLoadFinish, and its executor entry stays non-null until then. A banner that such a
        /// late callback has put up meanwhile stays, and the waterfall does not move on.
        /// </summary>
        private void DidLoadTimeout(AttributedProvider attrProvider, long elapsedTime)
        {
            AdsLogger.Log(Ads.Ad.Banner, "Banner timeout for " + attrProvider);
            AdsAnalytics.LogTimeout(attrProvider, elapsedTime);
            // Moves on only when nothing is on screen; otherwise the visible banner stays until
            // the reloader starts the next walk.
            if (currentBannerAttrProvider == null)
            {
                TryToLoadNextBanner();
            }
        }

        /// <summary>
        /// Show callbacks are routed into DidLoadFinish; clicks skip it and are only logged.
        /// </summary>
        internal void DidViewError(AttributedProvider attrProvider, string analyticsLocation) 
        {
            DidLoadFinish(attrProvider, analyticsLocation, false);
        }

        internal void DidViewStart(AttributedProvider attrProvider, string analyticsLocation)
        {
            DidLoadFinish(attrProvider, analyticsLocation, true);
        }

        internal void DidViewClick(AttributedProvider attrProvider, string analyticsLocation)
        {
            AdsAnalytics.LogViewClick(attrProvider, analyticsLocation);
        }
    }
}
