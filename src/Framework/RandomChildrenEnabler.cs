/*
 * Decides on Start which children stay active. One draw against _chance sets whether any child
 * shows, and another against _exclusiveChance sets whether just one does; that one is picked by
 * weight, using each child's RandomWeight or else a weight of 1. A pool reset turns every child
 * off.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace Framework {
	/// <summary>
	/// Enables a random child and disables all others
	/// </summary>
	[AddComponentMenu("Framework/Random Children Enabler")]
	public class RandomChildrenEnabler : MonoBehaviour, GameObjectPool.IPoolable {
		private static IRandom _currentRandom;

		public static IRandom Random {
			get {
				if(_currentRandom == null) {
					return RandomGenerator.Unity;
				}
				return _currentRandom;
			}
			set {
				_currentRandom = value;
			}
		}

		[SerializeField]
		[UnityEngine.Range(0f, 1f)]
		private float _exclusiveChance;

		[SerializeField]
		[UnityEngine.Range(0f, 1f)]
		private float _chance = 1f;

		private void Start() {
			// A zero chance is tested first so that a draw of exactly 0 still fails.
			var activeChildren = _chance != 0f && Random.Value <= _chance;
			var exclusiveChildren = _exclusiveChance != 0f && Random.Value <= _exclusiveChance;

			if(!exclusiveChildren) {
				SetChildrenActive(activeChildren);
				return;
			}

			if(!activeChildren) {
				SetChildrenActive(false);
				return;
			}

			var wc = new List<IRandomWeight>(GetChildrenRandomWeights());
			var totalWeight = 0f;
			foreach(var c in wc) {
				totalWeight += c.Weight;
			}
			// With no children, or all weights zero, every child is left off.
			if(totalWeight == 0f) {
				SetChildrenActive(false);
				return;
			}

			var selected = wc[0];
			// Subtracts each weight until r falls below one. With weights 1, 0.5, 0.5 and r = 1.2,
			// the first fails, r becomes 0.2, and the second is chosen. wc[0] stays selected if
			// rounding carries r past the last weight.
			var r = Random.Range(0f, totalWeight);
			foreach(var c in wc) {
				if(r < c.Weight) {
					selected = c;
					break;
				}
				r -= c.Weight;
			}

			foreach(Transform child in transform) {
				child.gameObject.SetActive(child == selected.Transform);
			}
		}

		private IEnumerable<IRandomWeight> GetChildrenRandomWeights() {
			foreach(Transform child in transform) {
				var weight = child.gameObject.GetComponent<RandomWeight>();
				if(weight != null) {
					yield return weight;
				} else {
					yield return new DefaultRandomWeight(child);
				}
			}
		}

		private void SetChildrenActive(bool active) {
			foreach(Transform child in transform) {
				child.gameObject.SetActive(active);
			}
		}

		//Pool callbacks.
		public GameObjectPool Pool {
			set { }
		}

		public void PoolReset(GameObject original) {
			SetChildrenActive(false);
		}
	}

	public struct DefaultRandomWeight : IRandomWeight {
		private Transform _transform;

		public DefaultRandomWeight(Transform transform) {
			_transform = transform;
		}

		public float Weight {
			get {
				return 1f;
			}
		}

		public Transform Transform {
			get {
				return _transform;
			}
		}
	}
}
