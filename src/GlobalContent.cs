using Microsoft.Xna.Framework.Graphics;

namespace Glow
{
    /// <summary>
    /// Content every screen shares. LoadContent runs again after a device reset.
    /// </summary>
    public class GlobalContent
    {
        public SpriteFont GlowFont80 { get; private set; }
        public Texture2D TextureSquare { get; private set; }
        public Texture2D TextureCircle { get; private set; }

        public void LoadContent()
        {
            GlowFont80 = GlowCore.ContentManager.Load<SpriteFont>("GlowFont80");
            TextureSquare = GlowCore.ContentManager.Load<Texture2D>("Square");
            TextureCircle = GlowCore.ContentManager.Load<Texture2D>("Circle");
        }
    }
}
