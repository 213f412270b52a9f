using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

/// <summary>
/// A mission: what the player reads about it, its three stars with their coin rewards, its XP and its airplanes.
/// </summary>
public class MissionData : LevelData
{
	[SerializeField]
	private string _name;

	[SerializeField]
	private string _summary;

	[SerializeField]
	private Texture _image;

	[SerializeField]
	private string _location;

	[SerializeField]
	private int _fixedReward;

	[SerializeField]
	private int[] _starRewards = new int[3];

	[SerializeField]
	private int _fixedXpReward;

	[SerializeField]
	private int _xpReward;

	[SerializeField]
	private AirplaneData[] _missionAirplanes;

	[SerializeField]
	private bool _airplanesRequired;

	[SerializeField]
	private bool _supportsGlider;

	[SerializeField]
	private bool _supportsSeaAirplanes;

	[SerializeField]
	private bool _supportsAmphibiusAirplanes;

	/// <summary>
	/// Whether the one-time XpReward has been given.
	/// </summary>
	[System.NonSerialized]
	public bool xpAwarded;

	private bool[] _stars = new bool[3];

	public string Name { get { return _name; } }
	public string Summary { get { return _summary; } }
	public Texture Image { get { return _image; } }
	public string Location { get { return _location; } }

	public bool Star1IsCompleted { get { return _stars[0]; } }
	public bool Star2IsCompleted { get { return _stars[1]; } }
	public bool Star3IsCompleted { get { return _stars[2]; } }

	public int NumberOfStars
	{
		get { return _stars.Count(s => s); }
	}

	public int FixedReward { get { return _fixedReward; } }
	public int Star1Reward { get { return _starRewards[0]; } }
	public int Star2Reward { get { return _starRewards[1]; } }
	public int Star3Reward { get { return _starRewards[2]; } }

	/// <summary>
	/// The coins still to be won from stars not yet earned.
	/// </summary>
	public int RemaningReward
	{
		get { return Enumerable.Range(0, 3).Where(i => !_stars[i]).Sum(i => _starRewards[i]); }
	}

	/// <summary>
	/// Pays the coins of a star (0 to 2) and returns them.
	/// </summary>
	public int ApplyRewardForStar(int index)
	{
		int reward = _starRewards[index];
		App.User.SoftCurrency += reward;
		return reward;
	}

	public int FixedXpReward { get { return _fixedXpReward; } }
	public int XpReward { get { return _xpReward; } }

	public AirplaneData[] MissionAirplanes { get { return _missionAirplanes; } }
	public bool AirplanesRequired { get { return _airplanesRequired; } }
	public bool SupportsGlider { get { return _supportsGlider; } }
	public bool SupportsSeaAirplanes { get { return _supportsSeaAirplanes; } }
	public bool SupportsAmphibiusAirplanes { get { return _supportsAmphibiusAirplanes; } }

	/// <summary>
	/// The bundles the mission needs before it can be played: its airplanes when they are required.
	/// </summary>
	public IEnumerable<AirplaneData> RequiredAssets
	{
		get { return _airplanesRequired ? _missionAirplanes : Enumerable.Empty<AirplaneData>(); }
	}

	public bool IsReady
	{
		get { return RequiredAssets.All(a => a.IsReady); }
	}

	/// <summary>
	/// Stars once earned stay earned; the one-time XP counts as given.
	/// </summary>
	public override void Win(bool star1, bool star2, bool star3)
	{
		base.Win(star1, star2, star3);
		_stars[0] |= star1;
		_stars[1] |= star2;
		_stars[2] |= star3;
		xpAwarded = true;
	}

	public override SaveValue Save(SaveDocument document)
	{
		var save = (SaveObject)base.Save(document);
		save[SaveTag.Star1] = _stars[0];
		save[SaveTag.Star2] = _stars[1];
		save[SaveTag.Star3] = _stars[2];
		save[SaveTag.XpAwarded] = xpAwarded;
		return save;
	}

	public override void Load(SaveValue saveValue, SaveDocument document)
	{
		base.Load(saveValue, document);
		SaveObject save = saveValue as SaveObject;
		if (save == null || !save.Has(SaveTag.Star1))
		{
			return;
		}
		_stars[0] = (bool)save[SaveTag.Star1];
		_stars[1] = (bool)save[SaveTag.Star2];
		_stars[2] = (bool)save[SaveTag.Star3];
		xpAwarded = (bool)save[SaveTag.XpAwarded];
	}

	private enum SaveTag
	{
		Star1,
		Star2,
		Star3,
		XpAwarded
	}
}
