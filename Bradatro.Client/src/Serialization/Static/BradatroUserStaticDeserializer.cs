using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.BradatroUser entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class BradatroUserStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.BradatroUser that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.BradatroUser instance deserialized from JSON object.</returns>
        public static BradatroUser Deserialize(JToken @object)
        {
            // A null token or one with no children yields a default entity rather than null, so
            // callers never need a null check on the result.
            var entity = new BradatroUser();
            if (@object == null || !@object.HasValues) return entity;
            // Each key is optional: a missing key leaves the property at its default, while a
            // present key of the wrong JSON type makes the Value conversion throw.
            var valueJToken0 = @object.Value<JToken>("username");
            if (valueJToken0 != null) entity.Username = valueJToken0.Value<string>();
            var valueJToken1 = @object.Value<JToken>("album_url");
            if (valueJToken1 != null) entity.AlbumUrl = valueJToken1.Value<string>();
            var valueJToken2 = @object.Value<JToken>("user_id");
            // Identifiers and quotas are read as long, so values above the int range do not
            // overflow.
            if (valueJToken2 != null) entity.UserId = valueJToken2.Value<long>();
            var valueJToken3 = @object.Value<JToken>("megabytes_used");
            if (valueJToken3 != null) entity.MBUsed = valueJToken3.Value<long>();
            var valueJToken4 = @object.Value<JToken>("megabytes_allowed");
            if (valueJToken4 != null) entity.MBAllowed = valueJToken4.Value<long>();
            var valueJToken5 = @object.Value<JToken>("premium");
            // A JSON null here cannot convert to bool and will throw; an absent key leaves the
            // flag false.
            if (valueJToken5 != null) entity.IsPremiumAccount = valueJToken5.Value<bool>();
            var valueJToken6 = @object.Value<JToken>("public");
            if (valueJToken6 != null) entity.IsPublicAccount = valueJToken6.Value<bool>();
            var valueJToken7 = @object.Value<JToken>("preferred_picture_size");
            if (valueJToken7 != null) entity.PreferredPictureSize = valueJToken7.Value<int>();
            var valueJToken8 = @object.Value<JToken>("profile_pic");
            if (valueJToken8 != null) entity.ProfilePicture = valueJToken8.Value<string>();
            var valueJToken9 = @object.Value<JToken>("profile_pic_large");
            if (valueJToken9 != null) entity.ProfilePictureLarge = valueJToken9.Value<string>();
            var valueJToken10 = @object.Value<JToken>("account_level");
            // Account levels are kept as raw strings; any mapping to a typed value is left to the
            // entity.
            if (valueJToken10 != null) entity.AccountTypeValue = valueJToken10.Value<string>();
            var valueJToken11 = @object.Value<JToken>("next_account_level");
            if (valueJToken11 != null) entity.NextAvailableAccountTypeValue = valueJToken11.Value<string>();
            return entity;
        }
    }
}
