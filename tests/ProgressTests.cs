/*
 * Drives the running game through text commands to check progress features: achievements reaching
 * the saved profile and the achievements screen, experience raising the level and paying its
 * rewards, welcome-back payouts, the profile and information screens, the rating windows, and the
 * Facebook and plus-one buttons. Each test starts a fresh profile folder through Play. The helpers
 * read the saved player.pref back with Byte encryption. Restart quits, edits that saved profile
 * and starts again, so time away or play time can be simulated without waiting. Run returns only
 * the output of its last command, so several commands can be chained and the printed screen taken
 * at the end.
 */
using System;
using System.IO;
using System.Linq;
using Management;
using Plugins.Google.Android;
using Profiles;
using Utils;
using Xunit;
using static UserInterface.UserInterfaceHelper;
using Achi = Management.AppRunner.AchievementsTypes;
using Starter = Management.AppRunner.RatingSystemStarterType;

namespace Tests
{
    /// <summary>Achievements, level-up, welcome back, profile, information, rating, Facebook (jobs 9-12).</summary>
    public class ProgressTests
    {
        /// <summary>
        /// Where the saved player profile lives inside a started game's folder; Saved and Restart
        /// both rely on this path.
        /// </summary>
        static string Pref(string folder) => Path.Combine(folder, "profile", "player.pref");
        static ProfilePlayer Saved(string folder) => Serializer.Load<ProfilePlayer>(Pref(folder), Serializer.EncryptionType.Byte);
        static ProfilePlayer Player => Play.Profiles.Player;
        /// <summary>
        /// ToList runs every command in order before Last returns the output of the final one.
        /// </summary>
        static string Run(params string[] commands) => commands.Select(Play.Run).ToList().Last();

        /// <summary>Quits, changes the saved profile as time away would, and starts again.</summary>
        static void Restart(string folder, Action<ProfilePlayer> change)
        {
            // Quitting first makes the game write its profile, so the loaded file holds the
            // current state; the edited profile is saved back before Start so the new session
            // reads it.
            Play.Run("quit");
            var player = Saved(folder);
            change(player);
            Serializer.Save(player, Pref(folder), Serializer.EncryptionType.Byte);
            Play.Start(folder);
        }

        /// <summary>
        /// Credits one Time Attack park result with no car, passing the stars, coins, experience
        /// and distance straight to ActionPark.
        /// </summary>
        static void Park(int stars, int coins, int xp, float distance = 0) =>
            Play.Profiles.ActionPark(stars, coins, xp, distance, AppRunner.GameModeType.TimeAttack, (byte)AppRunner.CarType.None);

        [Fact]
        public void AReachedAchievementIsSavedToastedAndListedUntilSeen()
        {
            var folder = Play.StartToMainMenu();
            AppRunner.Achieve(Achi.TutorialDone); // as finishing the tutorial stage does
            // Two frames let the achievement be saved and its toast shown before the asserts.
            Run("frames 2");
            var toast = Play.Menu.Toolbar.Achievements;
            Assert.True(toast.Parent.activeSelf);
            Assert.Equal(("Newbie", "trophy_done"), (toast.Title.text, toast.Trophy.spriteName));
            // Id 0 is the Newbie achievement just reached; its first step has index 0, and it
            // stays unseen until the screen is opened.
            Assert.Contains(Saved(folder).Achievements, a => a.Id == 0 && a.Progress == 0 && !a.HaveSeen);

            var screen = Run("click AppMenu/MainMenu/InterfaceObject/BtnAchievments", "seconds 2", "print AppMenu/Achievements");
            // The total counts every step of every configured achievement, so one reached step
            // reads 1 over that sum.
            Assert.Contains("TotalAchi: 1/" + Play.Menu.Managers.Runner.Config.Achievements.Sum(a => a.Progress.Length), screen);
            Assert.Contains("Achievement00/Stars0 [star_on]", screen);
            Assert.Contains("Achievement02/Completed: 0/50", screen);
            // Opening the screen marks every saved achievement as seen.
            Assert.All(Saved(folder).Achievements, a => Assert.True(a.HaveSeen));
        }

        [Fact]
        public void EachReachedStepIsKeptOnceUpToTheFirstStepNotReached()
        {
            var folder = Play.StartToMainMenu();
            Play.Profiles.ActionEarn(0, 250); // coin steps 50, 200, 1000
            // With 250 coins the steps at 50 and 200 are reached and the one at 1000 is not;
            // TotalCoins is passed twice and the calls repeat before and after frames pass, yet
            // each step must be kept once.
            AppRunner.Achieve(Achi.TotalCoins, Achi.Shopping, Achi.TotalCoins);
            AppRunner.Achieve(Achi.TotalCoins, Achi.Shopping);
            Run("frames 2");
            AppRunner.Achieve(Achi.TotalCoins, Achi.Shopping);
            Run("frames 2");
            var kept = Saved(folder).Achievements.Select(a => (a.Id, a.Progress)).OrderBy(a => a);
            // Achievement 3 keeps steps 0 and 1 (the 50 and 200 coin steps), and achievement 19
            // keeps step 0, with no duplicates from the repeated calls.
            Assert.Equal(new[] { (3, 0), (3, 1), (19, 0) }, kept);
        }

        [Fact]
        public void ExperienceRaisesTheLevelPaysTheRewardAndTheGiftsGiveTheirRewards()
        {
            Play.StartToMainMenu();
            Park(0, 0, 350); // steps of 100 and 200: level 1 to 3
            Assert.Contains("Title: LEVEL 3", Run("seconds 2", "print AppMenu/LevelUp"));
            Assert.Equal(3, Player.PlayerLevel);
            Run("send AppMenu/LevelUp BtnGetRewardClick");
            Assert.Equal(2 + 3, Player.OwnedCoins);

            var f = Player.UnlockedFeatures;
            // Sums every currency and free feature a gift can add, so any gift shows as a rise
            // whatever it gives.
            Func<int> gifts = () => Player.OwnedStars + Player.OwnedCoins + f.FreeFlashbacks + f.FreeRefuels + f.FreeRepairs + f.FreeSkipLevel;
            // Reseeding with the current game time gives the same number the game draws at this
            // moment.
            Func<int> draw = () => { UnityEngine.Random.seed = (int)UnityEngine.Time.time; return UnityEngine.Random.Range(0, 100); };
            // Each gift is pressed once, and the gift total must rise after it.
            for (var gift = 1; gift <= 2; gift++)
            {
                var before = gifts();
                while (gift == 1 && draw() is < 50 or >= 60)
                    Run("seconds 1"); // the first gift's own draw (seeded with the second) lands in 50-59
                Run("send AppMenu/LevelUp BtnGift" + gift);
                Assert.True(gifts() > before);
                // Three seconds let the gift finish before the next press or the final scene
                // check.
                Run("seconds 3");
            }
            // After both gifts the level-up window hands back to the main menu.
            Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
        }

        /// <summary>
        /// Three ways the last quit date is set back before a restart.
        /// </summary>
        public enum Away { JustNow, SinceYesterday, LongerThanWelcomeBackHours }

        [Theory]
        [InlineData(Away.JustNow, 0, 0)]
        [InlineData(Away.SinceYesterday, 5, 0)]
        [InlineData(Away.LongerThanWelcomeBackHours, 0, 20)]
        public void WelcomeBackPaysCoinsAfterLongAwayAndStarsOnANewDayOnce(Away away, int stars, int coins)
        {
            var folder = Play.StartToMainMenu();
            var hours = Play.Menu.Managers.Runner.Config.Settings.Economy.WelcomeBackHours;
            // JustNow quits at the present moment; SinceYesterday one second before today's
            // midnight, which is a new day but not long ago; the third case one hour beyond the
            // configured welcome-back hours.
            Restart(folder, p => p.LastGame.QuitDate = away == Away.JustNow ? DateTime.Now
                : away == Away.SinceYesterday ? DateTime.Today.AddSeconds(-1) : DateTime.Now.AddHours(-hours - 1));
            // With nothing owed the game goes straight to the main menu; otherwise the
            // welcome-back window shows stars and coins as one sum, e.g. SinceYesterday reads
            // "CoinsLabel: 5".
            if (stars + coins > 0)
            {
                Assert.Equal(SceneType.WelcomeBack, Play.Menu.ActiveScene);
                Assert.Contains("CoinsLabel: " + (stars + coins), Run("print AppMenu/WelcomeBack"));
                Run("send AppMenu/WelcomeBack BtnGetRewardClick", "seconds 2");
            }
            // The balance is checked on this start and again after a quit and restart, so a second
            // payout would fail the second pass.
            for (var start = 0; start < 2; start++, Play.Run("quit"), Play.Start(folder))
            {
                Assert.Equal(SceneType.MainMenu, Play.Menu.ActiveScene);
                Assert.Equal((stars, coins), (Player.OwnedStars, Player.OwnedCoins));
            }
        }

        [Fact]
        public void ProfileShowsTheStatisticsAndInformationTheBundleVersion()
        {
            Play.StartToMainMenu();
            // A distance of 3218 prints as 3.22 KM and 2.00 MI (3.218 / 1.609), so ActionPark
            // takes it in metres.
            Park(3, 10, 0, 3218);
            var screen = Run("click AppMenu/MainMenu/InterfaceObject/BtnProfile", "seconds 2", "print AppMenu/Profile");
            foreach (var label in new[] { "TimeAttackWon: 1", "StarsWon: 3", "CoinsWon: 10", "DistanceDriven: 2.00 MI\n3.22 KM", "GameCompleted: 0.00%", "CarsUnlocked: 0/" })
                Assert.Contains(label, screen);
            // back returns to the main menu before the Information screen is opened; its version
            // line comes from the runner's BundleVersion.
            screen = Run("back", "seconds 2", "click AppMenu/MainMenu/InterfaceObject/BtnInformation", "seconds 2", "print AppMenu/Information");
            Assert.Contains("Version: " + Play.Menu.Managers.Runner.BundleVersion, screen);
        }

        [Fact]
        public void StartersAttemptsAndPlayTimeOpenTheRatingWindowsAndEachAnswerSetsTheProfile()
        {
            var folder = Play.StartToMainMenu();
            Restart(folder, p => p.Statistics.Totals.TimeInGame = 600); // ten minutes played
            var rating = Play.Menu.Rating;
            // Fires a rating starter, waits two seconds and reports whether the rating window
            // opened.
            bool Asked(Starter starter) { AppRunner.Rate(starter); Run("seconds 2"); return Play.Menu.Rating.IsVisible; }

            Assert.False(Asked(Starter.FacebookConnect)); // not an activator
            // 150 experience raises the level; taking the reward and the first gift then opens the
            // rating window on its Like question.
            Park(0, 0, 150);
            Run("seconds 2", "send AppMenu/LevelUp BtnGetRewardClick", "send AppMenu/LevelUp BtnGift1", "seconds 3");
            Assert.True(rating.IsVisible && rating.Like.Holder.activeSelf);
            // Answering no to Like moves to the survey; refusing the survey ends the attempt,
            // saved as disliked with one attempt used.
            Run("send AppMenu/Rating BtnLikeNo");
            Assert.True(rating.Survey.Holder.activeSelf);
            Run("send AppMenu/Rating BtnSurveyNo", "seconds 2");
            Assert.Equal((true, 1), (Saved(folder).RatingDidintLike, (int)Saved(folder).RatingAttempts));
            Assert.False(Asked(Starter.LevelUp)); // the next attempt is TimeBetweenAttempts later

            // Thirty more minutes of play time are enough here for a second attempt.
            Restart(folder, p => p.Statistics.Totals.TimeInGame += 30 * 60);
            Assert.True(Asked(Starter.UnlockCar));
            Assert.True(Play.Menu.Rating.Rate.Holder.activeSelf); // no Like window after the first attempt
            Run("send AppMenu/Rating BtnRateYes", "seconds 2");
            // Agreeing to rate calls the Android bridge once, marks rating completed and closes
            // the window.
            Assert.Equal(1, GoogleAndroid.RateCount);
            Assert.True(Saved(folder).RatingCompleted);
            Assert.True(Play.Menu.MainMenu.IsVisible && !Play.Menu.Rating.IsVisible);

            // Three attempts with rating not completed: the starter no longer opens the window.
            Restart(folder, p => { p.RatingCompleted = false; p.RatingAttempts = 3; });
            Assert.False(Asked(Starter.UnlockCar)); // attempts used up: the main menu offers it
            Assert.True(Play.Menu.MainMenu.Rate.activeSelf);
            Run("send AppMenu/MainMenu BtnRate");
            // The main menu's Rate button also goes through the bridge and sets rating completed.
            Assert.Equal((true, 1), (Player.RatingCompleted, GoogleAndroid.RateCount));
        }

        [Fact]
        public void FacebookAndPlusOneButtonsWorkAsTheirBridgesProvide()
        {
            var folder = Play.StartToMainMenu();
            var facebook = Play.Menu.Facebook;
            // Without a login the Facebook screen shows the login button and its coin reward text.
            Run("send AppMenu/Facebook BtnFacebook");
            Assert.True(facebook.LoginButton.activeSelf && !facebook.LoggedInPanel.activeSelf);
            Assert.Equal("Log in and get 10 coins", facebook.LoginReward.text);
            // Refusing the permission is saved as STORY_REJECTED.
            Run("send AppMenu/FacebookPermission BtnPermissionNo");
            Assert.Equal(AppFacebooks.STORY_REJECTED, Saved(folder).FacebookStory);

            // The first plus-one press only sets the check flag; the 10 coins and the single
            // bridge call come after the app resumes and the button is pressed again.
            Run("send AppMenu/MainMenu BtnPlusOne");
            Assert.True(Saved(folder).GooglePlusOneCheck);
            Run("send AppMenu/MainMenu OnApplicationPause False", "send AppMenu/MainMenu BtnPlusOne");
            Assert.Equal((10, 1), (Player.OwnedCoins, GoogleAndroid.RateCount));
        }
    }
}
