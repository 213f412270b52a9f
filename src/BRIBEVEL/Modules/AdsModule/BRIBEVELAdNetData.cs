using System;

namespace BRIBEVEL.Modules.AdsModule
{
    public class BRIBEVELAdNetData : ProviderData
    {
        [Serializable]
        public class AdNetConfig
        {
            public string GameId;
        }

        public AdNetConfig iOSConfig;
        public AdNetConfig AndroidConfig;

        private static BRIBEVELAdNetData m_data;

        public static AdNetConfig Config
        {
            get
            {
                if (m_data == null)
                {
                    m_data = ModuleData.Load<BRIBEVELAdNetData>();
                }
                AdNetConfig config = m_data.AndroidConfig;
                #if UNITY_IOS
                config = m_data.iOSConfig;
                #endif
                LoadProviderConfig("adspot", "gameId", ref config.GameId);
                return config;
            }
        }
    }
}
