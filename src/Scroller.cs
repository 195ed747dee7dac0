/*
 * Kinetic scroll model for a vertical list. Callers feed it presses, releases, drags and flicks,
 * and call Update every frame. -Position is kept within Min..Max, with an overscroll margin of
 * bounds beyond either end. Drags past an end meet growing resistance, and once nothing holds the
 * list and it has stopped, it drifts back into range.
 */
using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    public class Scroller
    {
        public float Min { get; set; }
        public float Max { get; set; }

        public float Position { get { return position; } }

        /// <summary>
        /// The overscroll margin, 80 px times ScreenScale.
        /// </summary>
        float bounds = 80 * GlowCore.ScreenScale;

        float position;
        float velocity;

        float totalDt;

        bool pressed;
        int pressCount;

        public void Update(float dtDirty)
        {
            const float dtClean = 1 / 30.0f;

            //Make the simulation independent of framerate
            totalDt += dtDirty;

            // Leftover time carries over to the next call. For example, a dt of 0.05 runs one 1/30
            // s step and keeps about 0.0167 s.
            while (totalDt > dtClean)
            {
                totalDt -= dtClean;

                position += velocity * dtClean;

                //Apply friction
                velocity -= velocity * 3 * dtClean;

                // Below 30 px/s times ScreenScale, the velocity snaps to zero, which lets the
                // spring-back below start.
                if (Math.Abs(velocity) < 30 * GlowCore.ScreenScale)
                    velocity = 0;

                //If it's past the bounds, stop it and clamp the position
                if (-position > Max + bounds)
                {
                    velocity = 0;
                    position = -(Max + bounds);
                }
                else if (-position < Min - bounds)
                {
                    velocity = 0;
                    position = -(Min - bounds);
                }

                //If nody is pressing it, then go back to a valid position
                if (!pressed && velocity == 0)
                {
                    if (-position > Max)
                    {
                        position += 300 * dtClean;
                    }
                    else if (-position < Min)
                    {
                        position -= 300 * dtClean;
                    }
                }
            }
        }

        public void OnPressed()
        {
            // pressCount counts concurrent touches, so pressed clears only when the last finger
            // lifts. Pressing also stops any flick.
            pressCount++;
            pressed = true;

            velocity = 0;
        }

        public void OnReleased()
        {
            pressCount--;

            if (pressCount <= 0)
            {
                // Extra releases are clamped so the count never goes negative.
                pressCount = 0;
                pressed = false;
            }
        }

        public void Scroll(float delta)
        {
            float resistance = 1;

            //Resistance
            if (delta > 0 && -position < Min)
            {
                float val = Min + position;
                // Resistance falls linearly from 1 at the edge to 0 at bounds beyond it. For
                // example, with bounds 80 and 40 px of overscroll, a drag moves the list at half
                // speed.
                resistance = MathHelper.Lerp(1, 0, val / bounds);
            }
            else if (delta < 0 && -position > Max)
            {
                float val = -position - Max;
                resistance = MathHelper.Lerp(1, 0, val / bounds);
            }


            position += delta * resistance;
        }

        public void Flick(float velocity)
        {
            //Flick sets the velocity
            this.velocity = velocity;
        }
    }
}
