/*
 * Unwraps the "album" member of a JSON object and hands it to AlbumStaticDeserializer. A null or
 * valueless token returns an empty AlbumResponse, and an absent key leaves Album unset.
 */
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradatro.Entities;

namespace Bradatro.Client.Serialization.Static
{
	// ReSharper disable once InconsistentNaming
    public static class AlbumResponseStaticDeserializer
    {
		public static AlbumResponse Deserialize(JToken @object)
        {
			var result = new AlbumResponse();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var album = @object.Value<JToken>("album");
            if( album != null)
                result.Album = AlbumStaticDeserializer.Deserialize(album);

            return result;
		}
	}
}
