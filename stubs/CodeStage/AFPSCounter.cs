// Stand-in for the FPS counter plugin's AFPSCounter: a component that counts frames over unscaled time and reads the
// process's memory; only the members the game calls.
using System;
using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
	public class AFPSCounter : MonoBehaviour
	{
		public static AFPSCounter Instance { get; private set; }

		public readonly FPSCounterData fpsCounter = new FPSCounterData();
		public readonly MemoryCounterData memoryCounter = new MemoryCounterData();

		private void Awake() { Instance = this; }
		private void OnDestroy() { if (Instance == this) Instance = null; }
		private void Update() { fpsCounter.m_Frames++; fpsCounter.m_Seconds += Time.unscaledDeltaTime; }
	}

	public class FPSCounterData
	{
		internal int m_Frames;
		internal float m_Seconds;
		private float m_Sum;
		private int m_Samples;

		public float LastAverageValue { get; private set; }
		public int LastMaximumValue { get; private set; } = -1;
		public int LastMinimumValue { get; private set; } = -1;

		// Takes the frame rate since the last refresh into the average and the extremes.
		public void Refresh()
		{
			if (m_Seconds <= 0f) return;
			int fps = Mathf.RoundToInt(m_Frames / m_Seconds);
			m_Frames = 0;
			m_Seconds = 0f;
			m_Sum += fps;
			LastAverageValue = m_Sum / ++m_Samples;
			if (LastMaximumValue < 0 || fps > LastMaximumValue) LastMaximumValue = fps;
			if (LastMinimumValue < 0 || fps < LastMinimumValue) LastMinimumValue = fps;
		}

		// The render time of a frame (ms), from the render recorder; the last one is kept.
		public void AddRenderTime(float milliseconds) { LastRenderTime = milliseconds; }
		public float LastRenderTime { get; private set; }

		public void ResetAverage() { m_Sum = 0f; m_Samples = 0; }
		public void ResetMinMax(bool withoutUpdate = false) { LastMaximumValue = -1; LastMinimumValue = -1; }
	}

	public class MemoryCounterData
	{
		public long LastTotalValue { get; private set; }
		public long LastAllocatedValue { get; private set; }
		public long LastMonoValue { get; private set; }

		// The managed heap in use stands for the script memory; there are no engine allocations besides it.
		public void Refresh()
		{
			LastMonoValue = GC.GetTotalMemory(false);
			LastAllocatedValue = 0;
			LastTotalValue = Environment.WorkingSet;
		}
	}
}
