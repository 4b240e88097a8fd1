/*
 * Converts a response envelope into EntityQueryResponse<BradatroUpdateResponse>, copying status,
 * message and code and passing the content token to BradatroUpdateResponseStaticDeserializer for
 * Response. Each member is optional and checked for presence before it is read. A null or
 * valueless token returns the envelope with no fields set.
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
    public static class EntityQueryResponse_BradatroUpdateResponseStaticDeserializer
    {
		public static EntityQueryResponse<BradatroUpdateResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<BradatroUpdateResponse>();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var status = @object.Value<JToken>("status");
            if( status != null)
                result.Status = status.Value<String>();

			var message = @object.Value<JToken>("message");
            if( message != null)
                result.Message = message.Value<String>();

			// Key lookups are exact-match, so "status", "message", "code" and "content" must be
			// spelled as the payload spells them.
			var code = @object.Value<JToken>("code");
            if( code != null)
                result.Code = code.Value<Int32>();

			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = BradatroUpdateResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
