using UnityEngine;
using System.Collections.Generic;

namespace Framework {
	/// <summary>
	/// Scene Game Object Pool as a singleton.
	/// Useful to use to pools, one global and one for the scene.
	/// </summary>
	[AddComponentMenu("Framework/Scene Game Object Pool")]
	public class SceneGameObjectPool : BRIBEVEL.Singleton<SceneGameObjectPool> {
		/// <summary>
		/// Gets the pool.
		/// </summary>
		/// <value>
		/// The pool.
		/// </value>
		public static GameObjectPool Pool {
			get {
				// This is null until the singleton's Awake has run.
				return Instance.GetPool();
			}
		}

		[SerializeField]
		private List<PoolPrepareEntry> _initialPool;
		private GameObjectPool _pool;

		/// <summary>
		/// Gets the pool.
		/// </summary>
		/// <returns>
		/// The pool.
		/// </returns>
		private GameObjectPool GetPool() {
			return _pool;
		}

		// Create the pool and prepare it
		private void Awake() {
			// This GameObject becomes the default parent for pooled and instantiated objects.
			_pool = new GameObjectPool(gameObject);
			_pool.PreparePool(_initialPool);
		}

		[ContextMenu("Debug Dump Log")]
		private void DebugDumpLog() {
			_pool.DebugDumpLog();
		}

		// Process it
		private void LateUpdate() {
			// Runs after all Update calls, so destroys and restarts requested this frame are
			// handled in the same frame.
			_pool.Process();
		}

		// Clear everything
		protected override void OnDestroy() {
			base.OnDestroy();
			// Destroys idle and queued objects. Live instances are left alone.
			_pool.Dispose();
		}
	}
}
