/*
 * Shows the EU consent question in the current locale and reports the answer through
 * OnEUUserConsentChange before unloading its own scene. The event's built-in handler stores the
 * answer in the personalized-ads privacy setting, and any added subscribers also hear it.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FIX.Zendano {
    public class EUUserConsentSceneManager : MonoBehaviour {
        public Text TitleText;
        public Text BanterText;
        public Text QuestionText;
        public Text BodyText;
        public Text LearnMoreButtonText;
        public Text YesButtonText;
        public Text NoButtonText;
        public Selectable[] Interactibles = new Selectable[0];

        /// <summary>
        /// Starts with a handler that saves the choice, so the setting is written even with no
        /// other subscribers.
        /// </summary>
        public static event Action<bool> OnEUUserConsentChange = v => {
            AppSettings.Privacy.PersonalizedAds = v;
        };

        /// <summary>
        /// Reads all labels from DataManager.Locale, so a locale must have been picked in Init.
        /// </summary>
        void Awake() {
            TitleText.text = DataManager.Locale.IDS_scene_EUUserConsent_title;
            BanterText.text = DataManager.Locale.IDS_scene_EUUserConsent_banter;
            QuestionText.text = DataManager.Locale.IDS_scene_EUUserConsent_question;
            BodyText.text = DataManager.Locale.IDS_scene_EUUserConsent_body;
            LearnMoreButtonText.text = DataManager.Locale.IDS_scene_EUUserConsent_learnMore;
            YesButtonText.text = DataManager.Locale.IDS_common_dialogue_yes;
            NoButtonText.text = DataManager.Locale.IDS_common_dialogue_no;
        }

        /// <summary>
        /// Opens the privacy policy page in the system browser.
        /// </summary>
        public void OnLearnMoreButton() {
            Application.OpenURL("https://static.cdn.example/chanzio/privacy/index.html#EUUserConsentPolicy");
        }

        public void OnYesButton() {
            // Turns the controls off first so a second press can't raise the event again while the
            // scene unloads.
            ChanzioUtils.SetInteractible(Interactibles, false);
            OnEUUserConsentChange(true);
            SceneManager.UnloadSceneAsync(gameObject.scene);
        }

        public void OnNoButton() {
            ChanzioUtils.SetInteractible(Interactibles, false);
            OnEUUserConsentChange(false);
            SceneManager.UnloadSceneAsync(gameObject.scene);
        }
    }
}
