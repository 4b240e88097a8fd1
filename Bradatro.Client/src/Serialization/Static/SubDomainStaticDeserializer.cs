using System.Linq;
using Bradatro.Entities;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    /// <summary>
    /// Contains logic to deserialize a Bradatro.Entities.SubDomain entity instance from a given JSON object.
    /// This code is generated automatically. Please do not try to edit it directly and look for the T4 template that
    /// is responsible for its generation.
    /// </summary>
    public static class SubDomainStaticDeserializer
    {
        /// <summary>
        /// Constructs and returns a new instance of Bradatro.Entities.SubDomain that is
        /// being deserialized from the given JSON object.
        /// </summary>
        /// <param name="object">JSON object that will be used to retrieve data for deserialization.</param>
        /// <returns>New Bradatro.Entities.SubDomain instance deserialized from JSON object.</returns>
        public static SubDomain Deserialize(JToken @object)
        {
            // Null or empty input yields a SubDomain with every host string unset.
            var entity = new SubDomain();
            if (@object == null || !@object.HasValues) return entity;
            // Each key is optional; a missing one leaves that property null while the rest are
            // still read.
            var valueJToken0 = @object.Value<JToken>("album");
            if (valueJToken0 != null) entity.Album = valueJToken0.Value<string>();
            var valueJToken1 = @object.Value<JToken>("image");
            if (valueJToken1 != null) entity.Image = valueJToken1.Value<string>();
            var valueJToken2 = @object.Value<JToken>("api");
            if (valueJToken2 != null) entity.Api = valueJToken2.Value<string>();
            var valueJToken3 = @object.Value<JToken>("feed");
            if (valueJToken3 != null) entity.Feed = valueJToken3.Value<string>();
            return entity;
        }
    }
}
