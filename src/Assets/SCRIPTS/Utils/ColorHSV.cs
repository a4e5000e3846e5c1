/*
 * Holds a colour as hue in degrees, saturation, value and alpha, and converts a Unity Color into
 * it and back. The Color constructor takes the hue from whichever channel is largest. ToColor
 * splits the hue into six 60° sectors and rebuilds the channels from value and saturation. A gray
 * or black input gets hue -1 and saturation 0, and ToColor's s == 0 branch returns gray without
 * reading the hue.
 */
using UnityEngine;

namespace Assets.SCRIPTS.Utils
{
    class ColorHSV
    {
        /// <summary>
        /// Hue in degrees, 0 up to under 360 when derived from a colour, or -1 when the colour has
        /// no hue.
        /// </summary>
        public float h;
        /// <summary>
        /// Saturation and value stay within 0–1 when built from a Color whose channels are within
        /// 0–1.
        /// </summary>
        public float s;
        public float v;
        public float a;

        public ColorHSV(float h, float s, float v)
        {
            this.h = h;
            this.s = s;
            this.v = v;
            // Alpha defaults to 1, fully opaque.
            this.a = 1;
        }

        public ColorHSV(float h, float s, float v, float a)
        {
            this.h = h;
            this.s = s;
            this.v = v;
            this.a = a;
        }

        public ColorHSV(Color color)
        {
            var min = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
            var max = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
            var delta = max - min;

            // Value is the largest channel, and saturation is the spread between the channels
            // relative to it.
            v = max;

            // Black would make saturation divide by zero, so hue and saturation take their no-hue
            // values.
            if (!Mathf.Approximately(max, 0))
            {
                s = delta / max;
            }
            else
            {
                s = 0;
                h = -1;
                return;
            }

            // All channels are equal (gray), so delta is near zero and the hue stays undefined
            // instead of being divided by it.
            if (Mathf.Approximately(min, max))
            {
                v = max;
                s = 0;
                h = -1;
                return;
            }

            // Hue is measured in sixths of a circle, depending on the dominant channel: red spans
            // -1..1, green 1..3 and blue 3..5. For example, (1, 0, 0.5) has red as max and delta
            // 1, so h = -0.5, times 60 is -30, which wraps to 330.
            if (color.r == max)
            {
                h = (color.g - color.b) / delta;
            }
            else if (color.g == max)
            {
                h = 2 + (color.b - color.r) / delta;
            }
            else
            {
                h = 4 + (color.r - color.g) / delta;
            }

            h *= 60;

            if (h < 0)
            { 
                h += 360;
            }
        }

        public Color ToColor()
        {
            // No saturation means gray, so the hue, possibly -1, is not used.
            if (s == 0)
            {
                return new Color(v, v, v, a);
            }

            // hh picks the 60° sector i, and ff is the position within that sector. p, q and t are
            // the levels for the lowest, falling and rising channels.
            var hh = h / 60.0f;
            var i = Mathf.FloorToInt(hh);
            var ff = hh - i;

            var v0 = v;
            var p = v0 * (1.0f - s);
            var q = v0 * (1.0f - s * ff);
            var t = v0 * (1.0f - s * (1.0f - ff));

            var col = new Color(0.0f, 0.0f, 0.0f, a);

            // For example, h 90, s 1, v 1 gives hh 1.5, i 1, ff 0.5, p 0, q 0.5 and t 0.5, which
            // yields (0.5, 1, 0).
            switch (i)
            {
                case 0:
                    col.r = v0;
                    col.g = t;
                    col.b = p;
                    break;

                case 1:
                    col.r = q;
                    col.g = v0;
                    col.b = p;
                    break;

                case 2:
                    col.r = p;
                    col.g = v0;
                    col.b = t;
                    break;

                case 3:
                    col.r = p;
                    col.g = q;
                    col.b = v0;
                    break;

                case 4:
                    col.r = t;
                    col.g = p;
                    col.b = v0;
                    break;

                // Covers sector 5 and any index outside 0–4, such as 6 for a hue of exactly 360.
                default:
                    col.r = v0;
                    col.g = p;
                    col.b = q;
                    break;
            }

            return col;
        }

        public override string ToString()
        {
            return string.Format("h: {0:0.00}, s: {1:0.00}, v: {2:0.00}, a: {3:0.00}", h, s, v, a);
        }
    }
}
