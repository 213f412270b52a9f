// Stand-in for NGUI's controls (UIButton, UIToggle, UIProgressBar, UIScrollBar, UIKeyBinding): values, enabled state and the inspector callbacks they raise.
using System;
using System.Collections.Generic;
using UnityEngine;

public class UIButton : MonoBehaviour
{
	public List<EventDelegate> onClick = new List<EventDelegate>();
	[SerializeField] bool mIsEnabled = true;

	// As in NGUI the button is enabled while the component and its collider are; a button without a collider keeps the state itself.
	public bool isEnabled
	{
		get {
			if (!enabled) return false;
			Collider col = GetComponent<Collider>();
			if (col != null) return col.enabled;
			Collider2D col2D = GetComponent<Collider2D>();
			return col2D != null ? col2D.enabled : mIsEnabled;
		}
		set {
			Collider col = GetComponent<Collider>();
			Collider2D col2D = GetComponent<Collider2D>();
			if (col != null) col.enabled = value;
			else if (col2D != null) col2D.enabled = value;
			else mIsEnabled = value;
		}
	}

	protected virtual void OnClick() { if (isEnabled) EventDelegate.Execute(onClick); }
}

// A checkbox: setting value runs onChange with UIToggle.current set to the toggle, and a click flips it.
public class UIToggle : MonoBehaviour
{
	public static UIToggle current;
	public bool startsActive;
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[NonSerialized] bool mIsActive;
	[NonSerialized] bool mStarted;

	// Before Start the value only sets the starting state; Start then applies it and notifies, as NGUI does.
	public bool value
	{
		get { return mStarted ? mIsActive : startsActive; }
		set { if (!mStarted) startsActive = value; else Set(value); }
	}

	void Start()
	{
		if (mStarted) return;
		mIsActive = !startsActive;
		mStarted = true;
		Set(startsActive);
	}

	void OnClick() { if (enabled) value = !value; }

	void Set(bool state)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (current != null) return;
		current = this;
		try { EventDelegate.Execute(onChange); } finally { current = null; }
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;
	[SerializeField] protected UIWidget mBG;
	[SerializeField] protected UIWidget mFG;
	[SerializeField] protected float mValue = 1f;
	public int numberOfSteps;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	public UIWidget foregroundWidget { get { return mFG; } set { mFG = value; } }
	// Kept between 0 and 1; with two or more steps it reads back snapped to the nearest step. A change, from code or a drag,
	// raises onChange unless it happens inside another bar's notification.
	public float value
	{
		get { return numberOfSteps > 1 ? Mathf.Round(mValue * (numberOfSteps - 1)) / (numberOfSteps - 1) : mValue; }
		set
		{
			float before = this.value;
			mValue = Mathf.Clamp01(value);
			if (this.value == before || current != null) return;
			current = this;
			try { EventDelegate.Execute(onChange); } finally { current = null; }
		}
	}

	protected void Start()
	{
		if (mBG != null) mBG.autoResizeBoxCollider = true;
		OnStart();
	}
	protected virtual void OnStart() { }
}

public class UIScrollBar : UIProgressBar
{
	// As NGUI: a foreground (thumb) with its own collider gets press and drag listeners and a collider that follows its size.
	protected override void OnStart()
	{
		base.OnStart();
		if (mFG == null || mFG.gameObject == gameObject) return;
		if (mFG.GetComponent<Collider>() == null && mFG.GetComponent<Collider2D>() == null) return;
		UIEventListener listener = UIEventListener.Get(mFG.gameObject);
		listener.onPress += OnPressForeground;
		listener.onDrag += OnDragForeground;
		mFG.autoResizeBoxCollider = true;
	}

	// As NGUI the thumb follows the pointer (touch or mouse) from where it was pressed; the bar is taken to lie flat on the
	// screen with one UI unit per pixel, running left to right across the background widget.
	[NonSerialized] float mOffset;
	protected void OnPressForeground(GameObject go, bool isPressed) { if (isPressed) mOffset = mFG == null ? 0f : value - ScreenToValue(); }
	protected void OnDragForeground(GameObject go, Vector2 delta) { value = mOffset + ScreenToValue(); }
	float ScreenToValue()
	{
		if (mBG == null || mBG.width <= 0) return value;
		Vector2 pointer = Input.touchCount > 0 ? Input.GetTouch(0).position : (Vector2)Input.mousePosition;
		float size = mBG.width * mBG.transform.lossyScale.x;
		return Mathf.Clamp01((pointer.x - (mBG.transform.position.x - 0.5f * size)) / size);
	}
}

// When its key is pressed the object gets OnPress(true); when released, OnPress(false) and then OnClick, as NGUI sends them.
public class UIKeyBinding : MonoBehaviour
{
	public KeyCode keyCode = KeyCode.None;
	[NonSerialized] bool mPress;

	protected virtual void Update()
	{
		if (keyCode == KeyCode.None) return;
		if (Input.GetKeyDown(keyCode)) {
			mPress = true;
			Notify("OnPress", true);
		}
		if (mPress && Input.GetKeyUp(keyCode)) {
			mPress = false;
			Notify("OnPress", false);
			Notify("OnClick", null);
		}
	}

	void Notify(string message, object arg)
	{
		if (gameObject.activeInHierarchy) gameObject.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
	}
}
