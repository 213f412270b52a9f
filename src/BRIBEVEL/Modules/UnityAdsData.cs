using System;
using UnityEngine;

namespace BRIBEVEL.Modules {
    public class UnityAdsData : ProviderData {
        private static UnityAdsData m_data;

		// Use this to access per-platform config data
        public static UnityAdsConfig Config
		{
			get 
			{
                if (!m_data) {
					m_data = Load<UnityAdsData>();
				}

				var config = m_data.AndroidConfig;
				#if UNITY_IOS
					config = m_data.iOSConfig;
				#endif
                LoadProviderConfig("unityads", "gameId", ref config.GameId);
				return config;
			}
		}

        [Serializable]
        public class UnityAdsConfig
        {
            public string GameId;
        }

        public UnityAdsConfig iOSConfig;
        public UnityAdsConfig AndroidConfig;
    }
}
