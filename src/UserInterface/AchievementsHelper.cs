/*
 * Fills the achievements screen each time it opens. The first Show call collects every
 * AchievementTile under Grid, inactive ones included, and caches them for later calls. When
 * showing, it resets the scroll bar and runs Refresh before the base show, so the panel appears
 * already filled. Refresh paints each tile from the config steps and the player's achievement
 * entries. It then marks all entries as seen and saves the profile, so the "new" marker appears
 * only on the first opening after an entry arrives.
 */
using System.Collections.Generic;
using System.Linq;
using Management;
using UnityEngine;

namespace UserInterface {

    public class AchievementsHelper : UserInterfaceHelper {
        
        public UILabel TotalAchi;
        public UIScrollBar ScrollBar;
        public GameObject Grid;
        public GameObject Prefab;
        public Color BackColor;
        public Color BackColorDone;
        public string Trophy;
        public string TrophyProgress;
        public string TrophyDone;
        public string Star;
        public string StarDone;
        public UIPanel DraggablePanel;

        /// <summary>
        /// Tile cache; it stays empty until the first Show call fills it.
        /// </summary>
        private List<AchievementTile> _tiles = new List<AchievementTile>();
        private bool _tilesLoaded;

        #region Interface

        private void Start()
        {
            InterfaceObject.SetActive(false);
        }

        #endregion

        #region Action

        public override System.Collections.IEnumerator Show(bool visible)
        {
            if (!_tilesLoaded)
            {
                // Passing true includes tiles on inactive objects, so hidden tiles are refreshed
                // as well.
                _tiles = Grid.GetComponentsInChildren<AchievementTile>(true).ToList();
                _tilesLoaded = true;
            }
            if (visible)
            {
                ScrollBar.value = 0;
                // Static widgets are not rechecked for changes, so the flag is lifted while the
                // tiles are rewritten and set again afterwards.
                DraggablePanel.widgetsAreStatic = false;
                Refresh();
                DraggablePanel.widgetsAreStatic = true;
            }
            // Hiding skips Refresh and only runs the base hide.
            yield return StartCoroutine(base.Show(visible));
            yield break;
        }

        private void Refresh()
        {
            // Each config step counts as one achievement, so the total is the sum of step counts.
            // Example: configs with 3 and 2 steps, and a player holding 4 entries, gives "4/5".
            TotalAchi.text = Managers.Profiles.Player.Achievements.Count + "/" + Managers.Runner.Config.Achievements.Sum(p => p.Progress.Length);
            Managers.Runner.RefreshStagesProgress();
            var achievements = Managers.Profiles.Player.Achievements;
            foreach (var tile in _tiles)
            {
                var currentDone = false;
                var counter = 0;
                var config = Managers.Runner.Config.Achievements.FirstOrDefault(ct => ct.Id == tile.Id);
                // A tile with no config entry is skipped; the later tiles are still refreshed.
                if (config == null) continue;
                // The marker shows if any entry of this config is still unseen; entries are marked
                // seen only after all tiles are drawn.
                tile.Tile.NewAchi.SetActive(achievements.Exists(p => p.Id == config.Id && !p.HaveSeen));
                // Star i is filled when the player holds an entry for step i, so earned steps need
                // not be contiguous. The tile's Stars array must hold at least as many sprites as
                // the config has steps. The first unearned step sets the description and progress
                // label. Example: Progress {10, 50, 100} with only step 0 held fills star 0, puts
                // 50 into the "#" of the description, and leaves counter at 1.
                for (int i = 0; i < config.Progress.Length; i++)
                {
                    if (achievements.Exists(p => p.Id == config.Id && p.Progress == i))
                    {
                        counter++;
                        tile.Tile.Stars[i].spriteName = StarDone;
                    }
                    else
                    {
                        tile.Tile.Stars[i].spriteName = Star;
                        if (!currentDone)
                        {
                            tile.Tile.Description.text = GameLocalization.Achievements.GetDescription(config.Id).Replace("#", config.Progress[i].ToString());
                            var pData = AppRunner.GetCurrentProgress(config.Type, config.Progress[i]);
                            tile.Tile.Completed.text = pData.Completed + "/" + pData.Overall;
                            currentDone = true;
                        }
                    }
                    tile.Tile.Stars[i].MakePixelPerfect();
                }
                // Here counter 0 means nothing has been earned, which also covers a config with no
                // steps. All steps earned takes the done look. Anything in between takes the
                // in-progress look.
                if (counter == 0)
                {
                    tile.Tile.Background.color = BackColor;
                    tile.Tile.IconTrophy.spriteName = Trophy;
                    tile.Tile.Completed.gameObject.SetActive(true);
                    tile.Tile.IconDone.gameObject.SetActive(false);
                }
                else if (counter == config.Progress.Length)
                {
                    // The loop never set the description when every step was earned, so the last
                    // step's threshold is used here.
                    tile.Tile.Description.text = GameLocalization.Achievements.GetDescription(config.Id).Replace("#", config.Progress[config.Progress.Length-1].ToString());
                    tile.Tile.Background.color = BackColorDone;
                    tile.Tile.IconTrophy.spriteName = TrophyDone;
                    tile.Tile.Completed.gameObject.SetActive(false);
                    tile.Tile.IconDone.gameObject.SetActive(true);
                }
                else
                {
                    tile.Tile.Background.color = BackColorDone;
                    tile.Tile.IconTrophy.spriteName = TrophyProgress;
                    tile.Tile.Completed.gameObject.SetActive(true);
                    tile.Tile.IconDone.gameObject.SetActive(false);
                }
                tile.Tile.IconTrophy.MakePixelPerfect();
            }

            // Marking runs after the tiles are painted, so this opening still shows the new
            // markers.
            foreach (var achievement in Managers.Profiles.Player.Achievements)
            {
                achievement.HaveSeen = true;
            }
            Managers.Profiles.Save(true, false);
        }

        #endregion

    }

    /// <summary>
    /// Plain pair of counts, completed and overall. The parameterless constructor leaves both at
    /// zero.
    /// </summary>
    public class AchievementCurrentProgress {
        public int Completed;
        public int Overall;

        public AchievementCurrentProgress() {}
        public AchievementCurrentProgress(int completed, int overall) {
            Completed = completed;
            Overall = overall;
        }
    }
}
