/*
 * Keeps a singleton set in Awake that, once InitLocalPlayer runs, holds the local player's maximum
 * minus default visible range, plus a server-synced HalfCameraLimitRange.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
    public class AsyncDataManager : NetworkBehaviour
    {
        private static AsyncDataManager instance;
        public float diffVisibleRange;
        public static AsyncDataManager Instance => instance;
        private void Awake() => instance = this;
        public void InitLocalPlayer()
        {
            diffVisibleRange = DataManager.localPlayer.MaxVisibleRange - DataManager.localPlayer.DefaultVisibleRange;
        }

        [SyncVar]
        public Vector3 HalfCameraLimitRange;
    }
}
