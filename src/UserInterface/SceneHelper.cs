/*
 * Drives the stage picker. Initialize creates one StageTile per configured stage from a prefab
 * that it then destroys. Each Show(true) refreshes those tiles, fills the difficulty texts, and
 * shows only the card from GameModeHelper's list that matches the chosen mode. The difficulty
 * panel appears only for TimeAttack, and while the picker is visible its hard toggle writes the
 * saved difficulty through DifficultyChange. Clicking an unlocked stage stores it, then either
 * starts the game for FreeRide or opens the level list for other modes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Management;
using UnityEngine;

namespace UserInterface
{
    public class SceneHelper : UserInterfaceHelper
    {
        #region Public fields
        public GameObject DifficultyPanel;
        public UIToggle DiffNormal;
        public UIToggle DiffHard;
        public UILabel NormalDescr;
        public UILabel HardDescr;
        public UIPanel DraggablePanel;
        public UIScrollBar ScrollBar;
        public UIGrid Grid;
        public GameObject PrefabTile;
        #endregion
        #region Private fields
        private List<StageTile> _tiles = new List<StageTile>();
        private string _hardFormat;
        #endregion
        #region Public methods
        #endregion
        #region Private and protected methods
        private void Awake()
        {
            InterfaceObject.SetActive(true);
            DraggablePanel.gameObject.SetActive(true);
            if (ScrollBar != null) ScrollBar.gameObject.SetActive(true);
        }

        private void Start()
        {
            DifficultyPanel.SetActive(false);
            InterfaceObject.SetActive(false);
            PrefabTile.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            // The game mode menu's interface object is shown and hidden together with this picker,
            // because Reset displays the chosen mode card from that menu.
            Managers.AppMenu.GameMode.InterfaceObject.SetActive(visible);
            if (ScrollBar != null) ScrollBar.gameObject.SetActive(visible);
            DraggablePanel.gameObject.SetActive(visible);

            if (visible)
            {
                NormalDescr.text = string.Format(GameLocalization.StagePicker.NormalDescription, AppRunner.GameConfig.DifficultyNormalSeconds);
                // The format string is the label's text as the scene gives it, kept on the first
                // show, so every show fills its placeholders with the current values.
                HardDescr.text = string.Format(_hardFormat ?? (_hardFormat = HardDescr.text), AppRunner.GameConfig.DifficultyHardStars, AppRunner.GameConfig.DifficultyHardExperience * AppRunner.GameConfig.Settings.Economy.ExperienceMultiplier);
                DifficultyPanel.SetActive(Managers.Runner.GameMode == AppRunner.GameModeType.TimeAttack);
                Reset();
                // The toggles are set from the saved difficulty before the handler is added, so
                // loading them does not go through DifficultyChange. A value of 0 means normal and
                // 1 means hard.
                DiffNormal.value = Managers.Profiles.Options.Difficulty == 0;
                DiffHard.value = Managers.Profiles.Options.Difficulty == 1;
                EventDelegate.Add(DiffHard.onChange, DifficultyChange);
            }
            else
            {
                DifficultyPanel.SetActive(false);
                // Removed on hide, to pair with the Add made in each show.
                EventDelegate.Remove(DiffHard.onChange, DifficultyChange);
            }

            yield return StartCoroutine(base.Show(visible));
            if (visible)
            {
                var draggable = DraggablePanel.GetComponent<UIDraggablePanel>();
                draggable.ResetPosition();
                // Turning the interface object off and on again makes its children run OnDisable
                // and OnEnable once more after the show.
                InterfaceObject.SetActive(false);
                InterfaceObject.SetActive(true);
            }
        }

        private void DifficultyChange()
        {
            // Only changes to the hard toggle are handled: checked stores 1 and unchecked stores
            // 0.
            if (UIToggle.current != DiffHard) return;
            Managers.Profiles.Options.Difficulty = (byte)(UIToggle.current.value ? 1 : 0);
        }

        protected override void Initialize()
        {
            var clip = this.DraggablePanel.clipRange;
            // Example with ScreenFixedWidth 1280: the clip center x is 640 with width 1240, and
            // the panel moves to x = -620.
            clip.x = ScreenFixedWidth / 2;
            clip.z = 1240;
            this.DraggablePanel.clipRange = clip;

            var pos = DraggablePanel.transform.localPosition;
            pos.x = (ScreenFixedWidth - 40) / -2;
            DraggablePanel.transform.localPosition = pos;

            var draggable = DraggablePanel.GetComponent<UIDraggablePanel>();
            draggable.ResetPosition();

            PrefabTile.SetActive(true);
            var parent = Grid.transform;

            foreach (var stage in Managers.Runner.Config.Settings.Stages.OrderBy(s => s.Number))
            {
                var tile = Instantiate(PrefabTile) as GameObject;
                tile.transform.parent = parent;
                tile.name = "Item_" + stage.Number;
                tile.transform.localScale = Vector3.one;

                var s = tile.GetComponent<StageTile>();
                s.UpdateTile(stage);
                _tiles.Add(s);
            }

            // The prefab is destroyed once it has been cloned, so tiles are built only here and
            // are afterwards only refreshed by Reset.
            Destroy(PrefabTile);
            Grid.Reposition();
            draggable.ResetPosition();
        }

        private void Reset()
        {
            foreach (var gameMode in Managers.AppMenu.GameMode.GameModes)
            {
                gameMode.Parent.SetActive(gameMode.Type == Managers.Runner.GameMode);
                // The chosen card is moved to a fixed spot. GameModeHelper.Reset later restores
                // every card's activity and DefaultPosition.
                gameMode.Parent.transform.localPosition = new Vector3(-330, 200, 0);
            }
            foreach (var tile in _tiles)
            {
                // Each tile gets the first configured stage whose GameMode and Type match the
                // tile, or null if none matches.
                tile.UpdateTile(Managers.Runner.Config.Settings.Stages.FirstOrDefault(s => s.GameMode == tile.GameMode && s.Type == tile.Stage));
            }

            var draggable = DraggablePanel.GetComponent<UIDraggablePanel>();
            Grid.Reposition();
            draggable.ResetPosition();
        }

        private void BtnStage(GameObject button)
        {
            var tile = button.GetComponent<StageTile>();
            if (!Managers.Runner.RapidGameDev && !tile.Unlocked)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            Managers.Runner.Stage = tile.Stage;
            // FreeRide starts the game straight from the stage, while other modes open the
            // StageLevels scene so a level can be picked.
            if (Managers.Runner.GameMode == AppRunner.GameModeType.FreeRide)
            {
                StartCoroutine(RunGame());
            }
            else
            {
                ShowScene(SceneType.StageLevels);
            }
        }
        #endregion
        #region Events
        #endregion
    }
}
