/*
 * Declares a storage file with a byte size that can be opened as a stream or deleted
 * asynchronously.
 */
using velneNex.Umbrella;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;

namespace ApplicationFramework.Storage
{
    public interface IStorageFile : IStorageItem
    {
        /// <summary>
        /// By default this opens an existing file for reading while others may also read, and the
        /// scheduler is null.
        /// </summary>
        IAsyncValue<Stream> Open(FileMode mode = FileMode.Open, FileAccess access = FileAccess.Read, FileShare share = FileShare.Read, IScheduler scheduler = null);

        IAsyncValue<Unit> Delete(IScheduler scheduler = null);

        /// <summary>
        /// Size in bytes.
        /// </summary>
        long Size { get; }
    }
}
