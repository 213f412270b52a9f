using System;
using System.Collections.Generic;
using BRIBEVEL;
using UnityEngine;

/// <summary>
/// Runs actions handed over from any thread on the main thread, at the next Update.
/// </summary>
public class MainThreadDispatcher : AutoCreateManager<MainThreadDispatcher>
{
	private static readonly Queue<Action> _actions = new Queue<Action>();

	[RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
	private static void Initialize()
	{
		Create();
	}

	public static void Dispatch(Action action)
	{
		lock (_actions)
		{
			_actions.Enqueue(action);
		}
	}

	private void Update()
	{
		while (true)
		{
			Action action;
			lock (_actions)
			{
				if (_actions.Count == 0)
				{
					return;
				}
				action = _actions.Dequeue();
			}
			action();
		}
	}
}
