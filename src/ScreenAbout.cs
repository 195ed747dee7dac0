/*
 * About screen: four centred text buttons, three of which open a web page, a second web page and
 * an email composer through Android intents, while rotating background particles spawn at random
 * intervals. The back key returns to the main menu.
 */
using System;
using Microsoft.Xna.Framework;
using Android.Net;

namespace Glow
{
    public class ScreenAbout : Screen
    {
        private float nextParticleTime = 0;

        public override void Initialize()
        {
            // The header is a Button with no click handler, so it only shows the title; the rows
            // sit at 35, 55, 70 and 90 percent of screen height.
            Button header = AddElement<Button>();
            header.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.35f);
            header.Text = "VECT";
            header.Font = "GlowFont80";
            header.FontSize = 100;
            header.Color = Color.White;            
            header.ColorHighlighted = Color.YellowGreen;

            Button siteButton = AddElement<Button>();
            siteButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.55f);
            siteButton.Text = "CREATED BY JOHN SAMPLE";
            siteButton.Font = "GlowFont80";            
            siteButton.Color = Color.Violet;
            siteButton.ColorHighlighted = Color.YellowGreen;
            siteButton.FontSize = 37;
            siteButton.OnClicked += ShowMyWebsite;

            Button twitterButton = AddElement<Button>();
            twitterButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.70f);
            twitterButton.Text = "TWITTER: SAMPLEDEV";
            twitterButton.Font = "GlowFont80";            
            twitterButton.Color = Color.Violet;
            twitterButton.ColorHighlighted = Color.YellowGreen;
            twitterButton.FontSize = 37;
            twitterButton.OnClicked += ShowTwitter;

            Button contactButton = AddElement<Button>();
            contactButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.9f);
            contactButton.Text = "CONTACT SUPPORT";
            contactButton.Font = "GlowFont80";            
            contactButton.Color = Color.Violet;
            contactButton.ColorHighlighted = Color.YellowGreen;
            contactButton.FontSize = 37;
            contactButton.OnClicked += ShowSupportEmail;

            base.Initialize();            
        }

        public override void Update(float dt)
        {
            // Particles spawn only while the screen is active. Each wait is a random 0 to 0.2 s,
            // about ten a second on average, and the first comes on the first active frame because
            // the timer starts at 0.
            if (IsActive)
            {
                nextParticleTime -= dt;

                if (nextParticleTime < 0)
                {
                    nextParticleTime = GlowCore.Random.NextFloat(0.2f);
                    GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();                    
                }
            }

            base.Update(dt);
        }

        protected override void OnBackKey()
        {
 	        GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
        }

        public override void OnDeactivated()
        {
            base.OnDeactivated();
        }

        private void ShowTwitter()
        {
            // Opens the link with a view intent, leaving the choice of app to Android.
            var uri = global::Android.Net.Uri.Parse("https://twitter.com/sampledev");
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, uri);
            GlowCore.AndroidActivity.StartActivity(intent);
        }

        private void ShowMyWebsite()
        {
            // Uses the same view-intent approach as ShowTwitter for the web page.
            var uri = global::Android.Net.Uri.Parse("http://sampledev.example/");
            var intent = new global::Android.Content.Intent(global::Android.Content.Intent.ActionView, uri);
            GlowCore.AndroidActivity.StartActivity(intent);
        }

        private void ShowSupportEmail()
        {
            // A send-to intent with a mailto address narrows the choices to email apps; the
            // subject is prefilled, and CreateChooser asks the user which app to use.
            global::Android.Content.Intent sendIntent = new global::Android.Content.Intent(
                global::Android.Content.Intent.ActionSendto,
                global::Android.Net.Uri.FromParts("mailto", "support@sampledev.example", null));
            
            sendIntent.PutExtra(global::Android.Content.Intent.ExtraSubject, "Vect");

            GlowCore.AndroidActivity.StartActivity(global::Android.Content.Intent.CreateChooser(sendIntent, "Send email..."));            
        }
    }
}
