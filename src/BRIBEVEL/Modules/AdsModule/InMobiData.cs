namespace BRIBEVEL.Modules.AdsModule
{
    using System;

    /// <summary>
    /// Per-platform InMobi settings loaded through ProviderData.
    /// </summary>
    public class InMobiData : ProviderData
    {
        [Serializable]
        public class InMobiConfig
        {
            public string AccountId;
            public string VideoId;
            public string InterstitialId;
        }

        public InMobiConfig iOSConfig;
        public InMobiConfig AndroidConfig;

        static InMobiData m_data = null;
        public static InMobiConfig Config
        {
            get
            {
                // Loaded once, then the cached instance is reused on every access.
                if (m_data == null)
                {
                    m_data = Load<InMobiData>();
                }

                // InMobiConfig is a class, so the ref below writes any override into the cached
                // config object.
                InMobiData.InMobiConfig providerConfig = m_data.AndroidConfig;
                #if UNITY_IOS
                providerConfig = m_data.iOSConfig;
                #endif
                
                LoadProviderConfig("inmobi", "accountId", ref providerConfig.AccountId);
                return providerConfig;
            }
        }
    }
}
