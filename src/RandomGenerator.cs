/*
 * Wraps one System.Random to hand out floats in ranges, 2D vectors and ints for the game; every
 * method draws from that same instance, so calls made in sequence continue one stream of values.
 */
using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    public class RandomGenerator
    {
        private Random random = new Random();

        public float NextFloat()
        {
            return (float)random.NextDouble();
        }

        public float NextFloat(float max)
        {
            return (float)random.NextDouble() * max;
        }

        public float NextFloat(float min, float max)
        {
            // Maps the 0 to 1 draw onto min..max: with min 2 and max 6, a draw of 0.25 gives 0.25
            // * 4 + 2 = 3.
            return NextFloat() * (max - min) + min;
        }

        public Vector2 NextVector2()
        {
            // Each component is spread to -1..1 before normalizing, so the result is a direction
            // of length 1.
            Vector2 rand = new Vector2((NextFloat() * 2.0f) - 1.0f, (NextFloat() * 2.0f) - 1.0f);
            rand.Normalize();
            return rand;
        }

        public Vector2 NextVector2(Vector2 max)
        {
            return new Vector2(NextFloat(max.X), NextFloat(max.Y));
        }

        public Vector2 NextVector2(Vector2 min, Vector2 max)
        {
            return new Vector2(NextFloat(min.X, max.X), NextFloat(min.Y, max.Y));
        }

        public int Next()
        {
            return random.Next();
        }

        public int Next(int max)
        {
            return random.Next(max);
        }

        public int Next(int min, int max)
        {
            return random.Next(min, max);
        }

        public int NextSign()
        {
            if (Next() % 2 != 0)
            {
                return 1;
            }

            return -1;
        }
    }
}
