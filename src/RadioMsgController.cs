using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plays radio messages one after another, each for its duration of game time.
/// </summary>
public class RadioMsgController : MonoBehaviour
{
	public Action<RadioMsg> DisplayMessageEvent;

	private readonly Queue<RadioMsg> _queue = new Queue<RadioMsg>();
	private float _remaining;

	public void EnqueueMsg(RadioMsg msg)
	{
		_queue.Enqueue(msg);
	}

	public void Clear()
	{
		_queue.Clear();
		_remaining = 0f;
	}

	private void Update()
	{
		_remaining -= GameTime.DeltaTime;
		if (_remaining <= 0f && _queue.Count > 0)
		{
			RadioMsg msg = _queue.Dequeue();
			_remaining = msg.Duration;
			if (DisplayMessageEvent != null)
			{
				DisplayMessageEvent(msg);
			}
		}
	}
}
