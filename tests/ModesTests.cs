/*
 * Plays the Free Ride, Lost in Action and valet parking modes by harness commands and checks the
 * finish window's park action, the stars and coins, and the saved level progress. The properties
 * at the top find the scene objects again on every access, so they stay valid across restarts and
 * scene loads. Park teleports the car into the bay the level currently shows and fails on any
 * reported hit. The maze test reads the stage's private maze by reflection to plan a route through
 * every star. The valet tests move the work times in the profile so that the main menu icon opens
 * a mission.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Management;
using Stages;
using UnityEngine;
using Xunit;
using static Tests.Play;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>
    /// Jobs 15, 16 and 17: Free Ride, Lost in Action and valet parking, with the free starter Listek
    /// (fuel 8; its turning radius, 6, is the maze's cell width).
    /// </summary>
    public class ModesTests
    {
        private static string Run(string command) => Play.Run(command);
        private static Profiles.ProfilePlayer Player => Play.Profiles.Player;
        /// <summary>
        /// These lookups run each time, because a restart or a new level replaces the objects they
        /// find.
        /// </summary>
        private static AppRunner Runner => UnityEngine.Object.FindObjectOfType<AppRunner>();
        private static AppGameGui Gui => UnityEngine.Object.FindObjectOfType<AppGameGui>();
        private static StageManager Stage => UnityEngine.Object.FindObjectOfType<StageManager>();
        private static GameRunInfo Finish => Gui.GameGui.WindowFinish.RunInfo;
        /// <summary>
        /// First throws if the profile has no entry for that mode and level number.
        /// </summary>
        private static Profiles.ProfilePlayerLevel Level(AppRunner.GameModeType mode, int number) => Player.Levels.First(l => l.GameMode == (byte)mode && l.LevelNumber == number);
        /// <summary>
        /// Before the work time this click leaves the main menu as it is. After it, the click opens
        /// the valet screen.
        /// </summary>
        private const string Icon = "click AppMenu/ValetParking/Panel/IconMessage";

        /// <summary>A new start; the Listek unlocked in the garage; a player of that level.</summary>
        private static string ToGarage(int playerLevel)
        {
            // The folder is returned so that a test can start the program again on the same
            // profile.
            var folder = Play.StartToMainMenu();
            Play.UnlockStarter();
            Player.PlayerLevel = playerLevel;
            return folder;
        }

        private static void StartFreeRide()
        {
            ToGarage(2);
            Go("click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeFr", "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_2",
                "send AppGameGui/GameGui/WindowStartFr BtnStart");
        }

        /// <summary>Drives into the bay the level shows, facing its way; returns where it was.</summary>
        private static Vector3 Park()
        {
            // Read before moving, so this is the bay being parked in, not the one drawn after.
            var bay = Stage.Level.Finish;
            // The move command takes a position and a Y rotation, and its output names anything
            // the car hits, so a clear path is required.
            Assert.DoesNotContain("hit", Run($"move Stage/PlayerCar {bay.PosX} 0 {bay.PosZ} {bay.RotY}"));
            Run("seconds 2");
            return bay.Position;
        }

        /// <summary>
        /// The claim, then five seconds for the finish window.
        /// </summary>
        private static void Claim() => Go("send AppGameGui/Toolbar ToolClaimFreeRideStars", "seconds 5");

        [Fact]
        public void FreeRideDrawsAnotherBayAfterEachParkAndThreeInARowClaimStarsThatAreSaved()
        {
            StartFreeRide();
            var bays = new List<Vector3> { Park(), Park(), Park() };
            Assert.NotEqual(bays[0], bays[1]);
            Assert.NotEqual(bays[1], bays[2]);
            // A third park also draws a new bay, so the level's current bay is none of the three.
            Assert.NotEqual(bays[2], Stage.Level.Finish.Position);

            Claim();
            Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
            // One row of three gives 3 stars and 3 progress points.
            Assert.Equal(new[] { 3, 3 }, new[] { Player.OwnedStars, Level(AppRunner.GameModeType.FreeRide, 1).ProgressPoints });

            Go("send AppGameGui/GameGui/WindowFinish BtnFinish", "click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeFr");
            // 3 of the 15 parks that complete the stage make 20%.
            Assert.Contains("Item_2/CompletedValue: 20%", Run("print AppMenu/Scene"));
        }

        [Fact]
        public void FreeRideStarsNeedThreeParksInARowARestartBeginsTheRowAgainAndFifteenCompleteTheStage()
        {
            StartFreeRide();
            Park();
            Park();
            Claim();
            // Two parks are too few to claim, so play goes on in the game controls.
            Assert.Equal(SceneType.GameControls, Gui.ActiveScene);

            // A restart begins the row again, so one more park after it is still not enough.
            Go("back", "send AppGameGui/Pause BtnRestart", "send AppGameGui/GameGui/WindowStartFr BtnStart");
            Park();
            Claim();
            Assert.Equal(SceneType.GameControls, Gui.ActiveScene);

            // Collects exceptions logged during the long run. The handler is removed in finally so
            // that it never outlives the test.
            var exceptions = new List<string>();
            Application.LogCallback log = (condition, trace, type) => { if (type == LogType.Exception) exceptions.Add(condition); };
            Application.logMessageReceived += log;
            try
            {
                // Fourteen parks here plus the one after the restart make the stage's 15.
                for (var i = 1; i < 15; i++)
                    Park();
                Run("seconds 15");
            }
            finally { Application.logMessageReceived -= log; }
            Assert.Empty(exceptions);
            Assert.Equal(GameRunInfo.ParkActionType.StageCompleted, Finish.ParkAction);
            // Five groups of three: 15 stars and 0+1+2+3+4 extra, the row's five stars lit.
            Assert.Equal(new[] { 25, 15 }, new[] { Player.OwnedStars, Level(AppRunner.GameModeType.FreeRide, 1).ProgressPoints });
            // A lit star has alpha exactly 1.
            Assert.Equal(5, Gui.GameGui.WindowFinish.LevelProgressFr.Stars.Count(s => s.color.a == 1f));

            Go("send AppGameGui/GameGui/WindowFinish BtnFinish", "click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeFr",
                "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_2");
            // The level's start window shows the same five stars once the stage is opened again.
            Assert.Equal(5, Gui.GameGui.WindowStartFr.LevelProgress.Stars.Count(s => s.color.a == 1f));
        }

        private static void StartMaze()
        {
            ToGarage(3);
            Go("click AppMenu/GarageMenu/BtnDrive", "send AppMenu/GameMode GameModeLia", "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_3",
                "send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_1");
        }

        private const string StartLevel = "send AppGameGui/GameGui/WindowStartLia BtnStart";

        [Fact]
        public void ALostInActionMazeDrivenThroughItsWaypointsAndStarsFinishesWithItsStars()
        {
            StartMaze();
            var maze = Stage.MazeLevel;
            var waypoints = UnityEngine.Object.FindObjectsOfType<MazeWaypoint>().Length;
            // Lists the size, the waypoint count found in the scene and two further values, all as
            // shown before the start.
            Assert.Contains($"DescriptionValues: 3x3\n{waypoints}\n1\n1", Run("print AppGameGui/GameGui/WindowStartLia"));
            Go(StartLevel);

            // The cells the player sees: from the entrance by each star to the exit, then the two past it.
            var solver = (Labirynth.Maze)typeof(StageManager).GetField("_lastMaze", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Stage);
            // Each star obstacle's cell is its position divided by the cell width 6, truncated: x
            // 15 is column 2.
            var stops = UnityEngine.Object.FindObjectsOfType<Obstacle>().Select(s => ((int)(s.transform.position.x / 6), (int)(s.transform.position.z / 6))).ToList();
            // The exit cell, top row of column 0, is the last stop.
            stops.Add((0, maze.SizeY - 1));
            // The drive begins at the entrance, the last column of row 0.
            var at = (x: maze.SizeX - 1, y: 0);
            var route = new List<(int x, int y)> { at };
            foreach (var stop in stops)
            {
                // Skip(1) drops the first cell of each solved path, and the stop then becomes the
                // start of the next leg.
                route.AddRange(solver.Solve(stop.Item1, stop.Item2, at.x, at.y).Skip(1).Select(c => (c.x, c.y)));
                at = stop;
            }
            // These two cells lie beyond the maze's last row, so the car drives out past the exit.
            route.Add((0, maze.SizeY));
            route.Add((0, maze.SizeY + 1));
            // Each cell's centre is cell × 6 + 3: cell (2, 1) becomes x 15, z 9, facing 270.
            foreach (var (x, y) in route)
                Assert.DoesNotContain("hit", Run($"move Stage/PlayerCar {x * 6 + 3} 0 {y * 6 + 3} 270"));

            Run("seconds 8");
            Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
            // The level's star and each star picked up.
            Assert.Equal(stops.Count, Player.OwnedStars);
            // The level is marked done with 1 point, and the profile gains an entry for level 2.
            Assert.Equal(1, Level(AppRunner.GameModeType.LostInAction, 1).ProgressPoints);
            Assert.Contains(Player.Levels, l => l.GameMode == (byte)AppRunner.GameModeType.LostInAction && l.LevelNumber == 2);
        }

        [Fact]
        public void AMazeWallStopsTheCarAndCrashesIt()
        {
            StartMaze();
            Go(StartLevel);
            // x −6 lies outside column 0, so the move is stopped by a wall.
            Assert.Contains("hit Wall", Run("move Stage/PlayerCar -6 0 3 270"));
            Run("seconds 3");
            Assert.Equal(GameRunInfo.ParkActionType.Crashed, Finish.ParkAction);
            Assert.Equal(0, Level(AppRunner.GameModeType.LostInAction, 1).ProgressPoints);

            // A maze with no bonus stars, loaded after one with a star, draws none.
            Assert.Single(UnityEngine.Object.FindObjectsOfType<Obstacle>());
            // Changed on the loaded level, so the retry below builds this maze with no bonus
            // stars.
            Stage.MazeLevel.AddStars = 0;
            Go("send AppGameGui/GameGui/WindowFinish BtnRetry", StartLevel);
            Assert.Equal(0, Stage.MazeBonusStars);
            Assert.Empty(UnityEngine.Object.FindObjectsOfType<Obstacle>());
        }

        [Fact]
        public void AValetMissionOpensWhenTheWorkTimeHasComeAndPaysWithATemporaryCarThenTheGameIsBack()
        {
            var folder = ToGarage(1);
            // Back from the garage to the main menu. The icon does not open the mission while the
            // timer still runs.
            Go("back", Icon);
            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
            Assert.Matches(@"Timer: 0\d:\d\d:\d\d", Run("print AppMenu/ValetParking"));

            // A work time one second in the past opens the mission.
            Player.ValetParking.NextWork = DateTime.Now.AddSeconds(-1);
            Go("seconds 1", Icon);
            Assert.Equal(SceneType.MainMenuValetParking, Play.Menu.ActiveScene);
            // The 5 shown here is the 5 coins paid after the park below.
            Assert.Contains("Value3: 5", Run("print AppMenu/ValetParking"));

            // Kept so as to check that the finish restores the player's own mode, car, stage and
            // level.
            var before = (Runner.GameMode, Runner.Car, Runner.Stage, Runner.Level);
            Go("send AppMenu/ValetParking BtnStartMission", "seconds 2", "send AppGameGui/GameGui/WindowStartVp BtnStart");
            // The temporary car is not added to the player's cars, which still hold only the
            // starter.
            Assert.DoesNotContain(AppRunner.CarInfo.Owned, Player.UnlockedCars);
            Assert.Single(Player.UnlockedCars);
            // A valet start needs no fuel and takes none from the customer's car.
            Assert.Equal(10, AppRunner.CarInfo.Owned.CurrentFuel);
            Run("move Stage/PlayerCar 0 0 1");
            Park();
            Run("seconds 6");
            Assert.Equal(GameRunInfo.ParkActionType.Parked, Finish.ParkAction);
            Assert.Equal(5, Player.OwnedCoins);

            Go("send AppGameGui/GameGui/WindowFinish BtnFinish");
            // Finishing the mission restores the selection and the player's own car.
            Assert.Equal(before, (Runner.GameMode, Runner.Car, Runner.Stage, Runner.Level));
            Assert.Same(Player.UnlockedCars[0], AppRunner.CarInfo.Owned);
            // The next work time is kept: after a restart the icon still waits for it.
            Play.Start(folder);
            Go(Icon);
            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
        }

        /// <summary>
        /// The bonus shown is 2 stars for each day of the streak before the job, up to 30: 3 days
        /// give 6, 20 days give 40, capped at 30. A two-day gap resets the streak to 1 and shows no
        /// bonus. A same-day job leaves the streak at 3.
        /// </summary>
        [Theory]
        // Calendar days since the last job, the streak then; the streak after, the bonus paid now (2 a day, at most 30).
        [InlineData(0, 3, 3, 6)]
        [InlineData(1, 3, 4, 6)]
        [InlineData(2, 3, 1, 0)]
        [InlineData(1, 20, 21, 30)]
        public void AValetJobADayAfterTheLastAddsToTheStreakALaterOneStartsItAgainAndTheNextWorkIsHoursAway(int days, int streak, int streakAfter, int bonus)
        {
            Play.StartToMainMenu();
            Player.ValetParking.LastWork = DateTime.Now.AddDays(-days);
            Player.ValetParking.CurrentStreak = (ushort)streak;
            Player.ValetParking.NextWork = DateTime.Now.AddSeconds(-1);
            Go("seconds 1", Icon);
            Assert.Contains($"Value4: {bonus} / 30", Run("print AppMenu/ValetParking"));

            Go("send AppMenu/ValetParking BtnStartMission");
            Assert.Equal(streakAfter, Player.ValetParking.CurrentStreak);
            // Starting a mission sets the next work between 3590 and 14400 seconds from now.
            Assert.InRange(Player.ValetParking.NextWork.Value, DateTime.Now.AddSeconds(3590), DateTime.Now.AddSeconds(14400));
        }
    }
}
