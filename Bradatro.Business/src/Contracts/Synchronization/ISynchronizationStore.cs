using System;
using ApplicationFramework.Storage;
using System.Reactive;
using velneNex.Umbrella;
using Bradatro.Business.Services.Synchronization;

namespace Bradatro.Business.Contracts.Synchronization
{
    /// <summary>
    /// Records which files have reached the online albums.
    /// </summary>
    public interface ISynchronizationStore
    {
        /// <summary>
        /// Checks one file against one target album.
        /// </summary>
        IAsyncValue<Boolean> IsSynchronized(IStorageFile item, string targetAlbum);
        /// <summary>
        /// Marks the file as synchronized to the given uri.
        /// </summary>
        IAsyncValue<Unit> SetSynchronized(IStorageFile item, string uri);

        /// <summary>
        ///  Gets the items that have not yet been successfully synchronized.
        /// </summary>
        IAsyncValue<SynchronizationWatcherItem[]> GetNotSynchronized(SynchronizationWatcherItem[] items);
    }
}
