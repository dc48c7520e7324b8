/*
 * Settings dialog that shows and edits the stored volume, vibration and ad-consent settings. Awake
 * copies AppSettings into the controls and sets the localized labels. The volume sliders preview
 * changes live on the SoundManager, and OnOK writes the final values to both the SoundManager and
 * AppSettings before committing. The personalized-ads toggle is not saved here: the consent
 * scene's change event drives it.
 */
using Snart;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace FIX.Zendano {
	public class SettingsSceneManager : MonoBehaviour {
		public Selectable[] Interactibles = new Selectable[] { };
		public Slider MasterSlider;
		public Slider SFXSlider;
		public Slider BGMSlider;
		public Toggle VibrationToggle;
		public Toggle PersonalizedAdsToggle;
		public Toggle ProblemReportToggle;
		public Text OutputText;
		public Text MasterText;
		public Text SFXText;
		public Text BGMText;
		public Text VibrationToggleText;
		public Text PrivacyText;
		public Text PersonalizedAdsButtonText;
		public Text ProblemReportToggleText;
		public Text OKButtonText;
		
		void Awake() {
			this.MasterSlider.value = (float)AppSettings.MasterVolume;
			this.SFXSlider.value = (float)AppSettings.SFXVolume;
			this.BGMSlider.value = (float)AppSettings.BGMVolume;
			this.VibrationToggle.isOn = AppSettings.Vibration;
			this.PersonalizedAdsToggle.isOn = AppSettings.Privacy.PersonalizedAds;
			this.OutputText.text = DataManager.Locale.IDS_scene_Settings_output;
			this.MasterText.text = DataManager.Locale.IDS_scene_Settings_master;
			this.SFXText.text = DataManager.Locale.IDS_scene_Settings_sfx;
			this.BGMText.text = DataManager.Locale.IDS_scene_Settings_bgm;
			this.VibrationToggleText.text = DataManager.Locale.IDS_scene_Settings_vibration;
			this.PrivacyText.text = DataManager.Locale.IDS_scene_Settings_privacy;
			this.PersonalizedAdsButtonText.text = DataManager.Locale.IDS_scene_Settings_personalizedAds;
			this.ProblemReportToggleText.text = DataManager.Locale.IDS_scene_Settings_problemReport;
			this.OKButtonText.text = DataManager.Locale.IDS_common_dialogue_ok;
		}

		/// <summary>
		/// Subscribed only while enabled, and the handler is removed in OnDisable, so consent
		/// changes reach the toggle only while this dialog is active.
		/// </summary>
		void OnEnable() {
			EUUserConsentSceneManager.OnEUUserConsentChange += this.OnEUUserConsentChange;
		}

		void OnDisable() {
			EUUserConsentSceneManager.OnEUUserConsentChange -= this.OnEUUserConsentChange;
		}
		
		public void OnOK() {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			// The unload is asynchronous, so the sliders and toggle can still be read in the rest
			// of this call.
			SceneManager.UnloadSceneAsync(this.gameObject.scene);
			// SoundManager.Instance may be absent; AppSettings is written and committed either
			// way.
			if(SoundManager.Instance != null) {
				SoundManager.Instance.MasterVolume = this.MasterSlider.value;
				SoundManager.Instance.SFXVolume = this.SFXSlider.value;
				SoundManager.Instance.BGMVolume = this.BGMSlider.value;
			}
			AppSettings.MasterVolume = MasterSlider.value;
			AppSettings.SFXVolume = SFXSlider.value;
			AppSettings.BGMVolume = BGMSlider.value;
			AppSettings.Vibration = this.VibrationToggle.isOn;
			AppSettings.Commit();
		}
		
		/// <summary>
		/// Live preview only; AppSettings is not touched until OnOK.
		/// </summary>
		public void OnMasterVolumeChanged() {
			if(SoundManager.Instance != null) {
				SoundManager.Instance.MasterVolume = this.MasterSlider.value;
			}
		}
		
		public void OnSFXVolumeChanged() {
			if(SoundManager.Instance != null) {
				SoundManager.Instance.SFXVolume = this.SFXSlider.value;
			}
		}
		
		public void OnBGMVolumeChanged() {
			if(SoundManager.Instance != null) {
				SoundManager.Instance.BGMVolume = this.BGMSlider.value;
			}
		}

		/// <summary>
		/// Opens the consent scene instead of flipping the setting here; the result comes back
		/// through OnEUUserConsentChange.
		/// </summary>
		public void OnPersonalizedAdsToggle() {
			Utils.AddOneScene("EUUserConsent");
		}

		protected void OnEUUserConsentChange(bool v) {
			this.PersonalizedAdsToggle.isOn = v;
		}
	}
}
