/*
 * Draws a background square that spins at a fixed rate, fades in and out over a short random life
 * and then removes itself. Initialize picks its random settings, Update advances its time and
 * fade, and Draw renders it.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Glow;

namespace Glow
{
    public class RotatingParticle : Particle
    {
        /// <summary>
        /// Opacity against fraction of life: 0 at the start, 1 from 0.2 to 0.7, and 0 at the end;
        /// the Constant loop types hold the end values outside 0..1.
        /// </summary>
        private static Curve transparencyCurve;

        static RotatingParticle()
        {
            transparencyCurve = new Curve();
            transparencyCurve.PostLoop = CurveLoopType.Constant;
            transparencyCurve.PreLoop = CurveLoopType.Constant;
            transparencyCurve.Keys.Add(new CurveKey(0.0f, 0.0f));
            transparencyCurve.Keys.Add(new CurveKey(0.2f, 1.0f));
            transparencyCurve.Keys.Add(new CurveKey(0.7f, 1.0f));
            transparencyCurve.Keys.Add(new CurveKey(1.0f, 0.0f));
        }

        private Vector2 position;
        private float size;

        private float angularVelocity;
        private float rotation;
        private float transparency;

        private Color color;

        private float timeToLive;
        private float liveTime;

        protected override void Initialize()
        {
            //randomize bg position
            position = GlowCore.Random.NextVector2(GlowCore.ScreenSize);
            // Size is in screen pixels, from 8 to 180 scaled by ScreenScale; the spin is up to
            // half a turn per second in either direction.
            size = GlowCore.Random.NextFloat(8.0f * GlowCore.ScreenScale, 180.0f * GlowCore.ScreenScale);

            angularVelocity = GlowCore.Random.NextFloat(-MathHelper.Pi, MathHelper.Pi);
            color = new Color(GlowCore.Random.Next(255), GlowCore.Random.Next(255), GlowCore.Random.Next(255), 255);

            timeToLive = GlowCore.Random.NextFloat(1.0f, 5.0f);
            liveTime = 0.0f;

            transparency = 0.0f;
            rotation = GlowCore.Random.NextFloat(MathHelper.TwoPi);
        }

        public override void Clear()
        {
            base.Clear();
        }

        public override void Update(float dt)
        {
            liveTime += dt;
            rotation += angularVelocity * dt;

            // With a life of 4 s, at 2 s the fraction is 0.5, inside the plateau, so opacity is 1.
            transparency = transparencyCurve.Evaluate(liveTime / timeToLive);

            if (liveTime > timeToLive)
            {
                Remove();
            }                      
        }

        public override void Draw()
        {
            Texture2D tex = GlowCore.GlobalContent.TextureSquare;

            // Dividing size by the texture width makes the drawn square size pixels wide, and the
            // centre origin makes it spin in place.
            float scale = size / tex.Width;

            GlowCore.SpriteBatch.Draw(tex, position, null, color * transparency, rotation,
                tex.Center(), scale, SpriteEffects.None, 0.0f);
        }
    }
}
