/*
 * Lazily yields a value and then each next value produced by the step function, stopping at the
 * first null. A null start yields nothing.
 */
namespace ApplicationFramework.Extensions
{
    using System;
    using System.Collections.Generic;

    public static class EnumerableExtensions
    {
        public static IEnumerable<T> Traverse<T>(this T value, Func<T, T> predicate) where T : class
        {
            while (value != null)
            {
                yield return value;
                value = predicate(value);
            }
        }
    }
}
