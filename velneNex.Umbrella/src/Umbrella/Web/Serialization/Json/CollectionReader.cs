/*
 * Enumerates the items of a JSON array from a JsonReader in one forward pass, leaving the parsing
 * of each item to a subclass's Read. The class is its own enumerator, so MoveNext drives the
 * reader directly. The first call goes through ReadFirst and later calls go through ReadNext. The
 * last character seen after an item is kept in _c between calls, which is how a comma is told
 * apart from the closing ']'.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Umbrella.Web.Serialization.Json
{
    internal abstract class CollectionReader<T> : IEnumerable<T>, IEnumerator<T>
    {
        private readonly JsonReader _reader;
        /// <summary>
        /// The character Read stopped on after the last item, or null before the first MoveNext.
        /// Once it holds ']', every later MoveNext returns false.
        /// </summary>
        private char? _c;
        private bool _isFirst = true;

        protected CollectionReader(JsonReader reader)
        {
            _reader = reader;
        }

        public IEnumerator<T> GetEnumerator()
        {
            // Returns this same instance, so the sequence can be walked only once. A second
            // foreach resumes where the first one stopped.
            return this;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return this;
        }

        public bool MoveNext()
        {
            var first = _isFirst;
            _isFirst = false;

            if (_c == ']')
            {
                Current = default(T);
                return false;
            }
            if (!first)
                return ReadNext();
            return ReadFirst();
        }

        private bool ReadFirst()
        {
            // The opening '[' must already be consumed, because the first non-whitespace character
            // is taken as the start of an item.
            _c = _reader.ReadNonWhiteSpaceChar();
            if (_c == ']')
            {
                Current = default(T);
                return false;
            }
            // A leading comma gives an empty first slot, which yields a default item.
            if (_c == ',')
            {
                Current = default(T);
                return true;
            }
            Current = Read(_reader, _c.Value, out _c);
            return true;
        }

        private bool ReadNext()
        {
            // Skips the rest of the current item unless Read already stopped on the comma.
            if (_c != ',' && !_reader.SkipToCharOrClosingChar(',', out _c))
            {
                Current = default(T);
                return false;
            }
            _c = _reader.ReadNonWhiteSpaceChar();
            // An empty slot between commas, or before the closing bracket, yields a default item.
            // If the character is ']', the next MoveNext ends.
            if (_c == ']' || _c == ',')
            {
                Current = default(T);
                return true;
            }
            Current = Read(_reader, _c.Value, out _c);
            return true;
        }

        public void Reset()
        {
            throw new NotSupportedException();
        }

        public T Current { get; set; }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public abstract T Read(JsonReader reader, char firstChar, out char? overChar);

        public void Dispose()
        {
        }
    }
}
