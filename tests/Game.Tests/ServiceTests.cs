/*
 * Drives the game's service wrappers through the test host and checks what they pass on. The tests
 * cover notification scheduling on pause, resume and quit, local notification pictures and
 * layouts, remote pushes, the cross-promotion screen with its remote config and analytics events,
 * and customer-support setup. Each test reads UnityHost.AndroidCalls, the record of calls to
 * Android-side classes, and most clear it first so that only the calls under test remain.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using AnalyticsService;
using BRIBEVEL;
using BRIBEVEL.Modules;
using RemoteConfigService;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
	public class ServiceTests : GameTest
	{
		private const string NotificationWrapper = "com.bribevel.libs.notifications.unity.NotificationWrapper";

		// The notification wrapper's calls since the last look, a scheduled one as "Method id seconds" (to the nearest ten).
		private static List<string> TakeNotificationCalls()
		{
			// Calls with fewer than four arguments are kept as the bare method name. Otherwise
			// Args[3], a boxed int of seconds, is rounded to tens so that run time does not
			// matter: 7197 gives 719.7, rounds to 720 and prints as 7200.
			List<string> calls = UnityHost.AndroidCalls.Where(c => c.ClassName == NotificationWrapper && c.Method != ".ctor")
				.Select(c => c.Args.Length < 4 ? c.Method : c.Method + " " + c.Args[0] + " " + (int)Math.Round((int)c.Args[3] / 10.0) * 10).ToList();
			UnityHost.AndroidCalls.Clear();
			return calls;
		}

		private static List<string> Events()
		{
			// Only crosspromo events count. Each is written as its name and campaign parameter so
			// that the order of shows and answers can be compared.
			return AnalyticsServer.Events.Where(e => e.Name.StartsWith("crosspromo:")).Select(e => e.Name + " " + e.Parameters["campaign"]).ToList();
		}

		private static Notifications.GameNotification Notification(string id, double hours)
		{
			// FireUtcDate is the given number of hours from AppDateTime.UtcNow; a negative count
			// gives a time already past.
			return new Notifications.GameNotification { AnalyticsId = id, Title = "Fuel", Message = "Tanks full", FireUtcDate = AppDateTime.UtcNow.AddHours(hours) };
		}

		[Fact]
		public void J33_Notifications()
		{
			Boot();
			Assert.Contains(UnityHost.AndroidCalls, c => c.Method == "Init" && c.Args.Skip(1).SequenceEqual(new object[] { "notifications-project", "notifications-sender", false }));
			Notifications.RegisterLocalScheduler(() => new[] { Notification("refuelled", 2), Notification("expired", -1) });
			string[] retention = { "DisplayLater retention1 86400", "DisplayLater retention3 259200", "DisplayLater retention7 604800" };
			UnityHost.AndroidCalls.Clear();

			UnityHost.Pause(true);
			// On pause the list is cleared and rescheduled. The notification two hours ahead
			// appears as 7200 seconds, the one an hour in the past does not appear, and the three
			// retention reminders follow at 1, 3 and 7 days.
			Assert.Equal(new[] { "Clear", "DisplayLater refuelled 7200" }.Concat(retention), TakeNotificationCalls());

			UnityHost.Pause(false);
			// Resuming clears and keeps only the retention reminders, without the scheduler's
			// notifications.
			Assert.Equal(new[] { "Clear" }.Concat(retention), TakeNotificationCalls());

			UnityHost.Quit();
			Assert.Equal(new[] { "Clear", "DisplayLater refuelled 7200" }.Concat(retention), TakeNotificationCalls());
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void LocalNotificationsShowTheirPictureOrCustomLayout()
		{
			Boot();
			Notifications.GameNotification picture = Notification("picture", 1), custom = Notification("custom", 1);
			picture.PictureName = "hangar";
			custom.TitleColor = "#ffcc00";
			custom.BackgroundImage = "sky";
			Notifications.RegisterLocalScheduler(() => new[] { picture, custom });
			UnityHost.AndroidCalls.Clear();

			UnityHost.Pause(true);

			AndroidCall local = UnityHost.AndroidCalls.Single(c => c.Method == "DisplayLaterWithLocalPicture");
			Assert.Equal(new object[] { "picture", "Fuel", "Tanks full" }, local.Args.Take(3));
			Assert.Equal("notification_hangar", local.Args[4]);
			var layout = JsonUtility.FromJson<AndroidCustomNotification>((string)UnityHost.AndroidCalls.Single(c => c.Method == "DisplayLaterWithCustomNotification").Args[0]);
			Assert.Equal(("custom", "Fuel", "Tanks full", "#ffcc00", "notification_sky"), (layout.tag, layout.title, layout.description, layout.titleColor, layout.backgroundImage));
			// The delay is one hour less whatever time has passed since the notification was
			// built, so a ten second margin is allowed.
			Assert.InRange(layout.delayInSeconds, 3590, 3600);
		}

		// A push to another player carries the sender's name and the given parameters in its data.
		[Fact]
		public void ARemotePushCarriesItsSenderAndParameters()
		{
			Boot();
			UnityHost.AndroidCalls.Clear();
			Notifications.SendRemoteNotificationToUser("pilot-9", "Ace", "Race me", new Dictionary<string, string> { { "level", "3" } });

			AndroidCall push = UnityHost.AndroidCalls.Single(c => c.Method == "SendPush");
			Assert.Equal(new object[] { "pilot-9", "Race me" }, push.Args.Take(2));
			// Keys and values put into the push data are objects whose constructor call is
			// recorded. text finds that call by its target and returns its first argument, the
			// string the object was made from.
			Func<object, object> text = s => UnityHost.AndroidCalls.First(c => c.Method == ".ctor" && c.Target == s).Args[0];
			var data = UnityHost.AndroidCalls.Where(c => c.Method == "put" && c.Target == push.Args[2]).ToDictionary(c => text(c.Args[0]), c => text(c.Args[1]));
			// The sender's name is added to the data next to the caller's own parameters.
			Assert.Equal(new Dictionary<object, object> { { "level", "3" }, { "senderName", "Ace" } }, data);
		}

		[Fact]
		public void J35_CrossPromotion()
		{
			CrossPromoScreen screen = null;
			// The scene builder runs during Boot and creates the cross-promotion screen inactive,
			// keeping a reference for the test.
			UnityHost.SceneBuilder = scene =>
			{
				screen = SceneKit.Add<CrossPromoScreen>(null);
				screen.gameObject.SetActive(false);
			};
			Boot();

			Assert.True(screen.Setup());
			screen.Show();
			Assert.True(screen.IsActive());
			Assert.True(SceneKit.Get<GameObject>(screen, "_iphoneView").activeSelf);
			Assert.False(SceneKit.Get<GameObject>(screen, "_ipadView").activeSelf);
			Assert.Equal(1024, SceneKit.Get<UITexture>(screen, "_iphoneTexture").mainTexture.width);
			screen.Close();
			Assert.False(screen.IsActive());
			// Once shown and closed, the same campaign is not set up again.
			Assert.False(screen.Setup());

			RemoteConfigServer.Set("CrossPromo", "{\"Id\":\"racing\",\"AppUrl\":\"market://details?id=com.example.racing\"}");
			// A new campaign from remote config lets Setup succeed again after one step.
			RemoteConfig.Initialize();
			UnityHost.Step();
			Assert.True(screen.Setup());
			screen.Show();
			screen.ShowApp();

			Assert.Equal("market://details?id=com.example.racing", Application.LastOpenedUrl);
			Assert.False(screen.IsActive());
			Assert.False(screen.Setup());
			// The first campaign is logged as displayed and then dismissed, the second as
			// displayed and then accepted.
			Assert.Equal(new[] { "crosspromo:display stunts", "crosspromo:dismiss stunts", "crosspromo:display racing", "crosspromo:accept racing" }, Events());
		}

		[Fact]
		public void J36_CustomerSupport()
		{
			Iap.Initialized = false;
			CustomerSupport.Initialize("pilot-7");
			// With Iap not initialized, Initialize makes no Init call to the support wrapper.
			Assert.DoesNotContain(UnityHost.AndroidCalls, c => c.Method == "Init");

			Boot();
			Assert.True(WaitFor(() => Iap.Initialized));
			CustomerSupport.Initialize("pilot-7");
			CustomerSupport.SetTicketExtraData(new Dictionary<string, object> { { "coins", App.User.SoftCurrency } });
			CustomerSupport.Show("options");

			List<AndroidCall> calls = UnityHost.AndroidCalls.Where(c => c.ClassName == "com.bribevel.libs.support.unity.CustomerSupportWrapper").ToList();
			Assert.Equal(new[] { ".ctor", "Init", "RegisterTicketMetadataProvider", "ShowHelp" }, calls.Select(c => c.Method));
			Assert.Equal(new object[] { "support-api-key", "support-app-id", "pilot-7" }, calls[1].Args.Skip(2));
			Assert.Equal("coins", calls[2].Args[0]);
			// The metadata value is an object exposing an operation method, and invoking it
			// returns 500.
			Assert.Equal(500, calls[2].Args[1].GetType().GetMethod("operation").Invoke(calls[2].Args[1], null));
			Assert.Equal("com.unity3d.player.UnityPlayer.currentActivity", calls[3].Args[0].ToString());
			Assert.Equal("options", calls[3].Args[1]);
		}
	}
}
