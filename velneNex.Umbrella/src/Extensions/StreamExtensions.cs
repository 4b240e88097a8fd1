using System;
using System.IO;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Reads the rest of the stream as text (encoding from the byte order mark, else UTF-8) and
        /// closes it.
        /// </summary>
        public static string ReadToEnd(this Stream stream)
        {
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }

        public static byte[] ReadBytes(this FileInfo file)
        {
            return File.ReadAllBytes(file.FullName);
        }

        /// <summary>
        /// One read-only stream giving the parts one after the other, each from its current
        /// position. Disposing it disposes the parts.
        /// </summary>
        public static Stream ToStream(this Stream[] parts)
        {
            return new ConcatenatedStream(parts);
        }

        private sealed class ConcatenatedStream : Stream
        {
            private readonly Stream[] _parts;
            private int _current;
            private long _position;

            public ConcatenatedStream(Stream[] parts)
            {
                _parts = parts;
            }

            public override bool CanRead
            {
                get { return true; }
            }

            public override bool CanSeek
            {
                get { return false; }
            }

            public override bool CanWrite
            {
                get { return false; }
            }

            /// <summary>
            /// The bytes still to come from every part plus those already read; all parts must
            /// know their length.
            /// </summary>
            public override long Length
            {
                get { return _position + _parts.Skip(_current).Sum(p => p.Length - p.Position); }
            }

            public override long Position
            {
                get { return _position; }
                set { throw new NotSupportedException(); }
            }

            public override int Read(byte[] buffer, int offset, int count)
            {
                while (_current < _parts.Length)
                {
                    var read = _parts[_current].Read(buffer, offset, count);
                    if (read > 0 || count == 0)
                    {
                        _position += read;
                        return read;
                    }
                    _current++;
                }
                return 0;
            }

            public override void Flush()
            {
            }

            public override long Seek(long offset, SeekOrigin origin)
            {
                throw new NotSupportedException();
            }

            public override void SetLength(long value)
            {
                throw new NotSupportedException();
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                throw new NotSupportedException();
            }

            protected override void Dispose(bool disposing)
            {
                if (disposing)
                {
                    foreach (var part in _parts)
                        part.Dispose();
                }
                base.Dispose(disposing);
            }
        }
    }
}
