/*
 * Drives the game's menu front end: a scene state machine that hides one UI panel and shows
 * another, plus a startup sequence that talks to the game server and applies what it returns.
 * Start kicks off Run. Run may await ServerLoadUser, and through it ServerLoadConfig. It then
 * handles first-of-session rewards and notifications, hands out server gifts, and ends in
 * RunContinue or the tutorial window. Panel changes go through the SwitchScenes coroutine, except
 * in QuitGame and SkipTutorialClose, which hide panels directly; the SwitchingScenes flag makes
 * switches run one at a time. ActiveScene, LastScene and BackToScene are the shared navigation
 * state that Update reads to decide where the back button leads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Plugins;
using Plugins.Google.Analytics;
using Plugins.Google.Android;
using UnityEngine;
using Utils;
using EventArgs = System.EventArgs;

namespace Management
{
    /// <summary>
    /// Holds a reference to each menu panel helper; each helper's Show(bool) coroutine is what
    /// SwitchScenes awaits to hide or show a scene.
    /// </summary>
    public class AppMenu : AppBaseMenu
    {
        /// <summary>
        /// Toggled opposite to the garage model throughout SwitchScenes: turned on when the model
        /// is hidden and off when the garage model is shown.
        /// </summary>
        public GameObject CameraDepthFix;
        /// <summary>
        /// Turned on only when the target scene is a store scene, CarMechanic, GameModePicker,
        /// StagePicker or StageLevels; every other target turns it off.
        /// </summary>
        public GameObject BlackScreenBackground;
        public WindowLoading LoadingWindow;
        /// <summary>
        /// Same window type as LoadingWindow, but used here for timed messages such as gift notices
        /// and the Facebook like reward.
        /// </summary>
        public WindowLoading MessageWindow;
        public UserInterface.BackgroundHelper Background;
        public UserInterface.ToolbarHelper Toolbar;
        public UserInterface.LevelPickerHelper LevelPicker;
        public UserInterface.LevelUpHelper LevelUp;
        public UserInterface.WelcomeBackHelper WelcomeBack;
        public UserInterface.TutorialWindowHelper TutorialWindow;
        public UserInterface.QuitHelper Quit;
        public UserInterface.RateHelper Rating;
        public UserInterface.FacebookPermissionHelper FacebookPermission;
        public UserInterface.MainMenuHelper MainMenu;
        public UserInterface.GarageHelper GarageMenu;
        public UserInterface.CustomizationHelper Customization;
        public UserInterface.CarPickerHelper CarPicker;
        public UserInterface.StoreHelper Store;
        public UserInterface.StorePageHelper StoreStars;
        public UserInterface.StorePageHelper StoreCoins;
        public UserInterface.StoreFreeOffersHelper StoreFreeOffers;
        public UserInterface.UpgradesHelper Upgrades;
        public UserInterface.MechanicHelper Mechanic;
        public UserInterface.CustomizationRepaintHelper CustomizationRepaint;
        public UserInterface.CustomizationRimsHelper CustomizationRims;
        public UserInterface.CustomizationPlatesHelper CustomizationPlates;
        public UserInterface.GameModeHelper GameMode;
        public UserInterface.SceneHelper Scene;
        public UserInterface.InformationHelper Information;
        public UserInterface.ProfileHelper Profile;
        public UserInterface.OptionsHelper Options;
        public UserInterface.AchievementsHelper Achievements;
        public UserInterface.ValetParkingHelper ValetParking;
        public UserInterface.FacebookHelper Facebook;

        /// <summary>
        /// Faded in by PlayMenuMusic and faded out by StopMenuMusic.
        /// </summary>
        public AudioSource MenuMusic;
        public static bool ForceFullScreenAdsAtNextTime = false;
        /// <summary>
        /// Set by ServerLoadUser when the server's bundle code is greater than the running build's
        /// bundle code.
        /// </summary>
        public static bool NewVersionIsAvailable = false;
        /// <summary>
        /// Read when switching to Quit; while it is true no fullscreen ad is offered in place of
        /// the quit panel.
        /// </summary>
        public bool QuitFullscreenAdAlreadyShown { get; set; }
        /// <summary>
        /// Set when a fullscreen ad is shown instead of the quit panel, so the next switch to Quit
        /// shows the panel rather than another ad; cleared once the quit panel path is taken.
        /// </summary>
        public bool BlockFullscreenAd { get; set; }
        /// <summary>
        /// True while a SwitchScenes coroutine runs; Update ignores input, and new switches wait,
        /// while it is set.
        /// </summary>
        public bool SwitchingScenes { get; private set; }
        /// <summary>
        /// Scene the back button leads to. Update recomputes it from ActiveScene, and SwitchScenes
        /// sets it to the scene being left when entering LevelUp or when entering the store from
        /// outside it.
        /// </summary>
        public UserInterface.UserInterfaceHelper.SceneType BackToScene { get; private set; }
        /// <summary>
        /// Scene left by the most recent switch.
        /// </summary>
        public UserInterface.UserInterfaceHelper.SceneType LastScene { get; private set; }
        public UserInterface.UserInterfaceHelper.SceneType ActiveScene { get; private set; }
        /// <summary>
        /// Star and coin amounts parsed from the server's c1 and c2 fields; when their sum is
        /// positive ServerLoadUser passes them to ActionBuy.
        /// </summary>
        [HideInInspector] public int FirstRunStarsRetrieved;
        [HideInInspector] public int FirstRunCoinsRetrieved;
        private static int _mainMenuRun = 0;
        /// <summary>
        /// Filled by ServerLoadUser from the server's gifts list and drained by Run, which grants
        /// each gift, shows a message for it and then clears the list.
        /// </summary>
        [HideInInspector] public List<ServerGift> Gifts = new List<ServerGift>();
        /// <summary>
        /// Static; set from the server response's news field when that field is present.
        /// </summary>
        [HideInInspector] public static string News = string.Empty;

        /// <summary>
        /// True for the main store page and its three sub-pages. SwitchScenes uses it to decide
        /// when to remember a return scene, hide the garage model and show the black background.
        /// </summary>
        public bool IsStoreScene(UserInterface.UserInterfaceHelper.SceneType scene)
        {
            return scene == UserInterface.UserInterfaceHelper.SceneType.Store
                   || scene == UserInterface.UserInterfaceHelper.SceneType.StoreFreeOffers
                   || scene == UserInterface.UserInterfaceHelper.SceneType.StoreStars
                   || scene == UserInterface.UserInterfaceHelper.SceneType.StoreCoins;
        }

        /// <summary>
        /// True for the garage and its upgrade and customization pages. CarPicker and CarMechanic
        /// are not in this set, so the toolbar progress bar stays hidden on them.
        /// </summary>
        public bool IsGarageScene(UserInterface.UserInterfaceHelper.SceneType scene)
        {
            return scene == UserInterface.UserInterfaceHelper.SceneType.Garage
                   || scene == UserInterface.UserInterfaceHelper.SceneType.CarUpgrades
                   || scene == UserInterface.UserInterfaceHelper.SceneType.CarCustomization
                   || scene == UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRims
                   || scene == UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRepaint
                   || scene == UserInterface.UserInterfaceHelper.SceneType.CarCustomizationPlates;
        }

        /// <summary>
        /// Resets navigation so that back would lead to MainMenu, hides the valet parking panel and
        /// fills the shared trophy name table. It then starts the asynchronous Run startup
        /// sequence.
        /// </summary>
        private void Start()
        {
            SwitchingScenes = false;
            BackToScene = UserInterface.UserInterfaceHelper.SceneType.MainMenu;
            ValetParking.PanelShow(false);
            // Index order follows the toolbar names: TrophyOffName at index 0 through
            // TrophyGoldName at index 3.
            UserInterface.UserInterfaceHelper.TrophyNames = new[]
            {
                Toolbar.TimeAttack.TrophyOffName,
                Toolbar.TimeAttack.TrophyBronzeName,
                Toolbar.TimeAttack.TrophySilverName,
                Toolbar.TimeAttack.TrophyGoldName
            };
            StartCoroutine(Run());
        }

        /// <summary>
        /// Handles the hardware back key and the on-screen back button once per frame. It chooses
        /// BackToScene from the active scene, plays the back sound and starts a switch.
        /// </summary>
        private void Update()
        {
            // These returns come before BackButtonClicked is reset. A button press made during a
            // switch, or while the rating or Facebook permission dialog is visible, is therefore
            // kept and handled once these end.
            if (SwitchingScenes)
                return;
            if (Rating.IsVisible)
                return;
            if (FacebookPermission.IsVisible)
                return;

            // Unity reports the Android back key as KeyCode.Escape, so both the device key and the
            // UI button arrive here.
            if (BackButtonClicked || Input.GetKeyDown(KeyCode.Escape))
            {
                BackButtonClicked = false;

                // Each case sets where back leads from the active scene. For example,
                // CarCustomizationRims leads to CarCustomization, StageLevels to StagePicker and
                // MainMenu to Quit. Scenes not listed throw ArgumentOutOfRangeException.
                switch (ActiveScene)
                {
                    case UserInterface.UserInterfaceHelper.SceneType.LevelUp:
                    case UserInterface.UserInterfaceHelper.SceneType.WelcomeBack:
                        return; //do NOT allow back button in this cases
                    // With no active scene, BackToScene is left unchanged, so the switch goes from
                    // None, which hides nothing, to the stored target.
                    case UserInterface.UserInterfaceHelper.SceneType.None:
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.TutorialWindow:
                    case UserInterface.UserInterfaceHelper.SceneType.MainMenu:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.Quit;
                        break;
                    // Store keeps the return scene recorded when it was entered, for example
                    // Garage. The exception is Quit, which is replaced by MainMenu so that backing
                    // out of the store does not open the quit dialog.
                    case UserInterface.UserInterfaceHelper.SceneType.Store:
                        if (BackToScene == UserInterface.UserInterfaceHelper.SceneType.Quit)
                            BackToScene = UserInterface.UserInterfaceHelper.SceneType.MainMenu;
                        break;
                    // Store sub-pages leave BackToScene alone because the code below sends them to
                    // the Store page instead, preserving the Store's own return scene for the next
                    // back press.
                    case UserInterface.UserInterfaceHelper.SceneType.StoreFreeOffers:
                    case UserInterface.UserInterfaceHelper.SceneType.StoreStars:
                    case UserInterface.UserInterfaceHelper.SceneType.StoreCoins:
                        break;
                    // Backing out of the quit dialog returns to MainMenu, or to TutorialWindow
                    // when the player has not finished the tutorial.
                    case UserInterface.UserInterfaceHelper.SceneType.Quit:
                        BackToScene = Managers.Profiles.Player.TutorialDone
                            ? UserInterface.UserInterfaceHelper.SceneType.MainMenu
                            : UserInterface.UserInterfaceHelper.SceneType.TutorialWindow;
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking:
                    case UserInterface.UserInterfaceHelper.SceneType.Help:
                    case UserInterface.UserInterfaceHelper.SceneType.Information:
                    case UserInterface.UserInterfaceHelper.SceneType.Profile:
                    case UserInterface.UserInterfaceHelper.SceneType.Achievments:
                    case UserInterface.UserInterfaceHelper.SceneType.Settings:
                    case UserInterface.UserInterfaceHelper.SceneType.Garage:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.MainMenu;
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.CarCustomization:
                    case UserInterface.UserInterfaceHelper.SceneType.GameModePicker:
                    case UserInterface.UserInterfaceHelper.SceneType.CarPicker:
                    case UserInterface.UserInterfaceHelper.SceneType.CarUpgrades:
                    case UserInterface.UserInterfaceHelper.SceneType.CarMechanic:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.Garage;
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.StagePicker:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.GameModePicker;
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRepaint:
                    case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRims:
                    case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationPlates:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.CarCustomization;
                        break;
                    case UserInterface.UserInterfaceHelper.SceneType.StageLevels:
                        BackToScene = UserInterface.UserInterfaceHelper.SceneType.StagePicker;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                NGUITools.PlaySound(SoundBack);
                // Store sub-pages always go back to the Store page; every other scene goes to the
                // BackToScene chosen above.
                if (ActiveScene == UserInterface.UserInterfaceHelper.SceneType.StoreCoins ||
                    ActiveScene == UserInterface.UserInterfaceHelper.SceneType.StoreStars ||
                    ActiveScene == UserInterface.UserInterfaceHelper.SceneType.StoreFreeOffers)
                {
                    StartCoroutine(SwitchScenes(ActiveScene, UserInterface.UserInterfaceHelper.SceneType.Store));
                }
                else
                {
                    StartCoroutine(SwitchScenes(ActiveScene, BackToScene));
                }
            }
        }

        /// <summary>
        /// Returns the switch coroutine without starting it, so the caller must run it with
        /// StartCoroutine; it goes from ActiveScene to BackToScene.
        /// </summary>
        public IEnumerator SwitchToLastScene()
        {
            return SwitchScenes(ActiveScene, BackToScene);
        }

        /// <summary>
        /// Overload that uses the current ActiveScene as the scene being left; like the other
        /// overloads it only returns the coroutine.
        /// </summary>
        public IEnumerator SwitchScenes(UserInterface.UserInterfaceHelper.SceneType to)
        {
            return SwitchScenes(ActiveScene, to);
        }

        /// <summary>
        /// Hides the panel of from and shows the panel of to, adjusting the garage model, depth
        /// helper, backgrounds, toolbar progress bar and BackToScene on the way. The steps run in a
        /// fixed order: state update, pre-hide garage setup, hide of the old panel, post-hide
        /// garage and background setup, optional quit ad, show of the new panel, then final garage
        /// cleanup.
        /// </summary>
        public IEnumerator SwitchScenes(UserInterface.UserInterfaceHelper.SceneType from,
            UserInterface.UserInterfaceHelper.SceneType to)
        {
            // A second caller polls every 0.1 seconds until the running switch clears the flag,
            // then takes the flag for itself.
            if (SwitchingScenes)
            {
                while (SwitchingScenes)
                    yield return new WaitForSeconds(0.1f);
            }
            // Navigation state is updated before any panel animates, so ActiveScene already names
            // the target while the old panel is hiding.
            SwitchingScenes = true;
            LastScene = from;
            ActiveScene = to;

            // The garage model is turned on before the old panel hides, unless the player comes
            // from Store, Mechanic or GameModePicker. Those three hide the model, so the model is
            // restored after the hide step below.
            if (IsGarageScene(to) && from != UserInterface.UserInterfaceHelper.SceneType.Store &&
                from != UserInterface.UserInterfaceHelper.SceneType.CarMechanic &&
                from != UserInterface.UserInterfaceHelper.SceneType.GameModePicker)
            {
                GarageMenu.GarageModel.SetActive(true);
                CameraDepthFix.SetActive(false);
            }
            else if (to == UserInterface.UserInterfaceHelper.SceneType.Quit)
            {
                // Entering Quit hides the garage model and the toolbar. The toolbar coroutine is
                // started without waiting, so it hides in parallel with the old panel.
                CameraDepthFix.SetActive(true);
                GarageMenu.GarageModel.SetActive(false);
                StartCoroutine(Toolbar.Show(false));
            }
            else if (to == UserInterface.UserInterfaceHelper.SceneType.LevelUp)
            {
                // Remembers the scene interrupted by the level-up panel, so SwitchToLastScene
                // returns there.
                BackToScene = LastScene;
            }
            else if (IsStoreScene(to) && !IsStoreScene(from))
            {
                // Only the first entry into the store records a return scene; moving between store
                // pages keeps it. For example, Garage to Store sets BackToScene to Garage, and
                // Store to StoreCoins leaves it unchanged.
                BackToScene = LastScene;
            }

            // The progress bar is hidden before the old panel hides, and is shown again at the end
            // only for garage targets.
            if (!IsGarageScene(to))
            {
                Toolbar.GameProgress.Parent.SetActive(false);
            }

            // Each hide coroutine is awaited so the next panel does not appear over the old one;
            // None and Help have no panel to hide.
            switch (from)
            {
                case UserInterface.UserInterfaceHelper.SceneType.None:
                    break;
                // Leaving Quit brings the toolbar back without waiting for its animation.
                case UserInterface.UserInterfaceHelper.SceneType.Quit:
                    yield return StartCoroutine(Quit.Show(false));
                    StartCoroutine(Toolbar.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.LevelUp:
                    yield return StartCoroutine(LevelUp.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.WelcomeBack:
                    yield return StartCoroutine(WelcomeBack.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.TutorialWindow:
                    yield return StartCoroutine(TutorialWindow.Show(false));
                    break;
                // MainMenu hides in three parts: the valet parking panel at once, then the
                // Facebook panel, then the menu itself, which is the reverse of the show order
                // further down.
                case UserInterface.UserInterfaceHelper.SceneType.MainMenu:
                    ValetParking.PanelShow(false);
                    yield return StartCoroutine(Facebook.Show(false));
                    yield return StartCoroutine(MainMenu.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Help:
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking:
                    yield return StartCoroutine(ValetParking.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Information:
                    yield return StartCoroutine(Information.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Profile:
                    yield return StartCoroutine(Profile.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Achievments:
                    yield return StartCoroutine(Achievements.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Settings:
                    yield return StartCoroutine(Options.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Store:
                    yield return StartCoroutine(Store.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreCoins:
                    yield return StartCoroutine(StoreCoins.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreStars:
                    yield return StartCoroutine(StoreStars.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreFreeOffers:
                    yield return StartCoroutine(StoreFreeOffers.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Garage:
                    yield return StartCoroutine(GarageMenu.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarPicker:
                    yield return StartCoroutine(CarPicker.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarUpgrades:
                    yield return StartCoroutine(Upgrades.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomization:
                    yield return StartCoroutine(Customization.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRepaint:
                    yield return StartCoroutine(CustomizationRepaint.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRims:
                    yield return StartCoroutine(CustomizationRims.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationPlates:
                    yield return StartCoroutine(CustomizationPlates.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarMechanic:
                    yield return StartCoroutine(Mechanic.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.GameModePicker:
                    yield return StartCoroutine(GameMode.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StagePicker:
                    yield return StartCoroutine(Scene.Show(false));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StageLevels:
                    yield return StartCoroutine(LevelPicker.Show(false));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("from");
            }

            // After the hide step, store, CarMechanic and GameModePicker targets turn on the depth
            // helper and lose the garage model.
            if (IsStoreScene(to) || to == UserInterface.UserInterfaceHelper.SceneType.GameModePicker ||
                to == UserInterface.UserInterfaceHelper.SceneType.CarMechanic)
            {
                CameraDepthFix.SetActive(true);
                GarageMenu.GarageModel.SetActive(false);
            }

            // Completes the garage restore that the first branch skipped. Coming from Store,
            // CarMechanic or GameModePicker, the model was hidden, so it is turned back on only
            // now that the old panel is gone.
            if (IsGarageScene(to))
            {
                if (from == UserInterface.UserInterfaceHelper.SceneType.Store ||
                    from == UserInterface.UserInterfaceHelper.SceneType.CarMechanic ||
                    from == UserInterface.UserInterfaceHelper.SceneType.GameModePicker)
                {
                    GarageMenu.GarageModel.SetActive(true);
                    CameraDepthFix.SetActive(false);
                }
            }

            // Every target outside the garage set except LevelUp turns the depth helper on;
            // LevelUp keeps whatever state the scene beneath it had.
            if (!IsGarageScene(to) && to != UserInterface.UserInterfaceHelper.SceneType.LevelUp)
            {
                CameraDepthFix.SetActive(true);
            }

            // The shared background is hidden for targets outside the main-menu group listed here,
            // and only if it is visible, so its hide animation does not replay.
            if (to != UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking &&
                to != UserInterface.UserInterfaceHelper.SceneType.Profile &&
                to != UserInterface.UserInterfaceHelper.SceneType.Settings &&
                to != UserInterface.UserInterfaceHelper.SceneType.Achievments &&
                to != UserInterface.UserInterfaceHelper.SceneType.Information &&
                to != UserInterface.UserInterfaceHelper.SceneType.Quit &&
                to != UserInterface.UserInterfaceHelper.SceneType.TutorialWindow &&
                to != UserInterface.UserInterfaceHelper.SceneType.MainMenu && Background.IsVisible)
            {
                yield return StartCoroutine(Background.Show(false));
            }

            if (IsStoreScene(to) || to == UserInterface.UserInterfaceHelper.SceneType.CarMechanic ||
                to == UserInterface.UserInterfaceHelper.SceneType.GameModePicker ||
                to == UserInterface.UserInterfaceHelper.SceneType.StagePicker ||
                to == UserInterface.UserInterfaceHelper.SceneType.StageLevels)
            {
                BlackScreenBackground.SetActive(true);
            }
            else
            {
                BlackScreenBackground.SetActive(false);
            }

            // The same main-menu group shows the background only if it is not yet visible, so
            // moving between these scenes keeps it without another fade.
            if (to == UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking ||
                to == UserInterface.UserInterfaceHelper.SceneType.Profile ||
                to == UserInterface.UserInterfaceHelper.SceneType.Settings ||
                to == UserInterface.UserInterfaceHelper.SceneType.Achievments ||
                to == UserInterface.UserInterfaceHelper.SceneType.Information ||
                to == UserInterface.UserInterfaceHelper.SceneType.Quit ||
                to == UserInterface.UserInterfaceHelper.SceneType.TutorialWindow ||
                to == UserInterface.UserInterfaceHelper.SceneType.MainMenu)
            {
                if (!Background.IsVisible)
                {
                    yield return StartCoroutine(Background.Show(true));
                }
            }

            // Before the quit dialog appears, a fullscreen ad is shown instead when four things
            // hold: the device reports network reachability, no quit ad was shown yet, no block is
            // set, and an ad is available.
            if (to == UserInterface.UserInterfaceHelper.SceneType.Quit)
            {
                if (Application.internetReachability != NetworkReachability.NotReachable &&
                    !QuitFullscreenAdAlreadyShown && !BlockFullscreenAd && AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Fullscreen))
                {
                    // The switch ends here without showing any panel. SwitchingScenes is cleared,
                    // ActiveScene becomes None so the next switch hides nothing, and the ad call
                    // receives Quit as its argument.
                    SwitchingScenes = false;
                    BlockFullscreenAd = true;
                    ActiveScene = UserInterface.UserInterfaceHelper.SceneType.None;
                    AppAdvertisement.ShowFullscreenAd(to);
                    yield break;
                }
                // Reaching the quit panel clears the block, so a later quit may offer an ad again.
                BlockFullscreenAd = false;
            }

            // Awaits the new panel's show animation. None and Help show nothing, and an unlisted
            // scene throws ArgumentOutOfRangeException.
            switch (to)
            {
                case UserInterface.UserInterfaceHelper.SceneType.None:
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.LevelUp:
                    yield return StartCoroutine(LevelUp.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.WelcomeBack:
                    yield return StartCoroutine(WelcomeBack.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.TutorialWindow:
                    yield return StartCoroutine(TutorialWindow.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Quit:
                    yield return StartCoroutine(Quit.Show(true));
                    break;
                // The main menu shows itself first, then the valet parking panel, and finally the
                // Facebook panel.
                case UserInterface.UserInterfaceHelper.SceneType.MainMenu:
                    yield return StartCoroutine(MainMenu.Show(true));
                    ValetParking.PanelShow(true);
                    yield return StartCoroutine(Facebook.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking:
                    yield return StartCoroutine(ValetParking.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Help:
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Information:
                    yield return StartCoroutine(Information.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Profile:
                    yield return StartCoroutine(Profile.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Achievments:
                    yield return StartCoroutine(Achievements.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Settings:
                    yield return StartCoroutine(Options.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Store:
                    yield return StartCoroutine(Store.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreCoins:
                    yield return StartCoroutine(StoreCoins.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreStars:
                    yield return StartCoroutine(StoreStars.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StoreFreeOffers:
                    yield return StartCoroutine(StoreFreeOffers.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.Garage:
                    yield return StartCoroutine(GarageMenu.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarPicker:
                    yield return StartCoroutine(CarPicker.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarUpgrades:
                    yield return StartCoroutine(Upgrades.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomization:
                    yield return StartCoroutine(Customization.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRepaint:
                    yield return StartCoroutine(CustomizationRepaint.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationRims:
                    yield return StartCoroutine(CustomizationRims.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarCustomizationPlates:
                    yield return StartCoroutine(CustomizationPlates.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.CarMechanic:
                    yield return StartCoroutine(Mechanic.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.GameModePicker:
                    yield return StartCoroutine(GameMode.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StagePicker:
                    yield return StartCoroutine(Scene.Show(true));
                    break;
                case UserInterface.UserInterfaceHelper.SceneType.StageLevels:
                    yield return StartCoroutine(LevelPicker.Show(true));
                    break;
                default:
                    throw new ArgumentOutOfRangeException("to");
            }

            // Leaving the garage for MainMenu, CarPicker, StagePicker, GameModePicker or Store
            // hides the garage model again once the new panel is up.
            if (from == UserInterface.UserInterfaceHelper.SceneType.Garage)
            {
                if (to == UserInterface.UserInterfaceHelper.SceneType.MainMenu ||
                    to == UserInterface.UserInterfaceHelper.SceneType.CarPicker ||
                    to == UserInterface.UserInterfaceHelper.SceneType.StagePicker ||
                    to == UserInterface.UserInterfaceHelper.SceneType.GameModePicker ||
                    to == UserInterface.UserInterfaceHelper.SceneType.Store)
                {
                    CameraDepthFix.SetActive(true);
                    GarageMenu.GarageModel.SetActive(false);
                }
            }

            // Restores the progress bar hidden earlier, now that a garage scene is on screen.
            if (IsGarageScene(to))
            {
                Toolbar.GameProgress.Parent.SetActive(true);
            }
            
			// Clearing the flag last lets Update and any waiting switch proceed.
			SwitchingScenes = false;
        }

        /// <summary>
        /// Hides the quit dialog, then starts hiding the main menu and toolbar without waiting for
        /// them. It awaits the background fade and one more frame before asking Unity to close the
        /// application.
        /// </summary>
        public IEnumerator QuitGame()
        {
            yield return StartCoroutine(Quit.Show(false));
            StartCoroutine(MainMenu.Show(false));
            StartCoroutine(Toolbar.Show(false));
            yield return StartCoroutine(Background.Show(false));
            yield return null;
            Application.Quit();
        }

        /// <summary>
        /// Refreshes the level-up panel with the event data before switching, so the panel shows
        /// the new values as it appears; SwitchScenes records the current scene as BackToScene.
        /// </summary>
        protected override void PlayerOnLevelUp(Profiles.LevelUpEventArgs e)
        {
            LevelUp.Refresh(e);
            StartCoroutine(SwitchScenes(UserInterface.UserInterfaceHelper.SceneType.LevelUp));
        }

       /// <summary>
       /// Startup sequence: applies the sound and language options and optionally loads the user
       /// from the server. It then handles first-of-session work, initializes ads, waits briefly
       /// for the store, grants server gifts and routes to the tutorial or the initial scenes. Each
       /// risky step has its own try block, so a failure is logged and the sequence goes on.
       /// </summary>
       private IEnumerator Run()
        {
            if (Managers.Profiles.Options.Sound.MuteSound)
                NGUITools.soundVolume = 0;
            Localization.instance.currentLanguage = Managers.Profiles.Options.Language;
            // The server is contacted only when this session has no completed server update and
            // the device reports some reachability. ServerLoadUser sets ServerUpdate only when it
            // runs to its end, so an early exit there lets a later Run try again.
            if (!Managers.Runner.ServerUpdate && Application.internetReachability != NetworkReachability.NotReachable)
            {
                LoadingWindow.Show(UserInterface.GameLocalization.Game.Labels.ConnectingServer);
                // Yielding a frame lets the loading window draw before the request starts.
                yield return 0;
                yield return StartCoroutine(ServerLoadUser());
                // Analytics tracker objects are created only for a known account and only if none
                // exists yet, so repeated runs do not add more trackers.
                if (Managers.Profiles.Player.AccountId > 0)
                {
                    GA.SettingsGA.Build = Managers.Runner.BundleVersion;
                    if (FindObjectOfType(typeof (GA_SystemTracker)) == null)
                    {
                        var trackerObject = new GameObject("GA_SystemTracker");
                        trackerObject.AddComponent<GA_Gui>();
                        trackerObject.AddComponent<GA_SpecialEvents>();
                        var tracker = trackerObject.AddComponent<GA_SystemTracker>();
                        tracker.FpsCriticalThreshold = 20;
                        tracker.SubmitFpsCritical = false;
                        tracker.SubmitFpsAverage = false;
                    }
                }
            }

            yield return 0;
            LoadingWindow.Show(UserInterface.GameLocalization.Game.Labels.Initializing);
            yield return 0;
            // Runs once per session: SessionFirstRunProcessed is set at the end of the block,
            // after the quit date is stamped and the profile saved.
            if (!Managers.Runner.SessionFirstRunProcessed)
            {
                try
                {
                    // Regeneration runs only when the last quit date is in the current or previous
                    // calendar year; a quit date in year 1, for example, skips it.
                    if (Managers.Profiles.Player.LastGame.QuitDate.Year >= DateTime.Now.Year - 1)
                    {
                        Mechanic.RegenerateOnGameStart();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    GoogleAnalytics.Run(Managers.Runner.Config.Settings.GoogleAnalytics.TrackerId,
                        Managers.Runner.Config.Settings.GoogleAnalytics.DispatchPeriod,
                        Managers.Runner.Config.Settings.GoogleAnalytics.SampleRate,
                        Managers.Runner.Config.Settings.GoogleAnalytics.DebugMode,
                        Managers.Runner.Config.Settings.GoogleAnalytics.Enabled);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }

                try
                {
                    // A non-empty string from the notification check means the game was opened
                    // from a notification, and its JSON payload decides the welcome-back reward.
                    // Otherwise the time since the last quit decides it.
                    var notifyData = GoogleAndroid.InstantCheckForNotifications();
                    if (!string.IsNullOrEmpty(notifyData))
                    {
                        var notification = JsonExtensions.dictionaryFromJson(notifyData);
                        if (notification.ContainsKey("a"))
                        {
                            // Field a values 2 and 3 set CoinsReward; any other value clears it.
                            switch (notification["a"].ToString())
                            {
                                case "2":
                                case "3":
                                    WelcomeBack.CoinsReward = true;
                                    break;
                                default:
                                    WelcomeBack.CoinsReward = false;
                                    break;
                            }
                            // Value 3 also carries a car price offer. It replaces any special
                            // offer already held for that car type and overwrites that car's
                            // prices in the game config, after SetOrgValues is called with the
                            // car.
                            if (notification["a"].ToString() == "3")
                            {
                                byte carType;
                                byte.TryParse(notification["car"].ToString(), out carType);
                                var carOffer = new ServerCarPrice();
                                byte.TryParse(notification["car"].ToString(), out carOffer.CarType);
                                int.TryParse(notification["sv"].ToString(), out carOffer.Stars);
                                int.TryParse(notification["ss"].ToString(), out carOffer.StarsSkip);
                                int.TryParse(notification["cv"].ToString(), out carOffer.Coins);
                                int.TryParse(notification["cs"].ToString(), out carOffer.CoinsSkip);

                                var curSpecialOffer = Managers.Runner.CarsSpecialOffers.FirstOrDefault(c => c.CarType == carType);
                                if (curSpecialOffer != null)
                                    Managers.Runner.CarsSpecialOffers.Remove(curSpecialOffer);
                                Managers.Runner.CarsSpecialOffers.Add(carOffer);

                                var gameCar = AppRunner.GameConfig.Settings.Cars.FirstOrDefault(c => c.Type == carType);
                                if (gameCar != null)
                                {
                                    carOffer.SetOrgValues(gameCar);
                                    gameCar.Stars = carOffer.Stars;
                                    gameCar.SkipStars = carOffer.StarsSkip;
                                    gameCar.Coins = carOffer.Coins;
                                    gameCar.SkipCoins = carOffer.CoinsSkip;
                                }
                            }
                        }

                        // The reward amount defaults to 0 and comes from field b. Only a positive
                        // amount makes WelcomeBack the initial scene, with no second scene.
                        WelcomeBack.RewardValue = 0;
                        if (notification.ContainsKey("b"))
                        {
                            int.TryParse(notification["b"].ToString(), out WelcomeBack.RewardValue);
                        }

                        if (notification.ContainsKey("d"))
                        {
                            // Field d is reported to analytics as a notification run, labelled
                            // day_ followed by its value.
                            GoogleAnalytics.SendEvent("notification", "run", "day_" + notification["d"].ToString(), 1);
                        }

                        if (WelcomeBack.RewardValue > 0)
                        {
                            Managers.Runner.InitialScene = UserInterface.UserInterfaceHelper.SceneType.WelcomeBack;
                            Managers.Runner.InitialScene2 = UserInterface.UserInterfaceHelper.SceneType.None;
                        }
                    }
                    else
                    {
                        // Without a notification, a gap of at least WelcomeBackHours gives the
                        // coin reward. Otherwise, if the last quit fell on an earlier calendar
                        // day, the star amount is given. With a 24-hour setting, quitting at 23:00
                        // and returning at 08:00 the next day is a 9-hour gap on a new day, so the
                        // star reward applies.
                        var last = Managers.Profiles.Player.LastGame.QuitDate;
                        var curr = DateTime.Now;
                        var span = curr - last;
                        if (span.TotalHours >= Managers.Runner.Config.Settings.Economy.WelcomeBackHours)
                        {
                            WelcomeBack.CoinsReward = true;
                            WelcomeBack.RewardValue = Managers.Runner.Config.Settings.Economy.WelcomeBackCoins;
                            Managers.Runner.InitialScene = UserInterface.UserInterfaceHelper.SceneType.WelcomeBack;
                            Managers.Runner.InitialScene2 = UserInterface.UserInterfaceHelper.SceneType.None;
                        }
                        else if (DateTime.Compare(
                            new DateTime(last.Year, last.Month, last.Day),
                            new DateTime(curr.Year, curr.Month, curr.Day)) < 0)
                        {
                            WelcomeBack.CoinsReward = false;
                            WelcomeBack.RewardValue = Managers.Runner.Config.Settings.Economy.WelcomeBackStars;
                            Managers.Runner.InitialScene = UserInterface.UserInterfaceHelper.SceneType.WelcomeBack;
                            Managers.Runner.InitialScene2 = UserInterface.UserInterfaceHelper.SceneType.None;
                        }
                    }
                    // Each notification code saved in the options is cancelled and the list
                    // emptied. The two single codes are cancelled only when notifications are
                    // enabled and the code is not negative.
                    foreach (var notifyCode in Managers.Profiles.Options.Notifications)
                        GoogleAndroid.CancelNotification(notifyCode);
                    Managers.Profiles.Options.Notifications.Clear();
                    if (Managers.Profiles.Options.ShowNotifications)
                    {
                        if (Managers.Profiles.Options.NotificationCode >= 0)
                            GoogleAndroid.CancelNotification(Managers.Profiles.Options.NotificationCode);
                        if (Managers.Profiles.Options.NotificationCode2 >= 0)
                            GoogleAndroid.CancelNotification(Managers.Profiles.Options.NotificationCode2);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                // Stamping the quit date now makes the next launch measure its welcome-back gap
                // from this start.
                Managers.Profiles.Player.LastGame.QuitDate = DateTime.Now;
                Managers.Profiles.Save(true, true);
                Managers.Runner.SessionFirstRunProcessed = true;
            }

            try
            {
                // Ad setup receives the advertising settings, which the server may just have
                // replaced, along with the session number; the banner is hidden while in the menu.
                AppAdvertisement.GetInstance().Initialize(Managers.Runner.Config.Settings.Advertising,
                    Managers.Profiles.Player.SessionNr);
                AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            GoogleAnalytics.SendView("Menu");
            GoogleAnalytics.Dispatch();
            // Back from the first menu scene leads to Quit, and LastScene starts empty.
            BackToScene = UserInterface.UserInterfaceHelper.SceneType.Quit;
            LastScene = UserInterface.UserInterfaceHelper.SceneType.None;
            // Waits for the store to initialize, checking every frame, but for at most about 5
            // seconds of game time.
            var ts = Time.time;
            while (!AppStore.Initialized && Time.time - ts < 5.0) yield return null;
            LoadingWindow.Hide();
            if (!Managers.Profiles.Options.Sound.MuteMusic)
                StartCoroutine(PlayMenuMusic());
            // Each gift grants its amount by type and shows a message for 3 seconds, followed by a
            // 0.2 second pause. Types not listed, such as 8, are skipped with continue and show no
            // message.
            foreach (var gift in Gifts)
            {
                string type = string.Empty;
                switch (gift.Type)
                {
                    // Type 1, labelled Stars, passes the amount as ActionEarn's first argument;
                    // type 2, labelled Coins, passes it as the second.
                    case 1:
                        type = UserInterface.GameLocalization.Common.Gifts.Stars;
                        Managers.Profiles.ActionEarn(gift.Amount, 0, 0);
                        break;
                    case 2:
                        type = UserInterface.GameLocalization.Common.Gifts.Coins;
                        Managers.Profiles.ActionEarn(0, gift.Amount, 0);
                        break;
                    case 3:
                        type = UserInterface.GameLocalization.Common.Gifts.Flashback;
                        Managers.Profiles.Player.UnlockedFeatures.FreeFlashbacks += gift.Amount;
                        break;
                    case 4:
                        type = UserInterface.GameLocalization.Common.Gifts.Refuel;
                        Managers.Profiles.Player.UnlockedFeatures.FreeRefuels += gift.Amount;
                        break;
                    case 5:
                        type = UserInterface.GameLocalization.Common.Gifts.Repair;
                        Managers.Profiles.Player.UnlockedFeatures.FreeRepairs += gift.Amount;
                        break;
                    case 6:
                        type = UserInterface.GameLocalization.Common.Gifts.Repaint;
                        Managers.Profiles.Player.UnlockedFeatures.FreeRepaints += gift.Amount;
                        break;
                    case 7:
                        type = UserInterface.GameLocalization.Common.Gifts.Rims;
                        Managers.Profiles.Player.UnlockedFeatures.FreeRims += gift.Amount;
                        break;
                    case 9:
                        type = UserInterface.GameLocalization.Common.Gifts.Upgrade;
                        Managers.Profiles.Player.UnlockedFeatures.FreeUpgrades += gift.Amount;
                        break;
                    case 10:
                        type = UserInterface.GameLocalization.Common.Gifts.SkipLevel;
                        Managers.Profiles.Player.UnlockedFeatures.FreeSkipLevel += gift.Amount;
                        break;
                    case 11:
                        type = UserInterface.GameLocalization.Common.Gifts.Unlimited;
                        // Type 11 counts minutes and stores seconds: an amount of 5 adds 300
                        // seconds.
                        Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds += 60*gift.Amount;
                        break;
                    default:
                        continue;
                }
                MessageWindow.Show(string.Format(UserInterface.GameLocalization.Common.Gifts.Message, type, gift.Amount));
                yield return new WaitForSeconds(3);
                MessageWindow.Hide();
                yield return new WaitForSeconds(0.2f);
            }
            // The list is cleared after the loop so each gift is granted once; the final Hide also
            // runs when there were no gifts.
            Gifts.Clear();
            MessageWindow.Hide();

            AppRunner.Achieve(new[]
            {
                AppRunner.AchievementsTypes.TotalStars,
                AppRunner.AchievementsTypes.TotalCoins
            });

            // A player who finished the tutorial gets the toolbar and any pending social rewards
            // before the initial scenes; a new player goes straight to the tutorial window.
            if (Managers.Profiles.Player.TutorialDone)
            {
                StartCoroutine(Toolbar.Show(true));
                // A pending Google +1 check becomes a done flag, and GooglePlusOneReward is passed
                // as ActionEarn's second argument, followed by a one-second pause.
                if (Managers.Profiles.Player.GooglePlusOneCheck)
                {
                    Managers.Profiles.Player.GooglePlusOneCheck = false;
                    Managers.Profiles.Player.GooglePlusOneDone = true;
                    Managers.Profiles.ActionEarn(0, Managers.Runner.Config.Settings.Economy.GooglePlusOneReward, 0);
                    yield return new WaitForSeconds(1);
                }
                if (Managers.Profiles.Player.FacebookLikeCheck)
                {
                    try
                    {
                        // The like check answers through a callback that clears the pending flag,
                        // rewards a like and then continues startup. If starting the check throws,
                        // startup continues at once without the like message.
                        AppFacebooks.CheckForLike(liked =>
                        {
                            Managers.Profiles.Player.FacebookLikeCheck = false;
                            if (liked)
                            {
                                Managers.Profiles.Player.FacebookLikeDone = true;
                                Managers.Profiles.ActionEarn(0, Managers.Runner.Config.Settings.Facebook.LikeReward, 0);
                                AppRunner.Achieve(new[] {AppRunner.AchievementsTypes.FacebookLike});
                                GoogleAnalytics.SendEvent("social", "facebook", "like", 1);
                            }
                            StartCoroutine(RunContinue(liked));
                        });
                    }
                    catch (Exception)
                    {
                        StartCoroutine(RunContinue(false));
                    }
                }
                else
                {
                    StartCoroutine(RunContinue(false));
                }
            }
            else
            {
                StartCoroutine(SwitchScenes(UserInterface.UserInterfaceHelper.SceneType.TutorialWindow));
            }

        }


        /// <summary>
        /// Final startup step: optionally shows the like reward message for 5 seconds, then
        /// switches to the runner's initial scene. When a second scene is set, it switches there
        /// after the first switch finishes.
        /// </summary>
        private IEnumerator RunContinue(bool afterFacebookLike)
        {
            if (afterFacebookLike)
            {
                MessageWindow.Show(string.Format(UserInterface.GameLocalization.Common.Labels.FacebookLiked,
                    Managers.Runner.Config.Settings.Facebook.LikeReward));
                yield return new WaitForSeconds(5);
                MessageWindow.Hide();
                yield return null;
            }
            
            yield return StartCoroutine(SwitchScenes(Managers.Runner.InitialScene));
            if (Managers.Runner.InitialScene2 != UserInterface.UserInterfaceHelper.SceneType.None)
                yield return StartCoroutine(SwitchScenes(Managers.Runner.InitialScene2));
        }

        /// <summary>
        /// Starts playback and raises the volume by 0.01 every 0.05 seconds until it reaches 0.3.
        /// From silence that is about 30 steps, roughly 1.5 seconds.
        /// </summary>
        public IEnumerator PlayMenuMusic()
        {
            MenuMusic.Play();
            while (MenuMusic.volume < 0.3f)
            {
                MenuMusic.volume += 0.01f;
                yield return new WaitForSeconds(0.05f);
            }
        }

        /// <summary>
        /// Lowers the volume by 0.01 every 0.02 seconds until it is no longer above zero, then
        /// stops playback. From 0.3 this takes about 0.6 seconds.
        /// </summary>
        public IEnumerator StopMenuMusic()
        {
            while (MenuMusic.volume > 0)
            {
                MenuMusic.volume -= 0.01f;
                yield return new WaitForSeconds(0.02f);
            }
            MenuMusic.Stop();
        }

        /// <summary>
        /// Opens the valet parking scene through the usual scene switch.
        /// </summary>
        private void BtnValetParking()
        {
            StartCoroutine(SwitchScenes(UserInterface.UserInterfaceHelper.SceneType.MainMenuValetParking));
        }

        /// <summary>
        /// Loads the player's account from the game server and applies the server-driven settings
        /// in the response. Each section is parsed in its own try block, so a missing or malformed
        /// section is logged while the rest still apply.
        /// </summary>
        private IEnumerator ServerLoadUser()
        {
            // The request is a JSON object with the account id and key, game version and store
            // market, encrypted and posted as the single form field data.
            var dataForSent = new Dictionary<string, object>
            {
                {"action", "user"},
                {"method", "load"},
                {"pid", Managers.Profiles.Player.AccountId},
                {"pkey", Managers.Profiles.Player.AccountKey},
                {"ver", Managers.Runner.GameVersion},
                {"store", GameVariables.Market.ToString()}
            };

            var form = new WWWForm();
            form.AddField("data", Encryption.Encrypt(dataForSent.toJson(), GameVariables.SecretKey, GameVariables.SecretIv));
            var www = new WWW(Managers.Runner.GameServerUrl, form);
            www.threadPriority = ThreadPriority.High;
            yield return www;

            // A network error or an empty body ends the coroutine before ServerUpdate is set.
            if (!string.IsNullOrEmpty(www.error))
                yield break;

            if (string.IsNullOrEmpty(www.text.Trim()))
                yield break;

            // If decryption or parsing fails, the dictionary stays empty, so lookups in the
            // sections below throw and each section is skipped with a log entry.
            var response = new Dictionary<string, object>();
            try
            {
                response = Encryption.Decrypt(www.text.Trim(), GameVariables.SecretKey, GameVariables.SecretIv).dictionaryFromJson();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // A non-null cfg entry makes the binary config download finish first. ServerLoadConfig
            // replaces Config.Settings as a whole, so running it later would discard the
            // advertising and offer values parsed below.
            if (response.ContainsKey("cfg") && response["cfg"] != null)
            {
                yield return StartCoroutine(ServerLoadConfig());
            }

            try
            {
                Managers.Profiles.Player.AccountName = response["pname"].ToString();
                // The server's account id replaces the local one, and a cheater value of 1 marks
                // the account.
                int.TryParse(response["pid"].ToString(), out Managers.Profiles.Player.AccountId);
                int.TryParse(response["c1"].ToString(), out FirstRunStarsRetrieved);
                int.TryParse(response["c2"].ToString(), out FirstRunCoinsRetrieved);
                var cheater = 0;
                int.TryParse(response["cheater"].ToString(), out cheater);
                Managers.Profiles.Player.AccountCheater = cheater == 1;
                // A newer bundle code on the server raises NewVersionIsAvailable; a missing or
                // empty bcode leaves the flag unchanged.
                if (response.ContainsKey("bcode") && !string.IsNullOrEmpty(response["bcode"].ToString()))
                {
                    int bundleCode = 0;
                    int.TryParse(response["bcode"].ToString(), out bundleCode);
                    NewVersionIsAvailable = bundleCode > Managers.Runner.BundleCode;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // stime is seconds since the Unix epoch. ToLocalTime treats the unspecified-kind
                // DateTime as UTC, so stime 3600 becomes one hour after the epoch in UTC, shown in
                // local time.
                long stime = 0;
                long.TryParse(response["stime"].ToString(), out stime);
                var start = new DateTime(1970, 1, 1, 0, 0, 0, 0);
                var utcTime = start.AddSeconds(stime);
                AppRunner.ServerTime = utcTime.ToLocalTime();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // A non-empty ads list replaces the whole ad network list. Entries whose n is
                // unparsable or -1 are skipped, a d of 1 disables a network, and b, ow, v and f
                // fill the banner, offer wall, video and fullscreen bytes.
                if (response.ContainsKey("ads") && response["ads"] != null && ((List<object>)response["ads"]).Count > 0)
                {
                    Managers.Runner.Config.Settings.Advertising.AdNetworks.Clear();
                    foreach (Dictionary<string, object> value in (List<object>)response["ads"])
                    {
                        short an = -1;
                        if (!short.TryParse(value["n"].ToString(), out an) || an == -1) continue;
                        var adNetwork = new SettingsAdNetwork
                        {
                            AdNetwork = (AppAdvertisement.AdNetworkType) an
                        };
                        byte disabled = 0;
                        byte.TryParse(value["d"].ToString(), out disabled);
                        adNetwork.Disabled = disabled == 1;
                        byte.TryParse(value["b"].ToString(), out adNetwork.Banner);
                        byte.TryParse(value["ow"].ToString(), out adNetwork.OfferWall);
                        byte.TryParse(value["v"].ToString(), out adNetwork.Video);
                        byte.TryParse(value["f"].ToString(), out adNetwork.Fullscreen);
                        Managers.Runner.Config.Settings.Advertising.AdNetworks.Add(adNetwork);
                    }
                }
                    
                // An ads_reset entry applies only when its version v is not above the game
                // version; v 5 is ignored by game version 4. It removes the player's stored ads of
                // network n created before the time d seconds after the epoch.
                if (response.ContainsKey("ads_reset") && response["ads_reset"] != null)
                {
                    foreach (Dictionary<string, object> value in (List<object>)response["ads_reset"])
                    {
                        short v = 0;
                        short.TryParse(value["v"].ToString(), out v);
                        if (v > Managers.Runner.GameVersion) continue;
                        short n = -1;
                        short.TryParse(value["n"].ToString(), out n);
                        long d = 0;
                        long.TryParse(value["d"].ToString(), out d);
                        Managers.Profiles.Player.Ads.RemoveAll(a => a.Created < new DateTime(1970, 1, 1, 0, 0, 0, 0).AddSeconds(d).ToLocalTime() && a.AdNetwork == n);
                    }
                }
                // ads_cfg overwrites four advertising settings: loop playback, serve-from-session,
                // fullscreen frequency and video reward.
                if (response.ContainsKey("ads_cfg") && response["ads_cfg"] != null)
                {
                    var cfg = (Dictionary<string, object>) response["ads_cfg"];
                    bool.TryParse(cfg["loop"].ToString(), out Managers.Runner.Config.Settings.Advertising.PlayInALoop);
                    byte.TryParse(cfg["serve"].ToString(), out Managers.Runner.Config.Settings.Advertising.ServeAdsFromSession);
                    byte.TryParse(cfg["fsFreq"].ToString(), out Managers.Runner.Config.Settings.Advertising.FullscreenFrequency);
                    byte.TryParse(cfg["vidRew"].ToString(), out Managers.Runner.Config.Settings.Advertising.VideoReward);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // The offer section sets the limited offer's type and enabled flag, plus its
                // deadline from the year, month, day, hour and minute fields.
                if (response.ContainsKey("offer") && response["offer"] != null)
                {
                    var cfg = (Dictionary<string, object>) response["offer"];
                    Managers.Runner.Config.Settings.LimitedOffers.Type = cfg["n"].ToString();
                    bool.TryParse(cfg["e"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.Enabled);
                    int.TryParse(cfg["y"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.DeadlineYear);
                    int.TryParse(cfg["m"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.DeadlineMonth);
                    int.TryParse(cfg["d"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.DeadlineDay);
                    int.TryParse(cfg["h"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.DeadlineHour);
                    int.TryParse(cfg["mm"].ToString(), out Managers.Runner.Config.Settings.LimitedOffers.DeadlineMinute);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // gifts is read without a key check, so a response without it logs an exception
                // and adds no gifts.
                foreach (Dictionary<string, object> value in (List<object>)response["gifts"])
                {
                    var gift = new ServerGift();
                    int.TryParse(value["t"].ToString(), out gift.Type);
                    int.TryParse(value["a"].ToString(), out gift.Amount);
                    Gifts.Add(gift);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            
            try
            {
                if (response.ContainsKey("news") && response["news"] != null)
                {
                    News = response["news"].ToString();
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // Server car prices are appended to CarsSpecialOffers and applied to the game's
                // cars at the end of this method.
                if (response.ContainsKey("cars") && response["cars"] != null)
                {
                    foreach (Dictionary<string, object> value in (List<object>) response["cars"])
                    {
                        var carCfg = new ServerCarPrice();
                        byte.TryParse(value["t"].ToString(), out carCfg.CarType);
                        int.TryParse(value["s"].ToString(), out carCfg.Stars);
                        int.TryParse(value["ss"].ToString(), out carCfg.StarsSkip);
                        int.TryParse(value["c"].ToString(), out carCfg.Coins);
                        int.TryParse(value["cs"].ToString(), out carCfg.CoinsSkip);
                        Managers.Runner.CarsSpecialOffers.Add(carCfg);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // A store section replaces the whole purchase list. A SKU counts as most popular
                // whenever the mp key is present, whatever its value.
                if (response.ContainsKey("store") && response["store"] != null)
                {
                    var skus = new List<SettingsPurchasesSkus>();
                    foreach (Dictionary<string, object> value in (List<object>) response["store"])
                    {
                        var purchaseSku = new SettingsPurchasesSkus();
                        purchaseSku.SkuName = value["sku"].ToString();
                        purchaseSku.MostPopular = value.ContainsKey("mp");
                        int.TryParse(value["v"].ToString(), out purchaseSku.Amount);
                        int.TryParse(value["b"].ToString(), out purchaseSku.Bonus);
                        skus.Add(purchaseSku);
                    }
                    AppRunner.GameConfig.Settings.Purchases = skus;
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            try
            {
                // The economy section sets the rewards multiplier as a float and the experience
                // multiplier as a byte.
                if (response.ContainsKey("economy") && response["economy"] != null)
                {
                    var economy = (Dictionary<string, object>) response["economy"];
                    float.TryParse(economy["rm"].ToString(), out AppRunner.GameConfig.Settings.Economy.RewardsMultipler);
                    byte.TryParse(economy["xpm"].ToString(), out AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            
            try
            {
                // The intervals list is read by position: index 0 is the refuel interval, 1
                // repair, 2 refuel off and 3 repair off. The four cost tables are filled by
                // SetValues.
                if (response.ContainsKey("loop") && response["loop"] != null)
                {
                    var loop = (Dictionary<string, object>)response["loop"];
                    int.TryParse(loop["ufr"].ToString(), out AppRunner.GameConfig.Settings.CoreLoop.UnlimitedFuelRepairMinutes);
                    int.TryParse(((List<object>)loop["intervals"])[0].ToString(), out AppRunner.GameConfig.Settings.CoreLoop.RefuelInterval);
                    int.TryParse(((List<object>)loop["intervals"])[1].ToString(), out AppRunner.GameConfig.Settings.CoreLoop.RepairInterval);
                    int.TryParse(((List<object>)loop["intervals"])[2].ToString(), out AppRunner.GameConfig.Settings.CoreLoop.RefuelIntervalOff);
                    int.TryParse(((List<object>)loop["intervals"])[3].ToString(), out AppRunner.GameConfig.Settings.CoreLoop.RepairIntervalOff);
                    AppRunner.GameConfig.Settings.CoreLoop.RefuelCost.SetValues((List<object>)loop["refs"]);
                    AppRunner.GameConfig.Settings.CoreLoop.RepairCost.SetValues((List<object>)loop["reps"]);
                    AppRunner.GameConfig.Settings.CoreLoop.RefuelCoinsCost.SetValues((List<object>)loop["refc"]);
                    AppRunner.GameConfig.Settings.CoreLoop.RepairCoinsCost.SetValues((List<object>)loop["repc"]);
                }
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }

            // Server-credited stars and coins are booked as a purchase, and the shopping and total
            // achievements are re-evaluated.
            if (FirstRunCoinsRetrieved + FirstRunStarsRetrieved > 0)
            {
                Managers.Profiles.ActionBuy(FirstRunStarsRetrieved, FirstRunCoinsRetrieved);
                AppRunner.Achieve(new[]
                {
                    AppRunner.AchievementsTypes.Shopping,
                    AppRunner.AchievementsTypes.TotalStars,
                    AppRunner.AchievementsTypes.TotalCoins
                });
            }

            // Marking the update done keeps later Run calls in this session from contacting the
            // server again.
            Managers.Runner.ServerUpdate = true;

            // Each held special offer overwrites the matching car's prices in the game config,
            // after SetOrgValues is called with that car. Offers for car types not in the config
            // are skipped.
            foreach (var carOffer in Managers.Runner.CarsSpecialOffers)
            {
                var gameCar =
                    AppRunner.GameConfig.Settings.Cars.FirstOrDefault(c => c.Type == carOffer.CarType);
                if (gameCar == null) continue;
                carOffer.SetOrgValues(gameCar);
                gameCar.Stars = carOffer.Stars;
                gameCar.SkipStars = carOffer.StarsSkip;
                gameCar.Coins = carOffer.Coins;
                gameCar.SkipCoins = carOffer.CoinsSkip;
            }
        }

        /// <summary>
        /// Downloads the binary settings for the current game version and replaces Config.Settings
        /// with them. On a network error or a deserialization failure, the existing settings stay
        /// in place.
        /// </summary>
        private IEnumerator ServerLoadConfig()
        {
            var form = new WWWForm();
            form.AddField("v", Managers.Runner.GameVersion);
            var www = new WWW(Managers.Runner.GameServerConfigUrl, form);
            www.threadPriority = ThreadPriority.High;
            yield return www;

            if (www.error != null)
                yield break;

            try
            {
                Managers.Runner.Config.Settings =
                    Serializer.LoadFromBinary<ConfigSettings>(www.bytes);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Asks the server to rename the account. The local name changes only when the trimmed
        /// reply is exactly 1; any other reply, or an error, keeps the old name.
        /// </summary>
        private IEnumerator ServerUserName(string newName)
        {
            var dataForSent = new Dictionary<string, object>
            {
                {"action", "user"},
                {"method", "name"},
                {"pid", Managers.Profiles.Player.AccountId},
                {"pkey", Managers.Profiles.Player.AccountKey},
                {"pname", newName}
            };

            var form = new WWWForm();
            form.AddField("data", Encryption.Encrypt(dataForSent.toJson(), GameVariables.SecretKey, GameVariables.SecretIv));
            var www = new WWW(Managers.Runner.GameServerUrl, form);
            yield return www;

            if (string.IsNullOrEmpty(www.error) && !string.IsNullOrEmpty(www.text.Trim()))
            {
                if (www.text.Trim() == "1")
                    Managers.Profiles.Player.AccountName = newName;
            }

            yield return null;
        }

        /// <summary>
        /// Resets the last game and the runner to no car, time attack and simple parking level 1,
        /// marks the tutorial done and clears level progress and unlocked cars. It saves the
        /// profile, then starts closing the tutorial window.
        /// </summary>
        public void SkipTutorial()
        {
            Managers.Profiles.Player.LastGame.Car = (byte) AppRunner.CarType.None;
            Managers.Profiles.Player.LastGame.GameMode = (int) AppRunner.GameModeType.TimeAttack;
            Managers.Profiles.Player.LastGame.Stage = (int) AppRunner.StageType.SimpleParking;
            Managers.Profiles.Player.LastGame.Level = 1;

            Managers.Runner.Car = (byte) AppRunner.CarType.None;
            Managers.Runner.GameMode = AppRunner.GameModeType.TimeAttack;
            Managers.Runner.Stage = AppRunner.StageType.SimpleParking;
            Managers.Runner.Level = 1;

            Managers.Profiles.Player.TutorialDone = true;
            Managers.Profiles.Player.Levels.Clear();
            Managers.Profiles.Player.UnlockedCars.Clear();

            Managers.Profiles.Save(true, false);

            StartCoroutine(SkipTutorialClose());
        }

        /// <summary>
        /// Closes the tutorial directly rather than through SwitchScenes, so it resets the
        /// navigation state itself to match the state Run sets up. ActiveScene None makes the
        /// following switch to MainMenu hide nothing.
        /// </summary>
        private IEnumerator SkipTutorialClose()
        {
            yield return StartCoroutine(TutorialWindow.Show(false));
            BackToScene = UserInterface.UserInterfaceHelper.SceneType.Quit;
            LastScene = UserInterface.UserInterfaceHelper.SceneType.None;
            ActiveScene = UserInterface.UserInterfaceHelper.SceneType.None;
            StartCoroutine(Managers.AppMenu.Toolbar.Show(true));
            StartCoroutine(SwitchScenes(UserInterface.UserInterfaceHelper.SceneType.MainMenu));
        }
    }
}
