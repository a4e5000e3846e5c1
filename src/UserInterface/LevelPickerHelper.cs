/*
 * Builds the scrollable list of level tiles for the current car, stage and mode, and starts a
 * level when a tile is clicked. Start sizes the panel's clip range from the NGUI root height and
 * hands the tile background sprite names to LevelTile's static fields, which UpdateTile reads.
 * Each Show(true) destroys the previous tiles and rebuilds them from the level XML and the
 * player's saved level records. Which click handler the tiles call depends on whether the current
 * menu is AppGameGui.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Management;
using Profiles;
using Stages;
using UnityEngine;

namespace UserInterface
{
    public class LevelPickerHelper : UserInterfaceHelper
    {
        #region Public fields
        public string StandardBackName;
        public string CompletedBackName;
        public UIPanel DraggablePanel;
        public UITable Table;
        public GameObject PrefabTile;
        public Vector4 DraggableClipRange;
        #endregion
        #region Private fields
        private List<LevelTile> _tiles = new List<LevelTile>();
        #endregion
        #region Public methods
        #endregion
        #region Private and protected methods
        private void Awake()
        {
            InterfaceObject.SetActive(true);
            DraggablePanel.gameObject.SetActive(true);
        }

        private void Start()
        {
            // The clip height is the root height minus 60, and its center sits half that height
            // plus 60 below the origin. Example: manualHeight 640 gives w = 580 and y = -350.
            DraggableClipRange.w = NguiRoot.manualHeight - 60;
            DraggableClipRange.y = DraggableClipRange.w * -0.5f - 60;
            LevelTile.StandardBackName = StandardBackName;
            LevelTile.CompletedBackName = CompletedBackName;
            InterfaceObject.SetActive(false);
            PrefabTile.SetActive(false);
        }

        public override IEnumerator Show(bool visible)
        {
            // Kept off while tiles are created and moved during the show, and set back to true
            // only after the table is repositioned.
            DraggablePanel.widgetsAreStatic = false;
            if (visible)
            {
                DrawTiles();
            }

            yield return StartCoroutine(base.Show(visible));
            Table.Reposition();
            DraggablePanel.widgetsAreStatic = true;
        }

        protected void DrawTiles()
        {
            foreach (var tile in _tiles)
            {
                Destroy(tile.gameObject);
            }
            _tiles.Clear();

            var xml = Managers.Runner.LoadLevelXml();
            DraggablePanel.clipRange = DraggableClipRange;
            var pos = DraggablePanel.transform.localPosition;
            pos.y = 0;
            DraggablePanel.transform.localPosition = pos;
            var draggable = DraggablePanel.GetComponent<UIDraggablePanel>();
            draggable.ResetPosition();
            var msg = PrefabTile.GetComponent<UIButtonMessage>();
            // Set on the prefab before cloning, so every clone sends its click to
            // TileSelectDuringGame when the menu is AppGameGui and to TileSelect otherwise.
            msg.functionName = (Managers.Menu is AppGameGui) ? "TileSelectDuringGame" : "TileSelect";
            PrefabTile.SetActive(true);
            var parent = Table.transform;
            // Budget of unfinished levels the player may open. Each saved record with zero
            // ProgressPoints uses one slot, and so does each missing record that is given a blank
            // one. Once the budget is used up, levels without a record stay null and therefore
            // locked. Example: levels 1 and 2 completed, a zero-point record on 3 and nothing
            // after: level 3 leaves 2 slots, levels 4 and 5 get blank records, and 6 onward are
            // locked.
            var openLevelsLeft = 3;

            var count = Managers.Runner.GameMode == AppRunner.GameModeType.LostInAction ? xml.Maze.Count : xml.Levels.Count;

            for (var i = 1; i <= count; i++)
            {
                var tileObj = Instantiate(PrefabTile) as GameObject;
                tileObj.transform.parent = parent;
                tileObj.name = "Level_" + i;
                tileObj.transform.localPosition = Vector3.zero;
                tileObj.transform.localScale = Vector3.one;

                // The record must match level number, car, stage and mode together, so progress
                // made with another car or in another stage does not count.
                var level = Managers.Profiles.Player.Levels.FirstOrDefault(l => l.LevelNumber == i && l.Car == Managers.Runner.Car && l.Stage == (byte)Managers.Runner.Stage && l.GameMode == (byte)Managers.Runner.GameMode);
                LevelTile tile = tileObj.GetComponent<LevelTile>();

                if (level != null && level.ProgressPoints == 0)
                {
                    openLevelsLeft--;
                }
                if (level == null && openLevelsLeft > 0)
                {
                    level = new ProfilePlayerLevel();
                    openLevelsLeft--;
                }

                if (Managers.Runner.GameMode == AppRunner.GameModeType.TimeAttack)
                {
                    tile.UpdateTile(Managers.Runner.GameMode, i, level, string.Empty);
                }
                else if (Managers.Runner.GameMode == AppRunner.GameModeType.LostInAction)
                {
                    // Maze entries are indexed from 0, while level numbers start at 1.
                    tile.UpdateTile(Managers.Runner.GameMode, i, level, string.Format("{0}x{1}", xml.Maze[i - 1].SizeX, xml.Maze[i - 1].SizeY));
                }

                _tiles.Add(tile);
            }

            PrefabTile.SetActive(false);
            draggable.ResetPosition();
        }

        private void TileSelect(GameObject button)
        {
            var tile = button.GetComponent<LevelTile>();
            // A locked tile plays the error sound and does nothing, unless RapidGameDev is set.
            if (tile.Locked && !Managers.Runner.RapidGameDev)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            Managers.Runner.Level = tile.Level;
            StartCoroutine(RunGame());
        }

        private void TileSelectDuringGame(GameObject button)
        {
            var tile = button.GetComponent<LevelTile>();
            if (tile.Locked && !Managers.Runner.RapidGameDev)
            {
                NGUITools.PlaySound(SoundError);
                return;
            }
            NGUITools.PlaySound(SoundClick);
            Managers.Runner.Level = tile.Level;
            StartCoroutine(ShowScene(SceneType.None, "WinStart_ChangedLevel"));
        }
        #endregion
        #region Events
        #endregion
    }
}
