using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.SearchResult entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class SearchResultStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.SearchResult that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.SearchResult instance deserialized from JSON object.</returns>
        public static SearchResult Deserialize(JToken @object)
        {
            // Null or empty input gives a default result rather than null.
            var entity = new SearchResult();
            if (@object == null || !@object.HasValues) return entity;
            // The "_attribs" key carries the paging data, and "primary" carries the media list.
            var valueJToken0 = @object.Value<JToken>("_attribs");
            if (valueJToken0 != null) entity.Attributes = UserMediaAttributesStaticDeserializer.Deserialize(valueJToken0);
            var valueJToken1 = @object.Value<JToken>("primary");
            if (valueJToken1 != null) entity.PrimaryMedias = MediaListStaticDeserializer.Deserialize(valueJToken1);
            return entity;
        }
    }
}
