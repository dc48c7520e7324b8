/*
 * Drives a targeting marker. Awake caches every child UIRotator and the first child, and Start
 * then hides that child and clears IsTargetting. Each frame, every cached rotator gets
 * targetRotAngle. SetImgTargetterShape picks a shape sprite from UIManager and, when a target
 * exists, fades the image toward a color from ColorChangerManager.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace FIX.Zendano
{
    public class UITargetter : MonoBehaviour
    {
        private bool isTargetting = true;
        public bool IsTargetting
        {
            get { return isTargetting; }
            set { isTargetting = value; }
        }

        public GameObject targetterObject;

        public BasePlayer targetPlayer;
        public Image imgTargetter;

        private UIRotator[] arrRotator;
        public float targetRotAngle;

        private void Awake()
        {
            arrRotator = GetComponentsInChildren<UIRotator>();
            // Needs at least one child, because GetChild(0) throws when there is none. Whatever
            // the Inspector assigned to targetterObject is replaced by the first child.
            targetterObject = transform.GetChild(0).gameObject;
        }

        private void Start()
        {
            targetterObject.SetActive(false);

            IsTargetting = false;
        }

        private void LateUpdate()
        {
            // Runs in LateUpdate, as UIRotator does, so whether a rotator applies this frame's
            // angle or last frame's depends on script execution order.
            for (int i = 0; i < arrRotator.Length; i++)
            {
                arrRotator[i].rotAngle = targetRotAngle;
            }
        }

        public void SetImgTargetterShape(EShapeType shapeType)
        {
            // Any other value, None included, keeps the current sprite.
            switch (shapeType)
            {
                case EShapeType.Triangle:
                    imgTargetter.sprite = UIManager.Instance.sprTriangle;
                    break;
                case EShapeType.Square:
                    imgTargetter.sprite = UIManager.Instance.sprSquare;
                    break;
                case EShapeType.Pentagon:
                    imgTargetter.sprite = UIManager.Instance.sprPentagon;
                    break;
            }

            // The color is chosen from the local player's shape and the target's shape, then drawn
            // at 0.7 alpha. DOKill stops any running tween on the image, so repeated calls do not
            // stack competing fades.
            if (targetPlayer)
            {
                Color col = ColorChangerManager.Instance.ChoiceColor(true, DataManager.localPlayer.ShapeType, targetPlayer.ShapeType);
                
                col.a = 0.7f;
                imgTargetter.DOKill();
                imgTargetter.DOColor(col, 0.3f);
            }
        }
    }
}
