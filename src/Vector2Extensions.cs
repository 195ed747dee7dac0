/*
 * Vector helpers. Index reads X for 0 and Y for 1 and throws for any other index. Part scales each
 * component on its own, so (800, 480).Part(0.5, 0.8) gives (400, 384).
 */
using System;
using Microsoft.Xna.Framework;

namespace Glow
{
    public static class Vector2Extensions
    {
        public static float Index(this Vector2 v, int i)
        {
            switch(i)
            {
                case 0: return v.X;
                case 1: return v.Y;
                default: throw new IndexOutOfRangeException();
            }
        }

        public static Vector2 Part(this Vector2 v, float x, float y)
        {
            return new Vector2(v.X * x, v.Y * y);
        }
    }
}
