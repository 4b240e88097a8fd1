/*
 * Describes a file in the registered IStorageService by its name and content type, and opens or
 * deletes it asynchronously through that service. The storage service is resolved from the
 * injected service locator on first use. When no service is found, GetStream and Delete return a
 * failed async value instead of throwing. GetStream first fetches the file, asking for write
 * access when the mode needs it, and then opens it with the file mode that matches the requested
 * stream mode.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Reactive.Threading.Tasks;

using CommonServiceLocator;

using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Services.Diagnostics;

using ApplicationFramework.Storage;

namespace ApplicationFramework.Utils.SteamProviders
{
    /// <summary>
    /// Provider for a file that will be upload.
    /// </summary>
    public class FileStreamProvider : Injectable, IStreamProvider
    {
        private IStorageService _storageService;

        /// <summary>
        /// Every public constructor chains here, so each new provider gets a fresh Guid Id.
        /// </summary>
        internal FileStreamProvider()
        {
            this.Id = Guid.NewGuid();
        }

        /// <summary>
        /// Shorthand that fixes the content type to application/octet-stream.
        /// </summary>
        public FileStreamProvider(string fileName, bool isTempFile = false)
            : this(fileName, "application/octet-stream", isTempFile)
        {
        }

        public FileStreamProvider(string fileName, string contentType = "application/octet-stream", bool isTempFile=false)
            : this()
        {
            this.FileName = fileName;
            this.ContentType = contentType;
            this.IsTempFile = isTempFile;
        }

        /// <summary>
        /// The persisted key (see FileStreamProviderConfiguration); subclasses also use it, for
        /// example as a multipart boundary.
        /// </summary>
        protected internal Guid Id { get; set; }


        protected IStorageService StorageService
        {
			get { return Lazy.Get(ref _storageService, () => ServiceLocator.SelectOrDefault(s => s.GetInstance<IStorageService>())); }
        }

        public string FileName { get; protected internal set; }

        public string ContentType { get; protected internal set; }

        public bool IsTempFile { get; protected internal set; }

        public virtual IAsyncValue<Stream> GetStream(StreamMode mode, IScheduler scheduler)
        {
            bool requiresWrite;

            // Write and ReadWrite request a writable file from storage; Read and any unknown mode
            // do not.
            switch (mode)
            {
                case StreamMode.ReadWrite:
                case StreamMode.Write:
                    requiresWrite = true;
                    break;
                case StreamMode.Read:
                default:
                    requiresWrite = false;
                    break;
            }


            if (this.StorageService != null)
                return this.StorageService.GetFile(this.FileName, requiresWrite, scheduler)
                    .SelectMany(f =>
                                    {
                                        // Read asks for FileMode.Open and the other modes ask for
                                        // OpenOrCreate; in every mode the file is shared for
                                        // reading only.
                                        switch (mode)
                                        {
                                            case StreamMode.ReadWrite:
                                                return f.Open(FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, scheduler);
                                            case StreamMode.Read:
                                                return f.Open(FileMode.Open, FileAccess.Read, FileShare.Read, scheduler);
                                            case StreamMode.Write:
                                                return f.Open(FileMode.OpenOrCreate, FileAccess.Write, FileShare.Read, scheduler);
                                            default:
                                                // This is thrown inside the SelectMany selector, so
                                                // an unknown mode reaches the caller as an error of
                                                // the returned async value.
                                                throw new NotSupportedException("Unknown stream mode {0}".InvariantCultureFormat(mode));
                                        }
                                    })
                    .AsAsyncValue();

            // Raising the error on the given scheduler keeps it inside the returned async value,
            // so callers handle it the same way as storage errors.
            return Observable.Throw<Stream>(new InvalidOperationException("You must inject ServiceLocator and register IStorageService inside before call GetStream"), scheduler).AsAsyncValue();
        }

        public virtual IAsyncValue<Unit> Delete(IScheduler scheduler)
        {
            // Delete fetches the file without the write flag and then deletes it.
            if (this.StorageService != null)
                return this.StorageService.GetFile(this.FileName, scheduler).SelectValue(f => f.Delete(null));

            return Observable.Throw<Unit>(new InvalidOperationException("You must inject ServiceLocator and register IStorageService inside before call Delete"), scheduler).AsAsyncValue();
        }
    }
}
