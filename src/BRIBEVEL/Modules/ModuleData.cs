/*
 * Base class for module configuration assets. Load<T> finds one in Resources by the type's name,
 * and on Android or iOS it first tries an asset with a "_Android" or "_iOS" suffix.
 */
using System;
using UnityEngine;

namespace BRIBEVEL.Modules
{
	[Serializable]
	public abstract class ModuleData : ScriptableObject
	{
		private const string m_moduleDataRootPath = "Assets/BRIBEVEL/Resources/";

        protected virtual object configObject { get { return null; } }

        protected static T Load<T>() where T : ModuleData
        {
            string ModuleName = typeof(T).Name;
            //we take platform specific configuration first
            if (Application.platform == RuntimePlatform.Android)
            {
                T moduleDataAndroid = Resources.Load<T>(ModuleName + "_Android");
                // Unity's bool conversion is false for a missing asset, so when no platform asset
                // exists the load falls through to the unsuffixed name.
                if (moduleDataAndroid)
                {
                    return moduleDataAndroid;
                }
            }else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                T moduleDataiOS = Resources.Load<T>(ModuleName + "_iOS");
                if (moduleDataiOS)
                {
                    return moduleDataiOS;
                }
            }
            //otherwise, we use the default one
            return Resources.Load<T>(ModuleName);
        }
    }
}
