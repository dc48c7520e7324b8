/*
 * Help screen: Awake fills its labels from the current locale, and the buttons start the tutorial,
 * close this scene, or open an external link.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Threading.Tasks;

using Button = UnityEngine.UI.Button;


namespace FIX.Zendano {
	public class HelpSceneManager : MonoBehaviour {
		public Text TitleText;
		public Text TutorialButtonText;
		public Text SendFeedbackButtonText;
		public Text PrivacyPolicyButtonText;
		public Text OKButtonText;
		public Selectable[] Interactibles;

		private void Awake() {
			this.TitleText.text = DataManager.Locale.IDS_scene_Help_title;
			this.TutorialButtonText.text = DataManager.Locale.IDS_scene_Help_tutorial;
			this.SendFeedbackButtonText.text = DataManager.Locale.IDS_scene_Help_sendFeedback;
			this.PrivacyPolicyButtonText.text = DataManager.Locale.IDS_scene_Help_privacyPolicy;
			this.OKButtonText.text = DataManager.Locale.IDS_common_dialogue_ok;
		}

		public void OnTutorialButton() {
			ChanzioUtils.SetInteractible(Interactibles, false);
			// Loaded in single mode, so this replaces the open scenes rather than adding to them.
			SceneManager.LoadSceneAsync("Tutorial");
		}

		public async void OnSendFeedbackButton() {
			await __openUrl("mailto:feedback@studio.example");
		}

		public async void OnPrivacyPolicyButton() {
			await __openUrl("https://static.studio.example/chanzio/privacy/index.html");
		}

		public void OnOK() {
			ChanzioUtils.SetInteractible(Interactibles, false);
			SceneManager.UnloadSceneAsync(gameObject.scene);
		}

		/// <summary>
		/// Controls stay disabled for one second after the link opens, so repeated taps in that
		/// window cannot open it again; the async void handlers above let button callbacks await
		/// this.
		/// </summary>
		protected async Task __openUrl(string url) {
			ChanzioUtils.SetInteractible(this.Interactibles, false);
			Application.OpenURL(url);
			await Task.Delay(TimeSpan.FromSeconds(1));
			ChanzioUtils.SetInteractible(this.Interactibles, true);
		}
	}
}
