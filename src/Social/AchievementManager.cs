/*
 * Maps each achievement type to its game-service id from a serialized list and reports progress
 * through Unity's Social API. When the player is already signed in, the report goes out at once.
 * Otherwise it asks App to sign in first and reports only if sign-in succeeds. A type with no
 * entry in the list is ignored.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Social
{
    /// <summary>
    /// Reports the game's achievements to the game services, signing in first when needed.
    /// </summary>
    public class AchievementManager
    {
        public enum AchievementType
        {
            SpeedOfSound,
            WaterLanding
        }

        [Serializable]
        public class Achievement
        {
            [SerializeField] private AchievementType _type;
            [SerializeField] private string _id;

            public AchievementType Type { get { return _type; } }
            public string Id { get { return _id; } }
        }

        private readonly List<Achievement> _achievements;

        public AchievementManager(List<Achievement> achievements)
        {
            _achievements = achievements;
        }

        /// <summary>
        /// Reports the achievement's progress in percent (100 unlocks it).
        /// </summary>
        public void RegisterAchievement(AchievementType type, int progress)
        {
            // Find returns the first entry for the type, so any later duplicates are never used.
            Achievement achievement = _achievements.Find(a => a.Type == type);
            if (achievement == null) return;

            if (App.SocialInteractor.IsAuthenticated)
            {
                UnityEngine.Social.ReportProgress(achievement.Id, progress, null);
                return;
            }
            // The callback keeps the achievement and progress, so the report still goes out after
            // sign-in finishes.
            App.SocialConnect(signed =>
            {
                if (signed) UnityEngine.Social.ReportProgress(achievement.Id, progress, null);
            });
        }
    }
}
