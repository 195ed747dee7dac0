/*
 * Leaderboard screen that works in two phases. Until GlowCore.Rank reports IsReady, Update drives
 * its loading each frame and fades in a LOADING text. Once the data is ready, it reads the
 * player's rank and top entries, sizes a Scroller to the list, adds the rank and name buttons and
 * tweens the list in. After that, touches and flick/drag gestures feed the Scroller. Draw switches
 * from the loading text to the list only once that text has fully faded. Each row's alpha is the
 * global fade times a curve over its vertical screen position.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using BlueTween;
using Microsoft.Xna.Framework.Input.Touch;

namespace Glow
{
    public class ScreenRank : Screen
    {
        float nextParticleTime;

        bool loaded;
        /// <summary>
        /// Row height in pixels. Rows are spaced by this value, and the scroll range is derived
        /// from it.
        /// </summary>
        float lineSize = 55 * GlowCore.ScreenScale;
        List<RankManager.PlayerEntry> leaderboard;
        int playerRanking;
        Scroller scroller;
        /// <summary>
        /// transparency fades the whole list, rising through a tween after loading and falling when
        /// the screen is deactivated. loadingTransparency fades the LOADING text.
        /// </summary>
        float transparency, loadingTransparency;

        /// <summary>
        /// Shared by every instance; it maps a row's y, as a fraction of the screen height, to an
        /// alpha.
        /// </summary>
        static Curve transparencyCurve;

        static ScreenRank()
        {
            transparencyCurve = new Curve();
            transparencyCurve.PreLoop = CurveLoopType.Constant;
            transparencyCurve.PostLoop = CurveLoopType.Constant;
            // Alpha is 0 at the top edge, reaches 1 at 15% of the height, stays 1 until 60%, falls
            // to 0 at 80% and stays 0 below that. The Constant loops hold the end values outside
            // 0..1, so the region of the buttons at 80% and 90% stays free of rows. For example, a
            // row at 70% of the height lies between the 1 and 0 keys and is partly faded.
            transparencyCurve.Keys.Add(new CurveKey(0, 0));
            transparencyCurve.Keys.Add(new CurveKey(0.15f, 1));
            transparencyCurve.Keys.Add(new CurveKey(0.6f, 1));
            transparencyCurve.Keys.Add(new CurveKey(0.8f, 0));
            transparencyCurve.Keys.Add(new CurveKey(1, 0));
        }

        public override void Initialize()
        {
            base.Initialize();
        }

        /// <summary>
        /// Called once, after loading finishes, because the first button's text needs
        /// playerRanking, which is only known then.
        /// </summary>
        void LateInitialize()
        {
            Button tryAgainButton = AddElement<Button>();
            tryAgainButton.TargetPosition = GlowCore.ScreenSize.Part(0.5f, 0.8f);
            tryAgainButton.Text = "RANK #" + playerRanking;
            tryAgainButton.Font = "GlowFont80";
            tryAgainButton.Color = Color.Violet;
            tryAgainButton.ColorHighlighted = Color.YellowGreen;
            tryAgainButton.FontSize = 50;

            Button enterNameButton = AddElement<Button>();
            enterNameButton.TargetPosition = GlowCore.ScreenSize.Part(0.5f, 0.9f);
            enterNameButton.Text = "NAME: " + GlowCore.SaveManager.PlayerName;
            enterNameButton.Font = "GlowFont80";
            enterNameButton.Color = Color.Violet;
            enterNameButton.ColorHighlighted = Color.YellowGreen;
            enterNameButton.FontSize = 30;
            // The dialog callback rewrites this button's text with the name that was entered.
            enterNameButton.OnClicked += () => GlowCore.SaveManager.ShowNameChangeDialog((string text) => enterNameButton.Text = "NAME: " + text);
        }

        public override void Update(float dt)
        {
            if (IsActive)
            {
                if (!loaded)
                {
                    // The LOADING text fades in over 1.5 s and is clamped at 1.
                    loadingTransparency += dt / 1.5f;

                    if (loadingTransparency > 1)
                        loadingTransparency = 1;

                    // Rank loading advances only from here, while this screen is active and not
                    // yet loaded.
                    GlowCore.Rank.UpdateLoading(dt);

                    if (GlowCore.Rank.IsReady)
                    {
                        loaded = true;

                        playerRanking = GlowCore.Rank.GetPlayerRanking();
                        leaderboard = GlowCore.Rank.GetTopLeaderboards();

                        transparency = 0;

                        // Max is the furthest scroll offset: the list height minus 40% of the
                        // screen height. For example, 20 rows of 55 px on a 480 px screen at scale
                        // 1 give 1100 − 192 = 908. With only a few rows, Max can fall below Min
                        // (0).
                        scroller = new Scroller() { Min = 0, Max = lineSize * leaderboard.Count - GlowCore.ScreenSize.Y * 0.4f };

                        LateInitialize();

                        Tween tween = GlowCore.TweenManager.CreateTween();
                        // Fades the list from 0 to 1 over 0.8 s.
                        tween.To((float value) => transparency = value, 0, 1, TimeSpan.FromSeconds(0.8), LinearEase.Instance);
                        tween.Start();
                    }
                }
                else
                {
                    // Once the data has loaded, the LOADING text fades out at 2 per second, taking
                    // at most 0.5 s. Draw keeps showing it until this value reaches 0.
                    loadingTransparency -= 2 * dt;

                    if (loadingTransparency < 0)
                        loadingTransparency = 0;

                    // Press and release track whether a finger is holding the list; while held,
                    // the Scroller does not spring back into range.
                    foreach (TouchLocation touch in GlowCore.InputManager.TouchLocations)
                    {
                        switch (touch.State)
                        {
                            case TouchLocationState.Pressed:
                                scroller.OnPressed();
                                break;

                            case TouchLocationState.Released:
                                scroller.OnReleased();
                                break;
                        }
                    }

                    // Vertical drags move the list directly, and flicks pass their Y delta to the
                    // Scroller as a velocity.
                    foreach (GestureSample gesture in GlowCore.InputManager.Gestures)
                    {
                        switch (gesture.GestureType)
                        {
                            case GestureType.Flick:
                                scroller.Flick(gesture.Delta.Y);
                                break;

                            case GestureType.VerticalDrag:
                                scroller.Scroll(gesture.Delta.Y);
                                break;
                        }
                    }

                    // Applies velocity, friction, clamping and spring-back in fixed 1/30 s steps.
                    scroller.Update(dt);
                }

                ////Perpetual rotating particles
                nextParticleTime -= dt;

                if (nextParticleTime < 0)
                {
                    // While active, particles spawn every 0.2–0.5 s regardless of the loading
                    // state.
                    nextParticleTime = GlowCore.Random.NextFloat(0.2f, 0.5f);
                    GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
                }
            }


            base.Update(dt);
        }

        public override void Draw()
        {
            // The comparison with exactly 0 works because Update clamps loadingTransparency to 0
            // on the way down.
            if (loaded && loadingTransparency == 0)
            {
                DrawLeaderboard();
            }
            else
            {
                DrawLoading();
            }

            base.Draw();
        }

        void DrawLoading()
        {
            Vector2 screenCenter = GlowCore.ScreenSize / 2;

            string finalText = "LOADING...";
            SpriteFont font = GlowCore.GlobalContent.GlowFont80;
            Vector2 textSize = font.MeasureString(finalText);
            // The loading text is scaled to 50 px high times ScreenScale, whatever the font's
            // native size.
            float textScale = 50 * GlowCore.ScreenScale / textSize.Y;

            GlowCore.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicWrap, null, null);
            GlowCore.FontSpriteBatch.DrawString(font, finalText, screenCenter, Color.White * loadingTransparency, 0, textSize / 2, textScale, SpriteEffects.None, 0);
            GlowCore.FontSpriteBatch.End();
        }

        void DrawLeaderboard()
        {
            GlowCore.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicWrap, null, null);

            // Row 0 sits at 20% of the screen height. Scroller.Position runs roughly from -Max to
            // -Min, so scrolling moves the rows upward.
            float scrollPosition = GlowCore.ScreenSize.Y * 0.2f + scroller.Position;
            BoundingBox entryBox = new BoundingBox(new Vector3(0, 0, 0), new Vector3(GlowCore.ScreenSize, 0));

            for (int i = 0; i < leaderboard.Count; i++)
            {
                float linePositionY = scrollPosition + lineSize * i;

                // A row is drawn only if a sphere of radius lineSize around its centre touches the
                // screen rectangle. Rows just off screen are still drawn, so partly visible rows
                // are never skipped.
                if (entryBox.Intersects(new BoundingSphere(new Vector3(GlowCore.ScreenSize.X / 2, linePositionY, 0), lineSize)))
                {
                    RankManager.PlayerEntry entry = leaderboard[i];

                    // The player's row shows the locally saved best score and name rather than the
                    // values stored in the leaderboard.
                    int entryScore = entry.IsPlayer ? GlowCore.SaveManager.BestScore : entry.Score;
                    string entryName = entry.IsPlayer ? GlowCore.SaveManager.PlayerName : entry.Name;

                    string columnRank = "#" + (i + 1);
                    string columnScore = entryScore.ToString();
                    string columnName = "\"" + entryName + "\"";
                    Color columnColor = entry.IsPlayer ? Color.Yellow : Color.White;

                    // Columns sit at fractions of the screen width. An origin of 0 left-aligns a
                    // column and 0.5 centres the score.
                    DrawColumn(columnRank, columnColor, linePositionY, 0.18f, 0);
                    DrawColumn(columnScore, columnColor, linePositionY, 0.36f, 0.5f);
                    DrawColumn(columnName, columnColor, linePositionY, 0.48f, 0);

                    if (entry.IsPlayer)
                    {
                        // Origin 1 right-aligns this label at 17% of the width, so it ends just
                        // left of the rank column at 18%.
                        DrawColumn("YOU! ", columnColor, linePositionY, 0.17f, 1);
                    }
                }
            }

            GlowCore.FontSpriteBatch.End();
        }

        void DrawColumn(string text, Color color, float y, float part, float origin)
        {
            SpriteFont font = GlowCore.GlobalContent.GlowFont80;

            Vector2 finalTextSize = font.MeasureString(text);
            // Each column's text is scaled to 40 px high times ScreenScale.
            float textScale = 40 * GlowCore.ScreenScale / finalTextSize.Y;
            // The row's position on screen picks its alpha from transparencyCurve, and DrawString
            // multiplies that by the list-wide fade.
            float finalTransparency = transparencyCurve.Evaluate(y / GlowCore.ScreenSize.Y);
            Vector2 position = new Vector2(GlowCore.ScreenSize.X * part, y);

            // Part(origin, 0.5f) makes the origin the chosen horizontal fraction of the text, with
            // the text centred vertically on y.
            GlowCore.FontSpriteBatch.DrawString(font, text, position, color * transparency * finalTransparency, 0, finalTextSize.Part(origin, 0.5f), textScale, SpriteEffects.None, 0);
        }

        public override void OnDeactivated()
        {
            // On leaving, both the list and the loading text fade to 0 over 0.4 s, each starting
            // from its current value.
            Tween tween = GlowCore.TweenManager.CreateTween();
            tween.To((float value) => transparency = value, transparency, 0, TimeSpan.FromSeconds(0.4), LinearEase.Instance);
            tween.To((float value) => loadingTransparency = value, loadingTransparency, 0, TimeSpan.FromSeconds(0.4), LinearEase.Instance);
            tween.Start();

            base.OnDeactivated();
        }

        protected override void OnBackKey()
        {
            GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
        }
    }
}
