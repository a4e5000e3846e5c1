/*
 * Drives the mechanic screen, which restores the current car's fuel and damage in four ways: paid
 * with stars (and coins in the in-game variant), by free refuels or repairs, by watching a video
 * ad, or through an unlimited pass. Show reads the per-point costs and the car calibration, then
 * starts a five-second loop of Refresh. Refresh calls Recalculate to cap the paid points at what
 * the stars can buy, then pushes the results into the panel classes. The button handlers read the
 * fields Recalculate filled, so they depend on Refresh having run since the last change. Outside
 * the in-game variant, two coroutines add one fuel point or remove one damage point per interval,
 * and RegenerateOnGameStart credits the time passed since the last quit.
 */
using System;
using System.Linq;
using Base;
using Cars;
using Management;
using Plugins.Google.Analytics;
using Profiles;
using UnityEngine;
using static UserInterface.UserInterfaceHelper;

namespace UserInterface
{
    /// <summary>
    /// Widgets for one ad-restored action, refuel or repair: the ad button and its label, a
    /// countdown label for automatic regeneration, and two fill sprites showing the current level
    /// and the level after the paid points.
    /// </summary>
    [Serializable]
    public class MechanicPanel
    {
        public GameObject Parent;
        public UIImageButton Button;
        public UILabel ButtonLabel;
        public UILabel AutoRegenerateLabel;
        public UILabel CurrentLevel;
        public UILabel FillPoints;
        public UISprite CurrentFill;
        public UISprite FillTo;
        [HideInInspector]
        public string ButtonLabelText;

        public void Enable(bool enabled)
        {
            Button.isEnabled = enabled;
        }

        public void Refresh(int current, int max, int fillPoints)
        {
            // Fills are fractions of max, so current 3, max 10 and fillPoints 4 give 0.3 and 0.7.
            CurrentFill.fillAmount = (float)current/max;
            FillTo.fillAmount = (float)(current + fillPoints)/max;
            CurrentLevel.text = current + "/" + max;
            FillPoints.text = fillPoints > 0 ? "+" + fillPoints : string.Empty;

            // Each label is moved up by its fill times 180, in the example to y 54 and 126, so it
            // follows the top of its bar.
            var pos = CurrentLevel.transform.localPosition;
            pos.y = CurrentFill.fillAmount*180f;
            CurrentLevel.transform.localPosition = pos;
            pos = FillPoints.transform.localPosition;
            pos.y = FillTo.fillAmount*180f;
            FillPoints.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// Widgets for a paid action button: the star price label, plus a coin icon and label that
    /// Refresh shows only in the in-game variant when a coin cost exists.
    /// </summary>
    [Serializable]
    public class MechanicAdPanel
    {
        public GameObject Parent;
        public UIImageButton Button;
        public GameObject Star;
        public UILabel StarLabel;
        public GameObject Coin;
        public UILabel CoinLabel;

        public void Enable(bool enabled)
        {
            Button.isEnabled = enabled;
        }
    }

    [Serializable]
    public class MechanicUnlimitedPanel
    {
        public UIImageButton Button;
        public UILabel Price;
        public UILabel Subtitle;

        /// <summary>
        /// Picks one of three states from the sign of UnlimitedFuelRepairSeconds: negative offers
        /// free minutes, positive shows the pass as owned with the button off, and zero looks up
        /// the store SKU and sells it at its queried price.
        /// </summary>
        public void Refresh()
        {
            Subtitle.text = string.Format(GameLocalization.Garage.Mechanic.UnlimitedSubtitle, AppRunner.GameConfig.Settings.CoreLoop.UnlimitedFuelRepairMinutes);
            if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds < 0)
            {
                Button.isEnabled = true;
                Price.text = string.Format(GameLocalization.Garage.Mechanic.UnlimitedFreeMinutes, 10);
            }
            else if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0)
            {
                Button.isEnabled = false;
                Price.text = GameLocalization.Common.Labels.AlreadyOwned.Replace("\n", " ");
            }
            else
            {
                var sku = AppStore.QueriedSkus.FirstOrDefault(s => s.Sku == "unlimited_fuel_repair");
                if (sku == null)
                {
                    Price.text = GameLocalization.Common.Buttons.NotAvailable;
                    Button.isEnabled = false;
                }
                else
                {
                    Price.text = sku.Price;
                    // A price can be known while the store can't take a purchase, so the button
                    // also needs the store to be initialized and supported.
                    Button.isEnabled = AppStore.Initialized && AppStore.Supported;
                }
            }
        }
    }

    public class MechanicHelper : UserInterfaceHelper
    {
        /// <summary>
        /// Shown in place of the mechanic interface when a paid action costs more stars or coins
        /// than the player owns.
        /// </summary>
        public CustomizationWindow NoMoneyWindow;

        /// <summary>
        /// Selects the in-game variant: coin costs and icons are used, the game toolbar is updated
        /// instead of the menu toolbar, and the regeneration loops and countdowns are not started.
        /// </summary>
        public bool InGameMechanic;

        public MechanicUnlimitedPanel Unlimited;
        public MechanicPanel Refuel;
        public MechanicPanel Repair;
        public MechanicAdPanel RefuelPaid;
        public MechanicAdPanel RepairPaid;

        /// <summary>
        /// Calibration of the current car, set in Show; its GasPoints and DamagePoints are the
        /// maxima used for fills and for full refills.
        /// </summary>
        private CarCalibrationCalculated _calib;
        private string _autoRefuelLabel = string.Empty;
        private string _autoRepairLabel = string.Empty;
        private float _nextAutoRefuel;
        private float _nextAutoRepair;
        /// <summary>
        /// Static, so only one AutoRefuel and one AutoRepair loop run across all instances; a
        /// second start sees the flag and exits.
        /// </summary>
        private static bool _autoRefuelRunning;
        private static bool _autoRepairRunning;

        // calculated from available cash
        private int _refuelPoints;
        private int _repairPoints;
        private int _refuelStarsCost;
        private int _repairStarsCost;
        private int _refuelCoinsCost;
        private int _repairCoinsCost;
        /// <summary>
        /// Stars per single point, read from config for this car's multiplier; Recalculate
        /// multiplies it by the point count.
        /// </summary>
        private int _refuelStarCostPerPoint;
        private int _repairStarCostPerPoint;

        // Use this for initialization
        private void Start()
        {
            // The panel starts hidden, and coin icons are kept only in the in-game variant, which
            // also returns before the regeneration loops start.
            InterfaceObject.SetActive(false);
            RefuelPaid.Coin.SetActive(InGameMechanic);
            RepairPaid.Coin.SetActive(InGameMechanic);

            if (InGameMechanic)
            {
                return;
            }

            // These loops run whether or not the panel is visible, so points regenerate while it
            // is closed; they refresh the panel only when it is visible.
            StartCoroutine("AutoRefuel");
            StartCoroutine("AutoRepair");
        }

        /// <summary>
        /// Clearing the shared flags makes running loops exit after their current wait, and lets a
        /// later start pass the guard.
        /// </summary>
        void OnDisable()
        {
            _autoRefuelRunning = false;
            _autoRepairRunning = false;
        }

        public override System.Collections.IEnumerator Show(bool visible)
        {
            // Stopping the loop first keeps repeated Show calls from stacking refresh loops; after
            // a hide it stays stopped.
            StopCoroutine("RefreshAdsAvailability");
            if (visible)
            {
                _autoRefuelLabel = GameLocalization.Garage.Mechanic.RefuelAuto;
                _autoRepairLabel = GameLocalization.Garage.Mechanic.RepairAuto;
                Refuel.ButtonLabelText = GameLocalization.Garage.Mechanic.RefuelFree;
                Repair.ButtonLabelText = GameLocalization.Garage.Mechanic.RepairFree;
                // Per-point star costs are read once per show, so a config change made while the
                // panel is open is not seen until the next show.
                _refuelStarCostPerPoint = Managers.Runner.Config.Settings.CoreLoop.RefuelCost.GetCost(Car.Prefab.Multiplier);
                _repairStarCostPerPoint = Managers.Runner.Config.Settings.CoreLoop.RepairCost.GetCost(Car.Prefab.Multiplier);

                if (InGameMechanic)
                {
                    // Coin costs are read only in the in-game variant; otherwise they keep their
                    // default of zero, so the coin labels stay empty.
                    _refuelCoinsCost = Managers.Runner.Config.Settings.CoreLoop.RefuelCoinsCost.GetCost(Car.Prefab.Multiplier);
                    _repairCoinsCost = Managers.Runner.Config.Settings.CoreLoop.RepairCoinsCost.GetCost(Car.Prefab.Multiplier);
                }

                // The calibration must be set before RefreshAdsAvailability runs its first
                // Refresh, because that call reads GasPoints and DamagePoints.
                _calib = AppRunner.CarInfo.Prefab.Calibration.GetCarCalibration(AppRunner.CarInfo.Owned);
                Refuel.AutoRegenerateLabel.text = string.Empty;
                Repair.AutoRegenerateLabel.text = string.Empty;
                StartCoroutine("RefreshAdsAvailability");
            }
            else
            {
                // Hiding also closes the no-money window in case it was left open.
                StartCoroutine(NoMoneyWindow.Show(false));
            }

            yield return StartCoroutine(base.Show(visible));

            if (visible)
            {
                // The countdown loop starts only after the base show has finished, and it exits
                // once IsVisible is false or in the in-game variant.
                StartCoroutine(RefreshAutos());
            }
        }

        /// <summary>
        /// Sets each paid button: disabled with dashes when no points remain, a free label with the
        /// remaining count when free uses exist, otherwise star and coin prices. Ad buttons are
        /// enabled only when an ad of that type is available and there is something to restore.
        /// </summary>
        public void Refresh()
        {
            if (!IsCarTypeSelected)
            {
                return;
            }

            // Refresh sets every button state itself, so a pending TempDisable is cancelled
            // instead of refreshing again later.
            StopCoroutine("TempDisable");
            Recalculate();

            if (_refuelPoints == 0)
            {
                RefuelPaid.StarLabel.text = "-";
                // A dash appears only when this action has a coin cost; without one the coin icon
                // is hidden and the label left empty.
                RefuelPaid.CoinLabel.text = _refuelCoinsCost > 0 ? "-" : string.Empty;
                RefuelPaid.Coin.SetActive(InGameMechanic && _refuelCoinsCost > 0);
                RefuelPaid.Enable(false);
            }
            else
            {
                if (Managers.Profiles.Player.UnlockedFeatures.FreeRefuels > 0)
                {
                    RefuelPaid.StarLabel.text = GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeRefuels + ")";
                    RefuelPaid.Coin.SetActive(false);
                    RefuelPaid.Enable(true);
                }
                else
                {
                    RefuelPaid.StarLabel.text = string.Empty + _refuelStarsCost;
                    RefuelPaid.CoinLabel.text = _refuelCoinsCost > 0 ? _refuelCoinsCost.ToString() : string.Empty;
                    RefuelPaid.Coin.SetActive(InGameMechanic && _refuelCoinsCost > 0);
                    RefuelPaid.Enable(true);
                }
            }

            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Refuel))
            {
                Refuel.ButtonLabel.text = Refuel.ButtonLabelText;
                // The ad refuel is enabled only while fuel differs from the calibrated maximum.
                Refuel.Enable(_calib.GasPoints != Car.Owned.CurrentFuel);
            }
            else
            {
                Refuel.Enable(false);
                Refuel.ButtonLabel.text = GameLocalization.Garage.Mechanic.TryAgainLater;
            }

            if (_repairPoints == 0)
            {
                RepairPaid.StarLabel.text = "-";
                RepairPaid.CoinLabel.text = _repairCoinsCost > 0 ? "-" : string.Empty;
                RepairPaid.Coin.SetActive(InGameMechanic && _repairCoinsCost > 0);
                RepairPaid.Enable(false);
            }
            else
            {
                if (Managers.Profiles.Player.UnlockedFeatures.FreeRepairs > 0)
                {
                    RepairPaid.StarLabel.text = GameLocalization.Common.Labels.CostFree + " (" + Managers.Profiles.Player.UnlockedFeatures.FreeRepairs + ")";
                    RepairPaid.Coin.SetActive(false);
                    RepairPaid.Enable(true);
                }
                else
                {
                    RepairPaid.StarLabel.text = string.Empty + _repairStarsCost;
                    RepairPaid.CoinLabel.text = _repairCoinsCost > 0 ? _repairCoinsCost.ToString() : string.Empty;
                    RepairPaid.Coin.SetActive(InGameMechanic && _repairCoinsCost > 0);
                    RepairPaid.Enable(true);
                }
            }

            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Repair))
            {
                Repair.ButtonLabel.text = Repair.ButtonLabelText;
                Repair.Enable((Car.Owned.CurrentDamage > 0));
            }
            else
            {
                Repair.Enable(false);
                Repair.ButtonLabel.text = GameLocalization.Garage.Mechanic.TryAgainLater;
            }

            Unlimited.Refresh();
        }

        /// <summary>
        /// Credits regeneration to the car of the last game for the time the game was closed, using
        /// the off-line intervals. A last-game car type of 100, or a type not among the unlocked
        /// cars, leaves everything unchanged.
        /// </summary>
        public void RegenerateOnGameStart()
        {
            if (Managers.Profiles.Player.LastGame.Car == 100)
            {
                return;
            }

            var car = Managers.Profiles.Player.UnlockedCars.FirstOrDefault(c => c.Type == Managers.Profiles.Player.LastGame.Car);
            if (car == null)
            {
                return;
            }

            // Uses local wall-clock time since the last quit. If the clock was moved back, no time
            // counts as passed.
            var diff = DateTime.Now - Managers.Profiles.Player.LastGame.QuitDate;
            var seconds = Math.Max(0, diff.TotalSeconds);

            // With 3600 seconds passed and an off interval of 600, 6 fuel points are added,
            // clamped to MaxFuel; repair points lower damage, clamped at zero. The int cast drops
            // partial intervals.
            var refuelPoints = (int)(seconds/Managers.Runner.Config.Settings.CoreLoop.RefuelIntervalOff);
            var repairPoints = (int)(seconds/Managers.Runner.Config.Settings.CoreLoop.RepairIntervalOff);
            car.CurrentFuel = Mathf.Min(car.MaxFuel, car.CurrentFuel + refuelPoints);
            car.CurrentDamage = Mathf.Max(0, car.CurrentDamage - repairPoints);
        }

        /// <summary>
        /// Counts an ad refuel, saves, updates whichever toolbar belongs to this variant, and
        /// redraws the panel.
        /// </summary>
        public void RefuelAfterAd()
        {
            // An ad always refuels completely, and the float text shows the points it added.
            var points = _calib.GasPoints - Car.Owned.CurrentFuel;
            // The gap is read before fuel is overwritten; reading it afterwards would give zero.
            Car.Owned.CurrentFuel = _calib.GasPoints;
            Managers.Profiles.Player.Statistics.Totals.RefuelsAds++;
            Managers.Profiles.Save();

            if (InGameMechanic)
            {
                Managers.AppGameGui.Toolbar.UpdateToolbar();
                Managers.AppGameGui.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, points);
            }
            else
            {
                Managers.AppMenu.Toolbar.UpdateToolbar();
                Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, points);
            }

            AppRunner.Achieve(AppRunner.AchievementsTypes.MechanicAdverts);
            Refresh();
        }

        /// <summary>
        /// Clears all damage; the damage read first is the amount shown in the float text. It then
        /// counts the ad repair, saves and refreshes the same way RefuelAfterAd does.
        /// </summary>
        public void RepairAfterAd()
        {
            var points = Car.Owned.CurrentDamage;
            Car.Owned.CurrentDamage = 0;
            Managers.Profiles.Player.Statistics.Totals.RepairsAds++;
            Managers.Profiles.Save();

            if (InGameMechanic)
            {
                Managers.AppGameGui.Toolbar.UpdateToolbar();
                Managers.AppGameGui.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, points);
            }
            else
            {
                Managers.AppMenu.Toolbar.UpdateToolbar();
                Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, points);
            }

            AppRunner.Achieve(AppRunner.AchievementsTypes.MechanicAdverts);
            Refresh();
        }

        /// <summary>
        /// Once a second, shows the time left to the next automatic point, using the times stored
        /// by AutoRefuel and AutoRepair. A label is blanked when fuel is below no maximum or damage
        /// is zero.
        /// </summary>
        private System.Collections.IEnumerator RefreshAutos()
        {
            while (IsVisible && !InGameMechanic)
            {
                if (Car.Owned.CurrentFuel < _calib.GasPoints)
                {
                    Refuel.AutoRegenerateLabel.text = string.Format(_autoRefuelLabel, FormatTimeSeconds(_nextAutoRefuel - Time.time));
                }
                else
                {
                    Refuel.AutoRegenerateLabel.text = string.Empty;
                }

                if (Car.Owned.CurrentDamage > 0)
                {
                    Repair.AutoRegenerateLabel.text = string.Format(_autoRepairLabel, FormatTimeSeconds(_nextAutoRepair - Time.time));
                }
                else
                {
                    Repair.AutoRegenerateLabel.text = string.Empty;
                }

                yield return new WaitForSeconds(1);
            }
        }

        /// <summary>
        /// Adds one fuel point every RefuelInterval seconds while the car is below MaxFuel, and
        /// shows it on the menu toolbar. The next-tick time is stored before the wait so
        /// RefreshAutos can count down to it.
        /// </summary>
        private System.Collections.IEnumerator AutoRefuel()
        {
            if (_autoRefuelRunning)
            {
                yield break;
            }

            _autoRefuelRunning = true;
            while (_autoRefuelRunning)
            {
                _nextAutoRefuel = Time.time + Managers.Runner.Config.Settings.CoreLoop.RefuelInterval;
                yield return new WaitForSeconds(Managers.Runner.Config.Settings.CoreLoop.RefuelInterval);
                // The flag is checked again after the wait because OnDisable may have cleared it
                // in the meantime.
                if (_autoRefuelRunning && Car.Owned != null && Car.Owned.CurrentFuel < Car.Owned.MaxFuel)
                {
                    Car.Owned.CurrentFuel++;
                    Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, 1);
                    Managers.AppMenu.Toolbar.UpdateToolbar();
                    if (IsVisible)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// The same loop as AutoRefuel, for damage: one point is removed per RepairInterval while
        /// damage is above zero.
        /// </summary>
        private System.Collections.IEnumerator AutoRepair()
        {
            if (_autoRepairRunning)
            {
                yield break;
            }

            _autoRepairRunning = true;
            while (_autoRepairRunning)
            {
                _nextAutoRepair = Time.time + Managers.Runner.Config.Settings.CoreLoop.RepairInterval;
                yield return new WaitForSeconds(Managers.Runner.Config.Settings.CoreLoop.RepairInterval);
                if (_autoRepairRunning && Car.Owned != null && Car.Owned.CurrentDamage > 0)
                {
                    Car.Owned.CurrentDamage--;
                    Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, 1);
                    Managers.AppMenu.Toolbar.UpdateToolbar();
                    if (IsVisible)
                    {
                        Refresh();
                    }
                }
            }
        }

        /// <summary>
        /// Starts from the full gap. When no free uses remain and at least one point is affordable,
        /// it lowers the points to the most the owned stars can pay for. Example: gas 10, fuel 4, 3
        /// stars per point and 10 stars owned give 6 points, cut to 3 costing 9. With fewer than 3
        /// stars the cut is skipped, so 6 points costing 18 remain and a click opens the no-money
        /// window.
        /// </summary>
        private void Recalculate()
        {
            _refuelPoints = _calib.GasPoints - Car.Owned.CurrentFuel;
            _repairPoints = Car.Owned.CurrentDamage;
            _refuelStarsCost = _refuelPoints*_refuelStarCostPerPoint;
            _repairStarsCost = _repairPoints*_repairStarCostPerPoint;

            if (Managers.Profiles.Player.UnlockedFeatures.FreeRefuels == 0 && _refuelStarCostPerPoint <= Managers.Profiles.Player.OwnedStars)
            {
                var newPoints = 0;
                while ((newPoints + 1)*_refuelStarCostPerPoint <= Managers.Profiles.Player.OwnedStars && newPoints < _refuelPoints)
                {
                    newPoints++;
                }

                _refuelPoints = newPoints;
                _refuelStarsCost = newPoints*_refuelStarCostPerPoint;
            }

            if (Managers.Profiles.Player.UnlockedFeatures.FreeRepairs == 0 && _repairStarCostPerPoint <= Managers.Profiles.Player.OwnedStars)
            {
                var newPoints = 0;
                while ((newPoints + 1)*_repairStarCostPerPoint <= Managers.Profiles.Player.OwnedStars && newPoints < _repairPoints)
                {
                    newPoints++;
                }

                _repairPoints = newPoints;
                _repairStarsCost = newPoints*_repairStarCostPerPoint;
            }

            // The repair fill shows health left, calibrated damage points minus current damage, so
            // a repair fills the bar upward.
            Refuel.Refresh(Car.Owned.CurrentFuel, _calib.GasPoints, _refuelPoints);
            Repair.Refresh(_calib.DamagePoints - Car.Owned.CurrentDamage, _calib.DamagePoints, _repairPoints);
        }

        /// <summary>
        /// Keeps the ad button off for a second after an ad is requested, then refreshes. A Refresh
        /// in between cancels it by name, which works because it is started with the string
        /// overload.
        /// </summary>
        private System.Collections.IEnumerator TempDisable(UIImageButton button)
        {
            button.isEnabled = false;
            yield return new WaitForSeconds(1);
            Refresh();
        }

        /// <summary>
        /// Polls every five seconds so ad availability and point changes show without user input;
        /// Show stops it by name before restarting it.
        /// </summary>
        private System.Collections.IEnumerator RefreshAdsAvailability()
        {
            while (true)
            {
                Refresh();
                yield return new WaitForSeconds(5);
            }
        }

        /// <summary>
        /// Paid refuels add only the points Recalculate found affordable and spend their star and
        /// coin cost. The float text reads _refuelPoints before the final Refresh recomputes it.
        /// </summary>
        private void BtnRefuelClick(GameObject button)
        {
            if (_refuelPoints == 0)
            {
                return;
            }

            if (Managers.Profiles.Player.UnlockedFeatures.FreeRefuels <= 0)
            {
                // Outside the in-game variant the coin cost is zero, so only stars can fail this
                // check. On failure the mechanic interface is hidden and the no-money window is
                // shown for this object.
                if (_refuelStarsCost > Managers.Profiles.Player.OwnedStars || _refuelCoinsCost > Managers.Profiles.Player.OwnedCoins)
                {
                    NoMoneyWindow.Refresh(gameObject);
                    StartCoroutine(NoMoneyWindow.Show(true));
                    InterfaceObject.SetActive(false);
                    return;
                }
            }

            NGUITools.PlaySound(Managers.Menu.SoundClick);
            Managers.Profiles.Player.Statistics.Totals.Refuels++;
            if (Managers.Profiles.Player.UnlockedFeatures.FreeRefuels > 0)
            {
                // The free path fills to GasPoints. The float text's _refuelPoints is the full gap
                // here, because Recalculate skips the star cut while free refuels exist.
                Car.Owned.CurrentFuel = _calib.GasPoints;
                Managers.Profiles.Player.UnlockedFeatures.FreeRefuels--;
                Managers.Profiles.Save();
            }
            else
            {
                Car.Owned.CurrentFuel += _refuelPoints;
                Managers.Profiles.ActionSpend(_refuelStarsCost, _refuelCoinsCost, 0);
            }

            if (InGameMechanic)
            {
                Managers.AppGameGui.Toolbar.UpdateToolbar();
                Managers.AppGameGui.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, _refuelPoints);
            }
            else
            {
                Managers.AppMenu.Toolbar.UpdateToolbar();
                Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, _refuelPoints);
            }

            AppRunner.Achieve(AppRunner.AchievementsTypes.MechanicRefuels);
            Refresh();
        }

        /// <summary>
        /// Mirrors BtnRefuelClick for damage: free repairs clear all damage, and paid repairs
        /// remove the affordable points and spend their cost.
        /// </summary>
        private void BtnRepairClick(GameObject button)
        {
            if (_repairPoints == 0)
            {
                return;
            }

            if (Managers.Profiles.Player.UnlockedFeatures.FreeRepairs <= 0)
            {
                if (_repairStarsCost > Managers.Profiles.Player.OwnedStars || _repairCoinsCost > Managers.Profiles.Player.OwnedCoins)
                {
                    NoMoneyWindow.Refresh(gameObject);
                    StartCoroutine(NoMoneyWindow.Show(true));
                    InterfaceObject.SetActive(false);
                    return;
                }
            }

            NGUITools.PlaySound(Managers.Menu.SoundClick);
            Managers.Profiles.Player.Statistics.Totals.Repairs++;

            if (Managers.Profiles.Player.UnlockedFeatures.FreeRepairs > 0)
            {
                Car.Owned.CurrentDamage = 0;
                Managers.Profiles.Player.UnlockedFeatures.FreeRepairs--;
                Managers.Profiles.Save();
            }
            else
            {
                Car.Owned.CurrentDamage -= _repairPoints;
                Managers.Profiles.ActionSpend(_repairStarsCost, _repairCoinsCost, 0);
            }

            if (InGameMechanic)
            {
                Managers.AppGameGui.Toolbar.UpdateToolbar();
                Managers.AppGameGui.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, _repairPoints);
            }
            else
            {
                Managers.AppMenu.Toolbar.UpdateToolbar();
                Managers.AppMenu.Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, _repairPoints);
            }

            AppRunner.Achieve(AppRunner.AchievementsTypes.MechanicRepairs);
            Refresh();
        }

        /// <summary>
        /// Does nothing when fuel is already at the calibrated maximum. This method adds no fuel
        /// itself: it disables the button for a second and requests the ad, or switches the button
        /// to the try-again text when no ad is available.
        /// </summary>
        private void BtnRefuelAdClick(GameObject button)
        {
            if (_calib.GasPoints == Car.Owned.CurrentFuel)
            {
                return;
            }

            NGUITools.PlaySound(Managers.Menu.SoundClick);

            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Refuel))
            {
                StartCoroutine("TempDisable", Refuel.Button);
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Refuel);
            }
            else
            {
                Refuel.Enable(false);
                Refuel.ButtonLabel.text = GameLocalization.Garage.Mechanic.TryAgainLater;
            }
        }

        /// <summary>
        /// The repair counterpart of BtnRefuelAdClick; it does nothing when there is no damage.
        /// </summary>
        private void BtnRepairAdClick(GameObject button)
        {
            if (Car.Owned.CurrentDamage == 0)
            {
                return;
            }

            NGUITools.PlaySound(Managers.Menu.SoundClick);

            if (AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Repair))
            {
                StartCoroutine("TempDisable", Repair.Button);
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Video, AppAdvertisement.VideoType.Repair);
            }
            else
            {
                Repair.Enable(false);
                Repair.ButtonLabel.text = GameLocalization.Garage.Mechanic.TryAgainLater;
            }
        }

        /// <summary>
        /// Closes the no-money window and brings back the mechanic interface that the buy click
        /// hid.
        /// </summary>
        private void BtnWindowCancel()
        {
            NoMoneyWindow.Refresh(null);
            StartCoroutine(NoMoneyWindow.Show(false));
            InterfaceObject.SetActive(true);
        }

        /// <summary>
        /// Restores the mechanic interface before switching to the store scene.
        /// </summary>
        private void BtnWindowStore()
        {
            NoMoneyWindow.Refresh(null);
            InterfaceObject.SetActive(true);
            ShowScene(SceneType.Store);
        }

        /// <summary>
        /// A negative seconds value, the case Unlimited.Refresh labels as free minutes, fills fuel
        /// and clears damage at once, then adds 600 seconds, the 10 minutes shown in that label.
        /// Any other value starts a store purchase of the SKU. The menu toolbar is refreshed in
        /// preference to the game toolbar when it exists.
        /// </summary>
        private void BtnBuyUnlimited()
        {
            if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds < 0)
            {
                Car.Owned.CurrentFuel = Car.Owned.MaxFuel;
                Car.Owned.CurrentDamage = 0;
                Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds += 600;
                Managers.Profiles.Save();
                GoogleAnalytics.SendEvent("mechanic", "ufr", "free", 0);
                if (Managers.AppMenu != null)
                {
                    Managers.AppMenu.Toolbar.RefreshFuelRepairs();
                }
                else if (Managers.AppGameGui != null)
                {
                    Managers.AppGameGui.Toolbar.RefreshFuelRepairs();
                }
            }
            else
            {
                AppStore.BuyItem("unlimited_fuel_repair");
            }

            Refresh();
        }
    }
}
