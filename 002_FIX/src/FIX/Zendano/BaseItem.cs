/*
 * A pickup item that registers itself with ItemContainer, grows in from zero scale, and applies a
 * health or experience effect to a player when activated. Activation, collision pushes and the
 * timed self-destruct run only on the server or offline. Every scale change goes through
 * DOChangeScale, which keeps at most one scale tween alive. On destroy it unregisters itself and
 * drops all event subscribers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;
using Sirenix.OdinInspector;

namespace FIX.Zendano
{
    public class BaseItem : MonoBehaviour
    {
        public float OriginScale
        {
            get
            {
                return originScale;
            }
            // The tween and event fire before the field is stored, so a handler reading
            // OriginScale still sees the previous value.
            set
            {
                DOChangeScale(value);
                EventChangeOriginScale.Invoke(value);

                originScale = value;
            }
        }
        public float Value
        {
            get
            {
                return value;
            }
            // Handlers run before the assignment, so reading Value inside them returns the old
            // value.
            set
            {
                EventChangeValue.Invoke(value);
                
                this.value = value;
            }
        }

        [NonSerialized] public NetworkItem networkItem;

        public EItemType itemType = EItemType.None;    

        public float selfDestoryDelay = 2f;

        public Rigidbody2D rigidbody;

        // 이벤트 ---------------------
        public Action<float> EventChangeOriginScale;
        public Action<float> EventChangeValue;
        public Action<BaseItem> EventUseItem;
        public Action<BaseItem> EventSelfDestroy;
        // ---------------------------
        
        public bool isSelfDestory;
        [SerializeField]
        private float originScale = 1f;
        [SerializeField]
        private float value;

        [NonSerialized] public CircleCollider2D mainCollider;
        [NonSerialized, HideInInspector]
        public Tweener mainScaleTweener;
        
        private void Awake()
        {
            mainCollider = GetComponent<CircleCollider2D>();

            // Empty handlers keep each delegate non-null, so the Invoke calls work even when
            // nothing has subscribed.
            EventChangeOriginScale += (f) => { };
            EventChangeValue += (f) => { };
            EventUseItem += (i) => { };
            EventSelfDestroy += (i) => { };

            // Without a NetworkManager, networkItem stays null.
            if (NetworkManager.singleton)
            {
                networkItem = GetComponentInParent<NetworkItem>();
            }
        }

        private void Start()
        {
            ItemContainer.AddItem(this);

            // Starting at zero makes the item pop in to originScale over the 0.2 second tween.
            transform.localScale = Vector3.zero;
            DOChangeScale(originScale);

            // The timer runs only offline (no NetworkManager) or on the server.
            if (NetworkManager.singleton == null || NetworkManagerController.IsServer) {
                if (isSelfDestory) {
                    StartCoroutine(CoSelfDestroy());
                }
            }
        }

        /// <summary>
        /// After the delay, the item shrinks over 0.2 seconds and listeners are notified. The
        /// object is destroyed 2 seconds later, which leaves time for the shrink to play.
        /// </summary>
        IEnumerator CoSelfDestroy()
        {
            yield return new WaitForSeconds(selfDestoryDelay);
            DOChangeScale(0f);

            EventSelfDestroy.Invoke(this);

            Destroy(gameObject, 2f);
        }

        /// <summary>
        /// targetPlayer에게 작용합니다.
        /// </summary>
        public void Activate(BasePlayer targetPlayer)
        {
            // Server only
            if (NetworkManagerController.IsClient) {
                return;
            }

            // The item's value is read by type: a heal amount for a HealthPack, or experience
            // truncated to an int, so 2.7 gives 2.
            switch (itemType)
            {
                case EItemType.HealthPack:
                    targetPlayer.Heal(value, targetPlayer.healFactor);
                    targetPlayer.SpawnParticle((int)EParticleType.Eat, transform.position);
                    break;

                case EItemType.ExperiencePoint:
                    targetPlayer.experience.AddExp((int)value);
                    targetPlayer.SpawnParticle((int)EParticleType.Eat, transform.position);
                    break;

                case EItemType.None:
                default:
                    break;
            }

            DOChangeScale(0f);
            // With the collider off, the item makes no further contacts during the 1 second before
            // destruction.
            mainCollider.enabled = false;
            EventUseItem.Invoke(this);
            Destroy(gameObject, 1f);
        }

        public virtual void OnCollisionEnter2D(Collision2D collision)
        {
            // Server only
            if (NetworkManagerController.IsClient) {
                return;
            }

            BaseBlock baseBlock = collision.collider.GetComponentInParent<BaseBlock>();
            BaseItem baseItem = null;

            // Blocks take precedence, and only one impulse is applied per contact.
            if (baseBlock != null)
            {
                // The impulse points from the block's centre to the item, scaled by 1.5. For
                // example, an item at (2,0) and a block at (0,0) give an impulse of (3,0).
                rigidbody.AddForce((transform.position - baseBlock.transform.position) * 1.5f, ForceMode2D.Impulse);
            }
            else
            {
                baseItem = collision.collider.GetComponentInParent<BaseItem>();
                if (baseItem != null)
                {
                    // A collision with another item pushes with a factor of 1, weaker than the
                    // push from a block.
                    rigidbody.AddForce((transform.position - baseItem.transform.position) * 1f, ForceMode2D.Impulse);
                }
            }
        }

        private void OnDestroy()
        {
            ItemContainer.RemoveItem(this);

            StopAllCoroutines();
            
            EventChangeOriginScale = null;
            EventChangeValue = null;
            EventUseItem = null;
            EventSelfDestroy = null;
        }

        public void DOChangeScale(float targetScale)
        {
            if (mainScaleTweener != null)
            {
                // Killing the running tween lets the new tween start from the current scale
                // instead of fighting the old one.
                mainScaleTweener.Kill();
            }
            
            mainScaleTweener = transform.DOScale(targetScale, 0.2f).OnComplete(
                () => {
                    // Unity's null check skips the reset if the object was destroyed before the
                    // tween completed.
                    if (this != null) {
                        mainScaleTweener = null; 
                    }
                }
            );

        }

        /// <summary>
        /// The collider is re-enabled after the delay only if this component still exists.
        /// </summary>
        public void DelayActiveCollision(float delay)
        {
            mainCollider.enabled = false;
            DOVirtual.DelayedCall(delay, () => {
                if (this != null) {
                    mainCollider.enabled = true;
                };
                
            });
        }
    }
}
