/*
 * Builds level scenes for the tests. FreeFlightScene and MissionScene register a builder that runs
 * only for the named scene and passes other names on to the builder registered before it. Each
 * builder lays down the common objects and then hands the level's controller to the test's
 * callback. Common sets the static Level, and the accessors below read private fields through
 * SceneKit from it, so they work only once a scene has been built.
 */
using System;
using System.Linq;
using UnityEngine;

namespace Game.Tests
{
	// The objects of a level scene, built from the scene hook: camera, ground, tips, the UI with the level controller and its
	// screens, the airplane spawner, the map bounds, and the mission's or free flight's own objects.
	internal static class LevelScenes
	{
		/// <summary>
		/// Reassigned each time Common runs, so it points at the most recently built level.
		/// </summary>
		public static LevelController Level;

		public static void MissionScene(string scene, Action<MissionController> build)
		{
			Set(scene, () => {
				Common();
				var mission = SceneKit.Add<MissionController>(null);
				SceneKit.Set(mission, "_endCutseneCameraPosition", null);
				// The mission's airplane spawns at the origin, 0.6 m above the ground's top
				// surface.
				mission.AirplaneSpawnPoint.position = new Vector3(0f, 0.6f, 0f);
				build(mission);
			});
		}

		public static void FreeFlightScene(string scene, Action<FreeFlightController> build)
		{
			Set(scene, () => {
				Common();
				build(SceneKit.Add<FreeFlightController>(null));
			});
		}

		/// <summary>
		/// Builders are chained, and the newest is checked first, so registering the same scene
		/// name again replaces what it builds.
		/// </summary>
		private static void Set(string scene, Action build)
		{
			Action<string> previous = UnityHost.SceneBuilder;
			UnityHost.SceneBuilder = name => { if (name == scene) build(); else previous?.Invoke(name); };
		}

		// A trigger zone (on the layer raycasts skip) of the given size at a position.
		public static T Zone<T>(Component parent, Vector3 position, Vector3 size, string name = null) where T : Component
		{
			T zone = SceneKit.Add<T>(parent, name);
			zone.transform.position = position;
			var box = zone.gameObject.AddComponent<BoxCollider>();
			box.size = size;
			box.isTrigger = true;
			zone.gameObject.layer = 2;
			return zone;
		}

		public static Airplane.AirplaneSnapshot InAir(Vector3 position, float speed)
		{
			// Only the third vector carries the speed, along +z, and the state is Flying, so the
			// airplane begins in the air rather than on the ground.
			return new Airplane.AirplaneSnapshot(position, Vector3.zero, new Vector3(0f, 0f, speed), Vector3.zero, Airplane.State.Flying, position.y);
		}

		private static void Common()
		{
			var camera = new GameObject("Main Camera") { tag = "MainCamera" };
			camera.AddComponent<Camera>();
			var ground = new GameObject("Ground");
			// A 10 m thick box centred at y -5 puts the ground's top surface at y 0, 40 km across.
			ground.transform.position = new Vector3(0f, -5f, 0f);
			ground.AddComponent<BoxCollider>().size = new Vector3(40000f, 10f, 40000f);
			// Added only when absent, so building a scene again in the same run keeps a single tip
			// manager.
			if (UnityEngine.Object.FindObjectOfType<TipSystemManager>() == null) SceneKit.Add<TipSystemManager>(null);
			SceneKit.Add<AirplaneSpawner>(null);
			Zone<MapBounds>(null, Vector3.zero, new Vector3(20000f, 4000f, 20000f));

			var ui = SceneKit.Add<UIRoot>(null);
			var screens = SceneKit.Add<ScreenController>(ui);
			SceneKit.Add<InfoPopupScreen>(screens).gameObject.SetActive(false);
			Level = SceneKit.Add<LevelController>(screens);
			Level.gameObject.AddComponent<AudioSource>();
			// The throttle bar starts at zero and forwards each change to the HUD's
			// ThrottleSliderChanged, which is the path Throttle relies on.
			HudScreen hud = SceneKit.Get<HudScreen>(Level, "_hudScreen");
			var throttle = SceneKit.Get<UIProgressBar>(hud, "_throttleBar");
			throttle.value = 0f;
			throttle.onChange.Add(new EventDelegate(hud, "ThrottleSliderChanged"));
			var radar = SceneKit.Get<RadarUIController>(SceneKit.Get<MissionRadar>(hud, "_radar"), "_radarUI");
			SceneKit.Get<GameObject>(radar, "_radarIcon").AddComponent<UISprite>();
			SceneKit.Set(radar, "_alertTweener", SceneKit.Add<TweenAlpha>(radar));
			var complete = SceneKit.Get<MissionCompleteScreen>(Level, "_missionCompleteScreen");
			complete.gameObject.AddComponent<AudioSource>();
			SceneKit.Get<GameObject>(complete, "_xpBackgroundBar").AddComponent<UIWidget>();
			foreach (string star in new[] { "_star1", "_star2", "_star3" }) SceneKit.Get<UIWidget>(complete, star).gameObject.AddComponent<AudioSource>();
			// Both level-up popups, the complete screen's and the level's, get the same parts and
			// start hidden.
			foreach (LevelUpPopup popup in new[] { SceneKit.Get<LevelUpPopup>(complete, "_levelUpPopup"), SceneKit.Get<LevelUpPopup>(Level, "_levelUpPopup") }) {
				popup.gameObject.AddComponent<AudioSource>();
				popup.gameObject.AddComponent<TweenAlpha>();
				SceneKit.Get<GameObject>(popup, "_badge").AddComponent<UITexture>();
				popup.gameObject.SetActive(false);
			}
			// Every level screen starts inactive, so a test that waits for one to be active sees
			// the game open it.
			foreach (string screen in new[] { "_hudScreen", "_pauseScreen", "_missionCompleteScreen", "_missionFailScreen", "_warningOutOfBounds", "_warningMaxAltitude", "_freeFlightMissionScreen" })
				SceneKit.Get<Component>(Level, screen).gameObject.SetActive(false);
		}

		public static T Screen<T>(string field) where T : Component { return SceneKit.Get<T>(Level, field); }
		public static HudScreen Hud { get { return Screen<HudScreen>("_hudScreen"); } }
		// Moves the HUD's throttle slider, which hands the change to the HUD as the scene's slider does.
		public static void Throttle(float value) { SceneKit.Get<UIProgressBar>(Hud, "_throttleBar").value = value; }
		public static Airplane Plane { get { return SceneKit.Get<Airplane>(Level, "_airplane"); } }
		public static string Text(Component owner, string label) { return SceneKit.Get<UILabel>(owner, label).text; }
		/// <summary>
		/// Accepts a field holding either a GameObject or a Component. It reads activeInHierarchy,
		/// so an object under a hidden parent counts as hidden.
		/// </summary>
		public static bool Shown(Component owner, string field)
		{
			object o = SceneKit.Get<object>(owner, field);
			return (o as GameObject ?? ((Component)o).gameObject).activeInHierarchy;
		}
	}
}
