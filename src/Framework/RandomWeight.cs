/*
 * Gives a child its weight, from 0 to 1, in RandomChildrenEnabler's pick; children without one
 * weigh 1.
 */
using UnityEngine;

namespace Framework {
	[AddComponentMenu("Framework/Random Weight")]
	public class RandomWeight : MonoBehaviour, IRandomWeight {
		[SerializeField]
		[UnityEngine.Range(0f, 1f)]
		private float _weight = 1f;

		public float Weight {
			get {
				return _weight;
			}
		}

		public Transform Transform {
			get {
				return transform;
			}
		}
	}
}
