// Stand-in for NGUI's NGUITools: sound volume, PlaySound (recorded, nothing is heard) and AddChild.
using System.Collections.Generic;
using UnityEngine;

public static partial class NGUITools
{
	/// <summary>0 mutes NGUI sounds.</summary>
	public static float soundVolume = 1f;

	/// <summary>Clips PlaySound played (audible: clip given and volume * soundVolume above 0.01), in order.</summary>
	public static readonly List<AudioClip> PlayedSounds = new List<AudioClip>();

	public static AudioSource PlaySound(AudioClip clip) { return PlaySound(clip, 1f, 1f); }

	public static AudioSource PlaySound(AudioClip clip, float volume) { return PlaySound(clip, volume, 1f); }

	public static AudioSource PlaySound(AudioClip clip, float volume, float pitch)
	{
		if (clip != null && volume * soundVolume > 0.01f) PlayedSounds.Add(clip);
		return null;
	}

	/// <summary>A new empty child of parent at its origin.</summary>
	public static GameObject AddChild(GameObject parent)
	{
		var go = new GameObject("GameObject");
		Attach(go, parent);
		return go;
	}

	/// <summary>A copy of prefab (Instantiate) as a child of parent at its origin.</summary>
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		var go = Object.Instantiate(prefab) as GameObject;
		Attach(go, parent);
		return go;
	}

	static void Attach(GameObject go, GameObject parent)
	{
		if (go == null || parent == null) return;
		var t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
	}
}
