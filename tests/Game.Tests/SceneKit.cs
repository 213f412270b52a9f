using System;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Game.Tests
{
	// Builds a scene's objects for a test, from the scene hook: an object with its component, and for each serialized
	// field that would hold a widget or child object in the real scene and is left empty, a child object of its own.
	internal static class SceneKit
	{
		private const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		// Loads a scene built by the given builder (the game's own scene loads are built by UnityHost.SceneBuilder).
		public static void Load(string name, Action build)
		{
			Action<string> previous = UnityHost.SceneBuilder;
			UnityHost.SceneBuilder = scene => { if (scene == name) build(); else previous?.Invoke(scene); };
			SceneManager.LoadScene(name);
			UnityHost.Step();
		}

		public static T Add<T>(Component parent, string name = null) where T : Component
		{
			return (T)Add(typeof(T), parent != null ? parent.transform : null, name ?? typeof(T).Name, 0);
		}

		private static Component Add(Type type, Transform parent, string name, int depth)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			Component component = type == typeof(Transform) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
			if (depth < 4) Wire(component, depth);
			return component;
		}

		private static void Wire(Component component, int depth)
		{
			for (Type t = component.GetType(); !IsEngineBase(t); t = t.BaseType) {
				foreach (FieldInfo f in t.GetFields(Fields)) {
					bool serialized = f.IsPublic || f.GetCustomAttribute<SerializeField>() != null;
					if (!serialized || f.IsInitOnly || f.IsNotSerialized || f.GetValue(component) is UnityEngine.Object o && o) continue;
					if (f.FieldType == typeof(GameObject)) f.SetValue(component, Add(typeof(Transform), component.transform, f.Name, depth + 1).gameObject);
					else if (f.FieldType == typeof(Transform) || typeof(Component).IsAssignableFrom(f.FieldType) && !f.FieldType.IsAbstract)
						f.SetValue(component, Add(f.FieldType, component.transform, f.Name, depth + 1));
				}
			}
		}

		private static bool IsEngineBase(Type t)
		{
			return t == null || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(Transform) || t == typeof(UnityEngine.Object) || t == typeof(object);
		}

		public static void Set(object target, string field, object value)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(field, Fields);
				if (f != null) { f.SetValue(target, value); return; }
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}

		public static T Get<T>(object target, string field)
		{
			for (Type t = target.GetType(); t != null; t = t.BaseType) {
				FieldInfo f = t.GetField(field, Fields);
				if (f != null) return (T)f.GetValue(target);
			}
			throw new ArgumentException(target.GetType().Name + " has no field " + field);
		}
	}
}
