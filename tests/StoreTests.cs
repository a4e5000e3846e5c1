/*
 * Exercises the store through menu commands: the tutorial's free tile, the coins page labels, paid
 * purchases credited by product, the unlimited pass at the mechanic, the refusal of a foreign
 * order id, and the free offers. Purchases go through OpenIAB and succeed only once
 * SetPaidForTests(true) is called. Most tests first take the free tile so the other store pages
 * open. Results are read from the profile, OpenIAB's recorded calls and Google Analytics hits.
 */
using System.Linq;
using Management;
using OnePF;
using Plugins.Google.Analytics;
using Plugins.Google.Android;
using SponsorPay;
using Xunit;
using static Tests.Play;

namespace Tests
{
    /// <summary>The store from the toolbar and the main menu, its pages, purchases and free offers (job 8).</summary>
    public class StoreTests
    {
        /// <summary>From the main menu: the store from the toolbar, the stars page, the free tutorial tile taken.</summary>
        private static void TakeTheFreeTile()
        {
            Go("send AppMenu/Toolbar BtnStoreClick");
            Go("send AppMenu/Store BtnStarsClick");
            Go("send AppMenu/StoreStars/Tile1 BtnBuyClick");
            // back leaves the stars page for the store itself, so callers can pick another page.
            Go("back");
        }

        [Fact]
        public void TheTutorialsFreeTileCreditsOnceAndIsNotOfferedAgain()
        {
            Play.StartToMainMenu();
            Go("send AppMenu/Toolbar BtnStoreClick");
            Go("send AppMenu/Store BtnCoinsClick");
            Assert.Equal(UserInterface.UserInterfaceHelper.SceneType.Store, Play.Menu.ActiveScene);
            Go("send AppMenu/Store BtnStarsClick");
            var tiles = Play.Menu.StoreStars.Tiles;
            // Before the tutorial tile is taken, the first stars tile is free and the second is
            // not available.
            Assert.Equal(new[] { "FREE", "NOT AVAILABLE" }, new[] { tiles.Tile1.ValueLabel.text, tiles.Tile2.ValueLabel.text });

            Go("send AppMenu/StoreStars/Tile1 BtnBuyClick");
            // Pressing twice credits only once: 250 stars.
            Go("send AppMenu/StoreStars/Tile1 BtnBuyClick");
            Assert.Equal(250, Play.Profiles.Player.OwnedStars);
            Go("back");
            Go("send AppMenu/Store BtnStarsClick");

            Assert.True(Play.Profiles.Player.TutorialShopDone);
            // Afterwards the tile shows its price, and no purchase call reached the store.
            Assert.Equal("0.99", tiles.Tile1.ValueLabel.text);
            Assert.DoesNotContain(OpenIAB.Calls, c => c.StartsWith("purchase:"));
        }

        [Fact]
        public void CoinsPageShowsPricesBonusesAndMarksAndARefusedPurchaseCreditsNothing()
        {
            Play.StartToMainMenu();
            TakeTheFreeTile();
            Go("back");
            // Renaming the sixth product's SKU leaves Tile6 with no matching product, so it shows
            // NOT AVAILABLE.
            AppRunner.GameConfig.Settings.Purchases[5].SkuName = "coins_unlisted";
            Go("click AppMenu/MainMenu/InterfaceObject/BtnStore");
            Go("send AppMenu/Store BtnCoinsClick");

            var tiles = Play.Menu.StoreCoins.Tiles;
            // Tile1 is 100 coins at 0.99; Tile3 is 500 coins at 3.99 with a bonus of 75, which the
            // paid test below expects as 575.
            Assert.Equal(new[] { "0.99", "100", "3.99", "500" }, new[] { tiles.Tile1.ValueLabel.text, tiles.Tile1.AmountLabel.text, tiles.Tile3.ValueLabel.text, tiles.Tile3.AmountLabel.text });
            Assert.StartsWith("+75", tiles.Tile3.BonusLabel.text);
            Assert.Equal(new[] { false, true, false }, new[] { tiles.Tile1, tiles.Tile3, tiles.Tile6 }.Select(t => t.MostPopular.activeSelf));
            Assert.Equal("NOT AVAILABLE", tiles.Tile6.ValueLabel.text);

            // Without the paid switch the purchase fails: no coins, a failure dialog and an IAP
            // analytics error.
            Go("send AppMenu/StoreCoins/Tile3 BtnBuyClick");

            Assert.Equal(0, Play.Profiles.Player.OwnedCoins);
            Assert.Contains("Panel/Label: The purchase failed.", Play.Run("print"));
            Assert.Contains(GoogleAnalytics.Hits, h => h.Category == "IAP" && h.Action == "purchase_error");
        }

        [Theory]
        [InlineData("StoreCoins", "Tile3", 575, 250)]
        [InlineData("StoreStars", "Tile2", 0, 380)]
        public void APaidPurchaseCreditsOnceByItsSkuPrefix(string page, string tile, int coins, int stars)
        {
            var folder = Play.StartToMainMenu();
            TakeTheFreeTile();
            // Substring(5) turns StoreCoins into Coins, the button's name part.
            Go("send AppMenu/Store Btn" + page.Substring(5) + "Click");
            OpenIAB.SetPaidForTests(true);
            Go("send AppMenu/" + page + "/" + tile + " BtnBuyClick");
            // Restarting shows the credit was saved and not only displayed.
            Play.Run("quit");
            Play.Start(folder);

            Assert.Equal(new[] { coins, stars }, new[] { Play.Profiles.Player.OwnedCoins, Play.Profiles.Player.OwnedStars });
        }

        [Fact]
        public void APaidUnlimitedPassFillsTheTankRepairsAndAddsItsMinutes()
        {
            Play.StartWithStarter();
            var player = Play.Profiles.Player;
            var car = player.UnlockedCars.Single();
            // Fuel 4 and damage 3 show the pass refilling the tank to 8 and repairing to 0.
            car.CurrentFuel = 4;
            car.CurrentDamage = 3;
            player.UnlockedFeatures.UnlimitedFuelRepairSeconds = 0;
            Go("click AppMenu/GarageMenu/BtnMechanic");
            OpenIAB.SetPaidForTests(true);
            Play.Run("send AppMenu/Mechanic BtnBuyUnlimited");

            Assert.Equal((8, 0), (car.CurrentFuel, car.CurrentDamage));
            // The pass adds one hour, 3600 seconds.
            Assert.Equal(60 * 60, player.UnlockedFeatures.UnlimitedFuelRepairSeconds);
        }

        [Fact]
        public void APaidPurchaseWithAForeignOrderIdCreditsNothing()
        {
            Play.StartToMainMenu();
            TakeTheFreeTile();
            Go("send AppMenu/Store BtnCoinsClick");
            OpenIAB.SetPaidForTests(true);
            // An order id with this prefix fails validation: nothing is credited and nothing
            // consumed.
            OpenIAB.OrderIdPrefix = "XYZ.";
            Go("send AppMenu/StoreCoins/Tile3 BtnBuyClick");

            Assert.Equal(0, Play.Profiles.Player.OwnedCoins);
            Assert.DoesNotContain("consume:coins_500", OpenIAB.Calls);
            Assert.Contains(GoogleAnalytics.Hits, h => h.Action == "validation_error_oid");
        }

        [Fact]
        public void FreeOffersPayTheVideoTheOfferWallAndPlusOneOnResume()
        {
            Play.StartToMainMenu();
            TakeTheFreeTile();
            Go("send AppMenu/Store BtnFreeOffersClick");
            var offers = Play.Menu.StoreFreeOffers;
            Assert.Equal("NOT AVAILABLE", offers.FacebookLike.ButtonLabel.text);
            // The like tile slides in beside the others from where Reset parked it.
            Assert.Equal(offers.FacebookLike.VisiblePosition, offers.FacebookLike.Holder.transform.localPosition);

            Go("send AppMenu/StoreFreeOffers BtnAdColonyVideo");
            // The video adds 5 stars to the 250; the wall pays the pending 7, making 262.
            Assert.Equal(255, Play.Profiles.Player.OwnedStars);
            SponsorPayPlugin.PendingCoins = 7;
            Go("send AppMenu/StoreFreeOffers BtnTapJoyWall");
            Assert.Equal(262, Play.Profiles.Player.OwnedStars);

            var rated = GoogleAndroid.RateCount;
            Go("send AppMenu/StoreFreeOffers BtnGooglePlus");
            Assert.Equal(0, Play.Profiles.Player.OwnedCoins);
            // The plus-one reward is paid only after the app pauses and resumes; two cycles still
            // pay 10 coins once.
            foreach (var step in new[] { "pause", "resume", "pause", "resume" })
                Go(step);
            Assert.Equal(rated + 1, GoogleAndroid.RateCount);
            Assert.Equal(10, Play.Profiles.Player.OwnedCoins);
            Assert.True(Play.Profiles.Player.GooglePlusOneDone);
        }
    }
}
