/*
 * Holds a client-side ranking as an array of score records, plus the index of the local player's
 * record, which is -1 when absent. FromNetMsg takes both straight from a scoreboard message.
 * InsertLocalPlayer instead cuts the list to a given length and puts the local record last.
 */
using System;
using System.Collections.Generic;

namespace FIX.Zendano
{
    [Serializable]
    public class ClientScoreboard
    {
        protected ScoreData[] __records = new ScoreData[0];
        public ScoreData[] Records { get { return __records; } }

        protected int __localPlayerIndex = -1;
        public int LocalPlayerIndex { get { return __localPlayerIndex; } }

        public bool HasLocalPlayer
        {
            get { return __localPlayerIndex >= 0; }
        }

        /// <summary>
        /// With 5 records and len 3, the first three are copied, the third is replaced by data, and
        /// the index becomes 2. With 2 records and len 3, both are copied, data is appended, and
        /// the index becomes 2.
        /// </summary>
        public void InsertLocalPlayer(ScoreData data, int len)
        {
            var scoreboard = new List<ScoreData>(len);

            if (len <= 0)
                throw new ArgumentException();

            for (int index = 0; (index < len) && (index < __records.Length); index++)
                scoreboard.Add(__records[index]);

            if (scoreboard.Count >= len)
                scoreboard[len - 1] = data;
            else
                scoreboard.Add(data);

            __records = scoreboard.ToArray();
            __localPlayerIndex = scoreboard.Count - 1;
        }

        public static ClientScoreboard FromNetMsg(NetMsg.ScoreboardMessage msg)
        {
            ClientScoreboard scoreboard = new ClientScoreboard
            {
                __records = msg.RankArray,
                __localPlayerIndex = msg.YourRankIndex,
            };

            // The non-null assert runs only when the index falls inside the array.
            if ((scoreboard.LocalPlayerIndex >= 0) && (scoreboard.LocalPlayerIndex < scoreboard.Records.Length))
                Snart.RuntimeAssert.NotNull(scoreboard.Records[scoreboard.LocalPlayerIndex]);

            return scoreboard;
        }
    }
}
