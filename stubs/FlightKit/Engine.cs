// Stand-in for the flight kit's Engine: once started it pushes the airplane's Rigidbody along the airplane's forward with maxThrust times the throttle (backwards while reversed).
using System;
using UnityEngine;

public class Engine : MonoBehaviour
{
	// Newtons at full throttle.
	public float maxThrust = 4000f;
	// Share of the thrust that pushes backwards while reversed.
	public float reverseThrust = 0.5f;
	// Seconds from idle to full power (and back).
	public float spoolTime = 1f;

	[field: NonSerialized] public FlightInput EngineStartController { get; } = new FlightInput();
	// Throttle 0..1 (below 0 counts as 0).
	[field: NonSerialized] public FlightInput ThrottleController { get; } = new FlightInput();

	[NonSerialized] private Rigidbody m_Body;
	[NonSerialized] private bool m_Running, m_Reverse;
	[NonSerialized] private float m_Power;

	public void Reverse(bool reverse) { m_Reverse = reverse; }
	// Shuts the engine down, at once or spooling down; it runs again on the next start button press.
	public void Stop(bool immediate)
	{
		m_Running = false;
		EngineStartController.ConsumePress();
		if (immediate) m_Power = 0f;
	}

	internal bool Running { get { return m_Running; } }
	internal float Power { get { return m_Power; } }

	private void FixedUpdate()
	{
		if (EngineStartController.ConsumePress() | EngineStartController.GetButton()) m_Running = true;
		float target = m_Running ? Mathf.Clamp01(ThrottleController.Value) : 0f;
		m_Power = spoolTime > 0f ? Mathf.MoveTowards(m_Power, target, Time.deltaTime / spoolTime) : target;
		if (m_Body == null) m_Body = FlightKit.Find<Rigidbody>(this);
		if (m_Body == null || m_Body.isKinematic || m_Power <= 0f) return;
		m_Body.AddForce(m_Body.transform.forward * (maxThrust * m_Power * (m_Reverse ? -reverseThrust : 1f)));
	}
}
