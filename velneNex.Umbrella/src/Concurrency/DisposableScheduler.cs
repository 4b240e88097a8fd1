/*
 * Pairs a scheduler with a separate resource: scheduling and the clock go to the wrapped
 * scheduler, and Dispose disposes only the resource. GenericSchedulers.CreateEventLoop passes an
 * error-catching wrapper as the scheduler and the event loop as the resource. Disposing therefore
 * ends the loop even though work goes through the wrapper.
 */
using System;
using System.Reactive.Concurrency;

namespace velneNex.Umbrella.Concurrency
{
    /// <summary>
    /// A scheduler that owns a resource, such as the thread of an event loop, released on Dispose.
    /// </summary>
    public sealed class DisposableScheduler : IScheduler, IDisposable
    {
        private readonly IScheduler _scheduler;
        /// <summary>
        /// May differ from _scheduler, as when the scheduler is a wrapper around this resource.
        /// </summary>
        private readonly IDisposable _disposable;

        public DisposableScheduler(IScheduler scheduler, IDisposable disposable)
        {
            _scheduler = scheduler;
            _disposable = disposable;
        }

        public DateTimeOffset Now
        {
            get { return _scheduler.Now; }
        }

        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return _scheduler.Schedule(state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return _scheduler.Schedule(state, dueTime, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return _scheduler.Schedule(state, dueTime, action);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
    }
}
