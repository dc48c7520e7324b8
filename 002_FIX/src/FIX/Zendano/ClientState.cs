/*
 * Holds per-client state: handshake and taint flags, a pause timeout handle, the session ID, the
 * last ping, and a sliding window of failed admin attempts. AddAdminStrike drops attempts older
 * than AdminStrikeTime before it records the new one.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FIX.Zendano
{
    public class ClientState
    {
        public bool Handshake = false;
        public bool Tainted = false;

        public Coroutine AppPauseTimeoutHandle = null;

        public string PlayerSessionID = null;

        // record last ping stats
        public TimeSpan? LastPing = null;
        public uint ExcessivePingStrike = 0;

        // admin
        public uint MaxAdminStrike = 10;
        public TimeSpan AdminStrikeTime = TimeSpan.FromMinutes(5);

        protected List<TimeSpan> __failedAdminTrial = new List<TimeSpan>();

        public void AddAdminStrike(TimeSpan? now = null)
        {
            TimeSpan clock = (now != null) ? now.Value : DataManager.Clock.Elapsed;

            // Pruning stops at the first recent entry, so times must be added in rising order.
            // With a 5 minute window, entries at 1 and 4 minutes and a new one at 7, 7-1=6 is
            // dropped and 7-4=3 is kept.
            while ((__failedAdminTrial.Count > 0) && ((clock - __failedAdminTrial[0]) > AdminStrikeTime))
                __failedAdminTrial.RemoveAt(0);

            __failedAdminTrial.Add(clock);
        }

        /// <summary>
        /// Old attempts are pruned only when a new one is added, so this count can still include
        /// attempts from outside the window.
        /// </summary>
        public bool MaxAdminStrikeReached()
        {
            return __failedAdminTrial.Count >= MaxAdminStrike;
        }

        public void ClearAdminStrike()
        {
            __failedAdminTrial.Clear();
        }
    }
}
