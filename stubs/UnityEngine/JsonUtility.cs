// Stand-in for Unity's JsonUtility: JSON by reflection over the fields Unity serializes (public or [SerializeField]), with nested
// [Serializable] classes, arrays and List<T>, enums as numbers and UnityEngine.Object references as {"instanceID":N}.
using System;
using System.Buffers;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace UnityEngine
{
	public static class JsonUtility
	{
		private const int k_MaxDepth = 10;

		public static string ToJson(object obj) { return ToJson(obj, false); }
		public static string ToJson(object obj, bool prettyPrint)
		{
			if (obj == null) return string.Empty;
			CheckTarget(obj);
			var buffer = new ArrayBufferWriter<byte>();
			var options = new JsonWriterOptions { Indented = prettyPrint, IndentSize = 4, NewLine = "\n", Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
			using (var writer = new Utf8JsonWriter(buffer, options)) WriteObject(writer, obj, 0);
			return Encoding.UTF8.GetString(buffer.WrittenSpan);
		}

		public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }
		public static object FromJson(string json, Type type)
		{
			if (type == null) throw new ArgumentNullException(nameof(type));
			if (string.IsNullOrEmpty(json)) return type.IsValueType ? Activator.CreateInstance(type) : null;
			if (type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type))
				throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
			object obj = Serialized.New(type);
			Overwrite(json, obj);
			return obj;
		}
		public static void FromJsonOverwrite(string json, object objectToOverwrite)
		{
			if (objectToOverwrite == null) throw new ArgumentNullException(nameof(objectToOverwrite));
			if (string.IsNullOrEmpty(json)) return;
			CheckTarget(objectToOverwrite);
			Overwrite(json, objectToOverwrite);
		}

		private static void CheckTarget(object obj)
		{
			if (obj is Object && !(obj is MonoBehaviour) && !(obj is ScriptableObject))
				throw new ArgumentException("JsonUtility only supports plain classes and structures, MonoBehaviour and ScriptableObject.");
		}

		// The serialized fields less the engine's own state on Object subclasses (MonoBehaviour, ScriptableObject).
		private static IEnumerable<FieldInfo> Fields(Type type)
		{
			return Serialized.Fields(type).Where(f => !(f.DeclaringType.Assembly == typeof(Object).Assembly && typeof(Object).IsAssignableFrom(f.DeclaringType)));
		}
		private static bool IsList(Type t) { return t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>); }

		private static void WriteObject(Utf8JsonWriter w, object obj, int depth)
		{
			w.WriteStartObject();
			if (depth <= k_MaxDepth) {
				if (obj is ISerializationCallbackReceiver receiver) receiver.OnBeforeSerialize();
				foreach (FieldInfo f in Fields(obj.GetType())) {
					w.WritePropertyName(f.Name);
					WriteValue(w, f.FieldType, f.GetValue(obj), depth);
				}
			}
			w.WriteEndObject();
		}

		private static void WriteValue(Utf8JsonWriter w, Type t, object value, int depth)
		{
			if (typeof(Object).IsAssignableFrom(t)) {
				w.WriteStartObject();
				w.WriteNumber("instanceID", value is Object o && o ? o.GetInstanceID() : 0);
				w.WriteEndObject();
			}
			else if (t == typeof(string)) w.WriteStringValue((string)value ?? string.Empty);
			else if (t == typeof(bool)) w.WriteBooleanValue((bool)value);
			else if (t.IsEnum) w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			else if (t == typeof(float) || t == typeof(double)) {
				double d = Convert.ToDouble(value, CultureInfo.InvariantCulture);
				if (double.IsNaN(d) || double.IsInfinity(d)) w.WriteStringValue(d.ToString(CultureInfo.InvariantCulture));
				else if (t == typeof(float)) w.WriteNumberValue((float)value);
				else w.WriteNumberValue(d);
			}
			else if (t == typeof(ulong)) w.WriteNumberValue((ulong)value);
			else if (t == typeof(char)) w.WriteNumberValue((int)(char)value);
			else if (t.IsPrimitive) w.WriteNumberValue(Convert.ToInt64(value, CultureInfo.InvariantCulture));
			else if (t.IsArray || IsList(t)) {
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				w.WriteStartArray();
				if (value != null) foreach (object item in (IList)value) WriteValue(w, element, item, depth + 1);
				w.WriteEndArray();
			}
			else WriteObject(w, value ?? Serialized.New(t), depth + 1);
		}

		private static void Overwrite(string json, object target)
		{
			JsonDocument doc;
			try { doc = JsonDocument.Parse(json, new JsonDocumentOptions { AllowTrailingCommas = true, CommentHandling = JsonCommentHandling.Skip }); }
			catch (JsonException e) { throw new ArgumentException("JSON parse error: " + e.Message); }
			using (doc) {
				if (doc.RootElement.ValueKind != JsonValueKind.Object) throw new ArgumentException("JSON must represent an object type.");
				ReadObject(doc.RootElement, target);
			}
		}

		private static void ReadObject(JsonElement e, object target)
		{
			FieldInfo[] fields = Fields(target.GetType()).ToArray();
			foreach (JsonProperty p in e.EnumerateObject()) {
				FieldInfo f = fields.FirstOrDefault(x => x.Name == p.Name);
				if (f != null) f.SetValue(target, Read(p.Value, f.FieldType, f.GetValue(target)));
			}
			if (target is ISerializationCallbackReceiver receiver) receiver.OnAfterDeserialize();
		}

		// A value of the wrong JSON kind leaves the field as it was.
		private static object Read(JsonElement e, Type t, object existing)
		{
			JsonValueKind kind = e.ValueKind;
			if (typeof(Object).IsAssignableFrom(t))
				return kind == JsonValueKind.Object && e.TryGetProperty("instanceID", out JsonElement id) && id.TryGetInt32(out int n) ? FindObject(n, t) : existing;
			if (t == typeof(string)) return kind == JsonValueKind.String ? e.GetString() : kind == JsonValueKind.Number ? e.GetRawText() : existing;
			if (t == typeof(bool)) return kind == JsonValueKind.True || kind == JsonValueKind.False ? e.GetBoolean() : kind == JsonValueKind.Number ? e.GetDouble() != 0 : existing;
			if (t.IsEnum) {
				if (kind == JsonValueKind.Number && e.TryGetInt64(out long l)) return Enum.ToObject(t, l);
				return kind == JsonValueKind.String && Enum.TryParse(t, e.GetString(), out object parsed) ? parsed : existing;
			}
			if (t.IsPrimitive) {
				if (kind == JsonValueKind.String && (t == typeof(float) || t == typeof(double)) && double.TryParse(e.GetString(), NumberStyles.Float, CultureInfo.InvariantCulture, out double s))
					return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
				if (kind != JsonValueKind.Number) return existing;
				if (t == typeof(float) || t == typeof(double)) return Convert.ChangeType(e.GetDouble(), t, CultureInfo.InvariantCulture);
				if (t == typeof(ulong)) return e.TryGetUInt64(out ulong u) ? u : existing;
				if (t == typeof(char)) return (char)e.GetInt32();
				long whole = e.TryGetInt64(out long i) ? i : (long)e.GetDouble();
				return Convert.ChangeType(whole, t, CultureInfo.InvariantCulture);
			}
			if (t.IsArray || IsList(t)) {
				if (kind != JsonValueKind.Array) return existing;
				Type element = t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
				var items = e.EnumerateArray().Select(x => Read(x, element, element.IsValueType ? Activator.CreateInstance(element) : null)).ToList();
				IList result = t.IsArray ? Array.CreateInstance(element, items.Count) : (IList)Activator.CreateInstance(t);
				for (int k = 0; k < items.Count; k++) if (t.IsArray) result[k] = items[k]; else result.Add(items[k]);
				return result;
			}
			if (kind != JsonValueKind.Object) return existing;
			object value = existing ?? Serialized.New(t);
			ReadObject(e, value);
			return value;
		}

		/// <summary>
		/// Only live GameObjects and their components are searched, so the instance ID of a
		/// ScriptableObject, an asset or an inactive-scene object reads back as null here, unlike
		/// Unity, which resolves any loaded object by its instance ID.
		/// </summary>
		private static Object FindObject(int instanceID, Type t)
		{
			if (instanceID == 0) return null;
			foreach (GameObject go in Lifecycle.LiveObjects()) {
				if (go.GetInstanceID() == instanceID) return t.IsInstanceOfType(go) ? go : null;
				foreach (Component c in go.m_Components)
					if (c.GetInstanceID() == instanceID) return t.IsInstanceOfType(c) ? c : null;
			}
			return null;
		}
	}
}
