/*
 * Launch scene that decides where the game starts. In release builds outside batch mode it counts
 * launches and, until first setup is recorded, runs the EU consent and service-region scenes one
 * after the other, waiting on each, then commits settings and goes to Tutorial; otherwise it goes
 * to Start.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

using System;
using System.Text;
using System.Security.Cryptography;
using System.Threading.Tasks;

using Snart;

using Amazon;


namespace FIX.Zendano {
	public class MainSceneManager : MonoBehaviour {
		public GameObject InProgressImage;

		async private void Awake() {
			var nextScene = "Start";

			if (ProgramConfig.Singleton.Env == EnvMode.Release && !ProgramConfig.Singleton.BatchMode) {
				try {
					// The count is kept as a string, e.g. "4" is read and "5" written back.
					var nbStart = UInt64.Parse(PlayerPrefs.GetString("FIX.Chanzio.NBStart", "0"));
					PlayerPrefs.SetString("FIX.Chanzio.NBStart", (nbStart + 1).ToString());

					if (!Boolean.Parse(PlayerPrefs.GetString("FIX.Chanzio.FirstSetup", false.ToString()))) {
						// begin euuser consent scene
						InProgressImage.SetActive(true);
						// An empty, unstarted task serves as a signal: the event handler runs it,
						// which completes it and resumes the await below.
						var t = new Task(() => { });
						Action<bool> onConsent = (v) => { t.RunSynchronously(); };
						EUUserConsentSceneManager.OnEUUserConsentChange += onConsent;

						var aop = Utils.AddOneScene("EUUserConsent");
						aop.completed += (ao) => {
							InProgressImage.SetActive(false);
						};
						await t;
						// Unsubscribed once the await resumes, so a later consent change does not
						// touch the finished task.
						EUUserConsentSceneManager.OnEUUserConsentChange -= onConsent;

						InProgressImage.SetActive(true);
						t = new Task(() => { });
						Action<RegionEndpoint> onRegion = (r) => { t.RunSynchronously(); };
						AppSettings.OnAWSRegionChange += onRegion;

						// begin service region selector scene
						aop = Utils.AddOneScene("ServiceRegionSelector");
						aop.completed += (ao) => {
							InProgressImage.SetActive(false);
						};
						await t;
						AppSettings.OnAWSRegionChange -= onRegion;

						InProgressImage.SetActive(true);

						AppSettings.Commit();

						PlayerPrefs.SetString("FIX.Chanzio.FirstSetup", true.ToString());

						nextScene = "Tutorial";
					}
				} catch (Exception e) {
					// Any failure is logged, and the game still loads nextScene, which is Start
					// unless setup completed.
					Debug.LogError(e.ToString());
				}
			}

			SceneManager.LoadSceneAsync(nextScene);
		}
	}
}
