// Stand-in for the Vungle video plugin (namespace Plugins.Vungle). Nothing is shown: a video is
// available while VunglePlugin.Available is true, and DisplayAdvert tells the listeners the video
// started, was watched to its end ("15.0#15.0") and ended, at once.
using System.Collections.Generic;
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

		public void Run() { }
		public void ShouldAutoRotate(bool autoRotate) { }
		public void SetSoundEnabled(bool enabled) { }
		public bool IsVideoAvailable() { return Available; }

		public void DisplayAdvert()
		{
			if (!Available) return;
			foreach (var l in Listeners())
			{
				l.OnVungleAdStart();
				l.OnVungleView("15.0#15.0");
				l.OnVungleAdEnd();
			}
		}

		/// <summary>Every IVungleListener on this object, else in the scene.</summary>
		List<IVungleListener> Listeners()
		{
			var result = new List<IVungleListener>();
			foreach (var c in GetComponents<MonoBehaviour>())
				if (c is IVungleListener l) result.Add(l);
			if (result.Count > 0) return result;
			foreach (var o in Object.FindObjectsOfType(typeof(MonoBehaviour)))
				if (o is IVungleListener l) result.Add(l);
			return result;
		}
	}
}
