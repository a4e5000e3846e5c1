/*
 * Runs an in-game rating prompt made of three windows (like, survey, rate), each filled with texts
 * from the rating settings. ShowRating records which menu screen is active, hides it and then
 * shows the prompt. HideRating reverses this by hiding the prompt and reopening the screen stored
 * in _prevStage. The button handlers move the player between windows and send analytics events.
 * Through RatingResult they also update the player's rating counters, schedule the next attempt
 * and save the profile.
 */
namespace UserInterface
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Linq;
	using Management;
	using Plugins.Google.Analytics;
	using Plugins.Google.Android;
	using UnityEngine;
	
	public class RateHelper : UserInterfaceHelper
	{
		#region enum RateWidowType

		/// <summary>
		/// Tells RatingResult which window a button answer came from. Only Rate answers and a Like
		/// "no" change the profile.
		/// </summary>
		enum RateWidowType
		{
			Like,
			Survey,
			Rate
		}

		#endregion

		#region Variables

		[HideInInspector] public AppRunner.RatingSystemStarterType	Activator { get; set; }

		public RatingSystemWindow							Like;
		public RatingSystemWindow							Survey;
		public RatingSystemWindow							Rate;
		public UIDraggablePanel								SurveyDraggable;
		public UIGrid										SurveyGrid;
		public GameObject									SurveyPrefab;

		/// <summary>
		/// Survey rows built by Initialize and read by BtnSurveyYes. Stays null when the survey
		/// window is disabled.
		/// </summary>
		private List<RateSurveyQuestion>					_questions;
		/// <summary>
		/// Screen hidden by HideAppMenu or HideAppGameMenu, which the matching Show coroutine later
		/// reopens.
		/// </summary>
		private SceneType									_prevStage;

		#endregion

		#region Main Methods

		/// <summary>
		/// Activates the interface and survey parts on wake. Start then moves the interface to (0,
		/// 600, 2) and deactivates it, so the prompt begins hidden.
		/// </summary>
		void Awake()
		{
			InterfaceObject.SetActive(true);
			Survey.Holder.SetActive(true);
			SurveyDraggable.gameObject.SetActive(true);
		}

		void Start()
		{
			InterfaceObject.transform.position = new Vector3(0, 600, 2);
			InterfaceObject.SetActive(false);
			SurveyPrefab.SetActive(false);
		}

		#endregion

		#region Show

		/// <summary>
		/// When becoming visible, refreshes all three windows' texts and chooses the first window.
		/// Like opens only if it is enabled and the player has no rating attempts yet; otherwise
		/// Rate opens directly. Survey never opens first and is reached only from BtnLikeNo. The
		/// base Show runs for both true and false.
		/// </summary>
		public override IEnumerator Show(bool visible)
		{
			if (visible)
			{
				Like.Refresh(Managers.Runner.Config.Settings.RatingSystem.WindowLike);
				Survey.Refresh(Managers.Runner.Config.Settings.RatingSystem.WindowSurvey);
				Rate.Refresh(Managers.Runner.Config.Settings.RatingSystem.WindowRate);

				// For example, after one declined Rate prompt RatingAttempts is 1, so the next
				// prompt skips Like and opens at Rate.
				if (Managers.Runner.Config.Settings.RatingSystem.WindowLike.Enabled && Managers.Profiles.Player.RatingAttempts == 0)
				{
					Like.Holder.SetActive(true);
					Survey.Holder.SetActive(false);
					Rate.Holder.SetActive(false);
				}
				else
				{
					Like.Holder.SetActive(false);
					Survey.Holder.SetActive(false);
					Rate.Holder.SetActive(true);
				}
			}

			yield return StartCoroutine(base.Show(visible));
		}

		#endregion

		#region ShowRating

		/// <summary>
		/// Prefers AppMenu over AppGameGui. If neither manager exists, only Activator is stored and
		/// nothing is shown.
		/// </summary>
		public void ShowRating(AppRunner.RatingSystemStarterType activator)
		{
			Activator = activator;

			if (Managers.AppMenu != null)
				StartCoroutine(HideAppMenu());
			else if (Managers.AppGameGui != null)
				StartCoroutine(HideAppGameMenu());
		}

		/// <summary>
		/// Uses the same preference order as ShowRating, so the manager that hid its screen is the
		/// one asked to restore it.
		/// </summary>
		public void HideRating()
		{
			if (Managers.AppMenu != null)
				StartCoroutine(ShowAppMenu());
			else if (Managers.AppGameGui != null)
				StartCoroutine(ShowAppGameMenu());
		}

		#endregion

		#region Init

		/// <summary>
		/// Returns early when the survey is disabled, leaving _questions null. The prefab is
		/// activated before cloning so the copies start active. It is destroyed afterwards so that
		/// only the real rows stay under the grid.
		/// </summary>
		protected override void Initialize()
		{
			if (!Managers.Runner.Config.Settings.RatingSystem.WindowSurvey.Enabled)
				return;

			_questions = new List<RateSurveyQuestion>();

			var parent = SurveyGrid.transform;
			SurveyDraggable.ResetPosition();
			SurveyPrefab.SetActive(true);

			// Display numbers count only enabled questions, starting at 1, while r.Id keeps the
			// configured id. For example, an enabled question with Id 7 that comes second shows as
			// "2." and is reported as Survey_ID_7.
			var number = 1;
			foreach (var r in Managers.Runner.Config.Settings.RatingSystem.Questions.Where(q => q.Enabled))
			{
				var questionGo = Instantiate(SurveyPrefab) as GameObject;
				// Resets position and scale relative to the grid, which then places each row in
				// Reposition.
				questionGo.transform.parent = parent;
				questionGo.name = "Question_" + number;
				questionGo.transform.localPosition = Vector3.zero;
				questionGo.transform.localScale = Vector3.one;

				var question = questionGo.GetComponent<RateSurveyQuestion>();
				question.Refresh(number, r.Id, r.Question);
				_questions.Add(question);

				number++;
			}

			Destroy(SurveyPrefab);

			// Lays out the rows and then scrolls the panel back to its start.
			SurveyGrid.Reposition();
			SurveyDraggable.ResetPosition();
		}

		#endregion

		#region RatingResult

		/// <summary>
		/// A Rate "yes" marks rating as completed and clears the next attempt. A Rate "no" adds one
		/// attempt. A Like "no" adds one attempt and also flags that the player did not like the
		/// app. Any other combination returns without touching or saving the profile.
		/// </summary>
		private void RatingResult(RateWidowType window, bool result)
		{
			if (window == RateWidowType.Rate && result)
			{
				Managers.Profiles.Player.RatingNextAttempt = 0;
				Managers.Profiles.Player.RatingCompleted = true;
			}
			else if (window == RateWidowType.Rate && !result)
			{
				Managers.Profiles.Player.RatingAttempts++;
			}
			else if (window == RateWidowType.Like && !result)
			{
				Managers.Profiles.Player.RatingDidintLike = true;
				Managers.Profiles.Player.RatingAttempts++;
			}
			else
			{
				return;
			}

			// The next attempt time is the total time in game plus Time.time plus the configured
			// minutes times 60. For example, 1000 + 50 + 30 * 60 = 2850. Once attempts reach
			// MaxAttempts, the earlier RatingNextAttempt value is left as it is.
			if (!Managers.Profiles.Player.RatingCompleted && Managers.Profiles.Player.RatingAttempts < Managers.Runner.Config.Settings.RatingSystem.MaxAttempts)
				Managers.Profiles.Player.RatingNextAttempt = Managers.Profiles.Player.Statistics.Totals.TimeInGame + Time.time + Managers.Runner.Config.Settings.RatingSystem.TimeBetweenAttempts * 60;

			Managers.Profiles.Save(true);
		}

		#endregion

		#region Window

		/// <summary>
		/// Polls every 0.1 s until any scene switch ends, so ActiveScene is stable, then records it
		/// and hides that screen. On LevelUp it ends before showing the prompt, but _prevStage is
		/// still set. For a scene not listed here, nothing is hidden but the prompt still opens.
		/// </summary>
		IEnumerator HideAppMenu()
		{
			var appMenu = Managers.AppMenu;
			while (appMenu.SwitchingScenes)
				yield return new WaitForSeconds(0.1f);

			_prevStage = appMenu.ActiveScene;
			switch (appMenu.ActiveScene)
			{
				case SceneType.LevelUp:
					yield break;
				case SceneType.MainMenu:
					// The main menu has three parts, hidden here in order; ShowAppMenu reopens
					// them in reverse order.
					appMenu.ValetParking.PanelShow(false);
					yield return StartCoroutine(appMenu.Facebook.Show(false));
					yield return StartCoroutine(appMenu.MainMenu.Show(false));
					break;
				case SceneType.Store:
					yield return StartCoroutine(appMenu.Store.Show(false));
					break;
				case SceneType.StoreFreeOffers:
					yield return StartCoroutine(appMenu.StoreFreeOffers.Show(false));
					break;
				case SceneType.StoreStars:
					yield return StartCoroutine(appMenu.StoreStars.Show(false));
					break;
				case SceneType.StoreCoins:
					yield return StartCoroutine(appMenu.StoreCoins.Show(false));
					break;
				case SceneType.Garage:
					yield return StartCoroutine(appMenu.GarageMenu.Show(false));
					break;
				case SceneType.CarCustomization:
					yield return StartCoroutine(appMenu.Customization.Show(false));
					break;
				case SceneType.CarCustomizationRepaint:
					yield return StartCoroutine(appMenu.CustomizationRepaint.Show(false));
					break;
				case SceneType.CarCustomizationRims:
					yield return StartCoroutine(appMenu.CustomizationRims.Show(false));
					break;
				case SceneType.CarCustomizationPlates:
					yield return StartCoroutine(appMenu.CustomizationPlates.Show(false));
					break;
			}

			yield return StartCoroutine(Show(true));
		}

		/// <summary>
		/// Hides the prompt first and only then reopens the remembered screen. LevelUp reopens
		/// nothing.
		/// </summary>
		IEnumerator ShowAppMenu()
		{
			yield return StartCoroutine(Show(false));

			var appMenu = Managers.AppMenu;
			switch (_prevStage)
			{
				case SceneType.LevelUp:
					break;
				case SceneType.MainMenu:
					yield return StartCoroutine(appMenu.MainMenu.Show(true));
					appMenu.ValetParking.PanelShow(true);
					yield return StartCoroutine(appMenu.Facebook.Show(true));
					break;
				case SceneType.Store:
					yield return StartCoroutine(appMenu.Store.Show(true));
					break;
				case SceneType.StoreFreeOffers:
					yield return StartCoroutine(appMenu.StoreFreeOffers.Show(true));
					break;
				case SceneType.StoreStars:
					yield return StartCoroutine(appMenu.StoreStars.Show(true));
					break;
				case SceneType.StoreCoins:
					yield return StartCoroutine(appMenu.StoreCoins.Show(true));
					break;
				case SceneType.Garage:
					yield return StartCoroutine(appMenu.GarageMenu.Show(true));
					break;
				case SceneType.CarCustomization:
					yield return StartCoroutine(appMenu.Customization.Show(true));
					break;
				case SceneType.CarCustomizationRepaint:
					yield return StartCoroutine(appMenu.CustomizationRepaint.Show(true));
					break;
				case SceneType.CarCustomizationRims:
					yield return StartCoroutine(appMenu.CustomizationRims.Show(true));
					break;
				case SceneType.CarCustomizationPlates:
					yield return StartCoroutine(appMenu.CustomizationPlates.Show(true));
					break;
			}
		}

		/// <summary>
		/// Same flow as HideAppMenu, but over the in-game GUI and its game windows.
		/// </summary>
		IEnumerator HideAppGameMenu()
		{
			var appGamegui = Managers.AppGameGui;
			while (appGamegui.SwitchingScenes)
				yield return new WaitForSeconds(0.1f);

			_prevStage = appGamegui.ActiveScene;
			switch (appGamegui.ActiveScene)
			{
				case SceneType.LevelUp:
					yield break;
				case SceneType.Store:
					yield return StartCoroutine(appGamegui.Store.Show(false));
					break;
				case SceneType.StoreFreeOffers:
					yield return StartCoroutine(appGamegui.StoreFreeOffers.Show(false));
					break;
				case SceneType.StoreStars:
					yield return StartCoroutine(appGamegui.StoreStars.Show(false));
					break;
				case SceneType.StoreCoins:
					yield return StartCoroutine(appGamegui.StoreCoins.Show(false));
					break;
				case SceneType.GameControls:
					yield return StartCoroutine(appGamegui.Controls.Show(false));
					break;
				case SceneType.GameWindowStartTimeAttack:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartTa.Show(false));
					break;
				case SceneType.GameWindowStartFreeRide:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartFr.Show(false));
					break;
				case SceneType.GameWindowStartLostInAction:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartLia.Show(false));
					break;
				case SceneType.GameWindowStartValetParking:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartVp.Show(false));
					break;
				case SceneType.GameWindowFinish:
					yield return StartCoroutine(appGamegui.GameGui.WindowFinish.Show(false));
					break;
				case SceneType.GamePause:
					yield return StartCoroutine(appGamegui.Pause.Show(false));
					break;
				case SceneType.GameTutorial:
					yield return StartCoroutine(appGamegui.Tutorial.Show(false));
					break;
				case SceneType.GameFlashback:
					yield return StartCoroutine(appGamegui.Flashback.Show(false));
					break;
			}

			yield return StartCoroutine(Show(true));
		}

		/// <summary>
		/// Mirrors ShowAppMenu for the in-game GUI, reopening the screen stored by HideAppGameMenu.
		/// </summary>
		IEnumerator ShowAppGameMenu()
		{
			yield return StartCoroutine(Show(false));

			var appGamegui = Managers.AppGameGui;
			switch (_prevStage)
			{
				case SceneType.LevelUp:
					yield break;
				case SceneType.Store:
					yield return StartCoroutine(appGamegui.Store.Show(true));
					break;
				case SceneType.StoreFreeOffers:
					yield return StartCoroutine(appGamegui.StoreFreeOffers.Show(true));
					break;
				case SceneType.StoreStars:
					yield return StartCoroutine(appGamegui.StoreStars.Show(true));
					break;
				case SceneType.StoreCoins:
					yield return StartCoroutine(appGamegui.StoreCoins.Show(true));
					break;
				case SceneType.GameControls:
					yield return StartCoroutine(appGamegui.Controls.Show(true));
					break;
				case SceneType.GameWindowStartTimeAttack:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartTa.Show(true));
					break;
				case SceneType.GameWindowStartFreeRide:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartFr.Show(true));
					break;
				case SceneType.GameWindowStartLostInAction:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartLia.Show(true));
					break;
				case SceneType.GameWindowStartValetParking:
					yield return StartCoroutine(appGamegui.GameGui.WindowStartVp.Show(true));
					break;
				case SceneType.GameWindowFinish:
					yield return StartCoroutine(appGamegui.GameGui.WindowFinish.Show(true));
					break;
				case SceneType.GamePause:
					yield return StartCoroutine(appGamegui.Pause.Show(true));
					break;
				case SceneType.GameTutorial:
					yield return StartCoroutine(appGamegui.Tutorial.Show(true));
					break;
				case SceneType.GameFlashback:
					yield return StartCoroutine(appGamegui.Flashback.Show(true));
					break;
			}
		}

		#endregion

		#region Events

		/// <summary>
		/// Records the dislike before deciding where to go. With the survey enabled, Like is
		/// swapped for Survey; otherwise the prompt closes.
		/// </summary>
		private void BtnLikeNo()
		{
			RatingResult(RateWidowType.Like, false);
			GoogleAnalytics.SendEvent("Rating", "Like", "Like_No", 1);

			if (Managers.Runner.Config.Settings.RatingSystem.WindowSurvey.Enabled)
			{
				Like.Holder.SetActive(false);
				SurveyGrid.Reposition();
				Survey.Holder.SetActive(true);
				SurveyGrid.Reposition();
			}
			else
				HideRating();
		}

		/// <summary>
		/// Changes no profile data; only the Rate answer that follows is recorded.
		/// </summary>
		private void BtnLikeYes()
		{
			GoogleAnalytics.SendEvent("Rating", "Like", "Like_Yes", 1);

			Like.Holder.SetActive(false);
			Rate.Holder.SetActive(true);
		}

		/// <summary>
		/// Survey answers never change the profile, because the preceding Like "no" has already
		/// counted the attempt.
		/// </summary>
		private void BtnSurveyNo()
		{
			GoogleAnalytics.SendEvent("Rating", "Survey", "Survey_No", 1);
			HideRating();
		}

		private void BtnSurveyYes()
		{
			GoogleAnalytics.SendEvent("Rating", "Survey", "Survey_Yes", 1);

			// Sends one event per checked question, keyed by the configured Id rather than the
			// displayed number.
			foreach (var q in _questions.Where(q => q.Checked))
				GoogleAnalytics.SendEvent("Rating", "Survey", "Survey_ID_" + q.Id, 1);

			HideRating();
		}

		/// <summary>
		/// RatingResult runs first, so the event label uses the incremented attempt count. The
		/// "Like_" form is used only when Like is enabled and this is not the first attempt. For
		/// example, a second decline without a dislike gives "Rate_No_Like_2".
		/// </summary>
		private void BtnRateNo()
		{
			RatingResult(RateWidowType.Rate, false);

			if (Managers.Profiles.Player.RatingAttempts == 1 || !Managers.Runner.Config.Settings.RatingSystem.WindowLike.Enabled)
				GoogleAnalytics.SendEvent("Rating", "Rate", (Managers.Profiles.Player.RatingDidintLike ? "Rate_No_DontLike_" : "Rate_No_") + Managers.Profiles.Player.RatingAttempts, 1);
			else if (Managers.Runner.Config.Settings.RatingSystem.WindowLike.Enabled)
				GoogleAnalytics.SendEvent("Rating", "Rate", (Managers.Profiles.Player.RatingDidintLike ? "Rate_No_DontLike_" : "Rate_No_Like_") + Managers.Profiles.Player.RatingAttempts, 1);

			HideRating();
		}

		/// <summary>
		/// A "yes" does not increment RatingAttempts, so the label counts earlier declines. For
		/// example, with Like enabled and no previous declines the count is 0, which gives
		/// "Yes-Like-0". After saving, the platform rating flow is opened and then the prompt
		/// closes.
		/// </summary>
		private void BtnRateYes()
		{
			RatingResult(RateWidowType.Rate, true);
			
			if (Managers.Profiles.Player.RatingAttempts == 1 || !Managers.Runner.Config.Settings.RatingSystem.WindowLike.Enabled)
				GoogleAnalytics.SendEvent("Rating", "Rate", (Managers.Profiles.Player.RatingDidintLike ? "Yes-DontLike-" : "Yes-") + Managers.Profiles.Player.RatingAttempts, 1);
			else if (Managers.Runner.Config.Settings.RatingSystem.WindowLike.Enabled)
				GoogleAnalytics.SendEvent("Rating", "Rate", (Managers.Profiles.Player.RatingDidintLike ? "Yes-DontLike-" : "Yes-Like-") + Managers.Profiles.Player.RatingAttempts, 1);

			Managers.Profiles.Save(true);
			GoogleAndroid.Rate();
			
			HideRating();
		}

		#endregion
	}

	/// <summary>
	/// Holds the labels of one prompt window, set in the inspector. Refresh copies each non-empty
	/// configured text onto its label. Labels that are not assigned are skipped, and a disabled
	/// config leaves every label unchanged.
	/// </summary>
	[Serializable]
	public class RatingSystemWindow
	{
		public GameObject Holder;
		public UILabel Title;
		public UILabel Description1;
		public UILabel Description2;
		public UILabel ButtonYes;
		public UILabel ButtonNo;

		#region Init

		public void Refresh(SettingsRatingSystemWindow config)
		{
			if (!config.Enabled)
				return;

			if (Title != null && !string.IsNullOrEmpty(config.Title))
				Title.text = config.Title;

			if (Description1 != null && !string.IsNullOrEmpty(config.Description1))
				Description1.text = config.Description1;

			if (Description2 != null && !string.IsNullOrEmpty(config.Description2))
				Description2.text = config.Description2;

			if (ButtonYes != null && !string.IsNullOrEmpty(config.ButtonYes))
				ButtonYes.text = config.ButtonYes;

			if (ButtonNo != null && !string.IsNullOrEmpty(config.ButtonNo))
				ButtonNo.text = config.ButtonNo;
		}

		#endregion
	}
}
