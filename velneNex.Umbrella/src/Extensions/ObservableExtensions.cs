using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Reactive;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Extensions
{
    public static class ObservableExtensions
    {
        public static IObservable<Unit> SelectUnit<T>(this IObservable<T> source)
        {
            return source.Select(_ => Unit.Default);
        }

        public static IObservable<bool> WhereTrue(this IObservable<bool> source)
        {
            return source.Where(value => value);
        }

        /// <summary>
        /// Drops the null values.
        /// </summary>
        public static IObservable<T> Trim<T>(this IObservable<T> source)
        {
            return source.Where(value => value != null);
        }

        /// <summary>
        /// Continues with the fallback when the source completes without a value; the fallback is
        /// not subscribed otherwise.
        /// </summary>
        public static IObservable<T> WhenEmpty<T>(this IObservable<T> source, IObservable<T> fallback)
        {
            return Observable.Defer(() =>
            {
                var hasValue = false;
                return source
                    .Do(_ => hasValue = true)
                    .Concat(Observable.Defer(() => hasValue ? Observable.Empty<T>() : fallback));
            });
        }

        /// <summary>
        /// Runs the action on every subscription, right after the subscription to the source is made.
        /// </summary>
        public static IObservable<T> DoOnSubscribe<T>(this IObservable<T> source, Action action)
        {
            return Observable.Create<T>(observer =>
            {
                var subscription = source.Subscribe(observer);
                action();
                return subscription;
            });
        }

        /// <summary>
        /// Each value starts the selector's sequence and disposes the one started by the previous
        /// value.
        /// </summary>
        public static IObservable<TResult> SelectManyDisposePrevious<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
        {
            return source.Select(selector).Switch();
        }

        /// <summary>
        /// The collection now and after each change it notifies; a collection that does not notify
        /// gives only its current state.
        /// </summary>
        public static IObservable<IEnumerable<T>> ObserveEnumerable<T>(this ICollection<T> collection)
        {
            var notifying = collection as INotifyCollectionChanged;
            if (notifying == null)
                return Observable.Return<IEnumerable<T>>(collection);

            return Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                    h => notifying.CollectionChanged += h,
                    h => notifying.CollectionChanged -= h)
                .Select(_ => (IEnumerable<T>)collection)
                .StartWith(collection);
        }
    }
}
