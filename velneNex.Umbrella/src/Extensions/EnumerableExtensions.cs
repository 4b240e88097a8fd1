using System;
using System.Collections.Generic;
using System.Linq;

namespace velneNex.Umbrella.Extensions
{
    public static class EnumerableExtensions
    {
        public static void ForEach<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
                action(item);
        }

        /// <summary>
        /// Runs the function on every item right away and returns the results in order.
        /// </summary>
        public static IEnumerable<TResult> ForEach<T, TResult>(this IEnumerable<T> source, Func<T, TResult> function)
        {
            return source.Select(function).ToArray();
        }

        /// <summary>
        /// Passes each item to the action as it is enumerated; nothing runs before that.
        /// </summary>
        public static IEnumerable<T> Do<T>(this IEnumerable<T> source, Action<T> action)
        {
            foreach (var item in source)
            {
                action(item);
                yield return item;
            }
        }

        public static bool None<T>(this IEnumerable<T> source)
        {
            return !source.Any();
        }

        public static bool None<T>(this IEnumerable<T> source, Func<T, bool> predicate)
        {
            return !source.Any(predicate);
        }

        public static bool Empty<T>(this IEnumerable<T> source)
        {
            return source.None();
        }

        /// <summary>
        /// True when no item equals another.
        /// </summary>
        public static bool AreDistinct<T>(this IEnumerable<T> source)
        {
            var seen = new HashSet<T>();
            return source.All(seen.Add);
        }

        /// <summary>
        /// Each item followed by its descendants, depth first; a null children list counts as none.
        /// </summary>
        public static IEnumerable<T> Flatten<T>(this IEnumerable<T> source, Func<T, IEnumerable<T>> children)
        {
            foreach (var item in source)
            {
                yield return item;

                var itemChildren = children(item);
                if (itemChildren == null)
                    continue;

                foreach (var child in itemChildren.Flatten(children))
                    yield return child;
            }
        }

        /// <summary>
        /// Cuts the sequence, in order, into blocks of at most the given size.
        /// </summary>
        public static IEnumerable<IEnumerable<T>> GroupBy<T>(this IEnumerable<T> source, int size)
        {
            var block = new List<T>(size);
            foreach (var item in source)
            {
                block.Add(item);
                if (block.Count == size)
                {
                    yield return block;
                    block = new List<T>(size);
                }
            }

            if (block.Count > 0)
            {
                yield return block;
            }
        }

        /// <summary>
        /// The sequence followed by one more item.
        /// </summary>
        public static IEnumerable<T> Concat<T>(this IEnumerable<T> source, T item)
        {
            foreach (var value in source)
            {
                yield return value;
            }

            yield return item;
        }

        /// <summary>
        /// An empty sequence in place of null.
        /// </summary>
        public static IEnumerable<T> Safe<T>(this IEnumerable<T> source)
        {
            return source ?? Enumerable.Empty<T>();
        }

        /// <summary>
        /// Drops the null items.
        /// </summary>
        public static IEnumerable<T> Trim<T>(this IEnumerable<T> source)
        {
            return source.Where(item => item != null);
        }
    }
}
