/*
 * Declares the game's shared value types: a per-player score record, and enumerations for
 * abilities, AI states, duel results, items, music, vibration, particles, player states, shapes,
 * scales and tutorial steps. Most of these enums start at None = -1, so the first real member gets
 * 0. EBGMType and EParticleType are the exceptions and start directly at 0.
 */
using UnityEngine;

namespace FIX.Zendano
{
    /// <summary>
    /// One leaderboard row. GeneratedNetworkCode writes and reads these five fields in this order,
    /// so adding or reordering fields needs matching changes there.
    /// </summary>
    public struct ScoreData
    {
        public string DisplayName;
        public int DisplayCode;

        public int Level;
        public int Score;
        public int Place;
    }

    /// <summary>
    /// None is -1 and Attack is 0, so default(EAbilityType) is Attack rather than None. The same
    /// holds for every enum here that starts at None = -1.
    /// </summary>
    public enum EAbilityType
    {
        None = -1,
        Attack,
        Health,
        Speed
    }

    public enum EAIState
    {
        None = -1,
        Idle,
        Wander,
        Coner,
        Chase,
        Run,
    }

    public enum EDualResult
    {
        None = -1,
        Win,
        Lose,
        Draw,
    }

    public enum EItemType
    {
        None = -1,

        HealthPack,
        ExperiencePoint,
    }

    public enum EBGMType
    {
        Start,
        Game
    }

    public enum EVibrateType
    {
        None = -1,
        Vibe_Eat,
        Vibe_EMP,
        Vibe_TakeDamage,
        Vibe_LevelUp,
        Vibe_Dead
    }

    public enum EParticleType
    {
        Appear,
        TakeDamage,
        Eat,
        Draw,
        Die,
        EmpDead
    }

    public enum EPlayerState
    {
        None = -1,

        Idle,
        Prepare,
        Stop,
        Boost,
        Skill,
        Dead,
    }

    /// <summary>
    /// UITargetter.SetImgTargetterShape has a case for each of the three real shapes. None matches
    /// no case, so the sprite stays as it was.
    /// </summary>
    public enum EShapeType
    {
        None = -1,

        Triangle,
        Square,
        Pentagon,
    }

    public enum EScaleType
    {
        None = -1,
        Small,
        Midium,
        Large,
        Normal,
    }

    public enum ETutorialStage
    {
        None = -1,

        Tutorial_0_Start,
        Tutorial_1_Joystick,
        Tutorial_2_EatShape,
        Tutorial_3_TakeDamage,
        Tutorial_4_Draw,
        Tutorial_5_LevelUp,
        Tutorial_6_ShapeInfo,
        Tutorial_7_Boost,
        Tutorial_8_EMP,
        Tutorial_End,
    }

    /// <summary>
    /// Values are set explicitly and run from 0 to 21 without gaps. For example, Panel_4_1_Draw is
    /// 7, and Panel_End_1 is the last panel at 21.
    /// </summary>
    public enum ETutorialPanel
    {
        None = -1,

        Panel_0_Start = 0,
        Panel_1_Joystick = 1,
        Panel_2_0_EatShape = 2,
        Panel_2_1_EatShape = 3,
        Panel_3_0_TakeDamage = 4,
        Panel_3_1_TakeDamage = 5,
        Panel_4_0_Draw = 6,
        Panel_4_1_Draw = 7,
        Panel_5_0_LevelUp = 8,
        Panel_5_1_LevelUp = 9,
        Panel_6_0_ShapeInfo = 10,
        Panel_6_1_ShapeInfo = 11,
        Panel_6_2_ShapeInfo = 12,
        Panel_7_0_Boost = 13,
        Panel_7_1_Boost = 14,
        Panel_7_2_Boost = 15,
        Panel_8_0_EMP = 16,
        Panel_8_1_EMP = 17,
        Panel_8_2_EMP = 18,
        Panel_8_3_EMP = 19,
        Panel_End_0 = 20,
        Panel_End_1 = 21,
    }
}
