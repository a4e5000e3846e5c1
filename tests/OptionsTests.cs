/*
 * Checks that changes on the options screen reach options.pref only when the screen closes, and
 * that a restart from the same folder applies them to sound, music, language and the in-game
 * controls layout. A second test uses the developer unlock after buying a car and checks which
 * stages it completes.
 */
using System.IO;
using System.Linq;
using Profiles;
using UserInterface;
using Utils;
using Xunit;

namespace Tests
{
    /// <summary>The options screen (job 11): saved to options.pref when it closes, applied at the next start.</summary>
    public class OptionsTests
    {
        /// <summary>
        /// Each command is followed by two seconds. ToList runs them all before Last returns the
        /// output of the final command together with its wait.
        /// </summary>
        static string Run(params string[] commands) => commands.Select(c => Play.Run(c) + Play.Run("seconds 2")).ToList().Last();

        [Fact]
        public void ChangedOptionsAreSavedWhenTheScreenClosesAndAppliedAtTheNextStart()
        {
            var folder = Play.StartToMainMenu();
            // The options file lives under the profile folder of this start.
            var file = Path.Combine(folder, "profile", "options.pref");
            Run("click AppMenu/MainMenu/InterfaceObject/BtnSettings");
            // Each message toggles one option, so Notifications goes from on to off.
            foreach (var option in new[] { "MuteSound", "MuteMusic", "Tilt", "InvertLayout", "Notifications" })
                Play.Run("send AppMenu/Options Option" + option);
            Play.Menu.Options.LanguageMenu.value = "lang_pl";
            Play.Menu.Options.LayoutAlpha.value = 0.5f;
            // While the screen is open, the file still holds the old value.
            Assert.False(Serializer.Load<ProfileOptions>(file, Serializer.EncryptionType.Byte).Sound.MuteSound);

            // Closing the screen is what writes the file.
            Run("back");
            var saved = Serializer.Load<ProfileOptions>(file, Serializer.EncryptionType.Byte);
            Assert.True(saved.Sound.MuteSound && saved.Sound.MuteMusic && saved.Controls.TiltSteering && saved.Graphics.InvertLayout);
            Assert.Equal((false, "lang_pl"), (saved.ShowNotifications, saved.Language));

            // Quit and start again on the same folder, so the options are read back from disk.
            Play.Run("quit");
            Play.Start(folder);
            // Muted sound shows as a volume of 0.
            Assert.Equal(0f, NGUITools.soundVolume);
            Assert.False(Play.Menu.MenuMusic.isPlaying);
            Assert.Equal("lang_pl", Localization.instance.currentLanguage);
            var screen = Run("click AppMenu/MainMenu/InterfaceObject/BtnSettings", "print AppMenu/Options");
            foreach (var box in new[] { "MuteSound [checkbox_on]", "TiltSteering [checkbox_on]", "InvertLayout [checkbox_on]", "Notifications [checkbox_off]" })
                Assert.Contains("Options/InterfaceObject/" + box, screen);

            // Drive: ControlsHelper takes the mirrored layout and hides the wheel for tilt steering.
            Run("back", "send AppMenu/MainMenu BottomButtonClick CarPicker",
                "click AppMenu/CarPicker/InterfaceObject/Tiles0/Button",
                "send AppMenu/GarageMenu/UnlockPanel BtnUnlockClick", "send AppMenu/GarageMenu/UnlockWindow BtnUnlockOk",
                "send AppMenu/MainMenu BottomButtonClick GameModePicker", "send AppMenu/GameMode GameModeTa",
                "send AppMenu/Scene BtnStage AppMenu/Scene/InterfaceObject/Grid/Item_1",
                "send AppMenu/LevelPicker TileSelect AppMenu/LevelPicker/InterfaceObject/Table/Level_1", "seconds 3",
                "send AppGameGui/GameGui/WindowStartTa BtnStart");
            var controls = UnityEngine.Object.FindObjectOfType<ControlsHelper>();
            // With the mirrored layout, the inverted holder is the interface object in use.
            Assert.Same(controls.ControlsInverted.MainHolder, controls.InterfaceObject);
            Assert.True(controls.InterfaceObject.activeSelf && !controls.SteeringWheel.gameObject.activeSelf);
            // The wheel shares the brakes' parent, which is checked here.
            Assert.Same(controls.SteeringWheel.transform.parent, controls.Brakes.transform.parent);
            // The layout alpha holds when the controls show again after a pause.
            Run("back", "send AppGameGui/Pause BtnResume");
            // The layout alpha of 0.5 holds on both pedals after the pause.
            Assert.Equal((0.5f, 0.5f), (controls.Accelerator.Sprite.color.a, controls.Brakes.Sprite.color.a));
        }

        [Fact]
        public void TheDevelopersUnlockCompletesEachStageOnceForThePickedCar()
        {
            Play.StartToMainMenu();
            // Enough currency to unlock the second car.
            Play.Profiles.ActionEarn(1000, 1000);
            Run("click AppMenu/MainMenu/InterfaceObject/BtnGarage", "click AppMenu/GarageMenu/BtnCars", "click AppMenu/CarPicker/InterfaceObject/Tiles1/Button",
                "send AppMenu/GarageMenu/UnlockPanel BtnUnlockClick", "send AppMenu/GarageMenu/UnlockWindow BtnUnlockOk",
                "send AppMenu/Options BtnDevUnlockAll", "send AppMenu/Options BtnDevUnlockAll");
            var stages = Play.Profiles.Player.CompletedStages;
            Assert.Equal(5, stages.Count);
            // The unlock is sent twice, yet there are 5 stages, each completed once and each with
            // the picked car.
            Assert.All(stages, s => Assert.Equal((byte)Management.AppRunner.CarType.Martini, s.Car));
        }
    }
}
