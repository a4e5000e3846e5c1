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

		static readonly HashSet<string> Cached = new HashSet<string>();

		/// <summary>
		/// The app id and signature are ignored in this stub, whereas the real plugin starts its
		/// Chartboost session with them.
		/// </summary>
		public static void init(string appId, string appSignature) { }

		public static void cacheInterstitial(string location)
		{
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

		/// <summary>
		/// Pausing does nothing in this stub, whereas the real plugin passes the pause state on to
		/// the native SDK.
		/// </summary>
		public static void pause(bool paused) { }

		public static void destroy() { Cached.Clear(); }
	}

	public static class CBManager
	{
		public enum CBImpressionError
		{
			NoAdFound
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
