using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.RollupRow entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class RollupRowStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.RollupRow that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.RollupRow instance deserialized from JSON object.</returns>
        public static RollupRow Deserialize(JToken @object)
        {
            // An empty or null token gives a default row instead of null.
            var entity = new RollupRow();
            if (@object == null || !@object.HasValues) return entity;
            // Nested objects go through the same deserializer, so a present but empty object
            // becomes an empty SocialEntity rather than null.
            var valueJToken0 = @object.Value<JToken>("actor");
            if (valueJToken0 != null) entity.Actor = SocialEntityStaticDeserializer.Deserialize(valueJToken0);
            var valueJToken1 = @object.Value<JToken>("target");
            if (valueJToken1 != null) entity.Target = SocialEntityStaticDeserializer.Deserialize(valueJToken1);
            var valueJToken2 = @object.Value<JToken>("targetOwner");
            if (valueJToken2 != null) entity.TargetOwner = SocialEntityStaticDeserializer.Deserialize(valueJToken2);
            var valueJToken3 = @object.Value<JToken>("time");
            if (valueJToken3 != null) entity.Time = valueJToken3.Value<long>();
            var valueJToken4 = @object.Value<JToken>("totalUploads");
            if (valueJToken4 != null) entity.TotalUploads = valueJToken4.Value<int>();
            // No null check is needed here because SelectOrDefault handles a missing key; a
            // non-array value becomes null through the "as" cast before reaching SelectToArray.
            entity.Uploads = @object.Value<JToken>("uploads").SelectOrDefault(e => DeserializationHelper.SelectToArray(e as JArray, UploadStaticDeserializer.Deserialize));
            return entity;
        }
    }
}
