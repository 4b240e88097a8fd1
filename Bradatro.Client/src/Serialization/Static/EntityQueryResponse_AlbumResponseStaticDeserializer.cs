/*
 * Fills an EntityQueryResponse<AlbumResponse> from a response envelope: status and message as
 * strings, code as an Int32, and content passed to AlbumResponseStaticDeserializer, which in turn
 * unwraps the album. Members are optional and read one by one, and a null or valueless token
 * yields an empty envelope.
 */
using System;
using Newtonsoft.Json.Linq;
using Bradatro.Entities;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Bradatro.Client.Serialization.Static;

namespace Bradatro.Client.Serialization.Static
{
	// ReSharper disable once InconsistentNaming
    public static class EntityQueryResponse_AlbumResponseStaticDeserializer
    {
		public static EntityQueryResponse<AlbumResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<AlbumResponse>();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var status = @object.Value<JToken>("status");
            if( status != null)
                result.Status = status.Value<String>();

			var message = @object.Value<JToken>("message");
            if( message != null)
                result.Message = message.Value<String>();

			var code = @object.Value<JToken>("code");
            if( code != null)
                result.Code = code.Value<Int32>();

			// For content {"album": {...}} the chain runs here, then through
			// AlbumResponseStaticDeserializer, then AlbumStaticDeserializer, giving
			// Response.Album.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = AlbumResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
