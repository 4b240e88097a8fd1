/*
 * Maps a response envelope onto EntityQueryResponse<MediaResponse>, reading status and message as
 * strings and code as an Int32, and sending content to MediaResponseStaticDeserializer for
 * Response. Missing members are skipped one by one. A null token or one without values returns the
 * empty envelope.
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
    public static class EntityQueryResponse_MediaResponseStaticDeserializer
    {
		public static EntityQueryResponse<MediaResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<MediaResponse>();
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

			// Only the presence of content is checked here; its shape is left to
			// MediaResponseStaticDeserializer.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = MediaResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
