using UnityEngine;

namespace BRIBEVEL
{
	/// <summary>
	/// Global static manager
	/// </summary>
	public abstract class Manager<T> : Singleton<T> where T : MonoBehaviour
	{
		#region Unity LifeCycle
		protected virtual void Awake ()
		{
			// Awake runs during AddComponent or Instantiate, before the creator assigns Instance.
			// The instance being created therefore passes, and a second one throws.
			if (IsValid) {
				throw new UnityException ("Duplicated manager");
			}
			// Keeps the manager alive across scene loads. This applies to root GameObjects.
			DontDestroyOnLoad (gameObject);
		}

		#endregion
	}

	/// <summary>
	/// Global static manager with auto load feature
	/// </summary>
	public abstract class AutoLoadManager<T> : AutoLoadSingleton<T> where T : MonoBehaviour
	{
		#region Unity LifeCycle
		protected virtual void Awake ()
		{
			// Instantiate runs Awake before Instance is assigned, so the instance being loaded
			// passes this check.
			if (IsValid) {
				throw new UnityException ("Duplicated manager");
			}
			DontDestroyOnLoad (gameObject);
		}

		#endregion
	}
	/// <summary>
	/// Global static manager with auto create feature
	/// </summary>
	public abstract class AutoCreateManager<T> : AutoCreateSingleton<T> where T : MonoBehaviour
	{
		#region Unity LifeCycle
		protected virtual void Awake ()
		{
			// AddComponent runs Awake before Instance is assigned, so the instance being created
			// passes this check.
			if (IsValid) {
				throw new UnityException ("Duplicated manager");
			}
			DontDestroyOnLoad (gameObject);
		}

		#endregion
	}
}
