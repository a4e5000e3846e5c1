/*
 * Drives the garage through command strings. The helpers open the garage, pick a tile in the car
 * picker, confirm an unlock and buy an upgrade, each followed by a few seconds of game time. The
 * tests then read the menus and the live player profile for prices, car stats, free and paid
 * upgrades and the store fallback. They restart from the same folder to check what was saved. Tile
 * numbers serve as car types: the unlocked car's Type and the last game's car must equal the tile
 * picked.
 */
using System.Linq;
using System.Reflection;
using Management;
using UserInterface.Dragging;
using Xunit;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>Jobs 4 and 5: the garage, its car picker, unlocking a car and buying upgrades.</summary>
    public class GarageTests
    {
        private static void OpenGarage()
        {
            Play.Run("click AppMenu/MainMenu/InterfaceObject/BtnGarage");
            Play.Run("seconds 3");
        }

        private static void Pick(int tile)
        {
            Play.Run("click AppMenu/GarageMenu/BtnCars");
            Play.Run("seconds 3");
            Play.Run("click AppMenu/CarPicker/InterfaceObject/Tiles" + tile + "/Button");
            Play.Run("seconds 3");
        }

        private static void Unlock()
        {
            Play.Run("send AppMenu/GarageMenu/UnlockPanel BtnUnlockClick");
            Play.Run("seconds 2");
            Play.Run("send AppMenu/GarageMenu/UnlockWindow BtnUnlockOk");
            Play.Run("seconds 3");
        }

        /// <summary>Selects an upgrade by its bottom button (1 speed ... 6 damage) and buys it.</summary>
        private static void Upgrade(int button)
        {
            // Selecting sends the BtnBottomNClick message with that button's path. The panel
            // button and then the window's OK buy the upgrade.
            Play.Run("send AppMenu/Upgrades BtnBottom" + button + "Click AppMenu/Upgrades/InterfaceObject/BtnBottom" + button);
            Play.Run("click AppMenu/Upgrades/UpgradePanel/InterfaceObject/Button");
            Play.Run("click AppMenu/Upgrades/UpgradePanel/UpgradeWindow/InterfaceObject/BtnOk");
            Play.Run("seconds 1");
        }

        private static Profiles.ProfilePlayer Player => Play.Profiles.Player;

        [Fact]
        public void CarPickerShowsTheCarsAndThePickedCarComesToTheGarageWithItsStatistics()
        {
            Play.StartToMainMenu();
            OpenGarage();
            var garage = Play.Menu.GarageMenu;
            Assert.Equal(SceneType.Garage, Play.Menu.ActiveScene);
            // Before any car is owned, the select-car tooltip shows and the upgrades button is
            // off.
            Assert.True(garage.BottomMenu.TooltipSelectCar.activeSelf);
            Assert.False(garage.BottomMenu.BtnUpgrades.IsEnabled);

            Pick(0);
            Unlock();
            Play.Run("click AppMenu/GarageMenu/BtnCars");
            Play.Run("seconds 3");
            // Owned, locked with its price, coming soon (not pickable).
            var tiles = Play.Menu.CarPicker.Tiles.Select(t => (t.OwnedGroup.activeSelf, t.UnlockableGroup.activeSelf, t.ComingSoon.activeSelf, t.Button.isEnabled)).ToArray();
            Assert.Equal(new[] { (true, false, false, true), (false, true, false, true), (false, false, true, false) }, new[] { tiles[0], tiles[1], tiles[3] });
            Assert.Equal("100", Play.Menu.CarPicker.Tiles[1].UnlockableStarValue.text);

            // A swipe past 40 px brought back before the release leaves the tiles pickable. The
            // start program feeds no touches, so the picker's drag detector raises its events here.
            var drag = Play.Menu.CarPicker.GetComponent<DragDetector>();
            // The delegates are private fields, read by reflection and called in order with x at
            // 0, 60 and 5. If a field name changes, GetField gives null and the call throws.
            foreach (var (name, x) in new[] { ("OnDragBegan", 0f), ("OnDrag", 60f), ("OnDragEnded", 5f) })
                ((DragDetector.DragDetected)typeof(DragDetector).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(drag))(default, new UnityEngine.Vector2(x, 0));
            Play.Run("click AppMenu/CarPicker/InterfaceObject/Tiles1/Button");
            Play.Run("seconds 3");
            Assert.Equal(SceneType.Garage, Play.Menu.ActiveScene);
            // Martini is tile 1. It is not owned yet, so the unlock panel shows with its 100-star
            // cost.
            Assert.Equal((byte)AppRunner.CarType.Martini, AppRunner.CarInfo.Prefab.CarType);
            Assert.True(garage.UnlockPanel.IsVisible);
            Assert.Equal("100", garage.UnlockPanel.StarsCost.text);
            Assert.False(garage.BottomMenu.BtnUpgrades.IsEnabled);
            // Martini's calibration: 24 + 9 + 12 + 35 + 13 + 12 + (6.5 - 5.8) * 10; speed bar 24 / 50 * 200.
            Assert.Equal("112 POINTS", garage.Statistics.CarPoints.text);
            Assert.Equal(96, garage.Statistics.Speed.Bar.width);
        }

        [Fact]
        public void BackFromTheModePickerShowsTheGarageModelOnlyOnceThePickerHasHidden()
        {
            Play.StartWithStarter();
            Play.Go("click AppMenu/GarageMenu/BtnDrive");
            var model = Play.Menu.GarageMenu.GarageModel;
            // The model stays hidden while the mode picker is shown and right after back; it
            // returns only after three more seconds.
            Assert.False(model.activeSelf);
            Play.Run("back");
            Assert.True(Play.Menu.GameMode.IsVisible);
            Assert.False(model.activeSelf);
            Play.Run("seconds 3");
            Assert.Equal(SceneType.Garage, Play.Menu.ActiveScene);
            Assert.True(model.activeSelf);
        }

        [Theory]
        // Martini at its level: its price; Czworka (level 4) at level 1: its price and 3 levels' skip price.
        [InlineData(1, 100, 0, 13, 12, 2, 1)]
        [InlineData(2, 260, 650, 9, 8, 0, 0)]
        public void UnlockingSpendsThePriceAndAddsTheCarKeptAfterRestart(int tile, int stars, int coins, int fuel, int damage, int color, int rims)
        {
            var folder = Play.StartToMainMenu();
            // The balance checks below read the first two arguments as stars and then coins. Row 1
            // spends 100 stars; row 2 spends 260 stars and 650 coins.
            Play.Profiles.ActionEarn(1000, 1000);
            OpenGarage();
            Pick(tile);
            Unlock();

            Assert.Equal(1000 - stars, Player.OwnedStars);
            Assert.Equal(1000 - coins, Player.OwnedCoins);
            var car = Assert.Single(Player.UnlockedCars);
            Assert.Equal(tile, car.Type);
            // A new car starts with a full tank and no damage; the fuel and damage caps are the
            // row's values, 13 and 12 for Martini.
            Assert.Equal((fuel, fuel, damage, 0), (car.CurrentFuel, car.MaxFuel, car.MaxDamage, car.CurrentDamage));
            Assert.Equal((color, rims), (car.BodyColorNr, car.RimsSetNr));
            Assert.Equal(tile, Player.LastGame.Car);
            Assert.True(Play.Menu.GarageMenu.BottomMenu.BtnUpgrades.IsEnabled);
            Assert.False(Play.Menu.GarageMenu.UnlockPanel.IsVisible);

            Play.Run("quit");
            Play.Start(folder);
            Assert.Equal(tile, Assert.Single(Player.UnlockedCars).Type);
            Assert.Equal(1000 - stars, Player.OwnedStars);
        }

        [Theory]
        // No money for Martini; Czworka's own price but not the skip price on top.
        [InlineData(1, 0, 0)]
        [InlineData(2, 200, 500)]
        public void UnlockWithTooLittleMoneyAddsNothingAndOpensTheStore(int tile, int stars, int coins)
        {
            Play.StartToMainMenu();
            // Row 2 is 60 stars and 150 coins short of the 260 and 650 that the unlock test
            // spends, so the balances stay as given and the store opens.
            Play.Profiles.ActionEarn(stars, coins);
            OpenGarage();
            Pick(tile);
            Unlock();

            Assert.Empty(Player.UnlockedCars);
            Assert.Equal((stars, coins), (Player.OwnedStars, Player.OwnedCoins));
            Assert.Equal(SceneType.Store, Play.Menu.ActiveScene);
        }

        [Fact]
        public void FreeUpgradesComeFirstAndFuelRaisesMaxFuelKeptAfterRestart()
        {
            var folder = Play.StartToMainMenu();
            OpenGarage();
            Pick(0);
            Unlock();
            Play.Run("click AppMenu/GarageMenu/BtnUpgrades");
            Play.Run("seconds 3");
            // Two speed upgrades and one fuel upgrade (button 5), all free, so no stars or coins
            // are spent.
            Upgrade(1);
            Upgrade(1);
            Upgrade(5);

            var car = Player.UnlockedCars.Single();
            Assert.Equal((2, 1, 9), (car.UpgradeSpeed, car.UpgradeFuel, car.MaxFuel));
            Assert.Equal(2, Player.UnlockedFeatures.FreeUpgrades);
            Assert.Equal((0, 0), (Player.OwnedStars, Player.OwnedCoins));
            // The car's experience, then each upgrade's (stage 1, 2, 1 of group 1).
            Assert.Equal(10 + 20 + 10 + 20, Player.Experience);
            // The speed button's Level label shows the stages bought out of 3.
            Assert.Equal("2/3", Play.Menu.Upgrades.BtnBottom1.transform.FindChild("Level").GetComponent<UILabel>().text);
            // Speed's stage 3 waits for level 2: its button is off and a press buys nothing.
            Upgrade(1);
            Assert.False(Play.Menu.Upgrades.UpgradePanel.Button.isEnabled);
            // Neither the speed stage nor the free count changes on the blocked press.
            Assert.Equal((2, 2), (car.UpgradeSpeed, Player.UnlockedFeatures.FreeUpgrades));

            Play.Run("quit");
            Play.Start(folder);
            car = Player.UnlockedCars.Single();
            // After the restart, the same four values are read from the reloaded profile.
            Assert.Equal((2, 1, 9, 2), (car.UpgradeSpeed, car.UpgradeFuel, car.MaxFuel, Player.UnlockedFeatures.FreeUpgrades));
        }

        [Theory]
        // The Costs tables: stage 1 in coins, stages 2 and 3 in stars; Czworka is group 2.
        [InlineData(2, 40, 20, 60)]
        public void PaidUpgradesCostByGroupAndStageUpToTheTopLevel(int tile, int stage1Coins, int stage2Stars, int stage3Stars)
        {
            Play.StartToMainMenu();
            // Level 2 opens stage 3; the free upgrades are used up.
            Play.Profiles.ActionEarn(1000, 1000, 100);
            Player.UnlockedFeatures.FreeUpgrades = 0;
            OpenGarage();
            Pick(tile);
            Unlock();
            Play.Run("click AppMenu/GarageMenu/BtnUpgrades");
            Play.Run("seconds 3");
            var panel = Play.Menu.Upgrades.UpgradePanel;
            // The balances are taken after the unlock, so only upgrade spending is compared below.
            var stars = Player.OwnedStars;
            var coins = Player.OwnedCoins;

            Play.Run("send AppMenu/Upgrades BtnBottom1Click AppMenu/Upgrades/InterfaceObject/BtnBottom1");
            // The cost label shows the coin mark, two spaces and the price; after stage 1 it
            // switches to stars for stage 2.
            Assert.Equal("[@]  " + stage1Coins, panel.UpgradeCost.text);
            Upgrade(1);
            Assert.Equal("[*]  " + stage2Stars, panel.UpgradeCost.text);
            Upgrade(1);
            Upgrade(1);
            // Spent: 20 + 60 = 80 stars and 40 coins. Stage 1 was paid because FreeUpgrades was
            // set to 0.
            Assert.Equal((stars - stage2Stars - stage3Stars, coins - stage1Coins), (Player.OwnedStars, Player.OwnedCoins));

            var car = Player.UnlockedCars.Single(c => c.Type == tile);
            Assert.Equal(3, car.UpgradeSpeed);
            // At the top stage the panel shows already owned and turns its button off, so the
            // fifth press below changes nothing.
            Assert.True(panel.AlreadyOwned.activeSelf);
            Assert.False(panel.Button.isEnabled);
            Upgrade(1);
            Assert.Equal(3, car.UpgradeSpeed);
            Assert.Equal((stars - stage2Stars - stage3Stars, coins - stage1Coins), (Player.OwnedStars, Player.OwnedCoins));
        }
    }
}
