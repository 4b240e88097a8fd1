/*
 * Wraps filesystem paths as StorageFile and StorageFolder items and watches folders for changes.
 * GetFolder, GetFile and the watchers first reduce each path through
 * FullQualifiedPathHelper.GetNonFullyQualifiedPaths and keep the first result. GetFiles and
 * GetItems use their paths exactly as given. Lookups build their result inside a delegate passed
 * to AsyncValue.DeferredStart, together with the caller's scheduler or, when none is given,
 * _schedulers.ThreadPool. Watching merges one FileSystemWatcher per path into a single stream,
 * turning each Changed or Renamed event into an item through CreateStorageItem.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using ApplicationFramework.Utils;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;

namespace ApplicationFramework.Storage.Service
{
    public class StorageService : IStorageService
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Handed to every StorageFolder and StorageFile built here, and supplies ThreadPool as the
        /// default scheduler.
        /// </summary>
        private readonly ISchedulers _schedulers;

        public StorageService(ISchedulers schedulers)
        {
            _schedulers = schedulers;
        }

        /// <summary>
        /// The returned folder exists on disk, because the directory and any missing parents are
        /// created first; an existing directory is left as it is.
        /// </summary>
        public IAsyncValue<IStorageFolder> GetFolder(String path, IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() =>
                                            {
                                                path = FullQualifiedPathHelper.GetNonFullyQualifiedPaths(path).First();

                                                Directory.CreateDirectory(path);
                                                return new StorageFolder(_schedulers, path);
                                            }, scheduler ?? _schedulers.ThreadPool);
        }
        /// <summary>
        /// Each path gets its own watcher observable, and the items from all of them are merged
        /// into one stream.
        /// </summary>
        public IObservable<IStorageItem> GetFolderWatcher(IEnumerable<String> paths, IScheduler scheduler)
        {
            // ToArray fixes the reduced paths, so the log line and the observable below both use
            // this one list instead of running the Select again.
            paths = paths.Select(path => FullQualifiedPathHelper.GetNonFullyQualifiedPaths(path).First()).ToArray();

            // Path.GetFullPath resolves relative paths against the current directory, so the log
            // shows absolute locations.
            _log.DebugFormat("Watching filesystem for {0}", String.Join(", ", paths.Select(Path.GetFullPath)));

            return paths.ToObservable(scheduler ?? _schedulers.ThreadPool)
                .Select(GetFolderWatcher)
                .SelectMany(watcher => watcher);
        }
        /// <summary>
        /// The watcher is built when this method is called, but it raises events only once a
        /// subscriber sets EnableRaisingEvents. With IncludeSubdirectories, changes anywhere below
        /// the path are reported.
        /// </summary>
        public IObservable<IStorageItem> GetFolderWatcher(String path)
        {
            var watcher = new FileSystemWatcher(FullQualifiedPathHelper.GetNonFullyQualifiedPaths(path).First())
                          {
                              NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.Attributes | NotifyFilters.LastWrite,
                              IncludeSubdirectories = true
                          };

            return Observable.Create<IStorageItem>(observer =>
            {
                var subscription = new System.Reactive.Disposables.CompositeDisposable();

                // Any exception from CreateStorageItem becomes a null item instead of an error
                // that would end the observer's stream; the result then goes through Trim.
                subscription.Add(Observable.FromEventPattern<FileSystemEventArgs>(watcher, "Changed")
                    .Select(f =>
                            {
                                try
                                {
                                    return CreateStorageItem(f.EventArgs.FullPath);
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            })
                    .Trim()
                    .Subscribe(observer));
                // For a rename, FullPath is the new name, so the item describes the path after the
                // rename.
                subscription.Add(Observable.FromEventPattern<FileSystemEventArgs>(watcher, "Renamed")
                    .Select(f =>
                            {
                                try
                                {
                                    return CreateStorageItem(f.EventArgs.FullPath);
                                }
                                catch (Exception)
                                {
                                    return null;
                                }
                            })
                    .Trim()
                    .Subscribe(observer));

                // Raising starts only after both event pipelines are attached, so no event is
                // missed between the two Add calls.
                watcher.EnableRaisingEvents = true;

                return subscription;
            });
        }
        /// <summary>
        /// Defaults createIfNotFound to true, so a missing file is created.
        /// </summary>
        public IAsyncValue<IStorageFile> GetFile(String path, IScheduler scheduler = null)
        {
            return GetFile(path, true, scheduler);
        }
        /// <summary>
        /// With createIfNotFound false the disk is never touched, and the file is wrapped whether
        /// or not it exists.
        /// </summary>
        public IAsyncValue<IStorageFile> GetFile(String path, bool createIfNotFound, IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() =>
            {
                path = FullQualifiedPathHelper.GetNonFullyQualifiedPaths(path).First();

                if (createIfNotFound)
                {
                    // For a bare name such as "a.txt", GetDirectoryName returns an empty string,
                    // and the directory is created only when HasValue accepts the result.
                    var directory = Path.GetDirectoryName(path);
                    if (directory.HasValue())
                        System.IO.Directory.CreateDirectory(directory);

                    // OpenOrCreate with read access creates an empty file if it is missing and
                    // leaves existing content untouched. FileShare.ReadWrite lets the open succeed
                    // while others hold the file for writing, and the handle is released at once.
                    System.IO.File.Open(path, FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite).Dispose();
                }
                return new StorageFile(_schedulers, path);
            }, scheduler ?? _schedulers.ThreadPool);
        }
        /// <summary>
        /// Paths are wrapped without reduction or any disk access; an empty array yields an empty
        /// array.
        /// </summary>
        public IAsyncValue<IStorageFile[]> GetFiles(String[] paths, IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() => paths.Select(path => new StorageFile(_schedulers, path))
                                                       .ToArray(), scheduler ?? _schedulers.ThreadPool);
        }
        public IAsyncValue<IStorageItem[]> GetItems(String[] paths, IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() => paths.Select(path =>
                                                                   {
                                                                       // The type is chosen from the name alone:
                                                                       // "data/log.txt" becomes a file and "data/logs" a
                                                                       // folder, whatever is on disk, so "v1.2" counts as a
                                                                       // file.
                                                                       if (Path.HasExtension(path))
                                                                           return (IStorageItem)new StorageFile(_schedulers, path);

                                                                       return (IStorageItem)new StorageFolder(_schedulers, path);
                                                                   }).ToArray(), scheduler ?? _schedulers.ThreadPool);
        }

        /// <summary>
        /// Checks the disk: an existing directory becomes a folder, and anything else becomes a
        /// file, including a path deleted before the check.
        /// </summary>
        private IStorageItem CreateStorageItem(string fullPath)
        {
            if (Directory.Exists(fullPath))
            {
                return new StorageFolder(_schedulers, fullPath);
            }

            return new StorageFile(_schedulers, fullPath);
        }
    }
}
