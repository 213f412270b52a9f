using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screens under this object: ShowScreen replaces the screens shown with another one and remembers the one it
/// replaced, Back returns to it.
/// </summary>
public class ScreenController : MonoBehaviour
{
	private readonly Stack<UIScreen> _history = new Stack<UIScreen>();
	private UIScreen _current;

	/// <summary>
	/// The screen of that type under this controller, shown or not; null when there is none.
	/// </summary>
	public T GetScreen<T>() where T : UIScreen
	{
		return GetComponentInChildren<T>(true);
	}

	public T ShowScreen<T>() where T : UIScreen
	{
		T screen = GetScreen<T>();
		if (_current != screen)
		{
			if (_current != null)
			{
				_current.Hide();
				_history.Push(_current);
			}
			_current = screen;
		}
		// A screen opened outside the controller (the roulette opens the discount store itself) is replaced too.
		foreach (UIScreen shown in GetComponentsInChildren<UIScreen>())
		{
			if (shown != screen)
			{
				shown.Hide();
			}
		}
		screen.Show();
		return screen;
	}

	public void Back()
	{
		if (_history.Count == 0)
		{
			return;
		}
		_current.Hide();
		_current = _history.Pop();
		_current.Show();
	}
}
