// Stand-in for the uFrame event aggregator and scene events (the framework is not available here).
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;

namespace uFrame.Kernel
{
    public enum SceneState
    {
        Instantiated,
        Loaded,
        Unloaded
    }

    public struct SceneLoaderEvent
    {
        public SceneState State;
        public Scene SceneRoot;
    }

    // Subscriptions are tied to their owner: they stop once the owner is destroyed (components) or its kernel is gone (plain services).
    internal class EventAggregator
    {
        interface IStream
        {
            void Publish(object message);
        }

        class Subscription<T> : IDisposable
        {
            public IObserver<T> Observer;
            public Func<bool> Alive;
            public bool Disposed;

            public void Dispose()
            {
                Disposed = true;
            }
        }

        class Stream<T> : IStream
        {
            readonly List<Subscription<T>> subscriptions = new List<Subscription<T>>();

            public IDisposable Add(IObserver<T> observer, Func<bool> alive)
            {
                var s = new Subscription<T> { Observer = observer, Alive = alive };
                subscriptions.Add(s);
                return s;
            }

            public void Publish(object message)
            {
                foreach (var s in subscriptions.ToArray())
                {
                    if (!s.Disposed && !s.Alive())
                    {
                        s.Disposed = true;
                    }
                    if (s.Disposed)
                    {
                        subscriptions.Remove(s);
                        continue;
                    }
                    s.Observer.OnNext((T)message);
                    var e = UniRx.ObservableExtensions.Pending;
                    if (e != null)
                    {
                        UniRx.ObservableExtensions.Pending = null;
                        ExceptionDispatchInfo.Capture(e).Throw();
                    }
                }
            }
        }

        class Observable<T> : IObservable<T>
        {
            public Stream<T> Stream;
            public Func<bool> Alive;

            public IDisposable Subscribe(IObserver<T> observer)
            {
                return Stream.Add(observer, Alive);
            }
        }

        readonly Dictionary<Type, IStream> streams = new Dictionary<Type, IStream>();

        Stream<T> GetStream<T>()
        {
            IStream stream;
            if (!streams.TryGetValue(typeof(T), out stream))
            {
                streams[typeof(T)] = stream = new Stream<T>();
            }
            return (Stream<T>)stream;
        }

        public IObservable<T> GetEvent<T>(Func<bool> alive)
        {
            return new Observable<T> { Stream = GetStream<T>(), Alive = alive };
        }

        public void Publish(Type type, object message)
        {
            if (uFrameKernel.Trace != null)
            {
                uFrameKernel.Trace(message);
            }
            IStream stream;
            if (streams.TryGetValue(type, out stream))
            {
                stream.Publish(message);
            }
        }
    }
}
