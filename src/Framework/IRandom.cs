namespace Framework {
	/// <summary>
	/// A source of random numbers.
	/// </summary>
	public interface IRandom {
		/// <summary>
		/// A value between 0 and 1, both included.
		/// </summary>
		float Value { get; }
		float Range(float min, float max);
	}
}
