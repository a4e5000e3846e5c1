// Stand-in for the Vungle video plugin (namespace Plugins.Vungle). Nothing is shown: a video is
// available while VunglePlugin.Available is true, and DisplayAdvert tells the listener the video
// started, was watched to its end ("15.0#15.0") and ended, at once.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Plugins.Vungle
{
	public interface IVungleListener
	{
		void OnVungleAdStart();
		void OnVungleAdEnd();
		/// <summary>"watched#total" seconds.</summary>
		void OnVungleView(string watchedToTotalSeconds);
	}

	public partial class VunglePlugin : MonoBehaviour
	{
		/// <summary>Stand-in: whether a video is available (default true).</summary>
		public static bool Available = true;
		/// <summary>Stand-in: seconds of the video, reported as watched in full.</summary>
		public static float VideoSeconds = 15f;

		/// <summary>Who is told; when null, every IVungleListener on this object, else in the scene.</summary>
		public IVungleListener Listener;

		public void Run() { }
		public void ShouldAutoRotate(bool autoRotate) { }
		public void SetSoundEnabled(bool enabled) { }
		public bool IsVideoAvailable() { return Available; }

		public void DisplayAdvert()
		{
			if (!Available) return;
			var secs = VideoSeconds.ToString("0.0", CultureInfo.InvariantCulture);
			foreach (var l in Listeners())
			{
				l.OnVungleAdStart();
				l.OnVungleView(secs + "#" + secs);
				l.OnVungleAdEnd();
			}
		}

		List<IVungleListener> Listeners()
		{
			var result = new List<IVungleListener>();
			if (Listener != null) { result.Add(Listener); return result; }
			foreach (var c in GetComponents<MonoBehaviour>())
				if (c is IVungleListener l) result.Add(l);
			if (result.Count > 0) return result;
			foreach (var o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
				if (o is IVungleListener l) result.Add(l);
			return result;
		}
	}
}
