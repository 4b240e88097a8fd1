using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using ApplicationFramework.Contracts.BackgroundTransfer;
using Bradatro.Business.Contracts;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace Bradatro.Business.Services.AccountStorageStatus
{
    /// <summary>
    /// Pauses, resumes and retries the upload queue, and turns the account's storage use into a
    /// storage state. Uploads are paused when the account storage becomes full.
    /// </summary>
    public class UploadManagerService : IUploadManagerService, IDisposable
    {
        /// <summary>
        /// Share of the allowed storage above which the account is approaching its limit.
        /// </summary>
        private const double SoftLimitRatio = 0.9;

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private readonly ISchedulers _schedulers;
        private readonly IBackgroundTransferService _backgroundTransferService;
        private readonly IBackgroundTransferStore _backgroundTransferStore;
        private readonly IAccountInfoService _accountInfoService;
        private readonly Subject<AccountInfo> _refreshedAccounts = new Subject<AccountInfo>();
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();

        public UploadManagerService(ISchedulers schedulers, IBackgroundTransferService backgroundTransferService, IBackgroundTransferStore backgroundTransferStore, IAccountInfoService accountInfoService)
        {
            _schedulers = schedulers;
            _backgroundTransferService = backgroundTransferService;
            _backgroundTransferStore = backgroundTransferStore;
            _accountInfoService = accountInfoService;
        }

        /// <summary>
        /// Each time the storage becomes full the uploads are paused; they stay paused until the
        /// user resumes them.
        /// </summary>
        public IAsyncValue<Unit> StartMonitoringUploads()
        {
            return AsyncValue.DeferredStart(() =>
            {
                StorageState
                    .Where(state => state == StorageStatus.Full)
                    .SelectMany(_ => _backgroundTransferService.Pause(_schedulers.ThreadPool))
                    .Subscribe(_ => _log.Info("Account storage is full, uploads paused."),
                               e => _log.Error("Could not monitor the account storage", e))
                    .DisposeWith(_subscriptions);
            }, _schedulers.ThreadPool);
        }

        public IAsyncValue<Unit> Pause(IScheduler scheduler)
        {
            return _backgroundTransferService.Pause(scheduler);
        }

        public IAsyncValue<Unit> Resume(IScheduler scheduler)
        {
            return _backgroundTransferService.Resume(scheduler);
        }

        public IObservable<ServiceState> UploadStatus
        {
            get { return _backgroundTransferService.State; }
        }

        /// <summary>
        /// Starts with the account read on subscription, then follows the account polling and
        /// Refresh; only changes are emitted.
        /// </summary>
        public IObservable<StorageStatus> StorageState
        {
            get
            {
                return Observable.Merge(_accountInfoService.Account, _refreshedAccounts)
                    .Select(GetStorageStatus)
                    .DistinctUntilChanged();
            }
        }

        /// <summary>
        /// Puts the failed uploads back in the queue.
        /// </summary>
        public IAsyncValue<Unit> Retry(IScheduler scheduler)
        {
            return _backgroundTransferStore.RetryFailedTransfers(scheduler);
        }

        /// <summary>
        /// Reads the account again and passes it to the current StorageState subscribers.
        /// </summary>
        public IAsyncValue<Unit> Refresh()
        {
            return _accountInfoService.Account
                .Take(1)
                .Do(_refreshedAccounts.OnNext)
                .SelectValueUnit();
        }

        public void Dispose()
        {
            _subscriptions.Dispose();
            _refreshedAccounts.Dispose();
        }

        /// <summary>
        /// UsageRatio is 1 when the usage reaches the capacity or the capacity is zero.
        /// </summary>
        private static StorageStatus GetStorageStatus(AccountInfo account)
        {
            if (account.UsageRatio >= 1)
                return StorageStatus.Full;

            return account.UsageRatio >= SoftLimitRatio ? StorageStatus.SoftLimitOverflow : StorageStatus.WithinCapacity;
        }
    }
}
