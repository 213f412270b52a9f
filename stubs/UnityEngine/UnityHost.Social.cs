// The host's view of the Social stand-in: the achievement progress reported (highest per id) and how often the achievements screen opened.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
	public static partial class UnityHost
	{
		public static readonly Dictionary<string, double> AchievementProgress = new Dictionary<string, double>();
		public static int AchievementsUIShown;

		// For any platform stand-in (the default one and Play Games): keeps the highest progress reported per achievement.
		internal static void ReportAchievement(string achievementID, double progress)
		{
			AchievementProgress[achievementID] = AchievementProgress.TryGetValue(achievementID, out double old) ? Math.Max(old, progress) : progress;
		}
		private static void ResetSocial()
		{
			AchievementProgress.Clear();
			AchievementsUIShown = 0;
			Social.Active = new Local();
		}
	}
}
