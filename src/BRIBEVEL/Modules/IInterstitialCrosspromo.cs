/*
 * Combines the interstitial and cross promotion interfaces into one type, adding no members.
 */
namespace BRIBEVEL.Modules
{
    public interface IInterstitialCrosspromo : IInterstitial, ICrosspromo
    {
    }
}
