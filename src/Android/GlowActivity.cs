/*
 * Android entry activity that starts the game as a single-instance, sensor-landscape task. It
 * builds XnaGame with itself as host, shows the game's view as its content and starts the loop.
 * Because keyboard and orientation changes are declared as handled, Android does not recreate the
 * activity for them.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Util.Zip;
using Android.Gms.Ads;
using Android.Graphics;

using Microsoft.Xna.Framework;
using Android.Gms.GCM;
using Android.Content.PM;

namespace Glow.Android
{
	[Activity (Label = "Vect"
        , MainLauncher = true
        , Icon = "@drawable/icon"
        , Theme = "@style/Theme.Splash"
        , AlwaysRetainTaskState = true
        , LaunchMode = LaunchMode.SingleInstance
        , ScreenOrientation = ScreenOrientation.SensorLandscape
        , ConfigurationChanges = ConfigChanges.Keyboard | ConfigChanges.KeyboardHidden | ConfigChanges.Orientation)]
	public class GlowActivity : AndroidGameActivity
    {
		protected override void OnCreate (Bundle bundle)
		{
			base.OnCreate (bundle);

            Microsoft.Xna.Framework.Game game = new XnaGame(this);
            // The view comes from the game's service container, so the game must be constructed
            // before the content view can be set.
            SetContentView((View)game.Services.GetService(typeof(View)));

            game.Run();
		}
	}
}
