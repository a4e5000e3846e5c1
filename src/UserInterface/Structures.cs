/*
 * Serializable groups of UI widgets for the in-game start, finish and pause screens, plus the
 * behaviours that drive them. GameGuiHelper keeps the list of power-ups bought for the next run.
 * The start windows toggle entries through ResetPowerUp and PowerUp, which charge or refund coins.
 * StartGame hands the list to the game manager and flags it so that the next Reset* call empties
 * it, then checks fuel and damage before starting the engine. The finish-screen groups each expect
 * their Reset to run before Refresh, because the Refresh methods mostly only switch widgets on.
 */
using System;
using System.Linq;
using Base;
using Management;
using Profiles;
using Stages;
using UnityEngine;
namespace UserInterface
{
    /// <summary>
    /// Best and last finish time with their trophies, shown on the finish screen.
    /// </summary>
    [Serializable]
    public class GameGuiFinishTimes
    {
        public GameObject Parent;
        public UILabel BestTime;
        public UISprite BestTrophy;
        public UILabel LastTime;
        public UISprite LastTrophy;
        public void Reset(GameRunInfo info)
        {
            // Outside time attack, or in the tutorial, the whole block is hidden and nothing else
            // is written.
            if ((info.GameMode != AppRunner.GameModeType.TimeAttack) || (info.StageType == AppRunner.StageType.Tutorial))
            {
                Parent.SetActive(false);
                return;
            }
            // Only a successful park makes the times visible, but the labels are still filled in
            // so they are ready either way.
            Parent.SetActive(info.ParkSuccess);
            // A BestTimeOld of zero or less means no earlier time exists, so a placeholder is
            // shown instead of formatting 0.
            BestTime.text = (info.BestTimeOld > 0.0f) ? BaseBehaviour.FormatTime(info.BestTimeOld) : "--:--.--";
            // After a crash the last time is blanked; otherwise the new best time is shown.
            LastTime.text = (info.ParkAction == GameRunInfo.ParkActionType.Crashed) ? "--:--.--" : BaseBehaviour.FormatTime(info.BestTimeNew);
            // ProgressOld and ProgressNew index TrophyNames directly, so they must lie within its
            // length.
            BestTrophy.spriteName = UserInterfaceHelper.TrophyNames[info.ProgressOld];
            LastTrophy.spriteName = UserInterfaceHelper.TrophyNames[info.ProgressNew];
        }
    }
    [Serializable]
    public class GameGuiFinishButtons
    {
        public GameObject Bar;
        public GameObject UpgradeCar;
        public GameObject Next;
        public GameObject Retry;
        public GameObject Finish;
        public GameObject Again;

        /// <summary>
        /// Hides every button except Bar and moves Retry back to Next's slot, undoing the move that
        /// Refresh and success cases make. Call it before each Refresh, since Refresh never hides
        /// buttons.
        /// </summary>
        public void Reset()
        {
            UpgradeCar.SetActive(false);
            Next.SetActive(false);
            Retry.SetActive(false);
            Finish.SetActive(false);
            Again.SetActive(false);
            Retry.transform.localPosition = Next.transform.localPosition;
        }
        /// <summary>
        /// On Parked or StageCompleted, Retry takes the slot of UpgradeCar, which stays hidden, and
        /// shows only when retry is allowed outside the tutorial. On TooSlow or Crashed, Retry
        /// stays where Next would be and UpgradeCar appears unless in the tutorial. Other action
        /// values leave all buttons as Reset set them.
        /// </summary>
        public void Refresh(GameRunInfo.ParkActionType action, bool enableRetry, bool tutorial)
        {
            switch (action)
            {
                case GameRunInfo.ParkActionType.Parked:
                    Retry.transform.localPosition = UpgradeCar.transform.localPosition;
                    Retry.SetActive(enableRetry && !tutorial);
                    Next.SetActive(true);
                    break;
                case GameRunInfo.ParkActionType.StageCompleted:
                    Retry.transform.localPosition = UpgradeCar.transform.localPosition;
                    Retry.SetActive(enableRetry && !tutorial);
                    Finish.SetActive(true);
                    break;
                case GameRunInfo.ParkActionType.TooSlow:
                case GameRunInfo.ParkActionType.Crashed:
                    UpgradeCar.SetActive(!tutorial);
                    Retry.SetActive(true);
                    break;
            }
        }
        /// <summary>
        /// Success (parked or stage completed) shows Finish and Again, with Again moved into
        /// UpgradeCar's slot. Failure shows UpgradeCar and Retry. All four are set explicitly, so
        /// the outcome does not depend on their earlier state; Next is not touched.
        /// </summary>
        public void RefreshFreeRide(GameRunInfo.ParkActionType action)
        {
            bool finish = (action == GameRunInfo.ParkActionType.StageCompleted) || (action == GameRunInfo.ParkActionType.Parked);
            Again.transform.localPosition = UpgradeCar.transform.localPosition;
            Finish.SetActive(finish);
            Again.SetActive(finish);
            UpgradeCar.SetActive(!finish);
            Retry.SetActive(!finish);
        }
        /// <summary>
        /// Only switches Finish on; every other button keeps whatever state it last had.
        /// </summary>
        public void RefreshValetParking()
        {
            Finish.SetActive(true);
        }
    }
    /// <summary>
    /// Reward and experience rows of the success screen, filled either at once by SetAll or counted
    /// up by AnimatePart.
    /// </summary>
    [Serializable]
    public class GameGuiSuccess
    {
        public GameObject RewardPanel;
        public GameObject WorldsBest;
        public GameGuiSuccessRewards RewardWorldsBest;
        public GameGuiSuccessRewards RewardLevel;
        public GameGuiSuccessRewards RewardExtras;
        public GameGuiSuccessRewards RewardTotal;
        public GameObject ExpPanel;
        public GameGuiSuccessRewards ExpLevel;
        public GameGuiSuccessRewards ExpBestTime;
        public GameGuiSuccessRewards ExpFirstTry;
        public GameGuiSuccessRewards ExpExtras;
        public GameGuiSuccessRewards ExpTotal;

        /// <summary>
        /// Checked on every step of AnimatePart; clearing it during a count makes the loop stop and
        /// jump to the final numbers.
        /// </summary>
        public bool Animating { get; set; }

        /// <summary>
        /// When disabled, the panels are hidden and the method returns early, so WorldsBest and the
        /// amount labels keep their previous text.
        /// </summary>
        public void Reset(bool enabled, bool showWorldsBest)
        {
            RewardPanel.SetActive(enabled);
            ExpPanel.SetActive(enabled);
            if (!enabled)
            {
                return;
            }
            WorldsBest.SetActive(showWorldsBest);
            RewardWorldsBest.Amount.text = "0";
            RewardLevel.Amount.text = "0";
            RewardExtras.Amount.text = "0";
            RewardTotal.Amount.text = "0";
            ExpLevel.Amount.text = "0";
            ExpBestTime.Amount.text = "0";
            ExpFirstTry.Amount.text = "0";
            ExpExtras.Amount.text = "0";
            ExpTotal.Amount.text = "0";
        }
        /// <summary>
        /// Writes every final value at once, with no counting animation.
        /// </summary>
        public void SetAll(GameRunInfo info)
        {
            RewardWorldsBest.Amount.text = string.Empty + info.Reward.CoinsWorldsBest;
            RewardLevel.Amount.text = string.Empty + info.Reward.StarsLevel;
            RewardExtras.Amount.text = string.Empty + info.Reward.StarsExtras;
            RewardTotal.Amount.text = string.Empty + info.Reward.StarsTotal;
            ExpLevel.Amount.text = string.Empty + info.Reward.ExpLevel;
            ExpBestTime.Amount.text = string.Empty + info.Reward.ExpBestTime;
            ExpFirstTry.Amount.text = string.Empty + info.Reward.ExpFirstTry;
            ExpExtras.Amount.text = string.Empty + info.Reward.ExpExtras;
            ExpTotal.Amount.text = string.Empty + info.Reward.ExpTotal;
        }
        /// <summary>
        /// Coroutine that counts the part label up from 0 and the total label up from totalValue,
        /// one unit per 0.01 s step, while the sound plays. For example, totalValue 10 and
        /// partValue 3 give 11/1, 12/2, 13/3. After the loop both labels are set to their final
        /// sums, so stopping early still leaves correct numbers. A null total animates the part
        /// alone. A partValue of zero or less skips the loop.
        /// </summary>
        public System.Collections.IEnumerator AnimatePart(UILabel total, UILabel part, int totalValue, int partValue, AudioSource audio)
        {
            audio.Play();
            int tmpPart = 0;
            int tmpTotal = totalValue;
            while (Animating && (tmpPart < partValue))
            {
                tmpPart++;
                tmpTotal++;
                if (total != null)
                {
                    total.text = string.Empty + tmpTotal;
                }
                part.text = string.Empty + tmpPart;
                yield return new WaitForSeconds(0.01f);
            }
            if (total != null)
            {
                total.text = string.Empty + (totalValue + partValue);
            }
            part.text = string.Empty + partValue;
            audio.Stop();
            // A longer pause between parts while animating, and only a short one when the
            // animation was cut off.
            yield return new WaitForSeconds(Animating ? 0.3f : 0.05f);
        }
    }
    /// <summary>
    /// One row of the success screen: amount, icon and title.
    /// </summary>
    [Serializable]
    public class GameGuiSuccessRewards
    {
        public UILabel Amount;
        public UISprite Icon;
        public UILabel Title;
    }
    [Serializable]
    public class GameGuiFailure
    {
        public GameObject Panel;
        public UIImageButton Button;
        public UISprite Icon;
        public UISprite ButtonBack;
        public UISprite CoinIcon;
        public UILabel CoinValue;
        public UILabel FreeLabel;

        /// <summary>
        /// Enabled is clickable; Disabled is shown at 0.3 alpha and cannot be clicked; Hidden
        /// removes the panel.
        /// </summary>
        public enum FailureTileState
        {
            Enabled,
            Disabled,
            Hidden
        }
        /// <summary>
        /// When the tile is hidden, nothing is filled. Otherwise the label reads CostFree in
        /// learning mode, Skip when free and paid are both 0, and CostFree with the free count in
        /// brackets in other cases. For non-negative counts, either the coin price or the label
        /// shows, never both. For example, free 0 and paid 5 shows the coin and "5"; free 2 and
        /// paid 5 shows "CostFree (2)".
        /// </summary>
        public void Reset(FailureTileState state, int free, int paid, bool learning)
        {
            if (!ResetState(state))
            {
                return;
            }
            CoinValue.text = string.Empty + paid;
            FreeLabel.text = learning
                                 ? GameLocalization.Common.Labels.CostFree
                                 : ((free + paid) == 0
                                        ? GameLocalization.Common.Buttons.Skip
                                        : GameLocalization.Common.Labels.CostFree + " (" + free + ")");
            CoinIcon.gameObject.SetActive(!learning && ((free == 0) && (paid > 0)));
            CoinValue.gameObject.SetActive(!learning && ((free == 0) && (paid > 0)));
            FreeLabel.gameObject.SetActive(learning || (free > 0) || (paid == 0));
        }
        /// <summary>
        /// Returns false for Hidden so that Reset skips filling the contents. The alpha of every
        /// listed widget follows Button.isEnabled, which is set just before the loop, so a disabled
        /// tile looks faded as well as being inert.
        /// </summary>
        public bool ResetState(FailureTileState state)
        {
            Panel.SetActive(state != FailureTileState.Hidden);
            if (state == FailureTileState.Hidden)
            {
                return false;
            }
            Button.isEnabled = state == FailureTileState.Enabled;
            UIWidget[] widgets = {Icon, ButtonBack, CoinIcon, CoinValue, FreeLabel};
            foreach (UIWidget widget in widgets)
            {
                Color color = widget.color;
                color.a = Button.isEnabled ? 1.0f : 0.3f;
                widget.color = color;
            }
            return true;
        }
    }
    /// <summary>
    /// Drives the game screen: start windows, fuel and damage bookkeeping, and the power-up
    /// selection.
    /// </summary>
    public class GameGuiHelper : UserInterfaceHelper
    {
        public ToolbarHelper Toolbar;
        public TimeAttackStartHelper WindowStartTa;
        public FreeRideStartHelper WindowStartFr;
        public LostInActionStartHelper WindowStartLia;
        public ValetParkingStartHelper WindowStartVp;
        public GameGuiFinishHelper WindowFinish;
        public AudioClip CarCrashSound;
        public AudioClip CarMirrorCrashSound;
        public Color PowerUpEnabledColor;
        public string PowerupDisabledBack;
        public string PowerupEnabledBack;
        /// <summary>
        /// Power-ups bought for the coming run. Each type appears at most once, because PowerUp
        /// adds a type only when it is absent.
        /// </summary>
        private readonly System.Collections.Generic.List<GameManager.PowerUpType> _powers =
            new System.Collections.Generic.List<GameManager.PowerUpType>();
        /// <summary>
        /// Set by StartGame once the list has been handed to the game manager. Until then,
        /// ClearPowerUps leaves the list alone, so repeated Reset* calls before a run keep the paid
        /// selection.
        /// </summary>
        private bool _clearPowerUps;
        /// <summary>
        /// The fuel part of the button shows outside the tutorial while no unlimited fuel/repair
        /// time remains. Only the three start windows listed are refreshed; any other active scene
        /// is left unchanged.
        /// </summary>
        public void RefreshStartButton()
        {
            var showFuel = (Managers.Runner.Stage != AppRunner.StageType.Tutorial) && (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds <= 0);
            switch (Managers.AppGameGui.ActiveScene)
            {
                case SceneType.GameWindowStartTimeAttack:
                    WindowStartTa.StartButton.Refresh(showFuel);
                    break;
                case SceneType.GameWindowStartFreeRide:
                    WindowStartFr.StartButton.Refresh(showFuel);
                    break;
                case SceneType.GameWindowStartLostInAction:
                    WindowStartLia.StartButton.Refresh(showFuel);
                    break;
            }
        }
        /// <summary>
        /// ClearPowerUps runs first, so a window refreshed afterwards sees the emptied selection
        /// when the previous run has started.
        /// </summary>
        public void ResetTimeAttack(SerialLevel level, int totalLevels, ProfilePlayerLevel savedLevel, string worldBest, bool showWindow)
        {
            ClearPowerUps();
            Toolbar.Common.Refresh(level.Number, totalLevels);
            Toolbar.TimeAttack.Reset(level.Time, worldBest);
            WindowStartTa.Refresh(level, totalLevels, savedLevel, worldBest);
            if (showWindow)
            {
                ShowScene(SceneType.GameWindowStartTimeAttack);
            }
        }
        public void ResetFreeRide(ProfilePlayerLevel savedLevel, bool showWindow)
        {
            ClearPowerUps();
            Toolbar.FreeRide.Reset();
            WindowStartFr.Refresh(savedLevel);
            if (showWindow)
            {
                ShowScene(SceneType.GameWindowStartFreeRide);
            }
        }
        public void ResetLostInAction(SerialMaze level, int totalLevels, ProfilePlayerLevel savedLevel, int bonusStars, int waypointCount, bool showWindow)
        {
            ClearPowerUps();
            Toolbar.Common.Refresh(level.Number, totalLevels);
            Toolbar.LostInAction.Reset(level.Stars, bonusStars, waypointCount);
            WindowStartLia.Refresh(level, totalLevels, savedLevel, bonusStars, waypointCount);
            if (showWindow)
            {
                ShowScene(SceneType.GameWindowStartLostInAction);
            }
        }
        public void ResetValetParking(SerialLevel level, int totalLevels, ProfilePlayerLevel savedLevel, bool showWindow)
        {
            ClearPowerUps();
            WindowStartVp.Refresh();
            if (showWindow)
            {
                ShowScene(SceneType.GameWindowStartValetParking);
            }
        }
        public void ShowWindowFinish()
        {
            ShowScene(SceneType.GameWindowFinish);
        }
        /// <summary>
        /// Fuel needed is 1 by default, 3 in free ride and 0 in valet parking. Practice mode or
        /// unlimited fuel/repair starts at no cost. A fully damaged car or too little fuel plays
        /// the error sound and opens the mechanic without starting the engine; for example, free
        /// ride with CurrentFuel 2 fails because 2 &lt; 3. In other cases the engine starts and
        /// fuel is taken later. The power-ups are handed over and flagged for clearing before these
        /// checks, so that happens even when the run is refused.
        /// </summary>
        public void StartGame(SceneType sceneFrom)
        {
            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            Managers.AppGameGui.GameManager.SetPowerUps(_powers);
            _clearPowerUps = true;
            var fuel = 1;
            if (Managers.Runner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                fuel = 3;
            }
            if (Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                fuel = 0;
            }
            if (Managers.AppGameGui.GameManager.PracticeMode || (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0))
            {
                Managers.AppGameGui.GameManager.StartTheEngine();
                StartCoroutine(ShowScene(sceneFrom, SceneType.GameControls, "WinStart_BtnStart"));
            }
            else if ((AppRunner.CarInfo.Owned.CurrentDamage == AppRunner.CarInfo.Owned.MaxDamage) || (AppRunner.CarInfo.Owned.CurrentFuel < fuel))
            {
                NGUITools.PlaySound(SoundError);
                ShowScene(sceneFrom, SceneType.CarMechanic);
            }
            else
            {
                Managers.AppGameGui.GameManager.StartTheEngine();
                StartCoroutine(ShowScene(sceneFrom, SceneType.GameControls, "WinStart_BtnStart"));
                // Invoke calls the method by name one second later, after the scene change has
                // begun; renaming ConsumeFuel would stop this call without a compile error.
                Invoke("ConsumeFuel", 1.0f);
            }
        }
        /// <summary>
        /// Deducts fuel, saves the profile and animates the toolbar. Skipped in the newbies area,
        /// in valet parking (its start needs no fuel), while unlimited fuel/repair is active, and
        /// in practice mode.
        /// </summary>
        public void ConsumeFuel()
        {
            if (Managers.Runner.Stage == AppRunner.StageType.NewbiesArea || Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                return;
            }
            if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0)
            {
                return;
            }
            if (Managers.AppGameGui.GameManager.PracticeMode)
            {
                return;
            }
            // Must match the fuel requirement in StartGame for free ride (3) and the default (1).
            var amount = Managers.Runner.GameMode == AppRunner.GameModeType.FreeRide ? 3 : 1;
            AppRunner.CarInfo.Owned.CurrentFuel -= amount;
            Managers.Profiles.Save(true, false);
            Toolbar.DamageGas.Update();
            StartCoroutine(Toolbar.AnimateFuel());
            Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Fuel, -amount);
        }
        /// <summary>
        /// Adds one point of damage and saves, skipped in the newbies area, while unlimited
        /// fuel/repair is active, and in practice mode. There is no upper clamp here; StartGame
        /// only blocks when damage equals MaxDamage exactly.
        /// </summary>
        public void ConsumeDamage()
        {
            if (Managers.Runner.Stage == AppRunner.StageType.NewbiesArea)
            {
                return;
            }
            if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0)
            {
                return;
            }
            if (Managers.AppGameGui.GameManager.PracticeMode)
            {
                return;
            }
            // Damage increments by one per call, saves the profile and then updates the toolbar
            // and its float text.
            AppRunner.CarInfo.Owned.CurrentDamage++;
            Managers.Profiles.Save(true, false);
            Toolbar.DamageGas.Update();
            StartCoroutine(Toolbar.AnimateDamage());
            Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, -1);
        }
        /// <summary>
        /// Takes back one point of damage under the same skip rules as ConsumeDamage. It returns
        /// early at zero, so damage never goes negative. The toolbar shows +1.
        /// </summary>
        public void ConsumeDamageFlashback()
        {
            if (Managers.Runner.Stage == AppRunner.StageType.NewbiesArea)
            {
                return;
            }
            if (Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds > 0)
            {
                return;
            }
            if (Managers.AppGameGui.GameManager.PracticeMode)
            {
                return;
            }
            if (AppRunner.CarInfo.Owned.CurrentDamage == 0)
            {
                return;
            }
            AppRunner.CarInfo.Owned.CurrentDamage--;
            Toolbar.DamageGas.Update();
            Toolbar.AnimateToolbarFloatText(ToolbarHelper.ToolbarFloatType.Damage, 1);
        }
        /// <summary>
        /// Empties the selection only after StartGame has flagged it, then resets the flag so that
        /// later calls do nothing until the next start.
        /// </summary>
        public void ClearPowerUps()
        {
            if (!_clearPowerUps)
            {
                return;
            }
            _powers.Clear();
            _clearPowerUps = false;
        }
        /// <summary>
        /// Redraws the tile from whether its type is in _powers, then sets its cost from the
        /// config; the Cost setter also updates the label. Any type other than the three listed
        /// throws ArgumentOutOfRangeException. The enabled colour is passed in both branches, but
        /// the tile applies it only when bought.
        /// </summary>
        public void ResetPowerUp(GameGuiPowerUp power)
        {
            if (_powers.Any(p => p == power.PowerUp))
            {
                power.Reset(true, Managers.AppGameGui.GameGui.PowerupEnabledBack, PowerUpEnabledColor);
            }
            else
            {
                power.Reset(false, Managers.AppGameGui.GameGui.PowerupDisabledBack, PowerUpEnabledColor);
            }
            switch (power.PowerUp)
            {
                case GameManager.PowerUpType.DisableParkingPosts:
                    power.Cost = Managers.Runner.Config.Settings.Costs.PowerupDisablePosts;
                    break;
                case GameManager.PowerUpType.WiderWalls:
                    power.Cost = Managers.Runner.Config.Settings.Costs.PowerupWiderWalls;
                    break;
                case GameManager.PowerUpType.UnlimitedTime:
                    power.Cost = Managers.Runner.Config.Settings.Costs.PowerupUnlimitedTime;
                    break;
                default:
                    throw new System.ArgumentOutOfRangeException();
            }
        }
        /// <summary>
        /// Toggles a power-up. Removing it refunds by spending the negative cost. Adding it needs
        /// OwnedCoins of at least Cost; otherwise the error sound plays and nothing changes, for
        /// example with 40 coins and a cost of 50. Both directions use power.Cost, so ResetPowerUp
        /// must have set it first.
        /// </summary>
        public void PowerUp(GameGuiPowerUp power)
        {
            if (_powers.Any(p => p == power.PowerUp))
            {
                NGUITools.PlaySound(SoundClick);
                _powers.Remove(power.PowerUp);
                Managers.Profiles.ActionSpend(0, -power.Cost, 0);
                power.Reset(false, Managers.AppGameGui.GameGui.PowerupDisabledBack, PowerUpEnabledColor);
            }
            else
            {
                if (Managers.Profiles.Player.OwnedCoins < power.Cost)
                {
                    NGUITools.PlaySound(SoundError);
                    return;
                }
                NGUITools.PlaySound(SoundClick);
                _powers.Add(power.PowerUp);
                Managers.Profiles.ActionSpend(0, power.Cost, 0);
                power.Reset(true, Managers.AppGameGui.GameGui.PowerupEnabledBack, PowerUpEnabledColor);
            }
        }
    }
    /// <summary>
    /// Row of progress stars on a start window.
    /// </summary>
    [Serializable]
    public class GameGuiLevelProgress
    {
        public UISprite[] Stars;
        public GameObject Parent;

        public bool Animating { get; set; }

        /// <summary>
        /// Stars with an index below progressLevel are opaque and the rest are at 0.3 alpha. For
        /// example, progressLevel 2 with three stars lights the first two.
        /// </summary>
        public void Refresh(int progressLevel)
        {
            for (int i = 0; i < Stars.Length; i++)
            {
                Stars[i].color = new Color(1.0f, 1.0f, 1.0f, (progressLevel > i) ? 1.0f : 0.3f);
            }
        }
        /// <summary>
        /// Lights the stars from rangeFrom up to rangeTo minus one, and both must lie within Stars.
        /// While Animating, each star starts at three times its size on a raised depth and tweens
        /// back over 0.3 s. The sound then plays, and after 0.1 s the depth is restored. Animating
        /// is checked per star, so clearing it makes the remaining stars light instantly.
        /// </summary>
        public System.Collections.IEnumerator AnimateStar(int rangeFrom, int rangeTo, AudioClip audio)
        {
            int i = rangeFrom;
            while (i < rangeTo)
            {
                if (Animating)
                {
                    // Captured before enlarging, so the tween returns the star to its original
                    // size.
                    Vector3 targetScale = Stars[i].transform.localScale;
                    int orgDepth = Stars[i].depth;
                    Stars[i].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                    Stars[i].transform.localScale *= 3.0f;
                    // Raised so the enlarged star draws above its neighbours during the tween.
                    Stars[i].depth++;
                    TweenScale tw = TweenScale.Begin(Stars[i].gameObject, 0.3f, targetScale);
                    tw.method = UITweener.Method.EaseIn;
                    tw.Play(true);
                    yield return new WaitForSeconds(0.3f);
                    NGUITools.PlaySound(audio);
                    yield return new WaitForSeconds(0.1f);
                    Stars[i].depth = orgDepth;
                }
                else
                {
                    Stars[i].color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
                }
                i++;
            }
            yield return new WaitForSeconds(Animating ? 0.3f : 0.05f);
        }
    }
    /// <summary>
    /// One purchasable power-up tile on a start window.
    /// </summary>
    [Serializable]
    public class GameGuiPowerUp
    {
        public GameManager.PowerUpType PowerUp;
        public GameObject Parent;
        public UISprite Back;
        public UILabel Title;
        public UILabel CostLabel;
        public UISprite Coin;
        public UISprite Checkbox;
        public UISprite PowerOn;
        public UISprite PowerOff;
        private int _cost;
        /// <summary>
        /// Setting the cost also rewrites CostLabel, so the tile always shows the value that
        /// PowerUp will charge.
        /// </summary>
        public int Cost
        {
            get { return _cost; }
            set
            {
                _cost = value;
                CostLabel.text = _cost.ToString();
            }
        }
        /// <summary>
        /// backName goes onto the checkbox sprite. The title uses enabledColor only when bought and
        /// white otherwise, and exactly one of PowerOn and PowerOff is shown.
        /// </summary>
        public void Reset(bool bought, string backName, Color enabledColor)
        {
            Title.color = bought ? enabledColor : Color.white;
            Checkbox.spriteName = backName;
            PowerOn.gameObject.SetActive(bought);
            PowerOff.gameObject.SetActive(!bought);
        }
    }
    [Serializable]
    public class GameGuiStartButton
    {
        public UILabel Label;
        public GameObject Icon;
        public GameObject Fuel;
        /// <summary>
        /// With fuel shown, the label is left-pivoted and shifted 73 units left to make room for
        /// the icon and fuel widgets; without it, the label is centred at the origin.
        /// </summary>
        public void Refresh(bool showFuel)
        {
            if (showFuel)
            {
                Label.pivot = UIWidget.Pivot.Left;
                Label.transform.localPosition = new Vector3(-73.0f, 0.0f, 0.0f);
                Icon.SetActive(true);
                Fuel.SetActive(true);
            }
            else
            {
                Label.pivot = UIWidget.Pivot.Center;
                Label.transform.localPosition = Vector3.zero;
                Icon.SetActive(false);
                Fuel.SetActive(false);
            }
        }
    }
    public class LostInActionStartHelper : UserInterfaceHelper
    {
        public UILabel Title;
        public UILabel DescriptionValues;
        public GameGuiLevelProgress LevelProgress;
        public GameGuiPowerUp WiderWalls;
        public GameGuiStartButton StartButton;
        /// <summary>
        /// Starts hidden and placed 600 units above its resting position.
        /// </summary>
        private void Start()
        {
            InterfaceObject.SetActive(false);
            InterfaceObject.transform.localPosition = new Vector3(0.0f, 600.0f, 0.0f);
        }
        /// <summary>
        /// The fuel display is refreshed only when the window is shown, and the base Show runs to
        /// completion before this coroutine ends.
        /// </summary>
        public override System.Collections.IEnumerator Show(bool visible)
        {
            if (visible)
            {
                StartButton.Refresh(Managers.Profiles.Player.UnlockedFeatures.UnlimitedFuelRepairSeconds <= 0);
            }
            yield return StartCoroutine(base.Show(visible));
        }
        /// <summary>
        /// The description is built as "SizeXxSizeY" followed by the waypoints, the level stars and
        /// the bonus stars, each on its own line. For example, 8, 6, 3, 2, 1 gives "8x6", "3", "2",
        /// "1".
        /// </summary>
        public void Refresh(SerialMaze level, int totalLevels, ProfilePlayerLevel savedLevel, int bonusStars, int waypoints)
        {
            Managers.AppGameGui.GameGui.ResetPowerUp(WiderWalls);
            LevelProgress.Refresh(savedLevel.ProgressPoints);
            Title.text = string.Format("{0}  {1}/{2}", GameLocalization.Game.Labels.GameLevel, level.Number, totalLevels);
            DescriptionValues.text = string.Format("{0}x{1}{2}{3}{2}{4}{2}{5}",
                                                   level.SizeX, level.SizeY, Environment.NewLine,
                                                   waypoints, level.Stars, bonusStars);
        }
        private void BtnLevel(GameObject button)
        {
            AppAdvertisement.HideAd(AppAdvertisement.AdType.Banner);
            ShowScene(SceneType.StageLevels);
        }
        /// <summary>
        /// Sets the runner to open the garage with no second scene, then returns to the menu.
        /// </summary>
        private void BtnMainMenu(GameObject button)
        {
            Managers.Runner.InitialScene = SceneType.Garage;
            Managers.Runner.InitialScene2 = SceneType.None;
            StartCoroutine(BackToMenu());
        }
        /// <summary>
        /// Passes this window's scene, so StartGame transitions from it or redirects from it to the
        /// mechanic.
        /// </summary>
        private void BtnStart(GameObject button)
        {
            Managers.AppGameGui.GameGui.StartGame(Scene);
        }

        /// <summary>
        /// Toggles the wider-walls power-up through the shared selection in GameGuiHelper.
        /// </summary>
        private void PowerupWiderPath()
        {
            Managers.AppGameGui.GameGui.PowerUp(WiderWalls);
        }
    }
    public class PauseHelper : UserInterfaceHelper
    {
        public UIImageButton Resume;
        public UIImageButton Restart;
        public UIImageButton Store;
        public UIImageButton FreeOffers;
        public UIImageButton Options;
        public UIImageButton MainMenu;
        /// <summary>
        /// Hidden on wake, before any pause is requested.
        /// </summary>
        private void Awake()
        {
            InterfaceObject.SetActive(false);
        }
        /// <summary>
        /// Restart is disabled in valet parking, and store and free offers in the tutorial. Nothing
        /// here enables them again.
        /// </summary>
        protected override void Initialize()
        {
            if (Managers.Runner.GameMode == AppRunner.GameModeType.ValetParking)
            {
                Restart.isEnabled = false;
            }
            if (Managers.Runner.Stage == AppRunner.StageType.Tutorial)
            {
                Store.isEnabled = false;
                FreeOffers.isEnabled = false;
            }
        }
        private void BtnResume()
        {
            ShowScene(SceneType.GameControls);
        }

        private void BtnRestart()
        {
            StartCoroutine(ShowScene(SceneType.None, "WinFinish_BtnRestart"));
        }
        private void BtnStore()
        {
            ShowScene(SceneType.Store);
        }
        private void BtnFreeOffers()
        {
            ShowScene(SceneType.StoreFreeOffers);
        }
        private void BtnOptions()
        {
            ShowScene(SceneType.Settings);
        }
        private void BtnMainMenu()
        {
            Managers.Runner.InitialScene = SceneType.Garage;
            Managers.Runner.InitialScene2 = SceneType.None;
            StartCoroutine(BackToMenu());
        }
    }

}
