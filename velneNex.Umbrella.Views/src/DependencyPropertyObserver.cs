using System;
using System.Reactive.Subjects;

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Provides an observable wrapper around a dependency object and its dependency property lifecycle.
    /// </summary>
    /// <typeparam name="T">The dependency property type</typeparam>
    public class DependencyPropertyObserver<T> : IObserver<DependencyPropertyChanged<T>>, IObservable<DependencyPropertyChanged<T>>
    {
        /// <summary>
        /// Every subscriber shares this one subject, so a change is broadcast to all of them, and
        /// after OnError or OnCompleted no further values reach anyone.
        /// </summary>
        private readonly Subject<DependencyPropertyChanged<T>> _subject = new Subject<DependencyPropertyChanged<T>>();

        /// <summary>
        /// The observer side is implemented explicitly, so only code that casts to IObserver, such
        /// as the factory callback, can push values.
        /// </summary>
        void IObserver<DependencyPropertyChanged<T>>.OnNext(DependencyPropertyChanged<T> value)
        {
            _subject.OnNext(value);
        }

        void IObserver<DependencyPropertyChanged<T>>.OnError(Exception exception)
        {
            _subject.OnError(exception);
        }

        void IObserver<DependencyPropertyChanged<T>>.OnCompleted()
        {
            _subject.OnCompleted();
        }

        /// <summary>
        /// Subscribes the specified observer.
        /// </summary>
        /// <param name="observer">The observer.</param>
        /// <returns>An IDisposable subscription.</returns>
        public IDisposable Subscribe(IObserver<DependencyPropertyChanged<T>> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
