// Stand-in for the GameAnalytics Unity SDK: GA (SettingsGA.Build, API.Design.NewEvent) and the
// components GA_Gui, GA_SpecialEvents, GA_SystemTracker. Nothing is sent.
using UnityEngine;

public static partial class GA
{
	public static class SettingsGA
	{
		public static string Build;
	}

	public static class API
	{
		public static class Design
		{
			public static void NewEvent(string eventName, Vector3 trackPosition) { }
		}
	}
}

public partial class GA_Gui : MonoBehaviour { }

public partial class GA_SpecialEvents : MonoBehaviour { }

public partial class GA_SystemTracker : MonoBehaviour
{
	public int FpsCriticalThreshold = 30;
	public bool SubmitFpsCritical = true;
	public bool SubmitFpsAverage = true;
}
