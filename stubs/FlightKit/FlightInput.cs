// Stand-in for the flight kit's input controller, the one class behind Engine.EngineStartController/ThrottleController, ControlSurface.Controller, SteerableNosewheel.Controller, WheelBrake.Controller and LandingGear.LandingGearController: a button and a -1..1 axis set by hand.
using UnityEngine;

public class FlightInput
{
	private bool m_Pressed, m_PressedSince;
	private float m_Value;

	public void SetManualInputButtonPressed(bool pressed)
	{
		if (pressed && !m_Pressed) m_PressedSince = true;
		m_Pressed = pressed;
	}
	public void SetManualInputMinusOneToOne(float value) { m_Value = float.IsNaN(value) ? 0f : Mathf.Clamp(value, -1f, 1f); }
	public bool GetButton() { return m_Pressed; }

	internal float Value { get { return m_Value; } }
	// True once for each press (false to true) since the last call, even when the button was released again in between.
	internal bool ConsumePress()
	{
		bool pressed = m_PressedSince;
		m_PressedSince = false;
		return pressed;
	}
}
