/*
 * Fills an EntityQueryResponse<MediaMetadata> from the envelope members status, message, code and
 * content, with content passed to MediaMetadataStaticDeserializer to build Response. Each member
 * is looked up once and assigned only if found. A null or valueless token returns the freshly
 * created envelope.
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
    public static class EntityQueryResponse_MediaMetadataStaticDeserializer
    {
		public static EntityQueryResponse<MediaMetadata> Deserialize(JToken @object)
        {
			// The envelope is created before the input check, so even an unusable token yields a
			// non-null result.
			var result = new EntityQueryResponse<MediaMetadata>();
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

			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = MediaMetadataStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
