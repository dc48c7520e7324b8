#define SERVER_DEBUG


#if SERVER_DEBUG

using Sirenix.OdinInspector;
using UnityEngine;

namespace FIX.Zendano
{
    public class ServerDebugger : MonoBehaviour
    {
        public string DevToken;

        [Button(ButtonSizes.Small)]
        public void UpdateToken()
        {
            DataManager.DevToken = DevToken;
        }

        [Button(ButtonSizes.Small)]
        public void ResetToken()
        {
            DataManager.DevToken = null;
            DevToken = string.Empty;
        }
    }
}
#endif
