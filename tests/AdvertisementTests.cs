/*
 * Checks three ad rules by sending command strings to the running game. The AdMob banner shows on
 * the start window and the pause panel and hides during the race. A fullscreen ad appears before
 * the fourth start window of a series of runs. An empty marker file named after a network and an
 * ad type makes restarts turn that network off until a server ads_reset record clears it. Shown
 * ads are counted with InterstitialAd.ShowCount, a static counter read before and after steps.
 * xUnit disposes each test's instance once the test has run, so Dispose stops any server a test
 * started.
 */
using System;
using System.IO;
using System.Linq;
using Management;
using Management.Advertisement;
using Newtonsoft.Json.Linq;
using Xunit;
using static Tests.Play;
using Interstitial = GoogleMobileAds.Api.InterstitialAd;

namespace Tests
{
    /// <summary>Banners, fullscreen ads and the crash guard of the ad networks (job 20).</summary>
    public class AdvertisementTests : IDisposable
    {
        public void Dispose()
        {
            Play.StopServer();
        }

        private static bool Banner
        {
            // Single throws unless exactly one AdMob wrapper is registered.
            get { return AppAdvertisement.GetInstance().Wrappers.OfType<AdMobWrapper>().Single().IsVisible; }
        }

        /// <summary>A new player unlocks the first car and picks Time Attack, the stage, level 1: the start window.</summary>
        private static void ToTheStartWindow()
        {
            Play.StartToMainMenu();
            Go("send AppMenu/MainMenu BottomButtonClick CarPicker");
            Go("click AppMenu/CarPicker/InterfaceObject/Tiles0/Button");
            Go("send AppMenu/GarageMenu/UnlockPanel BtnUnlockClick");
            Go("send AppMenu/GarageMenu/UnlockWindow BtnUnlockOk");
            Go("send AppMenu/MainMenu BottomButtonClick GameModePicker");
            Go("send AppMenu/GameMode GameModeTa");
            Go("send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_1");
            Go("send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_1");
        }

        [Fact]
        public void TheBannerShowsOnTheStartWindowAndPauseOnly()
        {
            ToTheStartWindow();
            Assert.True(Banner);
            Go("send AppGameGui/GameGui/WindowStartTa BtnStart");
            Assert.False(Banner);
            // Back during the race opens the pause panel, where the banner is expected again.
            Go("back");
            Assert.Contains("panels: Pause", Play.Run("print"));
            Assert.True(Banner);
            Go("send AppGameGui/Pause BtnResume");
            Assert.False(Banner);
        }

        [Fact]
        public void AFullscreenAdShowsAfterFullscreenFrequencyStartWindowsFollowingAPark()
        {
            ToTheStartWindow();
            var shown = Interstitial.ShowCount;
            var counts = new int[4];
            for (var window = 0; window < 4; window++)
            {
                // The count is sampled before each start, so counts[i] is the number of ads shown
                // over the first i runs. The expected 0, 0, 0, 1 means the ad came after the third
                // retry and before the fourth start window.
                counts[window] = Interstitial.ShowCount - shown;
                Go("send AppGameGui/GameGui/WindowStartTa BtnStart");
                Go("move Stage/PlayerCar 0 0 15");
                Go("send AppGameGui/GameGui/WindowFinish BtnRetry");
            }

            Assert.Equal(new[] { 0, 0, 0, 1 }, counts);
            Assert.Contains("WindowStartTa", Play.Run("print"));
        }

        [Fact]
        public void ANetworkThatCrashedIsSwitchedOffAndOnAgainAfterItsTime()
        {
            var folder = Play.StartToMainMenu();
            var shown = Interstitial.ShowCount;
            // Back from the first screen shows one fullscreen ad, the baseline the crash case is
            // compared with.
            Go("back");
            Assert.Equal(shown + 1, Interstitial.ShowCount);
            Play.Run("quit");

            // The game died inside AdMob's fullscreen call: its marker file is left behind.
            var marker = Path.Combine(folder, "profile", "a_" + (int)AppAdvertisement.AdNetworkType.AdMob + "_" + (int)AppAdvertisement.AdType.Fullscreen);
            File.Create(marker).Dispose();
            // Two restarts, each pressing back and then quitting. No ad may show in either, and
            // afterwards the marker is gone and the profile holds a disabled record for network 8,
            // ad type 1.
            for (var start = 0; start < 2; start++)
            {
                Play.Start(folder);
                Go("back");
                Play.Run("quit");
            }

            Assert.False(File.Exists(marker));
            Assert.Equal(shown + 1, Interstitial.ShowCount);
            Assert.Contains(Play.Profiles.Player.Ads, a => a.AdNetwork == 8 && a.AdType == 1 && !a.Enabled);

            // The server resets the records of that network made before now.
            var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds() + 1;
            Host.Program.Server = Host.Program.StartServer(JObject.Parse("{'User': {'ads_reset': [{'v': 0, 'n': 8, 'd': " + now + "}]}}"));
            Play.Start(folder);
            Go("back");

            Assert.Equal(shown + 2, Interstitial.ShowCount);
            Assert.DoesNotContain(Play.Profiles.Player.Ads, a => a.AdNetwork == 8 && a.AdType == 1 && !a.Enabled);
        }
    }
}
