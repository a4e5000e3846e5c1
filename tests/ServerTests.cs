/*
 * Checks the game's exchanges with a game server. Each test starts a server from a JSON
 * description of what it answers, runs the game against it and compares the profile, the loaded
 * settings and what the server recorded in its scores, users and purchases. Serve stores the
 * started server on Host.Program, and Dispose stops it after every test. The local StartToMainMenu
 * waits longer for each announced gift before skipping the tutorial. ToLevelOne and Park walk from
 * the menu to a finished Simple Parking run whose result is read from the finish window, and the
 * last test checks scheduled notifications and the gift of a tapped one.
 */
using System;
using System.Linq;
using Management;
using Newtonsoft.Json.Linq;
using Plugins.Google.Android;
using Xunit;
using static Tests.Play;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>The game server's jobs against its stand-in on a free port; notifications.</summary>
    public class ServerTests : IDisposable
    {
        private static GameServer.Server Serve(string data)
        {
            // The assignment records the server on the host and also returns it, so tests can read
            // what it received.
            return Host.Program.Server = Host.Program.StartServer(JObject.Parse(data));
        }

        public void Dispose()
        {
            // Runs after every test so a server from one test cannot answer the next.
            Play.StopServer();
        }

        /// <summary>Starts; the gifts are announced 3 s each before the tutorial window, which is skipped.</summary>
        private static string StartToMainMenu(int gifts = 0, string folder = null)
        {
            folder = Play.Start(folder);
            // One second to start plus 3.5 per gift, each gift being announced for 3 s; e.g. three
            // gifts wait 1 + 10.5 = 11.5 s.
            Play.Run("seconds " + (1 + 3.5 * gifts));
            // A returning profile has already finished the tutorial, so the skip is sent only on a
            // first start.
            if (!Play.Profiles.Player.TutorialDone)
            {
                Play.Run("send AppMenu/TutorialWindow BtnSkipTutorial");
                Play.Run("seconds 3");
            }
            return folder;
        }

        [Fact]
        public void UserLoadCreditsGiftsShowsNewsAndAppliesOffersStoreEconomyCoreLoopAndConfig()
        {
            // Gift types 2, 1 and 11 with amounts 50, 5 and 2; two entries for car type 2; two
            // store entries; economy multipliers; core-loop intervals and costs; and a config
            // override for WelcomeBackCoins.
            Serve(@"{'User': {'news': 'Big news', 'gifts': [{'t': 2, 'a': 50}, {'t': 1, 'a': 5}, {'t': 11, 'a': 2}],
                'cars': [{'t': 2, 's': 150, 'ss': 15, 'c': 400, 'cs': 40}, {'t': 2, 's': 100, 'ss': 10, 'c': 300, 'cs': 30}],
                'store': [{'sku': 'coins_100', 'v': 120, 'b': 5, 'mp': 0}, {'sku': 'stars_50', 'v': 60, 'b': 1}],
                'economy': {'rm': 2.5, 'xpm': 3},
                'loop': {'ufr': 30, 'intervals': [60, 120, 300, 600], 'refs': [1, 1, 2, 2], 'reps': [2, 2, 3, 3], 'refc': [5, 5, 5, 5], 'repc': [9, 9, 9, 9]}},
                'Config': {'Economy': {'WelcomeBackCoins': 77}}}");
            StartToMainMenu(gifts: 3);

            var player = Play.Profiles.Player;
            Assert.Equal(1, player.AccountId);
            // The 5 stars and 50 coins come from gift types 1 and 2; type 11 leaves 119 unlimited
            // fuel and repair seconds here.
            Assert.Equal(new[] { 5, 50, 119 }, new[] { player.OwnedStars, player.OwnedCoins, player.UnlockedFeatures.UnlimitedFuelRepairSeconds });
            Assert.Contains("NewsLabel: Big news", Play.Run("print"));
            var settings = AppRunner.GameConfig.Settings;
            var car = settings.Cars.First(c => c.Type == 2);
            // Both entries are for car type 2, and the second one's 100, 10, 300 and 30 are the
            // values expected to apply.
            Assert.Equal(new[] { 100, 10, 300, 30 }, new[] { car.Stars, car.SkipStars, car.Coins, car.SkipCoins });
            Assert.Equal(new[] { "coins_100", "stars_50" }, settings.Purchases.Select(p => p.SkuName));
            // "b" becomes Bonus; the first entry is expected to be most popular even though its mp
            // is 0.
            Assert.True(settings.Purchases[0].MostPopular && settings.Purchases[1].Bonus == 1);
            Assert.Equal(2.5f, settings.Economy.RewardsMultipler);
            Assert.Equal(3, settings.Economy.ExperienceMultiplier);
            // ufr is the unlimited minutes; the four intervals give refuel, repair and their two
            // off values; Group3 of refs is 2 and Group4 of repc is 9.
            Assert.Equal(new[] { 30, 60, 120, 300, 600, 2, 9 }, new[] { settings.CoreLoop.UnlimitedFuelRepairMinutes, settings.CoreLoop.RefuelInterval,
                settings.CoreLoop.RepairInterval, settings.CoreLoop.RefuelIntervalOff, settings.CoreLoop.RepairIntervalOff,
                settings.CoreLoop.RefuelCost.Group3, settings.CoreLoop.RepairCoinsCost.Group4 });
            Assert.Equal(77, settings.Economy.WelcomeBackCoins);
            // The server time taken at start must lie between 5 s ahead of and 60 s behind the
            // local clock.
            Assert.InRange((DateTime.Now - AppRunner.ServerTime.Value).TotalSeconds, -5, 60);
        }

        /// <summary>Unlocks the free Listek in the garage; Drive, Time Attack, Simple Parking, level 1: its start window.</summary>
        private static void ToLevelOne(bool unlock)
        {
            // unlock true goes through Play.UnlockStarter; false expects the car already owned and
            // only opens the garage.
            if (unlock)
                Play.UnlockStarter();
            else
                Go("click AppMenu/MainMenu/InterfaceObject/BtnGarage");
            Go("click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeTa", "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_1",
                "send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_1");
        }

        /// <summary>Starts the level, drives off, parks after that many seconds; the finish window counts up.</summary>
        private static Stages.GameRunInfo Park(float seconds)
        {
            // The one-unit move sets off, the wait sets the run's length, the 15-unit move parks,
            // and 8 s let the finish window count up.
            Play.Run("send AppGameGui/GameGui/WindowStartTa BtnStart"); Play.Run("seconds 2");
            Play.Run("move Stage/PlayerCar 0 0 1");
            Play.Run("seconds " + seconds);
            Play.Run("move Stage/PlayerCar 0 0 15");
            Play.Run("seconds 8");
            return UnityEngine.Object.FindObjectOfType<AppGameGui>().GameGui.WindowFinish.RunInfo;
        }

        [Fact]
        public void AParkSavesTheScoreAndAReplayFasterThanTheLoadedScoreIsAWorldRecord()
        {
            var server = Serve("{}");
            var folder = StartToMainMenu();
            ToLevelOne(unlock: true);
            // The first park with no scores stored is a world record.
            Assert.True(Park(10).WorldsBestTime);
            var score = server.Scores.Single();
            Assert.Equal(new[] { 1, 1, 0 }, new[] { score.Level, score.Pid, Play.Profiles.Player.Statistics.Totals.WorldRecord });
            // A 10 s wait stores 1000 to 1200, so times are kept in hundredths of a second, the
            // same scale that FormatTime undoes below with 0.01.
            Assert.InRange(score.Time, 1000, 1200);
            Go("send AppGameGui/GameGui/WindowFinish BtnRetry");
            // A slower replay is no record.
            Assert.False(Park(12).WorldsBestTime);

            // After a restart the game loads the stored score and shows it in the toolbar.
            Play.Run("quit");
            StartToMainMenu(folder: folder);
            ToLevelOne(unlock: false);
            Assert.Contains("WorldTime: " + Base.BaseBehaviour.FormatTime(score.Time * 0.01f), Play.Run("print AppGameGui/Toolbar"));
            Assert.False(Park(12).WorldsBestTime);
            Go("send AppGameGui/GameGui/WindowFinish BtnRetry");
            // A one-second run beats the loaded score: it pays the configured world's-best coins
            // and replaces the single stored score, now 100 to 300.
            var run = Park(1);

            Assert.True(run.WorldsBestTime);
            Assert.Contains("WorldRecord/WorldRecordLabel: " + Base.BaseBehaviour.FormatTime(run.BestTimeNew), Play.Run("print AppGameGui/GameGui/WindowFinish"));
            Assert.Equal(AppRunner.GameConfig.Settings.Economy.WorldsBestCoins, run.Reward.CoinsWorldsBest);
            Assert.Equal(1, Play.Profiles.Player.Statistics.Totals.WorldRecord);
            Assert.InRange(server.Scores.Single().Time, 100, 300);
        }

        [Fact]
        public void AnUnknownGiftOrABadGroupIsSkippedAndTheRestStillApplied()
        {
            // Gift type 99 is unknown and the second store entry has no value or bonus; the coins
            // gift and the rewards multiplier must still apply.
            Serve(@"{'User': {'gifts': [{'t': 99, 'a': 7}, {'t': 2, 'a': 10}], 'store': [{'sku': 'coins_100', 'v': 120, 'b': 5}, {'sku': 'stars_50'}],
                'economy': {'rm': 3}}}");
            StartToMainMenu(gifts: 1);

            Assert.Equal(10, Play.Profiles.Player.OwnedCoins);
            // The purchase list stays at 12 entries rather than the two sent.
            Assert.Equal(12, AppRunner.GameConfig.Settings.Purchases.Count);
            Assert.Equal(3f, AppRunner.GameConfig.Settings.Economy.RewardsMultipler);
        }

        [Fact]
        public void TheAccountIdAndANewNameAreKeptAcrossARestartAndGiftsComeOnce()
        {
            var server = Serve("{'User': {'gifts': [{'t': 2, 'a': 50}]}}");
            var folder = StartToMainMenu(gifts: 1);
            // Sets the player name through the menu's server call.
            Play.Run("send AppMenu ServerUserName Ann");
            Assert.Equal("Ann", Play.Profiles.Player.AccountName);
            Play.Run("quit");

            StartToMainMenu(folder: folder);
            // The restarted game reuses account 1 and the name; the server holds one user, and the
            // 50 coins are not granted again.
            Assert.Equal(1, Play.Profiles.Player.AccountId);
            Assert.Equal("Ann", Play.Profiles.Player.AccountName);
            Assert.Equal("Ann", server.Users.Single().Name);
            Assert.Equal(50, Play.Profiles.Player.OwnedCoins);
        }

        [Fact]
        public void APaidPurchaseIsRecordedOnTheServer()
        {
            var server = Serve("{}");
            StartToMainMenu();
            // The store's tutorial first: its free tile on the stars page opens the other pages.
            Go("send AppMenu/Toolbar BtnStoreClick", "send AppMenu/Store BtnStarsClick", "send AppMenu/StoreStars/Tile1 BtnBuyClick", "back",
                "send AppMenu/Store BtnCoinsClick");
            // From here the store completes purchases as paid.
            OnePF.OpenIAB.SetPaidForTests(true);
            Go("send AppMenu/StoreCoins/Tile1 BtnBuyClick");

            var purchase = server.Purchases.Single();
            // The server receives the sku, player id 1, the 100 coins as c2, the store's order id
            // and the price as text.
            Assert.Equal(new object[] { "coins_100", 1L, 100L, OnePF.OpenIAB.Purchases.Single().OrderId, "0.99" },
                new[] { purchase["sku"], purchase["pid"], purchase["c2"], purchase["oid"], purchase["price"] });
        }

        [Fact]
        public void WithTheServerStoppedTheGameRunsOn()
        {
            // Stopping the server at once means none of its gifts or news reach the game.
            Serve("{'User': {'gifts': [{'t': 2, 'a': 50}], 'news': 'Big news'}}").Stop();
            StartToMainMenu();

            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
            Assert.Equal(new[] { 0, 0 }, new[] { Play.Profiles.Player.AccountId, Play.Profiles.Player.OwnedCoins });
            Assert.DoesNotContain("NewsLabel", Play.Run("print"));
        }

        /// <summary>Day 5: a coins gift; day 21: a car discount with coins.</summary>
        [Theory]
        [InlineData(5)]
        [InlineData(21)]
        public void QuitSchedulesNotificationsAndATappedOneGivesItsGiftAtTheNextStart(int day)
        {
            var folder = StartToMainMenu();
            Play.Run("quit");
            // Codes of the notifications the quit scheduled, as kept in the options.
            var codes = Play.Profiles.Options.Notifications.ToList();
            // The payload for the wanted day is picked out by its "d" field.
            var payload = GoogleAndroid.Notifications.Select(n => n.Data).First(d => d.Contains("\"d\":" + day + ","));
            var tapped = JObject.Parse(payload);

            // Handing the payload to the host makes the next start behave as if that notification
            // had been tapped.
            Host.Program.Notification = payload;
            Play.Start(folder);
            Assert.Equal(SceneType.WelcomeBack, Play.Menu.ActiveScene);
            Play.Run("send AppMenu/WelcomeBack BtnGetRewardClick");

            Assert.Equal((int)tapped["b"], Play.Profiles.Player.OwnedCoins);
            // Every scheduled code must have been cancelled, and the options list is emptied.
            Assert.Subset(GoogleAndroid.CancelledCodes.ToHashSet(), codes.ToHashSet());
            Assert.Empty(Play.Profiles.Options.Notifications);
            // Only the car discount payload carries car, sv and cv; the car's star and coin prices
            // must then equal them.
            if (tapped["car"] != null)
            {
                var car = AppRunner.GameConfig.Settings.Cars.First(c => c.Type == (int)tapped["car"]);
                Assert.Equal(new[] { (int)tapped["sv"], (int)tapped["cv"] }, new[] { car.Stars, car.Coins });
            }
        }
    }
}
