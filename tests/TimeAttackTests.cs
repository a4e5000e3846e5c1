using System.Linq;
using Management;
using Stages;
using Xunit;
using static Tests.Play;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>
    /// Jobs 13 and 14: the pickers and a Time Attack level of Simple Parking, played with the free
    /// starter Listek (level 1: times 15/25/40 s, +5 s on normal; bay ahead at z 15; a wall at z 6).
    /// </summary>
    public class TimeAttackTests
    {
        private static string Run(string command) => Play.Run(command);
        private static Profiles.ProfilePlayer Player => Play.Profiles.Player;
        private static AppGameGui Gui => UnityEngine.Object.FindObjectOfType<AppGameGui>();
        private static GameManager Game => UnityEngine.Object.FindObjectOfType<GameManager>();
        private static GameRunInfo Finish => Gui.GameGui.WindowFinish.RunInfo;
        private static Profiles.ProfilePlayerLevel Level(int number) => Player.Levels.First(l => l.LevelNumber == number);
        private static bool[] Locks => Play.Menu.LevelPicker.GetComponentsInChildren<UserInterface.LevelTile>().Select(t => t.Locked).ToArray();

        /// <summary>A new start; the Listek unlocked in the garage; Drive, Time Attack, Simple Parking: the level picker.</summary>
        private static string ToLevels(string folder = null)
        {
            folder = Play.StartToMainMenu(folder);
            Play.UnlockStarter();
            // The level picker shows only once the Listek is unlocked and the Time Attack mode and
            // stage have been chosen.
            Go("click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeTa", Stage);
            return folder;
        }

        private const string Stage = "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_1";

        private static void Pick(int level, string start = "BtnStart")
        {
            Go("send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_" + level, "seconds 2");
            // With no start button the level stays at its start window or on the picker, so tests
            // can check it or press another button.
            if (start != null)
                Press(start, "WindowStartTa");
        }

        private static void Press(string button, string window = "WindowFinish") => Go("send AppGameGui/GameGui/" + window + " " + button);

        /// <summary>Drives off, waits, stops at the pose; 8 s for the finish window to count up.</summary>
        private static string Drive(float wait, string pose)
        {
            // The first move starts the run, so the wait that follows sets the time on the clock.
            Run("move Stage/PlayerCar 0 0 1");
            Run("seconds " + wait);
            var moved = Run("move Stage/PlayerCar " + pose);
            Run("seconds 8");
            return moved;
        }

        [Fact]
        public void PickersLockModesByPlayerLevelAndLevelsByResultsAndStartTheLevel()
        {
            ToLevels();
            // On a new profile only the fourth level is locked.
            Assert.Equal(new[] { false, false, false, true }, Locks);
            // A locked tile does nothing; the picker stays open.
            Pick(4, null);
            Assert.Equal(SceneType.StageLevels, Play.Menu.ActiveScene);
            Go("back", "back", "send AppMenu/GameMode GameModeFr");
            Assert.Equal(SceneType.GameModePicker, Play.Menu.ActiveScene);

            // On hard the +5 s of normal drops away, so level 1's first time shows a plain 00:15.
            Go("send AppMenu/GameMode GameModeTa", "send AppMenu/Scene/InterfaceObject/DiffHard set_value True", Stage);
            Pick(1, null);
            Assert.Equal(SceneType.GameWindowStartTimeAttack, Gui.ActiveScene);
            var shown = Run("print AppGameGui/GameGui/WindowStartTa");
            Assert.Contains("Title: LEVEL  1/4", shown);
            Assert.Contains("TimeFirst: 00:15.00", shown);
        }

        [Fact]
        public void AQuickParkGivesThreeStarsExperienceAndABestTimeThatStayAndAReplayGivesNothing()
        {
            var folder = ToLevels();
            Pick(1);
            // Starting the level uses one of the 8 units of fuel.
            Assert.Equal(7, AppRunner.CarInfo.Owned.CurrentFuel);
            Drive(1, "0 0 15");
            Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
            Assert.Contains("Title: PARKED", Run("print AppGameGui/GameGui/WindowFinish"));
            // Experience (10 from the unlock): 3 stars x 10, a new best time 10, the first try 10.
            Assert.Equal(new[] { 3, 3, 60 }, new[] { Level(1).ProgressPoints, Player.OwnedStars, Player.Experience });
            Assert.InRange(Level(1).BestTime, 1f, 2f);

            Press("BtnRetry");
            Press("BtnStart", "WindowStartTa");
            Drive(3, "0 0 15");
            // A slower replay earns no new stars, experience or best time.
            Assert.Equal(new[] { 3, 3, 60 }, new[] { Level(1).ProgressPoints, Player.OwnedStars, Player.Experience });
            // A crash after the paid park shows no reward amounts.
            Press("BtnRetry");
            Press("BtnStart", "WindowStartTa");
            // The crash pose puts the car on the wall at z 6.
            Drive(1, "8 0 6");
            Assert.DoesNotContain("Amount", Run("print AppGameGui/GameGui/WindowFinish"));
            Press("BtnFinish");
            Assert.Equal(SceneType.Garage, Play.Menu.ActiveScene);

            // Kept over a restart; level 1 with stars leaves the picker's budget to levels 2-4.
            Play.StartToMainMenu(folder);
            Assert.Equal(3, Level(1).ProgressPoints);
            Go("click AppMenu/MainMenu/InterfaceObject/BtnGarage", "click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeTa", Stage);
            // Level 1 now holds stars, so after the restart no level is locked.
            Assert.DoesNotContain(true, Locks);

            // A skip after a crash on the last level leaves to the garage.
            Pick(4);
            Drive(1, "8 0 6");
            Press("BtnSkipLevel");
            Assert.Equal(SceneType.Garage, Play.Menu?.ActiveScene);
        }

        /// <summary>
        /// On normal the times are 20/30/45 s. A 24 s run earns 2 stars, a 40 s run earns 1, and a
        /// 50 s run is too slow.
        /// </summary>
        [Theory]
        [InlineData(24, 2, GameRunInfo.ParkActionType.Parked)]
        [InlineData(40, 1, GameRunInfo.ParkActionType.Parked)]
        [InlineData(50, 0, GameRunInfo.ParkActionType.TooSlow)]
        // Past 655.35 s the time no longer fits the leaderboard's hundredths; the best time keeps it.
        [InlineData(700, 0, GameRunInfo.ParkActionType.TooSlow)]
        public void StarsGoByTheLevelsThreeTimes(int seconds, int stars, GameRunInfo.ParkActionType action)
        {
            ToLevels();
            Pick(1);
            Drive(seconds, "0 0 15");
            Assert.Equal(action, Finish.ParkAction);
            Assert.Equal(new[] { stars, stars }, new[] { Level(1).ProgressPoints, Player.OwnedStars });
            // The measured time runs up to 2 s past the wait because of the nudge and the frame
            // steps.
            Assert.InRange(Level(1).BestTime, seconds, seconds + 2);
        }

        [Theory]
        // Level 2's bay lies across the road (90°): lengthwise the car's corners stick out.
        [InlineData(2, "8 0 18 90", true)]
        [InlineData(2, "8 0 18 0", false)]
        // Level 3 wants the car facing the bay's way (180°, within 45°).
        [InlineData(3, "-8 0 22 200", true)]
        [InlineData(3, "-8 0 22 0", false)]
        public void AParkNeedsEveryCornerInTheBayAndTheHeadingWhereTheLevelSaysSo(int level, string pose, bool parked)
        {
            ToLevels();
            Pick(level);
            Drive(1, pose);
            Assert.Equal(parked ? SceneType.GameWindowFinish : SceneType.GameControls, Gui.ActiveScene);
        }

        [Fact]
        public void TheNewSteeringCountsTheDrivenDistance()
        {
            ToLevels();
            Pick(1);
            Run("set Stage/PlayerCar NewSteering True");
            Drive(1, "0 0 15");
            Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
            Assert.True(Finish.LevelDistance > 0);
        }

        [Fact]
        public void RealReflectionsTakeTheirHiddenCameraAwayWithTheLevel()
        {
            Play.StartToMainMenu();
            Go("click AppMenu/MainMenu/InterfaceObject/BtnSettings", "send AppMenu/Options OptionReflections1", "back");
            Play.UnlockStarter();
            Go("click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeTa", Stage);
            Pick(1);
            // Real reflections add one hidden cubemap camera, and leaving the level must remove
            // it.
            Assert.Equal(1, CubemapCameras);
            Go("back", "send AppGameGui/Pause BtnMainMenu");
            Assert.Equal(SceneType.Garage, Play.Menu.ActiveScene);
            Assert.Equal(0, CubemapCameras);
        }

        private static int CubemapCameras => UnityEngine.Engine.AllGameObjects.Count(g => g.name == "CubemapCamera");

        [Fact]
        public void PracticeUsesNoFuelGivesNoRewardAndRestartsTheLevel()
        {
            ToLevels();
            Pick(1, "BtnPractice");
            Drive(1, "0 0 15");
            // Practice leaves fuel at 8 and earns no stars. It then returns to the start window.
            Assert.Equal(new[] { 8, 0 }, new[] { AppRunner.CarInfo.Owned.CurrentFuel, Player.OwnedStars });
            Assert.Equal(SceneType.GameWindowStartTimeAttack, Gui.ActiveScene);
        }

        [Fact]
        public void ACrashOpensTheFailureWindowAFreeFlashbackGoesOnAndTheMechanicShowsFuelAndDamage()
        {
            ToLevels();
            Pick(1);
            Assert.Contains("hit Wall", Drive(1, "8 0 6"));
            Assert.Equal(GameRunInfo.ParkActionType.Crashed, Finish.ParkAction);
            Assert.Contains("Title: CRASHED", Run("print AppGameGui/GameGui/WindowFinish"));
            Assert.Equal(1, AppRunner.CarInfo.Owned.CurrentDamage);

            Press("BtnFlashback");
            Go("send AppGameGui/Flashback/InterfaceObject/Slider set_value 0.5", "send AppGameGui/Flashback BtnDone");
            // Using one free flashback leaves 19, and the rewind takes the damage back to 0.
            Assert.Equal(new[] { 19, 0 }, new[] { Player.UnlockedFeatures.FreeFlashbacks, AppRunner.CarInfo.Owned.CurrentDamage });
            Assert.Equal(SceneType.GameControls, Gui.ActiveScene);

            Drive(1, "8 0 6");
            Press("BtnRetry");
            Press("BtnStart", "WindowStartTa");
            Go("back");
            Assert.Equal(SceneType.GamePause, Gui.ActiveScene);
            Go("send AppGameGui/Pause BtnMainMenu", "click AppMenu/GarageMenu/BtnMechanic");
            var mechanic = Run("print AppMenu/Mechanic");
            // Two started runs leave 6 of 8 fuel. Only the second crash still counts, leaving
            // repair at 9 of 10.
            Assert.Contains("Refuel/CurrentLevel: 6/8", mechanic);
            Assert.Contains("Repair/CurrentLevel: 9/10", mechanic);
        }

        [Fact]
        public void PauseStopsTheClockAndResumes()
        {
            ToLevels();
            Pick(1);
            Run("move Stage/PlayerCar 0 0 1");
            Go("back", "seconds 2");
            Assert.True(Game.Paused);
            Assert.Contains("Time: 00:00.0", Run("print AppGameGui/Toolbar"));
            Go("send AppGameGui/Pause BtnResume");
            Assert.False(Game.Paused);
            Assert.Equal(SceneType.GameControls, Gui.ActiveScene);
        }

        [Fact]
        public void SkippingUsesTheFreeSkipThenCostsCoinsAndWithoutThemOpensTheNoMoneyWindow()
        {
            ToLevels();
            Pick(1);
            Drive(1, "8 0 6");
            Press("BtnSkipLevel");
            // The one free skip is now used up.
            Assert.Equal(0, Player.UnlockedFeatures.FreeSkipLevel);
            Assert.Contains("Title: LEVEL  2/4", Run("print AppGameGui/GameGui/WindowStartTa"));

            Press("BtnStart", "WindowStartTa");
            Drive(1, "8 0 6");
            Press("BtnSkipLevel");
            Assert.True(Gui.GameGui.WindowFinish.NoMoneyWindow.IsVisible);
            // With no coins the skip is refused and level 2 stays loaded.
            Assert.Equal(2, Game.GetComponent<StageManager>().Level.Number);
        }

        [Fact]
        public void AFirstTimeOnTheServerIsAWorldRecordWhoseCoinsBuyTheUnlimitedTimePowerUp()
        {
            // An empty server makes any first time the world's best. The finally clears it so
            // later tests run without a server.
            Host.Program.Server = Host.Program.StartServer(new Newtonsoft.Json.Linq.JObject());
            try
            {
                ToLevels();
                Pick(1, "PowerupUnlimitedTime");
                // With 0 coins the power-up is not bought.
                Assert.Equal(0, Player.OwnedCoins);
                Press("BtnStart", "WindowStartTa");
                Drive(1, "0 0 15");
                Assert.True(Finish.WorldsBestTime);
                Press("BtnWorldRecordOk");
                Run("seconds 6");
                // Experience: 10 (unlock) + 30 + 10 (best time) + 20 (world's best) + 10 (first try).
                Assert.Equal(new[] { 10, 80 }, new[] { Player.OwnedCoins, Player.Experience });

                Press("BtnNext");
                Press("PowerupUnlimitedTime", "WindowStartTa");
                // The world record paid 10 coins, and the power-up costs 5 of them.
                Assert.Equal(5, Player.OwnedCoins);
                Press("BtnStart", "WindowStartTa");
                // Unlimited time lets a 60 s run still park, though only for 1 star.
                Drive(60, "8 0 18 90");
                Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
                Assert.Equal(1, Level(2).ProgressPoints);
            }
            finally
            {
                Host.Program.Server.Stop();
                Host.Program.Server = null;
            }
        }

        [Fact]
        public void WithoutFuelTheStartButtonLeadsToTheMechanic()
        {
            ToLevels();
            Pick(1, null);
            // Eight starts, each ended by a restart, use up all 8 units of fuel.
            for (var i = 0; i < 8; i++)
            {
                Press("BtnStart", "WindowStartTa");
                Go("back", "send AppGameGui/Pause BtnRestart");
            }
            Press("BtnStart", "WindowStartTa");
            // The ninth start finds the tank empty and opens the mechanic.
            Assert.Equal(SceneType.CarMechanic, Gui.ActiveScene);
        }
    }
}
