/*
 * Deactivates its GameObject when an animation event calls OnAnimEnd.
 */
using UnityEngine;

namespace FIX.Zendano {
    public class AnimEventListener : MonoBehaviour {
        public void OnAnimEnd() {
            gameObject.SetActive(false);
        }
    }
}
