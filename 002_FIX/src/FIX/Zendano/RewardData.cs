/*
 * Keeps one player's networked match tally and replicates it to clients. The tally holds kill
 * counts split by the victim's shape and by whether the victim was a player or a plain block, plus
 * the score, the KilledBy text and the time of the last score reset. Writes go through the
 * Network* properties, and each one passes its own power-of-two bit (1 up to 256) to SetSyncVar.
 * OnSerialize and OnDeserialize then send those bits and only the changed fields, in a fixed
 * order. Init resets the tally and starts a local stopwatch, and Fin turns the elapsed time into
 * PlayTime. Rank and PlayTime stay local and are never serialized.
 */
using UnityEngine;
using UnityEngine.Networking;

using System;
using System.Runtime.InteropServices;

namespace FIX.Zendano
{
    public class RewardData : NetworkBehaviour
    {
        [SyncVar]
        public Int16 BlockTriangleKillCnt;
        [SyncVar]
        public Int16 BlockSquareKillCnt;
        [SyncVar]
        public Int16 BlockPentagonKillCnt;
        [SyncVar]
        public Int16 PlayerTriangleKillCnt = 0;
        [SyncVar]
        public Int16 PlayerSquareKillCnt = 0;
        [SyncVar]
        public Int16 PlayerPentagonKillCnt = 0;
        [SyncVar(hook = "OnChangeScore")]
        public Int32 Score = 0;
        [SyncVar]
        public String KilledBy;
        /// <summary>
        /// This stays NaN until Init sets it to Time.time. PlayerScoreComparer uses it to break
        /// ties between equal scores.
        /// </summary>
        [SyncVar]
        public Single LastScoreUpdate = Single.NaN;

        /// <summary>
        /// This stays local and is not replicated. Nothing in this class sets it, so it keeps -1
        /// until outside code assigns a rank.
        /// </summary>
        public Int32 Rank = -1;
        public String PlayTime;

        /// <summary>
        /// Restarted by Init and read by Fin. It is never stopped, so each later call to Fin
        /// reports a longer time.
        /// </summary>
        protected System.Diagnostics.Stopwatch __playStopwatch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Resets each field through its Network* setter rather than the raw field. SetSyncVar then
        /// marks the change for replication. A direct assignment would change only the local copy.
        /// </summary>
        public void Init()
        {
            NetworkBlockTriangleKillCnt = 0;
            NetworkBlockSquareKillCnt = 0;
            NetworkBlockPentagonKillCnt = 0;
            NetworkPlayerTriangleKillCnt = 0;
            NetworkPlayerSquareKillCnt = 0;
            NetworkPlayerPentagonKillCnt = 0;
            NetworkScore = 0;
            // Sets the tie-break time to the moment of the reset. Between two players with equal
            // scores, the one reset earlier ranks first.
            NetworkLastScoreUpdate = Time.time;
            __playStopwatch.Restart();

            NetworkKilledBy = null;
            PlayTime = null;
        }

        public void Fin()
        {
            // TimeSpan.ToString gives text such as 00:03:25.1234567
            // (hours:minutes:seconds.fraction). If Init was never called, the stopwatch never ran
            // and Fin yields 00:00:00.
            PlayTime = __playStopwatch.Elapsed.ToString();
        }

        /// <summary>
        /// Score hook. The NetworkScore setter calls it on a host, and OnDeserialize calls it for
        /// an incoming score. It stores the value through NetworkScore, so it re-enters that
        /// setter. On the host the re-entry skips the hook because syncVarHookGuard is already
        /// true, and only SetSyncVar runs.
        /// </summary>
        public void OnChangeScore(Int32 score)
        {
            NetworkScore = score;
        }

        /// <summary>
        /// killedBlock must not be null, because the else branch reads its ShapeType. The
        /// BasePlayer cast uses Unity's object truth test, so a destroyed player also falls into
        /// the block branch. Shapes other than the three listed change no counter. The counters are
        /// Int16, so a counter at 32767 wraps to -32768 on the next increment.
        /// </summary>
        public void AddKillCnt(BaseBlock killedBlock)
        {
            BasePlayer killedPlayer = killedBlock as BasePlayer;
            if (killedPlayer)
            {
                switch (killedPlayer.ShapeType)
                {
                    case EShapeType.Triangle:
                        ++NetworkPlayerTriangleKillCnt;
                        break;
                    case EShapeType.Square:
                        ++NetworkPlayerSquareKillCnt;
                        break;
                    case EShapeType.Pentagon:
                        ++NetworkPlayerPentagonKillCnt;
                        break;
                    default: break;
                }
            }
            else
            {
                switch (killedBlock.ShapeType)
                {
                    case EShapeType.Triangle:
                        ++NetworkBlockTriangleKillCnt;
                        break;
                    case EShapeType.Square:
                        ++NetworkBlockSquareKillCnt;
                        break;
                    case EShapeType.Pentagon:
                        ++NetworkBlockPentagonKillCnt;
                        break;
                    default: break;
                }
            }
        }

        /// <summary>
        /// Each setter's bit must match the bit that OnSerialize and OnDeserialize test for that
        /// field: 1, 2 and 4 for block kills, 8, 16 and 32 for player kills, then 64 for Score, 128
        /// for KilledBy and 256 for LastScoreUpdate.
        /// </summary>
        public Int16 NetworkBlockTriangleKillCnt
        {
            get { return BlockTriangleKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref BlockTriangleKillCnt, 1u); }
        }

        public Int16 NetworkBlockSquareKillCnt
        {
            get { return BlockSquareKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref BlockSquareKillCnt, 2u); }
        }

        public Int16 NetworkBlockPentagonKillCnt
        {
            get { return BlockPentagonKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref BlockPentagonKillCnt, 4u); }
        }

        public Int16 NetworkPlayerTriangleKillCnt
        {
            get { return PlayerTriangleKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref PlayerTriangleKillCnt, 8u); }
        }

        public Int16 NetworkPlayerSquareKillCnt
        {
            get { return PlayerSquareKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref PlayerSquareKillCnt, 16u); }
        }

        public Int16 NetworkPlayerPentagonKillCnt
        {
            get { return PlayerPentagonKillCnt; }
            [param: In]
            set { SetSyncVar<Int16>(value, ref PlayerPentagonKillCnt, 32u); }
        }

        /// <summary>
        /// On a host the hook runs before SetSyncVar, with the guard raised so the hook's own write
        /// through NetworkScore does not call it again. The outer SetSyncVar then stores the same
        /// value a second time. On a server without a local client the hook is skipped.
        /// </summary>
        public Int32 NetworkScore
        {
            get { return Score; }
            [param: In]
            set
            {
                if (NetworkServer.localClientActive && !base.syncVarHookGuard)
                {
                    base.syncVarHookGuard = true;
                    OnChangeScore(value);
                    base.syncVarHookGuard = false;
                }
                SetSyncVar(value, ref Score, 64u);
            }
        }

        public String NetworkKilledBy
        {
            get { return KilledBy; }
            [param: In]
            set { SetSyncVar(value, ref KilledBy, 128u); }
        }

        public Single NetworkLastScoreUpdate
        {
            get { return LastScoreUpdate; }
            [param: In]
            set { SetSyncVar(value, ref LastScoreUpdate, 256u); }
        }

        private void UNetVersion()
        {
        }

        /// <summary>
        /// When forceAll is set, all nine fields are written in declaration order with no mask.
        /// Otherwise the dirty mask is written once, before the first changed field, and the
        /// changed fields follow in ascending bit order. For example, if only Score and
        /// LastScoreUpdate changed, the output is the packed mask 320, then Score, then
        /// LastScoreUpdate, and the method returns true.
        /// </summary>
        public override Boolean OnSerialize(NetworkWriter writer, Boolean forceAll)
        {
            if (forceAll)
            {
                // Int16 values widen with sign extension, so -1 is written as 0xFFFFFFFF. The
                // (Int16) cast on read restores -1. Score makes the same round trip through
                // UInt32.
                writer.WritePackedUInt32((UInt32)BlockTriangleKillCnt);
                writer.WritePackedUInt32((UInt32)BlockSquareKillCnt);
                writer.WritePackedUInt32((UInt32)BlockPentagonKillCnt);
                writer.WritePackedUInt32((UInt32)PlayerTriangleKillCnt);
                writer.WritePackedUInt32((UInt32)PlayerSquareKillCnt);
                writer.WritePackedUInt32((UInt32)PlayerPentagonKillCnt);
                writer.WritePackedUInt32((UInt32)Score);
                writer.Write(KilledBy);
                writer.Write(LastScoreUpdate);
                return true;
            }
            Boolean wroteDirtyBits = false;
            if ((base.syncVarDirtyBits & 1u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)BlockTriangleKillCnt);
            }
            if ((base.syncVarDirtyBits & 2u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)BlockSquareKillCnt);
            }
            if ((base.syncVarDirtyBits & 4u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)BlockPentagonKillCnt);
            }
            if ((base.syncVarDirtyBits & 8u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)PlayerTriangleKillCnt);
            }
            if ((base.syncVarDirtyBits & 16u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)PlayerSquareKillCnt);
            }
            if ((base.syncVarDirtyBits & 32u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)PlayerPentagonKillCnt);
            }
            if ((base.syncVarDirtyBits & 64u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.WritePackedUInt32((UInt32)Score);
            }
            if ((base.syncVarDirtyBits & 128u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(KilledBy);
            }
            if ((base.syncVarDirtyBits & 256u) != 0u)
            {
                if (!wroteDirtyBits)
                {
                    writer.WritePackedUInt32(base.syncVarDirtyBits);
                    wroteDirtyBits = true;
                }
                writer.Write(LastScoreUpdate);
            }
            // When no field changed, the mask is still written so the reader always finds one. The
            // method then returns false.
            if (!wroteDirtyBits)
            {
                writer.WritePackedUInt32(base.syncVarDirtyBits);
            }
            return wroteDirtyBits;
        }

        /// <summary>
        /// Must read in exactly the order OnSerialize writes. The initial state holds all nine
        /// fields with no mask. Later updates hold a mask followed only by the flagged fields, in
        /// ascending bit order.
        /// </summary>
        public override void OnDeserialize(NetworkReader reader, Boolean initialState)
        {
            if (initialState)
            {
                BlockTriangleKillCnt = (Int16)reader.ReadPackedUInt32();
                BlockSquareKillCnt = (Int16)reader.ReadPackedUInt32();
                BlockPentagonKillCnt = (Int16)reader.ReadPackedUInt32();
                PlayerTriangleKillCnt = (Int16)reader.ReadPackedUInt32();
                PlayerSquareKillCnt = (Int16)reader.ReadPackedUInt32();
                PlayerPentagonKillCnt = (Int16)reader.ReadPackedUInt32();
                Score = (Int32)reader.ReadPackedUInt32();
                KilledBy = reader.ReadString();
                LastScoreUpdate = reader.ReadSingle();
                return;
            }
            Int32 dirtyBits = (Int32)reader.ReadPackedUInt32();
            if ((dirtyBits & 1) != 0)
            {
                BlockTriangleKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 2) != 0)
            {
                BlockSquareKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 4) != 0)
            {
                BlockPentagonKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 8) != 0)
            {
                PlayerTriangleKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 16) != 0)
            {
                PlayerSquareKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 32) != 0)
            {
                PlayerPentagonKillCnt = (Int16)reader.ReadPackedUInt32();
            }
            if ((dirtyBits & 64) != 0)
            {
                // An incoming score goes through the hook instead of a direct assignment to Score.
                OnChangeScore((Int32)reader.ReadPackedUInt32());
            }
            if ((dirtyBits & 128) != 0)
            {
                KilledBy = reader.ReadString();
            }
            if ((dirtyBits & 256) != 0)
            {
                LastScoreUpdate = reader.ReadSingle();
            }
        }
    }
}
