using System;

using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace BRIBEVEL.Modules.AdsModule
{
    /// <summary>
    /// Data class to be attached to an Ads ModuleData object to load settings for this provider.
    /// Required by Ads module.
    /// </summary>
    public class MopubData : ProviderData
    {
        [Serializable]
		public class MopubConfig
		{
		}

		public MopubConfig iOSConfig;
		public MopubConfig AndroidConfig;

		private static MopubData m_data;
		public static MopubConfig Config {
			get {
				if (m_data == null) {
					m_data = ModuleData.Load<MopubData>();
				}
				#if UNITY_ANDROID
					var config = m_data.AndroidConfig;
				#else
					var config = m_data.iOSConfig;
				#endif
				return config;
			}
		}
    }
}
