/*
 * Shared helpers for the static deserializers: a non-null predicate and the SelectToArray
 * extension they use to turn a JArray into a typed array.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json.Linq;

namespace Bradatro.Client.Serialization.Static
{
    // ReSharper disable once InconsistentNaming
    public static class DeserializationHelper
    {
        public static readonly Func<JToken, Boolean> NotNull = o => o != null;
        // ReSharper disable once InconsistentNaming
        public static TTarget[] SelectToArray<TTarget>(this JArray source, Func<JToken, TTarget> selector)
        {
            // Capacity starts at the array's count, but null items are skipped, so the returned
            // array may be shorter than the source.
            var result = new List<TTarget>(source.Count);

            foreach (var item in source)
            {
                if (item != null)
                    result.Add(selector(item));
            }

            return result.ToArray();
        }
    }
}
