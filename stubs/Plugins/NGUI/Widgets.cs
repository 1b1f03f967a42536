// Stand-in for NGUI's widgets (UIRect, UIWidget, UIBasicSprite, UISprite, UITexture, UILabel), UIPanel, UIRoot and UIDrawCall: they keep what is set on them and draw nothing.
using UnityEngine;

public abstract class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public class UIWidget : UIRect
{
	public enum Pivot { Center, Bottom }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mWidth = 100;
	[SerializeField] protected int mHeight = 100;
	[SerializeField] protected int mDepth;
	[System.NonSerialized] UIDrawCall mDrawCall;

	public Color color { get { return mColor; } set { mColor = value; } }
	public override float alpha { get { return mColor.a; } set { mColor.a = Mathf.Clamp01(value); } }
	public Pivot pivot { get { return mPivot; } set { mPivot = value; } }
	public int width { get { return mWidth; } set { mWidth = value; } }
	public int height { get { return mHeight; } set { mHeight = value; } }
	public int depth { get { return mDepth; } set { mDepth = value; } }

	public void SetDimensions(int w, int h)
	{
		mWidth = w;
		mHeight = h;
	}

	// NGUI batches only what is shown, so a hidden widget has no draw call.
	public UIDrawCall drawCall {
		get {
			if (!isActiveAndEnabled)
				return null;
			if (!mDrawCall)
				mDrawCall = UIDrawCall.Create(this);
			return mDrawCall;
		}
	}

	void OnDestroy()
	{
		if (mDrawCall)
			Destroy(mDrawCall.gameObject);
	}
}

public class UIBasicSprite : UIWidget
{
	[SerializeField] protected float mFillAmount = 1f;

	public float fillAmount { get { return mFillAmount; } set { mFillAmount = Mathf.Clamp01(value); } }
}

public class UISprite : UIBasicSprite
{
	[SerializeField] string mSpriteName = "";

	public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }
}

public class UITexture : UIBasicSprite
{
	[SerializeField] Texture mTexture;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
	public Rect uvRect { get { return mRect; } set { mRect = value; } }
}

public class UILabel : UIWidget
{
	[SerializeField] string mText = "";
	[SerializeField] int mFontSize = 16;
	[SerializeField] Color mGradientTop = Color.white;
	[SerializeField] Color mGradientBottom = new Color(0.7f, 0.7f, 0.7f);
	[SerializeField] Color mEffectColor = Color.black;

	public string text { get { return mText; } set { mText = value ?? ""; } }
	public int fontSize { get { return mFontSize; } set { mFontSize = value; } }
	public Color gradientTop { get { return mGradientTop; } set { mGradientTop = value; } }
	public Color gradientBottom { get { return mGradientBottom; } set { mGradientBottom = value; } }
	public Color effectColor { get { return mEffectColor; } set { mEffectColor = value; } }
}

public class UIPanel : UIRect
{
	[SerializeField] float mAlpha = 1f;
	[SerializeField] int mDepth;

	public override float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public int depth { get { return mDepth; } set { mDepth = value; } }
}

public class UIRoot : MonoBehaviour
{
}

// One per shown widget, on a hidden object of its own; its material keeps the colour set on it.
public class UIDrawCall : MonoBehaviour
{
	[System.NonSerialized] Material mMaterial;

	public Material dynamicMaterial { get { return mMaterial; } }

	internal static UIDrawCall Create(UIWidget widget)
	{
		var go = new GameObject("_UIDrawCall [" + widget.name + "]");
		go.hideFlags = HideFlags.HideInHierarchy;
		go.layer = widget.gameObject.layer;
		var dc = go.AddComponent<UIDrawCall>();
		dc.mMaterial = (Material)Resources.Placeholder(typeof(Material), go.name);
		dc.mMaterial.color = Color.white;
		return dc;
	}
}
