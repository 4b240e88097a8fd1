/*
 * Populates an EntityQueryResponse<BradatroResponse> from the envelope members status, message,
 * code and content, with content handed to BradatroResponseStaticDeserializer to produce Response.
 * Absent members leave their properties untouched. A null token or one with no values returns the
 * fresh envelope at once.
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
    public static class EntityQueryResponse_BradatroResponseStaticDeserializer
    {
		public static EntityQueryResponse<BradatroResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<BradatroResponse>();
			// A bare primitive token has no values, so it takes this early return rather than
			// being indexed by key.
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
                result.Response = BradatroResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
