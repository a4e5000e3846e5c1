/*
 * Checks the first moments of a session: a fresh start opens the tutorial, and skipping it reaches
 * the main menu with empty currency and a saved profile; the back key moves each screen to its
 * parent; and quitting through the dialog saves the options and schedules notifications. Each test
 * drives the game through Play's text commands and reads the active scene between steps.
 */
using System.IO;
using System.Linq;
using Plugins.Google.Android;
using UnityEngine;
using Xunit;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    public class StartTests
    {
        [Fact]
        public void FirstStartOpensTheTutorialAndSkippingItReachesTheMainMenu()
        {
            var folder = Play.Start();
            Assert.Equal(SceneType.TutorialWindow, Play.Menu.ActiveScene);

            Play.Run("send AppMenu/TutorialWindow BtnSkipTutorial");
            // Three seconds let the tutorial close before the scene is read.
            Play.Run("seconds 3");

            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
            // Both currencies start at 0 on a new profile.
            Assert.Contains("CurrencyLabel: [*] 0  [@] 0", Play.Run("print"));
            Assert.True(File.Exists(Path.Combine(folder, "profile", "player.pref")));
        }

        [Fact]
        public void BackKeyLeadsFromEachScreenToItsParent()
        {
            Play.StartToMainMenu();
            // Runs a command and waits two seconds so the screen change finishes before the scene
            // is read.
            SceneType Step(string command)
            {
                Play.Run(command);
                Play.Run("seconds 2");
                return Play.Menu.ActiveScene;
            }

            Assert.Equal(SceneType.Garage, Step("click AppMenu/MainMenu/InterfaceObject/BtnGarage"));
            Assert.Equal(SceneType.CarPicker, Step("send AppMenu/GarageMenu BottomButtonClick CarPicker"));
            Assert.Equal(SceneType.Garage, Step("back"));
            Assert.Equal(SceneType.MainMenu, Step("back"));
            Assert.Equal(SceneType.Store, Step("click AppMenu/MainMenu/InterfaceObject/BtnStore"));
            Assert.Equal(SceneType.MainMenu, Step("back"));
            Assert.Equal(SceneType.Profile, Step("click AppMenu/MainMenu/InterfaceObject/BtnProfile"));
            Assert.Equal(SceneType.MainMenu, Step("back"));
            // Back on the main menu opens the quit dialog, and back again closes it.
            Assert.Equal(SceneType.Quit, Step("back"));
            Assert.Equal(SceneType.MainMenu, Step("back"));
        }

        [Fact]
        public void QuittingFromTheDialogSavesAndSchedulesTheNotifications()
        {
            var folder = Play.StartToMainMenu();
            Play.Run("back");
            Play.Run("seconds 2");
            Play.Run("send AppMenu/Quit BtnQuitYes");
            Play.Run("seconds 3");

            Assert.True(Engine.QuitRequested);
            Assert.NotEmpty(Play.Profiles.Options.Notifications);
            // Each code saved in the options must match a notification handed to the Android
            // bridge.
            Assert.All(Play.Profiles.Options.Notifications, code => Assert.Contains(GoogleAndroid.Notifications, n => n.Code == code));
            Assert.True(File.Exists(Path.Combine(folder, "profile", "options.pref")));
        }
    }
}
