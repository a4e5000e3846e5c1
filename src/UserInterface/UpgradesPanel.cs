/*
 * Shows the next upgrade step for the chosen stat and carries out its purchase. Setting
 * UpgradeType closes the confirm window and calls Refresh. Refresh reads the owned car's level for
 * that stat and works out the next level, description, stat preview, currency and price. It
 * disables the button when the player's level is too low or the stat is maxed. The button click
 * fills and opens UpgradesWindow. OK applies the upgrade, spends currency or a free upgrade,
 * checks achievements, raises Bought and refreshes; Cancel closes the window and raises Canceled.
 */
using System;
using System.Linq;
using Management;
using UnityEngine;

namespace UserInterface {

    public class UpgradesPanel : UserInterfaceHelper {

        public UpgradesWindow UpgradeWindow;
        public StatisticsHelper Statistics;
        public GameObject Tooltip;
        public UIImageButton Button;
        public UILabel ButtonLabel;
        public UILabel UpgradeCost;
        public GameObject AlreadyOwned;
        public GameObject Description;
        public UISprite DescriptionBack;
        public UILabel DescriptionLabel;

        private AppRunner.UpgradeType _upgradeType;
        /// <summary>
        /// Next level to buy, current level plus one: 1 to 3 can be bought, and 4 means maxed.
        /// </summary>
        private int _upgradeLevel;
        /// <summary>
        /// Price of the next step, set to 0 once the stat is maxed.
        /// </summary>
        private int _upgradeCost;
        /// <summary>
        /// True when the next step is paid in coins, false when paid in stars.
        /// </summary>
        private bool _upgradeCoins;
        private string _upgradeName, _upgradeDescr;

        public event System.Action Bought, Canceled;

        public AppRunner.UpgradeType UpgradeType
        {
            get { return _upgradeType; }
            // Refreshes even when the value does not change, so setting the same stat again still
            // redraws.
            set
            {
                _upgradeType = value;
                StartCoroutine(UpgradeWindow.Show(false));
                Refresh();
            }
        }

        #region Interface

        private void Start()
        {
            InterfaceObject.SetActive(false);
            Tooltip.SetActive(false);
            Description.SetActive(false);
        }

        #endregion

        #region Action

        public override System.Collections.IEnumerator Show(bool visible)
        {
            if (!visible)
            {
                StartCoroutine(HideTooltip(Tooltip));
            }
            yield return StartCoroutine(base.Show(visible));
        }

        public void Refresh()
        {
            // Clears any earlier low-level warning before the new state is worked out.
            Managers.AppMenu.MessageWindow.Hide();
            _upgradeLevel = 0;
            _upgradeDescr = string.Empty;
            switch (UpgradeType)
            {
                case AppRunner.UpgradeType.Speed:
                    _upgradeLevel = Car.Owned.UpgradeSpeed;
                    _upgradeName = GameLocalization.Garage.Upgrades.SpeedTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.SpeedDescr;
                    break;
                case AppRunner.UpgradeType.Acceleration:
                    _upgradeLevel = Car.Owned.UpgradeAcceleration;
                    _upgradeName = GameLocalization.Garage.Upgrades.AccelerationTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.AccelerationDescr;
                    break;
                case AppRunner.UpgradeType.Brakes:
                    _upgradeLevel = Car.Owned.UpgradeBraking;
                    _upgradeName = GameLocalization.Garage.Upgrades.BrakesTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.BrakesDescr;
                    break;
                case AppRunner.UpgradeType.Turning:
                    _upgradeLevel = Car.Owned.UpgradeTurning;
                    _upgradeName = GameLocalization.Garage.Upgrades.TurningTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.TurningDescr;
                    break;
                case AppRunner.UpgradeType.FuelPoints:
                    _upgradeLevel = Car.Owned.UpgradeFuel;
                    _upgradeName = GameLocalization.Garage.Upgrades.FuelTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.FuelDescr;
                    break;
                case AppRunner.UpgradeType.DamagePoints:
                    _upgradeLevel = Car.Owned.UpgradeDamage;
                    _upgradeName = GameLocalization.Garage.Upgrades.DamageTitle;
                    _upgradeDescr = _upgradeName + Environment.NewLine + GameLocalization.Garage.Upgrades.DamageDescr;
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
            // Example: a stat at 0 gives level 1, the first purchase. A stat at 3 gives 4, which
            // is maxed.
            _upgradeLevel++;
            DescriptionLabel.text = _upgradeDescr.ToUpperInvariant();
            // The background is sized to the printed text plus padding. Example: a 200×60 label
            // gives a 250×102 background.
            DescriptionBack.width = (int)DescriptionLabel.printedSize.x + 50;
            DescriptionBack.height = (int)DescriptionLabel.printedSize.y + 42;
            
            // At level 4 the preview shows level-3 bars with no gain text.
            Statistics.RefreshUpgrades(_upgradeType, _upgradeLevel);

            // Currency is chosen per stage; level 4 falls back to the stage-3 setting.
            switch (_upgradeLevel)
            {
                case 1: _upgradeCoins = Managers.Runner.Config.Settings.Costs.UpgradesCoinsStage1; break;
                case 2: _upgradeCoins = Managers.Runner.Config.Settings.Costs.UpgradesCoinsStage2; break;
                case 3: _upgradeCoins = Managers.Runner.Config.Settings.Costs.UpgradesCoinsStage3; break;
                default: _upgradeCoins = Managers.Runner.Config.Settings.Costs.UpgradesCoinsStage3; break;
            }
            var text = _upgradeCoins ? "[@] " : "[*] ";
            AlreadyOwned.SetActive(false);
            UpgradeCost.gameObject.SetActive(true);
            if (_upgradeLevel < 4)
            {
                // The price is read from the upgrade data's Stars value for both currencies, keyed
                // by stat, car multiplier and level. It is shown with thousands grouping, for
                // example 12500 as "12,500".
                _upgradeCost = Managers.Runner.Config.Settings.Costs.GetUpgradeData(UpgradeType, Car.Settings.Multiplier, _upgradeLevel).Stars;
                UpgradeCost.text = string.Format("{0} {1:#,##0}", text, _upgradeCost);
                ButtonLabel.text = GameLocalization.Garage.Upgrades.BtnUpgrade;
            }
            else
            {
                _upgradeCost = 0;
                ButtonLabel.text = GameLocalization.Garage.Upgrades.Maxed;
            }
            // Here unlockDisable marks the level lock, and disabled covers both the level lock and
            // the maxed case. Either one turns the button off.
            var disabled = false;
            var requiredLevel = Managers.Runner.Config.Settings.Costs.GetRequiredLevel(UpgradeType, _upgradeLevel);
            var unlockDisable = false;
            // The level lock applies only to steps that can still be bought, and the message names
            // the required player level.
            if (_upgradeLevel < 4 && requiredLevel > Managers.Profiles.Player.PlayerLevel)
            {
                Managers.AppMenu.MessageWindow.Show(string.Format(GameLocalization.Garage.LowLevel, requiredLevel));
                disabled = true;
                unlockDisable = true;
            }
            else if (_upgradeLevel > 3)
            {
                UpgradeCost.text = string.Empty;
                UpgradeCost.gameObject.SetActive(false);
                AlreadyOwned.SetActive(true);
                disabled = true;
            }
            else if (Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades > 0)
                UpgradeCost.text = GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades + ")";
            Description.SetActive(true);
            // The first Refresh shows the panel if it is hidden.
            if (!IsVisible) StartCoroutine(Show(true));

            if (unlockDisable)
            {
                Button.isEnabled = false;
            }
            else
            {
                Button.isEnabled = !disabled;

                // The tooltip appears only while no unlocked car has any upgrade and the button is
                // usable.
                if (Managers.Profiles.Player.UnlockedCars.Sum(c => c.UpgradeLevel) == 0 && Button.isEnabled)
                {
                    StartCoroutine(ShowTooltip(Tooltip, TooltipShortDelay));
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Returns the same Stars value that is used as the price, here given as experience.
        /// Callers pass the level just reached.
        /// </summary>
        private int CarUpgradeExperience(int upgradeLevel)
        {
            return Managers.Runner.Config.Settings.Costs.GetUpgradeData(UpgradeType, Car.Settings.Multiplier, upgradeLevel).Stars;
        }

        #endregion

        #region UI Events

        private void BtnUnlockClick(GameObject button)
        {
            // Affordability compares the price with whichever currency the step uses.
            UpgradeWindow.Refresh(_upgradeCost, _upgradeCoins, _upgradeLevel, _upgradeName, _upgradeCost <= (_upgradeCoins ? Managers.Profiles.Player.OwnedCoins : Managers.Profiles.Player.OwnedStars));
            StartCoroutine(UpgradeWindow.Show(true));
        }

        private void BtnUnlockOk(GameObject button)
        {
            StartCoroutine(UpgradeWindow.Show(false));
            // Without enough currency and without a free upgrade, this opens the store and skips
            // the purchase. A free upgrade bypasses the currency check.
            if (_upgradeCost > (_upgradeCoins ? Managers.Profiles.Player.OwnedCoins : Managers.Profiles.Player.OwnedStars) && Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades == 0)
            {
                ShowScene(SceneType.Store);
                return;
            }
            var experience = 0;
            switch (UpgradeType)
            {
                case AppRunner.UpgradeType.Speed:
                    // Each case raises its stat only below 3 and computes experience for the new
                    // level, which is the level that was priced.
                    if (Car.Owned.UpgradeSpeed < 3)
                    {
                        Car.Owned.UpgradeSpeed++;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeSpeed);
                    }
                    break;
                case AppRunner.UpgradeType.Acceleration:
                    if (Car.Owned.UpgradeAcceleration < 3)
                    {
                        Car.Owned.UpgradeAcceleration++;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeAcceleration);
                    }
                    break;
                case AppRunner.UpgradeType.Brakes:
                    if (Car.Owned.UpgradeBraking < 3)
                    {
                        Car.Owned.UpgradeBraking++;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeBraking);
                    }
                    break;
                case AppRunner.UpgradeType.Turning:
                    if (Car.Owned.UpgradeTurning < 3)
                    {
                        Car.Owned.UpgradeTurning++;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeTurning);
                    }
                    break;
                case AppRunner.UpgradeType.FuelPoints:
                    if (Car.Owned.UpgradeFuel < 3)
                    {
                        Car.Owned.UpgradeFuel++;
                        // Fuel and damage also store their new maximum from the recalibrated
                        // profile, so it follows the upgrade.
                        Car.Owned.MaxFuel = Car.Prefab.Calibration.GetCarCalibration(Car.Owned).GasPoints;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeFuel);
                    }
                    break;
                case AppRunner.UpgradeType.DamagePoints:
                    if (Car.Owned.UpgradeDamage < 3)
                    {
                        Car.Owned.UpgradeDamage++;
                        Car.Owned.MaxDamage = Car.Prefab.Calibration.GetCarCalibration(Car.Owned).DamagePoints;
                        experience = CarUpgradeExperience(Car.Owned.UpgradeDamage);
                    }
                    break;
                default:
                    throw new ArgumentOutOfRangeException("type");
            }
            // A free upgrade uses up one credit and still grants experience. Otherwise ActionSpend
            // gets the star price as its first argument or the coin price as its second.
            if (Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades > 0)
            {
                Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades--;
                Managers.Profiles.ActionSpend(0, 0, experience);
            }
            else if (_upgradeCoins) Managers.Profiles.ActionSpend(0, _upgradeCost, experience);
            else Managers.Profiles.ActionSpend(_upgradeCost, 0, experience);
            AppRunner.Achieve(
                AppRunner.AchievementsTypes.GameProgress,
                AppRunner.AchievementsTypes.PlayerLevel,
                AppRunner.AchievementsTypes.CarUpgrades,
                AppRunner.AchievementsTypes.CarFullyUpgraded
                );
            // Bought is raised before Refresh, so listeners redraw before the panel shows the next
            // step.
            if (Bought != null) Bought();
            Refresh();
        }

        /// <summary>
        /// Closes the confirm window without changing anything, then raises Canceled.
        /// </summary>
        private void BtnUnlockCancel(GameObject button)
        {
            StartCoroutine(UpgradeWindow.Show(false));
            if (Canceled != null) Canceled();
        }

        #endregion

    }
}
