/*
 * Builds an EntityQueryResponse<BradatroLogin> from a response envelope. Status and message are
 * read as strings and code as an Int32, and the content token goes to
 * BradatroLoginStaticDeserializer. A null or valueless token, such as an empty object, returns the
 * new envelope with nothing assigned.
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
    public static class EntityQueryResponse_BradatroLoginStaticDeserializer
    {
		public static EntityQueryResponse<BradatroLogin> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<BradatroLogin>();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var status = @object.Value<JToken>("status");
            if( status != null)
                result.Status = status.Value<String>();

			var message = @object.Value<JToken>("message");
            if( message != null)
                result.Message = message.Value<String>();

			// The three envelope fields are read independently, so a payload carrying only code
			// still fills Code.
			var code = @object.Value<JToken>("code");
            if( code != null)
                result.Code = code.Value<Int32>();

			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = BradatroLoginStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
