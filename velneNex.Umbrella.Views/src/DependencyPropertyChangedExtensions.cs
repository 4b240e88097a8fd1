using System;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Views
{
    /// <summary>
    /// Filters and projections over change streams, mainly for sharing one stream among many
    /// instances.
    /// </summary>
    public static class DependencyPropertyChangedExtensions
    {
        /// <summary>
        /// Returns an observable sequence of type T that contains each time the property changes.
        /// </summary>
        public static IObservable<T> NewValues<T>(this IObservable<DependencyPropertyChanged<T>> source)
        {
            return source.Select(x => x.NewValue);
        }

        /// <summary>
        /// Returns an observable sequence of type T that contains each time the property changes.
        /// </summary>
        public static IObservable<T> NewValuesForObject<T>(this IObservable<DependencyPropertyChanged<T>> source, object forObject)
        {
            return source.ForObject(forObject).NewValues();
        }

        public static IObservable<DependencyPropertyChanged<T>> ForObject<T>(this IObservable<DependencyPropertyChanged<T>> source, object forObject)
        {
            // Sender is the changed object itself; Equals is called on it, so a change with a null
            // Sender throws here.
            return source.Where(x => x.Sender.Equals(forObject));
        }
    }
}
