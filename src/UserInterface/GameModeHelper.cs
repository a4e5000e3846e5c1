/*
 * Runs the game mode menu. Each card in GameModes is shown as locked or unlocked by comparing the
 * player's level with the level the config requires for its mode. A click on an unlocked card
 * stores that mode in Managers.Runner.GameMode and opens the stage picker. Show refreshes the
 * cards before the base transition and sets Clickable, which every click handler checks first.
 * SceneHelper hides every card but the chosen one and moves it, so Reset reactivates each card and
 * puts it back at its DefaultPosition.
 */
using System;
using System.Collections.Generic;
using Management;
using UnityEngine;

namespace UserInterface
{
    public class GameModeHelper : UserInterfaceHelper
    {
        #region Public fields
        /// <summary>
        /// Show sets this to its visible flag before the base transition starts, so clicks during a
        /// hide transition are ignored.
        /// </summary>
        [HideInInspector]
        public bool Clickable { get; set; }
        /// <summary>
        /// Every entry's Type must be TimeAttack, FreeRide or LostInAction. Any other type makes
        /// Reset throw, and the cards after it are left unrefreshed.
        /// </summary>
        public List<StagePickerGameMode> GameModes;
        public Color DisabledColor;
        #endregion
        #region Private fields
        #endregion
        #region Public methods
        #endregion
        #region Private and protected methods
        private void Awake()
        {
            InterfaceObject.SetActive(false);
        }

        public override System.Collections.IEnumerator Show(bool visible)
        {
            Clickable = visible;
            if (visible)
            {
                Reset();
            }
            yield return StartCoroutine(base.Show(visible));
        }

        private void Reset()
        {
            foreach (var gameMode in GameModes)
            {
                int reqLevel = 1;
                switch (gameMode.Type)
                {
                    case AppRunner.GameModeType.TimeAttack:
                        reqLevel = Managers.Runner.Config.Settings.GameModes.TimeAttackReqLevel;
                        break;
                    case AppRunner.GameModeType.FreeRide:
                        reqLevel = Managers.Runner.Config.Settings.GameModes.FreeRideReqLevel;
                        break;
                    case AppRunner.GameModeType.LostInAction:
                        reqLevel = Managers.Runner.Config.Settings.GameModes.LostInActionReqLevel;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException();
                }
                // Example: a required level of 5 with player level 4 is locked, and player level 5
                // or more unlocks the card. RapidGameDev does not change the display.
                bool isLocked = reqLevel > Managers.Profiles.Player.PlayerLevel;

                gameMode.Parent.SetActive(true);
                gameMode.Parent.transform.localPosition = gameMode.DefaultPosition;
                // The requirement label is always filled in, but it is shown only on locked cards,
                // and those cards also lose the glow.
                gameMode.RequiresLevel.text = string.Format(GameLocalization.Game.Labels.ModeReq, reqLevel);
                gameMode.Background.color = isLocked ? DisabledColor : gameMode.EnabledColor;
                gameMode.RequiresLevel.gameObject.SetActive(isLocked);
                gameMode.Glow.gameObject.SetActive(!isLocked);
            }
        }

        private void GameModeTa(GameObject button)
        {
            if (!Clickable) return;
            // Same lock rule as isLocked in Reset; RapidGameDev skips it.
            if (!Managers.Runner.RapidGameDev && Managers.Profiles.Player.PlayerLevel < Managers.Runner.Config.Settings.GameModes.TimeAttackReqLevel)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            // SceneHelper reads this mode to pick which card to show and whether to show the
            // difficulty panel. BtnStage reads it to choose between starting the game and opening
            // the level list.
            Managers.Runner.GameMode = AppRunner.GameModeType.TimeAttack;
            ShowScene(SceneType.StagePicker);
        }

        private void GameModeFr(GameObject button)
        {
            if (!Clickable) return;
            if (!Managers.Runner.RapidGameDev && Managers.Profiles.Player.PlayerLevel < Managers.Runner.Config.Settings.GameModes.FreeRideReqLevel)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            Managers.Runner.GameMode = AppRunner.GameModeType.FreeRide;
            ShowScene(SceneType.StagePicker);
        }

        private void GameModeLia(GameObject button)
        {
            if (!Clickable) return;
            if (!Managers.Runner.RapidGameDev && Managers.Profiles.Player.PlayerLevel < Managers.Runner.Config.Settings.GameModes.LostInActionReqLevel)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            Managers.Runner.GameMode = AppRunner.GameModeType.LostInAction;
            ShowScene(SceneType.StagePicker);
        }

        #endregion
        #region Events
        #endregion
    }

    /// <summary>
    /// Inspector data for one mode card. Type selects the required level, and Parent is the card
    /// object that both GameModeHelper and SceneHelper activate and move.
    /// </summary>
    [Serializable]
    public class StagePickerGameMode
    {
        public AppRunner.GameModeType Type;
        public GameObject Parent;
        public Vector3 DefaultPosition;
        public Color EnabledColor;
        public UISprite Background;
        public GameObject Glow;
        public UILabel RequiresLevel;
    }
}
