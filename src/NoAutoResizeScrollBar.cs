/*
 * Makes presses and drags on a foreground that has its own collider move the bar, and stops that
 * collider from being resized automatically.
 */
using UnityEngine;

public class NoAutoResizeScrollBar : UIScrollBar {
	protected override void OnStart() {
		base.OnStart();
		// Applies only when the foreground is a separate object from the bar and carries a
		// collider.
		if(mFG != null && mFG.GetComponent<Collider>() != null && mFG.gameObject != gameObject) {
			UIEventListener listener = UIEventListener.Get(mFG.gameObject);
			listener.onPress += OnPressForeground;
			listener.onDrag += OnDragForeground;
			mFG.autoResizeBoxCollider = false;
		}
	}
}
