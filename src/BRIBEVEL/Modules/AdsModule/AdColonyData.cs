using System;
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AdColonyData : ProviderData
    {
        [Serializable]
        public class AdColonyConfig
        {
            public string AppId;
        }

        public AdColonyConfig iOSConfig;
        public AdColonyConfig AndroidConfig;

        static AdColonyData m_data;

        /// <summary>
        /// Loads the asset once, but re-applies the remote appId on every read. The config is the
        /// one of the platform the game is built for.
        /// </summary>
        public static AdColonyConfig Config
        {
            get
            {
                if (m_data == null)
                {
                    m_data = Load<AdColonyData>();
                }

                AdColonyConfig data = m_data.AndroidConfig;
                #if UNITY_IOS
                data = m_data.iOSConfig;
                #endif
                // A remote "appId" replaces the stored one in the loaded asset's config, so the
                // change stays for later reads.
                LoadProviderConfig("adcolony", "appId", ref data.AppId);
                return data;
            }
        }

    }
}
