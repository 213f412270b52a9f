using System.Collections;
using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Enables auto load capability in singleton pattern
	/// </summary>
	public abstract class AutoLoadSingleton<T> : Singleton<T> where T : MonoBehaviour
	{
		/// <summary>
		/// Allows to create the resource async
		/// </summary>
		/// <returns>The resource async.</returns>
		public static IEnumerator CreateAsync ()
		{
			// The prefab must sit in Resources at a path equal to T's full type name and carry a T
			// component.
			var fullName = typeof(T).FullName ?? "empty";
			var resource = Resources.LoadAsync (fullName);
			yield return resource;

			var prefab = (GameObject)resource.asset;

			var component = prefab.GetComponent<T> ();
			// Instantiating the component clones the whole prefab GameObject, and the clone, not
			// the asset, becomes the instance.
			var instance = Instantiate (component);
			instance.name = fullName;

			Singleton<T>.Instance = instance;
		}
		/// <summary>
		/// Creates a singleton instance
		/// </summary>
		public static void Create ()
		{
			// After OnApplicationQuit, or once an instance exists, nothing is loaded.
			if (_quitting || Singleton<T>.Instance != null) {
				return;
			}

			// A missing prefab or a prefab without a T leaves Instance null and raises no error.
			var prefab = Resources.Load (typeof(T).FullName) as GameObject;
			if (prefab != null) {
				var component = prefab.GetComponent<T> ();
				if (component != null) {
					var instance = Instantiate (component);
					if (instance) {
						instance.name = typeof(T).FullName;

						Singleton<T>.Instance = instance;
					}
				}
			}
		}

		#region Static Utility

		/// <summary>
		/// Provides static instance access. If no instance, will create it through Create()
		/// </summary>
		protected static new T Instance {
			get {
				var instance = Singleton<T>.Instance;
				if (instance) {
					return instance;
				}

				Create ();
				return Singleton<T>.Instance;
			}
		}

		#endregion Static Utility

		#region Private

		private static bool _quitting;

		#endregion Private

		#region Unity LifeCycle

		protected virtual void OnApplicationQuit ()
		{
			// This flag is static per T, so it stops creation for this type only.
			_quitting = true;
		}

		#endregion Unity LifeCycle
	}
}
