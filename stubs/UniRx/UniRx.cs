// Stand-in for UniRx: Interval and IntervalFrame tick on the frame loop; First and Subscribe; disposing cancels.
using System;
using UnityEngine;

namespace UniRx
{
    public enum FrameCountType { Update, FixedUpdate, EndOfFrame }

    public static class Observable
    {
        sealed class Ticker : IObservable<long>
        {
            readonly Func<Func<bool>> makeDue;
            public Ticker(Func<Func<bool>> makeDue) { this.makeDue = makeDue; }

            public IDisposable Subscribe(IObserver<long> observer)
            {
                var due = makeDue();
                long n = 0;
                var sub = new Subscription();
                Action tick = null;
                tick = () =>
                {
                    if (sub.disposed) { Player.OnFrame -= tick; return; }
                    if (due()) observer.OnNext(n++);
                };
                sub.onDispose = () => Player.OnFrame -= tick;
                Player.OnFrame += tick;
                return sub;
            }
        }

        sealed class Subscription : IDisposable
        {
            internal bool disposed;
            internal Action onDispose;
            public void Dispose() { if (disposed) return; disposed = true; onDispose?.Invoke(); }
        }

        sealed class FirstOf<T> : IObservable<T>
        {
            readonly IObservable<T> source;
            public FirstOf(IObservable<T> source) { this.source = source; }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                IDisposable inner = null;
                bool done = false;
                inner = source.Subscribe(new Observer<T>(v =>
                {
                    if (done) return;
                    done = true;
                    inner?.Dispose();
                    observer.OnNext(v);
                    observer.OnCompleted();
                }));
                if (done) inner.Dispose();
                return inner;
            }
        }

        internal sealed class Observer<T> : IObserver<T>
        {
            readonly Action<T> onNext;
            public Observer(Action<T> onNext) { this.onNext = onNext; }
            public void OnNext(T value) => onNext(value);
            /// <summary>
            /// Errors are only logged here; UniRx's Subscribe with just an onNext handler rethrows
            /// them instead.
            /// </summary>
            public void OnError(Exception error) => Debug.LogException(error);
            public void OnCompleted() { }
        }

        public static IObservable<long> Interval(TimeSpan period) => new Ticker(() =>
        {
            float next = Time.time + (float)period.TotalSeconds;
            return () =>
            {
                if (Time.time < next) return false;
                next += (float)period.TotalSeconds;
                return true;
            };
        });

        /// <summary>
        /// frameCountType is ignored, and every kind counts the same per-frame ticks, whereas UniRx
        /// counts Update, FixedUpdate or end-of-frame ticks as chosen.
        /// </summary>
        public static IObservable<long> IntervalFrame(int intervalFrameCount, FrameCountType frameCountType = FrameCountType.Update)
            => new Ticker(() =>
            {
                int frames = 0;
                return () => ++frames % Math.Max(intervalFrameCount, 1) == 0;
            });

        public static IObservable<T> First<T>(this IObservable<T> source) => new FirstOf<T>(source);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
            => source.Subscribe(new Observable.Observer<T>(onNext));
    }
}
