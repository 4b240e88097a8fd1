/*
 * Builds an ActivityRollup from a JSON token. It copies count and start_key when they are present
 * and maps each rollup_rows entry through RollupRowStaticDeserializer. A null or valueless token
 * yields a new, unpopulated ActivityRollup, so callers get an object rather than null.
 */
using System;
using velneNex.Umbrella;
using velneNex.Umbrella.Extensions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bradatro.Entities;

namespace Bradatro.Client.Serialization.Static
{
	// ReSharper disable once InconsistentNaming
    public static class ActivityRollupStaticDeserializer
    {
		public static ActivityRollup Deserialize(JToken @object)
        {
			var result = new ActivityRollup();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var cnt = @object.Value<JToken>("count");
            if( cnt != null)
                result.Count = cnt.Value<Int32>();

            // Each non-null element of the rollup_rows array becomes one row, so an array of 3
            // rows gives a RollupRows array of 3.
            result.RollupRows =
                @object.Value<JToken>("rollup_rows")
                .SelectOrDefault(e => (e as JArray).SelectToArray(RollupRowStaticDeserializer.Deserialize));

			var sk = @object.Value<JToken>("start_key");
            if( sk != null)
                result.StartKey = sk.Value<String>();
            
            return result;
		}
	}
}
