/*
 * Confirmation window for unlocking the selected car. Refresh runs on each show. It adds the car's
 * coin and star price to a per-level skip charge when the player is below the required level,
 * stores those totals and picks one of four outcomes that decides which message is visible. The OK
 * handler either sends the player to the store or, after rechecking funds, adds the car to the
 * profile, spends the totals, logs analytics and achievements and raises Bought. Cancel raises
 * Canceled, and both handlers close the window.
 */
using Management;
using Profiles;
using System;
using System.Collections;
using UnityEngine;

namespace UserInterface
{
    public class GarageUnlockWindow : UserInterfaceHelper
    {
        public GameObject Message1;
        public GameObject Message2;
        public GameObject Message3;
        public GameObject Message4;

        public UILabel CarCoins;
        public UILabel CarStars;
        public UILabel SkipCoins;
        public UILabel SkipStars;
        public UILabel TotalCoins;
        public UILabel TotalStars;

        #region Variables (Private)
        /// <summary>
        /// Decides which of the four message objects Refresh shows and which path BtnUnlockOk
        /// takes.
        /// </summary>
        private enum UnlockOptionType
        {
            Done,
            Unlock,
            LowLevel,
            LowLevelNoMoney,
            NoMoney,
        }

        /// <summary>
        /// new UnlockOptionType() is the zero value, Done, so before the first Refresh BtnUnlockOk
        /// matches neither branch and only closes the window.
        /// </summary>
        private UnlockOptionType _unlockOption = new UnlockOptionType();

        /// <summary>
        /// Totals computed by Refresh, skip charges included, and reused by BtnUnlockOk for the
        /// funds recheck, the spend and the Bought event.
        /// </summary>
        private int _coinsCost;
        private int _starsCost;
        #endregion Variables (Private)

        #region Delegates
        /// <summary>
        /// Receives the stars and coins spent and the car's experience value, in that order.
        /// </summary>
        public delegate void BoughtCarHandler(int stars, int coins, int xp);
        #endregion Delegates

        #region Events
        public event BoughtCarHandler Bought;
        public event Action Canceled;
        #endregion Events

        #region Functions
        private void Start()
        {
            this.InterfaceObject.transform.localPosition = new Vector3(0.0f, 600.0f, 0.0f);
            this.InterfaceObject.SetActive(false);
        }

        /// <summary>
        /// Refresh runs before the base coroutine so the labels and message are set when the window
        /// appears.
        /// </summary>
        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                Refresh();
            }

            yield return StartCoroutine(base.Show(visible));
        }

        void Refresh()
        {
            ProfilePlayer player = Managers.Profiles.Player;
            SettingsCars carInfo = AppRunner.CarInfo.Settings;

            int carCoins = carInfo.Coins;
            int carStars = carInfo.Stars;
            int skipCoins = 0;
            int skipStars = 0;

            this.CarCoins.text = string.Format( "{0:#,##0}", carCoins);
            this.CarStars.text = string.Format("{0:#,##0}", carStars);

            if(carInfo.RequiredLevel > player.PlayerLevel)
            {
                // The skip charge scales with the level gap: a car needing level 10, a level 7
                // player and SkipCoins of 500 add 3 * 500 = 1,500 coins.
                skipCoins = (carInfo.RequiredLevel - player.PlayerLevel) * AppRunner.CarInfo.Settings.SkipCoins;
                skipStars = (carInfo.RequiredLevel - player.PlayerLevel) * AppRunner.CarInfo.Settings.SkipStars;

                this.SkipCoins.text = string.Format("{0:#,##0}", skipCoins);
                this.SkipStars.text = string.Format("{0:#,##0}", skipStars);
            }
            else
            {
                // A dash means no skip charge; skipCoins and skipStars stay 0, so the totals equal
                // the car's own price.
                this.SkipCoins.text = "-";
                this.SkipStars.text = "-";
            }

            this._coinsCost = carCoins + skipCoins;
            this._starsCost = carStars + skipStars;

            this.TotalCoins.text = string.Format( "{0:#,##0}", this._coinsCost);
            this.TotalStars.text = string.Format("{0:#,##0}", this._starsCost);

            // Branch order matters: affordable and at level gives Unlock, affordable but below
            // level gives LowLevel, unaffordable and below level gives LowLevelNoMoney, and the
            // rest, unaffordable at or above level, gives NoMoney.
            if (this._starsCost <= player.OwnedStars && this._coinsCost <= player.OwnedCoins && carInfo.RequiredLevel <= player.PlayerLevel)
            {
                this._unlockOption = UnlockOptionType.Unlock;
            }
            else if (this._starsCost <= player.OwnedStars && this._coinsCost <= player.OwnedCoins && carInfo.RequiredLevel > player.PlayerLevel)
            {
                this._unlockOption = UnlockOptionType.LowLevel;
            }
            else if ((this._starsCost > player.OwnedStars || this._coinsCost > player.OwnedCoins) && carInfo.RequiredLevel > player.PlayerLevel)
            {
                this._unlockOption = UnlockOptionType.LowLevelNoMoney;
            }
            else
            {
                this._unlockOption = UnlockOptionType.NoMoney;
            }

            // Exactly one message is active, since Refresh always sets one of these four outcomes.
            this.Message1.gameObject.SetActive(this._unlockOption == UnlockOptionType.Unlock);
            this.Message2.gameObject.SetActive(this._unlockOption == UnlockOptionType.LowLevel);
            this.Message3.gameObject.SetActive(this._unlockOption == UnlockOptionType.LowLevelNoMoney);
            this.Message4.gameObject.SetActive(this._unlockOption == UnlockOptionType.NoMoney);
        }

        void BtnUnlockOk(GameObject button)
        {
            // Unaffordable outcomes open the store instead of buying.
            if (this._unlockOption == UnlockOptionType.NoMoney || this._unlockOption == UnlockOptionType.LowLevelNoMoney)
            {
                // Go to the store
                ShowScene(SceneType.Store);
            }
            else if (this._unlockOption == UnlockOptionType.Unlock || this._unlockOption == UnlockOptionType.LowLevel)
            {
                // Unlock the car
                if (this._starsCost <= Managers.Profiles.Player.OwnedStars && this._coinsCost <= Managers.Profiles.Player.OwnedCoins)
                {
                    // HotRod starts with all upgrades at 3, matching its upgrades button being
                    // disabled in the bottom menu.
                    bool isHotRod = CarType == (int)AppRunner.CarType.HotRod;

                    // Reached only when the stored totals still fit the profile's stars and coins;
                    // otherwise Canceled is raised. The new car starts with full base-calibration
                    // fuel, base damage capacity, the default body color and rim set as its owned
                    // ones, and upgrades at 0, or 3 for HotRod.
                    Managers.Profiles.Player.UnlockedCars.Add(
                        new ProfilePlayerCar(this.CarType)
                        {
                            CurrentFuel = Car.Prefab.Calibration.UpgradeLevel0.GasPoints,
                            MaxFuel = Car.Prefab.Calibration.UpgradeLevel0.GasPoints,
                            MaxDamage = Car.Prefab.Calibration.UpgradeLevel0.DamagePoints,
                            BodyColorNr = Car.Parts.Materials.DefaultBodyColorNr,
                            RimsSetNr = Car.Parts.Wheels.DefaultSet,
                            OwnedColors = Car.Parts.Materials.DefaultBodyColorNr.ToString(),
                            OwnedRims = Car.Parts.Wheels.DefaultSet.ToString(),
                            UpgradeAcceleration = isHotRod ? 3 : 0,
                            UpgradeBraking = isHotRod ? 3 : 0,
                            UpgradeDamage = isHotRod ? 3 : 0,
                            UpgradeFuel = isHotRod ? 3 : 0,
                            UpgradeSpeed = isHotRod ? 3 : 0,
                            UpgradeTurning = isHotRod ? 3 : 0
                        });

                    // Makes the new car the last-game car and marks the tutorial car step done
                    // before passing the totals and the car's experience to ActionSpend.
                    Managers.Profiles.Player.LastGame.Car = this.CarType;
                    Managers.Profiles.Player.TutorialCarDone = true;
                    Managers.Profiles.ActionSpend(this._starsCost, this._coinsCost, Car.Settings.Experience);

                    // Analytics
                    if (this._unlockOption == UnlockOptionType.Unlock)
                    {
                        Plugins.Google.Analytics.GoogleAnalytics.SendEvent("unlock", "accept", ((AppRunner.CarType)this.CarType).ToString(), 1);
                        AppRunner.Achieve(
                            AppRunner.AchievementsTypes.GameProgress,
                            AppRunner.AchievementsTypes.CarUnlocks,
                            AppRunner.AchievementsTypes.PlayerLevel);
                    }
                    else if (this._unlockOption == UnlockOptionType.LowLevel)
                    {
                        // LowLevel is tagged "accept_low" and also reports the unlock restrictions
                        // achievement.
                        Plugins.Google.Analytics.GoogleAnalytics.SendEvent("unlock", "accept_low", ((AppRunner.CarType)this.CarType).ToString(), 1);
                        AppRunner.Achieve(
                            AppRunner.AchievementsTypes.GameProgress,
                            AppRunner.AchievementsTypes.CarUnlocks,
                            AppRunner.AchievementsTypes.CarUnlockRestrictions,
                            AppRunner.AchievementsTypes.PlayerLevel);
                    }

                    // Passes the updated profile to UpdateCarInfo before the rating prompt, Bought
                    // and the Facebook story run.
                    Managers.Runner.UpdateCarInfo(Managers.Profiles.Player);

                    // Rate App
                    AppRunner.Rate(AppRunner.RatingSystemStarterType.UnlockCar);

                    if (Bought != null)
                    {
                        Bought(this._starsCost, this._coinsCost, Car.Settings.Experience);
                    }

                    // Facebook
                    AppFacebooks.StoryUnlockCar(this.CarType);
                }
                else if (Canceled != null)
                {
                    Canceled();
                }
            }

            // Runs on every path, so the window closes after the store jump, an unlock or a
            // cancel.
            StartCoroutine(Show(false));
        }

        void BtnUnlockCancel(GameObject button)
        {
            // Closes first, then notifies; GarageUnlockPanel's handler reopens that panel.
            StartCoroutine(Show(false));

            if (Canceled != null)
            {
                Canceled();
            }
        }
        #endregion Functions


    }
}
