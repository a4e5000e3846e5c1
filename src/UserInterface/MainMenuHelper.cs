/*
 * Runs the main menu screen: around the base class's Show transition it hides or shows the
 * tooltip, the rating prompt, the Google +1 prompt, the news strip and the new-achievement badge.
 * The +1 reward takes two steps. BtnPlusOne sets a check flag both in memory and in the saved
 * profile, then leaves the app through GoogleAndroid.Rate. When the app resumes,
 * OnApplicationPause sees both flags set and credits the reward once. Awake turns the interface
 * and news holder on, and Start then hides every pop-up and moves the interface down.
 */
using System.Collections;
using System.Linq;
using Base;
using Management;
using Plugins.Google.Analytics;
using Plugins.Google.Android;
using Profiles;
using UnityEngine;

namespace UserInterface
{
	public class MainMenuHelper : UserInterfaceHelper
	{
		public GameObject Tooltip;
		public GameObject Rate;
		public GameObject PlusOne;
		public UILabel PlusOneReward;
		public GameObject NewsHolder;
		public UISprite NewsBackground;
		public UISprite NewsScrollBackground;
		public UIPanel NewsPanel;
		public UILabel NewsLabel;
		public BoxCollider NewsLabelCollider;
		public UILabel AchiNew;
		/// <summary>
		/// Set only by BtnPlusOne, so the +1 reward can be paid only in the same run of the app
		/// that sent the player out.
		/// </summary>
		private bool _checkPlusOneOnEnabled;

		private void Awake()
		{
			InterfaceObject.SetActive(true);
			NewsHolder.SetActive(true);
		}

		private void Start()
		{
			InterfaceObject.transform.localPosition = new Vector3(0.0f, -150.0f, 0.0f);
			Tooltip.SetActive(false);
			Rate.SetActive(false);
			PlusOne.SetActive(false);
			NewsHolder.SetActive(false);
		}

		private void OnApplicationPause(bool pauseStatus)
		{
			// Runs only on resume (pauseStatus false), and only when both the in-memory flag and
			// the profile's check flag are set.
			if (pauseStatus || !_checkPlusOneOnEnabled || !Managers.Profiles.Player.GooglePlusOneCheck)
				return;

			// Both flags are cleared before the reward is paid, so a later pause and resume pays
			// nothing more.
			_checkPlusOneOnEnabled = false;
			Managers.Profiles.Player.GooglePlusOneCheck = false;
			Managers.Profiles.Player.GooglePlusOneDone = true;
			Managers.Profiles.ActionEarn(0, Managers.Runner.Config.Settings.Economy.GooglePlusOneReward, 0);
		}

		public override IEnumerator Show(bool visible)
		{
			Tooltip.SetActive(false);

			// When hiding, the pop-ups are turned off before the base transition starts, so they
			// don't stay up during it.
			if (!visible)
			{
				Rate.SetActive(false);
				PlusOne.SetActive(false);
				NewsHolder.SetActive(false);
			}
			else
			{
				// The badge is set before the transition, so it is already correct while the menu
				// animates in.
				AchiNew.gameObject.SetActive(Managers.Profiles.Player.Achievements.Any(a => !a.HaveSeen));
			}

			yield return StartCoroutine(base.Show(visible));

			if (visible)
			{
				if (Managers.Profiles.Player.TutorialDone)
					StartCoroutine(ShowTooltip(Tooltip, TooltipShortDelay));

				// The rating prompt needs four things: rating not yet completed, attempts at or
				// above MaxAttempts, menu rating enabled in config, and a reachable network.
				Rate.SetActive(!Managers.Profiles.Player.RatingCompleted && Managers.Profiles.Player.RatingAttempts >= Managers.Runner.Config.Settings.RatingSystem.MaxAttempts && Managers.Runner.Config.Settings.RatingSystem.MenuRateEnabled && Application.internetReachability != NetworkReachability.NotReachable);

				PlusOneReward.text = AppRunner.GameConfig.Settings.Economy.GooglePlusOneReward.ToString();
				PlusOne.SetActive(!Managers.Profiles.Player.GooglePlusOneDone && Application.internetReachability != NetworkReachability.NotReachable && GameVariables.Market == GameVariables.MarketType.GooglePlay);

				// This step reads PlusOne.activeSelf and the next reads Rate.activeSelf, so both
				// SetActive calls above must come first. With both prompts showing they sit side
				// by side at x -80 and x 80. With only one, it is centred at x 0.
				Rate.transform.localPosition = PlusOne.activeSelf ? new Vector3(-80.0f, 240.0f, 0.0f) : new Vector3(0.0f, 240.0f, 0.0f);
				PlusOne.transform.localPosition = Rate.activeSelf ? new Vector3(80.0f, 220.0f, 0.0f) : new Vector3(0.0f, 220.0f, 0.0f);

				NewsLabel.text = AppMenu.News;
				// The box runs right and down from the label's origin. For example, a 200x40 label
				// gives center (100, -20) and size (200, 40).
				NewsLabelCollider.center = new Vector3(NewsLabel.localSize.x * 0.5f, NewsLabel.localSize.y * -0.5f, 0.0f);
				NewsLabelCollider.size = new Vector3(NewsLabel.localSize.x, NewsLabel.localSize.y, 0.0f);
				// The label text is assigned even when the news is empty, but the whole holder is
				// hidden in that case.
				NewsHolder.SetActive(!string.IsNullOrEmpty(AppMenu.News));
			}
		}

		private void BottomButtonClick(SceneType scene)
		{
			ShowScene(scene);
		}

		private void BtnRate()
		{
			GoogleAndroid.Rate();

			// Marked completed as soon as the store opens, so the prompt never returns on a later
			// Show.
			Managers.Profiles.Player.RatingCompleted = true;
			Rate.SetActive(false);
		}

		private void BtnPlusOne()
		{
			if (Managers.Profiles.Player.GooglePlusOneDone)
				return;

			PlusOne.SetActive(false);
			_checkPlusOneOnEnabled = true;
			Managers.Profiles.Player.GooglePlusOneCheck = true;
			// The profile is saved so the check flag persists while the player is away from the
			// app.
			Managers.Profiles.Save(true, false);

			GoogleAnalytics.SendEvent("social", "google", "plus_one_menu", 1);
			GoogleAndroid.Rate();
		}
	}
}
