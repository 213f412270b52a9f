/*
 * A ScriptableObject for one region of the map. It keeps the region's levels, the level that can
 * unlock it, a star threshold, free-flight settings, the unlocked flag and the selected level.
 * Save writes the unlocked flag, every level's own save keyed by its UniqueId, and the selected
 * level's id. Load reads them back by the same keys. CountStars totals the stars of the region's
 * missions, leaving out the free-flight mission.
 */
using System;
using System.Collections.Generic;
using BRIBEVEL.Core;
using UnityEngine;

/// <summary>
/// A region of the map: its missions, what unlocks it, and its free-flight settings.
/// </summary>
public class RegionData : ScriptableObject, ISaveable
{
	/// <summary>
	/// A serialized group of settings: a mission, a star count and three reward amounts, all
	/// read-only to code.
	/// </summary>
	[Serializable]
	public class FreeFlightSettings
	{
		[SerializeField]
		private MissionData _mission;

		[SerializeField]
		private int _starsNeeded;

		[SerializeField]
		private int _missionXpReward;

		[SerializeField]
		private int _balloonReward;

		[SerializeField]
		private int _balloonXpReward;

		public MissionData Mission { get { return _mission; } }
		public int StarsNeeded { get { return _starsNeeded; } }
		public int MissionXpReward { get { return _missionXpReward; } }
		public int BalloonReward { get { return _balloonReward; } }
		public int BalloonXpReward { get { return _balloonXpReward; } }
	}

	[SerializeField]
	private int _number;

	[SerializeField]
	private string _title;

	[SerializeField]
	private Texture _image;

	[SerializeField]
	private bool _hidden;

	[SerializeField]
	private int _starsNeeded;

	[SerializeField]
	private LevelData _levelRequiredToUnlock;

	[SerializeField]
	private List<LevelData> _levels;

	[SerializeField]
	private FreeFlightSettings _freeFlight;

	private LevelList _levelList;

	public int Number { get { return _number; } }
	public string Title { get { return _title; } }
	public Texture Image { get { return _image; } }
	public bool Hidden { get { return _hidden; } }
	public int StarsNeeded { get { return _starsNeeded; } }

	/// <summary>
	/// When set, the region unlocks once this level is completed instead of by stars.
	/// </summary>
	public LevelData LevelRequiredToUnlock { get { return _levelRequiredToUnlock; } }

	public FreeFlightSettings FreeFlight { get { return _freeFlight; } }

	public LevelList Levels
	{
		// The LevelList is built from the serialized list and this region on the first read, then
		// reused from _levelList on every later read.
		get { return _levelList ?? (_levelList = new LevelList(_levels, this)); }
	}

	/// <summary>
	/// Delegates to Levels, so valid indexes are the ones LevelList accepts.
	/// </summary>
	public LevelData this[int index]
	{
		get { return Levels[index]; }
	}

	public LevelData SelectedLevel { get; set; }

	/// <summary>
	/// Set only by Unlock and Load; nothing in this class sets it back to false.
	/// </summary>
	public bool IsUnlocked { get; private set; }

	public void Unlock()
	{
		IsUnlocked = true;
	}

	/// <summary>
	/// The stars the region's missions offer and the ones earned.
	/// </summary>
	public void CountStars(out int max, out int earned)
	{
		// Each mission adds 3 to max, and levels that are not MissionData are skipped. For
		// example, four missions, one of them the free-flight mission, with the other three
		// holding 3, 2 and 0 stars, give max 9 and earned 5.
		max = 0;
		earned = 0;
		foreach (LevelData level in Levels)
		{
			MissionData mission = level as MissionData;
			if (mission != null && mission != _freeFlight.Mission)
			{
				max += 3;
				earned += mission.NumberOfStars;
			}
		}
	}

	public SaveValue Save(SaveDocument document)
	{
		// Each level writes its own save under its UniqueId, and Load looks levels up by the same
		// key.
		var levels = new SaveObject();
		foreach (LevelData level in Levels)
		{
			levels[level.UniqueId] = level.Save(document);
		}
		return new SaveObject
		{
			[SaveTag.Unlocked] = IsUnlocked,
			[SaveTag.Levels] = levels,
			[SaveTag.SelectedLevel] = SelectedLevel != null ? SelectedLevel.UniqueId : string.Empty
		};
	}

	public void Load(SaveValue saveValue, SaveDocument document)
	{
		// A value that is not a SaveObject leaves the region exactly as it was.
		SaveObject save = saveValue as SaveObject;
		if (save == null)
		{
			return;
		}
		IsUnlocked = (bool)save[SaveTag.Unlocked];
		SaveObject levels = save[SaveTag.Levels] as SaveObject;
		foreach (LevelData level in Levels)
		{
			// A level with no entry in the save keeps its current state.
			if (levels != null && levels.Has(level.UniqueId))
			{
				level.Load(levels[level.UniqueId], document);
			}
			// SelectedLevel changes only when a level's id matches the saved one; otherwise it
			// keeps its earlier value.
			if (level.UniqueId == (string)save[SaveTag.SelectedLevel])
			{
				SelectedLevel = level;
			}
		}
	}

	/// <summary>
	/// Keys of the region's save object; Save and Load must use the same members.
	/// </summary>
	private enum SaveTag
	{
		Unlocked,
		Levels,
		SelectedLevel
	}
}
