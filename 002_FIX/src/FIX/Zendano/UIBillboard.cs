/*
 * Resets world rotation every LateUpdate so the element stays unrotated whatever its parents do.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FIX.Zendano
{
    public class UIBillboard : MonoBehaviour
    {
        private void LateUpdate()
        {
            transform.rotation = Quaternion.identity;
        }
    }
}
