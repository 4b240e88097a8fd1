/*
 * Adapts three delegates to IObserver<T>, calling the matching one for each notification with no
 * checks of its own.
 */
using System;

namespace velneNex.Umbrella.Async
{
    /// <summary>
    /// An observer made of three delegates.
    /// </summary>
    public class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        /// <summary>
        /// None of the delegates may be null: a null one throws when its notification arrives.
        /// </summary>
        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value)
        {
            onNext(value);
        }

        public void OnError(Exception error)
        {
            onError(error);
        }

        public void OnCompleted()
        {
            onCompleted();
        }
    }
}
