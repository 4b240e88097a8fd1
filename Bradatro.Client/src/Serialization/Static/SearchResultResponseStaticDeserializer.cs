using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.SearchResultResponse entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class SearchResultResponseStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.SearchResultResponse that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.SearchResultResponse instance deserialized from JSON object.</returns>
        public static SearchResultResponse Deserialize(JToken @object)
        {
            // Null or empty input returns an empty response, so SearchResult stays unset.
            var entity = new SearchResultResponse();
            if (@object == null || !@object.HasValues) return entity;
            // The nested "result" object is delegated, so its own empty-input rule applies too.
            var valueJToken0 = @object.Value<JToken>("result");
            if (valueJToken0 != null) entity.SearchResult = SearchResultStaticDeserializer.Deserialize(valueJToken0);
            return entity;
        }
    }
}
