/*
 * A decorative block that pulses, spins and bounces off other DirectingBlocks. Awake picks a
 * random ability and size, which Start then applies. Update drives the pulse, FixedUpdate the
 * spin. A collision with another block speeds up the spin and pushes the two apart.
 */
using UnityEngine;
using DG.Tweening;

namespace FIX.Zendano
{
    public partial class DirectingBlock : MonoBehaviour
    {
        public new Rigidbody2D rigidbody = null;
        private Transform punchScaleTr = null;

        public MeshRenderer InlineMesh = null;

        public EAbilityType AbilityType = EAbilityType.None;
        public EShapeType ShapeType = EShapeType.None;
        public EScaleType ScaleType = EScaleType.None;

        public float punchSize = 0.2f;

        public float minRotateAnglePerSec = 40;
        public float addRotateAngleToContact = 400;
        public float maxRotateSpeed = 800;

        public float rotateRecoveryFactor = 0.5f;

        private Tweener mainScaleTweener = null;

        protected float rotAngle = 0;

        void Awake()
        {
            rigidbody = GetComponent<Rigidbody2D>();
            // The pulse acts on the second child of the first child, so the prefab needs that
            // layout or Awake throws.
            punchScaleTr = transform.GetChild(0).GetChild(1); //child2

            originScale = punchScaleTr.localScale;

            // Random.Range with ints excludes the top, so each gets value 0, 1 or 2.
            AbilityType = (EAbilityType)Random.Range(0, 3);
            ScaleType = (EScaleType)Random.Range(0, 3);
        }

        private void Start()
        {
            DOChangeScale(GetScaleByType(ScaleType));
            ChangeAbilityType(AbilityType);
        }

        private void Update()
        {
            // Adds up to punchSize on each axis with |sin(5t)|, which repeats about every 0.63
            // seconds. With 0.2, a unit scale swings between 1 and 1.2.
            punchScaleTr.localScale = originScale + (Vector3.one * punchSize * Mathf.Abs(Mathf.Sin(Time.time*5f)));
        }
        
        private void FixedUpdate()
        {
            // The spin eases back toward the base speed. Once it sits within 1 of that speed, it
            // snaps to the base value, which stops the endless lerp.
            if (rotAngle > minRotateAnglePerSec + 1 || rotAngle < minRotateAnglePerSec - 1)
            {
                // With a factor of 0.5 and a 0.02 second step, t is 0.01, so 440 moves to 436 and
                // falls off toward the base speed over time.
                rotAngle = Mathf.Lerp(rotAngle, minRotateAnglePerSec, rotateRecoveryFactor * Time.fixedDeltaTime);
            }
            else
            {
                rotAngle = minRotateAnglePerSec;
            }
            transform.rotation = Quaternion.Euler(0, 0, transform.rotation.eulerAngles.z + rotAngle * Time.fixedDeltaTime);
        }

        /// <summary>
        /// Each block in a collision gets its own callback, so both are pushed away from each
        /// other. The push grows with the distance between centres times 1.5, and spin is raised by
        /// 400 up to 800.
        /// </summary>
        private void OnCollisionEnter2D(Collision2D collision)
        {
            DirectingBlock collisionDir = collision.gameObject.GetComponent<DirectingBlock>();
            if (collisionDir)
            {
                rotAngle = Mathf.Min(rotAngle + addRotateAngleToContact, maxRotateSpeed);
                rigidbody.AddForce((transform.position - collisionDir.transform.position) * 1.5f , ForceMode2D.Impulse);
            }
        }

        /// <summary>
        /// Kills a running scale tween before starting a new 0.2 second one so two tweens don't
        /// compete, and clears the field when the tween finishes.
        /// </summary>
        public void DOChangeScale(float targetScale)
        {
            if (mainScaleTweener != null)
            {
                mainScaleTweener.Kill();
            }
            mainScaleTweener = transform.DOScale(targetScale, 0.2f).OnComplete(delegate { mainScaleTweener = null; });
        }

        protected virtual void ChangeAbilityType(EAbilityType abilityType)
        {
            if (InlineMesh)
            {
                // Renderer.material gives this renderer its own material copy, so only this block
                // changes colour. An ability value with no colour throws from GetAbilityColor.
                InlineMesh.material.SetColor("_Color", DataManager.C.GetAbilityColor(abilityType));
            }
        }

        /// <summary>
        /// Small 0.8, Midium 1.2, Large 1.6, Normal and None 1, and any other value 1.
        /// </summary>
        public virtual float GetScaleByType(EScaleType scaleType)
        {
            if (scaleType == EScaleType.None)
            {
                return 1;
            }

            switch (scaleType)
            {
                case EScaleType.Small:
                    return 0.8f;
                case EScaleType.Midium:
                    return 1.2f;
                case EScaleType.Large:
                    return 1.6f;
                case EScaleType.Normal:
                    return 1.0f;
            }

            return 1;
        }
    }//End of class: DirectingBlock
}//End of namespace: FIX.Chanzio
