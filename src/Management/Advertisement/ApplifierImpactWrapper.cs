/*
 * Plays Applifier Impact videos, choosing the reward item key from the video type and passing
 * display options built from inspector flags and the player's mute setting. The video type is
 * remembered so that the completion callback, subscribed while enabled, can route an unskipped
 * video to the shared reward handling.
 */
using System.Collections.Generic;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class ApplifierImpactWrapper : AdvertisementWrapper
	{
		public bool OpenAnimated;
		public bool NoOfferscreen;
		public bool VideoUsesDeviceOrientation;

		public string ZoneId;
		public string RefuelKey;
		public string RepairKey;
		public string FreeOffersKey;

		public ApplifierImpactMobile Plugin;

		private AppAdvertisement.VideoType _lastVideo;

		private void OnEnable()
		{
			ApplifierImpactMobile._videoCompletedDelegate += ApplifierImpactVideoCompleted;
		}

		private void OnDisable()
		{
			// Assigning null clears every subscriber of the static delegate, not only this
			// handler.
			ApplifierImpactMobile._videoCompletedDelegate = null;
		}

		public override void Initialize()
		{
			ApplifierImpactMobile.init();
		}

		public override bool IsVideoAvailable(AppAdvertisement.VideoType video)
		{
			// The video type is ignored; availability depends only on the SDK.
			return ApplifierImpactMobile.canShowCampaigns() && ApplifierImpactMobile.canShowImpact();
		}

		public override void ShowVideo(AppAdvertisement.VideoType video)
		{
			_lastVideo = video;
			var itemKey = string.Empty;
			switch (video)
			{
				case AppAdvertisement.VideoType.None:
					itemKey = FreeOffersKey;
					break;
				case AppAdvertisement.VideoType.Refuel:
					itemKey = RefuelKey;
					break;
				case AppAdvertisement.VideoType.Repair:
					itemKey = RepairKey;
					break;
			}
			var option = new Dictionary<string, string>();
			option.Add("openAnimated", OpenAnimated ? "true" : "false");
			option.Add("noOfferScreen", NoOfferscreen ? "true" : "false");
			option.Add("muteVideoSounds", Managers.Profiles.Options.Sound.MuteSound ? "true" : "false");
			option.Add("useDeviceOrientationForVideo", VideoUsesDeviceOrientation ? "true" : "false");
			ApplifierImpactMobile.showImpact(ZoneId, itemKey, option);
		}

		public void ApplifierImpactVideoCompleted(string rewardItemKey, bool skipped)
		{
			if (!skipped)
			{
				// Passing 0 means free-offer videos receive the configured minimum reward;
				// rewardItemKey is not used.
				AdvertCompleted(_lastVideo, 0);
			}
		}
	}
}
