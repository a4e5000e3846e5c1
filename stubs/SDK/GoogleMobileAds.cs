// Stand-in for the Google Mobile Ads plugin (namespace GoogleMobileAds.Api). Nothing is shown:
// while InterstitialAd.Available is true an interstitial loads at once, and Show reports it
// opened, closing and closed at once. Banners only keep whether they are shown.
using System;
using System.Collections.Generic;

namespace GoogleMobileAds.Api
{
	public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

	public class AdSize
	{
		public int Width { get; private set; }
		public int Height { get; private set; }

		public AdSize(int width, int height) { Width = width; Height = height; }

		public static readonly AdSize Banner = new AdSize(320, 50);
		public static readonly AdSize MediumRectangle = new AdSize(300, 250);
		public static readonly AdSize IABBanner = new AdSize(468, 60);
		public static readonly AdSize Leaderboard = new AdSize(728, 90);
		public static readonly AdSize SmartBanner = new AdSize(0, 0);
	}

	public class AdRequest
	{
		public List<string> TestDevices { get; private set; }
		public List<string> Keywords { get; private set; }

		AdRequest(List<string> devices, List<string> keywords) { TestDevices = devices; Keywords = keywords; }

		public class Builder
		{
			readonly List<string> _devices = new List<string>();
			readonly List<string> _keywords = new List<string>();

			public Builder AddTestDevice(string deviceId) { _devices.Add(deviceId); return this; }
			public Builder AddKeyword(string keyword) { _keywords.Add(keyword); return this; }
			public AdRequest Build() { return new AdRequest(new List<string>(_devices), new List<string>(_keywords)); }
		}
	}

	public class AdFailedToLoadEventArgs : EventArgs
	{
		public string Message { get; set; }
	}

	public class BannerView
	{
		/// <summary>Record: how many banner loads were asked.</summary>
		public static int LoadCount;
		/// <summary>Record: the banners made.</summary>
		public static readonly List<BannerView> Created = new List<BannerView>();

		public string AdUnitId { get; private set; }
		public AdSize Size { get; private set; }
		public AdPosition Position { get; private set; }
		public bool IsShown { get; private set; }

		public event EventHandler<EventArgs> AdLoaded;

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			AdUnitId = adUnitId; Size = adSize; Position = position;
			Created.Add(this);
		}

		public void LoadAd(AdRequest request)
		{
			LoadCount++;
			AdLoaded?.Invoke(this, EventArgs.Empty);
		}

		public void Show() { IsShown = true; }
		public void Hide() { IsShown = false; }
		public void Destroy() { IsShown = false; }
	}

	public class InterstitialAd
	{
		/// <summary>Stand-in: whether interstitials load (default true).</summary>
		public static bool Available = true;
		/// <summary>Record: how many interstitials were shown.</summary>
		public static int ShowCount;

		public string AdUnitId { get; private set; }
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

		public InterstitialAd(string adUnitId) { AdUnitId = adUnitId; }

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
				AdFailedToLoad?.Invoke(this, new AdFailedToLoadEventArgs { Message = "No fill" });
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

		public void Destroy() { _loaded = false; }
	}
}
