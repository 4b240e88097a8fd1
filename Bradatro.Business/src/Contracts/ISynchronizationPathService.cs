using System;
using System.Reactive;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace Bradatro.Business.Contracts
{
    /// <summary>
    /// Holds the list of folders set for synchronization and must be disposed.
    /// </summary>
    public interface ISynchronizationPathService : IDisposable
    {
        /// <summary>
        ///  A stream of lists of folders configured for synchronization.
        /// </summary>
        IObservable<IFolderDescriptor[]> SynchronizedFolders { get; }

        /// <summary>
        /// Replaces the whole list of folders and runs on the schedulers given.
        /// </summary>
        IAsyncValue<Unit> SetSynchronizedFoldersAsync(IFolderDescriptor[] updatedFolderDescriptors, ISchedulers schedulers);

        /// <summary>
        /// Answers at once, without waiting.
        /// </summary>
        bool HasSynchronizedFolders();
    }
}
