// Stand-in for the Google Mobile Ads service (an ad service, not rebuilt): loads succeed with a blank ad a frame later; showing one prints it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace GoogleMobileAds.Api
{
    public enum AdPosition { Top, Bottom, TopLeft, TopRight, BottomLeft, BottomRight, Center }

    public class AdFailedToLoadEventArgs : EventArgs { public string Message { get; set; } }
    public class CustomNativeEventArgs : EventArgs { }

    public class AdRequest
    {
        public Dictionary<string, string> Extras { get; } = new Dictionary<string, string>();

        public class Builder
        {
            readonly AdRequest request = new AdRequest();
            public Builder AddExtra(string key, string value) { request.Extras[key] = value; return this; }
            public AdRequest Build() => request;
        }
    }

    public class AdSize
    {
        public static readonly AdSize SmartBanner = new AdSize();
    }

    internal static class NextFrame
    {
        internal static void Run(Action action)
        {
            Action once = null;
            once = () => { Player.OnFrame -= once; action(); };
            Player.OnFrame += once;
        }
    }

    public class MobileAds
    {
        public static void Initialize(string appId) => Player.Output.WriteLine("Ads: initialized " + appId);
    }

    public class BannerView
    {
        readonly string unit;
        readonly AdPosition position;
        string extras = "";
        bool loaded, destroyed;
        public BannerView(string adUnitId, AdSize adSize, AdPosition position) { unit = adUnitId; this.position = position; }
        public void LoadAd(AdRequest request)
        {
            extras = string.Join(", ", request.Extras.Select(kv => kv.Key + "=" + kv.Value));
            NextFrame.Run(() => { if (!destroyed) { loaded = true; Show(); } });
        }
        public void Show() { if (loaded && !destroyed) Player.Output.WriteLine("Ads: banner " + unit + " at " + position + " (" + extras + ")"); }
        public void Destroy()
        {
            if (loaded && !destroyed) Player.Output.WriteLine("Ads: banner " + unit + " removed");
            destroyed = true;
        }
    }

    public class InterstitialAd
    {
        readonly string unit;
        bool loaded, destroyed;
        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdClosed;
        public InterstitialAd(string adUnitId) { unit = adUnitId; }
        public bool IsLoaded() => loaded;
        public void LoadAd(AdRequest request)
            => NextFrame.Run(() => { if (destroyed) return; loaded = true; OnAdLoaded?.Invoke(this, EventArgs.Empty); });
        public void Show()
        {
            if (!loaded || destroyed) return;
            Player.Output.WriteLine("Ads: interstitial " + unit);
            loaded = false;
            // OnAdClosed is raised inside Show itself, whereas the real SDK raises it only after
            // the user dismisses the ad.
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }
        public void Destroy() => destroyed = true;
    }
}
