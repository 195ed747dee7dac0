/*
 * Prompt asking the player to rate the game. RATE THE GAME returns to the main menu, marks the
 * game as rated in the save data, saves, and opens the Play Store page for this app's package.
 * LATER and the back key only return to the main menu. Rotating particles spawn every 0.2–0.5 s
 * while the screen is active.
 */
using System;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework;
using Android.Net;
using Android.Content;

namespace Glow
{
    public class ScreenRate : Screen
    {
        float nextParticleTime;

        public override void Initialize()
        {
            Button tryAgainButton = AddElement<Button>();
            tryAgainButton.TargetPosition = GlowCore.ScreenSize / 2;
            tryAgainButton.Text = "RATE THE GAME";
            tryAgainButton.Font = "GlowFont80";
            tryAgainButton.FontSize = 70;
            tryAgainButton.Color = Color.White;
            tryAgainButton.ColorHighlighted = Color.YellowGreen;
            tryAgainButton.OnClicked += GoToRate;

            Button nextLevelButton = AddElement<Button>();
            nextLevelButton.TargetPosition = GlowCore.ScreenSize.Part(0.5f, 0.7f); ;
            nextLevelButton.Text = "LATER";
            nextLevelButton.Font = "GlowFont80";
            nextLevelButton.FontSize = 50;
            nextLevelButton.Color = Color.Violet;
            nextLevelButton.ColorHighlighted = Color.YellowGreen;
            nextLevelButton.OnClicked += GoToMainMenu;

            base.Initialize();
        }

        public override void Update(float dt)
        {
            if (IsActive)
            {
                ////Perpetual rotating particles
                nextParticleTime -= dt;

                if (nextParticleTime < 0)
                {
                    nextParticleTime = GlowCore.Random.NextFloat(0.2f, 0.5f);
                    GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
                }
            }

            base.Update(dt);
        }

        protected override void OnBackKey()
        {
            GoToMainMenu();
        }

        void GoToMainMenu()
        {
            GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
        }

        void GoToRate()
        {
            // The screen switch and the saved IsRated flag happen before the store is opened, so
            // both take effect even if the launch fails.
            GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();

            GlowCore.SaveManager.IsRated = true;
            GlowCore.SaveManager.Save();

            //Android code to open the Play Store
            string packageName = GlowCore.AndroidActivity.PackageName;

            // The package id comes from the running activity, so the market link always points at
            // the installed app's own listing.
            global::Android.Net.Uri marketUri = global::Android.Net.Uri.Parse("market://details?id=" + packageName);
            Intent intent = new Intent(Intent.ActionView, marketUri);

            // Any exception from starting the store, such as having no app to handle the link, is
            // swallowed, and the player stays on the main menu.
            try
            {
                GlowCore.AndroidActivity.StartActivity(intent);
            }
            catch
            {
            }
        }
    }
}
