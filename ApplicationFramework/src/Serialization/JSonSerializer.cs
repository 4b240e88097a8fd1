/*
 * Wraps a default Json.NET serializer. Reading disposes the caller's stream along with the reader.
 * Writing returns a new memory stream positioned at its start.
 */
using System.IO;
using System.Text;
using Newtonsoft.Json;
using velneNex.Umbrella.Patterns.Serialization;

namespace ApplicationFramework.Serialization
{
    /// <summary>
    /// Reads and writes JSON in UTF-8.
    /// </summary>
    public class JSonSerializer : ISerializer
    {
        private readonly JsonSerializer _serializer = JsonSerializer.CreateDefault();

        public T Deserialize<T>(Stream stream)
        {
            using (var reader = new JsonTextReader(new StreamReader(stream, Encoding.UTF8)))
                return _serializer.Deserialize<T>(reader);
        }

        public Stream Serialize(object value)
        {
            var stream = new MemoryStream();
            // UTF8Encoding(false) writes no byte order mark. leaveOpen keeps the memory stream
            // usable after the writer is disposed and flushed.
            using (var writer = new StreamWriter(stream, new UTF8Encoding(false), 1024, true))
                _serializer.Serialize(writer, value);
            // Rewound so the caller reads the JSON from its first byte.
            stream.Position = 0;
            return stream;
        }
    }
}
