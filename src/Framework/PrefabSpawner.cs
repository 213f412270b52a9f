using UnityEngine;
using BRIBEVEL.Core;

namespace Framework {
	/// <summary>
	/// A MonoBehaviour that makes it easy to instantiate another GameObject
	/// on Start(), destroying that instance on OnDestroy() making the lifetime
	/// of this entity dependd on the instance.
	/// </summary>
	[ExecuteInEditMode]
	[AddComponentMenu("Framework/Prefab Spawner")]
	public class PrefabSpawner : MonoBehaviour, GameObjectPool.IPoolable {
		[SerializeField]
		private GameObject _prefab;
		protected GameObject _instance;
		private GameObjectPool _pool;

		/// <summary>
		/// Spawns the instance of _prefab.
		/// When overriding make sure to call it setting
		/// _instance to the created instance.
		/// </summary>
		protected virtual void SpawnInstance() {
			// Uses the pool when this spawner was created by one, otherwise the default manager.
			var go = ObjectManager.Instantiate(_prefab,
				transform.position, transform.rotation) as GameObject;
			go.name = _prefab.name;
			go.transform.parent = gameObject.transform;
			// Assigning the parent keeps world scale, so the prefab's local scale is restored and
			// the spawner's scale applies on top of it.
			go.transform.localScale = _prefab.transform.localScale;
			_instance = go;
		}

		/// <summary>
		/// Destroies the instance spawned.
		/// </summary>
		private void DestroyInstance() {
			if(_instance) {
				// With a pool, this only queues the destroy for the next Process. Clearing
				// _instance now lets a new instance spawn.
				ObjectManager.Destroy(_instance, 0);
			}
			_instance = null;
		}

		/// <summary>
		/// Gets the object manager.
		/// </summary>
		/// <value>
		/// The object manager.
		/// </value>
		protected IUnityObjectManager ObjectManager {
			get {
				if(_pool != null) {
					return _pool;
				} else {
					return UnityObjectManager.Default;
				}
			}
		}

		/// <summary>
		/// Gets or sets the GameObjectPool.
		/// </summary>
		/// <value>
		/// The pool.
		/// </value>
		public GameObjectPool Pool {
			set {
				_pool = value;
				if(_prefab != null) {
					// Each pooled spawner prepares one idle instance of its prefab.
					_pool.PreparePool(_prefab, 1);
				}
			}
		}

		// Spawn it
		private void Start() {
			// The pool can send Start again on reuse. PoolReset cleared _instance, so a fresh
			// instance spawns then.
			if(!_instance) {
				SpawnInstance();
			}
		}

		/// <summary>
		/// Pools the reset.
		/// </summary>
		/// <param name='original'>
		/// Original.
		/// </param>
		public void PoolReset(GameObject original) {
			DestroyInstance();
		}

		// Destroy the instance
		private void OnDestroy() {
			DestroyInstance();
		}
	}
}
