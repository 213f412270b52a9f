/*
 * Banner ad provider contract: show a banner for an attributed provider at a position and size,
 * tagged with an analytics location, and close it.
 */
using Ads = BRIBEVEL.Modules.Ads;

namespace BRIBEVEL.Modules
{
    public interface IBanner : IProvider
    {
        void Show(AttributedProvider attrProvider, string analyticsLocation, Ads.BannerAdPosition position, int width, int height);
        void Close(AttributedProvider attrProvider);
    }
}
