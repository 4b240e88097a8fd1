/*
 * Wraps HashedIsoStoreCache to give callers typed, asynchronous reads and synchronous writes of
 * cached values. Writes serialize the item with the injected serializer on the caller's thread and
 * hand the resulting stream straight to the store. Reads go through an observable that runs the
 * store lookup on the read scheduler only when subscribed, then wraps the observable as an
 * IAsyncValue. A miss completes with no value, and errors from the store or the deserializer
 * surface through OnError. Clear and Scavenge pass straight through to the store.
 */
using System;
using System.IO;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading;
using velneNex.Umbrella.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using velneNex.Umbrella.Patterns.Serialization;
using velneNex.Umbrella.Services.Contract.Persistence;
using velneNex.Umbrella.Services.Diagnostics;

namespace velneNex.Umbrella.Web.Cache
{
    public class CacheService : ICacheService
    {
        /// <summary>
        /// Does all file I/O; its cleanup scheduler also supplies the clock for new entries'
        /// creation time and for expiry checks.
        /// </summary>
        private HashedIsoStoreCache _cache;
        private ISerializer _serializer;
        private IScheduler _readScheduler;
        private IScheduler _writeScheduler;
        private IScheduler _cleanupScheduler;
        private IIsolatedStorageService _isolatedStorage;

        [Obsolete("Use the constructor that specified individual schedulers")]
        public CacheService(ISchedulers schedulers, ISerializer serializer, IIsolatedStorageService isolatedStorage)
        {
            // One thread pool scheduler fills all three roles, and the store always gets
            // scavenging enabled.
            _readScheduler = schedulers.ThreadPool;
            _writeScheduler = schedulers.ThreadPool;
            _cleanupScheduler = schedulers.ThreadPool;
            _isolatedStorage = isolatedStorage;
            _serializer = serializer;
            _cache = new HashedIsoStoreCache(_isolatedStorage, _cleanupScheduler, scavengingEnabled: true);
        }

        /// <summary>
        /// Passing false for scavengingEnabled only skips the automatic scavenge after startup;
        /// Scavenge can still be called on demand.
        /// </summary>
        public CacheService(IScheduler readScheduler, IScheduler writeScheduler, IScheduler cleanupScheduler, ISerializer serializer, IIsolatedStorageService isolatedStorage, bool scavengingEnabled = true)
        {
            _readScheduler = readScheduler;
            _writeScheduler = writeScheduler;
            _cleanupScheduler = cleanupScheduler;
            _isolatedStorage = isolatedStorage;
            _serializer = serializer;
            _cache = new HashedIsoStoreCache(_isolatedStorage, _cleanupScheduler, scavengingEnabled);
        }

        public IAsyncValue<CacheItem<TResult>> GetItem<TResult>(string key) where TResult : class
        {
            // The stream is disposed once deserialized, and the returned item is stamped with the
            // time the entry was stored.
            return GetItemObservable(key, s =>
            {
                // Disposing the stream here is safe because the store returns an in-memory copy,
                // not an open file.
                using (s.Value)
                {
                    return new CacheItem<TResult>(s.CreationDate, _serializer.Deserialize<TResult>(s.Value));
                }
            }).AsAsyncValue();
        }

        /// <summary>
        /// The caller owns the returned in-memory stream and must dispose it; unlike GetItem,
        /// nothing here deserializes or closes it.
        /// </summary>
        public IAsyncValue<CacheItem<Stream>> GetStream(string key)
        {
            return GetItemObservable(key, s =>
            {
                return new CacheItem<Stream>(s.CreationDate, s.Value);
            }).AsAsyncValue();
        }

        /// <summary>
        /// The caller's stream is copied from its current position and is not disposed here.
        /// </summary>
        public void AddStream(string key, Stream stream, TimeSpan timeToLive)
        {
            _cache.WriteStream(key, stream, timeToLive);
        }

        public void AddItem<T>(string key, T item, TimeSpan timeToLive) where T : class
        {
            // The serialized stream only needs to live until WriteStream has copied it, so it is
            // disposed right after.
            using (var data = _serializer.Serialize(item))
            {
                _cache.WriteStream(key, data, timeToLive);
            }
        }

        public void Clear()
        {
            _cache.ClearCache();
        }

        public IAsyncValue<Unit> Scavenge()
        {
            return _cache.ScavengeEntries();
        }

        private IObservable<CacheItem<TResult>> GetItemObservable<TResult>(string key, Func<CacheItem<Stream>, CacheItem<TResult>> builder) where TResult : class
        {
            // The sequence is cold, so each subscription runs a fresh lookup. The scheduler's
            // disposable is returned, so unsubscribing before the work starts cancels it.
            return Observable.Create<CacheItem<TResult>>(observer =>
            {
                return _readScheduler.Schedule(() =>
                {
                    try
                    {
                        var item = _cache.GetStream(key);
                        // A null result means no metadata was found for the key, so the sequence
                        // completes empty.
                        if (item != null)
                        {
                            observer.OnNext(builder(item));
                        }
                        observer.OnCompleted();
                    }
                    catch (Exception ex)
                    {
                        observer.OnError(ex);
                    }
                });
            });
        }

    }
}
