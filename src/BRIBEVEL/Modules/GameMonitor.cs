/*
 * Reports game performance and state through a shared GameMonitor instance, whose static members
 * GameInitialized and IsGameplay forward to that instance. The PerformanceReporter coroutine loops
 * on a fixed interval. Each pass reads FPS and memory figures from the AFPSCounter instance, sends
 * them as a "performanceReport" event through a Monitor, and then resets the counter's average and
 * min/max.
 */
namespace BRIBEVEL.Modules
{
    using System.Collections;
    using System.Collections.Generic;
    using MonitoringModule;

    using UnityEngine;

    using UnityEngine.Assertions;

    public class GameMonitor : AutoCreateManager<GameMonitor>
    {
        private static bool _gameInitialized = false;

        /// <summary>
        /// Seconds between performance reports, passed to WaitForSeconds.
        /// </summary>
        private static float _performanceReportInterval = 120;

        private Monitor logger;

        /// <summary>
        /// Sent as the "isGameplay" parameter of each performance report.
        /// </summary>
        private bool isGameplay = false;

        [RuntimeInitializeOnLoadMethod]
        private static void InitializeOnLoadMethod()
        {
            Initialize();
        }

        private static void Initialize()
        {
        }

        public GameMonitor()
        {
        }

        public static void GameInitialized()
        {
           GameMonitor.Instance.MarkGameAsInitialized();
        }

        /// <summary>
        /// Write-only; the value set here appears in every later report until it is set again.
        /// </summary>
        public static bool IsGameplay
        {
            set
            {
                GameMonitor.Instance.isGameplay = value;
            }
        }

        protected override void Awake()
        {
            base.Awake();

            InitializeGameMonitor();
        }

        private void InitializeGameMonitor()
        {
        }

        private void MarkGameAsInitialized()
        {
        }

        /// <summary>
        /// Endless coroutine that waits one interval, then builds and logs one report per pass.
        /// </summary>
        private IEnumerator PerformanceReporter()
        {
            // Reused across passes, so a maxFps or minFps key written earlier keeps its last value
            // when a later reading is negative.
            Dictionary<string, string> parameters = new Dictionary<string, string>();

            while (true)
            {
                yield return new WaitForSeconds(_performanceReportInterval);

                // Without a counter the loop waits one frame and continues, so the next attempt
                // comes a full interval later.
                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance == null)
                {
                    yield return null;
                    continue;
                }

                // Both counters are refreshed before their Last values are read below.
                CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.Refresh();
                CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.Refresh();

                parameters["fps"] = string.Format("{0}", CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastAverageValue);

                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastMaximumValue >= 0)
                {
                    parameters["maxFps"] = string.Format("{0}", CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastMaximumValue);
                }

                if (CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastMinimumValue >= 0)
                {
                    parameters["minFps"] = string.Format("{0}", CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.LastMinimumValue);
                }

                long memAlloc = CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastAllocatedValue + CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastMonoValue;
                long memTotal = CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.memoryCounter.LastTotalValue;
                // Allocated plus Mono memory as a percentage of total: for example, 300 and 1200
                // give 25. A memTotal of 0 gives Infinity or NaN rather than an exception, because
                // the division is float.
                float memPercentUsage = (100.0f * memAlloc) / memTotal;
                // N2 gives two decimals with group separators in the current culture, so a long
                // 1234 becomes "1,234.00".
                parameters["mem"] = string.Format("{0:N2}", memPercentUsage);
                parameters["memAlloc"] = string.Format("{0:N2}", memAlloc);
                parameters["memTotal"] = string.Format("{0:N2}", memTotal);
                parameters["isGameplay"] = isGameplay.ToString();

                // Monitor.LogEvent prefixes its own id, giving "<id>.performanceReport".
                logger.LogEvent("performanceReport", parameters);

                // Resetting after each report makes the next average and min/max cover only the
                // next interval.
                CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.ResetAverage();
                CodeStage.AdvancedFPSCounter.AFPSCounter.Instance.fpsCounter.ResetMinMax(false);
            }
        }

    }
}
