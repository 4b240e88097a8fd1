/*
 * Presents the extra data rows of an item as a string dictionary keyed by Key. Every read and
 * write goes straight to the one row list that Items exposes, so there is no copy to keep in step
 * with what is stored. Lookups are a linear scan with ordinal string equality, and rows keep the
 * order in which they were added.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ApplicationFramework.Services.BackgroundTransfer.PersistentService
{
    /// <summary>
    /// Dictionary view over the stored extra data rows. Items is the collection the database
    /// loads and saves, so every operation reads and writes it directly.
    /// </summary>
    public class PersistentBackgroundTransferExtraDataDictionary : IDictionary<string, string>
    {
        /// <summary>
        /// The row list shared with Items. A key appears at most once as long as rows are added
        /// through this class.
        /// </summary>
        private readonly List<PersistentBackgroundTransferExtraData> _items = new List<PersistentBackgroundTransferExtraData>();

        public ICollection<PersistentBackgroundTransferExtraData> Items
        {
            get { return _items; }
        }

        public string this[string key]
        {
            get
            {
                var item = Find(key);
                if (item == null) throw new KeyNotFoundException(key);
                return item.Value;
            }
            set
            {
                // Setting a missing key appends a new row with a fresh Id. Setting an existing key
                // changes only its Value, so the row and its Id stay the same.
                var item = Find(key);
                if (item == null)
                    _items.Add(new PersistentBackgroundTransferExtraData { Key = key, Value = value });
                else
                    item.Value = value;
            }
        }

        public ICollection<string> Keys
        {
            // Returns a snapshot array, so later changes to the dictionary do not show in it.
            get { return _items.Select(i => i.Key).ToArray(); }
        }

        public ICollection<string> Values
        {
            get { return _items.Select(i => i.Value).ToArray(); }
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public void Add(string key, string value)
        {
            // Unlike the indexer, Add refuses a key that already has a row.
            if (ContainsKey(key)) throw new System.ArgumentException("An item with the same key has already been added.", "key");
            _items.Add(new PersistentBackgroundTransferExtraData { Key = key, Value = value });
        }

        public void Add(KeyValuePair<string, string> item)
        {
            Add(item.Key, item.Value);
        }

        public bool ContainsKey(string key)
        {
            return Find(key) != null;
        }

        public bool Remove(string key)
        {
            var item = Find(key);
            return item != null && _items.Remove(item);
        }

        public bool Remove(KeyValuePair<string, string> item)
        {
            // Removes only when both key and value match. For example, {a: 1} with the pair (a, 2)
            // stays unchanged and the call returns false.
            return Contains(item) && Remove(item.Key);
        }

        public bool TryGetValue(string key, out string value)
        {
            var item = Find(key);
            value = item != null ? item.Value : null;
            return item != null;
        }

        public void Clear()
        {
            _items.Clear();
        }

        public bool Contains(KeyValuePair<string, string> item)
        {
            var found = Find(item.Key);
            return found != null && found.Value == item.Value;
        }

        public void CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            // Copies a snapshot of the pairs built by GetEnumerator. Array.CopyTo throws when the
            // target has too little room from arrayIndex on.
            this.ToArray().CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return _items.Select(i => new KeyValuePair<string, string>(i.Key, i.Value)).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        private PersistentBackgroundTransferExtraData Find(string key)
        {
            return _items.FirstOrDefault(i => i.Key == key);
        }
    }
}
