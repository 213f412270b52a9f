using UnityEngine;

namespace Framework {
	/// <summary>
	/// A child that can be picked at random, with its weight.
	/// </summary>
	public interface IRandomWeight {
		float Weight { get; }
		Transform Transform { get; }
	}
}
