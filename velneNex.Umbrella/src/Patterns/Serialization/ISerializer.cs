using System.IO;

namespace velneNex.Umbrella.Patterns.Serialization
{
    public interface ISerializer
    {
        T Deserialize<T>(Stream stream);

        /// <summary>
        /// The returned stream holds the serialized item from its start; the caller disposes it.
        /// </summary>
        Stream Serialize(object item);
    }
}
