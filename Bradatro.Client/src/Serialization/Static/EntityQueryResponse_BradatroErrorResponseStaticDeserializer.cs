/*
 * Maps a response envelope onto EntityQueryResponse<BradatroErrorResponse>, copying status,
 * message and code and passing the content token to BradatroErrorResponseStaticDeserializer for
 * Response. Each member is looked up on its own and assigned only when present. A null or
 * valueless token returns the empty envelope created first.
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
    public static class EntityQueryResponse_BradatroErrorResponseStaticDeserializer
    {
		public static EntityQueryResponse<BradatroErrorResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<BradatroErrorResponse>();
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

			// Response is assigned only when the content key exists; otherwise it keeps whatever
			// the constructor set.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = BradatroErrorResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
