/*
 * Tracks which grid region a moving position is in and keeps a list of the regions within a given
 * depth around it. Each call to the public UpdateSurroundingRegions first checks the overall
 * bounds. If the depth changed or the position left the current cell, it then searches the
 * neighbouring cells before falling back to a scan of every region. The shared _surroundingRegions
 * list is handed out and refilled in place. EventRegionsChanged fires whenever that list is
 * rebuilt, and when the result first switches to null or back from null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class SpaceSubdivisionNavigator
{
    List<SpaceSubdivisionData.SubdivisionRegion> _allRegions;
    List<SpaceSubdivisionData.SubdivisionRegion> _surroundingRegions;
    int _regionsX = 0;
    int _regionsZ = 0;
    Bounds _bounds;
    int _currentRegionIndex = 0;
    // No depth yet, so the first call always searches and builds the list.
    int _regionsDepth = -1;

    bool _outOfBounds = false;
    bool _invalidRegion = false;

    public Action EventRegionsChanged;

    public SpaceSubdivisionNavigator(SpaceSubdivisionData data)
    {
        _allRegions = data.Regions;
        _regionsX = data.RegionsX;
        _regionsZ = data.RegionsZ;
        _bounds = data.Bounds;
        _surroundingRegions = new List<SpaceSubdivisionData.SubdivisionRegion>();
    }

    /// <summary>
    /// Linear scan used only when the neighbourhood search misses. It returns the first region
    /// containing the point, or -1.
    /// </summary>
    int FindRegionIndex(Vector3 position)
    {
        for (int i = 0; i < _allRegions.Count; i++)
        {
            if (_allRegions[i].Bounds.Contains(position))
            {
                return i;
            }
        }
        return -1;
    }
    bool SearchNewIndexAround(Vector3 position, int regionIndex, out int newIndex)
    {
        // Converts the row-major index to grid coordinates: with 4 columns, index 6 is column 2,
        // row 1. The search window is that cell plus or minus the depth, clamped to the grid.
        int cx = regionIndex % _regionsX;
        int cz = Mathf.FloorToInt(regionIndex / (float)_regionsX);

        int minX = Mathf.Clamp(cx - _regionsDepth, 0, _regionsX - 1);
        int maxX = Mathf.Clamp(cx + _regionsDepth, 0, _regionsX - 1);
        int minZ = Mathf.Clamp(cz - _regionsDepth, 0, _regionsZ - 1);
        int maxZ = Mathf.Clamp(cz + _regionsDepth, 0, _regionsZ - 1);


        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                int index = z * _regionsX + x;
                var region = _allRegions[index];
                if (region.Bounds.Contains(position))
                {
                    newIndex = index;
                    return true;
                }
            }
        }

        // On a miss, newIndex keeps the old index and the caller falls back to FindRegionIndex.
        newIndex = regionIndex;
        return false;
    }



    void UpdateSurroundingRegions(int regionIndex)
    {
        // The list is cleared and refilled in place, so callers still holding the list returned
        // earlier see the new contents.
        _surroundingRegions.Clear();
        int cx = regionIndex % _regionsX;
        int cz = Mathf.FloorToInt(regionIndex / (float)_regionsX);

        int minX = Mathf.Clamp(cx - _regionsDepth, 0, _regionsX - 1);
        int maxX = Mathf.Clamp(cx + _regionsDepth, 0, _regionsX - 1);
        int minZ = Mathf.Clamp(cz - _regionsDepth, 0, _regionsZ - 1);
        int maxZ = Mathf.Clamp(cz + _regionsDepth, 0, _regionsZ - 1);


        // Depth 1 in the middle of the grid gives 3 x 3 = 9 regions, and fewer at the edges.
        for (int x = minX; x <= maxX; x++)
        {
            for (int z = minZ; z <= maxZ; z++)
            {
                int index = z * _regionsX + x;
                _surroundingRegions.Add(_allRegions[index]);
            }
        }
    }




    /// <summary>
    /// Collects every region around position within regionsDepth,
    /// sets surroundingRegions to null if outside of bounds
    /// </summary>
    public void UpdateSurroundingRegions(Vector3 position, int regionsDepth, out List<SpaceSubdivisionData.SubdivisionRegion> surroundingRegions)
    {
        // Outside the overall bounds the result is null, and the event fires only on the first
        // such call.
        if (!_bounds.Contains(position))
        {
            surroundingRegions = null;
            if (!_outOfBounds)
            {
                RaiseRegionChangedEvent();
            }
            _outOfBounds = true;
            return;
        }

        surroundingRegions = _surroundingRegions;

        // Staying inside the current cell at the same depth skips all searching and reuses the
        // existing list.
        if (_regionsDepth != regionsDepth || !_allRegions[_currentRegionIndex].Bounds.Contains(position))
        {
            _regionsDepth = regionsDepth;            

            int newIndex;
            if (SearchNewIndexAround(position, _currentRegionIndex, out newIndex))
            {
                _currentRegionIndex = newIndex;
                UpdateSurroundingRegions(_currentRegionIndex);
                surroundingRegions = _surroundingRegions;
                RaiseRegionChangedEvent();
            }
            else
            {
                int rIndex = FindRegionIndex(position);
                if (rIndex > -1)
                {
                    _currentRegionIndex = rIndex;
                    UpdateSurroundingRegions(_currentRegionIndex);
                    surroundingRegions = _surroundingRegions;
                    RaiseRegionChangedEvent();
                }
                else
                {
                    // A point inside the overall bounds but in no region is handled like one out
                    // of bounds: the result is null, and the event fires only on entering that
                    // condition.
                    surroundingRegions = null;
                    if (!_invalidRegion)
                    {
                        RaiseRegionChangedEvent();
                    }
                    _invalidRegion = true;
                    return;
                }
            }
        }

        // Coming back inside the bounds or out of a gap without changing cell still has to tell
        // listeners, since they were last given null.
        if (_outOfBounds || _invalidRegion)
        {
            RaiseRegionChangedEvent();
        }

        // Both flags clear only after a successful pass, so the next miss raises the event again.
        _outOfBounds = false;
        _invalidRegion = false;
    }

    void RaiseRegionChangedEvent()
    {
        if (EventRegionsChanged != null)
        {
            EventRegionsChanged();
        }
    }
}
