/*
 * Reads a value of type T from a stream.
 */
using System.IO;

namespace ApplicationFramework.Serialization
{
    public interface IDeserializer<T>
    {
        T Deserialize(Stream stream);
    }
}
