/*
 * Buffers analytics entries in an in-memory queue and forwards them later to an inner analytics
 * service. LogAction only enqueues, on the storage scheduler. A two-minute timer on the send
 * scheduler dequeues up to ten entries at a time and passes them to the inner service, with at
 * most two sends running at once; an entry whose send fails goes back on the queue through Save.
 * The queue is shared by both schedulers and guarded by its own lock. The constructor starts the
 * timer and Dispose stops it; the navigation, location and error members throw
 * NotSupportedException.
 */
namespace ApplicationFramework.Services.Analytics
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using ApplicationFramework.Contracts.Analytics;
    using log4net;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;

    public class AnalyticsBufferedStorageService : IAnalyticsService, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        private readonly IScheduler _storageOperationScheduler;
        private readonly IScheduler _sendScheduler;
        private readonly IAnalyticsService _innerAnalyticsService;
        private readonly Queue<IAnalyticsEntry> _analyticsEntries;
        private IDisposable _monitorDisposable;

        public AnalyticsBufferedStorageService(
            IScheduler storageOperationScheduler,
            IScheduler sendScheduler, 
            IAnalyticsService innerAnalyticsService)
        {
            _storageOperationScheduler = storageOperationScheduler;
            _sendScheduler = sendScheduler;
            _innerAnalyticsService = innerAnalyticsService;
            _analyticsEntries = new Queue<IAnalyticsEntry>();
            MonitorEntriesToSend();
        }

        private void MonitorEntriesToSend()
        {
            // The first tick comes two minutes after construction and then every two minutes. An
            // empty queue yields an already finished unit value, so nothing is read. Any error
            // that reaches the subscription is logged and ends the monitoring, so no later ticks
            // are processed.
            _monitorDisposable = Observable.Timer(TimeSpan.FromMinutes(2), TimeSpan.FromMinutes(2), _sendScheduler)
                .SelectMany(_ => IsQueueEmpty() ? AsyncValue.Return(Unit.Default, _sendScheduler) : SendNextAnalyticsEntry())
                .Subscribe(_ => { },
                           e => _log.Error("Error monitoring analytics entries", e));
        }

        /// <summary>
        /// The lock is needed because the queue is also touched on the storage scheduler.
        /// </summary>
        private bool IsQueueEmpty()
        {
            lock (_analyticsEntries)
            {
                return _analyticsEntries.Empty();
            }
        }

        /// <summary>
        /// Read is lazy, so entries leave the queue only as Merge enumerates it. The Catch falls
        /// back to Save, which re-enqueues the entry at the tail. ToArray waits until every send or
        /// re-enqueue has finished before the batch produces its value.
        /// </summary>
        private IAsyncValue<Unit> SendNextAnalyticsEntry()
        {
            return
                Observable.Merge(
                    Read(10).Select(entry =>
                      _innerAnalyticsService.LogAction(entry).Catch(Save(entry))), 2, _sendScheduler)
              .ToArray()
              .SelectValueUnit();
        }

        public bool Initialized { get { return true; } }

        public string Name { get { return "Persistent Analytics Storage Service"; } }

        /// <summary>
        /// The entry is only queued here; the Info log line reports the enqueue, not a delivery to
        /// the inner service.
        /// </summary>
        public IAsyncValue<Unit> LogAction(IAnalyticsEntry entry)
        {
            return
                Save(entry)
               .Do(_ => _log.Info("Analytics Action '" + entry.Name + "' Logged."))
               .AsAsyncValue();
        }

        private IAsyncValue<Unit> Save(IAnalyticsEntry entry)
        {
            return AsyncValue.DeferredStart(() =>
                {
                    // Enqueue runs on the storage scheduler and Dequeue runs on the send
                    // scheduler; every access to the queue takes its lock.
                    lock (_analyticsEntries)
                    {
                        _analyticsEntries.Enqueue(entry);
                    }
                    return Unit.Default;
                }, _storageOperationScheduler);
        }

        /// <summary>
        /// Each entry is dequeued under a separate, short lock. The loop stops early once the queue
        /// is empty, so with 3 queued entries and count 10 it yields 3.
        /// </summary>
        private IEnumerable<IAnalyticsEntry> Read(int count)
        {
            for (int i = 0; i < count; i++)
            {
                IAnalyticsEntry entry = null;
                bool found = false;
                lock (_analyticsEntries)
                {
                    if (_analyticsEntries.Any())
                    {
                        entry = _analyticsEntries.Dequeue();
                        found = true;
                    }
                }
                if (!found)
                {
                    yield break;
                }
                // The yield is outside the lock, so the caller's code never runs while the queue
                // is locked.
                yield return entry;
            }
        }

        /// <summary>
        /// Entries still in the queue stay there and are not sent.
        /// </summary>
        public void Dispose()
        {
            _monitorDisposable.SafeDispose();
            _monitorDisposable = null;
        }

        public IAsyncValue<Unit> LogNavigation(DateTime dateTimeUtc, Uri navigationUri)
        {
            throw new NotSupportedException();
        }

        public IAsyncValue<Unit> SetLocation(double latitude, double longitude, float accuracy)
        {
            throw new NotSupportedException();
        }

        public IAsyncValue<Unit> LogError(DateTime dateTimeUtc, string message, Exception exception)
        {
            throw new NotSupportedException();
        }
    }
}
