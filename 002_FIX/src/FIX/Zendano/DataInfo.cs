/*
 * Game tuning asset, loaded from Resources as "DataInfo" into DataManager.R: experience rewards,
 * effect prefabs, inline materials per shape, the level cap and the field size.
 */
using UnityEngine;
using Sirenix.OdinInspector;

namespace FIX.Zendano
{
    [CreateAssetMenu(fileName = "DataInfo", menuName = "Chanzio Assets/DataInfo")]
    public class DataInfo : ScriptableObject
    {
        [InfoBox("ExpPoint Info\n0 : Small\t1 : midium\t2 : Large\t3 : Player", InfoMessageType.Info)]
        public int[] arrHitExpPoint;
        public int[] arrDieExpPoint;

        public Transform appearParticle;
        public Transform takeDamageParticle;
        public Transform eatParticle;
        public Transform drawParticle;
        public Transform dieParticle;
        public Transform empDeadParticle;

        public Material[] arrTriangleInlineMaterial;
        public Material[] arrSquareInlineMaterial;
        public Material[] arrPentagonInlineMaterial;

        /// <summary>
        /// DataManager sizes its level table from this and reads level data for levels 1 through
        /// maxLevel.
        /// </summary>
        public int maxLevel;

        /// <summary>
        /// Half the play field's width and height; AI bots steer back inside it.
        /// </summary>
        public Vector2 halfFieldScale;
    }
}
