/*
 * A toolbar pop-up that announces achievements. Reset hides it at once by turning Parent off and
 * snapping it to PosHidden. Show slides it between PosHidden and PosVisible with a position tween,
 * and plays AchiSound only when it slides in. ToolbarAchievementWrapper only holds an
 * achievement's id, title and progress counts.
 */
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarAchievements
    {
        public GameObject Parent;
        public UISprite Glow;
        public UISprite Trophy;
        public UILabel Title;
        public Vector3 PosVisible;
        public Vector3 PosHidden;
        public UISprite[] Stars;
        public Color GlowBlue;
        public Color GlowGold;
        public string TrophyProgress;
        public string TrophyDone;
        public string Star;
        public string StarDone;
        public float Duration;
        public float AnimationDuration;
        public AudioClip AchiSound;

        public void Reset()
        {
            Parent.SetActive(false);
            Parent.transform.localPosition = PosHidden;
        }

        /// <summary>
        /// Returns AnimationDuration so a caller can wait for the slide to end before its next
        /// step. Sliding in uses EaseOut and sliding out uses EaseIn.
        /// </summary>
        public float Show(bool visible)
        {
            if (visible)
            {
                NGUITools.PlaySound(AchiSound);
            }

            var tp = TweenPosition.Begin(Parent, AnimationDuration, (visible) ? PosVisible : PosHidden);
            tp.method = (visible) ? (UITweener.Method.EaseOut) : (UITweener.Method.EaseIn);
            // The tween is rewound before Play so that a repeated call starts the slide from the
            // beginning.
            tp.Reset();
            tp.Play(true);

            return AnimationDuration;
        }
    }

    public class ToolbarAchievementWrapper
    {
        public int Id;
        public string Title;
        public int ProgressLength;
        public int CurrentProgress;
    }
}
