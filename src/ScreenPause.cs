/*
 * Pause popup drawn over another screen. RESUME and the back key remove only this popup, while
 * EXIT switches to the main menu. While the popup is active it spawns rotating particles at random
 * intervals.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;

namespace Glow
{
    [ScreenAttribute(IsPopup = true)]
    public class ScreenPause : Screen
    {
        float nextParticleTime;

        public override void Initialize()
        {
            // The first particle appears 1.5 s after setup, and later ones every 0.3–0.7 s.
            nextParticleTime = 1.5f;

            //Resume
            Button goButton = AddElement<Button>();
            goButton.TargetPosition = GlowCore.ScreenSize * 0.5f;
            goButton.Text = "RESUME";
            goButton.Font = "GlowFont80";
            goButton.FontSize = 80;
            goButton.Color = Color.White;
            goButton.ColorHighlighted = Color.YellowGreen;
            goButton.OnClicked += ResumeGame;

            Button exitButton = AddElement<Button>();
            exitButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.75f);
            exitButton.Text = "EXIT";
            exitButton.Font = "GlowFont80";
            exitButton.FontSize = 50;
            exitButton.Color = Color.Violet;
            exitButton.ColorHighlighted = Color.YellowGreen;
            // EXIT shows the main menu instead of removing the popup.
            exitButton.OnClicked += () => GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();

            base.Initialize();
        }

        public override void Update(float dt)
        {
            // The countdown runs only while this screen is active, so it freezes rather than
            // building up spawns while the screen is covered.
            if (IsActive)
            {
                nextParticleTime -= dt;

                if (nextParticleTime < 0)
                {
                    nextParticleTime = GlowCore.Random.NextFloat(0.3f, 0.7f);
                    GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
                }
            }

            base.Update(dt);
        }

        void ResumeGame()
        {
            // Only this popup is removed and no other screen is shown, unlike the EXIT path, which
            // switches to the main menu.
            GlowCore.ScreenManager.RemoveScreen(this);
        }

        protected override void OnBackKey()
        {
            ResumeGame();
        }
    }
}
