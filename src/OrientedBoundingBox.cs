using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    /// <summary>
    /// A rectangle rotated about its centre, Origin.
    /// </summary>
    public class OrientedBoundingBox
    {
        public Vector2 Origin { get; set; }
        public Vector2 HalfWidths { get; set; }
        public float AngleInRadians { get; set; }
        public Color DebugColor { get; set; }

        private Vector2 AxisX
        {
            get { return new Vector2((float)Math.Cos(AngleInRadians), (float)Math.Sin(AngleInRadians)); }
        }

        private Vector2 AxisY
        {
            get { return new Vector2(-(float)Math.Sin(AngleInRadians), (float)Math.Cos(AngleInRadians)); }
        }

        /// <summary>
        /// Separating axes: two rectangles overlap unless their shadows on one of their four edge
        /// directions are apart. Boxes that only touch intersect.
        /// </summary>
        public bool Intersects(OrientedBoundingBox other)
        {
            Vector2 distance = other.Origin - Origin;

            foreach (Vector2 axis in new[] { AxisX, AxisY, other.AxisX, other.AxisY })
            {
                if (Math.Abs(Vector2.Dot(distance, axis)) > Reach(axis) + other.Reach(axis))
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Half the length of this box's shadow on the axis.
        /// </summary>
        private float Reach(Vector2 axis)
        {
            return HalfWidths.X * Math.Abs(Vector2.Dot(AxisX, axis)) + HalfWidths.Y * Math.Abs(Vector2.Dot(AxisY, axis));
        }

        public void Draw(Texture2D texture, SpriteBatch spriteBatch)
        {
            spriteBatch.Draw(texture, Origin, null, DebugColor, AngleInRadians, texture.Center(),
                HalfWidths * 2 / texture.Size(), SpriteEffects.None, 0);
        }
    }
}
