/*
 * Plays the garage mechanic through the Play harness and asserts the starter's fuel and damage,
 * and the player's stars, coins and free counters, after each button message. OpenMechanic gives
 * every screen test the same start: a fresh profile with only the starter unlocked, fuel 4 of 8
 * and damage 3, the given stars, and then the mechanic scene. StartLevel walks from the garage to
 * the first Simple Parking level for the in-game and trial tests. The regeneration tests either
 * let the menu run or move the saved quit time back and restart from the same folder.
 */
using System;
using System.Linq;
using Xunit;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>Job 6: the garage mechanic (refuel, repair, video, regeneration, unlimited pass).</summary>
    public class MechanicTests
    {
        /// <summary>
        /// Looked up through Play.Profiles on every access, so after a restart it reaches the new
        /// profile and not a stale one.
        /// </summary>
        private static Profiles.ProfilePlayer Player => Play.Profiles.Player;
        /// <summary>
        /// Single throws unless exactly one car is unlocked, so each test relies on the starter
        /// being the only car.
        /// </summary>
        private static Profiles.ProfilePlayerCar Car => Player.UnlockedCars.Single();

        /// <summary>The starter at half fuel and damage 3, with these stars, in the mechanic screen.</summary>
        private static void OpenMechanic(int stars, int freeOnes = 0)
        {
            Play.StartWithStarter();
            Car.CurrentFuel = 4;
            Car.CurrentDamage = 3;
            Player.OwnedStars = stars;
            // Refuels and repairs share one free count here, so both paths start with the same
            // number.
            Player.UnlockedFeatures.FreeRefuels = Player.UnlockedFeatures.FreeRepairs = freeOnes;
            Play.Run("click AppMenu/GarageMenu/BtnMechanic");
            // The wait lets the screen transition end before the active scene is checked.
            Play.Run("seconds 2");
            Assert.Equal(SceneType.CarMechanic, Play.Menu.ActiveScene);
        }

        [Fact]
        public void FreeRefuelAndRepairComeFirstThenStarsPerPointByTheCarsGroup()
        {
            OpenMechanic(20, 1);
            Assert.Equal("FREE (1)", Play.Menu.Mechanic.RefuelPaid.StarLabel.text);
            Play.Run("send AppMenu/Mechanic BtnRefuelClick");
            Play.Run("send AppMenu/Mechanic BtnRepairClick");
            // The free ones come first and cost nothing: fuel 4 to 8, damage 3 to 0, stars still
            // 20, and both counters drop from 1 to 0.
            Assert.Equal((8, 0, 20, 0, 0), (Car.CurrentFuel, Car.CurrentDamage, Player.OwnedStars, Player.UnlockedFeatures.FreeRefuels, Player.UnlockedFeatures.FreeRepairs));

            // Paid: group 1 refuels at 1 star a point, repairs at 2.
            Car.CurrentFuel = 4;
            Car.CurrentDamage = 3;
            // The wait lets the paid labels catch up with the new missing points.
            Play.Run("seconds 5");
            // 4 missing fuel points at 1 star each make 4, and 3 damage points at 2 stars each
            // make 6.
            Assert.Equal(("4", "6"), (Play.Menu.Mechanic.RefuelPaid.StarLabel.text, Play.Menu.Mechanic.RepairPaid.StarLabel.text));
            Play.Run("send AppMenu/Mechanic BtnRefuelClick");
            Play.Run("send AppMenu/Mechanic BtnRepairClick");
            // 20 stars less 4 for fuel and 6 for repair leave 10.
            Assert.Equal((8, 0, 10), (Car.CurrentFuel, Car.CurrentDamage, Player.OwnedStars));
        }

        /// <summary>
        /// With 2 stars, two points are bought (fuel 4 to 6, stars 0) and no window opens. With 0
        /// stars, fuel stays at 4 and the no-money window shows.
        /// </summary>
        [Theory]
        // Too few stars for all missing points: as many points as the stars pay for.
        [InlineData(2, 6, 0, false)]
        // Not even one point: nothing bought, the no-money window offers the store.
        [InlineData(0, 4, 0, true)]
        public void RefuelIsCappedByStarsAndWithNoneTheWindowLeadsToTheStore(int stars, int fuel, int starsLeft, bool window)
        {
            OpenMechanic(stars);
            Play.Run("send AppMenu/Mechanic BtnRefuelClick");
            Assert.Equal((fuel, starsLeft), (Car.CurrentFuel, Player.OwnedStars));
            Assert.Equal(window, Play.Menu.Mechanic.NoMoneyWindow.IsVisible);
            // Only the no-money case goes on to check that the window's button reaches the store.
            if (!window)
                return;
            Play.Run("click AppMenu/Mechanic/NoMoneyWindow/InterfaceObject/BtnStore");
            Play.Run("seconds 2");
            Assert.Equal(SceneType.Store, Play.Menu.ActiveScene);
        }

        /// <summary>From the garage to Simple Parking's first level, and its start button.</summary>
        private static void StartLevel()
        {
            // Eight seconds after each step let the next scene load before the next message is
            // sent to it.
            foreach (var step in new[] { "click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeTa",
                         "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_1",
                         "send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_1",
                         "send AppGameGui/GameGui/WindowStartTa BtnStart" })
            {
                Play.Run(step);
                Play.Run("seconds 8");
            }
        }

        [Fact]
        public void InGameAnEmptyTankOpensTheMechanicWhichChargesStarsAndCoins()
        {
            Play.StartWithStarter();
            // An empty tank is what makes the mechanic open in game at the level start, as checked
            // below.
            Car.CurrentFuel = 0;
            (Player.OwnedStars, Player.OwnedCoins, Player.UnlockedFeatures.FreeRefuels) = (20, 100, 0);
            StartLevel();
            // The in-game mechanic belongs to AppGameGui, not to the menu's Mechanic.
            var mechanic = UnityEngine.Object.FindObjectOfType<Management.AppGameGui>().Mechanic;
            Assert.True(mechanic.IsVisible);
            // Group 1: 1 star a point and RefuelCoinsCost's 5 coins.
            Assert.Equal(("8", "5"), (mechanic.RefuelPaid.StarLabel.text, mechanic.RefuelPaid.CoinLabel.text));
            Play.Run("send AppGameGui/Mechanic BtnRefuelClick");
            // 8 points at 1 star take 20 down to 12, and the 5-coin charge takes 100 down to 95.
            Assert.Equal((8, 12, 95), (Car.CurrentFuel, Player.OwnedStars, Player.OwnedCoins));
        }

        /// <summary>
        /// Without the trial, starting a level takes one point (8 to 7). With it, the tank stays at
        /// 8.
        /// </summary>
        [Theory]
        [InlineData(false, 7)]
        [InlineData(true, 8)]
        public void DuringTheUnlimitedTrialStartingALevelTakesNoFuel(bool trial, int fuel)
        {
            Play.StartWithStarter();
            if (trial)
            {
                Play.Run("click AppMenu/GarageMenu/BtnMechanic");
                Play.Run("seconds 2");
                Play.Run("send AppMenu/Mechanic BtnBuyUnlimited");
                // Back to the garage, because StartLevel begins with the garage's drive button.
                Play.Run("back");
            }
            StartLevel();
            Assert.Equal(fuel, Car.CurrentFuel);
        }

        [Fact]
        public void AVideoRefuelsAndRepairsFully()
        {
            // No stars, so the full result below can only come from the videos.
            OpenMechanic(0);
            Play.Run("send AppMenu/Mechanic BtnRefuelAdClick");
            Play.Run("send AppMenu/Mechanic BtnRepairAdClick");
            Assert.Equal((8, 0, 0), (Car.CurrentFuel, Car.CurrentDamage, Player.OwnedStars));
        }

        [Fact]
        public void WhileTheMenuRunsAPointComesBackEachInterval()
        {
            OpenMechanic(0);
            // RefuelInterval 90 s, RepairInterval 180 s.
            Play.Run("seconds 91");
            // 91 s passes one 90 s fuel interval (4 to 5) but not the 180 s repair one, so damage
            // stays 3.
            Assert.Equal((5, 3), (Car.CurrentFuel, Car.CurrentDamage));
            // The label counts down to the next point as minutes and seconds.
            Assert.Matches(@"^Auto refuel in \d\d:\d\d$", Play.Menu.Mechanic.Refuel.AutoRegenerateLabel.text);
            // After 181 s in all: a second fuel point (6) and the first repair point (3 to 2).
            Play.Run("seconds 90");
            Assert.Equal((6, 2), (Car.CurrentFuel, Car.CurrentDamage));
        }

        /// <summary>
        /// 1000 s gives 1000/450 = 2 fuel points (6) and 1000/900 = 1 repair point (2). 440 s is
        /// under one fuel interval, so nothing comes back. 100000 s stops at the full 8 and at
        /// damage 0.
        /// </summary>
        [Theory]
        // Whole Off intervals only (fuel 450 s, repair 900 s), up to a full tank and no damage.
        [InlineData(1000, 6, 2)]
        [InlineData(440, 4, 3)]
        [InlineData(100000, 8, 0)]
        // The clock set back since the quit: nothing comes back, nothing is taken.
        [InlineData(-1000, 4, 3)]
        public void TimeAwayRegeneratesByWholeOffIntervalsAtTheNextStart(int secondsAway, int fuel, int damage)
        {
            var folder = Play.StartWithStarter();
            Car.CurrentFuel = 4;
            Car.CurrentDamage = 3;
            // The quit time is set secondsAway into the past, so the next start sees that gap. A
            // negative value puts it in the future.
            Player.LastGame.QuitDate = DateTime.Now.AddSeconds(-secondsAway);
            // Saved so that the restart reads the moved quit time from disk.
            Play.Profiles.Save();

            // Same folder: a new start of the program on the saved profile.
            Play.Start(folder);
            Assert.Equal((fuel, damage), (Car.CurrentFuel, Car.CurrentDamage));
        }

        [Fact]
        public void TheUnlimitedTrialIsFreeOnceThenBuyingIsRefusedByTheUnpaidStore()
        {
            OpenMechanic(0);
            Assert.Equal("FREE 10 MIN", Play.Menu.Mechanic.Unlimited.Price.text);
            Play.Run("send AppMenu/Mechanic BtnBuyUnlimited");
            // The free trial fills the tank, clears the damage and sets the pass countdown to 599
            // seconds.
            Assert.Equal((8, 0, 599), (Car.CurrentFuel, Car.CurrentDamage, Player.UnlockedFeatures.UnlimitedFuelRepairSeconds));
            Assert.Equal(("ALREADY OWNED", false), (Play.Menu.Mechanic.Unlimited.Price.text, Play.Menu.Mechanic.Unlimited.Button.isEnabled));

            // The trial used up (it runs down in game): the pass is for sale.
            Player.UnlockedFeatures.UnlimitedFuelRepairSeconds = 0;
            Car.CurrentFuel = 4;
            Car.CurrentDamage = 3;
            Play.Run("seconds 5");
            Assert.Equal(("1.99", true), (Play.Menu.Mechanic.Unlimited.Price.text, Play.Menu.Mechanic.Unlimited.Button.isEnabled));

            Play.Run("send AppMenu/Mechanic BtnBuyUnlimited");
            // OpenIAB.Calls records the purchase request. The store never pays, so fuel, damage
            // and pass seconds stay as they were, and the game reports the failure.
            Assert.Contains("purchase:unlimited_fuel_repair", OnePF.OpenIAB.Calls);
            Assert.Equal((4, 3, 0), (Car.CurrentFuel, Car.CurrentDamage, Player.UnlockedFeatures.UnlimitedFuelRepairSeconds));
            Assert.Contains("The purchase failed.", Play.Run("print"));
        }
    }
}
