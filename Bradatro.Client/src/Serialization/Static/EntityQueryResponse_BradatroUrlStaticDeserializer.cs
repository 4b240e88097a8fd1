/*
 * Reads a response envelope into EntityQueryResponse<BradatroUrl>: status and message become
 * strings, code an Int32, and content goes through BradatroUrlStaticDeserializer to set Response.
 * A null or valueless token returns the new, empty envelope, and each missing member is skipped.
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
    public static class EntityQueryResponse_BradatroUrlStaticDeserializer
    {
		public static EntityQueryResponse<BradatroUrl> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<BradatroUrl>();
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

			// Content is passed on as a raw JToken, so any further key checks happen inside
			// BradatroUrlStaticDeserializer.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = BradatroUrlStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
