/*
 * Fills in the device model, OS version and rooted flag once, on first use, from static methods of
 * an Android Java class.
 */
using UnityEngine;

namespace BRIBEVEL
{
	public static class DeviceInfo
	{
		public static string Model { get; private set;}
		public static string SystemVersion { get; private set;}
		public static bool IsRooted { get; private set; }

		static DeviceInfo()
		{
			// In the editor the Java calls are skipped, which leaves null strings and false.
			if (!Application.isEditor)
			{
				using (var javaClass = new AndroidJavaClass("com.bribevel.libs.core.DeviceInfoRetriever"))
				{
					Model = javaClass.CallStatic<string>("getDeviceModel");
					SystemVersion = javaClass.CallStatic<string>("getSystemVersion");
					IsRooted = javaClass.CallStatic<bool>("isRooted");
				}
			}
		}
	}
}
