/*
 * Reads a JSON array as strings, passing each item's first character to the reader's ReadValue,
 * which also reports the character it stopped on.
 */
namespace Umbrella.Web.Serialization.Json
{
    internal class ValueCollectionReader : CollectionReader<string>
    {
        public ValueCollectionReader(JsonReader reader)
            : base(reader)
        {
        }

        public override string Read(JsonReader reader, char firstChar, out char? overChar)
        {
            return reader.ReadValue(firstChar, out overChar);
        }
    }
}
