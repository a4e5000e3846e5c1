// Stand-in for iTween (global class): RotateUpdate turns an object's rotation a step towards the
// given euler angles each call, the step being deltaTime / "time" of the remaining angle.
using System.Collections;
using UnityEngine;

public partial class iTween : MonoBehaviour
{
	/// <summary>Args: "rotation" (Vector3 euler angles or a Transform), "time" (seconds, default 1), "islocal" (default false).</summary>
	public static void RotateUpdate(GameObject target, Hashtable args)
	{
		if (target == null || args == null) return;
		var t = target.transform;
		bool isLocal = Get(args, "islocal") is bool b && b;
		object rot = Get(args, "rotation");
		Vector3 goal;
		if (rot is Vector3 v) goal = v;
		else if (rot is Transform tr) goal = isLocal ? tr.localEulerAngles : tr.eulerAngles;
		else return;
		float time = 1f;
		var tm = Get(args, "time");
		if (tm != null) time = System.Convert.ToSingle(tm);

		float step = time > 0f ? Time.deltaTime / time : 1f;
		if (step > 1f) step = 1f;
		var now = isLocal ? t.localEulerAngles : t.eulerAngles;
		var next = new Vector3(Angle(now.x, goal.x, step), Angle(now.y, goal.y, step), Angle(now.z, goal.z, step));
		if (isLocal) t.localEulerAngles = next; else t.eulerAngles = next;
	}

	static object Get(Hashtable args, string key)
	{
		foreach (DictionaryEntry e in args)
			if (string.Equals(e.Key as string, key, System.StringComparison.OrdinalIgnoreCase)) return e.Value;
		return null;
	}

	/// <summary>From a towards b by the fraction f, the short way round.</summary>
	static float Angle(float a, float b, float f)
	{
		float d = ((b - a) % 360f + 540f) % 360f - 180f;
		return a + d * f;
	}
}
