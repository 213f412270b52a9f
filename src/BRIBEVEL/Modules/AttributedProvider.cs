/*
 * Pairs a provider with a placement and ad type and gives that triple value equality, so the same
 * ad slot can be recognised across callbacks.
 */
using System;
namespace BRIBEVEL.Modules
{
    public class AttributedProviderInfo
    {
        public string Placement {get; set;}
        public Ads.Ad AdType {get; set;}
    }

    public class AttributedProvider: IEquatable<AttributedProvider>
    {
        public string Placement { get { return providerInfo.Placement; } }

        public readonly IProvider Provider;
        private AttributedProviderInfo providerInfo = new AttributedProviderInfo(); 

        public AttributedProviderInfo ProviderInfo { get { return providerInfo; } }

        public AttributedProvider(IProvider provider, string placement, Ads.Ad adType)
        {
            Provider = provider;
            providerInfo.Placement = placement;
            providerInfo.AdType = adType;
        }

        public override string ToString()
        {
            return string.Format("provider={0} placement={1} ad type={2}", Provider.Id, Placement, providerInfo.AdType);
        }

        /// <summary>
        /// Equal when provider Id, placement and ad type all match. A null argument, null provider
        /// or null ProviderInfo on either side gives false, even when comparing an instance with
        /// itself.
        /// </summary>
        public bool Equals(AttributedProvider other)
        {
            if (other == null || Provider == null || other.Provider == null || ProviderInfo == null || other.ProviderInfo == null) {
                return false;
            }
            return  Provider.Id == other.Provider.Id 
                && Placement == other.Placement
                && ProviderInfo.AdType == other.ProviderInfo.AdType;
        }

        /// <summary>
        /// Hashes the same three fields joined as "id|placement|type", so equal instances hash
        /// alike; it throws if Provider is null. Placement and AdType stay settable through
        /// ProviderInfo, so changing them alters the hash of an instance already used as a key.
        /// </summary>
        public override int GetHashCode()
        {
            string str = Provider.Id + "|" + Placement + "|" + ProviderInfo.AdType;
            return str.GetHashCode();
        }

        /// <summary>
        /// Logs the first failing check: a provider must be set and the placement must be
        /// non-empty.
        /// </summary>
        public bool Valid()
        {
            if (Provider == null)
            {
                AdsLogger.Log("Provider is null"); 
                return false;
            }
            if (string.IsNullOrEmpty(Placement))
            {
                AdsLogger.Log("Placement is null or empty"); 
                return false;
            }
            return true;
        }
    }
}
