/*
 * Turns an album JSON object into an Album tree. "_attribs" goes to
 * AlbumAttributesStaticDeserializer and "media" entries go to MediaStaticDeserializer. Nested
 * "album" entries and "parentAlbum" come back into this same method.
 */
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradatro.Entities;

namespace Bradatro.Client.Serialization.Static
{
	// ReSharper disable once InconsistentNaming
    public static class AlbumStaticDeserializer
    {
		public static Album Deserialize(JToken @object)
        {
			var result = new Album();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var attributes = @object.Value<JToken>("_attribs");
            if( attributes != null)
                result.Attributes = AlbumAttributesStaticDeserializer.Deserialize(attributes);

            // Recursion here and for parentAlbum follows the JSON nesting, so its depth equals how
            // deeply albums nest in the payload. A null or empty nested token ends that branch
            // with an empty Album.
            result.SubAlbums =
                @object.Value<JToken>("album")
                .SelectOrDefault(e => (e as JArray).SelectToArray(Deserialize));

            result.Medias =
                @object.Value<JToken>("media")
                .SelectOrDefault(e => (e as JArray).SelectToArray(MediaStaticDeserializer.Deserialize));

			var parentAlbum = @object.Value<JToken>("parentAlbum");
            if( parentAlbum != null)
                result.ParentAlbum = Deserialize(parentAlbum);
            
            return result;
		}
	}
}
