using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.UserMediaAttributes entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class UserMediaAttributesStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.UserMediaAttributes that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.UserMediaAttributes instance deserialized from JSON object.</returns>
        public static UserMediaAttributes Deserialize(JToken @object)
        {
            // Null or empty input leaves every paging count at zero.
            var entity = new UserMediaAttributes();
            if (@object == null || !@object.HasValues) return entity;
            // Keys are lowercase without separators, so "totalpages" and "perpage" must match
            // exactly or the value stays zero.
            var valueJToken0 = @object.Value<JToken>("page");
            if (valueJToken0 != null) entity.Page = valueJToken0.Value<int>();
            var valueJToken1 = @object.Value<JToken>("totalpages");
            if (valueJToken1 != null) entity.TotalPages = valueJToken1.Value<int>();
            var valueJToken2 = @object.Value<JToken>("totalresults");
            // The counts are read as int, so a value above int.MaxValue will throw during
            // conversion.
            if (valueJToken2 != null) entity.TotalResults = valueJToken2.Value<int>();
            var valueJToken3 = @object.Value<JToken>("perpage");
            if (valueJToken3 != null) entity.PerPage = valueJToken3.Value<int>();
            return entity;
        }
    }
}
