using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The list of jobs offered at a spot: one entry (a copy of the item template) per job with its text and reward; clicking
/// one selects it.
/// </summary>
public class FreeFlightMissionScreen : MonoBehaviour
{
	[SerializeField]
	private Transform _grid;

	[SerializeField]
	private UILabel _itemTemplate;

	public Action<FreeFlightObjective> EventMissionSelected;

	public void ShowWindow(bool visible)
	{
		gameObject.SetActive(visible);
	}

	public void HideWindow()
	{
		gameObject.SetActive(false);
	}

	public void SetUpList(List<FreeFlightObjective> objectives)
	{
		foreach (Transform old in _grid)
		{
			Destroy(old.gameObject);
		}
		_itemTemplate.gameObject.SetActive(false);
		foreach (FreeFlightObjective objective in objectives)
		{
			UILabel item = Instantiate(_itemTemplate, _grid);
			item.text = objective.Description + "  " + objective.GetReward();
			item.gameObject.SetActive(true);
			FreeFlightObjective selected = objective;
			UIEventListener.Get(item.gameObject).onClick = go => {
				if (EventMissionSelected != null) EventMissionSelected(selected);
			};
		}
	}
}
