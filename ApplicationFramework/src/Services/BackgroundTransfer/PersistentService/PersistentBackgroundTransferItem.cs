/*
 * Holds one transfer request (target, scope, method, headers, extra data, upload and download
 * files, state and error) and exposes each rich property also in a flat form (int, string, byte
 * array, item list) that round-trips back into it. Enqueue, Cancel and Remove hand the item to the
 * owning PersistentBackgroundTransferService and only add logging. CreateInnerItem copies the item
 * onto a fresh item from another transfer service, and DeleteTempFiles clears its temporary files.
 * Equality and hashing use Id alone.
 */
namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reflection;
    using ApplicationFramework.Contracts.BackgroundTransfer;
    using ApplicationFramework.Utils.SteamProviders;
    using velneNex.Umbrella;
    using velneNex.Umbrella.Extensions;
    using velneNex.Umbrella.Logging;
    using System.Reactive.Concurrency;

    #endregion

    public class PersistentBackgroundTransferItem : IBackgroundTransferItem
    {
        /// <summary>
        /// Maps an exception's full type name to a factory used when rebuilding Error from text, so
        /// a stored CancelException comes back as a CancelException; its message, stack trace and
        /// inner exception are dropped.
        /// </summary>
        private static readonly IDictionary<string, Func<string, string, Exception, Exception>> KnownExceptions =
            new Dictionary<string, Func<string, string, Exception, Exception>>
                {
                    {
                        typeof (CancelException).FullName,
                        (message, stackTrace, inner) =>
                        new CancelException()
                        }
                };

        private static readonly ILog _log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private PersistentBackgroundTransferService _service;

        /// <summary>
        /// Int view of State; the setter casts without a range check, so any int is accepted.
        /// </summary>
        internal int StateValue
        {
            get
            {
                return (int) State;
            }
            set
            {
                State = (ItemTransferState) value;
            }
        }

        internal string ErrorValue
        {
            get
            {
                // Null when there is no error, so an empty error stays empty after a round trip.
                return Error != null ? SerializedException.Serialize(Error) : null;
            }
            set
            {
                Error = SerializedException.Deserialize(value, KnownExceptions);
            }
        }

        internal string TransferPreferenceValue
        {
            get
            {
                return TransferPreference.ToString();
            }
            set
            {
                // Enum.Parse is case-sensitive here and throws on null or on a name that
                // TransferPreference lacks.
                TransferPreference = (TransferPreference) Enum.Parse(typeof (TransferPreference), value);
            }
        }

        public byte[] HeadersValue
        {
            get
            {
                // Writes Headers in binary form into a memory buffer and returns its bytes.
                var stream = new MemoryStream();
                Headers.Serialization().Binary(stream);
                stream.Position = 0;
                return stream.ToArray();
            }
            set
            {
                // Replaces Headers with the dictionary read back from the bytes.
                Headers = Headers.Serialization().Binary(value);
            }
        }

        public ICollection<PersistentBackgroundTransferExtraData> ExtraDataValue
        {
            get
            {
                return ExtraData.Items;
            }
            set
            {
                // Starts a new dictionary instead of merging, so entries already present are
                // discarded.
                ExtraData = new PersistentBackgroundTransferExtraDataDictionary();
                ExtraData.Items.AddRange(value);
            }
        }

        /// <summary>
        /// Every item gets a fresh Guid Id in "N" format (32 hex digits, no hyphens), plus empty
        /// headers and extra data.
        /// </summary>
        internal PersistentBackgroundTransferItem()
        {
            Id = Guid.NewGuid().ToString("N");
            Headers = new Dictionary<string, string>();
            ExtraData = new PersistentBackgroundTransferExtraDataDictionary();
        }

        /// <summary>
        /// Scope, Uri and Service come from the source item; the remaining data is copied by
        /// item.CopyTo.
        /// </summary>
        internal PersistentBackgroundTransferItem(PersistentBackgroundTransferItem item)
            : this()
        {
            Scope = item.Scope;
            Uri = item.Uri;
            Service = item.Service;
            item.CopyTo(this);
        }

        /// <summary>
        /// The download file is named from scope and Id, e.g. scope "photos" with Id "ab12…" gives
        /// "photos_ab12…_down.tmp" inside tempDownloadFileDirectory.
        /// </summary>
        public PersistentBackgroundTransferItem(PersistentBackgroundTransferService service, string tempDownloadFileDirectory, string scope, string uri)
            : this()
        {
            _service = service;
            Scope = scope;
            Uri = uri;
            this.DownloadFile = new FileStreamProvider(
                System.IO.Path.Combine(
                    tempDownloadFileDirectory,
                    "{0}_{1}_down.tmp".InvariantCultureFormat(scope, Id)),
                true)
                {
                    // Reads Service, which returns _service assigned above, so a null service
                    // throws here.
                    ServiceLocator = this.Service.ServiceLocator
                };
        }

        public string Id { get; set; }

        public string Uri { get; set; }

        public string Scope { get; set; }

        public DateTime? EnqueuedDate { get; set; }

        public DateTime? LastUpdateDate { get; set; }

        public string Method { get; set; }

        public PersistentBackgroundTransferExtraDataDictionary ExtraData { get; set; }
        /// <summary>
        /// Exposes the same ExtraData instance through the interface as a string dictionary.
        /// </summary>
        IDictionary<string, string> IBackgroundTransferItem.ExtraData { get { return this.ExtraData; } }

        public TransferPreference TransferPreference { get; set; }

        /// <summary>
        /// Set from outside only through HeadersValue.
        /// </summary>
        public IDictionary<string, string> Headers { get; private set; }

        internal FileStreamProvider UploadFile { get; set; }

        internal FileStreamProvider DownloadFile { get; set; }

        public IStreamProvider UploadContent
        {
            get
            {
                return UploadFile;
            }
            set
            {
                // Any other provider type, and null, fails the cast and raises
                // NotSupportedException.
                var file = value as FileStreamProvider;
                if (file == null)
                {
                    throw new NotSupportedException("StoredBackgroundTransferItem supports only FileStreamProvider");
                }
                UploadFile = file;
            }
        }

        public IStreamProvider DownloadContent
        {
            get
            {
                return DownloadFile;
            }
            set
            {
                var file = value as FileStreamProvider;
                if (file == null)
                {
                    throw new NotSupportedException("StoredBackgroundTransferItem supports only FileStreamProvider");
                }
                DownloadFile = file;
            }
        }

        public IAsyncValue<IObservable<BackgroundTransferStatus>> Enqueue(IScheduler scheduler)
        {
            // The Do call only logs failure or completion and passes status values through
            // unchanged; _service must be set, which the parameterless constructor does not do.
            return _service.Enqueue(this, scheduler)
                .Do(_ => { }, err => _log.Error("Failed to enqueue", err), () => _log.InfoFormat("Successfully enqueued {0} ({1})", Id, Uri))
                .AsAsyncValue();
        }

        public IAsyncValue<Unit> Cancel(IScheduler scheduler)
        {
            // Same pattern as Enqueue, delegating cancellation to the service.
            return _service.Cancel(this, scheduler)
                .Do(_ => { }, err => _log.Error("Failed to cancel", err), () => _log.InfoFormat("Successfully cancel {0} ({1})", Id, Uri))
                .AsAsyncValue();
        }

        public IAsyncValue<Unit> Remove(IScheduler scheduler)
        {
            // Same pattern as Enqueue, delegating removal to the service.
            return _service.Remove(this, scheduler)
                .Do(_ => { }, err => _log.Error("Failed to remove", err), () => _log.InfoFormat("Successfully remove {0} ({1})", Id, Uri))
                .AsAsyncValue();
        }

        internal PersistentBackgroundTransferService Service
        {
            get
            {
                return _service;
            }
            set
            {
                // Files created before the service was known get its ServiceLocator pushed to them
                // here.
                _service = value;
                UploadFile.Maybe(f => f.ServiceLocator = _service.ServiceLocator);
                DownloadFile.Maybe(f => f.ServiceLocator = _service.ServiceLocator);
            }
        }

        internal ItemTransferState State { get; set; }

        internal Exception Error { get; set; }

        internal IAsyncValue<IBackgroundTransferItem> CreateInnerItem(IBackgroundTransferService service, IScheduler scheduler)
        {
            // Deferred onto the scheduler: creates an item in the given service with this Scope
            // and Uri, then copies this item's data onto it.
            return AsyncValue.DeferredStart(() => this.CopyTo(service.Create(Scope, Uri)), scheduler);
        }

        internal IAsyncValue<Unit> DeleteTempFiles(IScheduler scheduler)
        {
            // Only providers that exist and are marked temporary are deleted.
            var files = new[] { UploadFile, DownloadFile };
            var whenDeleteed = files
                .Where(f => f != null && f.IsTempFile)
                .Select(f => f.Delete(scheduler)).ToArray();
            if (whenDeleteed.Length != 0)
            {
                // Zip combines the pending deletions into one value that completes when they
                // finish.
                return whenDeleteed.Zip().AsAsyncValue();
            }
            else
            {
                // With nothing to delete, still returns an asynchronous Unit so callers handle
                // both cases the same way.
                return AsyncValue.DeferredStart(() => Unit.Default, scheduler);
            }
        }

        public override bool Equals(object obj)
        {
            var other = obj as PersistentBackgroundTransferItem;
            // Two items are equal when their Ids match, whatever their other fields hold.
            return other != null && Id.Equals(other.Id);
        }

        public override int GetHashCode()
        {
            // Hashes the Id only, consistent with Equals.
            return Id.GetHashCode();
        }
    }
}
