/*
 * Connects the SponsorPay offer wall and credits the coins it reports. One plugin instance is kept
 * in a static field and shared by all wrappers. Initialize starts it with the player's account key
 * and asks for new coins, and it asks again after each offer-wall result; each delta received is
 * added through ActionEarn.
 */
using Profiles;
using SponsorPay;
using UnityEngine;
using static UserInterface.UserInterfaceHelper;

namespace Management.Advertisement
{
	public class SponsorPayWrapper : AdvertisementWrapper
	{
		public static SponsorPayPlugin PluginInstance;

		public string AppId = "<SPONSORPAY_APP_ID>";
		public string SecurityToken = "<SPONSORPAY_SECURITY_TOKEN>";
		public string CustomCurrencyName = "Stars";

		private void Awake()
		{
			// The plugin is created here only if IsInitialized is already set and no instance
			// exists; otherwise Initialize creates it.
			if (PluginInstance == null && IsInitialized)
			{
				PluginInstance = new SponsorPayPlugin(gameObject.name);
			}
		}

		public override void Initialize()
		{
			if (PluginInstance == null)
			{
				PluginInstance = new SponsorPayPlugin(gameObject.name);
			}

			// Handlers are added on every Initialize call, so calling it twice subscribes each one
			// twice.
			PluginInstance.OnDeltaOfCoinsReceived += OnSPDeltaOfCoinsReceived;
			PluginInstance.OnDeltaOfCoinsRequestFailed += OnSPDeltaOfCoinsRequestFailed;
			PluginInstance.OnNativeExceptionReceived += OnNativeExceptionReceivedFromSDK;
			PluginInstance.OnOfferWallResultReceived += OnOFWResultReceived;
			PluginInstance.Start(AppId, Managers.Profiles.Player.AccountKey, SecurityToken);

			PluginInstance.RequestNewCoins(CustomCurrencyName);
		}

		public override bool IsOfferWallAvaliable()
		{
			return true;
		}

		public override void ShowOfferWall()
		{
			PluginInstance.LaunchOfferWall(CustomCurrencyName);
		}

		/// <summary>
		/// Each of these methods forwards the raw SDK message string unchanged to the matching
		/// plugin handler.
		/// </summary>
		private void OnSPOfferWallResultFromSDK(string message)
		{
			PluginInstance.HandleOfferWallResultFromSDK(message);
		}

		private void OnSPCurrencyDeltaOfCoinsMessageFromSDK(string message)
		{
			PluginInstance.HandleCurrencyDeltaOfCoinsMessageFromSDK(message);
		}

		private void OnSPBrandEngageStatusMessageFromSDK(string message)
		{
			PluginInstance.HandleBrandEngageStatusMessageFromSDK(message);
		}

		private void OnSPBrandEngageResultFromSDK(string message)
		{
			PluginInstance.HandleBrandEngageResultFromSDK(message);
		}

		private void OnSPInterstitialMessageFromSDK(string message)
		{
			PluginInstance.HandleInterstitialStatusMessageFromSDK(message);
		}

		private void OnSPInterstitialResultFromSDK(string message)
		{
			PluginInstance.HandleInterstitialResultFromSDK(message);
		}

		private void OnExceptionFromSDK(string message)
		{
			PluginInstance.HandleException(message);
		}

		private void OnNativeExceptionReceivedFromSDK(string message)
		{
			// Replaces any record for this network with AdType 0 by a new one stamped with the
			// current local time.
			Managers.Profiles.Player.Ads.RemoveAll(a => a.AdNetwork == (byte) AdNetwork && a.AdType == 0);
			Managers.Profiles.Player.Ads.Add(new ProfileAds
				{
					AdNetwork = (byte) AdNetwork,
					Created = System.DateTime.Now
				});
		}

		private void OnOFWResultReceived(string message)
		{
			PluginInstance.RequestNewCoins(CustomCurrencyName);
		}

		public void OnSPDeltaOfCoinsReceived(double deltaOfCoins, string lastTransactionId)
		{
			// The cast truncates toward zero, so a delta of 2.9 credits 2.
			Managers.Profiles.ActionEarn((int)deltaOfCoins, 0, 0);
		}

		public void OnSPDeltaOfCoinsRequestFailed(RequestError error)
		{
		}
	}
}
