/*
 * Runs the free ride start screen. On Start it hides the interface and moves it to a local height
 * of 600. Each time it is shown, it refreshes the start button, passing true when
 * UnlimitedFuelRepairSeconds is zero or less. Refresh resets the DisablePosts power-up and updates
 * level progress from a saved level. The button handlers return to the garage menu, start the game
 * with this scene, or apply the power-up.
 */
using System.Collections;

namespace UserInterface
{
    /// <summary>
    /// Helper class for starting freeride game.
    /// </summary>
    public class FreeRideStartHelper : UserInterfaceHelper
    {
        public GameGuiLevelProgress LevelProgress;
        public GameGuiPowerUp DisablePosts;
        public GameGuiStartButton StartButton;

        private void Start()
        {
            InterfaceObject.SetActive(false);
            InterfaceObject.transform.localPosition = new UnityEngine.Vector3(0f, 600f, 0f);
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                StartButton.Refresh(Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds <= 0);
            }
            
            yield return StartCoroutine(base.Show(visible));
        }

        public void Refresh(Profiles.ProfilePlayerLevel savedLevel)
        {
			Managers.AppGameGui.GameGui.ResetPowerUp(DisablePosts);
            // The shown progress is the saved ProgressPoints divided by 3.
            LevelProgress.Refresh(savedLevel.ProgressPoints / 3);
        }

        private void BtnMainMenu(UnityEngine.GameObject button)
        {
            // Makes the garage the scene to open and clears the second initial scene before
            // returning to the menu.
            Managers.Runner.InitialScene = UserInterfaceHelper.SceneType.Garage;
            Managers.Runner.InitialScene2 = UserInterfaceHelper.SceneType.None;
            StartCoroutine(BackToMenu());
        }

        private void BtnStart(UnityEngine.GameObject button)
        {
            Managers.AppGameGui.GameGui.StartGame(Scene);
        }

        private void PowerupDisablePosts()
        {
            Managers.AppGameGui.GameGui.PowerUp(DisablePosts);
        }
    }
}
