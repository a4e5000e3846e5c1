using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Base
{
    /// <summary>
    /// Common base of the game's behaviours: axis helpers for the car prefabs, unit conversion,
    /// the time formats shown on labels and a width animation for NGUI bars.
    /// </summary>
    public class BaseBehaviour : MonoBehaviour
    {
        /// <summary>
        /// Local axis of a model, as set on the car prefabs. The inverted ones point the opposite
        /// way.
        /// </summary>
        public enum Axis
        {
            x,
            y,
            z,
            inverted_x,
            inverted_y,
            inverted_z
        }

        /// <summary>
        /// Multiplies km/h into m/s: 36 km/h * kmh2ms = 10 m/s.
        /// </summary>
        public const float kmh2ms = 1000f / 3600f;

        /// <summary>
        /// Last AdjustWidth call per sprite, so a newer call stops an older animation.
        /// </summary>
        private Dictionary<UISprite, int> _widthAnimations;

        /// <summary>
        /// Unit vector along the axis; inverted axes give the negative vector.
        /// </summary>
        public static Vector3 GetAxisVector(Axis axis)
        {
            switch (axis)
            {
                case Axis.x:
                    return new Vector3(1, 0, 0);
                case Axis.y:
                    return new Vector3(0, 1, 0);
                case Axis.z:
                    return new Vector3(0, 0, 1);
                case Axis.inverted_x:
                    return new Vector3(-1, 0, 0);
                case Axis.inverted_y:
                    return new Vector3(0, -1, 0);
                case Axis.inverted_z:
                    return new Vector3(0, 0, -1);
                default:
                    return Vector3.zero;
            }
        }

        #region Time formats

        /// <summary>
        /// Race time as "mm:ss.ff", rounded to hundredths like the stored times (GameManager keeps
        /// RoundToInt(time * 100)). 83.456 gives "01:23.46"; the labels show "--:--.--" when there
        /// is no time. Minutes are not wrapped at an hour; negative input shows as zero.
        /// </summary>
        public static string FormatTime(float seconds)
        {
            var hundredths = Mathf.RoundToInt(Mathf.Max(seconds, 0f) * 100);
            return string.Format("{0:00}:{1:00}.{2:00}", hundredths / 6000, hundredths / 100 % 60, hundredths % 100);
        }

        /// <summary>
        /// A long total as hours and minutes, "hh:mm" (seconds dropped): 3720 gives "01:02". Hours
        /// are not wrapped at a day.
        /// </summary>
        public static string FormatTimeMinutes(float seconds)
        {
            var minutes = WholeSeconds(seconds) / 60;
            return string.Format("{0:00}:{1:00}", minutes / 60, minutes % 60);
        }

        /// <summary>
        /// A countdown as minutes and seconds, "mm:ss": 95.7 gives "01:35". Minutes are not wrapped
        /// at an hour; a countdown already past zero shows "00:00".
        /// </summary>
        public static string FormatTimeSeconds(float seconds)
        {
            var total = WholeSeconds(seconds);
            return string.Format("{0:00}:{1:00}", total / 60, total % 60);
        }

        /// <summary>
        /// A countdown as "hh:mm:ss": 3725 gives "01:02:05". Hours are not wrapped at a day.
        /// </summary>
        public static string FormatTimeHoursMinutesSeconds(float seconds)
        {
            var total = WholeSeconds(seconds);
            return string.Format("{0:00}:{1:00}:{2:00}", total / 3600, total / 60 % 60, total % 60);
        }

        /// <summary>
        /// Whole seconds, dropping the fraction; negative values give 0.
        /// </summary>
        private static long WholeSeconds(float seconds)
        {
            return seconds > 0 ? (long)seconds : 0;
        }

        #endregion

        #region Angles

        /// <summary>
        /// Brings an angle in degrees into Unity's euler range [0, 360): -30 gives 330 and 370
        /// gives 10.
        /// </summary>
        public static float ToEulerAngle(float angle)
        {
            angle %= 360f;
            if (angle < 0)
            {
                angle += 360f;
            }
            // A tiny negative remainder can round up to exactly 360 when added; -0 becomes 0.
            return angle >= 360f || angle == 0f ? 0f : angle;
        }

        /// <summary>
        /// ToEulerAngle applied to each component.
        /// </summary>
        public static Vector3 ToEulerAngle(Vector3 angles)
        {
            return new Vector3(ToEulerAngle(angles.x), ToEulerAngle(angles.y), ToEulerAngle(angles.z));
        }

        #endregion

        #region Widgets

        /// <summary>
        /// Sets a bar sprite's width in pixels, animated over duration seconds (0 or less sets it
        /// at once). A width of 0 or less hides the sprite, since NGUI keeps a minimal width on
        /// widgets. A later call for the same sprite replaces an animation still running.
        /// </summary>
        public void AdjustWidth(UISprite sprite, float width, float duration)
        {
            if (sprite == null)
            {
                return;
            }

            if (_widthAnimations == null)
            {
                _widthAnimations = new Dictionary<UISprite, int>();
            }

            int call;
            _widthAnimations.TryGetValue(sprite, out call);
            _widthAnimations[sprite] = ++call;

            if (duration <= 0 || !gameObject.activeInHierarchy)
            {
                SetWidth(sprite, width);
                return;
            }

            StartCoroutine(AnimateWidth(sprite, width, duration, call));
        }

        private IEnumerator AnimateWidth(UISprite sprite, float width, float duration, int call)
        {
            float from = sprite.enabled ? sprite.width : 0;
            if (width > 0)
            {
                sprite.enabled = true;
            }

            for (float time = 0; time < duration; time += Time.deltaTime)
            {
                if (sprite == null || _widthAnimations[sprite] != call)
                {
                    yield break;
                }
                sprite.width = Mathf.RoundToInt(from + (width - from) * (time / duration));
                yield return null;
            }

            if (sprite != null && _widthAnimations[sprite] == call)
            {
                SetWidth(sprite, width);
            }
        }

        private static void SetWidth(UISprite sprite, float width)
        {
            var pixels = Mathf.RoundToInt(width);
            sprite.enabled = pixels > 0;
            if (pixels > 0)
            {
                sprite.width = pixels;
            }
        }

        #endregion
    }
}
