/*
 * Unit checks on the lower layers. They cover Serializer's byte and plain profile files, the
 * account check that moves an old profile aside at start, Encryption's round trip and MD5, and the
 * JSON extension methods. They also cover the maze generator and solver and BaseBehaviour's time
 * formats. The account test starts the game twice; it edits the shared Inspector device data and
 * restores it in finally.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Base;
using Newtonsoft.Json.Linq;
using Plugins;
using Profiles;
using Utils;
using Xunit;
using static UserInterface.UserInterfaceHelper;

namespace Tests
{
    /// <summary>The base classes the jobs rest on: profile files, the server's encryption and JSON, the maze, time formats.</summary>
    public class BaseTests
    {
        [Fact]
        public void ProfilesAreSavedInTheByteEncodingAndReadBackEitherWay()
        {
            var file = Path.Combine(Play.NewFolder(), "player.pref");
            Serializer.Save(new ProfilePlayer { OwnedCoins = 1234, PlayerLevel = 7 }, file, Serializer.EncryptionType.Byte);

            // Reading the raw file as UTF-8 shows that the byte encoding does not store the number
            // as plain text. The next two lines read it back, once by path and once from the
            // bytes.
            Assert.DoesNotContain("1234", Encoding.UTF8.GetString(File.ReadAllBytes(file)));
            Assert.Equal(1234, Serializer.Load<ProfilePlayer>(file, Serializer.EncryptionType.Byte).OwnedCoins);
            Assert.Equal(7, Serializer.LoadFromBinary<ProfilePlayer>(File.ReadAllBytes(file)).PlayerLevel);
            Serializer.Save(new ProfileOptions { Language = "lang_x" }, file, Serializer.EncryptionType.None);
            Assert.Equal("lang_x", Serializer.LoadFromText<ProfileOptions>(File.ReadAllText(file), Serializer.EncryptionType.None).Language);
            // ThrowsAny passes for any exception type, so this only requires that loading a
            // missing file fails.
            Assert.ThrowsAny<System.Exception>(() => Serializer.Load<ProfilePlayer>(file + ".missing", Serializer.EncryptionType.Byte));
        }

        [Theory]
        // A device with no accounts keys its profile by the device id, and keeps it.
        [InlineData(new string[0], new string[0], SceneType.MainMenu)]
        [InlineData(new[] { "player@localhost" }, new[] { "someone@else" }, SceneType.TutorialWindow)]
        public void AProfileOfAnotherAccountIsMovedAsideAndANewOneBegins(string[] before, string[] after, SceneType shown)
        {
            var device = Host.Scenes.Inspector["Device"];
            var accounts = device["Emails"];
            try
            {
                device["Emails"] = new JArray(before);
                var folder = Play.StartToMainMenu();
                Play.Run("quit");
                device["Emails"] = new JArray(after);
                Play.Start(folder);

                // Empty account lists keep the profile and show the main menu. A changed account
                // shows the tutorial and leaves the old profile at profile1/player.pref.
                Assert.Equal(shown, Play.Menu.ActiveScene);
                Assert.Equal(shown == SceneType.TutorialWindow, File.Exists(Path.Combine(folder, "profile1", "player.pref")));
            }
            finally
            {
                // Restores the original account list even when an assertion fails, since the
                // Inspector data is shared by every test.
                device["Emails"] = accounts;
            }
        }

        [Fact]
        public void ServerMessagesAreEncryptedBothWaysAndJsonKeepsNestingAndNumbers()
        {
            const string key = "0123456789abcdef0123456789abcdef", iv = "fedcba9876543210";
            var sent = Encryption.Encrypt("{\"a\":1}", key, iv);
            Assert.NotEqual("{\"a\":1}", sent);
            Assert.Equal("{\"a\":1}", Encryption.Decrypt(sent, key, iv));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Encryption.Md5Sum("abc"));

            var json = new Dictionary<string, object> { { "n", 5 }, { "f", 1.5 }, { "l", new List<object> { new Dictionary<string, object> { { "t", 2 } } } } }.toJson();
            var back = json.dictionaryFromJson();
            // JSON numbers come back as long for integers and as double for fractions, hence 5L,
            // 1.5 and 2L.
            Assert.Equal(5L, back["n"]);
            Assert.Equal(1.5, back["f"]);
            Assert.Equal(2L, ((Dictionary<string, object>)((List<object>)back["l"])[0])["t"]);
            Assert.Equal(3L, "[{\"a\":3}]".listFromJson().Cast<Dictionary<string, object>>().Single()["a"]);
        }

        [Fact]
        public void TheMazeIsOnePathThroughEveryCellAndItsSolutionLeadsCellByCell()
        {
            var maze = new Labirynth.Maze();
            var cells = maze.GenerateMaze(5, 4, 0);
            // Bit 1 and bit 2 mark the passages north and west of a cell: a maze of 20 cells, all joined once, has 19.
            var passages = cells.Cast<byte>().Sum(c => (c & 1) + ((c & 2) >> 1));
            Assert.Equal(19, passages);

            var path = maze.Solve(4, 0, 0, 3);
            // Both endpoints are sorted before the comparison, so the path may run in either
            // direction.
            Assert.Equal(new[] { (0, 3), (4, 0) }, new[] { path.First(), path.Last() }.Select(c => (c.x, c.y)).OrderBy(c => c));
            Assert.All(path.Zip(path.Skip(1)), s => Assert.Equal(1, System.Math.Abs(s.First.x - s.Second.x) + System.Math.Abs(s.First.y - s.Second.y)));
        }

        [Fact]
        public void TimesAreFormattedForTheirLabels()
        {
            // Traced: 83.456 s is 1 min 23.456 s, shown to hundredths as 01:23.46. For 95.7 s only
            // whole seconds are kept, giving 01:35 and not 01:36. 3720 s is 1 h 2 min, shown as
            // 01:02, and 3725 s adds 5 s for 01:02:05.
            Assert.Equal("01:23.46", BaseBehaviour.FormatTime(83.456f));
            Assert.Equal("01:35", BaseBehaviour.FormatTimeSeconds(95.7f));
            Assert.Equal("01:02", BaseBehaviour.FormatTimeMinutes(3720));
            Assert.Equal("01:02:05", BaseBehaviour.FormatTimeHoursMinutesSeconds(3725));
        }
    }
}
