/*
 * Handles a player's contact attacks on the peer where IsClient is false. Every 0.5 seconds
 * CoCalcRangeCheck scans a circle scaled by the owner's x scale and records, in a fixed pool of
 * storeLength slots, blocks the owner can beat plus non-player blocks it loses to. FixedUpdate
 * counts each slot's delay down. OnTriggerStay2D damages a recorded block only when the owner wins
 * and that slot's delay has run out, then resets the delay to AttackDelay. Items touched by the
 * trigger are activated regardless of slots.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace FIX.Zendano
{
    public class BaseAttackCtrl : MonoBehaviour
    {
        [Serializable]
        public class BaseAttackData
        {
            public BaseBlock block;
            /// <summary>
            /// Seconds left before this block can be hit again. It is counted down in FixedUpdate
            /// and clamped at zero.
            /// </summary>
            public float delay;
            /// <summary>
            /// Set true when the latest range scan found the block. Slots left false are emptied at
            /// the end of the scan.
            /// </summary>
            public bool isInRange;
        }

        private BasePlayer owner;
        public List<BaseAttackData> attackDataList = new List<BaseAttackData>();
        private Collider2D[] arrHitCollider;
        public LayerMask mask;
        /// <summary>
        /// Size of both the slot pool and the hit buffer. Loops index both by it after Awake, so it
        /// must not change later.
        /// </summary>
        public int storeLength = 25;
        /// <summary>
        /// Slot most recently filled. RemoveBlockInList swaps the emptied slot into this position.
        /// </summary>
        private int lastIndex;

        private void Awake()
        {
            owner = GetComponentInParent<BasePlayer>();

            // Slots are created once here, so the scan loops can index attackDataList from 0 to
            // storeLength - 1 directly.
            for (int i = 0; i < storeLength; i++)
            {
                attackDataList.Add(new BaseAttackData());
            }

            arrHitCollider = new Collider2D[storeLength];
        }

        /// <summary>
        /// The range scan runs only where IsClient is false.
        /// </summary>
        private void Start()
        {
            if (NetworkManagerController.IsClient)
            {
                return;
            }

            StartCoroutine(CoCalcRangeCheck());
        }

        private void OnDestroy()
        {
            StopAllCoroutines();

            if (attackDataList != null)
            {
                for (int i = 0; i < attackDataList.Count; i++)
                {
                    attackDataList[i].block = null;
                    attackDataList[i] = null;
                }

                attackDataList.Clear();
                attackDataList = null;
            }

            arrHitCollider = null;
        }

        private void FixedUpdate()
        {
            if (NetworkManagerController.IsClient)
            {
                return;
            }
            for (int i = 0; i < attackDataList.Count; i++)
            {

                if (attackDataList[i].block)
                {
                    if (attackDataList[i].delay > 0.0f)
                    {
                        attackDataList[i].delay -= Time.fixedDeltaTime;
                    }
                    else
                    {
                        attackDataList[i].delay = 0.0f;
                    }
                }
            }
        }

        private IEnumerator CoCalcRangeCheck()
        {
            BaseBlock block;
            BaseBlock playerBlock;

            while (owner)
            {
                // The overlap's return count is ignored, so the buffer is nulled first; null
                // entries mark the unused positions.
                for (int i = 0; i < storeLength; i++)
                {
                    arrHitCollider[i] = null;
                    attackDataList[i].isInRange = false;
                }

                // Radius is four times the owner's x scale, e.g. a scale of 1.5 gives 6 units.
                Physics2D.OverlapCircleNonAlloc(transform.position, owner.transform.localScale.x * 4, arrHitCollider, mask);

                block = null;
                playerBlock = null;
                for (int i = 0; i < storeLength; i++)
                {
                    if (arrHitCollider[i])
                    {
                        block = arrHitCollider[i].GetComponentInParent<BaseBlock>();
                        playerBlock = block as BasePlayer;
                        if (block)
                        {
                            if (owner == playerBlock)
                            {
                                continue;
                            }

                            EDualResult result = owner.CheckDual(block);

                            if (result == EDualResult.Draw)
                            {
                                continue;
                            }

                            // Blocks that beat the owner are kept only when they are not players,
                            // so OnTriggerStay2D can let them hit back through Attack.
                            if (result == EDualResult.Lose && playerBlock)
                            {
                                continue;
                            }

                            // A new block takes the first empty slot only if no slot already holds
                            // it; an existing entry is just marked in range again. When all slots
                            // are full, the block is not recorded.
                            for (int j = 0; j < storeLength; j++)
                            {
                                if (attackDataList[j].block == null && !attackDataList.Exists(data => data.block == block))
                                {
                                    lastIndex = j;
                                    attackDataList[j].block = block;
                                    attackDataList[j].isInRange = true;
                                    break;
                                }
                                else if (attackDataList[j].block == block)
                                {
                                    attackDataList[j].isInRange = true;
                                    break;
                                }
                            }
                        }
                    }
                }

                // Any block not seen this pass loses its slot and cooldown, so re-entering range
                // starts with no delay.
                for (int i = 0; i < storeLength; i++)
                {
                    if (!attackDataList[i].isInRange)
                    {
                        attackDataList[i].block = null;
                        attackDataList[i].delay = 0.0f;
                    }
                }

                yield return new WaitForSeconds(0.5f);
            }
        }

        /// <summary>
        /// Empties each slot holding targetBlock and swaps that slot object with the one at
        /// lastIndex. When the match is at lastIndex, the swap leaves it in place.
        /// </summary>
        public void RemoveBlockInList(BaseBlock targetBlock)
        {
            for (int i = 0; i < attackDataList.Count; i++)
            {
                if (attackDataList[i].block == targetBlock)
                {
                    BaseAttackData temp = attackDataList[lastIndex];
                    attackDataList[i].block = null;
                    attackDataList[i].delay = 0.0f;
                    attackDataList[i].isInRange = false;
                    attackDataList[lastIndex] = attackDataList[i];
                    attackDataList[i] = temp;
                }
            }
        }

        /// <summary>
        /// Called for each overlapping collider every physics step; a slot's delay limits how often
        /// damage lands.
        /// </summary>
        private void OnTriggerStay2D(Collider2D other)
        {
            if (NetworkManagerController.IsClient)
            {
                return;
            }

            BaseBlock blockComponent = other.GetComponentInParent<BaseBlock>();
            BasePlayer playerComponent = blockComponent as BasePlayer;

            if (playerComponent == owner)
            {
                return;
            }

            if (blockComponent)
            {
                if (blockComponent.IsDead)
                {
                    return;
                }

                for (int i = 0; i < attackDataList.Count; i++)
                {
                    if (attackDataList[i].block == blockComponent)
                    {
                        EDualResult result = owner.CheckDual(blockComponent);

                        // A non-player block that beats the owner strikes the owner. No delay is
                        // checked, so this happens on every stay callback.
                        if (playerComponent == null && result == EDualResult.Lose)
                        {
                            blockComponent.Attack(owner);
                        }

                        if (result == EDualResult.Win && attackDataList[i].delay <= 0.0f)
                        {
                            blockComponent.TakeDamage(owner, owner.Damage);
                            attackDataList[i].delay = owner.AttackDelay;
                        }
                    }
                }
            }

            // Item activation does not depend on slots or the duel result.
            BaseItem itemComponent = other.GetComponentInParent<BaseItem>();

            if (itemComponent)
            {
                itemComponent.Activate(owner);
            }
        }
    }
}
