/*
 * Drives the game's menu screens as a Unity component. It holds one helper per screen and tracks
 * the active, previous and back-to scenes. Each change runs through the SwitchScenes coroutine,
 * which hides the screen being left and then shows the one being entered. Update turns the back
 * button or Escape into a switch to a back target chosen per scene, and losing pause or focus
 * during GameControls switches to GamePause. SwitchScenes waits on SwitchingScenes so switches run
 * one at a time, pauses and resumes the GameManager around the pause screen, toggles banner ads,
 * and can divert to a fullscreen ad using a counter and a one-shot block flag.
 */
using System;
using System.Collections;

using UnityEngine;

using JetBrains.Annotations;


using Profiles;
using UserInterface;

namespace Management
{
    /// <summary>
    /// Game GUI application layer.
    /// </summary>
    public class AppGameGui : AppBaseMenu
    {
        [CanBeNull] public WindowLoading LoadingWindow;
        [CanBeNull] public WindowLoading MessageWindow;
        public PauseHelper Pause;
        public RateHelper Rating;
        public FacebookPermissionHelper FacebookPermission;
        public ToolbarHelper Toolbar;
        public LevelPickerHelper LevelPicker;
        public LevelUpHelper LevelUp;
        public MechanicHelper Mechanic;
        public OptionsHelper Options;
        public StoreHelper Store;
        public StorePageHelper StoreStars;
        public StorePageHelper StoreCoins;
        public StoreFreeOffersHelper StoreFreeOffers;
        public ControlsHelper Controls;
        public GameGuiHelper GameGui;
        public TutorialHelper Tutorial;
        public FlashbackHelper Flashback;

        /// <summary>
        /// True for the four store scenes. SwitchScenes uses it so that moving between store pages
        /// keeps BackToScene pointing at the scene the store was first entered from.
        /// </summary>
        public bool IsStoreScene(UserInterfaceHelper.SceneType scene)
        {
            return scene == UserInterfaceHelper.SceneType.Store ||
                scene == UserInterfaceHelper.SceneType.StoreFreeOffers ||
                scene == UserInterfaceHelper.SceneType.StoreStars ||
                scene == UserInterfaceHelper.SceneType.StoreCoins;
        }

        /// <summary>
        /// SwitchScenes reads Parked, Crashed and TooSlow and calls PauseGame on this without a
        /// null check, so it has to be set before any switch runs.
        /// </summary>
        public Stages.GameManager GameManager { get; set; }

        /// <summary>
        /// True from the moment a SwitchScenes run claims the switch until its last frame; a later
        /// call polls this flag and waits.
        /// </summary>
        public bool SwitchingScenes { get; private set; }
        /// <summary>
        /// Target of back navigation. Update sets it for some scenes, and SwitchScenes sets it when
        /// entering LevelUp, StageLevels, or a store scene from outside the store.
        /// </summary>
        public UserInterfaceHelper.SceneType BackToScene { get; private set; }
        public UserInterfaceHelper.SceneType LastScene { get; private set; }
        public UserInterfaceHelper.SceneType ActiveScene { get; private set; }

        /// <summary>
        /// Counts entries into ad-banner scenes since the last fullscreen ad and is compared
        /// against the configured FullscreenFrequency.
        /// </summary>
        private int _fullscreenAdsCounter;
        /// <summary>
        /// Set on entering StageLevels and cleared on the next banner-scene entry, so the first
        /// game start after the stage picker never gets a fullscreen ad.
        /// </summary>
        private bool _blockFullscreenAd;

        /// <summary>
        /// Returns false for every scene, so SwitchScenes hides the progress bar on each switch
        /// outside the Tutorial stage and never shows it again.
        /// </summary>
        private bool ShowGameProgress(UserInterfaceHelper.SceneType scene)
        {
            return false;
        }

        /// <summary>
        /// Only the four game-mode start windows count as banner scenes; entering one runs the
        /// banner and fullscreen ad logic in SwitchScenes.
        /// </summary>
        private bool ShowAdBanner(UserInterfaceHelper.SceneType scene)
        {
            return scene == UserInterfaceHelper.SceneType.GameWindowStartTimeAttack ||
                scene == UserInterfaceHelper.SceneType.GameWindowStartValetParking ||
                scene == UserInterfaceHelper.SceneType.GameWindowStartFreeRide ||
                scene == UserInterfaceHelper.SceneType.GameWindowStartLostInAction;
        }

        private void Start()
        {
            // The array is filled from the time attack toolbar in off, bronze, silver, gold order.
            UserInterfaceHelper.TrophyNames = new [] { Toolbar.TimeAttack.TrophyOffName, Toolbar.TimeAttack.TrophyBronzeName, Toolbar.TimeAttack.TrophySilverName, Toolbar.TimeAttack.TrophyGoldName };
        }

        private void Update()
        {
            // exception for rate dialog
            if (Rating.IsVisible)
            {
                return;
            }
            if (FacebookPermission.IsVisible)
            {
                return;
            }

            // handle return button on droid
            if (BackButtonClicked || Input.GetKeyDown(KeyCode.Escape))
            {
                // reset back button
                BackButtonClicked = false;

                // set back to scene
                switch (ActiveScene)
                {
                    // From the mechanic or stage picker, back leads to the start window of the
                    // current game mode. Any other mode returns without switching, and because the
                    // flag was already reset, that press is dropped.
                    case UserInterfaceHelper.SceneType.CarMechanic:
                    case UserInterfaceHelper.SceneType.StageLevels:
                        if (Managers.Runner.GameMode == AppRunner.GameModeType.TimeAttack)
                        {
                            BackToScene = UserInterfaceHelper.SceneType.GameWindowStartTimeAttack;
                        }
                        else if (Managers.Runner.GameMode == AppRunner.GameModeType.LostInAction)
                        {
                            BackToScene = UserInterfaceHelper.SceneType.GameWindowStartLostInAction;
                        }
                        else if (Managers.Runner.GameMode == AppRunner.GameModeType.FreeRide)
                        {
                            BackToScene = UserInterfaceHelper.SceneType.GameWindowStartFreeRide;
                        }
                        else if (Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking)
                        {
                            BackToScene = UserInterfaceHelper.SceneType.GameWindowStartValetParking;
                        }
                        else
                        {
                            return; // stage selection, but not from game mode menu
                        }
                        break;
                    // GameControls and GamePause point back at each other, so during play the back
                    // key toggles the pause screen.
                    case UserInterfaceHelper.SceneType.GameControls:
                        BackToScene = UserInterfaceHelper.SceneType.GamePause;
                        break;
                    case UserInterfaceHelper.SceneType.GamePause:
                        BackToScene = UserInterfaceHelper.SceneType.GameControls;
                        break;
                    case UserInterfaceHelper.SceneType.Settings:
                        BackToScene = UserInterfaceHelper.SceneType.GamePause;
                        break;
                    // Store scenes keep the BackToScene they already hold; the target is picked
                    // after the sound below.
                    case UserInterfaceHelper.SceneType.Store:
                    case UserInterfaceHelper.SceneType.StoreFreeOffers:
                    case UserInterfaceHelper.SceneType.StoreStars:
                    case UserInterfaceHelper.SceneType.StoreCoins:
                        break;
                    // These scenes ignore the back key, and the press is consumed.
                    case UserInterfaceHelper.SceneType.None:
                    case UserInterfaceHelper.SceneType.Quit:
                    case UserInterfaceHelper.SceneType.LevelUp:
                    case UserInterfaceHelper.SceneType.RateWindow:
                    case UserInterfaceHelper.SceneType.GameWindowStartTimeAttack:
                    case UserInterfaceHelper.SceneType.GameWindowStartFreeRide:
                    case UserInterfaceHelper.SceneType.GameWindowStartLostInAction:
                    case UserInterfaceHelper.SceneType.GameWindowStartValetParking:
                    case UserInterfaceHelper.SceneType.GameWindowFinish:
                    case UserInterfaceHelper.SceneType.GameTutorial:
                    case UserInterfaceHelper.SceneType.GameFlashback:
                        return;
                    default:
                        return;
                }

                // The back sound plays only when a switch follows.
                NGUITools.PlaySound(SoundBack);

                // handle exception for IAPStore, return to store
                if (ActiveScene == UserInterfaceHelper.SceneType.StoreCoins || ActiveScene == UserInterfaceHelper.SceneType.StoreStars || ActiveScene == UserInterfaceHelper.SceneType.StoreFreeOffers)
                {
                    // A store subpage goes back to the main Store page. The Store page itself goes
                    // to BackToScene, which holds the scene the store was entered from.
                    StartCoroutine(SwitchScenes(ActiveScene, UserInterfaceHelper.SceneType.Store));
                }
                else
                {
                    StartCoroutine(SwitchScenes(ActiveScene, BackToScene));
                }
            }
        }

        /// <summary>
        /// On suspend during play, switches to the pause screen.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                // auto pause game
                if (ActiveScene == UserInterfaceHelper.SceneType.GameControls)
                {
                    StartCoroutine(SwitchScenes(UserInterfaceHelper.SceneType.GamePause));
                }
            }
        }

        /// <summary>
        /// If pause and focus loss both arrive, the first handler's SwitchScenes sets ActiveScene
        /// to GamePause before its first yield, so the second one finds no GameControls scene and
        /// starts nothing.
        /// </summary>
        private void OnApplicationFocus(bool focusStatus)
        {
            if (!focusStatus)
            {
                // auto pause game
                if (ActiveScene == UserInterfaceHelper.SceneType.GameControls)
                {
                    StartCoroutine(SwitchScenes(UserInterfaceHelper.SceneType.GamePause));
                }
            }
        }

        /// <summary>
        /// Initialize game.
        /// </summary>
        public IEnumerator Run()
        {
            // inital settings
            Controls.RefreshInvertedOption();

            // initialize scenes
            LastScene = UserInterfaceHelper.SceneType.None;
            // Resets both scenes to None, so the first switch exits from None and hides nothing.
            ActiveScene = UserInterfaceHelper.SceneType.None;

            // show toolbar
            yield return StartCoroutine(Toolbar.Show(true));
        }

        /// <summary>
        /// Goes to BackToScene, not LastScene.
        /// </summary>
        public IEnumerator SwitchToLastScene()
        {
            return SwitchScenes(ActiveScene, BackToScene);
        }

        /// <summary>
        /// ActiveScene is read when this is called, so a call made while another switch runs still
        /// exits from the scene active at that moment.
        /// </summary>
        public IEnumerator SwitchScenes(UserInterfaceHelper.SceneType to)
        {
            return SwitchScenes(ActiveScene, to);
        }

        /// <summary>
        /// Switch menu scene layer.
        /// </summary>
        public IEnumerator SwitchScenes(UserInterfaceHelper.SceneType from, UserInterfaceHelper.SceneType to)
        {
            // wait for a running switch
            if (SwitchingScenes)
            {
                // Polls every 0.1 seconds until the running switch clears the flag.
                while (SwitchingScenes)
                {
                    yield return new WaitForSeconds(0.1f);
                }
            }
            // abort game play if stage completed
            if (GameManager.Parked || GameManager.Crashed || GameManager.TooSlow)
            {
                // When the stage has already ended, resuming from pause goes to the finish window
                // instead of the controls. The resume check near the end then does not match, so
                // PauseGame(false) is not called.
                if (from == UserInterfaceHelper.SceneType.GamePause)
                {
                    if (to == UserInterfaceHelper.SceneType.GameControls)
                    {
                        to = UserInterfaceHelper.SceneType.GameWindowFinish;
                    }
                }
            }
            // also hide ad when leaving game pause
            if (from == UserInterfaceHelper.SceneType.GamePause)
            {
                // The banner belongs to the pause screen: it is shown on entering pause and hidden
                // on leaving it.
                AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            }
            // show ad when entering pause
            if (to == UserInterfaceHelper.SceneType.GamePause)
            {
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Banner);
            }


            // switch scenes
            SwitchingScenes = true;
            // Scene state is updated before any screen animates, so Update and the focus handlers
            // already see the target scene during the switch.
            LastScene = from;
            ActiveScene = to;
            // For example, GamePause to Store sets BackToScene to GamePause. Store to StoreCoins
            // leaves it unchanged, so back from StoreCoins reaches Store, and back from Store
            // reaches GamePause.
            if (to == UserInterfaceHelper.SceneType.LevelUp || to == UserInterfaceHelper.SceneType.StageLevels || (IsStoreScene(to) && !IsStoreScene(from)))
            {
                BackToScene = LastScene;
            }

            // show hide progress
            if (!ShowGameProgress(to) && Managers.Runner.Stage != AppRunner.StageType.Tutorial)
            {
                Toolbar.GameProgress.Parent.SetActive(false);
            }

            // handle game progress overlay
            if (from == UserInterfaceHelper.SceneType.GameControls && to == UserInterfaceHelper.SceneType.GamePause)
            {
                // The game is paused only when pause is entered from the controls; coming back
                // from the store it is still paused.
                GameManager.PauseGame(true);
            }
            if (to == UserInterfaceHelper.SceneType.GamePause && from != UserInterfaceHelper.SceneType.Store)
            {
                // The pause panel starts showing without waiting, alongside the hiding of the
                // previous screen. Coming from Store, it is deferred until the store has been
                // hidden.
                StartCoroutine(Pause.Show(true));
            }

            // exit
            switch (from)
            {
                case UserInterfaceHelper.SceneType.None:
                    break;
                case UserInterfaceHelper.SceneType.LevelUp:
                    yield return StartCoroutine(LevelUp.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.StageLevels:
                    yield return StartCoroutine(LevelPicker.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.CarMechanic:
                    yield return StartCoroutine(Mechanic.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.Settings:
                    yield return StartCoroutine(Options.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.Store:
                    yield return StartCoroutine(Store.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.StoreCoins:
                    yield return StartCoroutine(StoreCoins.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.StoreStars:
                    yield return StartCoroutine(StoreStars.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.StoreFreeOffers:
                    yield return StartCoroutine(StoreFreeOffers.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameControls:
                    yield return StartCoroutine(Controls.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartTimeAttack:
                    yield return StartCoroutine(GameGui.WindowStartTa.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartFreeRide:
                    yield return StartCoroutine(GameGui.WindowStartFr.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartLostInAction:
                    yield return StartCoroutine(GameGui.WindowStartLia.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartValetParking:
                    yield return StartCoroutine(GameGui.WindowStartVp.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowFinish:
                    yield return StartCoroutine(GameGui.WindowFinish.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GamePause:
                    yield return StartCoroutine(Pause.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameTutorial:
                    yield return StartCoroutine(Tutorial.Show(false));
                    break;
                case UserInterfaceHelper.SceneType.GameFlashback:
                    yield return StartCoroutine(Flashback.Show(false));
                    break;
                default:
                    // Scenes without a case here, such as Quit or RateWindow, throw when they are
                    // being left.
                    throw new ArgumentOutOfRangeException("from");
            }

            // show pause when returning from store
            if (to == UserInterfaceHelper.SceneType.GamePause && from == UserInterfaceHelper.SceneType.Store)
            {
                StartCoroutine(Pause.Show(true));
            }

            // check ad banner
            if (ShowAdBanner(to))
            {
                // hold back ads if car is not ready
                bool hold = false;
                // The fullscreen ad is held back when the owned car has no fuel or has reached its
                // maximum damage.
                if (AppRunner.CarInfo.Owned != null)
                {
                    if (AppRunner.CarInfo.Owned.CurrentFuel == 0 || AppRunner.CarInfo.Owned.CurrentDamage == AppRunner.CarInfo.Owned.MaxDamage)
                    {
                        hold = true;
                    }
                }

                // Example with FullscreenFrequency 3: the counter goes 0, 1, 2 on three plain
                // banner entries, and the fourth entry, with counter 3, shows the fullscreen ad if
                // the last run parked successfully and the session number is high enough.
                if (!_blockFullscreenAd && GameGui.WindowFinish.RunInfo != null && GameGui.WindowFinish.RunInfo.ParkSuccess && !hold && AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Fullscreen) && _fullscreenAdsCounter >= AppRunner.GameConfig.Settings.Advertising.FullscreenFrequency && Managers.Profiles.Player.SessionNr >= Managers.Runner.Config.Settings.Advertising.ServeAdsFromSession)
                {
                    // The switch ends here: the old screen is already hidden, no new screen is
                    // shown, ActiveScene becomes None, and the intended target is handed to
                    // ShowFullscreenAd.
                    SwitchingScenes = false;
                    ActiveScene = UserInterfaceHelper.SceneType.None;
                    _fullscreenAdsCounter = 0;
                    AppAdvertisement.ShowFullscreenAd(to);
                    yield break;
                }

                // Any entry that reaches this point, even one held back, clears the block, shows
                // the banner and counts toward the next fullscreen ad.
                _blockFullscreenAd = false;
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Banner);
                _fullscreenAdsCounter++;
            }

            // enter new scene
            switch (to)
            {
                case UserInterfaceHelper.SceneType.None:
                    break;
                case UserInterfaceHelper.SceneType.LevelUp:
                    yield return StartCoroutine(LevelUp.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.StageLevels:
                    // Blocks the fullscreen ad on the next game start window.
                    _blockFullscreenAd = true;
                    yield return StartCoroutine(LevelPicker.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.CarMechanic:
                    yield return StartCoroutine(Mechanic.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.Settings:
                    yield return StartCoroutine(Options.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.Store:
                    yield return StartCoroutine(Store.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.StoreCoins:
                    yield return StartCoroutine(StoreCoins.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.StoreStars:
                    yield return StartCoroutine(StoreStars.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.StoreFreeOffers:
                    yield return StartCoroutine(StoreFreeOffers.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameControls:
                    yield return StartCoroutine(Controls.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartTimeAttack:
                    yield return StartCoroutine(GameGui.WindowStartTa.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartFreeRide:
                    yield return StartCoroutine(GameGui.WindowStartFr.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartLostInAction:
                    yield return StartCoroutine(GameGui.WindowStartLia.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowStartValetParking:
                    yield return StartCoroutine(GameGui.WindowStartVp.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameWindowFinish:
                    yield return StartCoroutine(GameGui.WindowFinish.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GamePause:
                    // Nothing is shown here because the pause panel was already started before the
                    // exit step.
                    break;
                case UserInterfaceHelper.SceneType.GameTutorial:
                    yield return StartCoroutine(Tutorial.Show(true));
                    break;
                case UserInterfaceHelper.SceneType.GameFlashback:
                    yield return StartCoroutine(Flashback.Show(true));
                    break;
                default:
                    // An unhandled target throws after the previous screen has already been
                    // hidden.
                    throw new ArgumentOutOfRangeException("to");
            }

            // show game progress
            if (ShowGameProgress(to) && Managers.Runner.Stage != AppRunner.StageType.Tutorial)
            {
                Toolbar.GameProgress.Parent.SetActive(true);
            }
            if (from == UserInterfaceHelper.SceneType.GamePause && to == UserInterfaceHelper.SceneType.GameControls)
            {
                // Resumes play only for the pause-to-controls path; the path diverted to the
                // finish window stays paused.
                GameManager.PauseGame(false);
            }

            // Waits one frame before releasing the switch, so a queued switch starts no earlier
            // than the next frame.
            yield return null;

            SwitchingScenes = false;
        }

        /// <summary>
        /// Called when player profile reaches next level.
        /// </summary>
        protected override void PlayerOnLevelUp(LevelUpEventArgs e)
        {
            // The level-up screen is refreshed before switching, and SwitchScenes records the
            // scene active at that moment as BackToScene.
            LevelUp.Refresh(e);
            StartCoroutine(SwitchScenes(UserInterfaceHelper.SceneType.LevelUp));
        }
    }
}
