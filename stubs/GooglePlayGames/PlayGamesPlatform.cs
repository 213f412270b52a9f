// Stand-in for Google Play Games' social platform: signing in signs in a local player at once; achievement progress and the
// achievements screen go to the host's record, as with Unity's default platform; SignOut signs the player out.
using System;
using System.Linq;
using UnityEngine;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace GooglePlayGames
{
	public class PlayGamesPlatform : ISocialPlatform
	{
		private sealed class PlayGamesUser : ILocalUser
		{
			public string userName { get; internal set; } = string.Empty;
			public string id { get; internal set; } = string.Empty;
			public bool authenticated { get; internal set; }
			public void Authenticate(Action<bool> callback) { Instance.Authenticate(this, callback); }
		}

		private readonly PlayGamesUser m_User = new PlayGamesUser();

		static PlayGamesPlatform() { UnityHost.Resetting += () => Instance = new PlayGamesPlatform(); }

		public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();

		// Makes Play Games the platform behind UnityEngine.Social.
		public static PlayGamesPlatform Activate()
		{
			Social.Active = Instance;
			return Instance;
		}

		public ILocalUser localUser { get { return m_User; } }

		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			m_User.id = "g01";
			m_User.userName = "Player";
			m_User.authenticated = true;
			callback?.Invoke(true);
		}

		public void SignOut()
		{
			m_User.authenticated = false;
			m_User.id = m_User.userName = string.Empty;
		}

		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (m_User.authenticated) UnityHost.ReportAchievement(achievementID, progress);
			callback?.Invoke(m_User.authenticated);
		}

		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback?.Invoke(UnityHost.AchievementProgress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());
		}

		public void ShowAchievementsUI() { if (m_User.authenticated) UnityHost.AchievementsUIShown++; }
	}
}
