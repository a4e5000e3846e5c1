/*
 * Runs one play session of a parking game scene. The Initialize coroutine wires the player car,
 * stage, profile and GUI together, and after that each frame advances the ride timer and watches
 * for the car stopping inside the parking zone. Per-frame work runs only while a set of state
 * flags allows it: LoadLevel resets those flags and the start-window callbacks clear
 * WaitForConfirm. A stop inside the zone starts TryToPark, which hands off to a mode-specific
 * handler that builds a GameRunInfo and shows the finish window; the maze mode finishes through
 * CarTrigger instead. Up to 500 recorded frames let the flashback methods rewind the car and ride
 * time, and leaderboard scores are decrypted on start and new best times are encrypted and posted
 * back.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Base;
using Cars;
using Management;
using Plugins;
using Plugins.Google.Analytics;
using Profiles;
using UnityEngine;
using Utils;

namespace Stages
{
    /// <summary>
    /// Unity adds a StageManager to the same GameObject if one is missing, so the GetComponent call
    /// in Initialize finds one.
    /// </summary>
    [RequireComponent(typeof(StageManager))]
    public class GameManager : MonoBehaviour
    {
        /// <summary>
        /// Mirror, Cone and Crash are handled by CarCrash. MazePath and Star are handled by
        /// CarTrigger, and only in LostInAction mode.
        /// </summary>
        public enum PenaltyType
        {
            Mirror,
            Cone,
            Crash,

            MazePath,
            Star
        }

        /// <summary>
        /// ApplyPowerUps honours each value in one mode only: UnlimitedTime in TimeAttack outside
        /// the tutorial, DisableParkingPosts in FreeRide, and WiderWalls in LostInAction.
        /// </summary>
        public enum PowerUpType
        {
            DisableParkingPosts,
            WiderWalls,
            UnlimitedTime
        }


        private AppRunner _appRunner;
        private AppGameGui _gameGui;
        private ProfileManager _profileManager;
        private CarController _carController;
        private CarPrefab _carPrefab;
        private CarParts _carParts;
        private Transform _carTransform;
        private StageManager _stageManager;
        /// <summary>
        /// Leaderboard times in hundredths of a second, keyed by level number. The dictionary is
        /// filled by ParseScores and read only after _scoresLoaded is checked.
        /// </summary>
        private Dictionary<byte, ScoreData> _scores;
        private bool _scoresLoaded;
        /// <summary>
        /// SetPowerUps replaces this list, and ApplyPowerUps reads it each time a level starts.
        /// </summary>
        private List<PowerUpType> _powerups = new List<PowerUpType>();
        /// <summary>
        /// Number of consecutive free-ride parks that completes the stage; FreeRidePark compares
        /// against it with ==.
        /// </summary>
        public static int FreeRideParkedInRowMax = 15;
        /// <summary>
        /// Set by ApplyPowerUps and cleared by SetPowerUps. When set, TimeAttackPark still awards
        /// one star and does not flag TooSlow for runs slower than the level's third time limit.
        /// </summary>
        private bool _powerUpUnlimitedTime;
        /// <summary>
        /// Profile record of the level being played, reassigned by every LoadLevel. In valet
        /// parking it is a fresh object that is not fetched from the profile.
        /// </summary>
        private ProfilePlayerLevel _profilePlayerLevel;
        /// <summary>
        /// Successful parks since the last crash, carried across levels. The three park handlers
        /// increment it and only a Crash penalty resets it to 0.
        /// </summary>
        private int _parkingStreak;

        /// <summary>
        /// Remembers that the parking-place camera was visible when the game was paused, so
        /// unpausing can show it again.
        /// </summary>
        private bool _cameraEnabled;
        /// <summary>
        /// Reward multiplier copied from the car prefab in Initialize and passed into every
        /// GameReward except the one built for valet parking.
        /// </summary>
        private int _carMultipler = 1;

        /// <summary>
        /// Elapsed seconds. DoUpdate advances it only in TimeAttack; penalties add to it and
        /// FlashbackDone restores it.
        /// </summary>
        private float _rideTime;
        /// <summary>
        /// Set when the last level or the free-ride maximum is reached; ToolClaimFreeRideStars
        /// refuses to act while it is true.
        /// </summary>
        private bool _completedStage;

        /// <summary>
        /// Prevents DoUpdate from starting a second TryToPark while one is still waiting out its
        /// half-second check.
        /// </summary>
        private bool _tryingToPark;
        private float _parkingRotY;
        /// <summary>
        /// World-space box of the parking zone, grown by 10 units in height in LoadLevel so the
        /// car's height does not stop it counting as inside.
        /// </summary>
        private Bounds _parkingBounds;

        /// <summary>
        /// Maze checkpoints passed this level; LostInActionPark runs when this equals
        /// _mazePathTotal.
        /// </summary>
        private int _mazePathDone;
        private int _mazePathTotal;
        /// <summary>
        /// Bonus stars collected in the maze; they are passed into the LostInAction reward.
        /// </summary>
        private int _mazeExtraStars;

        public bool Initialized { get; private set; }
        public bool Paused { get; private set; }
        public bool Crashed { get; private set; }
        public bool Parked { get; private set; }
        public bool TooSlow { get; private set; }
        /// <summary>
        /// True from Start and after any LoadLevel that shows the start window; StartLevel or
        /// WinStart_TutorialStart clears it.
        /// </summary>
        public bool WaitForConfirm { get; private set; }
        /// <summary>
        /// Set by the car's first acceleration. Because Update checks it, the timer and park
        /// detection stay idle until the player moves.
        /// </summary>
        public bool FirstMoveDone { get; private set; }
        public bool PracticeMode { get; set; }

        /// <summary>
        /// Consecutive free-ride parks. A mirror hit subtracts 3 (not below 0), and at least 3 are
        /// needed to claim stars.
        /// </summary>
        private int _parkedInRow;

        public AppRunner Runner
        {
            get { return _appRunner; } 
        } 

        private void Start()
        {
            // Keeps Update idle until Initialize and LoadLevel have set the real state.
            WaitForConfirm = true;
        }

        private void Update()
        {
            // The per-frame logic runs only during active driving: initialized, not finished,
            // paused or crashed, not waiting at a window, and after the first acceleration.
            if (Initialized && !Parked && !Crashed && !Paused && !WaitForConfirm && !TooSlow && FirstMoveDone)
            {
                DoUpdate();
            }
        }

        private void OnDrawGizmos()
        {
            // Editor-only gizmo that shows the expanded parking box that DoUpdate and TryToPark
            // test against.
            Gizmos.DrawWireCube(_parkingBounds.center, _parkingBounds.size);
        }

        /// <summary>
        /// Coroutine that must finish before play begins. It resolves components, loads scores,
        /// runs the GUI, builds the stage, then the car, and only then sets Initialized and loads
        /// the level. Each step depends on the ones before it.
        /// </summary>
        public System.Collections.IEnumerator Initialize(AppRunner appRunner, GameObject playerCar, GameObject car, AppGameGui gameGui, WWW scores)
        {
            _appRunner = appRunner;
            _gameGui = gameGui;

            _profileManager = FindObjectOfType(typeof (ProfileManager)) as ProfileManager;
            _carController = playerCar.GetComponent<CarController>();
            _carPrefab = car.GetComponent<CarPrefab>();
            _carParts = car.GetComponent<CarParts>();
            _carTransform = playerCar.transform;
            _stageManager = GetComponent<StageManager>();

            // Runs after _stageManager is assigned, because SetEnvironmentQuality reads its Nature
            // object.
            SetEnvironmentQuality(_profileManager.Options.Graphics.HighQualityEnv);

            // Any exception while parsing is discarded. _scoresLoaded is set only at the end of
            // ParseScores, so a failure leaves it false: GetScore then shows "N/A" and UpdateScore
            // submits nothing.
            try
            {
                ParseScores(scores);
            }
            catch (Exception)
            {
 
            }
            // The web response is released once its text has been read, whether or not parsing
            // succeeded.
            if (scores != null)
                scores.Dispose();

            NGUITools.soundVolume = _profileManager.Options.Sound.MuteSound ? 0 : 1;
            _carParts.Sounds.Mute(_profileManager.Options.Sound.MuteSound);

            _gameGui.GameManager = this;

            // The GUI coroutine must complete first, because the stage and car setup below use its
            // controls and camera.
            yield return StartCoroutine(_gameGui.Run());

            // The stage is built for the current mode and level, using the base upgrade level's
            // maximum turning radius from the car calibration.
            _stageManager.InitializeStage(this, _appRunner.GameMode, _appRunner.Level, _carPrefab.Calibration.UpgradeLevel0.MaxTurningRadius);

            yield return null;

            _carController.Initialize(this, _carPrefab, _carParts, _profileManager, _gameGui.Controls, _gameGui.GuiCamera, AppRunner.CarInfo.Owned);
            // The handler acts only on the first acceleration after LoadLevel or FlashbackDone,
            // since both clear FirstMoveDone.
            _carController.Accelerated += delegate(object sender, EventArgs args)
                                              {
                                                  if (FirstMoveDone)
                                                      return;
                                                  FirstMoveDone = true;
                                                  _gameGui.Controls.Accelerated();
                                                  // Hides the parking-place camera preview once
                                                  // driving starts. LostInAction has no parking spot,
                                                  // so it is skipped there.
                                                  if (_appRunner.GameMode != AppRunner.GameModeType.LostInAction)
                                                  {
                                                      _gameGui.Toolbar.ParkingPlaceCameraBack.gameObject.SetActive(false);
                                                      _stageManager.Parking.ParkingPlaceCamera.SetActive(false);
                                                  }
                                              };

            _carMultipler = _carPrefab.Multiplier;

            yield return null;

            // Set before LoadLevel. Update still waits, because LoadLevel sets WaitForConfirm and
            // clears FirstMoveDone.
            Initialized = true;

            LoadLevel(StageManager.LevelEnum.Current);
        }

        /// <summary>
        /// Sends a design event only in TimeAttack. The level is zero-padded to three digits, so
        /// level 7 gives "Level_007", and the position is attached for heatmaps.
        /// </summary>
        public void CarCrashHeatmap(Vector3 position)
        {
            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
            {
                int level = _stageManager.GetCurrentLevelByGameMode();
                GA.API.Design.NewEvent(string.Format("Crash:{0}:Level_{1:000}:{2}", _appRunner.Stage, level, (AppRunner.CarType) _carPrefab.CarType), position);
            }
        }

        /// <summary>
        /// Applies a penalty's effect on time, streak, statistics and achievements. A Crash also
        /// ends the run and queues the finish window.
        /// </summary>
        public void CarCrash(PenaltyType penalty)
        {
            switch (penalty)
            {
                case PenaltyType.Mirror:
                    NGUITools.PlaySound(_gameGui.GameGui.CarMirrorCrashSound);
                    ++_profileManager.Player.Statistics.Totals.MirrorsBreaked;
                    if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack || _appRunner.GameMode == AppRunner.GameModeType.ValetParking)
                    {
                        // In timed modes a broken mirror costs 10 seconds. In free ride it costs
                        // three parks instead: 5 in a row becomes 2, and 2 becomes 0.
                        _rideTime += 10;
                    }
                    else if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
                    {
                        _parkedInRow = Mathf.Max(0, _parkedInRow - 3);
                        _gameGui.Toolbar.FreeRide.Refresh(_parkedInRow);
                    }
                    AppRunner.Achieve(AppRunner.AchievementsTypes.BrokenMirrors);
                    break;

                case PenaltyType.Cone:
                    // A cone adds 5 seconds in any mode, though only TimeAttack results read the
                    // ride time.
                    _rideTime += 5;
                    ++_profileManager.Player.Statistics.Totals.RoadConesHit;
                    AppRunner.Achieve(AppRunner.AchievementsTypes.ConesHit);
                    break;

                case PenaltyType.Crash:
                    // Crashed stops Update. A final flashback frame is recorded here so a rewind
                    // can reach the moment of the crash.
                    Crashed = true;
                    _parkingStreak = 0;
                    NGUITools.PlaySound(_gameGui.GameGui.CarCrashSound);
                    DoFlashbackUpdate();
                    _gameGui.GameGui.ConsumeDamage();
                    if (_profileManager.Options.Controls.VibrateOnCrash)
                    {
                        Handheld.Vibrate();
                    }
                    // The crash result has an empty reward and the Crashed park action. The
                    // last-level flag compares the current level with LevelsCount.
                    _gameGui.GameGui.WindowFinish.RunInfo = new GameRunInfo(_appRunner.GameMode, _carPrefab.CarType, _appRunner.Stage, _stageManager.GetCurrentLevelByGameMode(),
                        _stageManager.GetCurrentLevelByGameMode() == _stageManager.LevelsCount, _carController.LevelDistance, _profilePlayerLevel.Attempt, _parkingStreak)
                      {
                        ParkAction = GameRunInfo.ParkActionType.Crashed,

                        BestTimeOld = _profilePlayerLevel.BestTime,
                        ProgressOld = _profilePlayerLevel.ProgressPoints,

                        Reward = new GameReward()
                      };
                    // Invoke calls ShowWindowFinish by name after 0.2 seconds, so renaming that
                    // method on the GUI would silently stop the window from appearing.
                    _gameGui.GameGui.Invoke("ShowWindowFinish", 0.2f);
                    break;
            }
        }

        /// <summary>
        /// Maze trigger volumes count only in LostInAction; all other modes return at once.
        /// </summary>
        public void CarTrigger(PenaltyType penalty)
        {
            if (_appRunner.GameMode != AppRunner.GameModeType.LostInAction)
                return;
            switch (penalty)
            {
                case PenaltyType.MazePath:

                    ++_mazePathDone;
                    _gameGui.Toolbar.LostInAction.RefreshProgress(_mazePathDone);
                    // Uses ==, so reaching the checkpoint total ends the maze exactly once, even
                    // if more triggers fire afterwards.
                    if (_mazePathDone == _mazePathTotal)
                    {
                        LostInActionPark();
                    }
                    break;
                case PenaltyType.Star:
                    NGUITools.PlaySound(_profileManager.CurrencySound);
                    ++_mazeExtraStars;
                    _gameGui.Toolbar.LostInAction.RefreshBonus(_mazeExtraStars);
                    break;
            }
        }

        /// <summary>
        /// Pausing stops the engine loop and resumes it on unpause; the Engine null check allows
        /// cars without an engine sound.
        /// </summary>
        public void PauseGame(bool pause)
        {
            Paused = pause;
            _gameGui.Toolbar.GamePaused = pause;
            if (_carParts.Sounds.Engine != null)
            {
                if (Paused)
                {
                    _carParts.Sounds.Engine.Stop();
                }
                else
                {
                    _carParts.Sounds.Engine.Play();
                }
            }

            // Only TimeAttack and ValetParking show a parking-place camera. It is hidden while
            // paused and restored on unpause only if it had been visible.
            if (_appRunner.GameMode != AppRunner.GameModeType.FreeRide && _appRunner.GameMode != AppRunner.GameModeType.LostInAction)
            {
                if (pause)
                {
                    if (_stageManager.Parking.ParkingPlaceCamera.activeSelf)
                    {
                        _stageManager.Parking.ParkingPlaceCamera.SetActive(false);
                        _gameGui.Toolbar.ParkingPlaceCameraBack.gameObject.SetActive(false);
                        _cameraEnabled = true;
                    }
                }
                else
                {
                    if (_cameraEnabled)
                    {
                        _gameGui.Toolbar.AdjustCameraBack(_stageManager.Parking.ParkingPlaceCamera.camera, true);
                        _stageManager.Parking.ParkingPlaceCamera.SetActive(true);
                        _gameGui.Toolbar.ParkingPlaceCameraBack.gameObject.SetActive(true);
                        _cameraEnabled = false;
                    }
                }
            }
        }

        /// <summary>
        /// Clears the unlimited-time flag, so a previous run's power-up does not carry over; the
        /// new list takes effect in ApplyPowerUps.
        /// </summary>
        public void SetPowerUps(List<PowerUpType> powerups)
        {
            _powerUpUnlimitedTime = false;
            _powerups = powerups;
        }

        //call this, if nececcary when options were changed in menu
        public void UpdateSounds()
        {
            _carParts.Sounds.Mute(_profileManager.Options.Sound.MuteSound);
        }

        public void StartTheEngine()
        {
            // The engine loop starts at 80% of the start clip's length, so a 2-second start sound
            // overlaps the loop by 0.4 seconds.
            _carParts.Sounds.EngineStartAnimation.Play();
            _carParts.Sounds.EngineStart.Play();
            _carParts.Sounds.Engine.PlayDelayed(_carParts.Sounds.EngineStart.clip.length * 0.8f);
        }

        public void SetEnvironmentQuality(bool highQualityEnv)
        {
            // Stages without a Nature object ignore the quality setting.
            if (_stageManager.Nature == null)
            {
                return;
            }

            _stageManager.Nature.SetActive(highQualityEnv);

        }

        // Callbacks

        public void WinStart_TutorialStart()
        {
            // Does the same work as the non-tutorial branch of StartLevel: enables driving, counts
            // an attempt and, in timed modes, shows the parking-place camera.
            _gameGui.Controls.ReadyToDrive();

            _profilePlayerLevel.Attempt += 1;
            WaitForConfirm = false;

            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack || _appRunner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                _gameGui.Toolbar.AdjustCameraBack(_stageManager.Parking.ParkingPlaceCamera.camera, true);
                _stageManager.Parking.ParkingPlaceCamera.SetActive(true);
            }
        }

        public void WinStart_BtnStart()
        {
            // Runs as a coroutine because StartLevel waits for ApplyPowerUps, which can itself
            // wait on timed delays.
            StartCoroutine(StartLevel());
        }

        private IEnumerator StartLevel()
        {
            // Power-ups are applied before the controls are enabled, so changes such as wider maze
            // walls and the moved start position are in place first.
            yield return StartCoroutine(ApplyPowerUps());

            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);

            // Controls stay disabled until ReadyToDrive. If tutorial tips are shown,
            // WinStart_TutorialStart finishes the start later.
            _gameGui.Controls.Ready = false;
            _cameraEnabled = false;
            //Tutorial
            if (_appRunner.Stage == AppRunner.StageType.Tutorial && !_gameGui.GameGui.WindowStartTa.HideTutorialTips)
            {
                _gameGui.Tutorial.ShouldBeVisible = true;
                _gameGui.Tutorial.InterfaceObject.SetActive(true);
            }
            else
            {
                _gameGui.Controls.ReadyToDrive();

                // Each confirmed start counts as one attempt, and the attempt count is passed into
                // the rewards.
                _profilePlayerLevel.Attempt += 1;
                WaitForConfirm = false;

                if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack || _appRunner.GameMode == AppRunner.GameModeType.ValetParking)
                {
                    _gameGui.Toolbar.AdjustCameraBack(_stageManager.Parking.ParkingPlaceCamera.camera, true);
                    _stageManager.Parking.ParkingPlaceCamera.SetActive(true);
                }
            }

            yield return 0;
        }

        public void WinStart_ChangedLevel()
        {
            // If the chosen level is already loaded, only the start window is refreshed; otherwise
            // the stage switches level and reloads.
            if (_stageManager.GetCurrentLevelByGameMode() == _appRunner.Level)
            {
                //stop refreshing last played level
                if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
                {
                    _gameGui.GameGui.ResetTimeAttack(_stageManager.Level, _stageManager.LevelsCount, _profilePlayerLevel, GetScore((byte)_profilePlayerLevel.LevelNumber), true);
                }
                else if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
                {
                    _gameGui.GameGui.ResetFreeRide(_profilePlayerLevel, true);
                }
                else if (_appRunner.GameMode == AppRunner.GameModeType.LostInAction)
                {
                    _gameGui.GameGui.ResetLostInAction(_stageManager.MazeLevel, _stageManager.LevelsCount, _profilePlayerLevel, _stageManager.MazeBonusStars, _mazePathTotal, true);
                }
                else if (_appRunner.GameMode == AppRunner.GameModeType.ValetParking)
                {
                    _gameGui.GameGui.ResetValetParking(_stageManager.Level, _stageManager.LevelsCount, _profilePlayerLevel, true);
                }
            }
            else
            {
                _stageManager.SetCurrentLevel(_appRunner.Level);
                LoadLevel(StageManager.LevelEnum.Current);
            }
        }

        public void WinFinish_BtnNext()
        {
            LoadLevel(StageManager.LevelEnum.Next);
        }

        public void WinFinish_BtnRetry()
        {
            // In free ride, a retry restarts the whole run from the first spot, which also resets
            // the park counter in LoadLevel.
            if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                LoadLevel(StageManager.LevelEnum.First);
            }
            else
            {
                LoadLevel(StageManager.LevelEnum.Current);               
            }
        }

        public void WinFinish_BtnSkipLevel() //end of arcade finish
        {
            LoadLevel(StageManager.LevelEnum.Next);
        }

        public void WinFinish_BtnStartAgain() //end of arcade finish
        {
            LoadLevel(StageManager.LevelEnum.First);
        }

        public void WinFinish_BtnRestart()
        {
            // Records the abandoned run as a failed park, with its distance, before the same level
            // is reloaded.
            _profileManager.ActionParkFail(_carController.LevelDistance, _appRunner.GameMode, _carPrefab.CarType, true);
            LoadLevel(StageManager.LevelEnum.Current);
        }

        public void ToolClaimFreeRideStars()
        {
            if (Crashed || Paused || WaitForConfirm || _completedStage)
                return;
            // Stars can be claimed mid-run only in free ride and only after at least 3 consecutive
            // parks.
            if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide && _parkedInRow > 2)
            {
                FreeRideFinishedSuccessfull();
            }
        }

        // Internal
        private void DoUpdate()
        {
            // Every mode except valet parking records one flashback frame per active frame.
            // LostInAction stops after recording, because it finishes through CarTrigger and not
            // through the parking zone.
            if (_appRunner.GameMode != AppRunner.GameModeType.ValetParking)
                DoFlashbackUpdate();

            if (_appRunner.GameMode == AppRunner.GameModeType.LostInAction)
                return;

            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
            {
                // The timer advances only in TimeAttack and is shown on the toolbar every frame.
                _rideTime += Time.deltaTime;

                _gameGui.Toolbar.TimeAttack.Refresh(_rideTime);
            }

            // A park check starts when the car is almost stopped (speed under 0.05) with its
            // origin inside the zone and no check already running.
            if (!_tryingToPark && _carController.Speed < 0.05f && _parkingBounds.Contains(_carTransform.position))
            {
                // Levels without a required parking direction accept any heading.
                if (!_stageManager.Level.Finish.ParkingDirection)
                {
                    StartCoroutine(TryToPark());
                }
                else
                {
                    // eulerAngles.y lies in [0, 360), so the heading is also tested shifted by
                    // ±360. For a target of 10 and a heading of 350, 350 - 360 = -10 falls within
                    // 10 ± 45, so the park is accepted.
                    var rotY = _carTransform.eulerAngles.y;

                    if (_parkingRotY - 45 <= rotY && _parkingRotY + 45 >= rotY)
                    {
                        StartCoroutine(TryToPark());
                    }
                    else if (_parkingRotY - 45 <= rotY - 360 && _parkingRotY + 45 >= rotY - 360)
                    {
                        StartCoroutine(TryToPark());
                    }
                    else if (_parkingRotY - 45 <= rotY + 360 && _parkingRotY + 45 >= rotY + 360)
                    {
                        StartCoroutine(TryToPark());
                    }
                    else
                    {
                        // bad direction
                    }
                }
            }
        }

        /// <summary>
        /// Rolling history for flashback rewinds, one entry per recorded frame, with the car state
        /// and the ride time.
        /// </summary>
        private List<GameManagerFlashback> _flashback = new List<GameManagerFlashback>();

        private void DoFlashbackUpdate()
        {
            _flashback.Add(new GameManagerFlashback()
            {
                Car = _carController.MaintainFlashback(),
                Time = _rideTime
            });
            // Keeps at most 500 frames by dropping the oldest, which is about 8.3 seconds at 60
            // frames per second.
            if (_flashback.Count > 500)
            {
                _flashback.RemoveAt(0);
            }
        }

        /// <summary>
        /// The usual entry point: the level loads with its start window shown.
        /// </summary>
        private void LoadLevel(StageManager.LevelEnum level)
        {
            LoadLevel(level, true);
        }

        /// <summary>
        /// Resets all run flags, loads the stage and then sets up the profile record, car and GUI
        /// for the current mode. showWindow false lets free ride move on without a start window.
        /// </summary>
        private void LoadLevel(StageManager.LevelEnum level, bool showWindow)
        {
            _rideTime = 0.0f;
            _tryingToPark = false;
            Paused = false;
            TooSlow = false;
            Parked = false;
            Crashed = false;
            WaitForConfirm = showWindow;
            FirstMoveDone = false;
            _gameGui.Toolbar.GamePaused = false;
            // In free ride, moving to the next or current spot keeps the engine running. Every
            // other case stops it.
            if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide && level != StageManager.LevelEnum.First)
            {

            }
            else
            {
                _carParts.Sounds.Engine.Stop();
            }
            // Flashback history belongs to a single level, so a new level cannot rewind into the
            // previous one.
            _flashback.Clear();

            // The stage must be loaded before its parking zone and level data are read below.
            _stageManager.LoadLevel(level);

            Resources.UnloadUnusedAssets();

            if (_appRunner.GameMode != AppRunner.GameModeType.LostInAction)
            {
                // Captures the target heading and the zone box that DoUpdate and TryToPark test.
                // Maze levels have no parking zone.
                _parkingRotY = _stageManager.Parking.ZoneDirection.transform.eulerAngles.y;
                _parkingBounds = _stageManager.Parking.Zone.renderer.bounds;
                _parkingBounds.Expand(new Vector3(0, 10, 0));

                // Valet parking gets a SerialWinningConditions built with (true, true) instead of
                // the level's own conditions.
                _gameGui.Controls.Reset(_appRunner.GameMode != AppRunner.GameModeType.ValetParking ? _stageManager.Level.WinningConditions : new SerialWinningConditions(true, true));
            }
            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
            {
                _profileManager.UpdateLastGame(_appRunner.Car, _appRunner.GameMode, _appRunner.Stage, _stageManager.Level.Number);
                // TimeAttack tracks progress per mode, stage, car and level number.
                _profilePlayerLevel = _profileManager.Player.GetLevel((byte) _appRunner.GameMode, (byte) _appRunner.Stage, _carPrefab.CarType, _stageManager.Level.Number);
                _profilePlayerLevel.LevelNumber = _stageManager.Level.Number;

                _carController.Reset(_stageManager.Level.Car, _stageManager.Level.WinningConditions);

                _gameGui.GameGui.ResetTimeAttack(_stageManager.Level, _stageManager.LevelsCount, _profilePlayerLevel, GetScore((byte)_profilePlayerLevel.LevelNumber), showWindow);
            }
            else if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                // Free ride always uses profile level 1, however many spots have been parked.
                _profileManager.UpdateLastGame(_appRunner.Car, _appRunner.GameMode, _appRunner.Stage, 1);
                _profilePlayerLevel = _profileManager.Player.GetLevel((byte)_appRunner.GameMode, (byte)_appRunner.Stage, _carPrefab.CarType, 1);
                _profilePlayerLevel.LevelNumber = 1;

                // On Next the car gets null instead of the level's start data; First and Current
                // place it at the level's start.
                _carController.Reset(level == StageManager.LevelEnum.Next ? null : _stageManager.Level.Car, new SerialWinningConditions(true, true));

                // Only a fresh run resets the park counter and shows the start window. On Next,
                // power-ups are applied again for the newly loaded spot, because StartLevel does
                // not run.
                if (level != StageManager.LevelEnum.Next)
                {
                    _parkedInRow = 0;
                    _gameGui.GameGui.ResetFreeRide(_profilePlayerLevel, showWindow);
                }
                else
                {
                    StartCoroutine(ApplyPowerUps());
                }
            }
            else if (_appRunner.GameMode == AppRunner.GameModeType.LostInAction)
            {
                _profileManager.UpdateLastGame(_appRunner.Car, _appRunner.GameMode, _appRunner.Stage, _stageManager.MazeLevel.Number);
                _profilePlayerLevel = _profileManager.Player.GetLevel((byte)_appRunner.GameMode, (byte)_appRunner.Stage, _carPrefab.CarType, _stageManager.MazeLevel.Number);
                _profilePlayerLevel.LevelNumber = _stageManager.MazeLevel.Number;

                // Maze counters restart per level; the total comes from the stage's maze points.
                _mazePathTotal = _stageManager.MazePointCount;
                _mazePathDone = 0;
                _mazeExtraStars = 0;

                // The start point scales with the turning radius R: x = (SizeX + 1) * R and z =
                // 0.5 * R, facing 270 degrees. For SizeX 5 and R 4 that is (24, 0, 2).
                _carController.Reset(new SerialCar(new Vector3((_stageManager.MazeLevel.SizeX + 1)*_carPrefab.Calibration.UpgradeLevel0.MaxTurningRadius, 0,
                        _carPrefab.Calibration.UpgradeLevel0.MaxTurningRadius*0.5f), new Vector3(0, 270, 0), SerialCar.CarDirectionType.Forward),
                    new SerialWinningConditions(true, true));

                _gameGui.GameGui.ResetLostInAction(_stageManager.MazeLevel, _stageManager.LevelsCount, _profilePlayerLevel, _stageManager.MazeBonusStars, _mazePathTotal, showWindow);
            }
            else if (_appRunner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                // Valet parking builds a detached record, so results there do not change stored
                // level progress.
                _profilePlayerLevel = new ProfilePlayerLevel
                    {
                        Car = _appRunner.Car,
                        GameMode = (byte) _appRunner.GameMode,
                        Stage = (byte) _appRunner.Stage,
                        LevelNumber = _appRunner.Level
                    };

                _carController.Reset(_stageManager.Level.Car, new SerialWinningConditions(true, true));

                _gameGui.GameGui.ResetValetParking(_stageManager.Level, _stageManager.LevelsCount, _profilePlayerLevel, showWindow);
            }
        }

        private IEnumerator ApplyPowerUps()
        {
            // Waits one frame before applying, so the level set up by LoadLevel is in place first.
            yield return 0;

            foreach (PowerUpType powerup in _powerups)
            {
                // Reports each selected power-up to analytics, even in a mode that does not use
                // it.
                GoogleAnalytics.SendEvent("powerup", "apply", powerup.ToString(), 1L);
            }

            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack && _appRunner.Stage != AppRunner.StageType.Tutorial)
            {
                if (_powerups.Any(p => p == PowerUpType.UnlimitedTime))
                {
                    _powerUpUnlimitedTime = true;
                    _gameGui.Toolbar.TimeAttack.UnlimitedTimePowerUp = true;
                }
            }

            if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                if (_powerups.Any(p => p == PowerUpType.DisableParkingPosts))
                {
                    _stageManager.Parking.DisablePosts();
                }
            }

            if (_appRunner.GameMode == AppRunner.GameModeType.LostInAction)
            {
                if (_powerups.Any(p => p == PowerUpType.WiderWalls))
                {
                    // Shows a loading window around the maze rebuild. The waits give the window
                    // time to appear and then stay visible briefly.
                    _gameGui.LoadingWindow.Show("WIDENING PATHS...");
                    yield return new WaitForSeconds(0.3f);
                    _stageManager.RedrawMazeWithWiderWalls();

                    // Same start formula as LoadLevel with both terms scaled by 1.1, matching the
                    // wider paths: for SizeX 5 and R 4 the car starts at (26.4, 0, 2.2).
                    _carController.Reset(new SerialCar(new Vector3((_stageManager.MazeLevel.SizeX + 1) * _carPrefab.Calibration.UpgradeLevel0.MaxTurningRadius * 1.1f, 0,
                            _carPrefab.Calibration.UpgradeLevel0.MaxTurningRadius * 0.55f), new Vector3(0, 270, 0), SerialCar.CarDirectionType.Forward),
                        new SerialWinningConditions(true, true));

                    yield return new WaitForSeconds(0.2f);
                    _gameGui.LoadingWindow.Hide();
                }
            }

            yield return 0;
        }


        /// <summary>
        /// Confirms a park after half a second. The car must still be nearly stopped (speed 0.01 or
        /// less) and every positioner point on its body must be inside the zone. On failure the
        /// flag is cleared, so DoUpdate can try again on a later frame.
        /// </summary>
        private IEnumerator TryToPark()
        {
            _tryingToPark = true;

            yield return new WaitForSeconds(0.5f);

            if (_carController.Speed > 0.01f)
            {
                _tryingToPark = false;
                yield break;
            }

            if (_carParts.CarPositioners.Any(cp => !_parkingBounds.Contains(cp.position)))
            {
                _tryingToPark = false;
                yield break;
            }

            // The handbrake sound confirms the park before the mode handler runs; LostInAction
            // never reaches here.
            _carParts.Sounds.Handbrake.Play();

            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
            {
                TimeAttackPark();
            }
            else if (_appRunner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                FreeRidePark();
            }
            else if (_appRunner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                ValetParkingPark();
            }

            // Cleared after the handler, which by then has usually set Parked or TooSlow, so
            // Update stops.
            _tryingToPark = false;
        }

        private void TimeAttackPark()
        {
            if (PracticeMode)
            {
                // Practice runs only report the rounded time to analytics and restart the level,
                // with no rewards or records.
                GoogleAnalytics.SendEvent("TA_PracticeMode", string.Format("{0}_{1:000}", _appRunner.Stage, _stageManager.Level.Number), "Parked", (long)(Mathf.RoundToInt(_rideTime*100)*.01f));

                Parked = true;
                _carParts.Sounds.Engine.Stop();

                LoadLevel(StageManager.LevelEnum.Current);
            }
            else
            {
                // A competitive park extends the streak even if the run turns out too slow.
                ++_parkingStreak;
                _carParts.Sounds.Engine.Stop();

                GameRunInfo runInfo = new GameRunInfo(_appRunner.GameMode, _carPrefab.CarType, _appRunner.Stage, _stageManager.Level.Number, 
                    _stageManager.Level.Number == _stageManager.LevelsCount, _carController.LevelDistance, _profilePlayerLevel.Attempt, _parkingStreak);

                // Time is kept in hundredths of a second. 12.345 s rounds to 1235, and rideTime
                // becomes 12.35. The leaderboard's ushort holds at most 65535 (655.35 s), past
                // the 60000 UpdateScore accepts; rideTime keeps the whole time.
                int hundredths = Mathf.RoundToInt(_rideTime*100);
                ushort time = (ushort)Mathf.Min(hundredths, ushort.MaxValue);
                float rideTime = hundredths*0.01f;

                int progressOld = _profilePlayerLevel.ProgressPoints;
                int progressNew = 0;
                int addStars = 0;

                // Stars come from the level's three time limits: at or under First gives 3, Second
                // gives 2, Third (or any time with unlimited time) gives 1, otherwise 0. With
                // limits 20/30/40, a 25-second run earns 2.
                if (_rideTime <= _stageManager.Level.Time.First)
                {
                    progressNew = 3;
                }
                else if (_rideTime <= _stageManager.Level.Time.Second)
                {
                    progressNew = 2;
                }
                else if (_rideTime <= _stageManager.Level.Time.Third || _powerUpUnlimitedTime)
                {
                    progressNew = 1;
                }

                // Only an improvement is stored and rewarded. Going from 1 to 3 stars adds 2, and
                // a worse run adds 0.
                if (progressOld < progressNew)
                {
                    addStars = progressNew - progressOld;
                    _profilePlayerLevel.ProgressPoints = progressNew;
                }

                runInfo.ProgressOld = progressOld;
                runInfo.ProgressNew = progressNew;

                runInfo.BestTimeOld = _profilePlayerLevel.BestTime;
                runInfo.BestTimeNew = rideTime;

                bool beatenBest = false;
                // Any faster time, or the first time, replaces the stored best, but it counts as a
                // beaten best only within the third limit. The stored value is the rounded
                // rideTime, while the comparison uses the unrounded _rideTime.
                if (_profilePlayerLevel.BestTime <= 0 || _profilePlayerLevel.BestTime > _rideTime)
                {
                    beatenBest = _rideTime <= _stageManager.Level.Time.Third;
                    _profilePlayerLevel.BestTime = rideTime;
                }

                runInfo.BestTimeDone = beatenBest;

                // Converts the stored leaderboard hundredths to seconds, with 0 when no score is
                // loaded for this level.
                runInfo.WorldsRecordOld = !_scoresLoaded || !_scores.ContainsKey(_stageManager.Level.Number) ? 0 :  _scores[_stageManager.Level.Number].Time*0.01f;

                bool beatenWorldsBest = false;
                // Accounts flagged as cheaters skip leaderboard submission and keep the default
                // WorldsBestTime.
                if (!_profileManager.Player.AccountCheater)
                {
                    if (runInfo.ParkSuccess)
                    {
                        if (_appRunner.Stage != AppRunner.StageType.Tutorial)
                        {
                            beatenWorldsBest = UpdateScore(_stageManager.Level.Number, time);
                        }
                    }

                    runInfo.WorldsBestTime = beatenWorldsBest;
                }

                // Difficulty 1 adds the configured hard-mode star and experience bonuses to the
                // reward.
                if (_profileManager.Options.Difficulty == 1)
                {
                    runInfo.Reward = new GameReward(addStars, beatenBest, _profilePlayerLevel.Attempt, _carMultipler, AppRunner.GameConfig.DifficultyHardStars, AppRunner.GameConfig.DifficultyHardExperience, _appRunner.GameMode, beatenWorldsBest);
                }
                else
                {
                    runInfo.Reward = new GameReward(addStars, beatenBest, _profilePlayerLevel.Attempt, _carMultipler, 0, 0, _appRunner.GameMode, beatenWorldsBest);
                }

                // Exceeding the third limit without the power-up ends as TooSlow, which also stops
                // Update. Otherwise the last level completes the stage, and any other level
                // requests the next level's profile entry.
                if (!_powerUpUnlimitedTime && _rideTime > _stageManager.Level.Time.Third)
                {
                    TooSlow = true;
                    runInfo.ParkAction = GameRunInfo.ParkActionType.TooSlow;
                }
                else if (_stageManager.Level.Number == _stageManager.LevelsCount)
                {
                    Parked = true;
                    _completedStage = true;
                    runInfo.ParkAction = GameRunInfo.ParkActionType.StageCompleted;
                }
                else
                {
                    Parked = true;
                    _profileManager.Player.GetLevel((byte)_appRunner.GameMode, (byte)_appRunner.Stage, _carPrefab.CarType, _stageManager.Level.Number + 1);
                    runInfo.ParkAction = GameRunInfo.ParkActionType.Parked;
                }

                _gameGui.GameGui.WindowFinish.RunInfo = runInfo;

                _gameGui.GameGui.ShowWindowFinish();
            }
        }

        private void FreeRidePark()
        {
            Parked = true;
            ++_parkedInRow;
            ++_parkingStreak;

            // The stage completes exactly at the maximum, 15 by default.
            _completedStage = _parkedInRow == FreeRideParkedInRowMax;

            _gameGui.Toolbar.FreeRide.Refresh(_parkedInRow);

            // A tooltip appears after every third park below the maximum: at 3, 6, 9 and 12.
            if (_parkedInRow > 0 && _parkedInRow < FreeRideParkedInRowMax && _parkedInRow % 3 == 0)
            {
                StartCoroutine(_gameGui.Toolbar.ShowFreeRideTooltip());
            }

            if (_completedStage)
            {
                FreeRideFinishedSuccessfull();
            }
            else
            {
                // The driven distance is recorded and the next spot loads without a start window.
                // FirstMoveDone is cleared there, so timing resumes on the next acceleration.
                _profileManager.UpdateDistance(
                    true, _carController.LevelDistance, AppRunner.GameModeType.FreeRide, _carPrefab.CarType);

                LoadLevel(StageManager.LevelEnum.Next, false);
            }
        }

        /// <summary>
        /// Ends a free-ride run. The stars and the new progress both equal the park count, and the
        /// stored progress is raised only if this run beats it.
        /// </summary>
        private void FreeRideFinishedSuccessfull()
        {
            _carParts.Sounds.Engine.Stop();

            GameRunInfo runInfo = new GameRunInfo(_appRunner.GameMode, _carPrefab.CarType, _appRunner.Stage, 1, false, 
                _carController.LevelDistance, 0, _parkingStreak)
                {
                    ProgressOld = _profilePlayerLevel.ProgressPoints,
                    ProgressNew = _parkedInRow,
                    ParkAction = _completedStage ? GameRunInfo.ParkActionType.StageCompleted : GameRunInfo.ParkActionType.Parked,
                    Reward = new GameReward(_parkedInRow, false, _profilePlayerLevel.Attempt, _carMultipler, 0, 0, _appRunner.GameMode, false)
                };

            if (_profilePlayerLevel.ProgressPoints < _parkedInRow)
            {
                _profilePlayerLevel.ProgressPoints = _parkedInRow;
            }

            _gameGui.GameGui.WindowFinish.RunInfo = runInfo;

            _gameGui.GameGui.ShowWindowFinish();
        }

        private void LostInActionPark()
        {        
            Parked = true;
            // The maze stage is completed when this is its last level.
            _completedStage = _stageManager.MazeLevel.Number == _stageManager.LevelsCount;
            ++_parkingStreak;

            // The null checks allow cars that lack an engine or handbrake sound.
            if (_carParts.Sounds.Engine != null)
            {
                _carParts.Sounds.Engine.Stop();
            }
            if (_carParts.Sounds.Handbrake != null)
            {
                _carParts.Sounds.Handbrake.Play();
            }

            // The reward is built from the maze's own stars, with the collected bonus stars passed
            // in twice.
            GameRunInfo runInfo = new GameRunInfo(_appRunner.GameMode, _carPrefab.CarType, _appRunner.Stage, _stageManager.MazeLevel.Number,
                _stageManager.MazeLevel.Number == _stageManager.LevelsCount, _carController.LevelDistance, _profilePlayerLevel.Attempt, _parkingStreak)
                                        {
                                            ProgressOld = _profilePlayerLevel.ProgressPoints,
                                            ProgressNew = 1,
                                            Reward = new GameReward(_stageManager.MazeLevel.Stars, false, _profilePlayerLevel.Attempt, _carMultipler, _mazeExtraStars, _mazeExtraStars, _appRunner.GameMode, false)
                                        };
            // Any finished maze sets progress to 1.
            _profilePlayerLevel.ProgressPoints = 1;

            if (_completedStage)
            {
                runInfo.ParkAction = GameRunInfo.ParkActionType.StageCompleted;
            }
            else
            {
                Parked = true;
                // Requests the next maze level's profile entry.
                _profileManager.Player.GetLevel((byte)_appRunner.GameMode, (byte)_appRunner.Stage, _carPrefab.CarType, _stageManager.MazeLevel.Number + 1);
                runInfo.ParkAction = GameRunInfo.ParkActionType.Parked;
            }

            _gameGui.GameGui.WindowFinish.RunInfo = runInfo;

            _gameGui.GameGui.ShowWindowFinish();
        }

        private void ValetParkingPark()
        {
            // Parked follows TooSlow, so the finish window reports either a park or a too-slow
            // result.
            Parked = !TooSlow;
            _carParts.Sounds.Engine.Stop();

            GameRunInfo runInfo = new GameRunInfo(_appRunner.GameMode, _carPrefab.CarType, _appRunner.Stage, _stageManager.Level.Number,
                false, _carController.LevelDistance, 0, _parkingStreak);

            runInfo.ParkAction = TooSlow ? GameRunInfo.ParkActionType.TooSlow : GameRunInfo.ParkActionType.Parked;

            // The valet reward is the paycheck and streak taken from AppRunner, with multiplier 1
            // and no attempt count.
            runInfo.Reward = new GameReward(_appRunner.ValetParkingPaycheck, false, 0, 1, _appRunner.ValetParkingStreak, _appRunner.ValetParkingStreak, _appRunner.GameMode, false);

            _gameGui.GameGui.WindowFinish.RunInfo = runInfo;

            _gameGui.GameGui.ShowWindowFinish();
        }

        private void ParseScores(WWW www)
        {
            // A missing, failed or blank response leaves _scoresLoaded false.
            if (www == null)
                return;
            if (!string.IsNullOrEmpty(www.error))
                return;
            if (string.IsNullOrEmpty(www.text.Trim()))
                return;

            // The response is an encrypted JSON array; each element holds a player id "pid", a
            // level "l" and a time "t" in hundredths.
            string jsonString = Encryption.Decrypt(www.text.Trim(), GameVariables.SecretKey, GameVariables.SecretIv);
            
            _scores = new Dictionary<byte, ScoreData>();

            var data = jsonString.listFromJson();
            foreach (Dictionary<string, object> raw in data)
            {
                byte level = 0;
                ushort time = 60000;

                int pid = -1;
                if (raw["pid"] != null)
                {
                    int.TryParse(raw["pid"].ToString(), out pid);
                }

                byte.TryParse(raw["l"].ToString(), out level);
                ushort.TryParse(raw["t"].ToString(), out time);

                // The flag marks whether the record belongs to this account. Dictionary.Add throws
                // on a repeated level, which aborts parsing before _scoresLoaded is set.
                _scores.Add(level, new ScoreData(pid == _profileManager.Player.AccountId, time));
            }

            _scoresLoaded = true;
        }

        private string GetScore(byte level)
        {
            // Without loaded scores or an entry for the level, the GUI shows "N/A". A stored 1234
            // is passed to FormatTime as 12.34 seconds.
            if (!_scoresLoaded || !_scores.ContainsKey(level))
            {
                return "N/A";
            }
            return BaseBehaviour.FormatTime(_scores[level].Time*0.01f);
        }

        private bool UpdateScore(byte level, ushort time)
        {
            // Times over 60000 hundredths (600 seconds) are never submitted, and neither are times
            // while scores are unloaded or the device is offline. Each case returns false, so no
            // world best is reported.
            if (time > 60000)
            {
                return false;
            }

            if (!_scoresLoaded)
                return false;
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return false;

            // A level with no stored score is submitted and reported as a world best, and its
            // time becomes the local entry. A stored time equal to or better than the new one
            // stops the submission. For example, stored 1500 and new 1499 is submitted.
            if (_scores.ContainsKey(level))
            {
                ScoreData score = _scores[level];
                if (score.Time <= time)
                {
                    return false;
                }
                // The world-record statistic and achievement count only when an existing record is
                // beaten, not for a level with no record.
                ++_profileManager.Player.Statistics.Totals.WorldRecord;
                AppRunner.Achieve(AppRunner.AchievementsTypes.WorldRecordBreaker);
            }
            // The local table is updated before posting, so later runs compare against the new
            // time even if the request fails.
            _scores[level] = new ScoreData(true, time);

            Dictionary <string, object> data = new Dictionary<string, object>()
                                                    {
                                                        {"action", "score"},
                                                        {"method", "save"},
                                                        {"pid", _profileManager.Player.AccountId},
                                                        {"car", _appRunner.Car},
                                                        {"stage", (int) _appRunner.Stage}, 
                                                        {"level", level}, 
                                                        {"time", time}
                                                    };

            WWWForm form = new WWWForm();
            form.AddField("data", Encryption.Encrypt(data.toJson(), GameVariables.SecretKey, GameVariables.SecretIv));
            // The request is sent without waiting for or reading its response.
            new WWW(_appRunner.GameServerUrl, form);

            return true;
        }

        public void FlashBackStart()
        {
            // Pausing stops Update while the player scrubs through the history. The distance is
            // saved so FlashbackDone can subtract the rewound part of the drive.
            Paused = true;
            _levelDistance = _carController.LevelDistance;
            _carController.FlashbackStart();
        }

        public void FlashbackDone()
        {
            // When the chosen frame is the last recorded one, it moves one frame back before being
            // applied.
            if (_flashbackFrame == _flashback.Count - 1)
            {
                --_flashbackFrame;
                FlashbackChangeFrame(_flashbackFrame);
            }
            _gameGui.GameGui.ConsumeDamageFlashback();

            // Subtracts the distance saved at FlashBackStart from the profile totals.
            _profileManager.UpdateDistance(false, -_levelDistance, _appRunner.GameMode,_carPrefab.CarType);
            _rideTime = _flashbackRideTime;
            _carController.FlashbackFinish();

            // Drops the selected frame and everything after it. With 300 frames and frame 120
            // selected, 180 are removed and frames 0 to 119 remain.
            _flashback.RemoveRange(_flashbackFrame, _flashback.Count - _flashbackFrame);

            Paused = false;
            Crashed = false;
            // The player must accelerate again before timing and park checks resume.
            FirstMoveDone = false;
            _gameGui.Controls.AccelerateToStart.SetActive(true);
            AppRunner.Achieve(AppRunner.AchievementsTypes.FlashbacksUsed);
        }

        private int _flashbackFrame;
        private float _levelDistance;
        private float _flashbackRideTime;

        public float FlashbackChange(float val)
        {
            // Maps a slider value from 0 to 1 onto an index: 0.5 with 301 frames gives frame 150.
            // The returned time is the ride time recorded at that frame.
            _flashbackFrame = (int) ((_flashback.Count - 1)*val);
            FlashbackChangeFrame(_flashbackFrame);
            return _flashback[_flashbackFrame].Time;
        }

        private void FlashbackChangeFrame(int frame)
        {
            // Moves the car to the recorded state. Only TimeAttack also restores and shows the
            // recorded ride time.
            GameManagerFlashback data = _flashback[frame];
            _carController.Flashback(data.Car);
            if (_appRunner.GameMode == AppRunner.GameModeType.TimeAttack)
            {
                _flashbackRideTime = data.Time;
                _gameGui.GameGui.Toolbar.TimeAttack.RefreshFlashback(data.Time);
            }
        }
    }
}
