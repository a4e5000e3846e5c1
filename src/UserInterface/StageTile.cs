/*
 * Fills one stage-selection tile from a stage's settings: its title, image, lock state and a
 * completion percentage summed from the player's saved level progress. The tile hides itself when
 * its game mode differs from the runner's current mode.
 */
using Base;
using Management;
using Profiles;
using UnityEngine;

using System.Linq;

namespace UserInterface
{
    public class StageTile : BaseBehaviour
    {
        public UILabel Title;
        public UISprite Image;

        public GameObject Lock;

        public GameObject Learn;
        public UILabel Completed;
        public UILabel CompletedValue;
        public UILabel UnlockReq;

        public AppRunner.StageType Stage;
        public AppRunner.GameModeType GameMode;
        public bool Unlocked;

        public void UpdateTile(SettingsStages stage)
        {
            // The configured stage of the same type supplies the level count and the atlas sprite
            // name.
            var cStage = UserInterfaceHelper.Managers.Runner.Config.Stages.FirstOrDefault(s => s.Type == stage.Type);
            var totalLevels = cStage.Levels;

            // Sums the progress points of every saved level for the current car, this stage and
            // this mode. The cast to float keeps the divisions below from being integer divisions.
            var progressPoints = (float)UserInterfaceHelper.Managers.Profiles.Player.Levels.Where(pr => pr.Car == UserInterfaceHelper.Managers.Runner.Car && pr.Stage == (byte)stage.Type && pr.GameMode == (byte)stage.GameMode).Sum(pr => pr.ProgressPoints);
            var progressPercent = 0f;

            // The denominator depends on the mode. Time attack allows 3 points per level (10
            // levels and 18 points give 60%), free ride uses a fixed 15, and lost-in-action uses 1
            // per level. Any other mode stays at 0%.
            switch (stage.GameMode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    progressPercent = progressPoints / (totalLevels * 3);
                    break;
                case AppRunner.GameModeType.FreeRide:
                    progressPercent = progressPoints / 15f;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    progressPercent = progressPoints / totalLevels;
                    break;
            }

            UnlockReq.text = string.Empty;

            Learn.SetActive(stage.Type == AppRunner.StageType.NewbiesArea);

            Unlocked = stage.Unlockable;

            Stage = stage.Type;
            GameMode = stage.GameMode;

            Title.text = GameLocalization.Game.Stages.GetStageName(stage.Type);

            UnlockReq.gameObject.SetActive(!Unlocked);
            Completed.gameObject.SetActive(Unlocked);
            CompletedValue.gameObject.SetActive(Unlocked);

            // Format "0" rounds to a whole percent. At 1 or more the text takes the title colour,
            // otherwise it is white.
            CompletedValue.text = string.Format("{0:0}%", progressPercent * 100);
            CompletedValue.color = progressPercent < 1.0f ? Color.white : Title.color;

            Image.spriteName = cStage.GetAtlasName(stage.GameMode);
            Image.MakePixelPerfect();

            Lock.SetActive(!Unlocked);

            // Activation is set last, so a tile for another mode is still fully updated but stays
            // hidden.
            gameObject.SetActive(GameMode == UserInterfaceHelper.Managers.Runner.GameMode);
        }
    }
}
