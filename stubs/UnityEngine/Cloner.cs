// Stand-in for Unity's serialization rules and Instantiate: which fields are serialized, and a deep copy that remaps references inside the copied hierarchy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	internal static class Serialized
	{
		private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();

		// Fields Unity would serialize on this type: public or [SerializeField], not static, not [NonSerialized],
		// of a serializable type. Engine types (this assembly) keep all of their non-[NonSerialized] state.
		internal static FieldInfo[] Fields(Type type)
		{
			if (s_Fields.TryGetValue(type, out FieldInfo[] cached)) return cached;
			var result = new List<FieldInfo>();
			for (Type t = type; t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)) {
					if (f.IsNotSerialized || f.IsInitOnly && f.DeclaringType.Assembly != typeof(Object).Assembly) continue;
					bool engine = f.DeclaringType.Assembly == typeof(Object).Assembly;
					if (!engine && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
					if (!engine && !IsSerializable(f.FieldType)) continue;
					if (engine && typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					result.Add(f);
				}
			return s_Fields[type] = result.ToArray();
		}

		internal static bool IsSerializable(Type t)
		{
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t)) return true;
			// A jagged array or a list of lists counts as serializable here, because the element
			// type is tested by this same method; Unity does not serialize nested containers.
			if (t.IsArray) return t.GetArrayRank() == 1 && IsSerializable(t.GetElementType());
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return IsSerializable(t.GetGenericArguments()[0]);
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsAbstract || t.IsInterface || t.IsGenericType) return false;
			if (t.Assembly == typeof(Object).Assembly) return t.IsValueType || t.IsSerializable;
			return t.IsSerializable;
		}

		// Deserialized objects never hold a null serialized string, array, list or serializable class, as in Unity.
		internal static void InitDefaults(object obj, int depth = 0)
		{
			if (depth > 7) return;
			foreach (FieldInfo f in Fields(obj.GetType())) {
				Type t = f.FieldType;
				if (f.DeclaringType.Assembly == typeof(Object).Assembly || t.IsValueType || typeof(Object).IsAssignableFrom(t) || f.GetValue(obj) != null) continue;
				if (t == typeof(string)) f.SetValue(obj, string.Empty);
				else if (t.IsArray) f.SetValue(obj, Array.CreateInstance(t.GetElementType(), 0));
				else {
					object value = New(t);
					if (!t.IsGenericType) InitDefaults(value, depth + 1);
					f.SetValue(obj, value);
				}
			}
		}

		internal static object New(Type t)
		{
			if (t.IsValueType) return Activator.CreateInstance(t);
			ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
			return ctor != null ? ctor.Invoke(null) : RuntimeHelpers.GetUninitializedObject(t);
		}
	}

	internal static class Cloner
	{
		internal static Object Clone(Object original, Vector3? position, Quaternion? rotation, Transform parent, bool worldSpace)
		{
			if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
			if (!(original is GameObject) && !(original is Component)) {
				var copy = (Object)Serialized.New(original.GetType());
				var map = new Dictionary<object, object> { { original, copy } };
				CopyFields(original, copy, map);
				copy.name = original.name + "(Clone)";
				if (copy is ScriptableObject) { Lifecycle.Send(copy, "Awake"); Lifecycle.Send(copy, "OnEnable"); }
				return copy;
			}
			GameObject srcRoot = original as GameObject ?? ((Component)original).gameObject;
			var objects = new Dictionary<object, object>();
			GameObject root;
			Lifecycle.BeginLoad();
			try {
				bool assets = Lifecycle.CreatingAssets;
				Lifecycle.CreatingAssets = false;
				try { root = CopyHierarchy(srcRoot, objects); } finally { Lifecycle.CreatingAssets = assets; }
				foreach (var pair in objects.ToArray())
					if (pair.Key is Component src && !(src is Transform)) CopyFields(src, pair.Value, objects);
				root.name = srcRoot.name + "(Clone)";
				if (parent != null) root.transform.SetParent(parent, worldSpace && !position.HasValue);
				if (position.HasValue) root.transform.position = position.Value;
				if (rotation.HasValue) root.transform.rotation = rotation.Value;
			} finally {
				Lifecycle.EndLoad();
			}
			return (Object)objects[original];
		}

		private static GameObject CopyHierarchy(GameObject src, Dictionary<object, object> map)
		{
			var go = new GameObject(src.name);
			map[src] = go;
			map[src.transform] = go.transform;
			go.m_ActiveSelf = src.m_ActiveSelf;
			go.tag = src.tag;
			go.layer = src.layer;
			go.hideFlags = src.hideFlags;
			go.transform.localPosition = src.transform.localPosition;
			go.transform.localRotation = src.transform.localRotation;
			go.transform.localScale = src.transform.localScale;
			foreach (Component c in src.m_Components)
				if (!(c is Transform) && !c.m_Destroyed) map[c] = go.AddComponentInternal(c.GetType(), false);
			foreach (Transform child in src.transform.m_Children) {
				GameObject copy = CopyHierarchy(child.gameObject, map);
				copy.transform.SetParent(go.transform, false);
			}
			return go;
		}

		internal static void CopyFields(object src, object dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in Serialized.Fields(src.GetType()))
				f.SetValue(dst, CopyValue(f.GetValue(src), map));
			Serialized.InitDefaults(dst);
		}

		private static object CopyValue(object value, Dictionary<object, object> map)
		{
			if (value == null) return null;
			Type t = value.GetType();
			if (value is Object o) return map.TryGetValue(o, out object mapped) ? mapped : o;
			if (t.IsPrimitive || t.IsEnum || value is string) return value;
			if (value is Array array) {
				Array copy = Array.CreateInstance(t.GetElementType(), array.Length);
				for (int i = 0; i < array.Length; i++) copy.SetValue(CopyValue(array.GetValue(i), map), i);
				return copy;
			}
			if (value is IList list && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) {
				var copy = (IList)Activator.CreateInstance(t);
				foreach (object item in list) copy.Add(CopyValue(item, map));
				return copy;
			}
			if (t.IsValueType && t.Assembly == typeof(Object).Assembly) return value;
			if (!Serialized.IsSerializable(t)) return value;
			object clone = Serialized.New(t);
			CopyFields(value, clone, map);
			return clone;
		}
	}
}
