using UnityEngine;

namespace FIX.Zendano
{
    public partial class CameraCtrl : MonoBehaviour
    {
        /// <summary>
        /// The camera's offset from the target it follows, and the rig's rotation added on top of
        /// the target's.
        /// </summary>
        public Vector3 camOffset;
        public Vector3 rigRotationOffset;
    }
}
