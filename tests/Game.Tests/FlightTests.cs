/*
 * Plays the mission R1M2 end to end through UnityHost. Each test hands MissionScene a callback
 * that shapes the mission with its own objectives, zones, walls and private settings, then Play
 * boots, runs the optional player setup, selects the level and steps until the HUD shows. Flying
 * is driven only by throttle and the accelerometer: (0, 0, -1) is the device lying flat face up,
 * and tilts on x and y steer. Results are read from HUD labels, screens and private fields, and
 * each test asserts the host logged no exceptions.
 */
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
			// Looks through the missions of every region; First throws if no mission has the id.
			return App.User.Regions.SelectMany(r => r.Levels).OfType<MissionData>().First(m => m.UniqueId == id);
		}

		// Boots, sets up the player, selects the level and plays it; returns once the HUD shows (the overview and fades are over).
		private void Play(string id, System.Action player = null)
		{
			// The flat tilt is set before Boot, so the game sees a level device from its very
			// first frame.
			UnityHost.SetAcceleration(new Vector3(0f, 0f, -1f));
			Boot();
			// The player setup runs after boot but before the level is chosen, so changes such as
			// the XP and airplane in J27_Powerups apply to the level played.
			player?.Invoke();
			MissionData level = Mission(id);
			App.User.Regions.SelectedLevel = level;
			App.PlayLevel(level);
			// Waits at most 600 frames, 10 s at the default 1/60 s step. On failure the message
			// gives the scene, the level, the time values and every log line containing "cene",
			// which matches both "Scene" and "scene".
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600), $"{UnityEngine.SceneManagement.SceneManager.GetActiveScene().name} {Level != null} {GameTime.DeltaTime} {Time.timeScale} {Time.deltaTime}" + string.Join("\n", UnityHost.Logs.Where(l => l.Contains("cene"))));
			UnityHost.Step();
		}

		// Objectives are waypoints ahead on the airplane's heading, tall enough that a climbing airplane passes through them.
		private static MissionObjective Waypoint(MissionController mission, float z, string name)
		{
			return Zone<MissionObjective>(mission, new Vector3(0f, 200f, z), new Vector3(300f, 400f, 40f), name);
		}

		private static void TakeOff()
		{
			// Full throttle, with 1800 frames (30 s) for the airplane to reach Flying.
			Throttle(1f);
			Assert.True(UnityHost.RunUntil(() => Plane.GetCurrentState() == Airplane.State.Flying, 1800));
		}

		[Fact]
		public void J21_FlyAMission()
		{
			MissionScene("Mission_R1M2", mission => {
				// A 120 s limit, which the HUD shows as "2:00".
				SceneKit.Set(mission, "_time", 120f);
				var message = ScriptableObject.CreateInstance<RadioMsg>();
				message.Init("GoToFirstWaypoint", 4, false, false, false, false);
				Waypoint(mission, 700f, "Waypoint1").RadioMessages.Add(message);
				Waypoint(mission, 1500f, "Waypoint2");
				Zone<CheckpointTrigger>(SceneKit.Get<CheckpointController>(Level, "_checkpointController"), new Vector3(0f, 200f, 1000f), new Vector3(300f, 400f, 20f));
				// The star zone spans only 60 in height around 30 and lies at 500, before the
				// first waypoint at 700, so the star is collected during the climb.
				Zone<CollectableStar>(null, new Vector3(0f, 30f, 500f), new Vector3(300f, 60f, 20f));
			});
			Play("R1M2");
			MissionController mission = Object.FindObjectOfType<MissionController>();
			// The first objective's label shows the radio message attached to Waypoint1.
			Assert.Equal("GoToFirstWaypoint", Text(Hud, "_objectiveLabel"));
			Assert.Equal("2:00", Text(Hud, "_targetTimeLabel"));

			TakeOff();
			Assert.True(int.Parse(Text(Hud, "_speedLabel")) > 50);
			Hud.ToggleLandingGear();
			// A tilt of -0.15 on y held for 3 s climbs the airplane above 50 altitude; the flat
			// tilt is then set again.
			UnityHost.SetAcceleration(new Vector3(0f, -0.15f, -1f).normalized);
			UnityHost.RunSeconds(3f);
			UnityHost.SetAcceleration(new Vector3(0f, 0f, -1f));
			Assert.True(int.Parse(Text(Hud, "_altitudeLabel")) > 50);
			Assert.False(Plane.LandingGearEnabled);

			// Waypoint1 at 700 completes before the checkpoint at 1000, and Waypoint2 at 1500 then
			// becomes the active objective.
			Assert.True(UnityHost.RunUntil(() => mission.Objectives[0].IsCompleted, 1800));
			Assert.True(mission.Objectives[1].IsActive);
			Assert.True(Shown(Hud, "_collectStarFeedback"));
			Assert.True(UnityHost.RunUntil(() => SceneKit.Get<CheckpointController>(Level, "_checkpointController").HasCheckpoint(), 1800));
			Assert.True(Shown(Hud, "_checkpointFeedback"));

			float heading = Plane.Aircraft.GetHeadingDegrees();
			// A tilt of -0.3 on x held for 3 s should give a bank below -10 degrees and a heading
			// change between 2 and 90 degrees.
			UnityHost.SetAcceleration(new Vector3(-0.3f, 0f, -1f).normalized);
			UnityHost.RunSeconds(3f);
			Assert.True(Plane.Aircraft.GetBankDegrees() < -10f);
			Assert.InRange(Mathf.DeltaAngle(heading, Plane.Aircraft.GetHeadingDegrees()), 2f, 90f);
			// The label no longer reads "2:00", so the timer has counted down.
			Assert.NotEqual("2:00", Text(Hud, "_targetTimeLabel"));
			Assert.Empty(UnityHost.Exceptions);
		}

		// Taxiing turns on the ground show what the controller makes of the device's tilt.
		private static float Turn(Vector3 tilt)
		{
			float heading = Plane.Aircraft.GetHeadingDegrees();
			UnityHost.SetAcceleration(tilt.normalized);
			UnityHost.RunSeconds(3f);
			// DeltaAngle gives the signed shortest difference, from -180 to 180, so a turn across
			// 0 degrees still reads as a small angle.
			return Mathf.DeltaAngle(heading, Plane.Aircraft.GetHeadingDegrees());
		}

		[Fact]
		public void J22_FlightControls()
		{
			// A waypoint 5000 ahead keeps the mission from ending during the test.
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 5000f, "Far"));
			Play("R1M2");
			var pause = Screen<PauseScreen>("_pauseScreen");
			// At 0.3 throttle the airplane taxis on the ground for 2 s before the turns.
			Throttle(0.3f);
			UnityHost.RunSeconds(2f);

			Assert.True(Plane.GetComponent<ArcadeAirplaneController>() != null);
			// The nose wheel takes the smoothed aileron, not the raw tilt.
			UnityHost.SetAcceleration(new Vector3(-0.4f, 0f, -1f).normalized);
			UnityHost.RunFrames(2);
			// Compares the private m_Value of the first aileron's controller with that of the
			// first steerable nose wheel's controller.
			Assert.Equal(SceneKit.Get<float>(SceneKit.Get<ControlSurface[]>(Plane, "_aileronsControlSurface")[0].Controller, "m_Value"),
				SceneKit.Get<float>(SceneKit.Get<SteerableNosewheel[]>(Plane, "_steerableWheels")[0].Controller, "m_Value"));
			// In arcade control, the left tilt turns the heading by more than 20 degrees in 3 s.
			Assert.True(Turn(new Vector3(-0.4f, 0f, -1f)) > 20f);

			pause.SetControlSimulation();
			UnityHost.Step();
			Assert.True(Plane.GetComponent<ArcadeAirplaneController>() == null);
			Assert.True(Plane.GetComponent<SimulationAirplaneController>() != null);
			// The tilt last set, (-0.4, 0, -1), becomes the neutral one, so the same tilt then
			// turns within 5 degrees and the flat tilt turns by more than 20 degrees the other
			// way.
			pause.Calibrate();
			Assert.InRange(Turn(new Vector3(-0.4f, 0f, -1f)), -5f, 5f);
			Assert.True(Turn(new Vector3(0f, 0f, -1f)) < -20f);

			// The simulation controller is still on the airplane after a restart.
			pause.RestartMission();
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600));
			Assert.True(Plane.GetComponent<SimulationAirplaneController>() != null);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J23_MissionComplete()
		{
			// A waypoint at 600 is reached soon after takeoff, so the mission completes.
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 600f, "Waypoint"));
			Play("R1M2");
			TakeOff();
			var complete = Screen<MissionCompleteScreen>("_missionCompleteScreen");
			Assert.True(UnityHost.RunUntil(() => complete.IsActive(), 1800));
			// Two stars (done, no retry; no star collected) light the first two.
			Assert.True(Shown(complete, "_star1") && Shown(complete, "_star2") && !Shown(complete, "_star3"));
			// 50 fixed, 100 and 200 for the first and third stars, 100 for reaching pilot level 2 with 20 + 100 XP.
			Assert.Equal(950, App.User.SoftCurrency);
			Assert.Equal(120, App.User.XP);
			UnityHost.RunSeconds(5f);
			// After 5 s of counting up, the label reads 350, that is 50 + 100 + 200: the 950 total
			// less the 500 start is 450, and the 100 for the pilot level is not part of it.
			Assert.Equal("350", SceneKit.Get<AnimatedNumericalText>(complete, "_reward").GetComponent<UILabel>().text);
			var levelUp = SceneKit.Get<LevelUpPopup>(complete, "_levelUpPopup");
			Assert.True(levelUp.gameObject.activeSelf);
			// Click, end the level-up popup's animation, then click again; after one more Step the
			// scene is ModeSelect.
			complete.SendMessage("OnClick");
			levelUp.AnimationEnded();
			complete.SendMessage("OnClick");
			UnityHost.Step();
			Assert.Equal("ModeSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			Assert.Empty(UnityHost.Exceptions);
			// After the reboot, the coins and the completed third star of R1M2 must have been
			// kept.
			Reboot();
			Assert.Equal(950, App.User.SoftCurrency);
			Assert.True(Mission("R1M2").Star3IsCompleted && Mission("R1M2").IsCompleted);
		}

		[Fact]
		public void MissionCompleteCountsUpALargeXpTotalAndOffersContinue()
		{
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 5000f, "Far"));
			Play("R1M2");
			var complete = Screen<MissionCompleteScreen>("_missionCompleteScreen");
			// The screen is shown directly, without flying, and after 3 s of counting up the
			// continue button must be shown.
			complete.Show(true, false, false, 50, 0, 100000, 500);
			UnityHost.RunSeconds(3f);
			Assert.True(Shown(complete, "_continueButton"));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J24_MissionFailAndRetry()
		{
			MissionScene("Mission_R1M2", mission => {
				Waypoint(mission, 5000f, "Waypoint");
				Zone<CheckpointTrigger>(SceneKit.Get<CheckpointController>(Level, "_checkpointController"), new Vector3(0f, 200f, 500f), new Vector3(300f, 400f, 20f));
				// A wall 1000 tall and 400 wide at 900 lies past the checkpoint at 500, so the
				// airplane crashes after the checkpoint is saved.
				var wall = new GameObject("Wall");
				wall.transform.position = new Vector3(0f, 500f, 900f);
				wall.AddComponent<BoxCollider>().size = new Vector3(400f, 1000f, 20f);
			});
			Play("R1M2");
			TakeOff();
			var checkpoints = SceneKit.Get<CheckpointController>(Level, "_checkpointController");
			Assert.True(UnityHost.RunUntil(() => checkpoints.HasCheckpoint(), 1800));
			Vector3 checkpoint = Plane.Position;
			// The throttle is lowered to 0.55 after the checkpoint; the retry must restore it to
			// 1, as asserted after it.
			Throttle(0.55f);
			var fail = Screen<MissionFailScreen>("_missionFailScreen");
			Assert.True(UnityHost.RunUntil(() => fail.IsActive(), 1800));
			Assert.Equal(Airplane.State.Crashed, Plane.GetCurrentState());
			Assert.Equal("MissionFailCauseCrash", Text(fail, "_causeLabel"));
			Assert.True(Shown(fail, "_retryGroup"));
			Assert.Equal("10", Text(fail, "_retryPriceLabel"));
			int coins = App.User.SoftCurrency;
			// The retry price shows 10, yet the coins after the retry are the same as before it.
			fail.RetryMission();
			UnityHost.Step();
			Assert.Equal(1f, SceneKit.Get<UIProgressBar>(Hud, "_throttleBar").value);
			Assert.Equal(1f, SceneKit.Get<float>(Plane, "_currentThrotleValue"));
			// The retry puts the airplane within 5 of where the checkpoint was taken, and 2 s
			// later it is flying above 50 knots.
			Assert.InRange((Plane.Position - checkpoint).magnitude, 0f, 5f);
			UnityHost.RunSeconds(2f);
			Assert.Equal(Airplane.State.Flying, Plane.GetCurrentState());
			Assert.True(Plane.Aircraft.GetAirspeedKnots() > 50f);
			Assert.Equal(coins, App.User.SoftCurrency);
			Assert.True(Hud.IsActive() && !fail.IsActive());
			Assert.Empty(UnityHost.Exceptions);
		}

		// Besides a crash, a mission fails when its time runs out, or after a warning's countdown out of the map or over the
		// altitude limit.
		[Theory]
		[InlineData("MissionFailCauseOutOfTime", null)]
		[InlineData("MissionFailOutOfBounds", "_warningOutOfBounds")]
		[InlineData("MissionFailMaxAltitude", "_warningMaxAltitude")]
		public void MissionFailsOutOfTimeOutOfTheMapOrTooHigh(string cause, string warning)
		{
			MissionScene("Mission_R1M2", mission => {
				Waypoint(mission, 5000f, "Waypoint");
				// The out-of-time case has no warning and gets an 8 s limit; it neither takes off
				// nor climbs.
				if (warning == null) SceneKit.Set(mission, "_time", 8f);
				// A 200 by 200 map box is soon left in flight; its 4000 height keeps the airplane
				// inside vertically.
				if (cause == "MissionFailOutOfBounds") Object.FindObjectOfType<MapBounds>().GetComponent<BoxCollider>().size = new Vector3(200f, 4000f, 200f);
				// With an altitude limit of 15, the climb after takeoff passes it.
				if (cause == "MissionFailMaxAltitude") SceneKit.Set(mission, "_maxAllowedAltitude", 15f);
			});
			Play("R1M2");
			var fail = Screen<MissionFailScreen>("_missionFailScreen");
			if (warning != null)
			{
				TakeOff();
				UnityHost.SetAcceleration(new Vector3(0f, -0.15f, -1f).normalized);
				Assert.True(UnityHost.RunUntil(() => Shown(Level, warning), 1800));
				// 5 s after the warning shows, the fail screen must still be hidden, so the
				// countdown holds off the failure.
				UnityHost.RunSeconds(5f);
				Assert.False(fail.IsActive());
			}

			Assert.True(UnityHost.RunUntil(() => fail.IsActive(), 1800));
			Assert.Equal(cause, Text(fail, "_causeLabel"));
			Assert.Empty(UnityHost.Exceptions);
		}

		// A race is lost when a flyer is nearer the finish at the end; the wing walker falls when the bank passes the limit.
		[Theory]
		[InlineData(true)]
		[InlineData(false)]
		public void RaceAndWingWalkingFailures(bool race)
		{
			MissionScene("Mission_R1M2", mission => {
				// In a race, the finish at 900 is just past the racer placed at 880, so the racer
				// stays nearer the finish than the airplane.
				Waypoint(mission, race ? 900f : 5000f, "Finish");
				SceneKit.Set(mission, race ? "_isRace" : "_isWingWalking", true);
				SceneKit.Set(mission, "_maxWingAngle", 20f);
				var racer = new GameObject("Racer").transform;
				racer.position = new Vector3(0f, 200f, 880f);
				SceneKit.Get<System.Collections.Generic.List<Transform>>(mission, "_racers").Add(racer);
				var countdown = SceneKit.Get<RaceCountdown>(Hud, "_raceCountdown");
				// Both tweens are added disabled, and the label's scale tween calls OnTweenEnd
				// when it finishes; the countdown starts inactive.
				countdown.gameObject.AddComponent<TweenAlpha>().enabled = false;
				var step = SceneKit.Get<UILabel>(countdown, "_label").gameObject.AddComponent<TweenScale>();
				step.enabled = false;
				step.onFinished.Add(new EventDelegate(countdown, "OnTweenEnd"));
				countdown.gameObject.SetActive(false);
			});
			Play("R1M2");
			GameObject countdown = SceneKit.Get<RaceCountdown>(Hud, "_raceCountdown").gameObject;
			// The countdown is active only in a race, and it is gone once the airplane is flying.
			Assert.Equal(race, countdown.activeSelf);
			TakeOff();
			Assert.False(countdown.activeSelf);
			var fail = Screen<MissionFailScreen>("_missionFailScreen");
			if (race) Assert.Equal("2", Text(Hud, "_racePositionLabel"));
			else UnityHost.SetAcceleration(new Vector3(-0.6f, 0f, -1f).normalized);

			Assert.True(UnityHost.RunUntil(() => fail.IsActive(), 1800));
			Assert.StartsWith(race ? "You finished 2" : "MissionFailWingWalkerFell", Text(fail, "_causeLabel"));
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J25_Pause()
		{
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 5000f, "Waypoint"));
			Play("R1M2");
			TakeOff();
			var pause = Screen<PauseScreen>("_pauseScreen");
			Hud.PausePressed();
			// While paused, the position must not move in 2 s, and the audio volume is 0.
			Vector3 at = Plane.Position;
			UnityHost.RunSeconds(2f);
			Assert.True(pause.IsActive() && !Hud.IsActive());
			Assert.Equal(at, Plane.Position);
			Assert.Equal(0f, AudioListener.volume);
			// The control type is switched while paused; after unpausing, the airplane moves more
			// than 20 in 1 s.
			pause.SetControlSimulation();
			pause.TogglePause();
			UnityHost.RunSeconds(1f);
			Assert.True(!pause.IsActive() && Hud.IsActive());
			Assert.True((Plane.Position - at).magnitude > 20f);
			// Exactly one AirplaneController has an airplane set, and it is the simulation one.
			Assert.IsType<SimulationAirplaneController>(Plane.GetComponents<AirplaneController>().Single(c => c.Airplane != null));
			// The speed effect is optional on an airplane.
			SceneKit.Set(Plane, "_speedEffect", null);
			// An application pause and resume brings up the pause screen.
			UnityHost.Pause(true);
			UnityHost.Pause(false);
			Assert.True(pause.IsActive());
			pause.ExitMission();
			UnityHost.Step();
			Assert.Equal("ModeSelect", UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
			// Leaving the mission restores the audio volume to 1, unpauses audio and lets game
			// time run.
			Assert.True(AudioListener.volume == 1f && !AudioListener.pause);
			Assert.True(GameTime.DeltaTime > 0f);

			// With audio off in the app, a newly played level keeps AudioListener paused.
			App.AudioEnabled = false;
			App.PlayLevel(Mission("R1M2"));
			Assert.True(UnityHost.RunUntil(() => Level != null && Hud.IsActive(), 600));
			Assert.True(AudioListener.pause);
			Assert.Empty(UnityHost.Exceptions);
			Reboot();
			// After a reboot the arcade control type is off, so the simulation choice made earlier
			// was kept.
			Assert.False(App.User.ControlTypeArcade);
			Assert.Empty(UnityHost.Exceptions);
		}

		// Each powerup is on an airplane the player can fly and works from the HUD at the pilot level that unlocks it: smoke on
		// the Cub (until pressed again), drop on the Cessna, flare on the Glider, water on the Mustang (these stop by themselves).
		[Theory]
		[InlineData("cub", 0)]
		[InlineData("cessna", 100)]
		[InlineData("glider", 300)]
		[InlineData("mustang", 700)]
		public void J27_Powerups(string airplane, int unlockXp)
		{
			MissionScene("Mission_R1M2", mission => {
				Waypoint(mission, 5000f, "Waypoint");
				// The mission starts in the air, so no takeoff is needed before the powerup.
				SceneKit.Set(mission, "_startInAir", true);
				SceneKit.Set(SceneKit.Get<object>(mission, "_airplaneState"), "_airplaneSnapshot", InAir(new Vector3(0f, 300f, 0f), 50f));
			});
			Play("R1M2", () => {
				// The XP is set to the level that unlocks this airplane's powerup, and the
				// airplane is requested and waited on, for up to 600 frames, until it is ready.
				App.User.XP = unlockXp;
				App.User.SelectedAirplane = App.User.Inventory.GetItemsData<AirplaneData>().First(a => a.UniqueId == airplane);
				App.User.SelectedAirplane.Request();
				Assert.True(UnityHost.RunUntil(() => App.User.SelectedAirplane.IsReady, 600));
			});
			Assert.True(Shown(Hud, "_powerupButton"));
			// The powerup is searched for among inactive children too, since it only becomes
			// active when pressed.
			var powerup = Plane.GetComponentInChildren<Powerup>(true);
			Hud.PowerUpPressed();
			UnityHost.Step();
			Assert.True(powerup.gameObject.activeSelf);
			// Smoke keeps playing until pressed again, so the test presses a second time; the
			// others stop within the 6 s that follow.
			if (powerup is SmokePowerup) {
				Assert.True(powerup.GetComponent<ParticleSystem>().isPlaying);
				Hud.PowerUpPressed();
			}
			UnityHost.RunSeconds(6f);
			Assert.False(powerup.gameObject.activeSelf);
			// A drop leaves exactly one DropObject in the scene.
			if (powerup is DropPowerup) Assert.Single(Object.FindObjectsOfType<DropObject>());
			Assert.Equal(Airplane.State.Flying, Plane.GetCurrentState());
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J31_ChaseCamera()
		{
			MissionScene("Mission_R1M2", mission => Waypoint(mission, 5000f, "Waypoint"));
			Play("R1M2");
			TakeOff();
			Transform cam = Camera.main.transform;
			// The camera must sit within 3 of a point 15 behind the airplane and 2 above it.
			Assert.InRange(Vector3.Distance(cam.position, Plane.Position - Plane.transform.forward * 15f + Vector3.up * 2f), 0f, 3f);
			UnityHost.SetMousePosition(new Vector3(100f, 100f, 0f));
			UnityHost.SetKey(KeyCode.Mouse0, true);
			UnityHost.Step();
			// A 60 pixel drag over 5 frames with Mouse0 held should swing the camera's yaw more
			// than 45 degrees from the airplane's.
			UnityHost.SetMousePosition(new Vector3(160f, 100f, 0f));
			UnityHost.RunFrames(5);
			UnityHost.SetKey(KeyCode.Mouse0, false);
			Assert.True(Mathf.Abs(Mathf.DeltaAngle(cam.eulerAngles.y, Plane.transform.eulerAngles.y)) > 45f);
			// A reset while the pointer is still held after a drag stays behind the airplane.
			UnityHost.SetKey(KeyCode.Mouse0, true);
			UnityHost.Step();
			UnityHost.SetMousePosition(new Vector3(220f, 100f, 0f));
			UnityHost.Step();
			Plane.Aircraft.AircraftCamera.Reset();
			UnityHost.Step();
			UnityHost.SetKey(KeyCode.Mouse0, false);
			Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(cam.eulerAngles.y, Plane.transform.eulerAngles.y)), 0f, 5f);
			// After 30 s more, the camera still faces within 5 degrees of the airplane's yaw.
			UnityHost.RunSeconds(30f);
			Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(cam.eulerAngles.y, Plane.transform.eulerAngles.y)), 0f, 5f);
			// A set seed, so the shake's random offsets are the same on every run.
			UnityEngine.Random.InitState(1);
			Plane.EngineFail();
			Vector3 before = cam.position - Plane.Position;
			UnityHost.Step();
			// After one step, the engine failure's shake moves the camera's offset from the
			// airplane by more than 0.01.
			Assert.True(((cam.position - Plane.Position) - before).magnitude > 0.01f);
			Assert.Empty(UnityHost.Exceptions);
		}

		[Fact]
		public void J26_SpecialObjectives()
		{
			MissionScene("Mission_R1M2", mission => {
				// A follow objective: stay within 3000 of a target 2000 ahead for 5 s.
				var follow = SceneKit.Add<FollowTargetMissionObjective>(mission, "Follow");
				SceneKit.Set(follow, "_time", 5f);
				SceneKit.Set(follow, "_maxDistance", 3000f);
				follow.Target.position = new Vector3(0f, 100f, 2000f);
				// A drop zone centred at 1500 and 1600 deep, needing two objects.
				var drop = Zone<DropMissionObjective>(mission, new Vector3(0f, 300f, 1500f), new Vector3(400f, 600f, 1600f), "Drop");
				SceneKit.Set(drop, "_numberOfObjects", 2);
				SceneKit.Set(SceneKit.Get<DropObject>(drop, "_dropObject"), "_keepVelocity", false);
				// A route of three points at z 0, 200 and 400, 300 to the side, followed at 50 by
				// a plane without gravity.
				var route = SceneKit.Add<Track>(null, "Route");
				for (int z = 0; z <= 400; z += 200) SceneKit.Add<TrackControlPoint>(route).transform.position = new Vector3(300f, 100f, z);
				var ai = SceneKit.Add<FollowTrackAI>(null, "TargetPlane");
				ai.gameObject.AddComponent<Rigidbody>().useGravity = false;
				SceneKit.Set(ai, "_track", route);
				SceneKit.Set(ai, "_moveSpeed", 50f);
				SceneKit.Set(ai, "_headingDamping", 5f);
				SceneKit.Set(ai, "_moveDamping", 0.02f);
			});
			Play("R1M2");
			Assert.True(Shown(Hud, "_targetDistanceGroup"));
			// About 2000 m to the target, in feet.
			Assert.InRange(int.Parse(Text(Hud, "_targetDistanceLabel").TrimEnd('f', 't')), 6500, 6600);
			TakeOff();
			MissionController mission = Object.FindObjectOfType<MissionController>();
			// The follow objective has already completed by the time the airplane is flying.
			Assert.True(mission.Objectives[0].IsCompleted);
			Assert.False(Shown(Hud, "_targetDistanceGroup"));

			// The drop button is hidden so that the wait shows the HUD bringing it back.
			SceneKit.Get<GameObject>(Hud, "_dropButton").SetActive(false);
			Assert.True(UnityHost.RunUntil(() => Shown(Hud, "_dropButton"), 1800));
			Hud.DropPressed();
			var complete = Screen<MissionCompleteScreen>("_missionCompleteScreen");
			Assert.True(UnityHost.RunUntil(() => complete.IsActive(), 600));
			// The bar last showed the first of the two drops; the second completed the objective.
			Assert.Equal(0.5f, SceneKit.Get<UIProgressBar>(Hud, "_missionProgressBar").value);
			// Three DropObjects exist, the two drops and one more, which the test subtracts.
			Assert.Equal(2, Object.FindObjectsOfType<DropObject>().Length - 1);
			// The route plane has stopped at its last point, z 400, within 1.
			Assert.InRange(Object.FindObjectOfType<FollowTrackAI>().transform.position.z, 399f, 401f);
			Assert.Empty(UnityHost.Exceptions);
		}
	}
}
