using System;
using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.SocialEntity entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class SocialEntityStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.SocialEntity that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.SocialEntity instance deserialized from JSON object.</returns>
        public static SocialEntity Deserialize(JToken @object)
        {
            // Returns a default entity for null or empty tokens; nested actor and target fields
            // rely on this.
            var entity = new SocialEntity();
            if (@object == null || !@object.HasValues) return entity;
            var valueJToken0 = @object.Value<JToken>("icon");
            if (valueJToken0 != null) entity.Icon = valueJToken0.Value<string>();
            var valueJToken1 = @object.Value<JToken>("name");
            if (valueJToken1 != null) entity.Name = valueJToken1.Value<string>();
            var valueJToken2 = @object.Value<JToken>("type");
            if (valueJToken2 != null) entity.Type = valueJToken2.Value<string>();
            var valueJToken3 = @object.Value<JToken>("timestamp");
            // The timestamp is read as long, so values beyond the int range still fit.
            if (valueJToken3 != null) entity.Timestamp = valueJToken3.Value<long>();
            var valueJToken4 = @object.Value<JToken>("url");
            if (valueJToken4 != null) entity.Url = valueJToken4.Value<string>();
            return entity;
        }
    }
}
