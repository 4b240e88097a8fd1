using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.PrivacySettingsResponse entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class PrivacySettingsResponseStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.PrivacySettingsResponse that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.PrivacySettingsResponse instance deserialized from JSON object.</returns>
        public static PrivacySettingsResponse Deserialize(JToken @object)
        {
            // Returns a default instance for null or empty input, so a reply with no settings
            // still produces an object.
            var entity = new PrivacySettingsResponse();
            if (@object == null || !@object.HasValues) return entity;
            // Both fields are stored as received strings; a missing key leaves the property unset.
            var valueJToken0 = @object.Value<JToken>("privacy");
            if (valueJToken0 != null) entity.PrivacyValue = valueJToken0.Value<string>();
            var valueJToken1 = @object.Value<JToken>("password");
            if (valueJToken1 != null) entity.Password = valueJToken1.Value<string>();
            return entity;
        }
    }
}
