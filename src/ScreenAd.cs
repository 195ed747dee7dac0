/*
 * Shows an interstitial ad one second after the screen activates, then waits another second after
 * the ad's completion callback before switching to the main menu; both delays run on tweens, so
 * OnActivated returns at once.
 */
using System;

namespace Glow
{
    public class ScreenAd : Screen
    {
        public override void OnActivated()
        {
            var tween = GlowCore.TweenManager.CreateTween();
            tween.Wait(TimeSpan.FromSeconds(1));
            tween.Call(() => 
            {
                GlowCore.AdManager.ShowInterstitialAd(() =>
                    {
                        var tween2 = GlowCore.TweenManager.CreateTween();
                        tween2.Wait(TimeSpan.FromSeconds(1));
                        tween2.Call(() =>
                        {
                            GlowCore.ScreenManager.ShowScreen<ScreenMainMenu>();
                        });
                        tween2.Start();
                    });                
            });
            tween.Start();

            base.OnActivated();
        }      
    }
}
