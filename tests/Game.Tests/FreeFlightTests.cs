/*
 * Tests of free-flight levels, run end to end in one game process. Each test builds a scene
 * through LevelScenes.FreeFlightScene with a callback that adds airfields, balloons, air currents
 * or a streaming partition. Play then boots the game, opens the first region's free-flight
 * mission, and waits until the level and HUD are up. Assertions read private fields through
 * SceneKit and step the host until a condition holds. Each wait has a frame limit, so a condition
 * that never holds fails the assertion instead of hanging. Reboot between halves checks what
 * survives a save and restart, and a last theory drives the object pool's destroy queue directly.
 */
using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.LevelScenes;

namespace Game.Tests
{
	public class FreeFlightTests : GameTest
	{

		/// <summary>
		/// Evaluated on every access, so after Reboot it resolves against the reloaded App.User.
		/// </summary>
		private static MissionData FreeFlight
		{
			get { return App.User.Regions[0].FreeFlight.Mission; }
		}

		// Two airfields on one runway, 250 m apart, each spawning the airplane facing the other (or only the southern one).
		private static void Airfields(FreeFlightController free) { Airfields(free, 2); }

		/// <summary>
		/// Take(count) keeps the list order, so a count of 1 builds only the southern field. Each
		/// field's trigger box is 60 by 20 by 120, centred at its z, and its spawn point sits 0.6 m
		/// up.
		/// </summary>
		private static void Airfields(FreeFlightController free, int count)
		{
			// Each tuple is the name, the z position and the yaw in degrees.
			foreach (var spot in new[] { ("South", 0f, 0f), ("North", 250f, 180f) }.Take(count)) {
				MissionSpot field = Zone<MissionSpot>(free, new Vector3(0f, 0f, spot.Item2), new Vector3(60f, 20f, 120f), spot.Item1);
				field.AirplaneSpawnPoint.position = new Vector3(0f, 0.6f, spot.Item2);
				field.AirplaneSpawnPoint.rotation = Quaternion.Euler(0f, spot.Item3, 0f);
			}
		}

		/// <summary>
		/// The selected airplane has to exist in the inventory, or First throws and the test fails
		/// before the level loads. SelectedLevel is set before PlayLevel, and one extra frame runs
		/// after the HUD appears.
		/// </summary>
		private void Play(string airplane = null)
		{
			UnityHost.SetAcceleration(new Vector3(0f, 0f, -1f));
			Boot();
			if (airplane != null) App.User.SelectedAirplane = App.User.Inventory.GetItemsData<AirplaneData>().First(a => a.UniqueId == airplane);
			App.User.Regions.SelectedLevel = FreeFlight;
			App.PlayLevel(FreeFlight);
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600));
			UnityHost.Step();
		}

		private static Transform Offers
		{
			// Each child of the grid is one offer row whose UILabel text ends with the reward.
			get { return SceneKit.Get<Transform>(Screen<FreeFlightMissionScreen>("_freeFlightMissionScreen"), "_grid"); }
		}

		[Fact]
		public void J28_FreeFlight()
		{
			// Each field has a passenger for the other, and the Cub has one seat.
			System.Action<FreeFlightController> airfields = free => {
				Airfields(free);
				// Sets one passenger on each field, so each field offers exactly one job.
				foreach (MissionSpot spot in free.GetComponentsInChildren<MissionSpot>()) SceneKit.Set(spot, "_passengers", 1);
			};
			FreeFlightScene("FreeFlight_R0", airfields);
			Play();
			var missions = Screen<FreeFlightMissionScreen>("_freeFlightMissionScreen");
			Assert.True(UnityHost.RunUntil(() => missions.gameObject.activeInHierarchy, 600));
			// One job, to the other field 250 m away: 25 coins at 100 a kilometre.
			Assert.Equal(1, Offers.childCount);
			string offer = Offers.GetChild(0).GetComponent<UILabel>().text;
			// The leading space keeps a reward such as 125 from matching.
			Assert.EndsWith(" 25", offer);
			// Single needs exactly one field to contain the airplane. The boxes span z -60 to 60
			// and 190 to 310, so they cannot both hold it.
			string start = Object.FindObjectsOfType<MissionSpot>().Single(s => s.GetComponent<Collider>().bounds.Contains(Plane.Position)).name;
			// The save goes to DataPath, which Reboot keeps, so the second half plays from the
			// saved state.
			App.SaveGame();
			Reboot();
			// Registered again before PlayLevel loads the scene in the new run.
			FreeFlightScene("FreeFlight_R0", airfields);
			// 1990 + 25 = 2015, so finishing the job crosses the threshold that the popup at the
			// end reports.
			App.User.SoftCurrency = 1990;
			App.User.Regions.SelectedLevel = FreeFlight;
			App.PlayLevel(FreeFlight);
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600));
			missions = Screen<FreeFlightMissionScreen>("_freeFlightMissionScreen");
			Assert.True(missions.gameObject.activeInHierarchy);
			// The last offer matches the one saved, and the airplane spawns at the same field, so
			// both the job and the position came through the restart.
			Assert.Equal(offer, Offers.GetChild(Offers.childCount - 1).GetComponent<UILabel>().text);
			Assert.True(Object.FindObjectsOfType<MissionSpot>().Single(s => s.name == start).GetComponent<Collider>().bounds.Contains(Plane.Position));
			UnityHost.ClickUI(Offers.GetChild(Offers.childCount - 1).gameObject);
			var free = Object.FindObjectOfType<FreeFlightController>();
			Assert.True(free.IsObjectiveActive());
			// The job runs from the field where the airplane stands to the other one.
			Assert.Equal(start, free.GetObjective().From.name);
			Assert.NotEqual(start, free.GetObjective().MissionSpot.name);
			Assert.False(missions.gameObject.activeInHierarchy);
			Assert.Equal("+1", Text(Hud, "_passengerFluxLabel"));
			int coins = App.User.SoftCurrency, xp = App.User.XP;
			// A throttle of 0.3 taxis along the runway until the airplane is within 40 m of the
			// target on z. The objective ends only after the throttle is cut and the brakes are
			// on.
			Throttle(0.3f);
			MissionSpot target = free.GetObjective().MissionSpot;
			Assert.True(UnityHost.RunUntil(() => Mathf.Abs(Plane.Position.z - target.transform.position.z) < 40f, 3600));
			Throttle(0f);
			Hud.ToggleBrakes();
			Assert.True(UnityHost.RunUntil(() => !free.IsObjectiveActive(), 1800));
			Assert.Equal(Airplane.State.Landed, Plane.GetCurrentState());
			Assert.Equal(coins + 25, App.User.SoftCurrency);
			Assert.Equal(xp + 50, App.User.XP);
			Assert.Equal("+25", Text(Hud, "_missionCompletedRewardLabel"));
			// The reward took the balance over the Cessna's 2,000 coins: the game tells the player.
			UnityHost.RunSeconds(2.5f);
			var popup = Object.FindObjectOfType<ScreenController>().GetScreen<InfoPopupScreen>();
			Assert.True(popup.IsActive());
			Assert.Equal("PopupTitlePilot", Text(popup, "_title"));
			Assert.EndsWith(" in Countryside?", Text(popup, "_message"));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J29_BalloonsAndAirCurrents()
		{
			// The glider starts 300 m up, moving along +z at 30 m/s. The balloon is 5 m higher and
			// 40 m ahead. The current's box spans z 400 to 1000 and y 0 to 600.
			FreeFlightScene("FreeFlight_R0", free => {
				Airfields(free);
				SceneKit.Set(free.AirplaneStart, "_airplaneSnapshot", InAir(new Vector3(0f, 300f, 0f), 30f));
				var balloons = SceneKit.Add<BalloonManager>(null);
				SceneKit.Set(Zone<Balloon>(balloons, new Vector3(0f, 305f, 40f), new Vector3(40f, 40f, 10f)), "_placeRadius", 0f);
				var currents = SceneKit.Add<PushUpAirCurrents>(null);
				SceneKit.Set(Zone<PushUpAirTrigger>(currents, new Vector3(0f, 300f, 700f), new Vector3(200f, 600f, 600f)), "_placeRadius", 0f);
			});
			Play("glider");
			// The glider starts in the air and meets the balloon while the level fades in.
			Assert.True(UnityHost.RunUntil(() => App.User.TotalLoons == 1, 300));
			// 600 is the balance after one balloon, checked again after the restart below.
			Assert.Equal(600, App.User.SoftCurrency);
			Assert.Equal("+100", Text(Hud, "_gainedCashLabel"));
			Assert.Equal("+5 XP", Text(Hud, "_gainedXpLabel"));
			// Hides the wind indicator so the next wait can only pass when the game shows it again
			// on entering the current.
			SceneKit.Get<GameObject>(Hud, "_gliderWind").SetActive(false);
			Assert.True(UnityHost.RunUntil(() => Shown(Hud, "_gliderWind"), 1800));
			UnityHost.RunSeconds(4f);
			Assert.True(Plane.Aircraft.GetRateOfClimbFPM() > 3000f);
			Assert.True(UnityHost.RunUntil(() => !Shown(Hud, "_gliderWind"), 1800));
			Assert.Empty(UnityHost.Exceptions);
			// Quit and Reboot reload the user from the data folder, and the balloon, coins and XP
			// must match.
			UnityHost.Quit();
			Reboot();
			Assert.Equal(1, App.User.TotalLoons);
			Assert.Equal(600, App.User.SoftCurrency);
			Assert.Equal(5, App.User.XP);
		}

		[Fact]
		public void J30_SceneryStreaming()
		{
			// Created outside the scene callback so the test can count the live instances in its
			// regions.
			var data = ScriptableObject.CreateInstance<SpaceSubdivisionData>();
			FreeFlightScene("FreeFlight_R0", free => {
				Airfields(free, 1);
				var tree = new GameObject("Tree");
				tree.SetActive(false);
				// Spans z -200 to 2800 in one column of six 500 m regions.
				data.Bounds = new Bounds(new Vector3(0f, 0f, 1300f), new Vector3(500f, 4000f, 3000f));
				data.RegionsX = 1;
				data.RegionsZ = 6;
				// Region z is centred at z*500+50, so region 0 spans -200 to 300 and region 2
				// spans 800 to 1300. Its 15 trees run from z*500-190 to z*500+230, 30 m apart.
				data.Regions = Enumerable.Range(0, 6).Select(z => new SpaceSubdivisionData.SubdivisionRegion(new Bounds(new Vector3(0f, 0f, z * 500f + 50f), new Vector3(500f, 4000f, 500f))) {
					Elements = Enumerable.Range(0, 15).Select(i => new SpaceSubdivisionData.SubdivisionElement(tree, new Vector3(100f, 0f, z * 500f - 190f + i * 30f), Quaternion.identity)).ToList()
				}).ToList();
				SceneKit.Set(SceneKit.Add<SpacePartition>(null), "_subdivisionData", data);
				SceneKit.Add<Framework.SceneGameObjectPool>(null);
			});
			Play();
			// Both fields lie in the first of six 500 m regions from z -200: it and its neighbour are in.
			Assert.Equal(new[] { 15, 15, 0, 0, 0, 0 }, Instances(data));
			Throttle(1f);
			int[] last = Instances(data);
			// Each frame at most 10 instances may appear and at most 10 may go, summed over all
			// regions. The flight must reach z 1100 within 120 s of game time.
			while (Plane.Position.z < 1100f) {
				UnityHost.Step();
				int[] now = Instances(data);
				Assert.InRange(now.Zip(last, (a, b) => Mathf.Max(a - b, 0)).Sum(), 0, 10);
				Assert.InRange(now.Zip(last, (a, b) => Mathf.Max(b - a, 0)).Sum(), 0, 10);
				last = now;
				Assert.True(Time.time < 120f);
			}
			UnityHost.RunFrames(10);
			// At z 1100 the airplane is in region 2, so regions 1 to 3 hold trees and region 0 has
			// been released.
			Assert.Equal(new[] { 0, 15, 15, 15, 0, 0 }, Instances(data));
			Assert.Empty(UnityHost.Exceptions);

			// A navigator's first call in the first region, with no regions around it, gives that region.
			var navigator = new SpaceSubdivisionNavigator(data);
			bool changed = false;
			navigator.EventRegionsChanged += () => changed = true;
			navigator.UpdateSurroundingRegions(new Vector3(100f, 0f, 0f), 0, out var regions);
			Assert.True(changed);
			Assert.Equal(new[] { data.Regions[0] }, regions);
		}

		// The pool takes back every object queued for destruction, with or without collider queues, even after one that it
		// did not make.
		[Theory]
		[InlineData(false)]
		[InlineData(true)]
		public void PoolTakesBackEveryDestroyedObject(bool colliderQueues)
		{
			var pool = new Framework.GameObjectPool(null, colliderQueues);
			var rock = new GameObject("Rock");
			var instance = (GameObject)pool.Instantiate(rock);
			pool.Destroy(new GameObject("Stranger"));
			pool.Destroy(instance);
			// The first Process is expected to throw on the object the pool did not make. The
			// second call must still take back the instance queued after it and file it under the
			// rock it was made from.
			Assert.Throws<UnityException>(() => pool.Process());
			pool.Process();
			Assert.False(instance.activeSelf);
			Assert.True(pool.Contains(rock));
		}

		/// <summary>
		/// Counts, per region and in the order of data.Regions, the elements whose instance
		/// currently exists.
		/// </summary>
		private static int[] Instances(SpaceSubdivisionData data)
		{
			return data.Regions.Select(r => r.Elements.Count(e => e.Instance != null)).ToArray();
		}
	}
}
