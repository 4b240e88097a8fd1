/*
 * Builds an EntityQueryResponse<FindStuffCategoryResponse> from a response envelope. Status and
 * message are copied as strings and code as an Int32, and the content token goes to
 * FindStuffCategoryResponseStaticDeserializer to fill Response. A null or valueless token returns
 * the new envelope unchanged, and each missing member leaves its property unset.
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
    public static class EntityQueryResponse_FindStuffCategoryResponseStaticDeserializer
    {
		public static EntityQueryResponse<FindStuffCategoryResponse> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<FindStuffCategoryResponse>();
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

			// Response is the only member built by another deserializer; the other three are plain
			// scalar reads.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = FindStuffCategoryResponseStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
