/*
 * A colour palette asset, loaded by DataManager from Resources as "Colors" and read as
 * DataManager.C, that groups UI, ability and shape-relation colours. The Title attributes only
 * group the fields in the inspector. GetAbilityColor maps each ability type to its colour.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace FIX.Zendano
{
    [CreateAssetMenu(fileName = "Colors", menuName = "Chanzio Assets/Colors")]
    public class Colors : ScriptableObject
    {
        public Color dummyColor;
        public Color whiteColor;

        [Title("UI Color")]
        public Color UIEnableColor;
        public Color UIDisableColor;

        public Color UIRankNormal;
        public Color UIRankPlayer;

        public Color UITextLocalPlayer;

        public Color UISummaryPlayerRow;
        public Color UISummaryLocalPlayerRow;
        public Color UISummaryKillerPlayerName;
        public Color UISummaryKillerMagic;

        [Title("Ability Color")]
        public Color attackColor;
        public Color healthColor;
        public Color speedColor;
        public Color noneColor;

        [Title("ETC")]
        public Color normalPunchScaleColor;
        public Color eatPunchScaleColor;
        public Color enemyPunchScaleColor;

        public Color playerNormalColor;
        public Color playerEatColor;
        public Color playerEnemyColor;

        public Color usingBoostColor;

        public Color hpUpColor;
        public Color hpDownColor;

        public Color stopColor;

        public Color playerDangerColor;
        public Color playerHPSliderColor;

        /// <summary>
        /// Attack, Health, Speed and None each map to their own field. Any other value throws
        /// ArgumentException rather than returning a default colour.
        /// </summary>
        public Color GetAbilityColor(EAbilityType type)
        {
            switch(type)
            {
                case EAbilityType.Attack:
                    return attackColor;
                case EAbilityType.Health:
                    return healthColor;
                case EAbilityType.Speed:
                    return speedColor;
                case EAbilityType.None:
                    return noneColor;

                default:
                    throw new System.ArgumentException();
            }
        }
    }
}
