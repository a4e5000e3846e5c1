/*
 * A time attack clock with a trophy that drops from gold through silver and bronze as the elapsed
 * time passes three reference times. Reset stores those times and restores gold, and it must come
 * before Refresh. Refresh formats the clock on each call and plays warning beeps as a threshold
 * nears. When a threshold is crossed, it downgrades the trophy and shows the next goal.
 * RefreshFlashback rebuilds the same state straight from any time. _lastStarsCount (3 down to 0)
 * and _beeps carry state between calls, and the unlimited time power-up replaces the last goal
 * with an icon.
 */
using Base;
using Management;
using UnityEngine;

namespace UserInterface
{
    [System.Serializable]
    public class ToolbarTimeAttack
    {
        public GameObject Holder;
        public UILabel Time;
        public UILabel GoalTime;
        public UILabel WorldTime;
        public UISprite TrophyIcon;
        public UISprite UnlimitedTimeIcon;
        [HideInInspector]
        public bool UnlimitedTimePowerUp { get; set; }
        public string TrophyGoldName;
        public string TrophySilverName;
        public string TrophyBronzeName;
        public string TrophyOffName;
        public AudioClip Beep1;
        public AudioClip Beep2;

        private Stages.SerialTime _refTimes;
        private int _lastStarsCount;
        /// <summary>
        /// Counts the countdown beeps still due before the current threshold. Beep lowers it, and
        /// every threshold change sets it back to 3.
        /// </summary>
        private int _beeps;

        public void Reset(Stages.SerialTime times, string worldTime)
        {
            _refTimes = times;
            // Each run starts at gold with three stars and a full set of beeps, showing the first
            // reference time as the goal.
            _lastStarsCount = 3;
            _beeps = 3;
            UnlimitedTimePowerUp = false;
            UnlimitedTimeIcon.enabled = false;

            TrophyIcon.spriteName = TrophyGoldName;
            Time.text = BaseBehaviour.FormatTime(0);
            GoalTime.text = BaseBehaviour.FormatTime(_refTimes.First);
            WorldTime.text = worldTime;
        }

        public void Refresh(float time)
        {
            Time.text = BaseBehaviour.FormatTime(time);

            // Only the threshold that matches the current trophy gets countdown beeps.
            if (_lastStarsCount == 3)
                Beep(_refTimes.First, time);
            if (_lastStarsCount == 2)
                Beep(_refTimes.Second, time);
            if (_lastStarsCount == 1)
                Beep(_refTimes.Third, time);

            // Because this is an else-if chain, one call drops at most one level. A time that
            // jumps past two thresholds in one tick downgrades over two calls.
            if (time > _refTimes.First && _lastStarsCount == 3)
            {
                _beeps = 3;
                NGUITools.PlaySound(Beep2);
                BeepAnim(Color.red);
                GoalTime.text = BaseBehaviour.FormatTime(_refTimes.Second);
                _lastStarsCount = 2;
                TrophyIcon.spriteName = TrophySilverName;
                UnlimitedTimeIcon.enabled = false;
            }
            else if (time > _refTimes.Second && _lastStarsCount == 2)
            {
                _beeps = 3;
                NGUITools.PlaySound(Beep2);
                BeepAnim(Color.red);

                // With the power-up, no bronze goal time is shown and the unlimited icon appears
                // in its place.
                if (UnlimitedTimePowerUp)
                {
                    GoalTime.text = string.Empty;
                    UnlimitedTimeIcon.enabled = true;
                }
                else
                {
                    GoalTime.text = BaseBehaviour.FormatTime(_refTimes.Third);
                }

                _lastStarsCount = 1;
                TrophyIcon.spriteName = TrophyBronzeName;
            }
            else if (time > _refTimes.Third && _lastStarsCount == 1)
            {
                _beeps = 3;
                // With the power-up the trophy stays bronze rather than switching off, though the
                // star count still falls to 0.
                if (UnlimitedTimePowerUp)
                {
                    NGUITools.PlaySound(Beep2);
                    BeepAnim(Color.red);
                    GoalTime.text = string.Empty;
                    UnlimitedTimeIcon.enabled = true;
                    TrophyIcon.spriteName = TrophyBronzeName;
                }
                else
                {
                    NGUITools.PlaySound(Beep2);
                    BeepAnim(Color.red);
                    GoalTime.text = GameLocalization.Game.Labels.TooSlow;
                    TrophyIcon.spriteName = TrophyOffName;
                }
                // At 0, neither the Beep calls nor any downgrade branch match any more, so later
                // calls only update the clock text.
                _lastStarsCount = 0;
            }
        }

        /// <summary>
        /// Checks thresholds from slowest to fastest, so the state follows the given time directly,
        /// whether the time moved forward or back. It plays no sound or animation.
        /// </summary>
        public void RefreshFlashback(float time)
        {
            //Does not set the back reference time.
            Time.text = BaseBehaviour.FormatTime(time);

            //Always beep
            _beeps = 3;

            if (time > _refTimes.Third)
            {
                if (UnlimitedTimePowerUp)
                {
                    GoalTime.text = string.Empty;
                    UnlimitedTimeIcon.enabled = true;
                    TrophyIcon.spriteName = TrophyBronzeName;
                }
                else
                {
                    GoalTime.text = GameLocalization.Game.Labels.TooSlow;
                    TrophyIcon.spriteName = TrophyOffName;
                }
                _lastStarsCount = 0;
            }
            else if (time > _refTimes.Second)
            {
                if (UnlimitedTimePowerUp)    
                {
                    GoalTime.text = string.Empty;
                    UnlimitedTimeIcon.enabled = true;
                }
                else
                {
                    GoalTime.text = BaseBehaviour.FormatTime(_refTimes.Third);
                }
                _lastStarsCount = 1;
                TrophyIcon.spriteName = TrophyBronzeName;
            }
            else if (time > _refTimes.First)
            {
                GoalTime.text = BaseBehaviour.FormatTime(_refTimes.Second);
                _lastStarsCount = 2;
                TrophyIcon.spriteName = TrophySilverName;
                UnlimitedTimeIcon.enabled = false;
            }
            else if (time <= _refTimes.First)
            {
                GoalTime.text = BaseBehaviour.FormatTime(_refTimes.First);
                _lastStarsCount = 3;
                TrophyIcon.spriteName = TrophyGoldName;
                UnlimitedTimeIcon.enabled = false;
            }
        }

        /// <summary>
        /// Plays a yellow warning beep in three windows before refTime: 3.0–2.8 s, 2.0–1.8 s and
        /// 1.0–0.8 s before it. Each window needs enough _beeps left, so each beep plays at most
        /// once, and a beep in a later window cancels any earlier window that was skipped. For
        /// example, with refTime 30 and time 27.1 the clock is in the 27–27.2 window with _beeps 3,
        /// so a beep plays and _beeps becomes 2.
        /// </summary>
        private void Beep(float refTime, float time)
        {
            if ((refTime - 1.0f) < time && (refTime - 0.8f) > time && _beeps >= 1)
            {
                _beeps = 0;
                NGUITools.PlaySound(Beep1);
                BeepAnim(Color.yellow);
            }
            else if ((refTime - 2.0f) < time && (refTime - 1.8f) > time && _beeps >= 2)
            {
                _beeps = 1;
                NGUITools.PlaySound(Beep1);
                BeepAnim(Color.yellow);
            }
            else if ((refTime - 3.0f) < time && (refTime - 2.8f) > time && _beeps >= 3)
            {
                _beeps = 2;
                NGUITools.PlaySound(Beep1);
                BeepAnim(Color.yellow);
            }
        }

        private void BeepAnim(Color color)
        {
            // Flashes the clock in the given colour at 1.5 times its size. It then tweens the
            // colour back to white over 0.6 s and the scale back to 1 over 0.4 s.
            Time.color = color;
            Time.transform.localScale = Vector3.one * 1.5f;
            var tc = TweenColor.Begin(Time.gameObject, 0.6f, Color.white);
            TweenScale ts = TweenScale.Begin(Time.gameObject, 0.4f, Vector3.one);
            tc.PlayForward();
            ts.PlayForward();
        }
    }
}
