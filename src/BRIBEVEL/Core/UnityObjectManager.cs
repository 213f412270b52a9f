using System;

namespace BRIBEVEL.Core
{
	/// <summary>
	/// Interface UnityEngine.Object wrapper.
	/// </summary>
	public interface IUnityObjectManager
	{
		/// <summary>
		/// Clones the object original and returns the clone.
		/// </summary>
		/// <param name="original">An existing object that you want to make a copy of.</param>
		UnityEngine.Object Instantiate (UnityEngine.Object original);

		/// <summary>
		/// Clones the object original and returns the clone.
		/// </summary>
		/// <param name="original">An existing object that you want to make a copy of.</param>
		/// <param name="position">Position for the new object.</param>
		/// <param name="rotation">Rotation for the new object.</param>
		UnityEngine.Object Instantiate (UnityEngine.Object original, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation);

		/// <summary>
		/// Removes a gameobject, component or asset.
		/// </summary>
		/// <param name="obj">The object to destroy.</param>
		/// <param name="t">The optional amount of time to delay before destroying the object.</param>
		void Destroy (UnityEngine.Object obj, float t);

		/// <summary>
		/// Destroys the object obj immediately. You are strongly recommended to use Destroy instead.
		/// </summary>
		/// <param name="obj">Object to be destroyed.</param>
		/// <param name="allowDestroyingAssets">Set to true to allow assets to be destroyed. </param>
		void DestroyImmediate (UnityEngine.Object obj, bool allowDestroyingAssets = false);
	}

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
			public UnityEngine.Object Instantiate (UnityEngine.Object original)
			{
				return UnityEngine.Object.Instantiate (original);
			}

			public UnityEngine.Object Instantiate (UnityEngine.Object original, UnityEngine.Vector3 position, UnityEngine.Quaternion rotation)
			{
				return UnityEngine.Object.Instantiate (original, position, rotation);
			}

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
