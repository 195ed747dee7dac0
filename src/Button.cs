using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;

namespace Glow
{
    /// <summary>
    /// A line of text centred on TargetPosition, FontSize high at ScreenScale 1. It fades in when its
    /// screen is activated and out when it is deactivated, and answers touches only while its screen is
    /// active, so a popup's buttons and the screen under it never both answer.
    /// </summary>
    public class Button : ScreenElement
    {
        public Vector2 TargetPosition { get; set; }
        public string Text { get; set; }
        public string Font { get; set; }
        public float FontSize { get; set; }
        public Color Color { get; set; }
        public Color ColorHighlighted { get; set; }

        public event Action OnClicked;

        private SpriteFont font;
        private bool shown;
        private bool highlighted;
        private float transparency;

        public override void LoadContent()
        {
            font = GlowCore.ContentManager.Load<SpriteFont>(Font);
        }

        public override void OnActivated()
        {
            shown = true;
        }

        public override void OnDeactivated()
        {
            shown = false;
        }

        public override void Update(float dt)
        {
            // Half a second to fade in or out.
            transparency = MathHelper.Clamp(transparency + (shown ? 2 : -2) * dt, 0, 1);
            highlighted = false;

            if (!ParentScreen.IsActive)
            {
                return;
            }

            Vector2 size = font.MeasureString(Text);
            Vector2 halfSize = size * ScaleFor(size) / 2;

            foreach (TouchLocation touch in GlowCore.InputManager.TouchLocations)
            {
                Vector2 offset = touch.Position - TargetPosition;

                if (Math.Abs(offset.X) > halfSize.X || Math.Abs(offset.Y) > halfSize.Y)
                {
                    continue;
                }

                if (touch.State != TouchLocationState.Released)
                {
                    highlighted = true;
                }
                else if (OnClicked != null)
                {
                    GlowCore.MusicManager.PlayButtonSound();
                    OnClicked();
                }
            }
        }

        public override void Draw()
        {
            Vector2 size = font.MeasureString(Text);
            GlowCore.FontSpriteBatch.DrawString(font, Text, TargetPosition, (highlighted ? ColorHighlighted : Color) * transparency,
                0, size / 2, ScaleFor(size), SpriteEffects.None, 0);
        }

        private float ScaleFor(Vector2 textSize)
        {
            return FontSize * GlowCore.ScreenScale / textSize.Y;
        }
    }
}
