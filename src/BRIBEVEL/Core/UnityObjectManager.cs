/*
 * Exposes one shared default IUnityObjectManager that passes each call straight to the matching
 * static UnityEngine.Object method, so code written against the interface can use it or another
 * implementation.
 */
using System;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Unity Object Manager Provider.
	/// </summary>
	public static class UnityObjectManager
	{
		/// <summary>
		/// Default UnityObjectManager.
		/// </summary>
		public static readonly IUnityObjectManager Default = new DefaultUnityObjectManager ();

		// Default UnityObjectManager just forwards to UnityEngine.Object
		private struct DefaultUnityObjectManager : IUnityObjectManager
		{
			/// <summary>
			/// The struct has no state, and the readonly interface-typed field holds a single boxed
			/// copy shared by all callers.
			/// </summary>
			public UnityEngine.Object Instantiate (UnityEngine.Object original)
			{
				return UnityEngine.Object.Instantiate (original);
			}

			public UnityEngine.Object Instantiate (UnityEngine.Object original, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
			{
				return UnityEngine.Object.Instantiate (original, position, rotation);
			}

			/// <summary>
			/// Destroy removes obj after t seconds, while DestroyImmediate removes it at once.
			/// </summary>
			public void Destroy (UnityEngine.Object obj, float t)
			{
				UnityEngine.Object.Destroy (obj, t);
			}

			public void DestroyImmediate (UnityEngine.Object obj, bool allowDestroyingAssets)
			{
				UnityEngine.Object.DestroyImmediate (obj, allowDestroyingAssets);
			}
		}
	}
}
