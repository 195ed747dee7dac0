using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Android.Media;
using Android.OS;
using Glow.Android;
using BlueTween;
using Android;

namespace Glow
{
    public class XnaGame : Game
    {
        GraphicsDeviceManager graphics;

        Texture2D stripes;

        bool needsReloadContent;

        public GlowActivity AndroidActivity { get; private set; }

        public XnaGame(GlowActivity activity)
        {
            AndroidActivity = activity;
            EarlyInitialize();
        }

        void EarlyInitialize()
        {
            graphics = new GraphicsDeviceManager(this);

            graphics.SupportedOrientations = DisplayOrientation.LandscapeLeft | DisplayOrientation.LandscapeRight;
            graphics.PreferredBackBufferFormat = SurfaceFormat.Color;

            graphics.IsFullScreen = true; ;

            Content.RootDirectory = "Content";

            //Target 30 FPS
            TargetElapsedTime = TimeSpan.FromTicks(333333);
            InactiveSleepTime = TimeSpan.FromSeconds(1);

            //Make the mouse visible for testing on the PC, if run on Android this visibility is ignored
            this.IsMouseVisible = true;

            // Flick and VerticalDrag drive the leaderboard scroller; only enabled gestures get
            // reported.
            TouchPanel.EnabledGestures = GestureType.Flick | GestureType.VerticalDrag | GestureType.Tap;
        }

        protected override void Initialize()
        {
            base.Initialize();

            //Be notified when the graphics device is reset, this can happen on Android if the app is not kept alive on the background
            //When this happens all the content in VRAM dies and we must reload it
            GraphicsDevice.DeviceReset += (s, e) => needsReloadContent = true;
        }

        /// <summary>
        /// Order matters: the core and content come first, and the save is loaded before RunCount
        /// goes up and before the rank is sent.
        /// </summary>
        protected override void LoadContent()
        {
            GlowCore.Initialize(this);

            GlowCore.GlobalContent.LoadContent();

            GlowCore.SaveManager.Load();

            GlowCore.SaveManager.RunCount += 1;

            GlowCore.MusicManager.LoadContent();
            
            //Initialize the ad stuff
            GlowCore.AdManager.Initialize();

            PrepareStripes();

            GlowCore.Rank.SubmitPlayerRank();

            GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
        }

        public void ReloadContent()
        {
            GlowCore.GlobalContent.LoadContent();
            GlowCore.ScreenManager.ReloadContent();
            PrepareStripes();
        }

        protected override void UnloadContent()
        {
        }

        protected override void Update(GameTime gameTime)
        {
            // The reload is done at the start of Update, so Draw skips a frame and never uses lost
            // textures.
            if (needsReloadContent)
            {
                needsReloadContent = false;
                ReloadContent();
            }

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Tweens take a TimeSpan and everything else takes seconds, from the same elapsed
            // time.
            GlowCore.TweenManager.Update(gameTime.ElapsedGameTime);
            GlowCore.InputManager.Update(dt);
            GlowCore.ScreenManager.Update(dt);
            GlowCore.ParticleEngine.Update(dt);
            GlowCore.Background.Update(dt);
            GlowCore.MusicManager.Update(dt);

            GlowCore.AdManager.Update(dt);

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(GlowCore.Background.BackgroundColor);

            if (!needsReloadContent)
            {
                GlowCore.ParticleEngine.Draw();
                GlowCore.ScreenManager.Draw();

                // The stripes overlay is drawn last and additively, over every screen.
                GlowCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.PointClamp, null, null);
                GlowCore.SpriteBatch.Draw(stripes, Vector2.Zero, Color.White);
                GlowCore.SpriteBatch.End();
            }

            base.Draw(gameTime);
        }

        protected override void OnActivated(object sender, EventArgs args)
        {
            base.OnActivated(sender, args);
        }

        protected override void OnDeactivated(object sender, EventArgs args)
        {
            //Save progress
            GlowCore.SaveManager.Save();

            //See if this screen requires the app to be closed when it goes off
            //For example: closing the main menu might kill the app for good
            if (ScreenManager.GetScreenAttribute(GlowCore.ScreenManager.CurrentScreen.GetType()).SafeToExit)
            {
                GlowCore.AndroidActivity.Finish();
            }

            base.OnDeactivated(sender, args);
        }

        protected override void OnExiting(object sender, ExitingEventArgs args)
        {
            //Save progress
            GlowCore.SaveManager.Save();

            base.OnExiting(sender, args);
        }

        void PrepareStripes()
        {
            Texture2D tex = Content.Load<Texture2D>("Stripes");

            RenderTarget2D renTar = new RenderTarget2D(GraphicsDevice,
                (int)GlowCore.ScreenSize.X, (int)GlowCore.ScreenSize.Y);

            GraphicsDevice.SetRenderTarget(renTar);

            GraphicsDevice.Clear(Color.Transparent);

            GlowCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.PointClamp, null, null);

            // ScreenScale is rounded and then doubled, e.g. 1.4 gives 2; it is never less than 1
            // so tiles never collapse.
            int scale = (int)Math.Round(GlowCore.ScreenScale) * 2;

            if (scale < 1) scale = 1;

            // The <= bounds add one extra row and column, so partial tiles cover the right and
            // bottom edges.
            for (int y = 0; y <= GlowCore.ScreenSize.Y / tex.Height * scale; y++)
            {
                for (int x = 0; x <= GlowCore.ScreenSize.X / tex.Width * scale; x++)
                {
                    GlowCore.SpriteBatch.Draw(tex, new Vector2(x * tex.Width * scale, y * tex.Height * scale), null,
                        Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                }
            }

            GlowCore.SpriteBatch.End();

            GraphicsDevice.SetRenderTarget(null);

            // The render target itself is kept as the stripes texture; it is rebuilt in
            // ReloadContent after a device reset, and the one it replaces is freed.
            stripes?.Dispose();
            stripes = renTar;
        }
    }
}
