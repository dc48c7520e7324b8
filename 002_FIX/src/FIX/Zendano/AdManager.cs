/*
 * Keeps one persistent ad manager that decides at startup whether ads can run, initializes the
 * Google Mobile Ads SDK with the platform's app ID, and hands layouts the config, a built request
 * and the test flag so they can create placements. Placements made through PlaceManagedAd are
 * tracked so they can be shown together and are disposed when the active scene changes.
 * ProgramConfig's override decides first whether ads run, then the inspector's OverrideAds. A
 * false result, batch mode, the editor or a platform other than Android or iOS deactivates the
 * object, after which PlaceAd returns null.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;

using GoogleMobileAds.Api;

namespace FIX.Zendano {
    public class AdManager : MonoBehaviour {
        public enum State {
            ENABLED,
            DISABLED_BY_PARAM,
            NOT_SUPPORTED,
        }

        public static AdManager Singleton = null;

		public State AdState;
		/// <summary>
		/// -1 leaves the choice open, 0 disables ads and any positive value enables them, unless
		/// ProgramConfig sets an override, which wins.
		/// </summary>
		public int OverrideAds = -1;
		public bool TestAds = true;

		protected AdConfig __adConfig;
		protected HashSet<AdPlacement> __managedAdSet = new HashSet<AdPlacement>();

		void Awake() {
			// A second instance, such as a copy in a newly loaded scene, destroys itself and
			// returns before it can register a scene handler.
			if(Singleton == null) {
				Singleton = this;
				DontDestroyOnLoad(gameObject);
			} else {
				Destroy(gameObject);
				return;
			}

			var overrideAdsFinal = default(bool?);

            if(ProgramConfig.Singleton.OverrideAds.HasValue) {
                overrideAdsFinal = ProgramConfig.Singleton.OverrideAds.Value;
            }else if(0 <= OverrideAds) {
                overrideAdsFinal = OverrideAds != 0;
            }
            if(ProgramConfig.Singleton.TestAds.HasValue) {
            	TestAds = ProgramConfig.Singleton.TestAds.Value;
            }

            // Only an explicit false disables ads; with no override at all the platform checks
            // below decide.
            if(overrideAdsFinal.HasValue && !overrideAdsFinal.Value) {
                AdState = State.DISABLED_BY_PARAM;
                gameObject.SetActive(false);
            }

            // This is false if the line above deactivated the object, so the platform checks and
            // SDK initialization are skipped.
            if(isActiveAndEnabled) {
                var killSelf = false;
                try {
                    if(ProgramConfig.Singleton.BatchMode)
                        throw new NotSupportedException("Batchmode not supported.");
                    if(Application.isEditor)
                        throw new NotSupportedException("Not supported in Editor.");

                    switch(Application.platform) {
                        case RuntimePlatform.Android:
                            __adConfig = ProgramConfig.GoogleMobileAds.Android;
                            break;
                        case RuntimePlatform.IPhonePlayer:
                            __adConfig = ProgramConfig.GoogleMobileAds.IOS;
                            break;
                        default:
                            throw new NotSupportedException("Unsupported platform.");
                     }

                     MobileAds.Initialize(__adConfig.AppID);
                } catch(NotSupportedException) {
                    killSelf = true;
                    AdState = State.NOT_SUPPORTED;
                } finally {
                    if(killSelf)
                        gameObject.SetActive(false);
                }
            }

            // Subscribed even when the object has been deactivated, so managed ads are still
            // cleared on scene change.
            SceneManager.activeSceneChanged += __onSceneChange;
		}

		public AdPlacement PlaceAd(IAdLayout l) {
			if(isActiveAndEnabled)
                return l.Place(__adConfig, __buildAdReq(), TestAds);
            else
                return null;
		}

		public AdPlacement PlaceManagedAd(IAdLayout l) {
			var p = PlaceAd(l);
			if(p != null)
				__managedAdSet.Add(p);
			return p;
		}

		public void ShowManageAds() {
			foreach(var p in __managedAdSet) {
				p.Show();
			}
		}

		public void ClearManagedAd() {
			foreach(var p in __managedAdSet) {
				p.Dispose();
			}
			__managedAdSet.Clear();
		}

		/// <summary>
		/// Managed placements are disposed and dropped on every scene change, so they never outlive
		/// the scene that placed them.
		/// </summary>
		protected void __onSceneChange(Scene arg0, Scene arg1) {
			ClearManagedAd();
		}

		protected AdRequest __buildAdReq() {
			var b = new AdRequest.Builder();
			return b
				.AddExtra("max_ad_content_rating", "G")
				.AddExtra("npa", AppSettings.Privacy.PersonalizedAds ? "0" : "1")
				.Build();
		}
    }
}
