/*
 * Converts a C# string-keyed dictionary into a java.util.HashMap through Unity's JNI bridge so it
 * can be handed to Android Java code, sending every kept key and value as a Java String.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace BRIBEVEL
{
	public static class AndroidUtils
	{
		public static AndroidJavaObject HashMapFromDictionary (IDictionary<string, object> parameters)
		{
			AndroidJavaObject HashObject = null;
			
			HashObject = new AndroidJavaObject ("java.util.HashMap");
			// A null dictionary still yields an empty HashMap, never null.
			if (parameters != null) {
				// The put method ID is looked up once and reused for every entry.
				IntPtr method_Put = AndroidJNIHelper.GetMethodID (HashObject.GetRawClass (), "put", 
				                                                  "(Ljava/lang/Object;Ljava/lang/Object;)Ljava/lang/Object;");
				object[] args = new object[2];
				foreach (KeyValuePair<string, object> kvp in parameters) {
					// Skips null or empty keys and values whose ToString() is null or empty; {"a":
					// "", "b": 3} yields only b -> "3".
					if (kvp.Key == null || string.IsNullOrEmpty (kvp.Key) ||
						kvp.Value == null || string.IsNullOrEmpty (kvp.Value.ToString ())) {
						continue;
					}

					using (AndroidJavaObject JKey = new AndroidJavaObject ("java.lang.String", kvp.Key)) {
						using (AndroidJavaObject JValue = new AndroidJavaObject ("java.lang.String", kvp.Value.ToString ())) {
							args [0] = JKey;
							args [1] = JValue;
							AndroidJNI.CallObjectMethod (HashObject.GetRawObject (), method_Put, AndroidJNIHelper.CreateJNIArgArray (args));
						}
					}
				}
			}
			// Returned undisposed, so its lifetime passes to the caller.
			return HashObject;
		}
	}
}
