/*
 * Static calls forward to the singleton instance, which matches tips by NameId. It keeps a static
 * list of registered tips and another of tips currently shown. Showing only happens while Enabled.
 * A hide removes the tip from the active list and marks it done either at once or after a delay.
 * Register and unregister do nothing without an instance, while the other calls use the instance
 * directly.
 */
using System.Collections.Generic;
using UnityEngine;
using BRIBEVEL;

public class TipSystemManager : BRIBEVEL.Manager<TipSystemManager> {

	private static List<Tip> _listeners = new List<Tip>();
	private static List<Tip> _active = new List<Tip>();
	public static bool Enabled { get; set; }

	public static void RegisterListener(Tip listener){
		if (Singleton<TipSystemManager>.Instance != null)
			Singleton<TipSystemManager>.Instance.RegisterListenerInternal (listener);
	}

	public static void UnRegisterListener(Tip listener){
		if (Singleton<TipSystemManager>.Instance != null)
			Singleton<TipSystemManager>.Instance.UnRegisterListenerInternal (listener);
	}

	public static void ShowTip(string nameId, float time = 0f){
		if (Enabled)
			Singleton<TipSystemManager>.Instance.ShowTipInternal (nameId, time);
	}

	public static bool IsTipDone(string nameId){
		return Singleton<TipSystemManager>.Instance.IsTipDoneInternal (nameId);
	}

	public static void Hide(string nameId, float time = 0f){
		Singleton<TipSystemManager>.Instance.HideInternal (nameId, time);
	}

	public static void Reset(string nameId){
		Singleton<TipSystemManager>.Instance.ResetInternal (nameId);
	}

	public static void HideAll(){
		Singleton<TipSystemManager>.Instance.HideAllInternal ();
	}

	public static Tip GetTip(string nameId){
		return Singleton<TipSystemManager>.Instance.GetTipInternal (nameId);
	}

	private void RegisterListenerInternal(Tip listener){
		_listeners.Add (listener);
	}

	private void UnRegisterListenerInternal(Tip listener){
		if (_active.Contains (listener))
			_active.Remove (listener);
		_listeners.Remove (listener);
	}

	private void ShowTipInternal(string nameId, float time = 0){
		foreach (Tip listener in _listeners) {
			if (listener.NameId == nameId) {
				// Tips that are done or already showing are left alone.
				if (!listener.IsTipDone () && !_active.Contains (listener)) {
					_active.Add (listener);
					// Times of 0.001 or less count as immediate.
					if (time > 0.001f) {
						listener.ShowTip (time);
					} else {
						listener.ShowTip ();
					}
				}
				// Only the first registered tip with this name is considered, even when it was
				// skipped above.
				return;
			}
		}
	}

	private void HideInternal(string nameId, float time = 0){
		// Removing while iterating is followed by an immediate break, so the enumerator never
		// advances after the change.
		foreach (Tip listener in _active) {
			if (listener.NameId == nameId && _active.Contains (listener)) {
				_active.Remove (listener);
				if (time > 0.001f) {
					listener.HideTip (time);
				} else {
					listener.HideTip ();
					// An immediate hide marks the tip done here, while the delayed path reaches
					// TipDone through the tip's own Invoke.
					listener.TipDone ();
				}
				break;
			}
		}
		// Saves PlayerPrefs on every call, including when no active tip matched.
		PlayerPrefs.Save ();
	}

	private void ResetInternal(string nameId){
		foreach (Tip listener in _listeners) {
			if (listener.NameId == nameId)
				listener.Reset ();
		}
	}

	private bool IsTipDoneInternal(string nameId){
		foreach (Tip listener in _listeners) {
			if (listener.NameId == nameId) {
				return listener.IsTipDone ();
			}
		}
		// An unregistered name counts as done, so callers have nothing to show.
		return true;
	}

	private void HideAllInternal(){
		// Iterating a copy allows removal inside the loop; this hides the tips without marking
		// them done.
		foreach(Tip listener in _active.ToArray()){
			_active.Remove (listener);
			listener.HideTip ();
		}
	}

	private Tip GetTipInternal(string nameId){
		foreach (Tip listener in _listeners) {
			if (listener.NameId == nameId) {
				return listener;
			}
		}
		return null;
	}

}
