/*
 * Runs the settings screen. It draws the profile's Options values as checkbox sprites and flips
 * one value per button handler. Show redraws every checkbox each time the screen opens, and saves
 * the profile when it closes. Each Option handler toggles its value, redraws that checkbox through
 * UpdateOption, and passes the change on to the running game when Managers.AppGameGui exists. Some
 * options are linked. Accelerate-invert and accelerate-on-press exclude each other. Reflections
 * above 0 switch high quality on, and turning high quality off resets reflections to 0. Info pages
 * temporarily replace the options holder with one explanation at a time.
 */
using System;
using System.Collections;
using System.Linq;
using Management;
using Profiles;
using UnityEngine;

namespace UserInterface
{
	public class OptionsHelper : UserInterfaceHelper
	{
		public UIPopupList LanguageMenu;
		public string CheckboxOff;
		public string CheckboxOn;
		public UILabel Title;
		public GameObject OptionsHolder;
		public GameObject InfoHolder;
		public GameObject InfoOnOffLabels;
		public GameObject Info1_Off;
		public GameObject Info1_On;
		public GameObject Info2_Off;
		public GameObject Info2_On;
		public GameObject Info3_Off;
		public GameObject Info3_On;
		public GameObject Info4;
		public UISprite Notifications;
		public UISprite Vibrations;
		public UISprite AccelInvert;
		public UISprite AccelPress;
		public UISprite HighQualityCars;
		public UISprite HighQualityEnv;
		public UISprite RealisticMode;
		public UISprite TiltSteering;
		public UISprite Reflections0;
		public UISprite Reflections1;
		public UISprite Reflections2;
		public UISprite MuteMusic;
		public UISprite MuteSound;
		public UISprite InvertLayout;
		public UISlider LayoutAlpha;
		public GameObject Facebook;
		public GameObject FacebookPublishing;
		public GameObject FacebookPublishingAllow;
		public GameObject FacebookPublishingDisallow;

		private void Awake()
		{
			// Passes the sprite names set in the inspector to the base class fields during Awake,
			// which Unity runs before Start or any Show.
			CheckboxOnSpriteName = CheckboxOn;
			CheckboxOffSpriteName = CheckboxOff;
		}

		private void Start()
		{
			InterfaceObject.SetActive(false);
		}

		public override IEnumerator Show(bool visible)
		{
			if (visible)
			{
				// Opening always resets the title and returns to the options page, in case an info
				// page was left open last time.
				Title.text = GameLocalization.Settings.Title;
				OptionsHolder.SetActive(true);
				InfoHolder.SetActive(false);

				// Checkboxes are redrawn before the base transition, so the panel appears already
				// showing current values.
				Refresh();
			}
			else
			{
				// Closing the screen is where the profile is saved; the toggle handlers themselves
				// never save.
				Managers.Profiles.Save(false, true);
			}

			yield return StartCoroutine(base.Show(visible));
		}

		protected override void Initialize()
		{
			// The slider is optional; the language menu is not null-checked and must be assigned.
			if (LayoutAlpha != null)
				EventDelegate.Add(LayoutAlpha.onChange, delegate {
					// Changes that arrive while IsVisible is false are dropped, so the slider
					// writes LayoutAlpha into the profile only while the screen is shown.
					if (!IsVisible)
						return;

					Managers.Profiles.Options.Graphics.LayoutAlpha = UISlider.current.value;
				});

			EventDelegate.Add(LanguageMenu.onChange, delegate {
				// UIPopupList.current is the popup that raised the event. Its value is stored as
				// is, with no check and no redraw.
				Managers.Profiles.Options.Language = UIPopupList.current.value;
			});
		}

		private void Refresh()
		{
			var options = Managers.Profiles.Options;

			UpdateOption(Notifications, options.ShowNotifications);

			UpdateOption(Vibrations, options.Controls.VibrateOnCrash);
			UpdateOption(HighQualityCars, options.Graphics.HighQuality);
			UpdateOption(HighQualityEnv, options.Graphics.HighQualityEnv);
			UpdateOption(AccelInvert, options.Controls.AccelerationInvert);
			UpdateOption(AccelPress, options.Controls.AccelerationOnPress);
			UpdateOption(InvertLayout, options.Graphics.InvertLayout);
			UpdateOption(RealisticMode, options.Controls.RealisticMode);
			UpdateOption(TiltSteering, options.Controls.TiltSteering);
			// The three reflection sprites act as a radio group. Values 0 to 2 light exactly one
			// of them, and any other value lights none.
			UpdateOption(Reflections0, options.Graphics.RealReflections == 0);
			UpdateOption(Reflections1, options.Graphics.RealReflections == 1);
			UpdateOption(Reflections2, options.Graphics.RealReflections == 2);
			UpdateOption(MuteMusic, options.Sound.MuteMusic);
			UpdateOption(MuteSound, options.Sound.MuteSound);

			Facebook.SetActive(AppFacebooks.LoggedIn);
			// The publishing row needs a login and a decided story state. Allow shows when the
			// state is rejected and Disallow when it is accepted, so at most one of the two is on.
			FacebookPublishing.SetActive(AppFacebooks.LoggedIn && AppFacebooks.StoryState != AppFacebooks.STORY_UNDEFINED);
			FacebookPublishingAllow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_REJECTED);
			FacebookPublishingDisallow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_ACCEPTED);

			if (LayoutAlpha != null)
				LayoutAlpha.value = options.Graphics.LayoutAlpha;
		}

		private void UpdateOption(UISprite chkbox, bool enabled)
		{
			// A checkbox missing from the layout is skipped, so every handler can call this
			// without its own null check.
			if (chkbox == null)
				return;

			chkbox.spriteName = enabled ? CheckboxOn : CheckboxOff;
		}

		private void OptionNotifications()
		{
			Managers.Profiles.Options.ShowNotifications = !Managers.Profiles.Options.ShowNotifications;
			UpdateOption(Notifications, Managers.Profiles.Options.ShowNotifications);
		}

		private void OptionVibrations()
		{
			Managers.Profiles.Options.Controls.VibrateOnCrash = !Managers.Profiles.Options.Controls.VibrateOnCrash;
			UpdateOption(Vibrations, Managers.Profiles.Options.Controls.VibrateOnCrash);
		}

		private void OptionHighQuality()
		{
			Managers.Profiles.Options.Graphics.HighQuality = !Managers.Profiles.Options.Graphics.HighQuality;
			UpdateOption(HighQualityCars, Managers.Profiles.Options.Graphics.HighQuality);
			// Car parts switch quality at once if a car is loaded; otherwise only the saved option
			// changes.
			if (Car.Parts != null)
				Car.Parts.SetQuality(Managers.Profiles.Options.Graphics.HighQuality);

			// Turning high quality off also forces reflections to 0. For example, with reflections
			// 2, pressing this sets HighQuality false and RealReflections 0.
			if (!Managers.Profiles.Options.Graphics.HighQuality)
				OptionReflections0();
		}

		private void OptionHighEnvQuality()
		{
			Managers.Profiles.Options.Graphics.HighQualityEnv = !Managers.Profiles.Options.Graphics.HighQualityEnv;
			UpdateOption(HighQualityEnv, Managers.Profiles.Options.Graphics.HighQualityEnv);

			if (Managers.AppGameGui != null)
				Managers.AppGameGui.GameManager.SetEnvironmentQuality(Managers.Profiles.Options.Graphics.HighQualityEnv);
		}

		private void OptionInvertLayout()
		{
			Managers.Profiles.Options.Graphics.InvertLayout = !Managers.Profiles.Options.Graphics.InvertLayout;
			UpdateOption(InvertLayout, Managers.Profiles.Options.Graphics.InvertLayout);

			if (Managers.AppGameGui != null)
				Managers.AppGameGui.Controls.RefreshInvertedOption();
		}

		private void OptionAccelInvert()
		{
			Managers.Profiles.Options.Controls.AccelerationInvert = !Managers.Profiles.Options.Controls.AccelerationInvert;
			UpdateOption(AccelInvert, Managers.Profiles.Options.Controls.AccelerationInvert);

			// Accelerate-invert and accelerate-on-press exclude each other: toggling one always
			// clears the other and its checkbox, and the mirror handler below does the same.
			Managers.Profiles.Options.Controls.AccelerationOnPress = false;
			UpdateOption(AccelPress, false);
		}

		private void OptionAccelPress()
		{
			Managers.Profiles.Options.Controls.AccelerationOnPress = !Managers.Profiles.Options.Controls.AccelerationOnPress;
			UpdateOption(AccelPress, Managers.Profiles.Options.Controls.AccelerationOnPress);

			Managers.Profiles.Options.Controls.AccelerationInvert = false;
			UpdateOption(AccelInvert, false);
		}

		private void OptionRealisticMode()
		{
			Managers.Profiles.Options.Controls.RealisticMode = !Managers.Profiles.Options.Controls.RealisticMode;
			UpdateOption(RealisticMode, Managers.Profiles.Options.Controls.RealisticMode);
		}

		private void OptionTilt()
		{
			Managers.Profiles.Options.Controls.TiltSteering = !Managers.Profiles.Options.Controls.TiltSteering;
			UpdateOption(TiltSteering, Managers.Profiles.Options.Controls.TiltSteering);

			if (Managers.AppGameGui != null)
				Managers.AppGameGui.Controls.RefreshTiltOption();
		}

		private void OptionMuteMusic()
		{
			Managers.Profiles.Options.Sound.MuteMusic = !Managers.Profiles.Options.Sound.MuteMusic;
			UpdateOption(MuteMusic, Managers.Profiles.Options.Sound.MuteMusic);

			if (Managers.AppMenu != null)
			{
				// Both coroutines, which were started by name, are stopped first, so quick toggles
				// never leave a stop and a play running at once.
				Managers.AppMenu.StopCoroutine("StopMenuMusic");
				Managers.AppMenu.StopCoroutine("PlayMenuMusic");

				if (Managers.Profiles.Options.Sound.MuteMusic)
					Managers.AppMenu.StartCoroutine("StopMenuMusic");
				else
					Managers.AppMenu.StartCoroutine("PlayMenuMusic");
			}
		}

		private void OptionMuteSound()
		{
			Managers.Profiles.Options.Sound.MuteSound = !Managers.Profiles.Options.Sound.MuteSound;
			UpdateOption(MuteSound, Managers.Profiles.Options.Sound.MuteSound);

			// The NGUI interface volume is set to 0 or 1. The running game, if any, updates its
			// own sounds separately.
			NGUITools.soundVolume = (Managers.Profiles.Options.Sound.MuteSound ? 0 : 1);

			if (Managers.AppGameGui != null)
				Managers.AppGameGui.GameManager.UpdateSounds();
		}

		private void OptionReflections0()
		{
			Managers.Profiles.Options.Graphics.RealReflections = 0;
			UpdateOption(Reflections0, Managers.Profiles.Options.Graphics.RealReflections == 0);
			UpdateOption(Reflections1, Managers.Profiles.Options.Graphics.RealReflections == 1);
			UpdateOption(Reflections2, Managers.Profiles.Options.Graphics.RealReflections == 2);
		}

		private void OptionReflections1()
		{
			Managers.Profiles.Options.Graphics.RealReflections = 1;
			UpdateOption(Reflections0, Managers.Profiles.Options.Graphics.RealReflections == 0);
			UpdateOption(Reflections1, Managers.Profiles.Options.Graphics.RealReflections == 1);
			UpdateOption(Reflections2, Managers.Profiles.Options.Graphics.RealReflections == 2);

			// Reflections above 0 need high quality. Because OptionHighQuality only toggles,
			// calling it while the setting is off turns it on and keeps this reflection value. For
			// example, with HighQuality false, pressing this sets RealReflections 1 and then
			// HighQuality true.
			if (!Managers.Profiles.Options.Graphics.HighQuality)
				OptionHighQuality();
		}

		private void OptionReflections2()
		{
			Managers.Profiles.Options.Graphics.RealReflections = 2;
			UpdateOption(Reflections0, Managers.Profiles.Options.Graphics.RealReflections == 0);
			UpdateOption(Reflections1, Managers.Profiles.Options.Graphics.RealReflections == 1);
			UpdateOption(Reflections2, Managers.Profiles.Options.Graphics.RealReflections == 2);

			if (!Managers.Profiles.Options.Graphics.HighQuality)
				OptionHighQuality();
		}

		private void BtnFacebookDisconnect()
		{
			AppFacebooks.Logout();
			Facebook.SetActive(false);
			FacebookPublishing.SetActive(false);
		}

		private void BtnFacebookPublishing(GameObject button)
		{
			// From rejected, the button is hidden while permission is asked. The callback redraws
			// both toggles from the state that results and shows the button again.
			if (AppFacebooks.StoryState == AppFacebooks.STORY_REJECTED)
			{
				button.SetActive(false);

				AppFacebooks.PermisionQuestionCallback(delegate
				{
					FacebookPublishingAllow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_REJECTED);
					FacebookPublishingDisallow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_ACCEPTED);
					button.SetActive(true);
				});
			}
			else if (AppFacebooks.StoryState == AppFacebooks.STORY_ACCEPTED)
			{
				// From accepted, publishing is turned off locally without asking anything. From an
				// undefined state, nothing changes.
				AppFacebooks.StoryState = AppFacebooks.STORY_REJECTED;
			}

			// Redraws at once. In the rejected case the state may not have changed yet, so the
			// callback redraws again when the answer arrives.
			FacebookPublishingAllow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_REJECTED);
			FacebookPublishingDisallow.SetActive(AppFacebooks.StoryState == AppFacebooks.STORY_ACCEPTED);
		}

		private void ShowInfo(byte option)
		{
			OptionsHolder.SetActive(false);

			// Values 1 to 4 pick the title. Any other value keeps the title already shown but
			// still hides every info object.
			if (option == 1) Title.text = GameLocalization.Settings.ControlsInv;
			else if (option == 2) Title.text = GameLocalization.Settings.AccelInv;
			else if (option == 3) Title.text = GameLocalization.Settings.AccelPress;
			else if (option == 4) Title.text = GameLocalization.Settings.Expert;

			// Every single space in the title becomes two.
			Title.text = Title.text.Replace(" ", "  ");
			Info1_Off.SetActive(option == 1);
			Info1_On.SetActive(option == 1);
			Info2_Off.SetActive(option == 2);
			Info2_On.SetActive(option == 2);
			Info3_Off.SetActive(option == 3);
			Info3_On.SetActive(option == 3);
			Info4.SetActive(option == 4);
			// Options 1 to 3 each have an Off and On pair with shared on/off labels; option 4 has
			// one object and hides those labels.
			InfoOnOffLabels.SetActive(option != 4);
			InfoHolder.SetActive(true);
		}

		private void BtnInfo1() { ShowInfo(1); }
		private void BtnInfo2() { ShowInfo(2); }
		private void BtnInfo3() { ShowInfo(3); }
		private void BtnInfo4() { ShowInfo(4); }

		private void BtnInfoBack()
		{
			OptionsHolder.SetActive(true);
			Title.text = GameLocalization.Settings.Title;
			InfoHolder.SetActive(false);
		}

		/// <summary>
		/// Calls GetLevel with the selected car for time attack levels 1–50 of both parking stages,
		/// free ride level 1 of both, and lost in action levels 1–31 of the maze. The listed stages
		/// are then marked complete.
		/// </summary>
		private void BtnDevUnlockAll()
		{
			for (var i = 1; i <= 50; i++)
			{
				Managers.Profiles.Player.GetLevel((byte)AppRunner.GameModeType.TimeAttack, (byte)AppRunner.StageType.SimpleParking, Managers.Runner.Car, i);
				Managers.Profiles.Player.GetLevel((byte)AppRunner.GameModeType.TimeAttack, (byte)AppRunner.StageType.Supermarket, Managers.Runner.Car, i);
			}

			Managers.Profiles.Player.GetLevel((byte)AppRunner.GameModeType.FreeRide, (byte)AppRunner.StageType.SimpleParking, Managers.Runner.Car, 1);
			Managers.Profiles.Player.GetLevel((byte)AppRunner.GameModeType.FreeRide, (byte)AppRunner.StageType.Supermarket, Managers.Runner.Car, 1);

			for (var i = 1; i <= 31; i++)
				Managers.Profiles.Player.GetLevel((byte)AppRunner.GameModeType.LostInAction, (byte)AppRunner.StageType.AmazingMaze, Managers.Runner.Car, i);

			DevUnlockStage(AppRunner.StageType.SimpleParking, AppRunner.GameModeType.TimeAttack);
			DevUnlockStage(AppRunner.StageType.Supermarket, AppRunner.GameModeType.TimeAttack);
			DevUnlockStage(AppRunner.StageType.SimpleParking, AppRunner.GameModeType.FreeRide);
			DevUnlockStage(AppRunner.StageType.Supermarket, AppRunner.GameModeType.FreeRide);
			DevUnlockStage(AppRunner.StageType.AmazingMaze, AppRunner.GameModeType.LostInAction);
		}

		private void DevUnlockStage(AppRunner.StageType s, AppRunner.GameModeType m)
		{
			// The stage is added only if no record has the same stage, mode and current car, so
			// repeated presses add no duplicates.
			if (Managers.Profiles.Player.CompletedStages.Any(c => c.StageType == (byte) s && c.GameMode == (byte) m && c.Car == Managers.Runner.Car))
				return;

			Managers.Profiles.Player.CompletedStages.Add(new ProfilePlayerStage((byte)s, (byte)m, Managers.Runner.Car));
		}
	}
}
