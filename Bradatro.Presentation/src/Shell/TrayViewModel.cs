/*
 * Drives the tray menu's state and commands from a stream of application modes. Each mode value
 * records that mode's service locator. Uninitialized and FirstUx modes reset the displayed state
 * and drop all live subscriptions. Any other mode starts a fresh set of channels: community feed
 * polling, synced folders, activity state, upload progress, a daily update check, pause/resume
 * availability, and upload-session and storage-limit notifications. The channels write into
 * bag-backed properties and replay subjects, and the commands below read them to decide whether
 * they can run and what to open.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Contracts.BackgroundTransfer;
using ApplicationFramework.Extensions;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Services.Messaging.StoragePopup;
using ApplicationFramework.Utils;
using CommonServiceLocator;
using velneNex.Umbrella;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Light.Extensions;
using velneNex.Umbrella.Services.Diagnostics;
using static Bradatro.Business.Constants;
using Bradatro.Business.Contracts;
using Bradatro.Business.Services.AccountStorageStatus;
using Bradatro.Entities;
using Bradatro.Presentation.Extensions.StoragePopupControl;
using Bradatro.Presentation.Preferences;

namespace Bradatro.Presentation.Shell
{

	/// <summary>
	/// View model for updating the tray menu. 
	/// </summary>
	public class TrayViewModel : ViewModelBase
	{
		/// <summary>
		/// Mode stream supplied at construction; it is subscribed once, from OnInjected, and every
		/// value rebuilds or clears the live channels.
		/// </summary>
		private readonly IObservable<ApplicationMode> _applicationModes;
		/// <summary>
		/// Holds the single pending daily update check; assigning a new value disposes the previous
		/// one, so at most one check is ever scheduled.
		/// </summary>
		private readonly SerialDisposable _UpdateCheckSubscriptions;
		/// <summary>
		/// Incremented by each HandleAutoUpdate call so a disposed older channel can tell that a
		/// newer one now owns the pending check.
		/// </summary>
		private int _autoUpdateChannelGeneration;
		/// <summary>
		/// Service locator of the latest application mode; while it is non-null the ServiceLocator
		/// getter returns it instead of the base value.
		/// </summary>
		private IServiceLocator _currentModeServiceLocator;
		/// <summary>
		/// Replaced both by SetDefaultValues (empty NullStats) and by HandleUploadProgess (live
		/// transfer stats), so readers must not cache the instance.
		/// </summary>
		private UploadProgressState _uploadProgress;
		/// <summary>
		/// Replay subjects with a buffer of one, so a command that subscribes to CanExecute late
		/// still receives the latest value.
		/// </summary>
		private ReplaySubject<bool> _canPause;
		private ISubject<bool> _isSignedIn;
		private ReplaySubject<bool> _canResume;
		/// <summary>
		/// Holds the storage alert popup opened by Resume; a newer popup subscription replaces and
		/// disposes the older one.
		/// </summary>
		private SerialDisposable _storageMonitorSubscriptions;

		/// <summary>
		/// Constructor
		/// </summary>
		public TrayViewModel(IObservable<ApplicationMode> applicationModes)
		{
			this._applicationModes = applicationModes;

			this._UpdateCheckSubscriptions = new SerialDisposable();
		}

		#region Override Methods

		/// <summary>
		/// The subjects must be created before RegisterAppModeSwitchHandling runs, because it calls
		/// SetDefaultValues, which pushes false into _canPause and _canResume.
		/// </summary>
		protected override void OnInjected()
		{
			base.OnInjected();

			// Pause/Resume can execute logic
			this._canPause = new ReplaySubject<bool>(1, this.ThreadPoolScheduler).DisposeWith(this.Subscriptions);
			this._canResume = new ReplaySubject<bool>(1, this.ThreadPoolScheduler).DisposeWith(this.Subscriptions);
			this._isSignedIn = new ReplaySubject<bool>(1, this.ThreadPoolScheduler).DisposeWith(this.Subscriptions);

			// Sets defaults, then subscribes to the mode stream; from here on, mode changes
			// control which channels are live.
			this.RegisterAppModeSwitchHandling();

			// The first Identity value is skipped, so only later identity changes trigger a
			// refetch of UserDetails.
			this.Services().Authentication.Identity
				.Skip(1)
				.Do(_ => this.UserDetails.Fetch.Execute(null))
				.Subscribe(_ => { }, e => _log.Error("UserDetails update subscription failed", e))
				.DisposeWith(this.Subscriptions);

			// Feeds the signed-in flag that gates most navigation commands; the flag's replay
			// buffer keeps only the latest value.
			this.Services().Authentication.Identity
				.SelectNotNull()
				.Subscribe(this._isSignedIn)
				.DisposeWith(this.Subscriptions);

			// Created after the subjects and disposed with the view model, so Resume can assign
			// popups to it at any time.
			_storageMonitorSubscriptions = new SerialDisposable().DisposeWith(this.Subscriptions);
		}

		/// <summary>
		/// For each upload session start, switches the progress state into an in-progress mode and
		/// shows a notification; errors are only logged.
		/// </summary>
		private IDisposable MonitorUploadSessions()
		{
			return this.Services().SynchronizationService.UploadSessionStarted
				.Do(this.NotifyUserUploadSessionStarted)
				.Subscribe(_ => { }, e => this.Log().Error("Could not monitor upload session start.", e));
		}

		/// <summary>
		/// Auto backup sessions get the auto-backup state and wording; every other UploadMode is
		/// treated as a manual upload. The notification stays three seconds and clicking it runs
		/// NavigateToUploadProgress.
		/// </summary>
		private void NotifyUserUploadSessionStarted(UploadMode uploadmode)
		{
			//bind the progress view to start uploading
			this._uploadProgress.UploadMode = uploadmode;
			string notificationTopic, notificationString;

			if (uploadmode == UploadMode.FromAutoBackupService)
			{
				notificationTopic = "Auto Backup";
				notificationString = "Auto Backup started";
				this._uploadProgress.State = UploadProgressStateEnum.InProgressFromAutoBackup;
			}
			else
			{
				notificationTopic = "Upload";
				notificationString = "Upload started";
				this._uploadProgress.State = UploadProgressStateEnum.InProgressFromManualUpload;
			}

			this.Services().NotificationService.SerialNotify(
				TimeSpan.FromSeconds(3),
				notificationTopic,
				notificationString,
				this.NavigateToUploadProgress,
				this.Services().Schedulers);
		}

		/// <summary>
		/// Defaults are applied here once before any mode arrives, so the tray shows an empty,
		/// idle, non-pausable state until the first mode value.
		/// </summary>
		private void RegisterAppModeSwitchHandling()
		{
			SetDefaultValues();

			// Holds the current set of channel subscriptions; assigning to it disposes the
			// previous set, so switching between two logged-in modes rebuilds every channel.
			var loggedInSubscriptions = new SerialDisposable().DisposeWith(this.Subscriptions);

			// Application mode changed
			this._applicationModes
				.Do(applicationMode =>
				{
					// Stored before the channels are built so FolderDescriptorViewModel instances
					// and popups created by them get this mode's locator.
					this._currentModeServiceLocator = applicationMode.ServiceLocator;

					switch (applicationMode.Mode)
					{
						// Both startup-like modes clear the displayed state and drop all channels,
						// for example after leaving a signed-in mode.
						case ApplicationMode.AppMode.Uninitialized:
						case ApplicationMode.AppMode.FirstUx:
							SetDefaultValues();
							loggedInSubscriptions.Disposable =
								Disposable.Empty;
							break;
						// Every other mode counts as active: all eight channels start together,
						// and all of them end together on the next mode value.
						default:
							loggedInSubscriptions.Disposable = new CompositeDisposable
							{
								this.HandleCommunityFeed(),
								this.HandleSynchronizedPath(),
								this.HandleActivityState(),
								this.HandleUploadProgess(),
								this.HandleAutoUpdate(),
								this.HandlePauseResumeCanExecute(),
								this.MonitorUploadSessions(),
								this.MonitorAccountStorage(),
							};
							break;
					}
				})
				.Subscribe(
					_ => { _log.Info("Application mode changed, live update subscriptions updated!"); },
					e => _log.Error("Live update subscriptions update subscription failed", e))
				.DisposeWith(this.Subscriptions);
		}

		/// <summary>
		/// Builds the storage-limit popup channel. Each distinct storage state is paired with one
		/// snapshot of the account, and that snapshot supplies the capacity and usage shown in the
		/// popup.
		/// </summary>
		private IDisposable MonitorAccountStorage()
		{
			const string GET_MORE_STORAGE_ACTION_TITLE = "Get More Storage";
			const string NOT_NOW_ACTION_TITLE = "Not Now";
			const string GET_MORE_STORAGE_URL = "http://bradatro.com/pricing?utm_source=windtu&utm_medium=pricing";

			// One-shot watch for a capacity change, polled with a one-hour argument; errors end it
			// silently, and Take(1) completes it after the first change.
			var monitorAccountUpgrade = this
				.Services()
				.AccountMonitor
				.GetCapacityChanged(TimeSpan.FromHours(1))
				.Catch(Observable.Empty<Unit>(ThreadPoolScheduler))
				.Take(1, ThreadPoolScheduler);

			// The "Get More Storage" action opens the pricing page through a login-wrapped URI,
			// then starts the capacity watch so an upgrade can be detected.
			var getMoreStorage = new NamedAction(GET_MORE_STORAGE_ACTION_TITLE, this.Services()
				.SiteLoginService.GetNavigateToUri(GET_MORE_STORAGE_URL)
				.SelectValue(uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler))
				.Do(_ =>
				{
					monitorAccountUpgrade
						.Subscribe(__ => { }, e => this.Log().Error("Could not monitor account upgrade", e))
						.DisposeWith(this.Subscriptions);
				}).SelectValueUnit());

			// "Not Now" does nothing and completes at once; it is only offered on the soft-limit
			// warning.
			var notNow = new NamedAction(NOT_NOW_ACTION_TITLE, AsyncValue.Return(Unit.Default, this.ThreadPoolScheduler));

			// DistinctUntilChanged means a popup appears only when the storage state actually
			// changes, not on every repeated emission of the same state.
			var poupWarning = this.Services().UploadManager.StorageState
				.DistinctUntilChanged()
				.SelectMany(state => this.Services().AccountMonitor.Account
					.Take(1, this.ThreadPoolScheduler)
					.Select(accountInfo => new
						{
							StorageState = state,
							AccountInformation = accountInfo,
						}))
				.SelectMany(accountState =>
				{
					// The soft limit shows a warning with both choices. For example, a change from
					// normal to SoftLimitOverflow shows the warning once, and a second
					// SoftLimitOverflow in a row is filtered out above.
					if (accountState.StorageState == StorageStatus.SoftLimitOverflow)
					{
						return this.Services().StandartWindowAsyncMessage.ShowStorageWarningPopup(
							this.ServiceLocator,
							accountState.AccountInformation.Capacity,
							accountState.AccountInformation.Usage,
							notNow, getMoreStorage)
							.SelectUnit();
					}

					// The hard limit shows an alert whose only choice is to get more storage.
					if (accountState.StorageState == StorageStatus.HardLimitOverflow)
					{
						return this.Services().StandartWindowAsyncMessage.ShowStorageAlertPopup(
							this.ServiceLocator,
							accountState.AccountInformation.Capacity,
							accountState.AccountInformation.Usage,
							getMoreStorage)
							.SelectUnit();
					}

					// Any other storage state completes with a single Unit and shows no popup.
					return AsyncValue.Return(Unit.Default, this.ThreadPoolScheduler);
				})
				.Subscribe(_ => { }, e =>
							 this.Log().Error("Could not monitor account storage", e))
							 .DisposeWith(this.Subscriptions);

			return poupWarning;
		}

		/// <summary>
		/// Resets everything a signed-out tray shows: empty upload stats, no folders, Idle
		/// activity, and Pause/Resume disabled.
		/// </summary>
		private void SetDefaultValues()
		{
			// NullStats stands in for live transfer statistics until HandleUploadProgess binds the
			// real ones.
			this._uploadProgress = new UploadProgressState(new NullStats(), this.ThreadPoolScheduler)
				.DisposeWith(Subscriptions);
			Folders = new FolderDescriptorViewModel[] { };
			ActivityState = ActivityStateEnum.Idle;

			this._canPause.OnNext(false);
			this._canResume.OnNext(false);
		}

		/// <summary>
		/// The getter prefers the current mode's locator. The setter writes only the base value, so
		/// an assigned locator is not seen through the getter while a mode locator is set.
		/// </summary>
		public override IServiceLocator ServiceLocator
		{
			get { return this._currentModeServiceLocator ?? base.ServiceLocator; }
			set { base.ServiceLocator = value; }
		}

		#endregion

		// Channels

		#region Auto Update Channel

		private IDisposable HandleAutoUpdate()
		{
			// When the setting is missing, auto update is treated as on. Turning it off clears the
			// pending check. Finally also clears it when this channel is disposed on a mode
			// change, unless a newer auto update channel has been created since.
			var generation = ++this._autoUpdateChannelGeneration;
			// Each settings value re-evaluates: true (also the default when the key is missing)
			// schedules a check one day out and replaces any pending one; false cancels it.
			return this.Services().Settings.GetValue("UpgradeService.AutoUpdateState", () => true)
				.Do(updateState =>
				{
					if (updateState)
					{
						this.ScheduleUpdateCheck();
					}
					else
					{
						this._UpdateCheckSubscriptions.Disposable = null;
					}
				})
				.Finally(() =>
				{
					if (generation == this._autoUpdateChannelGeneration)
					{
						this._UpdateCheckSubscriptions.Disposable = null;
					}
				})
				.Subscribe(_ => { }, e => _log.Error("Version Update could not be checked", e));
		}

		/// <summary>
		/// Schedules one check a day from now. When that check completes, the onCompleted callback
		/// of Do schedules the next, which gives a repeating daily cycle.
		/// </summary>
		private void ScheduleUpdateCheck()
		{
			this._UpdateCheckSubscriptions.Disposable = Scheduler.Schedule(
				this.ThreadPoolScheduler,
				TimeSpan.FromDays(1),
				() =>
				this.CheckForVersionUpdate()
				.Select(this.PromptForApplicationUpgrade)
				.SelectMany(x => x.Item1 == MessageBoxResult.Yes ?
					this.Services().Browser.NavigateTo(x.Item2, this.ThreadPoolScheduler) :
					Observable.Return(Unit.Default, this.ThreadPoolScheduler)
				)
				.Catch(Observable.Empty<Unit>(this.ThreadPoolScheduler))
				.AsAsyncValue()
				.Do(_ => _log.Debug("A check for updates has been performed."), this.ScheduleUpdateCheck)
				.Subscribe(_ => { }, e => _log.Error("Version Update could not be checked", e))
			);
		}

		/// <summary>
		/// Pairs the running version number with the server's response so the prompt can compare
		/// the two.
		/// </summary>
		private IObservable<System.Tuple<Int32, BradatroUpdateResponse>> CheckForVersionUpdate()
		{
			return this.Services().VersionService.GetCurrentApplicationVersionNumber().SelectMany(version =>
				this.Services().Upgrade.CheckForUpdatedVersion(version.ToString(CultureInfo.InvariantCulture)).Select(response => Tuple.Create(version, response)));
		}

		[SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "0", Justification = "No problem in this case.")]
		private System.Tuple<MessageBoxResult, string> PromptForApplicationUpgrade(System.Tuple<Int32, BradatroUpdateResponse> response)
		{
			// The server version string is parsed as an integer and compared numerically. For
			// example, current 120 with server "121" shows a Yes/No prompt, while server "120"
			// returns No without asking. A non-numeric string makes Int32.Parse throw, and
			// ScheduleUpdateCheck's Catch absorbs that.
			var result = (Int32.Parse(response.Item2.Version, CultureInfo.InvariantCulture) > response.Item1) ?
				this.Services().Messaging.Show("A new version of Bradatro is available. Would you like to download it?", "Bradatro Upgrade", MessageBoxButton.YesNo)
				: MessageBoxResult.No;

			return Tuple.Create(result, response.Item2.Url);
		}
		#endregion

		#region Community channel

		/// <summary>
		/// Uses only the first identity, then polls that user's "following" feed every five
		/// minutes. A failed poll yields nothing instead of ending the polling.
		/// </summary>
		private IDisposable HandleCommunityFeed()
		{
			return this.Services().Authentication.Identity
				.Take(1, this.ThreadPoolScheduler)
				.SelectMany(user =>
					Observable
						.Interval(TimeSpan.FromMinutes(5), this.ThreadPoolScheduler)
						.SelectMany(_ => this.Services().SocialActivityService.GetCommunityFeed(user.Username, Int32.MaxValue, "following")
						.OnErrorResumeNext(Observable.Empty<ActivityRollup>(this.ThreadPoolScheduler)))
					)
				.Select(activity => activity.Count)
				.DistinctUntilChanged()
				.Where(count => this.ActivityFeedCount != count && count != 0)
				.Do(count => this.ActivityFeedCount = count)
				.Do(_ => this.Services().NotificationService.SerialNotify(
					TimeSpan.FromSeconds(5),
					"Recent Activity",
					"Click to see your activity page",
					this.NavigateCommunityLink,
					this.Services().Schedulers))
				.Subscribe(_ => { }, e => _log.Error("Community feed subscription failed", e));
		}

		#endregion

		#region SyncPath channel

		/// <summary>
		/// Each emission rebuilds the whole folder list, giving every item the current locator, and
		/// replaces Folders in one assignment.
		/// </summary>
		private IDisposable HandleSynchronizedPath()
		{
			// Synced path updated
			return this.Services().SynchronizationPathService.SynchronizedFolders
				.Select(items => items.Select(i =>
				{
					var viewModel = new FolderDescriptorViewModel(i);
					viewModel.ServiceLocator = this.ServiceLocator;

					return viewModel;
				}).ToArray())
				.Do(folders =>
					this.Folders = folders
				)
				.Subscribe(
					_ => { },
					e => _log.Error("Synchronized path subscription failed", e));
		}
		#endregion

		#region ActivityState channel

		/// <summary>
		/// Recomputes ActivityState whenever the feed count or the upload progress property
		/// changes, and uses the initial values as well so a state exists right away.
		/// </summary>
		private IDisposable HandleActivityState()
		{
			var activityFeedUpdated = this
				.ObservePropertiesWithInitialValue("ActivityFeedCount");
			var uploadProgressUpdated = this
				.ObservePropertiesWithInitialValue("UploadProgress");

			// Activity Panel State Update
			return activityFeedUpdated
				.CombineLatest(uploadProgressUpdated, (_activity, _upload) =>
					_activity == Unit.Default && this.ActivityFeedCount > 0 && this.UploadProgress.State == UploadProgressStateEnum.Idle
						? ActivityStateEnum.Community
					: this.UploadProgress.State == UploadProgressStateEnum.InError
						? ActivityStateEnum.InError
					: this.UploadProgress.State == UploadProgressStateEnum.InProgressFromAutoBackup
						|| this.UploadProgress.State == UploadProgressStateEnum.InProgressFromManualUpload
						? ActivityStateEnum.Uploading
					: ActivityStateEnum.Idle)
				.Do(state => this.ActivityState = state)
				.Subscribe(_ => { }, e => _log.Error("ActivityState update subscription failed", e));
		}

		#endregion

		#region UploadProgress channel

		/// <summary>
		/// Swaps the NullStats progress for one bound to the live transfer stats. The new instance
		/// is disposed with the returned composite, so a mode change releases it together with its
		/// subscription.
		/// </summary>
		private IDisposable HandleUploadProgess()
		{
			var subscriptions = new CompositeDisposable();
			this._uploadProgress.SafeDispose();
			this._uploadProgress = new UploadProgressState(this.Services().BackgroundTransferService.Stats, this.ThreadPoolScheduler)
				.DisposeWith(subscriptions);

			// Active Uploads Update
			this._uploadProgress.ObserveProperty("State")
				.Do(_ => OnPropertyChanged("UploadProgress"))
				.Select(_ => this._uploadProgress.Stats.InQueueCount)
				.DistinctUntilChanged() // only notify when the number of active uploads changes
				.Select(_ => this._uploadProgress)
				.Do(_progress =>
				{
					var title =
						_progress.UploadMode == UploadMode.FromAutoBackupService
							? "Backup progress"
							: "Uploads progress";
					// Three cases with an empty queue: completions and no errors, completions with
					// errors, and errors only. For example, 0 queued, 5 done, 1 error gives
					// "Completed with errors". An empty queue with nothing completed and no errors
					// shows no notification.
					if (_progress.Stats.InQueueCount == 0 && _progress.Stats.CompletedCount > 0 && _progress.Stats.ErrorCount == 0)
					{
						this.Services().NotificationService.SerialNotify(
							TimeSpan.FromSeconds(5),
							title,
							"Completed. Click to view results.",
							this.NavigateToUploadProgress,
							this.Services().Schedulers);
					}
					else if (_progress.Stats.InQueueCount == 0 && _progress.Stats.CompletedCount > 0 && _progress.Stats.ErrorCount > 0)
					{
						this.Services().NotificationService.SerialNotify(
							TimeSpan.FromSeconds(5),
							title,
							"Completed with errors. Click to view results.",
							this.NavigateToUploadProgress,
							this.Services().Schedulers);
					}
					else if (_progress.Stats.InQueueCount == 0 && _progress.Stats.CompletedCount == 0 && _progress.Stats.ErrorCount > 0)
					{
						this.Services().NotificationService.SerialNotify(
							TimeSpan.FromSeconds(5),
							title,
							"Completed with errors. Click to view results.",
							this.NavigateToUploadProgress,
							this.Services().Schedulers);
					}
				})
				.Subscribe(_ => { }, e => _log.Error("UploadProgress update subscription failed", e))
				.DisposeWith(subscriptions);

			return subscriptions;
		}

		#endregion

		#region Pause/Resume channel

		/// <summary>
		/// Active enables only Pause, Paused enables only Resume, and any other service state
		/// disables both.
		/// </summary>
		private IDisposable HandlePauseResumeCanExecute()
		{
			return this.Services().UploadManager.UploadStatus
				.Do(s =>
				{
					this._canPause.OnNext(s == ServiceState.Active);
					this._canResume.OnNext(s == ServiceState.Paused);
				})
				.Subscribe(_ => { }, e => _log.Error("Can Pause / Resume subscription failed", e));
		}

		#endregion

		#region Properties

		/// <summary>
		/// Backed by the base class's named value store; the name strings must match the names
		/// passed to property observers.
		/// </summary>
		public IEnumerable<FolderDescriptorViewModel> Folders
		{
			get { return GetValue<IEnumerable<FolderDescriptorViewModel>>("Folders"); }
			private set { SetValue("Folders", value); }
		}

		/// <summary>
		/// Read-only; its change notifications are raised by HandleUploadProgess when the inner
		/// state changes.
		/// </summary>
		public UploadProgressState UploadProgress { get { return this._uploadProgress; } }

		/// <summary>
		/// Set by the community channel when new activity arrives and reset to 0 by
		/// NavigateCommunityLink; HandleActivityState observes this name.
		/// </summary>
		public Int32 ActivityFeedCount
		{
			get { return GetValue<Int32>("ActivityFeedCount"); }
			set { SetValue("ActivityFeedCount", value); }
		}

		public ActivityStateEnum ActivityState
		{
			get { return GetValue<ActivityStateEnum>("ActivityState"); }
			set { SetValue("ActivityState", value); }
		}

		/// <summary>
		/// Cached under "UserDetails". Its fetch loads details for the current identity's username,
		/// or yields null when there is no identity, and null counts as empty.
		/// </summary>
		public IAsyncValueViewModel<BradatroUser> UserDetails
		{
			get
			{
				return this.AsyncValueViewModelProvider()
					.Get<BradatroUser>("UserDetails", builder => builder
						.Execute(() => this.Services().Authentication.CurrentIdentity.SelectOrDefault(
							i => this.Services().AccountMonitor.GetUserDetails(i.Username),
							AsyncValue.Return((BradatroUser)null)))
						.IsEmptySelector(u => u == null));
			}
		}
		#endregion

		#region Commands

		public ICommand NavigateToGoProLink
		{
			get
			{
				// Enabled from the start through StartWith(true) and stays enabled unless the
				// loaded user's account level is in ProAccounts; a null user keeps it enabled.
				return this.CommandProvider().GetAsync("NavigateToGoProLink", builder => builder
					.CanExecute(this.UserDetails.Value.Select(context => (BradatroUser)context.Value)
						.Select(u => u == null || !Constants.ProAccounts.Contains(u.AccountLevel))
						.StartWith(this.ThreadPoolScheduler, true))
					.Execute(_ => this.Services().Authentication.Identity
						.AsAsyncValue()
						.SelectValue(identity =>
							(identity == null) ? AsyncValue.Return(new Uri("http://bradatro.com/pricing?utm_source=windtu&utm_medium=pricing")) :
							this.Services().SiteLoginService.GetNavigateToUri("http://bradatro.com/pricing?utm_source=windtu&utm_medium=pricing"))
						.SelectValue(uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler))
					)
					.Error(ex => this.Services().Messaging.Show("Could not navigate to the Bradatro Go Pro section."))
				);
			}
		}
		
		public ICommand NavigateCommunityLink
		{
			get
			{
				// The cache key differs from the property name; anything that looks this command
				// up by key must use "NavigateToCommunityLink".
				return this.CommandProvider().GetAsync("NavigateToCommunityLink", builder => builder
					.CanExecute(this._isSignedIn)
					.Execute(_ => this.Services().SiteLoginService
						.GetNavigateToUri("http://bradatro.com/Home/{0}?utm_source=windtu&utm_medium=community".InvariantCultureFormat(this.Services().Authentication.CurrentIdentity.Username))
						.SelectValue(uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler))
						.SelectValue(__ => this.Services().SocialActivityService.StoreSinceId())
						.Do(__ => this.ActivityFeedCount = 0)
						.AsAsyncValue()
					)
					.Error(ex => this.Services().Messaging.Show("Could not navigate to the Bradatro Community Page."))
				);
			}
		}

		public ICommand NavigateToUserBradatroAlbumView
		{
			get
			{
				return this.CommandProvider().GetAsync("NavigateToUserBradatroAlbumView", builder => builder
					.CanExecute(this._isSignedIn)
					.Execute(_ => this.Services().Album.GetAlbumUrl(this.Services().Authentication.CurrentIdentity.Username)
						.SelectMany(pbUrl => this.Services().SiteLoginService.GetNavigateToUri("http://bradatro.com/{0}?utm_source=windtu&utm_medium=visitPB".InvariantCultureFormat(pbUrl.Path))
							.SelectValue(uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler))
						)
						.AsAsyncValue()
					)
					.Error(ex => this.Services().Messaging.Show("Could not navigate to the Bradatro Albums Page."))
				);
			}
		}

		public ICommand NavigateToHelpCenter
		{
			get
			{
				return this.CommandProvider().GetAsync("NavigateToHelpCenter", builder => builder
					.Execute(_ => this.Services().Browser.NavigateTo("http://bradatro.zendesk.com/entries/21777002-bradatro-backup-for-windows?utm_source=windtu&utm_medium=helpcenter", this.ThreadPoolScheduler))
					.Error(ex => this.Services().Messaging.Show("Could not navigate to the Bradatro Help Center."))
				);
			}
		}

		public ICommand OpenFolder
		{
			get
			{
				// Opens the first non-fully-qualified form of the folder's path; if there are no
				// forms, First throws.
				return this.CommandProvider().GetAsync<FolderDescriptorViewModel, Unit>("OpenFolder", builder => builder
					.Execute(folder =>
						this.Services().Browser.NavigateTo(FullQualifiedPathHelper.GetNonFullyQualifiedPaths(folder.Path).First(), this.ThreadPoolScheduler)
					)
					.Error(_ => this.Services().Messaging.Show("Cannot open open folder", "Error", MessageBoxButton.OK))
				);
			}
		}

		public ICommand Pause
		{
			get
			{
				// Enabled only while the upload service reports Active, through the _canPause
				// subject.
				return this.CommandProvider().GetAsync("Pause", b => b
					.CanExecute(this._canPause)
					.Execute(_ => this.Services().UploadManager.Pause(this.ThreadPoolScheduler))
					.Error(e =>
					{
						_log.Error("Failed to pause transfer service", e);
						this.Services().Messaging.Show("Failed to pause transfer service.", "Error", MessageBoxButton.OK);
					})
				);
			}
		}

		public ICommand Resume
		{
			get
			{
				// After resuming, the current storage state is paired with one account snapshot;
				// at the hard limit, the same storage alert as the storage channel is shown at
				// once.
				return this.CommandProvider().GetAsync("Resume", b => b
					.CanExecute(this._canResume)
					.Execute(_ => this.Services().UploadManager.Resume(this.ThreadPoolScheduler)
						.SelectMany(__ => this.Services().UploadManager.StorageState.AsAsyncValue())
						.SelectMany(state => this.Services().AccountMonitor.Account.Take(1, this.ThreadPoolScheduler)
							.Select(accountInfo => new
							{
								StorageState = state,
								AccountInformation = accountInfo,
							}))
						.Do(accountState =>
						{
							if (accountState.StorageState == StorageStatus.HardLimitOverflow)
							{
								const string GET_MORE_STORAGE_ACTION_TITLE = "Get More Storage";
								const string GET_MORE_STORAGE_URL = "http://bradatro.com/pricing?utm_source=windtu&utm_medium=pricing";

								var monitorAccountUpgrade = this
									.Services()
									.AccountMonitor
									.GetCapacityChanged(TimeSpan.FromHours(1))
									.Catch(Observable.Empty<Unit>(ThreadPoolScheduler))
									.Take(1, ThreadPoolScheduler);

								var getMoreStorage = new NamedAction(GET_MORE_STORAGE_ACTION_TITLE, this.Services()
									.SiteLoginService.GetNavigateToUri(GET_MORE_STORAGE_URL)
									.SelectValue(uri => this.Services().Browser.NavigateTo(uri, this.ThreadPoolScheduler))
									.Do(x =>
											monitorAccountUpgrade
												.Subscribe(__ => { }, e => this.Log().Error("Could not monitor account upgrade", e))
												.DisposeWith(this.Subscriptions)
										).SelectValueUnit());

								// Kept in _storageMonitorSubscriptions so another Resume replaces,
								// and disposes, the earlier popup subscription.
								this._storageMonitorSubscriptions.Disposable = this.Services()
									.StandartWindowAsyncMessage.ShowStorageAlertPopup(
										this.ServiceLocator,
										accountState.AccountInformation.Capacity,
										accountState.AccountInformation.Usage,
										getMoreStorage)
									.SelectUnit()
									.Subscribe(
										n => { },
										e => this.Log().Error("Could not display storage alert popup", e));
							}
						})
						.SelectValueUnit()
					)
					.Error(e =>
					{
						_log.Error("Failed to resume transfer service", e);
						this.Services().Messaging.Show("Failed to resume transfer service.", "Error", MessageBoxButton.OK);
					})
				);
			}
		}

		public ICommand Quit
		{
			get
			{
				return this.CommandProvider().Get("Quit", builder => builder
					.Execute(_ => this.Services().ApplicationControl.Quit())
					.Error(_ => this.Services().Messaging.Show("Cannot quit", "Error", MessageBoxButton.OK))
				);
			}
		}

		public ICommand BringToFront
		{
			get
			{
				return this.CommandProvider().Get("BringToFront", builder => builder
					.Execute(item =>
					{
						// A hidden main window is first sent to the manual upload page so that
						// bringing it forward shows content.
						if (!Application.Current.MainWindow.IsVisible)
						{
							this.NavigateToManualUpload.Execute();
						}
						this.Services().ApplicationControl.BringToFront();
					})
					.Error(_ => this.Services().Messaging.Show("Could not open the application", "Error", MessageBoxButton.OK))
				);
			}
		}

		public ICommand NavigateToAbout
		{
			// About is the one page command without a sign-in condition.
			get { return this.GetNavigateToCommand("NavigateToAbout", ApplicationPages.About, "about"); }
		}

		public ICommand NavigateToManualUpload
		{
			get { return this.GetNavigateToCommand("NavigateToManualUpload", this._isSignedIn, ApplicationPages.ManualUpload, "upload"); }
		}

		public ICommand NavigateToUploadProgress
		{
			get { return this.GetNavigateToCommand("NavigateToUploadProgress", this._isSignedIn, ApplicationPages.UploadProgress, "upload progress"); }
		}

		public ICommand NavigateToPreferences
		{
			get { return this.GetNavigateToCommand("NavigateToPreferences", this._isSignedIn, ApplicationPages.Preferences, "preferences"); }
		}

		public ICommand NavigateToQuality
		{
			get { return this.GetNavigateToCommand("NavigateToQuality", this._isSignedIn, ApplicationPages.Quality, "quality"); }
		}

		public ICommand NavigateToPrivacy
		{
			get { return this.GetNavigateToCommand("NavigateToPrivacy", this._isSignedIn, ApplicationPages.Privacy, "privacy"); }
		}

		public ICommand NavigateToAccount
		{
			get { return this.GetNavigateToCommand("NavigateToAccount", this._isSignedIn, ApplicationPages.Account, "account"); }
		}

		public ICommand NavigateToLogin
		{
			// Login is offered only while the signed-in flag is false, the reverse of the other
			// page commands.
			get { return this.GetNavigateToCommand("NavigateLogin", this._isSignedIn.Select(x => !x), ApplicationPages.BradatroLogin, "login"); }
		}

		public ICommand ShowPerformanceReport
		{
			get
			{
				return this.CommandProvider().Get("ShowPerformanceReport", b => b
					.Execute(_ => this.Services().Messaging.Show(
						Performance.IsEnabled ?
							string.Join(Environment.NewLine, Performance.Service.GenerateReport().Select(i => "{0}\t{1}".InvariantCultureFormat(i.Name, i.Details))) :
							"Performance is disable!",
						"Performance Report", MessageBoxButton.OK))
					.Error(_ => this.Services().Messaging.Show("Cannot generate report", "Error", MessageBoxButton.OK))

				);
			}
		}
		#endregion

		/// <summary>
		/// One logger shared by all instances, named after the declaring type.
		/// </summary>
		private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
	}
}
