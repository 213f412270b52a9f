using System.Linq;
using UnityEngine;
using Xunit;
using static Game.Tests.LevelScenes;

namespace Game.Tests
{
	public class FlightTests : GameTest
	{
		private static MissionData Mission(string id)
		{
			return App.User.Regions.SelectMany(r => r.Levels).OfType<MissionData>().First(m => m.UniqueId == id);
		}

		// Boots, selects the level and plays it; returns once the HUD shows (the overview and fades are over).
		private void Play(string id)
		{
			UnityHost.SetAcceleration(new Vector3(0f, 0f, -1f));
			Boot();
			MissionData level = Mission(id);
			App.User.Regions.SelectedLevel = level;
			App.PlayLevel(level);
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600));
			UnityHost.Step();
		}

		private static void Log(object o) { System.IO.File.AppendAllText("/tmp/fl/log.txt", o + "\n"); }

		private static void Throttle(float value)
		{
			SceneKit.Get<UIProgressBar>(Hud, "_throttleBar").value = value;
			Hud.ThrottleSliderChanged();
		}

		// Objectives are waypoints ahead on the airplane's heading, tall enough that a climbing airplane passes through them.
		private static MissionObjective Waypoint(MissionController mission, float z, string name)
		{
			return Zone<MissionObjective>(mission, new Vector3(0f, 200f, z), new Vector3(300f, 400f, 40f), name);
		}

		private static void TakeOff()
		{
			Throttle(1f);
			Assert.True(UnityHost.RunUntil(() => Plane.GetCurrentState() == Airplane.State.Flying, 1800));
		}

		[Fact]
		public void J21_FlyAMission()
		{
			MissionScene("Mission_R1M2", mission => {
				SceneKit.Set(mission, "_time", 120f);
				var message = ScriptableObject.CreateInstance<RadioMsg>();
				message.Init("GoToFirstWaypoint", 4, false, false, false, false);
				Waypoint(mission, 700f, "Waypoint1").RadioMessages.Add(message);
				Waypoint(mission, 1500f, "Waypoint2");
				Zone<CheckpointTrigger>(SceneKit.Get<CheckpointController>(Level, "_checkpointController"), new Vector3(0f, 200f, 1000f), new Vector3(300f, 400f, 20f));
				Zone<CollectableStar>(null, new Vector3(0f, 30f, 500f), new Vector3(300f, 60f, 20f));
			});
			Play("R1M2");
			MissionController mission = Object.FindObjectOfType<MissionController>();
			Log("label [" + Text(Hud, "_objectiveLabel") + "] " + Text(Hud, "_targetTimeLabel"));
			Assert.Equal("GoToFirstWaypoint", Text(Hud, "_objectiveLabel"));
			Assert.Equal("2:00", Text(Hud, "_targetTimeLabel"));

			TakeOff();
			Assert.True(int.Parse(Text(Hud, "_speedLabel")) > 50);
			Hud.ToggleLandingGear();
			UnityHost.SetAcceleration(new Vector3(0f, -0.15f, -1f).normalized);
			UnityHost.RunSeconds(3f);
			UnityHost.SetAcceleration(new Vector3(0f, 0f, -1f));
			Log($"pos {Plane.Position} state {Plane.GetCurrentState()} kt {Plane.Aircraft.GetAirspeedKnots()} hud {Text(Hud, "_speedLabel")} alt {Text(Hud, "_altitudeLabel")} obj {Text(Hud, "_objectiveLabel")}");
			Assert.True(int.Parse(Text(Hud, "_altitudeLabel")) > 50);
			Assert.False(Plane.LandingGearEnabled);

			Assert.True(UnityHost.RunUntil(() => mission.Objectives[0].IsCompleted, 1800));
			Assert.True(mission.Objectives[1].IsActive);
			Assert.True(Shown(Hud, "_collectStarFeedback"));
			Assert.True(UnityHost.RunUntil(() => SceneKit.Get<CheckpointController>(Level, "_checkpointController").HasCheckpoint(), 1800));
			Assert.True(Shown(Hud, "_checkpointFeedback"));

			float heading = Plane.Aircraft.GetHeadingDegrees();
			UnityHost.SetAcceleration(new Vector3(-0.3f, 0f, -1f).normalized);
			UnityHost.RunSeconds(3f);
			Log($"pos {Plane.Position} state {Plane.GetCurrentState()} kt {Plane.Aircraft.GetAirspeedKnots()} hdg {heading} -> {Plane.Aircraft.GetHeadingDegrees()} bank {Plane.Aircraft.GetBankDegrees()} time {Text(Hud, "_targetTimeLabel")}");
			foreach (var e in UnityHost.Exceptions) Log(e);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J23_MissionComplete()
		{
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 600f, "Waypoint"));
			Play("R1M2");
			TakeOff();
			var complete = Screen<MissionCompleteScreen>("_missionCompleteScreen");
			Assert.True(UnityHost.RunUntil(() => complete.IsActive(), 1800));
			UnityHost.RunSeconds(8f);
			Log($"coins {App.User.SoftCurrency} xp {App.User.XP} reward {SceneKit.Get<AnimatedNumericalText>(complete, "_reward").GetComponent<UILabel>()?.text}");
			foreach (var e in UnityHost.Exceptions) Log(e);
			Assert.Empty(UnityHost.Exceptions);
		}
	}
}
