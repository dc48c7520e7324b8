/*
 * Tracks a player's experience, level and the attack, health and speed values looked up for that
 * level, firing a change callback from each property setter. AddExp is the entry point off the
 * client. It either adds the experience, clamps the total at zero, or hands off to LevelUp.
 * LevelUp carries surplus experience into the next level, loads that level's stats from
 * GameDataEditor.GDElevelData keyed by the level as a string, and repeats while the surplus still
 * meets the new threshold. Awake finds the owning BasePlayer and installs no-op handlers, and Init
 * resets a server-side player to level 1 with no experience.
 */
using System;
using UnityEngine;

namespace FIX.Zendano
{
    public class BaseExperience : MonoBehaviour
    {
        public BasePlayer owner;

        #region Action Events
        public Action<float> EventChangeAttack;
        public Action<float> EventChangeHealth;
        public Action<float> EventChangeSpeed;
        
        public Action<int> EventChangeExp;
        public Action<int> EventChangeLevelUpExp;
        public Action<int> EventChangeLevel;
        public Action<int> EventLevelUp;
        public Action EventMaxLevelUp;
        #endregion

        [SerializeField]
        private float attack = 1f;

        [SerializeField]
        private float health = 1f;

        [SerializeField]
        private float speed = 1f;

        [SerializeField]
        private int exp = 0;

        private int maxLevel = 50;

        [SerializeField]
        private int level = 1;

        [SerializeField]
        private int levelUpExp = 50;

        public bool isMaxLevel = false;
        public int levelGap = 0;

        #region Properties
        public float Attack
        {
            get => attack;
            set
            {
                EventChangeAttack(value);
                attack = value;
            }
        }
        public float Health
        {
            get => health;
            set
            {
                EventChangeHealth(value);
                health = value;
            }
        }
        public float Speed
        {
            get => speed;
            set
            {
                EventChangeSpeed(value);
                speed = value;
            }
        }
        public int MaxLevel { get => maxLevel; }
        public int Level
        {
            get => level;
            set
            {
                if (level < 0)
                    return;

                EventChangeLevel(value);
                // levelGap records the signed change. For example, going from 3 to 4 gives a gap
                // of 1 and fires EventLevelUp(4). A non-rising assignment that lands on maxLevel
                // fires EventMaxLevelUp instead.
                levelGap = value - level;
                level = value;
                if (levelGap > 0)
                {
                    EventLevelUp(level);
                }
                else if (level == maxLevel)
                {
                    EventMaxLevelUp();
                }
            }
        }
        public int LevelUpExp
        {
            get => levelUpExp;
            set
            {
                // Negative thresholds are ignored. Unlike the other setters, the callback here
                // fires after the store.
                if (value < 0)
                    return;

                levelUpExp = value;
                EventChangeLevelUpExp(LevelUpExp);
            }
        }
        public int Exp
        {
            get => exp;
            set
            {
                if (value < 0)
                    return;

                // Every accepted assignment vibrates the owner, including resets to zero.
                owner.Vibrate(EVibrateType.Vibe_Eat);

                // 사운드 처리
                if (owner.isLocalPlayer)
                {
                    // The pitch rises with progress toward the threshold. For example, 25 of 50
                    // gives 0.8 + 0.5 × 1.4 = 1.5.
                    SoundManager.Instance.PlaySFX(ESFXType.SFX_Eat, 0.8f + ((float)value / LevelUpExp * 1.4f), 1f);
                }

                exp = value;
                EventChangeExp(exp);
            }
        }
        #endregion

        private void Awake()
        {
            owner = GetComponent<BasePlayer>();

            EventChangeAttack += (float f) => { };
            EventChangeHealth += (float f) => { };
            EventChangeSpeed += (float f) => { };
            EventChangeExp += (int n) => { };
            EventChangeLevelUpExp += (int n) => { };
            EventChangeLevel += (int n) => { };
            EventLevelUp += (int n) => { };
            EventMaxLevelUp += () => { };

            // The threshold for the serialized starting level is loaded here, before Init runs.
            LevelUpExp = GetLevelUpExp(level);
        }

        public void Init()
        {
            if (NetworkManagerController.IsClient)
                return;

            Exp = 0;
            Level = 1;

            GameDataEditor.GDElevelData data = new GameDataEditor.GDElevelData(level.ToString());
            LevelUpExp = data.levelUpExp;
        }

        public GameDataEditor.GDElevelData GetInfoByLevel(int level)
        {
            return new GameDataEditor.GDElevelData(level.ToString());
        }

        public void AddExp(int exp)
        {
            if (NetworkManagerController.IsClient)
                return;

            // For example, with Exp 40, threshold 50 and a gain of 25, the total is 65 and
            // LevelUp(25) runs. owner.LevelUp is called once per AddExp, even when several levels
            // are gained.
            if (Exp + exp >= levelUpExp)
            {
                // Level UP
                LevelUp(exp);
                LevelUpExp = GetLevelUpExp(level);
                owner.LevelUp(level);
            }
            else if (Exp + exp < 0)
            {
                Exp = 0;
            }
            else
            {
                Exp += exp;
            }
        }

        public int GetLevelUpExp(int level)
        {
            GameDataEditor.GDElevelData ed = new GameDataEditor.GDElevelData(level.ToString());
            return ed.levelUpExp;
        }

        private void LevelUp(int exp)
        {
            if (NetworkManagerController.IsClient)
                return;
            
            // The surplus over the current threshold carries into the next level, so 65 against 50
            // leaves Exp at 15.
            Exp = (Exp + exp) - levelUpExp;
            if (level < maxLevel)
            {
                Level++;
                LevelUpExp = GetLevelUpExp(level);
                GameDataEditor.GDElevelData data = new GameDataEditor.GDElevelData(level.ToString());
                Attack = data.attack;
                Health = data.health;
                Speed = data.speed;
            }
            else
            {
                // At maxLevel the level stays the same, but the threshold is still subtracted from
                // Exp.
                EventMaxLevelUp();
            }

            // Calling LevelUp again with zero extra experience handles a surplus that covers more
            // than one level.
            if (this.exp >= LevelUpExp)
            {
                LevelUp(0);
            }
        }

        private void OnDestroy()
        {
            EventChangeAttack = null;
            EventChangeHealth = null;
            EventChangeSpeed = null;
            EventChangeExp = null;
            EventChangeLevelUpExp = null;
            EventChangeLevel = null;
            EventLevelUp = null;
            EventMaxLevelUp = null;
        }
    }
}
