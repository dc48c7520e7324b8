/*
 * Makes an EMP skill with a trigger collider that grows to empScale over half the casting time,
 * then shrinks over 0.4 of it and is disabled. Only the server acts on what the trigger touches. A
 * player who loses the owner's CheckDual is stopped for empDuration, and any other block is killed
 * with a particle. Clients play the particle and the sound and grey out the button through the
 * activation event.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace FIX.Zendano
{
	public class BaseSkillEMP : BaseSkill
	{
		public Collider2D trigger;
		public ParticleSystem empParticle;
		public float empScale = 9;
		public float empDuration = 1f;


		protected override void Awake()
		{
			base.Awake();
			
			trigger.enabled = false;

			// The server does not subscribe, so the visual and sound feedback runs only on
			// clients.
			if (NetworkManagerController.IsServer)
				return;

			EventActivateSkill += OnActivateSkill;
		}

		public override bool Activate()
		{
			if (base.Activate())
			{
				trigger.enabled = true;
				// With skillCastingTime 1, the trigger grows over 0.5 s and then shrinks over 0.4
				// s.
				trigger.transform.DOScale(empScale, skillCastingTime / 2f)
					.OnComplete(() => 
					{
						trigger.transform.DOScale(0f, skillCastingTime * 0.4f);
						// The collider is disabled when the shrink starts, not when it finishes.
						trigger.enabled = false;
					});
				return true;
			}
			return false;
		}


		public void OnActivateSkill()
		{
			// 스킬 버튼 비활성화
			if (UIManager.Instance && UIManager.Instance.btnEMP.interactable)
			{
				UIManager.Instance.btnEMP.interactable = false;
				UIManager.Instance.imgEMP.fillAmount = 0f;
			}
			empParticle.Play();
			owner.PlaySFX(ESFXType.SFX_EMP); 
		}

		public void OnTriggerEnter2D(Collider2D collision)
		{
			if (NetworkManagerController.IsClient)
				return;

			// Overlaps count only while the casting timer is still running.
			if (!IsSkillActivating)
				return;

			BaseBlock block = collision.GetComponent<BaseBlock>();

			// The parent lookup catches colliders that sit on a child object of a block.
			if (!block)
				block = collision.GetComponentInParent<BaseBlock>();

			if (block)
			{
				BasePlayer blockedPlayer = block as BasePlayer;
				if (blockedPlayer)
				{
					// Dead players and preparing players are ignored.
					if ((blockedPlayer.PlayerState != EPlayerState.Dead) && (blockedPlayer.PlayerState != EPlayerState.Prepare))
					{
					switch (owner.CheckDual(block))
					{
						case EDualResult.Draw:
							break;
						case EDualResult.Lose:
							blockedPlayer.Stop(empDuration);
							break;
						case EDualResult.Win:
							break;	// owner Stop을 안시킴
						}	
					}
				}
				else
				{
					owner.SpawnParticle((int)EParticleType.EmpDead, block.transform.position);
					block.Dead(null);
				}
			}
		}
	}
}
