/*
 * Drives the upload progress window by keeping a paged list of queued upload items, four transfer
 * counters and a paused flag, and by exposing commands to pause, resume, clear completed items,
 * retry failures and open the user's album page. OnInjected wires this up: it builds the paginated
 * list, whose page count comes from the transfer stats, refetches the current page when the
 * "upload" scope changes, and mirrors the upload manager's state into IsTransferServicePaused.
 * Resume and Retry both pass through TryGivenAvailableStorageSpace, which checks storage after the
 * action runs and shows a storage alert when it is full. The clearing and retrying flags together
 * drive IsNotBatchEditing.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Extensions;
using ApplicationFramework.Presentation;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.StoragePopup;
using Bradatro.Business.Services.AccountStorageStatus;
using Bradatro.Client.Contracts;
using Bradatro.Presentation.Extensions.StoragePopupControl;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;

// ReSharper disable InconsistentNaming

namespace Bradatro.Presentation.UploadProgress
{
    /// <summary>
    /// The ViewModel for the upload progress window.
    /// </summary>
    public class UploadProgressViewModel : ViewModelBase
    {
        #region Constants

        /// <summary>
        /// Page size used both when requesting a queue page and when computing the page count, so
        /// the two stay consistent if it changes.
        /// </summary>
        private const int _perPage = 30;

        #endregion

        #region Fields

        /// <summary>
        /// One logger shared by all instances, named after the declaring type.
        /// </summary>
        private static ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Cached transfer stats. It is assigned in OnInjected after the paginated list is created,
        /// so GetPageCount also fills it lazily if it is still null when first subscribed.
        /// </summary>
        private IBackgroundTransferStats _stats;

        #region ObservableWrapped Fields

        /// <summary>
        /// The four counter fields are written only inside GetPageCount's selector. The public
        /// setters raise change notifications but never store a value.
        /// </summary>
        private int _inQueueCount;

        private int _totalCount;

        private int _errorCount;

        private int _completedCount;

        #endregion ObservableWrapped Fields

        /// <summary>
        /// Holds the current page's item view models as one composite. Assigning a new page
        /// disposes the previous page's items.
        /// </summary>
        private SerialDisposable _currentPendingItemsSubscriptions;

        /// <summary>
        /// Holds the storage alert popup subscription. Showing a new popup replaces and disposes
        /// the previous one.
        /// </summary>
        private SerialDisposable _storageMonitorSubscriptions;

        /// <summary>
        /// True while ClearCompleted runs. It is reset by the command's callback or error handler.
        /// </summary>
        private bool _clearing;

        /// <summary>
        /// True while Retry runs. It is reset by the command's callback or error handler.
        /// </summary>
        private bool _retrying;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the pending transfers.
        /// </summary>
        public PaginationAsyncValueViewModel<PendingUploadItemViewModel> PendingTransfers { get; set; }

        #endregion

        protected override void OnInjected()
        {
            base.OnInjected();

            // This must exist before any page is fetched, because GetPendingItems assigns to it.
            _currentPendingItemsSubscriptions = new SerialDisposable().DisposeWith(Subscriptions);

            // Runs before _stats is assigned. This works because GetPageCount defers reading the
            // stats until subscription.
            CreatePendingTransfers();

            // The stream below waits at least five seconds between samples of upload scope
            // changes. It sums the four counters and refetches the current page only when that sum
            // differs from the last one.
            _stats = this.Services().BackgroundTransferService.Stats;

            (from _ in this.Services().BackgroundTransferService.ObserveScope("upload").ApplicationFrameworkMinDelaySample(TimeSpan.FromSeconds(5), ThreadPoolScheduler)
             select _stats.InQueueCount + _stats.ErrorCount + _stats.CompletedCount + _stats.CanceledCount)
                .DistinctUntilChanged()
                .Do(_ => PendingTransfers.Items.Fetch.Execute(null))
                .Performance("UploadProgressViewModel.ListUpdated")
                .Subscribe(_ => { }, e => _log.Error("PendingTransfers auto refresh failed", e)).DisposeWith(Subscriptions);

            // Created here so the storage popup subscription is disposed along with the view
            // model.
            _storageMonitorSubscriptions = new SerialDisposable().DisposeWith(Subscriptions);

            // Only Running and Paused change the paused flag; any other state leaves its last
            // value.
            this.Services().UploadManager.UploadStatus
                           .Do(s => { switch (s) { case ServiceState.Running: IsTransferServicePaused = false; break; case ServiceState.Paused: IsTransferServicePaused = true; break; } })
                .Subscribe(_ => { },
                          e => _log.Error("Could not monitor background transfer state", e))
                          .DisposeWith(Subscriptions);
        }

        /// <summary>
        /// Gets the pending items from a filtered library.
        /// </summary>
        /// <param name="page">The page.</param>
        /// <returns>The async pending items</returns>
        private IAsyncValue<PendingUploadItemViewModel[]> GetPendingItems(int page)
        {
            // Requests up to _perPage items for the given page (for example, 30 items for page 2).
            // Each item is wrapped in a view model that gets the list's Fetch command so it can
            // trigger a refresh. The whole page is then swapped into
            // _currentPendingItemsSubscriptions.
            return this.Services().BackgroundTransferService.GetQueue("upload", page, _perPage, ThreadPoolScheduler)
                           .Select(
                                                 items =>
                                                 items.Select(i => new PendingUploadItemViewModel(i, PendingTransfers.Items.Fetch) { ServiceLocator = ServiceLocator }).ToArray())
                           .Do(vms => _currentPendingItemsSubscriptions.Disposable = new CompositeDisposable(vms))
                           .Do(_ => this.Log().Debug("Pending Items Fetched"))
                           .AsAsyncValue();
        }

        /// <summary>
        /// Gets the page count change stream.
        /// </summary>
        /// <returns>
        /// The stream of page counts.
        /// </returns>
        private IObservable<int> GetPageCount()
        {
            return
                Observable.Defer(() =>
                    {
                        // Fallback for when the list subscribes before OnInjected has set _stats.
                        if (_stats == null)
                            _stats = this.Services().BackgroundTransferService.Stats;
                        return _stats.ObservePropertiesWithInitialValue("InQueueCount", "ErrorCount", "CompletedCount", "CanceledCount")
                            .Select(_ =>
                                        {
                                            // Canceled items count toward pages. This sum is a
                                            // double so the division below keeps its fraction.
                                            double newCount = _stats.InQueueCount + _stats.ErrorCount + _stats.CompletedCount + _stats.CanceledCount;

                                            // keep updated count of three categories
                                            _totalCount = _stats.CompletedCount + _stats.ErrorCount + _stats.InQueueCount;
                                            // Unlike newCount, _totalCount leaves out canceled
                                            // items.
                                            _errorCount = _stats.ErrorCount;
                                            _inQueueCount = _stats.InQueueCount;
                                            _completedCount = _stats.CompletedCount;
                                            // Rounds up to whole pages. With 61 items,
                                            // floor(61/30)=2 and 61%30=1, giving 3 pages. With 60
                                            // items it gives 2 pages, and with 0 items it gives 0.
                                            // UpdateStats runs before DistinctUntilChanged, so the
                                            // counters refresh even when the page count stays the
                                            // same.
                                            return (int)Math.Floor(newCount / _perPage) + (newCount % (_perPage) == 0 ? 0 : 1);
                                        }).Do(_ => UpdateStats()).DistinctUntilChanged();
                    });
        }

        /// <summary>
        /// Updates the stats.
        /// </summary>
        private void UpdateStats()
        {
            this.Log().Debug("New stats updated");

            // The counter properties have no stored setter values, so these notifications are what
            // make bindings re-read the fields set in GetPageCount.
            OnPropertyChanged("TotalCount");
            OnPropertyChanged("ErrorCount");
            OnPropertyChanged("InQueueCount");
            OnPropertyChanged("CompletedCount");
        }

        #region Commands

        #region Pause

        /// <summary>
        /// Gets the pause.
        /// </summary>
        public ICommand Pause
        {
            get
            {
                // Enabled only while the upload manager reports Running. A failure is logged and
                // shown in an error message box.
                return this.CommandProvider().GetAsync<Unit>("Pause", b => b
                            .CanExecute(this.Services().UploadManager.UploadStatus.Select(s => s == ServiceState.Running))
                            .Execute(_ => this.Services().UploadManager.Pause(ThreadPoolScheduler)).Error(e =>
                                                                             {
                                                                                 _log.Error("Failed to pause transfer service", e);
                                                                                 this.Services().Messaging.Show("Failed to pause transfer service.", "Error", MessageBoxButton.OK);
                                                                             }));
            }
        }

        #endregion Pause

        #region Resume

        /// <summary>
        /// Gets the resume.
        /// </summary>
        public ICommand Resume
        {
            get
            {
                // Enabled only while Paused. It resumes, then checks storage, and drops the
                // resulting bool. If storage is full, the popup still appears but the command
                // reports no failure.
                return this.CommandProvider().GetAsync<Unit>("Resume", b => b
                            .CanExecute(this.Services().UploadManager.UploadStatus.Select(s => s == ServiceState.Paused))
                            .Execute(_ => TryGivenAvailableStorageSpace(this.Services().UploadManager.Resume(ThreadPoolScheduler)).SelectUnit()).Error(e =>
                                                                             {
                                                                                 _log.Error("Failed to resume transfer service", e);
                                                                                 this.Services().Messaging.Show("Failed to resume transfer service.", "Error", MessageBoxButton.OK);
                                                                             }));
            }
        }

        #endregion

        #region IsNotBatchEditing

        public bool IsNotBatchEditing
        {
            get
            {
                // False while either batch operation is in progress.
                return !_clearing && !_retrying;
            }
        }

        #endregion

        #region ClearCompleted

        public ICommand ClearCompleted
        {
            get
            {
                // Enabled only when CompletedCount is above zero. The throttle re-evaluates only
                // after the count has stayed unchanged for two seconds.
                return this.CommandProvider().GetAsync<Unit>("ClearCompleted", b => b
                            .CanExecute(
                                this.Services().BackgroundTransferService.Stats.ObservePropertiesWithInitialValue("CompletedCount")
                                        .Throttle(TimeSpan.FromSeconds(2), ThreadPoolScheduler)
                                        .Select(_ => this.Services().BackgroundTransferService.Stats.CompletedCount > 0)
                            )
                            .Execute(_ =>
                                {
                                    // Set before the removal starts and reset in the callback or on error;
                                    // OnPropertyChanged is needed because IsNotBatchEditing is
                                    // computed, not stored.
                                    _clearing = true;
                                    OnPropertyChanged("IsNotBatchEditing");

                                    // The long delay keeps this message up while the removal runs.
                                    // The callback or error handler then replaces it with a
                                    // five-second message.
                                    Status("Clearing succesfully transferred items...", TimeSpan.FromHours(1));
                                    // Once the store has removed completed items, the current page
                                    // is refetched so removed rows disappear.
                                    return
                                        this.Services().BackgroundTransferStore.RemoveCompleted(ThreadPoolScheduler).
                                                                        Do(__ => PendingTransfers.Items.Fetch.Execute()).
                                                                        AsAsyncValue();
                                })
                            .Callback(_ =>
                                {
                                    _clearing = false;
                                    OnPropertyChanged("IsNotBatchEditing");
                                    // Returns to the first page because clearing can leave the
                                    // current page number past the new page count.
                                    PendingTransfers.First.Execute();
                                    Status("Succesfully transferred items were cleared from the list", TimeSpan.FromSeconds(5));
                                })
                            .Error(e =>
                                       {
                                           _clearing = false;
                                           OnPropertyChanged("IsNotBatchEditing");
                                           _log.Error("Failed to clear completed transfers", e);
                                           Status("Failed to clear completed transfers", TimeSpan.FromSeconds(5));
                                       })
                );
            }
        }

        #endregion

        #region Retry

        public ICommand Retry
        {
            get
            {
                // Its bool result is false when storage was found full after the retry, and
                // Callback uses it to pick the status text.
                return this.CommandProvider().GetAsync<bool>("Retry", b => b
                            .CanExecute(
                                this.Services().BackgroundTransferService.Stats.ObservePropertyWithInitialValue("ErrorCount")
                                        .Select(_ => this.Services().BackgroundTransferService.Stats.ErrorCount > 0)
                            )
                            .Execute(_ =>
                            {
                                _retrying = true;
                                OnPropertyChanged("IsNotBatchEditing");

                                Status("Retrying all failed transfers...", TimeSpan.FromHours(1));
                                // The retry is issued first and storage is checked afterwards, so
                                // a full account still gets the retry request.
                                return TryGivenAvailableStorageSpace(this.Services().UploadManager.Retry(ThreadPoolScheduler));
                            })
                            .Callback(operationResult =>
                                      {
                                          // The Callback resets _retrying on success; the Error
                                          // handler resets it after an error.
                                          _retrying = false;
                                          OnPropertyChanged("IsNotBatchEditing");
                                          // For example, a false result after a Full storage state
                                          // shows "Could not retry failed transfers".
                                          Status(operationResult ? "Failed transfers have been restarted" : "Could not retry failed transfers", TimeSpan.FromSeconds(5));
                                      })
                            .Callback(PendingTransfers.Items.Fetch)
                            .Error(e =>
                                      {
                                          _retrying = false;
                                          OnPropertyChanged("IsNotBatchEditing");
                                          _log.Error("Failed to retry failed transfers", e);
                                          this.Services().Messaging.Show("Failed to retry failed transfers", "Error", MessageBoxButton.OK);
                                      })
                );
            }
        }

        #endregion

        /// <summary>
        /// Runs the action, then reads the storage state once and pairs it with the first account
        /// value. If storage is Full, it shows the alert popup. It returns true unless the state is
        /// Full. Errors from the action or from these lookups propagate to the caller's error
        /// handler.
        /// </summary>
        private IAsyncValue<bool> TryGivenAvailableStorageSpace(IAsyncValue<Unit> action)
        {
            return action
            .SelectMany(_ => this.Services().UploadManager.StorageState.AsAsyncValue())
            .SelectMany(state =>
                        this.Services().AccountMonitor.Account
                                .Take(1, ThreadPoolScheduler)
                                .Select(accountInfo => new { StorageState = state, AccountInformation = accountInfo }))
            .Do(accountState =>
                    {
                        // Only Full triggers the popup. Every other state passes silently and
                        // yields true.
                        if (accountState.StorageState == StorageStatus.Full)
                        {
                            // Watches for a capacity change for up to an hour and stops after the
                            // first one. Any error ends the watch quietly instead of reaching the
                            // subscriber.
                            var accountUpgraded = this.Services().AccountMonitor.GetCapacityChanged(TimeSpan.FromHours(1))
                                                          .Catch(Observable.Empty<Unit>(ThreadPoolScheduler))
                                                          .Take(1, ThreadPoolScheduler);

                            // The popup shows capacity and usage. Its action opens the pricing
                            // page and only then starts the upgrade watch, which is disposed with
                            // the view model.
                            _storageMonitorSubscriptions.Disposable = this.Services().StandartWindowAsyncMessage
                                                         .ShowStorageAlertPopup(ServiceLocator, accountState.AccountInformation.Capacity, accountState.AccountInformation.Usage,
                                                                                new NamedAction("Get More Storage", this.Services().SiteLoginService.GetNavigateToUri("http://bradatro.example/pricing?utm_source=windtu&utm_medium=pricing")
                                                                                                                            .SelectValue(uri => this.Services().Browser.NavigateTo(uri, ThreadPoolScheduler))
                                                                                                                            .Do(_ => accountUpgraded.Subscribe(__ => { }, e => this.Log().Error("Could not monitor account upgrade", e)).DisposeWith(Subscriptions))
                                                                                                                            .SelectValueUnit()))
                                                         .SelectUnit()
                                                         .Subscribe(_ => { }, e => this.Log().Error("Could not display storage alert popup", e));
                        }
                    })
            .Select(state => state.StorageState != StorageStatus.Full)
            .AsAsyncValue();

        }

        public ICommand NavigateToUserBradatroAlbumView
        {
            get
            {
                // Looks up the current user's album URL, builds a login-aware URI from its path,
                // and opens it in the browser. Any failure shows a message instead of logging.
                return this.CommandProvider().GetAsync<Unit>("NavigateToUserBradatroAlbumView", builder => builder.
                              Execute(_ => this.Services().Album.GetAlbumUrl(this.Services().Authentication.CurrentIdentity.Username)
                                                   .SelectMany(pbUrl => this.Services().SiteLoginService.GetNavigateToUri("http://bradatro.example/{0}?utm_source=windtu&utm_medium=visitPB".InvariantCultureFormat(pbUrl.Path)).SelectValue(uri => this.Services().Browser.NavigateTo(uri, ThreadPoolScheduler))).AsAsyncValue()).Error(ex =>
                                                                                       this.Services().Messaging.Show("Could not navigate to the Bradatro Albums Page.")));
            }
        }
        #endregion Commands

        #region Methods

        /// <summary>
        /// Shows text in the status area for the given delay, passing along the shared schedulers.
        /// </summary>
        private void Status(string text, TimeSpan delay)
        {
            this.Services().Status.SerialStatus(delay, text, this.Services().Schedulers);
        }

        /// <summary>
        /// Gets or sets a value indicating whether transfer service is paused.
        /// </summary>
        public bool IsTransferServicePaused
        {
            // Stored through the base class's GetValue/SetValue, unlike the counters, which use
            // plain fields.
            get { return GetValue<bool>("IsTransferServicePaused"); }
            set { SetValue("IsTransferServicePaused", value); }
        }

        /// <summary>
        /// Gets or sets the InQueueCount.
        /// </summary>
        public int InQueueCount
        {
            // The setter ignores its value. InQueueCount changes only when GetPageCount recomputes
            // the stats.
            get { return _inQueueCount; }
            set { OnPropertyChanged("InQueueCount"); }
        }

        /// <summary>
        /// Gets or sets the ErrorCount.
        /// </summary>
        public int ErrorCount
        {
            // Same pattern as InQueueCount: the value comes from _errorCount, which is set in
            // GetPageCount.
            get { return _errorCount; }
            set { OnPropertyChanged("ErrorCount"); }
        }

        /// <summary>
        /// Gets or sets the TotalCount.
        /// </summary>
        public int TotalCount
        {
            // Sum of completed, error and in-queue counts. Canceled items are not included.
            get { return _totalCount; }
            set { OnPropertyChanged("TotalCount"); }
        }

        /// <summary>
        /// Gets or sets the CompletedCount.
        /// </summary>
        public int CompletedCount
        {
            // Read by bindings after UpdateStats raises its notification.
            get { return _completedCount; }
            set { OnPropertyChanged("CompletedCount"); }
        }
        #endregion Methods
        #region Wrapper Definitions

        /// <summary>
        /// Creates the paginated list of pending transfers.
        /// </summary>
        private void CreatePendingTransfers()
        {
                // Every page change calls GetPendingItems and builds fresh item view models.
                PendingTransfers = new PaginationAsyncValueViewModel<PendingUploadItemViewModel>(page => GetPendingItems(page), GetPageCount()) { ServiceLocator = ServiceLocator }.DisposeWith(Subscriptions);
                // As a child it shares the page's view, whose loading opens the list's fetch.
                RegisterChildViewModels(PendingTransfers);
        }

        #endregion Wrapper Definitions

    }
}
