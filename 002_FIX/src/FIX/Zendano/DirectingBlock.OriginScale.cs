using UnityEngine;

namespace FIX.Zendano
{
    public partial class DirectingBlock : MonoBehaviour
    {
        /// <summary>
        /// The model's scale before it pulses.
        /// </summary>
        private Vector3 originScale;
    }
}
