using System.Reactive.Concurrency;
using ApplicationFramework.Storage;
using velneNex.Umbrella;
using System.Reactive;
using Bradatro.Business.Services.Synchronization;

namespace Bradatro.Business.Contracts.Synchronization
{
    /// <summary>
    ///  Keeps track of which items have been successfully synchronized,
    ///  and provides interfaces for adding new items to the list.
    /// </summary>
    public interface ISynchronizationWatcher
    {
        /// <summary>
        /// Begins watching on the scheduler given.
        /// </summary>
        IAsyncValue<Unit> Start(IScheduler scheduler);
        /// <summary>
        /// True when the file is already synchronized or still waiting in the queue.
        /// </summary>
        IAsyncValue<bool> IsSynchronizedOrInQueue(IStorageFile item, string defaultFolder);
        /// <summary>
        /// The files of the items that are neither synchronized nor waiting in the queue.
        /// </summary>
        IAsyncValue<IStorageItem[]> GetNotSynchronized(SynchronizationWatcherItem[] items);
    }
}
