using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Async
{
    /// <summary>
    /// Forwards the values of all its sources, and an error pushed through OnError, to its
    /// subscribers.
    /// </summary>
    public abstract class AsyncObservable<T> : IObservable<T>
    {
        private readonly Subject<T> errors = new Subject<T>();
        private readonly IObservable<T> source;

        protected AsyncObservable(params IObservable<T>[] sources)
        {
            source = sources.Merge().Merge(errors);
        }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            return source.Subscribe(observer);
        }

        public void OnError(Exception error)
        {
            errors.OnError(error);
        }
    }
}
