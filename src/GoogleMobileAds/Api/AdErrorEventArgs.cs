/*
 * Error message text read by AdMob's rewarded video failure handlers.
 */
using GoogleMobileAds.Common;
using System;

namespace GoogleMobileAds.Api
{
    public class AdErrorEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
