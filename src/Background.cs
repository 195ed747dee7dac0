using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    /// <summary>
    /// The colour each frame is cleared to: it flashes toward a colour and settles back within a second.
    /// </summary>
    public class Background
    {
        private static readonly Color baseColor = new Color(14, 14, 43);

        private Color flashColor;
        private float flash;

        public Color BackgroundColor { get; private set; }

        public Background()
        {
            BackgroundColor = baseColor;
        }

        /// <summary>
        /// Amount 1 turns it fully to the colour, 0 leaves it still.
        /// </summary>
        public void Fluctuate(Color color, float amount)
        {
            flashColor = color;
            flash = amount;
        }

        public void Update(float dt)
        {
            flash = Math.Max(0, flash - dt);
            BackgroundColor = Color.Lerp(baseColor, flashColor, flash);
        }
    }
}
