/*
 * Scrolls the renderer's main texture offset steadily with time while the renderer is enabled.
 */
using UnityEngine;

public class ScrollUV : MonoBehaviour {

	[SerializeField] float scrollSpeedX = 0.5f;
    [SerializeField] float scrollSpeedY = 0.5f;

    Vector2 _uvOffset = Vector2.zero;

    Renderer _renderer;

    void OnEnable()
    {
        _renderer = GetComponent<Renderer>();
    }

	void LateUpdate()
	{
        if (_renderer.enabled) // Renderer is enabled!! start scrolling
        {
            // The offset comes from total time rather than a running sum, so scrolling resumes
            // where it would have been had it never paused.
            _uvOffset.Set(Time.time * scrollSpeedX, Time.time * scrollSpeedY);
            _renderer.material.mainTextureOffset = _uvOffset;
        }
	}
}
