/*
 * Contract for placing an ad from a config, a request and a test flag, returning an AdPlacement.
 */
using System.Runtime.ExceptionServices;

using UnityEngine;
using UnityEngine.UI;

using GoogleMobileAds.Api;
using GoogleMobileAds.Common;

namespace FIX.Zendano
{
    /// <summary>
    /// AdLayout
    /// </summary>
    public interface IAdLayout
    {
        AdPlacement Place(AdConfig conf, AdRequest req, bool test);
    }
}
