/*
 * Finds synchronization errors in a job's item tree by matching each file and folder against
 * injected error definitions. ErrorBuilder.FindErrors runs the search on the thread-pool
 * scheduler, walks the top-level items recursively, and returns a new SynchronizationJob. That job
 * has the same items, the newly found errors ahead of the job's existing ones, and the same upload
 * mode. SynchronizationError pairs a matched definition with the item it was found on, plus a
 * settable flag saying whether it can be ignored.
 */
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Business.Services.Errors
{
    public class SynchronizationError
    {
        public SynchronizationError(IErrorDefinition definition, ItemSynchronization source)
        {
            Definition = definition;
            Source = source;
        }

        public IErrorDefinition Definition { get; private set; }
        public ItemSynchronization Source { get; private set; }

        /// <summary>
        /// Starts false; the definition and source are fixed at construction, but this flag can be
        /// changed later.
        /// </summary>
        public bool CanBeIgnored { get; set; }
    }

    internal class ErrorBuilder : IErrorBuilder
    {
        private readonly ISchedulers schedulers;
        /// <summary>
        /// Each is checked against every visited folder via HasError; a match whose definition
        /// IsFinal stops descent into that folder.
        /// </summary>
        private readonly IFolderErrorDefinition[] folderConflictDefinitions;
        /// <summary>
        /// Each is checked against every visited file via HasConflict; every matching definition
        /// yields its own error, so one file can produce several.
        /// </summary>
        private readonly IFileErrorDefinition[] fileConflictDefinitions;

        public ErrorBuilder(ISchedulers schedulers, IFolderErrorDefinition[] folderConflictDefinitions, IFileErrorDefinition[] fileConflictDefinitions)
        {
            this.schedulers = schedulers;
            this.folderConflictDefinitions = folderConflictDefinitions;
            this.fileConflictDefinitions = fileConflictDefinitions;
        }

        public IAsyncValue<SynchronizationJob> FindErrors(SynchronizationJob job)
        {
            // The search runs inside this delegate on the thread-pool scheduler, not directly on
            // the caller's thread.
            return AsyncValue.DeferredStart(() =>
            {
                var initialConflicts = job.Errors;
                // This is a lazy iterator and Concat keeps it lazy, so the definitions run when
                // the combined sequence is enumerated, not inside this delegate, unless the job
                // constructor enumerates it.
                var newConflicts = FindErrors(job.SynchronizableItems);

                var conflicts = newConflicts.Concat(initialConflicts);

                // A new job is built instead of changing the input; besides items and errors, only
                // JobUploadMode is carried over here.
                return new SynchronizationJob(job.SynchronizableItems, conflicts)
                {
                    JobUploadMode = job.JobUploadMode,
                };
            }, schedulers.ThreadPool);
        }

        /// <summary>
        /// Recursively returns all the files or folders that match the conflicts definitions
        /// </summary>
        private IEnumerable<SynchronizationError> FindErrors(IEnumerable<ItemSynchronization> itemSynchronization)
        {
            foreach (var item in itemSynchronization)
            {
                // Items that are neither file nor folder synchronizations produce no errors and
                // are not descended into.
                if (item is FileSynchronization)
                {
                    foreach (var conflict in FindErrors((FileSynchronization)item))
                    {
                        yield return conflict;
                    }
                }
                else if (item is FolderSynchronization)
                {
                    foreach (var conflict in FindErrors((FolderSynchronization)item))
                    {
                        yield return conflict;
                    }
                }
            }
        }

        private IEnumerable<SynchronizationError> FindErrors(FileSynchronization fileSynchronization)
        {
            return fileConflictDefinitions
                .Where(d => d.HasConflict(fileSynchronization))
                .Select(d => new FileSynchronizationError(d, fileSynchronization))
                .ToArray();
        }

        private IEnumerable<SynchronizationError> FindErrors(FolderSynchronization folderSynchronization)
        {
            // ToArray is needed because the errors are read twice, once for the IsFinal test and
            // once to yield them, and this keeps the definitions from running twice.
            var errors = folderConflictDefinitions
                .Where(d => d.HasError(folderSynchronization))
                .Select(d => new FolderSynchronizationError(d, folderSynchronization))
                .ToArray();

            // A final folder error stops descent, so files and subfolders under that folder are
            // not checked. Otherwise the folder's own non-final errors come first, then the
            // children's errors.
            if (errors.None(d => d.Definition.IsFinal))
            {
                foreach (var conflict in errors.Concat(FindErrors(folderSynchronization.Children)))
                {
                    yield return conflict;
                }
            }
            else
            {
                foreach (var hierarchicalConflict in errors)
                {
                    yield return hierarchicalConflict;
                }
            }
        }
    }
}
