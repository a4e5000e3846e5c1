// Stand-in for the SponsorPay (Fyber) offer-wall plugin (namespace SponsorPay). Nothing is shown:
// LaunchOfferWall reports the wall closed ("CLOSE_FINISHED") at once, and RequestNewCoins reports
// the coins the start program put in SponsorPayPlugin.PendingCoins (if any, then cleared).
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;

namespace SponsorPay
{
	public delegate void DeltaOfCoinsResponseReceivedHandler(double deltaOfCoins, string transactionId);
	public delegate void ErrorHandler(RequestError error);
	public delegate void NativeExceptionHandler(string message);
	public delegate void OfferWallResultHandler(string message);

	public class RequestError
	{
		public string Type;
		public string Code;
		public string Message;

		public override string ToString() { return Type + " " + Code + " " + Message; }
	}

	public partial class SponsorPayPlugin
	{
		/// <summary>Stand-in: coins earned on the offer wall, paid out by the next RequestNewCoins.</summary>
		public static double PendingCoins;
		/// <summary>Record: every call, e.g. "start:appId:user", "coins:Stars", "offerwall:Stars".</summary>
		public static readonly List<string> Calls = new List<string>();
		/// <summary>Record: how many times the offer wall was launched.</summary>
		public static int OfferWallCount;

		static int _transaction;

		public string GameObjectName { get; private set; }
		public string AppId { get; private set; }
		public string UserId { get; private set; }

		public event DeltaOfCoinsResponseReceivedHandler OnDeltaOfCoinsReceived;
		public event ErrorHandler OnDeltaOfCoinsRequestFailed;
		public event NativeExceptionHandler OnNativeExceptionReceived;
		public event OfferWallResultHandler OnOfferWallResultReceived;

		public SponsorPayPlugin(string gameObjectName) { GameObjectName = gameObjectName; }

		public string Start(string appId, string userId, string securityToken)
		{
			AppId = appId; UserId = userId;
			Calls.Add("start:" + appId + ":" + userId);
			return appId;
		}

		public void RequestNewCoins() { RequestNewCoins(null); }

		public void RequestNewCoins(string currencyName)
		{
			Calls.Add("coins:" + currencyName);
			if (PendingCoins > 0)
			{
				var delta = PendingCoins;
				PendingCoins = 0;
				OnDeltaOfCoinsReceived?.Invoke(delta, "tx" + (++_transaction));
			}
		}

		public void LaunchOfferWall() { LaunchOfferWall(null); }

		public void LaunchOfferWall(string currencyName)
		{
			Calls.Add("offerwall:" + currencyName);
			OfferWallCount++;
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
				OnDeltaOfCoinsRequestFailed?.Invoke(new RequestError { Type = "ERROR", Message = message });
			}
		}

		public void HandleBrandEngageStatusMessageFromSDK(string message) { Calls.Add("brandEngageStatus:" + message); }
		public void HandleBrandEngageResultFromSDK(string message) { Calls.Add("brandEngageResult:" + message); }
		public void HandleInterstitialStatusMessageFromSDK(string message) { Calls.Add("interstitialStatus:" + message); }
		public void HandleInterstitialResultFromSDK(string message) { Calls.Add("interstitialResult:" + message); }
		public void HandleException(string message) { OnNativeExceptionReceived?.Invoke(message); }
	}
}
