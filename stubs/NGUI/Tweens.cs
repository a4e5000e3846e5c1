// Stand-in for NGUI's tweens: UITweener (Method, Style, duration, delay, onFinished, Play/Reset/
// Sample, static Begin) and TweenPosition / TweenScale / TweenAlpha / TweenColor / TweenWidth /
// TweenHeight. Each moves its value from `from` to `to` in Update over `duration` seconds of
// Time.deltaTime (after `delay`); Once tweens then disable themselves and run onFinished, PingPong
// tweens keep running.
using System.Collections.Generic;
using UnityEngine;

public abstract partial class UITweener : MonoBehaviour
{
	/// <summary>Member names are stored in level files (SerialLevel): do not rename.</summary>
	public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }

	public enum Style { Once, PingPong }

	/// <summary>The tweener whose onFinished callbacks are running.</summary>
	public static UITweener current;

	public Method method = Method.Linear;
	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public List<EventDelegate> onFinished = new List<EventDelegate>();

	bool mStarted;
	float mWait;
	float mFactor;
	int mDirection = 1;

	float AmountPerDelta { get { return (duration > 0f ? 1f / duration : 1000f) * mDirection; } }

	protected virtual void Update() { Step(Time.deltaTime); }

	/// <summary>Advances the tween by delta seconds (what Update does each frame).</summary>
	public void Step(float delta)
	{
		if (!mStarted) { mStarted = true; mWait = delay; }
		if (mWait > 0f)
		{
			mWait -= delta;
			if (mWait > 0f) return;
			delta = -mWait;
			mWait = 0f;
		}

		mFactor += AmountPerDelta * delta;

		if (style == Style.PingPong)
		{
			if (mFactor > 1f) { mFactor = 1f - (mFactor - (float)System.Math.Floor(mFactor)); mDirection = -1; }
			else if (mFactor < 0f) { mFactor = -mFactor; mFactor -= (float)System.Math.Floor(mFactor); mDirection = 1; }
		}

		if (style == Style.Once && (duration <= 0f || mFactor >= 1f || mFactor <= 0f))
		{
			mFactor = Clamp01(mFactor);
			Sample(mFactor, true);
			// Finished only when the end of the current direction was reached.
			if (duration <= 0f || (mFactor >= 1f && mDirection > 0) || (mFactor <= 0f && mDirection < 0))
			{
				enabled = false;
				var before = current;
				current = this;
				EventDelegate.Execute(onFinished);
				current = before;
			}
		}
		else Sample(mFactor, false);
	}

	/// <summary>Applies the value at the given factor (0..1) through the easing method.</summary>
	public void Sample(float factor, bool isFinished)
	{
		float val = Clamp01(factor);
		switch (method)
		{
			case Method.EaseIn: val = 1f - (float)System.Math.Sin(0.5f * (float)System.Math.PI * (1f - val)); break;
			case Method.EaseOut: val = (float)System.Math.Sin(0.5f * (float)System.Math.PI * val); break;
			case Method.EaseInOut: val = val - (float)System.Math.Sin(2f * (float)System.Math.PI * val) / (2f * (float)System.Math.PI); break;
			case Method.BounceIn: val = 1f - Bounce(1f - val); break;
			case Method.BounceOut: val = Bounce(val); break;
		}
		OnUpdate(val, isFinished);
	}

	static float Bounce(float t)
	{
		const float n = 7.5625f, d = 2.75f;
		if (t < 1f / d) return n * t * t;
		if (t < 2f / d) { t -= 1.5f / d; return n * t * t + 0.75f; }
		if (t < 2.5f / d) { t -= 2.25f / d; return n * t * t + 0.9375f; }
		t -= 2.625f / d;
		return n * t * t + 0.984375f;
	}

	public void PlayForward() { Play(true); }

	/// <summary>Plays towards `to` (forward) or back towards `from`, from where the tween is now.</summary>
	public void Play(bool forward)
	{
		mDirection = forward ? 1 : -1;
		enabled = true;
	}

	/// <summary>Back to the start of the current direction (from when forward), delay counted again.</summary>
	public void Reset() { ResetToBeginning(); }

	public void ResetToBeginning()
	{
		mStarted = false;
		mFactor = mDirection < 0 ? 1f : 0f;
		Sample(mFactor, false);
	}

	protected abstract void OnUpdate(float factor, bool isFinished);

	/// <summary>Finds or adds a T on go and restarts it forward, Once, with the given duration.</summary>
	public static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T comp = go.GetComponent<T>();
		if (comp == null) comp = go.AddComponent<T>();
		comp.mStarted = false;
		comp.mWait = 0f;
		comp.duration = duration;
		comp.mFactor = 0f;
		comp.mDirection = 1;
		comp.style = Style.Once;
		comp.onFinished.Clear();
		comp.enabled = true;
		return comp;
	}

	/// <summary>The Begin ending: a zero duration jumps to the end at once.</summary>
	protected void FinishIfInstant()
	{
		if (duration <= 0f)
		{
			Sample(1f, true);
			enabled = false;
		}
	}

	/// <summary>The T on this object, else below it; found once and kept in `found`.</summary>
	protected T Target<T>(ref T found) where T : Component
	{
		if (found == null)
		{
			found = GetComponent<T>();
			if (found == null) found = GetComponentInChildren<T>();
		}
		return found;
	}

	protected static float Clamp01(float v) { return v < 0f ? 0f : (v > 1f ? 1f : v); }
	protected static float Lerp(float a, float b, float f) { return a + (b - a) * f; }
	protected static Vector3 Lerp(Vector3 a, Vector3 b, float f)
	{
		return new Vector3(a.x + (b.x - a.x) * f, a.y + (b.y - a.y) * f, a.z + (b.z - a.z) * f);
	}
}

public partial class TweenPosition : UITweener
{
	public Vector3 from;
	public Vector3 to;

	public Vector3 value { get { return transform.localPosition; } set { transform.localPosition = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }

	public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
	{
		var comp = Begin<TweenPosition>(go, duration);
		comp.from = comp.value;
		comp.to = pos;
		comp.FinishIfInstant();
		return comp;
	}
}

public partial class TweenScale : UITweener
{
	public Vector3 from = new Vector3(1f, 1f, 1f);
	public Vector3 to = new Vector3(1f, 1f, 1f);

	public Vector3 value { get { return transform.localScale; } set { transform.localScale = value; } }

	protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }

	public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
	{
		var comp = Begin<TweenScale>(go, duration);
		comp.from = comp.value;
		comp.to = scale;
		comp.FinishIfInstant();
		return comp;
	}
}

/// <summary>Drives the alpha of the widget or panel on its object (or below it).</summary>
public partial class TweenAlpha : UITweener
{
	public float from = 1f;
	public float to = 1f;

	UIRect mRect;
	float mOwnAlpha = 1f;

	UIRect rect { get { return Target(ref mRect); } }

	public float value
	{
		get { var r = rect; return r != null ? r.alpha : mOwnAlpha; }
		set { var r = rect; if (r != null) r.alpha = value; else mOwnAlpha = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished) { value = Lerp(from, to, factor); }

	public static TweenAlpha Begin(GameObject go, float duration, float alpha)
	{
		var comp = Begin<TweenAlpha>(go, duration);
		comp.from = comp.value;
		comp.to = alpha;
		comp.FinishIfInstant();
		return comp;
	}
}

/// <summary>Drives the colour of the widget on its object (or below it).</summary>
public partial class TweenColor : UITweener
{
	public Color from = new Color(1f, 1f, 1f, 1f);
	public Color to = new Color(1f, 1f, 1f, 1f);

	UIWidget mWidget;
	Color mOwnColor = new Color(1f, 1f, 1f, 1f);

	UIWidget widget { get { return Target(ref mWidget); } }

	public Color value
	{
		get { var w = widget; return w != null ? w.color : mOwnColor; }
		set { var w = widget; if (w != null) w.color = value; else mOwnColor = value; }
	}

	protected override void OnUpdate(float factor, bool isFinished)
	{
		value = new Color(Lerp(from.r, to.r, factor), Lerp(from.g, to.g, factor), Lerp(from.b, to.b, factor), Lerp(from.a, to.a, factor));
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		var comp = Begin<TweenColor>(go, duration);
		comp.from = comp.value;
		comp.to = color;
		comp.FinishIfInstant();
		return comp;
	}
}

/// <summary>Drives the width of the widget on its object.</summary>
public partial class TweenWidth : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		var w = GetComponent<UIWidget>();
		if (w != null) w.width = (int)System.Math.Round(Lerp(from, to, factor));
	}
}

/// <summary>Drives the height of the widget on its object.</summary>
public partial class TweenHeight : UITweener
{
	public int from = 100;
	public int to = 100;

	protected override void OnUpdate(float factor, bool isFinished)
	{
		var w = GetComponent<UIWidget>();
		if (w != null) w.height = (int)System.Math.Round(Lerp(from, to, factor));
	}
}
