/*
 * Lists the sound effects the game can request, from EMP and eating through boost and spawning.
 */
using UnityEngine;
using DG.Tweening;

namespace FIX.Zendano
{
    public enum ESFXType
    {
        SFX_EMP,
        SFX_Eat,
        SFX_TakeDamage,
        SFX_LevelUp,
        SFX_Dead,
        SFX_BlockContactBlock,
        SFX_BlockContactPlayer,
        SFX_Boost,
        SFX_Heal,
        SFX_Stop,
        SFX_PlayerSpawn,
    }
}
