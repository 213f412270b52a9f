/*
 * Interstitial ad provider contract: cache an ad, check availability and show it, each per
 * attributed provider.
 */
namespace BRIBEVEL.Modules
{
    public interface IInterstitial : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation);

        bool HasInterstitialAvailable(AttributedProvider attrProvider);

        void CacheInterstitial(AttributedProvider attrProvider);
    }
}
