// Stand-in for Unity's player loop internals: which objects are live, the lifecycle messages and their order, and destruction.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	internal static class Lifecycle
	{
		private static readonly List<GameObject> s_Live = new List<GameObject>();
		private static readonly List<Component> s_Pending = new List<Component>();
		private static readonly List<KeyValuePair<Object, float>> s_DestroyQueue = new List<KeyValuePair<Object, float>>();
		private static readonly Dictionary<string, MethodInfo> s_Methods = new Dictionary<string, MethodInfo>();
		private static int s_LoadDepth;
		internal static bool CreatingAssets;

		internal static void Register(GameObject go) { s_Live.Add(go); }
		internal static List<GameObject> LiveObjects() { return s_Live.Where(g => !g.m_Destroyed).ToList(); }
		internal static IEnumerable<MonoBehaviour> LiveBehaviours()
		{
			foreach (GameObject go in LiveObjects())
				foreach (Component c in go.m_Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_Destroyed) yield return mb;
		}

		// Objects built together (a scene, an Instantiate) get Awake and OnEnable only once all of them exist.
		internal static void BeginLoad() { s_LoadDepth++; }
		internal static void EndLoad()
		{
			if (--s_LoadDepth > 0) return;
			while (s_Pending.Count > 0) {
				Component[] pending = s_Pending.ToArray();
				s_Pending.Clear();
				foreach (Component c in pending) Activate(c);
			}
		}
		internal static void ComponentAdded(Component c)
		{
			if (s_LoadDepth > 0) s_Pending.Add(c);
			else Activate(c);
		}
		private static void Activate(Component c)
		{
			if (c.m_Destroyed || c.gameObject.m_IsAsset || !c.gameObject.activeInHierarchy) return;
			if (!c.m_Awoken) {
				c.m_Awoken = true;
				Serialized.InitDefaults(c);
				Send(c, "Awake");
			}
			if (c is Behaviour b && b.enabled && !c.m_Destroyed && c.gameObject.activeInHierarchy) Send(c, "OnEnable");
		}

		internal static void ActivityChanged(GameObject go, bool nowActive)
		{
			var objects = new List<GameObject> { go };
			foreach (Transform child in go.transform.m_Children.ToArray()) CollectActive(child.gameObject, objects);
			foreach (GameObject g in objects)
				foreach (Component c in g.m_Components.ToArray()) {
					if (nowActive) {
						if (s_LoadDepth > 0) s_Pending.Add(c); else Activate(c);
					} else {
						if (c is Behaviour b && b.enabled && c.m_Awoken) Send(c, "OnDisable");
						if (c is MonoBehaviour mb) Coroutines.StopAll(mb);
					}
				}
		}
		private static void CollectActive(GameObject go, List<GameObject> result)
		{
			if (!go.m_ActiveSelf) return;
			result.Add(go);
			foreach (Transform child in go.transform.m_Children.ToArray()) CollectActive(child.gameObject, result);
		}
		internal static void ParentChanged(GameObject go, bool wasActive)
		{
			if (!go.m_IsAsset && wasActive != go.activeInHierarchy) ActivityChanged(go, !wasActive);
		}
		internal static void EnabledChanged(Behaviour b, bool value) { Send(b, value ? "OnEnable" : "OnDisable"); }

		internal static void RunStarts()
		{
			foreach (MonoBehaviour mb in LiveBehaviours().ToList())
				if (!mb.m_Started && mb.m_Awoken && mb.enabled && mb.gameObject.activeInHierarchy) {
					mb.m_Started = true;
					if (Send(mb, "Start") is IEnumerator routine && !mb.m_Destroyed && mb.gameObject.activeInHierarchy)
						Coroutines.Start(mb, routine, "Start");
				}
		}
		internal static void Broadcast(string message, object arg = null, bool onlyStarted = true)
		{
			foreach (MonoBehaviour mb in LiveBehaviours().ToList())
				if (!mb.m_Destroyed && mb.enabled && mb.gameObject.activeInHierarchy && (mb.m_Started || !onlyStarted))
					Send(mb, message, arg);
		}

		// Finds a message method by name, from the most derived class up, whatever its access.
		internal static MethodInfo Find(Type type, string name, int argCount)
		{
			string key = type.FullName + "." + name + "/" + argCount;
			if (s_Methods.TryGetValue(key, out MethodInfo found)) return found;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
					.FirstOrDefault(m => m.Name == name && m.GetParameters().Length == argCount && !m.IsGenericMethodDefinition);
			s_Methods[key] = found;
			return found;
		}
		internal static object Send(Object target, string name, object arg = null)
		{
			MethodInfo m = arg != null ? Find(target.GetType(), name, 1) ?? Find(target.GetType(), name, 0) : Find(target.GetType(), name, 0);
			if (m == null) return null;
			return Call(target, m, m.GetParameters().Length == 0 ? null : new[] { arg });
		}
		internal static object Call(object target, MethodInfo m, object[] args)
		{
			try {
				return m.Invoke(target, args);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e);
				return null;
			}
		}
		internal static bool SendByName(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = (arg != null ? Find(mb.GetType(), name, 1) : null) ?? Find(mb.GetType(), name, 0) ?? Find(mb.GetType(), name, 1);
			if (m == null) return false;
			Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
			return true;
		}
		internal static object InvokeByName(MonoBehaviour mb, string name, object arg)
		{
			MethodInfo m = (arg != null ? Find(mb.GetType(), name, 1) : null) ?? Find(mb.GetType(), name, 0);
			if (m == null) {
				Debug.LogError("Trying to Invoke method: " + mb.GetType().Name + "." + name + " couldn't be called.");
				return null;
			}
			return Call(mb, m, m.GetParameters().Length == 0 ? null : new[] { arg });
		}

		internal static void QueueDestroy(Object obj, float delay) { s_DestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay)); }
		internal static void ProcessDestroyQueue()
		{
			foreach (var entry in s_DestroyQueue.ToArray())
				if (entry.Value <= Time.time) {
					s_DestroyQueue.Remove(entry);
					if (entry.Key) DestroyNow(entry.Key);
				}
		}
		internal static void DestroyNow(Object obj)
		{
			if (obj.m_Destroyed) return;
			if (obj is GameObject go) {
				var all = new List<GameObject>();
				CollectAll(go, all);
				foreach (GameObject g in all)
					if (g.activeInHierarchy)
						foreach (Component c in g.m_Components.ToArray())
							if (c is Behaviour b && b.enabled && c.m_Awoken) Send(c, "OnDisable");
				foreach (GameObject g in all)
					foreach (Component c in g.m_Components.ToArray()) {
						if (c.m_Awoken) Send(c, "OnDestroy");
						if (c is MonoBehaviour mb) Coroutines.Remove(mb);
						c.m_Destroyed = true;
					}
				Transform parent = go.transform.parent;
				if (parent != null) parent.m_Children.Remove(go.transform);
				foreach (GameObject g in all) { g.m_Destroyed = true; s_Live.Remove(g); }
			} else if (obj is Component comp) {
				// Logs only the first sentence of the error Unity gives for this case; as in
				// Unity, the Transform and its GameObject stay in place.
				if (comp is Transform) { Debug.LogError("Can't destroy Transform component of '" + comp.name + "'."); return; }
				if (comp is Behaviour b && b.enabled && comp.m_Awoken && comp.gameObject.activeInHierarchy) Send(comp, "OnDisable");
				if (comp.m_Awoken) Send(comp, "OnDestroy");
				if (comp is MonoBehaviour mb) Coroutines.Remove(mb);
				comp.m_Destroyed = true;
				comp.gameObject.m_Components.Remove(comp);
			} else {
				if (obj is ScriptableObject) { Send(obj, "OnDisable"); Send(obj, "OnDestroy"); }
				obj.m_Destroyed = true;
			}
		}
		private static void CollectAll(GameObject go, List<GameObject> result)
		{
			result.Add(go);
			foreach (Transform child in go.transform.m_Children.ToArray()) CollectAll(child.gameObject, result);
		}

		// A single scene load destroys everything that was not kept with DontDestroyOnLoad, then builds the new scene.
		internal static void UnloadScene()
		{
			foreach (GameObject go in LiveObjects())
				if (!go.m_Destroyed && go.transform.parent == null && !go.m_DontDestroyOnLoad) DestroyNow(go);
		}
		internal static void Clear()
		{
			// The scene goes first, then what was kept across scenes; whatever their OnDestroy creates goes too.
			UnloadScene();
			for (int pass = 0; pass < 3 && s_Live.Any(g => !g.m_Destroyed); pass++)
				foreach (GameObject go in LiveObjects())
					if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
			s_Live.Clear();
			s_Pending.Clear();
			s_DestroyQueue.Clear();
			s_LoadDepth = 0;
		}
	}
}
