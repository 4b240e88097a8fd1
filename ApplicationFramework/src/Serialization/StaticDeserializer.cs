using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApplicationFramework.Serialization
{
    public static class StaticDeserializer
    {
        /// <summary>
        /// A deserializer that reads the stream as one JSON document and hands it to the given
        /// function. Strings are kept as they are written, dates included.
        /// </summary>
        public static IDeserializer<T> Create<T>(Func<JToken, T> deserialize)
        {
            return new JTokenDeserializer<T>(deserialize);
        }

        private class JTokenDeserializer<T> : IDeserializer<T>
        {
            private readonly Func<JToken, T> _deserialize;

            public JTokenDeserializer(Func<JToken, T> deserialize)
            {
                _deserialize = deserialize;
            }

            public T Deserialize(Stream stream)
            {
                using (var reader = new JsonTextReader(new StreamReader(stream)) { DateParseHandling = DateParseHandling.None })
                    return _deserialize(JToken.Load(reader));
            }
        }
    }
}
