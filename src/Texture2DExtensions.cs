/*
 * Texture helpers that return a texture's pixel size as a Vector2 and its midpoint, which
 * TouchAnimation uses as the draw origin to centre sprites.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    public static class Texture2DExtensions
    {
        public static Vector2 Center(this Texture2D texture)
        {
            return new Vector2(texture.Width, texture.Height) / 2;
        }

        public static Vector2 Size(this Texture2D texture)
        {
            return new Vector2(texture.Width, texture.Height);
        }
    }
}
