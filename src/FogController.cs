/*
 * Applies one of three inspector-set fog presets (density, start and end distance) to the global
 * RenderSettings.
 */
using UnityEngine;

public class FogController : MonoBehaviour {

    public enum FogLevel
    {
        Normal = 0,
        Moderate = 1,
        Intense = 2
    }

    [SerializeField] float _normalFogDensity;
    [SerializeField] float _normalFogStartDistance;
    [SerializeField] float _normalFgEndDistance;

    [SerializeField] float _moderateFogDensity;
    [SerializeField] float _moderateFogStartDistance;
    [SerializeField] float _moderateFgEndDistance;

    [SerializeField] float _intenseFogDensity;
    [SerializeField] float _intenseFogStartDistance;
    [SerializeField] float _intenseFgEndDistance;

    public void SetFogSettings(FogLevel fogLevel)
    {
        if (fogLevel == FogLevel.Normal)
        {
            RenderSettings.fogDensity = _normalFogDensity;
            RenderSettings.fogStartDistance = _normalFogStartDistance;
            RenderSettings.fogEndDistance = _normalFgEndDistance;
        }
        else if (fogLevel == FogLevel.Moderate)
        {
            RenderSettings.fogDensity = _moderateFogDensity;
            RenderSettings.fogStartDistance = _moderateFogStartDistance;
            RenderSettings.fogEndDistance = _moderateFgEndDistance;
        }
        else
        {
            RenderSettings.fogDensity = _intenseFogDensity;
            RenderSettings.fogStartDistance = _intenseFogStartDistance;
            RenderSettings.fogEndDistance = _intenseFgEndDistance;
        }
    }
}
