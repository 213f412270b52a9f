/*
 * Bridges Unity to an Android customer support wrapper. Initialize loads the Java wrapper class
 * and passes it the application, current activity, configured key and id, and the player id.
 * SetTicketExtraData and Show reuse that stored class, so Initialize must have completed first.
 * Show and SetTicketExtraData return in the editor before touching Java, and Initialize does too
 * once its Iap check passes.
 */
using System.Collections.Generic;
using BRIBEVEL.Modules.CustomerSupportModule;
using UnityEngine;


namespace BRIBEVEL.Modules
{
	/// <summary>
	/// Customer support module helper.
	/// </summary>
	public class CustomerSupport
	{
		/// <summary>
		/// Initialize the built-in customer support  module for the specified playerId.
		/// </summary>
		/// <param name="playerId">player Id.</param>
		public static void Initialize (string playerId)
		{

			// This check runs before the editor check, so an uninitialized Iap is logged even in
			// the editor.
			if (!Iap.Initialized) {
				Debug.LogError ("CustomerSupport: You must initialize Iap before using the customer support module");
				return;
			}
		
			if (Application.isEditor) {
				return;
			}
			using (var UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					AndroidJavaObject context = currentActivity.Call<AndroidJavaObject> ("getApplication");
					// Kept in a static field for later calls; calling Initialize again replaces
					// it.
					_customerSupportAndroidClass = new AndroidJavaClass ("com.bribevel.libs.support.unity.CustomerSupportWrapper");
					_customerSupportAndroidClass.CallStatic ("Init", 
					                                         context, currentActivity, CustomerSupportData.Data.HelpshiftApiKey, CustomerSupportData.Data.HelpshiftAppId,
					                                         playerId);
				}
			}
		}

		/// <summary>
		/// Registers one metadata provider per entry, keyed by the entry's key; null or empty
		/// dictionaries do nothing, and entries with a null key or value are skipped.
		/// </summary>
		public static void SetTicketExtraData (IDictionary<string, object> extraData)
		{
			if (Application.isEditor || extraData == null || extraData.Count <= 0) {
				return;
			}

			foreach (KeyValuePair<string,object> pair in extraData) {
				if (pair.Key != null && pair.Value != null) {
					_customerSupportAndroidClass.CallStatic ("RegisterTicketMetadataProvider", pair.Key, 
					                                         new CustomerSupportAndroidCallback (pair.Value));
				}
			}
		}

		/// <summary>
		/// Show the support dashboard at the given placement.
		/// </summary>
		/// <param name="placement">Placement.</param>
		public static void Show (string placement)
		{
			if (Application.isEditor) {
				return;
			}

			using (var UnityPlayer = new AndroidJavaClass ("com.unity3d.player.UnityPlayer")) {
				using (var currentActivity = UnityPlayer.GetStatic<AndroidJavaObject> ("currentActivity")) {
					// The placement string goes to Java unchanged.
					_customerSupportAndroidClass.CallStatic ("ShowHelp", currentActivity, placement);

				}
			}
		}


		private static AndroidJavaClass _customerSupportAndroidClass;

	}// class

	/// <summary>
	/// AndroidJavaProxy routes Java calls on the MetadataProvider interface to the C# method with
	/// the same name, so operation() answers them.
	/// </summary>
	class CustomerSupportAndroidCallback : AndroidJavaProxy
	{
		object value;

		public CustomerSupportAndroidCallback (object value) : 
				base ("com.bribevel.libs.support.SupportManager$MetadataProvider") { 
			this.value = value;
		}
       
		/// <summary>
		/// Returns the value captured when the entry was registered.
		/// </summary>
		public object operation ()
		{
			return value;
		}
	}
}//namespace
