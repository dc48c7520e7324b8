/*
 * Loads the GameUI scene additively at start, unless a network manager exists and this instance is
 * not a client; loadAsync then holds that operation.
 */
using UnityEngine;

namespace FIX.Zendano
{
    using UnityEngine.SceneManagement;
    using UnityEngine.Networking;

    public class UILoader : MonoBehaviour
    {
        public AsyncOperation loadAsync;

        private void Start()
        {
            if (!NetworkManager.singleton || NetworkManagerController.IsClient)
            {
                loadAsync = SceneManager.LoadSceneAsync("GameUI", LoadSceneMode.Additive);
            }
        }
    }
}
