using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace User
{
    /// <summary>
    /// The regions in order, the one reached furthest, and the region and level the player has selected.
    /// </summary>
    public class RegionList : IEnumerable<RegionData>
    {
        private readonly List<RegionData> _regions;
        private RegionData _selected;

        public RegionList(List<RegionData> regions)
        {
            _regions = regions;
            foreach (RegionData region in _regions)
            {
                // Gives each level its region.
                if (region.Levels.Count > 0 && region.SelectedLevel == null)
                    region.SelectedLevel = region[0];
            }
        }

        public RegionData this[int index] { get { return _regions[index]; } }

        public int Count { get { return _regions.Count; } }

        /// <summary>
        /// The last unlocked region, or the first one while none is unlocked.
        /// </summary>
        public RegionData Top { get { return _regions.LastOrDefault(r => r.IsUnlocked) ?? _regions[0]; } }

        public RegionData Selected
        {
            get { return _selected ?? Top; }
            set { _selected = value; }
        }

        public LevelData SelectedLevel
        {
            get { return Selected.SelectedLevel; }
            set
            {
                // Selecting a level selects its region too.
                if (value != null && value.Region != null) _selected = value.Region;
                Selected.SelectedLevel = value;
            }
        }

        public IEnumerator<RegionData> GetEnumerator() { return _regions.GetEnumerator(); }

        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
