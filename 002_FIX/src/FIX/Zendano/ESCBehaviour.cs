/*
 * Runs OnESCKey when Escape is pressed. It can be switched off on listed platforms, and by default
 * only fires while its scene is the active one. ApplicationQuit and UnloadScene are ready-made
 * targets for that event.
 */
using UnityEngine;
using UnityEngine.Events;

namespace FIX.Zendano {
    public class ESCBehaviour : MonoBehaviour {
        public int ExitCode = 0;
        public UnityEvent OnESCKey;
        public RuntimePlatform[] IgnoredPlatforms = new RuntimePlatform[0];
        public bool OnlyOnActiveScene = true;

        /// <summary>
        /// Disabling the component on an ignored platform stops Update, so Escape does nothing
        /// there. A null list keeps the current enabled state.
        /// </summary>
        void Awake() {
            if (IgnoredPlatforms != null) {
                var platform = Application.platform;
                var should_enabled = enabled;
                foreach (var ign_platform in IgnoredPlatforms) {
                    if (platform == ign_platform) {
                        should_enabled = false;
                        break;
                    }
                }
                enabled = should_enabled;
            }
        }

        void Update() {
            // GetKeyDown is true only on the frame the key goes down, so a held key fires once.
            if (Input.GetKeyDown(KeyCode.Escape)) {
                if (OnlyOnActiveScene) {
                    // With several scenes loaded, only the handler in the active scene responds.
                    if (UnityEngine.SceneManagement.SceneManager.GetActiveScene() != gameObject.scene)
                        return;
                }
                OnESCKey.Invoke();
            }
        }

        public void ApplicationQuit() {
            // The exit code is set before Application.Quit so the process ends with it.
            System.Environment.ExitCode = ExitCode;
            Application.Quit();
        }

        public void UnloadScene() {
            UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(gameObject.scene);
        }
    }//End of class: ESCBehaviour
}//End of namespace: FIX.Chanzio
