/*
 * A thread-safe IDictionary over a plain Dictionary guarded by one ReaderWriterLockSlim. Members
 * that only read run under the read lock, and changes run under the write lock. Keys, Values and
 * enumeration hand out copies, so callers can iterate while other threads write. Lock gives a
 * callback the inner dictionary under the write lock, for work of several steps. Its
 * check-then-write overload keeps an upgradeable read lock across both steps.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;

namespace velneNex.Umbrella.Collections
{
    /// <summary>
    /// A dictionary whose members each take a read or write lock. Lock gives access to the inner
    /// dictionary under the write lock, for work of several steps.
    /// </summary>
    public class SynchronizedDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        private readonly Dictionary<TKey, TValue> _inner = new Dictionary<TKey, TValue>();
        /// <summary>
        /// Recursion lets a callback given to Lock.Write call this dictionary's own members, such
        /// as the indexer, on the same thread without a lock recursion exception.
        /// </summary>
        private readonly ReaderWriterLockSlim _lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        public SynchronizedDictionary()
        {
            Lock = new DictionaryLock(this);
        }

        public DictionaryLock Lock { get; private set; }

        public class DictionaryLock
        {
            private readonly SynchronizedDictionary<TKey, TValue> _owner;

            internal DictionaryLock(SynchronizedDictionary<TKey, TValue> owner)
            {
                _owner = owner;
            }

            public void Write(Action<IDictionary<TKey, TValue>> write)
            {
                // The callback gets the unguarded inner dictionary; any use of it after the call
                // returns runs without the lock.
                _owner.Write(() => write(_owner._inner));
            }

            /// <summary>
            /// Runs write under the write lock unless check, run first under an upgradeable read
            /// lock, returns true. Only one thread at a time runs check, so write runs once for
            /// what it fills.
            /// </summary>
            public void Write(Func<IDictionary<TKey, TValue>, bool> check, Action<IDictionary<TKey, TValue>> write)
            {
                var rwLock = _owner._lock;
                // Plain readers can still enter during check, but only one thread holds the
                // upgradeable lock at a time. So two threads can't both find a key missing and
                // both fill it.
                rwLock.EnterUpgradeableReadLock();
                try
                {
                    if (check(_owner._inner))
                        return;
                    // Entering the write lock while holding the upgradeable one upgrades it,
                    // waiting for current readers to leave.
                    Write(write);
                }
                finally
                {
                    rwLock.ExitUpgradeableReadLock();
                }
            }
        }

        private TResult Read<TResult>(Func<TResult> read)
        {
            _lock.EnterReadLock();
            try
            {
                return read();
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        private void Write(Action write)
        {
            _lock.EnterWriteLock();
            try
            {
                write();
            }
            finally
            {
                _lock.ExitWriteLock();
            }
        }

        public TValue this[TKey key]
        {
            get { return Read(() => _inner[key]); }
            // The indexer adds or replaces, whereas Add throws on a duplicate key.
            set { Write(() => _inner[key] = value); }
        }

        public ICollection<TKey> Keys
        {
            // A copy, so later changes don't show in it and reading it needs no lock.
            get { return Read(() => new List<TKey>(_inner.Keys)); }
        }

        public ICollection<TValue> Values
        {
            get { return Read(() => new List<TValue>(_inner.Values)); }
        }

        public int Count
        {
            get { return Read(() => _inner.Count); }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(TKey key, TValue value)
        {
            Write(() => _inner.Add(key, value));
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Write(() => ((ICollection<KeyValuePair<TKey, TValue>>)_inner).Add(item));
        }

        public void Clear()
        {
            Write(() => _inner.Clear());
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return Read(() => ((ICollection<KeyValuePair<TKey, TValue>>)_inner).Contains(item));
        }

        public bool ContainsKey(TKey key)
        {
            return Read(() => _inner.ContainsKey(key));
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            // Read needs a result, so the array is returned only to fit its signature.
            Read(() =>
            {
                ((ICollection<KeyValuePair<TKey, TValue>>)_inner).CopyTo(array, arrayIndex);
                return array;
            });
        }

        public bool Remove(TKey key)
        {
            var removed = false;
            // Write returns nothing, so the lambda reports through a captured local.
            Write(() => removed = _inner.Remove(key));
            return removed;
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            var removed = false;
            Write(() => removed = ((ICollection<KeyValuePair<TKey, TValue>>)_inner).Remove(item));
            return removed;
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            // Takes the lock directly instead of calling Read, because a lambda cannot assign an
            // out parameter.
            _lock.EnterReadLock();
            try
            {
                return _inner.TryGetValue(key, out value);
            }
            finally
            {
                _lock.ExitReadLock();
            }
        }

        /// <summary>
        /// Enumerates a copy taken under the read lock.
        /// </summary>
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return Read(() => new List<KeyValuePair<TKey, TValue>>(_inner)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
