// Stand-in for NGUI's scrolling (UIScrollView, UICenterOnChild): the content moves with the panel's clip offset, centring is instant.
using System;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIScrollView : MonoBehaviour
{
	public enum Movement { Horizontal, Vertical, Unrestricted }

	public Movement movement = Movement.Horizontal;
	public bool disableDragIfFits;
	public UIProgressBar horizontalScrollBar;

	internal UIPanel panel { get { return GetComponent<UIPanel>(); } }
	internal bool canMoveHorizontally { get { return movement != Movement.Vertical; } }
	internal bool canMoveVertically { get { return movement != Movement.Horizontal; } }

	// As NGUI: the width of the widgets below the scroll view (in its space) is larger than the panel's view.
	public bool shouldMoveHorizontally
	{
		get {
			float min = float.MaxValue, max = float.MinValue;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>()) {
				foreach (float x in new[] { -0.5f * w.width, 0.5f * w.width }) {
					float local = transform.InverseTransformPoint(w.transform.TransformPoint(new Vector3(x, 0f, 0f))).x;
					min = Mathf.Min(min, local);
					max = Mathf.Max(max, local);
				}
			}
			float size = max > min ? max - min : 0f;
			UIPanel p = panel;
			return Mathf.RoundToInt(size - (p != null ? p.width : 0f)) > 0;
		}
	}

	// Moves the content by the offset while the panel's clip offset moves the other way, so the view stays put.
	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		UIPanel p = panel;
		if (p != null) p.clipOffset = new Vector2(p.clipOffset.x - relative.x, p.clipOffset.y - relative.y);
	}

	// Plain: back to where the content was laid out (clip offset zero), and the scroll bar to its start.
	public void ResetPosition()
	{
		UIPanel p = panel;
		if (p != null) MoveRelative(new Vector3(p.clipOffset.x, p.clipOffset.y, 0f));
		if (horizontalScrollBar != null) horizontalScrollBar.value = 0f;
	}

	// The centre of the view, in the scroll view's own space.
	internal Vector3 ViewCenter()
	{
		UIPanel p = panel;
		return p == null ? Vector3.zero : new Vector3(p.clipOffset.x + p.baseClipRegion.x, p.clipOffset.y + p.baseClipRegion.y, 0f);
	}
}

// Centres the scroll view on one of this object's children. The move is instant, so onFinished runs inside CenterOn.
public class UICenterOnChild : MonoBehaviour
{
	public delegate void OnFinished();

	public OnFinished onFinished;
	[NonSerialized] GameObject mCenteredObject;
	[NonSerialized] bool mStarted;

	public GameObject centeredObject { get { return mCenteredObject; } }

	void Start()
	{
		mStarted = true;
		Recenter();
	}
	void OnEnable() { if (mStarted) Recenter(); }

	// Centres on the active child nearest to the centre of the view, as NGUI does when it starts or is enabled again.
	public void Recenter()
	{
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
		Vector3 center = view != null ? view.transform.TransformPoint(view.ViewCenter()) : transform.position;
		Transform closest = null;
		float best = float.MaxValue;
		for (int i = 0; i < transform.childCount; i++) {
			Transform t = transform.GetChild(i);
			if (!t.gameObject.activeInHierarchy) continue;
			float d = (t.position - center).sqrMagnitude;
			if (d < best) { best = d; closest = t; }
		}
		if (closest != null) CenterOn(closest);
	}

	public void CenterOn(Transform target)
	{
		mCenteredObject = target != null ? target.gameObject : null;
		if (target == null) return;
		UIScrollView view = NGUITools.FindInParents<UIScrollView>(gameObject);
		if (view != null) {
			Vector3 offset = view.transform.InverseTransformPoint(target.position) - view.ViewCenter();
			if (!view.canMoveHorizontally) offset.x = 0f;
			if (!view.canMoveVertically) offset.y = 0f;
			offset.z = 0f;
			view.MoveRelative(-offset);
		}
		if (onFinished != null) onFinished();
	}
}
