// Stand-in for UniRx (the library is not available here): the two operators the game uses, handed on to System.Reactive.
extern alias SystemReactive;
using System;
using System.Runtime.CompilerServices;
using Rx = SystemReactive::System.Reactive.Linq.Observable;

[assembly: InternalsVisibleTo("uFrame")]

namespace UniRx
{
    public static class Observable
    {
        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate)
        {
            return Rx.Where(source, predicate);
        }
    }

    public static class ObservableExtensions
    {
        // System.Reactive drops a subscription whose handler throws; UniRx kept it and let the exception reach
        // the publisher. The handler's exception is parked here and rethrown by the uFrame event aggregator.
        [ThreadStatic] internal static Exception Pending;

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext)
        {
            return SystemReactive::System.ObservableExtensions.Subscribe(source, x =>
            {
                try
                {
                    onNext(x);
                }
                catch (Exception e)
                {
                    Pending = e;
                }
            }, e => Pending = e);
        }
    }
}
