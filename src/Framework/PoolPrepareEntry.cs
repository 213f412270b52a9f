using UnityEngine;

namespace Framework {
	/// <summary>
	/// How many instances of a prefab a pool prepares.
	/// </summary>
	[System.Serializable]
	public class PoolPrepareEntry {
		public GameObject Prefab;
		public int Count = 1;
	}
}
