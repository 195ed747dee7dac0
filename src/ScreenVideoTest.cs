/*
 * Screen showing one large YellowGreen "VECT" button with no click handler. While the screen is
 * active, rotating particles keep spawning at random intervals.
 */
using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    public class ScreenVideoTest : Screen
    {
        float nextParticleTime;

        public override void Initialize()
        {
            Button button = AddElement<Button>();
            button.TargetPosition = GlowCore.ScreenSize / 2;
            button.Text = "VECT";
            button.Font = "GlowFont80";
            button.FontSize = 200;
            button.Color = Color.YellowGreen;

            base.Initialize();
        }

        public override void Update(float dt)
        {
            // The particle countdown advances only while this screen is active.
            if (IsActive)
            {
                ////Perpetual rotating particles
                nextParticleTime -= dt;

                if (nextParticleTime < 0)
                {
                    nextParticleTime = GlowCore.Random.NextFloat(0.3f);
                    GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
                }
            }

            base.Update(dt);
        }

        public override void OnActivated()
        {
            base.OnActivated();
        }
    }
}
