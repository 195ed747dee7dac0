// Stand-in for the mobile ads SDK (an ad service is not rebuilt): an interstitial that loads at once and,
// when shown, prints that it was shown and closed. No real ads, no ad unit ids.
using System;

namespace Android.Gms.Ads
{
    public abstract class AdListener
    {
        public virtual void OnAdClosed()
        {
        }

        public virtual void OnAdFailedToLoad(int errorCode)
        {
        }
    }

    public class InterstitialAd
    {
        public AdListener AdListener { get; set; }

        public bool IsLoaded { get; private set; }

        public void LoadAd()
        {
            IsLoaded = true;
        }

        public void Show()
        {
            IsLoaded = false;
            Console.WriteLine("Interstitial ad shown");
            Console.WriteLine("Interstitial ad closed");
            AdListener.OnAdClosed();
        }
    }
}
