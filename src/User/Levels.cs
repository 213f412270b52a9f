/*
 * Wraps a serialized list of level definitions in a read-only list of per-level progress objects,
 * which a dictionary keyed by definition holds while list order comes from the definition list.
 * The constructor builds one Level per definition and forwards each level's Completed and Won
 * events through LevelCompleted and LevelWon. Save writes each level's state under its
 * definition's UniqueId, and Load restores only ids that match a known definition. UnlockedLevels
 * and TopLevel are derived from completion flags walked in list order.
 */
using System;
using BRIBEVEL.Core;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace User
{
    public class Levels : ISaveable, IList<Levels.Level>
    {
        public event Action<Level> LevelCompleted;
        public event Action<Level> LevelWon;

        /// <summary>
        /// Returns null for a definition that is not in this set, instead of throwing.
        /// </summary>
        public Level this[LevelData data] => _levels.ContainsKey(data) ? _levels[data] : null;

        // Mantiene la finalidad de IList<> original pero lo transforma a solo lectura
        public int IndexOf(Level level)
        {
            // Looks up the level's definition in the data list, so the result is -1 when the
            // definition is not there.
            return _data.Levels.IndexOf(level.Data);
        }
        /// <summary>
        /// Every mutating member throws NotSupportedException, because the set of levels is fixed
        /// by the data at construction.
        /// </summary>
        public void Insert(int index, Level item)
        {
            throw new NotSupportedException();
        }
        public void RemoveAt(int index)
        {
            throw new NotSupportedException();
        }
        public void Add(Level item)
        {
            throw new NotSupportedException();
        }
        public void Clear()
        {
            throw new NotSupportedException();
        }
        public bool Contains(Level item)
        {
            // This is a linear scan over the dictionary values.
            return _levels.ContainsValue(item);
        }
        /// <summary>
        /// Copying into an array is unsupported as well, so read levels by index or enumeration.
        /// </summary>
        public void CopyTo(Level[] array, int arrayIndex)
        {
            throw new NotSupportedException();
        }
        public bool Remove(Level item)
        {
            throw new NotSupportedException();
        }

        // Mantiene la finalidad de ICollection<> original pero lo transforma a solo lectura
        public int Count => _data.Levels.Count;
        public bool IsReadOnly => true;

        // Mantiene la finalidad de IList<> original pero lo transforma a solo lectura
        public Level this[int index]
        {
            // The index selects a definition first and then its level, so an out-of-range index
            // throws from the data list.
            get { return _levels[_data.Levels[index]]; }
            set { throw new NotSupportedException(); }
        }
        public IEnumerator<Level> GetEnumerator()
        {
            // Enumeration follows the data list order rather than the dictionary order.
            return (from LevelData ld in _data.Levels select _levels[ld]).GetEnumerator();
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public Levels(LevelsData data)
        {
            _data = data;
            _levels = new Dictionary<LevelData, Level>();

            foreach (LevelData d in _data.Levels)
            {
                var level = new Level(d);
                // Forward
                level.Completed += () => LevelCompleted?.Invoke(level);
                level.Won += () => LevelWon?.Invoke(level);
                // A definition listed twice makes Add throw, so every definition in the list must
                // be distinct.
                _levels.Add(d, level);
            }
        }
        
        public SaveValue Save(SaveDocument document)
        {
            var save = new SaveObject();
            foreach (var kvp in _levels)
                save[kvp.Key.UniqueId] = kvp.Value.Save(document);
            return save;
        }
        public void Load(SaveValue saveValue, SaveDocument document)
        {
            // Any save value that is not an object leaves every level unchanged.
            if (!(saveValue is SaveObject save)) return;

            foreach (var kvp in save)
            {
                // Ids that no longer match a definition are skipped.
                var levelData = _data.FindLevel(kvp.Key);
                if (levelData != null && _levels.TryGetValue(levelData, out var level))
                {
                    level.Load(kvp.Value, document);
                }
            }
        }
        
        [Serializable]
        public class LevelsData
        {
            [SerializeField] private List<LevelData> _levels;
            
            public List<LevelData> Levels => _levels;
            
            public LevelData FindLevel(string id) => _levels.Find(d => d.UniqueId == id);
        }

        public class Level : ISaveable
        {
            public event Action Completed;
            public event Action Won;
            
            public bool IsCompleted { get; private set; }
            public int Stars { get; private set; }
            
            public LevelData Data => _data;
            public T GetData<T>() where T : LevelData => _data as T;
            

            public void Win()
            {
                // Winning without a star count records three stars.
                Win(3);
            }
            public void Win(int stars)
            {
                // Completed fires only on the first win, while Won fires on every win. Stars is
                // overwritten even when lower: winning with 3 stars and then with 1 leaves Stars
                // at 1 and raises Completed once.
                var alreadyCompleted = IsCompleted;
                IsCompleted = true;
                Stars = stars;

                if (!alreadyCompleted)
                    Completed?.Invoke();
                Won?.Invoke();
            }

            public SaveValue Save(SaveDocument document)
            {
                return new SaveObject
                {
                    [SaveTag.Completed] = IsCompleted,
                    [SaveTag.Stars] = Stars,
                };
            }
            public void Load(SaveValue saveValue, SaveDocument document)
            {
                if (!(saveValue is SaveObject save)) return;
                // Restores state directly and raises no events.
                Stars = (int)save[SaveTag.Stars];
                IsCompleted = (bool)save[SaveTag.Completed];
            }
            
            private enum SaveTag
            {
                Completed, Stars
            }

            public Level(LevelData data) => _data = data;
            
            private LevelData _data;
        }

        public IEnumerable<Level> UnlockedLevels
        {
            get
            {
                // Yields the first level if it is incomplete, then each incomplete level whose
                // predecessor is complete. For completion flags [true, false, true, false], it
                // yields indexes 1 and 3. Because this runs lazily, an empty data list throws only
                // when enumerated.
                var firstLevel = _levels[_data.Levels[0]];
                if (!firstLevel.IsCompleted)
                    yield return firstLevel;

                for (int i = 0; i < _data.Levels.Count - 1; ++i)
                {
                    var level = _levels[_data.Levels[i]];
                    var nextLevel = _levels[_data.Levels[i + 1]];
                    if (level.IsCompleted && !nextLevel.IsCompleted)
                        yield return nextLevel;
                }
            }
        }
        /// <summary>
        /// This is true when there are no levels.
        /// </summary>
        public bool IsAllLevelsCompleted => _levels.Values.All(l => l.IsCompleted);
        public Level TopLevel
        {
            get
            {
                // Returns the last level if it is complete, otherwise the last unlocked level. For
                // flags [true, true, false], that is index 2. An empty data list makes Last throw.
                var lastLevel = _levels[_data.Levels.Last()];
                if (lastLevel.IsCompleted)
                    return lastLevel;

                return UnlockedLevels.LastOrDefault();
            }
        }
        
        private Dictionary<LevelData, Level> _levels;
        private LevelsData _data;
    }
}
