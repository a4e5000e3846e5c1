/*
 * Shows Chartboost interstitials at one fixed location, using the app id and signature of the
 * current store. Event handlers are added in OnEnable and removed on quit, before the binding is
 * destroyed. ShowFullscreen stores the scene to open afterwards. The dismiss, close and
 * load-failure events then pass control to FullscreenAdFinished, which switches scene and caches
 * the next interstitial.
 */
using System;
using Base;
using Chartboost;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class ChartboostWrapper : FullscreenAdWrapper
	{
		/// <summary>
		/// This field is static, so it is shared by all instances for the life of the process: the
		/// first availability check reports true whatever is cached.
		/// </summary>
		public static bool ForceShow = true;

		public ChartboostStore GooglePlay;
		public ChartboostStore Amazon;
		public ChartboostStore AppStore;

		/// <summary>
		/// Every cache, check and show call uses this single location name.
		/// </summary>
		private string _location = "Default";

		/// <summary>
		/// Both credential getters throw ArgumentOutOfRangeException for a market other than the
		/// three configured stores.
		/// </summary>
		public string AppId
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.AppId;
					case GameVariables.MarketType.Amazon:
						return Amazon.AppId;
					case GameVariables.MarketType.AppStore:
						return AppStore.AppId;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public string AppSignature
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.AppSignature;
					case GameVariables.MarketType.Amazon:
						return Amazon.AppSignature;
					case GameVariables.MarketType.AppStore:
						return AppStore.AppSignature;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		private void OnEnable()
		{
			CBManager.didCloseInterstitialEvent += CbManagerOnDidCloseInterstitialEvent;
			CBManager.didFailToLoadInterstitialEvent += CbManagerOnDidFailToLoadInterstitialEvent;
			CBManager.didDismissInterstitialEvent += CbManagerOnDidDismissInterstitialEvent;
			CBManager.didShowInterstitialEvent += CbManagerOnDidShowInterstitialEvent;
			CBManager.didCacheInterstitialEvent += CbManagerOnDidCacheInterstitialEvent;
		}

		private void OnApplicationQuit()
		{
			CBManager.didCloseInterstitialEvent -= CbManagerOnDidCloseInterstitialEvent;
			CBManager.didFailToLoadInterstitialEvent -= CbManagerOnDidFailToLoadInterstitialEvent;
			CBManager.didDismissInterstitialEvent -= CbManagerOnDidDismissInterstitialEvent;
			CBManager.didShowInterstitialEvent -= CbManagerOnDidShowInterstitialEvent;
			CBManager.didCacheInterstitialEvent -= CbManagerOnDidCacheInterstitialEvent;

			CBBinding.destroy();
		}

		public override void Initialize()
		{
			CBBinding.init(AppId, AppSignature);
			CacheNextAd();
		}

		public override bool IsFullscreenAvaliable()
		{
			// A miss requests caching at once, so a later check can succeed; this call still
			// returns false unless ForceShow overrides it.
			var result = CBBinding.hasCachedInterstitial(_location);
			if (!result)
			{
				CacheNextAd();
			}
			if (ForceShow)
			{
				ForceShow = false;
				return true;
			}
			return result;
		}

		public override void ShowFullscreen(UserInterfaceHelper.SceneType? sceneAfter)
		{
			_sceneAfter = sceneAfter;
			CBBinding.showInterstitial(_location);
		}

		protected override void CacheNextAd()
		{
			CBBinding.cacheInterstitial(_location);
		}

		protected override void HandlePause(bool paused)
		{
			CBBinding.pause(paused);
		}

		private void CbManagerOnDidCacheInterstitialEvent(string s)
		{
		}

		private void CbManagerOnDidShowInterstitialEvent(string s)
		{
			if (Managers.AppMenu != null) Managers.AppMenu.QuitFullscreenAdAlreadyShown = true;
			// As in AdMob's opened handler, the menu flag is set only when a menu exists, and the
			// banner is hidden while the interstitial is up.
			AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
		}

		private void CbManagerOnDidDismissInterstitialEvent(string s)
		{
			FullscreenAdFinished();
		}

		private void CbManagerOnDidFailToLoadInterstitialEvent(string s,
			CBManager.CBImpressionError cbImpressionError)
		{
			FullscreenAdFinished();
		}

		private void CbManagerOnDidCloseInterstitialEvent(string s)
		{
			FullscreenAdFinished();
		}
	}

	[Serializable]
	public class ChartboostStore
	{
		public string AppId;
		public string AppSignature;
	}
}
