// Stand-in for NGUI's EventDelegate: a callback kept in a List<EventDelegate> (onChange, onFinished)
// with the static helpers Add/Remove/Execute the game calls.
using System.Collections.Generic;

public partial class EventDelegate
{
	public delegate void Callback();

	Callback mCallback;

	public EventDelegate(Callback call) { mCallback = call; }

	public bool isValid
	{
		get { return mCallback != null; }
	}

	public bool Execute()
	{
		if (mCallback != null) { mCallback(); return true; }
		return false;
	}

	public override bool Equals(object obj)
	{
		if (obj == null) return !isValid;
		if (obj is Callback cb) return mCallback != null && mCallback.Equals(cb);
		if (obj is EventDelegate ed)
		{
			if (mCallback != null) return mCallback.Equals(ed.mCallback);
			return ed.mCallback == null;
		}
		return false;
	}

	/// <summary>Runs every delegate of the list. The list may change meanwhile.</summary>
	public static void Execute(List<EventDelegate> list)
	{
		if (list == null) return;
		foreach (var del in list.ToArray())
		{
			if (del == null || !list.Contains(del)) continue;
			del.Execute();
		}
	}

	/// <summary>Adds the callback unless the list already holds it (then that entry is returned).</summary>
	public static EventDelegate Add(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return null;
		foreach (var d in list)
			if (d != null && d.Equals(callback)) return d;
		var del = new EventDelegate(callback);
		list.Add(del);
		return del;
	}

	public static bool Remove(List<EventDelegate> list, Callback callback)
	{
		if (list == null) return false;
		for (int i = 0; i < list.Count; i++)
			if (list[i] != null && list[i].Equals(callback)) { list.RemoveAt(i); return true; }
		return false;
	}
}
