// Stand-in for NGUI's interactive controls: UIProgressBar / UISlider / UIScrollBar, UIToggle,
// UIPopupList (each keeps its value and, when it changes, sets its static `current` and runs
// onChange), UIButtonMessage, UIImageButton, UIPlaySound (react to the OnClick that the start
// program sends with SendMessage("OnClick")), UIScrollView / UIDraggablePanel, UIGrid and UITable.
using System;
using System.Collections.Generic;
using UnityEngine;

public partial class UIProgressBar : MonoBehaviour
{
	/// <summary>The bar whose onChange callbacks are running (null otherwise).</summary>
	public static UIProgressBar current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	/// <summary>When a sprite is given, ForceUpdate sets its fillAmount to the value.</summary>
	public UIWidget foregroundWidget;

	protected float mValue = 1f;

	/// <summary>0..1; a change runs onChange.</summary>
	public float value
	{
		get { return mValue; }
		set
		{
			float v = value < 0f ? 0f : (value > 1f ? 1f : value);
			if (mValue == v) return;
			mValue = v;
			ForceUpdate();
			var before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}

	public void ForceUpdate()
	{
		var sprite = foregroundWidget as UIBasicSprite;
		if (sprite != null) sprite.fillAmount = mValue;
	}
}

public partial class UISlider : UIProgressBar
{
}

public partial class UIScrollBar : UISlider
{
	public UIScrollBar() { mValue = 0f; }
}

public partial class UIToggle : MonoBehaviour
{
	/// <summary>The toggle whose onChange callbacks are running (null otherwise).</summary>
	public static UIToggle current;

	/// <summary>Shown (alpha 1) while on, hidden (alpha 0) while off.</summary>
	public UIWidget activeSprite;
	public List<EventDelegate> onChange = new List<EventDelegate>();

	bool mIsActive;

	public bool value { get { return mIsActive; } set { Set(value); } }

	/// <summary>A click flips the toggle.</summary>
	void OnClick()
	{
		if (!enabled) return;
		value = !value;
	}

	void Set(bool state)
	{
		if (mIsActive == state) return;
		mIsActive = state;
		if (activeSprite != null) activeSprite.alpha = state ? 1f : 0f;
		var before = current;
		current = this;
		try { EventDelegate.Execute(onChange); }
		finally { current = before; }
	}
}

public partial class UIPopupList : MonoBehaviour
{
	/// <summary>The list whose onChange callbacks are running (null otherwise).</summary>
	public static UIPopupList current;

	public List<EventDelegate> onChange = new List<EventDelegate>();

	string mSelected;

	/// <summary>The selected item; a change runs onChange.</summary>
	public string value
	{
		get { return mSelected; }
		set
		{
			if (mSelected == value) return;
			mSelected = value;
			var before = current;
			current = this;
			try { EventDelegate.Execute(onChange); }
			finally { current = before; }
		}
	}
}

/// <summary>Sends functionName to target (or its own object) with this button's object as argument.</summary>
public partial class UIButtonMessage : MonoBehaviour
{
	public enum Trigger { OnClick }

	public GameObject target;
	public string functionName;
	public Trigger trigger = Trigger.OnClick;

	void OnClick() { if (trigger == Trigger.OnClick) Send(); }

	/// <summary>Nothing is sent while this component is disabled or its UIImageButton is disabled.</summary>
	public void Send()
	{
		if (!enabled || string.IsNullOrEmpty(functionName)) return;
		var button = GetComponent<UIImageButton>();
		if (button != null && !button.isEnabled) return;

		GameObject to = target != null ? target : gameObject;
		to.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
	}
}

/// <summary>A sprite button: isEnabled says whether it takes clicks; its sprite follows the state.</summary>
public partial class UIImageButton : MonoBehaviour
{
	public UISprite target;
	public string normalSprite;
	public string disabledSprite;

	bool mEnabled = true;

	public bool isEnabled
	{
		get { return mEnabled; }
		set
		{
			mEnabled = value;
			if (target != null)
			{
				var name = value ? normalSprite : disabledSprite;
				if (!string.IsNullOrEmpty(name)) target.spriteName = name;
			}
		}
	}
}

/// <summary>Plays audioClip through NGUITools.PlaySound on a click (or on Play()).</summary>
public partial class UIPlaySound : MonoBehaviour
{
	public enum Trigger { OnClick }

	public AudioClip audioClip;
	public Trigger trigger = Trigger.OnClick;
	public float volume = 1f;
	public float pitch = 1f;

	void OnClick()
	{
		if (trigger != Trigger.OnClick) return;
		var button = GetComponent<UIImageButton>();
		if (button != null && !button.isEnabled) return;
		Play();
	}

	public void Play()
	{
		if (enabled) NGUITools.PlaySound(audioClip, volume, pitch);
	}
}

/// <summary>A scrollable area. Nothing scrolls here; ResetPosition does nothing.</summary>
public partial class UIScrollView : MonoBehaviour
{
	public void ResetPosition() { }
}

/// <summary>NGUI 2's name of the scroll view.</summary>
public partial class UIDraggablePanel : UIScrollView
{
}

/// <summary>Places its active children on a grid of cellWidth x cellHeight (in name order if sorted).</summary>
public partial class UIGrid : MonoBehaviour
{
	/// <summary>Cells per line; 0 = one line.</summary>
	public int maxPerLine;
	public float cellWidth = 200f;
	public float cellHeight = 200f;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	internal static List<Transform> Children(Transform parent, bool hideInactive, bool sorted)
	{
		var result = new List<Transform>();
		foreach (Transform t in parent)
			if (!hideInactive || t.gameObject.activeSelf) result.Add(t);
		if (sorted) result.Sort((a, b) => string.CompareOrdinal(a.name, b.name));
		return result;
	}

	public void Reposition()
	{
		int x = 0, y = 0;
		foreach (var t in Children(transform, hideInactive, sorted))
		{
			float z = t.localPosition.z;
			t.localPosition = new Vector3(cellWidth * x, -cellHeight * y, z);
			if (++x >= maxPerLine && maxPerLine > 0) { x = 0; ++y; }
		}
	}
}

/// <summary>
/// Places its active children in rows of `columns` (0 = one row), each cell as large as the
/// largest widget under the child, plus padding.
/// </summary>
public partial class UITable : MonoBehaviour
{
	public int columns;
	public Vector2 padding;
	public bool sorted;
	public bool hideInactive = true;

	void Start() { Reposition(); }

	static Vector2 SizeOf(Transform t)
	{
		float w = 0f, h = 0f;
		foreach (var widget in t.GetComponentsInChildren<UIWidget>())
		{
			var s = widget.localSize;
			w = Math.Max(w, s.x);
			h = Math.Max(h, s.y);
		}
		return new Vector2(w, h);
	}

	public void Reposition()
	{
		var children = UIGrid.Children(transform, hideInactive, sorted);
		int cols = columns > 0 ? columns : Math.Max(1, children.Count);
		int rows = (children.Count + cols - 1) / cols;
		var colWidth = new float[cols];
		var rowHeight = new float[Math.Max(1, rows)];
		for (int i = 0; i < children.Count; i++)
		{
			var s = SizeOf(children[i]);
			colWidth[i % cols] = Math.Max(colWidth[i % cols], s.x);
			rowHeight[i / cols] = Math.Max(rowHeight[i / cols], s.y);
		}
		for (int i = 0; i < children.Count; i++)
		{
			int c = i % cols, r = i / cols;
			float x = padding.x, y = padding.y;
			for (int k = 0; k < c; k++) x += colWidth[k] + padding.x * 2f;
			for (int k = 0; k < r; k++) y += rowHeight[k] + padding.y * 2f;
			var t = children[i];
			t.localPosition = new Vector3(x, -y, t.localPosition.z);
		}
	}
}
