using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Auto create singleton behaviour
	/// </summary>
	public abstract class AutoCreateSingleton<T> : Singleton<T> where T : MonoBehaviour
	{
		/// <summary>
		/// Creates a singleton instance
		/// </summary>
		public static void Create ()
		{
			// The quit check keeps this from creating a fresh object while the application shuts
			// down, so access at that point returns null.
			if (_quitting || Singleton<T>.Instance != null) {
				return;
			}

			// The new GameObject is named after T's full type name.
			var go = new GameObject (typeof(T).FullName);
			Singleton<T>.Instance = go.AddComponent<T> ();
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

		/// <summary>
		/// _quitting is static per closed generic type, so it only blocks creation for this T.
		/// </summary>
		protected virtual void OnApplicationQuit ()
		{
			_quitting = true;
		}

		#endregion Unity LifeCycle			
	}
}
