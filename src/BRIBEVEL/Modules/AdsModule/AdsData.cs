/*
 * Exposes the project's AdsConfig through a lazily loaded AdsData instance that is cached in a
 * static field.
 */
using UnityEngine;
using BRIBEVEL.Modules;

namespace BRIBEVEL.Modules.AdsModule
{
    public class AdsData: ModuleData
    {
        [SerializeField]
        AdsConfig adsConfig;

        private static AdsData m_data;
        ///////////////////
        /// Private
        ///////////////////
        protected override object configObject
        {
            get { return Config; }
        }

        ////////////////////
        /// Public
        ///////////////////
        public static AdsConfig Config
        {
            get 
            {
                // The first access loads through Load and keeps the result; later calls reuse that
                // instance without loading again.
                if (m_data == null) {
                    m_data = Load<AdsData>();
                }
                return m_data.adsConfig;
            }
        }
    }
}
