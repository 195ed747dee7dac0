/*
 * Runs one round of the game: rects spawn at free spots, spin and grow, and a press near a live
 * rect pops it and adds its points to the score. The round ends the first time two live rects
 * intersect. The shown score is pointsProtected minus a random protectionAmount, so every round
 * starts at 0. Rects are never removed mid-loop: RemoveRect queues them, and Update takes them out
 * after the rect updates, clears them and pushes them into a static pool that CreateRect reuses.
 * Play only advances while started is true, which OnActivated sets at the end of its fade-in tween
 * and deactivation clears.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input.Touch;
using System;
using BlueTween;

namespace Glow
{
	public class ScreenGame : Screen
	{
		private List<PopRect> rects = new List<PopRect>(20);
		/// <summary>
		/// Removal goes through this list so rects never changes while a loop walks it; a foreach
		/// such as the one in UpdateCollisions would throw if it did.
		/// </summary>
		private List<PopRect> rectsToRemove = new List<PopRect>();
		private List<TouchAnimation> touchAnimations = new List<TouchAnimation>();

		/// <summary>
		/// Static, so it is filled once by the static constructor and shared by every round; its
		/// order matters because GetSpecialPic sums probabilities in list order.
		/// </summary>
		private static List<SpecialPic> specialPics = new List<SpecialPic>(10);
		/// <summary>
		/// Static pool that outlives a round; rects are cleared before they are pushed here.
		/// </summary>
		private static Stack<PopRect> rectPool = new Stack<PopRect>(10);

		private Tween animationTween;
		private float drawingTransparency;

		/// <summary>
		/// Seconds of started play; the spawn speed, rotation speed and growth speed curves are
		/// evaluated at this value.
		/// </summary>
		private float gameTime;
		private bool isOver;
		/// <summary>
		/// Reused as two timers: the spawn countdown during play and the particle countdown after
		/// the round is over.
		/// </summary>
		private float nextParticleTime;
		/// <summary>
		/// Starts equal to protectionAmount; the difference between them is the score that the
		/// rampage, touch animation and special pic curves are evaluated at.
		/// </summary>
		private int pointsProtected;
		private int protectionAmount;

		/// <summary>
		/// Set to 1 by each pop and decayed by 1 per second down to 0; it drives the score text's
		/// colour blend and its scale from 1 to 1.8.
		/// </summary>
		private float pointsFluctuation;
		private float pointsTransparency;
		
		private int totalTaps;
		private int accurateTaps;
		
		private bool started;
		private bool musicStarted;

		/// <summary>
		/// Each curve maps the score to the chance of a special pic; for example PicDodge is 0 up
		/// to 950, 0.5 from 1000 to 1090, 0 again from 1200 to 1700, and 0.5 at 2100 and beyond.
		/// </summary>
		static ScreenGame()
		{
			AddSpecialPic("PicDodge", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(950, 0));
				keys.Add(new CurveKey(1000, 0.5f));
				keys.Add(new CurveKey(1090, 0.5f));
				keys.Add(new CurveKey(1200, 0));
				keys.Add(new CurveKey(1700, 0));
				keys.Add(new CurveKey(2100, 0.5f));
			});

			AddSpecialPic("PicTroll", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(1200, 0));
				keys.Add(new CurveKey(1300, 0.5f));
				keys.Add(new CurveKey(1400, 0));
				keys.Add(new CurveKey(1900, 0));
				keys.Add(new CurveKey(2300, 0.5f));
			});

			AddSpecialPic("PicIlluminati", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(1260, 0));
				keys.Add(new CurveKey(1340, 0.5f));
				keys.Add(new CurveKey(1450, 0));
				keys.Add(new CurveKey(1600, 0));
				keys.Add(new CurveKey(2300, 0.5f));
			});

			AddSpecialPic("PicCat", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(1400, 0));
				keys.Add(new CurveKey(1500, 0.5f));
				keys.Add(new CurveKey(1650, 0));
				keys.Add(new CurveKey(2200, 0));
				keys.Add(new CurveKey(3000, 0.5f));
			});

			AddSpecialPic("PicMario", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(1600, 0));
				keys.Add(new CurveKey(1700, 0.5f));
				keys.Add(new CurveKey(1900, 0));
				keys.Add(new CurveKey(2500, 0));
				keys.Add(new CurveKey(3100, 0.5f));
			});

			AddSpecialPic("PicCreeper", (keys) =>
			{
				keys.Add(new CurveKey(0, 0));
				keys.Add(new CurveKey(1600, 0));
				keys.Add(new CurveKey(1700, 0.1f));
				keys.Add(new CurveKey(1900, 0));
				keys.Add(new CurveKey(3000, 0.1f));
			});
			
		}

		private static void AddSpecialPic(string name, Action<CurveKeyCollection> callback)
		{
			var specialPic = new SpecialPic();
			specialPic.Texture = name;
			// Constant loops keep the first and last key values outside the key range, so a score
			// past the last key keeps that key's chance.
			specialPic.Probability.PostLoop = CurveLoopType.Constant;
			specialPic.Probability.PreLoop = CurveLoopType.Constant;
			callback(specialPic.Probability.Keys);
			specialPics.Add(specialPic);
		}

		public override void Initialize()
		{
			// Random offset that hides the real points; pointsProtected starts at the same value
			// so the score reads 0.
			protectionAmount = GlowCore.Random.Next(5000, 90000);
			gameTime = 0;
			pointsProtected = protectionAmount;
			started = false;
			isOver = false;
			pointsTransparency = 0;
			pointsFluctuation = 0;
			drawingTransparency = 1;
			// First spawn comes one second after play starts.
			nextParticleTime = 1;
			// Unsubscribed in OnRemoved so the app event stops reaching this screen once it is
			// gone.
			GlowCore.XnaGame.Deactivated += XnaGame_Deactivated;
			
			base.Initialize();
		}

		/// <summary>
		/// When the app loses focus play freezes and ShowPauseMenu opens the pause screen if the
		/// round is still running.
		/// </summary>
		void XnaGame_Deactivated (object sender, System.EventArgs e)
		{
			started = false;
			ShowPauseMenu();
		}

		public override void LoadContent()
		{
			foreach (var rect in rects) {
				rect.LoadContent();
			}

			base.LoadContent();
		}

		public override void Clear()
		{
			rects.Clear();
			rectsToRemove.Clear();
			base.Clear();
		}

		/// <summary>
		/// Game time and rect updates need started, but the fluctuation decay, queued removals and
		/// post-loss particles only need the screen to be active; touch animations update even when
		/// it is not.
		/// </summary>
		public override void Update(float dt)
		{
			if (IsActive) {
				if (started) {
					gameTime += dt;
				}

				pointsFluctuation -= 1*dt;
				if (pointsFluctuation < 0) {
					pointsFluctuation = 0;
				}


				if (started) {
					for (int i = 0; i < rects.Count; i++) {
						rects [i].Update (dt);
					}
				}

				foreach (var rect in rectsToRemove) {
					rects.Remove (rect);
					rect.Clear ();
					rectPool.Push (rect);
				}

				rectsToRemove.Clear ();

				if (started && ! isOver) {
					UpdatePopping ();
					UpdateCollisions ();
					UpdateSpawning (dt);
				}
				
				if (isOver) {
					// After a loss this spawns a particle at random intervals, the first one 3.5
					// seconds in, as set in UpdateCollisions.
					nextParticleTime -= dt;
					
					if (nextParticleTime < 0) {
						nextParticleTime = GlowCore.Random.NextFloat(0.1f);
						GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
					}
				}
			}
			
			UpdateTouchAnimations(dt);
			base.Update(dt);
		}

		private void UpdateRampage(float dt)
		{
			
		}

		private void PopRect(PopRect rect)
		{
			// Uses the score before this rect's points are added.
			float rampageTransparency = DifficultyManager.RampageModeCurve.Evaluate(this.pointsProtected - this.protectionAmount);
			GlowCore.Background.Fluctuate(rect.Color, rampageTransparency);
			// Particle counts grow with points, for example 45 and 22 for a rect worth 2.
			GlowCore.ParticleEngine.CreateBouncingParticles(rect.Position, 15 + rect.Points*15, 10 + rect.Points*6);
			rect.Pop();
			
			pointsProtected += rect.Points;
			pointsFluctuation = 1.0f;
		}
		
		private void AddTouchAnimation(Vector2 position)
		{
			var touchAnim = new TouchAnimation();
			touchAnim.Position = position;
			touchAnim.Amount = DifficultyManager.TouchAnimationsCurve.Evaluate(this.pointsProtected - this.protectionAmount);
			touchAnimations.Add(touchAnim);
		}

		/// <summary>
		/// Checks every ordered pair of live rects; the isOver test lets only the first overlap
		/// build the end tween even though the loops keep going.
		/// </summary>
		private void UpdateCollisions()
		{
			foreach (var rect in rects) {
				foreach (var other in rects) {
					if (rect != other && rect.IsAlive && other.IsAlive && rect.Intersects(other) && !isOver) {
						isOver = true;
						nextParticleTime = 3.5f;
						GlowCore.MusicManager.StopGameMusic();

						var tween = GlowCore.TweenManager.CreateTween();
						tween.Call(() => {
							foreach (var r in rects) {
								r.OverExplode();
							}
						});

						// Fades the score out over 2 seconds, then the tween waits 5 more before
						// leaving the screen.
						tween.To((value) => pointsTransparency = value, pointsTransparency, 0, TimeSpan.FromSeconds(2));

						tween.Wait(TimeSpan.FromSeconds(5));

						tween.Call(() => {
							// ShowScreen only queues the new screen, so GameScore and Precision
							// are set before its Initialize reads them.
							var screen = GlowCore.ScreenManager.ShowScreen<ScreenGameOver>();
							screen.GameScore = pointsProtected - protectionAmount;
							// Truncated percentage, for example 7 accurate of 9 taps gives 77;
							// with no taps it is 0.
							screen.Precision = totalTaps > 0 ? (int) (((float) accurateTaps / (float) totalTaps) * 100f) : 0;
						});

						tween.Start();
					}
				}
			}
		}
		
		private void UpdatePopping()
		{
			foreach (var touch in GlowCore.InputManager.TouchLocations) {
				// Only the first frame of a touch counts as a tap.
				if (touch.State == TouchLocationState.Pressed) {
					totalTaps++;
					
					// One press can pop several overlapping rects, but it adds to accurateTaps
					// once, so precision stays at most 100%.
					bool accurate = false;
					foreach (var rect in rects) {
						// Hit test with a 20-pixel radius scaled to the screen; each rect popped
						// adds its own touch animation.
						if (rect.IsAlive && rect.Intersects (touch.Position, 20 * GlowCore.ScreenScale)) {
							accurate = true;
							AddTouchAnimation(touch.Position);
							this.PopRect(rect);
						}
					}
					if (accurate) {
						accurateTaps++;
					}
				}
			}
		}
		
		private void UpdateSpawning (float dt)
		{
			nextParticleTime -= dt;
			if (nextParticleTime < 0 ) {
				// The timer is reset before the position search, so a failed search waits one more
				// full interval.
				nextParticleTime = DifficultyManager.SpawnSpeedCurve.Evaluate(this.gameTime);
				
				Vector2 pos;
				int count = 0;
				// Tries up to 20 random spots inside a 50-pixel margin and skips this spawn if
				// none is free.
				do {
					count++;
					if (count > 20) {
						return;
					}
					Vector2 outerBounds = new Vector2(50, 50) * GlowCore.ScreenScale;
					pos = GlowCore.Random.NextVector2(outerBounds, GlowCore.ScreenSize - outerBounds);
				} while (! this.CanPlaceRect(pos));
				
				var rect = this.CreateRect();
				rect.Position = pos;
				// Base turn rate from the curve in full turns per second with a random direction,
				// plus up to a quarter turn either way.
				rect.AngularVelocity = DifficultyManager.RotationSpeedCurve.Evaluate(this.gameTime) * MathHelper.TwoPi * GlowCore.Random.NextSign() + GlowCore.Random.NextFloat(-MathHelper.PiOver2, MathHelper.PiOver2);
				rect.GrowthSpeed = DifficultyManager.GrowthSpeedCurve.Evaluate(this.gameTime) + GlowCore.Random.NextFloat(-15f, 15f);
				rect.SpecialPic = this.GetSpecialPic();
				// A pooled rect was cleared, so it needs Initialize and LoadContent again like a
				// new one.
				rect.Initialize (this);
				rect.LoadContent ();
				rects.Add (rect);
			}
		}
		
		private void UpdateTouchAnimations(float dt)
		{
			// Walks backwards so RemoveAt does not skip the next animation.
			for (int i = touchAnimations.Count-1; i >= 0; i--) {
				touchAnimations[i].Update(dt);
				
				if (touchAnimations[i].IsDead) {
					touchAnimations.RemoveAt(i);
				}
			}
		}
		
		/// <summary>
		/// Picks by running sum: at score 1000 only PicDodge has a chance (0.5), so rnd up to 0.5
		/// gives PicDodge and anything higher returns null for a plain rect.
		/// </summary>
		private SpecialPic GetSpecialPic()
		{
			var pt = 0f;
			var rnd = GlowCore.Random.NextFloat();

			foreach (var specialPic in specialPics) {
				pt += specialPic.Probability.Evaluate(this.pointsProtected - this.protectionAmount);

				if (rnd <= pt) {
					return specialPic;
				}
			}

			return null;
		}

		private bool CanPlaceRect(Vector2 position)
		{
			// A new rect needs 150 scaled pixels of clearance from every rect still in the list,
			// alive or not.
			var sphere = new BoundingSphere(new Vector3(position, 0), 150 * GlowCore.ScreenScale);

			foreach (var rect in rects) {
				if (rect.BoundingSphere.Intersects(sphere)) {
					return false;
				}
			}

			return true;
		}

		private PopRect CreateRect()
		{
			if (rectPool.Count > 0) {
				return rectPool.Pop();
			}
			return new PopRect();
		}

		public void RemoveRect (PopRect rect)
		{
			this.rectsToRemove.Add (rect);
		}

		public override void Draw ()
		{
			// The score is drawn first so rects and touch animations appear over it.
			DrawPoints();
			DrawRects();
			DrawTouchAnimations();
			base.Draw ();
		}

		private void DrawDebug()
		{
			var tex = GlowCore.ContentManager.Load<Texture2D>("Debug");
			
			for (int i = 0; i < rects.Count; i++) {
				rects[i].DrawDebug(tex);
			}
		}

		private void DrawRects()
		{
			// Both batches stay open while every rect draws: sprites blend additively, text
			// alpha-blends.
			GlowCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicClamp, null, null);
			GlowCore.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.AnisotropicWrap, null, null);

			for (int i = 0; i < rects.Count; i++) {
				rects[i].Draw(drawingTransparency);
			}

			GlowCore.SpriteBatch.End();
			GlowCore.FontSpriteBatch.End();
		}
		
		private void DrawTouchAnimations()
		{
			GlowCore.SpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicClamp, null, null);

			foreach (var anim in touchAnimations) {
				anim.Draw();
			}

			GlowCore.SpriteBatch.End();
		}
		
		private void DrawPoints()
		{
			GlowCore.FontSpriteBatch.Begin(SpriteSortMode.Deferred, BlendState.Additive, SamplerState.AnisotropicWrap, null, null);
			
			var font = GlowCore.GlobalContent.GlowFont80;
			
			var pointsStr = (this.pointsProtected - this.protectionAmount).ToString();
			var textMeasurements = font.MeasureString(pointsStr);
			var center = GlowCore.ScreenSize / 2;
			// Centred on the screen by using half the text size as origin; colour and scale follow
			// pointsFluctuation and alpha follows pointsTransparency.
			GlowCore.FontSpriteBatch.DrawString(font, pointsStr, center, Color.Lerp(Color.Violet, Color.YellowGreen, pointsFluctuation) * pointsTransparency, 0, textMeasurements / 2, GlowCore.ScreenScale * MathHelper.Lerp(1, 1.8f, pointsFluctuation), SpriteEffects.None, 0);
			
			GlowCore.FontSpriteBatch.End();
		}

		public override void OnActivated()
		{
			// Resumes on later activations, such as after the pause screen, instead of restarting
			// the music.
			if (musicStarted) {
				GlowCore.MusicManager.ResumeGameMusic();
			} else {
				GlowCore.MusicManager.PlayGameMusic();
			}

			musicStarted = true;

			// Stops any fade still running so two tweens don't fight over the same transparencies.
			if (animationTween != null) {
				animationTween.Stop();
			}

			// Play stays frozen until the fade-in and the waits finish and the final call sets
			// started.
			started = false;

			animationTween = GlowCore.TweenManager.CreateTween();
			animationTween.Wait(TimeSpan.FromSeconds(0.5f));
			animationTween.To((value) => pointsTransparency = value, pointsTransparency, 1, TimeSpan.FromSeconds(GlowCore.Random.NextFloat(0.8f, 1f)));
			animationTween.To((value) => drawingTransparency = value, drawingTransparency, 1, TimeSpan.FromSeconds(GlowCore.Random.NextFloat(0.8f, 1f)));
			animationTween.Wait(TimeSpan.FromSeconds(0.5f));
			animationTween.Call(() => {
				started = true;
			});
			animationTween.Start();
			
			base.OnActivated ();
		}

		/// <summary>
		/// Runs when a popup covers this screen or it is queued for removal; it pauses music,
		/// freezes play and fades everything out.
		/// </summary>
		public override void OnDeactivated()
		{
			GlowCore.MusicManager.PauseGameMusic();
			
			if (animationTween != null) {
				animationTween.Stop();
			}
			
			started = false;
			
			animationTween = GlowCore.TweenManager.CreateTween();
			animationTween.To((value) => pointsTransparency = value, pointsTransparency, 0, TimeSpan.FromSeconds(GlowCore.Random.NextFloat(0.8f, 1f)));
			animationTween.To((value) => drawingTransparency = value, drawingTransparency, 0, TimeSpan.FromSeconds(GlowCore.Random.NextFloat(0.8f, 1f)));
			animationTween.Start();
			
			base.OnDeactivated ();
		}

		public override void OnRemoved()
		{
			GlowCore.XnaGame.Deactivated -= XnaGame_Deactivated;
			base.OnRemoved();
		}

		#region Input logic

		protected override void OnBackKey()
		{
			ShowPauseMenu();
		}

		private void ShowPauseMenu()
		{
			// No pause screen after a loss or while another screen is on top.
			if (!isOver && this.IsActive) {
				GlowCore.ScreenManager.ShowScreen<ScreenPause>();
			}
		}

		#endregion
	}
}
