/*
 * Expanding red ring drawn at a touch point. Update ages it over 0.8 s, grows it by 600 px/s times
 * ScreenScale and fades it linearly, then sets IsDead. Draw renders three concentric circles at
 * half, full and double size with GlowCore.SpriteBatch, so the caller must already have begun that
 * batch.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Android.OS;

namespace Glow
{
    public class TouchAnimation
    {
        public Vector2 Position { get; set; }
        public float Amount { get; set; }
        public bool IsDead { get; private set; }

        float transparency;
        float life;
        float size = 15 * GlowCore.ScreenScale;

        public TouchAnimation()
        {
        }

        public void Update(float dt)
        {
            // life reaches 1 after 0.8 s. After that, only IsDead changes, while size and
            // transparency keep their last values.
            life += 1.25f * dt;

            if (life > 1)
            {
                IsDead = true;
                return;
            }

            size += dt * 600 * GlowCore.ScreenScale;

            transparency = MathHelper.Lerp(1, 0, life) * 1f;
        }

        public void Draw()
        {
            Color color = Color.Red;
            Texture2D texture = GlowCore.GlobalContent.TextureCircle;
            // Converts the size in pixels to a scale factor relative to the texture's width.
            float scale = size / texture.Width;
            
            GlowCore.SpriteBatch.Draw(texture, Position, null,
                color * transparency * 0.75f, 0, texture.Center(), scale * 0.5f, SpriteEffects.None, 0);

            GlowCore.SpriteBatch.Draw(texture, Position, null,
                color * transparency, 0, texture.Center(), scale, SpriteEffects.None, 0);

            GlowCore.SpriteBatch.Draw(texture, Position, null,
                color * transparency * 0.75f, 0, texture.Center(), scale * 2, SpriteEffects.None, 0);
        }
    }
}
