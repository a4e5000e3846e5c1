/*
 * Picks AdColony settings for the current store from three per-market records and maps the game's
 * video types onto AdColony zones. Initialize registers the reward callback and configures the SDK
 * with all three zone ids. Availability checks and playback then use the zone for each video type.
 * A successful reward result is matched back by currency name and handed to the shared reward
 * handling in the base class.
 */
using System;
using Base;
using Plugins.AdColony;
using UserInterface;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class AdColonyWrapper : AdvertisementWrapper
	{
		public AdColonyStore GooglePlay;
		public AdColonyStore Amazon;
		public AdColonyStore AppStore;

		/// <summary>
		/// Each of these four getters reads the same field from the record for GameVariables.Market
		/// and throws ArgumentOutOfRangeException for any market outside the three stores.
		/// </summary>
		public string AdColonyId
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.AdColonyId;
					case GameVariables.MarketType.Amazon:
						return Amazon.AdColonyId;
					case GameVariables.MarketType.AppStore:
						return AppStore.AdColonyId;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public AdColonyZone ZoneRefuel
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.ZoneRefuel;
					case GameVariables.MarketType.Amazon:
						return Amazon.ZoneRefuel;
					case GameVariables.MarketType.AppStore:
						return AppStore.ZoneRefuel;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public AdColonyZone ZoneRepair
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.ZoneRepair;
					case GameVariables.MarketType.Amazon:
						return Amazon.ZoneRepair;
					case GameVariables.MarketType.AppStore:
						return AppStore.ZoneRepair;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public AdColonyZone ZoneFreeOffers
		{
			get
			{
				switch (GameVariables.Market)
				{
					case GameVariables.MarketType.GooglePlay:
						return GooglePlay.ZoneFreeOffers;
					case GameVariables.MarketType.Amazon:
						return Amazon.ZoneFreeOffers;
					case GameVariables.MarketType.AppStore:
						return AppStore.ZoneFreeOffers;
					default:
						throw new ArgumentOutOfRangeException();
				}
			}
		}

		public override void Initialize()
		{
			// The callback is assigned before Configure, so results raised once the SDK is running
			// reach OnV4VcResult.
			AdColony.OnV4VCResult = OnV4VcResult;
			AdColony.Configure(Managers.Runner.BundleCode.ToString(), AdColonyId, new[]
				{
					ZoneRefuel.Id,
					ZoneRepair.Id,
					ZoneFreeOffers.Id
				});
		}

		public override bool IsVideoAvailable(AppAdvertisement.VideoType video)
		{
			switch (video)
			{
				// VideoType.None is served from the free-offers zone.
				case AppAdvertisement.VideoType.None:
					return AdColony.IsV4VCAvailable(ZoneFreeOffers.Id);
				case AppAdvertisement.VideoType.Refuel:
					return AdColony.IsV4VCAvailable(ZoneRefuel.Id);
				case AppAdvertisement.VideoType.Repair:
					return AdColony.IsV4VCAvailable(ZoneRepair.Id);
				default:
					throw new ArgumentOutOfRangeException("video");
			}
		}

		public override void ShowVideo(AppAdvertisement.VideoType video)
		{
			switch (video)
			{
				case AppAdvertisement.VideoType.None:
					AdColony.ShowV4VC(false, ZoneFreeOffers.Id);
					break;
				case AppAdvertisement.VideoType.Refuel:
					AdColony.ShowV4VC(false, ZoneRefuel.Id);
					break;
				case AppAdvertisement.VideoType.Repair:
					AdColony.ShowV4VC(false, ZoneRepair.Id);
					break;
				default:
					throw new ArgumentOutOfRangeException("video");
			}
		}

		private void OnV4VcResult(bool success, string name, int amount)
		{
			// Failed results grant nothing. The zone is identified only by its currency name,
			// checked free offers first, so two zones sharing a name always resolve to the first
			// match.
			if (!success) return;
			if (name == ZoneFreeOffers.CurrencyName)
			{
				// Free offers pass the amount on, where it is raised to the configured minimum;
				// refuel and repair trigger their mechanic action instead.
				AdvertCompleted(amount);
			}
			else if (name == ZoneRefuel.CurrencyName)
			{
				AdvertCompleted(AppAdvertisement.VideoType.Refuel, amount);
			}
			else if (name == ZoneRepair.CurrencyName)
			{
				AdvertCompleted(AppAdvertisement.VideoType.Repair, amount);
			}
		}
	}

	/// <summary>
	/// Per-store settings editable in the inspector; each zone pairs its id with the currency name
	/// that its rewards report.
	/// </summary>
	[Serializable]
	public class AdColonyStore
	{
		public string AdColonyId;
		public AdColonyZone ZoneRefuel;
		public AdColonyZone ZoneRepair;
		public AdColonyZone ZoneFreeOffers;
	}

	[Serializable]
	public class AdColonyZone
	{
		public string Id;
		public string CurrencyName;
	}
}
