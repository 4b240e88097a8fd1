/*
 * Storage lookups return asynchronous values rather than results, so callers wait or subscribe;
 * most take an optional scheduler, while the folder watcher requires one.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using velneNex.Umbrella;

namespace ApplicationFramework.Storage
{
    /// <summary>
    /// Hands out files and folders for paths and watches folders for changes.
    /// </summary>
    public interface IStorageService
    {
        IAsyncValue<IStorageFolder> GetFolder(String path, IScheduler scheduler = null);

        IObservable<IStorageItem> GetFolderWatcher(IEnumerable<String> paths, IScheduler scheduler);

        IAsyncValue<IStorageFile> GetFile(String path, IScheduler scheduler = null);

        IAsyncValue<IStorageFile> GetFile(String path, bool createIfNotFound, IScheduler scheduler = null);

        /// <summary>
        /// Takes an array of paths and yields the matching items as one array in a single
        /// asynchronous value.
        /// </summary>
        IAsyncValue<IStorageItem[]> GetItems(String[] paths, IScheduler scheduler = null);
    }
}
