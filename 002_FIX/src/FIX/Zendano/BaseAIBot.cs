/*
 * Drives a computer-controlled player. CoStart sets up visuals on clients and offline; when
 * IsClient is false it also assigns name and battle code, pushes neighbours away and starts the AI
 * loop. CoAIProcess re-decides every 1.5 to 2 seconds: it scans nearby colliders, chooses aiState,
 * targetBlock, targetItem and destDirection, and may start a boost or the skill. FixedUpdate reads
 * those fields every physics step to steer curDirection, push the rigidbody and drain or refill
 * the boost gauge. CoCheckBoost ends a boost when the gauge runs low or EndBoost raises
 * isEndBoost.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
    public class BaseAIBot : BasePlayer
    {
        public struct AIBlockContainer
        {
            private BaseBlock block;
            private int distance;
        }

        public List<BaseItem> watchingItemList = new List<BaseItem>();
        public List<BaseBlock> watchingBlockList = new List<BaseBlock>();
        /// <summary>
        /// Radius of the overlap scan in CoAIProcess. Only colliders on watchMask count, and at
        /// most three are collected per scan.
        /// </summary>
        public float watchRadius = 15.0f;
        public BaseItem targetItem;
        public BaseBlock targetBlock;
        public LayerMask watchMask;
        public EAIState aiState;
        private bool isEndBoost;
        private Vector2 destDirection;
        private Vector2 curDirection;
        /// <summary>
        /// Shared by all bots: each CoAIProcess adds 0.05 before its first wait, so bots spawned
        /// together start staggered, e.g. 1.10 s, 1.15 s, 1.20 s. It wraps back to 0.05 once above
        /// 0.5.
        /// </summary>
        private static float initialDelayTick = 0.05f;

        /// <summary>
        /// The visual setup runs on clients and offline. Only when IsClient is false does the
        /// coroutine go on to assign identity, push neighbours and start the AI.
        /// </summary>
        protected override IEnumerator CoStart()
        {
            PlayerState = EPlayerState.Prepare;

            // With no NetworkManager the game is offline, so event registration and scaling happen
            // here directly.
            if (NetworkManager.singleton)
            {
                if (NetworkManagerController.IsClient)
                {
                    RegisterPlayerEvent();
                    DOChangeScale(GetScaleByType(ScaleType));
                }
            }
            else
            {
                RegisterPlayerEvent();
                DOChangeScale(GetScaleByType(ScaleType));
            }

            // When IsClient is true the coroutine ends here, and everything below is skipped on
            // that peer.
            if (NetworkManagerController.IsClient)
            {
                yield break;
            }

            else
            {
                if (BaseGameManager.Instance)
                {
                    BattleCode = BaseGameManager.Instance.GetBattleCode();
                    // The generated name is also written to networkPlayer.networkUserName.
                    string nick = UserName = BaseGameManager.Instance.GenerateBotName();
                    networkPlayer.networkUserName = nick;
                }
                else
                {
                    BattleCode = 0;
                    UserName = "bot";
                }
            }

            PlayerState = EPlayerState.Prepare;
            // Skipped in the tutorial. Every collider with a rigidbody within radius 6 gets an
            // impulse of strength 3, directed away from the bot's position.
            if (TutorialManager.Instance == null)
            {
                //생성시 주변 친구들 밀어내기
                Collider2D[] colliders = Physics2D.OverlapCircleAll(transform.position, 6);
                foreach (Collider2D col in colliders)
                {
                    if (col.attachedRigidbody)
                    {
                        col.attachedRigidbody.AddForce((col.transform.position - transform.position).normalized * 3, ForceMode2D.Impulse);
                    }
                }
            }

            // The AI loop runs on the server, and always when there is no NetworkManager.
            if (!NetworkManager.singleton || NetworkManagerController.IsServer)
            {
                StartCoroutine(CoAIProcess());
            }
            SpawnParticle((int)EParticleType.Appear, transform.position);

            // Random.Range with int arguments excludes the upper bound, so a shapeless bot gets
            // enum value 0, 1 or 2.
            if (ShapeType == EShapeType.None)
            {
                ShapeType = (EShapeType)Random.Range(0, 3);
            }

            // In the tutorial the bot stays in Prepare. That keeps CoAIProcess waiting and
            // FixedUpdate returning early until other code changes the state.
            if (TutorialManager.Instance == null)
            {
                PlayerState = EPlayerState.Idle;
            }
            DOChangeScale(GetScaleByType(ScaleType));

            if (BaseGameManager.Instance != null)
            {
                BaseGameManager.Instance.AddPlayer(this);
            }
        }


        /// <summary>
        /// The sorted list orders candidates by distance, so the nearest block is judged first. The
        /// three-slot collider buffer caps how much each scan sees.
        /// </summary>
        private IEnumerator CoAIProcess()
        {
            SortedList<float, BaseBlock> layList = new SortedList<float, BaseBlock>();
            Collider2D[] localColliders = new Collider2D[3];

            initialDelayTick += 0.05f;
            yield return new WaitForSeconds(1 + initialDelayTick);
            if (initialDelayTick > 0.5f)
            {
                initialDelayTick = 0.05f;
            }

            Vector2 halfScale = DataManager.R.halfFieldScale;

            // Holds until the bot leaves Prepare.
            yield return new WaitWhile(() => PlayerState == EPlayerState.Prepare);

            while (true)
            {
                EDualResult dualResult = EDualResult.None;

                // Any boost still running is flagged to stop at the start of each pass, so a boost
                // begun in one pass ends about one interval later.
                if (PlayerState == EPlayerState.Boost)
                {
                    EndBoost();
                }

                // Outside the field bounds (halfFieldScale on each side of the origin) the bot
                // switches to Coner and aims back at the origin. FixedUpdate then copies
                // destDirection straight into curDirection.
                if (-halfScale.x > transform.position.x || halfScale.x < transform.position.x
                                                        || -halfScale.y > transform.position.y ||
                                                        halfScale.y < transform.position.y)
                {
                    aiState = EAIState.Coner;
                    destDirection = Vector3.zero - transform.position;
                }
                else
                {
                    // colliderCount says how many buffer entries are valid, so leftovers from
                    // earlier passes beyond that count are ignored.
                    int colliderCount = Physics2D.OverlapCircleNonAlloc(transform.position, watchRadius, localColliders, watchMask);
                    // targetBlock is cleared each pass but targetItem is not. A chosen item
                    // therefore stays targeted until another item replaces it or the object reads
                    // as null.
                    targetBlock = null;
                    layList.Clear();

                    // When several items are in range, the last one in the buffer becomes
                    // targetItem.
                    for (int i = 0; i < colliderCount; i++)
                    {
                        BaseItem item = localColliders[i].GetComponentInParent<BaseItem>();
                        if (item)
                        {
                            aiState = EAIState.Chase;
                            targetItem = item;
                        }
                    }

                    for (int i = 0; i < colliderCount; i++)
                    {
                        BaseBlock block = localColliders[i].GetComponentInParent<BaseBlock>();
                        // A collider with no BaseBlock parent still gets an entry, with a null
                        // value, which the evaluation loop skips.
                        if (block != this)
                        {
                            float distance = Vector3.Distance(localColliders[i].transform.position, transform.position);
                            layList.Add(distance, block);
                        }
                    }

                    // No candidates means wander. destDirection accumulates random steps in [-1,
                    // 1] per axis and is reset to zero once its squared length passes 15.
                    if (layList.Count == 0)
                    {
                        if (destDirection.sqrMagnitude > 15)
                        {
                            destDirection = Vector3.zero;
                        }
                        destDirection += curDirection = new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f));
                        aiState = EAIState.Wander;
                    }
                    else
                    {
                        // Walks the candidates nearest first. The first Win, or the first Lose
                        // against a player, ends the scan. Other outcomes keep looking at farther
                        // blocks, so later entries can overwrite aiState and targetBlock.
                        IEnumerator<KeyValuePair<float, BaseBlock>> iterator = layList.GetEnumerator();

                        for (int i = 0; i < layList.Count; i++)
                        {
                            iterator.MoveNext();
                            if (iterator.Current.Value != null)
                            {
                                dualResult = CheckDual(iterator.Current.Value);

                                if (dualResult == EDualResult.Win)
                                {
                                    aiState = EAIState.Chase;
                                    targetBlock = iterator.Current.Value;

                                    // On a win there is a 30% chance (0 to 29 out of 0 to 99) to
                                    // boost, and only when the gauge is over half full.
                                    if (Random.Range(0, 100) < 30)
                                    {
                                        if (BoostGauge > MaxBoostGauge * 0.5f)
                                        {
                                            BeginBoost();
                                        }
                                    }
                                    break;
                                }
                                else if (dualResult == EDualResult.Lose)
                                {
                                    // A stronger player is fled at any distance.
                                    if (iterator.Current.Value as BasePlayer)
                                    {
                                        aiState = EAIState.Run;
                                        targetBlock = iterator.Current.Value;

                                        if (BoostGauge > MaxBoostGauge * 0.5f)
                                        {
                                            BeginBoost();
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // Key is the distance. A stronger non-player within 3
                                        // units triggers Run and the skill if it is ready. Farther
                                        // away it only nudges destDirection and leaves aiState as
                                        // it was.
                                        if (iterator.Current.Key < 3)
                                        {
                                            aiState = EAIState.Run;
                                            targetBlock = iterator.Current.Value;

                                            if (skill.CanUse)
                                            {
                                                BeginSkill();
                                            }
                                        }
                                        else
                                        {
                                            destDirection += (curDirection + new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)));
                                        }

                                    }
                                }
                                else if (dualResult == EDualResult.Draw)
                                {
                                    //드로우 난 경우 50대50
                                    if (Random.Range(0, 2) == 0)
                                    {
                                        aiState = EAIState.Chase;
                                        targetBlock = iterator.Current.Value;
                                    }
                                    else
                                    {
                                        aiState = EAIState.Wander;

                                        destDirection += (curDirection + new Vector2(Random.Range(-1.0f, 1.0f), Random.Range(-1.0f, 1.0f)));
                                    }
                                }
                            }
                        }
                    }
                }
                // Wander passes wait 2 seconds; every other state waits 1.5.
                yield return new WaitForSeconds(1.5f + (aiState == EAIState.Wander ? 0.5f : 0.0f));
            }
        }

        /// <summary>
        /// Runs every physics step; Rotator is called only where IsServer is false.
        /// </summary>
        protected void FixedUpdate()
        {
            if (!NetworkManagerController.IsServer)
            {
                Rotator();
            }

            // In Stop a positive rotAngle is zeroed; negative values are left as they are.
            if (PlayerState == EPlayerState.Stop)
            {
                if (rotAngle > 0)
                {
                    rotAngle = 0;
                }
            }

            // Prepare, Dead and None skip everything below, including ClampVelocity.
            if (PlayerState == EPlayerState.Prepare || PlayerState == EPlayerState.Dead ||
                PlayerState == EPlayerState.None)
            {
                return;
            }

            // Boost drains the gauge by BoostGaugeConsumptionPerSec per second. Reaching zero
            // clamps it and drops the bot back to Idle.
            if (PlayerState == EPlayerState.Boost)
            {
                BoostGauge -= BoostGaugeConsumptionPerSec * Time.fixedDeltaTime;
                if (BoostGauge <= 0)
                {
                    BoostGauge = 0;
                    PlayerState = EPlayerState.Idle;
                }
            }

            // Only Idle refills the gauge; Stop neither drains nor refills it.
            if (PlayerState == EPlayerState.Idle && BoostGauge < MaxBoostGauge)
            {
                BoostGauge += BoostGaugeRecoveryPerSec * Time.fixedDeltaTime;
            }

            // Contact knockback decays at twice Accel per second and is applied only while the bot
            // is Idle or boosting.
            if (ContactAccel > 0.0f)
            {
                ContactAccel -= Accel * 2 * Time.fixedDeltaTime;
            }

            if ((PlayerState == EPlayerState.Idle || PlayerState == EPlayerState.Boost))
            {
                if (ContactAccel > 0.0f)
                {
                    rigidbody.AddForce(ContactDir * ContactAccel * Time.fixedDeltaTime);
                }

                // Inside FixedUpdate, Time.deltaTime returns the fixed step. A Lerp factor of 2
                // times that, with 0.02 s steps, closes 4% of the remaining gap each step.
                float deltaTime = Time.deltaTime;
                if (aiState == EAIState.Coner)
                {
                    curDirection = destDirection;
                }
                else if (targetBlock || (aiState == EAIState.Chase && targetItem))
                {
                    // A targetItem takes precedence over targetBlock while chasing, and is
                    // chased on its own when no block was chosen.
                    if (aiState == EAIState.Chase)
                    {
                        if (targetItem)
                        {
                            curDirection = Vector3.Lerp(curDirection, targetItem.transform.position - transform.position, 2.0f * deltaTime);
                        }
                        else
                        {
                            curDirection = Vector3.Lerp(curDirection, targetBlock.transform.position - transform.position, 2.0f * deltaTime);
                        }
                    }
                    else
                    {
                        // Run steers away from targetBlock by using the vector from the block to
                        // the bot.
                        curDirection = Vector3.Lerp(curDirection, transform.position - targetBlock.transform.position, 2.0f * deltaTime);
                    }
                }
                else if (aiState == EAIState.Wander)
                {
                    curDirection = Vector3.Lerp(curDirection, destDirection, 2.0f * Time.deltaTime);
                }

                // After normalizing, the push has the same magnitude whatever the distance to the
                // target. A zero direction stays zero and gives no push.
                curDirection.Normalize();
                rigidbody.AddForce(curDirection * Accel * Time.fixedDeltaTime);
            }

            ClampVelocity();

        }

        protected override void OnDestroy()
        {
            if (watchingItemList != null)
            {
                watchingItemList.Clear();
                watchingItemList = null;
            }


            if (watchingBlockList != null)
            {
                watchingBlockList.Clear();
                watchingBlockList = null;
            }

            targetItem = null;
            targetBlock = null;


            // Pairs with AddPlayer at the end of CoStart.
            if (BaseGameManager.Instance != null)
            {
                BaseGameManager.Instance.RemovePlayer(this);
            }

            base.StopAllCoroutines();
        }

        /// <summary>
        /// Waits for a boost to begin, then holds while the gauge stays above 0.1 and isEndBoost is
        /// unset. The flag is reset as it ends the wait. Afterwards it fires EventEndBoost and
        /// returns a still-boosting bot to Idle.
        /// </summary>
        protected override IEnumerator CoCheckBoost()
        {
            yield return new WaitUntil(() => PlayerState == EPlayerState.Boost);
            yield return new WaitWhile(() =>
            {
                if (BoostGauge > 0.1f)
                {
                    if (isEndBoost)
                    {
                        isEndBoost = false;
                        return false;
                    }
                    return true;
                }
                return false;
            });
            EventEndBoost.Invoke();

            if (PlayerState == EPlayerState.Boost && PlayerState != EPlayerState.Dead)
            {
                PlayerState = EPlayerState.Idle;
            }
        }

        /// <summary>
        /// Only sets a flag. The boost actually ends the next time CoCheckBoost's WaitWhile is
        /// evaluated.
        /// </summary>
        private void EndBoost()
        {
            isEndBoost = true;
        }
        /// <summary>
        /// The skill activates locally. When networked, RpcBeginSkill is also sent to clients.
        /// </summary>
        public override void BeginSkill()
        {
            if (skill.CanUse)
            {
                skill.Activate();
                if (NetworkManager.singleton)
                {

                    networkPlayer.RpcBeginSkill();
                }
            }
        }
    }
}
