using BRIBEVEL.Core;
using UnityEngine;

/// <summary>
/// A playable level of a region: its id, number in the region, scene, and whether it has been completed.
/// </summary>
public class LevelData : ScriptableObject, ISaveable
{
	[SerializeField]
	private string _uniqueId;

	[SerializeField]
	private int _number;

	[SerializeField]
	private string _scene;

	public string UniqueId
	{
		get { return _uniqueId; }
	}

	public int Number
	{
		get { return _number; }
	}

	/// <summary>
	/// The scene that plays this level.
	/// </summary>
	public string Scene
	{
		get { return _scene; }
	}

	/// <summary>
	/// The region that lists this level; set by the region.
	/// </summary>
	public RegionData Region { get; set; }

	public bool IsCompleted { get; protected set; }

	public virtual void Win(bool star1, bool star2, bool star3)
	{
		IsCompleted = true;
	}

	public virtual SaveValue Save(SaveDocument document)
	{
		return new SaveObject { [SaveTag.Completed] = IsCompleted };
	}

	public virtual void Load(SaveValue saveValue, SaveDocument document)
	{
		SaveObject save = saveValue as SaveObject;
		if (save != null && save.Has(SaveTag.Completed))
		{
			IsCompleted = (bool)save[SaveTag.Completed];
		}
	}

	private enum SaveTag
	{
		Completed
	}
}
