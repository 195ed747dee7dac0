/*
 * A particle that gets a random speed, size, spin, fully saturated hue and lifetime, with speed
 * and size scaled by ScreenScale. Update moves and spins it, reflects it at the screen edges, and
 * removes it once its lifetime has passed. Draw fades it out over that lifetime.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    /// <summary>
    /// Flies out from Position in a random direction, bounces off the screen edges and fades out.
    /// Position and MaxSize are set before the engine initializes it.
    /// </summary>
    public class BouncingParticle : Particle
    {
        public Vector2 Position { get; set; }
        public float MaxSize { get; set; }

        private Vector2 velocity;
        private float size;
        private float rotation;
        private float angularVelocity;
        private Color color;
        private float timeToLive;
        private float liveTime;

        protected override void Initialize()
        {
            // The random vector is multiplied by 100 to 500 and by ScreenScale, so at ScreenScale
            // 2 that factor is 200 to 1000.
            velocity = GlowCore.Random.NextVector2() * GlowCore.Random.NextFloat(100, 500) * GlowCore.ScreenScale;
            size = GlowCore.Random.NextFloat(MaxSize / 4, MaxSize) * GlowCore.ScreenScale;
            rotation = GlowCore.Random.NextFloat(MathHelper.TwoPi);
            angularVelocity = GlowCore.Random.NextFloat(-MathHelper.TwoPi, MathHelper.TwoPi);
            color = ColorHelper.ColorFromHSV(GlowCore.Random.NextFloat(360), 1, 1);
            timeToLive = GlowCore.Random.NextFloat(0.8f, 1.6f);
            liveTime = 0;
        }

        public override void Update(float dt)
        {
            liveTime += dt;
            Position += velocity * dt;
            rotation += angularVelocity * dt;

            // A side flips only while the particle is still heading further out, so a particle
            // that is past the edge after a flip is not flipped back on the next frame.
            if ((Position.X < 0 && velocity.X < 0) || (Position.X > GlowCore.ScreenSize.X && velocity.X > 0))
            {
                velocity.X = -velocity.X;
            }

            if ((Position.Y < 0 && velocity.Y < 0) || (Position.Y > GlowCore.ScreenSize.Y && velocity.Y > 0))
            {
                velocity.Y = -velocity.Y;
            }

            if (liveTime > timeToLive)
            {
                Remove();
            }
        }

        public override void Draw()
        {
            Texture2D tex = GlowCore.GlobalContent.TextureSquare;

            // The colour is multiplied by 1 - liveTime/timeToLive, for example by 0.5 at 0.6 s of
            // a 1.2 s life. A scale of size / tex.Width draws the square size pixels wide.
            GlowCore.SpriteBatch.Draw(tex, Position, null, color * (1 - liveTime / timeToLive), rotation,
                tex.Center(), size / tex.Width, SpriteEffects.None, 0);
        }
    }
}
