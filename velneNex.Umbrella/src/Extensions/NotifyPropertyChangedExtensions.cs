using System;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive;
using System.Reactive.Linq;

namespace velneNex.Umbrella.Extensions
{
    public static class NotifyPropertyChangedExtensions
    {
        /// <summary>
        /// The property name each time the source reports that property changed, including a
        /// change reported for all properties (null or empty name).
        /// </summary>
        public static IObservable<string> ObserveProperty(this INotifyPropertyChanged source, string propertyName)
        {
            return source.ObservePropertyChanges(name => name == propertyName).Select(_ => propertyName);
        }

        public static IObservable<string> ObserveProperty<T>(this INotifyPropertyChanged source, Expression<Func<T>> property)
        {
            return source.ObserveProperty(property.GetMemberName());
        }

        /// <summary>
        /// As ObserveProperty, starting with the property name at subscription.
        /// </summary>
        public static IObservable<string> ObservePropertyWithInitialValue(this INotifyPropertyChanged source, string propertyName)
        {
            return source.ObserveProperty(propertyName).StartWith(propertyName);
        }

        public static IObservable<string> ObservePropertyWithInitialValue<TSource, TProperty>(this TSource source, Expression<Func<TSource, TProperty>> property)
            where TSource : INotifyPropertyChanged
        {
            return source.ObservePropertyWithInitialValue(ExpressionExtensions.GetMemberName(property));
        }

        /// <summary>
        /// A signal each time the source reports a change of any of the properties.
        /// </summary>
        public static IObservable<Unit> ObserveProperties(this INotifyPropertyChanged source, params string[] propertyNames)
        {
            return source.ObservePropertyChanges(propertyNames.Contains).Select(_ => Unit.Default);
        }

        /// <summary>
        /// As ObserveProperties, starting with one signal at subscription.
        /// </summary>
        public static IObservable<Unit> ObservePropertiesWithInitialValue(this INotifyPropertyChanged source, params string[] propertyNames)
        {
            return source.ObserveProperties(propertyNames).StartWith(Unit.Default);
        }

        /// <summary>
        /// Raises PropertyChanged for the selected property when the handler is set.
        /// </summary>
        public static void Notify<T>(this T source, PropertyChangedEventHandler handler, Expression<Func<T, object>> property)
        {
            if (handler != null)
                handler(source, new PropertyChangedEventArgs(ExpressionExtensions.GetMemberName(property)));
        }

        public static void Raise(this EventHandler handler, object sender, EventArgs e)
        {
            if (handler != null)
                handler(sender, e);
        }

        private static IObservable<PropertyChangedEventArgs> ObservePropertyChanges(this INotifyPropertyChanged source, Func<string, bool> matches)
        {
            return Observable.FromEventPattern<PropertyChangedEventHandler, PropertyChangedEventArgs>(
                    h => source.PropertyChanged += h,
                    h => source.PropertyChanged -= h)
                .Select(e => e.EventArgs)
                .Where(e => string.IsNullOrEmpty(e.PropertyName) || matches(e.PropertyName));
        }
    }
}
