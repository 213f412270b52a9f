using UnityEngine;

/// <summary>
/// A mark on the speed dial: the cruise band of the airplane, or the danger band below it, turned to where its start falls.
/// </summary>
public class SpeedHelper : MonoBehaviour
{
	public float From { get; private set; }
	public float To { get; private set; }

	public void SetValues(AirplaneData airplane, bool isCruise, float maxValue, float minValue, float minAngleDegrees, float maxAngleDegrees)
	{
		From = isCruise ? airplane.CruiseSpeedStart : minValue;
		To = isCruise ? airplane.CruiseSpeedEnd : airplane.CruiseSpeedStart;
		float t = Mathf.Clamp01((From - minValue) / (maxValue - minValue));
		transform.localRotation = Quaternion.Euler(0f, 0f, minAngleDegrees + (maxAngleDegrees - minAngleDegrees) * t);
	}
}
