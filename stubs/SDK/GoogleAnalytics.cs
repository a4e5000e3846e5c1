// Stand-in for the game's Google Analytics bridge Plugins.Google.Analytics.GoogleAnalytics.
// Nothing is sent: hits are kept in GoogleAnalytics.Hits.
using System.Collections.Generic;

namespace Plugins.Google.Analytics
{
	public static class GoogleAnalytics
	{
		public class Hit
		{
			/// <summary>"event" or "view".</summary>
			public string Type;
			public string Category;
			public string Action;
			public string Label;
			public long Value;
			public override string ToString() { return Type + ":" + Category + "/" + Action + "/" + Label + "/" + Value; }
		}

		/// <summary>Record: events and views, in order.</summary>
		public static readonly List<Hit> Hits = new List<Hit>();

		public static void Run(string trackerId, int dispatchPeriod, int sampleRate, bool debugMode, bool enabled) { }

		public static void SendEvent(string category, string action, string label, long value)
		{
			Hits.Add(new Hit { Type = "event", Category = category, Action = action, Label = label, Value = value });
		}

		public static void SendView(string name)
		{
			Hits.Add(new Hit { Type = "view", Label = name });
		}

		public static void Dispatch() { }
	}
}
