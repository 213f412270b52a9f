using UnityEngine;
using BRIBEVEL.Core;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Framework {
	/// <summary>
	/// A Pool specialized to create GameObjects
	/// </summary>
	public class GameObjectPool : IUnityObjectManager, System.IDisposable {
		/// <summary>
		/// Interface used by Poolable objects
		/// </summary>
		public interface IPoolable {
			GameObjectPool Pool { set; }
			void PoolReset(GameObject original);
		}

		/// <summary>
		/// Idle pooled objects are hidden from the hierarchy; SetActive clears this flag on reuse
		/// and sets it again on return.
		/// </summary>
		private const HideFlags _pooledHideFlags = HideFlags.HideInHierarchy;
		/// <summary>
		/// Maps each original to its idle instances. A key is removed once its stack empties, so a
		/// present key always has at least one instance.
		/// </summary>
		private Dictionary<GameObject, Stack<GameObject>> _pool;
		/// <summary>
		/// Maps each live instance to its original. Only objects listed here can be returned
		/// through DestroyImmediate; anything else throws.
		/// </summary>
		private Dictionary<GameObject, GameObject> _instances;
		private Dictionary<GameObject, float> _objectsToDestroy;
		private Dictionary<GameObject, float> _tempObjectsToTimeout;
		private Queue<GameObject> _objectsToRestart;
		/// <summary>
		/// Objects made by Unity's Instantiate that have not yet been returned. Unity calls Start
		/// on these itself, so SetActive does not queue a Start message for them.
		/// </summary>
		private HashSet<GameObject> _newObjects;
		private List<GameObject> _tempObjectsToRemove;
		private bool _isDisposed = false;
		private GameObject _defaultParent;

		private bool _useCollidersQueues;
		private Queue<ColliderQueueEntry> _activationQueue;
		private Queue<ColliderQueueEntry> _deactivationQueue;

		/// <summary>
		/// Initializes a new instance of the <see cref="Framework.GameObjectPool"/> class.
		/// </summary>
		/// <param name='defaultParent'>
		/// Default parent to host all internal GameObjects.
		/// </param>
		/// <param name='useCollidersQueues'>
		/// If set to true it will disable colliders initially and spread the processing of re-enabling or disabling them at Process() time
		/// </param>
		public GameObjectPool(GameObject defaultParent = null, bool useCollidersQueues = false) {
			_defaultParent = defaultParent;

			// Initialize everything
			_pool = new Dictionary<GameObject, Stack<GameObject>>();
			_instances = new Dictionary<GameObject, GameObject>();
			_objectsToDestroy = new Dictionary<GameObject, float>();
			_tempObjectsToTimeout = new Dictionary<GameObject, float>();
			_objectsToRestart = new Queue<GameObject>();
			_newObjects = new HashSet<GameObject>();

			// Initialize the collider handling queues if necessary
			_useCollidersQueues = useCollidersQueues;
			if(_useCollidersQueues) {
				_activationQueue = new Queue<ColliderQueueEntry>();
				_deactivationQueue = new Queue<ColliderQueueEntry>();
			}

			_tempObjectsToRemove = new List<GameObject>();
		}

		/// <summary>
		/// Dumps data on the current state to Debug.Log() for debugging purposes
		/// </summary>
		public void DebugDumpLog() {
			Debug.Log("GameObjectPool Dump Start");
			Debug.Log("Pools");
			var total = 0;
			foreach (var pair in _pool) {
				Debug.Log("  Pool " + pair.Key.name, pair.Key);
				foreach (var instance in pair.Value) {
					Debug.Log("    " + instance.name, instance);
				}
				Debug.Log("   Sub Total: " + pair.Value.Count);
				total += pair.Value.Count;
			}
			Debug.Log(" Total: " + total);

			Debug.Log("Instanced Objects");
			foreach (var instance in _instances.Keys) {
				Debug.Log("  " + instance.name, instance);
			}
			Debug.Log(" Total: " + _instances.Values.Count);

			Debug.Log("GameObjectPool Dump End");
		}

		/// <summary>
		/// Prepares the pool initialized with a set of entries.
		/// It's simply calling PreparePool(prefab, count) on each entry.
		/// </summary>
		/// <param name='entries'>
		/// Entries.
		/// </param>
		public void PreparePool(List<PoolPrepareEntry> entries) {
			foreach (var entry in entries) {
				PreparePool(entry.Prefab, entry.Count);
			}
		}

		/// <summary>
		/// Prepares the pool adding a certain amount of instances for a target GameObject.
		/// </summary>
		/// <param name='original'>
		/// Original.
		/// </param>
		/// <param name='amount'>
		/// Amount.
		/// </param>
		public void PreparePool(GameObject original, int amount=1) {
			if(_isDisposed) {
				throw new System.ObjectDisposedException(GetType().FullName);
			}

			// An amount of zero or less adds nothing.
			for(var i = 0; i < amount; i++) {
				var go = UnityInstantiate(original);
				if(_useCollidersQueues) {
					// Colliders start off and are switched back on a few at a time through the
					// activation queue when the instance is handed out.
					DisableAllColliders(go);
				}
				SetActive(go, false, original);
				AddToPool(original, go);
			}
		}

		/// <summary>
		/// Reset the state of objects (call Start()) and destroy pending objects.
		/// Should be called in a LateUpdate().
		/// </summary>
		public void Process() {
			if(_isDisposed) {
				throw new System.ObjectDisposedException(GetType().FullName);
			}

			// Queued destroys are handled first, then pending Start messages, then the collider
			// queues.
			ProcessObjectsToDestroy();
			ProcessObjectsToStart();
			if(_useCollidersQueues) {
				ProcessCollidersQueues();
			}
		}

		/// <summary>
		/// Clears the pool, allowing GameObjects in use to remain alive.
		/// </summary>
		public void Clear() {
			if(_isDisposed) {
				throw new System.ObjectDisposedException(GetType().FullName);
			}

			// Only idle instances are destroyed. Live instances stay in _instances and can still
			// be returned later, which creates a new pool entry.
			foreach(var pair in _pool) {
				foreach(var instance in pair.Value) {
					if(instance) {
						GameObject.DestroyImmediate(instance);
					}
				}
			}
			_pool.Clear();
		}

		/// <summary>
		/// Dispose.
		/// </summary>
		public void Dispose() {
			// Pending Start messages are delivered first. Objects still queued for destruction are
			// then destroyed outright instead of being pooled.
			ProcessObjectsToStart();
			Clear();
			ClearObjectsToDestroy();
			if(_useCollidersQueues) {
				ClearColliderQueues();
			}

			_instances.Clear();
			_newObjects.Clear();

			_isDisposed = true;
		}

		/// <summary>
		/// Determines whether the pool contains an original GameObject.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the parool contains the specified original object; otherwise, <c>false</c>.
		/// </returns>
		/// <param name='original'>
		/// Original.
		/// </param>
		public bool Contains(GameObject original) {
			// A component is accepted and its GameObject is used as the key. This is false while
			// every idle instance of that original is handed out.
			GameObject originalGo = GetGameObject(original);
			return _pool.ContainsKey(originalGo);
		}

		/// <summary>
		/// Instantiate the specified original object as the Unity Object.Instantiate() does.
		/// If no prepared instance is available it will be handled by Object.Instantiate().
		/// </summary>
		/// <param name='original'>
		/// Original.
		/// </param>
		public Object Instantiate(Object original) {
			if(_isDisposed) {
				throw new System.ObjectDisposedException(GetType().FullName);
			}

			var originalGo = GetGameObject(original);
			var go = GetFromPool(originalGo);
			if(go != null) {
				// Without a position, a reused instance takes the original's transform, as Unity's
				// Instantiate(original) does.
				go.transform.position = originalGo.transform.position;
				go.transform.rotation = originalGo.transform.rotation;
				SetActive(go, true, originalGo);
				// When a component was passed in, the component of the same type on the instance
				// is returned, not the GameObject.
				return RegisterInstance(go, originalGo, original.GetType());
			}
			else {
				return RegisterInstance(UnityInstantiate(originalGo), originalGo, original.GetType());
			}
		}

		/// <summary>
		/// Instantiate the specified original object as the Unity Object.Instantiate() does.
		/// If no prepared instance is available it will be handled by Object.Instantiate().
		/// </summary>
		/// <param name='original'>
		/// Original.
		/// </param>
		public Object Instantiate(Object original, Vector3 position, Quaternion rotation) {
			if(_isDisposed) {
				throw new System.ObjectDisposedException(GetType().FullName);
			}

			var originalGo = GetGameObject(original);
			var go = GetFromPool(originalGo);
			if(go != null) {
				go.transform.position = position;
				go.transform.rotation = rotation;
				SetActive(go, true, originalGo);
				return RegisterInstance(go, originalGo, original.GetType());
			}
			else {
				return RegisterInstance(UnityInstantiate(originalGo, position, rotation), originalGo, original.GetType());
			}
		}

		/// <summary>
		/// Destroy the specified Object.
		/// Mostly this is queued for the next call to Process().
		/// </summary>
		/// <param name='obj'>
		/// Object to destroy.
		/// </param>
		/// <param name='t'>
		/// Time in the future to perform the destroy.
		/// </param>
		public void Destroy(Object obj, float t = 0f) {
			// Null or already destroyed objects are ignored.
			if(obj == null) {
				return;
			}

			var go = obj as GameObject;
			if(go == null) {
				throw new UnityException("Pool only supports destroying GameObjects");
			}

			// After Dispose, destruction falls back to Unity directly.
			if(_isDisposed) {
				Object.Destroy(go, t);
				return;
			}

			// The delay is in seconds and is counted down in Process. Queuing the same object
			// again replaces its remaining delay. With t = 0 it is handled on the next Process.
			_objectsToDestroy[go] = t;
		}

		/// <summary>
		/// Destroy immediatelly the specified Object.
		/// </summary>
		/// <param name='obj'>
		/// Object to destroy.
		/// </param>
		/// <param name='allowDestroyingAssets'>
		/// Determines whether destroying assets is allowed.
		/// </param>
		public void DestroyImmediate(Object obj, bool allowDestroyingAssets = false) {
			if(!obj) {
				return;
			}

			var go = obj as GameObject;
			if(go == null) {
				throw new UnityException("Pool only supports destroying GameObjects");
			}

			if(_isDisposed) {
				Object.DestroyImmediate(obj, allowDestroyingAssets);
				return;
			}

			GameObject originalGo;
			// The object is not destroyed. It is deactivated, reset, reparented and pushed back
			// for reuse. A second return of the same object throws, because it has already left
			// _instances.
			if(_instances.TryGetValue(go, out originalGo)) {
				_instances.Remove(go);
				_newObjects.Remove(go);

				SetActive(go, false, originalGo);
				if(_defaultParent != null) {
					go.transform.parent = _defaultParent.transform;
				}
				else {
					go.transform.parent = null;
				}

				AddToPool(originalGo, go);
			}
			else {
				throw new UnityException(obj + " wasn't created with the pool");
			}
		}

		private GameObject GetFromPool(GameObject originalGo) {
	        Stack<GameObject> pool;
	        if(_pool.TryGetValue(originalGo, out pool)) {
	            // The stack hands out the most recently returned instance first.
	            var go = pool.Pop();
	            if(pool.Count == 0) {
					_pool.Remove(originalGo);
	            }
				return go;
	        }
	        return null;
		}

		private Object RegisterInstance(GameObject go, GameObject originalGo, System.Type originalType) {
	        _instances[go] = originalGo;
	   		if(typeof(Component).IsAssignableFrom(originalType)) {
	        	return go.GetComponent(originalType);
	        }
			return go;
		}

		private GameObject UnityInstantiate(GameObject original) {
			var go = GameObject.Instantiate(original);
			if(_defaultParent != null) {
				go.transform.parent = _defaultParent.transform;
			}
			// Marked as new so that its first activation does not also get a manual Start message.
			_newObjects.Add(go);
			// Poolables receive the pool before the object is handed out.
			PoolableSetPool(go, original);
			return go;
		}

		private GameObject UnityInstantiate(GameObject original, Vector3 position, Quaternion rotation) {
			var go = GameObject.Instantiate(original, position, rotation);
			if(_defaultParent != null) {
				go.transform.parent = _defaultParent.transform;
			}
			_newObjects.Add(go);
			PoolableSetPool(go, original);
			return go;
		}

		private void DisableAllColliders(GameObject go) {
			var colliders = go.GetComponentsInChildren<Collider>(true);
			foreach(var collider in colliders) {
				collider.enabled = false;
			}
		}

		private void EnqueueColliders(GameObject go, Queue<ColliderQueueEntry> queue) {
			var colliders = go.GetComponentsInChildren<Collider>(true);
			// An object without colliders still joins the deactivation queue, whose end returns it
			// to the pool.
			if(colliders.Length == 0 && queue != _deactivationQueue) {
				return;
			}

			var entry = new ColliderQueueEntry(go, colliders.AsEnumerable().GetEnumerator());
			queue.Enqueue(entry);
		}

		private void ProcessCollidersQueues() {
			// Once all of an object's colliders are off, the object is returned to the pool.
			// Deactivation runs before activation.
			ProcessColliderQueue(_deactivationQueue, false, (g) => DestroyImmediate(g));
			ProcessColliderQueue(_activationQueue, true);
		}

		private void ProcessColliderQueue(Queue<ColliderQueueEntry> queue, bool enable, System.Action<GameObject> empty=null) {
			if(queue.Count == 0) {
				return;
			}

			var count = 0;
			var entry = queue.Peek();
			// At most two colliders change per call, across entries. For example, five colliders
			// take three Process calls. Exhausted entries do not count toward the two.
			while(count < 2) {
				if(!entry.Colliders.MoveNext()) {
					// An entry is dequeued only after its enumerator is exhausted, so the callback
					// runs after all of that object's colliders are off. It leaves the queue first,
					// so a callback that throws does not keep it at the head.
					queue.Dequeue();
					if(empty != null) {
						empty(entry.Go);
					}

					if(queue.Count == 0) {
						break;
					}
					entry = queue.Peek();
					continue;
				}
				
				entry.Colliders.Current.enabled = enable;
				count++;
			}
		}

		private void ClearColliderQueues() {
			// During Dispose, pending deactivations are destroyed outright and pending activations
			// finish at once.
			while(_deactivationQueue.Count > 0) {
				var entry = _deactivationQueue.Dequeue();
				if(entry.Go) { // In case unity is destroying itself while this is running.
					GameObject.DestroyImmediate(entry.Go);
				}
			}
			while(_activationQueue.Count > 0) {
				var entry = _activationQueue.Dequeue();
				while(entry.Colliders.MoveNext()) {
					// In case unity is destroying itself while this is running
					if(entry.Colliders.Current) {
						entry.Colliders.Current.enabled = true;
					}
				}
			}

			_activationQueue.Clear();
			_deactivationQueue.Clear();
		}

		private void PoolableSetPool(GameObject go, GameObject original) {
			RecursePoolables(go, original, (g, pl, o) => {
				foreach(IPoolable poolable in pl) {
					poolable.Pool = this;
				}
			});
		}

		private void ProcessObjectsToDestroy() {
			if(_objectsToDestroy.Count == 0) {
				return;
			}

			// Select the objects to destroy removing them
			// from the current list
			foreach(var pair in _objectsToDestroy) {
				// Each Process subtracts one frame's time. For example, t = 0.5 at 60 fps takes
				// about 30 calls.
				var t = pair.Value - Time.deltaTime;
				if(t <= 0f) {
					_tempObjectsToRemove.Add(pair.Key);
				} else {
					_tempObjectsToTimeout[pair.Key] = t;
				}
			}

			// Copy the True Timeouts back to the original dictionary
			// As we can't modify _objectsToDestroy during the
			// enumeration above
			foreach(var pair in _tempObjectsToTimeout) {
				_objectsToDestroy[pair.Key] = pair.Value;
			}
			_tempObjectsToTimeout.Clear();

			// Destroy the objects to destroy. Each leaves _objectsToDestroy first and the list is
			// cleared even when one throws, so the rest are handled on the next call.
			try {
				foreach(var go in _tempObjectsToRemove) {
					_objectsToDestroy.Remove(go);
					if(_useCollidersQueues) {
						// The object stays active until its colliders are off. It is removed from
						// _objectsToDestroy now so it is not queued twice.
						EnqueueColliders(go, _deactivationQueue);
					} else {
						// This is the pool's own DestroyImmediate, which throws if the object was not
						// instanced by this pool.
						DestroyImmediate(go);
					}
				}
			} finally {
				_tempObjectsToRemove.Clear();
			}
		}

		private void ClearObjectsToDestroy() {
			// Destroy all objects queues for destruction
			// and also the instances themselves since
			// we are cleaning for disposing
			do {
				foreach(var go in _objectsToDestroy.Keys) {
					_tempObjectsToRemove.Add(go);
					_instances.Remove(go);
				}

				foreach(var go in _tempObjectsToRemove) {
					if(go) {
						GameObject.DestroyImmediate(go);
					}
					_objectsToDestroy.Remove(go);
				}
				_tempObjectsToRemove.Clear();
			} while(_objectsToDestroy.Keys.Count > 0);

			_objectsToDestroy.Clear();
		}

		private void ProcessObjectsToStart() {
			// Call start on all new instances created from Instantiate()
			while(_objectsToRestart.Count > 0) {
				var go = _objectsToRestart.Dequeue();
				// SendMessage reaches every component on this object, not only the poolables, and
				// not its children.
				go.SendMessage("Start", SendMessageOptions.DontRequireReceiver);
			}
		}

		private void AddToPool(GameObject original, GameObject go) {
			Stack<GameObject> pool;
	        if(_pool.TryGetValue(original, out pool)) {
	            pool.Push(go);
	        } else {
				pool = new Stack<GameObject>();
				pool.Push(go);
	            _pool[original] = pool;
	        }
		}

		private GameObject GetGameObject(Object obj) {
			var go = obj as GameObject;
			if(go != null) {
				return go;
			}

			var component = obj as Component;
			if(component != null) {
				return component.gameObject;
			}

			return null;
		}

		private void SetActive(GameObject go, bool active, GameObject original) {
			if(active) {
				go.hideFlags &= ~_pooledHideFlags;
				go.SetActive(true);
				// A reused object has already run Start once, so Start is queued for the next
				// Process for each object carrying a poolable.
				if(!_newObjects.Contains(go)) {
					RecursePoolables(go, original, (g, pl, o) => _objectsToRestart.Enqueue(g));
				}
				if(_useCollidersQueues) {
					EnqueueColliders(go, _activationQueue);
				}
			} else {
				go.SetActive(false);
				// PoolReset receives the matching node of the original, so state can be restored
				// from it.
				RecursePoolables(go, original, (g, pl, o) => {
					foreach(IPoolable child in pl) {
						child.PoolReset(o);
					}
					// Only a collider on the poolable object itself is switched off here.
					if(_useCollidersQueues && g.GetComponent<Collider>()) {
						g.GetComponent<Collider>().enabled = false;
					}
				});
				go.hideFlags |= _pooledHideFlags;
			}
		}

		private void RecursePoolables(GameObject go, GameObject original, System.Action<GameObject, Component[], GameObject> action) {
			var poolables = go.GetComponents(typeof(IPoolable));
			if(poolables.Length > 0) {
				action(go, poolables, original);
			}

            // Children are paired with the original's children by index. Instance children beyond
            // the original's count are skipped.
            for(var i = 0; i < go.transform.childCount; i++) {
                if(i < original.transform.childCount) {
                    RecursePoolables(go.transform.GetChild(i).gameObject, original.transform.GetChild(i).gameObject, action);
                } else {
                    break;
                }
            }
		}

		/// <summary>
		/// The enumerator persists between Process calls, so work resumes where the last call
		/// stopped.
		/// </summary>
		private struct ColliderQueueEntry {
			public GameObject Go;
			public IEnumerator<Collider> Colliders;

			public ColliderQueueEntry(GameObject go, IEnumerator<Collider> colliders) {
				Go = go;
				Colliders = colliders;
			}
		}
	}
}
