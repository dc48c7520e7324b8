using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Guid = System.Guid;

namespace FIX.Zendano
{
    /// <summary>
    /// This component periodically asks for a ping message to be sent,
    /// identified by a fresh id passed to OnSendPing.
    ///
    /// The communication peer is expected to answer, and the answer is
    /// reported through ReportPingReceive. A timer is started when the ping
    /// is sent and stopped when the answer is received, effectively measuring
    /// the round-trip delay. This is then memorised in this object.
    ///
    /// GameObjects can subscribe to the OnPingUpdated action.
    ///
    /// </summary>
    public class ConnectionWatchdog : MonoBehaviour
    {
        public enum State
        {
            STOP,
            RUNNING,
            FIRED
        }

        /// <summary>
        /// Handlers default to empty lambdas, so invoking an event with no subscribers never
        /// throws.
        /// </summary>
        public event System.Action<Guid> OnSendPing = x => {};
        public event System.Action<double> OnPingUpdated = x => {};
        public event System.Action OnTimeout = () => {};

        public double CurrentPing { get { return __currentPing; } }
        public State WatchdogState { get { return __state; } }

        protected TimeSpan __pingTimeout;
        protected TimeSpan __disconnectTimeout;
        protected Guid __expectedPingID;
        protected Coroutine __handle;

        protected uint __nbSamples;
        protected List<double> __samples;
        /// <summary>
        /// Stays NaN until the first matching reply arrives.
        /// </summary>
        protected double __currentPing = double.NaN;
        protected State __state;

        protected Stopwatch __lastSent;
        protected Stopwatch __lastReceived;

        public ConnectionWatchdog()
        {
            __state = State.STOP;
        }

        /// <param name="ping_timeout">How frequently do we want to send ping ?</param>
        /// <param name="disconnect_timeout">When should be consider the 1P->player disconnect ?</param>
        /// <param name="nb_samples">How many measurement for computing ping average ?</param>
        public void StartWatchdog(TimeSpan ping_timeout, TimeSpan disconnect_timeout, uint nb_samples)
        {
            // Zero samples is rejected, because the rolling average would have nothing to average.
            if(nb_samples == 0)
            {
                throw new ArgumentException();
            }

            StopWatchdog();

            __pingTimeout = ping_timeout;
            __disconnectTimeout = disconnect_timeout;
            __nbSamples = nb_samples;
            __samples = new List<double>();
            __currentPing = double.NaN;
            __state = State.RUNNING;
            // Clearing this means the disconnect timeout only starts counting after the first
            // reply in the new run.
            __lastReceived = null;

            __startCoroutine();
        }

        public void StopWatchdog()
        {
            __stopCoroutine();
            __state = State.STOP;
        }

        protected void __triggerSendPing()
        {
            __expectedPingID = Guid.NewGuid();

            OnSendPing(__expectedPingID);
            // The stopwatch starts after the handlers return, so time spent in OnSendPing is not
            // counted.
            __lastSent = Stopwatch.StartNew();
        }

        public void ReportPingReceive(Guid id)
        {
            // Only a reply to the latest ping counts. Once a reply is taken, __lastSent is null,
            // so duplicate replies are ignored.
            if(__state == State.RUNNING && __lastSent != null && __expectedPingID == id)
            {
                double sample = __lastSent.Elapsed.TotalMilliseconds;
                double sum = 0;

                __lastSent = null;
                __lastReceived = Stopwatch.StartNew();

                // Keeps a window of the last __nbSamples samples. For example, with 3 samples of
                // 40, 60 and 80 ms, the ping is 60.
                if(__samples.Count >= __nbSamples)
                {
                    __samples.RemoveAt(0);
                }

                __samples.Add(sample);
                foreach(var s in __samples)
                {
                    sum += s;
                }
                __currentPing = sum / __samples.Count;

                OnPingUpdated(__currentPing);
            }
        }

        protected void __startCoroutine()
        {
            __stopCoroutine();
            __handle = StartCoroutine(__coroutine());
        }

        protected void __stopCoroutine()
        {
            if(__handle != null)
            {
                StopCoroutine(__handle);
                __handle = null;
            }
        }

        protected IEnumerator __coroutine()
        {
            while(true)
            {
                // connection lost... shutdown watchdog
                if(__lastReceived != null && __lastReceived.Elapsed > __disconnectTimeout)
                {
                    OnTimeout();
                    __state = State.FIRED;
                    break;
                }

                __triggerSendPing();
                // Each ping replaces the expected id, so a reply slower than __pingTimeout is
                // dropped.
                yield return new WaitForSeconds((float)__pingTimeout.TotalSeconds);
            }
        }

    }
}
