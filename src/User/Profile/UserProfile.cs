/*
 * Holds the player's state, seeded from ProfileData defaults and then overwritten by Load. The
 * pilot level is derived from XP against the Levels table, which the code reads as sorted by
 * rising Xp. When XP crosses level thresholds, each new level's rewards are given through the
 * SoftCurrency and LotteryTickets setters, so their events fire. Save and Load use one SaveObject:
 * regions are keyed by number, and each region keys its levels by unique id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BRIBEVEL.Core;
using UnityEngine;

namespace User.Profile
{
    /// <summary>
    /// The player: coins, XP and pilot level, lottery tickets, owned items, region and mission progress, and settings.
    /// </summary>
    public class UserProfile : ISaveable
    {
        /// <summary>
        /// A pilot level: the XP it starts at, its rank and badges, and what reaching it gives.
        /// </summary>
        [Serializable]
        public class XpLevel
        {
            /// <summary>
            /// The XP at which this level begins.
            /// </summary>
            [SerializeField] private int _xp;
            [SerializeField] private string _rank;
            [SerializeField] private Texture _smallBadge;
            [SerializeField] private Texture _bigBadge;
            /// <summary>
            /// The tickets and gold here are granted once, by the XP setter, when this level is
            /// reached.
            /// </summary>
            [SerializeField] private int _lotteryTickets;
            [SerializeField] private int _gold;

            public int Xp { get { return _xp; } }
            public string Rank { get { return _rank; } }
            public Texture SmallBadge { get { return _smallBadge; } }
            public Texture BigBadge { get { return _bigBadge; } }
            public int LotteryTickets { get { return _lotteryTickets; } }
            public int Gold { get { return _gold; } }
        }

        [Serializable]
        public class PowerupUnlock
        {
            [SerializeField] private PowerupType _type;
            /// <summary>
            /// The pilot level a powerup needs, checked by HasUnlockedPowerup.
            /// </summary>
            [SerializeField] private int _level;

            public PowerupType Type { get { return _type; } }
            public int Level { get { return _level; } }
        }

        /// <summary>
        /// What a new player starts with and the game's progression data.
        /// </summary>
        [Serializable]
        public class ProfileData
        {
            [SerializeField] private List<RegionData> _regions;
            [SerializeField] private Inventory.InventoryData _inventory;
            [SerializeField] private AirplaneData _startAirplane;
            [SerializeField] private int _softCurrency;
            [SerializeField] private int _lotteryTickets;
            [SerializeField] private List<LotteryRewardData> _lotteryRewards;
            [SerializeField] private List<LotteryRewardData> _lotteryRewardsOrder;
            /// <summary>
            /// The XP table; index 0 is pilot level 1.
            /// </summary>
            [SerializeField] private List<XpLevel> _levels;
            [SerializeField] private List<PowerupUnlock> _powerups;

            public List<RegionData> Regions { get { return _regions; } }
            public Inventory.InventoryData Inventory { get { return _inventory; } }
            public AirplaneData StartAirplane { get { return _startAirplane; } }
            public int SoftCurrency { get { return _softCurrency; } }
            public int LotteryTickets { get { return _lotteryTickets; } }
            public List<LotteryRewardData> LotteryRewards { get { return _lotteryRewards; } }
            public List<LotteryRewardData> LotteryRewardsOrder { get { return _lotteryRewardsOrder; } }
            public List<XpLevel> Levels { get { return _levels; } }
            public List<PowerupUnlock> Powerups { get { return _powerups; } }
        }

        private readonly ProfileData _data;
        private int _softCurrency;
        private int _lotteryTickets;
        private int _xp;

        /// <summary>
        /// The constructor sets the backing fields directly, so no currency or ticket event fires
        /// during construction.
        /// </summary>
        public UserProfile(ProfileData data)
        {
            _data = data;
            Regions = new RegionList(data.Regions);
            Inventory = new Inventory(data.Inventory);
            SelectedAirplane = data.StartAirplane;
            _softCurrency = data.SoftCurrency;
            _lotteryTickets = data.LotteryTickets;
            ControlTypeArcade = true;
        }

        public RegionList Regions { get; private set; }
        public Inventory Inventory { get; private set; }
        public AirplaneData SelectedAirplane { get; set; }

        /// <summary>
        /// Receives the new balance and the change, which is negative when spending.
        /// </summary>
        public event Action<int, int> EventSoftCurrencyChanged;
        public event Action<int> EventLotteryTickesChanged;
        public event Action<int> EventLevelUP;

        public int SoftCurrency
        {
            get { return _softCurrency; }
            set
            {
                // For example, going from 100 to 70 raises the event with (70, -30).
                int added = value - _softCurrency;
                _softCurrency = value;
                if (EventSoftCurrencyChanged != null) EventSoftCurrencyChanged(_softCurrency, added);
            }
        }

        public int LotteryTickets
        {
            get { return _lotteryTickets; }
            set
            {
                _lotteryTickets = value;
                // This event carries only the new total, not the difference.
                if (EventLotteryTickesChanged != null) EventLotteryTickesChanged(_lotteryTickets);
            }
        }

        public List<LotteryRewardData> LotteryRewardsData { get { return _data.LotteryRewards; } }
        public List<LotteryRewardData> LotteryRewardsOrder { get { return _data.LotteryRewardsOrder; } }
        public int CurrentLotteryPrize { get; set; }
        public DateTime LotteryRewardDate { get; set; }

        public int TotalLoons { get; set; }
        public int TotalFlightTime { get; set; }
        public bool ControlTypeArcade { get; set; }
        public bool VideoRewardAvailable { get; set; }
        public bool HasCompletedMission { get; set; }
        /// <summary>
        /// Both settings stay true until a save overrides them.
        /// </summary>
        public bool AudioEnabled { get; set; } = true;
        public bool MusicEnabled { get; set; } = true;

        /// <summary>
        /// The free-flight jobs on offer where the player last landed; null when none.
        /// </summary>
        public List<SavedObjective> SavedObjectives { get; set; }

        public int TotalStars()
        {
            // Unlike RegionData.CountStars, this also counts the stars of free-flight missions.
            return Regions.SelectMany(r => r.Levels).OfType<MissionData>().Sum(m => m.NumberOfStars);
        }

        #region Pilot level

        /// <summary>
        /// Reaching a new pilot level gives its tickets and coins, flags LeveledUp and raises EventLevelUP.
        /// </summary>
        public int XP
        {
            get { return _xp; }
            set
            {
                // The old level is read before _xp changes, so the loop visits each level newly
                // reached. With thresholds 0, 100 and 250, going from 90 to 260 XP runs levels 2
                // and 3, giving both rewards and raising EventLevelUP twice. Lowering XP runs no
                // iteration.
                int oldLevel = Level;
                _xp = value;
                for (int level = oldLevel + 1; level <= Level; level++)
                {
                    // Subtracts 1 because table index 0 is level 1.
                    XpLevel reached = _data.Levels[level - 1];
                    LotteryTickets += reached.LotteryTickets;
                    SoftCurrency += reached.Gold;
                    // LeveledUp is never cleared here; whoever reads it must reset it.
                    LeveledUp = true;
                    if (EventLevelUP != null) EventLevelUP(level);
                }
            }
        }

        public bool LeveledUp { get; set; }

        /// <summary>
        /// The pilot level for an amount of XP, from 1.
        /// </summary>
        public int LevelFromXP(int xp)
        {
            // Counts the thresholds the XP reaches. With thresholds 0, 100 and 250, 120 XP gives
            // level 2. Max keeps the result at least 1, even below the first threshold or with an
            // empty table.
            return Mathf.Max(1, _data.Levels.Count(l => xp >= l.Xp));
        }

        public string RankForXP(int xp) { return LevelFor(xp).Rank; }
        public Texture SmallBadgeForXP(int xp) { return LevelFor(xp).SmallBadge; }

        /// <summary>
        /// How far the XP is between its level and the next, from 0 to 1 (1 at the last level).
        /// </summary>
        public float ProgressForXP(float xp)
        {
            int level = LevelFromXP((int)xp);
            // At the top level, or past the table's end, there is no next threshold, so progress
            // is full.
            if (level >= _data.Levels.Count) return 1f;
            float from = _data.Levels[level - 1].Xp, to = _data.Levels[level].Xp;
            // For example, 175 XP with thresholds 100 and 250 gives level 2 and progress
            // (175-100)/(250-100) = 0.5.
            return Mathf.Clamp01((xp - from) / (to - from));
        }

        public int Level { get { return LevelFromXP(_xp); } }
        public string Rank { get { return Localization.Get(RankForXP(_xp)); } }
        public Texture BigBadge { get { return LevelFor(_xp).BigBadge; } }
        public int LotteryTicketsReward { get { return LevelFor(_xp).LotteryTickets; } }
        public int GoldReward { get { return LevelFor(_xp).Gold; } }

        /// <summary>
        /// Needs a non-empty table, since it indexes at LevelFromXP minus 1, which is at least 0.
        /// </summary>
        private XpLevel LevelFor(int xp) { return _data.Levels[LevelFromXP(xp) - 1]; }

        /// <summary>
        /// A powerup is unlocked once the pilot level reaches the one it needs.
        /// </summary>
        public bool HasUnlockedPowerup(PowerupType type)
        {
            PowerupUnlock unlock = _data.Powerups.Find(p => p.Type == type);
            // A powerup with no entry in the table never counts as unlocked.
            return unlock != null && Level >= unlock.Level;
        }

        #endregion

        #region Save and load

        /// <summary>
        /// Keys of the profile's save object; Save, Load and SavedXP must agree on them.
        /// </summary>
        private enum SaveTag
        {
            SoftCurrency, XP, LotteryTickets, CurrentLotteryPrize, LotteryRewardDate, TotalLoons, TotalFlightTime,
            ControlTypeArcade, VideoRewardAvailable, HasCompletedMission, AudioEnabled, MusicEnabled,
            SelectedAirplane, SelectedRegion, Inventory, Regions, SavedObjectives
        }

        public SaveValue Save(SaveDocument document)
        {
            var regions = new SaveObject();
            // Regions are keyed by their number as a string, and Load looks them up with the same
            // string.
            foreach (RegionData region in Regions)
                regions[region.Number.ToString()] = region.Save(document);

            return new SaveObject
            {
                [SaveTag.SoftCurrency] = _softCurrency,
                [SaveTag.XP] = _xp,
                [SaveTag.LotteryTickets] = _lotteryTickets,
                [SaveTag.CurrentLotteryPrize] = CurrentLotteryPrize,
                [SaveTag.LotteryRewardDate] = SaveUtils.SaveDateTime(DateTime.SpecifyKind(LotteryRewardDate, DateTimeKind.Utc)),
                [SaveTag.TotalLoons] = TotalLoons,
                [SaveTag.TotalFlightTime] = TotalFlightTime,
                [SaveTag.ControlTypeArcade] = ControlTypeArcade,
                [SaveTag.VideoRewardAvailable] = VideoRewardAvailable,
                [SaveTag.HasCompletedMission] = HasCompletedMission,
                [SaveTag.AudioEnabled] = AudioEnabled,
                [SaveTag.MusicEnabled] = MusicEnabled,
                [SaveTag.SelectedAirplane] = SelectedAirplane != null ? SelectedAirplane.UniqueId : string.Empty,
                [SaveTag.SelectedRegion] = Regions.Selected.Number,
                [SaveTag.Inventory] = Inventory.Save(document),
                [SaveTag.Regions] = regions,
                [SaveTag.SavedObjectives] = SaveObjectives()
            };
        }

        private SaveArray SaveObjectives()
        {
            var saved = new SaveArray();
            // A null list is saved as an empty array, and Load turns an empty array back into
            // null, so null survives a round trip.
            foreach (SavedObjective objective in SavedObjectives ?? new List<SavedObjective>())
                saved.Add(new SaveObject { ["from"] = objective._from, ["to"] = objective._to, ["reward"] = objective._reward, ["passengers"] = objective._passengers, ["time"] = objective._time });
            return saved;
        }

        /// <summary>
        /// The XP of a saved profile.
        /// </summary>
        public static int SavedXP(SaveValue saveValue)
        {
            SaveObject save = saveValue as SaveObject;
            // Gives 0 for a value that is not a SaveObject or that lacks the XP key. It reads the
            // XP without loading a profile.
            return save != null && save.Has(SaveTag.XP) ? (int)save[SaveTag.XP] : 0;
        }

        public void Load(SaveValue saveValue, SaveDocument document)
        {
            SaveObject save = saveValue as SaveObject;
            if (save == null) return;

            // SoftCurrency goes through its setter, so EventSoftCurrencyChanged fires with the
            // difference from the pre-load balance. XP and tickets are written to their fields, so
            // no level rewards and no ticket event follow.
            SoftCurrency = (int)save[SaveTag.SoftCurrency];
            _xp = (int)save[SaveTag.XP];
            _lotteryTickets = (int)save[SaveTag.LotteryTickets];
            CurrentLotteryPrize = (int)save[SaveTag.CurrentLotteryPrize];
            LotteryRewardDate = SaveUtils.LoadDateTime(save[SaveTag.LotteryRewardDate]);
            TotalLoons = (int)save[SaveTag.TotalLoons];
            TotalFlightTime = (int)save[SaveTag.TotalFlightTime];
            ControlTypeArcade = (bool)save[SaveTag.ControlTypeArcade];
            VideoRewardAvailable = (bool)save[SaveTag.VideoRewardAvailable];
            HasCompletedMission = (bool)save[SaveTag.HasCompletedMission];
            AudioEnabled = (bool)save[SaveTag.AudioEnabled];
            MusicEnabled = (bool)save[SaveTag.MusicEnabled];
            // The inventory must load before the selected airplane, because the airplane is looked
            // up among the loaded inventory's airplanes.
            Inventory.Load(save[SaveTag.Inventory], document);

            AirplaneData airplane = Inventory.GetItemsData<AirplaneData>().FirstOrDefault(a => a.UniqueId == (string)save[SaveTag.SelectedAirplane]);
            // If no owned airplane matches, the current selection, the start airplane on a fresh
            // profile, is kept.
            if (airplane != null) SelectedAirplane = airplane;

            SaveObject regions = save[SaveTag.Regions] as SaveObject;
            foreach (RegionData region in Regions)
            {
                if (regions != null && regions.Has(region.Number.ToString()))
                    region.Load(regions[region.Number.ToString()], document);
                // Regions.Selected changes only on a number match.
                if (region.Number == (int)save[SaveTag.SelectedRegion])
                    Regions.Selected = region;
            }

            // Only this key is checked with Has, so a save without it loads SavedObjectives as
            // null.
            SaveArray objectives = save.Has(SaveTag.SavedObjectives) ? save[SaveTag.SavedObjectives] as SaveArray : null;
            // Each entry is rebuilt from the same field names that SaveObjectives writes.
            SavedObjectives = objectives != null && objectives.Count > 0 ? objectives.Cast<SaveObject>().Select(o => new SavedObjective
            {
                _from = (string)o["from"], _to = (string)o["to"], _reward = (int)o["reward"], _passengers = (int)o["passengers"], _time = (float)o["time"]
            }).ToList() : null;
        }

        #endregion
    }
}
