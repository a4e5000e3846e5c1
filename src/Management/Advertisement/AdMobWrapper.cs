/*
 * Serves a bottom IAB banner and an interstitial through Google Mobile Ads. Initialize builds both
 * views, wires the interstitial events and starts loading the first interstitial. ShowFullscreen
 * records the scene to open afterwards. Each closing, load-failure or leave-application event then
 * hands control to FullscreenAdFinished, which switches scene and loads the next ad.
 */
using GoogleMobileAds.Api;
using UnityEngine;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class AdMobWrapper : FullscreenAdWrapper
	{
		public string BannerId;
		public string FullscreenId;
		public bool DebugMode;

		private BannerView _bannerView;
		private InterstitialAd _interstitial;
		
		public override void Initialize()
		{
			_bannerView = new BannerView(BannerId, AdSize.IABBanner, AdPosition.Bottom);
			_interstitial = new InterstitialAd(FullscreenId);

			// Called when an ad request has successfully loaded.
			_interstitial.AdLoaded += HandleInterstitialLoaded;
			// Called when an ad request failed to load.
			_interstitial.AdFailedToLoad += HandleInterstitialFailedToLoad;
			// Called when an ad is shown.
			_interstitial.AdOpened += HandleInterstitialOpened;
			// Called when the ad is closing.
			_interstitial.AdClosing += HandleInterstitialClosing;
			// Called when the ad is closed.
			_interstitial.AdClosed += HandleInterstitialClosed;
			// Called when the ad click caused the user to leave the application.
			_interstitial.AdLeftApplication += HandleInterstitialLeftApplication;

			CacheNextAd();
		}

		public override bool IsBannerAvaliable()
		{
			return true;
		}

		public override void ShowBanner()
		{
			// Once a banner has been loaded and shown, repeated calls make no new request until
			// HideBanner clears the flag.
			if (IsVisible) return;
			if (_bannerView == null)
			{
				// Lazily builds the views if Initialize has not run; this also rebuilds the
				// interstitial and subscribes its handlers again.
				Initialize();
			}
			if (_bannerView == null)
			{
				Debug.Log("AdMobWrapper: _bannerView == null");
				return;
			}

			// Each show issues a fresh ad request before displaying the banner.
			_bannerView.LoadAd(new AdRequest.Builder().Build());
			_bannerView.Show();

			IsVisible = true;
		}

		public override void HideBanner()
		{
			IsVisible = false;
			if (_bannerView != null)
			{
				_bannerView.Hide();
			}
		}

		public override bool IsFullscreenAvaliable()
		{
			return _interstitial.IsLoaded();
		}

		public override void ShowFullscreen(UserInterfaceHelper.SceneType? sceneAfter)
		{
			if (_interstitial.IsLoaded())
			{
				_sceneAfter = sceneAfter;
				_interstitial.Show();
			}
			else
			{
				// This path does not store sceneAfter, so FullscreenAdFinished only switches scene
				// if one is still pending from an earlier show.
				FullscreenAdFinished();
			}
		}

		protected override void CacheNextAd()
		{
			_interstitial.LoadAd(new AdRequest.Builder().Build());
		}

		public void HandleInterstitialLoaded(object sender, System.EventArgs args)
		{
		}

		public void HandleInterstitialFailedToLoad(object sender, AdFailedToLoadEventArgs args)
		{
			FullscreenAdFinished();
		}

		public void HandleInterstitialOpened(object sender, System.EventArgs args)
		{
			if (Managers.AppMenu != null) Managers.AppMenu.QuitFullscreenAdAlreadyShown = true;
			AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
		}

		private void HandleInterstitialClosing(object sender, System.EventArgs args)
		{
			// Closing, closed and left-application can all fire for one ad; the first clears the
			// pending scene, so the later calls do nothing.
			FullscreenAdFinished();
		}

		public void HandleInterstitialClosed(object sender, System.EventArgs args)
		{
			FullscreenAdFinished();
		}

		public void HandleInterstitialLeftApplication(object sender, System.EventArgs args)
		{
			FullscreenAdFinished();
		}
	}
}
