/*
 * In-game menu scene whose buttons close it, open Settings, or fade to black and disconnect. It
 * also watches for a hidden ten-step left/right sequence, fed by on-screen buttons or arrow-key
 * releases, that swaps this menu for the GameDebug scene. After every step the input so far is
 * checked as a prefix of the expected sequence, and ten seconds without a step clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;
using System.Collections.Generic;

using DG.Tweening;

using Button = UnityEngine.UI.Button;


namespace FIX.Zendano {
	public class GameMenuManager : MonoBehaviour {
		public Image panelFade;
		/// <summary>
		/// true means a left step, false a right step.
		/// </summary>
		protected static List<bool> __DEBUG_COMBINATION__ = new List<bool>() {
			true, false, false, true, true, false, true, false, true, false
		};
		protected List<bool> __debugCombination = new List<bool>();
		public Selectable[] Interactibles = new Selectable[0];
		protected bool? __lastDebugKey;
		protected Coroutine __debugCombinationResetHandle;

		protected IEnumerator __debugCombinationReset() {
			yield return new WaitForSeconds(10f);
			__debugCombination.Clear();
		}

		private void Update() {
			bool? left;

			if (Input.GetKeyUp(KeyCode.LeftArrow)) {
				left = true;
			} else if (Input.GetKeyUp(KeyCode.RightArrow)) {
				left = false;
			} else {
				left = null;
			}

			if (left.HasValue) {
				if (left.Value) {
					OnBtnDbgLeft();
				} else {
					OnBtnDbgRight();
				}
			}
		}

		public void OnBtnDisconnect() {
			var nm = NetworkManagerController.Instance;

			ChanzioUtils.SetInteractible(Interactibles, false);
			panelFade.gameObject.SetActive(true);
			// Disconnecting waits for the 0.3 s fade so the screen is black before the scene
			// changes; with no NetworkManagerController the Main scene is loaded instead.
			panelFade.DOColor(Color.black, 0.3f).OnComplete(() => {
				if (nm) {
					nm.client.Disconnect();
					nm.StopClient();
				} else {
					SceneManager.LoadSceneAsync("Main");
				}
			});
		}

		public void OnBtnClose() {
			ChanzioUtils.SetInteractible(Interactibles, false);
			SceneManager.UnloadSceneAsync("GameMenu");
		}

		public void OnAppSettingsButton() {
			ChanzioUtils.SetInteractible(Interactibles, false);
			SceneManager.UnloadSceneAsync(gameObject.scene);
			Utils.AddOneScene("Settings");
		}

		public void OnBtnDbgLeft() {
			__debugCombination.Add(true);
			__onDebugCombinationKey();
		}

		public void OnBtnDbgRight() {
			__debugCombination.Add(false);
			__onDebugCombinationKey();
		}

		protected void __onDebugCombinationKey() {
			while (__debugCombination.Count > __DEBUG_COMBINATION__.Count) {
				__debugCombination.RemoveAt(0);
			}

			if (__debugCombinationResetHandle != null) {
				StopCoroutine(__debugCombinationResetHandle);
			}
			// Restarting the coroutine makes the ten-second timeout count from the latest step.
			__debugCombinationResetHandle = StartCoroutine(__debugCombinationReset());

			var match = true;
			for (int i = 0; i < __debugCombination.Count; i++) {
				if (__debugCombination[i] != __DEBUG_COMBINATION__[i]) {
					match = false;

					break;
				}
			}

			if (match) {
				if (__debugCombination.Count == __DEBUG_COMBINATION__.Count) {
					__onDebugCombinationMatch();

					__debugCombination.Clear();
				}
			} else {
				// The wrong step is discarded too: after left, right, left the buffer is emptied,
				// so that last left does not begin a new attempt.
				__debugCombination.Clear();
			}
		}

		protected void __onDebugCombinationMatch() {
			ChanzioUtils.SetInteractible(Interactibles, false);
			SceneManager.UnloadSceneAsync("GameMenu");
			Utils.AddOneScene("GameDebug");
		}
	}
}
