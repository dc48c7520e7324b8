using System;

namespace FIX.Zendano
{
    /// <summary>
    /// The summary of one life sent to its player on death. The field order is the wire order
    /// of Unity.GeneratedNetworkCode.
    /// </summary>
    public class PlaySummary
    {
        public string PlayTime;
        public int Score;
        public short BlockTriangleKillCnt;
        public short BlockSquareKillCnt;
        public short BlockPentagonKillCnt;
        public short PlayerTriangleKillCnt;
        public short PlayerSquareKillCnt;
        public short PlayerPentagonKillCnt;
        public string KilledBy;

        public PlaySummary()
        {
        }

        public PlaySummary(RewardData rd)
        {
            PlayTime = rd.PlayTime;
            Score = rd.Score;
            BlockTriangleKillCnt = rd.BlockTriangleKillCnt;
            BlockSquareKillCnt = rd.BlockSquareKillCnt;
            BlockPentagonKillCnt = rd.BlockPentagonKillCnt;
            PlayerTriangleKillCnt = rd.PlayerTriangleKillCnt;
            PlayerSquareKillCnt = rd.PlayerSquareKillCnt;
            PlayerPentagonKillCnt = rd.PlayerPentagonKillCnt;
            KilledBy = rd.KilledBy;
        }
    }
}
