using System;
using System.Collections.Generic;
using System.Diagnostics.Contracts;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;
using System.Reflection;
using System.Windows.Threading;
using ApplicationFramework.Utils;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

namespace ApplicationFramework.Extensions
{
    public static class ObservableHelpers
    {
        public static IObservable<bool> SelectNotNull<T>(this IObservable<T> source) where T : class
        {
            return source.Select(v => v != null);
        }

        /// <summary>
        /// Returns source unchanged when it already is IObservable&lt;T&gt;. Otherwise it adapts
        /// the first IObservable&lt;X&gt; the object implements whose X is T or derives from it.
        /// Returns null if source is null or nothing matches.
        /// </summary>
        public static IObservable<T> Coerse<T>(this object source)
        {
            var target = source as IObservable<T>;
            if (target != null)
            {
                return target;
            }

            if (source != null)
            {
                var sourceType = source.GetType();
                var sourceObservableTypes = from t in sourceType.GetInterfaces()
                                            where t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IObservable<>)
                                            select t;
                foreach (var sourceObservableType in sourceObservableTypes)
                {
                    var sourceObservableTypeArgs = sourceObservableType.GetGenericArguments();
                    var sourceObservableElementType = sourceObservableTypeArgs[0];
                    if (typeof(T).IsAssignableFrom(sourceObservableElementType))
                    {
                        var interfaceMap = sourceType.GetInterfaceMap(sourceObservableType);
                        var subscribe = interfaceMap.TargetMethods[0]; // contract only has one method, IObservable<T>.Subscribe(IObserver<'T>)
                        return Observable.Create<T>(observer =>
                        {
                            var coercingObserverType = typeof(CoercingObserver<,>).MakeGenericType(sourceObservableElementType, typeof(T));
                            var adapterObserver = Activator.CreateInstance(coercingObserverType, observer);
                            return (IDisposable)subscribe.Invoke(source, new[] { adapterObserver });
                        });
                    }
                }
            }

            return null;
        }

        public static IObservable<object> Coerse(this object source)
        {
            return source.Coerse<object>();
        }

        /// <summary>
        /// Same lookup for observers: the first IObserver&lt;X&gt; with X equal to or derived from
        /// TSource is wrapped. Returns null when target is null or nothing matches.
        /// </summary>
        internal static IObserver<TSource> CoerceObserver<TSource>(this object target)
        {
            var observer = target as IObserver<TSource>;
            if (observer != null)
            {
                return observer;
            }

            if (target != null)
            {
                var targetType = target.GetType();
                var targetObserverTypes = from t in targetType.GetInterfaces()
                                          where t.IsGenericType && t.GetGenericTypeDefinition() == typeof(IObserver<>)
                                          select t;
                foreach (var targetObserverType in targetObserverTypes)
                {
                    var targetObserverTypeArgs = targetObserverType.GetGenericArguments();
                    var targetObserverElementType = targetObserverTypeArgs[0];
                    if (typeof(TSource).IsAssignableFrom(targetObserverElementType))
                    {
                        var coercingObserverType = typeof(CoercingObserver<,>).MakeGenericType(typeof(TSource), targetObserverElementType);
                        return (IObserver<TSource>)Activator.CreateInstance(coercingObserverType, target);
                    }
                }
            }

            return null;
        }

        public static AsyncBehaviorSubject<T> ToSubject<T>(this velneNex.Umbrella.IAsyncValue<T> value, IScheduler scheduler)
        {
            return new AsyncBehaviorSubject<T>(value, scheduler);
        }

        public static IObservable<T> Retry<T, TException>(this IObservable<T> source, int @try, TimeSpan interval, IScheduler scheduler) where TException : Exception
        {
            // The same source is subscribed again on each attempt, and the attempt number is
            // ignored.
            return Retry<T, TException>(_ => source, @try, interval, scheduler);
        }

        public static IObservable<T> Retry<T, TException>(this Func<int, IObservable<T>> sourceFactory, int @try, TimeSpan interval, IScheduler scheduler) where TException : Exception
        {
            // Attempts are numbered from 1. Attempt 1 is created as soon as this runs, not at
            // subscription; later attempts are created inside Defer after the timer fires.
            return InnerRetry(sourceFactory, (i, e) => !(e is TException), (i, e) => Observable.Throw<T>(e, scheduler), 1, @try, interval, scheduler);
        }

        private static IObservable<T> InnerRetry<T>(this Func<int, IObservable<T>> sourceFactory, Func<int, Exception, bool> exceptionFilter, Func<int, Exception, IObservable<T>> exceptionHandler, int currentTry, int remaingTries, TimeSpan interval, IScheduler scheduler)
        {
            // This handler may never be called (when remainingTries is 1)
            Func<IObservable<T>> defaultHandler = () => Observable.Defer(() => Observable.Timer(interval, scheduler).SelectMany(_ => sourceFactory.InnerRetry(exceptionFilter, exceptionHandler, currentTry + 1, remaingTries - 1, interval, scheduler)));
            // The last attempt has no Catch, so its error reaches the subscriber whatever its
            // type. An @try of 0 or less acts like 1.
            return remaingTries <= 1
                       ? sourceFactory(currentTry)
                       : sourceFactory(currentTry).Catch((Exception ex) => exceptionFilter(currentTry, ex) ? exceptionHandler(currentTry, ex) : defaultHandler());
        }

        /// <summary>
        /// Invokes an asynchronous action when an observable sequence fails or completes, and propagates the termination once the action has produced its result.
        /// </summary>
        /// <typeparam name="T"> The type of the elements in the source sequence. </typeparam>
        /// <param name="source"> The source sequence. </param>
        /// <param name="onError"> The action to invoke on sequence error. When its <see cref="Unit" /> result is produced, the error is propagated. </param>
        /// <param name="onComplete"> The action to invoke on sequence completion. The <see cref="Unit" /> result is intended to indicate that the order of execution is preserved. When it returns, the sequence completion is propagated. </param>
        /// <returns> The source sequence with the side-effecting behavior applied. </returns>
        public static IObservable<T> DoAsync<T>(this IObservable<T> source, Func<Exception, velneNex.Umbrella.IAsyncValue<Unit>> onError, Func<velneNex.Umbrella.IAsyncValue<Unit>> onComplete)
        {
            // Termination waits for the action. An error from onError's action replaces the
            // original error, and completion is held until onComplete's action completes.
            return Observable.Create<T>(
                observer =>
                {
                    var disposables = new CompositeDisposable();
                    source.Subscribe(
                        observer.OnNext,
                        e => onError(e).Subscribe(_ => observer.OnError(e), observer.OnError).DisposeWith(disposables),
                        () => onComplete().Subscribe(_ => { }, observer.OnError, observer.OnCompleted).DisposeWith(disposables))
                        .DisposeWith(disposables);
                    
                    return disposables;
                });
        }

        /// <summary>
        /// Example: timeSpan 500 ms and values at 0, 100 and 200 ms give one list of three at about
        /// 700 ms. One list is emitted after each quiet gap.
        /// </summary>
        public static IObservable<IList<T>> WindowBuffer<T>(this IObservable<T> source, TimeSpan timeSpan, IScheduler scheduler)
        {
            // Bufferize from first element received until stream is idle for specified amount of time.
            // Will create a sort of a "high-pass" filter letting only the elements that are siganificatly apart
            return
                Observable.Defer(() =>
                {
                    // Publish lets the buffered values and the Throttle that closes each buffer
                    // share one source subscription. It is connected once both are subscribed, so
                    // the one Throttle sees every value, and released in Finally.
                    var publishedSource = source.Publish();
                    IDisposable publishedSubscription = null;
                    return
                        publishedSource
                            .Buffer(
                                // This takes the first value that is NOT followed by a value shortly after
                                // Unlike a timeout, this doesn't fail or error or timeout
                                publishedSource
                                    .Throttle(timeSpan, scheduler))
                            .DoOnSubscribe(() => publishedSubscription = publishedSource.Connect())
                            .Finally(() => publishedSubscription.SafeDispose());
                });
        }

        /// <summary>
        /// Adds a timeout to an observable if a <b>timeout</b> is specified.
        /// </summary>
        /// <typeparam name="T">Type of the element.</typeparam>
        /// <param name="source">Source observable.</param>
        /// <param name="dueTime">An optional timeout.</param>
        /// <param name="scheduler">Scheduler for signaling the timeout.</param>
        /// <returns>
        /// <see cref="Observable.Timeout{T}(System.IObservable{T},System.TimeSpan,System.Reactive.Concurrency.IScheduler)"/> if
        /// <b>dueTime</b> is specified, otherwise <b>source</b> itself.
        /// </returns>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan? dueTime, IScheduler scheduler)
        {
            if (dueTime == null)
            {
                return source;
            }

            return Observable.Timeout(source, dueTime.Value, scheduler);
        }

        public static IObservable<T> Performance<T>(this IObservable<T> source, string logName)
        {
            // Whatever Measure returns is created at subscription and disposed at termination or
            // unsubscription, so the measurement spans the whole subscription.
            return Observable.Using(
                () => velneNex.Umbrella.Services.Diagnostics.Performance.Measure(logName),
                _ => source);
        }

        public static velneNex.Umbrella.IAsyncValue<T> Performance<T>(this velneNex.Umbrella.IAsyncValue<T> source, string logName)
        {
            return Observable.Using(
                    () => velneNex.Umbrella.Services.Diagnostics.Performance.Measure(logName),
                    _ => source)
                .AsAsyncValue();
        }

        /// <summary>
        /// Sets a min delay rate between elements
        /// </summary>
        /// <typeparam name="T">The type of observable source</typeparam>
        /// <param name="source">The observable source</param>
        /// <param name="minDelayBetweenElements">The minimal delay between elements - if the observable fires more than 1 element between minDelayBetweenElements, all elements will be fireed in minDelayBetweenElements rate</param>
        /// <param name="scheduler">The scheduler on which to perform this operation</param>
        /// <returns>An observable with secured rate</returns>
        public static IObservable<T> ApplicationFrameworkMinDelaySample<T>(this IObservable<T> source, TimeSpan minDelayBetweenElements, IScheduler scheduler)
        {
            // Each new value cancels the one still waiting, so a burst delivers only its latest
            // value. Example: 1 s delay and values at 0, 0.2 and 0.4 s: 0 is emitted at once, 0.2
            // is dropped, 0.4 comes at 1 s.
            return Observable.Create<T>(
                observer =>
                {
                    // MinValue puts the first scheduled time in the past, so the first value is
                    // not delayed.
                    var nextValueTimeStamp = DateTimeOffset.MinValue;
                    SerialDisposable serial = new SerialDisposable();

                    // On termination or unsubscription, Finally cancels any value still waiting,
                    // and that value is never emitted. Errors and completion are not delayed.
                    return source.Finally(serial.Dispose).Subscribe(
                        value =>
                        {
                            serial.Disposable = scheduler.Schedule(nextValueTimeStamp, () =>
                            {
                                nextValueTimeStamp = scheduler.Now + minDelayBetweenElements;
                                observer.OnNext(value);
                            });
                        },
                        observer.OnError,
                        observer.OnCompleted);
                });
        }

        /// <summary>
        /// Forwards every value at once and emits one extra Unit after each quiet period of delay.
        /// Example: delay 300 ms and values at 0 and 100 ms give Units at 0, 100 and 400 ms.
        /// </summary>
        public static IObservable<Unit> AddValue(this IObservable<Unit> source, TimeSpan delay, IScheduler scheduler)
        {
            return Observable.Create<Unit>(
                observer =>
                {
                    var serial = new SerialDisposable();

                    var subscription = source.Subscribe(
                        v =>
                        {
                            // Assigning to serial cancels the pending extra Unit, which restarts
                            // the delay.
                            serial.Disposable = scheduler.Schedule(delay, () => observer.OnNext(Unit.Default));
                            observer.OnNext(v);
                        },
                        observer.OnError,
                        observer.OnCompleted);

                    return new CompositeDisposable { serial, subscription };
                });
        }
    }
}
