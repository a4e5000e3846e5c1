// Stand-in for the GameAnalytics Unity SDK: GA (SettingsGA.Build, API.Design.NewEvent) and the
// components GA_Gui, GA_SpecialEvents, GA_SystemTracker. Nothing is sent: design events are kept
// in GA.Events.
using System.Collections.Generic;
using UnityEngine;

public static partial class GA
{
	public class DesignEvent
	{
		public string EventName;
		public float? Value;
		public Vector3? Position;
		public override string ToString() { return EventName; }
	}

	/// <summary>Record: design events, in order.</summary>
	public static readonly List<DesignEvent> Events = new List<DesignEvent>();

	public static class SettingsGA
	{
		public static string Build;
		public static string GameKey;
		public static string SecretKey;
	}

	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName) { Add(eventName, null, null); }
			public static void NewEvent(string eventName, float eventValue) { Add(eventName, eventValue, null); }
			public static void NewEvent(string eventName, Vector3 trackPosition) { Add(eventName, null, trackPosition); }
			public static void NewEvent(string eventName, float eventValue, Vector3 trackPosition) { Add(eventName, eventValue, trackPosition); }

			static void Add(string name, float? value, Vector3? position)
			{
				Events.Add(new DesignEvent { EventName = name, Value = value, Position = position });
			}
		}
	}
}

public partial class GA_Gui : MonoBehaviour
{
}

public partial class GA_SpecialEvents : MonoBehaviour
{
}

public partial class GA_SystemTracker : MonoBehaviour
{
	public int FpsCriticalThreshold = 30;
	public bool SubmitFpsCritical = true;
	public bool SubmitFpsAverage = true;
}
