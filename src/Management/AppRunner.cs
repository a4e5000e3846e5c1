/*
 * Holds the game's global setup and the player's current selection (car, mode, stage, level), and
 * runs work tied to the app's lifetime. Awake and OnEnable publish inspector values to static
 * globals and hook Unity's log callback, and Start totals the progress points available across all
 * configured stages. OnApplicationQuit schedules local gift, car-offer, mechanic and valet
 * notifications and then saves the profile. Stage progress counters are cached by
 * RefreshStagesProgress, and GetCurrentProgress reads those caches, so the refresh must run first.
 * Static entry points (Achieve, Rate, GetCurrentProgress) reach the live component through
 * _instance, which Awake sets or a scene search fills in lazily.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using Base;
using Plugins.Google.Analytics;
using Plugins.Google.Android;
using Plugins;
using Profiles;
using Stages;
using UnityEngine;
using UserInterface;
using Utils;
using Application = UnityEngine.Application;
using Object = UnityEngine.Object;

namespace Management
{
	public partial class AppRunner:BaseBehaviour
	{
		public bool RapidGameDev;
		public int GameVersion;
		public int BundleCode;
		public string BundleVersion;

		/// <summary>
		/// Awake copies GameServerUrl into GameVariables.ServerUrl on every Awake.
		/// </summary>
		public string GameServerUrl;
		public string GameServerConfigUrl;

		/// <summary>
		/// Awake passes these two values to AppFacebooks.Initialize, but only while AppFacebooks
		/// reports it is not yet initialized.
		/// </summary>
		public string FacebookGameId;
		public string FacebookGameUrl;

		/// <summary>
		/// Awake copies both values into GameVariables, and it does so even for an AppRunner that
		/// did not become _instance.
		/// </summary>
		public string SecretKey;
		public string SecretIv;

		/// <summary>
		/// The XmlEnum names are the serialized form. Members up to CarCustomColors take implicit
		/// values 0 to 18, and the rest are pinned explicitly to 19 to 37, so each "AchiN" label
		/// matches its numeric value. Adding or reordering implicit members would shift the numbers
		/// behind existing labels.
		/// </summary>
		public enum AchievementsTypes
		{
			[XmlEnum("Achi0")]
			TutorialDone,
			[XmlEnum("Achi1")]
			PlayerLevel,
			[XmlEnum("Achi2")]
			TotalStars,
			[XmlEnum("Achi3")]
			TotalCoins,
			[XmlEnum("Achi4")]
			DistanceDriven,
			[XmlEnum("Achi5")]
			DistanceDrivenSingleCar,
			[XmlEnum("Achi6")]
			FlashbacksUsed,
			[XmlEnum("Achi7")]
			BrokenMirrors,
			[XmlEnum("Achi8")]
			ConesHit,
			[XmlEnum("Achi9")]
			MechanicRefuels,
			[XmlEnum("Achi10")]
			MechanicRepairs,
			[XmlEnum("Achi11")]
			MechanicAdverts,
			[XmlEnum("Achi12")]
			CarFullyUpgraded,
			[XmlEnum("Achi13")]
			CarUpgrades,
			[XmlEnum("Achi14")]
			CarUnlocks,
			[XmlEnum("Achi15")]
			CarUnlockRestrictions,
			[XmlEnum("Achi16")]
			CarCustomPlates,
			[XmlEnum("Achi17")]
			CarCustomRims,
			[XmlEnum("Achi18")]
			CarCustomColors,
			[XmlEnum("Achi23")]
			Shopping = 23,
			[XmlEnum("Achi24")]
			GameProgress = 24,
			[XmlEnum("Achi22")]
			LevelsFreeRide = 22,
			[XmlEnum("Achi21")]
			LevelsLostInAction = 21,
			[XmlEnum("Achi19")]
			TaStarsSimpleParking = 19,
			[XmlEnum("Achi25")]
			TaCarsSimpleParking = 25,
			[XmlEnum("Achi26")]
			FrCarsSimpleParking = 26,
			[XmlEnum("Achi20")]
			TaStarsSupermarket = 20,
			[XmlEnum("Achi27")]
			TaCarsSupermarket = 27,
			[XmlEnum("Achi28")]
			FrCarsSupermarket = 28,
			[XmlEnum("Achi29")]
			LiaCarsAmazinMaze = 29,
			[XmlEnum("Achi30")]
			ParkedTimesTimeAttack = 30,
			[XmlEnum("Achi31")]
			ParkedTimesFreeRide = 31,
			[XmlEnum("Achi32")]
			ParkedTimesLostInAction = 32,
			[XmlEnum("Achi33")]
			ParkedTimesValetParking = 33,
			[XmlEnum("Achi34")]
			ValetParkingStreak = 34,
			[XmlEnum("Achi35")]
			WorldRecordBreaker = 35,
			[XmlEnum("Achi36")]
			FacebookConnect = 36,
			[XmlEnum("Achi37")]
			FacebookLike = 37
		}

		/// <summary>
		/// Numbering restarts at Listek = 0, so Martini = 1 and so on up to As = 16, while None
		/// sits at 100. The byte Car property casts these values, so every member must stay within
		/// 0 to 255.
		/// </summary>
		public enum CarType
		{
			[XmlEnum("Car100")]
			None=100,
			[XmlEnum("Car0")]
			Listek = 0,
			[XmlEnum("Car1")]
			Martini,
			[XmlEnum("Car2")]
			Czworka,
			[XmlEnum("Car3")]
			Mikrus,
			[XmlEnum("Car4")]
			Zetka,
			[XmlEnum("Car5")]
			Kajman,
			[XmlEnum("Car6")]
			Sweter,
			[XmlEnum("Car7")]
			Karolcia,
			[XmlEnum("Car8")]
			BykGT,
			[XmlEnum("Car9")]
			BenekGT,
			[XmlEnum("Car10")]
			Byk,
			[XmlEnum("Car11")]
			Benek,
			[XmlEnum("Car12")]
			Smark,
			[XmlEnum("Car13")]
			Grzmot,
			[XmlEnum("Car14")]
			HotRod,
			[XmlEnum("Car15")]
			Rawka,
			[XmlEnum("Car16")]
			As
		}

		/// <summary>
		/// Profile level records store the mode as a number and cast it back to this enum in the
		/// progress filters, so the implicit values 0 to 3 are part of the saved data.
		/// </summary>
		public enum GameModeType
		{
			[XmlEnum("GmTA")]
			TimeAttack,
			[XmlEnum("GmFR")]
			FreeRide,
			[XmlEnum("GmLiA")]
			LostInAction,
			[XmlEnum("GmVP")]
			ValetParking
		}

		/// <summary>
		/// Rate parses the config's Activators string into integers and casts them to this type, so
		/// the implicit values 0 to 9 are what the config must list.
		/// </summary>
		public enum RatingSystemStarterType
		{
			[XmlEnum("Rate0")]
			FacebookConnect,
			[XmlEnum("Rate1")]
			FacebookLike,
			[XmlEnum("Rate2")]
			FacebookInvite,
			[XmlEnum("Rate3")]
			UnlockCar,
			[XmlEnum("Rate4")]
			Shopping,
			[XmlEnum("Rate5")]
			ParkingCompleted,
			[XmlEnum("Rate6")]
			ParkingWonStreak,
			[XmlEnum("Rate7")]
			NewWorldRecord,
			[XmlEnum("Rate8")]
			CarCustomize,
			[XmlEnum("Rate9")]
			LevelUp
		}

		public enum RimColorType
		{
			[XmlEnum("Rim0")]
			Silver,
			[XmlEnum("Rim1")]
			Black,
			[XmlEnum("Rim2")]
			Chrome,
			[XmlEnum("Rim3")]
			Gold
		}

		/// <summary>
		/// Tutorial is pinned to 100, apart from the playable stages 0 to 3, and Run tests for it
		/// explicitly.
		/// </summary>
		public enum StageType
		{
			[XmlEnum("Stage0")]
			SimpleParking,
			[XmlEnum("Stage1")]
			AmazingMaze,
			[XmlEnum("Stage2")]
			Supermarket,
			[XmlEnum("Stage3")]
			NewbiesArea,
			[XmlEnum("Stage100")]
			Tutorial = 100
		}

		public enum UpgradeType
		{
			[XmlEnum("Up0")]
			Speed,
			[XmlEnum("Up1")]
			Acceleration,
			[XmlEnum("Up2")]
			Brakes,
			[XmlEnum("Up3")]
			Turning,
			[XmlEnum("Up4")]
			FuelPoints,
			[XmlEnum("Up5")]
			DamagePoints
		}

		/// <summary>
		/// Config is the inspector-assigned configuration. OnEnable copies it into the static
		/// GameConfig only if GameConfig is still null.
		/// </summary>
		public AppConfig Config;
		public AppFacebooks Facebook;

		/// <summary>
		/// Awake sets this to the first AppRunner to wake. The static Achieve and Rate methods
		/// search the scene for one when it is still null.
		/// </summary>
		private static AppRunner _instance;

		private readonly AppRunner.AchievementsTypes[] _oneTimeAchi = { AppRunner.AchievementsTypes.CarUnlockRestrictions, AppRunner.AchievementsTypes.Shopping, AppRunner.AchievementsTypes.TutorialDone };

		/// <summary>
		/// These counters are cached by RefreshStagesProgress and read only by GetCurrentProgress,
		/// so they hold stale values until the next refresh.
		/// </summary>
		private int _levelsSimpleParkingTa;
		private int _levelsSupermarketTa;
		private int _levelsSimpleParkingMaxTa;
		private int _levelsSupermarketMaxTa;
		private int _levelsSimpleParkingFr;
		private int _levelsSupermarketFr;
		private int _levelsAmazinMazeLia;
		/// <summary>
		/// Start recomputes this total from scratch each time it runs.
		/// </summary>
		public static int TotalProgressPoints;

		public static AppConfig GameConfig;

		/// <summary>
		/// Rate parses this list once from the config and then keeps it, so later changes to
		/// Activators are not re-read.
		/// </summary>
		private static List<RatingSystemStarterType> _ratingSystemStarters;

		[HideInInspector]
		public List<ServerCarPrice> CarsSpecialOffers = new List<ServerCarPrice>();

		public event EventHandler CarInfoChanged;
		public static DateTime? ServerTime = null;
		/// <summary>
		/// UpdateCarInfo fills this in, and the mechanic notification at quit reads its Owned
		/// entry.
		/// </summary>
		public static Car CarInfo = new Car();

		public UserInterfaceHelper.SceneType InitialScene = UserInterfaceHelper.SceneType.MainMenu;
		public UserInterfaceHelper.SceneType InitialScene2;
		public CarType CarTyp;
		public GameModeType GameMode;
		public StageType Stage;
		public int Level;
		public int ValetParkingPaycheck;
		public int ValetParkingStreak;

		public static string MenuSceneName = "NewMenu";
		public static string GameUISceneName = "NewGameGui";

		/// <summary>
		/// A byte view of CarTyp. Setting it casts straight back, so a byte that matches no member
		/// still gets stored.
		/// </summary>
		public byte Car
		{
			get
			{
				return (byte)CarTyp;
			}
			set
			{
				CarTyp = (CarType)value;
			}
		}

		[HideInInspector]
		public GameModeType PrevGameMode
		{
			get;
			set;
		}
		[HideInInspector]
		public byte PrevCar
		{
			get;
			set;
		}
		[HideInInspector]
		public StageType PrevStage
		{
			get;
			set;
		}
		[HideInInspector]
		public int PrevLevel
		{
			get;
			set;
		}

		[HideInInspector]
		public bool ServerUpdate
		{
			get;
			set;
		}

		[HideInInspector]
		public bool SessionFirstRunProcessed
		{
			get;
			set;
		}

		[HideInInspector]
		public bool AdsInitialized
		{
			get;
			set;
		}

		/// <summary>
		/// Only the first AppRunner claims _instance. Market is GooglePlay when
		/// GoogleAndroid.IsGoogleMarket() is true, and Amazon otherwise.
		/// </summary>
		private void Awake()
		{
			if (_instance == null)
			{
        _instance = this;
			}

			GameVariables.SecretKey = SecretKey;
			GameVariables.SecretIv = SecretIv;
			GameVariables.ServerUrl = GameServerUrl;
			GameVariables.Market = GoogleAndroid.IsGoogleMarket() ? GameVariables.MarketType.GooglePlay : GameVariables.MarketType.Amazon;
			GameVariables.PlayerAccounts = GoogleAndroid.GetEmails();

			if (!AppFacebooks.Initialized)
			{
				AppFacebooks.Initialize(FacebookGameId, FacebookGameUrl);
			}
		}
	  
		/// <summary>
		/// Sums the most points each stage can give. TimeAttack gives three per level, so a
		/// 10-level stage adds 30. FreeRide adds a flat 15, LostInAction adds one per level, and
		/// ValetParking adds nothing. TimeAttack and LostInAction stages need a matching
		/// Config.Stages entry, because stageConfig is dereferenced.
		/// </summary>
		private void Start()
		{
			TotalProgressPoints = 0;
			foreach(var stage in Config.Settings.Stages)
			{
				var stageConfig = Config.Stages.FirstOrDefault(s => s.Type == stage.Type);
				switch(stage.GameMode)
				{
					case GameModeType.TimeAttack:
						TotalProgressPoints += stageConfig.Levels * 3;
						break;
					case GameModeType.FreeRide:
						TotalProgressPoints += 15;
						break;
					case GameModeType.LostInAction:
						TotalProgressPoints += stageConfig.Levels;
						break;
				}
			}
		}

		/// <summary>
		/// Registers UnityLogHandler through Unity's legacy log callback. OnDisable unregisters it
		/// by passing null.
		/// </summary>
		void OnEnable()
		{
			if (GameConfig == null)
			{
				GameConfig = Config;
			}

			Application.RegisterLogCallback(UnityLogHandler);
		}

		private void OnDisable()
		{
			Application.RegisterLogCallback(null);
		}

		/// <summary>
		/// Order matters here: notifications are scheduled first, then the quit time and session
		/// time are recorded, and the profile is saved last so the new notification handles are
		/// stored with it.
		/// </summary>
		private void OnApplicationQuit()
		{
			var profiles = UserInterfaceHelper.Managers.Profiles;

			//Notifications - coins
			if (profiles.Options.ShowNotifications)
			{
				// Empties the stored list of handles before the new schedule adds to it again.
				profiles.Options.Notifications.Clear();
				// Every gift delay is measured from now to 18:00 a given number of days from
				// today. Quitting at 20:00, AddDays(2) is 46 hours away, which gives 165600
				// seconds.
				var last = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 18, 0, 0);

				// In every payload, "d" repeats the day offset and "b" the amount. "a" is 1 for
				// star gifts, 2 for coin gifts and 3 for car offers.
				var msg = string.Format("Tap here to get {0} FREE {1}!", 30, "stars");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(2) - DateTime.Now).TotalSeconds, "We have a gift for you!",
																					  msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",1},
				                                {"d",2},
				                                {"b",30}
				                              }.toJson()));
				msg = string.Format("Tap here to get {0} FREE {1}!", 40, "stars");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(3) - DateTime.Now).TotalSeconds, "We have a gift for you!",
																					  msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",1},
				                                {"d",3},
				                                {"b",40}
				                              }.toJson()));
				msg = string.Format("Tap here to get {0} FREE {1}!", 50, "stars");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(4) - DateTime.Now).TotalSeconds, "We have a gift for you!",
																					  msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",1},
				                                {"d",4},
				                                {"b",50}
				                              }.toJson()));
					
				// Coin gifts follow the star gifts on days 5, 7, 10 and 14.
				msg = string.Format("Tap here to get {0} FREE {1}!", 10, "coins");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(5) - DateTime.Now).TotalSeconds, "We have a gift for you!",
					msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",5},
				                                {"b",10}
				                              }.toJson()));
				msg = string.Format("Tap here to get {0} FREE {1}!", 20, "coins");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(7) - DateTime.Now).TotalSeconds, "We have a gift for you!",
					msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",7},
				                                {"b",20}
				                              }.toJson()));
				msg = string.Format("Tap here to get {0} FREE {1}!", 30, "coins");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(10) - DateTime.Now).TotalSeconds, "We have a gift for you!",
					msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",10},
				                                {"b",30}
				                              }.toJson()));
				msg = string.Format("Tap here to get {0} FREE {1}!", 50, "coins");
				profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(14) - DateTime.Now).TotalSeconds, "We have a gift for you!",
					msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",14},
				                                {"b",50}
				                              }.toJson()));
				#region car discount notifications

				// Only cars that are unlockable, not marked coming soon, and not already unlocked
				// by the player can be offered.
				var carsToOffer = new List<SettingsCars>();

				foreach (var car in GameConfig.Settings.Cars)
				{
					if (!car.Unlockable || car.ComingSoon || UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars.Any(c=>c.Type == car.Type))
					{
						continue;
					}

					carsToOffer.Add(car);
				}

				// SettingsCars is a reference type (it is compared with null), so these writes
				// change the entries inside GameConfig.Settings.Cars itself. Skip prices are reset
				// to 25% of the offer's original prices: OrgCoins 400 gives SkipCoins 100.
				foreach(var offer in CarsSpecialOffers)
				{
					var car = carsToOffer.FirstOrDefault(c=>c.Type == offer.CarType);

					if(car == null)
					{
						continue;
					}

					car.Coins = offer.OrgCoins;
					car.SkipCoins = (int)(car.Coins * 0.25f);
					car.Stars = offer.OrgStars;
					car.SkipStars = (int)(car.Stars * 0.25f);
				}

				// When no car is left to offer, two larger coin gifts take the day 21 and day 28
				// slots instead.
				if (carsToOffer.Count == 0)
				{
					msg = string.Format("Tap here to get {0} FREE {1}!", 100, "coins");
					profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(21) - DateTime.Now).TotalSeconds, "We have a gift for you!",
						msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",21},
				                                {"b",100}
				                              }.toJson()));
					msg = string.Format("Tap here to get {0} FREE {1}!", 200, "coins");
					profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(28) - DateTime.Now).TotalSeconds, "We have a gift for you!",
						msg, msg, new Dictionary<string, object>
				                              {
				                                {"a",2},
				                                {"d",28},
				                                {"b",200}
				                              }.toJson()));
				}
				else
				{
					// Adds 50 to the coin budget, the same number of free coins the first offer
					// message promises.
					var myCoins = UserInterfaceHelper.Managers.Profiles.Player.OwnedCoins + 50;
					var myStars = UserInterfaceHelper.Managers.Profiles.Player.OwnedStars;
					var myLevel = UserInterfaceHelper.Managers.Profiles.Player.PlayerLevel;

					// Each call halves every price in carsToOffer again. The second offer
					// therefore sees a quarter of the starting prices, matching the 75% text: 1000
					// coins becomes 500 after the first call and 250 after the second. The chosen
					// car's prices go into the payload.
					var car = GetSpecialOfferCar(ref carsToOffer, myLevel, myCoins, myStars);
		
					profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(21) - DateTime.Now).TotalSeconds, "We have a gift for you!",
						"Get 50% discount and 50 FREE coins!", "Get 50% discount and 50 FREE coins!", new Dictionary<string, object>
				                                {
				                                  {"a",3},
				                                  {"d",21},
				                                  {"b",50},
				                                  {"car",car.Type},
				                                  {"sv",car.Stars},
				                                  {"ss",car.SkipStars},
				                                  {"cv",car.Coins},
				                                  {"cs",car.SkipCoins}
				                                }.toJson()));

					car = GetSpecialOfferCar(ref carsToOffer, myLevel, myCoins, myStars);
				
					profiles.Options.Notifications.Add(GoogleAndroid.ScheduleNotification((long)(last.AddDays(28) - DateTime.Now).TotalSeconds, "We have a gift for you!",
						"Get 75% discount and 100 FREE coins!", "Get 75% discount and 100 FREE coins!", new Dictionary<string, object>
				                                {
				                                  {"a",3},
				                                  {"d",28},
				                                  {"b",100},
				                                  {"car",car.Type},
				                                  {"sv",car.Stars},
				                                  {"ss",car.SkipStars},
				                                  {"cv",car.Coins},
				                                  {"cs",car.SkipCoins}
				                                }.toJson()));
				}

				#endregion

			}

			//Notification - mechanic
			if (profiles.Options.ShowNotifications && CarInfo.Owned != null)
			{
				// Seconds until the car is serviced: missing fuel times RefuelIntervalOff, and
				// damage times RepairIntervalOff. For example, 3 missing fuel at 600 per unit
				// gives 1800. The notification fires after the longer of the two.
				var refuel = CarInfo.Owned.MaxFuel - CarInfo.Owned.CurrentFuel;
				var repair = CarInfo.Owned.CurrentDamage;

				refuel *= Config.Settings.CoreLoop.RefuelIntervalOff;
				repair *= Config.Settings.CoreLoop.RepairIntervalOff;

				if (refuel + repair > 0)
				{
					// The handle returned by ScheduleNotification is kept in NotificationCode.
					profiles.Options.NotificationCode = GoogleAndroid.ScheduleNotification(Mathf.Max(refuel, repair), GameLocalization.Game.Notifications.Mechanic_Title,
					                                                                       GameLocalization.Game.Notifications.Mechanic_Subitle,
					                                                                       GameLocalization.Game.Notifications.Mechanic_Title, "CPG-MECH");
				}
			}

			//Notification - ValetParking
			if (!profiles.Player.ValetParking.NextWork.HasValue)
			{
				// The next line reads NextWork.Value, so SetupNextWork must leave NextWork set.
				ValetParkingHelper.SetupNextWork();
			}

			// A valet notification is scheduled only when the next work time is still in the
			// future.
			if (profiles.Options.ShowNotifications && DateTime.Compare(profiles.Player.ValetParking.NextWork.Value, DateTime.Now) > 0)
			{
				var remaining = (long)(profiles.Player.ValetParking.NextWork.Value - DateTime.Now).TotalSeconds;

				profiles.Options.NotificationCode2 = GoogleAndroid.ScheduleNotification(remaining, GameLocalization.Game.Notifications.VP_Title,
				                                                                        GameLocalization.Game.Notifications.VP_Subitle,
				                                                                        GameLocalization.Game.Notifications.VP_Title, "CPG-VALET");
			}

			profiles.Player.LastGame.QuitDate = DateTime.Now;
			// Time.time is the length of this session, which is added to the lifetime total that
			// Rate compares against.
			profiles.Player.Statistics.Totals.TimeInGame += Time.time;
			profiles.Save(true, true);
		}

		/// <summary>
		/// Halves the prices and skip costs of every car in the list, changing them in place. It
		/// then walks from the last car to the first and returns the first car whose effective cost
		/// is strictly below both budgets. Effective cost is the price plus the skip cost times the
		/// number of levels the player is short. With RequiredLevel 8, level 5, Coins 200 and
		/// SkipCoins 50, the cost is 200 + 3 × 50 = 350 coins. If no car fits, it returns the first
		/// entry, so the list must not be empty.
		/// </summary>
		private SettingsCars GetSpecialOfferCar(ref List<SettingsCars> carsToUnlock, int myLevel, int myCoins, int myStars)
		{
			//apply 50% discout as base
			foreach (var car in carsToUnlock)
			{
				car.Coins = (int)(car.Coins * 0.5f);
				car.Stars = (int)(car.Stars * 0.5f);
				car.SkipCoins = (int)(car.SkipCoins * 0.5f);
				car.SkipStars = (int)(car.SkipStars * 0.5f);
			}

			for (var i = carsToUnlock.Count-1;i>=0;i--)
			{
				//foreach car check if we got enough money
				//get levels
				var levelFactor = Mathf.Max(0, carsToUnlock[i].RequiredLevel - myLevel);
				var coins = carsToUnlock[i].Coins + carsToUnlock[i].SkipCoins * levelFactor;
				var stars = carsToUnlock[i].Stars + carsToUnlock[i].SkipStars * levelFactor;

				Debug.Log(string.Format("Sprawdzam auto: {0} za {1} stars i {2} coins", (CarType)carsToUnlock[i].Type, stars, coins));

				if (coins < myCoins && stars < myStars)
				{
					return carsToUnlock[i];
				}
			}

			return carsToUnlock[0];
		}

		/// <summary>
		/// Only Error and Exception entries are sent, as an analytics event in the "error" category
		/// with the log type, the message and a value of 1.
		/// </summary>
		private void UnityLogHandler(string condition, string stackTrace, LogType type)
		{
			if (type == LogType.Error || type == LogType.Exception)
			{
				GoogleAnalytics.SendEvent("error", type.ToString(), condition, 1L);
			}
		}

		/// <summary>
		/// Outside ValetParking and Tutorial, if the cached car prefab matches the selected car, it
		/// is moved to y = -100 and parented under this object before the stage scene loads. The
		/// scene name comes from the Config.Stages entry for Stage, which must exist.
		/// </summary>
		public void Run()
		{
			if (GameMode != GameModeType.ValetParking &&
				Stage != StageType.Tutorial &&
				CarInfo.Prefab != null && Car == CarInfo.Prefab.CarType)
			{
				CarInfo.Prefab.gameObject.transform.position = new Vector3(0, -100, 0);
				CarInfo.Prefab.gameObject.transform.parent = transform;
			}

			Application.LoadLevelAsync(Config.Stages.FirstOrDefault(s => s.Type == Stage).SceneName);
		}

		public void BackToMenu()
		{
			Application.LoadLevelAsync(MenuSceneName);
		}

		/// <summary>
		/// Loads the stage's XML as a TextAsset from Resources, using the path GetStageXml returns,
		/// and deserializes it with no decryption.
		/// </summary>
		public Stages.StageSerializable LoadLevelXml()
		{
			return Serializer.LoadFromText<Stages.StageSerializable>(((TextAsset)Resources.Load(GetStageXml(), typeof(TextAsset))).text, Serializer.EncryptionType.None);
		}

		public string GetStageXml()
		{
			return Config.Stages.FirstOrDefault(s => s.Type == Stage).Xml;
		}

		/// <summary>
		/// Looks up the scene name for the currently selected Car. It requires a matching
		/// Config.Cars entry.
		/// </summary>
		public string GetCarStageName()
		{
			return Config.Cars.FirstOrDefault(c=>c.Type == Car).SceneName;
		}

		/// <summary>
		/// Rebuilds the static CarInfo for the selected car. Owned is null when the player has not
		/// unlocked that car, and the Config and Settings entries are null if the car is missing
		/// from them. Listeners are told through CarInfoChanged afterwards.
		/// </summary>
		public void UpdateCarInfo(ProfilePlayer player)
		{
			CarInfo.Type = Car;
			CarInfo.Owned = player.UnlockedCars.Exists(c=>c.Type == Car) ? player.UnlockedCars.First(c=>c.Type == Car) : null;
			CarInfo.Config = Config.Cars.FirstOrDefault(c=>c.Type == Car);
			CarInfo.Settings = Config.Settings.Cars.FirstOrDefault(c=>c.Type == Car);

			if(CarInfoChanged!=null)
			{
				CarInfoChanged(this, new EventArgs());
			}
		}

		/// <summary>
		/// If no AppRunner can be found, the call does nothing. Otherwise the achievement check
		/// runs as a coroutine on that instance.
		/// </summary>
		public static void Achieve(params AppRunner.AchievementsTypes[] types)
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(AppRunner)) as AppRunner;
			}
			
			if (_instance != null)
			{
				_instance.StartCoroutine(_instance.CheckForNewAchievements(types));
			}
		}

    /// <summary>
    /// Same as the params overload, but takes any sequence of achievement types.
    /// </summary>
    public static void Achieve(IEnumerable<AppRunner.AchievementsTypes> types)
    {
      if (_instance == null)
      {
        _instance = FindObjectOfType(typeof(AppRunner)) as AppRunner;
      }

      if (_instance != null)
      {
        _instance.StartCoroutine(_instance.CheckForNewAchievements(types));
      }
    }

		/// <summary>
		/// Call this before GetCurrentProgress for the seven stage-based achievement types, because
		/// they read these cached fields.
		/// </summary>
		public void RefreshStagesProgress()
		{
			_levelsSimpleParkingTa = GetStageProgressTa(StageType.SimpleParking);
			_levelsSimpleParkingMaxTa = GetMaxStageProgressTa(StageType.SimpleParking);
			_levelsSimpleParkingFr = GetStageProgressFr(StageType.SimpleParking);

			_levelsSupermarketTa = GetStageProgressTa(StageType.Supermarket);
			_levelsSupermarketMaxTa = GetMaxStageProgressTa(StageType.Supermarket);
			_levelsSupermarketFr = GetStageProgressFr(StageType.Supermarket);

			_levelsAmazinMazeLia = GetStageProgressLia(StageType.AmazingMaze);
		}

    /// <summary>
    /// Counts unlocked cars whose number of TimeAttack records with at least one point on this
    /// stage equals the stage's level count. For a 10-level stage, a car counts only with 10 such
    /// records. An unknown stage returns 0.
    /// </summary>
    public int GetStageProgressTa(StageType stageType)
		{
			var stageConfig = Config.Stages.FirstOrDefault(s => s.Type == stageType);

			if(stageConfig == null)
			{
				return 0;
			}
			var stageStars = 0;

			foreach(var car in UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars)
			{
				var levelsCount = UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l => (StageType)l.Stage == stageType
					     && (GameModeType)l.GameMode == GameModeType.TimeAttack
					     && l.Car == car.Type && l.ProgressPoints > 0);

				if(levelsCount == stageConfig.Levels)
				{
					stageStars++;
				}
			}

			return stageStars;
		}

    /// <summary>
    /// Finds the best star tier that some unlocked car holds on every level. It returns 3 at once
    /// if a car has 3 points on all levels. Otherwise it returns 2 if a car has all levels at 2 or
    /// 3, or 1 if a car has all levels at 1, 2 or 3. With 10 levels split into 6 at three points
    /// and 4 at two points, the result is 2.
    /// </summary>
    public int GetMaxStageProgressTa(StageType stageType)
		{
			var stageConfig = Config.Stages.FirstOrDefault(s => s.Type == stageType);

			if(stageConfig == null)
			{
				return 0;
			}

			var maxResult = 0;

			foreach(var car in UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars)
			{
				var levelsCount1 = UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l => (StageType)l.Stage == stageType
					     && (GameModeType)l.GameMode == GameModeType.TimeAttack
					     && l.Car == car.Type && l.ProgressPoints == 1);

				var levelsCount2 = UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l => (StageType)l.Stage == stageType
					     && (GameModeType)l.GameMode == GameModeType.TimeAttack
					     && l.Car == car.Type && l.ProgressPoints == 2);

				var levelsCount3 = UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l => (StageType)l.Stage == stageType
					     && (GameModeType)l.GameMode == GameModeType.TimeAttack
					     && l.Car == car.Type && l.ProgressPoints == 3);

				if (levelsCount3 == stageConfig.Levels)
				{
					return 3;
				}

				if(levelsCount3 + levelsCount2 == stageConfig.Levels)
				{
					maxResult = Mathf.Max(2, maxResult);
				}
				if (levelsCount3 + levelsCount2 + levelsCount1 == stageConfig.Levels)
				{
					maxResult = Mathf.Max(1, maxResult);
				}
			}

			return maxResult;
		}

		/// <summary>
		/// Counts FreeRide records on this stage, across all cars, whose points equal
		/// FreeRideParkedInRowMax.
		/// </summary>
		public int GetStageProgressFr(StageType stageType)
		{
			return
				UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l =>
					(StageType)l.Stage == stageType && (GameModeType)l.GameMode == GameModeType.FreeRide &&
					l.ProgressPoints == GameManager.FreeRideParkedInRowMax);
		}

		/// <summary>
		/// Counts unlocked cars with exactly 1 point on every LostInAction level of this stage. An
		/// unknown stage returns 0.
		/// </summary>
		public int GetStageProgressLia(StageType stageType)
		{
			var stageConfig = Config.Stages.FirstOrDefault(s => s.Type == stageType);

			if (stageConfig == null)
			{
				return 0;
			}
			var stageStars = 0;

			foreach (var car in UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars)
			{
				var levelsCount = UserInterfaceHelper.Managers.Profiles.Player.Levels.Count(
					l => (StageType)l.Stage == stageType
						 && (GameModeType)l.GameMode == GameModeType.LostInAction
						 && l.Car == car.Type && l.ProgressPoints == 1);

				if (levelsCount == stageConfig.Levels)
				{
					stageStars++;
				}
			}

			return stageStars;
		}

		/// <summary>
		/// Pairs the player's current value with the target val. The three one-time achievements
		/// always report 0 as their current value.
		/// </summary>
		public static AchievementCurrentProgress GetCurrentProgress(AchievementsTypes type, int val)
		{
			var player = UserInterfaceHelper.Managers.Profiles.Player;

			switch (type)
			{
				case AchievementsTypes.TutorialDone:
					return new AchievementCurrentProgress(0, val);
				case AchievementsTypes.CarUnlockRestrictions:
					return new AchievementCurrentProgress(0, val);
				case AchievementsTypes.Shopping:
					return new AchievementCurrentProgress(0, val);
				case AchievementsTypes.PlayerLevel:
					return new AchievementCurrentProgress(player.PlayerLevel, val);
				case AchievementsTypes.TotalStars:
					return new AchievementCurrentProgress(player.TotalStars, val);
				case AchievementsTypes.TotalCoins:
					return new AchievementCurrentProgress(player.TotalCoins, val);
				case AchievementsTypes.CarCustomPlates:
					return new AchievementCurrentProgress(player.Statistics.Totals.ChangedLicensePlates, val);
				case AchievementsTypes.CarCustomRims:
					return new AchievementCurrentProgress(player.Statistics.Totals.ChangedRims, val);
				case AchievementsTypes.CarCustomColors:
					return new AchievementCurrentProgress(player.Statistics.Totals.ChangedColor, val);
				case AchievementsTypes.DistanceDriven:
					// Distance is divided by 1609 and floored to whole units, so a total of 3218
					// gives 2. This case floors the summed total, while the single-car case floors
					// each car's distance first and then takes the largest.
					return new AchievementCurrentProgress(Mathf.FloorToInt(player.UnlockedCars.Sum(c => (c.DistanceDriven / 1609f))), val);
				case AchievementsTypes.DistanceDrivenSingleCar:
					List<int> distances = player.UnlockedCars.Select(
						car => Mathf.FloorToInt(car.DistanceDriven / 1609f)).ToList();
					return new AchievementCurrentProgress(Mathf.Max(distances.ToArray()), val);
				case AchievementsTypes.FlashbacksUsed:
					return new AchievementCurrentProgress(player.Statistics.Totals.Flashbacks, val);
				case AchievementsTypes.BrokenMirrors:
					return new AchievementCurrentProgress(player.Statistics.Totals.MirrorsBreaked, val);
				case AchievementsTypes.ConesHit:
					return new AchievementCurrentProgress(player.Statistics.Totals.RoadConesHit, val);
				case AchievementsTypes.MechanicRefuels:
					return new AchievementCurrentProgress(player.Statistics.Totals.Refuels, val);
				case AchievementsTypes.MechanicRepairs:
					return new AchievementCurrentProgress(player.Statistics.Totals.Repairs, val);
				case AchievementsTypes.MechanicAdverts:
					return new AchievementCurrentProgress(player.Statistics.Totals.RefuelsAds + player.Statistics.Totals.RepairsAds, val);
				case AchievementsTypes.CarFullyUpgraded:
					return new AchievementCurrentProgress(player.UnlockedCars.Count(c => c.UpgradeLevel == ProfilePlayerCar.MaxCarUpgrades), val);
				case AchievementsTypes.CarUpgrades:
					return new AchievementCurrentProgress(player.UnlockedCars.Sum(c=>c.UpgradeLevel), val);
				case AchievementsTypes.CarUnlocks:
					return new AchievementCurrentProgress(player.UnlockedCars.Count, val);
				case AchievementsTypes.GameProgress:
					// Scales the game progress value by 0.01 and truncates, so 250 becomes 2.
					return new AchievementCurrentProgress((int)(UserInterfaceHelper.GetGameProgress().Progress * 0.01f), val);
				case AchievementsTypes.LevelsFreeRide:
					return new AchievementCurrentProgress(player.Levels.Count(c=> 
						(GameModeType)c.GameMode == GameModeType.FreeRide && c.ProgressPoints == GameManager.FreeRideParkedInRowMax), val);
				case AchievementsTypes.LevelsLostInAction:
					return new AchievementCurrentProgress(player.Levels.Count(c => (GameModeType)c.GameMode == GameModeType.LostInAction && c.ProgressPoints > 0), val);
				case AchievementsTypes.TaStarsSimpleParking:
					// The stage cases dereference _instance and read the cached counters, so an
					// AppRunner must exist and RefreshStagesProgress must already have run.
					return new AchievementCurrentProgress(_instance._levelsSimpleParkingMaxTa, val);
				case AchievementsTypes.TaCarsSimpleParking:
					return new AchievementCurrentProgress(_instance._levelsSimpleParkingTa, val);
				case AchievementsTypes.FrCarsSimpleParking:
					return new AchievementCurrentProgress(_instance._levelsSimpleParkingFr, val);
				case AchievementsTypes.TaStarsSupermarket:
					return new AchievementCurrentProgress(_instance._levelsSupermarketMaxTa, val);
				case AchievementsTypes.TaCarsSupermarket:
					return new AchievementCurrentProgress(_instance._levelsSupermarketTa, val);
				case AchievementsTypes.FrCarsSupermarket:
					return new AchievementCurrentProgress(_instance._levelsSupermarketFr, val);
				case AchievementsTypes.LiaCarsAmazinMaze:
					return new AchievementCurrentProgress(_instance._levelsAmazinMazeLia, val);
				case AchievementsTypes.ParkedTimesTimeAttack:
					return new AchievementCurrentProgress(player.Statistics.Totals.GamesTimeAttack.Won, val);
				case AchievementsTypes.ParkedTimesFreeRide:
					return new AchievementCurrentProgress(player.Statistics.Totals.GamesFreeRide.Won, val);
				case AchievementsTypes.ParkedTimesLostInAction:
					return new AchievementCurrentProgress(player.Statistics.Totals.GamesLostInAction.Won, val);
				case AchievementsTypes.ParkedTimesValetParking:
					return new AchievementCurrentProgress(player.Statistics.Totals.GamesValetParking.Won, val);
				case AchievementsTypes.ValetParkingStreak:
					return new AchievementCurrentProgress(player.ValetParking.CurrentStreak, val);
				case AchievementsTypes.WorldRecordBreaker:
					return new AchievementCurrentProgress(player.Statistics.Totals.WorldRecord, val);
				case AchievementsTypes.FacebookConnect:
					return new AchievementCurrentProgress(player.FacebookLoginDone ? 1 : 0, val);
				case AchievementsTypes.FacebookLike:
					return new AchievementCurrentProgress(player.FacebookLikeDone ? 1 : 0, val);
				default:
					// Any achievement type without a case here throws.
					throw new ArgumentOutOfRangeException("type");
			}
		}

		/// <summary>
		/// Each gate returns silently. The rating window is blocked while a Facebook permission
		/// window or GameControls is showing, after the player has finished rating or used up all
		/// attempts, before enough play time has passed or the tutorial is done, while a rate
		/// window is already open, or when this starter is not enabled in the config.
		/// </summary>
		public static void Rate(RatingSystemStarterType starter)
		{
			if(UserInterfaceHelper.Managers.AppMenu != null)
			{
				if(UserInterfaceHelper.Managers.AppMenu.FacebookPermission.WindowIsVisible)
				{
					return;
				}
			}
			else if (UserInterfaceHelper.Managers.AppGameGui != null)
			{
				if (UserInterfaceHelper.Managers.AppGameGui.FacebookPermission.WindowIsVisible || UserInterfaceHelper.Managers.AppGameGui.ActiveScene == UserInterfaceHelper.SceneType.GameControls)
				{
					return;
				}
			}

			//player finish ratings
			if(UserInterfaceHelper.Managers.Profiles.Player.RatingCompleted)
			{
				return;
			}

			//player had full number of attempts
			if(UserInterfaceHelper.Managers.Profiles.Player.RatingAttempts >= GameConfig.Settings.RatingSystem.MaxAttempts)
			{
				return;
			}

			//player played too short
			if (UserInterfaceHelper.Managers.Profiles.Player.RatingNextAttempt < 0)
			{
				// A negative value means no deadline is set yet. It starts at MinutesToActivate
				// converted to seconds, so 5 minutes gives 300.
				UserInterfaceHelper.Managers.Profiles.Player.RatingNextAttempt = GameConfig.Settings.RatingSystem.MinutesToActivate*60;
			}

			// Play time counts the saved lifetime total plus the current session's Time.time.
			if (UserInterfaceHelper.Managers.Profiles.Player.RatingNextAttempt > UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.TimeInGame + Time.time)
			{
				return;
			}

			if(!UserInterfaceHelper.Managers.Profiles.Player.TutorialDone)
			{
				return;
			}

			if(UserInterfaceHelper.Managers.Menu is AppMenu)
			{
				if(UserInterfaceHelper.Managers.AppMenu.ActiveScene == UserInterfaceHelper.SceneType.RateWindow)
				{
					return;
				}
			}
			else if(UserInterfaceHelper.Managers.Menu is AppGameGui)
			{
				if(UserInterfaceHelper.Managers.AppGameGui.ActiveScene == UserInterfaceHelper.SceneType.RateWindow)
				{
					return;
				}
			}

			//starter not ready
			if (_ratingSystemStarters == null)
			{
				_ratingSystemStarters = new List<RatingSystemStarterType>();
				// Activators holds comma-separated integers. Entries that int.Parse rejects are
				// dropped by the empty catch, so "0,3,x,9" enables FacebookConnect, UnlockCar and
				// LevelUp.
				var activators = GameConfig.Settings.RatingSystem.Activators.Split(',');
				foreach (string s in activators)
				{
					try
					{
						_ratingSystemStarters.Add((RatingSystemStarterType)(int.Parse(s)));
					}
					catch(Exception)
					{
					}
				}
			}

			if (!_ratingSystemStarters.Contains(starter))
			{
				return;
			}
			
			if(_instance == null)
			{
				_instance = FindObjectOfType(typeof(AppRunner)) as AppRunner;
			}

			// The menu scene's rating window is used when Menu is an AppMenu, and the game GUI's
			// rating window otherwise.
			if(UserInterfaceHelper.Managers.Menu is AppMenu)
			{
				UserInterfaceHelper.Managers.AppMenu.Rating.ShowRating(starter);
			}
			else
			{
				UserInterfaceHelper.Managers.AppGameGui.Rating.ShowRating(starter);
			}
		}
	}
}
