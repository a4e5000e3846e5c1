// Stand-in for the Google Mobile Ads plugin (namespace GoogleMobileAds.Api). Nothing is shown:
// while InterstitialAd.Available is true an interstitial loads at once, and Show reports it
// opened, closing and closed at once. Banners do nothing.
using System;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Bottom }

	public class AdSize
	{
		public AdSize(int width, int height) { }

		public static readonly AdSize IABBanner = new AdSize(468, 60);
	}

	public class AdRequest
	{
		AdRequest() { }

		public class Builder
		{
			public AdRequest Build() { return new AdRequest(); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs { }

	public class BannerView
	{
		public event EventHandler<EventArgs> AdLoaded;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position) { }

		public void LoadAd(AdRequest request)
		{
			AdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public void Show() { }
		public void Hide() { }
	}

	public class InterstitialAd
	{
		/// <summary>Stand-in: whether interstitials load (default true).</summary>
		public static bool Available = true;
		/// <summary>Record: how many interstitials were shown.</summary>
		public static int ShowCount;

		bool _loaded;

		public event EventHandler<EventArgs> AdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> AdFailedToLoad;
		public event EventHandler<EventArgs> AdOpened;
		public event EventHandler<EventArgs> AdClosing;
		public event EventHandler<EventArgs> AdClosed;
		/// <summary>Never raised here (no one taps the ad).</summary>
#pragma warning disable CS0067
		public event EventHandler<EventArgs> AdLeftApplication;
#pragma warning restore CS0067

		public InterstitialAd(string adUnitId) { }

		public bool IsLoaded() { return _loaded; }

		public void LoadAd(AdRequest request)
		{
			if (Available)
			{
				_loaded = true;
				AdLoaded?.Invoke(this, EventArgs.Empty);
			}
			else
			{
				_loaded = false;
				AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs());
			}
		}

		public void Show()
		{
			if (!_loaded) return;
			_loaded = false;
			ShowCount++;
			AdOpened?.Invoke(this, EventArgs.Empty);
			AdClosing?.Invoke(this, EventArgs.Empty);
			AdClosed?.Invoke(this, EventArgs.Empty);
		}
	}
}
