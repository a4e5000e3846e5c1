/*
 * Drives the level-up window. Refresh fills in the title, the coin reward and the features
 * unlocked by the levels gained. The reward button then pays the coins and swaps to a gift panel
 * with three boxes. Each gained level earns one gift pick: GetGift rolls a random prize, grants it
 * through the profile manager and counts down _gifts, then after two seconds either rearms the
 * boxes or leaves the screen. Refresh must run first, because it sets _reward and _gifts, which
 * the reward button and the gifts rely on.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Management;
using Profiles;

namespace UserInterface
{
	public class LevelUpHelper : UserInterfaceHelper
	{
		#region Public

		public GameObject InfoHolder;
		public GameObject GiftHolder;

		public UILabel Title;
		public UILabel Message;
		public UILabel Features;
		public UILabel GiftsRemained;

		public UISprite GiftChoosen;
		
		public UISprite Gift1;
		public UISprite Gift2;
		public UISprite Gift3;

		public string GiftUnpacked;
		public string GiftLines;
		public string GiftStars;
		public string GiftCoins;
		public string GiftFlashback;
		public string GiftSkipLevel;
		public string GiftRefuel;
		public string GiftRepair;

		public AudioClip LevelUpSound;

		#endregion

		#region Private

		/// <summary>
		/// False from the moment a pick starts until its two-second wait ends, so clicks during
		/// that time start coroutines that exit at once.
		/// </summary>
		private bool _giftsClickable;
		/// <summary>
		/// Coin reward computed by Refresh and paid by BtnGetRewardClick.
		/// </summary>
		private int _reward;

		/// <summary>
		/// Gift picks left; starts as the number of levels gained and drops by one per pick.
		/// </summary>
		private int _gifts;
		
		#endregion

		#region MonoBehaviour

		private void Start()
		{
			// Moves the window to y 600 and hides it until Show is called.
			this.InterfaceObject.transform.position = new Vector3(0.0f, 600.0f, 2f);
			this.InterfaceObject.SetActive(false);
		}

		#endregion

		#region IUserInterface implementation

		public override IEnumerator Show(bool visible)
		{
			if (visible)
			{
				NGUITools.PlaySound(this.LevelUpSound);
			}

			yield return this.StartCoroutine(base.Show(visible));
		}

		public void Refresh(LevelUpEventArgs e)
		{
			// The reward is the sum of every newly reached level: going from level 3 to level 5
			// gives 4 + 5 = 9.
			_reward = 0;
			for (int lvl = e.Before + 1; lvl <= e.After; lvl++)
				_reward += lvl;

			_gifts = e.After - e.Before;

			this.Title.text = string.Format(GameLocalization.LevelUp.Title, e.After);
			this.Message.text = string.Format(GameLocalization.LevelUp.Message, _reward + " " + GameLocalization.Common.Currency.GetCoin(_reward));

			string features = string.Empty;

			// Counts unlockable cars whose required level lies in (Before, After] and whose type
			// is not already among the player's unlocked cars.
			int newCars = UserInterfaceHelper.Managers.Runner.Config.Settings.Cars.Count(c => c.Unlockable && c.RequiredLevel > e.Before && c.RequiredLevel <= e.After && !UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars.Select(uc => uc.Type).Contains(c.Type));
			if (newCars > 0)
				features += string.Concat("- ", newCars, " ", GameLocalization.LevelUp.Feat.GetNewCar(newCars), Environment.NewLine);

			// Upgrade stages unlocked across all gained levels, reported as one total line after
			// the loop.
			int upgraded = 0;
			for (int lvl = e.Before + 1; lvl <= e.After; lvl++)
			{
				if (UserInterfaceHelper.Managers.Runner.Config.Settings.GameModes.TimeAttackReqLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.GameMode + ": " + GameLocalization.Game.GameModes.TimeAttack + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.GameModes.FreeRideReqLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.GameMode + ": " + GameLocalization.Game.GameModes.FreeRide + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.GameModes.LostInActionReqLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.GameMode + ": " + GameLocalization.Game.GameModes.LostInAction + Environment.NewLine;

				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeSpeed, lvl);
				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeAcceleration, lvl);
				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeBrakes, lvl);
				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeTurning, lvl);
				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeFuel, lvl);
				upgraded += CalculateUpgradesCount(UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.UpgradeDamage, lvl);

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.CustomPaint.RequiredLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.Painting + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.RimsSilver.RequiredLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.RimsS + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.RimsBlack.RequiredLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.RimsB + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.RimsChrome.RequiredLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.RimsC + Environment.NewLine;

				if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.RimsGolden.RequiredLevel == lvl)
					features += "- " + GameLocalization.LevelUp.Feat.RimsG + Environment.NewLine;
			}

			if (upgraded > 0)
				features += string.Concat("- ", upgraded, " ", GameLocalization.LevelUp.Feat.GetUpgrade(upgraded), Environment.NewLine);

			// When nothing is unlocked, the list shows the localized none text instead of an empty
			// block.
			if (features.Length == 0)
				features = GameLocalization.LevelUp.Feat.None;

			this.Features.text = string.Format(GameLocalization.LevelUp.Features, features);

			this.InfoHolder.SetActive(true);
			this.GiftHolder.SetActive(false);
		}

		/// <summary>
		/// Returns 0 to 3, one for each of the item's three stages whose required level equals
		/// level exactly.
		/// </summary>
		private int CalculateUpgradesCount(SettingsUpgradeItem upgrade, int level)
		{
			int result = 0;

			if (upgrade.Stage1.RequiredLevel == level)
				result++;

			if (upgrade.Stage2.RequiredLevel == level)
				result++;

			if (upgrade.Stage3.RequiredLevel == level)
				result++;

			return result;
		}
		#endregion

		private void ResetGifts()
		{
			this.GiftChoosen.gameObject.SetActive(false);
			// All three boxes go back to the closed sprite; MakePixelPerfect resizes each one to
			// its new sprite.
			foreach (UISprite sprite in new [] { Gift1, Gift2, Gift3 })
			{
				sprite.spriteName = this.GiftUnpacked;
				sprite.MakePixelPerfect();
			}

			GiftsRemained.text = string.Format(GameLocalization.LevelUp.GiftsRemain, _gifts);
			_giftsClickable = true;
		}

		private IEnumerator GetGift(int giftNr)
		{
			// Ignores clicks while an earlier pick is still in its two-second wait.
			if (!_giftsClickable)
				yield break;

			_giftsClickable = false;

			UISprite[] gifts = new[] { Gift1, Gift2, Gift3 };
			// giftNr comes 1-based from the button handlers, hence the minus one.
			gifts[giftNr - 1].spriteName = GiftLines;
			gifts[giftNr - 1].MakePixelPerfect();
			GiftChoosen.transform.localPosition = gifts[giftNr - 1].transform.localPosition;

			UnityEngine.Random.seed = (int)(Time.time);
			int r = UnityEngine.Random.Range(0, 100);
			
			// Range(0, 100) gives 0..99. Stars take 0-59, coins 60-74, rewinds 75-89, refuels
			// 90-94, repairs 95-98 and level skip 99.
			if (r >= 0 && r < 60)
			{
				GiftChoosen.spriteName = GiftStars;
				int amount = 0;
				// Rolls 0-4 give 10 per level, 5-14 give 7 and the rest give 3.
				if (r >= 0 && r < 5)
					amount = 10;
				else if (r >= 5 && r < 15)
					amount = 7;
				else
					amount = 3;

				// The multiplier uses _gifts before it is decremented. At PlayerLevel 5 with 2
				// gifts, a roll of 3 gives 10 × 3 = 30, and the next pick multiplies by 4.
				UserInterfaceHelper.Managers.Profiles.ActionEarn(amount*(UserInterfaceHelper.Managers.Profiles.Player.PlayerLevel- _gifts), 0, 0);
			}
			else if (r >= 60 && r < 75)
			{
				GiftChoosen.spriteName = GiftCoins;
				int amount = 0;
				// Rolls 60-61 give 5 per level, 62-65 give 3 and 66-74 give 1, scaled the same way
				// as stars.
				if (r >= 60 && r < 62)
					amount = 5;
				else if (r >= 62 && r < 66)
					amount = 3;
				else
					amount = 1;
				
				UserInterfaceHelper.Managers.Profiles.ActionEarn(0, amount * (UserInterfaceHelper.Managers.Profiles.Player.PlayerLevel - _gifts), 0);
			}
			else if (r >= 75 && r < 90)
			{
				GiftChoosen.spriteName = GiftFlashback;
				UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeFlashbacks++;
			}
			else if (r >= 90 && r < 95)
			{
				GiftChoosen.spriteName = GiftRefuel;
				UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeRefuels++;
			}
			else if (r >= 95 && r < 99)
			{
				GiftChoosen.spriteName = GiftRepair;
				UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeRepairs++;
			}
			else if (r >= 99)
			{
				GiftChoosen.spriteName = GiftSkipLevel;
				UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeSkipLevel++;
			}
			GiftChoosen.gameObject.SetActive(true);
			GiftChoosen.MakePixelPerfect();
			_gifts--;

			GiftsRemained.text = string.Format(GameLocalization.LevelUp.GiftsRemain, _gifts);

			// The prize stays visible for two seconds before the boxes rearm or the window closes.
			yield return new WaitForSeconds(2.0f);
			if (_gifts > 0)
			{
				ResetGifts();
			}
			else
			{
				// Returns through whichever of the menu manager or the in-game GUI manager is
				// present.
				if (UserInterfaceHelper.Managers.AppMenu != null)
				{
					this.StartCoroutine(UserInterfaceHelper.Managers.AppMenu.SwitchToLastScene());
				}
				else if (UserInterfaceHelper.Managers.AppGameGui != null)
				{
					this.StartCoroutine(UserInterfaceHelper.Managers.AppGameGui.SwitchToLastScene());
				}
				
				// The permission flag is read before StoryLevelUp is called, and the rating prompt
				// runs only when no permission request was pending.
				bool rate = !AppFacebooks.WillAskForPermission;
				AppFacebooks.StoryLevelUp(UserInterfaceHelper.Managers.Profiles.Player.PlayerLevel);
				if (rate) {
					AppRunner.Rate(AppRunner.RatingSystemStarterType.LevelUp);
				}
			}
		}

		#region Actions

		private void BtnGetRewardClick(GameObject button)
		{
			// Pays the reward in the same ActionEarn slot the coin gift uses.
			UserInterfaceHelper.Managers.Profiles.ActionEarn(0, _reward, 0);

			this.InfoHolder.SetActive(false);

			// ResetGifts runs before the gift panel is shown, so the boxes and the remaining-count
			// label are current when it appears.
			ResetGifts();
			this.GiftHolder.SetActive(true);
		}

		private void BtnGift1()
		{
			this.StartCoroutine(GetGift(1));
		}
		
		private void BtnGift2()
		{
			this.StartCoroutine(GetGift(2));
		}
		
		private void BtnGift3()
		{
			this.StartCoroutine(GetGift(3));
		}

		#endregion
	}
}
