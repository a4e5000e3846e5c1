// Stand-in for NGUI's widgets and panels: UIRect, UIWidget (+ Pivot), UIBasicSprite, UISprite,
// UITexture, UILabel, UIFont, UIPanel and UIRoot. Nothing is drawn: each keeps the values the game
// sets and reads (colour, alpha, depth, size, text, sprite name, fill, clip range, screen scaling).
using System;
using UnityEngine;

/// <summary>Base of widgets and panels; holds what a TweenAlpha drives.</summary>
public abstract partial class UIRect : MonoBehaviour
{
	public abstract float alpha { get; set; }
}

public partial class UIWidget : UIRect
{
	public enum Pivot { Left, Center }

	Color mColor = new Color(1f, 1f, 1f, 1f);
	int mWidth = 100;
	int mHeight = 100;

	public Pivot pivot = Pivot.Center;
	public int depth;

	public Color color { get { return mColor; } set { mColor = value; } }

	public override float alpha
	{
		get { return mColor.a; }
		set { var c = mColor; c.a = value; mColor = c; }
	}

	public virtual int width { get { return mWidth; } set { mWidth = Math.Max(0, value); } }
	public virtual int height { get { return mHeight; } set { mHeight = Math.Max(0, value); } }

	/// <summary>Size in local units (width, height).</summary>
	public virtual Vector2 localSize { get { return new Vector2(width, height); } }

	/// <summary>No atlas or font data here, so the size stays as it is.</summary>
	public virtual void MakePixelPerfect() { }
}

public partial class UIBasicSprite : UIWidget
{
	float mFillAmount = 1f;

	/// <summary>0..1, clamped.</summary>
	public float fillAmount
	{
		get { return mFillAmount; }
		set { mFillAmount = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}
}

public partial class UISprite : UIBasicSprite
{
	public string spriteName;
}

public partial class UITexture : UIBasicSprite
{
	public Texture mainTexture;
}

/// <summary>A font (NGUI's bitmap font): the game only swaps its replacement.</summary>
public partial class UIFont : MonoBehaviour
{
	public UIFont replacement;
}

public partial class UILabel : UIWidget
{
	string mText = "";

	public int fontSize = 20;

	public string text { get { return mText; } set { mText = value ?? ""; } }

	/// <summary>
	/// Size the text takes: the longest line times half the font size wide, the number of lines
	/// times the font size high (NGUI colour tags such as [ff0000] and [-] are not counted).
	/// </summary>
	public Vector2 printedSize
	{
		get
		{
			if (string.IsNullOrEmpty(mText)) return new Vector2(0f, 0f);
			var plain = System.Text.RegularExpressions.Regex.Replace(mText, @"\[([0-9a-fA-F]{6}|-)\]", "");
			var lines = plain.Replace("\r", "").Split('\n');
			int longest = 0;
			foreach (var l in lines) longest = Math.Max(longest, l.Length);
			return new Vector2(longest * fontSize * 0.5f, lines.Length * fontSize);
		}
	}

	/// <summary>A label sizes itself to its text (NGUI's "resize freely").</summary>
	public override Vector2 localSize { get { return printedSize; } }
}

public partial class UIPanel : UIRect
{
	float mAlpha = 1f;

	/// <summary>Clip centre (x, y) and size (z = width, w = height).</summary>
	public Vector4 clipRange;
	public bool widgetsAreStatic;

	public override float alpha
	{
		get { return mAlpha; }
		set { mAlpha = value < 0f ? 0f : (value > 1f ? 1f : value); }
	}

	public void Refresh() { }
}

public partial class UIRoot : MonoBehaviour
{
	/// <summary>Height of the virtual screen in UI units: the game sizes the UI through it.</summary>
	public int manualHeight = 720;

	/// <summary>UI units per screen pixel.</summary>
	public float pixelSizeAdjustment { get { return GetPixelSizeAdjustment(Screen.height); } }

	public float GetPixelSizeAdjustment(int height)
	{
		height = Math.Max(2, height);
		return (float)manualHeight / height;
	}
}
