/*
 * Holds static social-sharing state and answers every request locally. Login calls back at once,
 * while player-data, avatar and permission queries report false, and LoggedIn, UserID and
 * WillAskForPermission return fixed values. Initialize stores the game id and page URL, sets
 * UserName to "Player", leaves Initialized false and raises OnInitialize. ShowPageToLike later
 * opens the stored URL, so it passes null if Initialize has not run. StoryState reads and writes a
 * field on the current player profile, reached through UserInterfaceHelper.Managers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Management
{
	public class AppFacebooks
	{
		public delegate void FacebookPermission();

		/// <summary>
		/// Named values for StoryState, which stores them as a plain int on the profile without any
		/// range check.
		/// </summary>
		public const int STORY_UNDEFINED = 0;
		public const int STORY_ACCEPTED = 1;
		public const int STORY_REJECTED = -1;

		private static string FacebookGameId;
		private static string FacebookGameUrl;
		private static string _avatarUrl;
		private static bool _publishingIsAllowed;

		private static string _imagesHost = "http://images.example/images/";
		private static readonly List<FacebookStory> StoryQuery = new List<FacebookStory>();

		public static event Action OnInitialize;

		public static bool Initialized { get; private set; }

		public static Texture2D Avatar { get; private set; }

		public static string UserName { get; private set; }

		public static bool LoggedIn
		{
			get { return false; }
		}

		public static string UserID
		{
			get { return string.Empty; }
		}

		public static bool WillAskForPermission
		{
			get { return false; }
		}

		/// <summary>
		/// Has no local backing field, so the value always follows whichever player profile is
		/// current.
		/// </summary>
		public static int StoryState
		{
			get { return UserInterface.UserInterfaceHelper.Managers.Profiles.Player.FacebookStory; }
			set { UserInterface.UserInterfaceHelper.Managers.Profiles.Player.FacebookStory = value; }
		}

		/// <summary>
		/// UserName is set before the event is raised so handlers can read it, and handlers see
		/// Initialized as false.
		/// </summary>
		public static void Initialize(string facebookGameId, string facebookGameUrl)
		{
			FacebookGameId = facebookGameId;
			FacebookGameUrl = facebookGameUrl;

			UserName = "Player";

			Initialized = false;

			if (OnInitialize != null)
			{
				OnInitialize();
			}
		}

		public static void Login(Action onLogin)
		{
			if (onLogin != null)
			{
				onLogin();
			}
		}

		public static void Logout()
		{
		}

		public static void GetPlayerData(Action<bool> onCompleted)
		{
			if (onCompleted != null)
			{
				onCompleted(false);
			}
		}

		/// <summary>
		/// Iterator method: calling it only creates the enumerator, so it must be driven by a
		/// coroutine runner; it waits one step and then reports false.
		/// </summary>
		public static IEnumerator GetAvatar(Action<bool> onCompleted)
		{
			yield return null;

			if (onCompleted != null)
			{
				onCompleted(false);
			}
		}

		public static void InviteFriends(Action<bool, int> onCompleted)
		{
		}

		public static void CheckForLike(Action<bool> onCompleted)
		{
		}

		/// <summary>
		/// Uses the URL stored by Initialize; before that call the field is null.
		/// </summary>
		public static void ShowPageToLike()
		{
			Plugins.Google.Android.GoogleAndroid.OpenUrl(FacebookGameUrl);
		}

		private static void StoryBase(string action, string objType, string title, string description, string url, Dictionary<string, object> storyObjectAddons)
		{
		}

		private static void StoryWorkflow()
		{
		}

		private static void PermisionQuestionCallback()
		{
		}

		/// <summary>
		/// This public overload reports false at once and is separate from the parameterless
		/// private one above.
		/// </summary>
		public static void PermisionQuestionCallback(Action<bool> permCallback)
		{
			if (permCallback != null)
			{
				permCallback(false);
			}
		}

		private static void PermissionCheck(Action<bool> permCallback)
		{
			if (permCallback != null)
			{
				permCallback(false);
			}
		}

		public static void StoryUnlockCar(byte carType)
		{
		}

		public static void StoryAchievement(string title, string description, int required, int completed, int total)
		{
		}

		public static void StoryLevelUp(int playerLevel)
		{
		}

		public static void StoryWorldRecord(string stage, int level, float time, float oldTime, byte carType)
		{
		}

		public static void StoryCompleteStage(string stage, byte stageType, byte gameModeType, byte carType)
		{
		}

		/// <summary>
		/// Uses its own byte numbering, not AppRunner.GameModeType: 0 to 3 are named (2 gives "Lot
		/// in Action"), and any other byte gives an empty string.
		/// </summary>
		private static string GetGameModeName(byte gm)
		{
			switch (gm)
			{
				case 0: return "Time Attack";
				case 1: return "Free Ride";
				case 2: return "Lot in Action";
				case 3: return "Valet Parking";
				default: return string.Empty;
			}
		}
	}

	/// <summary>
	/// Entry type of StoryQuery, holding string key/value data plus a URL.
	/// </summary>
	[Serializable]
	public class FacebookStory
	{
		public Dictionary<string, string> Data;
		public string Url;
	}
}
