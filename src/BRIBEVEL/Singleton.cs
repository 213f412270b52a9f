using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Singleton pattern
	/// </summary>
	public abstract class Singleton<T> : MonoBehaviour where T : MonoBehaviour
	{
		#region Static Utility

		/// <summary>
		/// Provides static instance access
		/// </summary>
		protected static T Instance {
			get {
				// Unity's bool conversion treats a destroyed object as false, so a destroyed
				// instance is searched for again rather than returned.
				if (_instance) {
					return _instance;
				}

				// FindObjectOfType scans loaded objects and skips inactive ones. Each access
				// repeats the search while no instance exists.
				_instance = FindObjectOfType (typeof(T)) as T;
				return (_instance) ? _instance : null;
			}

			set {
				_instance = value;
			}
		}

		/// <summary>
		/// Returns whether if the singleton instance is valid
		/// </summary>
		public static bool IsValid {
			get {
				// Never searches, so this is true only after Instance has found or been given an
				// object.
				return _instance != null;
			}
		}

		#endregion Static Utility

		#region Unity LifeCycle

		protected virtual void OnDestroy ()
		{
			// Only the registered instance clears the field, so destroying a duplicate leaves the
			// original in place.
			if (_instance == this) {
				Clear ();
			}
		}

		#endregion Unity LifeCycle

		/// <summary>
		/// Clears the singleton
		/// </summary>
		public void Clear ()
		{
			_instance = null;
		}

		/// <summary>
		/// Reset manager
		/// </summary>
		public void Reset ()
		{
			if (_instance != null) {
				// The whole GameObject is destroyed immediately, and its OnDestroy then clears the
				// field.
				DestroyImmediate (_instance.gameObject);
			}
		}

		// PRIVATE

		/// <summary>
		/// Stores instance
		/// </summary>
		private static T _instance;
	}
}
