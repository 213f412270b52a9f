namespace BRIBEVEL.Modules.AdsModule
{
    using System;
    using UnityEngine;

    public class IronSourceData : ProviderData
    {
        public IronSourceRemoteConfig iOSConfig;
        public IronSourceRemoteConfig AndroidConfig;

        static IronSourceData m_data;

        public static IronSourceRemoteConfig Config
        {
            get
            {
                // Loaded on first access and kept for all later reads.
                if (m_data == null)
                {
                    m_data = Load<IronSourceData>();
                }
                var config = m_data.AndroidConfig;
                #if UNITY_IOS
                config = m_data.iOSConfig;
                #endif
                // Remote values override the local ones on every read. Because the config is a
                // class, the overrides change the loaded object in place.
                LoadProviderConfig("ironsource", "appId", ref config.AppId);
                LoadProviderConfig("ironsource", "segmentId", ref config.SegmentId);
                return config;
            }
        }

        [Serializable]
        public class IronSourceRemoteConfig
        {
            public string AppId;
            public string SegmentId;
        }
    }
}
