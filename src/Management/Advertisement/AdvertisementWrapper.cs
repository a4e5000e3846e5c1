/*
 * Base for every ad network wrapper. By default a network serves no format: show and hide calls
 * log an InvalidOperationException instead of throwing, and availability checks return false.
 * Subclasses override only what they support, and the AdvertCompleted pair turns a finished video
 * into its reward.
 */
using System;
using UnityEngine;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public abstract class AdvertisementWrapper : MonoBehaviour
	{
		public AppAdvertisement.AdNetworkType AdNetwork;
		public GameObject AdManager;

		[HideInInspector]
		public bool Disabled;
		[HideInInspector]
		public byte OfferWall;
		[HideInInspector]
		public byte Video;
		[HideInInspector]
		public byte Fullscreen;
		[HideInInspector]
		public byte Banner;
		[HideInInspector]
		public byte Number;

		[HideInInspector]
		public bool IsInitialized;
		[HideInInspector]
		public bool IsVisible;

		public abstract void Initialize();

		public virtual void ShowBanner()
		{
			Debug.LogException(new InvalidOperationException(AdNetwork + " doesn't serve Banner!"));
		}

		public virtual void HideBanner()
		{
			Debug.LogException(new InvalidOperationException(AdNetwork + " doesn't serve Banner!"));
		}

		public virtual bool IsBannerAvaliable()
		{
			return false;
		}

		public virtual void ShowOfferWall()
		{
			Debug.LogException(new InvalidOperationException(AdNetwork + " doesn't serve OfferWall!"));
		}

		public virtual void ShowFullscreen(UserInterfaceHelper.SceneType? sceneAfter)
		{
			Debug.LogException(new InvalidOperationException(AdNetwork + " doesn't serve Fullscreen!"));
		}

		public virtual void ShowVideo(AppAdvertisement.VideoType video)
		{
			Debug.LogException(new InvalidOperationException(AdNetwork + " doesn't serve Video!"));
		}

		public virtual bool IsOfferWallAvaliable()
		{
			return false;
		}

		public virtual bool IsFullscreenAvaliable()
		{
			return false;
		}

		public virtual bool IsVideoAvailable(AppAdvertisement.VideoType video)
		{
			return false;
		}

		public void AdvertCompleted(AppAdvertisement.VideoType video, int reward)
		{
			// Refuel and Repair call the scene's MechanicHelper and ignore reward; any other type
			// credits the reward.
			var mechanicHelper = FindObjectOfType(typeof(MechanicHelper)) as MechanicHelper;
			if(video == AppAdvertisement.VideoType.Refuel)
			{
				mechanicHelper.RefuelAfterAd();
			} else if(video == AppAdvertisement.VideoType.Repair)
			{
				mechanicHelper.RepairAfterAd();
			} else 
			{
				AdvertCompleted(reward);
			} 
		}

		public void AdvertCompleted(int reward)
		{
			// The configured VideoReward acts as a floor: with a floor of 10, a reward of 0
			// becomes 10 while 25 stays 25.
			if (reward < Managers.Runner.Config.Settings.Advertising.VideoReward)
			{
				reward = Managers.Runner.Config.Settings.Advertising.VideoReward;
			}
			Managers.Profiles.ActionEarn(reward, 0, 0);
		}

		protected AdvertisementWrapper()
		{
		}
	}
}
