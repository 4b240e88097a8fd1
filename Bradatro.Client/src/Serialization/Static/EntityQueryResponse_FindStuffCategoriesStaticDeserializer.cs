/*
 * Deserializes a response envelope into EntityQueryResponse<FindStuffCategories>, taking status,
 * message and code directly and passing content to FindStuffCategoriesStaticDeserializer for
 * Response. Every member is optional and read separately. A null or valueless token short-circuits
 * to the envelope built at the start.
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
    public static class EntityQueryResponse_FindStuffCategoriesStaticDeserializer
    {
		public static EntityQueryResponse<FindStuffCategories> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<FindStuffCategories>();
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

			// When content is absent, Status, Message and Code can still be filled while Response
			// stays unset, so a payload with only status and code still yields those values.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = FindStuffCategoriesStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
