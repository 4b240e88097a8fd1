/*
 * Rx helpers that filter change records by their sender object and project them to new values, so
 * an observer fed by every instance can be narrowed to one.
 */
namespace velneNex.Umbrella.Presentation
{
    using System;
    using System.Reactive.Linq;

    public static class DependencyPropertyChangedExtensions
    {
        public static IObservable<T> NewValues<T>(this IObservable<DependencyPropertyChanged<T>> source)
        {
            return source.Select(x => x.NewValue);
        }

        public static IObservable<T> NewValuesForObject<T>(this IObservable<DependencyPropertyChanged<T>> source, object forObject)
        {
            return ForObject(source, forObject).NewValues();
        }

        public static IObservable<DependencyPropertyChanged<T>> ForObject<T>(this IObservable<DependencyPropertyChanged<T>> source, object forObject)
        {
            // Matching uses Equals on the sender, so a sender type that overrides equality changes
            // which records pass.
            return source.Where(x => x.Sender.Equals(forObject));
        }
    }
}
