/*
 * Shows the final score, precision, a GAME OVER label and the best score as four buttons that all
 * lead through GoToMainMenu. Initialize counts the game over and saves a new best score, so
 * GameScore and Precision must be set before it runs; ScreenManager runs it on the Update after
 * ShowScreen. Leaving picks the rate screen, an ad screen or the main menu, in that order of
 * priority.
 */
using Microsoft.Xna.Framework;

namespace Glow
{
	public class ScreenGameOver : Screen
	{
		public int GameScore
		{
			get;
			set;	
		}
		
		public int Precision
		{
			get;
			set;	
		}

		private float nextParticleTime;
		
		public override void Initialize()
		{
			GlowCore.SaveManager.GameOverCount += 1;
			nextParticleTime = 0.5f;
			
			// Strictly greater scores only; Save runs just in that case, so the raised
			// GameOverCount is saved only along with a new best.
			if (GlowCore.SaveManager.BestScore < GameScore) {
				GlowCore.SaveManager.BestScore = GameScore;
				GlowCore.SaveManager.Save();
			}
			
			var title = this.AddElement<Button>();
			title.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y*0.3f);
			title.Text = this.GameScore.ToString();
			title.Font = "GlowFont80";
			title.FontSize = 80;
			title.Color = Color.Violet;
			title.ColorHighlighted = Color.YellowGreen;
			title.OnClicked += GoToMainMenu;
			
			var precicion = this.AddElement<Button>();
			precicion.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y*0.45f);
			precicion.Text = "PRECISION: " + this.Precision.ToString() + "%";
			precicion.Font = "GlowFont80";
			precicion.FontSize = 40;
			precicion.Color = Color.Violet;
			precicion.ColorHighlighted = Color.YellowGreen;
			precicion.OnClicked += GoToMainMenu;
			
			var count = this.AddElement<Button>();
			count.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y*0.65f);
			count.Text = "GAME OVER";
			count.Font = "GlowFont80";
			count.FontSize = 80;
			count.Color = Color.White;
			count.ColorHighlighted = Color.YellowGreen;
			count.OnClicked += GoToMainMenu;
			
			var best = this.AddElement<Button>();
			best.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y*0.85f);
			best.Text = "BEST: " + GlowCore.SaveManager.BestScore;
			best.Font = "GlowFont80";
			best.FontSize = 40;
			best.Color = Color.Violet;
			best.ColorHighlighted = Color.YellowGreen;
			best.OnClicked += GoToMainMenu;
			
			base.Initialize();
		}

		/// <summary>
		/// Static, so the rate screen appears at most once per process.
		/// </summary>
		private static bool askedToRate = false;

		private bool ShouldShowRate()
		{
			// Only on even game-over counts, for example the 2nd, 4th and 6th, and only after
			// RunCount is above 0.
			return !askedToRate && !GlowCore.SaveManager.IsRated && GlowCore.SaveManager.RunCount > 0 && GlowCore.SaveManager.GameOverCount % 2 == 0;
		}
		
		private bool ShouldShowAd()
		{	
			return GlowCore.SaveManager.RunCount > 0 && GlowCore.SaveManager.GameOverCount % 2 == 0;
		}
		
		private void GoToMainMenu()
		{
			// Rate and ad share the even-count rule, so a pending rate request takes that game
			// over and the ad waits for a later one.
			if (ShouldShowRate()) {
				askedToRate = true;
				GlowCore.ScreenManager.ShowScreen<ScreenRate>();
			} else if (ShouldShowAd() && GlowCore.AdManager.IsAdAvailable()) {
				GlowCore.ScreenManager.ShowScreen<ScreenAd>();
			} else {
				GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
			}
		}
		
		public override void Update(float dt)
		{
			nextParticleTime -= dt;
			
			if (nextParticleTime < 0) {
				nextParticleTime = GlowCore.Random.NextFloat(0.2f, 0.4f);
				GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
			}
			
			base.Update(dt);
		}

		#region Input logic

		protected override void OnBackKey()
		{
			GoToMainMenu();
		}

		public override void OnActivated()
		{
			// Makes sure the game music is off while this screen shows.
			GlowCore.MusicManager.StopGameMusic();
			base.OnActivated ();
		}

		#endregion
	}

}
