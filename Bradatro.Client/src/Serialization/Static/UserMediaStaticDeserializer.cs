using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;
using velneNex.Umbrella.Extensions;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.UserMedia entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class UserMediaStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.UserMedia that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.UserMedia instance deserialized from JSON object.</returns>
        public static UserMedia Deserialize(JToken @object)
        {
            // Null or empty input returns a default UserMedia with Medias unset.
            var entity = new UserMedia();
            if (@object == null || !@object.HasValues) return entity;
            var valueJToken0 = @object.Value<JToken>("_attribs");
            if (valueJToken0 != null) entity.Attributes = UserMediaAttributesStaticDeserializer.Deserialize(valueJToken0);
            // A missing "media" key is handled by SelectOrDefault, and a non-array value is turned
            // into null by the "as" cast before it reaches SelectToArray.
            entity.Medias = @object.Value<JToken>("media").SelectOrDefault(e => DeserializationHelper.SelectToArray(e as JArray, MediaStaticDeserializer.Deserialize));
            return entity;
        }
    }
}
