/*
 * Ranks players by Score from highest to lowest, and among equal scores puts the player whose
 * LastScoreUpdate time is earlier first.
 */
using UnityEngine;

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace FIX.Zendano
{
    public class PlayerScoreComparer : IComparer<BasePlayer>
    {
        public Int32 Compare(BasePlayer x, BasePlayer y)
        {
            // Negating the Score comparison gives descending order, so a score of 50 sorts before
            // 30.
            Int32 retval = x.rewardData.Score.CompareTo(y.rewardData.Score) * -1;
            return retval == 0 ? x.rewardData.LastScoreUpdate.CompareTo(y.rewardData.LastScoreUpdate) : retval;
        }
    }
}
