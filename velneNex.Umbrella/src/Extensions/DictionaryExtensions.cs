using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace velneNex.Umbrella.Extensions
{
    public static class DictionaryExtensions
    {
        /// <summary>
        /// The value stored under the key; when there is none, the factory's value is stored and
        /// returned.
        /// </summary>
        public static TValue FindOrCreate<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> factory)
        {
            TValue value;
            if (!dictionary.TryGetValue(key, out value))
            {
                value = factory();
                dictionary.Add(key, value);
            }
            return value;
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        {
            return dictionary.GetValueOrDefault(key, default(TValue));
        }

        public static TValue GetValueOrDefault<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue defaultValue)
        {
            TValue value;
            return dictionary.TryGetValue(key, out value) ? value : defaultValue;
        }

        /// <summary>
        /// Writes every pair into the dictionary; a key already present takes the new value.
        /// </summary>
        public static void Merge<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<KeyValuePair<TKey, TValue>> values)
        {
            foreach (var pair in values)
                dictionary[pair.Key] = pair.Value;
        }

        public static void RemoveKeys<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
        {
            foreach (var key in keys)
                dictionary.Remove(key);
        }

        public static DictionarySerialization Serialization(this IDictionary<string, string> dictionary)
        {
            return new DictionarySerialization(dictionary);
        }
    }

    /// <summary>
    /// Binary form of a string dictionary: the pair count, then per pair the key, a flag for a
    /// non-null value and the value, written with BinaryWriter in UTF-8.
    /// </summary>
    public class DictionarySerialization
    {
        private readonly IDictionary<string, string> _dictionary;

        public DictionarySerialization(IDictionary<string, string> dictionary)
        {
            _dictionary = dictionary;
        }

        /// <summary>
        /// Writes the dictionary to the stream and leaves the stream open.
        /// </summary>
        public void Binary(Stream stream)
        {
            using (var writer = new BinaryWriter(stream, Encoding.UTF8, true))
            {
                writer.Write(_dictionary.Count);
                foreach (var pair in _dictionary)
                {
                    writer.Write(pair.Key);
                    writer.Write(pair.Value != null);
                    if (pair.Value != null)
                        writer.Write(pair.Value);
                }
            }
        }

        /// <summary>
        /// Reads the pairs written by Binary(Stream) into the dictionary and returns it; null or no
        /// data adds nothing.
        /// </summary>
        public IDictionary<string, string> Binary(byte[] data)
        {
            if (data == null || data.Length == 0)
                return _dictionary;

            using (var reader = new BinaryReader(new MemoryStream(data), Encoding.UTF8))
            {
                var count = reader.ReadInt32();
                for (var i = 0; i < count; i++)
                {
                    var key = reader.ReadString();
                    _dictionary[key] = reader.ReadBoolean() ? reader.ReadString() : null;
                }
            }
            return _dictionary;
        }
    }
}
