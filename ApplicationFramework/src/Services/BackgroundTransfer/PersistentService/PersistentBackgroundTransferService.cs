/*
 * Keeps a transfer queue in the store and hands waiting items to an inner transfer service as that
 * service reports room. Enqueue stores an item, gives it a Transfer whose subject reports its
 * status, announces it to its scope and wakes the pump. The pump runs one feed per signal: each
 * feed asks the inner service for room, takes and marks that many stored items, and starts them.
 * When an inner transfer ends, Complete writes the end to the store, ends the subject and wakes
 * the pump again. Transfers are shared by item Id under _gate, and Start must run before anything
 * is fed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Services.BackgroundTransfer.PersistentService.Configurations;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// The transfer queue kept in the database. Waiting items are handed to the inner service as it
    /// has room for them; their end (completed, failed or canceled) is written back to the store.
    /// The pause state is stored through the state service, so it survives a restart.
    /// </summary>
    public class PersistentBackgroundTransferService : IBackgroundTransferService, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISchedulers _schedulers;
        private readonly BackgroundTransferStore _store;
        private readonly IBackgroundTransferStateService _stateService;
        private readonly IBackgroundTransferService _innerService;
        /// <summary>
        /// Passed to each item this service creates.
        /// </summary>
        private readonly string _tempDownloadDirectory;
        /// <summary>
        /// Guards _transfers and _pump; _scopes and each Transfer have their own locks.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// One subject per scope, created by ObserveScope and fed by Announce.
        /// </summary>
        private readonly IDictionary<string, ISubject<IBackgroundTransferItemStatusObservable>> _scopes = new Dictionary<string, ISubject<IBackgroundTransferItemStatusObservable>>();
        /// <summary>
        /// Items of this run that are waiting or transferring, by item Id.
        /// </summary>
        private readonly IDictionary<string, Transfer> _transfers = new Dictionary<string, Transfer>();
        /// <summary>
        /// Any value pushed here asks the pump for one more feed.
        /// </summary>
        private readonly Subject<Unit> _wakeUp = new Subject<Unit>();
        /// <summary>
        /// Replays the latest state to each new subscriber, so State always begins with the current
        /// one.
        /// </summary>
        private readonly ReplaySubject<ServiceState> _state;

        /// <summary>
        /// Null until the first Start finishes, and null again after Dispose. While it is non-null,
        /// no second pump is built.
        /// </summary>
        private IDisposable _pump;
        private bool _isStarted;
        /// <summary>
        /// Checked by each feed; while it is set, nothing new is handed to the inner service.
        /// </summary>
        private bool _isPaused;

        public PersistentBackgroundTransferService(ISchedulers schedulers, BackgroundTransferStore store, IServiceLocator serviceLocator, IBackgroundTransferStateService stateService, IBackgroundTransferService innerService, string tempDownloadDirectory)
        {
            _schedulers = schedulers;
            _store = store;
            _stateService = stateService;
            _innerService = innerService;
            _tempDownloadDirectory = tempDownloadDirectory;
            ServiceLocator = serviceLocator;

            // Items read back from the store get their service through the store.
            _store.Service = this;

            _state = new ReplaySubject<ServiceState>(1, _schedulers.ThreadPool);
            _state.OnNext(ServiceState.Stopped);
        }

        internal IServiceLocator ServiceLocator { get; private set; }

        public IBackgroundTransferItem Create(string scope, string uri)
        {
            return new PersistentBackgroundTransferItem(this, _tempDownloadDirectory, scope, uri);
        }

        /// <summary>
        /// Items of this run report their live status. Older items report what the store holds:
        /// a completed item completes, a failed or canceled one fails with its stored error.
        /// </summary>
        public IAsyncValue<IEnumerable<IBackgroundTransferItemStatusObservable>> GetQueue(string scope, int page, int perPage, IScheduler scheduler)
        {
            // ToStatusObservable turns each stored item of the page into a status stream. ToArray
            // makes this happen once, so waiting items get their Transfer entry right away rather
            // than on each enumeration.
            return _store.GetQueue(scope, page, perPage, scheduler)
                         .Select(items => (IEnumerable<IBackgroundTransferItemStatusObservable>)items.Select(ToStatusObservable).ToArray())
                         .AsAsyncValue();
        }

        public IAsyncValue<bool> IsInQueue(Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler)
        {
            return _store.IsInStore(equalityComparer, scheduler);
        }

        public IAsyncValue<IEnumerable<T>> AreInQueue<T>(IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler)
        {
            return _store.AreInStore(items, equalityComparerFactory, scheduler)
                         .Select(inQueue => (IEnumerable<T>)inQueue)
                         .AsAsyncValue();
        }

        /// <summary>
        /// Emits each item of the scope once per run: when it is enqueued, or when an item stored
        /// by an earlier run starts transferring.
        /// </summary>
        public IObservable<IBackgroundTransferItemStatusObservable> ObserveScope(string scope)
        {
            return Observable.Defer(() =>
                                    {
                                        // The lock keeps two first subscribers of a scope from
                                        // creating two subjects. The subject is created on
                                        // subscription and does not replay, so a subscriber sees
                                        // only items announced after that.
                                        lock (_scopes)
                                            return _scopes.FindOrCreate(scope, () => new Subject<IBackgroundTransferItemStatusObservable>());
                                    })
                             .SubscribeOn(_schedulers.ThreadPool);
        }

        /// <summary>
        /// Transfers interrupted by the last run are queued again and the counters are read from
        /// the store. A stored Paused state keeps the service paused; Unknown (never stored) starts
        /// it working. Once started, Start does nothing, so running transfers are not reset.
        /// </summary>
        public IAsyncValue<Unit> Start(IScheduler scheduler)
        {
            // Order matters here. Interrupted items go back to waiting before the stats are read.
            // The inner service is started, and paused if needed, before the flags are set. The
            // pump starts last, so its first feed already sees _isStarted.
            return Observable.Defer(() => _isStarted
                                              ? Observable.Return(Unit.Default)
                                              : _store.ResetTransferingStates()
                                                      .SelectMany(_ => _store.RestoreStats())
                                                      .SelectMany(_ => _stateService.GetServiceState().Take(1))
                                                      .SelectMany(state => _innerService.Start(scheduler).Select(_ => state))
                                                      .SelectMany(state =>
                                                                  {
                                                                      // For example, a stored Paused sets _isPaused and
                                                                      // pauses the inner service, while Working or Unknown
                                                                      // leaves both running.
                                                                      _isPaused = state == ServiceState.Paused;
                                                                      return _isPaused ? _innerService.Pause(scheduler) : Observable.Return(Unit.Default);
                                                                  })
                                                      .Do(_ =>
                                                          {
                                                              _log.Info("Start PersistentBgTransferService");
                                                              _isStarted = true;
                                                              _state.OnNext(_isPaused ? ServiceState.Paused : ServiceState.Working);
                                                              StartPump();
                                                          }))
                             .AsAsyncValue();
        }

        public IBackgroundTransferStats Stats
        {
            get { return _store.StoreStats; }
        }

        public IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count = 1)
        {
            return _store.CanEnqueue(scheduler, count);
        }

        public IAsyncValue<Unit> Pause(IScheduler scheduler)
        {
            // The state is stored first, so if that write fails the flags, State and the inner
            // service are left unchanged.
            return _stateService.SetServiceState(ServiceState.Paused)
                                .SelectMany(_ =>
                                            {
                                                _isPaused = true;
                                                _state.OnNext(ServiceState.Paused);
                                                return _innerService.Pause(scheduler);
                                            })
                                .AsAsyncValue();
        }

        public IAsyncValue<Unit> Resume(IScheduler scheduler)
        {
            return _stateService.SetServiceState(ServiceState.Working)
                                .SelectMany(_ =>
                                            {
                                                _isPaused = false;
                                                // Before Start, only the flag and the stored state
                                                // change. Start reads the stored Working later and
                                                // publishes it then.
                                                if (!_isStarted) return Observable.Return(Unit.Default);

                                                _state.OnNext(ServiceState.Working);
                                                return _innerService.Resume(scheduler);
                                            })
                                .Do(_ => _wakeUp.OnNext(Unit.Default))
                                .AsAsyncValue();
        }

        public IObservable<ServiceState> State
        {
            // Repeated calls with the same state, such as Pause twice, reach a subscriber once.
            get { return _state.DistinctUntilChanged(); }
        }

        internal IObservable<IObservable<BackgroundTransferStatus>> Enqueue(PersistentBackgroundTransferItem item, IScheduler scheduler)
        {
            // The row is written before the Transfer exists, so a failed write gives no status
            // stream and no wake-up.
            return _store.AddItem(item)
                         .Select(_ =>
                                 {
                                     // Reuses the Transfer if GetQueue already made one for this
                                     // Id, so both callers share one subject.
                                     var transfer = FindOrCreateTransfer(item);
                                     Announce(transfer);
                                     _wakeUp.OnNext(Unit.Default);
                                     return (IObservable<BackgroundTransferStatus>)transfer.Subject;
                                 })
                         .ObserveOn(scheduler);
        }

        /// <summary>
        /// A running item is canceled in the inner service and its end is recorded like any other
        /// failure, which the returned value waits for; a waiting item is marked canceled in the
        /// store right away.
        /// </summary>
        internal IObservable<Unit> Cancel(PersistentBackgroundTransferItem item, IScheduler scheduler)
        {
            // Deferred so that the lookup happens at subscription, not when Cancel is called.
            return Observable.Defer(() =>
                                    {
                                        Transfer transfer;
                                        lock (_gate)
                                            _transfers.TryGetValue(item.Id, out transfer);

                                        // InnerItem is set only once StartTransfer has created the
                                        // inner item. Materialize turns the stream's end, whether
                                        // error or completion, into a value, so LastAsync waits
                                        // for it without rethrowing the error.
                                        if (transfer != null && transfer.InnerItem != null)
                                            return transfer.InnerItem.Cancel(scheduler)
                                                           .SelectMany(_ => transfer.Subject.Materialize().LastAsync())
                                                           .Select(_ => Unit.Default);

                                        // A waiting item, or one this run does not hold (transfer
                                        // is null), is written as Error with a CancelException.
                                        // When there is no Transfer, Complete skips the subject.
                                        return Complete(item, transfer, new CancelException());
                                    })
                             .SubscribeOn(scheduler);
        }

        internal IObservable<Unit> Remove(PersistentBackgroundTransferItem item, IScheduler scheduler)
        {
            return Observable.Defer(() =>
                                    {
                                        Transfer transfer;
                                        lock (_gate)
                                        {
                                            _transfers.TryGetValue(item.Id, out transfer);
                                            _transfers.Remove(item.Id);
                                        }

                                        // Only an item already handed to the inner service has an
                                        // inner item to remove. The stored row is deleted in
                                        // either case, and then the pump is woken for the freed
                                        // room.
                                        return transfer != null && transfer.InnerItem != null
                                                   ? transfer.InnerItem.Remove(scheduler)
                                                   : Observable.Return(Unit.Default);
                                    })
                             .SelectMany(_ => _store.DeleteItem(item))
                             .Do(_ => _wakeUp.OnNext(Unit.Default))
                             .SubscribeOn(scheduler);
        }

        public void Dispose()
        {
            lock (_gate)
            {
                // The pump is dropped under _gate so that a later StartPump can build a new one.
                // Clearing _isStarted makes the next Start reset and reload everything.
                _pump.SafeDispose();
                _pump = null;
            }
            _isStarted = false;
            _state.OnNext(ServiceState.Stopped);
        }

        /// <summary>
        /// Feeds the inner service on every wake-up: after Start, Enqueue, Resume, Remove, the end
        /// of a transfer and a retry in the store. One feed runs at a time.
        /// </summary>
        private void StartPump()
        {
            lock (_gate)
            {
                // Guards against a second pump, for example when two Start calls both got this far
                // before either set _isStarted.
                if (_pump != null) return;

                // StartWith runs one feed at once, and store changes wake the pump just as _wakeUp
                // does. Each signal becomes a deferred feed, and Concat subscribes to it only
                // after the previous feed completes. Signals that arrive during a feed therefore
                // queue up, and each one runs its own feed.
                _pump = Observable.Merge(_wakeUp, _store.ItemsChanged)
                                  .StartWith(Unit.Default)
                                  .Select(_ => Observable.Defer(FeedInnerService)
                                                         .Catch((Exception e) =>
                                                                {
                                                                    // Errors are logged and swallowed per feed, so one
                                                                    // failing feed does not end the pump.
                                                                    _log.Error("Failed to hand stored transfers to the inner service", e);
                                                                    return Observable.Empty<Unit>();
                                                                }))
                                  .Concat()
                                  .SubscribeOn(_schedulers.ThreadPool)
                                  .Subscribe();
            }
        }

        /// <summary>
        /// Takes as many waiting items as the inner service has room for and completes once they
        /// are all enqueued in it, so the next feed sees them in its count.
        /// </summary>
        private IObservable<Unit> FeedInnerService()
        {
            // Returns without touching the store. The next wake-up after Start or Resume feeds
            // again.
            if (!_isStarted || _isPaused) return Observable.Empty<Unit>();

            // For example, if the inner service reports 3 free places, the store takes up to 3
            // waiting items, marks them in progress, and all of them are started at once. With 0,
            // no store call is made. DefaultIfEmpty keeps LastAsync from failing on an empty list,
            // so the feed still completes with one value.
            return _innerService.CanEnqueue(_schedulers.ThreadPool)
                                .SelectMany(count => count > 0
                                                         ? _store.GetAndMarkInProgressNextItems(count)
                                                         : Observable.Return(new PersistentBackgroundTransferItem[0]))
                                .SelectMany(items => items.Select(StartTransfer).Merge().DefaultIfEmpty().LastAsync());
        }

        private IObservable<Unit> StartTransfer(PersistentBackgroundTransferItem item)
        {
            var transfer = FindOrCreateTransfer(item);
            // Item is switched to the object the store just handed out. That object may differ
            // from the one GetQueue or Enqueue used when it created the entry.
            transfer.Item = item;
            // An entry created by GetQueue is announced here. One created by Enqueue was announced
            // already and is skipped.
            Announce(transfer);

            return item.CreateInnerItem(_innerService, _schedulers.ThreadPool)
                       .Do(innerItem => transfer.InnerItem = innerItem)
                       .SelectMany(innerItem => innerItem.Enqueue(_schedulers.ThreadPool))
                       .Do(statuses => statuses.Subscribe(
                           transfer.Subject.OnNext,
                           e => Complete(transfer.Item, transfer, e).Subscribe(),
                           () => Complete(transfer.Item, transfer, null).Subscribe()))
                       .Select(_ => Unit.Default)
                       .Catch((Exception e) =>
                              {
                                  // If the inner item cannot be created or enqueued, the stored
                                  // item is marked as Error, so it is not left in progress.
                                  _log.Error("Failed to start transfer of {0} ({1})".InvariantCultureFormat(item.Id, item.Uri), e);
                                  return Complete(item, transfer, e);
                              });
        }

        /// <summary>
        /// Records the end of a transfer in the store, then ends its status stream and wakes the
        /// pump for the freed room. A null error means completed.
        /// </summary>
        private IObservable<Unit> Complete(PersistentBackgroundTransferItem item, Transfer transfer, Exception error)
        {
            // Both a failure and a cancel are stored as Error, together with their exception.
            return _store.MarkItemCompleted(item, error == null ? ItemTransferState.Completed : ItemTransferState.Error, error)
                         .Catch((Exception e) =>
                                {
                                    // A failed write is logged and swallowed, so the subject still
                                    // ends and the pump still wakes.
                                    _log.Error("Failed to store the end of transfer {0} ({1})".InvariantCultureFormat(item.Id, item.Uri), e);
                                    return Observable.Return(Unit.Default);
                                })
                         .Do(_ =>
                             {
                                 lock (_gate)
                                     _transfers.Remove(item.Id);

                                 if (transfer != null)
                                 {
                                     if (error == null)
                                     {
                                         // Subscribers see a final Complete status before the
                                         // stream completes.
                                         transfer.Subject.OnNext(BackgroundTransferStatus.CreateComplete(null));
                                         transfer.Subject.OnCompleted();
                                     }
                                     else
                                     {
                                         transfer.Subject.OnError(error);
                                     }
                                 }

                                 // The ended transfer has freed a place in the inner service.
                                 _wakeUp.OnNext(Unit.Default);
                             });
        }

        private IBackgroundTransferItemStatusObservable ToStatusObservable(PersistentBackgroundTransferItem item)
        {
            switch (item.State)
            {
                case ItemTransferState.Completed:
                    // A completed item gets a one-shot stream that emits Complete on the thread
                    // pool.
                    return new BackgroundTransferItemStatusObservable(item, Observable.Return(BackgroundTransferStatus.CreateComplete(null), _schedulers.ThreadPool));
                case ItemTransferState.Error:
                    // Failed and canceled items replay their stored error.
                    return new BackgroundTransferItemStatusObservable(item, Observable.Throw<BackgroundTransferStatus>(item.Error, _schedulers.ThreadPool));
                default:
                    // A waiting item gets the subject that the pump feeds once it starts.
                    return FindOrCreateTransfer(item).Subject;
            }
        }

        private Transfer FindOrCreateTransfer(PersistentBackgroundTransferItem item)
        {
            // One Transfer per item Id, shared by GetQueue, Enqueue, the pump and Cancel.
            lock (_gate)
                return _transfers.FindOrCreate(item.Id, () => new Transfer(item, _schedulers));
        }

        private void Announce(Transfer transfer)
        {
            // Locking the Transfer lets only the first of Enqueue and StartTransfer announce it.
            lock (transfer)
            {
                if (transfer.IsAnnounced) return;
                transfer.IsAnnounced = true;
            }

            // IsAnnounced is set even when the scope has no subject yet, so a Transfer is offered
            // to its scope at most once per run.
            lock (_scopes)
                _scopes.GetValueOrDefault(transfer.Item.Scope)
                       .Maybe(s => s.OnNext(transfer.Subject));
        }

        private class Transfer
        {
            /// <summary>
            /// The Waiting status is pushed at creation, before any caller can subscribe.
            /// </summary>
            public Transfer(PersistentBackgroundTransferItem item, ISchedulers schedulers)
            {
                Item = item;
                Subject = new BackgroundTransferItemStatusSubject<PersistentBackgroundTransferItem>(item, schedulers);
                Subject.OnNext(BackgroundTransferStatus.CreateWaiting());
            }

            /// <summary>
            /// Settable because StartTransfer swaps in the item taken from the store.
            /// </summary>
            public PersistentBackgroundTransferItem Item { get; set; }

            public BackgroundTransferItemStatusSubject<PersistentBackgroundTransferItem> Subject { get; private set; }

            /// <summary>
            /// Null while the item waits. Cancel and Remove use it to reach a running transfer.
            /// </summary>
            public IBackgroundTransferItem InnerItem { get; set; }

            public bool IsAnnounced { get; set; }
        }
    }
}
