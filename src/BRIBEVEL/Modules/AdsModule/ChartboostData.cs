/*
 * Holds per-platform Chartboost app credentials and pushes them into the SDK's settings.
 * Initialize loads the data object once through the base class's Load. On every call it then runs
 * UpdateConfig, which lets provider config write the Android credentials before the iOS, Android
 * and Amazon pairs are each handed to CBSettings.
 */
using UnityEngine;

namespace BRIBEVEL.Modules.AdsModule
{
    public class ChartboostData : ProviderData
    {
        [System.Serializable]
        public class ChartboostConfig
        {
            public string AppId;
            public string Signature;
        }
        
        public ChartboostConfig iOSConfig;
        public ChartboostConfig AndroidConfig;
        public ChartboostConfig AmazonConfig;
       
        /// <summary>
        /// Shared instance created by the first Initialize call and reused by later calls.
        /// </summary>
        private static ChartboostData m_data;
        public ChartboostData() { }

        public static void Initialize()
        {
            if (m_data == null)
            {
                m_data = Load<ChartboostData>();
            }

            m_data.UpdateConfig();
        }

        private void UpdateConfig()
        {

            // config refers to the same object as AndroidConfig, so values written through the ref
            // arguments land in the Android credentials.
            ChartboostConfig config = m_data.AndroidConfig;
            LoadProviderConfig("chartboost", "appId", ref config.AppId);
            LoadProviderConfig("chartboost", "signature", ref config.Signature);
            
            UpdateiOSConfig(iOSConfig);
            UpdateAndroidConfig(AndroidConfig);
            UpdateAmazonConfig(AmazonConfig);
            // SDK logging is switched off once all three credential pairs are applied.
            ChartboostSDK.CBSettings.enableLogging(false);
        }

        private void UpdateiOSConfig(ChartboostConfig config)
        {
            ChartboostSDK.CBSettings.Instance.SetIOSAppId(config.AppId);
            ChartboostSDK.CBSettings.Instance.SetIOSAppSecret(config.Signature);
        }

        private void UpdateAndroidConfig(ChartboostConfig config)
        {
            ChartboostSDK.CBSettings.Instance.SetAndroidAppId(config.AppId);
            ChartboostSDK.CBSettings.Instance.SetAndroidAppSecret(config.Signature);
        }

        private void UpdateAmazonConfig(ChartboostConfig config)
        {
            ChartboostSDK.CBSettings.Instance.SetAmazonAppId(config.AppId);
            ChartboostSDK.CBSettings.Instance.SetAmazonAppSecret(config.Signature);
        }
    }
}
