/*
 * Wraps a named scheduler so that each item scheduled through it is tracked by a
 * ProfilingScheduledItem that reports to an IProfilingReporter. Each Schedule overload captures
 * the caller's SchedulerContext and, when debug profiling is on, a stack trace, and records when
 * the item is expected to start. It then gives the inner scheduler a callback that runs the action
 * inside a new SchedulerContext and reports the start, the normal end or the exception. The
 * disposable returned to the caller cancels the inner work and reports the cancellation. Now and
 * Parent come from the inner scheduler; only the name belongs to the wrapper.
 */
using System;
using System.Diagnostics;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using velneNex.Umbrella.Concurrency;

namespace velneNex.Umbrella.Services.Concurrency.Profiling
{
    public class ProfilingScheduler : INamedScheduler
    {
        private readonly INamedScheduler _inner;
        private readonly IProfilingReporter _reporter;
        private readonly string _name;

        /// <summary>
        /// These are process-wide switches: IsProfilingActive is checked by Profile before it wraps
        /// a scheduler, and IsDebugProfilingActive makes each schedule call capture a StackTrace of
        /// the scheduling thread.
        /// </summary>
        public static bool IsProfilingActive { get; set; }
        public static bool IsDebugProfilingActive { get; set; }

        public ProfilingScheduler(INamedScheduler inner, IProfilingReporter reporter, string name)
        {
            _inner = inner;
            _reporter = reporter;
            _name = name;
        }

        /// <summary>
        /// The action receives topMostScheduler, not the inner scheduler, so any work it schedules
        /// through that argument is profiled again. For immediate work the expected start is the
        /// inner scheduler's Now at call time.
        /// </summary>
        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, Func<IScheduler, TState, IDisposable> action)
        {
            SchedulerContext originContext = SchedulerContext.Current;
            var item = new ProfilingScheduledItem(_reporter, originContext, _inner, _inner.Now);
            var callstack = IsDebugProfilingActive ? new StackTrace() : null;
            var innerDisposable = _inner.Schedule(state, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));
            // The item is created before scheduling and shared by the callback and this
            // disposable; disposing the result both disposes the inner work and calls
            // ReportCanceled.
            return new CompositeDisposable(innerDisposable, new DisposableAction(item.ReportCanceled));
        }

        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            SchedulerContext originContext = SchedulerContext.Current;
            // Relative due times are normalized first, so a dueTime of -2 seconds counts as zero
            // and the expected start is DateTimeOffset.UtcNow, while 3 seconds gives UtcNow plus 3
            // seconds.
            var item = new ProfilingScheduledItem(_reporter, originContext, _inner, DateTimeOffset.UtcNow + Scheduler.Normalize(dueTime));
            var callstack = IsDebugProfilingActive ? new StackTrace() : null;
            var innerDisposable = _inner.Schedule(state, dueTime, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));
            return new CompositeDisposable(innerDisposable, new DisposableAction(item.ReportCanceled));
        }

        public IDisposable InternalSchedule<TState>(INamedScheduler topMostScheduler, TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            SchedulerContext originContext = SchedulerContext.Current;
            // An absolute due time is recorded unchanged as the expected start.
            var item = new ProfilingScheduledItem(_reporter, originContext, _inner, dueTime);
            var callstack = IsDebugProfilingActive ? new StackTrace() : null;
            var innerDisposable = _inner.Schedule(state, dueTime, (scheduler, s) => InnerExecute(originContext, item, topMostScheduler, s, action, callstack));
            return new CompositeDisposable(innerDisposable, new DisposableAction(item.ReportCanceled));
        }


        private IDisposable InnerExecute<TState>(SchedulerContext origin, ProfilingScheduledItem item, INamedScheduler scheduler, TState state, Func<IScheduler, TState, IDisposable> action, StackTrace callstack)
        {
            // The new context links the origin captured at schedule time with the scheduler the
            // action sees and the optional stack trace; the using block disposes it on both the
            // normal exit and the exceptional one.
            using (var context = new SchedulerContext(origin, scheduler, callstack))
            {
                item.ReportBegin();
                try
                {
                    var result = action(scheduler, state);
                    item.ReportEndNormally();
                    return result;
                }
                catch (Exception ex)
                {
                    // The failure is reported and then rethrown with its original stack, so the
                    // inner scheduler still sees the exception.
                    item.ReportEndWithException(ex);
                    throw;
                }
            }
        }

        #region INamedScheduler Members

        /// <summary>
        /// Each public overload passes this wrapper itself as the scheduler the action receives.
        /// </summary>
        public IDisposable Schedule<TState>(TState state, Func<IScheduler, TState, IDisposable> action)
        {
            return InternalSchedule(this, state, action);
        }

        public IDisposable Schedule<TState>(TState state, TimeSpan dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return InternalSchedule(this, state, dueTime, action);
        }

        public IDisposable Schedule<TState>(TState state, DateTimeOffset dueTime, Func<IScheduler, TState, IDisposable> action)
        {
            return InternalSchedule(this, state, dueTime, action);
        }

        DateTimeOffset IScheduler.Now
        {
            get { return _inner.Now; }
        }

        INamedScheduler INamedScheduler.Parent
        {
            get { return _inner.Parent; }
        }

        string INamedScheduler.Name
        {
            get { return _name; }
        }

        #endregion

        public override string ToString()
        {
            return this.GetFullName();
        }
    }
}
