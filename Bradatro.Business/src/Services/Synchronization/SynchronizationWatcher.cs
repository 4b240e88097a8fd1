/*
 * Watches the "upload" scope of the background transfer service and, when a transfer reports the
 * Transfering state, marks its file as synchronized to the album stored in the transfer's extra
 * data. Start must be called to open that subscription, and it lives until Dispose. The query
 * methods combine the synchronization store with the transfer queue, so a file counts as handled
 * when it is stored as synchronized or is still queued.
 */
using System;
using System.Linq;
using Bradatro.Business.Contracts.Synchronization;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Storage;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Logging;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;

namespace Bradatro.Business.Services.Synchronization
{
	internal class SynchronizationWatcher : ISynchronizationWatcher
	{
		private readonly ISynchronizationStore _synchronizationStore;
		private readonly IBackgroundTransferService _backgroundTransferService;
		private readonly IStorageService _storageService;
		private readonly ISchedulers _schedulers;

		/// <summary>
		/// Holds the upload subscription made in Start; disposing it in Dispose ends the watch.
		/// </summary>
		private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

		public SynchronizationWatcher(
			ISynchronizationStore synchronizationStore,
			IBackgroundTransferService backgroundTransfer,
			IStorageService storageService,
			ISchedulers schedulers)
		{
			_synchronizationStore = synchronizationStore;
			_backgroundTransferService = backgroundTransfer;
			_storageService = storageService;
			_schedulers = schedulers;
		}

		/// <summary>
		/// Reads the album and full path that the upload keeps under its "Synchronization.*"
		/// extra-data keys, resolves the file from storage by that path, and records it as
		/// synchronized for that album. Start swallows any failure of this chain so that one bad
		/// transfer does not end the watch.
		/// </summary>
		private IAsyncValue<Unit> ProcessTransfer(IBackgroundTransferItemStatusObservable transfer)
		{
			var targetAlbum = transfer.Item.ExtraData["Synchronization.Album"];

			return
				_storageService.GetFile(transfer.Item.ExtraData["Synchronization.FullPath"])
				.SelectValue(file => _synchronizationStore.SetSynchronized(file, targetAlbum))
				.Do(_ => _log.DebugFormat("File [{0}] was successfully transferred.", transfer.Item.ExtraData["Synchronization.FullPath"]))
				.AsAsyncValue();
		}

		public IAsyncValue<bool> IsSynchronizedOrInQueue(IStorageFile item, string targetAlbum)
		{
			return _synchronizationStore.IsSynchronized(item, targetAlbum)
				.SelectValue(synchronized => {
					// The queue is consulted only when the store says no, and a queued upload
					// matches when its full-path extra data equals item.Path.
					if (!synchronized)
					{
						return _backgroundTransferService.IsInQueue(i => i.ExtraData["Synchronization.FullPath"] == item.Path, _schedulers.ThreadPool);
					}

					return AsyncValue.Return(true);
				});
		}

		public IAsyncValue<IStorageItem[]> GetNotSynchronized(SynchronizationWatcherItem[] items)
		{
			// Except matches by reference, since SynchronizationWatcherItem has no Equals
			// override, and it also drops duplicate entries; the last step keeps only the files.
			return _synchronizationStore.GetNotSynchronized(items)
				.SelectValue(notSynchronizedItems => 
					_backgroundTransferService.AreInQueue(notSynchronizedItems, item => i => i.ExtraData["Synchronization.FullPath"] == item.Item.Path, _schedulers.ThreadPool)
						.Select(inQueue => notSynchronizedItems.Except(inQueue)))
				.Select(filtredItems => filtredItems.Select(i => i.Item).ToArray());
		}

		public void Dispose()
		{
			_subscriptions.Dispose();
		}

		public IAsyncValue<Unit> Start(IScheduler scheduler)
		{
			return AsyncValue.DeferredStart(() =>
			{
				// Each status update in the Transfering state re-emits its transfer, so
				// ProcessTransfer can run once per such update. Both Catch calls turn errors into
				// empty sequences, which keeps the outer subscription alive.
				_backgroundTransferService.ObserveScope("upload")
						.Do(transfer => { })
						.SelectMany(transfer => 
							transfer
								.Where(s => s.State == TransferState.Transfering)
								.Select(_ => transfer)
								.Catch(Observable.Empty<IBackgroundTransferItemStatusObservable>(_schedulers.Immediate)))
						.SelectMany(transfer => ProcessTransfer(transfer).Catch(Observable.Empty<Unit>(_schedulers.ThreadPool)))
						.Subscribe(_ => {}, e => {
							_log.ErrorFormat(e);
						})
						.DisposeWith(_subscriptions);

				return Unit.Default;
			}, scheduler);
		}

		private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	}
}
