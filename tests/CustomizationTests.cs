/*
 * Starts from a profile that owns the starter car, sets a coin count, removes the free repaints
 * and rims, and opens customization. It then checks what each purchase does to coins, the car's
 * owned colours and rims, and the plate image and text; the repaint and plate tests check again
 * after a restart from the same folder. Player and Car read the live profile each time they are
 * used, and Car requires exactly one unlocked car.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>Job 7: customization (repaint, rims and their material, licence plate).</summary>
    public class CustomizationTests
    {
        private const string Accept = "click AppMenu/AcceptPanel/InterfaceObject/Button";

        private static Profiles.ProfilePlayer Player => Play.Profiles.Player;
        private static Profiles.ProfilePlayerCar Car => Player.UnlockedCars.Single();

        /// <summary>The starter owned, these coins, no free repaints or rims left, the customization screen open.</summary>
        private static string OpenCustomization(int coins)
        {
            var folder = Play.StartWithStarter();
            Player.OwnedCoins = coins;
            // With no free repaints or rims left, every purchase below must be paid in coins.
            Player.UnlockedFeatures.FreeRepaints = Player.UnlockedFeatures.FreeRims = 0;
            Play.Run("click AppMenu/GarageMenu/BtnCustomization");
            Play.Run("seconds 2");
            return folder;
        }

        [Theory]
        // The owned colour (the default, 0) is applied free; a new one costs CustomPaint's 20 coins and becomes owned.
        [InlineData(0, 100, "ACCEPT", 100, "0")]
        [InlineData(2, 100, "UNLOCK", 80, "0,2")]
        // Too few coins: nothing bought, the no-money window is shown.
        [InlineData(3, 10, "UNLOCK", 10, "0")]
        public void RepaintAppliesAnOwnedColourFreeAndBuysANewOne(int colour, int coins, string button, int coinsAfter, string owned)
        {
            var folder = OpenCustomization(coins);
            Play.Run("click AppMenu/Customization/BtnColor");
            Play.Run("seconds 2");
            Play.Run("send AppMenu/CustomizationRepaint BtnRepaint AppMenu/CustomizationRepaint/InterfaceObject/Grid/Item_" + colour);
            var panel = Play.Menu.CustomizationRepaint.AcceptPanel;
            Assert.Equal(button, panel.ButtonLabel.text);
            Play.Run(Accept);
            // Traced for colour 2: 100 − 20 leaves 80 coins and the owned list becomes 0,2. For
            // colour 3 with 10 coins, the balance stays 10 and the owned list stays 0.
            Assert.Equal((coinsAfter, owned), (Player.OwnedCoins, Car.OwnedColors));
            // A coinsAfter of 10 marks only the failing row, where the no-money window must show
            // and the body colour stays 0.
            Assert.Equal(coinsAfter == 10, panel.NoMoneyWindow.IsVisible);
            Assert.Equal(coinsAfter == 10 ? 0 : colour, Car.BodyColorNr);

            // A restart from the same folder reloads the saved profile, so matching values show
            // the purchase was stored.
            Play.Run("quit");
            Play.Start(folder);
            Assert.Equal((coinsAfter, owned), (Player.OwnedCoins, Car.OwnedColors));
        }

        [Theory]
        // Rims by material: gold 50 coins; chrome needs level 3, so its button is off at level 1 and a press buys nothing.
        [InlineData("BtnMaterialGold", 3, "[@] 50", true, 50)]
        [InlineData("BtnMaterialChrome", 2, "[@] 40", false, 100)]
        public void ARimSetIsBoughtAtItsMaterialsPrice(string material, int rim, string price, bool enabled, int coinsAfter)
        {
            OpenCustomization(100);
            Play.Run("click AppMenu/Customization/BtnRims");
            Play.Run("seconds 2");
            Play.Run("send AppMenu/CustomizationRims " + material);
            var panel = Play.Menu.CustomizationRims.AcceptPanel;
            Assert.Equal((price, enabled), (panel.CustomizationCost.text, panel.Button.isEnabled));
            Play.Run(Accept);
            Assert.Equal(coinsAfter, Player.OwnedCoins);
            // The chrome row's rim 2 is never expected: with the button off, the set stays 0 and
            // only rim 0 is owned.
            Assert.Equal(enabled ? rim : 0, Car.RimsSetNr);
            Assert.Equal(enabled ? "0," + rim : "0", Car.OwnedRims);
        }

        [Fact]
        public void ThePlateTypedOnTheKeyboardIsCapturedSavedAndKept()
        {
            var folder = OpenCustomization(100);
            Play.Run("click AppMenu/Customization/InterfaceObject/BtnPlates");
            Play.Run("seconds 2");
            Play.Run("send AppMenu/CustomizationPlates BtnOpenKeyboard");
            // Upper case, at most 6 characters.
            Assert.Equal("typed ABC 12", Play.Run("type abc 123"));
            Assert.Equal("ABC 12", Play.Menu.CustomizationPlates.PlatesLabel.text);
            Play.Run("send AppMenu/CustomizationPlates BtnCapture");
            Play.Run("seconds 1");

            var png = new Texture2D(1, 1);
            // Capture writes plates.png at 256 × 128 in the profile folder and charges 30 coins,
            // taking 100 down to 70. The scene stays on customization.
            Assert.True(png.LoadImage(File.ReadAllBytes(Path.Combine(folder, "profile", "plates.png"))));
            Assert.Equal((256, 128), (png.width, png.height));
            Assert.Equal(70, Player.OwnedCoins);
            Assert.Equal(SceneType.CarCustomization, Play.Menu.ActiveScene);

            Play.Run("quit");
            Play.Start(folder);
            Assert.True(Play.Profiles.Options.Customization.CustomLicensePlate);
            Assert.Equal("ABC 12", Play.Profiles.Options.Customization.CustomLicensePlateText);
        }
    }
}
