using System;
using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.Upload entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class UploadStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.Upload that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.Upload instance deserialized from JSON object.</returns>
        public static Upload Deserialize(JToken @object)
        {
            // A null or empty token gives a default Upload, which keeps empty array elements from
            // turning into nulls.
            var entity = new Upload();
            if (@object == null || !@object.HasValues) return entity;
            var valueJToken0 = @object.Value<JToken>("actor");
            if (valueJToken0 != null) entity.Actor = SocialEntityStaticDeserializer.Deserialize(valueJToken0);
            // The JSON key "object" maps to the Object property and is parsed as a SocialEntity.
            var valueJToken1 = @object.Value<JToken>("object");
            if (valueJToken1 != null) entity.Object = SocialEntityStaticDeserializer.Deserialize(valueJToken1);
            var valueJToken2 = @object.Value<JToken>("time");
            // Time is read as long, in the same way as RollupRow.Time.
            if (valueJToken2 != null) entity.Time = valueJToken2.Value<long>();
            var valueJToken3 = @object.Value<JToken>("type");
            if (valueJToken3 != null) entity.Type = valueJToken3.Value<string>();
            return entity;
        }
    }
}
