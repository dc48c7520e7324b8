/*
 * Each LateUpdate sets this object's rotation outright from rotAngle on the enabled axes, in local
 * or world space. UITargetter keeps rotAngle updated.
 */
using UnityEngine;

namespace FIX.Zendano
{
    public class UIRotator : MonoBehaviour
    {
        public bool isLocalRotate = true;

        public bool isXRotate;
        public bool isYRotate;
        public bool isZRotate = true;

        public float rotAngle;
        private Vector3 rotVector = Vector3.zero;

        private void LateUpdate()
        {
            // The rotation is absolute, not added each frame: with rotAngle 45 and only Z enabled,
            // the result is Euler(0, 0, 45) on every frame.
            rotVector = new Vector3(isXRotate ? rotAngle : 0f, isYRotate ? rotAngle : 0f, isZRotate ? rotAngle : 0f);
            if (isLocalRotate)
                this.transform.localRotation = Quaternion.Euler(rotVector);
            else
                this.transform.rotation = Quaternion.Euler(rotVector);
        }
    }
}
