/*
 * Runs the valet parking offer. It decides when a mission is available, shows the pay and streak
 * figures, and starts a mission with a random car, stage and level. Availability is stored in the
 * player profile as NextWork, which SetupNextWork sets to a random time ahead. PanelShow either
 * arms the icon or runs ValetTimer to count down until that time passes. Refresh must run before
 * BtnStartMission: it picks the car held in _car and computes _lastMissionSpan, which decides both
 * the streak reset and whether starting a mission extends the streak.
 */
using System;
using System.Collections;
using System.Linq;
using Base;
using Management;
using Profiles;
using UnityEngine;

namespace UserInterface
{
    public class ValetParkingHelper : UserInterfaceHelper
    {
        #region Public fields
        public UILabel Value1;
        public UILabel Value2;
        public UILabel Value3;
        public UILabel Value4;
        public UISprite CarImage;
        public GameObject Panel;
        public GameObject TimerPanel;
        public UILabel Timer;
        public UISprite Icon;
        public TweenWidth IconTweenW;
        public TweenHeight IconTweenH;
        public UIPlaySound IconSound;
        public UIButtonMessage IconMessage;
        #endregion
        #region Private fields
        /// <summary>
        /// 100 marks that no car has been chosen yet. Refresh picks a car when it sees this value,
        /// and BtnStartMission sets it back once a mission starts. As a result, repeated shows keep
        /// the same car and each new mission gets a new one.
        /// </summary>
        private byte _car = 100;
        /// <summary>
        /// Calendar-day distance from the last mission to today. Refresh sets it only when a last
        /// mission exists.
        /// </summary>
        private TimeSpan _lastMissionSpan;

        /// <summary>
        /// Icon size captured at Start, so PanelShow can undo the size changes the tweens make.
        /// </summary>
        private int _iconWidth;
        private int _iconHeight;
        private bool _panelVisible;
        #endregion
        #region Public methods
        public bool IsAvailable
        {
            // Reading this property schedules the first mission when none is set, so it writes to
            // the profile. A mission is available when the tutorial is done and NextWork is now or
            // earlier.
            get
            {
                if (!Managers.Profiles.Player.ValetParking.NextWork.HasValue)
                {
                    SetupNextWork();
                }
                return Managers.Profiles.Player.TutorialDone && DateTime.Compare(Managers.Profiles.Player.ValetParking.NextWork.Value, DateTime.Now) <= 0;
            }
        }
        #endregion
        #region Private and protected methods
        private void Start()
        {
            InterfaceObject.SetActive(false);
            _iconWidth = Icon.width;
            _iconHeight = Icon.height;
            IconMessage.enabled = false;
        }

        public override IEnumerator Show(bool visible)
        {
            if (visible)
            {
                Refresh();
            }
            yield return StartCoroutine(base.Show(visible));
        }

        public void PanelShow(bool visible)
        {
            _panelVisible = visible;
            if (visible)
            {
                var avail = IsAvailable;
                TimerPanel.SetActive(!avail);
                // Both tweens are reset and run only when a mission is available. The icon is then
                // set back to its stored size.
                IconTweenH.Reset(); IconTweenH.enabled = avail;
                IconTweenW.Reset(); IconTweenW.enabled = avail;
                Icon.width = _iconWidth;
                Icon.height = _iconHeight;
                // When no mission is available, the icon plays the error sound and its button
                // message is disabled, so a click cannot start a mission.
                IconSound.audioClip = avail ? SoundClick : SoundError;
                IconMessage.enabled = avail;
                if (!avail)
                {
                    // Started by name so that StopCoroutine with the same name can stop it when
                    // the panel hides.
                    StartCoroutine("ValetTimer");
                }
            }
            else
            {
                StopCoroutine("ValetTimer");
            }

            Panel.SetActive(visible);
        }

        public static void SetupNextWork()
        {
            Managers.Profiles.Player.ValetParking.NextWork = DateTime.Now.AddSeconds(UnityEngine.Random.Range(Managers.Runner.Config.Settings.ValetParking.MinInterval, Managers.Runner.Config.Settings.ValetParking.MaxInterval));
        }

        private IEnumerator ValetTimer()
        {
            bool run = true;
            while (run)
            {
                // NextWork has a value here, because PanelShow reads IsAvailable, which sets it,
                // before starting this coroutine.
                var diff = Managers.Profiles.Player.ValetParking.NextWork.Value - DateTime.Now;

                // Once work is available (the time has passed and the tutorial is done) the loop
                // yields nothing: it stops and rebuilds the panel if that is visible, otherwise it
                // keeps looping within the same frame.
                if (IsAvailable)
                {
                    if (_panelVisible)
                    {
                        run = false;
                        PanelShow(true);
                    }
                }
                else
                {
                    Timer.text = BaseBehaviour.FormatTimeHoursMinutesSeconds((float)diff.TotalSeconds);
                    yield return new WaitForSeconds(1);
                }
            }
        }

        private void Refresh()
        {
            if (_car == 100)
            {
                // Seeded with whole seconds since start, then used to pick a random index into the
                // configured car list.
                UnityEngine.Random.seed = (int)Time.time;
                _car = AppRunner.GameConfig.Settings.ValetParking.Cars[UnityEngine.Random.Range(0, AppRunner.GameConfig.Settings.ValetParking.Cars.Count)];
            }
            var carConfig = Managers.Runner.Config.Cars.FirstOrDefault(c => c.Type == _car);
            CarImage.spriteName = carConfig.AtlasName;
            var newPos = CarImage.transform.localPosition;
            newPos.y = carConfig.CarPickerVertPosition + 40;
            CarImage.transform.localPosition = newPos;
            CarImage.MakePixelPerfect();

            if (Managers.Profiles.Player.ValetParking.LastWork != null)
            {
                // Only the date parts are compared, so the span is a whole number of days.
                // Example: last work yesterday evening and now this morning gives 1 day and keeps
                // the streak, while two days gives 2 and resets it to 0.
                var date1 = new DateTime(Managers.Profiles.Player.ValetParking.LastWork.Value.Year, Managers.Profiles.Player.ValetParking.LastWork.Value.Month, Managers.Profiles.Player.ValetParking.LastWork.Value.Day);
                var date2 = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day);
                _lastMissionSpan = date2 - date1;
                if (_lastMissionSpan.TotalDays > 1)
                {
                    Managers.Profiles.Player.ValetParking.CurrentStreak = 0;
                }
            }
            else
            {
                Managers.Profiles.Player.ValetParking.CurrentStreak = 0;
            }

            Managers.Runner.ValetParkingPaycheck = Managers.Runner.Config.Settings.ValetParking.Paycheck;
            // The streak bonus is the streak times StreakValue, capped at StreakMax. Example:
            // streak 5, StreakValue 25 and StreakMax 100 gives 125, which is cut to 100.
            Managers.Runner.ValetParkingStreak = Managers.Profiles.Player.ValetParking.CurrentStreak * Managers.Runner.Config.Settings.ValetParking.StreakValue;
            if (Managers.Runner.ValetParkingStreak > Managers.Runner.Config.Settings.ValetParking.StreakMax)
            {
                Managers.Runner.ValetParkingStreak = Managers.Runner.Config.Settings.ValetParking.StreakMax;
            }

            if (Managers.Profiles.Player.ValetParking.LastWork != null)
            {
                var diff = DateTime.Now - Managers.Profiles.Player.ValetParking.LastWork.Value;
                // Under 24 hours the label shows whole hours, otherwise whole days. Example: 30
                // hours shows 1 day.
                var hours = Mathf.FloorToInt((float)diff.TotalHours);
                if (hours < 24)
                {
                    Value1.text = string.Format("{0} {1}", hours, GameLocalization.Game.ValetParking.GetHourAgo(hours));
                }
                else
                {
                    var days = Mathf.FloorToInt((float)diff.TotalDays);
                    Value1.text = string.Format("{0} {1}", days, GameLocalization.Game.ValetParking.GetDayAgo(days));
                }
            }
            else
            {
                Value1.text = GameLocalization.Game.ValetParking.NotAvailableShort;
            }

            Value2.text = string.Format("{0} {1}", Managers.Profiles.Player.ValetParking.CurrentStreak, GameLocalization.Game.ValetParking.GetDayRow(Managers.Profiles.Player.ValetParking.CurrentStreak));
            Value3.text = Managers.Runner.ValetParkingPaycheck.ToString();
            Value4.text = string.Format("{0} / {1}", Managers.Runner.ValetParkingStreak, Managers.Runner.Config.Settings.ValetParking.StreakMax);
        }

        private void BtnStartMission()
        {
            Managers.Runner.PrevGameMode = Managers.Runner.GameMode;
            Managers.Runner.PrevCar = Managers.Runner.Car;
            Managers.Runner.PrevStage = Managers.Runner.Stage;
            Managers.Runner.PrevLevel = Managers.Runner.Level;

            Managers.Runner.GameMode = AppRunner.GameModeType.ValetParking;
            Managers.Runner.Car = _car;
            Managers.Runner.Stage = AppRunner.GameConfig.Settings.ValetParking.Stages[UnityEngine.Random.Range(0, AppRunner.GameConfig.Settings.ValetParking.Stages.Count)];
            var stage = Managers.Runner.Config.Stages.FirstOrDefault(s => s.Type == Managers.Runner.Stage);
            // Random.Range on ints leaves out the upper bound, so it is one past the highest
            // level number, stage.Levels.
            Managers.Runner.Level = UnityEngine.Random.Range(1, stage.Levels + 1);

            AppRunner.CarInfo.Type = _car;
            // The mission car gets random paint and rims, and each upgrade is 0 to 2 because the
            // int Random.Range leaves out its upper bound. Fuel, max fuel and max damage are all
            // set to 10.
            AppRunner.CarInfo.Owned = new ProfilePlayerCar(_car)
            {
                BodyColorNr = UnityEngine.Random.Range(0, Managers.Runner.Config.Customization.RepaintColors.Length),
                RimsSetNr = UnityEngine.Random.Range(0, Managers.Runner.Config.Customization.Rims.Length),
                CurrentFuel = 10,
                MaxFuel = 10,
                MaxDamage = 10,
                UpgradeAcceleration = UnityEngine.Random.Range(0, 3),
                UpgradeBraking = UnityEngine.Random.Range(0, 3),
                UpgradeSpeed = UnityEngine.Random.Range(0, 3),
                UpgradeTurning = UnityEngine.Random.Range(0, 3),
            };
            AppRunner.CarInfo.Config = Managers.Runner.Config.Cars.FirstOrDefault(c => c.Type == _car);
            AppRunner.CarInfo.Settings = Managers.Runner.Config.Settings.Cars.FirstOrDefault(c => c.Type == _car);

            _car = 100;

            // LastWork is updated and the next mission scheduled as soon as this one starts, so
            // the offer stays unavailable until the new NextWork passes.
            Managers.Profiles.Player.ValetParking.LastWork = DateTime.Now;
            SetupNextWork();
            // This uses the span from the last Refresh, not the LastWork just set. A mission on a
            // later calendar day adds 1 and one on the same day adds nothing. When Refresh found
            // no earlier mission, the span is left as it was, which is zero by default.
            if (_lastMissionSpan.TotalDays > 0)
            {
                Managers.Profiles.Player.ValetParking.CurrentStreak++;
            }
            AppRunner.Achieve(AppRunner.AchievementsTypes.ValetParkingStreak);
            StartCoroutine(RunGame());
        }
        #endregion
        #region Events
        #endregion
    }
}
