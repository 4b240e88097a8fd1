/*
 * Wraps one file path. The date and size are read from disk on each get. Opening and deleting go
 * through AsyncValue.DeferredStart, running on the given scheduler or the thread pool.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella;
using velneNex.Umbrella.Concurrency;

namespace ApplicationFramework.Storage.Service
{
    /// <summary>
    /// A file on disk; opening and deleting run on the given scheduler, the thread pool by default.
    /// </summary>
    public class StorageFile : StorageItem, IStorageFile
    {
        public StorageFile(ISchedulers schedulers, string path)
            : base(schedulers, path)
        {
        }

        public override DateTimeOffset DateModified
        {
            // GetLastWriteTimeUtc yields a UTC time, so the offset is zero.
            get { return new DateTimeOffset(File.GetLastWriteTimeUtc(Path)); }
        }

        public long Size
        {
            // FileInfo.Length throws when the file does not exist.
            get { return new FileInfo(Path).Length; }
        }

        public IAsyncValue<Stream> Open(FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.Read, IScheduler scheduler = null)
        {
            // The defaults open an existing file read-only while letting others read it; the
            // caller must dispose the returned stream.
            return AsyncValue.DeferredStart<Stream>(() => File.Open(Path, mode, access, share), scheduler ?? Schedulers.ThreadPool);
        }

        public IAsyncValue<Unit> Delete(IScheduler scheduler = null)
        {
            return AsyncValue.DeferredStart(() =>
                                            {
                                                File.Delete(Path);
                                                return Unit.Default;
                                            }, scheduler ?? Schedulers.ThreadPool);
        }
    }
}
