/*
 * Copies album attribute fields (name, counts, username, thumb, title, privacy and paging values)
 * from a JSON object into a new AlbumAttributes. Each key is looked up on its own and assigned
 * only when found. A missing key leaves that property as the constructor set it, and one absent
 * field does not stop the rest.
 */
using System;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradatro.Entities;

namespace Bradatro.Client.Serialization.Static
{
	// ReSharper disable once InconsistentNaming
    public static class AlbumAttributesStaticDeserializer
    {
		public static AlbumAttributes Deserialize(JToken @object)
        {
			var result = new AlbumAttributes();
			// A null token, or one with no child values such as an empty object or a bare
			// primitive, returns the untouched instance instead of being indexed by key.
			if (@object == null || !@object.HasValues)
				return result;
            			
			var name = @object.Value<JToken>("name");
            if( name != null)
                result.Name = name.Value<String>();

			var photoCount = @object.Value<JToken>("photo_count");
            if( photoCount != null)
                result.PhotoCount = photoCount.Value<Int32>();

			var subAlbumCount = @object.Value<JToken>("subalbum_count");
            if( subAlbumCount != null)
                result.SubAlbumCount = subAlbumCount.Value<Int32>();

			var username = @object.Value<JToken>("username");
            if( username != null)
                result.Username = username.Value<String>();

			var videoCount = @object.Value<JToken>("video_count");
            if( videoCount != null)
                result.VideoCount = videoCount.Value<Int32>();

			var thumb = @object.Value<JToken>("thumb");
            if( thumb != null)
                result.Thumb = thumb.Value<String>();

			var title = @object.Value<JToken>("title");
            if( title != null)
                result.Title = title.Value<String>();

			var privacy = @object.Value<JToken>("privacy");
            if( privacy != null)
                result.Privacy = privacy.Value<String>();

			// Key names are matched exactly, so the camelCase "perPage" here and the snake_case
			// keys such as "subalbum_count" above must match the payload's spelling.
			var perPage = @object.Value<JToken>("perPage");
            if( perPage != null)
                result.PerPage = perPage.Value<Int32>();

			var page = @object.Value<JToken>("page");
            if( page != null)
                result.Page = page.Value<Int32>();

            return result;
		}
	}
}
