/*
 * Plays Vungle videos with sound following the player's mute option. It rewards the remembered
 * video type when the view report shows the video was watched to the end.
 */
using System.Text.RegularExpressions;
using Plugins.Vungle;
using UnityEngine;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class VungleWrapper : AdvertisementWrapper, IVungleListener
	{
		public VunglePlugin Vungle;

		private AppAdvertisement.VideoType _lastVideo;

		private void Awake()
		{
		}

		public override void Initialize()
		{
			Vungle.Run();
			Vungle.ShouldAutoRotate(true);
		}

		public override bool IsVideoAvailable(AppAdvertisement.VideoType video)
		{
			return Vungle.IsVideoAvailable();
		}

		public override void ShowVideo(AppAdvertisement.VideoType video)
		{
			Vungle.SetSoundEnabled(!Managers.Profiles.Options.Sound.MuteSound);
			_lastVideo = video;
			Vungle.DisplayAdvert();
		}

		public void OnVungleAdStart()
		{
		}

		public void OnVungleAdEnd()
		{
		}

		public void OnVungleView(string watchedToTotalSeconds)
		{
			var p = new Regex(@"([\d\.]+)#([\d\.]+)");
			var m = p.Match(watchedToTotalSeconds);

			// The report is "watched#total" and only identical texts count: "30#30" rewards, while
			// "29.5#30" or "30.0#30" do not.
			if (m.Groups.Count == 3 && m.Groups[1].Value == m.Groups[2].Value)
			{
				AdvertCompleted(_lastVideo, 0);
			}
		}
	}
}
