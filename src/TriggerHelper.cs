using System;

/// <summary>
/// Fires ResultEvent once, when a checked condition first becomes true; Reset arms it again.
/// </summary>
public class TriggerHelper
{
	public Action ResultEvent;

	public bool Activated { get; private set; }

	public void CheckCondition(bool condition)
	{
		if (condition && !Activated)
		{
			Activated = true;
			if (ResultEvent != null)
			{
				ResultEvent();
			}
		}
	}

	public void Reset()
	{
		Activated = false;
	}
}
