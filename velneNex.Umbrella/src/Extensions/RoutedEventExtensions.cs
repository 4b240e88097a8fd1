using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows;

namespace velneNex.Umbrella.Extensions
{
    public static class RoutedEventExtensions
    {
        /// <summary>
        /// Sets Handled on every routed event that passes, so elements further along the route
        /// ignore it.
        /// </summary>
        public static IObservable<EventPattern<TEventArgs>> MarkHandled<TEventArgs>(this IObservable<EventPattern<TEventArgs>> source)
            where TEventArgs : RoutedEventArgs
        {
            return source.Do(e => e.EventArgs.Handled = true);
        }
    }
}
