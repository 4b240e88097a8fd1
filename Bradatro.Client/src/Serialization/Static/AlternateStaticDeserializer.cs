/*
 * Reads the optional "text" and "type" strings from a JSON object into a new Alternate. A missing
 * key leaves its property unset, and a null or valueless token returns an empty Alternate.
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
    public static class AlternateStaticDeserializer
    {
		public static Alternate Deserialize(JToken @object)
        {
			var result = new Alternate();
			if (@object == null || !@object.HasValues)
				return result;
            			
			var text = @object.Value<JToken>("text");
            if( text != null)
                result.Text = text.Value<String>();

			var type = @object.Value<JToken>("type");
            if( type != null)
                result.Type = type.Value<String>();

            return result;
		}
	}
}
