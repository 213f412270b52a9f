using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The screens under this object: ShowScreen replaces the current screen with another one and remembers it, Back
/// returns to the one before.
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
