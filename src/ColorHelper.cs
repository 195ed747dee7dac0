/*
 * Converts a hue, saturation and value into an RGB Color using the six-sector HSV formula.
 */
using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    public static class ColorHelper
    {
        /// <summary>
        /// Hue in degrees from 0 to 360, saturation and value from 0 to 1.
        /// </summary>
        public static Color ColorFromHSV(float hue, float saturation, float value)
        {
            float sector = hue / 60;
            float fraction = sector - (float)Math.Floor(sector);
            float p = value * (1 - saturation);
            float q = value * (1 - fraction * saturation);
            float t = value * (1 - (1 - fraction) * saturation);

            // The floor of hue/60 picks the case. Hue 90 gives sector 1.5, so case 1 with fraction
            // 0.5, and at full saturation and value that is (0.5, 1, 0). Hue 360 gives sector 6,
            // which % 6 wraps to case 0, which is red.
            switch ((int)Math.Floor(sector) % 6)
            {
                case 0: return new Color(value, t, p);
                case 1: return new Color(q, value, p);
                case 2: return new Color(p, value, t);
                case 3: return new Color(p, q, value);
                case 4: return new Color(t, p, value);
                default: return new Color(value, p, q);
            }
        }
    }
}
