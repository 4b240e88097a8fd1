/*
 * Builds query strings and form bodies from key/value pairs, percent-encoding keys and values with
 * Uri.EscapeDataString and writing spaces as '+'.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using velneNex.Umbrella.Extensions;

namespace velneNex.Umbrella
{
    public class UriFactory
    {
        public static Uri Create(Uri baseUri, IEnumerable<KeyValuePair<string, string>> parameters)
        {
            // If parameters is null or empty, baseUri is returned unchanged.
            if (parameters != null && parameters.Any())
            {
                return new Uri(baseUri + "?" + CreateUrlEncodedParameters(parameters));
            }
            return baseUri;
        }

        public static string CreateUrlEncodedParameters(IEnumerable<KeyValuePair<string, string>> parameters)
        {
            var parametersString = parameters
                .Where(x => x.Value != null)
                .Select(x => "{0}={1}".InvariantCultureFormat(Uri.EscapeDataString(x.Key).Replace("%20", "+"), Uri.EscapeDataString(x.Value).Replace("%20", "+")))
                .JoinBy("&");
            return parametersString;
        }
    }
}
