// The host's side of the NGUI stand-in: the screen areas that count as UI for UICamera.Raycast, and a click sent the way UICamera sends it.
namespace UnityEngine
{
	public static partial class UnityHost
	{
		// A screen rectangle (pixels, origin bottom left) over which UICamera.Raycast answers true; with a target, only while
		// that object is alive and active, and UICamera.hoveredObject is set to it. Later areas lie on top.
		public static void AddUIArea(Rect screenRect, GameObject target = null)
		{
			UICamera.s_Areas.Add(new UICamera.Area { rect = screenRect, target = target, hasTarget = !ReferenceEquals(target, null) });
		}
		public static void ClearUIAreas()
		{
			UICamera.s_Areas.Clear();
			UICamera.hoveredObject = null;
		}

		// A tap on a UI object as UICamera delivers it: OnPress(true), OnPress(false), then OnClick, to every component that has them.
		public static void ClickUI(GameObject go)
		{
			if (go != null && go.activeInHierarchy) go.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			if (go != null && go.activeInHierarchy) go.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (go != null && go.activeInHierarchy) go.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
		}
	}
}
