/*
 * A circular 2D physics block whose hit points, damage, spin, death flag, scale type and shape
 * type sit in fields behind property setters, and each setter fires its change callback before it
 * stores the value. Gameplay state is changed only off the client: Awake's HP reset, TakeDamage,
 * Attack, Heal, GiveExperience and Dead all return early when NetworkManagerController.IsClient is
 * true, while the spin in FixedUpdate is skipped on the server. Start waits until a scale type has
 * been assigned, then tweens to that scale and registers the block with BlockContainer, and
 * OnDestroy undoes this. Contacts with other blocks or items push the block away, and contacts
 * with blocks also speed up its spin. A kill gives the attacking player experience, score, a
 * particle and a kill count.
 */
using DG.Tweening;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace FIX.Zendano
{
    // 도형 

    public class BaseBlock : MonoBehaviour, IShape
    {
        #region Action Events
        public Action<int> EventChangeMaxHP;
        public Action<int> EventChangeHP;
        public Action<float> EventChangeDamage;
        public Action<bool> EventChangeIsRotating;
        public Action<bool> EventChangeIsDead;
        public Action<EScaleType> EventChangeScaleType;
        public Action<EShapeType> EventChangeShapeType;

        public Action<BaseBlock> EventDead;     // 사망
        public Action<float> EventHeal;         // 힐
        public Action<float> EventTakeDamage;   // 피해
        public Action<float> EventAttack;       // 공격
        public Action<BaseBlock> EventCollisionBlock;   // 충돌
        #endregion

        [HideInInspector]
        public Tweener mainScaleTweener, scalerTweener;

        public float minRotateAnglePerSec = 40f;
        /// <summary>
        /// Current spin speed in degrees per second. A block contact raises it, capped at
        /// maxRotateSpeed, and Rotator eases it back toward minRotateAnglePerSec at
        /// rotateRecoveryFactor per second.
        /// </summary>
        public float rotAngle;
        public float addRotateAngleToContact = 400f;
        public float maxRotateSpeed = 800f;
        public float rotateRecoveryFactor = 0.5f;

        #region Block Status Properties
        [SerializeField]
        private bool isDead;

        public int defaultMaxHP = 1;

        [SerializeField]
        private int maxHP = 1;

        [SerializeField]
        private int hp = 1;

        public float DefaultDamage = 10f;

        [SerializeField]
        private float damage = 10f;

        [SerializeField]
        private bool isRotating = true;

        protected bool IsInstantChangeShape = true;

        [SerializeField]
        private EScaleType scaleType = EScaleType.None;

        [SerializeField]
        private EShapeType shapeType = EShapeType.None;

        /// <summary>
        /// Like the other status setters, the change callback runs before the field is written, so
        /// a handler that reads MaxHP still sees the previous value.
        /// </summary>
        public int MaxHP
        {
            get
            {
                return maxHP;
            }
            set
            {
                EventChangeMaxHP(value);
                maxHP = value;
            }
        }

        public int HP
        {
            get
            {
                return hp;
            }
            set
            {
                EventChangeHP(value);
                hp = value;
            }
        }

        public float Damage
        {
            get
            {
                return damage;
            }
            set
            {
                EventChangeDamage(value);
                damage = value;
            }
        }

        public bool IsRotating
        {
            get
            {
                return isRotating;
            }
            set
            {
                EventChangeIsRotating(value);
                isRotating = value;
            }
        }

        public bool IsDead
        {
            get
            {
                return isDead;
            }
            set
            {
                EventChangeIsDead(value);
                isDead = value;
            }
        }

        public EScaleType ScaleType
        {
            get
            {
                return scaleType;
            }
            set
            {
                // The scale tween starts before the field is stored. For example, assigning Large
                // tweens the transform to 1.6 over 0.2 s.
                DOChangeScale(GetScaleByType(value));
                EventChangeScaleType.Invoke(value);
                scaleType = value;
            }
        }

        public EShapeType ShapeType
        {
            get
            {
                return shapeType;
            }
            set
            {
                // ChangeShapeType is an empty virtual hook here, so only subclasses react to the
                // new shape.
                ChangeShapeType(value);
                EventChangeShapeType.Invoke(value);
                shapeType = value;
            }
        }
        #endregion

        // reference variables

        public GameObject Model;
        public MeshRenderer ColorChangerRenderer;
        [HideInInspector]
        public Rigidbody2D rigidbody;

        public PunchScale PunchScale;
        public Transform scaler;
        public Transform rotator;
        public CircleCollider2D mainCollider;

        public float HealRatio = 1f;

        protected virtual void Awake()
        {
            rigidbody = GetComponent<Rigidbody2D>();

            rotAngle = minRotateAnglePerSec;

            // Every callback gets a no-op subscriber, so the setters and methods below can invoke
            // them without a null check.
            EventChangeMaxHP += (int i) => { };
            EventChangeHP += (int f) => { };
            EventChangeDamage += (float f) => { };
            EventChangeIsRotating += (bool b) => { };
            EventChangeIsDead += (bool b) => { };
            EventChangeScaleType += (EScaleType e) => { };
            EventChangeShapeType += (EShapeType e) => { };
            EventDead += (BaseBlock b) => { };
            EventHeal += (float h) => { };
            EventTakeDamage += (float d) => { };
            EventAttack += (float f) => { };
            EventCollisionBlock += (BaseBlock b) => { };

            // Clients return here and keep their serialized hp and maxHP. Only the other side
            // resets them.
            if (NetworkManagerController.IsClient)
                return;
            // The maxHP field is written directly, so EventChangeMaxHP does not fire. HP goes
            // through its setter and fires EventChangeHP with defaultMaxHP.
            HP = maxHP = defaultMaxHP;
        }

        protected virtual void Start()
        {            
            StartCoroutine(CoStart());
        }

        IEnumerator CoStart()
        {
            // WaitWhile checks the condition every frame. A block whose ScaleType stays None is
            // never scaled here and never added to BlockContainer.
            yield return new WaitWhile(() => ScaleType == EScaleType.None);
            DOChangeScale(GetScaleByType(ScaleType));
            BlockContainer.AddBlock(this);
        }

        public void OnChangeScale(Vector3 scale)
        {
            // As in DOChangeScale, a running scale tween is killed first.
            if (mainScaleTweener != null)
                mainScaleTweener.Kill();
            // Unlike DOChangeScale, this takes a per-axis Vector3 and uses an OutQuad ease. Both
            // share mainScaleTweener, so only one scale tween is ever live.
            mainScaleTweener = transform.DOScale(scale, 0.2f).SetEase(Ease.OutQuad).OnComplete(() =>
            {
                mainScaleTweener = null;
            });
        }

        public virtual void ChangeShapeType(EShapeType shapeType)
        {

        }

        public virtual float GetScaleByType(EScaleType scaleType)
        {
            // None, Normal and any unlisted value all give a scale of 1.
            if (scaleType == EScaleType.None)
                return 1f;

            switch (scaleType)
            {
                case EScaleType.Small:
                    return 0.8f;
                case EScaleType.Midium:
                    return 1.2f;
                case EScaleType.Large:
                    return 1.6f;
                case EScaleType.Normal:
                    return 1f;
                default:
                    return 1f;
            }
        }

        protected virtual void FixedUpdate()
        {
            if (NetworkManagerController.IsServer)
            {
                // Rotate 처리는 클라이언트에서만 해준다.
                return;
            }
            Rotator();
        }

        public void Rotator()
        {
            if (!isRotating)
                return;

            if (!rotator)
                return;

            
            // Speeds outside the band from min-1 to min ease toward the minimum, and speeds inside
            // it snap to it. For example, with min 40, speed 440, factor 0.5 and a 0.02 s step, t
            // is 0.01 and the speed becomes 436.
            if (rotAngle > minRotateAnglePerSec || rotAngle < (minRotateAnglePerSec - 1f)) rotAngle = Mathf.Lerp(rotAngle, minRotateAnglePerSec, rotateRecoveryFactor * Time.fixedDeltaTime);
            else rotAngle = minRotateAnglePerSec;

            // Each physics step adds speed × fixedDeltaTime degrees about z. At 40°/s with a 0.02
            // s step, that is 0.8°.
            rotator.transform.rotation = Quaternion.Euler(0, 0, rotator.transform.rotation.eulerAngles.z + (rotAngle * Time.fixedDeltaTime));
        }
        

        public virtual void OnCollisionEnter2D(Collision2D collision)
        {
            // GetComponentInParent looks at the hit collider's object and its ancestors, so a
            // child collider still counts as its block.
            BaseBlock block = collision.collider.GetComponentInParent<BaseBlock>();
            BaseItem item = null;

            if (block)
            {
                // For example, with defaults a contact at 440 would reach 840 and is capped to
                // 800.
                rotAngle = Mathf.Min(rotAngle + addRotateAngleToContact, maxRotateSpeed);

                // Only the collision callback is limited to non-clients. The spin boost and the
                // push below run everywhere.
                if (!NetworkManagerController.IsClient)
                    EventCollisionBlock(block);
                
                // The impulse points from the other block to this one and is 1.5 times their
                // separation vector, so its strength grows with distance between centres.
                rigidbody.AddForce((transform.position - block.transform.position) * 1.5f, ForceMode2D.Impulse);
            }
            else
            {
                item = collision.collider.GetComponentInParent<BaseItem>();
                if (item)
                {
                    rigidbody.AddForce((transform.position - item.transform.position) * 1.5f, ForceMode2D.Impulse);
                }
            }
        }

        public virtual void Dead(BaseBlock attacker)
        {
            if (NetworkManagerController.IsClient)
                return;

            // The IsDead guard makes the rest of Dead run at most once per block.
            if (IsDead == true)
                return;

            IsDead = true;

            BasePlayer attackerPlayer = attacker as BasePlayer;
            if (attackerPlayer != null)
            {
                // The experience amount is read from DataManager.R.arrDieExpPoint at the scale
                // type's integer value. GiveExperience then applies its own 1.5× bot bonus.
                GiveExperience(attackerPlayer, DataManager.R.arrDieExpPoint[(int)scaleType]);
                // For example, a Large block is worth 30 points, or 45 when the killer is a
                // BaseAIBot.
                int score = GetScoreByScaleType(ScaleType);
                if (attackerPlayer as BaseAIBot != null)
                    score = (int)(score * 1.5f);
                attackerPlayer.AddScore(score);

                attackerPlayer.SpawnParticle((int)EParticleType.Eat, transform.position);  // Hit Kill Particle

                // The kill count is recorded only when NetworkManager.singleton exists.
                if (NetworkManager.singleton != null)
                {
                    attackerPlayer.rewardData.AddKillCnt(this);
                }

                attackerPlayer.attack.RemoveBlockInList(this);       // Target이었던 블럭 리스트에서 죽이면 없에줌
            }

            EventDead(this);
            EventDead = null; // 한번만 호출 시키기 위해서

            // The block shrinks to zero over 0.2 s, and disabling the collider stops further
            // contacts. The one-second destroy delay leaves time for the shrink.
            DOChangeScale(0f);
            mainCollider.enabled = false;
            Destroy(gameObject, 1f);
        }

        public virtual void TakeDamage(BaseBlock attacker, float damage)
        {
            if (NetworkManagerController.IsClient)
                return;

            if (IsDead == true)
                return;

            BasePlayer attackerPlayer = attacker as BasePlayer;
            // The comparison uses the float damage, but the subtraction truncates it. With hp 5
            // and damage 2.7, HP becomes 3. With hp 2 and damage 2.5, HP becomes 0.
            HP = hp - damage <= 0 ? 0 : hp - (int)damage;
            if (hp == 0)
            {                
                Dead(attacker);
            }
            else
            {
                // Only non-lethal hits from a player spawn the TakeDamage particle. A lethal hit
                // gets the Eat particle inside Dead.
                if (attackerPlayer != null)
                {
                    attackerPlayer.SpawnParticle((int)EParticleType.TakeDamage, transform.position);
                }
            }
        }

        public EShapeType GetNextShapeType(EShapeType shapeType)
        {
            // The cycle follows the block's current ShapeType: Pentagon goes to Triangle, Triangle
            // to Square, and Square back to Pentagon. Any other value yields None.
            switch (ShapeType)
            {
                case EShapeType.Pentagon:
                    return EShapeType.Triangle;
                case EShapeType.Triangle:
                    return EShapeType.Square;
                case EShapeType.Square:
                    return EShapeType.Pentagon;
            }

            return EShapeType.None;
        }

        public void Attack(BasePlayer target)
        {
            if (NetworkManagerController.IsClient)
                return;

            target.SpawnParticle((int)EParticleType.TakeDamage, transform.position);

            // The damage is a share of the target's maxHP. For example, maxHP 200 against a Midium
            // block gives 200 × 0.17 = 34. Scale types without a ratio deal the full maxHP.
            float damage = target.maxHP * GetAttackDamageRatio(scaleType);

            EventAttack(damage);
            target.TakeDamage(this, damage);
            // The attacking block dies after striking. Passing a null attacker means no player
            // receives experience or score for it.
            Dead(null);
        }

        public float GetAttackDamageRatio(EScaleType scaleType)
        {
            switch (scaleType)
            {
                case EScaleType.Small:
                    return 0.1f;
                case EScaleType.Midium:
                    return 0.17f;
                case EScaleType.Large:
                    return 0.25f;
            }
            return 1f;
        }

        public virtual int GetScoreByScaleType(EScaleType scaleType)
        {
            switch (scaleType)
            {
                case EScaleType.Small:
                    return 10;
                case EScaleType.Midium:
                    return 20;
                case EScaleType.Large:
                    return 30;
            }
            // None, Normal and any unlisted scale type score 1.
            return 1;
        }

        public virtual float Heal(float healRatio, float healFactor)
        {
            if (NetworkManagerController.IsClient)
                return 0f;

            // For example, with maxHP 100, ratio 1 and factor 0.3, heal is 30. At hp 85 it is
            // clipped to 15, so HP ends at 100, and 15 is returned and reported to EventHeal.
            int heal = (int)(maxHP * (healRatio * healFactor));
            heal = hp + heal > maxHP ? maxHP - hp : heal;
            HP = hp + heal;

            EventHeal(heal);
            return heal;
        }

        public virtual void GiveExperience(BasePlayer targetPlayer, int exp)
        {
            if (NetworkManagerController.IsClient)
                return;

            if (targetPlayer != null)
            {
                // Bot players get 1.5 times the experience, truncated to an int.
                if (targetPlayer as BaseAIBot != null)
                    exp = (int)(exp * 1.5f);
                targetPlayer.experience.AddExp(exp);
            }
        }

        public void DOChangeScale(float targetScale)
        {
            // Killing any running tween first keeps two scale tweens from fighting. OnComplete
            // clears the reference, so a null mainScaleTweener means no tween is running.
            if (mainScaleTweener != null)
                mainScaleTweener.Kill();
            mainScaleTweener = transform.DOScale(targetScale, 0.2f).OnComplete(() =>
            {
                mainScaleTweener = null;
            });
        }

        protected virtual void OnDestroy()
        {
            StopAllCoroutines();

            // Removing the block here pairs with the AddBlock in CoStart.
            BlockContainer.RemoveBlock(this);

            // Clearing the callbacks drops the references they hold to subscribers.
            EventChangeMaxHP = null;
            EventChangeHP = null;
            EventChangeDamage = null;
            EventChangeIsRotating = null;
            EventChangeIsDead = null;
            EventChangeScaleType = null;
            EventChangeShapeType = null;
            EventDead = null;
            EventHeal = null;
            EventTakeDamage = null;
            EventAttack = null;

            // Running tweens are killed so they stop driving this destroyed transform.
            if (mainScaleTweener != null)
            {
                mainScaleTweener.Kill();
                mainScaleTweener = null;
            }

            if (scalerTweener != null)
            {
                scalerTweener.Kill();
                scalerTweener = null;
            }

            
        }
    }
}
