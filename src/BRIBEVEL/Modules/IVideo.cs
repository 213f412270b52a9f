/*
 * Video ad provider contract shaped like the interstitial one: cache, check availability and show,
 * per attributed provider.
 */
namespace BRIBEVEL.Modules
{
    public interface IVideo : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation);

        bool HasVideoAvailable(AttributedProvider attrProvider);

        void CacheVideo(AttributedProvider attrProvider);
    }
}
