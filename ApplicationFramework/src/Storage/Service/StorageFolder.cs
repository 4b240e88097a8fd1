/*
 * Wraps one folder path. Its date is read from disk on each get, and listing or creating runs on
 * the given scheduler or the thread pool. Listed children get this folder's schedulers, so they
 * can be listed the same way.
 */
using System;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Storage.Service
{
    /// <summary>
    /// A folder on disk; its subfolders and files are listed one level deep, on the given
    /// scheduler, the thread pool by default.
    /// </summary>
    public class StorageFolder : StorageItem, IStorageFolder
    {
        public StorageFolder(ISchedulers schedulers, string path)
            : base(schedulers, path)
        {
        }

        public override DateTimeOffset DateModified
        {
            get { return new DateTimeOffset(Directory.GetLastWriteTimeUtc(Path)); }
        }

        public IObservable<IStorageFolder> GetFolders(IScheduler scheduler = null)
        {
            // Defer delays the enumeration to each subscription, so every subscriber gets a fresh
            // listing. An error such as a missing folder arrives as OnError instead of being
            // thrown here. ToObservable then emits one folder at a time on the scheduler.
            return Observable.Defer(() => Directory.EnumerateDirectories(Path)
                                                   .Select(path => (IStorageFolder)new StorageFolder(Schedulers, path))
                                                   .ToObservable(scheduler ?? Schedulers.ThreadPool));
        }

        public IObservable<IStorageFile> GetFiles(IScheduler scheduler = null)
        {
            // Files are listed the same way as folders, one level deep, and subfolders are not
            // included.
            return Observable.Defer(() => Directory.EnumerateFiles(Path)
                                                   .Select(path => (IStorageFile)new StorageFile(Schedulers, path))
                                                   .ToObservable(scheduler ?? Schedulers.ThreadPool));
        }

        public IAsyncValue<Unit> Create(IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() =>
                                            {
                                                // CreateDirectory also creates missing parent
                                                // folders and does nothing when the folder already
                                                // exists.
                                                Directory.CreateDirectory(Path);
                                                return Unit.Default;
                                            }, scheduler ?? Schedulers.ThreadPool);
        }
    }
}
