/*
 * A static registry that Initialize fills from the game. It keeps the game, its activity, the
 * content manager and two sprite batches, measures the back buffer, and creates one of each
 * manager, which the other classes reach through these properties. Until Initialize has run, each
 * reference property is null and ScreenSize and ScreenScale are zero, so nothing may use them
 * before that.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using BlueTween;
using Glow.Android;

namespace Glow
{
    /// <summary>
    /// Holds every part of the game. Initialize creates them from XnaGame.LoadContent; Random comes
    /// before SaveManager, whose constructor uses it.
    /// </summary>
    public static class GlowCore
    {
        public static XnaGame XnaGame { get; private set; }
        public static GlowActivity AndroidActivity { get; private set; }
        public static ContentManager ContentManager { get; private set; }
        public static SpriteBatch SpriteBatch { get; private set; }
        public static SpriteBatch FontSpriteBatch { get; private set; }

        /// <summary>
        /// The back buffer in pixels, and its scale against the 800x480 the pixel numbers are written for.
        /// </summary>
        public static Vector2 ScreenSize { get; private set; }
        public static float ScreenScale { get; private set; }

        public static RandomGenerator Random { get; private set; }
        public static GlobalContent GlobalContent { get; private set; }
        public static SaveManager SaveManager { get; private set; }
        public static MusicManager MusicManager { get; private set; }
        public static AdManager AdManager { get; private set; }
        public static RankManager Rank { get; private set; }
        public static ScreenManager ScreenManager { get; private set; }
        public static TweenManager TweenManager { get; private set; }
        public static InputManager InputManager { get; private set; }
        public static ParticleEngine ParticleEngine { get; private set; }
        public static Background Background { get; private set; }

        public static void Initialize(XnaGame game)
        {
            XnaGame = game;
            AndroidActivity = game.AndroidActivity;
            ContentManager = game.Content;
            // Sprites and text use separate batches: BouncingParticle draws through SpriteBatch
            // and Button draws through FontSpriteBatch.
            SpriteBatch = new SpriteBatch(game.GraphicsDevice);
            FontSpriteBatch = new SpriteBatch(game.GraphicsDevice);

            // The size is read once here, so ScreenSize and ScreenScale keep these values even if
            // the back buffer changes later.
            PresentationParameters parameters = game.GraphicsDevice.PresentationParameters;
            ScreenSize = new Vector2(parameters.BackBufferWidth, parameters.BackBufferHeight);
            // The smaller ratio keeps 800x480 layouts inside the screen both ways. A 1280x720
            // buffer gives min(1.6, 1.5) = 1.5.
            ScreenScale = Math.Min(ScreenSize.X / 800f, ScreenSize.Y / 480f);

            Random = new RandomGenerator();
            GlobalContent = new GlobalContent();
            SaveManager = new SaveManager();
            MusicManager = new MusicManager();
            AdManager = new AdManager();
            Rank = new RankManager();
            ScreenManager = new ScreenManager();
            TweenManager = new TweenManager();
            InputManager = new InputManager();
            ParticleEngine = new ParticleEngine();
            Background = new Background();
        }
    }
}
