// Stand-in for NGUI's widgets and panels (UIRect, UIWidget, UILabel, UISprite, UITexture, UIPanel,
// UIRoot, UIDrawCall, UIAtlas): nothing is drawn; each keeps what the code sets (text, sprite,
// texture, colour, alpha, size, pivot, anchors) so that what a screen shows can be read back.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	[Serializable]
	public class AnchorPoint
	{
		public Transform target;
		public float relative;
		public int absolute;

		public void Set(float relative, float absolute)
		{
			this.relative = relative;
			this.absolute = Mathf.FloorToInt(absolute + 0.5f);
		}
	}

	public AnchorPoint leftAnchor = new AnchorPoint();
	public AnchorPoint rightAnchor = new AnchorPoint();
	public AnchorPoint bottomAnchor = new AnchorPoint();

	public abstract float alpha { get; set; }
	public Transform cachedTransform { get { return transform; } }
	public GameObject cachedGameObject { get { return gameObject; } }
}

public class UIWidget : UIRect
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] Color mColor = Color.white;
	[SerializeField] Pivot mPivot = Pivot.Center;
	[SerializeField] int mWidth = 100;
	[SerializeField] int mHeight = 100;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = value; } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }

	/// <summary>Where the pivot sits inside the rect, from (0,0) bottom-left to (1,1) top-right.</summary>
	internal Vector2 pivotOffset
	{
		get
		{
			int i = (int)mPivot;
			return new Vector2((i % 3) * 0.5f, 1f - (i / 3) * 0.5f);
		}
	}

	/// <summary>Places the widget so that its rect has its lower-left corner at (x, y) in the parent's space.</summary>
	public void SetRect(float x, float y, float width, float height)
	{
		var po = pivotOffset;
		float fx = Mathf.Lerp(x, x + width, po.x);
		float fy = Mathf.Lerp(y, y + height, po.y);
		var pos = transform.localPosition;
		transform.localPosition = new Vector3(Mathf.FloorToInt(fx + 0.5f), Mathf.FloorToInt(fy + 0.5f), pos.z);
		this.width = Mathf.FloorToInt(width + 0.5f);
		this.height = Mathf.FloorToInt(height + 0.5f);
	}

	/// <summary>The corners of the widget's rect in its own space: bottom-left and top-right.</summary>
	internal Vector3[] localCorners
	{
		get
		{
			var po = pivotOffset;
			float x0 = -po.x * mWidth, y0 = -po.y * mHeight;
			return new[] { new Vector3(x0, y0), new Vector3(x0 + mWidth, y0 + mHeight) };
		}
	}
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public Color effectColor = Color.black;
	public int overflowWidth;

	/// <summary>
	/// The texts of every label that would be seen: active, enabled, with text, and with alpha above
	/// zero on it and on every widget and panel above it; in scene order (roots as made, children in order).
	/// </summary>
	public static List<string> VisibleTexts()
	{
		var texts = new List<string>();
		foreach (var root in Engine.SceneObjects().Where(g => g.transform.parent == null).ToList())
			foreach (var go in Engine.Tree(root))
				foreach (var label in go.components.OfType<UILabel>())
					if (label.isActiveAndEnabled && label.mText.Length > 0 && Seen(label)) texts.Add(label.mText);
		return texts;
	}

	static bool Seen(UILabel label)
	{
		for (var t = label.transform; t != null; t = t.parent)
			foreach (var rect in t.gameObject.components.OfType<UIRect>())
				if (rect.alpha <= 0f) return false;
		return true;
	}
}

public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}

public class UITexture : UIWidget
{
	public Texture mainTexture;
}

public class UIDrawCall : MonoBehaviour
{
	public enum Clipping { None = 0, TextureMask = 1, SoftClip = 3, ConstrainButDontClip = 4 }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth;
	public UIDrawCall.Clipping clipping = UIDrawCall.Clipping.None;
	public Vector2 clipOffset;
	public Vector4 baseClipRegion = new Vector4(0f, 0f, 300f, 200f);
	public string sortingLayerName;
	public bool useSortingOrder;

	/// <summary>The height of the panel's view: its clip region when it clips, else the screen's.</summary>
	public float height
	{
		get { return clipping != UIDrawCall.Clipping.None ? baseClipRegion.w : Screen.height; }
	}
}

public class UIRoot : MonoBehaviour
{
	/// <summary>The height in UI units that the screen's height maps to.</summary>
	public int manualHeight = 1280;

	/// <summary>UI units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return (float)manualHeight / Screen.height; } }
}

public class UIAtlas : MonoBehaviour
{
}
