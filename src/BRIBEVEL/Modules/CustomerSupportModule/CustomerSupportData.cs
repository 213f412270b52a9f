/*
 * Holds support-service settings in a ModuleData asset, exposed through a lazily loaded static
 * Data property.
 */
using UnityEngine;

namespace BRIBEVEL.Modules.CustomerSupportModule
{
	public class CustomerSupportData : ModuleData
	{
		#region Public Vars
		public string HelpshiftApiKey;
		public string HelpshiftAppId;
		public string HelpshiftAppName;

		[Range (0, 5)]
		[Header ("0 = no log; 5 = verbose")]
		public int iOSLogLevel = 3;

		#endregion

		#region Singleton
		static CustomerSupportData m_data;

		public static CustomerSupportData Data {
			get {
				// Loaded on first access and cached; a null result is retried on the next access.
				if (m_data == null) {
					m_data = Load<CustomerSupportData> ();
				}

				return m_data;
			}
		}
		#endregion
	}
}
