using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// The levels of a region, in order.
/// </summary>
public class LevelList : IEnumerable<LevelData>
{
	private readonly List<LevelData> _levels;

	public LevelList(List<LevelData> levels, RegionData region)
	{
		_levels = levels;
		foreach (LevelData level in _levels)
		{
			level.Region = region;
		}
	}

	public LevelData this[int index]
	{
		get { return _levels[index]; }
	}

	public int Count
	{
		get { return _levels.Count; }
	}

	public int GetCompletedCount()
	{
		return _levels.Count(l => l.IsCompleted);
	}

	/// <summary>
	/// The furthest level reached: the first one not completed, or the last one when all are.
	/// </summary>
	public LevelData Top
	{
		get { return _levels.FirstOrDefault(l => !l.IsCompleted) ?? _levels.LastOrDefault(); }
	}

	public IEnumerator<LevelData> GetEnumerator()
	{
		return _levels.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
}
