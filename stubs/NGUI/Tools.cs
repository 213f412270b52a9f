// Stand-in for NGUI's helpers: EventDelegate (inspector-wired callbacks), NGUITools, Localization, UICamera's raycast and UIEventListener.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

// A callback set in the inspector: a method by name on a target behaviour, or a delegate given in code.
[Serializable]
public class EventDelegate
{
	public delegate void Callback();

	[SerializeField] MonoBehaviour mTarget;
	[SerializeField] string mMethodName;
	public bool oneShot;
	[NonSerialized] Callback mCallback;

	public EventDelegate() { }
	public EventDelegate(Callback call) { mCallback = call; }
	public EventDelegate(MonoBehaviour target, string methodName) { mTarget = target; mMethodName = methodName; }

	public MonoBehaviour target { get { return mTarget; } set { mTarget = value; mCallback = null; } }
	public string methodName { get { return mMethodName; } set { mMethodName = value; mCallback = null; } }

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		if (mTarget == null || string.IsNullOrEmpty(mMethodName)) return false;
		MethodInfo m = Lifecycle.Find(mTarget.GetType(), mMethodName, 0);
		if (m == null) { Debug.LogError("Could not find method '" + mMethodName + "' on " + mTarget.GetType()); return false; }
		Lifecycle.Call(mTarget, m, null);
		return true;
	}

	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		for (int i = 0; i < list.Count; ) {
			EventDelegate del = list[i];
			if (del != null) {
				del.Execute();
				if (i >= list.Count) break;
				if (list[i] != del) continue;
				if (del.oneShot) { list.RemoveAt(i); continue; }
			}
			i++;
		}
	}
}

public static class NGUITools
{
	// Unlike GetComponentInParent, NGUI's walk also looks at inactive parents.
	public static T FindInParents<T>(GameObject go) where T : Component
	{
		if (go == null) return null;
		for (Transform t = go.transform; t != null; t = t.parent) {
			T comp = t.gameObject.GetComponent<T>();
			if (comp != null) return comp;
		}
		return null;
	}
	public static T FindInParents<T>(Transform trans) where T : Component { return trans == null ? null : FindInParents<T>(trans.gameObject); }
}

// Texts come from the TextAsset "Localization" in Resources (NGUI's CSV: a "KEY,English,..." header, then key,text rows);
// a key without text comes back as itself.
public static class Localization
{
	private static Dictionary<string, string> s_Texts;

	public static string Get(string key)
	{
		if (key == null) return null;
		if (s_Texts == null) s_Texts = Load();
		string text;
		if (Application.isMobilePlatform && s_Texts.TryGetValue(key + " Mobile", out text)) return text;
		return s_Texts.TryGetValue(key, out text) ? text : key;
	}

	private static Dictionary<string, string> Load()
	{
		var texts = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Localization");
		if (asset == null) return texts;
		List<List<string>> rows = ReadCsv(asset.text);
		for (int i = 0; i < rows.Count; i++) {
			List<string> row = rows[i];
			if (row.Count < 2 || row[0].Length == 0 || i == 0 && row[0] == "KEY") continue;
			texts[row[0]] = row[1].Replace("\\n", "\n");
		}
		return texts;
	}

	// Comma-separated fields; a quoted field may hold commas, line breaks and doubled quotes.
	private static List<List<string>> ReadCsv(string text)
	{
		var rows = new List<List<string>>();
		var row = new List<string>();
		var field = new StringBuilder();
		bool quoted = false;
		for (int i = 0; i < text.Length; i++) {
			char c = text[i];
			if (quoted) {
				if (c != '"') field.Append(c);
				else if (i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
				else quoted = false;
			} else if (c == '"') quoted = true;
			else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
			else if (c == '\n' || c == '\r') {
				if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
				row.Add(field.ToString()); field.Clear();
				rows.Add(row); row = new List<string>();
			} else field.Append(c);
		}
		if (field.Length > 0 || row.Count > 0) { row.Add(field.ToString()); rows.Add(row); }
		return rows;
	}
}

// Raycast answers whether a UI element is under a screen point. Nothing is drawn, so the UI areas are the ones the host
// registers through UnityHost.AddUIArea; with none registered no point is over the UI.
public class UICamera : MonoBehaviour
{
	internal struct Area { public Rect rect; public GameObject target; public bool hasTarget; }
	internal static readonly List<Area> s_Areas = new List<Area>();

	public static GameObject hoveredObject { get; set; }

	public static bool Raycast(Vector3 inPos)
	{
		for (int i = s_Areas.Count - 1; i >= 0; i--) {
			Area a = s_Areas[i];
			if (a.hasTarget && (a.target == null || !a.target.activeInHierarchy)) continue;
			if (!a.rect.Contains(new Vector2(inPos.x, inPos.y))) continue;
			hoveredObject = a.target;
			return true;
		}
		hoveredObject = null;
		return false;
	}
}

public class UIEventListener : MonoBehaviour
{
	public delegate void VoidDelegate(GameObject go);
	public delegate void BoolDelegate(GameObject go, bool state);
	public delegate void VectorDelegate(GameObject go, Vector2 delta);

	public VoidDelegate onClick;
	public BoolDelegate onPress;
	public VectorDelegate onDrag;

	void OnClick() { if (onClick != null) onClick(gameObject); }
	void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
	void OnDrag(Vector2 delta) { if (onDrag != null) onDrag(gameObject, delta); }

	public static UIEventListener Get(GameObject go)
	{
		UIEventListener listener = go.GetComponent<UIEventListener>();
		return listener != null ? listener : go.AddComponent<UIEventListener>();
	}
}
