/*
 * Places a single smart banner at the bottom, using the test banner unit when test is set. It
 * loads the banner and returns it in an AdPlacement that has no interstitial.
 */
using UnityEngine;
using GoogleMobileAds.Api;

namespace FIX.Zendano {
    public class StartSceneAdLayout : IAdLayout {
        public AdPlacement Place (AdConfig conf, AdRequest req, bool test) {
            // Banner
            var banners = new []{
                new BannerView(
                    test ? conf.UnitMap[AdUnit.TEST_BANNER] : conf.UnitMap[AdUnit.MAIN_BANNER_0],
                    AdSize.SmartBanner,
                    AdPosition.Bottom
                )
            };
            foreach(var b in banners) {
                b.LoadAd(req);
            }

            return new AdPlacement(banners);
        }
    }
}
