// Stand-in for NGUI's Localization (the NGUI 2 `instance` form and the NGUI 3 static Localize) and
// UILocalize. A language is a TextAsset loaded with Resources.Load("<language>"): lines of
// "KEY = value" ("//" comments and blank lines skipped, "\n" in a value is a line break). A key
// with no text gives the key itself. Setting currentLanguage (re)loads it and sends
// "OnLocalize"(Localization) to every object, as NGUI broadcasts it.
using System.Collections.Generic;
using UnityEngine;

public partial class Localization
{
	static Localization mInstance;

	readonly Dictionary<string, string> mDictionary = new Dictionary<string, string>();
	string mLanguage;

	/// <summary>The one localization (made on first use).</summary>
	public static Localization instance
	{
		get { if (mInstance == null) mInstance = new Localization(); return mInstance; }
	}

	/// <summary>Name of the loaded language (the Resources asset name, e.g. "lang_en").</summary>
	public string currentLanguage
	{
		get { return mLanguage; }
		set
		{
			mLanguage = value;
			mDictionary.Clear();
			if (!string.IsNullOrEmpty(value))
			{
				var asset = Resources.Load(value) as TextAsset;
				if (asset != null) Load(asset.text);
				else Debug.LogWarning("Localization: no language asset \"" + value + "\" in Resources");
			}
			Broadcast();
		}
	}

	/// <summary>Adds the entries of a "KEY = value" text.</summary>
	public void Load(string text)
	{
		if (text == null) return;
		foreach (var raw in text.Replace("\r", "").Split('\n'))
		{
			var line = raw.Trim();
			if (line.Length == 0 || line.StartsWith("//")) continue;
			int eq = line.IndexOf('=');
			if (eq <= 0) continue;
			var key = line.Substring(0, eq).Trim();
			var val = line.Substring(eq + 1).Trim();
			mDictionary[key] = val.Replace("\\n", "\n");
		}
	}

	/// <summary>The text of the key in the current language, else the key.</summary>
	public string Get(string key)
	{
		if (key == null) return null;
		string val;
		return mDictionary.TryGetValue(key, out val) ? val : key;
	}

	public static string Localize(string key) { return instance.Get(key); }

	void Broadcast()
	{
		var seen = new HashSet<GameObject>();
		foreach (var o in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
		{
			var mb = o as MonoBehaviour;
			if (mb == null || !seen.Add(mb.gameObject)) continue;
			mb.gameObject.SendMessage("OnLocalize", this, SendMessageOptions.DontRequireReceiver);
		}
	}
}

/// <summary>Puts the text of `key` (or, without a key, of the label's own text) into the label or sprite name.</summary>
public partial class UILocalize : MonoBehaviour
{
	public string key;

	bool mStarted;

	void Start() { mStarted = true; Localize(); }

	void OnEnable() { if (mStarted) Localize(); }

	void OnLocalize(Localization loc) { Localize(); }

	public void Localize()
	{
		var label = GetComponent<UILabel>();
		var sprite = GetComponent<UISprite>();
		if (string.IsNullOrEmpty(key))
		{
			if (label != null) key = label.text;
			else if (sprite != null) key = sprite.spriteName;
		}
		if (string.IsNullOrEmpty(key)) return;
		var val = Localization.Localize(key);
		if (label != null) label.text = val;
		else if (sprite != null) sprite.spriteName = val;
	}
}
