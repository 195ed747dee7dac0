/*
 * Main menu with PLAY, RANK and ABOUT buttons, each showing its screen through ScreenManager.
 * While active it spawns a rotating particle at short random intervals, and each activation starts
 * the menu music. The back key saves and closes the Android activity.
 */
using Microsoft.Xna.Framework;
using Android.App;

namespace Glow
{
	/// <summary>
	/// AnimateOutTime makes ScreenManager keep updating and drawing this menu for 1.5 seconds after
	/// it is queued for removal.
	/// </summary>
	[Screen(AnimateOutTime = 1.5f, SafeToExit = true)]
	public class ScreenMainMenu : Screen
	{
		private float nextParticleTime;
		
		public ScreenMainMenu()
		{
		}
		
		public override void Initialize()
		{
			var playButton = this.AddElement<Button>();
			playButton.TargetPosition = GlowCore.ScreenSize / 2;
			playButton.Text = "PLAY";
			playButton.Font = "GlowFont80";
			playButton.FontSize = 140;
			playButton.Color = Color.White;
			playButton.ColorHighlighted = Color.YellowGreen;
			playButton.OnClicked += () => {
					GlowCore.ScreenManager.ShowScreen<ScreenGame>();
				};
			 
			var rankButton = this.AddElement<Button>();
			rankButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2,  GlowCore.ScreenSize.Y * 0.73f);
			rankButton.Text = "RANK";
			rankButton.Font = "GlowFont80";
			rankButton.Color = Color.Violet;
			rankButton.ColorHighlighted = Color.YellowGreen;
			rankButton.FontSize = 37;
			rankButton.OnClicked += () => {
					GlowCore.ScreenManager.ShowScreen<ScreenRank>();
				};
			
			var aboutButton = this.AddElement<Button>();
			aboutButton.TargetPosition = new Vector2(GlowCore.ScreenSize.X / 2, GlowCore.ScreenSize.Y * 0.85f);
			aboutButton.Text = "ABOUT";
			aboutButton.Font = "GlowFont80";
			aboutButton.Color = Color.Violet;
			aboutButton.ColorHighlighted = Color.YellowGreen;
			aboutButton.FontSize = 35;
			aboutButton.OnClicked += () => {
					GlowCore.ScreenManager.ShowScreen<ScreenAbout>();
			};
			
			base.Initialize();
		}
		
		public override void Update(float dt)
		{
			if (IsActive) {
				// The particle timer only runs while no popup covers the menu.
				nextParticleTime -= dt;
				
				if (nextParticleTime < 0) {
					nextParticleTime = GlowCore.Random.NextFloat(0.2f);
					GlowCore.ParticleEngine.CreateParticle<RotatingParticle>();
				}
			}
			
			base.Update(dt);
		}

		#region Input logic

		protected override void OnBackKey()
		{
			// Exit the game.
			GlowCore.SaveManager.Save();
			((Activity)GlowCore.AndroidActivity).Finish();
		}

		public override void OnActivated()
		{
			GlowCore.MusicManager.PlayMenuMusic();
			base.OnActivated ();
		}

		public override void OnDeactivated()
		{
			base.OnDeactivated ();
		}

		#endregion
	}
}
