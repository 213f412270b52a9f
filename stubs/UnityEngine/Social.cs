// Stand-in for Unity's Social API (UnityEngine.Social and UnityEngine.SocialPlatforms): the default platform signs in a local user,
// and the achievement progress and achievement screens it is given go to UnityHost.AchievementProgress and UnityHost.AchievementsUIShown.
using System;
using System.Linq;
using UnityEngine.SocialPlatforms;
using UnityEngine.SocialPlatforms.Impl;

namespace UnityEngine
{
	public static class Social
	{
		private static ISocialPlatform s_Active;
		public static ISocialPlatform Active
		{
			get { return s_Active ?? (s_Active = new Local()); }
			set { s_Active = value; }
		}
		public static ILocalUser localUser { get { return Active.localUser; } }
		public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
		public static void LoadAchievements(Action<IAchievement[]> callback) { Active.LoadAchievements(callback); }
		public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
	}
}

namespace UnityEngine.SocialPlatforms
{
	public interface IUserProfile
	{
		string userName { get; }
		string id { get; }
	}

	public interface ILocalUser : IUserProfile
	{
		void Authenticate(Action<bool> callback);
		bool authenticated { get; }
	}

	public interface IAchievement
	{
		void ReportProgress(Action<bool> callback);
		string id { get; set; }
		double percentCompleted { get; set; }
		bool completed { get; }
	}

	public interface ISocialPlatform
	{
		ILocalUser localUser { get; }
		void ReportProgress(string achievementID, double progress, Action<bool> callback);
		void LoadAchievements(Action<IAchievement[]> callback);
		void ShowAchievementsUI();
		void Authenticate(ILocalUser user, Action<bool> callback);
	}

	// The default platform: sign-in always succeeds at once as a local user; progress is kept only while signed in.
	public class Local : ISocialPlatform
	{
		private readonly LocalUser m_LocalUser;
		public Local() { m_LocalUser = new LocalUser(this); }
		public ILocalUser localUser { get { return m_LocalUser; } }
		public void Authenticate(ILocalUser user, Action<bool> callback)
		{
			var local = user as LocalUser;
			if (local != null) local.SignIn("local", "Local Player");
			callback?.Invoke(local != null);
		}
		public void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (!m_LocalUser.authenticated) { callback?.Invoke(false); return; }
			UnityHost.ReportAchievement(achievementID, progress);
			callback?.Invoke(true);
		}
		public void LoadAchievements(Action<IAchievement[]> callback)
		{
			callback?.Invoke(UnityHost.AchievementProgress.Select(p => (IAchievement)new Achievement(p.Key, p.Value)).ToArray());
		}
		/// <summary>
		/// The achievements screen is never drawn here: the call only adds one to
		/// UnityHost.AchievementsUIShown, where Unity would open the platform's achievements view.
		/// </summary>
		public void ShowAchievementsUI() { UnityHost.AchievementsUIShown++; }
	}
}

namespace UnityEngine.SocialPlatforms.Impl
{
	public class LocalUser : ILocalUser
	{
		private readonly ISocialPlatform m_Platform;
		internal LocalUser(ISocialPlatform platform) { m_Platform = platform; }
		public string userName { get; private set; } = "Uninitialized";
		public string id { get; private set; } = "0";
		public bool authenticated { get; private set; }
		public void Authenticate(Action<bool> callback) { m_Platform.Authenticate(this, callback); }
		internal void SignIn(string userId, string name) { id = userId; userName = name; authenticated = true; }
	}

	public class Achievement : IAchievement
	{
		public Achievement(string id, double percentCompleted) { this.id = id; this.percentCompleted = percentCompleted; }
		public string id { get; set; }
		public double percentCompleted { get; set; }
		public bool completed { get { return percentCompleted >= 100.0; } }
		public void ReportProgress(Action<bool> callback) { Social.ReportProgress(id, percentCompleted, callback); }
	}
}
