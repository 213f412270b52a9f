/*
 * Exposes the engine's global UnityEngine.Random through IRandom, so code taking an IRandom can
 * use it or another source.
 */
namespace Framework {
	public static class RandomGenerator {
		/// <summary>
		/// The engine's shared random generator.
		/// </summary>
		public static readonly IRandom Unity = new UnityRandom();

		private class UnityRandom : IRandom {
			public float Value {
				get {
					return UnityEngine.Random.value;
				}
			}

			public float Range(float min, float max) {
				return UnityEngine.Random.Range(min, max);
			}
		}
	}
}
