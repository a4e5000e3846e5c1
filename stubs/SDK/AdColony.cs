// Stand-in for the AdColony video-for-virtual-currency plugin (namespace Plugins.AdColony).
// Nothing is shown: a configured zone has a video while AdColony.Available is true, and ShowV4VC
// reports the video watched through OnV4VCResult(true, currency name, 0) at once. The currency name
// of a zone comes from ZoneCurrencies (set by the start program; the zone id if unset).
using System.Collections.Generic;

namespace Plugins.AdColony
{
	public delegate void V4VCResultDelegate(bool success, string currencyName, int amount);

	public static class AdColony
	{
		/// <summary>Set by the game: told the outcome of each video.</summary>
		public static V4VCResultDelegate OnV4VCResult;

		/// <summary>Stand-in: whether videos are available (default true).</summary>
		public static bool Available = true;
		/// <summary>Stand-in: zone id -> currency name reported for it.</summary>
		public static readonly Dictionary<string, string> ZoneCurrencies = new Dictionary<string, string>();

		public static bool Configured { get; private set; }

		public static void Configure(string appVersion, string appId, params string[] zoneIds)
		{
			Configured = true;
		}

		public static bool IsV4VCAvailable(string zoneId) { return Configured && Available; }

		/// <summary>Shows the video and reports it watched; false when none is available.</summary>
		public static bool ShowV4VC(bool popupResult, string zoneId)
		{
			if (!IsV4VCAvailable(zoneId)) return false;
			string name;
			if (zoneId == null || !ZoneCurrencies.TryGetValue(zoneId, out name)) name = zoneId;
			if (OnV4VCResult != null) OnV4VCResult(true, name, 0);
			return true;
		}
	}
}
