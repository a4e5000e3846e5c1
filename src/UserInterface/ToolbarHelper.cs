/*
 * Drives a toolbar UI. Start hides optional parts and records sizes. Initialize then picks a menu
 * or in-game layout, subscribes to car-info and owned-items events, and redraws currency, level,
 * fuel/damage and progress through UpdateToolbar each time either event fires. DisableToolbar
 * removes those two subscriptions. Coroutines run the timed effects: floating value texts, an
 * achievement banner fed by the shared _achiQueue and guarded by _achiAnimationRunning, a
 * repeating store-button glow in the menu, and a once-per-second countdown of unlimited
 * fuel/repair time that ends at zero and calls RefreshFuelRepairs again.
 */
using System.Collections;
using System.Collections.Generic;
using Base;
using Management;
using UnityEngine;

namespace UserInterface
{
	public class ToolbarHelper : UserInterfaceHelper
	{
		public enum ToolbarFloatType
		{
			Stars,
			Coins,
			Fuel,
			Damage,
			Experience
		}

		public GameObject GameName;
		public UISprite Background;
		public ToolbarCurrency Currency;
		public ToolbarLevel Level;
		public ToolbarDamageGas DamageGas;
		public ToolbarGameProgress GameProgress;
		public ToolbarGameCommon Common;
		public ToolbarTimeAttack TimeAttack;
		public ToolbarFreeRide FreeRide;
		public ToolbarLostInAction LostInAction;
		public ToolbarFloats Floats;
		public ToolbarAchievements Achievements;
		public UISprite ParkingPlaceCameraBack;

		public GameObject NewVersion;

		/// <summary>
		/// Full width of the level bar, read once in Start, so each update scales from the original
		/// size and not from the last shrunk value.
		/// </summary>
		private int _barWidth;
		private Transform _parkingPlaceCameraBackTransform;
		/// <summary>
		/// True while AnimateAchievements is looping, so AchievementsCompleted only queues new
		/// entries instead of starting a second banner loop.
		/// </summary>
		private bool _achiAnimationRunning;
		private readonly List<ToolbarAchievementWrapper> _achiQueue = new List<ToolbarAchievementWrapper>();

		public bool GamePaused { get; set; }

		private void Start()
		{
			InterfaceObject.transform.localPosition = new Vector3(0f, 60f, 0f);

			ParkingPlaceCameraBack.gameObject.SetActive(false);
			GameProgress.Parent.SetActive(false);
			Floats.Reset();
			Achievements.Reset();

			DamageGas.DamageAnim.Holder.SetActive(false);
			DamageGas.FuelAnim.Holder.SetActive(false);

			NewVersion.SetActive(false);

			// Read here, before UpdateToolbar changes the bar width.
			_barWidth = Level.LevelProgressBar.width;
			_parkingPlaceCameraBackTransform = ParkingPlaceCameraBack.transform;
		}

		public void UpdateToolbar()
		{
			// The label first gets the coins-only text so its width can place the coin float. It
			// then gets the full stars-and-coins text, whose wider width places the star float 3
			// units further along.
			Currency.CurrencyLabel.text = string.Format("[@] {0:#,##0}", Managers.Profiles.Player.OwnedCoins);
			Floats.Coins.UpdatePosition(Currency.CurrencyLabel.transform.localPosition.x - Currency.CurrencyLabel.width);

			Currency.CurrencyLabel.text = string.Format("[*] {0:#,##0}  [@] {1:#,##0}", Managers.Profiles.Player.OwnedStars, Managers.Profiles.Player.OwnedCoins);
			Floats.Stars.UpdatePosition(Currency.CurrencyLabel.transform.localPosition.x - Currency.CurrencyLabel.width + 3);

			Level.LevelValue.text = Managers.Profiles.Player.PlayerLevel.ToString();
			// For example, a bar 200 wide at progress 0.25 becomes 50 wide; the cast truncates any
			// fraction.
			Level.LevelProgressBar.width = (int)(_barWidth * Managers.Profiles.Player.GetPlayerLevelProgress());

			RefreshFuelRepairs();

			// refresh game progress only for game, not tutorial
			if (Managers.Runner.Stage != AppRunner.StageType.Tutorial)
				GameProgress.Refresh(GetGameProgress().Progress, GetCarProgress(AppRunner.CarInfo.Type));
		}

		public void DisableToolbar()
		{
			Managers.Runner.CarInfoChanged -= RunnerOnCarInfoChanged;
			Managers.Profiles.OwnedItemsChanges -= OwnedItemsChanges;
		}

		public void RefreshFuelRepairs()
		{
			// Stopping by name matches the string-based StartCoroutine below, so repeated
			// refreshes never leave two countdowns running.
			StopCoroutine("UnlimitedFuelRepairsTimer");

			if (DamageGas.Update())
			{
				// The countdown is not started in the menu scene, in valet parking, in the
				// tutorial or in the newbies area, even when DamageGas.Update returns true.
				if (Application.loadedLevelName == AppRunner.MenuSceneName || Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking ||
					Managers.Runner.Stage == AppRunner.StageType.Tutorial || Managers.Runner.Stage == AppRunner.StageType.NewbiesArea)
				{
					return;
				}

				StartCoroutine("UnlimitedFuelRepairsTimer");
			}
		}

		public IEnumerator ShowFreeRideTooltip()
		{
			// Waits for the show transition to finish and then 5 more seconds; the hide is started
			// but not awaited.
			yield return StartCoroutine(ShowTooltip(FreeRide.Tooltip, 0f));
			yield return new WaitForSeconds(5f);
			StartCoroutine(HideTooltip(FreeRide.Tooltip));
		}

		public IEnumerator AnimateDamage()
		{
			// PlayAnim returns the animation length, which is used as the delay before the holder
			// is hidden.
			yield return new WaitForSeconds(DamageGas.DamageAnim.PlayAnim());
			DamageGas.DamageAnim.Holder.SetActive(false);
		}

		public IEnumerator AnimateFuel()
		{
			yield return new WaitForSeconds(DamageGas.FuelAnim.PlayAnim());
			DamageGas.FuelAnim.Holder.SetActive(false);
		}

		public void AnimateToolbarFloatText(ToolbarFloatType floatType, int value)
		{
			switch (floatType)
			{
				case ToolbarFloatType.Stars:
					StartCoroutine(AnimateCopyFloatRoutine(Floats.Stars, value, "[*]"));
					break;
				case ToolbarFloatType.Coins:
					StartCoroutine(AnimateCopyFloatRoutine(Floats.Coins, value, "[@]"));
					break;
				case ToolbarFloatType.Fuel:
					StartCoroutine(AnimateFloatRoutine(Floats.Fuel, value));
					break;
				case ToolbarFloatType.Damage:
					StartCoroutine(AnimateFloatRoutine(Floats.Damage, value));
					break;
				case ToolbarFloatType.Experience:
					StartCoroutine(AnimateFloatRoutine(Floats.Experience, value));
					break;
				default:
					throw new System.ArgumentOutOfRangeException("floatType");
			}
		}

		/// <summary>
		/// The float object is shared, so a second call within 2 seconds re-animates it, and the
		/// first routine's DisableFloat still fires at its own 2-second mark.
		/// </summary>
		private IEnumerator AnimateFloatRoutine(ToolbarFloat floatObject, int value)
		{
			floatObject.Animate(value);

			yield return new WaitForSeconds(2f);

			floatObject.DisableFloat();
		}

		private IEnumerator AnimateCopyFloatRoutine(ToolbarFloat floatObject, int value, string currencyIcon)
		{
			// The text is set on the template before cloning, so each call shows its own copy and
			// overlapping gains stay visible together. For example, 1500 gives "[@] +1,500", -20
			// gives "[@] -20" and 0 gives "[@] 0".
			floatObject.Value.text = string.Format("{0} {1}{2:#,##0}", currencyIcon, value > 0 ? "+" : string.Empty, value);
			GameObject floatCopy = NGUITools.AddChild(floatObject.Float.transform.parent.gameObject, floatObject.Float);
			floatCopy.transform.localPosition = floatObject.Float.transform.localPosition;
			floatCopy.SetActive(true);
			yield return new WaitForSeconds(2f);
			Destroy(floatCopy);
		}

		public void AchievementsCompleted(List<ToolbarAchievementWrapper> newAchiWrapper)
		{
			// Duplicates are detected with List.Contains, that is, by the wrapper's Equals.
			foreach (ToolbarAchievementWrapper achi in newAchiWrapper)
			{
				// just to be sure that we don't have twice the same badge in the animation queue
				if (_achiQueue.Contains(achi) == false)
					_achiQueue.Add(achi);
			}
			
			if (_achiAnimationRunning == false)
				StartCoroutine(AnimateAchievements());
		}

		private IEnumerator AnimateAchievements()
		{
			_achiAnimationRunning = true;
			Achievements.Parent.SetActive(true);
			while (_achiQueue.Count > 0)
			{
				ToolbarAchievementWrapper achi = _achiQueue[0];

				Achievements.Title.text = GameLocalization.Achievements.GetTitle(achi.Id);
				// The last step counts as complete: with ProgressLength 3 and CurrentProgress 2,
				// the glow is gold and the trophy is the done sprite.
				Achievements.Glow.color = achi.CurrentProgress + 1 == achi.ProgressLength ? Achievements.GlowGold : Achievements.GlowBlue;
				Achievements.Trophy.spriteName = achi.CurrentProgress + 1 == achi.ProgressLength ? Achievements.TrophyDone : Achievements.TrophyProgress;

				for (int i = 0; i < Achievements.Stars.Length; i++)
				{
					// Stars up to index CurrentProgress are filled, and only the first
					// ProgressLength stars are shown. With CurrentProgress 1 and length 3, stars 0
					// and 1 are done, star 2 is plain and the rest are hidden.
					Achievements.Stars[i].spriteName = achi.CurrentProgress >= i ? Achievements.StarDone : Achievements.Star;
					Achievements.Stars[i].gameObject.SetActive(i < achi.ProgressLength);
					Achievements.Stars[i].MakePixelPerfect();
				}

				// The entry is removed before the waits, so entries added while it is on screen go
				// behind it and are shown by this same loop.
				_achiQueue.RemoveAt(0);

				// Show returns its transition time, which is added to the display Duration.
				yield return new WaitForSeconds(Achievements.Show(true) + Achievements.Duration);
				yield return new WaitForSeconds(Achievements.Show(false));
			}
			Achievements.Parent.SetActive(false);
			_achiAnimationRunning = false;
		}

		public void AdjustCameraBack(Camera cam, bool enableSprite)
		{
			Rect r = cam.rect;
			// The viewport's x is moved to the right or left edge depending on the layout option.
			r.x = Managers.Profiles.Options.Graphics.InvertLayout ? 0.68f : 0.02f;
			cam.rect = r;

			// Pixel values are divided by HeightScale to get UI units, with a 5-pixel margin on
			// each side (hence +10 on the size). With HeightScale 2 and pixel x 20, x is (20 - 5)
			// / 2 = 7.5. y is measured down from the top and then negated.
			float x = (cam.pixelRect.x - 5) / HeightScale;
			float y = (Screen.height - cam.pixelRect.height - cam.pixelRect.y - 5) / -HeightScale;
			float width = (cam.pixelRect.width + 10) / HeightScale;
			float height = (cam.pixelRect.height + 10) / HeightScale;

			_parkingPlaceCameraBackTransform.localPosition = new Vector3(x, y, 0f);
			ParkingPlaceCameraBack.width = (int)width;
			ParkingPlaceCameraBack.height = (int)height;
			ParkingPlaceCameraBack.MakePixelPerfect();

			ParkingPlaceCameraBack.gameObject.SetActive(enableSprite);
		}

		protected override void Initialize()
		{
			if (Application.loadedLevelName == AppRunner.MenuSceneName)
			{
				GameName.SetActive(true);
				Common.Hide();
				TimeAttack.Holder.SetActive(false);
				FreeRide.Holder.SetActive(false);
				LostInAction.Holder.SetActive(false);

				NewVersion.SetActive(AppMenu.NewVersionIsAvailable);
				

				StartCoroutine(RunButtonStoreGlow());
			}
			else
			{
				// In game, the currency block moves right and the store button is hidden.
				Currency.Parent.localPosition = new Vector3(70f, 0f, 0f);
				Currency.StoreButton.gameObject.SetActive(false);
				
				GameName.SetActive(false);
				Common.Show(Managers.Runner.GameMode, Managers.Runner.Stage);

				TimeAttack.Holder.SetActive(Managers.Runner.GameMode == AppRunner.GameModeType.TimeAttack);
				FreeRide.Holder.SetActive(Managers.Runner.GameMode == AppRunner.GameModeType.FreeRide);
				LostInAction.Holder.SetActive(Managers.Runner.GameMode == AppRunner.GameModeType.LostInAction);
				FreeRide.Reset();

				// Fuel and damage are hidden in the tutorial and in valet parking.
				DamageGas.Hidden = Managers.Runner.Stage == AppRunner.StageType.Tutorial || Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking;
			}

			// These handlers stay attached until DisableToolbar removes them.
			Managers.Runner.CarInfoChanged += RunnerOnCarInfoChanged;
			Managers.Profiles.OwnedItemsChanges += OwnedItemsChanges;

			UpdateToolbar();
		}

		private IEnumerator RunButtonStoreGlow()
		{
			// The tween is created and then disabled at once. Each cycle waits the interval, plays
			// a 0-to-1 ping-pong for 2 seconds, then stops and resets it. The loop never ends by
			// itself.
			TweenAlpha anim = TweenAlpha.Begin(Currency.StoreButtonGlow, 0.5f, 1f);
			anim.method = UITweener.Method.EaseOut;
			anim.style = UITweener.Style.PingPong;
			anim.enabled = false;
			while (true)
			{
				yield return new WaitForSeconds(Currency.StoreButtonGlowInterval);
				anim.Reset();
				anim.from = 0f;
				anim.to = 1f;
				anim.Play(true);
				yield return new WaitForSeconds(2f);
				anim.enabled = false;
				anim.Reset();
			}
		}

		private void OwnedItemsChanges()
		{
			UpdateToolbar();
		}

		private void RunnerOnCarInfoChanged(object sender, System.EventArgs eventArgs)
		{
			UpdateToolbar();
		}

		IEnumerator UnlimitedFuelRepairsTimer()
		{
			while (true)
			{
				// The remaining time is shown before the wait, so the current value appears at
				// once.
				DamageGas.UnlimitedTime.text = BaseBehaviour.FormatTimeHoursMinutesSeconds(Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds);
				yield return new WaitForSeconds(1);

				// Any value at or below zero is clamped to 0. The start button is refreshed only
				// when the game GUI exists, and the loop then ends.
				if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds <= 0)
				{
					Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds = 0;

					if (Managers.AppGameGui != null)
					{
						Managers.AppGameGui.GameGui.RefreshStartButton();
					}
					break;
				}

				// don't decrement timer when game is paused
				if (GamePaused == false)
					Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds -= 1;
			}

			// after the timer expired, check if there is more damage to repair or gas to add
			RefreshFuelRepairs();
		}

		void BtnStoreClick()
		{
			// Store clicks are ignored when there is no menu manager, when a store scene is
			// already active, or while the rating view is visible.
			if (Managers.AppMenu == null)
				return;

			if (Managers.AppMenu.IsStoreScene(Managers.AppMenu.ActiveScene))
				return;

			if (Managers.AppMenu.Rating.IsVisible)
				return;

			ShowStore(SceneType.Store);
		}

		void ToolClaimFreeRideStars()
		{
			// Does nothing outside the game GUI, where no game manager can be reached.
			if (Managers.AppGameGui == null)
				return;

			Managers.AppGameGui.GameManager.ToolClaimFreeRideStars();
		}

		void BtnBack()
		{
			Managers.Menu.BackClick();
		}
	}
}
