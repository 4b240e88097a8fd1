/*
 * Keeps a list of photos, videos and folders to upload into a chosen album, checks whether they
 * can be uploaded, and hands them to the synchronization service. Items arrive from the navigation
 * entity, the file and folder pickers, or dropped paths, and every route ends in AddItems.
 * AddItems skips items already listed and then pulses _uploadItemsCollectionModified. Each pulse,
 * combined with the latest selected album, reruns the analysis chain: BuildJob, then
 * BuildAndResolve, TryResolveAndEnqueue and TryAskAndResolve. Only a fully error-free result is
 * pushed into _jobQueue, and the chain's boolean drives _canUpload. StartUpload reads those jobs,
 * transfers them, clears the list and moves to the progress page, so OnInjected must create the
 * subjects before the commands are used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows;
using System.Windows.Input;
using ApplicationFramework.Presentation.Collections;
using ApplicationFramework.Services.Messaging;
using ApplicationFramework.Storage;
using Bradatro.Business;
using Bradatro.Business.Comparers;
using Bradatro.Business.Contracts;
using Bradatro.Business.Extensions.Analytics;
using Bradatro.Business.Helpers;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Errors;
using Bradatro.Entities;
using velneNex.Umbrella.Client.Commands;
using velneNex.Umbrella.Presentation.Light;
using velneNex.Umbrella.Presentation.Navigation;
using velneNex.Umbrella;
using velneNex.Umbrella.Logging;
using System.Reactive.Concurrency;
using ApplicationFramework.Extensions;
using velneNex.Umbrella.Extensions;
using System.IO;

namespace Bradatro.Presentation.ManualUpload
{
    public class ManualUploadViewModel : ViewModelBase
    {
        /// <summary>
        /// Written from AddItems on the thread-pool scheduler and from the remove commands, so the
        /// analysis always works on an array snapshot rather than on this live collection.
        /// </summary>
        private readonly ThreadSafeObservableCollection<UploadItemViewModel> _uploadItems;
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Replays only the latest analysis result, so StartUpload's CanExecute gets the current
        /// state whenever it subscribes. It is seeded with false in OnInjected and then fed by the
        /// analysis pipeline.
        /// </summary>
        private ReplaySubject<bool> _canUpload;
        /// <summary>
        /// Replays the last job set that passed analysis with no errors left. It receives a value
        /// only from TryResolveAndEnqueue, so StartUpload's Execute sees no jobs until one analysis
        /// has fully succeeded.
        /// </summary>
        private ReplaySubject<SynchronizationJob[]> _jobQueue;

        /// <summary>
        /// The value carries no meaning. Each OnNext just reruns the analysis and is raised after
        /// items are added, removed or cleared, and by the callback each UploadItemViewModel is
        /// given.
        /// </summary>
        private readonly Subject<bool> _uploadItemsCollectionModified;
        private SerialDisposable previousJobsSubscriptions;

        /// <summary>
        /// Created in OnInjected. TryAskAndResolve passes it the folder errors of every analysis.
        /// </summary>
        private FolderSynchronizationErrorHelper _folderSynchronizationErrorHelper;
        
        
        /// <summary>
        /// Creates only objects that need no services. All this.Services() use starts in
        /// OnInjected, and the subject must exist before any UploadItemViewModel callback can call
        /// it.
        /// </summary>
        public ManualUploadViewModel()
        {
            _uploadItemsCollectionModified = new Subject<bool>();
            
            RegisterChildViewModels
                (
                    TargetAlbum = new TargetAlbumViewModel()
                );
            _uploadItems = new ThreadSafeObservableCollection<UploadItemViewModel>(System.Reactive.Concurrency.DispatcherScheduler.Instance);
        }

        protected override void OnInjected()
        {
            base.OnInjected();

            // Receives the view model's Subscriptions, so whatever the helper subscribes to is
            // disposed along with this view model.
            _folderSynchronizationErrorHelper = new FolderSynchronizationErrorHelper(this.Services().Analytics, ThreadPoolScheduler, Subscriptions, this.Log());

            object entity = this.Services().Navigation.CurrentRequest.RetrieveEntity();

            // The navigation entity is a space-separated list of paths; empty pieces are dropped,
            // and pieces are rejoined while they do not yet name an existing file or folder.
            if (entity != null && entity is string)
            {
                string[] files = SplitPaths((string)entity);
                // The trailing part of SplitPaths can contain empty pieces left by consecutive
                // spaces, so whitespace-only entries are removed before the storage lookup.
                string[] paths = files.Where(s => !string.IsNullOrWhiteSpace(s)).ToArray();

                // Turns the launch paths into storage items and sends them through AddItems like
                // any other selection. Failures are only logged, not rethrown.
                this.Services().StorageService.GetItems(paths, null)
                    .SelectMany(AddItems)
                    .Subscribe(_ => { }, e => this.Log().Error(e.Message, e))
                    .DisposeWith(Subscriptions);
            }

            // StartUpload's CanExecute reads this field, so it has to exist before that command is
            // built.
            _canUpload = new ReplaySubject<bool>(1, ThreadPoolScheduler);
            // Seeded with false so the upload stays disabled until an analysis actually succeeds.
            _canUpload.OnNext(false);

            _jobQueue = new ReplaySubject<SynchronizationJob[]>(1, ThreadPoolScheduler);
            previousJobsSubscriptions = new SerialDisposable().DisposeWith(Subscriptions);

            // CombineLatest emits only once both the list pulse and the album stream have produced
            // a value. After that, any list change or album change starts a new AnalyzeItems call
            // with the current items. For example, adding three files before an album stream has
            // emitted starts no analysis yet.
            _uploadItemsCollectionModified
                .CombineLatest(TargetAlbum.ObservableSelectedAlbum, (uploadItemsChanged, album) => AnalyzeItems(UploadItems, album))
                .ObserveOn(ThreadPoolScheduler)
                .SelectMany(x => x)
                .Performance("ManualUploadViewModel.AnalyzingItems")
                .Do(_ => this.Log().Info("New items were added to the upload list"))
                .Subscribe(_canUpload)
                .DisposeWith(Subscriptions);
        }

        protected override void OnLoaded(bool firstLoad)
        {
            base.OnLoaded(firstLoad);

            // Guards leaving the page. Navigations to this page itself are ignored. Cancelled
            // attempts are filtered out, so Take(1) ends the subscription on the first navigation
            // away that the user did not cancel; until then, every attempt asks again while items
            // are listed.
            this.Services().Navigation
                .OnNavigating
                .Where(p => p.Target != ApplicationPages.ManualUpload)
                .Do
                (
                    args =>
                        {
                            // With an empty list the navigation goes ahead without a prompt.
                            if (UploadItems.Count > 0)
                            {
                                MessageBoxResult result = this.Services().Messaging.Show("If you leave this page, the photos & videos you have selected to upload will be cleared.  Are you sure you want to leave this page?",
                                                                                   "Changes will be lost", MessageBoxButton.YesNo);

                                if (result == MessageBoxResult.No)
                                    args.Cancel = true;

                            }
                        }
                )
                .Where(args => !args.Cancel)
                .Take(1, ThreadPoolScheduler)
                .Subscribe
                (
                    _ => { }
                    , _ => _log.Error("User wanted to navigate from the upload page without starting the uploads")
                )
                .DisposeWith(Subscriptions);
            
        }

        public TargetAlbumViewModel TargetAlbum { get; private set; }

        public ICollection<UploadItemViewModel> UploadItems
        {
            get { return _uploadItems; }
        }

        public UploadItemViewModel SelectedItem
        {
            get
            {
                return GetValue<UploadItemViewModel>("SelectedItem");
            }
            set
            {
                SetValue("SelectedItem", value);
            }
        }

        /// <summary>
        /// Defaults to true when nothing has stored a value yet.
        /// </summary>
        public bool CanStartAnotherManualUpload
        {
            get
            {
                return GetValue("CanStartAnotherManualUpload", () => true);
            }
            set
            {
                SetValue("CanStartAnotherManualUpload", value);
            }
        }

        /// <summary>
        /// The picker filter holds display-text and pattern pairs separated by '|': all media,
        /// images only and videos only. Every chosen file goes through AddItems, so duplicates of
        /// listed items are dropped there.
        /// </summary>
        public ICommand AddCommand
        {
            get
            {
                return this.CommandProvider()
                    .GetAsync<Unit>
                    (
                        "AddCommand", 
                        builder => builder
                                       .Execute(_ =>  
                                                    this.Services()
                                                        .FileSelection
                                                        .GetFiles("Media Files(*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF; *.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM)|*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF; *.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM|Image Files(*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF)|*.JPG; *.PNG; *.JPEG;*.BMP;*.GIF|Video Files(*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM)|*.3G2; *.3GP; *.3GP2; *.3GPP; *.3P;*.ASF; *.AVI; *.DIVX; *.DV; *.DVX;*.FLV; *.GIF; *.MOOV; *.MOV; *.MP4;*.MPEG4; *.MPG4; *.MPE; *.MPEG; *.MPG;*.QT; *.WMV; *.XVID; *.RM")
                                                            .SelectValue(AddItems)
                                       )
                                       .Error(e => _log.Error("Upload - AddCommand: ", e))
                    );
            }
        }

        /// <summary>
        /// Only one folder can be picked here. It is wrapped in a one-element array so it follows
        /// the same AddItems path as files.
        /// </summary>
        public ICommand AddFolderCommand
        {
            get
            {
                return this.CommandProvider()
                    .GetAsync<Unit>
                    (
                        "AddFolderCommand", 
                        (IAsyncCommandBuilder2<object, Unit> builder) => builder
                                       .Execute(_ => this.Services()
                                                        .FileSelection
                                                        .GetFolder()
                                                        .Trim()
                                                        .AsAsyncValue()
                                                        .SelectValue(selected => AddItems(new []{selected})))
                                       .Error(e => _log.Error("Upload - AddFolderCommand: ", e))
                    );
            }
        }

        /// <summary>
        /// The same predicate is used for CanExecute and for Execute's filter. A path with no
        /// extension is kept, as a possible folder. A path with an extension is kept only when that
        /// extension is in the supported image or video list, compared without regard to case. For
        /// example, dropping a folder and a text file enables the command if the folder path has no
        /// extension, and only the folder is then passed on, provided the text file's extension is
        /// in neither list.
        /// </summary>
        public ICommand DropFilesCommand
        {
            get
            {
                var comparer = new OrdinalIgnoreCaseComparer();

                return this.CommandProvider().GetAsync<string[], Unit>(
                    "DropFilesCommand",
                    builder =>
                        builder.CanExecute(storageItemPaths =>
                        {
                            // A null parameter disables the command and is logged as an error.
                            if (storageItemPaths == null)
                            {
                                _log.Error("Upload Page: DropFilesCommand received an invalid command parameter type.");
                                return false;
                            }
                            else
                            {
                                // Any one acceptable path is enough to enable the drop. Paths that
                                // fail the test are dropped again in Execute.
                                return storageItemPaths.Any(storageItemPath =>
                                    !Path.HasExtension(storageItemPath)
                                    || Bradatro.Business.Constants.SupportedImageExtensions.Contains(Path.GetExtension(storageItemPath), comparer)
                                    || Bradatro.Business.Constants.SupportedVideoExtensions.Contains(Path.GetExtension(storageItemPath), comparer));
                            }
                        }).Execute(storageItemPaths => 
                                this.Services().StorageService.GetItems(
                                    storageItemPaths.Where(storageItemPath =>
                                        !Path.HasExtension(storageItemPath)
                                        || Bradatro.Business.Constants.SupportedImageExtensions.Contains(Path.GetExtension(storageItemPath), comparer)
                                        || Bradatro.Business.Constants.SupportedVideoExtensions.Contains(Path.GetExtension(storageItemPath), comparer))
                                        .ToArray())
                                    .SelectValue(AddItems))
                       .Error(e => _log.Error("DropFilesCommand: ", e)));
            }
        }

        public ICommand RemoveItem
        {
            get
            {
                return this.CommandProvider().Get("RemoveItem", builder =>
                                                         builder.Execute(item =>
                                                                             {
                                                                                 // The parameter is cast with as, and the pulse on
                                                                                 // the next line always fires, so the analysis reruns
                                                                                 // on the shortened list.
                                                                                 UploadItems.Remove(item as UploadItemViewModel);
                                                                                 _uploadItemsCollectionModified.OnNext(true);
                                                                             })
                                                                .Error(err =>_log.Error("Failed to remove an item: ", err)));
            }
        }

        /// <summary>
        /// CanExecute follows the collection's contents, so the command is enabled only while at
        /// least one item is listed.
        /// </summary>
        public ICommand RemoveAll
        {
            get
            {
                return this.CommandProvider().Get("RemoveAll", builder =>
                                                        builder.CanExecute(UploadItems.ObserveEnumerable().Select(c => c != null && c.Any()))
                                                        .Execute(_ =>
                                                                     {
                                                                         // Cleared before the items so the selection never
                                                                         // points at an item that has left the list.
                                                                         SelectedItem = null;
                                                                         UploadItems.Clear();
                                                                         // Reruns the analysis. With no items, AnalyzeItems
                                                                         // returns false, so StartUpload becomes disabled
                                                                         // again.
                                                                         _uploadItemsCollectionModified.OnNext(true);
                                                                     })
                                                        .Error(err =>_log.Error("Upload - Failed to clear items: ", err)));
            }
        }

        /// <summary>
        /// Enabled by _canUpload. Execute takes the jobs replayed by _jobQueue, shows a ten-minute
        /// enqueue status, starts the transfer through the action from TransferItems and logs the
        /// session start. When that succeeds, the callback clears the list and opens the progress
        /// page. On failure, a fifteen-minute status is not set; a fifteen-second status explains
        /// the album rules instead.
        /// </summary>
        public ICommand StartUpload
        {
            get
            {
                return this.CommandProvider().GetAsync<Unit>(
                    "StartUpload",
                    builder =>
                    builder.CanExecute(_canUpload)
                        .Execute(_ =>
                            _jobQueue
                                .Do(__ => Status("Enqueing items ...", TimeSpan.FromMinutes(10)))
                                .Do(__ => this.Log().Debug("Begin Enqueing items"))
                                .Do(TransferItems())
                                .Do(__ => this.Services().Analytics.LogManualUploadSessionStarted())
                                .SelectValueUnit()
                        )
                        .Callback(_ =>
                        {
                            // Clearing through RemoveAll also pulses the analysis, which then
                            // reports false for the now empty list.
                            RemoveAll.Execute();
                            this.Services().Navigation.NavigateToUploadProgress();
                        }
                        )
                        .Error(e =>
                        {
                            _log.Error("Upload - StartUpload: ", e);
                            Status("Failed to enqueue items. Please confirm that you meet rules for Bradatro albums (folder names, folders depth, file count limit,  ...)", TimeSpan.FromSeconds(15));
                        })
                );
            }
        }

        /// <summary>
        /// Returns an action that calls Synchronize once per job. Concat subscribes to those
        /// results one after another, and ToArray waits until all of them have completed before a
        /// single success status is shown. An error from any job ends the sequence and raises a
        /// ten-second notification instead. The subscription is not added to Subscriptions, so the
        /// transfer's lifetime is not tied to this view model.
        /// </summary>
        private Action<SynchronizationJob[]> TransferItems()
        {
            return jobs => Observable.ToArray(jobs
                                .Select(job => this.Services().SynchronizationService.Synchronize(job))
                                .Concat())
                                .Subscribe
                                    (
                                        c =>
                                        {
                                            Status("Items successfully enqueued.", TimeSpan.FromSeconds(5));
                                            this.Log().Debug("End Enqueuing items");
                                        },
                                        e =>
                                        {
                                            _log.Error("Upload - StartUpload: ", e);
                                            this.Services().NotificationService.SerialNotify(TimeSpan.FromSeconds(10), "Upload", "Failed to transfer items. Please confirm that you meet rules for Bradatro albums (folder names, folders depth, file count limit,  ...)", this.Services().Schedulers);
                                        }
                                    );


        }

        /// <summary>
        /// A null album, or an item list for which None() holds, yields false without building any
        /// jobs.
        /// </summary>
        private IAsyncValue<bool> AnalyzeItems(IEnumerable<UploadItemViewModel> items, Album album)
        {
            // Takes an array snapshot, because AddItems can change the live collection on another
            // thread while the analysis runs.
            items = items.ToArray();
            if (album != null && !items.None())
            {
                return BuildAndResolve(items);
            }
            return AsyncValue.Return(false);
        }

        /// <summary>
        /// Builds the jobs, then checks folder name lengths for the FolderSynchronization items of
        /// every job, with at most five checks running at once on the thread pool. All() reduces
        /// every check to one boolean, so a single false marks the whole set invalid. For example,
        /// twelve jobs run as at most five concurrent checks, and one failing check stops the flow
        /// at the length message.
        /// </summary>
        private IAsyncValue<bool> BuildAndResolve(IEnumerable<UploadItemViewModel> items)
        {
            return BuildJob(items)
                .SelectValue(jobs 
                    => Observable.Merge(jobs
                            .Select(job => this.Services().ValidationService.CheckLengths(job.SynchronizableItems.OfType<FolderSynchronization>())),
                        5,
                        ThreadPoolScheduler
                    ).All(succeded => succeded)
                    .AsAsyncValue()
                    .Select(allSucceded => new { Jobs = jobs, JobsAreValid = allSucceded })
                )
                .SelectMany
                (
                    jobsReviewed => 
                    {
                        if (jobsReviewed.JobsAreValid)
                        {
                            return TryResolveAndEnqueue(jobsReviewed.Jobs);
                        }

                        this.Services().Messaging.Show( "The name of one or more of your folders has an unsupported length. Please rename the offending folder(s) before uploading again. Folder names must be between 2 and 50 characters.\nValid characters are letters, numbers, underscore ( _ ), hyphen (-), and space.");
                        // Posts an empty status in place of the "Analyzing items" text.
                        Status(string.Empty, TimeSpan.FromSeconds(1));
                        return AsyncValue.Return(false);
                    }
                )
                .AsAsyncValue();
        }

        /// <summary>
        /// Resolution runs first. If errors remain, one status summarizes them: the specific
        /// notification text when every remaining error shares one definition, otherwise a generic
        /// list. Only a job set with no errors at all reaches _jobQueue, and the returned boolean
        /// states exactly that. Any exception in this chain becomes false, with the exception
        /// message in a status.
        /// </summary>
        private IAsyncValue<bool> TryResolveAndEnqueue(SynchronizationJob[] jobs)
        {
            return TryAskAndResolve(jobs)
                .SelectMany(resolvedJobs =>
                {
                    var errors = resolvedJobs.Select(job => job.Errors);
                    if (errors.All(jobErrors => jobErrors.Empty()))
                    {
                        return AsyncValue.Return(resolvedJobs);
                    }
                    var allErrors = errors.SelectMany(x => x).ToArray();

                    // Cannot be empty here: the check above found at least one job with errors.
                    var firstErrorType = allErrors.First().Definition;

                    string message = allErrors.All(error => error.Definition == firstErrorType)
                        ? Constants.ErroToNotificationMessage[firstErrorType.Name]
                        : "Error(s) of one of the following types were detected: Too many sub albums, Too many pictures, Folder too deep, Path exceeds 260 characters";
                    
                    Status(message, TimeSpan.FromSeconds(15));
                    return AsyncValue.Return(resolvedJobs);
                })
                .Do(newJobs =>
                {
                    // Repeats the same test the Select below uses, so jobs are queued only when
                    // the result is also true.
                    if (newJobs.All(job => job.Errors.Empty()))
                    {
                        _jobQueue.OnNext(newJobs);
                        Status("Items Validated.", TimeSpan.FromSeconds(5));
                    }
                })
                .Select(newJobs => newJobs.All(job => job.Errors.Empty()))
                .Catch (
                       (Exception e) => AsyncValue.Return(false)
                       .Do(_ => Status("You must remove inappropriate items to start the upload: {0}".InvariantCultureFormat(
                                                     e.Message),
                                       TimeSpan.FromSeconds(15)))
                        )
                .AsAsyncValue();
        }

        /// <summary>
        /// Only folder errors count here. Jobs whose remaining errors are of other kinds come back
        /// unchanged and are reported in TryResolveAndEnqueue. If any folder error has no
        /// resolution, nothing is resolved and the jobs come back as they are. Three errors of one
        /// definition with two resolutions lead to the user's choice. Two errors of different
        /// definitions, each with a resolution, lead to the auto-resolution prompt with the default
        /// message.
        /// </summary>
        private IAsyncValue<SynchronizationJob[]> TryAskAndResolve(SynchronizationJob[] jobs)
        {
            var errorsToLog = 
                jobs
                .Select(job => job.Errors.OfType<FolderSynchronizationError>())
                .SelectMany(x => x)
                .ToArray();

            _folderSynchronizationErrorHelper.LogErrorsWithoutDuplicates(errorsToLog, jobs);

            if (errorsToLog.Length == 0)
            {
                return AsyncValue.Return(jobs);
            }

            if (errorsToLog.All(error => error.Definition.Resolutions.Any()))
            {
                // Has an element, because the empty case has already returned.
                var firstErrorType = errorsToLog.First().Definition;


                var allErrorSameType = errorsToLog
                                           .All(error => error.Definition == firstErrorType);

                if(allErrorSameType && firstErrorType.Resolutions.Length > 1)
                {
                    return PromptUserForResolutionChoice(jobs);
                }
                else
                {
                    return PromptForAutoResolution(jobs, firstErrorType, allErrorSameType);
                }
            }
            return AsyncValue.Return(jobs);
        }

        private IAsyncValue<SynchronizationJob[]> PromptForAutoResolution(SynchronizationJob[] jobs, IFolderErrorDefinition firstErrorType, bool errorsAreSameType)
        {
            // When every error shares a definition that has no entry in ErrorToPromptMessage, each
            // job is resolved at once without a prompt.
            if (errorsAreSameType && !Constants.ErrorToPromptMessage.ContainsKey(firstErrorType.Name))
            {

                // Concat resolves the jobs one after another, and ToArray keeps them in their
                // original order.
                return jobs
                    .Select(job =>  this.Services().SynchronizationService.AutoResolve(job))
                    .Concat()
                    .ToArray()
                    .AsAsyncValue();
            }


            const string defaultPromptMessage = "Error(s) of one of the following types were detected:\n" +
                "-Too many sub albums\n" +
                "-Too many pictures\n" +
                "-Folder too deep\n" +
                "-Folder name has invalid characters\n" +
                "Would you like us to try to resolve the error?";

            // firstErrorType is used for the message only when all errors share it; mixed errors
            // get the default list.
            var message = errorsAreSameType
                                  ? Constants.ErrorToPromptMessage[firstErrorType.Name]
                                  : defaultPromptMessage;

            var result = this.Services().Messaging.Show(message, "Errors Detected", MessageBoxButton.YesNo);

            // Any answer other than Yes leaves the jobs unchanged. Their errors then keep the
            // upload disabled.
            if (result != MessageBoxResult.Yes)
            {
                return AsyncValue.Return(jobs);
            }

            return jobs
                .Select(job => this.Services().SynchronizationService.AutoResolve(job))
                .Concat()
                .ToArray()
                .AsAsyncValue();
        }

        private IAsyncValue<SynchronizationJob[]> PromptUserForResolutionChoice(SynchronizationJob[] jobs)
        {

            const string promptMessage = "One or more of your folders contains too many nested files and/or subfolders. To solve this problem, you may either flatten the files to the right level or retain the folders by moving them.  It is recommended to retain the folders.  Select Yes to retain and No to flatten.";


            var result = this.Services().Messaging.Show(promptMessage, "Flatten or Retain & Move Files", MessageBoxButton.YesNo);

            // Yes goes to AutoResolve and every other answer to AutoResolveNonDefault; the prompt
            // text tells the user that Yes means retain.
            if (result != MessageBoxResult.Yes)
            {
                return jobs
                    .Select(job => this.Services().SynchronizationService.AutoResolveNonDefault(job))
                    .Concat()
                    .ToArray()
                    .AsAsyncValue();
            }

            return jobs
                .Select(job => this.Services().SynchronizationService.AutoResolve(job))
                .Concat()
                .ToArray()
                .AsAsyncValue();
        }

        private IAsyncValue<SynchronizationJob[]> BuildJob(IEnumerable<UploadItemViewModel> itemsToUpload)
        {
            // Builds the target descriptor from the selected album. Its identifier goes through
            // TrimStart with the current username, then with "/", both ignoring case.
            return TargetAlbum
                .ObservableSelectedAlbum
                .Trim()
                .Select
                (
                    album => new FolderDescriptor(null,
                            true,
                            album.Identifier.TrimStart(this.Services().Authentication.CurrentIdentity.Username, StringComparison.OrdinalIgnoreCase).TrimStart("/", StringComparison.OrdinalIgnoreCase)
                        )
                )
                .Do(_ => Status("Analyzing items to upload ...", TimeSpan.FromSeconds(30)))
                .Select(targetAlbum =>
                {
                    // Only folder items get a FolderSynchronization carrying their own privacy and
                    // password. Files are passed to BuildSynchronizationJob without such a
                    // setting.
                    var folderConfigurations = itemsToUpload
                                                            .Where(item => !item.IsFile)
                                                            .Select(item =>
                                                            {
                                                                var folderSynchronization = new FolderSynchronization(null, targetAlbum.TargetAlbum, item.OriginalItem as IStorageFolder);
                                                                folderSynchronization.SetPrivacy(new Bradatro.Business.Services.Privacy(item.Privacy, item.Password));
                                                                return folderSynchronization;
                                                            })
                                                            .ToList();
                    
                    return new {UploadTargetAlbum = targetAlbum, FolderPrivacies = folderConfigurations};
                })
                .SelectMany(uploadConfiguration =>
                    this.Services().SynchronizationService.BuildSynchronizationJob(
                        itemsToUpload.Select(i => i.OriginalItem),
                        uploadConfiguration.UploadTargetAlbum,
                        Bradatro.Business.Constants.UploadMode.Desynchronization,
                        uploadConfiguration.FolderPrivacies))
                .Select(IgnoreLowLevelErrors)
                .AsAsyncValue();
        }

        /// <summary>
        /// If any error can be ignored, one warning is shown and every job is rebuilt with only its
        /// errors that cannot be ignored. For example, a job with three errors, two of them
        /// ignorable, comes back with one error and still blocks the upload. Without ignorable
        /// errors the array is returned as it is.
        /// </summary>
        private SynchronizationJob[] IgnoreLowLevelErrors(SynchronizationJob[] jobs)
        {
            var errors = jobs.Select(job => job.Errors).SelectMany(x => x).ToArray();
            if (errors.Any(e => e.CanBeIgnored))
            {
                this.Services().Messaging.Show(Bradatro.Business.Constants.IgnoreMessage, "Warning", MessageBoxButton.OK);
                return jobs
                    .Select(job => new SynchronizationJob(job.SynchronizableItems,
                                                          job.Errors.Where(e => !e.CanBeIgnored))).ToArray();
            }
            return jobs;
        }

        private IAsyncValue<Unit> AddItems(IStorageItem[] selected)
        {
            // Runs on the thread-pool scheduler. The query below is lazy, so the comparison with
            // listed items happens when AddRange enumerates it.
            return AsyncValue.DeferredStart(() =>
            {
                IEnumerable<UploadItemViewModel> items = selected
                    .Except(UploadItems.Select(i => i.OriginalItem), new StorageItemComparer())
                    .Select(f => new UploadItemViewModel(f, (() => _uploadItemsCollectionModified.OnNext(true))) {
                                                                ServiceLocator = ServiceLocator,
                                                                FilePrivacyChanges = GetCurrentPrivacy()
                                                                    });

                // The additions happen inside the DeferRefresh scope, which ends before the pulse
                // below.
                using (_uploadItems.DeferRefresh())
                {
                    _uploadItems.AddRange(items);
                }
                // Fires even when no new item was added, so the analysis reruns after every
                // selection.
                _uploadItemsCollectionModified.OnNext(true);


                return Unit.Default;
            }, ThreadPoolScheduler);
        }
        
        /// <summary>
        /// Grows a candidate until it names an existing file or folder. For "C:\My Photos\a b.jpg
        /// D:\x.png", with both files present, the pieces build up to "C:\My Photos\a b.jpg", which
        /// is added, and then "D:\x.png" is added as well. A missing path absorbs every later
        /// piece. With "Z:\gone C:\a.jpg", nothing matches, so both pieces are only split apart
        /// again at the end.
        /// </summary>
        private static string[] SplitPaths(string entity)
        {
            var paths = new List<string>();
            string current = null;
            foreach (string piece in entity.Split(' '))
            {
                if (current == null && string.IsNullOrWhiteSpace(piece))
                    continue;
                current = current == null ? piece : current + " " + piece;
                if (File.Exists(current) || Directory.Exists(current))
                {
                    paths.Add(current);
                    current = null;
                }
            }
            if (current != null)
                paths.AddRange(current.Split(' '));
            return paths.ToArray();
        }

        /// <summary>
        /// All callers here ignore the returned IDisposable and rely on the given delay.
        /// </summary>
        private IDisposable Status(string text, TimeSpan delay)
        {
            return this.Services().Status.SerialStatus(delay, text, this.Services().Schedulers);
        }

        /// <summary>
        /// For each SelectedAlbum value it yields the Privacy of the album the property holds at
        /// that moment. Values are skipped while no album is selected, because the Where reads the
        /// property itself rather than the emitted value.
        /// </summary>
        public IObservable<PrivacySetting> GetCurrentPrivacy()
        {
            return
                from _ in TargetAlbum.ObservePropertyWithInitialValue("SelectedAlbum").Where(_ => TargetAlbum.SelectedAlbum != null)
                select TargetAlbum.SelectedAlbum.Privacy;
        }
    }
}
