/*
 * Narrows a batch of file synchronizations to the ones that still need work, judging each file by
 * its source path. One method drops files that fail the file-type check, then asks the
 * synchronization watcher which of the rest are not yet synchronized. The other method applies
 * only the file-type check. Both return an asynchronous value instead of blocking the caller.
 */
using System.Linq;
using ApplicationFramework;
using ApplicationFramework.Extensions;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using Bradatro.Business.Contracts;
using Bradatro.Business.Contracts.Synchronization;
using Bradatro.Business.Extensions.Synchronization;

namespace Bradatro.Business.Services.Synchronization
{
    public class FileSynchronizationFilterService : IFileSynchronizationFilterService
    {
        private readonly ISynchronizationWatcher _syncWatcher;
        private readonly IFileTypeValidationService _fileTypeValidationService;
        /// <summary>
        /// Supplies the thread pool on which FilterUnsupportedTasks runs its filtering.
        /// </summary>
        private readonly ISchedulers _schedulers;

        public FileSynchronizationFilterService(ISynchronizationWatcher syncWatcher, IFileTypeValidationService fileTypeValidationService, ISchedulers schedulers)
        {
            _syncWatcher = syncWatcher;
            _fileTypeValidationService = fileTypeValidationService;
            _schedulers = schedulers;
        }

        /// <summary>
        /// Each returned entry is an original instance from items, matched on Source.Path. If items
        /// holds two entries with the same path, one matching watcher answer brings back both of
        /// them.
        /// </summary>
        public IAsyncValue<FileSynchronization[]> FilterEnqueuedAndUnsupportedTasks(FileSynchronization[] items)
        {
            // Files of an unsupported type are dropped before the watcher is asked. The watcher's
            // answer is then joined back to the original entries by source path.
            return _syncWatcher.GetNotSynchronized(
                items
                    .Where(i => _fileTypeValidationService.IsFileOfValidType(i.Source.Path))
                    .Select(i => new SynchronizationWatcherItem
                    {
                        Item = i.Source,
                        Album = i.Parent.BuildRelativeAlbumPath(""),
                    })
                    .ToArray())
                .Select(notSync => notSync.Join(items, ns => ns.Path, i => i.Source.Path, (ns, i) => i).ToArray())
                .Performance("FileSynchronizationFilterService.FilterEnqueuedAndUnsupportedTasks")
                .AsAsyncValue();
        }

        public IAsyncValue<FileSynchronization[]> FilterUnsupportedTasks(FileSynchronization[] items)
        {
            // The filtering runs on the thread pool, and the input order is kept.
            return AsyncValue.DeferredStart(() => items
                .Where(file => _fileTypeValidationService.IsFileOfValidType(file.Source.Path))
                .ToArray()
                ,_schedulers.ThreadPool).AsAsyncValue();
        }
    }
}
