/*
 * Drives the end-of-run screen: it fills its panels from the current RunInfo, plays the reward
 * animations once, writes the run's results into the player profile and then reacts to the finish
 * buttons. Show is the entry point. It may first show a world record popup and stop;
 * BtnWorldRecordOk then calls Show again. After that it calls RefreshBefore or
 * RefreshBeforeTutorial to set up the labels, runs the base show, and starts RefreshAfter to
 * animate rewards and update stats. RunInfo.Processed is set once the results are recorded, so a
 * later Show for the same run shows the final values without counting again. The flashback and
 * skip buttons only act while _failureOptionsReady is true, and they can charge free uses or coins
 * through the profile manager.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Management;
using Plugins.Google.Analytics;
using Profiles;
using Stages;
using UnityEngine;

namespace UserInterface
{

    public class GameGuiFinishHelper : UserInterfaceHelper
    {

        // Variables

        private bool _showFlashback;
        /// <summary>
        /// Set by RefreshBefore and read by BtnSkipLevel: true when the last level is reached or
        /// the profile already holds the next level, so skipping costs nothing.
        /// </summary>
        private bool _skipAlreadyPaid;
        /// <summary>
        /// Kept so BtnWorldRecordOk can stop the world record sound if it is still playing when the
        /// popup is closed.
        /// </summary>
        private AudioSource _wrSound;
        /// <summary>
        /// Cached in Start so RefreshAfter can switch the highlight bar between a 40-high row
        /// (world best coins) and 20-high rows.
        /// </summary>
        private UISprite _successBarSprite;
        /// <summary>
        /// Gate for BtnFlashback and BtnSkipLevel: false while the panel is showing, true once
        /// base.Show has finished, and false again after a choice is taken, so a second tap cannot
        /// charge twice.
        /// </summary>
        private bool _failureOptionsReady = false;
        /// <summary>
        /// Static, so every instance shares it; Start rebuilds it from the localization each time,
        /// and RefreshBeforeTutorial picks one at random on a tutorial park.
        /// </summary>
        private static string[] _successLabels;

        // References

        public UILabel Title;
        public GameObject CarBonusHolder;
        public UILabel CarBonus;
        public UILabel TutorialLabel;
        public UISprite FlashbackTimeLeftSprite;
        public GameObject Social;
        public Transform SuccessBar;
        public GameGuiFinishTimes Times;
        public GameGuiSuccess SuccessPanels;
        public GameGuiFailure FailureFlashback;
        public GameGuiFailure FailureSkipLevel;
        public GameObject FailureValetParking;
        public GameGuiFinishButtons Buttons;
        /// <summary>
        /// One progress widget per game mode; RefreshBefore activates only the parent that matches
        /// RunInfo.GameMode.
        /// </summary>
        public GameGuiLevelProgress LevelProgressTa;
        public GameGuiLevelProgress LevelProgressFr;
        public GameGuiLevelProgress LevelProgressLia;
        public CustomizationWindow NoMoneyWindow;
        public AudioSource PointsSound;
        public AudioClip StarsSoundClip;
        public AudioClip SuccessSoundClip;
        public AudioClip WorldRecordSoundClip;
        public GameObject WorldRecord;
        public UILabel WorldRecordLabel;
        public GameObject WatchVideo;
        public UILabel WatchVideoReward;

        // Properties

        public GameRunInfo RunInfo { get; set; }

        // Methods

        private void Start()
        {
            // The interface starts hidden and raised 600 units; the world record popup is also
            // hidden until Show finds a new record.
            InterfaceObject.SetActive(false);
            InterfaceObject.transform.localPosition = new Vector3(0, 600, 0);
            WorldRecord.SetActive(false);
            TutorialLabel.text = string.Empty;
            _successBarSprite = SuccessBar.GetComponent<UISprite>();
            _successLabels = new[] { GameLocalization.Game.Tutorial.Success1, GameLocalization.Game.Tutorial.Success2, GameLocalization.Game.Tutorial.Success3, GameLocalization.Game.Tutorial.Success4, GameLocalization.Game.Tutorial.Success5 };
        }

        /// <summary>
        /// The world record branch returns before base.Show, so the normal panel, RefreshAfter and
        /// the failure gate all wait until BtnWorldRecordOk calls Show(true) again;
        /// ProcessedWorldRecord then stops the popup from showing a second time.
        /// </summary>
        public override IEnumerator Show(bool visible)
        {
            _failureOptionsReady = false;
            // The timer is started by name in RefreshAfter, so it must be stopped by name here to
            // kill a countdown left over from an earlier show.
            StopCoroutine("FlashbackTimer");
            WatchVideo.SetActive(false);

            // WR
            if (visible && RunInfo.WorldsBestTime && !RunInfo.ProcessedWorldRecord)
            {
                WorldRecordLabel.text = BaseBehaviour.FormatTime(RunInfo.BestTimeNew);
                RunInfo.ProcessedWorldRecord = true;
                WorldRecord.SetActive(true);
                _wrSound = NGUITools.PlaySound(WorldRecordSoundClip);
                yield break;
            }

            if (visible)
            {
                AppAdvertisement.ShowAd(AppAdvertisement.AdType.Banner);
                // The success sound plays only on the first show of a run; once RefreshAfter has
                // set Processed, a later show stays silent.
                if (RunInfo.ParkSuccess && !RunInfo.Processed)
                    NGUITools.PlaySound(SuccessSoundClip);
                if (RunInfo.StageType != AppRunner.StageType.Tutorial)
                    RefreshBefore();
                else
                    RefreshBeforeTutorial();
            }

            // RefreshBefore has to run before this so the panel is filled before it appears;
            // RefreshAfter runs only after the show has finished.
            yield return StartCoroutine(base.Show(visible));

            if(visible)
            {
                StartCoroutine(RefreshAfter());
                // Set only after RefreshAfter has started, so failure buttons tapped during the
                // show are ignored.
                _failureOptionsReady = true;
            }

        }

        private void RefreshBefore()
        {

            // The valet parking failure tile replaces the usual flashback and skip tiles, which
            // are set to Hidden further down for the same case.
            FailureValetParking.SetActive(RunInfo.GameMode == AppRunner.GameModeType.ValetParking && RunInfo.ParkFailure);
            
            SuccessBar.gameObject.SetActive(false);
            Social.SetActive(false);

            // The second flag marks the modes whose reward panel includes a world best row:
            // TimeAttack and ValetParking.
            SuccessPanels.Reset(RunInfo.ParkSuccess, RunInfo.GameMode == AppRunner.GameModeType.TimeAttack || RunInfo.GameMode == AppRunner.GameModeType.ValetParking);

            Buttons.Reset();

            Times.Reset(RunInfo);

            // Title & multiplier

            var titleOffset = Title.transform.localPosition;
            // The title moves right to make room for the car multiplier badge. For example,
            // multiplier 2 on a successful TimeAttack park gives x = -195 and badge "x2"; a
            // multiplier of 1, a failure or valet parking gives -230 and no badge.
            titleOffset.x = AppRunner.CarInfo.Settings.Multiplier > 1 && RunInfo.ParkSuccess && RunInfo.GameMode != AppRunner.GameModeType.ValetParking ? -195 : -230;
            Title.transform.localPosition = titleOffset;

            CarBonusHolder.SetActive(AppRunner.CarInfo.Settings.Multiplier > 1 && RunInfo.ParkSuccess && RunInfo.GameMode != AppRunner.GameModeType.ValetParking);
            CarBonus.text = "x" + AppRunner.CarInfo.Settings.Multiplier;

            // Flashback button

            var flashbackState = RunInfo.ParkAction == GameRunInfo.ParkActionType.Crashed ? GameGuiFailure.FailureTileState.Enabled : RunInfo.ParkAction == GameRunInfo.ParkActionType.TooSlow ? GameGuiFailure.FailureTileState.Disabled : GameGuiFailure.FailureTileState.Disabled;

            if (RunInfo.GameMode == AppRunner.GameModeType.ValetParking && RunInfo.ParkFailure)
                flashbackState = GameGuiFailure.FailureTileState.Hidden;

            // A full ring on a crash is the starting point for FlashbackTimer, which then drains
            // it over ten seconds.
            FlashbackTimeLeftSprite.fillAmount = RunInfo.ParkAction == GameRunInfo.ParkActionType.Crashed ? 1 : 0;
            // Read at the end of RefreshAfter to decide whether the flashback countdown starts.
            _showFlashback = flashbackState == GameGuiFailure.FailureTileState.Enabled;

            // The last flag makes the flashback free in the newbies area and in practice mode, the
            // same cases BtnFlashback handles without cost.
            FailureFlashback.Reset(flashbackState, UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeFlashbacks, UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.Flashback, RunInfo.StageType == AppRunner.StageType.NewbiesArea || UserInterfaceHelper.Managers.AppGameGui.GameManager.PracticeMode);

            // Skip Level button

            if (RunInfo.GameMode != AppRunner.GameModeType.FreeRide && RunInfo.GameMode != AppRunner.GameModeType.ValetParking)
            {

                // Reset for every run so a value from an earlier run cannot carry over.
                _skipAlreadyPaid = false;

                if (RunInfo.LastLevel)
                    _skipAlreadyPaid = true;
                else
                {
                    // A profile entry for LevelNumber + 1 in the same mode and stage means the
                    // next level is already open. For example, failing level 4 when level 5 is
                    // stored makes the skip free.
                    var profilePlayerLevel = UserInterfaceHelper.Managers.Profiles.Player.Levels.FirstOrDefault(l => l.GameMode == (byte)RunInfo.GameMode && l.Stage == (byte)RunInfo.StageType && l.LevelNumber == RunInfo.LevelNumber + 1);
                    if(profilePlayerLevel != null)
                        _skipAlreadyPaid = true;
                }

                // The tile is enabled on any failure outside practice mode. The free-skip count
                // and the coin price are passed only when the level has no progress yet and has
                // not been paid for; otherwise both are 0, which matches the cases where
                // BtnSkipLevel charges nothing.
                FailureSkipLevel.Reset(RunInfo.ParkFailure ? (UserInterfaceHelper.Managers.AppGameGui.GameManager.PracticeMode ? GameGuiFailure.FailureTileState.Disabled : GameGuiFailure.FailureTileState.Enabled) : GameGuiFailure.FailureTileState.Disabled, RunInfo.ProgressOld == 0 && !_skipAlreadyPaid ? UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeSkipLevel : 0, RunInfo.ProgressOld == 0 && !_skipAlreadyPaid ? UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.SkipLevel : 0, RunInfo.StageType == AppRunner.StageType.NewbiesArea);
            }
            else if (RunInfo.GameMode == AppRunner.GameModeType.FreeRide)
                FailureSkipLevel.Reset(RunInfo.ParkFailure ? GameGuiFailure.FailureTileState.Disabled : GameGuiFailure.FailureTileState.Disabled, 0, 0, false);
            else if (RunInfo.GameMode == AppRunner.GameModeType.ValetParking)
                FailureSkipLevel.Reset(GameGuiFailure.FailureTileState.Hidden, 0, 0, false);

            // Success panel

            LevelProgressTa.Parent.SetActive(RunInfo.GameMode == AppRunner.GameModeType.TimeAttack);
            LevelProgressFr.Parent.SetActive(RunInfo.GameMode == AppRunner.GameModeType.FreeRide);
            LevelProgressLia.Parent.SetActive(RunInfo.GameMode == AppRunner.GameModeType.LostInAction);
            
            switch (RunInfo.GameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    SuccessPanels.RewardWorldsBest.Title.text = GameLocalization.Game.Finish.RewardWr;
                    // Before processing, the widget shows the old progress so RefreshAfter can
                    // animate from old to new; on a later show it jumps straight to the new value.
                    LevelProgressTa.Refresh(RunInfo.Processed ? RunInfo.ProgressNew : RunInfo.ProgressOld);
                    break;
                case AppRunner.GameModeType.FreeRide:
                    // Free ride progress is divided by three with integer division; for example,
                    // progress 7 shows as 2. AnimateStar in RefreshAfter uses the same division.
                    LevelProgressFr.Refresh((RunInfo.Processed ? RunInfo.ProgressNew : RunInfo.ProgressOld) / 3);
                    break;
                case AppRunner.GameModeType.LostInAction:
                    LevelProgressLia.Refresh(RunInfo.Processed ? RunInfo.ProgressNew : RunInfo.ProgressOld);
                    break;
                case AppRunner.GameModeType.ValetParking:
                    // The world best reward row is reused as the paycheck row in valet parking.
                    SuccessPanels.RewardWorldsBest.Title.text = GameLocalization.Game.Finish.TitlePaycheck;
                    break;
            }

            switch (RunInfo.ParkAction)
            {
                case GameRunInfo.ParkActionType.Parked:
                case GameRunInfo.ParkActionType.StageCompleted:
                    Title.text = GameLocalization.Game.Finish.TitleSuccess;
                    break;
                case GameRunInfo.ParkActionType.TooSlow:
                    Title.text = GameLocalization.Game.Finish.TitleTooSlow;
                    break;
                case GameRunInfo.ParkActionType.Crashed:
                    Title.text = GameLocalization.Game.Finish.TitleCrashed;
                    break;
            }

            // On a later show the reward panels are filled with their final values at once,
            // because RefreshAfter skips the animation for processed runs.
            if (RunInfo.Processed)
                SuccessPanels.SetAll(RunInfo);

        }

        /// <summary>
        /// Tutorial runs show no rewards, no multiplier badge and no flashback; only the skip tile
        /// and a hint label change with the outcome.
        /// </summary>
        private void RefreshBeforeTutorial()
        {

            SuccessBar.gameObject.SetActive(false);
            Social.SetActive(false);
            CarBonusHolder.SetActive(false);

            SuccessPanels.Reset(false, false);

            Buttons.Reset();

            Times.Reset(RunInfo);

            FailureFlashback.Reset(GameGuiFailure.FailureTileState.Hidden, 0, 0, false);

            var titleOffset = Title.transform.localPosition;
            titleOffset.x = -230;
            Title.transform.localPosition = titleOffset;

            // For example, a crash on attempt 3 with no progress enables the skip tile; a crash on
            // attempt 1 with no progress on a non-final level leaves it disabled, and the hint
            // then reads Fail instead of Skip.
            var showSkipLevel = RunInfo.ParkFailure && !RunInfo.LastLevel && (RunInfo.Attempt > 2 || RunInfo.ProgressOld + RunInfo.ProgressNew > 0);
            FailureSkipLevel.Reset(showSkipLevel ? GameGuiFailure.FailureTileState.Enabled : GameGuiFailure.FailureTileState.Disabled, 0, 0, false);

            switch (RunInfo.ParkAction)
            {
                case GameRunInfo.ParkActionType.StageCompleted:
                    Title.text = GameLocalization.Game.Finish.TitleSuccess;
                    TutorialLabel.text = GameLocalization.Game.Tutorial.Finish;
                    break;
                case GameRunInfo.ParkActionType.Parked:
                    Title.text = GameLocalization.Game.Finish.TitleSuccess;
                    // Random.Range with int arguments excludes the upper bound, so the index runs
                    // from 0 to the last of the five labels.
                    TutorialLabel.text = _successLabels[UnityEngine.Random.Range(0, _successLabels.Length)];
                    break;
                case GameRunInfo.ParkActionType.TooSlow:
                    Title.text = GameLocalization.Game.Finish.TitleTooSlow;
                    TutorialLabel.text = GameLocalization.Game.Tutorial.Slow;
                    break;
                case GameRunInfo.ParkActionType.Crashed:
                    Title.text = GameLocalization.Game.Finish.TitleCrashed;
                    TutorialLabel.text = showSkipLevel ? GameLocalization.Game.Tutorial.Skip : GameLocalization.Game.Tutorial.Fail;
                    break;
            }

        }

        /// <summary>
        /// Runs after the panel is shown. For an unprocessed non-tutorial run it animates each
        /// non-zero reward, records results, achievements and rating prompts, and then marks the
        /// run processed. For a tutorial completion it resets the profile for normal play. In every
        /// case it then sets up the buttons and may start the flashback countdown.
        /// </summary>
        private IEnumerator RefreshAfter()
        {

            WatchVideoReward.text = AppRunner.GameConfig.Settings.Advertising.VideoReward.ToString();
            // The video button is shown only when an ad can play; BtnWatchVideo hides it again
            // once the ad starts.
            WatchVideo.SetActive(AppAdvertisement.IsAvailable(AppAdvertisement.AdType.Video));

            if (!RunInfo.Processed && RunInfo.StageType != AppRunner.StageType.Tutorial)
            {

                // The mute option silences only the reward counting sound; the original volume is
                // restored at the end of this branch.
                var oldVolume = PointsSound.volume;

                if (UserInterfaceHelper.Managers.Profiles.Options.Sound.MuteSound)
                    PointsSound.volume = 0;

                if (UserInterfaceHelper.Managers.AppGameGui.GameManager.PracticeMode)
                    GoogleAnalytics.SendEvent("TA_PracticeMode", string.Format("{0}_{1:000}", RunInfo.StageType, RunInfo.LevelNumber), RunInfo.ParkAction.ToString(), 0L);
                else
                    GoogleAnalytics.SendEvent(RunInfo.GameMode.ToString(), string.Format("{0}_{1:000}", RunInfo.StageType, RunInfo.LevelNumber), RunInfo.ParkAction.ToString(), (long)RunInfo.BestTimeNew);

                yield return new WaitForSeconds(0.5f);

                // Cleared again by BackColliderTap once all reward parts have been animated.
                SuccessPanels.Animating = true;

                if (RunInfo.ParkSuccess)
                {

                    switch (RunInfo.GameMode)
                    {
                        case AppRunner.GameModeType.TimeAttack:
                            LevelProgressTa.Animating = true;
                            // Each yield waits for the star animation to finish before the reward
                            // rows begin counting.
                            yield return StartCoroutine(LevelProgressTa.AnimateStar(RunInfo.ProgressOld, RunInfo.ProgressNew, StarsSoundClip));
                            break;
                        case AppRunner.GameModeType.FreeRide:
                            LevelProgressFr.Animating = true;
                            yield return StartCoroutine(LevelProgressFr.AnimateStar(RunInfo.ProgressOld / 3, RunInfo.ProgressNew / 3, StarsSoundClip));
                            break;
                        case AppRunner.GameModeType.LostInAction:
                            LevelProgressLia.Animating = true;
                            yield return StartCoroutine(LevelProgressLia.AnimateStar(RunInfo.ProgressOld, RunInfo.ProgressNew, StarsSoundClip));
                            break;
                    }

                    // The bar is moved behind each reward row as it counts, and only rows with a
                    // non-zero amount get a step.
                    SuccessBar.gameObject.SetActive(true);
                    
                    // Big bar

                    if (RunInfo.Reward.CoinsWorldsBest > 0)
                    {
                        SuccessBar.localPosition = new Vector3(-120, 21, 0);
                        _successBarSprite.height = 40;

                        // World best coins have no total label, so null is passed, and the row
                        // uses the taller 40-unit bar before it returns to 20.
                        yield return StartCoroutine(SuccessPanels.AnimatePart(null, SuccessPanels.RewardWorldsBest.Amount, 0, RunInfo.Reward.CoinsWorldsBest, PointsSound));

                        _successBarSprite.height = 20;
                    }

                    // Small bar left

                    if (RunInfo.Reward.StarsLevel > 0)
                    {
                        SuccessBar.localPosition = new Vector3(-120, -19, 0);
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.RewardTotal.Amount, SuccessPanels.RewardLevel.Amount, 0, RunInfo.Reward.StarsLevel, PointsSound));
                    }

                    if (RunInfo.Reward.StarsExtras > 0)
                    {
                        SuccessBar.localPosition = new Vector3(-120, -39, 0);
                        // Extras continue from StarsLevel, so the stars total keeps counting from
                        // where the level stars stopped; StarsLevel is 0 when its own row was
                        // skipped.
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.RewardTotal.Amount, SuccessPanels.RewardExtras.Amount, RunInfo.Reward.StarsLevel, RunInfo.Reward.StarsExtras, PointsSound));
                    }

                    // Small bar right

                    int partTotal = 0;

                    if (RunInfo.Reward.ExpLevel > 0)
                    {
                        SuccessBar.localPosition = new Vector3(120, 21, 0);
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.ExpTotal.Amount, SuccessPanels.ExpLevel.Amount, partTotal, RunInfo.Reward.ExpLevel, PointsSound));
                        partTotal += RunInfo.Reward.ExpLevel;
                    }

                    if (RunInfo.Reward.ExpBestTime > 0)
                    {
                        SuccessBar.localPosition = new Vector3(120, 1, 0);
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.ExpTotal.Amount, SuccessPanels.ExpBestTime.Amount, partTotal, RunInfo.Reward.ExpBestTime, PointsSound));
                        partTotal += RunInfo.Reward.ExpBestTime;
                    }

                    if (RunInfo.Reward.ExpFirstTry > 0)
                    {
                        SuccessBar.localPosition = new Vector3(120, -19, 0);
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.ExpTotal.Amount, SuccessPanels.ExpFirstTry.Amount, partTotal, RunInfo.Reward.ExpFirstTry, PointsSound));
                        partTotal += RunInfo.Reward.ExpFirstTry;
                    }

                    if (RunInfo.Reward.ExpExtras > 0)
                    {
                        SuccessBar.localPosition = new Vector3(120, -39, 0);
                        yield return StartCoroutine(SuccessPanels.AnimatePart(SuccessPanels.ExpTotal.Amount, SuccessPanels.ExpExtras.Amount, partTotal, RunInfo.Reward.ExpExtras, PointsSound));
                    }

                    SuccessBar.gameObject.SetActive(false);

                    BackColliderTap();

                }

                // Set before the profile updates, so these are made only once for this RunInfo
                // even if Show runs again.
                RunInfo.Processed = true;

                // First try / stage completed ball

                if (RunInfo.ParkAction == GameRunInfo.ParkActionType.StageCompleted && !UserInterfaceHelper.Managers.Profiles.Player.CompletedStages.Any(s => s.GameMode == (byte)RunInfo.GameMode && s.StageType == (byte)RunInfo.StageType && s.Car == RunInfo.CarType))
                {
                    UserInterfaceHelper.Managers.Profiles.Player.CompletedStages.Add(new ProfilePlayerStage((byte)RunInfo.StageType, (byte)RunInfo.GameMode, RunInfo.CarType));
                    AppFacebooks.StoryCompleteStage(GameLocalization.Game.Stages.GetStageName(RunInfo.StageType), (byte)RunInfo.StageType, (byte)RunInfo.GameMode, RunInfo.CarType);
                }

                // Manage stats in profile

                switch (RunInfo.ParkAction)
                {
                    case GameRunInfo.ParkActionType.Parked:
                    case GameRunInfo.ParkActionType.StageCompleted:
                        // Only parks and stage completions add stars, coins and experience; both
                        // failures record only the distance, with the flag telling TooSlow (true)
                        // from Crashed (false).
                        UserInterfaceHelper.Managers.Profiles.ActionPark(RunInfo.Reward.StarsTotal, RunInfo.Reward.CoinsTotal, RunInfo.Reward.ExpTotal, RunInfo.LevelDistance, RunInfo.GameMode, RunInfo.CarType);
                        break;
                    case GameRunInfo.ParkActionType.TooSlow:
                        UserInterfaceHelper.Managers.Profiles.ActionParkFail(RunInfo.LevelDistance, RunInfo.GameMode, RunInfo.CarType, true);
                        break;
                    case GameRunInfo.ParkActionType.Crashed:
                        UserInterfaceHelper.Managers.Profiles.ActionParkFail(RunInfo.LevelDistance, RunInfo.GameMode, RunInfo.CarType, false);
                        break;
                }

                // Achievements

                if (RunInfo.ParkSuccess)
                    CallAchievements();

                if (RunInfo.StageType != AppRunner.StageType.Tutorial)
                {
                    // Rating system

                    if (RunInfo.ParkAction == GameRunInfo.ParkActionType.StageCompleted)
                        AppRunner.Rate(AppRunner.RatingSystemStarterType.ParkingCompleted);
                    else if (RunInfo.WorldsBestTime)
                        AppRunner.Rate(AppRunner.RatingSystemStarterType.NewWorldRecord);
                    else if (RunInfo.ParkingStreak >= AppRunner.GameConfig.Settings.RatingSystem.LevelsStreak)
                        AppRunner.Rate(AppRunner.RatingSystemStarterType.ParkingWonStreak);
                }

                PointsSound.volume = oldVolume;

            }
            else
            {
                // Unlock car from "last car from tutorial" & prepare car for other modes to get saved.
                if (RunInfo.StageType == AppRunner.StageType.Tutorial && RunInfo.ParkAction == GameRunInfo.ParkActionType.StageCompleted)
                {
                    // Finishing the tutorial points both the saved last game and the runner at
                    // TimeAttack, SimpleParking, level 1, with no car chosen.
                    UserInterfaceHelper.Managers.Profiles.Player.LastGame.Car = (byte)AppRunner.CarType.None;
                    UserInterfaceHelper.Managers.Profiles.Player.LastGame.GameMode = (byte)AppRunner.GameModeType.TimeAttack;
                    UserInterfaceHelper.Managers.Profiles.Player.LastGame.Stage = (byte)AppRunner.StageType.SimpleParking;
                    UserInterfaceHelper.Managers.Profiles.Player.LastGame.Level = 1;
                    UserInterfaceHelper.Managers.Runner.Car = (byte)AppRunner.CarType.None;
                    UserInterfaceHelper.Managers.Runner.GameMode = AppRunner.GameModeType.TimeAttack;
                    UserInterfaceHelper.Managers.Runner.Stage = AppRunner.StageType.SimpleParking;
                    UserInterfaceHelper.Managers.Runner.Level = UserInterfaceHelper.Managers.Profiles.Player.LastGame.Level;

                    // Every tutorial level must have been beaten

                    if (UserInterfaceHelper.Managers.Profiles.Player.Levels.All(l => l.ProgressPoints != 0))
                        AppRunner.Achieve(new[] { AppRunner.AchievementsTypes.TutorialDone });
                    
                    UserInterfaceHelper.Managers.Profiles.Player.TutorialDone = true;
                    // The tutorial level and car records are cleared before saving, once
                    // TutorialDone is set.
                    UserInterfaceHelper.Managers.Profiles.Player.Levels.Clear();
                    UserInterfaceHelper.Managers.Profiles.Player.UnlockedCars.Clear();
                    UserInterfaceHelper.Managers.Profiles.Save(true);
                }
            }

            // A short pause after the rewards before the finish buttons change.
            yield return new WaitForSeconds(0.2f);

            // Free ride and valet parking each have their own button layout; the other modes use
            // the general one, with a flag for the tutorial stage.
            if (RunInfo.GameMode == AppRunner.GameModeType.FreeRide)
                Buttons.RefreshFreeRide(RunInfo.ParkAction);
            else if (RunInfo.GameMode == AppRunner.GameModeType.ValetParking)
                Buttons.RefreshValetParking();
            else
                Buttons.Refresh(RunInfo.ParkAction, true, RunInfo.StageType == AppRunner.StageType.Tutorial);

            // Flashback timer

            if (RunInfo.StageType != AppRunner.StageType.Tutorial && _showFlashback)
                StartCoroutine("FlashbackTimer");

        }

        /// <summary>
        /// Builds the achievement list to check after a successful park: six general ones for every
        /// mode, plus mode-specific and sometimes stage-specific ones. Any other mode throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void CallAchievements()
        {

            var achievements = new List<AppRunner.AchievementsTypes> { AppRunner.AchievementsTypes.GameProgress, AppRunner.AchievementsTypes.TotalCoins, AppRunner.AchievementsTypes.TotalStars, AppRunner.AchievementsTypes.PlayerLevel, AppRunner.AchievementsTypes.DistanceDriven, AppRunner.AchievementsTypes.DistanceDrivenSingleCar };

            switch (RunInfo.GameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    achievements.Add(AppRunner.AchievementsTypes.ParkedTimesTimeAttack);
                    if (RunInfo.StageType == AppRunner.StageType.SimpleParking)
                    {
                        achievements.Add(AppRunner.AchievementsTypes.TaCarsSimpleParking);
                        achievements.Add(AppRunner.AchievementsTypes.TaStarsSimpleParking);
                    }
                    else if (RunInfo.StageType == AppRunner.StageType.Supermarket)
                    {
                        achievements.Add(AppRunner.AchievementsTypes.TaCarsSupermarket);
                        achievements.Add(AppRunner.AchievementsTypes.TaStarsSupermarket);
                    }
                    break;
                case AppRunner.GameModeType.FreeRide:
                    achievements.Add(AppRunner.AchievementsTypes.LevelsFreeRide);
                    achievements.Add(AppRunner.AchievementsTypes.ParkedTimesFreeRide);
                    if (RunInfo.StageType == AppRunner.StageType.SimpleParking)
                        achievements.Add(AppRunner.AchievementsTypes.FrCarsSimpleParking);
                    else if (RunInfo.StageType == AppRunner.StageType.Supermarket)
                        achievements.Add(AppRunner.AchievementsTypes.FrCarsSupermarket);
                    break;
                case AppRunner.GameModeType.LostInAction:
                    achievements.Add(AppRunner.AchievementsTypes.LevelsLostInAction);
                    achievements.Add(AppRunner.AchievementsTypes.ParkedTimesLostInAction);
                    if (RunInfo.StageType == AppRunner.StageType.AmazingMaze)
                        achievements.Add(AppRunner.AchievementsTypes.LiaCarsAmazinMaze);
                    break;
                case AppRunner.GameModeType.ValetParking:
                    achievements.Add(AppRunner.AchievementsTypes.ParkedTimesValetParking);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            AppRunner.Achieve(achievements);
        }

        /// <summary>
        /// Drains the flashback ring over ten seconds and then disables the tile. For example,
        /// after 4 seconds fillAmount is (10 - 4) / 10 = 0.6. BtnFlashback stops it when a
        /// flashback is taken.
        /// </summary>
        private IEnumerator FlashbackTimer()
        {
            var deadline = Time.time + 10;
            while (Time.time < deadline)
            {
                FlashbackTimeLeftSprite.fillAmount = (deadline - Time.time) * 1 / 10;
                yield return null;
            }
            FlashbackTimeLeftSprite.fillAmount = 0;
            FailureFlashback.ResetState(GameGuiFailure.FailureTileState.Disabled);
        }

        /// <summary>
        /// Counts one flashback and takes one off the crashed total for the current mode. Only
        /// TimeAttack, FreeRide and LostInAction are handled; other modes throw
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void ManageProfileOnFlashback()
        {
            // Set up profile for flashback

            UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.Flashbacks++;

            switch (RunInfo.GameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.GamesTimeAttack.Crashed--;
                    break;
                case AppRunner.GameModeType.FreeRide:
                    UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.GamesFreeRide.Crashed--;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.GamesLostInAction.Crashed--;
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

        }

        private void BtnCarUpgrade(GameObject button)
        {
            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            // The runner opens the garage and then goes on to the car upgrades scene.
            UserInterfaceHelper.Managers.Runner.InitialScene = SceneType.Garage;
            UserInterfaceHelper.Managers.Runner.InitialScene2 = SceneType.CarUpgrades;
            StartCoroutine(BackToMenu());
        }

        private void BtnFinish(GameObject button)
        {
            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            // Valet parking returns the runner to the mode, car, stage and level saved in its Prev
            // fields; other modes reset the saved last level to 1.
            if (RunInfo.GameMode == AppRunner.GameModeType.ValetParking)
            {
                UserInterfaceHelper.Managers.Runner.GameMode = UserInterfaceHelper.Managers.Runner.PrevGameMode;
                UserInterfaceHelper.Managers.Runner.Car = UserInterfaceHelper.Managers.Runner.PrevCar;
                UserInterfaceHelper.Managers.Runner.Stage = UserInterfaceHelper.Managers.Runner.PrevStage;
                UserInterfaceHelper.Managers.Runner.Level = UserInterfaceHelper.Managers.Runner.PrevLevel;
            }
            else
                UserInterfaceHelper.Managers.Profiles.Player.LastGame.Level = 1;
            UserInterfaceHelper.Managers.Runner.InitialScene = SceneType.Garage;
            UserInterfaceHelper.Managers.Runner.InitialScene2 = SceneType.None;
            StartCoroutine(BackToMenu());
        }

        private void BtnNext(GameObject button)
        {
            StartCoroutine(ShowScene(SceneType.None, "WinFinish_BtnNext"));
        }

        private void BtnRetry(GameObject button)
        {
            StartCoroutine(ShowScene(SceneType.None, "WinFinish_BtnRetry"));
        }

        private void BtnStartAgain(GameObject button)
        {
            StartCoroutine(ShowScene(SceneType.None, "WinFinish_BtnStartAgain"));
        }

        private void BtnFlashback(GameObject button)
        {

            // Ignored until Show has finished, and after a flashback has already been chosen.
            if (!_failureOptionsReady) return;

            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);

            // Cost checks run in order: free in the newbies area or practice mode, then a stored
            // free flashback, then a coin check. With too few coins, the no-money window opens and
            // the gate stays open so the player can try again.
            if (RunInfo.StageType == AppRunner.StageType.NewbiesArea || UserInterfaceHelper.Managers.AppGameGui.GameManager.PracticeMode)
            {
                _failureOptionsReady = false;
                ManageProfileOnFlashback();
                StopCoroutine("FlashbackTimer");
                ShowScene(SceneType.GameFlashback);
            }
            else if (UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeFlashbacks > 0)
            {
                _failureOptionsReady = false;
                ManageProfileOnFlashback();
                UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeFlashbacks--;
                UserInterfaceHelper.Managers.Profiles.Save(true);
                StopCoroutine("FlashbackTimer");
                ShowScene(SceneType.GameFlashback);
            }
            else if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.Flashback > UserInterfaceHelper.Managers.Profiles.Player.OwnedCoins)
            {
                // The finish interface is hidden while the window is open; BtnWindowCancel shows
                // it again.
                NoMoneyWindow.Refresh(gameObject);
                InterfaceObject.SetActive(false);
                StartCoroutine(NoMoneyWindow.Show(true));
            }
            else
            {
                _failureOptionsReady = false;
                ManageProfileOnFlashback();
				// The coin price is spent only after the balance check in the branch above has
				// passed.
				UserInterfaceHelper.Managers.Profiles.ActionSpend(coins: UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.Flashback);
                StopCoroutine("FlashbackTimer");
                ShowScene(SceneType.GameFlashback);
            }

        }

        private void BtnSkipLevel(GameObject button)
        {

            if (!_failureOptionsReady) return;

            // A charge applies only when the level has no progress, is not in the tutorial or the
            // newbies area, and was not already paid (see _skipAlreadyPaid). A stored free skip is
            // used before coins.
            if (RunInfo.ProgressOld == 0 && RunInfo.StageType != AppRunner.StageType.Tutorial)
            {
                if (!_skipAlreadyPaid && RunInfo.StageType != AppRunner.StageType.NewbiesArea )
                {
                    if (UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeSkipLevel > 0)
                    {
                        UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.LevelsSkipped++;
                        UserInterfaceHelper.Managers.Profiles.Player.UnlockedFeatures.FreeSkipLevel--;
                        UserInterfaceHelper.Managers.Profiles.Save(true);
                    }
                    else
                    {
                        if (UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.SkipLevel > UserInterfaceHelper.Managers.Profiles.Player.OwnedCoins)
                        {
                            NoMoneyWindow.Refresh(gameObject);
                            InterfaceObject.SetActive(false);
                            StartCoroutine(NoMoneyWindow.Show(true));
                            // Returning here leaves _failureOptionsReady true, so the skip can be
                            // tried again after buying coins or cancelling.
                            return;
                        }
                        UserInterfaceHelper.Managers.Profiles.Player.Statistics.Totals.LevelsSkipped++;
						UserInterfaceHelper.Managers.Profiles.ActionSpend(coins: UserInterfaceHelper.Managers.Runner.Config.Settings.Costs.SkipLevel);
                    }
                }
            }
            
            // The gate closes before the scene changes so a second tap does nothing. On the last
            // level, skipping ends the run the same way as the finish button.
            _failureOptionsReady = false;
            if (RunInfo.LastLevel)
                BtnFinish(button);
            else
                StartCoroutine(ShowScene(SceneType.None, "WinFinish_BtnSkipLevel"));
        }

        /// <summary>
        /// Clears every Animating flag that RefreshAfter set while rewards and stars were counting.
        /// </summary>
        private void BackColliderTap()
        {
            SuccessPanels.Animating = false;
            LevelProgressFr.Animating = false;
            LevelProgressLia.Animating = false;
            LevelProgressTa.Animating = false;
        }

        private void BtnWindowCancel()
        {
            // Undoes what BtnFlashback and BtnSkipLevel did when they opened the window, and
            // brings the finish interface back.
            NoMoneyWindow.Refresh(null);
            StartCoroutine(NoMoneyWindow.Show(false));
            InterfaceObject.SetActive(true);
        }

        private void BtnWindowStore()
        {
            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            NoMoneyWindow.Refresh(null);
            StartCoroutine(NoMoneyWindow.Show(false));
            // Goes to the coin store instead of returning to the finish screen.
            ShowScene(SceneType.StoreCoins);
        }

        private void BtnWorldRecordOk()
        {
            // The sound may already have finished; Stop is only needed if the clip is still
            // playing.
            if (_wrSound != null)
                _wrSound.Stop();
            WorldRecord.SetActive(false);
            AppFacebooks.StoryWorldRecord(GameLocalization.Game.Stages.GetStageName(RunInfo.StageType), RunInfo.LevelNumber, RunInfo.BestTimeNew, RunInfo.WorldsRecordOld, RunInfo.CarType);
            // ProcessedWorldRecord is now true, so this call skips the popup and runs the normal
            // finish flow.
            StartCoroutine(Show(true));
        }

        private void BtnWatchVideo()
        {
            // Hidden first so the reward offer cannot be tapped again while the video ad is shown.
            WatchVideo.SetActive(false);
            AppAdvertisement.ShowAd(AppAdvertisement.AdType.Video);
        }

    }

}
