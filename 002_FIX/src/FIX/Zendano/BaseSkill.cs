/*
 * Runs a skill's cast timer and cooldown timer on a component that finds its owning player in a
 * parent object. Activate, when the skill can be used, starts both timers and raises the
 * activation event. Update counts the casting time down and then clears the activating flag. It
 * also counts the cooldown down and makes the skill usable again, telling the server first when
 * running as a client. The property setters raise the change events, but Activate writes the
 * backing fields directly, so Activate raises neither change event.
 */
using System;
using UnityEngine;
using Sirenix.OdinInspector;

namespace FIX.Zendano
{
    public class BaseSkill : MonoBehaviour
	{
        public float skillCastingTime = 1f;
		public float skillCooltime = 5f;

        private float leftSkillCooltime;
		public float LeftSkillCooltime
		{
			get
			{
				return leftSkillCooltime;
			}
			set
			{
				leftSkillCooltime = value;
			}
		}

		private bool canUse = true;
		private bool isSkillActivating = false;

		public Action<bool> EventChangeIsSkillActivating;
		public Action<bool> EventChangeCanUse;
		public Action EventActivateSkill;

		public bool IsSkillActivating
		{
			get
			{
				return isSkillActivating;
			}
			set
			{
				EventChangeIsSkillActivating(value);
				isSkillActivating = value;
			}
		}

		public bool CanUse
		{
			get
			{
				return canUse;
			}
			set
			{
				// Setting the same value returns early, so no change event is raised for it.
				if (canUse == value)
					return;
				EventChangeCanUse(value);
				canUse = value;
			}
		}

		protected BasePlayer owner;
		protected float leftSkillLeftCastingTime;

		protected virtual void Awake()
		{
			owner = GetComponentInParent<BasePlayer>();

			// Empty handlers keep each delegate non-null, so the setters, Activate and Update can
			// invoke them without null checks; OnDestroy clears them again.
			EventChangeIsSkillActivating += (bool b) => { };
			EventChangeCanUse += (bool b) => { };
			EventActivateSkill += () => { };
		}

		public virtual bool Activate()
		{
			if (CanUse)
			{
				canUse = false;
				isSkillActivating = true;
				leftSkillCooltime = skillCooltime;
				leftSkillLeftCastingTime = skillCastingTime;
				EventActivateSkill();
				return true;
			}

			return false;
		}

		private void Update()
		{
			if (IsSkillActivating)
            {
				// The flag is cleared on the frame after the timer reaches zero or below, not on
				// the frame it crosses zero.
				if (leftSkillLeftCastingTime > 0)
					leftSkillLeftCastingTime -= Time.deltaTime;
				else
					IsSkillActivating = false;
			}

			if (!CanUse)
			{
				if (leftSkillCooltime > 0)
				{
					leftSkillCooltime -= Time.deltaTime;
				}

				// This is checked apart from the decrement so that a cooldown reaching zero ends
				// on the same frame. The value is then reset to 0 because the decrement can
				// overshoot: 0.01 left with deltaTime 0.016 gives -0.006.
				if (leftSkillCooltime <= 0)
				{
					if (NetworkManagerController.IsClient)
						owner.networkPlayer.CmdEndSkillCooltime();
					CanUse = true;
					leftSkillCooltime = 0;
				}
			}
		}

		private void OnDestroy()
		{
			EventChangeIsSkillActivating = null;
			EventChangeCanUse = null;
			EventActivateSkill = null;
		}
	}
}
