/*
 * Lets provider data classes replace a locally stored setting with a value from the remote ads
 * config, looked up first by provider id and then by setting id.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL.Modules
{
    [Serializable]
    public abstract class ProviderData : ModuleData
    {
        protected static void LoadProviderConfig(string providerId, string configId, ref string outConfig)
        {
            if (Ads.Config.providersSetup.ContainsKey(providerId))
            {
                Dictionary<string, string> providerConfig = Ads.Config.providersSetup[providerId];
                string configValue = string.Empty;
                // A missing key leaves configValue null, and an empty value counts the same, so in
                // both cases outConfig keeps its local value.
                providerConfig.TryGetValue(configId, out configValue);

                // provider hasn't config; using local value
                if (!string.IsNullOrEmpty(configValue))
                {
                    outConfig = configValue;
                    Debug.Log(string.Format("{0}: looking for config {1} and found value: {2}", providerId, configId, configValue));
                }
            }
        }
    }
}
