// Stand-in for NGUI's widgets and containers (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel, UIRoot): the state the game sets and reads back, no drawing.
using System.Collections.Generic;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	public bool autoResizeBoxCollider;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
	public int width { get { return mWidth; } set { mWidth = Mathf.Max(value, 2); ResizeCollider(); } }
	public int height { get { return mHeight; } set { mHeight = Mathf.Max(value, 2); ResizeCollider(); } }
	public Vector2 localSize { get { return new Vector2(mWidth, mHeight); } }

	// With autoResizeBoxCollider the object's box collider follows the widget's size, as in NGUI.
	public void ResizeCollider()
	{
		if (!autoResizeBoxCollider || m_GameObject == null) return;
		BoxCollider box = GetComponent<BoxCollider>();
		if (box != null) box.size = new Vector3(mWidth, mHeight, box.size.z);
		BoxCollider2D box2D = GetComponent<BoxCollider2D>();
		if (box2D != null) box2D.size = new Vector2(mWidth, mHeight);
	}

	// NGUI snaps the position to whole units and the scale to +-1.
	public virtual void MakePixelPerfect()
	{
		Vector3 pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.Round(pos.x), Mathf.Round(pos.y), Mathf.Round(pos.z));
		Vector3 ls = transform.localScale;
		transform.localScale = new Vector3(Mathf.Sign(ls.x), Mathf.Sign(ls.y), 1f);
	}
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = string.Empty;
	public string text { get { return mText; } set { mText = value ?? string.Empty; } }
}

public class UISprite : UIWidget
{
	[SerializeField] string mSpriteName = string.Empty;
	public string spriteName { get { return mSpriteName; } set { mSpriteName = value ?? string.Empty; } }
}

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

// The clipped view of a scroll view: baseClipRegion is (centre x, centre y, width, height), clipOffset follows MoveRelative.
public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] Vector4 mClipRange = new Vector4(0f, 0f, 300f, 200f);
	[SerializeField] Vector2 mClipOffset;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Vector4 baseClipRegion { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipOffset { get { return mClipOffset; } set { mClipOffset = value; } }
	public float width { get { return mClipRange.z; } }
	public float height { get { return mClipRange.w; } }
}

public class UIRoot : MonoBehaviour
{
	private static readonly List<UIRoot> s_Roots = new List<UIRoot>();

	protected virtual void OnEnable() { s_Roots.Add(this); }
	protected virtual void OnDisable() { s_Roots.Remove(this); }

	// As in NGUI: the message goes to every active object under each enabled UIRoot, not to the rest of the scene.
	public static void Broadcast(string funcName)
	{
		foreach (UIRoot root in s_Roots.ToArray())
			if (root != null) root.gameObject.BroadcastMessage(funcName, SendMessageOptions.DontRequireReceiver);
	}
}
