/*
 * Sends folder synchronization error analytics while skipping errors already reported by earlier
 * calls. LogErrorsWithoutDuplicates queues two work items on the given scheduler. One logs
 * size-limit errors and records them by source path; the other logs album name mismatches and
 * records their folder paths. Each work item reads and writes its own history collection, and both
 * are kept only in memory for the helper's lifetime. Their subscriptions go into the shared
 * CompositeDisposable, and failures are written to the log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using ApplicationFramework.Contracts.Analytics;
using ApplicationFramework.Storage;
using ApplicationFramework.Storage.Service;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Services.Contract;
using Bradatro.Business.Extensions.Analytics;
using Bradatro.Business.Services;
using Bradatro.Business.Services.Errors;

namespace Bradatro.Business.Helpers
{
    public class FolderSynchronizationErrorHelper
    {
        readonly IAnalyticsService _analyticsService;
        readonly IScheduler _threadPoolScheduler;
        readonly CompositeDisposable _subscription;
        readonly ILog _log;
        /// <summary>
        /// Maps a source folder path, or "root" when the error has no source folder, to the error
        /// definition's type name; the first entry for a key is kept.
        /// </summary>
        Dictionary<string, string> _previousJobsErrors = new Dictionary<string, string>();
        List<string> _previousJobsNamesErrors = new List<string>();

        public FolderSynchronizationErrorHelper(IAnalyticsService analyticsService, IScheduler scheduler, CompositeDisposable subscription, ILog log)
        {
            _analyticsService = analyticsService;
            _threadPoolScheduler = scheduler;
            _subscription = subscription;
            _log = log;
        }

        void AddJobsErrors(FolderSynchronizationError[] newJobsErrors)
        {
            newJobsErrors.ForEach(error =>
            {
                // Checking first avoids the ArgumentException that Dictionary.Add throws on a
                // duplicate key.
                if (!_previousJobsErrors.ContainsKey(GetSourcePath(error)))
                    _previousJobsErrors.Add(GetSourcePath(error), error.Definition.GetType().Name);
            });
        }

        void AddJobsNamesErrors(ItemSynchronization newJobNameError)
        {
            _previousJobsNamesErrors.Add(GetFolderPath(newJobNameError));
        }

        public void LogErrorsWithoutDuplicates(FolderSynchronizationError[] errors, SynchronizationJob[] jobs)
        {
            AsyncValue.DeferredStart(() =>
                {
                    errors.ForEach(error =>
                    {
                        if (!HasErrorBeenLogged(error))
                        {
                            LogError(error);
                        }
                    });

                    // Recorded only after the loop, so each error is checked against earlier
                    // calls, not against others in the same array.
                    AddJobsErrors(errors);
                },
                _threadPoolScheduler)
                     .Subscribe(_ => { },
                 e => _log.Error("Could not log error without duplicates metrics", e))
                     .DisposeWith(_subscription);

            AsyncValue.DeferredStart(() =>
            {
                jobs.ForEach(job =>
                {
                    var folders = FolderListWithChildren(job.SynchronizableItems.OfType<FolderSynchronization>());

                    folders.ForEach(folder =>
                    {
                        // A name error is logged when the folder's Name differs from its source
                        // folder's name and its path is not yet recorded. Logging also records the
                        // path, so a later call for that path is silent.
                        LogNamesError(!HasErrorNameBeenLogged(folder), folder);
                    });
                });
            },
                _threadPoolScheduler)
                      .Subscribe(_ => { },
                 e => _log.Error("Could not log folder name error metrics", e))
                      .DisposeWith(_subscription);
        }

        IEnumerable<ItemSynchronization> FolderListWithChildren(IEnumerable<FolderSynchronization> folders)
        {
            // Walks child folders via Flatten and keeps the items whose Source is set and whose
            // Name passes HasValue.
            return folders.Flatten(f => f.Children.OfType<FolderSynchronization>())
                .Where(f => f.Source != null && f.Name.HasValue());
        }

        private bool HasErrorBeenLogged(FolderSynchronizationError error)
        {
            if (_previousJobsErrors.Count == 0)
                return false;

            var sourcePath = GetSourcePath(error);

            // Errors without a source all share the "root" key, so they are also matched by
            // definition type; other paths match on path alone, whatever the error type.
            if (sourcePath == "root")
            {
                return _previousJobsErrors.Where(x =>
                    x.Key == "root" && x.Value == error.Definition.GetType().Name).Count() > 0;
            }

            return _previousJobsErrors.ContainsKey(sourcePath);
        }

        string GetSourcePath(FolderSynchronizationError error)
        {
            IStorageFolder folder = error.Source.Source;
            if (folder != null)
                return folder.Path;

            return "root";
        }

        private void LogError(FolderSynchronizationError folderSynchronizationError)
        {
            // Matches on the type name as a string, so renaming a definition class stops its
            // metric; other error types send nothing.
            switch (folderSynchronizationError.Definition.GetType().Name)
            {
                case "FolderIsTooBigErrorDefinition":
                    _analyticsService.LogMaxNumberOfFilesPerAlbumExceededError();
                    break;

                case "FolderHasTooManyFoldersErrorDefinition":
                    _analyticsService.LogMaxNumberOfSubalbumsPerAlbumExceededError();
                    break;
            }
        }

        private void LogNamesError(bool logError, ItemSynchronization folder)
        {
            if (logError)
            {
                _analyticsService.LogAlbumNameError();
                AddJobsNamesErrors(folder);
            }
        }

        private bool HasErrorNameBeenLogged(ItemSynchronization item)
        {
            // The casts assume the item is a FolderSynchronization and an
            // ItemSynchronization<IStorageFolder> whose Source is a StorageItem; any other item
            // throws InvalidCastException.
            if (GetSourceName(item).Equals(((FolderSynchronization)item).Name))
                return true;

            return _previousJobsNamesErrors.Contains(GetFolderPath(item));
        }

        private string GetSourceName(ItemSynchronization item)
        {
            return ((StorageItem)((ItemSynchronization<IStorageFolder>)item).Source).Name;
        }

        private string GetFolderPath(ItemSynchronization item)
        {
            return ((StorageItem)((ItemSynchronization<IStorageFolder>)item).Source).Path;
        }


    }
}
