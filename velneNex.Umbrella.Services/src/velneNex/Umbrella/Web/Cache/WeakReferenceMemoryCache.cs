/*
 * Caches items in memory under string keys as weak references, while a list of strong references
 * keeps each added item alive for at least the 60-second time-to-live. A timer every 60 seconds,
 * or a call to Scavenge, drops holder entries older than that, after which the garbage collector
 * may reclaim the items and later lookups miss. Stream caching is not supported.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Concurrency;
using velneNex.Umbrella.Extensions;
using velneNex.Umbrella.Logging;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Web.Cache
{
    public class WeakReferenceMemoryCache : ICacheService
    {
        private static readonly ILog _log = LogManager.GetLogger(System.Reflection.MethodInfo.GetCurrentMethod().DeclaringType);

        readonly velneNex.Umbrella.Collections.SynchronizedDictionary<string, WeakReference> _cache = new velneNex.Umbrella.Collections.SynchronizedDictionary<string, WeakReference>();
        /// <summary>
        /// Each entry pairs the UTC time of the add with the item, and the list is locked on itself
        /// for every access.
        /// </summary>
        readonly List<KeyValuePair<DateTime, object>> _referenceHolder = new List<KeyValuePair<DateTime, object>>();
        private TimeSpan _timeToLive = TimeSpan.FromSeconds(60);

        private System.Threading.Timer _scavengeTimer;
        private System.Reactive.Concurrency.IScheduler _scavengingScheduler;

        public WeakReferenceMemoryCache(System.Reactive.Concurrency.IScheduler scavengingScheduler)
        {
            _scavengingScheduler = scavengingScheduler;

            // The timer's first sweep comes 60 seconds after construction, and it repeats every 60
            // seconds after that.
            _scavengeTimer = new System.Threading.Timer(ScavengeInternal, null, _timeToLive, _timeToLive);
        }

        public IAsyncValue<CacheItem<TResult>> GetItem<TResult>(string key) where TResult : class
        {
            // The lookup runs again on each subscription; it emits at most one item and then
            // completes.
            return Observable.Create<CacheItem<TResult>>(observer =>
            {
                var reference = _cache.GetValueOrDefault(key);

                // A target that is not a TResult is treated like a collected one and counts as a
                // miss.
                var target = reference.SelectOrDefault(r => r.Target as TResult);

                if (target != null)
                {
                    observer.OnNext(new CacheItem<TResult>(DateTimeOffset.MinValue, target));
                }
                else if (reference != null)
                {
                    // On a miss where the key still has a reference, every entry whose reference
                    // is no longer alive is removed under the write lock, not only the entry for
                    // this key.
                    _cache.Lock.Write(d => d.RemoveKeys(d.Where(p => !p.Value.IsAlive).Select(p => p.Key).ToList()));
                }
                observer.OnCompleted();

                return Actions.Null.ToDisposable();
            }).AsAsyncValue();
        }

        public IAsyncValue<CacheItem<System.IO.Stream>> GetStream(string key)
        {
            throw new NotSupportedException();
        }

        public void AddStream(string key, System.IO.Stream stream, TimeSpan timeToLive)
        {
            throw new NotSupportedException();
        }

        public void AddItem<T>(string key, T item, TimeSpan timeToLive) where T : class
        {
            _cache[key] = new WeakReference(item);

            // Adding the same key twice replaces the weak reference, but the holder keeps both
            // items until each one expires.
            lock (_referenceHolder) _referenceHolder.Add(new KeyValuePair<DateTime, object>(DateTime.UtcNow, item));
        }

        public void Clear()
        {
            _cache.Clear();
        }


        public IAsyncValue<Unit> Scavenge()
        {
            return AsyncValue.DeferredStart(() => ScavengeInternal(null), _scavengingScheduler);
        }
        
        private void ScavengeInternal(object dummy)
        {
            try
            {
                lock (_referenceHolder)
                {
                    // An item added at 10:00:00 UTC is released by the first sweep after 10:01:00
                    // UTC.
                    _referenceHolder.RemoveAll(p => p.Key + _timeToLive < DateTime.UtcNow);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so a failing sweep does not escape the timer
                // callback.
                _log.ErrorFormat(ex);
            }
        }
    }
}
