using UnityEngine;

namespace CodeStage.AdvancedFPSCounter
{
    /// <summary>
    /// Waits using unscaled time scale, 
    /// you may use it through coroutines as usual: <code>yield return new WaitForSecondsUnscaled (1f);</code>
    /// </summary>
    /// <remarks>CustomYieldInstruction available only since Unity 5.3</remarks>
    public class WaitForSecondsUnscaled : CustomYieldInstruction
    {
        private readonly float waitTime;
        private float runUntil;

        public WaitForSecondsUnscaled(float time)
        {
            waitTime = time;
            Reset();
        }

        /// <summary>
        /// Indicates if coroutine should keep waiting.
        /// </summary>
        /// <returns>False when waited enough, true otherwise.</returns>
        public override bool keepWaiting => Time.unscaledTime < runUntil;

        /// <summary>
        /// Resets waiting time to start waiting from scratch (required to reuse one instance of this class).
        /// </summary>
        public void Reset()
        {
            // Counts from the moment of this call in unscaled time, so timeScale changes don't
            // stretch it. For example, waitTime 1 at unscaledTime 10 waits until 11.
            runUntil = Time.unscaledTime + waitTime;
        }
    }
}
