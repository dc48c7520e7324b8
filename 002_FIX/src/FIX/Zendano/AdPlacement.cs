/*
 * Wraps the banners and the optional interstitial that a layout created, and shows or destroys
 * them as a group. For an interstitial it relays the SDK's events: OnLoaded fires at most once,
 * with true on success or false on failure, and OnClosed forwards the close event. Dispose
 * destroys every ad and nulls the references, so later Show calls do nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using GoogleMobileAds.Api;

namespace FIX.Zendano {
    public class AdPlacement : IDisposable {
    public BannerView[] Banners;
    public InterstitialAd Interstitial;

    public event Action<bool> OnLoaded = (bool r) => {};
    public event Action OnClosed = () => {};

    /// <summary>
    /// Starts true and is cleared only by a failed load, just before the shared handler runs.
    /// </summary>
    protected bool __loadResult = true;
    protected bool __onLoadedFired = false;

        public AdPlacement(
            IEnumerable<BannerView> banners = null, 
            InterstitialAd interstitial = null
        ) {
            if(banners != null)
                Banners = banners.ToArray();

            if(interstitial != null) {
                Interstitial = interstitial;
                Interstitial.OnAdLoaded += __onLoaded;
                Interstitial.OnAdFailedToLoad += __onFailedToLoad;
                Interstitial.OnAdClosed += (object a, EventArgs b) => {
                    OnClosed();
                };
            }
         }

        public void Show() {
            if(Banners != null) {
                foreach(var b in Banners) {
                    b.Show();
                }
            }

            // Shown only once loaded; calling Show earlier skips the interstitial and nothing
            // retries it.
            if(Interstitial != null && Interstitial.IsLoaded()) {
                Interstitial.Show();
            }
        }

        public void Dispose() {
            if(Banners != null) {
                foreach(var b in Banners) {
                    b.Destroy();
                }
            }

            if(Interstitial != null) {
                Interstitial.Destroy();
            }

            Banners = null;
            Interstitial = null;
        }

        protected void __onLoaded(object o, EventArgs args) {
            // Ignores any later load or failure event, so the first outcome is the one reported.
            if(__onLoadedFired)
                return;

            OnLoaded(__loadResult);
            __onLoadedFired = true;
        }

        protected void __onFailedToLoad(
            object o,
            EventArgs args
        ) {
            __loadResult = false;
            __onLoaded(o, args);
        }
    }
}
