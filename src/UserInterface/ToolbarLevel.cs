/*
 * Inspector references for the toolbar's player level: its holder, progress bar sprite and value
 * label.
 */
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarLevel
    {
        public Transform LevelHolder;
        public UISprite LevelProgressBar;
        public UILabel LevelValue;
    }
}
