/*
 * Makes the camera follow the local player and eases its orthographic size toward the player's
 * visible range. Init runs once and picks a local networked player, then DataManager.localPlayer,
 * which overrides the first because it runs second. It snaps the size, starts zoom and follow, and
 * listens for visible range changes. FixedUpdate then lerps the position and the size on each step
 * unless the camera is cinematic or has no target. Fade and shake helpers return DOTween tweeners.
 */
using DG.Tweening;
using Sirenix.OdinInspector;
using UnityEngine;

namespace FIX.Zendano
{
    public partial class CameraCtrl : MonoBehaviour
    {
        public Transform target;          // 대상이 되는 오브젝트의 트랜스폼

        [HideInInspector]
        public Camera mainCam;
        public SpriteRenderer fadePanel;

        public float duration = 1f;

        public bool isCinematic = false;

        // Follow 관련
        private bool isInitDone = false;
        public bool isFollowRotate = false;
        public float followFactor = 0.1f;        
        [HideInInspector]
        public Vector3 beforePosition = Vector3.zero;
        [HideInInspector]
        public Vector3 beforeCamOffset = Vector3.zero;

        private Transform followTarget;
        private float followDuration;

        // Zoom 관련
        private bool isZooming;
        public float zoomFactor = 0.1f;
        private float zoomDuration;
        public float targetOrthoSize;
        private float beforeOrthoSize;

        void Awake()
        {
            mainCam = Camera.main;
            DataManager.cameraCtrl = this;
        }

        /// <summary>
        /// isInitDone turns repeat calls into no-ops.
        /// </summary>
        public void Init()
        {
            if (isInitDone)
                return;

            isInitDone = true;

            var networkPlayers = GameObject.FindObjectsOfType<NetworkPlayer>();

            foreach (var player in networkPlayers)
            {
                if (player.isLocalPlayer)
                {
                    target = player.transform;
                    mainCam.orthographicSize = player.basePlayer.VisibleRange;
                    // The size has just been set to this value, so Zoom snaps to it on its first
                    // step.
                    BeginZoom(targetOrthoSize = player.basePlayer.VisibleRange);
					
                    Vector3 pos = new Vector3(player.transform.position.x, player.transform.position.y, -20);
					// pos only places the camera at the start, at the player's x and y with z -20;
					// Follow later adds the camOffset field, not this value.
					BeginFollow(target, pos, rigRotationOffset);
                }
            }

			if (DataManager.localPlayer)
			{
				BasePlayer freePlayer = DataManager.localPlayer;
				target = freePlayer.transform;
                mainCam.orthographicSize = freePlayer.VisibleRange;
                BeginZoom(targetOrthoSize = freePlayer.VisibleRange);
					
                Vector3 pos = new Vector3 (freePlayer.transform.position.x, freePlayer.transform.position.y, -20);
                BeginFollow(target, pos, rigRotationOffset);
                
                // A range change only retargets the size, which Zoom then eases toward.
                freePlayer.EventChangeVisibleRange += OnChangeVisibleRange;
			}
		}

        public void OnChangeVisibleRange(float visibleRange)
        {
            targetOrthoSize = visibleRange;
		}


        [Button(ButtonSizes.Small)]
        public void BeginZoomPlayer()
        {
            BeginZoom(20);
        }

        [Button(ButtonSizes.Small)]
        public void StopZoomPlayer()
        {
            StopZoom();
        }

        [Button(ButtonSizes.Small)]
        public void BeginFollowPlayer()
        {
            BeginFollow(target, camOffset, rigRotationOffset);
        }

        [Button(ButtonSizes.Small)]
        public void EndFollowPlayer()
        {
            EndFollow();
        }

        void LateUpdate()
        {
        }

        void FixedUpdate()
        {
            if (isCinematic)
                return;

            if (target == null)
                return;

            Follow();
            Zoom();
        }

        /// <summary>
        /// The default duration of 10,000,000 seconds keeps following going in practice.
        /// beforePosition saves the prior world position for EndFollow to return to.
        /// </summary>
        private void BeginFollow(Transform target , Vector3 camOffset, Vector3 rigRotationOffset, float duration = 10000000)
        {
            beforePosition = transform.position;
            transform.position = camOffset;

            // FollowMode 설정
            followTarget = target;
            followDuration = duration;

            transform.localPosition = camOffset;
        }

        private void EndFollow()
        {
            // A negative duration and a null target make Follow return early from then on.
            followDuration = -1;
            followTarget = null;
            // The camera tweens back to the saved offset and position over one second.
            transform.DOLocalMove(beforeCamOffset, 1f);
            transform.DOMove(beforePosition, 1f);
        }

        private void Follow()
        {
            if (followTarget == null)
            {
                return;
            }

            if (followDuration < 0)
            {
                EndFollow();
                return;
            }

            // Inside FixedUpdate, Time.deltaTime is the fixed timestep.
            followDuration -= Time.deltaTime;

            // 카메라 위치를 타겟을 천천히 따라다니도록 보간한다.
            Vector3 targetPos = target.position + camOffset;
            // A constant factor moves a fixed share of the remaining gap on each step: with
            // followFactor 0.1 the camera covers 10% per physics step. The target field is used
            // here, not followTarget.
            transform.position = Vector3.Lerp(transform.position, targetPos, followFactor);
           

            if (isFollowRotate)
            {
                // 카메라 회전 보간 없이 즉시 타겟 방향으로.
                transform.rotation = target.rotation;
                transform.localRotation = Quaternion.Euler(transform.localRotation.eulerAngles + rigRotationOffset);
            }
        }


        /// <summary>
        /// beforeOrthoSize is kept for StopZoom. Zoom never counts zoomDuration down, so zooming
        /// ends only when StopZoom is called.
        /// </summary>
        private void BeginZoom(float orthoSize, float duration = 10000000, float delay = 0)
        {
            beforeOrthoSize = mainCam.orthographicSize;

            zoomDuration = duration;
            targetOrthoSize = orthoSize;
            isZooming = true;
        }

        private void StopZoom()
        {
            isZooming = false;
            zoomDuration = -1;
            mainCam.DOOrthoSize(beforeOrthoSize, 1f);
        }

        private void Zoom()
        {
            if (!isZooming)
                return;

            if (zoomDuration < 0)
            {
                StopZoom();
                return;
            }

            // Within 0.05 of the target, from either side, the size snaps to it.
            if(Mathf.Abs(mainCam.orthographicSize - targetOrthoSize) < 0.05f)
            {
                mainCam.orthographicSize = targetOrthoSize;
                return;
            }

			// Size 10 with target 20 and factor 0.1 goes to 11, then 11.9, and so on until it is
			// within 0.05 and snaps.
			mainCam.orthographicSize = Mathf.Lerp(mainCam.orthographicSize, targetOrthoSize, zoomFactor);
		}


		/// <summary>
		/// FadeIn tweens the panel to transparent and FadeOut to opaque; both keep the panel's RGB.
		/// </summary>
		public Tweener FadeIn(float duration)
		{
			Color color = fadePanel.color;
			color.a = 0f;
			return fadePanel.DOColor(color, duration);
		}

		public Tweener FadeOut(float duration)
		{
			Color color = fadePanel.color;
			color.a = 1f;
			return fadePanel.DOColor(color, duration);
		}

		public Tweener ShakeCamera()
		{
			// Killing the transform's tweens first means a shake cuts off a running EndFollow
			// return tween.
			transform.DOKill();
			return transform.DOShakePosition(0.3f, 1, 10, 90f, false, true);
        }
    }
}
