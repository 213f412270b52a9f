// Stand-in for the flight kit's AircraftCamera: the base of the cameras an Aircraft switches between (ChangeCamera enables one, DisableAllCameras none).
using UnityEngine;

public abstract class AircraftCamera : MonoBehaviour
{
	public abstract void Reset();
	public abstract void Shake(float intensity, float force, float density, bool loop = false);
	public abstract void StopShake();
}
