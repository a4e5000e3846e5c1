// Stand-in for the SponsorPay (Fyber) offer-wall plugin (namespace SponsorPay). Nothing is shown:
// LaunchOfferWall reports the wall closed ("CLOSE_FINISHED") at once, and RequestNewCoins reports
// the coins put in SponsorPayPlugin.PendingCoins (if any, then cleared): none unless a test sets them.
using System.Globalization;
using System.Text.RegularExpressions;

namespace SponsorPay
{
	public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, string transactionId);
	public delegate void ErrorHandler(RequestError error);
	public delegate void NativeExceptionHandler(string message);
	public delegate void OfferWallResultHandler(string message);

	public class RequestError { }

	public partial class SponsorPayPlugin
	{
		/// <summary>Stand-in: coins earned on the offer wall, paid out by the next RequestNewCoins.</summary>
		public static double PendingCoins;

		static int _transaction;

		public event DeltaOfCoinsResponseReceivedHandler OnDeltaOfCoinsReceived;
		public event ErrorHandler OnDeltaOfCoinsRequestFailed;
		public event NativeExceptionHandler OnNativeExceptionReceived;
		public event OfferWallResultHandler OnOfferWallResultReceived;

		public SponsorPayPlugin(string gameObjectName) { }

		public string Start(string appId, string userId, string securityToken)
		{
			return appId;
		}

		public void RequestNewCoins(string currencyName)
		{
			if (PendingCoins > 0)
			{
				var delta = PendingCoins;
				PendingCoins = 0;
				OnDeltaOfCoinsReceived?.Invoke(delta, "tx" + (++_transaction));
			}
		}

		public void LaunchOfferWall(string currencyName)
		{
			OnOfferWallResultReceived?.Invoke("CLOSE_FINISHED");
		}

		public void HandleOfferWallResultFromSDK(string message) { OnOfferWallResultReceived?.Invoke(message); }

		/// <summary>Reads "delta" (and "transactionId") from the message; without a delta the request failed.</summary>
		public void HandleCurrencyDeltaOfCoinsMessageFromSDK(string message)
		{
			var m = Regex.Match(message ?? "", "\"delta(?:OfCoins)?\"\\s*:\\s*(-?[0-9.]+)");
			if (m.Success)
			{
				var t = Regex.Match(message, "\"(?:latestTransactionId|transactionId)\"\\s*:\\s*\"([^\"]*)\"");
				OnDeltaOfCoinsReceived?.Invoke(double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture), t.Success ? t.Groups[1].Value : "");
			}
			else
			{
				OnDeltaOfCoinsRequestFailed?.Invoke(new RequestError());
			}
		}

		public void HandleBrandEngageStatusMessageFromSDK(string message) { }
		public void HandleBrandEngageResultFromSDK(string message) { }
		public void HandleInterstitialStatusMessageFromSDK(string message) { }
		public void HandleInterstitialResultFromSDK(string message) { }
		public void HandleException(string message) { OnNativeExceptionReceived?.Invoke(message); }
	}
}
