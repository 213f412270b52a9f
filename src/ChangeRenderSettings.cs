/*
 * Pushes this component's fog settings into the global RenderSettings at Start, in edit mode as
 * well, and from the context menu.
 */
using UnityEngine;

[ExecuteInEditMode]
public class ChangeRenderSettings : MonoBehaviour 
{
    [SerializeField]
    private bool _fogEnabled = true;

    [SerializeField]
    private Color _fogColor = Color.white;

    [SerializeField]  
    private FogMode _fogMode = FogMode.Linear;

    [SerializeField]
    private float _fogStartDistance = 1000;

    [SerializeField]
    private float _fogEndDistance = 10000f;		
	
    private void Start() 
    {
        Apply();
    }

    [ContextMenu("Apply")]
    private void Apply()
    {
        // In play mode fog is on only when both the quality setting and this flag allow it; in the
        // editor the flag alone decides.
        if(Application.isPlaying)
        {
            RenderSettings.fog = App.Quality.LevelFog && _fogEnabled;
        }
        else
        {
            RenderSettings.fog = _fogEnabled;
        }
        RenderSettings.fogColor = _fogColor;
        RenderSettings.fogMode = _fogMode;
        RenderSettings.fogStartDistance = _fogStartDistance;
        RenderSettings.fogEndDistance = _fogEndDistance;
    }
}
