// Stand-in for the game's Android device bridge Plugins.Google.Android.GoogleAndroid: local
// notifications, market check, account e-mails, opening URLs and the rating page. Nothing reaches a
// device: notifications are kept in a list, the rest is recorded or answered from static settings.
using System.Collections.Generic;

namespace Plugins.Google.Android
{
	public static class GoogleAndroid
	{
		public class Notification
		{
			public int Code;
			public string Data;
		}

		/// <summary>Record: notifications scheduled and not cancelled.</summary>
		public static readonly List<Notification> Notifications = new List<Notification>();
		/// <summary>Record: codes cancelled, in order.</summary>
		public static readonly List<int> CancelledCodes = new List<int>();
		/// <summary>Set by the start program: payload of the notification the player tapped; given once.</summary>
		public static string TappedNotification;
		/// <summary>Set by the start program: the device's account e-mails (default none).</summary>
		public static string[] Emails = new string[0];
		/// <summary>Record: how many times the rating page was opened.</summary>
		public static int RateCount;

		static int _lastCode;

		/// <summary>Schedules a notification secondsFromNow from now; returns its new code.</summary>
		public static int ScheduleNotification(long secondsFromNow, string title, string subtitle, string ticker, string data)
		{
			var n = new Notification
			{
				Code = ++_lastCode,
				Data = data
			};
			Notifications.Add(n);
			return n.Code;
		}

		public static void CancelNotification(int code)
		{
			CancelledCodes.Add(code);
			Notifications.RemoveAll(n => n.Code == code);
		}

		/// <summary>The payload of a tapped notification (once), else an empty string.</summary>
		public static string InstantCheckForNotifications()
		{
			var data = TappedNotification ?? string.Empty;
			TappedNotification = null;
			return data;
		}

		public static bool IsGoogleMarket() { return true; }

		public static string[] GetEmails() { return Emails ?? new string[0]; }

		public static void OpenUrl(string url) { }

		public static void Rate() { RateCount++; }

		/// <summary>Back to the first state: nothing scheduled, tapped or recorded; no e-mails.</summary>
		public static void ResetForTests()
		{
			Notifications.Clear(); CancelledCodes.Clear();
			TappedNotification = null; Emails = new string[0]; RateCount = 0; _lastCode = 0;
		}
	}
}
