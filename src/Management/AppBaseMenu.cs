/*
 * Base component for menu scenes. Awake prepares the NGUI root and the shared UI statics, then
 * builds MainMenuManagers, which finds the scene's AppRunner and ProfileManager and loads the
 * player's profile. The result is published as UserInterfaceHelper.Managers, which the ad bridge
 * reads for the runner and the player profile.
 */
using Base;
using Profiles;
using UnityEngine;
using UserInterface;

namespace Management
{
    public abstract class AppBaseMenu : BaseBehaviour
    {
        public GameObject GuiRoot;

        public Camera GuiCamera;

        public int PixelPerfectWidth;
       
        public AudioClip SoundClick;

        public AudioClip SoundError;

        public AudioClip SoundBack;

        public MainMenuManagers Managers
        {
            get;
            protected set;
        }

        protected bool BackButtonClicked
        {
            get;
            set;
        }

        protected virtual void PlayerOnLevelUp(LevelUpEventArgs e)
        {
        }

        private void Awake()
        {
            GuiRoot.SetActive(true);
            GuiCamera.clearFlags = CameraClearFlags.Depth;
            UserInterface.UserInterfaceHelper.NguiRoot = GuiRoot.GetComponent<UIRoot>();
            UserInterface.UserInterfaceHelper.PixelPerfectWidth = PixelPerfectWidth;
            // Height follows the screen's aspect ratio and is kept even; for example, width 1024
            // on a 1366x768 screen gives 575.7, floored to 575, then lowered to 574.
            var pixelPerfectHeight = Mathf.FloorToInt(1f * PixelPerfectWidth / Screen.width * Screen.height);
	        if (pixelPerfectHeight % 2 == 1)
		        pixelPerfectHeight -= 1;
            UserInterface.UserInterfaceHelper.NguiRoot.manualHeight = pixelPerfectHeight;
            UserInterface.UserInterfaceHelper.SoundClick = SoundClick;
            UserInterface.UserInterfaceHelper.SoundError = SoundError;
            UserInterface.UserInterfaceHelper.SoundBack = SoundBack;
            // Built last, after the root and sounds are set; its constructor initializes profiles
            // and copies game state into the runner.
            Managers = new MainMenuManagers(this);
            UserInterface.UserInterfaceHelper.Managers = Managers;
            NGUITools.soundVolume = 1f;
        }

        /// <summary>
        /// Only sets the flag; nothing in this class clears it.
        /// </summary>
        public void BackClick()
        {
            BackButtonClicked = true;
        }
    }

    public class MainMenuManagers
    {
        public AppBaseMenu Menu;

        /// <summary>
        /// Looks up both components by type, initializes profiles with the runner's game version,
        /// and for an AppMenu restores the runner's car, mode, stage and level from the player's
        /// last game.
        /// </summary>
        public MainMenuManagers(AppBaseMenu menu)
        {
            Menu = menu;
            Runner = UnityEngine.Object.FindObjectOfType(typeof(AppRunner)) as AppRunner;
            Profiles = UnityEngine.Object.FindObjectOfType(typeof(ProfileManager)) as ProfileManager;
            if (Runner == null || Profiles == null)
                UnityEngine.Debug.LogError("Couldn't find required components (AppRunner or ProfileManager)!");
            Profiles.Initialize(Runner.GameVersion);
            if (menu is AppMenu)
            {
                Runner.Car = Profiles.Player.LastGame.Car;
                Runner.GameMode = (AppRunner.GameModeType)Profiles.Player.LastGame.GameMode;
                Runner.Stage = (AppRunner.StageType)Profiles.Player.LastGame.Stage;
                Runner.Level = Profiles.Player.LastGame.Level;
            }
            // Car info is refreshed from the player for every game mode except valet parking.
            if (Runner.GameMode != AppRunner.GameModeType.ValetParking)
                Runner.UpdateCarInfo(Profiles.Player);
        }

        /// <summary>
        /// These return null when Menu is of the other type.
        /// </summary>
        public AppMenu AppMenu
        {
            get { return Menu as AppMenu; }
        }

        public AppGameGui AppGameGui
        {
            get { return Menu as AppGameGui; }
        }

        public AppRunner Runner
        {
            get;
            private set;
        }

        public ProfileManager Profiles
        {
            get;
            private set;
        }
    }
}
