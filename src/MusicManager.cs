/*
 * Plays the game's sound effects and switches the background song through MediaPlayer, fading the
 * volume with tweens from the shared tween manager. LoadContent must run before any other call,
 * since the play, pause, resume and update methods read the loaded sounds and songs. Each song
 * change stops the fade held in tween and queues a new chain: fade the current song out if one is
 * playing, swap, pause or stop at volume zero, then fade in where needed. Update tracks how long
 * the game song has played, and PlayRectSound reads that time through a curve so the pop sound
 * gets quieter later in a game.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input.Touch;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework.Audio;
using BlueTween;

namespace Glow
{
	public class MusicManager
	{
		private SoundEffect buttonSound;
		private SoundEffect rectSound;
		private Song gameMusic;
		private Song menuMusic;
		/// <summary>
		/// Maps seconds of game music to pop sound volume: 1 up to 20 s, easing to 0.5 at 50 s, and
		/// held at the end values outside that range because both loop types are Constant, so at 60
		/// s the volume is 0.5.
		/// </summary>
		private static Curve rectSoundVolumeCurve;
		/// <summary>
		/// Seconds the game song has been playing, advanced and reset in Update.
		/// </summary>
		private float gameMusicTime;
		/// <summary>
		/// The current fade; it is stopped before each music change so an old fade does not keep
		/// writing the volume over a new one.
		/// </summary>
		private Tween tween;

		static MusicManager ()
		{
			rectSoundVolumeCurve = new Curve ();
			rectSoundVolumeCurve.PostLoop = CurveLoopType.Constant;
			rectSoundVolumeCurve.PreLoop = CurveLoopType.Constant;
			rectSoundVolumeCurve.Keys.Add (new CurveKey (0, 1));
			rectSoundVolumeCurve.Keys.Add (new CurveKey (20, 1f));
			rectSoundVolumeCurve.Keys.Add (new CurveKey (50, 0.5f));
		}

		public void LoadContent()
		{
			buttonSound = GlowCore.ContentManager.Load<SoundEffect> ("ButtonSound");
			rectSound = GlowCore.ContentManager.Load<SoundEffect> ("RectSound");
			gameMusic = GlowCore.ContentManager.Load<Song> ("GameMusic");
			menuMusic = GlowCore.ContentManager.Load<Song> ("MenuMusic");
		}

		public void PlayButtonSound()
		{
			buttonSound.Play (1, 0f, 0);
		}

		public void PlayRectSound()
		{
			rectSound.Play (rectSoundVolumeCurve.Evaluate(gameMusicTime), 0f, 0);
		}

		public void PlayMenuMusic()
		{
			// Songs are compared by name; nothing happens when the menu song is already playing,
			// so repeated calls do not restart it.
			if (MediaPlayer.State != MediaState.Playing || MediaPlayer.Queue.ActiveSong == null || MediaPlayer.Queue.ActiveSong.Name != menuMusic.Name) {
				MediaPlayer.IsRepeating = true;

				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				// Only a playing song is faded out; when the player is paused or stopped the chain
				// goes straight to the swap.
				if (MediaPlayer.State == MediaState.Playing) {
					tween.To (
						v => MediaPlayer.Volume = v,
						MediaPlayer.Volume,
						0f,
						TimeSpan.FromSeconds (2),
						LinearEase.Instance
					);
	            }
	            
				tween.Call(() => {
					MediaPlayer.Volume = 0f;
					MediaPlayer.Play(menuMusic);
				});

				tween.To (
					v => MediaPlayer.Volume = v,
					0f,
					1f,
					TimeSpan.FromSeconds (2),
					LinearEase.Instance
				);

				tween.Start ();
			}
		}

		public void PlayGameMusic()
		{
			if (MediaPlayer.State != MediaState.Playing || MediaPlayer.Queue.ActiveSong == null || MediaPlayer.Queue.ActiveSong.Name != gameMusic.Name) {
				MediaPlayer.IsRepeating = true;

				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				if (MediaPlayer.State == MediaState.Playing) {
					tween.To (
						v => MediaPlayer.Volume = v,
						MediaPlayer.Volume,
						0f,
						TimeSpan.FromSeconds (2),
						LinearEase.Instance
					);
				}

				tween.Call(() => {
					MediaPlayer.Volume = 0f;
					MediaPlayer.Play(gameMusic);
				});

				tween.To (
					v => MediaPlayer.Volume = v,
					0f,
					1f,
					TimeSpan.FromSeconds (2),
					LinearEase.Instance
				);

				tween.Start ();
			}
		}

		public void PauseGameMusic()
		{
			if (MediaPlayer.State == MediaState.Playing) {
				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				tween.To (
					v => MediaPlayer.Volume = v,
					MediaPlayer.Volume,
					0f,
					TimeSpan.FromSeconds (2),
					LinearEase.Instance
				);

				tween.Call(() => {
					MediaPlayer.Pause();
				});

				tween.Start ();
			}
		}

		public void ResumeGameMusic()
		{
			// Covers a paused or stopped player and a different song playing; the fade-in here
			// takes 5 s instead of 2.
			if (MediaPlayer.State != MediaState.Playing || (MediaPlayer.Queue.ActiveSong != null && MediaPlayer.Queue.ActiveSong.Name != gameMusic.Name)) {
				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				if (MediaPlayer.State == MediaState.Playing) {
					tween.To (
						v => MediaPlayer.Volume = v,
						MediaPlayer.Volume,
						0f,
						TimeSpan.FromSeconds (2),
						LinearEase.Instance
					);
				}

				tween.Call(() => {
					MediaPlayer.Volume = 0f;
					// A paused player resumes whatever song it holds; otherwise the game song is
					// started.
					if (MediaPlayer.State == MediaState.Paused) {
						MediaPlayer.Resume();
					} else {
						MediaPlayer.Play(gameMusic);
					}
				});

				tween.To (
					v => MediaPlayer.Volume = v,
					0f,
					1f,
					TimeSpan.FromSeconds (5),
					LinearEase.Instance
				);

				tween.Start ();
			} else if (MediaPlayer.Queue.ActiveSong != null && MediaPlayer.Queue.ActiveSong.Name == gameMusic.Name) {
				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				if (MediaPlayer.State == MediaState.Playing) {
					tween.To (
						v => MediaPlayer.Volume = v,
						MediaPlayer.Volume,
						1f,
						TimeSpan.FromSeconds (5),
						LinearEase.Instance
					);
				}

				tween.Start ();
			}
		}

		public void StopGameMusic()
		{
			if (MediaPlayer.State != MediaState.Stopped) {
				if (tween != null) {
					tween.Stop ();
				}

				tween = GlowCore.TweenManager.CreateTween ();

				// A paused player is stopped without a fade.
				if (MediaPlayer.State == MediaState.Playing) {
					tween.To (
						v => MediaPlayer.Volume = v,
						MediaPlayer.Volume,
						0f,
						TimeSpan.FromSeconds (2),
						LinearEase.Instance
					);
				}

				tween.Call(() => {
					MediaPlayer.Stop();
				});

				tween.Start ();
			}
		}

		public void Update(float dt)
		{
			// Time holds while the player is paused and resets only on a full stop, so resuming
			// keeps the pop sound volume where it left off.
			if (MediaPlayer.State == MediaState.Playing && MediaPlayer.Queue.ActiveSong != null && MediaPlayer.Queue.ActiveSong.Name == gameMusic.Name) {
				gameMusicTime += dt;
			} else if (MediaPlayer.State == MediaState.Stopped) {
				gameMusicTime = 0f;
			}
		}
	}
}
