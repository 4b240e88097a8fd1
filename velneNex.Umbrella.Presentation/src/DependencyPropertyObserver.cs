/*
 * Relays dependency property change records, produced by the factory's metadata callback, to any
 * number of Rx subscribers through a single Subject. The IObserver side is implemented explicitly,
 * so pushing a record requires a cast to IObserver, while Subscribe stays public.
 */
namespace velneNex.Umbrella.Presentation
{
    using System;
    using System.Reactive.Subjects;

    public class DependencyPropertyObserver<T> : IObserver<DependencyPropertyChanged<T>>, IObservable<DependencyPropertyChanged<T>>
    {
        /// <summary>
        /// A Subject does not replay, so subscribers see only changes raised after they subscribe.
        /// </summary>
        readonly Subject<DependencyPropertyChanged<T>> _subject = new Subject<DependencyPropertyChanged<T>>();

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

        public IDisposable Subscribe(IObserver<DependencyPropertyChanged<T>> observer)
        {
            return _subject.Subscribe(observer);
        }
    }
}
