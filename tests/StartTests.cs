using System.IO;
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
            Play.Run("seconds 3");

            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
            Assert.Contains("CurrencyLabel: [*] 0  [@] 0", Play.Run("print"));
            Assert.True(File.Exists(Path.Combine(folder, "profile", "player.pref")));
        }
    }
}
