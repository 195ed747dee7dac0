/*
 * Holds a texture name together with a Curve that starts out empty.
 */
namespace Glow
{
    public class SpecialPic
    {
        public string Texture;
        public Microsoft.Xna.Framework.Curve Probability = new Microsoft.Xna.Framework.Curve();
    }
}
