using UnityEngine;

namespace CodeStage.AdvancedFPSCounter.Utils
{
    [DisallowMultipleComponent]
    public class AFPSRenderRecorder : MonoBehaviour
    {
        private bool recording;
        private float renderTime;

        private void OnPreCull()
        {
            // The flag pairs each pre-cull with one post-render, so a repeated pre-cull keeps the
            // first start time.
            if (recording || AFPSCounter.Instance == null) return;
            
            recording = true;
            // warn: never use Realtime.time here, it'll return wrong result!
            renderTime = Time.realtimeSinceStartup;
        }

        private void OnPostRender()
        {
            if (!recording || AFPSCounter.Instance == null) return;
            
            recording = false;
            // warn: never use Realtime.time here, it'll return wrong result!
            renderTime = Time.realtimeSinceStartup - renderTime;
            // Converted from seconds to milliseconds before reporting.
            AFPSCounter.Instance.fpsCounter.AddRenderTime(renderTime * 1000f); // ms
        }
    }
}
