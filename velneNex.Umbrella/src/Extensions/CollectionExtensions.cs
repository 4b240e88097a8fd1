using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;

namespace velneNex.Umbrella.Extensions
{
    public static class CollectionExtensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Adds the item unless the collection already contains it.
        /// </summary>
        public static void AddDistinct<T>(this ICollection<T> collection, T item)
        {
            if (!collection.Contains(item))
                collection.Add(item);
        }

        /// <summary>
        /// Clears the collection, then adds the items.
        /// </summary>
        public static void ReplaceWith<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            collection.AddRange(items);
        }

        /// <summary>
        /// The first item matching the predicate; when there is none, the factory's item is added
        /// to the list and returned.
        /// </summary>
        public static T FindOrCreate<T>(this IList<T> list, Func<T, bool> predicate, Func<T> factory)
        {
            foreach (var item in list.Where(predicate))
                return item;

            var created = factory();
            list.Add(created);
            return created;
        }

        /// <summary>
        /// Adds the observer to the list; disposing the result removes it.
        /// </summary>
        public static IDisposable Subscribe<T>(this ICollection<IObserver<T>> observers, IObserver<T> observer)
        {
            observers.Add(observer);
            return Disposable.Create(() => observers.Remove(observer));
        }
    }
}
