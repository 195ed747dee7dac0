/*
 * Shows interstitial ads. Initialize creates the ad, attaches a Listener and starts the first
 * load, and it must run before the other methods. The Listener only sets the volatile flags closed
 * and needsLoad. Update reads those flags on the game's loop, runs the callback that
 * ShowInterstitialAd stored, and reloads the ad after a close or a failed load.
 */
using System;
using Android.Gms.Ads;

namespace Glow
{
    /// <summary>
    /// Interstitial ads. The ads SDK reports from its own thread, so what it reports is only noted
    /// there and acted on in Update, on the game's loop.
    /// </summary>
    public class AdManager
    {
        private class Listener : AdListener
        {
            private AdManager manager;

            public Listener(AdManager manager)
            {
                this.manager = manager;
            }

            public override void OnAdClosed()
            {
                manager.closed = true;
                manager.needsLoad = true;
            }

            public override void OnAdFailedToLoad(int errorCode)
            {
                manager.needsLoad = true;
            }
        }

        private InterstitialAd interstitial;
        private Action whenClosed;
        private volatile bool closed;
        private volatile bool needsLoad;

        public void Initialize()
        {
            interstitial = new InterstitialAd();
            interstitial.AdListener = new Listener(this);
            interstitial.LoadAd();
        }

        public bool IsAdAvailable()
        {
            return interstitial.IsLoaded;
        }

        public void ShowInterstitialAd(Action whenClosed)
        {
            this.whenClosed = whenClosed;
            interstitial.Show();
        }

        public void Update(float dt)
        {
            if (closed)
            {
                // The flag is cleared before the callback runs, so a close reported during the
                // callback is kept for the next Update.
                closed = false;
                whenClosed();
            }

            if (needsLoad)
            {
                needsLoad = false;
                interstitial.LoadAd();
            }
        }
    }
}
