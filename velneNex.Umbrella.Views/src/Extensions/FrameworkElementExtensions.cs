using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Media;

namespace velneNex.Umbrella.Views.Extensions
{
    public static class FrameworkElementExtensions
    {
		/// <summary>
		/// Depth-first pre-order over the visual tree; each child is yielded before its own
		/// descendants.
		/// </summary>
		public static IEnumerable<DependencyObject> Descendents(this DependencyObject root)
		{
			var count = VisualTreeHelper.GetChildrenCount(root);
			for (int i = 0; i < count; i++)
			{
				var child = VisualTreeHelper.GetChild(root, i);
				yield return child;

				foreach (var descendent in Descendents(child))
				{
					yield return descendent;
				}
			}
		}

		public static Point GetRelativePosition(this FrameworkElement child, FrameworkElement root)
		{
			// Throws if child and root do not share a visual tree; the result is child's top-left
			// corner in root's coordinates.
			var transform = child.TransformToVisual(root);
			return transform.Transform(new Point(0,0));
		}

		/// <summary>
		/// Returns an observable that fires when the element is loaded.
		/// </summary>
		public static IObservable<EventPattern<RoutedEventArgs>> ObserveLoaded(this FrameworkElement element)
		{
		    // Removing the handler is scheduled on the dispatcher, so an unsubscribe from a worker
		    // thread does not touch the element off the UI thread.
		    return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => h.Invoke, h => element.Loaded += h,
		                                                                            h =>
		                                                                            Scheduler.Schedule(
		                                                                                DispatcherScheduler.Instance,
		                                                                                () => element.Loaded -= h));
		}

        /// <summary>
        /// Returns an observable that fires when the element is loaded.
        /// </summary>
        public static IObservable<EventPattern<RoutedEventArgs>> ObserveLoaded(this FrameworkElement element, bool handledEventsToo)
        {
            // handledEventsToo uses AddHandler so Loaded is still seen when another handler marked
            // it handled; removal happens at once on the calling thread.
            return Observable.FromEventPattern<RoutedEventHandler, RoutedEventArgs>(h => h.Invoke,
                                                                h => element.AddHandler(FrameworkElement.LoadedEvent, h, handledEventsToo), 
                                                                h => element.RemoveHandler(FrameworkElement.LoadedEvent, h));
        }

		/// <summary>
		/// Returns an observable that fires when the element is unloaded.
		/// </summary>
		public static IObservable<EventPattern<RoutedEventArgs>> ObserveUnloaded(this FrameworkElement element)
		{
            return Observable.FromEventPattern<RoutedEventHandler,RoutedEventArgs>(h=> h.Invoke, h => element.Unloaded += h,
                                                                            h => Scheduler.Schedule(
                                                                                DispatcherScheduler.Instance,
                                                                                () => element.Unloaded -= h));
        }

		/// <summary>
		/// Returns an observable that fires when the element's size changes.
		/// </summary>
		public static IObservable<EventPattern<SizeChangedEventArgs>> ObserveSizeChanged(this FrameworkElement element)
		{
		    return Observable.FromEventPattern<SizeChangedEventHandler, SizeChangedEventArgs>(
		        h => h.Invoke, h => element.SizeChanged += h, h => Scheduler.Schedule(DispatcherScheduler.Instance, () => element.SizeChanged -= h));
		}

		/// <summary>
		/// Returns an observable that fires when the element is loaded, until it is unloaded.
		/// </summary>
		public static IObservable<EventPattern<RoutedEventArgs>> ObserveLoadedUntilUnloaded(this FrameworkElement element)
		{
		    // The sequence ends at the first Unloaded, so a later reload produces nothing.
		    return element.ObserveLoaded().TakeUntil(element.ObserveUnloaded());
		}

		/// <summary>
		/// Invokes the action each time the element is loaded, until it is unloaded.
		/// </summary>
		public static IDisposable ObserveLoadedUntilUnloaded(this FrameworkElement element, Action action)
		{
			return element.ObserveLoadedUntilUnloaded().Subscribe(_ => action());
		}
    }
}
