/*
 * Stage header widgets for the toolbar. ToolbarGameProgress prints game and car completion as
 * percentages with one decimal. ToolbarGameCommon shows the game mode icon and the stage name.
 * Show must run first, since it caches the localized stage name that Refresh later joins with the
 * current and total level counts.
 */
using UnityEngine;
using Management;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarGameProgress
    {
        //Generic
        public GameObject Parent;
        public UILabel GameProgress;
        public UILabel CarProgress;
        public void Refresh(float gameProgress, float carProgress)
        {
            // The value is printed as given with one decimal, with no scaling by 100, so 87.5
            // shows as 87.5%.
            GameProgress.text = string.Format("{0:0.0}%", gameProgress);
            CarProgress.text = string.Format("{0:0.0}%", carProgress);
        }
    }

    [System.Serializable]
    public class ToolbarGameCommon
    {
        //Generic
        public GameObject Holder;
        public UISprite GameModeIcon;
        /// <summary>
        /// Indexed by mode: 0 time attack, 1 free ride, 2 lost in action, 3 valet parking. It
        /// therefore needs at least four entries.
        /// </summary>
        public string[] GameModeSprites;
        public UILabel StageLevelInfo;

        private string _stageName = string.Empty;

        public void Hide()
        {
            Holder.SetActive(false);
        }

        public void Show(AppRunner.GameModeType mode, AppRunner.StageType stage)
        {
            Holder.SetActive(true);
            _stageName = GameLocalization.Game.Stages.GetStageName(stage);

            switch (mode)
            {
                case AppRunner.GameModeType.TimeAttack:
                    GameModeIcon.spriteName = GameModeSprites[0];
                    // Time attack and lost in action show a level line reading -/- until Refresh
                    // supplies real counts. Free ride and valet parking show only the stage name.
                    StageLevelInfo.text = string.Format("{0}{1}{2} -/-", _stageName, System.Environment.NewLine, GameLocalization.Game.Labels.GameLevel);
                    break;
                case AppRunner.GameModeType.FreeRide:
                    GameModeIcon.spriteName = GameModeSprites[1];
                    StageLevelInfo.text = _stageName;
                    break;
                case AppRunner.GameModeType.LostInAction:
                    GameModeIcon.spriteName = GameModeSprites[2];
                    StageLevelInfo.text = string.Format("{0}{1}{2} -/-", _stageName, System.Environment.NewLine, GameLocalization.Game.Labels.GameLevel);
                    break;
                case AppRunner.GameModeType.ValetParking:
                    GameModeIcon.spriteName = GameModeSprites[3];
                    StageLevelInfo.text = _stageName;
                    break;
                default:
                    // Any other mode throws, after Holder has already been turned on and the stage
                    // name cached.
                    throw new System.ArgumentOutOfRangeException();
            }

            GameModeIcon.MakePixelPerfect();
        }

        public void Refresh(int currentLevel, int totalLevels)
        {
            // Writes the level line whatever the mode: stage name, a new line, then the level
            // label and counts such as 2/5.
            StageLevelInfo.text = string.Format("{0}{1}{2} {3}/{4}", _stageName, System.Environment.NewLine, GameLocalization.Game.Labels.GameLevel, currentLevel, totalLevels);
        }
    }
}
