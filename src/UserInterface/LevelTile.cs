/*
 * Shows one level tile. UpdateTile stores the level number and marks the tile locked when no level
 * record is given. It picks the background and text colors from whether the record has progress
 * points, then passes the record to the two mode sections. Each section is shown only for its own
 * mode and only when the tile is unlocked, so its Reset reads the record only in that case.
 */
using Base;
using Management;
using Profiles;
using UnityEngine;

namespace UserInterface
{
    public class LevelTile : BaseBehaviour
    {
        #region Public fields
        public int Level { get; private set; }

        public bool Locked { get; private set; }
        public UISprite Background;
        public UILabel LevelNumber;
        public GameObject Lock;

        public LevelTileTimeAttack TimeAttack;
        public LevelTileLostInAction LostInAction;

        /// <summary>
        /// Set by LevelPickerHelper.Start. UpdateTile uses StandardBackName for locked or
        /// zero-point levels and CompletedBackName otherwise.
        /// </summary>
        public static string StandardBackName;
        public static string CompletedBackName;
        #endregion
        #region Private fields
        #endregion
        #region Public methods
        public void UpdateTile(AppRunner.GameModeType gameMode, int levelNr, ProfilePlayerLevel level, string mazeSize)
        {
            Level = levelNr;
            Locked = (level == null);

            Background.spriteName = (level == null || level.ProgressPoints == 0) ? StandardBackName : CompletedBackName;
            LevelNumber.color = (level == null || level.ProgressPoints == 0) ? Color.black : Color.white;
            LevelNumber.text = string.Empty + levelNr;
            Lock.SetActive(Locked);

            TimeAttack.Reset(!Locked && gameMode == AppRunner.GameModeType.TimeAttack, level);
            LostInAction.Reset(!Locked && gameMode == AppRunner.GameModeType.LostInAction, level, mazeSize);
        }
        #endregion
        #region Private and protected methods
        #endregion
        #region Events
        #endregion
    }

    [System.Serializable]
    public class LevelTileTimeAttack
    {
        public GameObject Parent;
        public UILabel BestTime;
        public UISprite Trophy;
        public UISprite Star1;
        public UISprite Star2;
        public UISprite Star3;

        public void Reset(bool enabled, ProfilePlayerLevel level)
        {
            Parent.SetActive(enabled);
            // A hidden section returns here before reading level, which is null for locked tiles.
            if (!enabled) return;

            // A BestTime of zero or less means no time is recorded, so a placeholder is shown.
            BestTime.text = level.BestTime > 0 ? BaseBehaviour.FormatTime(level.BestTime) : "--:--.--";
            // ProgressPoints is used as an index into TrophyNames, so it must stay within that
            // array's length.
            Trophy.spriteName = UserInterfaceHelper.TrophyNames[level.ProgressPoints];
            BestTime.color = level.ProgressPoints == 0 ? Color.black : Color.white;

            Color enabledStar = new Color(1f, 1f, 1f, 1f);
            Color disabledStar = new Color(0.3f, 0.3f, 0.3f, 1f);

            // Stars light up to the ProgressPoints count. Example: 2 points lights Star1 and Star2
            // and dims Star3.
            Star1.color = level.ProgressPoints > 0 ? enabledStar : disabledStar;
            Star2.color = level.ProgressPoints > 1 ? enabledStar : disabledStar;
            Star3.color = level.ProgressPoints > 2 ? enabledStar : disabledStar;
        }
    }

    [System.Serializable]
    public class LevelTileLostInAction
    {
        public GameObject Parent;
        public UILabel MazeSize;
        public UISprite Star;

        public void Reset(bool enabled, ProfilePlayerLevel level, string mazeSize)
        {
            Parent.SetActive(enabled);
            if (!enabled) return;

            MazeSize.color = level.ProgressPoints == 0 ? Color.black : Color.white;
            MazeSize.text = mazeSize;
            // Only the alpha changes: full when the maze has any progress, 0.3 otherwise.
            Star.color = new Color(1, 1, 1, level.ProgressPoints > 0 ? 1 : 0.3f);
        }
    }
}
