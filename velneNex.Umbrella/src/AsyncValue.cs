/*
 * Builds single-value asynchronous results (IAsyncValue) on Reactive Extensions observables.
 * Factories start a function or give a value on a scheduler, and the conversions and projections
 * all end in AsAsyncValue, which passes an existing IAsyncValue through and wraps any other
 * observable with Take(1). DeferredStart only schedules its work when someone subscribes, so each
 * subscriber gets its own run of the function.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;

namespace velneNex.Umbrella
{
    public static class AsyncValue
    {
        /// <summary>
        /// Nothing runs until subscription; each subscription runs the function once on the
        /// scheduler, and disposing before it has run cancels it.
        /// </summary>
        public static IAsyncValue<T> DeferredStart<T>(Func<T> function, IScheduler scheduler)
        {
            // The disposable returned by Schedule is what Create hands to the subscriber, so
            // disposing the subscription cancels work that has not started yet.
            return Observable.Create<T>(observer => scheduler.Schedule(() =>
            {
                T value;
                // Only the function is inside the try, so an exception thrown by the observer's
                // OnNext is not turned into OnError.
                try
                {
                    value = function();
                }
                catch (Exception e)
                {
                    observer.OnError(e);
                    // Returning here means no value or completion follows the error.
                    return;
                }
                observer.OnNext(value);
                observer.OnCompleted();
            })).AsAsyncValue();
        }

        public static IAsyncValue<Unit> DeferredStart(Action action, IScheduler scheduler)
        {
            // Wraps the action so it yields Unit, reusing the scheduling and error handling of the
            // generic overload.
            return DeferredStart(() =>
            {
                action();
                return Unit.Default;
            }, scheduler);
        }

        public static IAsyncValue<T> Return<T>(T value)
        {
            return Observable.Return(value).AsAsyncValue();
        }

        public static IAsyncValue<T> Return<T>(T value, IScheduler scheduler)
        {
            return Observable.Return(value, scheduler).AsAsyncValue();
        }

        public static IAsyncValue<T> Empty<T>(IScheduler scheduler)
        {
            return Observable.Empty<T>(scheduler).AsAsyncValue();
        }

        /// <summary>
        /// The source's first value, then completion: a live source (an identity, a polled account)
        /// gives its current value and is left at once.
        /// </summary>
        public static IAsyncValue<T> AsAsyncValue<T>(this IObservable<T> source)
        {
            // An existing IAsyncValue is returned as it is rather than wrapped in a second
            // Take(1).
            return source as IAsyncValue<T> ?? new AnonymousAsyncValue<T>(source.Take(1));
        }

        /// <summary>
        /// Turns the notifications back into values, completion and error.
        /// </summary>
        public static IAsyncValue<T> AsAsyncValue<T>(this IObservable<Notification<T>> source)
        {
            return source.Dematerialize().AsAsyncValue();
        }

        public static IAsyncValue<TResult> SelectValue<T, TResult>(this IObservable<T> source, Func<T, IObservable<TResult>> selector)
        {
            // SelectMany merges the inner observables, so the result is the first value that any
            // of them gives.
            return source.SelectMany(selector).AsAsyncValue();
        }

        public static IAsyncValue<Unit> SelectValueUnit<T>(this IObservable<T> source)
        {
            return source.Select(_ => Unit.Default).AsAsyncValue();
        }

        public static IAsyncValue<TResult> Select<T, TResult>(this IAsyncValue<T> source, Func<T, TResult> selector)
        {
            // Observable.Select is called statically so the call binds to the Rx operator and not
            // back to this overload, which would recurse.
            return Observable.Select(source, selector).AsAsyncValue();
        }

        public static IAsyncValue<Unit> SelectUnit<T>(this IAsyncValue<T> source)
        {
            return source.SelectValueUnit();
        }

        /// <summary>
        /// One Unit once every value has given one.
        /// </summary>
        public static IAsyncValue<Unit> Zip(this IEnumerable<IAsyncValue<Unit>> sources)
        {
            // Zip waits for one value from each source: three sources each giving Unit produce one
            // list of three, mapped to a single Unit.
            return Observable.Zip(sources).SelectValueUnit();
        }

        /// <summary>
        /// Adds no behaviour of its own; it only lets the Take(1) observable built by AsAsyncValue
        /// be typed as an IAsyncValue.
        /// </summary>
        private class AnonymousAsyncValue<T> : IAsyncValue<T>
        {
            private readonly IObservable<T> _source;

            public AnonymousAsyncValue(IObservable<T> source)
            {
                _source = source;
            }

            public IDisposable Subscribe(IObserver<T> observer)
            {
                return _source.Subscribe(observer);
            }
        }
    }
}
