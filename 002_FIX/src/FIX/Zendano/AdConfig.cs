/*
 * Holds an ad application ID and a map from each ad slot, test or live, to its unit ID string.
 */
using System.Collections.Generic;

namespace FIX.Zendano
{
    public enum AdUnit
    {
        TEST_BANNER,
        TEST_INTERSTITIAL,
        TEST_REWARD_VIDEO,
        TEST_NATIVE_ADVANCED,
        GAMEOVER_BANNER_0,
        GAMEOVER_BANNER_1,
        MAIN_BANNER_0,
        MAIN_INTERSTITIAL_0,
    }

    public struct AdConfig
    {
        public string AppID;
        public Dictionary<AdUnit, string> UnitMap;
    }
}
