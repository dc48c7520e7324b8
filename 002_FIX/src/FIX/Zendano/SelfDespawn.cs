/*
 * Despawns a pooled particle two seconds after OnSpawned runs. If the object is despawned or
 * destroyed first, the pending despawn is cancelled, and nothing happens if SpawnManager.Instance
 * is missing.
 */
using UnityEngine;
using System.Collections;

namespace FIX.Zendano
{
    public class SelfDespawn : MonoBehaviour
    {
        public float delay = 2f;

        private void OnSpawned()
        {
            StartCoroutine(CoSelfDespawn());
        }
        
        private void OnDespawned()
        {
            StopAllCoroutines();
        }

        private void OnDestroy()
        {
            StopAllCoroutines();
        }

        IEnumerator CoSelfDespawn()
        {
            yield return new WaitForSeconds(2f);
            if (SpawnManager.Instance)
                SpawnManager.DespawnParticle(transform);
        }

    }
}
