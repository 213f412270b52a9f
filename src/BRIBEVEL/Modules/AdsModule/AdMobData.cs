using System;
 
using BRIBEVEL.Modules;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AdMobData : ProviderData
    {
        [Serializable]
        public class AdmobConfig
        {
            public string AppId;
        }

        public AdmobConfig iOSConfig;
        public AdmobConfig AndroidConfig;


        private static AdMobData m_data;

        /// <summary>
        /// The data is loaded once and then reused. LoadProviderConfig may overwrite AppId by ref,
        /// and config is the stored object, so the new value stays in m_data.
        /// </summary>
        public static AdmobConfig Config
        {
            get
            {
                if (m_data == null)
                {
                    m_data = ModuleData.Load<AdMobData>();
                }
                AdmobConfig config = m_data.AndroidConfig;
                #if UNITY_IOS
                config = m_data.iOSConfig;
                #endif
                LoadProviderConfig("admob", "appId", ref config.AppId);
                return config;
            }
        }
    }
}
