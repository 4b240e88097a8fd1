/*
 * Wraps a value for binary serialization: Serialization() makes the wrapper, one Binary overload
 * writes the value to a stream, and the other reads a T back from bytes.
 */
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;

namespace velneNex.Umbrella.Extensions
{
    public static class SerializationExtensions
    {
        public static ObjectSerialization<T> Serialization<T>(this T value)
        {
            return new ObjectSerialization<T>(value);
        }
    }

    /// <summary>
    /// Binary form of a serializable object, written with the BinaryFormatter.
    /// </summary>
    public class ObjectSerialization<T>
    {
        private readonly T _value;

        public ObjectSerialization(T value)
        {
            _value = value;
        }

        public void Binary(Stream stream)
        {
            new BinaryFormatter().Serialize(stream, _value);
        }

        /// <summary>
        /// Does not use the wrapped value; the result is cast to T, so this throws
        /// InvalidCastException if the data holds another type.
        /// </summary>
        public T Binary(byte[] data)
        {
            using (var stream = new MemoryStream(data))
            {
                return (T)new BinaryFormatter().Deserialize(stream);
            }
        }
    }
}
