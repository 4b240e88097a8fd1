/*
 * Reads the status, message, code and content members of a response envelope into an
 * EntityQueryResponse<ActivityRollup>, with content handed to ActivityRollupStaticDeserializer to
 * build Response. A null or valueless token comes back as an empty envelope, and any missing
 * member leaves its property unset.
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
    public static class EntityQueryResponse_ActivityRollupStaticDeserializer
    {
		public static EntityQueryResponse<ActivityRollup> Deserialize(JToken @object)
        {
			var result = new EntityQueryResponse<ActivityRollup>();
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

			// Content that is present but empty still produces a new ActivityRollup, because the
			// inner method returns its fresh instance for valueless tokens.
			var content = @object.Value<JToken>("content");
            if( content != null)
                result.Response = ActivityRollupStaticDeserializer.Deserialize(content);

            return result;
		}
	}
}
