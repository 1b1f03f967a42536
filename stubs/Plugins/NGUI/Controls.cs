// Stand-in for NGUI's controls (UIButtonColor, UIButton, UIInput, UIProgressBar, UISlider, UIToggle, UIEventTrigger, UIDragDropItem) and UICamera's event state: they keep their values and run their EventDelegates on the messages NGUI sends.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	// -1 is the left mouse button and -2 the right; a click sent as a message is a left click unless set.
	public static int currentTouchID = -1;
	public static GameObject hoveredObject;
}

// Tints the widget on its object by state; the colour is applied at once rather than tweened.
public class UIButtonColor : MonoBehaviour
{
	public enum State { Normal, Hover, Pressed, Disabled }

	public Color hover = new Color(225f / 255f, 200f / 255f, 150f / 255f, 1f);
	public Color pressed = new Color(183f / 255f, 163f / 255f, 123f / 255f, 1f);
	public Color disabledColor = Color.grey;
	[SerializeField] protected Color mDefaultColor = Color.white;
	[SerializeField] protected bool mInitDone;
	[SerializeField] protected State mState = State.Normal;

	protected UIWidget widget { get { return GetComponent<UIWidget>(); } }

	// The normal colour is the widget's colour when first needed.
	protected void Init()
	{
		if (mInitDone)
			return;
		mInitDone = true;
		if (widget != null)
			mDefaultColor = widget.color;
	}

	public Color defaultColor {
		get { Init(); return mDefaultColor; }
		set {
			Init();
			mDefaultColor = value;
			if (mState == State.Normal)
				SetState(State.Normal);
		}
	}

	public virtual bool isEnabled { get { return enabled; } set { enabled = value; } }

	public virtual void SetState(State state)
	{
		Init();
		mState = state;
		if (widget != null)
			widget.color = state == State.Hover ? hover : state == State.Pressed ? pressed : state == State.Disabled ? disabledColor : mDefaultColor;
	}
}

public class UIButton : UIButtonColor
{
	public static UIButton current;

	public List<EventDelegate> onClick = new List<EventDelegate>();
	public string hoverSprite = "";
	public string pressedSprite = "";
	public string disabledSprite = "";
	[SerializeField] string mNormalSprite = "";
	[SerializeField] bool mIsEnabled = true;

	UISprite sprite { get { return GetComponent<UISprite>(); } }

	// A disabled button also turns its collider off, so that it takes no clicks, as in NGUI.
	public override bool isEnabled {
		get { return enabled && mIsEnabled; }
		set {
			if (mIsEnabled == value)
				return;
			mIsEnabled = value;
			if (collider != null)
				collider.enabled = value;
			if (collider2D != null)
				collider2D.enabled = value;
			SetState(value ? State.Normal : State.Disabled);
		}
	}

	public string normalSprite {
		get {
			if (string.IsNullOrEmpty(mNormalSprite) && sprite != null)
				mNormalSprite = sprite.spriteName;
			return mNormalSprite;
		}
		set {
			mNormalSprite = value;
			if (mState == State.Normal && sprite != null && !string.IsNullOrEmpty(value))
				sprite.spriteName = value;
		}
	}

	public override void SetState(State state)
	{
		var normal = normalSprite;
		base.SetState(state);
		var name = state == State.Hover ? hoverSprite : state == State.Pressed ? pressedSprite : state == State.Disabled ? disabledSprite : normal;
		if (sprite != null)
			sprite.spriteName = string.IsNullOrEmpty(name) ? normal : name;
	}

	protected virtual void OnClick()
	{
		if (current != null || !isEnabled)
			return;
		current = this;
		try {
			EventDelegate.Execute(onClick);
		} finally {
			current = null;
		}
	}
}

public class UIInput : MonoBehaviour
{
	public static UIInput current;
	public static UIInput selection;

	public List<EventDelegate> onSubmit = new List<EventDelegate>();
	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected string mValue = "";

	public string value {
		get { return mValue; }
		set {
			value = value ?? "";
			if (mValue == value)
				return;
			mValue = value;
			Run(onChange);
		}
	}

	public bool isSelected {
		get { return selection == this; }
		set {
			if (value)
				selection = this;
			else if (selection == this)
				selection = null;
		}
	}

	public void Submit() { Run(onSubmit); }

	void Run(List<EventDelegate> list)
	{
		var before = current;
		current = this;
		try {
			EventDelegate.Execute(list);
		} finally {
			current = before;
		}
	}

	// Return on the selected input submits it, as typing would.
	void Update()
	{
		if (isSelected && Input.GetKeyDown(KeyCode.Return)) {
			isSelected = false;
			Submit();
		}
	}
}

public class UIProgressBar : MonoBehaviour
{
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] protected float mValue = 1f;

	public float value {
		get { return mValue; }
		set {
			value = Mathf.Clamp01(value);
			if (mValue == value)
				return;
			mValue = value;
			var before = current;
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = before;
			}
		}
	}
}

public class UISlider : UIProgressBar
{
}

public class UIToggle : MonoBehaviour
{
	public static UIToggle current;

	public List<EventDelegate> onChange = new List<EventDelegate>();
	[SerializeField] bool mValue;

	public bool value {
		get { return mValue; }
		set {
			if (mValue == value)
				return;
			mValue = value;
			var before = current;
			current = this;
			try {
				EventDelegate.Execute(onChange);
			} finally {
				current = before;
			}
		}
	}

	void OnClick()
	{
		if (enabled)
			value = !value;
	}
}

public class UIEventTrigger : MonoBehaviour
{
	public List<EventDelegate> onHoverOver = new List<EventDelegate>();
	public List<EventDelegate> onHoverOut = new List<EventDelegate>();
}

// Dragging itself is not drawn: an item remembers where it came from and, when dropped, goes to
// the grid it was dropped on or back to where it was, and that grid is laid out again.
public class UIDragDropItem : MonoBehaviour
{
	[System.NonSerialized] Transform mParent;
	[System.NonSerialized] bool mDragging;

	public void StartDragging()
	{
		if (mDragging)
			return;
		mDragging = true;
		mParent = transform.parent;
		OnDragDropStart();
	}

	public void StopDragging(GameObject surface)
	{
		if (!mDragging)
			return;
		mDragging = false;
		OnDragDropRelease(surface);
	}

	protected virtual void OnDragDropStart() { }

	protected virtual void OnDragDropRelease(GameObject surface)
	{
		var grid = surface != null ? surface.GetComponentInParent<UIGrid>() : null;
		transform.SetParent(grid != null ? grid.transform : mParent, true);
		grid = transform.parent != null ? transform.parent.GetComponent<UIGrid>() : null;
		if (grid != null)
			grid.Reposition();
	}

	protected virtual void OnDragStart() { StartDragging(); }

	protected virtual void OnDragEnd() { StopDragging(UICamera.hoveredObject); }
}
