/*
 * Draws the selected car's six stat bars and its total points label. Refresh reads the owned
 * profile, or a fresh profile for an unowned car, and turns its calibration into bar lengths and a
 * summed score. RefreshUpgrades previews a single stat at a given upgrade level through each bar's
 * one-argument Refresh, and prints the gain over the previous level. ResetUpgrades clears all
 * previews. Show redraws after the base show finishes and clears previews when hiding.
 */
using Management;
using UnityEngine;

namespace UserInterface {

    public class StatisticsHelper : UserInterfaceHelper {

        public UILabel CarPoints;
        public UILabel CarUpgradePoints;
        public int BarWidth;
        public StatisticsBar Speed;
        public StatisticsBar Acceleration;
        public StatisticsBar Brakes;
        public StatisticsBar Turning;
        public StatisticsBar Fuel;
        public StatisticsBar Damage;
        
        #region Interface

        private void Start()
        {
            InterfaceObject.SetActive(false);
            InterfaceObject.transform.localPosition = new Vector3(-250, -80, 0);
        }

        #endregion

        #region Action

        public override System.Collections.IEnumerator Show(bool visible)
        {
            CarUpgradePoints.text = string.Empty;
            yield return StartCoroutine(base.Show(visible));
            // Runs only after the base show coroutine has completed, for both showing and hiding.
            Refresh();
            // If hiding, return to default level
            if (!visible) ResetUpgrades();
            yield break;
        }

        public void Refresh()
        {
            // Without a selected car type, the bars and labels keep their last values.
            if (!IsCarTypeSelected) return;

            // An unowned car has no profile, so one is built from its type and its default upgrade
            // levels are shown.
            var carProfile = AppRunner.CarInfo.Owned ?? new Profiles.ProfilePlayerCar(AppRunner.CarInfo.Type);
            var calibration = AppRunner.CarInfo.Prefab.Calibration.GetCarCalibration(carProfile);

            // Bar length is the stat's share of its maximum times BarWidth. Example: MaxSpeed 150,
            // MaxUpgradeSpeed 200 and BarWidth 300 give 225.
            Speed.Refresh(carProfile.UpgradeSpeed, calibration.MaxSpeed / Profiles.ProfilePlayerCar.MaxUpgradeSpeed * BarWidth);
            Acceleration.Refresh(carProfile.UpgradeAcceleration, calibration.AccelerationPower / Profiles.ProfilePlayerCar.MaxUpgradeAcceleration * BarWidth);
            Brakes.Refresh(carProfile.UpgradeBraking, calibration.BrakingPower / Profiles.ProfilePlayerCar.MaxUpgradeBrakes * BarWidth);
            // A smaller turning radius gives a longer bar. Example: MaxUpgradeTurning 5 and radius
            // 3 give 2 / 2.5 = 0.8 of BarWidth.
            Turning.Refresh(carProfile.UpgradeTurning, (Profiles.ProfilePlayerCar.MaxUpgradeTurning - calibration.MaxTurningRadius) / 2.5f * BarWidth);
            Fuel.Refresh(carProfile.UpgradeFuel, calibration.GasPoints / 20 * BarWidth);
            Damage.Refresh(carProfile.UpgradeDamage, calibration.DamagePoints / 25 * BarWidth);
            
            // Score sums the raw stats, adds the turning margin times 10 rounded to an int, and
            // adds 100 for each unit of prefab Multiplier above 1. RefreshUpgrades uses the same
            // terms for its "+" gain.
            var points =
                calibration.MaxSpeed + calibration.MaxReverseSpeed +
                calibration.AccelerationPower +
                calibration.BrakingPower +
                calibration.GasPoints +
                calibration.DamagePoints +
                Mathf.RoundToInt((Profiles.ProfilePlayerCar.MaxUpgradeTurning - calibration.MaxTurningRadius) * 10) +
                (AppRunner.CarInfo.Prefab.Multiplier - 1) * 100;

            CarPoints.text = string.Format(GameLocalization.Garage.Upgrades.CarPoints, points);
            CarUpgradePoints.text = string.Empty;
        }

        /// <summary>
        /// Clears previews first, so only the chosen stat is previewed. Level 4 or more is clamped
        /// to 3 for calibration, while realLevel remembers the requested level.
        /// </summary>
        public void RefreshUpgrades(AppRunner.UpgradeType upgradeType, int upgradeLevel)
        {
            ResetUpgrades();
            var realLevel = upgradeLevel; // Allows showing difference from current upgrade to MAX
            if (upgradeLevel > 3) upgradeLevel = 3;

            // Both profiles set every stat to the same level, so only the chosen stat's difference
            // is read. Example: level 1 compares calibration at 1 against 0.
            var calibrationNew = AppRunner.CarInfo.Prefab.Calibration.GetCarCalibration(new Profiles.ProfilePlayerCar(Car.Type)
            {
                UpgradeSpeed = upgradeLevel, UpgradeAcceleration = upgradeLevel, UpgradeBraking = upgradeLevel, UpgradeDamage = upgradeLevel, UpgradeTurning = upgradeLevel, UpgradeFuel = upgradeLevel
            });
            var calibrationOld = AppRunner.CarInfo.Prefab.Calibration.GetCarCalibration(new Profiles.ProfilePlayerCar(Car.Type)
            {
                UpgradeSpeed = upgradeLevel-1, UpgradeAcceleration = upgradeLevel-1, UpgradeBraking = upgradeLevel-1, UpgradeDamage = upgradeLevel-1, UpgradeTurning = upgradeLevel-1, UpgradeFuel = upgradeLevel-1
            });

            float difference = 0;
            switch (upgradeType)
            {
                case AppRunner.UpgradeType.Speed:
                    Speed.Refresh(calibrationNew.MaxSpeed / Profiles.ProfilePlayerCar.MaxUpgradeSpeed * BarWidth);
                    // Reverse speed is included to match the points sum in Refresh, so the gain
                    // equals the change in total points.
                    difference = calibrationNew.MaxSpeed + calibrationNew.MaxReverseSpeed - (calibrationOld.MaxSpeed + calibrationOld.MaxReverseSpeed);
                    break;
                case AppRunner.UpgradeType.Acceleration:
                    Acceleration.Refresh(calibrationNew.AccelerationPower / Profiles.ProfilePlayerCar.MaxUpgradeAcceleration * BarWidth);
                    difference = calibrationNew.AccelerationPower - calibrationOld.AccelerationPower;
                    break;
                case AppRunner.UpgradeType.Brakes:
                    Brakes.Refresh(calibrationNew.BrakingPower / Profiles.ProfilePlayerCar.MaxUpgradeBrakes * BarWidth);
                    difference = calibrationNew.BrakingPower - calibrationOld.BrakingPower;
                    break;
                case AppRunner.UpgradeType.Turning:
                    Turning.Refresh((Profiles.ProfilePlayerCar.MaxUpgradeTurning - calibrationNew.MaxTurningRadius) / 2.5f * BarWidth);
                    // Uses the same times-10 turning margin as the points sum, but is rounded only
                    // when printed.
                    difference = (Profiles.ProfilePlayerCar.MaxUpgradeTurning - calibrationNew.MaxTurningRadius) * 10 - (Profiles.ProfilePlayerCar.MaxUpgradeTurning - calibrationOld.MaxTurningRadius) * 10;
                    break;
                case AppRunner.UpgradeType.FuelPoints:
                    Fuel.Refresh(calibrationNew.GasPoints / 20 * BarWidth);
                    difference = calibrationNew.GasPoints - calibrationOld.GasPoints;
                    break;
                case AppRunner.UpgradeType.DamagePoints:
                    Damage.Refresh(calibrationNew.DamagePoints / 25 * BarWidth);
                    difference = calibrationNew.DamagePoints - calibrationOld.DamagePoints;
                    break;
                default:
                    // An unknown type throws after the previews were already cleared.
                    throw new System.ArgumentOutOfRangeException("upgradeType");
            }

            // At a maxed stat (realLevel 4) the bar still previews level 3, but no gain text is
            // printed.
            if (realLevel < 4)
                CarUpgradePoints.text = "+" + Mathf.RoundToInt(difference);
        }

        /// <summary>
        /// Zeroes every preview bar and the gain text. Show calls it on hide, and RefreshUpgrades
        /// calls it before each preview.
        /// </summary>
        public void ResetUpgrades()
        {
            Speed.Refresh(0);
            Acceleration.Refresh(0);
            Brakes.Refresh(0);
            Turning.Refresh(0);
            Fuel.Refresh(0);
            Damage.Refresh(0);
            CarUpgradePoints.text = string.Empty;
        }

        #endregion

    }
}
