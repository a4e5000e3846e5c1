// Stand-in for the Chartboost interstitial plugin (namespace Chartboost: CBBinding, CBManager).
// Nothing is shown: while CBBinding.Available is true caching succeeds at once, and
// showInterstitial reports the ad shown, dismissed and closed through CBManager's events at once.
using System;
using System.Collections.Generic;

namespace Chartboost
{
	public static class CBBinding
	{
		/// <summary>Stand-in: whether ads load (default true).</summary>
		public static bool Available = true;
		/// <summary>Record: locations of the interstitials shown, in order.</summary>
		public static readonly List<string> ShownLocations = new List<string>();
		/// <summary>Record: every call, e.g. "init", "cache:Default", "show:Default", "pause:True".</summary>
		public static readonly List<string> Calls = new List<string>();

		static readonly HashSet<string> Cached = new HashSet<string>();

		public static bool Initialized { get; private set; }

		public static void init(string appId, string appSignature) { Calls.Add("init"); Initialized = true; }

		public static void cacheInterstitial(string location)
		{
			Calls.Add("cache:" + location);
			if (Available)
			{
				Cached.Add(location ?? "");
				CBManager.OnDidCacheInterstitial(location);
			}
			else CBManager.OnDidFailToLoadInterstitial(location, CBManager.CBImpressionError.NoAdFound);
		}

		public static bool hasCachedInterstitial(string location) { return Available && Cached.Contains(location ?? ""); }

		public static void showInterstitial(string location)
		{
			Calls.Add("show:" + location);
			ShownLocations.Add(location);
			if (!Available)
			{
				CBManager.OnDidFailToLoadInterstitial(location, CBManager.CBImpressionError.NoAdFound);
				return;
			}
			Cached.Remove(location ?? "");
			CBManager.OnDidShowInterstitial(location);
			CBManager.OnDidDismissInterstitial(location);
			CBManager.OnDidCloseInterstitial(location);
		}

		public static void pause(bool paused) { Calls.Add("pause:" + paused); }

		public static void destroy() { Calls.Add("destroy"); Initialized = false; Cached.Clear(); }
	}

	public static class CBManager
	{
		public enum CBImpressionError
		{
			Internal, InternetUnavailable, TooManyConnections, WrongOrientation, FirstSessionInterstitialsDisabled,
			NetworkFailure, NoAdFound, SessionNotStarted, ImpressionAlreadyVisible, UserCancellation, InvalidLocation
		}

		public static event Action<string> didCacheInterstitialEvent;
		public static event Action<string, CBImpressionError> didFailToLoadInterstitialEvent;
		public static event Action<string> didShowInterstitialEvent;
		public static event Action<string> didDismissInterstitialEvent;
		public static event Action<string> didCloseInterstitialEvent;

		internal static void OnDidCacheInterstitial(string l) { didCacheInterstitialEvent?.Invoke(l); }
		internal static void OnDidFailToLoadInterstitial(string l, CBImpressionError e) { didFailToLoadInterstitialEvent?.Invoke(l, e); }
		internal static void OnDidShowInterstitial(string l) { didShowInterstitialEvent?.Invoke(l); }
		internal static void OnDidDismissInterstitial(string l) { didDismissInterstitialEvent?.Invoke(l); }
		internal static void OnDidCloseInterstitial(string l) { didCloseInterstitialEvent?.Invoke(l); }
	}
}
