/*
 * A ScriptableObject asset, creatable from the asset menu, that holds the start-scene BGM, a set
 * of game-scene BGM clips and one clip per sound effect. GetSFXClip resolves an ESFXType to its
 * clip.
 */
using FIX.Zendano;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace FIX.Zendano
{
    [CreateAssetMenu(fileName = "AudioClipMap", menuName = "Zendano Assets/AudioClipMap")]
    public class AudioClipMap : ScriptableObject
    {
        //SceneBGM
        public AudioClip BGM_StartScene;
        /// <summary>
        /// Several game-scene tracks can be assigned here; nothing in this asset picks among them.
        /// </summary>
        public AudioClip[] BGM_GameScene;

        // SFX
        public AudioClip SFX_BlockContactBlock;
        public AudioClip SFX_BlockContactPlayer;
        public AudioClip SFX_Dead;
        public AudioClip SFX_Eat;
        public AudioClip SFX_EMP;
        public AudioClip SFX_LevelUp;
        public AudioClip SFX_TakeDamage;
        public AudioClip SFX_Boost;
        public AudioClip SFX_Heal;
        public AudioClip SFX_Stop;
        public AudioClip SFX_PlayerSpawn;

        /// <summary>
        /// Maps each listed ESFXType case to the field of the same name. The switch has no default,
        /// so an unlisted value falls through to the null return below.
        /// </summary>
        public AudioClip GetSFXClip(ESFXType type)
        {
            switch (type)
            {
                case ESFXType.SFX_EMP: return SFX_EMP;
                case ESFXType.SFX_Eat: return SFX_Eat;
                case ESFXType.SFX_TakeDamage: return SFX_TakeDamage;
                case ESFXType.SFX_LevelUp: return SFX_LevelUp;
                case ESFXType.SFX_Dead: return SFX_Dead;
                case ESFXType.SFX_BlockContactBlock: return SFX_BlockContactBlock;
                case ESFXType.SFX_BlockContactPlayer: return SFX_BlockContactPlayer;
                case ESFXType.SFX_Boost: return SFX_Boost;
                case ESFXType.SFX_Heal: return SFX_Heal;
                case ESFXType.SFX_Stop: return SFX_Stop;
                case ESFXType.SFX_PlayerSpawn: return SFX_PlayerSpawn;
            }

            // Callers get null for any type not in the switch, and also when a matching field was
            // left unassigned in the asset.
            return null;
        }
    }
}
