using System;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AppLovinData : ProviderData
    {
        [Serializable]
        public class AppLovinConfig
        {
            public string AppKey;
        }

        public AppLovinConfig iOSConfig;
        public AppLovinConfig AndroidConfig;

        private static AppLovinData m_data;

        public static AppLovinConfig Config
        {
            get
            {
                if (m_data == null)
                {
                    m_data = ModuleData.Load<AppLovinData>();
                }
                AppLovinConfig config = m_data.AndroidConfig;
                #if UNITY_IOS
                config = m_data.iOSConfig;
                #endif
                LoadProviderConfig("applovin", "appKey", ref config.AppKey);
                return config;
            }
        }
    }
}
