/*
 * Checks the game's start through UnityHost. A full boot should land in the Home scene with the ad
 * providers registered and a new profile, and booting only BuildInfo's assembly should give its
 * version and build number. Two smaller tests step frames to check the runtime pieces the game
 * builds on: a typed coroutine's value after a cancel, and the FPS counter's wait in unscaled
 * time.
 */
using System.Collections;
using System.Linq;
using BRIBEVEL;
using BRIBEVEL.Core;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

namespace Game.Tests
{
	public class BootTests : GameTest
	{
		[Fact]
		public void J1_Boot()
		{
			Boot();

			Assert.Equal("Home", SceneManager.GetActiveScene().name);
			Assert.Contains("9 providers registered: admob, adspot, inmobi, unityads, mopub, adcolony, applovin, chartboost, ironsource", UnityHost.Logs);
			Assert.Contains("New profile: 500 coins", UnityHost.Logs);
			Assert.Equal(2, App.User.Regions.Count);
			Assert.Equal(500, App.User.SoftCurrency);
			Assert.Equal("cub", App.User.SelectedAirplane.UniqueId);
			Assert.True(App.User.Inventory.Contains(App.User.SelectedAirplane));
			Assert.Equal(4, App.User.Inventory.GetItemsData<AirplaneData>().Count());
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J3_BuildInfo()
		{
			// Only the RuntimeInitializeOnLoadMethod methods of BuildInfo's assembly run, so the
			// stored LastRunBuildNumber shows that the boot alone records it.
			UnityHost.Boot(typeof(BuildInfo).Assembly);

			Assert.Equal("1.4.2", BuildInfo.AppVersion);
			Assert.Equal("318", BuildInfo.BuildNumber);
			Assert.Equal("318", PlayerPrefs.GetString("LastRunBuildNumber"));
		}

		private class Runner : MonoBehaviour { }

		/// <summary>
		/// The first yield is null, so the 3 only comes on a later resume; the test expects one
		/// Step to reach it.
		/// </summary>
		private static IEnumerator Lives() { yield return null; yield return 3; }

		[Fact]
		public void ATypedCoroutineCancelledAfterItsValueKeepsIt()
		{
			Coroutine<int> lives = new GameObject("Runner").AddComponent<Runner>().StartCoroutine<int>(Lives());
			UnityHost.Step();

			// The value has already arrived, so the cancel must leave IsCancelled false and Value
			// at 3.
			lives.Cancel();

			Assert.False(lives.IsCancelled);
			Assert.Equal(3, lives.Value);
		}

		// The FPS counter plugin's wait lasts its seconds of unscaled time from when it is made, also with the game paused.
		[Fact]
		public void FpsCounterWaitLastsItsUnscaledSeconds()
		{
			var wait = new CodeStage.AdvancedFPSCounter.WaitForSecondsUnscaled(1f);
			// With timeScale at 0, scaled time stands still, so only unscaled time can end the
			// wait.
			Time.timeScale = 0f;
			UnityHost.RunSeconds(0.5f);
			Assert.True(wait.keepWaiting);
			// 0.5 s plus 0.6 s is 1.1 s of unscaled time, which is past the 1 s wait; after 0.5 s
			// alone it is still waiting.
			UnityHost.RunSeconds(0.6f);
			Assert.False(wait.keepWaiting);
		}
	}
}
