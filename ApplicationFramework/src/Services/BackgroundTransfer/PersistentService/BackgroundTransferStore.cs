/*
 * Keeps background transfer items in a database through unit-of-work repositories, running every
 * database step on the `_dbAccess` scheduler. It also keeps in-memory counters in `_storeStats`
 * that mirror how many rows are waiting, completed, failed or canceled. An item's normal path is
 * `AddItem`, then `GetAndMarkInProgressNextItems`, then `MarkItemCompleted`. Each of these steps
 * adjusts the counters in small increments. The bulk and single deletions (`RemoveCompleted`,
 * `DeleteItem`, `RetryFailedTransfers`) end by calling `RestoreStats`, which recounts from the
 * database. Items handed back to callers get the `Service` property assigned before they are
 * returned.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Remoting;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.DAL;
using ApplicationFramework.Extensions;
using ApplicationFramework.Utils.SteamProviders;
using velneNex.Umbrella;
using velneNex.Umbrella.Collections;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Diagnostics;
using System.Reflection;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService {
    public class BackgroundTransferStore : IBackgroundTransferStore {
        private readonly ISchedulers _schedulers;
        private readonly IUnitOfWorkFactory _unitOfWorkFactory;
        /// <summary>
        /// Upper bound on the total number of item rows, whatever their state, used by `CanEnqueue`
        /// and `AddItem`.
        /// </summary>
        private readonly int _maxItems;
        /// <summary>
        /// Passed to `repository.TryRemove` whenever the row cap is reached; the value that call
        /// returns is treated as the number of rows it freed.
        /// </summary>
        private readonly TimeSpan _retentionDelay;
        /// <summary>
        /// Counters are changed step by step in `AddItem`, `MarkItemCompleted` and
        /// `UpdateStatsAndDeleteTempFiles`, then overwritten with database counts by
        /// `RestoreStats`.
        /// </summary>
        private readonly BackgroundTransferStats _storeStats = new BackgroundTransferStats();
        /// <summary>
        /// In the code shown, only `RetryFailedTransfers` raises this, after its recount;
        /// subscribers get it through `ItemsChanged`.
        /// </summary>
        private readonly Subject<Unit> _itemsChanged = new Subject<Unit>();
        private static readonly ILog _log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
        private readonly SynchronizedDictionary<Expression<Func<IBackgroundTransferItem, bool>>, Expression<Func<IBackgroundTransferItem, bool>>> _visitedEqualityComparers = new SynchronizedDictionary<Expression<Func<IBackgroundTransferItem, bool>>, Expression<Func<IBackgroundTransferItem, bool>>>();
        /// <summary>
        /// Every database call in this class passes this scheduler, so repository work is run on it
        /// rather than on the caller's thread.
        /// </summary>
        private IScheduler _dbAccess;

        /// <summary>
        /// Stores the dependencies only; no database access happens until one of the methods below
        /// runs.
        /// </summary>
        public BackgroundTransferStore(ISchedulers schedulers, IScheduler dbAccess, IUnitOfWorkFactory unitOfWorkFactory, int maxItems, TimeSpan retentionDelay)
        {
            _schedulers = schedulers;
            _dbAccess = dbAccess;
            _unitOfWorkFactory = unitOfWorkFactory;
            _maxItems = maxItems;
            _retentionDelay = retentionDelay;
        }

        /// <summary>
        /// Assigned by `SetService` to each item this store returns, so it should be set before
        /// items are read from the store.
        /// </summary>
        public PersistentBackgroundTransferService Service { get; set; }

        /// <summary>
        /// The handle from `_storeStats.DeferUpdate()` is held for the whole pipeline and disposed
        /// only after deletion, per-item stat updates and the final recount have all finished.
        /// </summary>
        public IAsyncValue<Unit> RemoveCompleted(IScheduler scheduler)
        {
            return
                Observable.Using(
                                () => _storeStats.DeferUpdate(),
                                _ => AsyncValue.DeferredStart(() => {
                                                                  using (Performance.Measure("BackgroundTransferStore.Remove completed items")) {
                                                                      _log.Info("Delete completed items");
                                                                      PersistentBackgroundTransferItem[] readItems;
                                                                      using (var unitOfWork = _unitOfWorkFactory.Create(WorkMode.ReadWrite)) {
                                                                          var itemRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<PersistentBackgroundTransferItem>>();
                                                                          var fileRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<FileStreamProvider>>();
                                                                          var completedItems = itemRepository.Query().IncludeReferences().Where(ItemTransferState.Completed).ToArray();
                                                                          // Snapshots are built before the rows are deleted,
                                                                          // so the later steps still have each item's state,
                                                                          // error and file references once the unit of work is
                                                                          // disposed.
                                                                          readItems = completedItems.Select(i => new PersistentBackgroundTransferItem(i)).ToArray();

                                                                          // The default `deleteFiles` is true, so the upload
                                                                          // and download file rows go together with each item
                                                                          // row.
                                                                          completedItems.ForEach(i => DeleteFromRepositories(itemRepository, fileRepository, i));
                                                                          // Commits all the item and file deletions of this
                                                                          // call together in one unit of work.
                                                                          unitOfWork.Complete();
                                                                      }
                                                                      return readItems.Do(item => SetService(item));
                                                                  }
                                                              },
                                                              _dbAccess)
                                         .SelectMany(items => items.Select(UpdateStatsAndDeleteTempFiles).Merge(15, _schedulers.ThreadPool)
                                                                   .ToArray())
                                         .SelectMany(__ => RestoreStats()))
                    .SelectValueUnit();
        }

        /// <summary>
        /// Replaces every `Error` row, canceled ones included since they share that state, with a
        /// new `Waiting` item. The new item keeps the original `EnqueuedDate`, so queue order is
        /// unchanged.
        /// </summary>
        public IAsyncValue<Unit> RetryFailedTransfers(IScheduler scheduler)
        {
            return Observable.Using(
                                    () => _storeStats.DeferUpdate(),
                                    _ =>
                                    AsyncValue.DeferredStart(() => {
                                                                 using (Performance.Measure("BackgroundTransferStore.Retry failed items")) {
                                                                     _log.Info("Retry failed items");
                                                                     using (var unitOfWork = _unitOfWorkFactory.Create(WorkMode.ReadWrite)) {
                                                                         var itemRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<PersistentBackgroundTransferItem>>();
                                                                         var fileRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<FileStreamProvider>>();
                                                                         var items = itemRepository.Query()
                                                                                                   .IncludeReferences()
                                                                                                   .Where(ItemTransferState.Error)
                                                                                                   .ToArray();
                                                                         // `Select` is deferred, so deleting each old row and
                                                                         // building its replacement happen only when the
                                                                         // enumeration further below runs, inside this unit
                                                                         // of work.
                                                                         var newItems = items.Select(i => {
                                                                                                         var newItem = new PersistentBackgroundTransferItem(i) {
                                                                                                                                                                  State = ItemTransferState.Waiting,
                                                                                                                                                                  EnqueuedDate = i.EnqueuedDate,
                                                                                                                                                                  LastUpdateDate = DateTime.UtcNow
                                                                                                                                                              };
                                                                                                         // Passes false so the file rows stay in place,
                                                                                                         // because the replacement item built from `i` still
                                                                                                         // refers to them.
                                                                                                         DeleteFromRepositories(itemRepository, fileRepository, i, false);
                                                                                                         return newItem;
                                                                                                     });

                                                                         // An item that failed after being enqueued at time
                                                                         // t0 comes back with `EnqueuedDate` t0.
                                                                         // `GetAndMarkInProgressNextItems` orders by that
                                                                         // date, so it picks this item ahead of anything
                                                                         // enqueued after t0.
                                                                         newItems.Do(item => SetService(item)).ForEach(itemRepository.Add);
                                                                         unitOfWork.Complete();
                                                                     }
                                                                 }
                                                                 return Unit.Default;
                                                             },
                                                             _dbAccess)
                                       .SelectMany(__ => RestoreStats())
                                       .Do(__ => _itemsChanged.OnNext(Unit.Default)))
                           .AsAsyncValue();
        }

        /// <summary>
        /// Exposes the same counter object that every method of this store mutates.
        /// </summary>
        internal BackgroundTransferStats StoreStats { get { return _storeStats; } }

        /// <summary>
        /// Moves every row left in `Transfering` back to `Waiting`. `GetAndMarkInProgressNextItems`
        /// only selects `Waiting` rows, so this makes them eligible again.
        /// </summary>
        internal IAsyncValue<Unit> ResetTransferingStates()
        {
            return
                _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem>(repository => repository.Query().Where(ItemTransferState.Transfering).ForEach(i => { i.State = ItemTransferState.Waiting; }), _dbAccess).Performance("BackgroundTransferStore.ResetTransferingStates");
        }

        /// <summary>
        /// Read-only view of `_itemsChanged`, so callers can subscribe but cannot raise it.
        /// </summary>
        internal IObservable<Unit> ItemsChanged { get { return _itemsChanged.AsObservable(); } }

        /// <summary>
        /// Rebuilds all four counters from database counts, overwriting any step-by-step values.
        /// </summary>
        internal IAsyncValue<Unit> RestoreStats()
        {
            return _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem>(WorkMode.Read, repository => {
                                                                                                              using (Performance.Measure("BackgroundTransferStore.RestoreStats")) {
                                                                                                                  // The in-queue count covers both `Waiting` and
                                                                                                                  // `Transfering` rows, matching
                                                                                                                  // `GetAndMarkInProgressNextItems`, which leaves the
                                                                                                                  // counters untouched when it marks items.
                                                                                                                  _storeStats.InQueueCount = repository.Query()
                                                                                                                                                       .Where(ItemTransferState.Waiting)
                                                                                                                                                       .Count()
                                                                                                                                           + repository.Query()
                                                                                                                                                       .Where(ItemTransferState.Transfering)
                                                                                                                                                       .Count();

                                                                                                                  _storeStats.CompletedCount = repository.Query()
                                                                                                                                                 .Where(ItemTransferState.Completed)
                                                                                                                                                 .Count();

                                                                                                                  // Error rows are loaded into memory because telling
                                                                                                                  // canceled from failed needs the type of each item's
                                                                                                                  // `Error`. For example, 3 error rows of which 1
                                                                                                                  // holds a `CancelException` give `CanceledCount` 1
                                                                                                                  // and `ErrorCount` 2.
                                                                                                                  var errorItems = repository.Query()
                                                                                                                                             .Where(ItemTransferState.Error)
                                                                                                                                             .ToArray();
                                                                                                                  _storeStats.CanceledCount = errorItems.Count(i => i.Error is CancelException);
                                                                                                                  _storeStats.ErrorCount = errorItems.Count() - _storeStats.CanceledCount;
                                                                                                              }
                                                                                                          },
                                                                                                          _dbAccess);
        }

        /// <summary>
        /// Returns how many items may be enqueued now, which can be more than `count`. With
        /// `_maxItems` 100 and 10 rows, asking for 5 returns 90. With 98 rows, asking for 5 gives
        /// 2, which is short by 3, so `TryRemove` is asked for 3; if it reports 2 removed, the
        /// result is 4.
        /// </summary>
        internal IAsyncValue<int> CanEnqueue(IScheduler scheduler, int count)
        {
            return _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem, int>(repository => {
                                                  using (Performance.Measure("BackgroundTransferStore.")) {
                                                      int nextItemsCount = _maxItems - repository.Query()
                                                                                                 .Count();
                                                      if (nextItemsCount < count) {
                                                          nextItemsCount += repository.TryRemove(_retentionDelay, count - nextItemsCount);
                                                      }

                                                      return nextItemsCount;
                                                  }
                                              },
                                              _dbAccess);
        }

        /// <summary>
        /// Pages are zero-based: page 2 with `perPage` 20 skips the 40 oldest items of that scope.
        /// `scope` must not be null, because `Equals` is called on it.
        /// </summary>
        internal IAsyncValue<PersistentBackgroundTransferItem[]> GetQueue(string scope, int page, int perPage, IScheduler scheduler)
        {
            return _unitOfWorkFactory.ExecuteQuery<PersistentBackgroundTransferItem, PersistentBackgroundTransferItem[]>(q => {
                                                       return q.IncludeReferences()
                                                                    .Where(i => scope.Equals(i.Scope))
                                                                    .OrderBy(i => i.EnqueuedDate)
                                                                    .Skip(page * perPage)
                                                                    .Take(perPage)
                                                                    .ToArray();
                                                   },
                                                   _dbAccess)
                                     .Do(SetService)
                                     .AsAsyncValue()
                                     .Performance("BackgroundTransferStore.GetQueue");
        }

        /// <summary>
        /// The caller's predicate goes through `InStoreExpressionVisitor`, and the visited
        /// expression, not the original, is what `Any` evaluates against the stored rows.
        /// </summary>
        internal IAsyncValue<bool> IsInStore(Expression<Func<IBackgroundTransferItem, bool>> equalityComparer, IScheduler scheduler)
        {
            Expression<Func<IBackgroundTransferItem, bool>> visitedComparer = new InStoreExpressionVisitor(equalityComparer).Visit();
            return _unitOfWorkFactory.ExecuteQuery<PersistentBackgroundTransferItem, bool>(q => {
                                                       return q.Any(visitedComparer);
                                                   },
                                                   _dbAccess)
                                     .Performance("BackgroundTransferStore.IsInStore");
        }

        /// <summary>
        /// Loads every stored item with its references, then tests the compiled predicates in
        /// memory on `scheduler`. The result holds the input items that match at least one stored
        /// row, in input order. An empty input still runs the full query and returns an empty
        /// array.
        /// </summary>
        internal IAsyncValue<T[]> AreInStore<T>(IEnumerable<T> items, Func<T, Expression<Func<IBackgroundTransferItem, bool>>> equalityComparerFactory, IScheduler scheduler)
        {
            // The predicates are compiled once, up front, and each one is tried against every
            // loaded row, so the cost grows with the number of inputs times the number of stored
            // rows.
            var comparers = items.Select(i => new {Item = i, Comparer = equalityComparerFactory(i).Compile()})
                                 .ToArray();
            return _unitOfWorkFactory.ExecuteQuery<PersistentBackgroundTransferItem, PersistentBackgroundTransferItem[]>(q => {
                                                       return q.IncludeReferences()
                                                                    .ToArray();
                                                   },
                                                   _dbAccess)
                                     .ObserveOn(scheduler)
                                     .Select(r => comparers.Where(x => r.Any(x.Comparer))
                                                           .Select(x => x.Item)
                                                           .ToArray())
                                     .AsAsyncValue()
                                     .Performance("BackgroundTransferStore.AreInStore.Querying");
        }

        internal IAsyncValue<Unit> AddItem(PersistentBackgroundTransferItem item)
        {
            return _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem>(repository => {
                                                  // Because of short-circuit evaluation, `TryRemove`
                                                  // is called only when the table is at or over the
                                                  // cap. For example, with `_maxItems` 100, 100 rows
                                                  // and nothing removable, it returns 0 and the add
                                                  // fails with `EnqueueLimitException`.
                                                  if (repository.Query()
                                                                .Count() >= _maxItems && repository.TryRemove(_retentionDelay, 1) < 1) {
                                                      throw new EnqueueLimitException(_maxItems);
                                                  }
                                                  _log.InfoFormat("Add item to background transfer {0} ({1}) data base", item.Id, item.Uri);

                                                  // Overwrites whatever dates and state the caller
                                                  // set, so every new item enters the queue as
                                                  // `Waiting`, stamped with the current UTC time.
                                                  item.EnqueuedDate = item.LastUpdateDate = DateTime.UtcNow;
                                                  item.State = ItemTransferState.Waiting;

                                                  repository.Add(item);
                                              },
                                              _dbAccess)
                                     .Performance("BgStore.AddItem")
                                     .Do(_ => _storeStats.InQueueCount += 1)
                                     .SelectUnit()
                                     .AsAsyncValue();
        }

        /// <summary>
        /// Takes up to `count` of the oldest `Waiting` items and marks them `Transfering` inside
        /// the same unit of work. A count of 0 returns an empty array.
        /// </summary>
        internal IAsyncValue<PersistentBackgroundTransferItem[]> GetAndMarkInProgressNextItems(int count)
        {
            return _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem, PersistentBackgroundTransferItem[]>(repository => repository.Query()
                                                                      .Where(ItemTransferState.Waiting)
                                                                      .IncludeReferences()
                                                                      .OrderBy(i => i.EnqueuedDate)
                                                                      .Take(count)
                                                                      .Do(i => {
                                                                              _log.InfoFormat("Mark in progress item {0} ({1})", i.Id, i.Uri);
                                                                              i.State = ItemTransferState.Transfering;
                                                                              i.LastUpdateDate = DateTime.UtcNow;
                                                                          })
                                                                      .ToArray(),
                                              _dbAccess)
                                     .Do(SetService)
                                     .AsAsyncValue()
                                     .Performance("BackgroundTransferStore.GetAndMarkInProgressNestItems");
        }

        /// <summary>
        /// The passed item's fields are set right away, before the database update is scheduled, so
        /// the caller's object shows the final state even if the update later fails.
        /// </summary>
        internal IAsyncValue<Unit> MarkItemCompleted(PersistentBackgroundTransferItem item, ItemTransferState finalState, Exception error = null)
        {
            item.State = finalState;
            item.Error = error;
            item.LastUpdateDate = DateTime.UtcNow;

            return _unitOfWorkFactory.Execute<PersistentBackgroundTransferItem>(repository => {
                                                  _log.InfoFormat("Mark completed : {2} item {0} ({1})", item.Id, item.Uri, finalState);
                                                  repository.Update(item);
                                              },
                                              _dbAccess)
                                     .Do(_ => {
                                             _storeStats.InQueueCount -= 1;
                                             if (error != null) {
                                                 if (error is CancelException) {
                                                     _storeStats.CanceledCount += 1;
                                                 } else {
                                                     _storeStats.ErrorCount += 1;
                                                 }
                                             } else {
                                                 _storeStats.CompletedCount += 1;
                                             }
                                         })
                                     .AsAsyncValue()
                                     .Performance("BackgroundTransferStore.MarkItemCompleted");
        }

        /// <summary>
        /// `params` lets this take a single item or a whole array, so it can be used directly with
        /// `Do` on either kind of result.
        /// </summary>
        private void SetService(params PersistentBackgroundTransferItem[] items) {
            items.ForEach(item => item.Service = Service);
        }

        /// <summary>
        /// Looks up the stored row by `Id`; `First` throws if no row matches, and that error
        /// travels through the returned async value. The snapshot it builds is what the stat update
        /// and temp-file cleanup work on once the row is gone.
        /// </summary>
        internal IAsyncValue<Unit> DeleteItem(PersistentBackgroundTransferItem item)
        {
            return AsyncValue.DeferredStart(() => {
                                                _log.InfoFormat("Delete item {0} ({1})", item.Id, item.Uri);
                                                PersistentBackgroundTransferItem itemToSend;
                                                using (var unitOfWork = _unitOfWorkFactory.Create(WorkMode.ReadWrite)) {
                                                    var itemRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<PersistentBackgroundTransferItem>>();
                                                    var fileRepository = unitOfWork.ServiceLocator.GetInstance<IRepository<FileStreamProvider>>();
                                                    var itemToDelete = itemRepository.Query().IncludeReferences().First(i => i.Id == item.Id);
                                                    itemToSend = new PersistentBackgroundTransferItem(itemToDelete);
                                                    DeleteFromRepositories(itemRepository, fileRepository, itemToDelete);

                                                    unitOfWork.Complete();
                                                }
                                                return itemToSend;
                                            },
                                            _dbAccess)
                             .Do(itemToDelete => SetService(itemToDelete))
                             .SelectMany(UpdateStatsAndDeleteTempFiles)
                             .SelectMany(_ => RestoreStats())
                             .SelectValueUnit()
                             .Performance("BackgroundTransferStore.DeleteItem.FromDatabse");
        }

        /// <summary>
        /// The file rows are deleted before the item row that refers to them.
        /// `RetryFailedTransfers` passes false to keep those file rows for the replacement item.
        /// </summary>
        private void DeleteFromRepositories(IRepository<PersistentBackgroundTransferItem> itemRepository, IRepository<FileStreamProvider> fileRepository, PersistentBackgroundTransferItem readItem, bool deleteFiles = true) {
            using (Performance.Measure("BackgroundTransferStore.DeleteFromRepository")) {
                if (deleteFiles && readItem.UploadFile != null) {
                    fileRepository.Delete(readItem.UploadFile);
                }

                if (deleteFiles && readItem.DownloadFile != null) {
                    fileRepository.Delete(readItem.DownloadFile);
                }

                itemRepository.Delete(readItem);
            }
        }

        /// <summary>
        /// Reverses how one item was counted, based on its last stored state. `Transfering` falls
        /// into the default branch and lowers `InQueueCount`, just as `RestoreStats` counts it as
        /// in queue.
        /// </summary>
        private IAsyncValue<Unit> UpdateStatsAndDeleteTempFiles(PersistentBackgroundTransferItem readItem) {
            switch (readItem.State) {
                case ItemTransferState.Completed:
                    _storeStats.CompletedCount -= 1;
                    break;
                case ItemTransferState.Error:
                    if (readItem.Error != null && readItem.Error is CancelException) {
                        _storeStats.CanceledCount -= 1;
                    } else {
                        _storeStats.ErrorCount -= 1;
                    }
                    break;
                case ItemTransferState.Waiting:
                default:
                    _storeStats.InQueueCount -= 1;
                    break;
            }

            // A failure while deleting temp files is swallowed and turned into a unit value, so
            // one failing item does not end the concurrent merge in `RemoveCompleted`.
            return readItem.DeleteTempFiles(_schedulers.ThreadPool)
                           .Catch(Observable.Return(Unit.Default, _schedulers.ThreadPool))
                           .AsAsyncValue();
        }
    }
}
