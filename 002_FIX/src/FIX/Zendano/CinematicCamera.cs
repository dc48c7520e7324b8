/*
 * Moves the camera around without end. Each pass tweens it toward a random point 8 units from the
 * origin in x and y, at z -10, and the coroutine waits for that tween to complete before picking
 * the next point. OnDestroy kills the current tween and stops the coroutine.
 */
using UnityEngine;
using DG.Tweening;
using System.Collections;

namespace FIX.Zendano
{
    public class CinematicCamera : MonoBehaviour
    {
        private Tweener tweenCameraMove;

		private void Start()
		{
            StartCoroutine(CoCinematicCameraMove());
        }

        IEnumerator CoCinematicCameraMove()
        {
            while (true)
            {
                // 시네마틱 카메라 랜덤 움직임
                bool isMoving = true;

				Vector3 randomForce = new Vector3(Random.Range(-1f, 1f), Random.Range(-1f, 1f), 0.0f);
				// Normalising first puts each destination exactly 8 units from the origin, unless
				// both random parts are zero.
				randomForce.Normalize();
                randomForce = randomForce * 8;
				randomForce.z = -10f;

				tweenCameraMove =
					transform.DOMove(randomForce, 1f)
					.SetSpeedBased().SetEase(Ease.Linear).OnComplete(() => { isMoving = false; });

				yield return new WaitWhile(() => { return isMoving; });
            }
        }

        private void OnDestroy()
        {
            if (tweenCameraMove != null)
            {
                tweenCameraMove.Kill();
                tweenCameraMove = null;
            }

            StopAllCoroutines();
        }
    }
}
