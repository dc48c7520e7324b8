/*
 * Places the game-over ads: one smart banner at the top, one at the bottom and an interstitial,
 * all loaded with the same AdRequest. In test mode every slot uses the config's test unit IDs. The
 * interstitial is loaded here, and AdPlacement.Show displays it only if that load has finished.
 */
using UnityEngine;
using GoogleMobileAds.Api;

namespace FIX.Zendano {
    public class GameOverAdLayout : IAdLayout {
        public AdPlacement Place (AdConfig conf, AdRequest req, bool test) {
            // Banner
            var banners = new []{
                new BannerView(
                    test ? conf.UnitMap[AdUnit.TEST_BANNER] : conf.UnitMap[AdUnit.GAMEOVER_BANNER_0],
                    AdSize.SmartBanner,
                    AdPosition.Top
                ),
                new BannerView(
                    test ? conf.UnitMap[AdUnit.TEST_BANNER] : conf.UnitMap[AdUnit.GAMEOVER_BANNER_1],
                    AdSize.SmartBanner,
                    AdPosition.Bottom
                ),
            };

            var interstitial = new InterstitialAd(
                test ? conf.UnitMap[AdUnit.TEST_INTERSTITIAL] : conf.UnitMap[AdUnit.MAIN_INTERSTITIAL_0]
            );

            foreach(var b in banners) {
                b.LoadAd(req);
            }
            interstitial.LoadAd(req);

            return new AdPlacement(banners, interstitial);
        }
    }
}
