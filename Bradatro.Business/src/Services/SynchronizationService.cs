/*
 * Keeps configured folders backed up to albums. It combines the synchronized-folder list with a
 * stored auto-sync flag, and whenever either changes it rebuilds or stops a folder watcher. While
 * the watcher runs, changed items are batched in five-second windows, turned into jobs by the job
 * builder and error builder, auto-resolved, re-validated, and then uploaded. Uploads create any
 * missing albums parent-first and push files one at a time. _subscriptions owns the long-lived
 * pieces and _autoSync holds the single current watcher. Start must run before any automatic
 * syncing happens; BuildSynchronizationJob and Synchronize also serve callers that build jobs
 * themselves.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reflection;
using ApplicationFramework.Contracts.Analytics;
using ApplicationFramework.Contracts.Messaging;
using ApplicationFramework.Extensions;
using ApplicationFramework.Services;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Storage;
using Bradatro.Business.Comparers;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Extensions.Analytics;
using Bradatro.Business.Extensions.Synchronization;
using Bradatro.Business.Helpers;
using Bradatro.Business.Services.Contracts;
using Bradatro.Business.Services.Errors;
using Bradatro.Client.Contracts;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace Bradatro.Business.Services
{
    internal class SynchronizationService : ISynchronizationService, IDisposable
    {
        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private readonly IStorageService _storage;
        private readonly IDriveDetectorService _driveDetectorService;
        private readonly IFileSynchronizationFilterService _fileSynchronizationFilterService;
        private readonly ISchedulers _schedulers;
        /// <summary>
        /// Owns the event-loop scheduler, the upload-session subject, _autoSync, every settings
        /// write and every schedule subscription, so disposing the service tears them all down
        /// together.
        /// </summary>
        private readonly CompositeDisposable _subscriptions = new CompositeDisposable();
        /// <summary>
        /// Holds at most one watcher pipeline. Assigning a new Disposable disposes the previous
        /// one, so a folder-list change or turning auto-sync off stops the old watcher before or as
        /// the new one starts.
        /// </summary>
        private readonly SerialDisposable _autoSync = new SerialDisposable();
        private readonly IScheduler _syncScheduler;
        private readonly SynchronizationJobBuilder _jobBuilder;
        private readonly IErrorBuilder _errorBuilder;
        private readonly IErrorDefinition[] _conflictDefinitions;
        private readonly IAsyncMessagingService _notificationService;
        private readonly IExceptionResponseService _exceptionResponseService;
        private readonly IApplicationStartupService _applicationStartupService;
        private readonly IAnalyticsService _analyticsService;
        private readonly IAuthenticationService _authentication;
        private readonly ISynchronizationPathService _synchronizationPathService;
        private readonly IAlbumServiceWrapper _albumService;
        private readonly ISettingsService _settingService;
        /// <summary>
        /// Emits a job's upload mode each time the private Synchronize begins. This happens before
        /// the job's errors are checked, so jobs that end up rejected still raise it.
        /// </summary>
        private readonly Subject<Constants.UploadMode> _uploadSessionStarted;
        private readonly FolderSynchronizationErrorHelper _folderSynchronizationErrorHelper;

        public SynchronizationService(
               ISchedulers schedulers,
               IAuthenticationService authentication,
               ISynchronizationPathService synchronizationPathService,
               IAlbumServiceWrapper albumService,
               IStorageService storage,
               IDriveDetectorService driveDetectorService,
               ISettingsService settingservice,
               IFileSynchronizationFilterService fileSynchronizationFilterService,
               IErrorBuilder errorBuilder,
               IErrorDefinition[] conflictDefinitions,
               IAsyncMessagingService notificationService,
               IExceptionResponseService exceptionResponseService,
               IApplicationStartupService applicationStartupService,
               IAnalyticsService analyticsService)
        {
            _schedulers = schedulers;
            _storage = storage;
            _driveDetectorService = driveDetectorService;
            _fileSynchronizationFilterService = fileSynchronizationFilterService;
            _albumService = albumService;
            _conflictDefinitions = conflictDefinitions;
            _notificationService = notificationService;
            _exceptionResponseService = exceptionResponseService;
            _applicationStartupService = applicationStartupService;
            _analyticsService = analyticsService;
            _errorBuilder = errorBuilder;
            _authentication = authentication;
            _synchronizationPathService = synchronizationPathService;
            _settingService = settingservice;
            // The job builder is created here rather than injected, and shares this service's
            // schedulers, storage and filter service.
            _jobBuilder = new SynchronizationJobBuilder(_schedulers, _storage, _fileSynchronizationFilterService);
            _syncScheduler = _schedulers.CreateEventLoop().DisposeWith(_subscriptions);
            _subscriptions.Add(_autoSync);
            _uploadSessionStarted = new Subject<Constants.UploadMode>().DisposeWith(_subscriptions);
            // The helper receives the same composite, so anything it registers there is disposed
            // together with this service.
            _folderSynchronizationErrorHelper = new FolderSynchronizationErrorHelper(_analyticsService, _schedulers.ThreadPool, _subscriptions, this.Log());
        }

        public IObservable<bool> AutosyncState
        {
            // Auto-sync counts as on until a value has been stored under this key, because the
            // default factory returns true.
            get { return _settingService.GetValue("SynchronizationService.AutoSyncState", () => true); }
        }

        public void SetAutosyncState(bool enabled)
        {
            // The write is fire-and-forget: failures are only logged, and the subscription stays
            // in _subscriptions until the service is disposed.
            _settingService.SetValue("SynchronizationService.AutoSyncState", enabled)
                .Subscribe(Actions<Unit>.Null, e => _log.Error(e))
                .DisposeWith(_subscriptions);
        }

        public IObservable<Constants.UploadMode> UploadSessionStarted
        {
            get { return _uploadSessionStarted; }
        }

        /// <summary>
        /// The default auto-upload album is created first, and the schedule is built only after
        /// that completes. If album creation fails, SelectMany never subscribes to buildSchedule
        /// and no watcher is set up.
        /// </summary>
        public IAsyncValue<Unit> Start(IScheduler scheduler)
        {
            var buildSchedule = AsyncValue.DeferredStart(() =>
            {
                this.Log().Info("Begin Synchronization Service Start");
                BuildSynchronizationSchedule();

                return Unit.Default;
            }, scheduler);

            return _applicationStartupService.CreateDefaultAutoUploadAlbum()
                .SelectMany(_ => buildSchedule)
                .Do(_ => this.Log().Info("End Synchronization Service Start"))
                .AsAsyncValue()
                .Performance("SynchronizationService.Start");
        }

        /// <summary>
        /// Passes an empty base-folder array, unlike SafeSynchronize which passes the synchronized
        /// folders, and gathers every job produced into one array.
        /// </summary>
        public IAsyncValue<SynchronizationJob[]> BuildSynchronizationJob(IEnumerable<IStorageItem> items, IFolderDescriptor defaultFolder = null, Constants.UploadMode mode = Constants.UploadMode.AutoUpload, IEnumerable<FolderSynchronization> folderPrivacies = null)
        {
            this.Log().Info("Begin BuildSynchronizationJob");

            return InternalBuildSynchronizationJob(AsyncValue.Return(new IFolderDescriptor[0]), items, defaultFolder, mode, folderPrivacies)
                .ToArray()
                .Do(_ => this.Log().Info("End BuildSynchronizationJob"))
                .AsAsyncValue()
                .Performance("SynchronizationService.BuildJob");
        }

        private IObservable<SynchronizationJob> InternalBuildSynchronizationJob(IAsyncValue<IFolderDescriptor[]> baseFolders, IEnumerable<IStorageItem> items, IFolderDescriptor defaultFolder = null, Constants.UploadMode mode = Constants.UploadMode.AutoUpload, IEnumerable<FolderSynchronization> folderPrivacies = null)
        {
            this.Log().Info("Begin InternalBuildSynchronizationJob");

            // The guard keeps Count() from enumerating the items when debug logging is off.
            if (_log.IsDebugEnabled)
            {
                _log.DebugFormat("Found {0} new items, building job.", items.Count());
            }

            // Each job from the builder is replaced by the job FindErrors returns; its Errors list
            // is what Synchronize later checks before uploading.
            return baseFolders.SelectMany(folders => _jobBuilder.BuildJob(folders, defaultFolder, items, _schedulers.ThreadPool, mode, folderPrivacies))
                .SelectMany(job => _errorBuilder.FindErrors(job))
                .Do(job => this.Log().InfoFormat("InternalBuildSynchronizationJob: Job of {0} files", job.SynchronizableItems.OfType<FileSynchronization>().Count()))
                .Performance("SynchronizationService.InternalBuildSynchronizationJob");
        }

        /// <summary>
        /// The public overload first looks up the root album identifier and then delegates;
        /// auto-sync instead passes the default folder's target album directly.
        /// </summary>
        public IAsyncValue<Unit> Synchronize(SynchronizationJob job)
        {
            var rootAlbumIdentifier = _albumService.GetRootAlbumIdentifier();

            return rootAlbumIdentifier
                .SelectMany(rootIdentifier => Synchronize(job, rootIdentifier))
                .AsAsyncValue()
                .Performance("SynchronizationService.Public_Synchronize");
        }

        private IAsyncValue<Unit> Synchronize(SynchronizationJob job, string rootAlbumIdentifier)
        {
            NotifyUploadStarted(job.JobUploadMode);

            this.Log().Info("Begin Synchronize");

            // Any remaining error rejects the whole job, which completes without a value. Callers
            // are expected to clear errors first through AutoResolve or AutoResolveNonDefault.
            if (job.Errors.Any())
            {
                _log.Error("Job has errors");

                return AsyncValue.Empty<Unit>(_schedulers.ThreadPool);
            }

            var folders =
                job.SynchronizableItems.OfType<FolderSynchronization>()
                    .Flatten(f => f.Children.OfType<FolderSynchronization>())
                    .OrderBy(f => f.BuildRelativeAlbumPath(rootAlbumIdentifier))
                    .ToArray();

            // Collects the files under every folder at any depth plus the top-level files, ordered
            // by parent album path. A path always sorts before paths that extend it, for example
            // "Root/A" before "Root/A/B", so a parent album's files upload before its children's.
            var files =
                job.SynchronizableItems.OfType<FolderSynchronization>()
                    .Flatten(f => f.Children.OfType<FolderSynchronization>())
                    .SelectMany(f => f.Children.OfType<FileSynchronization>())
                    .Concat(job.SynchronizableItems.OfType<FileSynchronization>())
                    .OrderBy(f => f.Parent.BuildRelativeAlbumPath(rootAlbumIdentifier))
                    .ToArray();

            _log.DebugFormat("Creating Files: {0}", files.Count());
            _log.DebugFormat("Creating Albums: {0}", folders.Count());

            var folderBuilder = FolderBuilder(rootAlbumIdentifier);

            // Reads the upload resolution once per job, defaulting to 0, and passes it as the size
            // to every upload. Later setting changes don't affect a job already running.
            var fileUpload = _settingService.GetValue("SynchronizationService.PhotoUploadResolution", () => 0)
                .Take(1, _schedulers.ThreadPool)
                .SelectMany(size =>
                        files.ToObservable(_schedulers.ThreadPool)
                        .Select(f =>
                        {
                            var albumPath = f.Parent.BuildRelativeAlbumPath(rootAlbumIdentifier);

                            // Building with an empty root gives the album path without the root
                            // identifier; it is sent as upload metadata, while albumPath addresses
                            // the upload itself.
                            var relativetoUserPath = f.Parent.BuildRelativeAlbumPath("");

                            var extraData = new Dictionary<string, string>
                            {
                                {"Synchronization.FullPath", f.Source.Path},
                                {"Synchronization.Album", relativetoUserPath},
                                {"Synchronization.UploadMode", job.JobUploadMode.ToString()}
                            };

                            // An explicit FileName wins; otherwise the name is taken from the
                            // source path.
                            var filename = f.FileName.HasValue() ? f.FileName : Path.GetFileName(f.Source.Path);

                            // An album-creation failure is swallowed and replaced by one Unit, so
                            // the upload is still attempted into that path.
                            return folderBuilder.Invoke(f.Parent)
                                .Catch(Observable.Return(Unit.Default, _schedulers.ThreadPool))
                                .SelectMany(_ => _albumService.UploadMediaToAlbum(albumPath, f.Source, filename, GetFileType(f.Source), size, extraData));
                        })
                    )
                .Concat();

            // ToArray waits for every upload. If any upload errors, the sequence errors and
            // LogStatistics is skipped, so statistics are logged only for jobs where every upload
            // succeeds.
            return fileUpload.ToArray()
                .Do(_ => LogStatistics(job, files))
                .SelectValueUnit()
                .Performance("SynchronizationService.Private_Synchronize");
        }

        private void NotifyUploadStarted(Constants.UploadMode jobUploadMode)
        {
            // OnNext runs subscribers synchronously on whichever thread calls Synchronize.
            _uploadSessionStarted.OnNext(jobUploadMode);
        }

        private void LogStatistics(SynchronizationJob job, FileSynchronization[] files)
        {
            this.Log().Info("End Synchronize");
            // The count is every file in the job as collected above, not a count of separate
            // upload results.
            _analyticsService.LogUploadFileCount(files.Count(), job.JobUploadMode);
        }

        /// <summary>
        /// Returns a per-call album builder whose cache of finished album paths lives only as long
        /// as one Synchronize call. Every file in that call shares the cache, from thread-pool
        /// threads, so each album is created at most once per job, and a new job starts with an
        /// empty cache.
        /// </summary>
        private Func<FolderSynchronization, IAsyncValue<Unit>> FolderBuilder(string rootAlbumIdentifier)
        {
            // Keys are root-prefixed album paths. An entry is added only after creation succeeds,
            // so a failed album is tried again by the next file that needs it.
            var createdAlbumPaths = new ConcurrentDictionary<string, bool>();

            Func<FolderSynchronization, IAsyncValue<Unit>> builder = null;

            builder = folder =>
            {
                var albumPath = folder.BuildRelativeAlbumPath(rootAlbumIdentifier);

                var albumPathRelativeToRoot = folder.BuildRelativeAlbumPath("");

                // An album already finished in this job skips its parent chain and the service
                // call entirely.
                if (createdAlbumPaths.ContainsKey(albumPath))
                {
                    return AsyncValue.Return(Unit.Default, _schedulers.ThreadPool);
                }

                var parent = AsyncValue.Return(Unit.Default, _schedulers.ThreadPool);

                // Recursing up the parent chain makes an album wait for its parent. For folder
                // Root/A/B, B's creation is chained after A's, and A's after Root's, which has no
                // parent and needs no prerequisite.
                if (folder.Parent != null)
                {
                    parent = builder(folder.Parent);
                }

                // The factory checks the cache again when it actually runs, because another file's
                // chain may have finished the same album after this builder call.
                Func<IObservable<Unit>> asyncValueFactory = () =>
                {
                    if (createdAlbumPaths.ContainsKey(albumPath))
                    {
                        return AsyncValue.Return(Unit.Default, _schedulers.ThreadPool);
                    }

                    return _albumService.CreateAlbumIfNotFound(rootAlbumIdentifier, albumPathRelativeToRoot, folder.Privacy.PrivacySetting, folder.Privacy.Password);
                };

                // A TimeoutException is retried after 100 ms, at most twice, so there are up to
                // three attempts. Any other exception passes straight through to the Catch in
                // Synchronize. The path is marked created only when a value arrives.
                return parent.SelectValue(ac => asyncValueFactory()
                    .Catch<Unit, TimeoutException>(_ => Observable.Timer(TimeSpan.FromMilliseconds(100)).SelectMany(__ => asyncValueFactory()))
                    .Catch<Unit, TimeoutException>(_ => Observable.Timer(TimeSpan.FromMilliseconds(100)).SelectMany(__ => asyncValueFactory()))
                    .Do(_ => createdAlbumPaths[albumPath] = true)
                    .AsAsyncValue());
            };
            return builder;
        }

        /// <summary>
        /// Image is the fallback. A null extension, and any extension not found in the video list,
        /// maps to Image. The image list is checked first, so an extension present in both lists
        /// counts as Image.
        /// </summary>
        private MediaType GetFileType(IStorageFile source)
        {
            var extension = Path.GetExtension(source.Path);
            var ignoreCasecomparer = new OrdinalIgnoreCaseComparer();

            if (extension == null)
            {
                return MediaType.Image;
            }

            if (Constants.SupportedImageExtensions.Contains(extension, ignoreCasecomparer))
            {
                return MediaType.Image;
            }

            return Constants.SupportedVideoExtensions.Contains(extension, ignoreCasecomparer) ? MediaType.Video : MediaType.Image;
        }

        /// <summary>
        /// CombineLatest emits only after both the folder list and the auto-sync flag have produced
        /// a value; afterwards any change in either reruns UpdateSynchronizationSchedule. The
        /// element-wise comparer stops a re-emitted but identical folder list from restarting the
        /// watcher.
        /// </summary>
        private void BuildSynchronizationSchedule()
        {
            _synchronizationPathService.SynchronizedFolders
                .DistinctUntilChanged(new ElementWiseFolderDescriptorsComparer())
                .CombineLatest(
                    AutosyncState.DistinctUntilChanged(),
                    (descriptors, autosync) =>
                    {
                        UpdateSynchronizationSchedule(descriptors, autosync);
                        return Unit.Default;
                    }
                ).Performance("SynchronizationService.BuildSynchronizationSchedule")
                .Subscribe(_ => { }, e => _log.Error(e), () => { })
                .DisposeWith(_subscriptions);
        }

        /// <summary>
        /// Syncing runs only when auto-sync is enabled and at least one folder is configured; an
        /// empty folder list behaves like auto-sync being off.
        /// </summary>
        private void UpdateSynchronizationSchedule(IFolderDescriptor[] descriptors, bool enabled)
        {
            if (enabled && descriptors.Any())
            {
                _log.Info("AutoSync Enabled.");

                // If fetching the root album fails, the album is created and fetched again. Each
                // attempt's subscription is kept in _subscriptions, and the old watcher keeps
                // running until the new album arrives and replaces it.
                var targetAlbumValue = _albumService.GetRootAlbumIdentifier()
                        .SelectValue(target => _albumService.GetAlbum(target, 0, 20)
                                    .Catch(_albumService.CreateAlbum(target).SelectValue(_ => _albumService.GetAlbum(target, 0, 20)))
                                    .AsAsyncValue()
                        ).Performance("SynchronizationService.UpdateSynchronizationSchedule");

                targetAlbumValue
                    .Subscribe(targetAlbum =>
                    {
                        StartSynchronizingWithTargetAlbum(descriptors, targetAlbum);
                    },
                    (System.Exception e) =>
                    {
                        // On failure the previous watcher, if any, is left in place, because
                        // _autoSync is only reassigned on success.
                        _log.Error("Synchronization Start Failed.", e);
                    })
                    .DisposeWith(_subscriptions);
            }
            else
            {
                _log.Info("AutoSync Disabled.");
                // Setting null disposes the running watcher, which stops automatic uploads until
                // the next enabled update.
                _autoSync.Disposable = null;
            }
        }

        private void StartSynchronizingWithTargetAlbum(IFolderDescriptor[] descriptors, Album targetAlbum)
        {
            // The default folder carries the target album's identifier. SafeSynchronize uses it as
            // the root for album paths, instead of looking the root up again.
            var defaultFolder = new FolderDescriptor(targetAlbum.Attributes.Name, true, targetAlbum.Identifier);

            // Watcher items are buffered in five-second windows, and windows with no items are
            // dropped. Duplicates within a batch are removed with StorageItemComparer before each
            // batch becomes a SafeSynchronize run.
            _autoSync.Disposable = _storage.GetFolderWatcherWithStartingFolder(_driveDetectorService, descriptors.Select(f => f.Path), _schedulers.ThreadPool)
                .WindowBuffer(TimeSpan.FromSeconds(5), _schedulers.ThreadPool)
                .Where(b => b.Any())
                .Do(_ =>
                {
                    _notificationService.SerialNotify(
                        TimeSpan.FromSeconds(5),
                        "Auto Backup",
                        "Checking for new photos & videos...",
                        _schedulers);
                })
                .Select(items => items.Distinct(new StorageItemComparer()))
                .SelectMany(items => SafeSynchronize(items, defaultFolder))
                .Performance("SynchronizationService.StartSynchronizationWithTargetAlbum")
                .Subscribe(
                   _ => { },
                   e =>
                   {
                       _log.Error("Synchronization GetFolderWatcher failed.", e);
                       _notificationService.SerialNotify(
                        TimeSpan.FromSeconds(30),
                        "Auto Backup",
                        "Failed to start auto backup. Auto backup will be unavailable until you restart the app.\r\n\r\nSorry for inconvenience.",
                        _schedulers);
                   });
        }

        /// <summary>
        /// Builds jobs against the current synchronized folders, logs folder errors, auto-resolves
        /// each job and then synchronizes it. Errors found before resolution are kept so the
        /// success message can report what was fixed.
        /// </summary>
        private IObservable<Unit> SafeSynchronize(IEnumerable<IStorageItem> items, IFolderDescriptor defaultFolder = null)
        {
            return InternalBuildSynchronizationJob(_synchronizationPathService.SynchronizedFolders.AsAsyncValue(), items, defaultFolder)
                .Do(_ => _analyticsService.LogAutoUploadSessionStarted())
                .Select(job => new { ErrorList = job.Errors, Job = job })
                .Do(result => _folderSynchronizationErrorHelper.LogErrorsWithoutDuplicates(result.ErrorList.OfType<FolderSynchronizationError>().ToArray(), new[] { result.Job }))
                .SelectMany(result => AutoResolve(result.Job)
                    .Select(resolvedJob => new { PreviousErrors = result.ErrorList, ResolvedJob = resolvedJob }))
                .Select(resolution => defaultFolder != null ?
                    Synchronize(resolution.ResolvedJob, defaultFolder.TargetAlbum).Select(_ => resolution).Materialize() :
                    Synchronize(resolution.ResolvedJob).Select(_ => resolution).Materialize())
                .Concat()
                .Do(message =>
                {
                    if (message.Kind == NotificationKind.OnNext)
                    {
                        // Counts file items at any depth of the resolved job. A job with zero
                        // files produces a log line but no user notification.
                        var filesCount = message.Value.ResolvedJob.SynchronizableItems.Flatten(item => item is FolderSynchronization ? ((FolderSynchronization)item).Children : null).OfType<FileSynchronization>().Count();
                        _log.InfoFormat("Synchronization job enqueued ({0} files).", filesCount);

                        if (filesCount > 0)
                        {
                            // For 3 files and prior errors that all share one definition name, the
                            // text is the count line followed by a single "resolved automatically"
                            // sentence naming that type.
                            var message2 =
                                "{0} photos & videos added. \n".InvariantCultureFormat(filesCount)
                                + GetResolutionMessage(message.Value.PreviousErrors);

                            _notificationService.SerialNotify(
                                TimeSpan.FromSeconds(10),
                                "Auto backup",
                                message2,
                                _schedulers);
                        }
                    }
                    else if (message.Kind == NotificationKind.OnError)
                    {
                        _log.Error("Synchronization failed.", message.Exception);

                        // The exception is mapped to a response whose error code selects the user
                        // message below.
                        var errorResponse = _exceptionResponseService.GetUserReadableErroMessage(message.Exception);

                        var userMessage = GetErrorMessage(errorResponse);

                        _notificationService.SerialNotify(
                               TimeSpan.FromSeconds(30),
                               "Auto backup",
                               userMessage,
                               _schedulers);
                    }
                })
                .SelectUnit()
                .Performance("SynchronizationService.SafeSynchronize");
        }

        /// <summary>
        /// A null response, or a code other than the three album codes listed here, falls back to
        /// the generic network-connection message.
        /// </summary>
        private string GetErrorMessage(BradatroErrorResponse errorResponse)
        {
            if (errorResponse == null)
            {
                return "There was an error auto backing up files. Please check your network connection.";
            }

            if (errorResponse.Code == Constants.BradatroErrorCode.InvalidAlbumName)
            {
                return Constants.BradatroErrorMessages.InvalidAlbumNameErrorMessage;
            }

            if (errorResponse.Code == Constants.BradatroErrorCode.AlbumTooDeep)
            {
                return Constants.BradatroErrorMessages.AlbumTooDeepErrorMessage;
            }

            if (errorResponse.Code == Constants.BradatroErrorCode.InvalidAlbum)
            {
                return Constants.BradatroErrorMessages.InvalidAlbumErrorMessage;
            }

            return "There was an error auto backing up files. Please check your network connection.";
        }

        private string GetResolutionMessage(IEnumerable<SynchronizationError> errorsBeforeResolution)
        {
            // With no prior errors this returns an empty string, so the notification holds only
            // the count line. If every error shares the first error's definition name, that name
            // is reported; otherwise a fixed list of types is shown.
            if (errorsBeforeResolution.Any())
            {
                var errors = errorsBeforeResolution.ToArray();
                var firstErrorType = errors[0].Definition.Name;

                var identicalResolution = errors.All(error => error.Definition.Name == firstErrorType);

                var message = identicalResolution
                    ? "Error(s) of the type {0} were resolved automatically.".InvariantCultureFormat(firstErrorType)
                    : "Error(s) of one or more of the following types were resolved automatically:\n"
                        + "-Too many sub albums\n"
                        + "-Too many pictures\n"
                        + "-Folder too deep";
                return message;
            }
            return string.Empty;
        }

        /// <summary>
        /// Resolves only errors that cannot be ignored, each with its definition's first
        /// resolution. Folder resolutions also receive the job. First() throws if a definition has
        /// no resolutions. Ignorable errors are only reported to the user through WarnUser.
        /// </summary>
        public IAsyncValue<SynchronizationJob> AutoResolve(SynchronizationJob job)
        {
            return AsyncValue.DeferredStart(() =>
                                        {
                                            this.Log().Info("Starting AutoResolve");

                                            var errors = job.Errors.Where(e => !e.CanBeIgnored).ToArray();

                                            errors.OfType<FolderSynchronizationError>().ForEach(e => e.Definition.Resolutions.First().Apply(e.Source, job));
                                            errors.OfType<FileSynchronizationError>().ForEach(e => e.Definition.Resolutions.First().Apply(e.Source));

                                            WarnUser(job.Errors.Where(e => e.CanBeIgnored).ToArray());

                                            this.Log().Info("Ended AutoResolve");

                                            // The new job reuses the same SynchronizableItems
                                            // collection with an empty error list. Validate then
                                            // reruns FindErrors, so whatever errors remain after
                                            // resolution are attached again and make Synchronize
                                            // reject the job.
                                            return new SynchronizationJob(
                                                job.SynchronizableItems,
                                                Enumerable.Empty<SynchronizationError>())
                                                {
                                                    JobUploadMode = job.JobUploadMode
                                                };
                                        }, _schedulers.ThreadPool)
                                        .SelectMany(Validate)
                                        .AsAsyncValue()
                                        .Performance("SynchronizationService.AutoResolve");
        }

        /// <summary>
        /// Shows one warning for the whole batch, however many ignorable errors it holds.
        /// </summary>
        private void WarnUser(IEnumerable<SynchronizationError> errorsToBeIgnored)
        {
            if (errorsToBeIgnored.Any())
            {
                _notificationService.SerialNotify(
                    TimeSpan.FromSeconds(5),
                    "Warning",
                    Constants.IgnoreMessage,
                    _schedulers);
            }
        }

        /// <summary>
        /// Unlike AutoResolve, this applies to every error, ignorable ones included, and shows no
        /// warning. It picks the second resolution when a definition has more than one, and
        /// otherwise the first.
        /// </summary>
        public IAsyncValue<SynchronizationJob> AutoResolveNonDefault(SynchronizationJob job)
        {
            return AsyncValue.DeferredStart(() =>
            {
                var errors = job.Errors.ToArray();
                errors.OfType<FolderSynchronizationError>().ForEach(e =>
                {
                    var resolutions = e.Definition.Resolutions;
                    if (resolutions.Length > 1)
                    {
                        e.Definition.Resolutions[1].Apply(e.Source, job);
                    }
                    else
                    {
                        e.Definition.Resolutions.First().Apply(e.Source, job);
                    }
                });

                errors.OfType<FileSynchronizationError>().ForEach(e =>
                {
                    var resolutions = e.Definition.Resolutions;

                    if (resolutions.Length > 1)
                    {
                        e.Definition.Resolutions[1].Apply(e.Source);
                    }
                    else
                    {
                        e.Definition.Resolutions.First().Apply(e.Source);
                    }
                });

                return new SynchronizationJob(
                    job.SynchronizableItems,
                    Enumerable.Empty<SynchronizationError>())
                    {
                        JobUploadMode = job.JobUploadMode
                    };
            }, _schedulers.ThreadPool)
            .SelectMany(Validate)
            .AsAsyncValue()
            .Performance("SynchronizationService.AutoResolveNonDefault");
        }

        /// <summary>
        /// Reruns error detection on the job as it now stands, which lets callers check a job again
        /// after applying resolutions by hand.
        /// </summary>
        public IAsyncValue<SynchronizationJob> Validate(SynchronizationJob job)
        {
            return _errorBuilder.FindErrors(job);
        }

        public void Dispose()
        {
            // Disposing the composite also disposes _autoSync, so any running watcher stops with
            // the service.
            _subscriptions.Dispose();
        }
    }
}
